// Stand-in for LANNOVIKModHelperNew: the helper mod's shared state that the script reads and clears;
// the host sets it as that mod would.
using System.Collections.Generic;
using GTA;

namespace LANNOVIKModHelperNew
{
	public static class ModHelperState
	{
		public static int MarkVehicleAsSwappedModel;
		public static Vehicle SwappedModel;
		public static int SaveVehicleAsPersistantRide;
		public static Vehicle VehicleAsPersistantRide;
		public static List<Vehicle> BusinessVehicles = new List<Vehicle>();
		public static List<Vehicle> SavedVehiclesInUse = new List<Vehicle>();
	}
}
