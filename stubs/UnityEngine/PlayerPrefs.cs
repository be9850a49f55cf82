// Stand-in for UnityEngine.PlayerPrefs (Unity 4): int, float and string values by key, kept in a file
// (playerprefs.txt) in the folder that the start or a test gives UseFolder; Save writes it, UseFolder reads it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> values = new Dictionary<string, object>();
		static string file;

		/// <summary>Keeps the prefs in this folder from now on and loads what the folder's file holds.</summary>
		public static void UseFolder(string folder)
		{
			Directory.CreateDirectory(folder);
			file = Path.Combine(folder, "playerprefs.txt");
			values.Clear();
			if (!File.Exists(file)) return;
			foreach (string line in File.ReadAllLines(file))
			{
				string[] p = line.Split('\t');
				if (p.Length != 3) continue;
				string key = Unescape(p[1]), v = Unescape(p[2]);
				if (p[0] == "i") values[key] = int.Parse(v, CultureInfo.InvariantCulture);
				else if (p[0] == "f") values[key] = float.Parse(v, CultureInfo.InvariantCulture);
				else values[key] = v;
			}
		}

		static string Escape(string s) { return Uri.EscapeDataString(s); }
		static string Unescape(string s) { return Uri.UnescapeDataString(s); }

		public static void Save()
		{
			// Before UseFolder has chosen a folder, Save writes nothing and returns, and the
			// values live only in memory. Unity always writes the prefs to its own platform
			// storage, and also does so when the application quits; this stub never saves on its
			// own.
			if (file == null) return;
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> kv in values)
			{
				string type = kv.Value is int ? "i" : kv.Value is float ? "f" : "s";
				string v = kv.Value is float ? ((float)kv.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(kv.Key)).Append('\t').Append(Escape(v)).Append('\n');
			}
			File.WriteAllText(file, sb.ToString());
		}

		public static void SetInt(string key, int value) { values[key] = value; }
		public static void SetFloat(string key, float value) { values[key] = value; }
		public static void SetString(string key, string value) { values[key] = value; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is float ? (float)v : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			object v;
			return values.TryGetValue(key, out v) && v is string ? (string)v : defaultValue;
		}

		public static bool HasKey(string key) { return values.ContainsKey(key); }
		public static void DeleteKey(string key) { values.Remove(key); }
		public static void DeleteAll() { values.Clear(); }
	}
}
