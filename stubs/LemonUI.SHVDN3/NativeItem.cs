// Stand-in for LemonUI (LemonUI.SHVDN3): only the menu item members that the script calls.
using System;

namespace LemonUI.Menus
{
	public class NativeItem
	{
		public NativeItem(string title)
		{
			Title = title;
		}

		public string Title { get; set; }

		public string Description { get; set; }

		public event EventHandler Activated;

		internal NativeMenu SubMenu { get; set; }

		internal void OnActivated()
		{
			EventHandler handler = Activated;
			if (handler != null)
			{
				handler(this, EventArgs.Empty);
			}
		}
	}

	public class NativeCheckboxItem : NativeItem
	{
		public NativeCheckboxItem(string title) : base(title)
		{
		}

		public bool Checked { get; set; }
	}
}
