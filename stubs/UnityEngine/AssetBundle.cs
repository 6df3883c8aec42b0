// Stand-in for Unity's UnityEngine.AssetBundle: the engine can't be had here.
// A bundle file here is plain text, the names of its assets one a line; the art itself can't be had,
// so each asset loaded from it is a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		HashSet<string> names = new HashSet<string>();
		Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		public static AssetBundle LoadFromFile(string path)
		{
			return File.Exists(path) ? LoadFromMemory(File.ReadAllBytes(path)) : null;
		}

		public static AssetBundle LoadFromMemory(byte[] binary)
		{
			if (binary == null)
				return null;
			AssetBundle bundle = new AssetBundle();
			foreach (string line in Encoding.UTF8.GetString(binary).Split('\n'))
				if (line.Trim().Length > 0)
					bundle.names.Add(line.Trim());
			return bundle;
		}

		public bool Contains(string name)
		{
			return names.Contains(name);
		}

		public T LoadAsset<T>(string name) where T : Object
		{
			if (!Contains(name))
				return null;
			string key = typeof(T).FullName + ":" + name;
			Object asset;
			if (!loaded.TryGetValue(key, out asset))
				loaded[key] = asset = Resources.Placeholder(typeof(T), name);
			return (T)asset;
		}

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in loaded.Values)
					Destroy(asset);
			loaded.Clear();
			destroyed = true;
		}
	}
}
