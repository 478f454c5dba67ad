// Stand-in for LemonUI (LemonUI.SHVDN3): only the menu members that the script calls, worked from the game stand-in's controls and printed to the console.
using System.Collections.Generic;
using System.Text;
using GTA;
using LemonUI.Elements;

namespace LemonUI.Menus
{
	public class NativeMenu
	{
		private readonly string title;
		private readonly string subtitle;
		private readonly List<NativeItem> items = new List<NativeItem>();
		private int selectedIndex;
		private NativeMenu parent;

		public NativeMenu(string title, string subtitle)
		{
			this.title = title;
			this.subtitle = subtitle;
		}

		public string Name { get; set; }

		public bool Visible { get; set; }

		public ScaledRectangle Banner { get; set; }

		public void Add(NativeItem item)
		{
			items.Add(item);
		}

		public void Remove(NativeItem item)
		{
			int index = items.IndexOf(item);
			if (index < 0)
			{
				return;
			}
			items.RemoveAt(index);
			if (index < selectedIndex)
			{
				selectedIndex--;
			}
			if (selectedIndex >= items.Count)
			{
				selectedIndex = items.Count - 1;
			}
			if (selectedIndex < 0)
			{
				selectedIndex = 0;
			}
		}

		public NativeItem AddSubMenu(NativeMenu menu)
		{
			NativeItem item = new NativeItem(menu.subtitle);
			item.SubMenu = menu;
			menu.parent = this;
			Add(item);
			return item;
		}

		/// <summary>
		/// Reads only up, down, accept and cancel, and only for the first visible menu in the pool.
		/// The pool prints the menu as text instead of drawing it on screen as LemonUI does, and
		/// the mouse is ignored.
		/// </summary>
		internal void ProcessControls()
		{
			int count = items.Count;
			if (Game.IsControlJustPressed(Control.FrontendUp) && count > 0)
			{
				selectedIndex = (selectedIndex + count - 1) % count;
			}
			else if (Game.IsControlJustPressed(Control.FrontendDown) && count > 0)
			{
				selectedIndex = (selectedIndex + 1) % count;
			}
			else if (Game.IsControlJustPressed(Control.FrontendAccept) && count > 0)
			{
				NativeItem item = items[selectedIndex];
				if (item.SubMenu != null)
				{
					Visible = false;
					item.SubMenu.Visible = true;
				}
				else
				{
					NativeCheckboxItem checkbox = item as NativeCheckboxItem;
					if (checkbox != null)
					{
						checkbox.Checked = !checkbox.Checked;
					}
					item.OnActivated();
				}
			}
			else if (Game.IsControlJustPressed(Control.FrontendCancel))
			{
				Visible = false;
				if (parent != null)
				{
					parent.Visible = true;
				}
			}
		}

		internal string Render()
		{
			StringBuilder text = new StringBuilder();
			text.Append("[menu] " + title + " | " + subtitle);
			for (int i = 0; i < items.Count; i++)
			{
				NativeItem item = items[i];
				text.Append("\n[menu] " + (i == selectedIndex ? " > " : "   "));
				NativeCheckboxItem checkbox = item as NativeCheckboxItem;
				if (checkbox != null)
				{
					text.Append(checkbox.Checked ? "[x] " : "[ ] ");
				}
				if (item.SubMenu != null)
				{
					string name = string.IsNullOrEmpty(item.SubMenu.Name) ? item.SubMenu.subtitle : item.SubMenu.Name;
					text.Append(name + " >");
				}
				else
				{
					text.Append(item.Title);
				}
			}
			return text.ToString();
		}
	}
}
