// The start: the host's part, as the script hook and the game would play it. It loads
// PersistentRideScript in its own output folder (the game folder), runs frames, and plays the
// player from typed actions, one a line; the stand-ins print what the player sees.
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using GTA;
using GTA.Math;
using LANNOVIKModHelperNew;
using PersistantRides;

namespace PersistentRides.Example
{
	public static class Program
	{
		private const string Usage = "usage: wait MS | goto X Y Z | spawn MODEL [PLATE] | enter | leave | mod TYPE VALUE | character Michael|Franklin|Trevor | waypoint X Y | key CONTROL | helper save | helper swap MODEL | show | quit";

		public static void Main()
		{
			// Makes any relative path opened while the host runs resolve against the program's
			// output folder, where the script is loaded, instead of the folder the host was
			// launched from.
			Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
			StandIn.NewWorld();
			Script script = new PersistentRideScript();
			StandIn.RunFrame();
			string line;
			// Input stops at end of stream or at a line that is just quit, apart from spaces; a
			// line such as quit now goes to Play instead and prints the usage.
			while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
			{
				Console.WriteLine("> " + line);
				string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				// Only bad arguments are turned into the usage line: wait abc gives
				// FormatException, a neon colour of 1,2 gives IndexOutOfRangeException, and an
				// unknown character name gives ArgumentException; any other exception is not
				// caught here.
				try
				{
					if (words.Length == 0 || !Play(words))
					{
						Console.WriteLine(Usage);
					}
				}
				catch (Exception exception) when (exception is FormatException || exception is ArgumentException || exception is IndexOutOfRangeException || exception is OverflowException)
				{
					Console.WriteLine(Usage);
				}
			}
			script.Abort();
			Console.WriteLine("[host] script unloaded");
			Show();
		}

		private static bool Play(string[] words)
		{
			Ped player = Game.Player.Character;
			Vehicle car = player.CurrentVehicle;
			// The key joins the command to its word count, so goto 1 2 becomes goto 3, falls to
			// default and prints the usage.
			switch (words[0] + " " + words.Length)
			{
				case "wait 2":
					// Runs one frame per StandIn.FrameTime milliseconds, rounded up: a wait
					// shorter than one frame still runs one, and wait 0 runs none. It returns
					// before the extra frame at the end of Play.
					for (int ms = 0; ms < int.Parse(words[1]); ms += StandIn.FrameTime)
					{
						StandIn.RunFrame();
					}
					return true;
				case "goto 4":
					Vector3 position = new Vector3(float.Parse(words[1]), float.Parse(words[2]), float.Parse(words[3]));
					if (car != null)
					{
						car.Position = position;
					}
					else
					{
						player.Position = position;
					}
					break;
				case "spawn 2":
				case "spawn 3":
					// A bad model or a ped model gives null and the usage; otherwise the new car
					// appears where the player is and the player becomes its driver, while any
					// earlier car stays where it was.
					car = World.CreateVehicle(new Model(words[1]), player.Position, player.Heading);
					if (car == null)
					{
						return false;
					}
					if (words.Length == 3)
					{
						car.Mods.LicensePlate = words[2];
					}
					player.SetIntoVehicle(car, VehicleSeat.Driver);
					break;
				case "enter 1":
					// Seats the player in each driverless car within 10 units in turn, so with
					// several the last one listed wins; the player's own car has the player as its
					// driver and is skipped.
					foreach (Vehicle vehicle in World.GetAllVehicles())
					{
						if (vehicle.Driver == null && vehicle.Position.DistanceTo(player.Position) < 10f)
						{
							player.SetIntoVehicle(vehicle, VehicleSeat.Driver);
						}
					}
					break;
				case "leave 1":
					player.Task.LeaveVehicle();
					break;
				case "mod 3":
					return car != null && Modify(car, words[1], words[2]);
				case "character 2":
					Game.Player.ChangeModel((PedHash)Enum.Parse(typeof(PedHash), words[1], true));
					break;
				case "waypoint 3":
					World.WaypointPosition = new Vector3(float.Parse(words[1]), float.Parse(words[2]), 0f);
					break;
				case "key 2":
					StandIn.Press((Control)Enum.Parse(typeof(Control), words[1], true));
					break;
				case "helper 2":
				case "helper 3":
					return car != null && Helper(car, words);
				case "show 1":
					Show();
					return true;
				default:
					return false;
			}
			// Commands that break out of the switch run one frame here so the script can react;
			// mod and helper run their own frame instead.
			StandIn.RunFrame();
			return true;
		}

		/// <summary>
		/// A mod slot or toggle, a paint, a neon side (NeonLeft...) or colour (R,G,B), or the plate.
		/// </summary>
		private static bool Modify(Vehicle car, string type, string value)
		{
			// Enum.TryParse also accepts digits, so mod 5 2 matches the first branch and sets mod
			// slot 5.
			VehicleModType mod;
			VehicleToggleModType toggle;
			VehicleNeonLight neon;
			// GetProperty matches case, so a paint needs its exact name, such as PrimaryColor,
			// while the enum branches ignore case.
			PropertyInfo paint = typeof(VehicleModCollection).GetProperty(type);
			if (Enum.TryParse(type, true, out mod))
			{
				car.Mods[mod].Index = int.Parse(value);
			}
			else if (Enum.TryParse(type, true, out toggle))
			{
				// Any value but 0 installs the toggle, so both 1 and off install it.
				car.Mods[toggle].IsInstalled = value != "0";
			}
			else if (type.StartsWith("Neon") && Enum.TryParse(type.Substring(4), true, out neon))
			{
				car.Mods.SetNeonLightsOn(neon, value != "0");
			}
			else if (type == "NeonColor")
			{
				string[] rgb = value.Split(',');
				// The value is R,G,B, as 255,0,128; a component above 255 makes Color.FromArgb
				// throw ArgumentException, which Main turns into the usage.
				car.Mods.NeonLightsColor = Color.FromArgb(int.Parse(rgb[0]), int.Parse(rgb[1]), int.Parse(rgb[2]));
			}
			else if (type == "Plate")
			{
				car.Mods.LicensePlate = value;
			}
			else if (paint != null && paint.PropertyType == typeof(VehicleColor))
			{
				paint.SetValue(car.Mods, (VehicleColor)int.Parse(value));
			}
			else
			{
				return false;
			}
			StandIn.RunFrame();
			return true;
		}

		/// <summary>
		/// What the helper mod does: asks for the car to be saved as a ride, or marks it as swapped,
		/// and a frame later puts the player into a car of another model in its place.
		/// </summary>
		private static bool Helper(Vehicle car, string[] words)
		{
			if (words[1] == "save" && words.Length == 2)
			{
				// The vehicle is set before its flag, and the frame at the end is where the script
				// can see the request.
				ModHelperState.VehicleAsPersistantRide = car;
				ModHelperState.SaveVehicleAsPersistantRide = 1;
			}
			else if (words[1] == "swap" && words.Length == 3)
			{
				Vehicle swapped = World.CreateVehicle(new Model(words[2]), car.Position, car.Heading);
				if (swapped == null)
				{
					return false;
				}
				swapped.Mods.LicensePlate = car.Mods.LicensePlate;
				ModHelperState.SwappedModel = car;
				ModHelperState.MarkVehicleAsSwappedModel = 1;
				// This frame runs while the player still sits in the old car and before that car
				// is deleted, so SwappedModel still exists when the frame runs; only afterwards
				// does the player change cars.
				StandIn.RunFrame();
				Game.Player.Character.SetIntoVehicle(swapped, VehicleSeat.Driver);
				car.Delete();
			}
			else
			{
				return false;
			}
			StandIn.RunFrame();
			return true;
		}

		private static void Show()
		{
			Ped player = Game.Player.Character;
			Console.WriteLine("[show] player " + (PedHash)player.Model.Hash + " at " + player.Position + (player.CurrentVehicle != null ? " in " + player.CurrentVehicle.DisplayName : " on foot"));
			foreach (Vehicle car in World.GetAllVehicles())
			{
				string mods = "";
				foreach (VehicleModType mod in Enum.GetValues(typeof(VehicleModType)))
				{
					if (car.Mods[mod].Index != -1)
					{
						mods += " " + mod + "=" + car.Mods[mod].Index;
					}
				}
				foreach (VehicleNeonLight neon in Enum.GetValues(typeof(VehicleNeonLight)))
				{
					if (car.Mods.IsNeonLightsOn(neon))
					{
						mods += " Neon" + neon;
					}
				}
				Console.WriteLine("[show] car " + car.DisplayName + " " + car.Mods.LicensePlate + " at " + car.Position + " paint " + (int)car.Mods.PrimaryColor + mods);
			}
			foreach (Blip blip in World.GetAllBlips())
			{
				Console.WriteLine("[show] blip " + blip.Name + " sprite " + (int)blip.Sprite + " colour " + ((int)blip.Color).ToString("X") + " alpha " + blip.Alpha + " at " + blip.Position);
			}
		}
	}
}
