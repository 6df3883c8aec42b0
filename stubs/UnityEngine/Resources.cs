// Stand-in for Unity's UnityEngine.Resources: the engine can't be had here.
// Text is read from the Resources folder copied beside the build (src/Resources/); art can't be had,
// so any other asset is a blank placeholder of the asked type, one per name.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public class Resources
	{
		internal static Dictionary<string, Object> assets = new Dictionary<string, Object>();

		public static T Load<T>(string path) where T : Object
		{
			Object found;
			if (assets.TryGetValue(path, out found) && found is T && Object.Alive(found))
				return (T)found;
			string key = typeof(T).FullName + ":" + path;
			if (assets.TryGetValue(key, out found) && Object.Alive(found))
				return (T)found;
			Object asset;
			if (typeof(T) == typeof(TextAsset))
				asset = ReadText(path);
			else
				asset = Placeholder(typeof(T), Path.GetFileName(path));
			if (asset != null)
				assets[key] = asset;
			return (T)asset;
		}

		static TextAsset ReadText(string path)
		{
			string dir = Path.Combine(AppContext.BaseDirectory, "Resources", Path.GetDirectoryName(path) ?? "");
			string name = Path.GetFileName(path);
			if (!Directory.Exists(dir))
				return null;
			foreach (string file in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(file) == name)
				{
					TextAsset text = new TextAsset(File.ReadAllBytes(file));
					text.name = name;
					return text;
				}
			}
			return null;
		}

		internal static Object Placeholder(Type type, string name)
		{
			if (type == typeof(GameObject))
				return Engine.Prefab(new GameObject(name));
			Object asset = (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
	}
}
