// A plain stand-in for Unity's engine (UnityEngine.PlayerPrefs): ints, floats and strings by key,
// kept in a JSON file named by PlayerPrefs.FilePath (read on first use, written on every change).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public static partial class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_values;
		static string s_filePath = Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");

		// The file the prefs are kept in; setting it drops what was read from the former file.
		public static string FilePath
		{
			get { return s_filePath; }
			set { s_filePath = value; s_values = null; }
		}

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (s_values == null)
				{
					s_values = File.Exists(s_filePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(s_filePath))
						: new Dictionary<string, JsonElement>();
				}
				return s_values;
			}
		}

		static void Set(string key, object value)
		{
			Values[key] = JsonSerializer.SerializeToElement(value);
			Save();
		}

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }

		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement e;
			int v;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out v) ? v : defaultValue;
		}

		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
		}

		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement e;
			return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void Save()
		{
			string dir = Path.GetDirectoryName(s_filePath);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
			File.WriteAllText(s_filePath, JsonSerializer.Serialize(Values));
		}
	}
}
