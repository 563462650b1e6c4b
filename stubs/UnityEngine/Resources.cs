// Stand-in for the Unity engine's Resources, TextAsset and AsyncOperation: prefab descriptions, text files and blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		byte[] m_Bytes = new byte[0];

		public TextAsset()
		{
		}

		internal TextAsset(byte[] bytes)
		{
			m_Bytes = bytes;
		}

		public string text
		{
			get { return new UTF8Encoding(false).GetString(m_Bytes).TrimStart('\uFEFF'); }
		}

		public byte[] bytes
		{
			get { return m_Bytes; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public class AsyncOperation
	{

		/// <summary>
		/// Reports the operation as finished at once, unlike Unity, where progress rises over
		/// frames until the operation is done.
		/// </summary>
		public float progress
		{
			get { return 1.0f; }
		}
	}

	public class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		// The Resources folder next to the running assembly, or UNITY_RESOURCES_PATH.
		static string Root
		{
			get
			{
				string root = Environment.GetEnvironmentVariable("UNITY_RESOURCES_PATH");
				return string.IsNullOrEmpty(root) ? Path.Combine(AppContext.BaseDirectory, "Resources") : root;
			}
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// 1. <path>.prefab -> GameObject template (or its component of the asked type);
		// 2. any other <path>.<ext> -> TextAsset; 3. otherwise (and for art) a blank placeholder of the asked type.
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string file = FindFile(path);
			bool isPrefab = file != null && file.EndsWith(".prefab", StringComparison.OrdinalIgnoreCase);
			bool wantsObject = type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type);
			if (isPrefab && wantsObject)
			{
				GameObject template = (GameObject)Cached(file, () => PrefabLoader.Load(file, Path.GetFileName(path)));
				return type.IsAssignableFrom(typeof(GameObject)) ? template : template.GetComponent(type);
			}
			// Every non-prefab file found loads as a TextAsset, whatever its extension, whereas in
			// Unity only text-type files such as .txt, .json or .bytes import as TextAssets.
			if (file != null && !isPrefab && type.IsAssignableFrom(typeof(TextAsset)))
			{
				return Cached(file, () =>
				{
					TextAsset asset = new TextAsset(File.ReadAllBytes(file));
					asset.name = Path.GetFileNameWithoutExtension(file);
					return asset;
				});
			}
			// A path with no usable file logs a line and gives a new blank object of the asked
			// type, cached per path and type, or null if none can be made. Unity's Resources.Load
			// gives null for a missing asset instead.
			return Cached(path + "|" + type.FullName, () => Placeholder(path, type));
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			// Nothing is freed here and the cache keeps every loaded asset, whereas Unity unloads
			// unreferenced assets.
			return new AsyncOperation();
		}

		internal static void ClearCache()
		{
			s_Cache.Clear();
		}

		static Object Cached(string key, Func<Object> create)
		{
			Object asset;
			if (!s_Cache.TryGetValue(key, out asset) || asset == null)
			{
				asset = create();
				s_Cache[key] = asset;
			}
			return asset;
		}

		static Object Placeholder(string path, Type type)
		{
			Debug.Log("[Resources] missing: " + path);
			if (type == typeof(Object) || type == typeof(GameObject))
			{
				return new GameObject(path, false);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				return new GameObject(path, false).AddComponentInternal(type);
			}
			try
			{
				Object asset = (Object)Activator.CreateInstance(type, true);
				asset.name = path;
				return asset;
			}
			catch (Exception e)
			{
				Debug.LogWarning("[Resources] cannot make a placeholder " + type.Name + " for " + path + ": " + e.Message);
				return null;
			}
		}

		// Case-insensitive lookup of <path>.<ext> (".prefab" first; ".meta" files ignored).
		static string FindFile(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				return null;
			}
			string dir = Root;
			string[] parts = path.Replace('\\', '/').Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string next = Path.Combine(dir, parts[i]);
				if (!Directory.Exists(next))
				{
					next = null;
					if (Directory.Exists(dir))
					{
						foreach (string d in Directory.GetDirectories(dir))
						{
							if (string.Equals(Path.GetFileName(d), parts[i], StringComparison.OrdinalIgnoreCase))
							{
								next = d;
								break;
							}
						}
					}
					if (next == null)
					{
						return null;
					}
				}
				dir = next;
			}
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string name = parts[parts.Length - 1];
			string found = null;
			string[] files = Directory.GetFiles(dir);
			Array.Sort(files, StringComparer.Ordinal);
			foreach (string f in files)
			{
				string ext = Path.GetExtension(f);
				if (ext.Equals(".meta", StringComparison.OrdinalIgnoreCase)
					|| !string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				if (ext.Equals(".prefab", StringComparison.OrdinalIgnoreCase))
				{
					return f;
				}
				if (found == null || Path.GetFileNameWithoutExtension(f) == name && Path.GetFileNameWithoutExtension(found) != name)
				{
					found = f;
				}
			}
			return found;
		}
	}
}
