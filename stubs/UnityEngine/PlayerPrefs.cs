// Stand-in for Unity's PlayerPrefs (the engine is not served by any registry): key/value preferences kept in a JSON file under Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		private const string FileName = "PlayerPrefs.json";

		private static readonly object _lock = new object();
		private static Dictionary<string, object> _values;

		private static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

		private static Dictionary<string, object> Values
		{
			get
			{
				if (_values == null)
				{
					_values = new Dictionary<string, object>();
					if (File.Exists(FilePath))
					{
						Dictionary<string, object> stored = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath));
						foreach (KeyValuePair<string, object> pair in stored ?? new Dictionary<string, object>())
						{
							object value = pair.Value;
							if (value is long l) value = (int)l;
							else if (value is double d) value = (float)d;
							_values[pair.Key] = value;
						}
					}
				}
				return _values;
			}
		}

		internal static void Reset()
		{
			lock (_lock) _values = null;
		}

		public static void SetInt(string key, int value) { lock (_lock) Values[key] = value; }

		public static void SetFloat(string key, float value) { lock (_lock) Values[key] = value; }

		public static void SetString(string key, string value) { lock (_lock) Values[key] = value; }

		public static int GetInt(string key) => GetInt(key, 0);

		public static int GetInt(string key, int defaultValue)
		{
			lock (_lock) return Values.TryGetValue(key, out object value) && value is int i ? i : defaultValue;
		}

		public static float GetFloat(string key) => GetFloat(key, 0f);

		public static float GetFloat(string key, float defaultValue)
		{
			lock (_lock) return Values.TryGetValue(key, out object value) && value is float f ? f : defaultValue;
		}

		public static string GetString(string key) => GetString(key, string.Empty);

		public static string GetString(string key, string defaultValue)
		{
			lock (_lock) return Values.TryGetValue(key, out object value) && value is string s ? s : defaultValue;
		}

		public static bool HasKey(string key)
		{
			lock (_lock) return Values.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			lock (_lock) Values.Remove(key);
		}

		public static void DeleteAll()
		{
			lock (_lock) Values.Clear();
		}

		/// <summary>
		/// Nothing reaches the file except through this call. Unity also writes the preferences to
		/// disk when the application quits.
		/// </summary>
		public static void Save()
		{
			lock (_lock) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}
}
