// Stand-in for the Unity engine's Application, RuntimePlatform, SystemLanguage and SystemInfo.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXPlayer = 1,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		Arabic = 1,
		Dutch = 9,
		English = 10,
		French = 14,
		German = 15,
		Italian = 21,
		Portuguese = 28,
		Russian = 30,
		Spanish = 34,
		Turkish = 37,
		Unknown = 42
	}

	public class Application
	{
		static string s_PersistentDataPath;
		static SystemLanguage? s_SystemLanguage;

		// UNITY_PERSISTENT_DATA_PATH, or SetPersistentDataPath, or ./SaveData; created on use.
		public static string persistentDataPath
		{
			get
			{
				string path = s_PersistentDataPath ?? Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					path = "SaveData";
				}
				path = Path.GetFullPath(path);
				Directory.CreateDirectory(path);
				return path;
			}
		}

		public static void SetPersistentDataPath(string path)
		{
			s_PersistentDataPath = path;
		}

		public static RuntimePlatform platform
		{
			// Fixed to LinuxPlayer here; Unity reports the platform it runs on.
			get { return RuntimePlatform.LinuxPlayer; }
		}

		// The device language: SetSystemLanguage, or UNITY_SYSTEM_LANGUAGE naming a SystemLanguage
		// value (Unknown if it names none), or English when unset.
		public static SystemLanguage systemLanguage
		{
			get
			{
				if (s_SystemLanguage.HasValue)
				{
					return s_SystemLanguage.Value;
				}
				string name = Environment.GetEnvironmentVariable("UNITY_SYSTEM_LANGUAGE");
				SystemLanguage language;
				if (string.IsNullOrEmpty(name))
				{
					return SystemLanguage.English;
				}
				return Enum.TryParse(name, true, out language) ? language : SystemLanguage.Unknown;
			}
		}

		public static void SetSystemLanguage(SystemLanguage language)
		{
			s_SystemLanguage = language;
		}

		public static void OpenURL(string url)
		{
			// Only logs; Unity opens the address in the system browser.
			Debug.Log("[Application] OpenURL: " + url);
		}
	}

	public class SystemInfo
	{
		public static string deviceModel
		{
			// A fixed name; Unity gives the device's model.
			get { return "Engine stand-in"; }
		}
	}
}
