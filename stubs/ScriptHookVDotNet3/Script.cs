// Stand-in for ScriptHookVDotNet v3's Script, Game, Player, ScriptSettings and notifications.
// The host runs the frames through StandIn; everything else answers from its in-memory world.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GTA
{
	public abstract class Script
	{
		protected Script()
		{
			StandIn.Scripts.Add(this);
		}

		public event EventHandler Tick;

		public event EventHandler Aborted;

		public int Interval { get; set; }

		/// <summary>
		/// Steps the world and the clock by at least one frame without raising Tick.
		/// </summary>
		public static void Wait(int ms)
		{
			StandIn.Advance(System.Math.Max(ms, StandIn.FrameTime));
		}

		public void Abort()
		{
			if (StandIn.Scripts.Remove(this) && Aborted != null)
			{
				Aborted(this, EventArgs.Empty);
			}
		}

		internal void RaiseTick()
		{
			if (Tick != null)
			{
				Tick(this, EventArgs.Empty);
			}
		}
	}

	public static class Game
	{
		public static Player Player
		{
			get { return StandIn.Player; }
		}

		public static int GameTime
		{
			get { return StandIn.Time; }
		}

		public static bool IsControlJustPressed(Control control)
		{
			return StandIn.JustPressed.Contains(control);
		}
	}

	public sealed class Player
	{
		internal Player(Ped character)
		{
			Character = character;
		}

		public Ped Character { get; private set; }

		/// <summary>
		/// In the game the player's ped is replaced by a new one after the model loads; here
		/// nothing is loaded and the same Ped object keeps going with only its Model changed.
		/// </summary>
		public bool ChangeModel(Model model)
		{
			if (!model.IsValid)
			{
				return false;
			}
			Character.Model = model;
			return true;
		}
	}

	/// <summary>
	/// An ini file: section and key names are case-insensitive, values are converted to the asked
	/// type, and a value that cannot be converted throws.
	/// </summary>
	public sealed class ScriptSettings
	{
		private readonly string fileName;

		private readonly Dictionary<string, Dictionary<string, string>> sections = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);

		private ScriptSettings(string fileName)
		{
			this.fileName = fileName;
		}

		public static ScriptSettings Load(string filename)
		{
			ScriptSettings settings = new ScriptSettings(filename);
			if (!File.Exists(filename))
			{
				return settings;
			}
			string section = "";
			foreach (string raw in File.ReadAllLines(filename))
			{
				string line = raw.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					section = line.Substring(1, line.Length - 2).Trim();
				}
				else if (equals > 0 && !line.StartsWith(";"))
				{
					settings.Set(section, line.Substring(0, equals).Trim(), line.Substring(equals + 1).Trim());
				}
			}
			return settings;
		}

		public T GetValue<T>(string section, string name, T defaultvalue)
		{
			Dictionary<string, string> keys;
			string value;
			if (!sections.TryGetValue(section, out keys) || !keys.TryGetValue(name, out value))
			{
				return defaultvalue;
			}
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), value, true);
			}
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}

		public void SetValue<T>(string section, string name, T value)
		{
			Set(section, name, Convert.ToString(value, CultureInfo.InvariantCulture));
		}

		public bool Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, Dictionary<string, string>> section in sections)
			{
				lines.Add("[" + section.Key + "]");
				foreach (KeyValuePair<string, string> key in section.Value)
				{
					lines.Add(key.Key + " = " + key.Value);
				}
				lines.Add("");
			}
			File.WriteAllLines(fileName, lines);
			return true;
		}

		private void Set(string section, string name, string value)
		{
			if (!sections.ContainsKey(section))
			{
				sections[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			}
			sections[section][name] = value;
		}
	}
}

namespace GTA.UI
{
	public static class Notification
	{
		private static int count;

		/// <summary>
		/// The blinking argument is ignored and nothing reaches the game's feed; the number
		/// returned is a running count, not a handle from the game.
		/// </summary>
		public static int Show(string message, bool blinking = false)
		{
			Console.WriteLine("[notification] " + message);
			return ++count;
		}
	}
}
