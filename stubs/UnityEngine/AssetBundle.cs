// Stand-in for Unity's AssetBundle (the engine is not served by any registry): a bundle is the UTF-8 JSON {"name", "assets": {asset name: Resources path}, "manifest": {bundle: {"hash", "dependencies"}}}; its assets load from Resources.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		private const string ManifestAssetName = "AssetBundleManifest";

		private static readonly List<AssetBundle> _loaded = new List<AssetBundle>();

		private Dictionary<string, string> _assets;
		private AssetBundleManifest _manifest;

		private sealed class Content
		{
			public string name;
			public Dictionary<string, string> assets;
			public Dictionary<string, AssetBundleManifestEntry> manifest;
		}

		/// <summary>
		/// Null when the bytes are no bundle.
		/// </summary>
		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			Content content;
			try
			{
				content = binary == null ? null : JsonConvert.DeserializeObject<Content>(Encoding.UTF8.GetString(binary));
			}
			catch (JsonException)
			{
				content = null;
			}
			if (content == null)
			{
				Debug.LogError("Failed to read data for the AssetBundle.");
				return null;
			}

			var bundle = new AssetBundle
			{
				name = content.name ?? string.Empty,
				_assets = new Dictionary<string, string>(content.assets ?? new Dictionary<string, string>(), StringComparer.OrdinalIgnoreCase),
			};
			if (content.manifest != null)
			{
				bundle._manifest = new AssetBundleManifest(content.manifest);
			}
			_loaded.Add(bundle);
			return bundle;
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle bundle in _loaded.ToArray())
			{
				bundle.Unload(unloadAllObjects);
			}
		}

		public bool Contains(string name)
		{
			return _assets.ContainsKey(name) || (_manifest != null && name == ManifestAssetName);
		}

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			// The asset is loaded before the request is returned, whereas Unity loads it in the
			// background.
			Object asset = LoadAsset(name, typeof(T));
			return new AssetBundleRequest(asset == null ? new Object[0] : new[] { asset });
		}

		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object
		{
			Object[] assets = _assets.Keys.Select(n => LoadAsset(n, typeof(T))).Where(a => a != null).ToArray();
			return new AssetBundleRequest(assets);
		}

		/// <summary>
		/// The flag is ignored, so objects already loaded stay, whereas Unity destroys them when it
		/// is true.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects)
		{
			_loaded.Remove(this);
		}

		private Object LoadAsset(string name, Type type)
		{
			if (_manifest != null && name == ManifestAssetName && type.IsAssignableFrom(typeof(AssetBundleManifest)))
			{
				return _manifest;
			}
			string path;
			return _assets.TryGetValue(name, out path) ? Resources.Load(path, type) : null;
		}
	}
}
