/*
 * Checks the script's pieces directly rather than through the phone: its static helpers,
 * SavedVehicle snapshots compared by CheckSave, a SaveCar round trip, and the notifications for an
 * unreadable ride file or settings and a refused delivery.
 */
using System.Drawing;
using GTA;
using GTA.Math;
using GTA.Native;
using PersistantRides;
using Xunit;
using SavedVehicle = PersistantRides.PersistentRideScript.SavedVehicle;

namespace PersistentRides.Tests
{
	/// <summary>
	/// The rules, branches and error paths that the script's features rest on.
	/// </summary>
	public class RuleTests : GameTest
	{
		/// <summary>
		/// UseSpecificBlip is static, so it is set directly and left off at the end; 523 is
		/// BlipSprite.SportsCar, the fallback.
		/// </summary>
		[Fact]
		public void GetSpecificBlipID_GivesAModelsOwnSprite_TheLastMatch_Or523WhenOff()
		{
			PersistentRideScript.UseSpecificBlip = true;
			Assert.Equal(596, PersistentRideScript.GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, "deluxo")));
			Assert.Equal(753, PersistentRideScript.GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, "SeaSparrow")));
			Assert.Equal(523, PersistentRideScript.GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, "adder")));
			PersistentRideScript.UseSpecificBlip = false;
			Assert.Equal(523, PersistentRideScript.GetSpecificBlipID(Function.Call<int>(Hash.GET_HASH_KEY, "deluxo")));
		}

		[Fact]
		public void GetDistance_VDIST2_ComparesWithEachSign_AndAnUnknownSignIsFalse()
		{
			Vector3 origin = Vector3.Zero;
			// 3,4,0 is exactly 5 from the origin, so each sign is tried on the boundary; "=" is
			// unknown and false even at 5.
			Vector3 five = new Vector3(3f, 4f, 0f);
			Assert.True(PersistentRideScript.GetDistance_VDIST2(origin, five, "<=", 5f));
			Assert.False(PersistentRideScript.GetDistance_VDIST2(origin, five, "<", 5f));
			Assert.True(PersistentRideScript.GetDistance_VDIST2(origin, five, "<", 5.1f));
			Assert.True(PersistentRideScript.GetDistance_VDIST2(origin, five, ">=", 5f));
			Assert.False(PersistentRideScript.GetDistance_VDIST2(origin, five, ">", 5f));
			Assert.True(PersistentRideScript.GetDistance_VDIST2(origin, five, ">", 4.9f));
			Assert.False(PersistentRideScript.GetDistance_VDIST2(origin, five, "=", 5f));
			Assert.Equal(5f, PersistentRideScript.GetDistance(origin, five));
		}

		[Fact]
		public void ToVector3_ReadsBackAWrittenPosition_AndABadOneIsTheOrigin()
		{
			// The position is written as Vector3 text and must parse back to the same floats;
			// unparsable text gives Vector3.Zero.
			Vector3 position = new Vector3(-1140.5f, 2648.25f, 37.4f);
			Assert.Equal(position, new SavedVehicle().ToVector3(position.ToString()));
			Assert.Equal(Vector3.Zero, new SavedVehicle().ToVector3("nowhere"));
		}

		[Fact]
		public void CheckSave_AnUnchangedCarIsEqual_AChangedSlotOrAnotherCarDiffers()
		{
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			car.Mods[VehicleModType.Trim].Index = 2;
			// The snapshot records the car's mods; a slot never set, here Livery, reads as -1.
			SavedVehicle snapshot = new SavedVehicle(car, car.Position, car.Heading, 0);
			Assert.Equal(2, Script.GetModSaveCarId(VehicleModType.Trim, snapshot.SaveCarData));
			Assert.Equal(-1, Script.GetModSaveCarId(VehicleModType.Livery, snapshot.SaveCarData));
			// False means nothing differs; an aerial, a neon colour or the player leaving each
			// make it true.
			Assert.False(Script.CheckSave(snapshot));
			car.Mods[VehicleModType.Aerials].Index = 1;
			Assert.True(Script.CheckSave(snapshot));
			snapshot = new SavedVehicle(car, car.Position, car.Heading, 0);
			car.Mods.NeonLightsColor = Color.Red;
			Assert.True(Script.CheckSave(snapshot));
			snapshot = new SavedVehicle(car, car.Position, car.Heading, 0);
			Player.Position = new Vector3(100f, 105f, 0f);
			Assert.True(Script.CheckSave(snapshot));
		}

		[Fact]
		public void SaveCar_RoundTripsACarThroughItsFile_KeepingTheFilesOtherKeys()
		{
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			car.Mods[VehicleModType.Spoilers].Index = 3;
			Function.Call(Hash.SET_VEHICLE_MOD, car, 23, 5, true);
			car.Mods[VehicleToggleModType.Turbo].IsInstalled = true;
			Function.Call(Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX, car, 4);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Back, true);
			car.Mods.NeonLightsColor = Color.FromArgb(10, 20, 30);
			car.Mods.PearlescentColor = VehicleColor.MetallicRed;
			SaveCar saved = new SaveCar();
			saved.LoadIniFile(Rides + "ROUND.ini");
			// The extra Owner key must survive saving and reads back under upper-case names.
			saved.Config.SetValue("Owner", "Owner", "F");
			saved.SaveWithoutDelete(car);
			SaveCar read = new SaveCar();
			read.LoadIniFile(Rides + "ROUND.ini");
			Vehicle copy = World.CreateVehicle(new Model(read.SpawnHash), Vector3.Zero);
			read.Load(copy);
			// The player sits in the copy because CheckSave also compares that; false means every
			// compared value came back equal.
			Player.SetIntoVehicle(copy, VehicleSeat.Driver);
			Assert.False(Script.CheckSave(new SavedVehicle { SaveVeh = copy, SaveCarData = saved }));
			Assert.True(Function.Call<bool>(Hash.GET_VEHICLE_MOD_VARIATION, copy, 23));
			Assert.Equal("RIDE1", copy.Mods.LicensePlate);
			Assert.Equal("F", read.Config.GetValue("OWNER", "OWNER", ""));
		}

		[Fact]
		public void SavedCar_TurnsItsStoredNeonBackOnWhenDriven()
		{
			Start();
			Vehicle car = Spawn("adder", "RIDE1");
			Run(11000);
			// Neon turned on after the 10 s is saved; turned off while away, it is restored one
			// frame after getting in.
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Left, true);
			Run(100);
			GoTo(100f, 105f);
			car.Mods.SetNeonLightsOn(VehicleNeonLight.Left, false);
			Player.SetIntoVehicle(car, VehicleSeat.Driver);
			StandIn.RunFrame();
			Assert.True(car.Mods.IsNeonLightsOn(VehicleNeonLight.Left));
		}

		[Fact]
		public void ARideFileThatCannotBeRead_GivesCouldNotLoadVehicle()
		{
			// A ride file with only its vehicle name cannot be read; the notification names the
			// file.
			System.IO.File.WriteAllText(Rides + "BROKEN.ini", "[CONFIGURATIONS]\nVEHICLENAME = ADDER\n");
			Start();
			Assert.Contains("[notification] ~b~Persistent Rides~w~ Could not load vehicle BROKEN.ini", Seen);
		}

		[Fact]
		public void ASettingThatCannotBeRead_GivesTheSettingsError()
		{
			// "maybe" is no bool, so the stub's ScriptSettings throws and the script reports its
			// settings error.
			System.IO.File.WriteAllText(Settings, "[Setup]\nUseNoBlips = maybe\n");
			Start();
			Assert.Contains("[notification] ~r~Error~w~: Config.ini Failed To Load.", Seen);
		}

		[Fact]
		public void ADeliveryFarFromAnyRoadNode_IsRefused()
		{
			SaveRide();
			// -5000,0 is far from any road node, so no mechanic is made.
			GoTo(-5000f, 0f);
			Menu(1, 0, 0);
			Assert.Contains("[notification] Too Far away from nearest Vehicle Node! Cannot Deliver Vehicle to Player", Seen);
			Assert.Null(Script.SavedVehiclesList[0].Mechanic);
		}
	}
}
