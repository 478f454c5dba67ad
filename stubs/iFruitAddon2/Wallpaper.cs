// Stand-in for iFruitAddon2: the phone wallpaper and icon names that the script uses.
namespace iFruitAddon2
{
	public class Wallpaper
	{
		public Wallpaper(string name)
		{
		}

		public static Wallpaper BadgerDefault { get; } = new Wallpaper("Phone_Wallpaper_badgerdefault");
	}

	public enum SoftKeyIcon
	{
		Website,
		Police,
		Fire
	}

	public enum ContactIcon
	{
		Property_ArmsTrafficking
	}
}
