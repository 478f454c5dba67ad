// Stand-in for ScriptHookVDotNet v3's World, entities, blips and models: plain objects in the
// stand-in's memory, with no physics and no rendering.
using System.Collections.Generic;
using System.Drawing;
using GTA.Math;

namespace GTA
{
	public abstract class Entity
	{
		private bool deleted;

		protected Entity(Model model, Vector3 position, float heading)
		{
			Handle = StandIn.NextHandle();
			Model = model;
			Position = position;
			Heading = heading;
			IsVisible = true;
			Opacity = 255;
			StandIn.Entities.Add(this);
		}

		public int Handle { get; private set; }

		public Model Model { get; internal set; }

		public virtual Vector3 Position { get; set; }

		public float Heading { get; set; }

		public bool IsInvincible { get; set; }

		public bool IsVisible { get; set; }

		public int Opacity { get; set; }

		public bool IsInAir
		{
			// Worked out here from the height above the flat ground, more than 1 unit up; SHVDN
			// asks the game whether the entity is airborne.
			get { return Position.Z > World.GetGroundHeight(Position) + 1f; }
		}

		/// <summary>
		/// Nothing attaches blips to entities in this stand-in.
		/// </summary>
		public Blip AttachedBlip
		{
			get { return null; }
		}

		public bool Exists()
		{
			return !deleted;
		}

		public void Delete()
		{
			deleted = true;
			StandIn.Entities.Remove(this);
		}

		/// <summary>
		/// Does nothing here; in SHVDN it hands the entity back to the game, which may then clean
		/// it up.
		/// </summary>
		public void MarkAsNoLongerNeeded()
		{
		}
	}

	public sealed class Vehicle : Entity
	{
		internal Vehicle(Model model, Vector3 position, float heading) : base(model, position, heading)
		{
			Mods = new VehicleModCollection();
			// Plates here are PR followed by the handle in six digits, not plate text the game
			// would pick.
			Mods.LicensePlate = "PR" + Handle.ToString("D6");
		}

		public VehicleModCollection Mods { get; private set; }

		public string DisplayName
		{
			// The upper-cased model name stands in for the game's display name, and LocalizedName
			// returns the same text, where SHVDN gives the translated name.
			get { return StandIn.ModelName(Model).ToUpperInvariant(); }
		}

		public string LocalizedName
		{
			get { return DisplayName; }
		}

		public Ped Driver
		{
			get
			{
				foreach (Entity entity in StandIn.Entities)
				{
					Ped ped = entity as Ped;
					if (ped != null && ped.CurrentVehicle == this && ped.Seat == VehicleSeat.Driver)
					{
						return ped;
					}
				}
				return null;
			}
		}
	}

	public sealed class Ped : Entity
	{
		internal Vehicle Vehicle;

		internal VehicleSeat Seat;

		internal Vector3 Target;

		internal float Speed;

		internal float StopRange;

		internal bool Driving;

		internal bool Leaving;

		internal bool Wandering;

		internal Ped(Model model, Vector3 position, float heading) : base(model, position, heading)
		{
			Task = new TaskInvoker(this);
		}

		public TaskInvoker Task { get; private set; }

		public Vehicle CurrentVehicle
		{
			get { return Vehicle != null && Vehicle.Exists() ? Vehicle : null; }
		}

		/// <summary>
		/// In a vehicle the ped is where the vehicle is; placing the ped takes it out.
		/// </summary>
		public override Vector3 Position
		{
			get { return CurrentVehicle != null ? CurrentVehicle.Position : base.Position; }
			set
			{
				Vehicle = null;
				base.Position = value;
			}
		}

		public bool BlockPermanentEvents { get; set; }

		public bool CanBeTargetted { get; set; }

		public RelationshipGroup RelationshipGroup { get; set; }

		public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
		{
			Vehicle = vehicle;
			Seat = seat;
		}
	}

	public sealed class TaskInvoker
	{
		private readonly Ped ped;

		internal TaskInvoker(Ped ped)
		{
			this.ped = ped;
		}

		public void LeaveVehicle()
		{
			ped.Leaving = true;
		}

		public void WanderAround()
		{
			ped.Wandering = true;
		}
	}

	public struct RelationshipGroup
	{
		public RelationshipGroup(int hash)
		{
			Hash = hash;
		}

		public int Hash { get; }

		public static implicit operator RelationshipGroup(int hash)
		{
			return new RelationshipGroup(hash);
		}
	}

	public sealed class Blip
	{
		internal int Colour;

		internal Blip(Vector3 position)
		{
			Handle = StandIn.NextHandle();
			Position = position;
			Alpha = 255;
			StandIn.Blips.Add(this);
		}

		public int Handle { get; private set; }

		public Vector3 Position { get; set; }

		public BlipSprite Sprite { get; set; }

		public float Scale { get; set; }

		public bool IsShortRange { get; set; }

		public string Name { get; set; }

		public int Alpha { get; set; }

		public BlipColor Color
		{
			get { return (BlipColor)Colour; }
			set { Colour = (int)value; }
		}

		public void Delete()
		{
			StandIn.Blips.Remove(this);
		}
	}

	/// <summary>
	/// A model is its hash; it is valid when the stand-in's catalogue holds it, and streams at once.
	/// </summary>
	public struct Model
	{
		public Model(int hash)
		{
			Hash = hash;
		}

		public Model(string name) : this(StandIn.HashKey(name))
		{
		}

		public Model(PedHash hash) : this((int)hash)
		{
		}

		public Model(VehicleHash hash) : this((int)hash)
		{
		}

		public int Hash { get; }

		public bool IsValid
		{
			get { return StandIn.ModelName(this) != null; }
		}

		public bool IsInCdImage
		{
			get { return IsValid; }
		}

		public bool IsLoaded
		{
			get { return IsValid; }
		}

		public bool IsHelicopter
		{
			get { return StandIn.Helicopters.Contains(StandIn.ModelName(this)); }
		}

		public bool IsPlane
		{
			get { return StandIn.Planes.Contains(StandIn.ModelName(this)); }
		}

		public bool Request(int timeout)
		{
			return IsValid;
		}

		public void MarkAsNoLongerNeeded()
		{
		}

		public static implicit operator Model(PedHash hash)
		{
			return new Model(hash);
		}

		public static bool operator ==(Model left, Model right)
		{
			return left.Hash == right.Hash;
		}

		public static bool operator !=(Model left, Model right)
		{
			return left.Hash != right.Hash;
		}

		public override bool Equals(object obj)
		{
			return obj is Model && ((Model)obj).Hash == Hash;
		}

		public override int GetHashCode()
		{
			return Hash;
		}
	}

	public sealed class VehicleModCollection
	{
		internal readonly Dictionary<int, int> Indices = new Dictionary<int, int>();

		internal readonly HashSet<int> Variations = new HashSet<int>();

		internal readonly HashSet<int> Toggles = new HashSet<int>();

		internal readonly bool[] Neons = new bool[4];

		internal int XenonColor = 255;

		private Color neonLightsColor = Color.FromArgb(255, 0, 255);

		public VehicleMod this[VehicleModType modType]
		{
			get { return new VehicleMod(this, (int)modType); }
		}

		public VehicleToggleMod this[VehicleToggleModType modType]
		{
			get { return new VehicleToggleMod(this, (int)modType); }
		}

		public string LicensePlate { get; set; }

		public VehicleColor PrimaryColor { get; set; }

		public VehicleColor SecondaryColor { get; set; }

		public VehicleColor PearlescentColor { get; set; }

		public VehicleColor RimColor { get; set; }

		public VehicleColor DashboardColor { get; set; }

		public VehicleColor TrimColor { get; set; }

		/// <summary>
		/// Kept as red, green and blue alone, as the game keeps it.
		/// </summary>
		public Color NeonLightsColor
		{
			get { return neonLightsColor; }
			set { neonLightsColor = Color.FromArgb(value.R, value.G, value.B); }
		}

		/// <summary>
		/// Empty here, so mods apply without a kit; in the game a mod kit must be set before mod
		/// indices take effect.
		/// </summary>
		public void InstallModKit()
		{
		}

		public bool IsNeonLightsOn(VehicleNeonLight light)
		{
			return Neons[(int)light];
		}

		public void SetNeonLightsOn(VehicleNeonLight light, bool on)
		{
			Neons[(int)light] = on;
		}
	}

	public sealed class VehicleMod
	{
		private readonly VehicleModCollection mods;

		private readonly int slot;

		internal VehicleMod(VehicleModCollection mods, int slot)
		{
			this.mods = mods;
			this.slot = slot;
		}

		public int Index
		{
			get { return mods.Indices.ContainsKey(slot) ? mods.Indices[slot] : -1; }
			set { mods.Indices[slot] = value; }
		}
	}

	public sealed class VehicleToggleMod
	{
		private readonly VehicleModCollection mods;

		private readonly int slot;

		internal VehicleToggleMod(VehicleModCollection mods, int slot)
		{
			this.mods = mods;
			this.slot = slot;
		}

		public bool IsInstalled
		{
			get { return mods.Toggles.Contains(slot); }
			set
			{
				if (value)
				{
					mods.Toggles.Add(slot);
				}
				else
				{
					mods.Toggles.Remove(slot);
				}
			}
		}
	}

	public static class World
	{
		public static Vector3 WaypointPosition { get; set; }

		public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f)
		{
			if (!model.IsValid || StandIn.Peds.Contains(StandIn.ModelName(model)))
			{
				return null;
			}
			return new Vehicle(model, position, heading);
		}

		public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
		{
			if (!StandIn.Peds.Contains(StandIn.ModelName(model)))
			{
				return null;
			}
			return new Ped(model, position, heading);
		}

		public static Blip CreateBlip(Vector3 position)
		{
			return new Blip(position);
		}

		public static Vehicle[] GetAllVehicles()
		{
			List<Vehicle> vehicles = new List<Vehicle>();
			foreach (Entity entity in StandIn.Entities)
			{
				if (entity is Vehicle)
				{
					vehicles.Add((Vehicle)entity);
				}
			}
			return vehicles.ToArray();
		}

		public static Blip[] GetAllBlips()
		{
			return StandIn.Blips.ToArray();
		}

		public static float GetDistance(Vector3 origin, Vector3 destination)
		{
			return origin.DistanceTo(destination);
		}

		/// <summary>
		/// The stand-in's ground is flat at Z 0.
		/// </summary>
		public static float GetGroundHeight(Vector3 position)
		{
			return 0f;
		}

		public static Vector3 GetNextPositionOnSidewalk(Vector3 position)
		{
			// Gives back the same point; SHVDN asks the game for the nearest sidewalk position.
			return position;
		}
	}
}
