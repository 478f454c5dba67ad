/*
 * Drives the script end to end: rides are made by driving and modding a car through the GameTest
 * helpers, and the phone menu is walked with Menu and Press. Start restarts the script in a fresh
 * world while ride files and settings stay on disk. Each test checks the world's vehicles and
 * blips, the ride files under Rides and the console text in Seen. Set only edits the ini, so it
 * comes before the Start that should read it.
 */
using System.IO;
using GTA;
using GTA.Math;
using LANNOVIKModHelperNew;
using Xunit;

namespace PersistentRides.Tests
{
	/// <summary>
	/// One test for each thing the script does, from its start.
	/// </summary>
	public class FeatureTests : GameTest
	{
		[Fact]
		public void Start_ReadsTheSettings_AndEachRideFileBecomesABlipAndASubmenu()
		{
			// SaveRide has already started the script; the Start below aborts it and reads the
			// edited ini, so this blip comes from the ride file.
			SaveRide();
			Set("UseNoBlips", true);
			Start();
			Blip blip = Assert.Single(World.GetAllBlips());
			Assert.Equal("PersistentRide : ADDER_RIDE1", blip.Name);
			Assert.Equal(0, blip.Alpha);
			// A ride read from disk is listed by its file name with .ini, while one saved during
			// play has no extension (see the auto-save test).
			Menu(1);
			Assert.Contains("[phone] > Persistent Rides", Seen);
			Assert.Contains("ADDER_RIDE1.ini >", Seen);
		}

		[Fact]
		public void PhoneContact_OpensTheMenu_WhereACheckboxChangesTheBehaviourAndIsWrittenBack()
		{
			SaveRide();
			// The main menu's first item, then its first item, is the Use No Blips checkbox; the
			// existing blip goes transparent with no restart.
			Menu(0, 0);
			Run(100);
			Assert.Contains("[notification] Use No Blips set to True", Seen);
			Assert.Contains("UseNoBlips = True", File.ReadAllText(Settings));
			Assert.Equal(0, World.GetAllBlips()[0].Alpha);
		}

		[Fact]
		public void AutoSave_AfterTheFirst10Seconds_AChangeWritesARideFile_ABlipAndASubmenu()
		{
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			// About 11 s pass with the spoiler fitted at 5 s, yet nothing is written: a change in
			// the first 10 s is not saved later either.
			Run(5000);
			car.Mods[VehicleModType.Spoilers].Index = 1;
			Run(6000);
			Assert.Empty(Directory.GetFiles(Rides));
			// After the 10 s a change is saved within 100 ms, under the upper-case model and the
			// plate.
			car.Mods[VehicleModType.Hood].Index = 2;
			Run(100);
			Assert.Contains("[notification] ~b~Persistent Rides~w~ : Modifications changed, Saving Vehicle : ADDER", Seen);
			Assert.Contains("Hood = 2", Ride("ADDER_RIDE1"));
			Assert.Equal("PersistentRide : ADDER_RIDE1", Assert.Single(World.GetAllBlips()).Name);
			Menu(1);
			Assert.Contains("ADDER_RIDE1 >", Seen);
		}

		[Fact]
		public void OnlySaveModsAtLsc_SavesOnlyInsideACustomsShop_AndShowsTheHelpNearOne()
		{
			Set("OnlySaveVehicleModTypesInLSC", true);
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			Run(11000);
			car.Mods[VehicleModType.Spoilers].Index = 1;
			// At -400,-130 the car is near a customs shop but not inside, which gives the help and
			// no file; at -360,-130 the earlier spoiler change is saved with no new change.
			car.Position = new Vector3(-400f, -130f, 0f);
			Run(100);
			Assert.Contains("[help] Player's Vehicle modifications can be changed and automatically saved via the nearest ~BLIP_CAR_MOD_SHOP~", Seen);
			Assert.Empty(Directory.GetFiles(Rides));
			car.Position = new Vector3(-360f, -130f, 0f);
			Run(100);
			Assert.True(File.Exists(Rides + "ADDER_RIDE1.ini"));
			car.Mods[VehicleModType.Hood].Index = 2;
			Run(100);
			Assert.Contains("Hood = 2", Ride("ADDER_RIDE1"));
		}

		[Fact]
		public void SavedCar_IsSavedAgainWhenChangedOrLeft_WithTheOwner_AndAtOnceOnANewPlate()
		{
			Vehicle car = SaveRide();
			Game.Player.ChangeModel(PedHash.Franklin);
			car.Mods[VehicleModType.Hood].Index = 3;
			Run(100);
			Assert.Contains("Hood = 3", Ride("ADDER_RIDE1"));
			Assert.Contains("Owner = F", Ride("ADDER_RIDE1"));
			Game.Player.ChangeModel(PedHash.Trevor);
			car.Mods.LicensePlate = "PLATE2";
			// One frame suffices: a new plate is written at once, with the owner now Trevor's T.
			StandIn.RunFrame();
			Assert.Contains("PLANTENO = PLATE2", Ride("ADDER_RIDE1"));
			Assert.Contains("Owner = T", Ride("ADDER_RIDE1"));
			// Standing 5 units away counts as leaving the car, which writes its position in
			// Vector3's text form.
			car.Position = new Vector3(150f, 100f, 0f);
			Player.Position = new Vector3(150f, 105f, 0f);
			Run(100);
			Assert.Contains("Position = X:150 Y:100 Z:0", Ride("ADDER_RIDE1"));
		}

		[Fact]
		public void SavedCar_DespawnsFarAway_AndIsSpawnedFromItsFileNearby_OrWhenTheGameRemovedIt()
		{
			SaveRide();
			Start();
			Vehicle car = Assert.Single(World.GetAllVehicles());
			Assert.Equal(1, car.Mods[VehicleModType.Spoilers].Index);
			Assert.Equal("RIDE1", car.Mods.LicensePlate);
			GoTo(400f, 100f);
			Assert.Empty(World.GetAllVehicles());
			Assert.Single(World.GetAllBlips());
			GoTo(150f, 100f);
			car = Assert.Single(World.GetAllVehicles());
			car.Delete();
			Run(100);
			Assert.Equal(1, Assert.Single(World.GetAllVehicles()).Mods[VehicleModType.Spoilers].Index);
		}

		[Theory]
		[InlineData("adder", "ADDER")]
		[InlineData("buzzard", "BUZZARD")]
		public void MechanicDeliver_BringsTheCarOrHelicopterToThePlayer_AndWritesTheFile(string model, string name)
		{
			SaveRide(model);
			// Menu(1, 0, 0) opens the ride list, then the first ride, then its first action, the
			// mechanic's delivery.
			GoTo(700f, 100f);
			Menu(1, 0, 0);
			Run(30000);
			Vehicle car = Assert.Single(World.GetAllVehicles());
			Assert.True(car.Position.DistanceTo(Player.Position) <= 10f);
			// The driver's seat is empty once delivered, and the file holds exactly where the car
			// stopped.
			Assert.Null(car.Driver);
			Assert.Contains("Position = " + car.Position, Ride(name + "_RIDE1"));
		}

		[Fact]
		public void MechanicDriveToWaypoint_BringsTheCarToTheWaypoint_WhereThePlayerStands()
		{
			SaveRide();
			GoTo(700f, 100f);
			World.WaypointPosition = new Vector3(700f, 100f, 0f);
			Menu(1, 0, 1);
			Run(30000);
			Assert.Contains("[notification] ~b~Persistent Rides~w~ Mechanic Delivered ADDER To waypoint", Seen);
			Assert.True(Assert.Single(World.GetAllVehicles()).Position.DistanceTo(World.WaypointPosition) <= 10f);
		}

		[Fact]
		public void SetVehiclePosition_WritesThePlayersPosition_AndTeleportGoesToTheCar()
		{
			Vehicle car = SaveRide();
			GoTo(130f, 100f);
			// The third action writes the player's 130,100 at once; one item further down is the
			// teleport.
			Menu(1, 0, 2);
			Assert.Contains("Position = X:130 Y:100 Z:0", Ride("ADDER_RIDE1"));
			Press(Control.FrontendDown);
			Press(Control.FrontendAccept);
			Assert.Equal(car.Position, Player.Position);
		}

		[Fact]
		public void DeleteVehicle_RemovesTheFileTheCarTheBlipAndTheEntry_AndEmptiesItsSubmenu()
		{
			SaveRide();
			Menu(1, 0, 4);
			Assert.False(File.Exists(Rides + "ADDER_RIDE1.ini"));
			Assert.Empty(World.GetAllVehicles());
			Assert.Empty(World.GetAllBlips());
			Assert.Empty(Script.SavedVehiclesList);
			// The last console line is the submenu's bare title, so it has no items left; Replace
			// drops any carriage returns.
			Press(Control.FrontendAccept);
			Assert.EndsWith("[menu] ~b~Persistent Rides~w~ | ADDER_RIDE1\n", Seen.Replace("\r", ""));
			Start();
			Assert.Empty(World.GetAllBlips());
		}

		[Fact]
		public void Blips_UseTheModelsOwnSprite_AndTheColourOfTheCharacterOrOfTheOwner()
		{
			Set("UseSpecificBlip", true);
			SaveRide("deluxo");
			Blip blip = Assert.Single(World.GetAllBlips());
			Assert.Equal(596, (int)blip.Sprite);
			Assert.Equal(0x65B4D4FF, (int)blip.Color);
			Game.Player.ChangeModel(PedHash.Franklin);
			Run(100);
			Assert.Equal(unchecked((int)0xABEDABFF), (int)blip.Color);
			// Leaving the car saved Franklin as owner; with owner colours instead of character
			// colours, Trevor still sees Franklin's colour.
			GoTo(100f, 105f);
			Set("UseCharColor", false);
			Set("UsePlayerOwnedVehicles", true);
			Start();
			Game.Player.ChangeModel(PedHash.Trevor);
			Run(100);
			Assert.Equal(unchecked((int)0xABEDABFF), (int)Assert.Single(World.GetAllBlips()).Color);
		}

		[Fact]
		public void HelperMod_SavesAGivenCarAsARide_AndRebindsARideAfterAModelSwap()
		{
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			ModHelperState.VehicleAsPersistantRide = car;
			ModHelperState.SaveVehicleAsPersistantRide = 1;
			Run(100);
			Assert.True(File.Exists(Rides + "ADDER_RIDE1.ini"));
			Vehicle swapped = Swap(car, "banshee", "RIDE1");
			// The script clears the swap mark and rebinds the same list entry to the new car,
			// renaming the blip.
			Assert.Equal(0, ModHelperState.MarkVehicleAsSwappedModel);
			Assert.Same(swapped, Script.SavedVehiclesList[0].SaveVeh);
			Assert.Equal("PersistentRide : BANSHEE_RIDE1", Assert.Single(World.GetAllBlips()).Name);
			GoTo(100f, 300f);
			Vehicle second = SaveRide("zentorno", "RIDE2");
			// Swapping the second ride rebinds only entry 1; the first stays on the banshee.
			Vehicle swappedAgain = Swap(second, "infernus", "RIDE2");
			Assert.Same(swapped, Script.SavedVehiclesList[0].SaveVeh);
			Assert.Same(swappedAgain, Script.SavedVehiclesList[1].SaveVeh);
		}

		/// <summary>
		/// What the helper mod does on a model swap: marks the car, and a frame later puts the
		/// player into a car of another model in its place.
		/// </summary>
		private static Vehicle Swap(Vehicle car, string model, string plate)
		{
			ModHelperState.SwappedModel = car;
			ModHelperState.MarkVehicleAsSwappedModel = 1;
			StandIn.RunFrame();
			Vehicle swapped = Spawn(model, plate);
			// The old car goes only after the replacement exists; Run(100) gives the script time
			// to rebind.
			car.Delete();
			Run(100);
			return swapped;
		}

		[Fact]
		public void Unload_RemovesTheScriptsPedsBlipsAndParkedCars_ButNotTheCarThePlayerIsIn()
		{
			SaveRide();
			GoTo(100f, 105f);
			Vehicle driven = SaveRide("banshee", "RIDE2");
			Menu(1, 0, 0);
			Ped mechanic = Script.SavedVehiclesList[0].Mechanic;
			Script.Abort();
			Assert.False(mechanic.Exists());
			Assert.Empty(World.GetAllBlips());
			Assert.Same(driven, Assert.Single(World.GetAllVehicles()));
		}
	}
}
