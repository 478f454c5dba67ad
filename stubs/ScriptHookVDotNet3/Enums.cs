// Stand-in for ScriptHookVDotNet v3's enums: the members that the script, SaveCar, the other
// stand-ins and the example host name, with the game's values.
namespace GTA
{
	public enum Control
	{
		Phone = 27,
		PhoneUp = 172,
		PhoneDown = 173,
		PhoneSelect = 176,
		PhoneCancel = 177,
		FrontendDown = 187,
		FrontendUp = 188,
		FrontendAccept = 201,
		FrontendCancel = 202
	}

	public enum VehicleModType
	{
		Spoilers = 0,
		FrontBumper = 1,
		RearBumper = 2,
		SideSkirt = 3,
		Exhaust = 4,
		Frame = 5,
		Grille = 6,
		Hood = 7,
		Fender = 8,
		RightFender = 9,
		Roof = 10,
		Engine = 11,
		Brakes = 12,
		Transmission = 13,
		Horns = 14,
		Suspension = 15,
		Armor = 16,
		FrontWheel = 23,
		RearWheel = 24,
		PlateHolder = 25,
		VanityPlates = 26,
		TrimDesign = 27,
		Ornaments = 28,
		Dashboard = 29,
		DialDesign = 30,
		DoorSpeakers = 31,
		Seats = 32,
		SteeringWheels = 33,
		ColumnShifterLevers = 34,
		Plaques = 35,
		Speakers = 36,
		Trunk = 37,
		Hydraulics = 38,
		EngineBlock = 39,
		AirFilter = 40,
		Struts = 41,
		ArchCover = 42,
		Aerials = 43,
		Trim = 44,
		Tank = 45,
		Windows = 46,
		Livery = 48
	}

	public enum VehicleToggleModType
	{
		Turbo = 18,
		XenonHeadlights = 22
	}

	public enum VehicleNeonLight
	{
		Left = 0,
		Right = 1,
		Front = 2,
		Back = 3
	}

	/// <summary>
	/// The game has about 160 paint indices; any of them is cast to this type.
	/// </summary>
	public enum VehicleColor
	{
		MetallicBlack = 0,
		MetallicRed = 27
	}

	public enum VehicleSeat
	{
		Driver = -1
	}

	public enum BlipSprite
	{
		SportsCar = 523
	}

	public enum BlipColor
	{
		White = 0
	}

	public enum PedHash
	{
		Michael = 225514697,
		Franklin = -1692214353,
		Trevor = -1686040670
	}

	/// <summary>
	/// Vehicle models are named by string in this stand-in; the type is here for the overloads
	/// that take it.
	/// </summary>
	public enum VehicleHash
	{
	}
}

namespace GTA.Native
{
	public enum Hash : ulong
	{
		ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
		BEGIN_TEXT_COMMAND_DISPLAY_HELP,
		BEGIN_TEXT_COMMAND_DISPLAY_TEXT,
		CLEAR_FOCUS,
		DRAW_SPRITE,
		END_TEXT_COMMAND_DISPLAY_HELP,
		END_TEXT_COMMAND_DISPLAY_TEXT,
		GET_HASH_KEY,
		GET_HUD_COLOUR,
		GET_INTERIOR_AT_COORDS,
		GET_INTERIOR_LOCATION_AND_NAMEHASH,
		GET_NTH_CLOSEST_VEHICLE_NODE_ID,
		GET_SAFE_COORD_FOR_PED,
		GET_SCREEN_COORD_FROM_WORLD_COORD,
		GET_VEHICLE_MOD_VARIATION,
		GET_VEHICLE_NODE_IS_SWITCHED_OFF,
		GET_VEHICLE_NODE_POSITION,
		GET_VEHICLE_XENON_LIGHT_COLOR_INDEX,
		HAS_STREAMED_TEXTURE_DICT_LOADED,
		REQUEST_STREAMED_TEXTURE_DICT,
		SET_BLIP_COLOUR,
		SET_FOCUS_POS_AND_VEL,
		SET_TEXT_COLOUR,
		SET_TEXT_SCALE,
		SET_VEHICLE_MOD,
		SET_VEHICLE_NEON_LIGHT_ENABLED,
		SET_VEHICLE_XENON_LIGHT_COLOR_INDEX,
		TASK_HELI_MISSION,
		TASK_VEHICLE_DRIVE_TO_COORD_LONGRANGE,
		VDIST2,
		GET_ROOM_KEY_FROM_ENTITY = 0x47C2A06D4F5F424B
	}
}
