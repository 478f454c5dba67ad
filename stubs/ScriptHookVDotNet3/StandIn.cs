// Stand-in for the game itself: the in-memory world behind the v3 API (clock, entities, blips,
// model catalogue, road nodes, interiors, tasks, HUD colours, help text), and the few members
// the host calls to run it: NewWorld, RunFrame and Press.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using GTA.Math;
using GTA.Native;

namespace GTA
{
	public static class StandIn
	{
		public const int FrameTime = 20;

		internal static readonly List<Script> Scripts = new List<Script>();

		internal static readonly List<Entity> Entities = new List<Entity>();

		internal static readonly List<Blip> Blips = new List<Blip>();

		internal static readonly List<string> Cars = new List<string> { "adder", "banshee", "elegy2", "infernus", "kuruma", "sultan", "zentorno", "deluxo", "stromberg", "toreador", "jubilee" };

		internal static readonly List<string> Helicopters = new List<string> { "buzzard", "akula" };

		internal static readonly List<string> Planes = new List<string> { "luxor", "tula" };

		internal static readonly List<string> Peds = new List<string> { "player_zero", "player_one", "player_two", "ig_pilot" };

		internal static HashSet<Control> JustPressed = new HashSet<Control>();

		internal static int Time;

		internal static Player Player;

		// The customs shops: the game's interior ids, at the shops' positions.
		private static readonly List<int> InteriorIds = new List<int> { 153601, 164353, 234753, 201729, 179457, 196609, 285697 };

		private static readonly Vector3[] Shops =
		{
			new Vector3(-360.544f, -132.91f, 38.38f),
			new Vector3(-1140.657f, -1984.181f, 12.86f),
			new Vector3(717.13f, -1088.69f, 22.04f),
			new Vector3(1174.228f, 2648.728f, 37.4f),
			new Vector3(117.127f, 6619.95f, 31.53f),
			new Vector3(-205.54f, -1306.718f, 30.9f),
			new Vector3(781.533f, -1868.16f, 28.9f)
		};

		// Road nodes lie on a grid over the land; the sea around it has none.
		private const float NodeSpacing = 40f;

		private const float MinX = -3580f;

		private const float MinY = -3580f;

		private const int Columns = 190;

		private const int Rows = 290;

		private static readonly Dictionary<int, string> ModelNames = new Dictionary<int, string>();

		private static HashSet<Control> pressed = new HashSet<Control>();

		private static readonly StringBuilder text = new StringBuilder();

		private static string help;

		private static bool helpShown;

		private static int handles;

		static StandIn()
		{
			foreach (List<string> names in new[] { Cars, Helicopters, Planes, Peds })
			{
				foreach (string name in names)
				{
					ModelNames[HashKey(name)] = name;
				}
			}
		}

		/// <summary>
		/// Empties the world and sets the clock to 0, with the player on foot.
		/// </summary>
		public static void NewWorld()
		{
			Scripts.Clear();
			Entities.Clear();
			Blips.Clear();
			pressed = new HashSet<Control>();
			JustPressed = new HashSet<Control>();
			Time = 0;
			help = null;
			World.WaypointPosition = Vector3.Zero;
			Player = new Player(new Ped(new Model("player_zero"), new Vector3(100f, 100f, 0f), 0f));
		}

		/// <summary>
		/// Presses a control: IsControlJustPressed is true for it during the next frame.
		/// </summary>
		public static void Press(Control control)
		{
			pressed.Add(control);
		}

		/// <summary>
		/// Runs one frame: the clock and the world step, then each script's Tick is raised. As the
		/// script hook does, a script whose Tick throws is aborted.
		/// </summary>
		public static void RunFrame()
		{
			JustPressed = pressed;
			pressed = new HashSet<Control>();
			helpShown = false;
			Advance(FrameTime);
			foreach (Script script in Scripts.ToArray())
			{
				try
				{
					script.RaiseTick();
				}
				catch (Exception exception)
				{
					Console.WriteLine("[script error] " + exception);
					script.Abort();
				}
			}
			if (!helpShown)
			{
				help = null;
			}
			JustPressed = new HashSet<Control>();
		}

		internal static int NextHandle()
		{
			return ++handles;
		}

		internal static string ModelName(Model model)
		{
			string name;
			return ModelNames.TryGetValue(model.Hash, out name) ? name : null;
		}

		/// <summary>
		/// The game's one-at-a-time hash of the lower-cased name.
		/// </summary>
		internal static int HashKey(string name)
		{
			uint hash = 0;
			foreach (char c in name.ToLowerInvariant())
			{
				hash += c;
				hash += hash << 10;
				hash ^= hash >> 6;
			}
			hash += hash << 3;
			hash ^= hash >> 11;
			hash += hash << 15;
			return unchecked((int)hash);
		}

		/// <summary>
		/// Steps the clock and the peds' tasks: leaving a vehicle, driving or flying it towards a
		/// point until within the stop range, wandering on foot.
		/// </summary>
		internal static void Advance(int ms)
		{
			Time += ms;
			float seconds = ms / 1000f;
			foreach (Entity entity in Entities.ToArray())
			{
				Ped ped = entity as Ped;
				if (ped == null)
				{
					continue;
				}
				if (ped.Leaving)
				{
					ped.Leaving = false;
					ped.Driving = false;
					// Leaving takes one frame and simply puts the ped 2 m along x, where the game
					// plays an exit from the vehicle over time.
					ped.Position = ped.Position + new Vector3(2f, 0f, 0f);
				}
				else if (ped.Driving && ped.CurrentVehicle != null)
				{
					Vehicle vehicle = ped.CurrentVehicle;
					Vector3 way = ped.Target - vehicle.Position;
					float distance = way.Length();
					if (distance <= ped.StopRange)
					{
						ped.Driving = false;
					}
					else
					{
						// The vehicle moves in a straight line towards the target at the task's
						// speed, never past it. The game's driving AI follows roads and traffic
						// instead.
						vehicle.Position = vehicle.Position + way * (System.Math.Min(ped.Speed * seconds, distance) / distance);
						vehicle.Heading = way.ToHeading();
					}
				}
				else if (ped.Wandering && ped.CurrentVehicle == null)
				{
					double heading = ped.Heading * System.Math.PI / 180.0;
					ped.Position = ped.Position + new Vector3((float)-System.Math.Sin(heading), (float)System.Math.Cos(heading), 0f) * (1.4f * seconds);
				}
			}
		}

		/// <summary>
		/// Natives not handled here, such as the sprite, focus and text-style calls, do nothing and
		/// return null, unlike the game, which carries them out.
		/// </summary>
		internal static object Native(Hash hash, InputArgument[] a)
		{
			switch (hash)
			{
				case Hash.GET_HASH_KEY:
					return HashKey((string)a[0].Value);
				case Hash.VDIST2:
					Vector3 difference = new Vector3(F(a[0]) - F(a[3]), F(a[1]) - F(a[4]), F(a[2]) - F(a[5]));
					return difference.X * difference.X + difference.Y * difference.Y + difference.Z * difference.Z;
				case Hash.GET_INTERIOR_AT_COORDS:
					return InteriorAt(new Vector3(F(a[0]), F(a[1]), F(a[2])));
				case Hash.GET_INTERIOR_LOCATION_AND_NAMEHASH:
					int index = InteriorIds.IndexOf(I(a[0]));
					a[1].Value = index < 0 ? Vector3.Zero : Shops[index];
					a[2].Value = unchecked((uint)HashKey("interior_" + I(a[0])));
					return null;
				case Hash.GET_ROOM_KEY_FROM_ENTITY:
					int interior = InteriorAt(((Entity)a[0].Value).Position);
					// The room key here is only a hash of "room_" and the interior id, not a key
					// from the game's own room data.
					return interior == 0 ? 0 : HashKey("room_" + interior);
				case Hash.GET_NTH_CLOSEST_VEHICLE_NODE_ID:
					return NthClosestNode(F(a[0]), F(a[1]), I(a[3]));
				case Hash.GET_VEHICLE_NODE_IS_SWITCHED_OFF:
					int node = I(a[0]) - 1;
					return node >= 0 && ((node / Rows) * 7 + (node % Rows) * 3) % 23 == 0;
				case Hash.GET_VEHICLE_NODE_POSITION:
					a[1].Value = NodePosition(I(a[0]));
					return null;
				case Hash.GET_HUD_COLOUR:
					WriteHudColour(I(a[0]), (IntPtr)a[1].Value, (IntPtr)a[2].Value, (IntPtr)a[3].Value, (IntPtr)a[4].Value);
					return null;
				case Hash.SET_BLIP_COLOUR:
					foreach (Blip blip in Blips)
					{
						if (blip.Handle == I(a[0]))
						{
							blip.Colour = I(a[1]);
						}
					}
					return null;
				case Hash.GET_VEHICLE_XENON_LIGHT_COLOR_INDEX:
					return ((Vehicle)a[0].Value).Mods.XenonColor;
				case Hash.SET_VEHICLE_XENON_LIGHT_COLOR_INDEX:
					((Vehicle)a[0].Value).Mods.XenonColor = I(a[1]);
					return null;
				case Hash.GET_VEHICLE_MOD_VARIATION:
					return ((Vehicle)a[0].Value).Mods.Variations.Contains(I(a[1]));
				case Hash.SET_VEHICLE_MOD:
					VehicleModCollection mods = ((Vehicle)a[0].Value).Mods;
					mods.Indices[I(a[1])] = I(a[2]);
					mods.Variations.Remove(I(a[1]));
					if ((bool)a[3].Value)
					{
						mods.Variations.Add(I(a[1]));
					}
					return null;
				case Hash.SET_VEHICLE_NEON_LIGHT_ENABLED:
					((Vehicle)a[0].Value).Mods.Neons[I(a[1])] = (bool)a[2].Value;
					return null;
				case Hash.TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE:
					Drive((Ped)a[0].Value, new Vector3(F(a[2]), F(a[3]), F(a[4])), F(a[5]), F(a[7]));
					return null;
				case Hash.TASK_HELI_MISSION:
					// Flies to the point, no lower than the minimum height; a landing has none.
					Drive((Ped)a[0].Value, new Vector3(F(a[4]), F(a[5]), System.Math.Max(F(a[6]), F(a[12]))), F(a[8]), 1f);
					return null;
				case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP:
				case Hash.BEGIN_TEXT_COMMAND_DISPLAY_TEXT:
					text.Clear();
					return null;
				case Hash.ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME:
					text.Append((string)a[0].Value);
					return null;
				case Hash.END_TEXT_COMMAND_DISPLAY_HELP:
					helpShown = true;
					if (text.ToString() != help)
					{
						help = text.ToString();
						Console.WriteLine("[help] " + help);
					}
					return null;
			}
			return null;
		}

		private static float F(InputArgument argument)
		{
			return Convert.ToSingle(argument.Value);
		}

		private static int I(InputArgument argument)
		{
			return Convert.ToInt32(argument.Value);
		}

		private static void Drive(Ped ped, Vector3 target, float speed, float stopRange)
		{
			ped.Target = target;
			ped.Speed = speed;
			ped.StopRange = stopRange;
			ped.Driving = true;
			ped.Wandering = false;
		}

		private static int InteriorAt(Vector3 position)
		{
			for (int i = 0; i < Shops.Length; i++)
			{
				float x = position.X - Shops[i].X;
				float y = position.Y - Shops[i].Y;
				// An interior is found anywhere within 25 m of a shop's point on the flat, at any
				// height, whereas the game uses the interior's real bounds.
				if (x * x + y * y < 25f * 25f)
				{
					return InteriorIds[i];
				}
			}
			return 0;
		}

		/// <summary>
		/// The id (1 and up) of the n-th closest road node to the point, 0 when there is none.
		/// </summary>
		private static int NthClosestNode(float x, float y, int n)
		{
			int column = System.Math.Min(System.Math.Max((int)System.Math.Round((x - MinX) / NodeSpacing), 0), Columns - 1);
			int row = System.Math.Min(System.Math.Max((int)System.Math.Round((y - MinY) / NodeSpacing), 0), Rows - 1);
			int reach = (int)System.Math.Sqrt(n) + 2;
			List<int> nodes = new List<int>();
			for (int i = System.Math.Max(column - reach, 0); i <= System.Math.Min(column + reach, Columns - 1); i++)
			{
				for (int j = System.Math.Max(row - reach, 0); j <= System.Math.Min(row + reach, Rows - 1); j++)
				{
					nodes.Add(i * Rows + j + 1);
				}
			}
			Vector3 point = new Vector3(x, y, 0f);
			// Candidate nodes come only from a square of grid points around the nearest one,
			// sorted by distance, not from the game's road network.
			nodes.Sort((left, right) => NodePosition(left).DistanceTo(point).CompareTo(NodePosition(right).DistanceTo(point)));
			return n >= 1 && n <= nodes.Count ? nodes[n - 1] : 0;
		}

		private static Vector3 NodePosition(int id)
		{
			if (id < 1 || id > Columns * Rows)
			{
				return Vector3.Zero;
			}
			return new Vector3(MinX + (id - 1) / Rows * NodeSpacing, MinY + (id - 1) % Rows * NodeSpacing, 0f);
		}

		/// <summary>
		/// The HUD colours of the three characters: 143 Michael, 144 Franklin, 145 Trevor.
		/// </summary>
		private static void WriteHudColour(int index, IntPtr r, IntPtr g, IntPtr b, IntPtr a)
		{
			int[][] colours = { new[] { 101, 180, 212 }, new[] { 171, 237, 171 }, new[] { 255, 163, 87 } };
			if (index < 143 || index > 145)
			{
				return;
			}
			Marshal.WriteInt32(r, colours[index - 143][0]);
			Marshal.WriteInt32(g, colours[index - 143][1]);
			Marshal.WriteInt32(b, colours[index - 143][2]);
			Marshal.WriteInt32(a, 255);
		}
	}
}
