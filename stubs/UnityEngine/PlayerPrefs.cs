// Stand-in for Unity's PlayerPrefs: kept in memory, loaded from and saved to playerprefs.json under persistentDataPath.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static readonly object gate = new object();
		static Dictionary<string, object> prefs;

		static string FilePath => Path.Combine(Application.persistentDataPath, "playerprefs.json");

		// The file keeps each value as text tagged with its kind: "i:3", "f:0.5", "s:name".
		static Dictionary<string, object> Prefs()
		{
			if (prefs != null) return prefs;
			prefs = new Dictionary<string, object>();
			if (File.Exists(FilePath))
				foreach (var kv in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FilePath)))
				{
					string v = kv.Value.Substring(2);
					prefs[kv.Key] = kv.Value[0] == 'i' ? int.Parse(v, CultureInfo.InvariantCulture)
						: kv.Value[0] == 'f' ? float.Parse(v, CultureInfo.InvariantCulture) : v;
				}
			return prefs;
		}

		static void Save()
		{
			Directory.CreateDirectory(Application.persistentDataPath);
			File.WriteAllText(FilePath, JsonSerializer.Serialize(prefs.ToDictionary(kv => kv.Key,
				kv => (kv.Value is int ? "i:" : kv.Value is float ? "f:" : "s:") + string.Format(CultureInfo.InvariantCulture, "{0}", kv.Value))));
		}

		static T Get<T>(string key, T defaultValue)
		{
			lock (gate) return Prefs().TryGetValue(key, out object v) && v is T t ? t : defaultValue;
		}

		static void Set(string key, object value)
		{
			lock (gate)
			{
				if (value == null) Prefs().Remove(key); else Prefs()[key] = value;
				// Each SetInt, SetFloat, SetString and DeleteKey rewrites the whole file at once
				// here, as DeleteAll does, unlike Unity, which holds changes in memory until its
				// public PlayerPrefs.Save or the application quits.
				Save();
			}
		}

		public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
		public static float GetFloat(string key, float defaultValue = 0f) => Get(key, defaultValue);
		public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
		public static bool HasKey(string key) { lock (gate) return Prefs().ContainsKey(key); }
		public static void SetInt(string key, int value) => Set(key, value);
		public static void SetFloat(string key, float value) => Set(key, value);
		public static void SetString(string key, string value) => Set(key, value ?? "");
		public static void DeleteKey(string key) => Set(key, null);

		public static void DeleteAll()
		{
			lock (gate) { Prefs().Clear(); Save(); }
		}
	}
}
