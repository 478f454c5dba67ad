// Stand-in for LemonUI (LemonUI.SHVDN3): only the menu members that the script calls, worked from the game stand-in's controls and printed to the console.
using System;
using System.Collections.Generic;
using LemonUI.Menus;

namespace LemonUI
{
	public class ObjectPool
	{
		private readonly List<NativeMenu> menus = new List<NativeMenu>();
		private string lastShown = "";

		public void Add(NativeMenu menu)
		{
			if (menu != null && !menus.Contains(menu))
			{
				menus.Add(menu);
			}
		}

		public void Process()
		{
			NativeMenu menu = FirstVisible();
			if (menu != null)
			{
				menu.ProcessControls();
			}
			menu = FirstVisible();
			string shown = menu == null ? "" : menu.Render();
			if (shown != lastShown)
			{
				if (shown.Length > 0)
				{
					Console.WriteLine(shown);
				}
				lastShown = shown;
			}
		}

		private NativeMenu FirstVisible()
		{
			for (int i = 0; i < menus.Count; i++)
			{
				if (menus[i].Visible)
				{
					return menus[i];
				}
			}
			return null;
		}
	}
}
