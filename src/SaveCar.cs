// The project's record of a car's modifications, colours, lights and plate: read from a car or
// from its ride file, written into the ride file, and put back on a spawned car.
using System;
using System.Collections.Generic;
using System.Drawing;
using GTA;
using GTA.Native;

namespace PersistantRides
{
	public class SaveCar
	{
		/// <summary>
		/// Set only by LoadIniFile; SaveWithoutDelete writes through it, so the ride file must be
		/// loaded before a save.
		/// </summary>
		public ScriptSettings Config;

		/// <summary>
		/// The display name, not the model name; FIXNAME turns it into the name whose hash goes
		/// into VEHICLENAMEHASH.
		/// </summary>
		public string VehicleName;

		public int SpawnHash;

		public string PlateNumber;

		public bool TurboActive;

		public bool HasXenonLights;

		public int LightColor = 255;

		public bool RightNeonOn;

		public bool LeftNeonOn;

		public bool BackNeonOn;

		public bool FrontNeonOn;

		public Color NeonColour;

		public VehicleColor PrimaryColor;

		public VehicleColor SecondaryColor;

		public VehicleColor PearlCent;

		public VehicleColor DashBoardColour;

		public VehicleColor TrimColor;

		public VehicleColor Wheelcolour;

		public bool CustomTiresOn;

		/// <summary>
		/// The index in each mod slot; the named properties below read it. -1 is the stock part.
		/// </summary>
		public Dictionary<VehicleModType, int> ModIds = new Dictionary<VehicleModType, int>();

		/// <summary>
		/// This property and the others like it read ModIds and give -1, the stock part, for any
		/// slot not yet recorded; none of them can be set.
		/// </summary>
		public int AerialsId
		{
			get { return ModId(VehicleModType.Aerials); }
		}

		public int AirfilterId
		{
			get { return ModId(VehicleModType.AirFilter); }
		}

		public int ArchCoverId
		{
			get { return ModId(VehicleModType.ArchCover); }
		}

		public int ArmorId
		{
			get { return ModId(VehicleModType.Armor); }
		}

		public int BackWheelsId
		{
			get { return ModId(VehicleModType.RearWheel); }
		}

		public int BrakesId
		{
			get { return ModId(VehicleModType.Brakes); }
		}

		public int ColumnShifterLeversId
		{
			get { return ModId(VehicleModType.ColumnShifterLevers); }
		}

		public int DashboardId
		{
			get { return ModId(VehicleModType.Dashboard); }
		}

		public int DialDesignId
		{
			get { return ModId(VehicleModType.DialDesign); }
		}

		public int DoorSpeekersId
		{
			get { return ModId(VehicleModType.DoorSpeakers); }
		}

		public int EngineId
		{
			get { return ModId(VehicleModType.Engine); }
		}

		public int EngineBlockId
		{
			get { return ModId(VehicleModType.EngineBlock); }
		}

		public int ExaustId
		{
			get { return ModId(VehicleModType.Exhaust); }
		}

		public int FenderId
		{
			get { return ModId(VehicleModType.Fender); }
		}

		public int FrameId
		{
			get { return ModId(VehicleModType.Frame); }
		}

		public int FrontBumperId
		{
			get { return ModId(VehicleModType.FrontBumper); }
		}

		public int FrontWheelsId
		{
			get { return ModId(VehicleModType.FrontWheel); }
		}

		public int GrilleId
		{
			get { return ModId(VehicleModType.Grille); }
		}

		public int HoodId
		{
			get { return ModId(VehicleModType.Hood); }
		}

		public int HornsId
		{
			get { return ModId(VehicleModType.Horns); }
		}

		public int HydralicsId
		{
			get { return ModId(VehicleModType.Hydraulics); }
		}

		public int LiveryId
		{
			get { return ModId(VehicleModType.Livery); }
		}

		public int OrnamentsId
		{
			get { return ModId(VehicleModType.Ornaments); }
		}

		public int PlaquesId
		{
			get { return ModId(VehicleModType.Plaques); }
		}

		public int Plateholder
		{
			get { return ModId(VehicleModType.PlateHolder); }
		}

		public int RearBumperId
		{
			get { return ModId(VehicleModType.RearBumper); }
		}

		public int RightFenderId
		{
			get { return ModId(VehicleModType.RightFender); }
		}

		public int RoofId
		{
			get { return ModId(VehicleModType.Roof); }
		}

		public int SeatsId
		{
			get { return ModId(VehicleModType.Seats); }
		}

		public int SideSkirt
		{
			get { return ModId(VehicleModType.SideSkirt); }
		}

		public int speakers
		{
			get { return ModId(VehicleModType.Speakers); }
		}

		public int SpoilersId
		{
			get { return ModId(VehicleModType.Spoilers); }
		}

		public int SteeringWheelId
		{
			get { return ModId(VehicleModType.SteeringWheels); }
		}

		public int StrutId
		{
			get { return ModId(VehicleModType.Struts); }
		}

		public int SuspensionId
		{
			get { return ModId(VehicleModType.Suspension); }
		}

		public int TankId
		{
			get { return ModId(VehicleModType.Tank); }
		}

		public int TransmissionId
		{
			get { return ModId(VehicleModType.Transmission); }
		}

		public int TrimId
		{
			get { return ModId(VehicleModType.Trim); }
		}

		public int TrimDesignId
		{
			get { return ModId(VehicleModType.TrimDesign); }
		}

		public int TrunkId
		{
			get { return ModId(VehicleModType.Trunk); }
		}

		public int VanityPlatesId
		{
			get { return ModId(VehicleModType.VanityPlates); }
		}

		public int WindowId
		{
			get { return ModId(VehicleModType.Windows); }
		}

		/// <summary>
		/// Loads the ride file into Config and reads every stored value; a missing key keeps the
		/// current value.
		/// </summary>
		public void LoadIniFile(string path)
		{
			// Each GetValue passes the field's current value as its default, so for keys the file
			// lacks a fresh SaveCar keeps its initial values (null plate, xenon 255, slots -1),
			// and a reused one keeps what it already held.
			Config = ScriptSettings.Load(path);
			VehicleName = Config.GetValue("CONFIGURATIONS", "VEHICLENAME", VehicleName);
			SpawnHash = Config.GetValue("CONFIGURATIONS", "VEHICLEHASH", SpawnHash);
			PlateNumber = Config.GetValue("CONFIGURATIONS", "PLANTENO", PlateNumber);
			TurboActive = Config.GetValue("CONFIGURATIONS", "TURBO", TurboActive);
			HasXenonLights = Config.GetValue("CONFIGURATIONS", "XENONLIGHTS", HasXenonLights);
			LightColor = Config.GetValue("CONFIGURATIONS", "XENONCOLOR", LightColor);
			RightNeonOn = Config.GetValue("CONFIGURATIONS", "NEONRIGHT", RightNeonOn);
			LeftNeonOn = Config.GetValue("CONFIGURATIONS", "NEONLEFT", LeftNeonOn);
			BackNeonOn = Config.GetValue("CONFIGURATIONS", "NEONBACK", BackNeonOn);
			FrontNeonOn = Config.GetValue("CONFIGURATIONS", "NEONFRONT", FrontNeonOn);
			// The neon colour is stored as one ARGB integer: red 255,0,0 at full alpha is stored
			// as -65536.
			NeonColour = Color.FromArgb(Config.GetValue("CONFIGURATIONS", "NEONCOLOR", NeonColour.ToArgb()));
			PrimaryColor = Config.GetValue("CONFIGURATIONS", "PRIMARYCOLOR", PrimaryColor);
			SecondaryColor = Config.GetValue("CONFIGURATIONS", "SECONDARYCOLOR", SecondaryColor);
			PearlCent = Config.GetValue("CONFIGURATIONS", "PEARLESCENTCOLOR", PearlCent);
			DashBoardColour = Config.GetValue("CONFIGURATIONS", "DASHBOARDCOLOR", DashBoardColour);
			TrimColor = Config.GetValue("CONFIGURATIONS", "TRIMCOLOR", TrimColor);
			Wheelcolour = Config.GetValue("CONFIGURATIONS", "RIMCOLOR", Wheelcolour);
			CustomTiresOn = Config.GetValue("CONFIGURATIONS", "CUSTOMTIRES", CustomTiresOn);
			foreach (VehicleModType mod in Enum.GetValues(typeof(VehicleModType)))
			{
				// Slots live in the MODS section under their enum names, such as Spoilers; each
				// VehicleModType value is filled in, so afterwards ModIds holds an entry for every
				// slot.
				ModIds[mod] = Config.GetValue("MODS", mod.ToString(), ModId(mod));
			}
		}

		/// <summary>
		/// Reads the car into the fields, without touching the file.
		/// </summary>
		public void SaveModsWithoutSaveFile(Vehicle car)
		{
			VehicleName = car.DisplayName;
			SpawnHash = car.Model.Hash;
			PlateNumber = car.Mods.LicensePlate;
			// Turbo and xenon headlights are toggles, so they are kept as booleans rather than as
			// slot indices.
			TurboActive = car.Mods[VehicleToggleModType.Turbo].IsInstalled;
			HasXenonLights = car.Mods[VehicleToggleModType.XenonHeadlights].IsInstalled;
			// Xenon colour and custom tyres have no wrapper member here, so they are read through
			// native calls.
			LightColor = Function.Call<int>(Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX, car);
			RightNeonOn = car.Mods.IsNeonLightsOn(VehicleNeonLight.Right);
			LeftNeonOn = car.Mods.IsNeonLightsOn(VehicleNeonLight.Left);
			BackNeonOn = car.Mods.IsNeonLightsOn(VehicleNeonLight.Back);
			FrontNeonOn = car.Mods.IsNeonLightsOn(VehicleNeonLight.Front);
			NeonColour = car.Mods.NeonLightsColor;
			PrimaryColor = car.Mods.PrimaryColor;
			SecondaryColor = car.Mods.SecondaryColor;
			PearlCent = car.Mods.PearlescentColor;
			DashBoardColour = car.Mods.DashboardColor;
			TrimColor = car.Mods.TrimColor;
			Wheelcolour = car.Mods.RimColor;
			// The variation flag of the front wheel slot is what the game uses for custom tyres;
			// Load sets it back through SET_VEHICLE_MOD.
			CustomTiresOn = Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, car, (int)VehicleModType.FrontWheel);
			foreach (VehicleModType mod in Enum.GetValues(typeof(VehicleModType)))
			{
				// Each slot is recorded, stock ones as -1, so that Load later puts the stock part
				// back where the stored car had one.
				ModIds[mod] = car.Mods[mod].Index;
			}
		}

		/// <summary>
		/// Reads the car, writes the fields into Config and saves the file; the file's other keys
		/// (owner, position) stay.
		/// </summary>
		public void SaveWithoutDelete(Vehicle car)
		{
			// The car is read first, so the file receives the car's present state rather than what
			// was loaded from it.
			SaveModsWithoutSaveFile(car);
			Config.SetValue("CONFIGURATIONS", "VEHICLENAME", VehicleName);
			Config.SetValue("CONFIGURATIONS", "VEHICLEHASH", SpawnHash);
			// VEHICLENAMEHASH is the game hash of the display name after FIXNAME, for example the
			// hash of BigCar2 for Big Car-2; LoadIniFile does not read it back.
			Config.SetValue("CONFIGURATIONS", "VEHICLENAMEHASH", Function.Call<int>(Hash.GET_HASH_KEY, FIXNAME(VehicleName)));
			Config.SetValue("CONFIGURATIONS", "PLANTENO", PlateNumber);
			Config.SetValue("CONFIGURATIONS", "TURBO", TurboActive);
			Config.SetValue("CONFIGURATIONS", "XENONLIGHTS", HasXenonLights);
			Config.SetValue("CONFIGURATIONS", "XENONCOLOR", LightColor);
			Config.SetValue("CONFIGURATIONS", "NEONRIGHT", RightNeonOn);
			Config.SetValue("CONFIGURATIONS", "NEONLEFT", LeftNeonOn);
			Config.SetValue("CONFIGURATIONS", "NEONBACK", BackNeonOn);
			Config.SetValue("CONFIGURATIONS", "NEONFRONT", FrontNeonOn);
			// Written as the same ARGB integer that LoadIniFile turns back into a Color.
			Config.SetValue("CONFIGURATIONS", "NEONCOLOR", NeonColour.ToArgb());
			Config.SetValue("CONFIGURATIONS", "PRIMARYCOLOR", PrimaryColor);
			Config.SetValue("CONFIGURATIONS", "SECONDARYCOLOR", SecondaryColor);
			Config.SetValue("CONFIGURATIONS", "PEARLESCENTCOLOR", PearlCent);
			Config.SetValue("CONFIGURATIONS", "DASHBOARDCOLOR", DashBoardColour);
			Config.SetValue("CONFIGURATIONS", "TRIMCOLOR", TrimColor);
			Config.SetValue("CONFIGURATIONS", "RIMCOLOR", Wheelcolour);
			Config.SetValue("CONFIGURATIONS", "CUSTOMTIRES", CustomTiresOn);
			foreach (VehicleModType mod in Enum.GetValues(typeof(VehicleModType)))
			{
				// Stock slots are written as -1 as well, so a part removed since the last save is
				// also cleared in the file.
				Config.SetValue("MODS", mod.ToString(), ModId(mod));
			}
			Config.Save();
		}

		/// <summary>
		/// Puts the stored mods, colours, lights and plate on a spawned car.
		/// </summary>
		public void Load(Vehicle car)
		{
			// The mod kit goes on before any slot is set, because the game ignores mod indices on
			// a car without a kit.
			car.Mods.InstallModKit();
			foreach (VehicleModType mod in Enum.GetValues(typeof(VehicleModType)))
			{
				// Each slot is set, -1 included, so a slot that was stock on the stored car goes
				// back to the stock part.
				car.Mods[mod].Index = ModId(mod);
			}
			// The front wheels are set once more through the native call, after the loop, so that
			// the custom tyres flag comes along; Index cannot carry that flag.
			Function.Call(Hash.SET_VEHICLE_MOD, car, (int)VehicleModType.FrontWheel, FrontWheelsId, CustomTiresOn);
			car.Mods[VehicleToggleModType.Turbo].IsInstalled = TurboActive;
			car.Mods[VehicleToggleModType.XenonHeadlights].IsInstalled = HasXenonLights;
			Function.Call(Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX, car, LightColor);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Right, RightNeonOn);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Left, LeftNeonOn);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Back, BackNeonOn);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Front, FrontNeonOn);
			car.Mods.NeonLightsColor = NeonColour;
			car.Mods.PrimaryColor = PrimaryColor;
			car.Mods.SecondaryColor = SecondaryColor;
			car.Mods.PearlescentColor = PearlCent;
			car.Mods.DashboardColor = DashBoardColour;
			car.Mods.TrimColor = TrimColor;
			car.Mods.RimColor = Wheelcolour;
			// A null plate, from a SaveCar never read from a car together with a file that has no
			// PLANTENO key, leaves the spawned car's own plate in place.
			if (PlateNumber != null)
			{
				car.Mods.LicensePlate = PlateNumber;
			}
		}

		/// <summary>
		/// A display name as a model name: without its spaces and dashes, so that its hash can be
		/// matched against model names.
		/// </summary>
		public string FIXNAME(string Name)
		{
			// Gives Name with every space and dash removed, so Big Car-2 becomes BigCar2; a null
			// Name throws.
			return Name.Replace(" ", "").Replace("-", "");
		}

		/// <summary>
		/// A slot missing from ModIds counts as -1, the stock part, which is what Load and the file
		/// writes see for slots never read.
		/// </summary>
		private int ModId(VehicleModType mod)
		{
			int id;
			return ModIds.TryGetValue(mod, out id) ? id : -1;
		}
	}
}
