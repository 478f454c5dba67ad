/*
 * Keeps the player's vehicles in the world between sessions: each saved vehicle is an .ini file
 * under scripts/PersistentRides/MyRides, loaded into a SavedVehicle entry at start and spawned
 * when the player comes within 100 units of its stored position. PersistentRideScript adds a phone
 * contact and LemonUI menus: settings, plus one submenu per entry for mechanic delivery, teleport,
 * repositioning and deletion. OnTick does everything else: it auto-saves changed vehicles, keeps
 * blips in step, runs mechanic deliveries and despawns far entries. SavedVehiclesList is the
 * shared state that the menu handlers, the ModHelperState flags and the tick loop all read and
 * change, while SavedVehicles holds the Vehicle handles already treated as saved. The constructor
 * must load the settings and the ride files before Setup builds menus from that list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using GTA;
using GTA.Math;
using GTA.Native;
using GTA.UI;
using LANNOVIKModHelperNew;
using iFruitAddon2;
using LemonUI;
using LemonUI.Elements;
using LemonUI.Menus;
using UI = GTA.UI;

namespace PersistantRides
{
	/// <summary>
	/// Script entry point: ScriptHookVDotNet creates it and raises Tick and Aborted, which the
	/// constructor wires to OnTick and OnShutdown.
	/// </summary>
	public class PersistentRideScript : Script
	{
		/// <summary>
		/// Static so that GetSpecificBlipID, which is static and is also called from the
		/// SavedVehicle constructors, can read it. When it is false that method returns 523 for
		/// every model.
		/// </summary>
		public static bool UseSpecificBlip;

		/// <summary>
		/// Every menu is added to this pool, and calling Process on it in OnTick draws the menus
		/// and fires their item handlers.
		/// </summary>
		private ObjectPool modLemonUIObjectPool;

		private NativeMenu mainMenu;

		private NativeMenu SettingsMenu;

		private NativeMenu UnusedItemsMenu;

		private NativeMenu SavedVehiclesMenu;

		/// <summary>
		/// Phone with a single contact. Its Update must run every tick for the contact to be
		/// reachable.
		/// </summary>
		private CustomiFruit ifruit;

		/// <summary>
		/// The entry of CustomizeVehicleInterior closest to the player, refreshed each tick while
		/// the player is in a vehicle. The popup text in OnTick compares it by exact value with the
		/// named points below.
		/// </summary>
		public Vector3 NearestCustomization;

		public Vector3 LosSantosCustoms1 = new Vector3(-360.544f, -132.91f, 38.38f);

		public Vector3 LosSantosCustoms2 = new Vector3(-1140.657f, -1984.181f, 12.86f);

		public Vector3 LosSantosCustoms3 = new Vector3(717.13f, -1088.69f, 22.04f);

		public Vector3 LosSantosCustoms4 = new Vector3(1174.228f, 2648.728f, 37.4f);

		public Vector3 LosSantosCustoms5 = new Vector3(117.127f, 6619.95f, 31.53f);

		public Vector3 BenniesCustoms = new Vector3(-205.54f, -1306.718f, 30.9f);

		public Vector3 LosSantosCarMeet = new Vector3(781.533f, -1868.16f, 28.9f);

		/// <summary>
		/// Holds the seven points declared above, filled by the constructor. OnTick searches them
		/// for the one nearest the player.
		/// </summary>
		public List<Vector3> CustomizeVehicleInterior = new List<Vector3>();

		/// <summary>
		/// Locations the game reports for the ids in LSCustomsInteriorIds, one per id and in the
		/// same order.
		/// </summary>
		public List<Vector3> TempVehicleInterior = new List<Vector3>();

		/// <summary>
		/// Interior ids that OnTick compares with GET_INTERIOR_AT_COORDS to decide whether the
		/// player is inside a listed shop.
		/// </summary>
		public List<int> LSCustomsInteriorIds = new List<int> { 153601, 164353, 234753, 201729, 179457, 196609, 285697 };

		public List<Vector3> LsCustomInteriorVector3s = new List<Vector3>
		{
			new Vector3(-336.96f, -137.81f, 38f),
			new Vector3(-1156.727f, -2007.225f, 12.18f),
			new Vector3(730.845f, -1088.341f, 21.4f),
			new Vector3(1175.022f, 2641.98f, 37.07f),
			new Vector3(111.7f, 6625.3f, 30.78f)
		};

		/// <summary>
		/// Settings file loaded by LoadIniFile. Each checkbox handler writes its flag here and
		/// saves the file at once.
		/// </summary>
		private ScriptSettings Config;

		/// <summary>
		/// Hides every saved-vehicle blip by setting its alpha to 0 without deleting it. OnTick
		/// reapplies it each tick.
		/// </summary>
		public bool UseNoBlips = false;

		/// <summary>
		/// Colours blips by the current player model. It takes effect only while
		/// UsePlayerOwnedVehicles is false.
		/// </summary>
		public bool UseCharColor = true;

		/// <summary>
		/// Colours blips by the Owner letter stored with each entry. It takes effect only while
		/// UseCharColor is false.
		/// </summary>
		public bool UsePlayerOwnedVehicles = false;

		private NativeMenu LastRemoveMenu;

		/// <summary>
		/// One banner object shared by all menus. CreateBanner replaces it before any menu is
		/// built, and SetBanner hands this same instance to every menu.
		/// </summary>
		public ScaledRectangle RectangleGUI = new ScaledRectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(0, 0));

		/// <summary>
		/// Menus that receive the banner in the final loop of Setup.
		/// </summary>
		public List<NativeMenu> GLemonUIMenusNativeMenus = new List<NativeMenu>();

		public int NextFadeInScreenTime;

		public bool awaitFadein;

		/// <summary>
		/// Snapshot of the unsaved vehicle the player is in, built without writing a file.
		/// CheckSave compares the live vehicle with it to detect modifications.
		/// </summary>
		public SavedVehicle LastSavedVehicle = null;

		/// <summary>
		/// Read in OnTick: while it is true the player is never counted as inside a listed
		/// interior.
		/// </summary>
		public bool MarkedOutside = false;

		/// <summary>
		/// True from the tick the player comes within 100 units of NearestCustomization until they
		/// move farther than 100 away. It drives the popup help.
		/// </summary>
		public bool AleartedCustomization;

		/// <summary>
		/// Set while the player is inside a listed interior. With OnlySaveVehicleModTypesInLSC on,
		/// mods are written only while this is true.
		/// </summary>
		public bool InVehicleCustomizationInterior = false;

		/// <summary>
		/// Game time until which OnTick redraws the popup help text on every tick.
		/// </summary>
		public int ShowPopupDelay;

		/// <summary>
		/// Game time after which unsaved vehicles may be snapshotted and auto-saved. A value of 0
		/// means it has not been set yet.
		/// </summary>
		public int LastVehicleCheckDelay;

		/// <summary>
		/// All saved entries. OnTick walks this list every tick; the helper flags and auto-save add
		/// entries to it, and Delete removes them.
		/// </summary>
		public List<SavedVehicle> SavedVehiclesList = new List<SavedVehicle>();

		/// <summary>
		/// Vehicle handles already treated as saved, so that OnTick does not snapshot or auto-save
		/// them again.
		/// </summary>
		public List<Vehicle> SavedVehicles = new List<Vehicle>();

		/// <summary>
		/// When true, mods are saved automatically only while InVehicleCustomizationInterior is
		/// set.
		/// </summary>
		public bool OnlySaveVehicleModTypesInLSC;

		/// <summary>
		/// Entry whose vehicle matched ModHelperState.SwappedModel during the previous tick's loop.
		/// It is used and then cleared at the top of OnTick.
		/// </summary>
		public SavedVehicle LastSwappedCar;

		/// <summary>
		/// Maps a model hash to a blip sprite id. Each check compares V with GET_HASH_KEY of a
		/// model name, so every hash is recomputed on each call. All checks run and a later match
		/// overwrites an earlier one, so if two names give the same hash, the one further down
		/// wins. The final UseSpecificBlip check discards the lookup when that setting is off.
		/// </summary>
		public static int GetSpecificBlipID(int V)
		{
			// Kept when no name matches. The SavedVehicle constructors fall back to the same
			// value.
			int result = 523;
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Avenger"))
			{
				result = 589;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Deathbike"))
			{
				result = 661;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Deathbike2"))
			{
				result = 661;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Deathbike3"))
			{
				result = 661;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Avenger2"))
			{
				result = 589;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Akula"))
			{
				result = 602;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "AlphaZ1"))
			{
				result = 572;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "APC"))
			{
				result = 558;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Strikeforce"))
			{
				result = 640;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Barrage"))
			{
				result = 601;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Bombushka"))
			{
				result = 573;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Brutus"))
			{
				result = 659;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Brutus2"))
			{
				result = 659;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Brutus3"))
			{
				result = 659;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Caracara"))
			{
				result = 613;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Cerberus"))
			{
				result = 660;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Cerberus2"))
			{
				result = 660;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Cerberus3"))
			{
				result = 660;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Chernobog"))
			{
				result = 603;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Deluxo"))
			{
				result = 596;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Dominator4"))
			{
				result = 662;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Dominator5"))
			{
				result = 662;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Dominator6"))
			{
				result = 662;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Dune3"))
			{
				result = 561;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "HalfTrack"))
			{
				result = 560;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Havok"))
			{
				result = 574;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Howard"))
			{
				result = 575;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Impaler"))
			{
				result = 663;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Impaler2"))
			{
				result = 663;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Impaler3"))
			{
				result = 663;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Impaler3"))
			{
				result = 663;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Imperator"))
			{
				result = 664;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Imperator2"))
			{
				result = 664;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Imperator3"))
			{
				result = 664;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Issi4"))
			{
				result = 665;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Issi5"))
			{
				result = 665;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Issi6"))
			{
				result = 665;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Khanjari"))
			{
				result = 598;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Mogul"))
			{
				result = 578;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Mule4"))
			{
				result = 636;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Nokota"))
			{
				result = 580;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Oppressor"))
			{
				result = 559;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Oppressor2"))
			{
				result = 639;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Pyro"))
			{
				result = 581;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Rogue"))
			{
				result = 582;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Ruiner2"))
			{
				result = 530;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Scarab"))
			{
				result = 667;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Scarab2"))
			{
				result = 667;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Scarab3"))
			{
				result = 667;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Scramjet"))
			{
				result = 634;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Seabreeze"))
			{
				result = 584;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SeaSparrow"))
			{
				result = 612;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SlamVan4"))
			{
				result = 668;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SlamVan5"))
			{
				result = 668;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SlamVan6"))
			{
				result = 668;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Starling"))
			{
				result = 583;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Stromberg"))
			{
				result = 595;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Technical"))
			{
				result = 534;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Technical2"))
			{
				result = 534;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Technical3"))
			{
				result = 534;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Thruster"))
			{
				result = 597;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Tula"))
			{
				result = 585;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Limo2"))
			{
				result = 460;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Microlight"))
			{
				result = 577;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Molotok"))
			{
				result = 579;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Volatol"))
			{
				result = 600;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Tampa3"))
			{
				result = 562;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "ZR380"))
			{
				result = 669;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "ZR3802"))
			{
				result = 669;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "ZR3803"))
			{
				result = 669;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SlamVan2"))
			{
				result = 799;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Crusader"))
			{
				result = 800;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "OpenWheel1"))
			{
				result = 726;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "OpenWheel2"))
			{
				result = 726;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Formula"))
			{
				result = 726;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Formula2"))
			{
				result = 726;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Caracara2"))
			{
				result = 734;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "AVISA"))
			{
				result = 726;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "WINKY"))
			{
				result = 745;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "VETO"))
			{
				result = 747;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "VETO2"))
			{
				result = 748;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "VETO2"))
			{
				result = 748;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SQUADDIE"))
			{
				result = 757;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "VERUS"))
			{
				result = 749;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Barracks"))
			{
				result = 750;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "PatrolBoat"))
			{
				result = 755;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Toreador"))
			{
				result = 756;
			}
			// Names joined with || give one id to a whole group of variants.
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "SEASPARROW") || V == Function.Call<int>(Hash.GET_HASH_KEY, "SEASPARROW2") || V == Function.Call<int>(Hash.GET_HASH_KEY, "SEASPARROW3"))
			{
				result = 753;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Dinghy") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Dinghy2") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Dinghy3") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Dinghy4") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Dinghy5"))
			{
				result = 754;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Alkonost"))
			{
				result = 758;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Annihilator2"))
			{
				result = 759;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Kosatka"))
			{
				result = 760;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Jubilee"))
			{
				result = 820;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Patriot") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Patriot2") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Patriot3"))
			{
				result = 818;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Champion"))
			{
				result = 824;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Deity"))
			{
				result = 823;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Buffalo") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Buffalo2") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Buffalo3") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Buffalo4"))
			{
				result = 825;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "Granger") || V == Function.Call<int>(Hash.GET_HASH_KEY, "Granger2"))
			{
				result = 821;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "RAIJU"))
			{
				result = 861;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "CONADA2"))
			{
				result = 862;
			}
			if (V == Function.Call<int>(Hash.GET_HASH_KEY, "STREAMER216"))
			{
				result = 865;
			}
			// Checked last, so turning the setting off yields 523 for every model, including those
			// matched above.
			if (!UseSpecificBlip)
			{
				result = 523;
			}
			return result;
		}

		/// <summary>
		/// Order matters here. Settings are loaded before the ride files because
		/// SavedVehicle(string) calls GetSpecificBlipID, which reads UseSpecificBlip. Both steps
		/// come before Setup, whose SetupServices builds one submenu for each entry already in
		/// SavedVehiclesList.
		/// </summary>
		public PersistentRideScript()
		{
			// Added in field order. OnTick keeps whichever point is nearest the player.
			CustomizeVehicleInterior.Add(LosSantosCustoms1);
			CustomizeVehicleInterior.Add(LosSantosCustoms2);
			CustomizeVehicleInterior.Add(LosSantosCustoms3);
			CustomizeVehicleInterior.Add(LosSantosCustoms4);
			CustomizeVehicleInterior.Add(LosSantosCustoms5);
			CustomizeVehicleInterior.Add(BenniesCustoms);
			CustomizeVehicleInterior.Add(LosSantosCarMeet);
			// Asks the game for the location of each listed interior and stores it in
			// TempVehicleInterior, in id order.
			foreach (int LSCustomsInteriorId in LSCustomsInteriorIds)
			{
				OutputArgument outputArgument = new OutputArgument();
				OutputArgument outputArgument2 = new OutputArgument();
				Function.Call(Hash.GET_INTERIOR_LOCATION_AND_NAMEHASH, LSCustomsInteriorId, outputArgument, outputArgument2);
				Vector3 result = outputArgument.GetResult<Vector3>();
				uint result2 = outputArgument2.GetResult<uint>();
				TempVehicleInterior.Add(result);
			}
			// Missing keys keep the field initializers. A failure only shows a notification.
			LoadIniFile("scripts//PersistentRides//PersistentRides.ini");
			// If this folder does not exist, GetFiles throws and the constructor stops here.
			DirectoryInfo directoryInfo = new DirectoryInfo("scripts/PersistentRides/MyRides/");
			FileInfo[] files = directoryInfo.GetFiles("*.ini");
			// Creates one entry per .ini file, named by the file name including its extension.
			// SavedVehicle(string) reads the position, heading and blip from the file but spawns
			// nothing; OnTick spawns the vehicle when the player comes near.
			foreach (FileInfo fileInfo in files)
			{
				SavedVehicles.Add(Game.Player.Character.CurrentVehicle);
				SavedVehicle item = new SavedVehicle(fileInfo.Name);
				SavedVehiclesList.Add(item);
			}
			// Phone setup: answering the contact runs loadMenu, which toggles the main menu.
			ifruit = new CustomiFruit();
			ifruit.CenterButtonColor = System.Drawing.Color.Orange;
			ifruit.LeftButtonColor = System.Drawing.Color.LimeGreen;
			ifruit.RightButtonColor = System.Drawing.Color.Purple;
			ifruit.CenterButtonIcon = SoftKeyIcon.Fire;
			ifruit.LeftButtonIcon = SoftKeyIcon.Police;
			ifruit.RightButtonIcon = SoftKeyIcon.Website;
			ifruit.SetWallpaper(new Wallpaper("char_facebook"));
			ifruit.SetWallpaper(Wallpaper.BadgerDefault);
			iFruitContact iFruitContact = new iFruitContact("Persistent Rides");
			iFruitContact.Answered += loadMenu;
			iFruitContact.DialTimeout = 3000;
			iFruitContact.Active = true;
			iFruitContact.Icon = ContactIcon.Property_ArmsTrafficking;
			iFruitContact.Name = "Persistent Rides";
			ifruit.Contacts.Add(iFruitContact);
			// Tick drives saving, blips, spawning and deliveries. Aborted runs OnShutdown to
			// remove what the script spawned.
			Tick += OnTick;
			Aborted += OnShutdown;
			Setup();
		}

		/// <summary>
		/// Reads the five Setup flags, each with its current value as the default, so a missing key
		/// leaves the initializer value in place.
		/// </summary>
		private void LoadIniFile(string iniName)
		{
			try
			{
				Config = ScriptSettings.Load(iniName);
				UseNoBlips = Config.GetValue("Setup", "UseNoBlips", UseNoBlips);
				UseCharColor = Config.GetValue("Setup", "UseCharColor", UseCharColor);
				UsePlayerOwnedVehicles = Config.GetValue("Setup", "UsePlayerOwnedVehicles", UsePlayerOwnedVehicles);
				UseSpecificBlip = Config.GetValue("Setup", "UseSpecificBlip", UseSpecificBlip);
				OnlySaveVehicleModTypesInLSC = Config.GetValue("Setup", "OnlySaveVehicleModTypesInLSC", OnlySaveVehicleModTypesInLSC);
			}
			catch (Exception)
			{
				// On failure, the flags read before the exception keep the values they got, and
				// the rest keep their initializers.
				UI.Notification.Show("~r~Error~w~: Config.ini Failed To Load.");
			}
		}

		/// <summary>
		/// Builds the menu tree: a main menu with Settings and Saved Vehicles submenus, one
		/// checkbox per setting, then the per-entry submenus through SetupServices. The banner is
		/// applied to every menu in GLemonUIMenusNativeMenus at the end.
		/// </summary>
		private void Setup()
		{
			// Must run before SetBanner, which hands RectangleGUI to each menu.
			CreateBanner();
			modLemonUIObjectPool = new ObjectPool();
			mainMenu = new NativeMenu("~b~Persistent Rides~w~", "Select an Option");
			GLemonUIMenusNativeMenus.Add(mainMenu);
			modLemonUIObjectPool.Add(mainMenu);
			// Script.Interval is the wait in milliseconds between ticks, so OnTick runs about once
			// per frame. The menus and the one-frame help text depend on that.
			base.Interval = 1;
			SettingsMenu = new NativeMenu("~b~Persistent Rides~w~", "Main Settings");
			mainMenu.AddSubMenu(SettingsMenu);
			modLemonUIObjectPool.Add(SettingsMenu);
			GLemonUIMenusNativeMenus.Add(SettingsMenu);
			// Each checkbox starts from the loaded flag. When activated, it copies its Checked
			// state back to the field and writes it to the ini at once, so the change survives a
			// restart.
			NativeCheckboxItem NoBlips = new NativeCheckboxItem("Use No Blips");
			SettingsMenu.Add(NoBlips);
			NoBlips.Checked = UseNoBlips;
			NoBlips.Activated += delegate
			{
				UseNoBlips = NoBlips.Checked;
				// Written to the same Config object that LoadIniFile loaded, so the save goes to
				// PersistentRides.ini.
				Config.SetValue("Setup", "UseNoBlips", UseNoBlips);
				Config.Save();
				UI.Notification.Show("Use No Blips set to " + UseNoBlips);
			};
			NativeCheckboxItem UseCharColorO = new NativeCheckboxItem("Use Character Color");
			SettingsMenu.Add(UseCharColorO);
			UseCharColorO.Checked = UseCharColor;
			UseCharColorO.Activated += delegate
			{
				UseCharColor = UseCharColorO.Checked;
				Config.SetValue("Setup", "UseCharColor", UseCharColor);
				Config.Save();
				UI.Notification.Show("Use Character Colors set to " + UseCharColor);
			};
			NativeCheckboxItem PlayerOwnedVehicles = new NativeCheckboxItem("Player Owned Vehicles");
			SettingsMenu.Add(PlayerOwnedVehicles);
			PlayerOwnedVehicles.Checked = UsePlayerOwnedVehicles;
			PlayerOwnedVehicles.Activated += delegate
			{
				UsePlayerOwnedVehicles = PlayerOwnedVehicles.Checked;
				Config.SetValue("Setup", "UsePlayerOwnedVehicles", UsePlayerOwnedVehicles);
				Config.Save();
				UI.Notification.Show("Use Player Owned Vehicles set to " + UsePlayerOwnedVehicles);
			};
			// GetSpecificBlipID reads this static flag. Entries keep the BlipID they computed when
			// built, so only entries built while the flag was on carry specific ids.
			NativeCheckboxItem SpecBlips = new NativeCheckboxItem("Use Specific Blips");
			SettingsMenu.Add(SpecBlips);
			SpecBlips.Checked = UseSpecificBlip;
			SpecBlips.Activated += delegate
			{
				UseSpecificBlip = SpecBlips.Checked;
				Config.SetValue("Setup", "UseSpecificBlip", UseSpecificBlip);
				Config.Save();
				UI.Notification.Show("Use Specific Blips set to " + UseSpecificBlip);
			};
			// OnTick reads this to choose between the two auto-save branches and to gate the mod
			// writes in its loop.
			NativeCheckboxItem OnlySaveAtLSC = new NativeCheckboxItem("Only Save Mods At LSC");
			SettingsMenu.Add(OnlySaveAtLSC);
			OnlySaveAtLSC.Checked = OnlySaveVehicleModTypesInLSC;
			OnlySaveAtLSC.Activated += delegate
			{
				OnlySaveVehicleModTypesInLSC = OnlySaveAtLSC.Checked;
				Config.SetValue("Setup", "OnlySaveVehicleModTypesInLSC", OnlySaveVehicleModTypesInLSC);
				Config.Save();
				UI.Notification.Show("Only Save Vehicle Mods In LSC set to " + OnlySaveVehicleModTypesInLSC);
			};
			// Holds one submenu per saved entry, added by SetupServices and AddVehicleToMenu.
			SavedVehiclesMenu = new NativeMenu("~b~Persistent Rides~w~", "Saved Vehicles");
			mainMenu.AddSubMenu(SavedVehiclesMenu);
			modLemonUIObjectPool.Add(SavedVehiclesMenu);
			GLemonUIMenusNativeMenus.Add(SavedVehiclesMenu);
			// UnusedItemsMenu is created but not registered in the pool or any menu.
			UnusedItemsMenu = new NativeMenu("~b~Persistent Rides~w~", "Unused Items");
			SetupServices();
			// Runs after SetupServices so that the per-vehicle submenus it added also get the
			// banner.
			for (int i = 0; i < GLemonUIMenusNativeMenus.Count; i++)
			{
				SetBanner(GLemonUIMenusNativeMenus[i]);
			}
		}

		/// <summary>
		/// Returns the position of a vehicle node near desiredPos, optionally moved to the next
		/// sidewalk point. Callers compare the result with the player's position, treating a node
		/// 50 or more units away as too far from a road.
		/// </summary>
		public static Vector3 GenerateSpawnPos(Vector3 desiredPos, Nodetype roadtype, bool sidewalk)
		{
			Vector3 result = Vector3.Zero;
			bool offroad = false;
			OutputArgument outputArgument = new OutputArgument();
			int nth = 1;
			int nodeFlags = 0;
			// Node flags per road type: AnyRoad and Offroad share 1, Road uses 0 and Water uses 3.
			// Offroad also turns on the search below.
			if (roadtype == Nodetype.AnyRoad)
			{
				nodeFlags = 1;
			}
			if (roadtype == Nodetype.Road)
			{
				nodeFlags = 0;
			}
			if (roadtype == Nodetype.Offroad)
			{
				nodeFlags = 1;
				offroad = true;
			}
			if (roadtype == Nodetype.Water)
			{
				nodeFlags = 3;
			}
			// Starts with the closest node, nth 1.
			int nodeId = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, desiredPos.X, desiredPos.Y, desiredPos.Z, nth, nodeFlags, 300f, 300f);
			if (offroad)
			{
				// Offroad walks outward node by node until it finds one the game reports as
				// switched off. It gives up when nth reaches 500 and keeps the last node looked
				// at.
				while (!Function.Call<bool>(Hash.GET_VEHICLE_NODE_IS_SWITCHED_OFF, nodeId) && nth < 500)
				{
					nth++;
					nodeId = Function.Call<int>(Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID, desiredPos.X, desiredPos.Y, desiredPos.Z, nth, nodeFlags, 300f, 300f);
				}
			}
			// Callers treat a result within 10 units of the origin as no node found and retry.
			Function.Call(Hash.GET_VEHICLE_NODE_POSITION, nodeId, outputArgument);
			result = outputArgument.GetResult<Vector3>();
			if (sidewalk)
			{
				result = World.GetNextPositionOnSidewalk(result);
			}
			return result;
		}

		/// <summary>
		/// Requests the model and, if the game knows it, waits in 50 ms steps until it has loaded.
		/// The wait has no limit, and Wait pauses this script, so a tick or menu handler that calls
		/// this stalls until the model streams in. A model the game does not know is released and
		/// returned anyway.
		/// </summary>
		public Model RequestModel(string Name)
		{
			Model model = new Model(Name);
			model.Request(250);
			if (model.IsInCdImage && model.IsValid)
			{
				while (!model.IsLoaded)
				{
					Wait(50);
				}
				return model;
			}
			model.MarkAsNoLongerNeeded();
			return model;
		}

		/// <summary>
		/// Same as the string overload, for a model given as a hash.
		/// </summary>
		public Model RequestModel(int Name)
		{
			Model model = new Model(Name);
			model.Request(250);
			if (model.IsInCdImage && model.IsValid)
			{
				while (!model.IsLoaded)
				{
					Wait(50);
				}
				return model;
			}
			model.MarkAsNoLongerNeeded();
			return model;
		}

		/// <summary>
		/// Builds one submenu for each entry in SavedVehiclesList at start. Each handler captures
		/// that entry V and the item objects, so later actions affect the same entry even after
		/// other entries are added or removed. AddVehicleToMenu repeats this body for entries
		/// created at runtime, so any change here must be made there too.
		/// </summary>
		private void SetupServices()
		{
			foreach (SavedVehicle V in SavedVehiclesList)
			{
				// Named after the ini file name, which includes the .ini extension for entries
				// loaded at start.
				NativeMenu submenu1 = new NativeMenu("~b~Persistent Rides~w~", V.IniName ?? "");
				SavedVehiclesMenu.AddSubMenu(submenu1);
				modLemonUIObjectPool.Add(submenu1);
				GLemonUIMenusNativeMenus.Add(submenu1);
				NativeItem MechDeliver = new NativeItem("Mechanic Deliver Vehicle");
				submenu1.Add(MechDeliver);
				NativeItem MechWaypoint = new NativeItem("Mechanic Drive To Waypoint");
				submenu1.Add(MechWaypoint);
				// Sends a mechanic to drive the saved vehicle to the map waypoint, using route
				// type 1.
				MechWaypoint.Activated += delegate
				{
					// Refuses when the nearest vehicle node is 50 or more units from the player.
					if (GetDistance_VDIST2(GenerateSpawnPos(Game.Player.Character.Position, Nodetype.AnyRoad, sidewalk: false), Game.Player.Character.Position, "<", 50f))
					{
						Vector3 waypointPosition = World.WaypointPosition;
						if (GetDistance_VDIST2(waypointPosition, new Vector3(0f, 0f, 0f), "<=", 10f))
						{
							UI.Notification.Show("No Waypoint set! Cannot Deliver Vehicle to your Waypoint");
							return;
						}
						UI.Notification.Show("X Point : " + waypointPosition);
						// The focus is moved to the waypoint so the world streams there. The loop
						// exits as soon as the waypoint is more than 10 units from the origin, and
						// the waypoint position is read only once, so the first pass ends it: with
						// no waypoint set the position is the origin, which is refused above.
						for (int i = 0; i < 1000; i++)
						{
							Function.Call(Hash.SET_FOCUS_POS_AND_VEL, waypointPosition.X, waypointPosition.Y, waypointPosition.Z, 0f, 0f, 0f);
							V.MarkedPoint = waypointPosition;
							if (GetDistance_VDIST2(V.MarkedPoint, new Vector3(0f, 0f, 0f), ">", 10f))
							{
								break;
							}
						}
						Function.Call(Hash.CLEAR_FOCUS);
						// Retries the ground height while the marked Z is exactly 0 or 1000,
						// moving the focus height to j on each pass. Any other Z ends the loop,
						// and after 1000 passes the last value is kept.
						for (int j = 0; j < 1000; j++)
						{
							if (V.MarkedPoint.Z == 1000f)
							{
								V.MarkedPoint = new Vector3(waypointPosition.X, waypointPosition.Y, World.GetGroundHeight(waypointPosition));
								Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.MarkedPoint.X, V.MarkedPoint.Y, j, 0f, 0f, 0f);
								continue;
							}
							if (V.MarkedPoint.Z != 0f)
							{
								break;
							}
							V.MarkedPoint = new Vector3(waypointPosition.X, waypointPosition.Y, World.GetGroundHeight(waypointPosition));
							Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.MarkedPoint.X, V.MarkedPoint.Y, j, 0f, 0f, 0f);
						}
						Function.Call(Hash.CLEAR_FOCUS);
						UI.Notification.Show("Choosen Point : " + V.MarkedPoint);
						// Any earlier mechanic and spawned vehicle are removed first, so a
						// repeated request starts from a clean state.
						if (V.Mechanic != null)
						{
							V.Mechanic.Delete();
						}
						if (V.SaveVeh != null)
						{
							V.SaveVeh.Delete();
						}
						// Route type 1 makes OnTick steer toward MarkedPoint.
						// MechanicDeliveringVehicle stops OnTick from spawning, respawning or
						// despawning the vehicle while the delivery runs.
						V.MechanicRouteType = 1;
						V.MechanicDeliveringVehicle = true;
						// Spawns the vehicle at the entry's stored position. The mechanic is then
						// created at the same spot and seated as driver.
						V.CreateSavedVeh();
						V.Mechanic = World.CreatePed(RequestModel("ig_pilot"), V.Position, V.Heading);
						if (V.SaveVeh != null)
						{
							V.Mechanic.SetIntoVehicle(V.SaveVeh, VehicleSeat.Driver);
						}
						else
						{
							// If no vehicle was spawned, the handler stops here.
							return;
						}
						// Focus moves to the vehicle so that nearby nodes stream in. Each pass
						// snaps the vehicle onto its nearest node and waits one tick, stopping
						// once the node lookup returns a point more than 10 units from the origin.
						Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.SaveVeh.Position.X, V.SaveVeh.Position.Y, V.SaveVeh.Position.Z, 0f, 0f, 0f);
						for (int k = 0; k < 1000; k++)
						{
							V.SaveVeh.Position = GenerateSpawnPos(V.SaveVeh.Position, Nodetype.AnyRoad, sidewalk: false);
							if (GetDistance_VDIST2(V.SaveVeh.Position, new Vector3(0f, 0f, 0f), ">", 10f))
							{
								UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Waypoint!");
								Function.Call(Hash.CLEAR_FOCUS);
								return;
							}
							Wait(1);
						}
						Function.Call(Hash.CLEAR_FOCUS);
						UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Waypoint!");
					}
					else
					{
						UI.Notification.Show("Too Far away from nearest Vehicle Node! Cannot Deliver Vehicle to your Waypoint");
					}
				};
				NativeItem SetVehiclePosition = new NativeItem("Set Vehicle Position To Player Position");
				submenu1.Add(SetVehiclePosition);
				// Moves the stored spot to where the player stands and writes the position and
				// heading to the ini. The entry's Heading property and the live vehicle are left
				// unchanged; the new position is used the next time the vehicle is spawned.
				SetVehiclePosition.Activated += delegate
				{
					V.Position = Game.Player.Character.Position;
					V.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", V.Position.ToString());
					V.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", Game.Player.Character.Heading.ToString());
					V.SaveCarData.Config.Save();
				};
				// Same flow as the waypoint item but with route type 0, so OnTick drives the
				// vehicle toward the player's current position, re-aimed every 26 ticks.
				MechDeliver.Activated += delegate
				{
					if (GetDistance_VDIST2(GenerateSpawnPos(Game.Player.Character.Position, Nodetype.AnyRoad, sidewalk: false), Game.Player.Character.Position, "<", 50f))
					{
						if (V.Mechanic != null)
						{
							V.Mechanic.Delete();
						}
						if (V.SaveVeh != null)
						{
							V.SaveVeh.Delete();
						}
						V.MechanicRouteType = 0;
						V.MechanicDeliveringVehicle = true;
						V.CreateSavedVeh();
						V.Mechanic = World.CreatePed(RequestModel("ig_pilot"), V.Position, V.Heading);
						if (V.SaveVeh != null)
						{
							V.Mechanic.SetIntoVehicle(V.SaveVeh, VehicleSeat.Driver);
							Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.SaveVeh.Position.X, V.SaveVeh.Position.Y, V.SaveVeh.Position.Z, 0f, 0f, 0f);
							for (int l = 0; l < 1000; l++)
							{
								V.SaveVeh.Position = GenerateSpawnPos(V.SaveVeh.Position, Nodetype.AnyRoad, sidewalk: false);
								// The true-distance test against 10 matches the squared test the
								// other handlers use.
								if (GetDistance(V.SaveVeh.Position, new Vector3(0f, 0f, 0f)) > 10f)
								{
									UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Location!");
									Function.Call(Hash.CLEAR_FOCUS);
									return;
								}
								Wait(1);
							}
						}
						else
						{
							return;
						}
						Function.Call(Hash.CLEAR_FOCUS);
						UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Location!");
					}
					else
					{
						UI.Notification.Show("Too Far away from nearest Vehicle Node! Cannot Deliver Vehicle to Player");
					}
				};
				NativeItem TPVehicle = new NativeItem("Teleport to Vehicle");
				submenu1.Add(TPVehicle);
				NativeItem Delete = new NativeItem("~r~Delete Vehicle~w~");
				submenu1.Add(Delete);
				Delete.Description = "~y~Warning~w~ This operation cannot be undone";
				// Places the player at the stored position, which OnTick refreshes from the live
				// vehicle while it is within 100 units of the player.
				TPVehicle.Activated += delegate
				{
					Game.Player.Character.Position = V.Position;
				};
				Delete.Activated += delegate
				{
					// Delete removes the file and the entity, then drops the entry from the list.
					// The submenu stays, renamed as deleted and emptied of its items.
					submenu1.Visible = false;
					submenu1.Name = V.IniName + "_~r~(DELETED)~W~";
					submenu1.Remove(Delete);
					submenu1.Remove(TPVehicle);
					submenu1.Remove(MechDeliver);
					submenu1.Remove(MechWaypoint);
					submenu1.Remove(SetVehiclePosition);
					SavedVehiclesMenu.Visible = true;
					// Removes the ride file, then the spawned vehicle and the blip. The entry
					// drops out of the OnTick loop from its next pass.
					File.Delete(V.SavePath);
					if (V.SaveVeh != null)
					{
						V.SaveVeh.Delete();
					}
					if (V.Blip != null)
					{
						V.Blip.Delete();
					}
					// Menu handlers fire from Process in OnTick, before the loop over
					// SavedVehiclesList, so this removal happens outside that enumeration.
					SavedVehiclesList.Remove(V);
				};
			}
		}

		/// <summary>
		/// Every menu receives the same RectangleGUI object, so a change to it shows on all
		/// banners.
		/// </summary>
		public void SetBanner(NativeMenu menu)
		{
			menu.Banner = RectangleGUI;
		}

		/// <summary>
		/// An opaque black rectangle 108 units high.
		/// </summary>
		public void CreateBanner()
		{
			RectangleGUI = new ScaledRectangle(new System.Drawing.Point(0, 0), new System.Drawing.Size(0, 108));
			RectangleGUI.Color = System.Drawing.Color.FromArgb(255, 0, 0, 0);
		}

		/// <summary>
		/// Closes the phone, then toggles the main menu, so answering again while the menu is open
		/// hides it.
		/// </summary>
		public void loadMenu(iFruitContact contact)
		{
			ifruit.Close();
			mainMenu.Visible = !mainMenu.Visible;
		}

		/// <summary>
		/// Removes what the script spawned when it stops: mechanics, blips and every spawned
		/// vehicle except the one the player is sitting in, which stays in the world. Focus is
		/// cleared first in case a delivery handler left it moved.
		/// </summary>
		private void OnShutdown(object sender, EventArgs e)
		{
			Function.Call(Hash.CLEAR_FOCUS);
			foreach (SavedVehicle savedVehicles in SavedVehiclesList)
			{
				if (savedVehicles.Mechanic != null)
				{
					savedVehicles.Mechanic.Delete();
				}
				if (savedVehicles.Blip != null)
				{
					savedVehicles.Blip.Delete();
				}
				if (savedVehicles.SaveVeh == null)
				{
					continue;
				}
				if (Game.Player.Character.CurrentVehicle != savedVehicles.SaveVeh)
				{
					savedVehicles.SaveVeh.Delete();
				}
			}
		}

		/// <summary>
		/// Takes the square root of the squared VDIST2 result. For (0,0,0) and (3,4,0), VDIST2
		/// gives 25 and this returns 5.
		/// </summary>
		public static float GetDistance(Vector3 position1, Vector3 position2)
		{
			var result = Function.Call<float>(Hash.VDIST2, position1.X, position1.Y, position1.Z, position2.X, position2.Y, position2.Z);
			result = (float)Math.Sqrt(result);
			return result;
		}

		/// <summary>
		/// Compares the squared distance with Radius squared, avoiding a square root. With Radius
		/// 50 the bound is 2500, so a point 40 units away (1600) passes "&lt;". Sign must be
		/// "&lt;=", "&lt;", "&gt;=" or "&gt;"; any other text returns false.
		/// </summary>
		public static bool GetDistance_VDIST2(Vector3 position1, Vector3 position2, string Sign, float Radius)
		{
			bool result = false;
			float radiusSquared = Radius * Radius;
			float distanceSquared = Function.Call<float>(Hash.VDIST2, position1.X, position1.Y, position1.Z, position2.X, position2.Y, position2.Z);
			if (Sign.Equals("<="))
			{
				if (distanceSquared <= radiusSquared)
				{
					result = true;
				}
			}
			if (Sign.Equals("<"))
			{
				if (distanceSquared < radiusSquared)
				{
					result = true;
				}
			}
			if (Sign.Equals(">="))
			{
				if (distanceSquared >= radiusSquared)
				{
					result = true;
				}
			}
			if (Sign.Equals(">"))
			{
				if (distanceSquared > radiusSquared)
				{
					result = true;
				}
			}
			return result;
		}

		/// <summary>
		/// Projects a world point to screen coordinates, read from the native's two float outputs.
		/// </summary>
		private Vector2 World3DToScreen2d(Vector3 pos)
		{
			OutputArgument outputArgument = new OutputArgument();
			OutputArgument outputArgument2 = new OutputArgument();
			Function.Call<bool>(Hash.GET_SCREEN_COORD_FROM_WORLD_COORD, pos.X, pos.Y, pos.Z, outputArgument, outputArgument2);
			return new Vector2(outputArgument.GetResult<float>(), outputArgument2.GetResult<float>());
		}

		/// <summary>
		/// Requests the texture dictionary on every call and draws only once it has loaded, so the
		/// first calls may draw nothing. Since the sprite is drawn for one frame only, this must be
		/// called every tick.
		/// </summary>
		private static void drawSprite2(string textureDict, string textureName, float screenX, float screenY, float width, float height, int r, int g, int b, int alpha)
		{
			Function.Call(Hash.REQUEST_STREAMED_TEXTURE_DICT, textureDict, 0);
			if (Function.Call<bool>(Hash.HAS_STREAMED_TEXTURE_DICT_LOADED, textureDict))
			{
				Function.Call(Hash.DRAW_SPRITE, textureDict, textureName, screenX, screenY, width, height, 0, r, g, b, alpha, 0);
			}
		}

		/// <summary>
		/// One-frame text draw. The colour and scale apply only to this text command, so the call
		/// must repeat every tick to keep the text visible.
		/// </summary>
		private void drawText(string text, float x, float y, float scale, int r, int g, int b)
		{
			Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT, "STRING");
			Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
			Function.Call(Hash.SET_TEXT_COLOUR, r, g, b, 255);
			Function.Call(Hash.SET_TEXT_SCALE, 0f, scale);
			Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_TEXT, x, y, 0.1);
		}

		/// <summary>
		/// Returns the stored index for a mod slot, or -1 for slots with no field.
		/// </summary>
		public int GetModSaveCarId(VehicleModType Mod, SaveCar SC)
		{
			// Each listed slot maps to one SaveCar field. CheckSave compares the value returned
			// here with the live mod index of the same slot.
			int result = -1;
			if (Mod == VehicleModType.Aerials)
			{
				result = SC.AerialsId;
			}
			if (Mod == VehicleModType.AirFilter)
			{
				result = SC.AirfilterId;
			}
			if (Mod == VehicleModType.ArchCover)
			{
				result = SC.ArchCoverId;
			}
			if (Mod == VehicleModType.Armor)
			{
				result = SC.ArmorId;
			}
			if (Mod == VehicleModType.RearWheel)
			{
				result = SC.BackWheelsId;
			}
			if (Mod == VehicleModType.Brakes)
			{
				result = SC.BrakesId;
			}
			if (Mod == VehicleModType.ColumnShifterLevers)
			{
				result = SC.ColumnShifterLeversId;
			}
			if (Mod == VehicleModType.Dashboard)
			{
				result = SC.DashboardId;
			}
			if (Mod == VehicleModType.DialDesign)
			{
				result = SC.DialDesignId;
			}
			if (Mod == VehicleModType.DoorSpeakers)
			{
				result = SC.DoorSpeekersId;
			}
			if (Mod == VehicleModType.Engine)
			{
				result = SC.EngineId;
			}
			if (Mod == VehicleModType.EngineBlock)
			{
				result = SC.EngineBlockId;
			}
			if (Mod == VehicleModType.Exhaust)
			{
				result = SC.ExaustId;
			}
			if (Mod == VehicleModType.Fender)
			{
				result = SC.FenderId;
			}
			if (Mod == VehicleModType.Frame)
			{
				result = SC.FrameId;
			}
			if (Mod == VehicleModType.FrontBumper)
			{
				result = SC.FrontBumperId;
			}
			if (Mod == VehicleModType.FrontWheel)
			{
				result = SC.FrontWheelsId;
			}
			if (Mod == VehicleModType.Grille)
			{
				result = SC.GrilleId;
			}
			if (Mod == VehicleModType.Hood)
			{
				result = SC.HoodId;
			}
			if (Mod == VehicleModType.Horns)
			{
				result = SC.HornsId;
			}
			if (Mod == VehicleModType.Hydraulics)
			{
				result = SC.HydralicsId;
			}
			if (Mod == VehicleModType.Livery)
			{
				result = SC.LiveryId;
			}
			if (Mod == VehicleModType.Ornaments)
			{
				result = SC.OrnamentsId;
			}
			if (Mod == VehicleModType.Plaques)
			{
				result = SC.PlaquesId;
			}
			if (Mod == VehicleModType.PlateHolder)
			{
				result = SC.Plateholder;
			}
			if (Mod == VehicleModType.RearBumper)
			{
				result = SC.RearBumperId;
			}
			if (Mod == VehicleModType.RightFender)
			{
				result = SC.RightFenderId;
			}
			if (Mod == VehicleModType.Roof)
			{
				result = SC.RoofId;
			}
			if (Mod == VehicleModType.Seats)
			{
				result = SC.SeatsId;
			}
			if (Mod == VehicleModType.SideSkirt)
			{
				result = SC.SideSkirt;
			}
			if (Mod == VehicleModType.Speakers)
			{
				result = SC.speakers;
			}
			if (Mod == VehicleModType.Spoilers)
			{
				result = SC.SpoilersId;
			}
			if (Mod == VehicleModType.SteeringWheels)
			{
				result = SC.SteeringWheelId;
			}
			if (Mod == VehicleModType.Struts)
			{
				result = SC.StrutId;
			}
			if (Mod == VehicleModType.Suspension)
			{
				result = SC.SuspensionId;
			}
			if (Mod == VehicleModType.Tank)
			{
				result = SC.TankId;
			}
			if (Mod == VehicleModType.Transmission)
			{
				result = SC.TransmissionId;
			}
			if (Mod == VehicleModType.Trim)
			{
				result = SC.TrimId;
			}
			if (Mod == VehicleModType.TrimDesign)
			{
				result = SC.TrimDesignId;
			}
			if (Mod == VehicleModType.Trunk)
			{
				result = SC.TrunkId;
			}
			if (Mod == VehicleModType.VanityPlates)
			{
				result = SC.VanityPlatesId;
			}
			if (Mod == VehicleModType.Windows)
			{
				result = SC.WindowId;
			}
			if (Mod == VehicleModType.Trim)
			{
				result = SC.TrimId;
			}
			return result;
		}

		/// <summary>
		/// Reports whether X.SaveVeh differs from the values stored in X.SaveCarData: the toggles,
		/// xenon colour, neons, paint colours and the index of each slot GetModSaveCarId knows. It
		/// also returns true when the vehicle is not the player's current vehicle. OnTick calls it
		/// on the LastSavedVehicle snapshot: if a spoiler is changed after the snapshot was taken,
		/// the live index no longer equals SpoilersId and the vehicle gets saved.
		/// </summary>
		public bool CheckSave(SavedVehicle X)
		{
			bool changed = false;
			// Both X.SaveVeh and X.SaveCarData must be set. The snapshot constructor fills both.
			if (X.SaveVeh.Mods[VehicleToggleModType.Turbo].IsInstalled != X.SaveCarData.TurboActive)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods[VehicleToggleModType.XenonHeadlights].IsInstalled != X.SaveCarData.HasXenonLights)
			{
				changed = true;
			}
			if (Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, X.SaveVeh) != X.SaveCarData.LightColor)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Right) != X.SaveCarData.RightNeonOn)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Left) != X.SaveCarData.LeftNeonOn)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Back) != X.SaveCarData.BackNeonOn)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Front) != X.SaveCarData.FrontNeonOn)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.NeonLightsColor != X.SaveCarData.NeonColour)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.PrimaryColor != X.SaveCarData.PrimaryColor)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.PearlescentColor != X.SaveCarData.PearlCent)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.SecondaryColor != X.SaveCarData.SecondaryColor)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.DashboardColor != X.SaveCarData.DashBoardColour)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.TrimColor != X.SaveCarData.TrimColor)
			{
				changed = true;
			}
			if (X.SaveVeh.Mods.RimColor != X.SaveCarData.Wheelcolour)
			{
				changed = true;
			}
			// A vehicle other than the current one counts as changed. The || chain stops at the
			// first slot whose index differs.
			if (X.SaveVeh != Game.Player.Character.CurrentVehicle || changed || !(X.SaveVeh.Mods[VehicleModType.Spoilers].Index == GetModSaveCarId(VehicleModType.Spoilers, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.FrontBumper].Index == GetModSaveCarId(VehicleModType.FrontBumper, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.RearBumper].Index == GetModSaveCarId(VehicleModType.RearBumper, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.SideSkirt].Index == GetModSaveCarId(VehicleModType.SideSkirt, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Exhaust].Index == GetModSaveCarId(VehicleModType.Exhaust, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Frame].Index == GetModSaveCarId(VehicleModType.Frame, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Grille].Index == GetModSaveCarId(VehicleModType.Grille, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Hood].Index == GetModSaveCarId(VehicleModType.Hood, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Fender].Index == GetModSaveCarId(VehicleModType.Fender, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.RightFender].Index == GetModSaveCarId(VehicleModType.RightFender, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Roof].Index == GetModSaveCarId(VehicleModType.Roof, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Engine].Index == GetModSaveCarId(VehicleModType.Engine, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Brakes].Index == GetModSaveCarId(VehicleModType.Brakes, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Transmission].Index == GetModSaveCarId(VehicleModType.Transmission, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Horns].Index == GetModSaveCarId(VehicleModType.Horns, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Suspension].Index == GetModSaveCarId(VehicleModType.Suspension, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Armor].Index == GetModSaveCarId(VehicleModType.Armor, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.FrontWheel].Index == GetModSaveCarId(VehicleModType.FrontWheel, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.RearWheel].Index == GetModSaveCarId(VehicleModType.RearWheel, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.PlateHolder].Index == GetModSaveCarId(VehicleModType.PlateHolder, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.VanityPlates].Index == GetModSaveCarId(VehicleModType.VanityPlates, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.TrimDesign].Index == GetModSaveCarId(VehicleModType.TrimDesign, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Ornaments].Index == GetModSaveCarId(VehicleModType.Ornaments, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Dashboard].Index == GetModSaveCarId(VehicleModType.Dashboard, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.DialDesign].Index == GetModSaveCarId(VehicleModType.DialDesign, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.DoorSpeakers].Index == GetModSaveCarId(VehicleModType.DoorSpeakers, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Seats].Index == GetModSaveCarId(VehicleModType.Seats, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.SteeringWheels].Index == GetModSaveCarId(VehicleModType.SteeringWheels, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.ColumnShifterLevers].Index == GetModSaveCarId(VehicleModType.ColumnShifterLevers, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Plaques].Index == GetModSaveCarId(VehicleModType.Plaques, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Speakers].Index == GetModSaveCarId(VehicleModType.Speakers, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Trunk].Index == GetModSaveCarId(VehicleModType.Trunk, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Hydraulics].Index == GetModSaveCarId(VehicleModType.Hydraulics, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.EngineBlock].Index == GetModSaveCarId(VehicleModType.EngineBlock, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.AirFilter].Index == GetModSaveCarId(VehicleModType.AirFilter, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Struts].Index == GetModSaveCarId(VehicleModType.Struts, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.ArchCover].Index == GetModSaveCarId(VehicleModType.ArchCover, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Aerials].Index == GetModSaveCarId(VehicleModType.Aerials, X.SaveCarData)) || !(X.SaveVeh.Mods[VehicleModType.Trim].Index == GetModSaveCarId(VehicleModType.Trim, X.SaveCarData)))
			{
				changed = true;
			}
			return changed;
		}

		/// <summary>
		/// Returns Vector3.Zero when the game finds no safe ped coordinate, so callers can test the
		/// result against the origin.
		/// </summary>
		public static Vector3 GetSafeCoordForPed(Vector3 position, bool sidewalk, int flags)
		{
			OutputArgument outputArgument = new OutputArgument();
			return Function.Call<bool>(Hash.GET_SAFE_COORD_FOR_PED, position.X, position.Y, position.Z, sidewalk, outputArgument, flags) ? outputArgument.GetResult<Vector3>() : Vector3.Zero;
		}

		/// <summary>
		/// Builds the same submenu as SetupServices for an entry added at runtime.
		/// </summary>
		public void AddVehicleToMenu(SavedVehicle V)
		{
			// Named DisplayName_Plate, with no extension, unlike entries loaded at start.
			NativeMenu submenu1 = new NativeMenu("~b~Persistent Rides~w~", V.IniName ?? "");
			SavedVehiclesMenu.AddSubMenu(submenu1);
			modLemonUIObjectPool.Add(submenu1);
			// Added to the banner list, but the SetBanner loop in Setup has already run, so this
			// menu is not given RectangleGUI.
			GLemonUIMenusNativeMenus.Add(submenu1);
			NativeItem MechDeliver = new NativeItem("Mechanic Deliver Vehicle");
			submenu1.Add(MechDeliver);
			NativeItem MechWaypoint = new NativeItem("Mechanic Drive To Waypoint");
			submenu1.Add(MechWaypoint);
			// Waypoint delivery, the same as in SetupServices: route type 1, with the target kept
			// in MarkedPoint.
			MechWaypoint.Activated += delegate
			{
				if (GetDistance_VDIST2(GenerateSpawnPos(Game.Player.Character.Position, Nodetype.AnyRoad, sidewalk: false), Game.Player.Character.Position, "<", 50f))
				{
					Vector3 waypointPosition = World.WaypointPosition;
					if (GetDistance_VDIST2(waypointPosition, new Vector3(0f, 0f, 0f), "<=", 10f))
					{
						UI.Notification.Show("No Waypoint set! Cannot Deliver Vehicle to your Waypoint");
						return;
					}
					UI.Notification.Show("X Point : " + waypointPosition);
					// Same focus step as in SetupServices. The waypoint is read once, so the first
					// pass ends the loop.
					for (int i = 0; i < 1000; i++)
					{
						Function.Call(Hash.SET_FOCUS_POS_AND_VEL, waypointPosition.X, waypointPosition.Y, waypointPosition.Z, 0f, 0f, 0f);
						V.MarkedPoint = waypointPosition;
						if (GetDistance_VDIST2(V.MarkedPoint, new Vector3(0f, 0f, 0f), ">", 10f))
						{
							break;
						}
					}
					Function.Call(Hash.CLEAR_FOCUS);
					// Ground-height retry while Z is 0 or 1000, stepping the focus height with j.
					for (int j = 0; j < 1000; j++)
					{
						if (V.MarkedPoint.Z == 1000f)
						{
							V.MarkedPoint = new Vector3(waypointPosition.X, waypointPosition.Y, World.GetGroundHeight(waypointPosition));
							Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.MarkedPoint.X, V.MarkedPoint.Y, j, 0f, 0f, 0f);
							continue;
						}
						if (V.MarkedPoint.Z != 0f)
						{
							break;
						}
						V.MarkedPoint = new Vector3(waypointPosition.X, waypointPosition.Y, World.GetGroundHeight(waypointPosition));
						Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.MarkedPoint.X, V.MarkedPoint.Y, j, 0f, 0f, 0f);
					}
					Function.Call(Hash.CLEAR_FOCUS);
					UI.Notification.Show("Choosen Point : " + V.MarkedPoint);
					if (V.Mechanic != null)
					{
						V.Mechanic.Delete();
					}
					if (V.SaveVeh != null)
					{
						V.SaveVeh.Delete();
					}
					V.MechanicRouteType = 1;
					V.MechanicDeliveringVehicle = true;
					V.CreateSavedVeh();
					// The mechanic is spawned at the stored position, then seated as driver once
					// the vehicle exists.
					V.Mechanic = World.CreatePed(RequestModel("ig_pilot"), V.Position, V.Heading);
					if (V.SaveVeh != null)
					{
						V.Mechanic.SetIntoVehicle(V.SaveVeh, VehicleSeat.Driver);
					}
					else
					{
						return;
					}
					Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.SaveVeh.Position.X, V.SaveVeh.Position.Y, V.SaveVeh.Position.Z, 0f, 0f, 0f);
					// Snaps the spawned vehicle onto its nearest node, yielding one tick between
					// tries while the focused area streams in.
					for (int k = 0; k < 1000; k++)
					{
						V.SaveVeh.Position = GenerateSpawnPos(V.SaveVeh.Position, Nodetype.AnyRoad, sidewalk: false);
						if (GetDistance_VDIST2(V.SaveVeh.Position, new Vector3(0f, 0f, 0f), ">", 10f))
						{
							UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Waypoint!");
							Function.Call(Hash.CLEAR_FOCUS);
							return;
						}
						Wait(1);
					}
					Function.Call(Hash.CLEAR_FOCUS);
					UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Waypoint!");
				}
				else
				{
					UI.Notification.Show("Too Far away from nearest Vehicle Node! Cannot Deliver Vehicle to your Waypoint");
				}
			};
			NativeItem SetVehiclePosition = new NativeItem("Set Vehicle Position To Player Position");
			submenu1.Add(SetVehiclePosition);
			// Stores the player's position and heading in the ini; only Position is updated on the
			// entry itself.
			SetVehiclePosition.Activated += delegate
			{
				V.Position = Game.Player.Character.Position;
				V.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", V.Position.ToString());
				V.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", Game.Player.Character.Heading.ToString());
				V.SaveCarData.Config.Save();
			};
			// Delivery to the player with route type 0. If the spawn fails, the handler returns
			// before moving the focus.
			MechDeliver.Activated += delegate
			{
				if (GetDistance_VDIST2(GenerateSpawnPos(Game.Player.Character.Position, Nodetype.AnyRoad, sidewalk: false), Game.Player.Character.Position, "<", 50f))
				{
					if (V.Mechanic != null)
					{
						V.Mechanic.Delete();
					}
					if (V.SaveVeh != null)
					{
						V.SaveVeh.Delete();
					}
					V.MechanicRouteType = 0;
					V.MechanicDeliveringVehicle = true;
					V.CreateSavedVeh();
					V.Mechanic = World.CreatePed(RequestModel("ig_pilot"), V.Position, V.Heading);
					if (V.SaveVeh != null)
					{
						V.Mechanic.SetIntoVehicle(V.SaveVeh, VehicleSeat.Driver);
					}
					else
					{
						return;
					}
					Function.Call(Hash.SET_FOCUS_POS_AND_VEL, V.SaveVeh.Position.X, V.SaveVeh.Position.Y, V.SaveVeh.Position.Z, 0f, 0f, 0f);
					for (int i = 0; i < 1000; i++)
					{
						V.SaveVeh.Position = GenerateSpawnPos(V.SaveVeh.Position, Nodetype.AnyRoad, sidewalk: false);
						if (GetDistance_VDIST2(V.SaveVeh.Position, new Vector3(0f, 0f, 0f), ">", 10f))
						{
							UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Location!");
							Function.Call(Hash.CLEAR_FOCUS);
							return;
						}
						Wait(1);
					}
					Function.Call(Hash.CLEAR_FOCUS);
					UI.Notification.Show("~b~Persistent Rides~w~ : Delivering your " + V.SaveVeh.LocalizedName + " To your Location!");
				}
				else
				{
					UI.Notification.Show("Too Far away from nearest Vehicle Node! Cannot Deliver Vehicle to Player");
				}
			};
			NativeItem TPVehicle = new NativeItem("Teleport to Vehicle");
			submenu1.Add(TPVehicle);
			NativeItem Delete = new NativeItem("~r~Delete Vehicle~w~");
			submenu1.Add(Delete);
			Delete.Description = "~y~Warning~w~ This operation cannot be undone";
			TPVehicle.Activated += delegate
			{
				Game.Player.Character.Position = V.Position;
			};
			// Same removal as in SetupServices: the file, vehicle and blip go, the entry leaves
			// SavedVehiclesList, and the emptied submenu stays under its (DELETED) name.
			Delete.Activated += delegate
			{
				submenu1.Visible = false;
				SavedVehiclesMenu.Visible = true;
				submenu1.Name = V.IniName + "_~r~(DELETED)~W~";
				submenu1.Remove(Delete);
				submenu1.Remove(TPVehicle);
				submenu1.Remove(MechDeliver);
				submenu1.Remove(MechWaypoint);
				submenu1.Remove(SetVehiclePosition);
				File.Delete(V.SavePath);
				if (V.SaveVeh != null)
				{
					V.SaveVeh.Delete();
				}
				if (V.Blip != null)
				{
					V.Blip.Delete();
				}
				SavedVehiclesList.Remove(V);
			};
		}

		/// <summary>
		/// Shows help text for this frame only, so it must be called each tick to stay on screen.
		/// </summary>
		private void DisplayHelpTextThisFrame(string text)
		{
			Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "STRING");
			Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, text);
			Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 1, -1);
		}

		/// <summary>
		/// Feeds the text in pieces of at most 99 characters, so 250 characters go in as 99, 99 and
		/// 52. Shape is passed as the last argument of the display call.
		/// </summary>
		public void DisplayHelpTextThisFrame(string helpText, int Shape)
		{
			Function.Call(Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP, "CELL_EMAIL_BCON");
			int chunkLength = 99;
			for (int i = 0; i < helpText.Length; i += chunkLength)
			{
				Function.Call(Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME, helpText.Substring(i, Math.Min(chunkLength, helpText.Length - i)));
			}
			Function.Call(Hash.END_TEXT_COMMAND_DISPLAY_HELP, 0, 0, 0, Shape);
		}

		/// <summary>
		/// Runs every tick in this order: helper-mod requests, shop detection and popup, phone and
		/// menu processing, auto-save of an unsaved current vehicle, then a pass over every saved
		/// entry for blips, saving, spawning, deliveries and despawning. Menu handlers fire inside
		/// Process, before the entry loop, so changes they make to SavedVehiclesList land before
		/// the loop enumerates it. The method is unsafe because GET_HUD_COLOUR writes into locals
		/// through pointers.
		/// </summary>
		public unsafe void OnTick(object sender, EventArgs e)
		{
			// ModHelperState.MarkVehicleAsSwappedModel is a flag raised by the helper mod.
			// LastSwappedCar is picked in the loop further down, during the tick in which the flag
			// is seen, so the entry is rebound here on the following tick. The flag and the entry
			// are cleared after handling so the rebind happens once.
			if (ModHelperState.MarkVehicleAsSwappedModel == 1 && LastSwappedCar != null)
			{
				if (LastSwappedCar.Blip != null)
				{
					LastSwappedCar.Blip.Delete();
				}
				// Assumes the player is sitting in the swapped vehicle. The entry is rebound to it
				// and given a fresh SportsCar blip at its position.
				Vehicle currentVehicle = Game.Player.Character.CurrentVehicle;
				LastSwappedCar.SaveVeh = Game.Player.Character.CurrentVehicle;
				LastSwappedCar.Blip = World.CreateBlip(currentVehicle.Position);
				LastSwappedCar.Blip.Sprite = BlipSprite.SportsCar;
				LastSwappedCar.Blip.Scale = 0.75f;
				LastSwappedCar.Blip.IsShortRange = true;
				string rideName = currentVehicle.DisplayName + "_" + currentVehicle.Mods.LicensePlate;
				LastSwappedCar.Blip.Name = "PersistentRide : " + rideName;
				LastSwappedCar.BlipName = "PersistentRide : " + rideName;
				ModHelperState.MarkVehicleAsSwappedModel = 0;
				LastSwappedCar = null;
			}
			// Helper request to save a given vehicle. The vehicle's own attached blip is deleted
			// because the new entry creates one; the constructor writes the ini, and a submenu is
			// added.
			if (ModHelperState.SaveVehicleAsPersistantRide == 1 && ModHelperState.VehicleAsPersistantRide != null)
			{
				if (ModHelperState.VehicleAsPersistantRide.AttachedBlip != null)
				{
					ModHelperState.VehicleAsPersistantRide.AttachedBlip.Delete();
				}
				SavedVehicles.Add(ModHelperState.VehicleAsPersistantRide);
				SavedVehicle item = new SavedVehicle(ModHelperState.VehicleAsPersistantRide, ModHelperState.VehicleAsPersistantRide.Position, ModHelperState.VehicleAsPersistantRide.Heading);
				SavedVehiclesList.Add(item);
				AddVehicleToMenu(item);
				// Only the flag is reset; VehicleAsPersistantRide is left as it is, so each
				// request is handled once.
				ModHelperState.SaveVehicleAsPersistantRide = 0;
			}
			// Shop detection runs only in LSC-only mode, the only mode whose save checks read
			// InVehicleCustomizationInterior.
			if (OnlySaveVehicleModTypesInLSC)
			{
				Vector3 position = Game.Player.Character.Position;
				int interiorId = Function.Call<int>(Hash.GET_INTERIOR_AT_COORDS, position.X, position.Y, position.Z);
				// 0 means the player is in no interior. This is the only place the flag is
				// cleared, so moving from a listed interior into an unlisted one keeps it set.
				if (interiorId == 0)
				{
					InVehicleCustomizationInterior = false;
				}
				// The flag is set when the interior id is listed, MarkedOutside is false and the
				// native queried on the player returns non-zero.
				foreach (int LSCustomsInteriorId in LSCustomsInteriorIds)
				{
					if (LSCustomsInteriorId == interiorId && !MarkedOutside && Function.Call<int>((Hash)0x47C2A06D4F5F424B, Game.Player.Character) != 0)
					{
						InVehicleCustomizationInterior = true;
					}
				}
				// Help text lasts one frame, so it is redrawn every tick until ShowPopupDelay
				// passes. The text shown depends on which point is nearest.
				if (AleartedCustomization && Game.GameTime < ShowPopupDelay)
				{
					if (NearestCustomization == LosSantosCustoms1 || NearestCustomization == LosSantosCustoms2 || NearestCustomization == LosSantosCustoms3 || NearestCustomization == LosSantosCustoms4 || NearestCustomization == LosSantosCustoms5)
					{
						DisplayHelpTextThisFrame("Player's Vehicle modifications can be changed and automatically saved via the nearest ~BLIP_CAR_MOD_SHOP~", 1);
					}
					if (NearestCustomization == LosSantosCarMeet)
					{
						DisplayHelpTextThisFrame("Player's Vehicle modifications can be changed and automatically saved via the Los Santos Car Meet.\n~BLIP_INFO_ICON~ ~y~Requires Compatible Mod", 1);
					}
					if (NearestCustomization == BenniesCustoms)
					{
						DisplayHelpTextThisFrame("Player's Vehicle modifications can be changed and automatically saved via Benny's Original Motor Works.\n~BLIP_INFO_ICON~ ~y~Requires Compatible Mod", 1);
					}
				}
				// The nearest-point search starts at 9999, so a player farther than that from
				// every point leaves NearestCustomization unchanged.
				if (Game.Player.Character.CurrentVehicle != null)
				{
					float nearestDistance = 9999f;
					foreach (Vector3 customizeVehicleInterior in CustomizeVehicleInterior)
					{
						if (World.GetDistance(Game.Player.Character.Position, customizeVehicleInterior) < nearestDistance)
						{
							nearestDistance = World.GetDistance(Game.Player.Character.Position, customizeVehicleInterior);
							NearestCustomization = customizeVehicleInterior;
						}
					}
					// The alert starts on coming within 100 units, and the popup runs for 15
					// seconds from then: at GameTime 120000 it shows until 135000. Moving beyond
					// 100 clears the alert so the next approach shows it again; a distance of
					// exactly 100 does neither.
					if (!AleartedCustomization && World.GetDistance(Game.Player.Character.Position, NearestCustomization) < 100f)
					{
						ShowPopupDelay = Game.GameTime + 15000;
						AleartedCustomization = true;
					}
					if (AleartedCustomization && World.GetDistance(Game.Player.Character.Position, NearestCustomization) > 100f)
					{
						AleartedCustomization = false;
					}
				}
			}
			// Both calls must run every tick: Update drives the phone, and Process draws the menus
			// and fires their handlers.
			ifruit.Update();
			modLemonUIObjectPool.Process();
			if (Game.Player.Character.CurrentVehicle != null)
			{
				// Set only while it is 0 and never reset here, so it holds off snapshots and
				// auto-saves for 10 seconds after the player is first seen in a vehicle.
				if (LastVehicleCheckDelay == 0)
				{
					LastVehicleCheckDelay = Game.GameTime + 10000;
				}
				// Only vehicles that are not saved yet are snapshotted and checked.
				if (!SavedVehicles.Contains(Game.Player.Character.CurrentVehicle))
				{
					if (Game.GameTime >= LastVehicleCheckDelay)
					{
						// A new snapshot is taken when there is none or the player has changed
						// vehicles. It writes no file and makes no blip.
						if (LastSavedVehicle == null)
						{
							LastSavedVehicle = new SavedVehicle(Game.Player.Character.CurrentVehicle, Game.Player.Character.CurrentVehicle.Position, Game.Player.Character.CurrentVehicle.Heading, 0);
						}
						if (LastSavedVehicle != null && LastSavedVehicle.SaveVeh != Game.Player.Character.CurrentVehicle)
						{
							LastSavedVehicle = new SavedVehicle(Game.Player.Character.CurrentVehicle, Game.Player.Character.CurrentVehicle.Position, Game.Player.Character.CurrentVehicle.Heading, 0);
						}
					}
					// Auto-saves outside LSC-only mode when the live vehicle differs from its
					// snapshot. The vehicle must not be a business vehicle or one the helper has
					// in use, must be on the ground and must be driven by the player. The new
					// entry writes its ini, gets a blip and a submenu, and joins SavedVehicles so
					// it is not picked up again.
					if (Game.GameTime >= LastVehicleCheckDelay && CheckSave(LastSavedVehicle) && !OnlySaveVehicleModTypesInLSC && !ModHelperState.BusinessVehicles.Contains(Game.Player.Character.CurrentVehicle) && !Game.Player.Character.CurrentVehicle.IsInAir && Game.Player.Character.CurrentVehicle.Driver == Game.Player.Character && !SavedVehicles.Contains(Game.Player.Character.CurrentVehicle) && !ModHelperState.SavedVehiclesInUse.Contains(Game.Player.Character.CurrentVehicle))
					{
						UI.Notification.Show("~b~Persistent Rides~w~ : Modifications changed, Saving Vehicle : " + Game.Player.Character.CurrentVehicle.DisplayName);
						SavedVehicles.Add(Game.Player.Character.CurrentVehicle);
						SavedVehicle savedVehicle = new SavedVehicle(Game.Player.Character.CurrentVehicle, Game.Player.Character.CurrentVehicle.Position, Game.Player.Character.CurrentVehicle.Heading);
						SavedVehiclesList.Add(savedVehicle);
						AddVehicleToMenu(savedVehicle);
					}
					// LSC-only variant: the same save, allowed only while
					// InVehicleCustomizationInterior is true.
					if (OnlySaveVehicleModTypesInLSC && Game.GameTime >= LastVehicleCheckDelay && CheckSave(LastSavedVehicle) && InVehicleCustomizationInterior && !ModHelperState.BusinessVehicles.Contains(Game.Player.Character.CurrentVehicle) && !Game.Player.Character.CurrentVehicle.IsInAir && Game.Player.Character.CurrentVehicle.Driver == Game.Player.Character && !SavedVehicles.Contains(Game.Player.Character.CurrentVehicle) && !ModHelperState.SavedVehiclesInUse.Contains(Game.Player.Character.CurrentVehicle))
					{
						UI.Notification.Show("~b~Persistent Rides~w~ : Modifications changed, Saving Vehicle : " + Game.Player.Character.CurrentVehicle.DisplayName);
						SavedVehicles.Add(Game.Player.Character.CurrentVehicle);
						SavedVehicle savedVehicle2 = new SavedVehicle(Game.Player.Character.CurrentVehicle, Game.Player.Character.CurrentVehicle.Position, Game.Player.Character.CurrentVehicle.Heading);
						SavedVehiclesList.Add(savedVehicle2);
						AddVehicleToMenu(savedVehicle2);
					}
				}
			}
			// Per-entry pass. Nothing inside it adds entries to the list or removes them.
			foreach (SavedVehicle savedVehicles in SavedVehiclesList)
			{
				// Recorded here and rebound at the top of the next tick.
				if (ModHelperState.MarkVehicleAsSwappedModel == 1 && savedVehicles.SaveVeh == ModHelperState.SwappedModel)
				{
					LastSwappedCar = savedVehicles;
				}
				if (savedVehicles.Blip != null)
				{
					// Within 100 units the stored position follows the live vehicle, so the blip
					// and later spawns use the spot where it was left.
					if (savedVehicles.SaveVeh != null && GetDistance_VDIST2(savedVehicles.SaveVeh.Position, Game.Player.Character.Position, "<", 100f))
					{
						savedVehicles.Position = savedVehicles.SaveVeh.Position;
						savedVehicles.Heading = savedVehicles.SaveVeh.Heading;
					}
					// With specific blips on, the sprite, scale, range and name are rewritten
					// every tick from BlipID. With the setting off, they are reset only when the
					// sprite is not SportsCar.
					if (UseSpecificBlip)
					{
						savedVehicles.Blip.Sprite = (BlipSprite)savedVehicles.BlipID;
						savedVehicles.Blip.Scale = 0.75f;
						savedVehicles.Blip.IsShortRange = true;
						savedVehicles.Blip.Name = savedVehicles.BlipName;
					}
					if (!UseSpecificBlip && savedVehicles.Blip.Sprite != BlipSprite.SportsCar)
					{
						savedVehicles.Blip.Sprite = BlipSprite.SportsCar;
						savedVehicles.Blip.Scale = 0.75f;
						savedVehicles.Blip.IsShortRange = true;
						savedVehicles.Blip.Name = savedVehicles.BlipName;
					}
					// Alpha 0 hides the blip without removing it. The setting is reapplied every
					// tick, so toggling it takes effect at once.
					if (UseNoBlips)
					{
						savedVehicles.Blip.Alpha = 0;
					}
					if (!UseNoBlips)
					{
						savedVehicles.Blip.Alpha = 255;
					}
					savedVehicles.Blip.Position = savedVehicles.Position;
					// Three colour modes: by the current player model, by the stored Owner, or
					// plain white. With both flags on, none of these blocks runs and the colour
					// stays as it was.
					if (UseCharColor && !UsePlayerOwnedVehicles)
					{
						if (Game.Player.Character.Model == PedHash.Trevor)
						{
							// GET_HUD_COLOUR overwrites these starting values. The components are
							// then packed with red, green and blue in the top three bytes and 255
							// in the lowest, so red 1, green 2, blue 3 give 0x010203FF.
							int r4 = 255;
							int g = 163;
							int b = 87;
							int a = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 145, (void*)&r4, (void*)&g, (void*)&b, (void*)&a);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r4 << 24) + (g << 16) + (b << 8) + 255);
						}
						else if (Game.Player.Character.Model == PedHash.Franklin || Game.Player.Character.Model == new Model(-1357857450))
						{
							// Reached for the Franklin model or for one extra model given as a raw
							// hash.
							int r5 = 171;
							int g2 = 237;
							int b2 = 171;
							int a2 = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 144, (void*)&r5, (void*)&g2, (void*)&b2, (void*)&a2);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r5 << 24) + (g2 << 16) + (b2 << 8) + 255);
						}
						else if (Game.Player.Character.Model == PedHash.Michael)
						{
							int r6 = 101;
							int g3 = 180;
							int b3 = 212;
							int a3 = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 143, (void*)&r6, (void*)&g3, (void*)&b3, (void*)&a3);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r6 << 24) + (g3 << 16) + (b3 << 8) + 255);
						}
						else
						{
							savedVehicles.Blip.Color = BlipColor.White;
						}
					}
					// The letters T, F and M are written when the entry is saved while that model
					// is the player. None, or any other value, gives white.
					if (!UseCharColor && UsePlayerOwnedVehicles && savedVehicles.Owner != null)
					{
						if (savedVehicles.Owner.Equals("F"))
						{
							int r7 = 171;
							int g4 = 237;
							int b4 = 171;
							int a4 = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 144, (void*)&r7, (void*)&g4, (void*)&b4, (void*)&a4);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r7 << 24) + (g4 << 16) + (b4 << 8) + 255);
						}
						else if (savedVehicles.Owner.Equals("T"))
						{
							int r8 = 255;
							int g5 = 163;
							int b5 = 87;
							int a5 = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 145, (void*)&r8, (void*)&g5, (void*)&b5, (void*)&a5);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r8 << 24) + (g5 << 16) + (b5 << 8) + 255);
						}
						else if (savedVehicles.Owner.Equals("M"))
						{
							int r9 = 101;
							int g6 = 180;
							int b6 = 212;
							int a6 = 255;
							Function.Call(Hash.GET_HUD_COLOUR, 143, (void*)&r9, (void*)&g6, (void*)&b6, (void*)&a6);
							Function.Call(Hash.SET_BLIP_COLOUR, savedVehicles.Blip.Handle, (r9 << 24) + (g6 << 16) + (b6 << 8) + 255);
						}
						else
						{
							savedVehicles.Blip.Color = BlipColor.White;
						}
					}
					if (!UseCharColor && !UsePlayerOwnedVehicles)
					{
						savedVehicles.Blip.Color = BlipColor.White;
					}
				}
				// Save check for an entry the player has driven. CanSaveLastVehicle is set on each
				// tick the player sits in the vehicle (further down). This block fires on any
				// change, or as soon as the player is no longer in the vehicle, and then clears
				// the flag, so leaving the vehicle saves it once.
				if (savedVehicles.CanSaveLastVehicle && savedVehicles.SaveVeh != null)
				{
					bool changed = false;
					if (savedVehicles.SaveVeh.Mods[VehicleToggleModType.Turbo].IsInstalled != savedVehicles.SaveCarData.TurboActive)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods[VehicleToggleModType.XenonHeadlights].IsInstalled != savedVehicles.SaveCarData.HasXenonLights)
					{
						changed = true;
					}
					if (Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, savedVehicles.SaveVeh) != savedVehicles.SaveCarData.LightColor)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Right) != savedVehicles.SaveCarData.RightNeonOn)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Left) != savedVehicles.SaveCarData.LeftNeonOn)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Back) != savedVehicles.SaveCarData.BackNeonOn)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.IsNeonLightsOn(VehicleNeonLight.Front) != savedVehicles.SaveCarData.FrontNeonOn)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.NeonLightsColor != savedVehicles.SaveCarData.NeonColour)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.PrimaryColor != savedVehicles.SaveCarData.PrimaryColor)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.PearlescentColor != savedVehicles.SaveCarData.PearlCent)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.SecondaryColor != savedVehicles.SaveCarData.SecondaryColor)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.DashboardColor != savedVehicles.SaveCarData.DashBoardColour)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.TrimColor != savedVehicles.SaveCarData.TrimColor)
					{
						changed = true;
					}
					if (savedVehicles.SaveVeh.Mods.RimColor != savedVehicles.SaveCarData.Wheelcolour)
					{
						changed = true;
					}
					// Mod slot 23 is the front wheel slot; its variation changed says whether custom
					// tyres are fitted.
					if (Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, savedVehicles.SaveVeh, 23) != savedVehicles.SaveCarData.CustomTiresOn)
					{
						changed = true;
					}
					// The same comparison as CheckSave, plus the custom-tyre check above.
					if (savedVehicles.SaveVeh != Game.Player.Character.CurrentVehicle || changed || !(savedVehicles.SaveVeh.Mods[VehicleModType.Spoilers].Index == GetModSaveCarId(VehicleModType.Spoilers, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.FrontBumper].Index == GetModSaveCarId(VehicleModType.FrontBumper, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.RearBumper].Index == GetModSaveCarId(VehicleModType.RearBumper, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.SideSkirt].Index == GetModSaveCarId(VehicleModType.SideSkirt, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Exhaust].Index == GetModSaveCarId(VehicleModType.Exhaust, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Frame].Index == GetModSaveCarId(VehicleModType.Frame, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Grille].Index == GetModSaveCarId(VehicleModType.Grille, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Hood].Index == GetModSaveCarId(VehicleModType.Hood, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Fender].Index == GetModSaveCarId(VehicleModType.Fender, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.RightFender].Index == GetModSaveCarId(VehicleModType.RightFender, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Roof].Index == GetModSaveCarId(VehicleModType.Roof, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Engine].Index == GetModSaveCarId(VehicleModType.Engine, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Brakes].Index == GetModSaveCarId(VehicleModType.Brakes, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Transmission].Index == GetModSaveCarId(VehicleModType.Transmission, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Horns].Index == GetModSaveCarId(VehicleModType.Horns, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Suspension].Index == GetModSaveCarId(VehicleModType.Suspension, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Armor].Index == GetModSaveCarId(VehicleModType.Armor, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.FrontWheel].Index == GetModSaveCarId(VehicleModType.FrontWheel, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.RearWheel].Index == GetModSaveCarId(VehicleModType.RearWheel, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.PlateHolder].Index == GetModSaveCarId(VehicleModType.PlateHolder, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.VanityPlates].Index == GetModSaveCarId(VehicleModType.VanityPlates, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.TrimDesign].Index == GetModSaveCarId(VehicleModType.TrimDesign, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Ornaments].Index == GetModSaveCarId(VehicleModType.Ornaments, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Dashboard].Index == GetModSaveCarId(VehicleModType.Dashboard, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.DialDesign].Index == GetModSaveCarId(VehicleModType.DialDesign, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.DoorSpeakers].Index == GetModSaveCarId(VehicleModType.DoorSpeakers, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Seats].Index == GetModSaveCarId(VehicleModType.Seats, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.SteeringWheels].Index == GetModSaveCarId(VehicleModType.SteeringWheels, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.ColumnShifterLevers].Index == GetModSaveCarId(VehicleModType.ColumnShifterLevers, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Plaques].Index == GetModSaveCarId(VehicleModType.Plaques, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Speakers].Index == GetModSaveCarId(VehicleModType.Speakers, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Trunk].Index == GetModSaveCarId(VehicleModType.Trunk, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Hydraulics].Index == GetModSaveCarId(VehicleModType.Hydraulics, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.EngineBlock].Index == GetModSaveCarId(VehicleModType.EngineBlock, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.AirFilter].Index == GetModSaveCarId(VehicleModType.AirFilter, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Struts].Index == GetModSaveCarId(VehicleModType.Struts, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.ArchCover].Index == GetModSaveCarId(VehicleModType.ArchCover, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Aerials].Index == GetModSaveCarId(VehicleModType.Aerials, savedVehicles.SaveCarData)) || !(savedVehicles.SaveVeh.Mods[VehicleModType.Trim].Index == GetModSaveCarId(VehicleModType.Trim, savedVehicles.SaveCarData)))
					{
						if (!savedVehicles.CanSaveLastVehicle)
						{
							continue;
						}
						savedVehicles.Position = savedVehicles.SaveVeh.Position;
						savedVehicles.Heading = savedVehicles.SaveVeh.Heading;
						// Mods are written only outside LSC-only mode or inside a listed interior;
						// position, heading and owner are written either way.
						if (!OnlySaveVehicleModTypesInLSC || InVehicleCustomizationInterior)
						{
							savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
						}
						// Owner follows the player model at save time. Any other model leaves the
						// previous Owner in place.
						if (Game.Player.Character.Model == PedHash.Trevor)
						{
							savedVehicles.Owner = "T";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						if (Game.Player.Character.Model == PedHash.Franklin)
						{
							savedVehicles.Owner = "F";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						if (Game.Player.Character.Model == PedHash.Michael)
						{
							savedVehicles.Owner = "M";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						// The position is stored in Vector3.ToString form and read back later by
						// ToVector3.
						savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
						savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
						savedVehicles.SaveCarData.Config.Save();
						UI.Notification.Show("~b~Persistent Rides~w~ : Saved Vehicle " + savedVehicles.SaveVeh.DisplayName);
						savedVehicles.CanSaveLastVehicle = false;
					}
				}
				// Spawn on approach: an entry within 100 units is created once, unless it is being
				// delivered or the player is already in its vehicle. CreatedSavedVehBool stops it
				// from spawning again.
				if (GetDistance_VDIST2(savedVehicles.Position, Game.Player.Character.Position, "<", 100f))
				{
					// The test on CurrentVehicle reduces to the player not being in SaveVeh.
					if (!savedVehicles.CreatedSavedVehBool && !savedVehicles.MechanicDeliveringVehicle && ((Game.Player.Character.CurrentVehicle != null && Game.Player.Character.CurrentVehicle != savedVehicles.SaveVeh) || Game.Player.Character.CurrentVehicle == null))
					{
						savedVehicles.CreatedSavedVehBool = true;
						savedVehicles.CreateSavedVeh();
					}
				}
				// Delivery has one block for vehicles that are neither helicopters nor planes and
				// one for helicopters. A plane matches neither, so nothing here moves it.
				if (savedVehicles.MechanicDeliveringVehicle && savedVehicles.Mechanic != null && savedVehicles.SaveVeh != null)
				{
					if (!savedVehicles.SaveVeh.Model.IsHelicopter && !savedVehicles.SaveVeh.Model.IsPlane)
					{
						// The vehicle is kept invincible and visible while the mechanic drives it,
						// and the entry's position and blip follow it.
						savedVehicles.SaveVeh.IsInvincible = true;
						savedVehicles.SaveVeh.IsVisible = true;
						savedVehicles.SaveVeh.Opacity = 255;
						savedVehicles.Position = savedVehicles.SaveVeh.Position;
						savedVehicles.Heading = savedVehicles.SaveVeh.Heading;
						savedVehicles.Blip.Position = savedVehicles.Position;
						// Route 0 targets the player, whose position is read again at each
						// re-route. Any other route targets MarkedPoint.
						if (savedVehicles.MechanicRouteType == 0)
						{
							if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, Game.Player.Character.Position, ">", 10f))
							{
								// Re-route throttle: the timer counts up to 25, then the next tick
								// re-issues the drive task and resets it, once every 26 ticks. The
								// speed is half the remaining distance, so 200 units away gives
								// 100.
								if (savedVehicles.MechanicRerouteTimer <= 24)
								{
									savedVehicles.MechanicRerouteTimer++;
								}
								else
								{
									savedVehicles.MechanicRerouteTimer = 0;
									Vector3 position2 = Game.Player.Character.Position;
									Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, savedVehicles.Mechanic, savedVehicles.SaveVeh, position2.X, position2.Y, position2.Z, GetDistance(Game.Player.Character.Position, savedVehicles.SaveVeh.Position) / 2f, 262196, 10f);
								}
							}
							else if (savedVehicles.Mechanic.CurrentVehicle != null)
							{
								// Within 10 units the mechanic first gets out. The hand-over below
								// runs on a later tick, once he is out of the vehicle.
								savedVehicles.Mechanic.Task.LeaveVehicle();
							}
							else
							{
								// Hand-over: the mechanic is released to wander, the delivery
								// ends, and the plate, mods, owner and position are written to the
								// ini so the vehicle stays where it was delivered.
								savedVehicles.SaveVeh.IsInvincible = false;
								savedVehicles.CreatedSavedVehBool = true;
								savedVehicles.Mechanic.BlockPermanentEvents = true;
								savedVehicles.Mechanic.CanBeTargetted = false;
								savedVehicles.Mechanic.RelationshipGroup = 2;
								savedVehicles.Mechanic.Task.WanderAround();
								savedVehicles.Mechanic.MarkAsNoLongerNeeded();
								savedVehicles.MechanicDeliveringVehicle = false;
								savedVehicles.PlateText = savedVehicles.SaveVeh.Mods.LicensePlate;
								savedVehicles.SaveCarData.LoadIniFile(savedVehicles.SavePath);
								if (!OnlySaveVehicleModTypesInLSC)
								{
									savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
								}
								if (Game.Player.Character.Model == PedHash.Trevor)
								{
									savedVehicles.Owner = "T";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								if (Game.Player.Character.Model == PedHash.Franklin)
								{
									savedVehicles.Owner = "F";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								if (Game.Player.Character.Model == PedHash.Michael)
								{
									savedVehicles.Owner = "M";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
								savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
								savedVehicles.SaveCarData.Config.Save();
							}
						}
						else if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, savedVehicles.MarkedPoint, ">", 10f))
						{
							// Waypoint route with the same 26-tick throttle; the drive target
							// stays at MarkedPoint.
							if (savedVehicles.MechanicRerouteTimer <= 24)
							{
								savedVehicles.MechanicRerouteTimer++;
							}
							else
							{
								savedVehicles.MechanicRerouteTimer = 0;
								Function.Call(Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE, savedVehicles.Mechanic, savedVehicles.SaveVeh, savedVehicles.MarkedPoint.X, savedVehicles.MarkedPoint.Y, savedVehicles.MarkedPoint.Z, GetDistance(savedVehicles.SaveVeh.Position, savedVehicles.MarkedPoint) / 2f, 262196, 10f);
							}
						}
						else if (savedVehicles.Mechanic.CurrentVehicle != null)
						{
							savedVehicles.Mechanic.Task.LeaveVehicle();
						}
						else
						{
							// The same hand-over as on the player route, followed by a
							// notification that the vehicle reached the waypoint.
							savedVehicles.SaveVeh.IsInvincible = false;
							savedVehicles.CreatedSavedVehBool = true;
							savedVehicles.Mechanic.BlockPermanentEvents = true;
							savedVehicles.Mechanic.CanBeTargetted = false;
							savedVehicles.Mechanic.RelationshipGroup = 2;
							savedVehicles.Mechanic.Task.WanderAround();
							savedVehicles.Mechanic.MarkAsNoLongerNeeded();
							savedVehicles.MechanicDeliveringVehicle = false;
							savedVehicles.PlateText = savedVehicles.SaveVeh.Mods.LicensePlate;
							savedVehicles.SaveCarData.LoadIniFile(savedVehicles.SavePath);
							if (!OnlySaveVehicleModTypesInLSC)
							{
								savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
							}
							if (Game.Player.Character.Model == PedHash.Trevor)
							{
								savedVehicles.Owner = "T";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							if (Game.Player.Character.Model == PedHash.Franklin)
							{
								savedVehicles.Owner = "F";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							if (Game.Player.Character.Model == PedHash.Michael)
							{
								savedVehicles.Owner = "M";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
							savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
							savedVehicles.SaveCarData.Config.Save();
							UI.Notification.Show("~b~Persistent Rides~w~ Mechanic Delivered " + savedVehicles.SaveVeh.LocalizedName + " To waypoint");
						}
					}
					// Helicopter delivery uses TASK_HELI_MISSION with a heading toward the target.
					// Different mission arguments are passed within 50 units of the target and
					// farther out.
					if (savedVehicles.SaveVeh.Model.IsHelicopter)
					{
						savedVehicles.SaveVeh.IsInvincible = true;
						savedVehicles.SaveVeh.IsVisible = true;
						savedVehicles.SaveVeh.Opacity = 255;
						savedVehicles.Position = savedVehicles.SaveVeh.Position;
						savedVehicles.Heading = savedVehicles.SaveVeh.Heading;
						savedVehicles.Blip.Position = savedVehicles.Position;
						if (savedVehicles.MechanicRouteType == 0)
						{
							if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, Game.Player.Character.Position, ">", 10f))
							{
								// The same 26-tick throttle as for ground vehicles.
								if (savedVehicles.MechanicRerouteTimer <= 24)
								{
									savedVehicles.MechanicRerouteTimer++;
								}
								else if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, Game.Player.Character.Position, "<", 50f))
								{
									savedVehicles.MechanicRerouteTimer = 0;
									Vector3 position2 = Game.Player.Character.Position;
									Function.Call(Hash.TASK_HELI_MISSION, savedVehicles.Mechanic, savedVehicles.SaveVeh, 0, 0, position2.X, position2.Y, position2.Z, 19, 50.0, 50.0, (position2 - savedVehicles.SaveVeh.Position).ToHeading(), 50, -100, 5f, 32);
								}
								else
								{
									savedVehicles.MechanicRerouteTimer = 0;
									Vector3 position3 = Game.Player.Character.Position;
									Function.Call(Hash.TASK_HELI_MISSION, savedVehicles.Mechanic, savedVehicles.SaveVeh, 0, 0, position3.X, position3.Y, position3.Z, 4, 50.0, 50.0, (position3 - savedVehicles.SaveVeh.Position).ToHeading(), 50, 25, 5f, 32);
								}
							}
							else if (savedVehicles.Mechanic.CurrentVehicle != null)
							{
								savedVehicles.Mechanic.Task.LeaveVehicle();
							}
							else
							{
								savedVehicles.SaveVeh.IsInvincible = false;
								savedVehicles.CreatedSavedVehBool = true;
								savedVehicles.Mechanic.BlockPermanentEvents = true;
								savedVehicles.Mechanic.CanBeTargetted = false;
								savedVehicles.Mechanic.RelationshipGroup = 2;
								savedVehicles.Mechanic.Task.WanderAround();
								savedVehicles.Mechanic.MarkAsNoLongerNeeded();
								savedVehicles.MechanicDeliveringVehicle = false;
								savedVehicles.PlateText = savedVehicles.SaveVeh.Mods.LicensePlate;
								savedVehicles.SaveCarData.LoadIniFile(savedVehicles.SavePath);
								if (!OnlySaveVehicleModTypesInLSC)
								{
									savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
								}
								if (Game.Player.Character.Model == PedHash.Trevor)
								{
									savedVehicles.Owner = "T";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								if (Game.Player.Character.Model == PedHash.Franklin)
								{
									savedVehicles.Owner = "F";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								if (Game.Player.Character.Model == PedHash.Michael)
								{
									savedVehicles.Owner = "M";
									savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
									savedVehicles.SaveCarData.Config.Save();
								}
								savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
								savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
								savedVehicles.SaveCarData.Config.Save();
							}
						}
						else if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, savedVehicles.MarkedPoint, ">", 10f))
						{
							// Waypoint route for helicopters, with the same near and far cases
							// split at 50 units.
							if (savedVehicles.MechanicRerouteTimer <= 24)
							{
								savedVehicles.MechanicRerouteTimer++;
							}
							else if (GetDistance_VDIST2(savedVehicles.SaveVeh.Position, savedVehicles.MarkedPoint, "<", 50f))
							{
								savedVehicles.MechanicRerouteTimer = 0;
								Function.Call(Hash.TASK_HELI_MISSION, savedVehicles.Mechanic, savedVehicles.SaveVeh, 0, 0, savedVehicles.MarkedPoint.X, savedVehicles.MarkedPoint.Y, savedVehicles.MarkedPoint.Z, 19, 50.0, 50.0, (savedVehicles.MarkedPoint - savedVehicles.SaveVeh.Position).ToHeading(), 50, -100, 5f, 32);
							}
							else
							{
								savedVehicles.MechanicRerouteTimer = 0;
								Function.Call(Hash.TASK_HELI_MISSION, savedVehicles.Mechanic, savedVehicles.SaveVeh, 0, 0, savedVehicles.MarkedPoint.X, savedVehicles.MarkedPoint.Y, savedVehicles.MarkedPoint.Z, 4, 50.0, 50.0, (savedVehicles.MarkedPoint - savedVehicles.SaveVeh.Position).ToHeading(), 50, 25, 5f, 32);
							}
						}
						else if (savedVehicles.Mechanic.CurrentVehicle != null)
						{
							savedVehicles.Mechanic.Task.LeaveVehicle();
						}
						else
						{
							savedVehicles.SaveVeh.IsInvincible = false;
							savedVehicles.CreatedSavedVehBool = true;
							savedVehicles.Mechanic.BlockPermanentEvents = true;
							savedVehicles.Mechanic.CanBeTargetted = false;
							savedVehicles.Mechanic.RelationshipGroup = 2;
							savedVehicles.Mechanic.Task.WanderAround();
							savedVehicles.Mechanic.MarkAsNoLongerNeeded();
							savedVehicles.MechanicDeliveringVehicle = false;
							savedVehicles.PlateText = savedVehicles.SaveVeh.Mods.LicensePlate;
							savedVehicles.SaveCarData.LoadIniFile(savedVehicles.SavePath);
							if (!OnlySaveVehicleModTypesInLSC)
							{
								savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
							}
							if (Game.Player.Character.Model == PedHash.Trevor)
							{
								savedVehicles.Owner = "T";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							if (Game.Player.Character.Model == PedHash.Franklin)
							{
								savedVehicles.Owner = "F";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							if (Game.Player.Character.Model == PedHash.Michael)
							{
								savedVehicles.Owner = "M";
								savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
								savedVehicles.SaveCarData.Config.Save();
							}
							savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
							savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
							savedVehicles.SaveCarData.Config.Save();
							UI.Notification.Show("~b~Persistent Rides~w~ Mechanic Delivered " + savedVehicles.SaveVeh.LocalizedName + " To waypoint");
						}
					}
				}
				// Everything below applies only to entries whose vehicle has been spawned.
				if (!savedVehicles.CreatedSavedVehBool || savedVehicles.SaveVeh == null)
				{
					continue;
				}
				// A spawned vehicle that no longer exists is created again at the stored position,
				// unless a delivery is running.
				if (!savedVehicles.SaveVeh.Exists() && !savedVehicles.MechanicDeliveringVehicle)
				{
					savedVehicles.CreatedSavedVehBool = true;
					savedVehicles.CreateSavedVeh();
				}
				if (savedVehicles.CanSaveLastVehicle)
				{
					savedVehicles.Position = savedVehicles.SaveVeh.Position;
					savedVehicles.Heading = savedVehicles.SaveVeh.Heading;
				}
				// While the player sits in the vehicle, each neon side stored as on is switched on
				// every tick with the stored colour, using index 0 for left, 1 for right, 2 for
				// front and 3 for back. Sides stored as off are not switched off.
				if (Game.Player.Character.CurrentVehicle == savedVehicles.SaveVeh)
				{
					if (savedVehicles.SaveCarData.RightNeonOn)
					{
						savedVehicles.SaveVeh.Mods.NeonLightsColor = savedVehicles.SaveCarData.NeonColour;
						Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, savedVehicles.SaveVeh, 1, true);
					}
					if (savedVehicles.SaveCarData.LeftNeonOn)
					{
						savedVehicles.SaveVeh.Mods.NeonLightsColor = savedVehicles.SaveCarData.NeonColour;
						Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, savedVehicles.SaveVeh, 0, true);
					}
					if (savedVehicles.SaveCarData.BackNeonOn)
					{
						savedVehicles.SaveVeh.Mods.NeonLightsColor = savedVehicles.SaveCarData.NeonColour;
						Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, savedVehicles.SaveVeh, 3, true);
					}
					if (savedVehicles.SaveCarData.FrontNeonOn)
					{
						savedVehicles.SaveVeh.Mods.NeonLightsColor = savedVehicles.SaveCarData.NeonColour;
						Function.Call(Hash.SET_VEHICLE_NEON_LIGHT_ENABLED, savedVehicles.SaveVeh, 2, true);
					}
					// Arms the save check earlier in the loop for this entry.
					savedVehicles.CanSaveLastVehicle = true;
					// A changed plate triggers an immediate save. PlateText is updated first, so
					// each change saves once.
					if (!savedVehicles.SaveVeh.Mods.LicensePlate.Equals(savedVehicles.PlateText))
					{
						savedVehicles.PlateText = savedVehicles.SaveVeh.Mods.LicensePlate;
						savedVehicles.SaveCarData.LoadIniFile(savedVehicles.SavePath);
						if (!OnlySaveVehicleModTypesInLSC || InVehicleCustomizationInterior)
						{
							savedVehicles.SaveCarData.SaveWithoutDelete(savedVehicles.SaveVeh);
						}
						if (Game.Player.Character.Model == PedHash.Trevor)
						{
							savedVehicles.Owner = "T";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						if (Game.Player.Character.Model == PedHash.Franklin)
						{
							savedVehicles.Owner = "F";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						if (Game.Player.Character.Model == PedHash.Michael)
						{
							savedVehicles.Owner = "M";
							savedVehicles.SaveCarData.Config.SetValue("Owner", "Owner", savedVehicles.Owner);
							savedVehicles.SaveCarData.Config.Save();
						}
						savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Position", savedVehicles.SaveVeh.Position.ToString());
						savedVehicles.SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", savedVehicles.SaveVeh.Heading.ToString());
						savedVehicles.SaveCarData.Config.Save();
						UI.Notification.Show("~b~Persistent Rides~w~ : Saved Vehicle " + savedVehicles.SaveVeh.DisplayName);
					}
				}
				// Despawn: when the entry is beyond 100 units, not armed for saving, not being
				// delivered and not occupied by the player, the vehicle is deleted and
				// CreatedSavedVehBool is reset so it spawns again on approach. The blip stays.
				if (GetDistance_VDIST2(savedVehicles.Position, Game.Player.Character.Position, ">", 100f) && !savedVehicles.CanSaveLastVehicle && !savedVehicles.MechanicDeliveringVehicle && Game.Player.Character.CurrentVehicle != savedVehicles.SaveVeh)
				{
					savedVehicles.CreatedSavedVehBool = false;
					savedVehicles.SaveVeh.Delete();
				}
			}
		}

		/// <summary>
		/// Road class for GenerateSpawnPos; each value selects the node flags passed to the node
		/// search.
		/// </summary>
		public enum Nodetype
		{
			AnyRoad,
			Road,
			Offroad,
			Water
		}

		/// <summary>
		/// One saved ride: its ini path and name, the last known position and heading, the spawned
		/// Vehicle and Blip, and the state of any mechanic delivery. The three-argument constructor
		/// writes a new file, the four-argument one makes a file-less snapshot for change
		/// detection, and the string one rebuilds an entry from a file without spawning it.
		/// </summary>
		public class SavedVehicle
		{
			/// <summary>
			/// Sprite id from GetSpecificBlipID, fixed when the entry is built.
			/// </summary>
			public int BlipID { get; set; }

			/// <summary>
			/// Delivery target for route type 1, set by the waypoint handlers.
			/// </summary>
			public Vector3 MarkedPoint { get; set; }

			/// <summary>
			/// T, F, M or None. It decides the blip colour when UsePlayerOwnedVehicles is on.
			/// </summary>
			public string Owner { get; set; }

			/// <summary>
			/// 0 drives to the player; any other value drives to MarkedPoint.
			/// </summary>
			public int MechanicRouteType { get; set; }

			/// <summary>
			/// Ticks since the last drive task, reset to 0 at each re-route.
			/// </summary>
			public int MechanicRerouteTimer { get; set; }

			/// <summary>
			/// True from a delivery request until the hand-over. While true, proximity spawning,
			/// respawning and despawning are blocked.
			/// </summary>
			public bool MechanicDeliveringVehicle { get; set; }

			public Ped Mechanic { get; set; }

			public Vehicle SaveVeh { get; set; }

			/// <summary>
			/// Where the vehicle is spawned and the blip is shown. It follows the live vehicle
			/// while the vehicle is near the player.
			/// </summary>
			public Vector3 Position { get; set; }

			public float Heading { get; set; }

			public long VehHash { get; set; }

			/// <summary>
			/// Relative path of the ini file; Delete removes this file.
			/// </summary>
			public string SavePath { get; set; }

			public string IniName { get; set; }

			/// <summary>
			/// Set on each tick the player is in the vehicle; the save check clears it after
			/// writing.
			/// </summary>
			public bool CanSaveLastVehicle { get; set; }

			public Blip Blip { get; set; }

			/// <summary>
			/// Reloads the ini and spawns the vehicle at Position and Heading, using the first
			/// valid model among four candidates: the VEHICLENAMEHASH number, the same key read as
			/// a model name, VEHICLEHASH (which defaults to the name hash), then the hash of
			/// VEHICLENAME. All four are requested before one is chosen, and each request may wait
			/// for streaming. The stored mods are then loaded onto the new vehicle and Owner is
			/// read from the file.
			/// </summary>
			public void CreateSavedVeh()
			{
				SaveCarData.LoadIniFile(SavePath);
				long vehicleNameHash = SaveCarData.Config.GetValue("CONFIGURATIONS", "VEHICLENAMEHASH", 0L);
				long vehicleHash = SaveCarData.Config.GetValue("CONFIGURATIONS", "VEHICLEHASH", vehicleNameHash);
				string vehicleNameHashText = SaveCarData.Config.GetValue("CONFIGURATIONS", "VEHICLENAMEHASH", "");
				string vehicleName = SaveCarData.Config.GetValue("CONFIGURATIONS", "VEHICLENAME", "");
				Model nameHashModel = RequestModel(vehicleNameHash);
				Model nameHashTextModel = RequestModel(vehicleNameHashText);
				Model hashModel = RequestModel(vehicleHash);
				Model nameModel = RequestModel(Function.Call<int>(Hash.GET_HASH_KEY, vehicleName));
				// VehHash records the name hash even when a later candidate is the one spawned.
				VehHash = vehicleNameHash;
				if (nameHashModel.IsValid)
				{
					SaveVeh = World.CreateVehicle(nameHashModel, Position, Heading);
					if (SaveVeh != null)
					{
						SaveCarData.Load(SaveVeh);
						Owner = "None";
						Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
					}
					else
					{
						UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle modifications");
					}
				}
				else if (nameHashTextModel.IsValid)
				{
					SaveVeh = World.CreateVehicle(nameHashTextModel, Position, Heading);
					if (SaveVeh != null)
					{
						SaveCarData.Load(SaveVeh);
						Owner = "None";
						Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
					}
					else
					{
						UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle modifications");
					}
				}
				else if (hashModel.IsValid)
				{
					SaveVeh = World.CreateVehicle(hashModel, Position, Heading);
					if (SaveVeh != null)
					{
						SaveCarData.Load(SaveVeh);
						Owner = "None";
						Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
					}
					else
					{
						UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle modifications");
					}
				}
				else if (nameModel.IsValid)
				{
					SaveVeh = World.CreateVehicle(nameModel, Position, Heading);
					if (SaveVeh != null)
					{
						SaveCarData.Load(SaveVeh);
						Owner = "None";
						Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
					}
					else
					{
						UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle modifications");
					}
				}
				// These are notifications only. If no model was valid, SaveVeh keeps whatever
				// value it had before this call.
				if (!nameHashModel.IsValid && !nameHashTextModel.IsValid && !hashModel.IsValid && !nameModel.IsValid)
				{
					UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle");
				}
				if (SaveVeh != null && !SaveVeh.Exists())
				{
					UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle (Vehicle Does Not Exist)");
				}
				if (SaveVeh == null)
				{
					UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle (Vehicle Is NULL)");
				}
			}

			/// <summary>
			/// Parses text written by Vector3.ToString by splitting it on the X:, Y: and Z: labels.
			/// For "X:-360.5 Y:-132.9 Z:38.4" the parts are "-360.5 ", "-132.9 " and "38.4", and
			/// float.Parse accepts the trailing space. A failed parse leaves the origin.
			/// </summary>
			public Vector3 ToVector3(string PositionText)
			{
				Vector3 result = new Vector3(0f, 0f, 0f);
				string[] separator = new string[3] { "X:", "Y:", "Z:" };
				string[] parts = PositionText.Split(separator, StringSplitOptions.RemoveEmptyEntries);
				try
				{
					result = new Vector3(float.Parse(parts[0], CultureInfo.InvariantCulture), float.Parse(parts[1], CultureInfo.InvariantCulture), float.Parse(parts[2], CultureInfo.InvariantCulture));
				}
				catch (Exception)
				{
				}
				// A result within 10 units of the origin, whether from a failure or a real spot,
				// is retried as whole numbers. Text with a decimal point fails that retry, and the
				// earlier result stays.
				if (result.DistanceTo(new Vector3(0f, 0f, 0f)) < 10f)
				{
					try
					{
						result = new Vector3(int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]));
					}
					catch (Exception)
					{
					}
				}
				return result;
			}

			/// <summary>
			/// The same blocking request as the script's RequestModel. The long is cast to int, so
			/// only its low 32 bits choose the model.
			/// </summary>
			public Model RequestModel(long Name)
			{
				Model model = new Model((int)Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			/// <summary>
			/// The cast reinterprets the uint hash as an int with the same bits.
			/// </summary>
			public Model RequestModel(uint Name)
			{
				Model model = new Model((int)Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			public Model RequestModel(string Name)
			{
				Model model = new Model(Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			public Model RequestModel(VehicleHash Name)
			{
				Model model = new Model(Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			public Model RequestModel(PedHash Name)
			{
				Model model = new Model(Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			public Model RequestModel(int Name)
			{
				Model model = new Model(Name);
				model.Request(250);
				if (model.IsInCdImage && model.IsValid)
				{
					while (!model.IsLoaded)
					{
						Wait(50);
					}
					return model;
				}
				model.MarkAsNoLongerNeeded();
				return model;
			}

			/// <summary>
			/// True once the vehicle has been spawned or handed in live. The proximity spawn in
			/// OnTick skips entries with it set, and the despawn resets it.
			/// </summary>
			public bool CreatedSavedVehBool { get; set; }

			/// <summary>
			/// Last plate seen. A different live plate makes OnTick save again.
			/// </summary>
			public string PlateText { get; set; }

			/// <summary>
			/// Blip label kept so that OnTick can restore it whenever it rewrites the sprite.
			/// </summary>
			public string BlipName { get; set; }

			/// <summary>
			/// Mod and colour values plus the ini Config for this entry. CheckSave and the tick
			/// loop compare the live vehicle with it.
			/// </summary>
			public SaveCar SaveCarData = new SaveCar();

			/// <summary>
			/// Empty entry: nothing is loaded and no blip is made.
			/// </summary>
			public SavedVehicle()
			{
			}

			/// <summary>
			/// New persistent entry from a live vehicle. The file name is DisplayName_Plate.ini, so
			/// two vehicles with the same display name and plate share one file. An existing file
			/// is loaded first; then the current mods, position and heading are written over it and
			/// a SportsCar blip is placed.
			/// </summary>
			public SavedVehicle(Vehicle V, Vector3 Pos, float H)
			{
				SaveVeh = V;
				CreatedSavedVehBool = true;
				Position = Pos;
				Heading = H;
				IniName = V.DisplayName + "_" + V.Mods.LicensePlate;
				SavePath = "scripts/PersistentRides/MyRides/" + V.DisplayName + "_" + V.Mods.LicensePlate + ".ini";
				PlateText = V.Mods.LicensePlate;
				SaveCarData.LoadIniFile("scripts/PersistentRides/MyRides/" + V.DisplayName + "_" + V.Mods.LicensePlate + ".ini");
				VehHash = SaveCarData.SpawnHash;
				// BlipID uses the value UseSpecificBlip has at this moment.
				BlipID = GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, SaveCarData.FIXNAME(V.DisplayName)));
				// A zero id is replaced with the same default the lookup uses.
				if (BlipID == 0)
				{
					BlipID = 523;
				}
				Owner = "None";
				Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
				SaveCarData.SaveWithoutDelete(V);
				SaveCarData.Config.SetValue("VehicleSavePosition", "Position", V.Position.ToString());
				SaveCarData.Config.SetValue("VehicleSavePosition", "Heading", V.Heading.ToString());
				SaveCarData.Config.Save();
				Blip = World.CreateBlip(Position);
				Blip.Sprite = BlipSprite.SportsCar;
				Blip.Scale = 0.75f;
				Blip.IsShortRange = true;
				string rideName = V.DisplayName + "_" + V.Mods.LicensePlate;
				Blip.Name = "PersistentRide : " + rideName;
				BlipName = "PersistentRide : " + rideName;
			}

			/// <summary>
			/// Snapshot only: mods are read into SaveCarData without writing a file, and no blip,
			/// name or path is set. The int argument just selects this overload. OnTick keeps one
			/// of these as LastSavedVehicle for CheckSave.
			/// </summary>
			public SavedVehicle(Vehicle V, Vector3 Pos, float H, int snapshotOnly)
			{
				SaveVeh = V;
				CreatedSavedVehBool = true;
				Position = Pos;
				Heading = H;
				SaveCarData.SaveModsWithoutSaveFile(V);
				VehHash = SaveCarData.SpawnHash;
				BlipID = GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, SaveCarData.FIXNAME(V.DisplayName)));
				if (BlipID == 0)
				{
					BlipID = 523;
				}
				PlateText = V.Mods.LicensePlate;
			}

			/// <summary>
			/// Rebuilds an entry from MyRides/Name. Owner, plate, hash, blip id, position and
			/// heading come from the file; CreatedSavedVehBool is false so OnTick spawns the
			/// vehicle on approach; a blip is placed at the stored spot. Any exception is caught
			/// and reported, fields set before it keep their values, and the caller still adds the
			/// entry, possibly without a blip.
			/// </summary>
			public SavedVehicle(string Name)
			{
				try
				{
					IniName = Name;
					SavePath = "scripts/PersistentRides/MyRides/" + Name;
					SaveCarData.LoadIniFile(SavePath);
					Owner = "None";
					Owner = SaveCarData.Config.GetValue("OWNER", "OWNER", Owner);
					PlateText = SaveCarData.Config.GetValue("CONFIGURATIONS", "PLANTENO", PlateText);
					VehHash = SaveCarData.Config.GetValue("CONFIGURATIONS", "VEHICLEHASH", VehHash);
					BlipID = GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, SaveCarData.FIXNAME(SaveCarData.VehicleName)));
					if (BlipID == 0)
					{
						BlipID = 523;
					}
					// A missing or unreadable position leaves the origin.
					string positionText = SaveCarData.Config.GetValue("VehicleSavePosition", "POSITION", "");
					Position = ToVector3(positionText);
					// An unreadable heading throws at the parse below, which skips the blip
					// creation.
					string headingText = SaveCarData.Config.GetValue("VehicleSavePosition", "HEADING", "");
					// The heading is written with the current culture through float.ToString, so it
					// is read back with the same culture.
					Heading = float.Parse(headingText, CultureInfo.CurrentCulture);
					CreatedSavedVehBool = false;
					Blip = World.CreateBlip(Position);
					Blip.Sprite = BlipSprite.SportsCar;
					Blip.Scale = 0.75f;
					Blip.IsShortRange = true;
					// The blip label is the file name without .ini, which matches the
					// DisplayName_Plate form used by the new-entry constructor.
					string rideName = Name.Replace(".ini", "");
					Blip.Name = "PersistentRide : " + rideName;
					BlipName = "PersistentRide : " + rideName;
				}
				catch
				{
					UI.Notification.Show("~b~Persistent Rides~w~ Could not load vehicle " + Name);
				}
			}
		}
	}
}
