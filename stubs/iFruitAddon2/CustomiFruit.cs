// Stand-in for iFruitAddon2: only the phone members that the script calls, worked from the game stand-in's controls and printed to the console.
using System;
using System.Collections.Generic;
using System.Drawing;
using GTA;

namespace iFruitAddon2
{
	public class CustomiFruit
	{
		private readonly List<iFruitContact> contacts = new List<iFruitContact>();
		private bool isOut;
		private int selectedIndex;
		private iFruitContact dialling;
		private int dialStart;

		/// <summary>
		/// The button colours and icons are only stored and nothing in this stub reads them,
		/// whereas iFruitAddon2 applies them to the phone's soft keys.
		/// </summary>
		public Color CenterButtonColor { get; set; }

		public Color LeftButtonColor { get; set; }

		public Color RightButtonColor { get; set; }

		public SoftKeyIcon CenterButtonIcon { get; set; }

		public SoftKeyIcon LeftButtonIcon { get; set; }

		public SoftKeyIcon RightButtonIcon { get; set; }

		public List<iFruitContact> Contacts
		{
			get { return contacts; }
		}

		public void SetWallpaper(Wallpaper wallpaper)
		{
			// The wallpaper is not shown on the console.
		}

		public void Update()
		{
			List<iFruitContact> active = ActiveContacts();
			if (!isOut)
			{
				if (Game.IsControlJustPressed(Control.Phone))
				{
					isOut = true;
					selectedIndex = 0;
					PrintContacts(active);
				}
			}
			else if (Game.IsControlJustPressed(Control.PhoneCancel))
			{
				dialling = null;
				Close();
			}
			else if (dialling == null && active.Count > 0)
			{
				if (Game.IsControlJustPressed(Control.PhoneUp))
				{
					selectedIndex = (selectedIndex + active.Count - 1) % active.Count;
					PrintContacts(active);
				}
				else if (Game.IsControlJustPressed(Control.PhoneDown))
				{
					selectedIndex = (selectedIndex + 1) % active.Count;
					PrintContacts(active);
				}
				else if (Game.IsControlJustPressed(Control.PhoneSelect))
				{
					dialling = active[selectedIndex];
					dialStart = Game.GameTime;
					Console.WriteLine("[phone] Calling " + dialling.Name + "...");
				}
			}
			if (dialling != null && Game.GameTime - dialStart >= dialling.DialTimeout)
			{
				iFruitContact contact = dialling;
				dialling = null;
				contact.OnAnswered();
			}
		}

		public void Close()
		{
			if (isOut)
			{
				isOut = false;
				Console.WriteLine("[phone] away");
			}
		}

		private List<iFruitContact> ActiveContacts()
		{
			List<iFruitContact> active = new List<iFruitContact>();
			for (int i = 0; i < contacts.Count; i++)
			{
				if (contacts[i].Active)
				{
					active.Add(contacts[i]);
				}
			}
			if (selectedIndex >= active.Count)
			{
				selectedIndex = 0;
			}
			return active;
		}

		private void PrintContacts(List<iFruitContact> active)
		{
			if (active.Count == 0)
			{
				Console.WriteLine("[phone] (no contacts)");
			}
			for (int i = 0; i < active.Count; i++)
			{
				Console.WriteLine("[phone] " + (i == selectedIndex ? "> " : "  ") + active[i].Name);
			}
		}
	}
}
