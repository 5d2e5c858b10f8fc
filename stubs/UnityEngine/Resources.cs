// Stand-in for Unity's Resources (the engine is not served by any registry): loads files from the project's Resources folders (text as TextAsset, ScriptableObjects from JSON) and the prefabs and assets the start registers.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public static class Resources
	{
		private static readonly string[] PartFolders = { "001_NeonCore", "002_Source", "003_SYBEVAN", "004_Source" };

		private static readonly Dictionary<string, Object> _assets = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
		private static readonly List<string> _extraFolders = new List<string>();
		private static List<string> _projectFolders;

		internal static void Register(string path, Object asset) => _assets[Normalize(path)] = asset;

		internal static void AddFolder(string path)
		{
			if (!_extraFolders.Contains(path)) _extraFolders.Add(path);
		}

		internal static void Reset()
		{
			_assets.Clear();
			_extraFolders.Clear();
		}

		private static string Normalize(string path) => path.Replace('\\', '/').Trim('/');

		public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

		public static Object Load(string path) => Load(path, typeof(Object));

		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			string key = Normalize(path);
			if (_assets.TryGetValue(key, out Object asset) && asset != null)
			{
				Object match = Match(asset, systemTypeInstance);
				if (match != null) return match;
			}

			string file = FindFile(key);
			if (file == null) return null;
			Object loaded = LoadFile(file, systemTypeInstance);
			if (loaded != null)
			{
				loaded.name = Path.GetFileNameWithoutExtension(file);
				_assets[key] = loaded;
			}
			return loaded;
		}

		public static T[] LoadAll<T>(string path) where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object asset in LoadAll(path, typeof(T)))
			{
				result.Add((T)asset);
			}
			return result.ToArray();
		}

		public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			string prefix = Normalize(path);
			HashSet<string> keys = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (string key in _assets.Keys)
			{
				if (prefix.Length == 0 || key.Equals(prefix, StringComparison.OrdinalIgnoreCase) || key.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)) keys.Add(key);
			}
			foreach (string folder in Folders())
			{
				string dir = Path.Combine(folder, prefix);
				if (!Directory.Exists(dir)) continue;
				foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
				{
					if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
					string relative = Path.GetRelativePath(folder, file).Replace('\\', '/');
					keys.Add(relative.Substring(0, relative.Length - Path.GetExtension(relative).Length));
				}
			}
			List<Object> result = new List<Object>();
			foreach (string key in keys)
			{
				Object asset = Load(key, systemTypeInstance);
				if (asset != null) result.Add(asset);
			}
			return result.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> result = new List<T>();
			foreach (Object found in FindObjectsOfTypeAll(typeof(T))) result.Add((T)found);
			return result.ToArray();
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> result = FrameLoop.FindLiveObjects(type, true);
			foreach (Object asset in _assets.Values)
			{
				if (asset == null) continue;
				if (type.IsInstanceOfType(asset)) result.Add(asset);
				else if (asset is GameObject prefab && typeof(Component).IsAssignableFrom(type)) result.AddRange(prefab.GetComponentsInChildren(type, true));
			}
			return result.ToArray();
		}

		/// <summary>
		/// This does nothing here; Unity frees the asset, and the next Load reads it from disk
		/// again.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }

		private static Object Match(Object asset, Type type)
		{
			if (type.IsInstanceOfType(asset)) return asset;
			if (asset is GameObject go && typeof(Component).IsAssignableFrom(type)) return go.GetComponent(type);
			return null;
		}

		private static Object LoadFile(string file, Type type)
		{
			// Asset text is parsed as JSON here, while Unity keeps ScriptableObject assets as
			// serialized YAML.
			if (typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAssignableFrom(typeof(ScriptableObject)))
			{
				// A data asset names its class in "m_Script", as Unity's asset files do; an asset of
				// another class is not one of the requested type.
				string json = File.ReadAllText(file);
				Type script = json.TrimStart().StartsWith("{") ? ScriptClass(Newtonsoft.Json.Linq.JObject.Parse(json).Value<string>("m_Script")) : null;
				Type assetType = script ?? type;
				if (!type.IsAssignableFrom(assetType) || assetType.IsAbstract || !typeof(ScriptableObject).IsAssignableFrom(assetType))
				{
					return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset(File.ReadAllBytes(file)) : null;
				}
				ScriptableObject asset = ScriptableObject.CreateUnawakened(assetType);
				JsonUtility.FromJsonOverwrite(json, asset);
				asset.SendAwake();
				return asset;
			}
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				// Any file but a .meta becomes a TextAsset here, whatever its extension; Unity
				// imports only text-like files, such as .txt, .json and .bytes, as TextAsset.
				return new TextAsset(File.ReadAllBytes(file));
			}
			// Any other type, such as a texture, sound or prefab file, loads as null here unless
			// it was registered; Unity would load the imported asset.
			return null;
		}

		private static Type ScriptClass(string name)
		{
			if (string.IsNullOrEmpty(name)) return null;
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type found = assembly.GetType(name, false);
				if (found != null && typeof(ScriptableObject).IsAssignableFrom(found)) return found;
			}
			return null;
		}

		private static string FindFile(string key)
		{
			string directoryPart = Path.GetDirectoryName(key) ?? string.Empty;
			string fileName = Path.GetFileName(key);
			foreach (string folder in Folders())
			{
				string dir = Path.Combine(folder, directoryPart);
				if (!Directory.Exists(dir)) continue;
				foreach (string file in Directory.GetFiles(dir, fileName + ".*"))
				{
					if (file.EndsWith(".meta", StringComparison.OrdinalIgnoreCase)) continue;
					if (string.Equals(Path.GetFileNameWithoutExtension(file), fileName, StringComparison.OrdinalIgnoreCase)) return file;
				}
			}
			return null;
		}

		private static IEnumerable<string> Folders()
		{
			foreach (string folder in _extraFolders) yield return folder;
			foreach (string folder in ProjectFolders()) yield return folder;
		}

		/// <summary>Every folder named Resources under the four parts of the project (found from the working or the program's directory upwards).</summary>
		private static List<string> ProjectFolders()
		{
			if (_projectFolders != null) return _projectFolders;
			List<string> folders = new List<string>();
			string root = FindProjectRoot(Directory.GetCurrentDirectory()) ?? FindProjectRoot(AppContext.BaseDirectory);
			if (root != null)
			{
				foreach (string part in PartFolders)
				{
					string partPath = Path.Combine(root, part);
					if (!Directory.Exists(partPath)) continue;
					foreach (string dir in Directory.GetDirectories(partPath, "Resources", SearchOption.AllDirectories))
					{
						string relative = dir.Replace('\\', '/');
						if (relative.Contains("/bin/") || relative.Contains("/obj/")) continue;
						folders.Add(dir);
					}
				}
			}
			_projectFolders = folders;
			return folders;
		}

		private static string FindProjectRoot(string start)
		{
			for (DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
			{
				if (File.Exists(Path.Combine(dir.FullName, "Game.csproj"))) return dir.FullName;
			}
			return null;
		}
	}
}
