// Stand-in for the Unity engine's PlayerPrefs: in memory, saved to PlayerPrefs.json under persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class PlayerPrefs
	{
		class Store
		{
			public Dictionary<string, int> Ints = new Dictionary<string, int>();
			public Dictionary<string, float> Floats = new Dictionary<string, float>();
			public Dictionary<string, string> Strings = new Dictionary<string, string>();
		}

		static Store s_Store;

		static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		static Store Data
		{
			get
			{
				if (s_Store == null)
				{
					string path = FilePath;
					s_Store = File.Exists(path) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(path)) : null;
					s_Store = s_Store ?? new Store();
				}
				return s_Store;
			}
		}

		public static void SetInt(string key, int value)
		{
			DeleteKey(key);
			Data.Ints[key] = value;
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Data.Ints.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetFloat(string key, float value)
		{
			DeleteKey(key);
			Data.Floats[key] = value;
		}

		public static float GetFloat(string key)
		{
			return GetFloat(key, 0.0f);
		}

		public static float GetFloat(string key, float defaultValue)
		{
			float value;
			return Data.Floats.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			DeleteKey(key);
			Data.Strings[key] = value;
		}

		public static string GetString(string key)
		{
			return GetString(key, "");
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Data.Strings.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static bool HasKey(string key)
		{
			return Data.Ints.ContainsKey(key) || Data.Floats.ContainsKey(key) || Data.Strings.ContainsKey(key);
		}

		public static void DeleteKey(string key)
		{
			Data.Ints.Remove(key);
			Data.Floats.Remove(key);
			Data.Strings.Remove(key);
		}

		public static void DeleteAll()
		{
			s_Store = new Store();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Data));
		}

		// Forgets what is in memory; the next use reads the file again.
		internal static void ResetMemory()
		{
			s_Store = null;
		}
	}
}
