using System;
using System.IO;
using GTA;
using GTA.Math;
using LANNOVIKModHelperNew;
using PersistantRides;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PersistentRides.Tests
{
	/// <summary>
	/// A fresh stand-in world and a temporary game folder laid out as the main project ships it;
	/// the script is started as the loader does, and what the player sees is collected.
	/// </summary>
	public abstract class GameTest : IDisposable
	{
		protected const string Rides = "scripts/PersistentRides/MyRides/";

		protected const string Settings = "scripts/PersistentRides/PersistentRides.ini";

		protected PersistentRideScript Script;

		private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

		private readonly string home = Directory.GetCurrentDirectory();

		private readonly TextWriter console = Console.Out;

		private readonly StringWriter seen = new StringWriter();

		protected GameTest()
		{
			Directory.CreateDirectory(Path.Combine(folder, Rides));
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Settings), Path.Combine(folder, Settings));
			Directory.SetCurrentDirectory(folder);
			Console.SetOut(seen);
			StandIn.NewWorld();
			ModHelperState.MarkVehicleAsSwappedModel = 0;
			ModHelperState.SaveVehicleAsPersistantRide = 0;
			ModHelperState.SwappedModel = null;
			ModHelperState.VehicleAsPersistantRide = null;
		}

		protected static Ped Player
		{
			get { return Game.Player.Character; }
		}

		protected string Seen
		{
			get { return seen.ToString(); }
		}

		public void Dispose()
		{
			Console.SetOut(console);
			Directory.SetCurrentDirectory(home);
			Directory.Delete(folder, true);
		}

		protected void Set(string key, bool value)
		{
			File.WriteAllText(Settings, File.ReadAllText(Settings).Replace(key + " = " + !value, key + " = " + value));
		}

		/// <summary>
		/// Starts the script in a fresh world, as the game does after a restart; rides stay.
		/// </summary>
		protected void Start()
		{
			if (Script != null)
			{
				Script.Abort();
				StandIn.NewWorld();
			}
			Script = new PersistentRideScript();
			Run(StandIn.FrameTime);
		}

		protected static void Run(int ms)
		{
			for (int time = 0; time < ms; time += StandIn.FrameTime)
			{
				StandIn.RunFrame();
			}
		}

		protected static void Press(Control control, int times = 1)
		{
			for (int i = 0; i < times; i++)
			{
				StandIn.Press(control);
				StandIn.RunFrame();
			}
		}

		/// <summary>
		/// Calls the phone contact, then follows the menu: each number is how far down to go
		/// before accepting.
		/// </summary>
		protected static void Menu(params int[] path)
		{
			Press(Control.Phone);
			Press(Control.PhoneSelect);
			Run(3100);
			foreach (int down in path)
			{
				Press(Control.FrontendDown, down);
				Press(Control.FrontendAccept);
			}
		}

		protected static Vehicle Spawn(string model, string plate)
		{
			Vehicle car = World.CreateVehicle(new Model(model), Player.Position, 0f);
			car.Mods.LicensePlate = plate;
			Player.SetIntoVehicle(car, VehicleSeat.Driver);
			return car;
		}

		/// <summary>
		/// Starts the script, drives a new car past the first 10 s and fits a spoiler, which saves
		/// it as a ride.
		/// </summary>
		protected Vehicle SaveRide(string model = "adder", string plate = "RIDE1")
		{
			if (Script == null)
			{
				Start();
			}
			Vehicle car = Spawn(model, plate);
			Run(11000);
			car.Mods[VehicleModType.Spoilers].Index = 1;
			Run(100);
			return car;
		}

		protected static void GoTo(float x, float y)
		{
			Player.Position = new Vector3(x, y, 0f);
			Run(100);
		}

		protected static string Ride(string name)
		{
			return File.ReadAllText(Rides + name + ".ini");
		}
	}
}
