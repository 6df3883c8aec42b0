// Stand-in for Unity's UnityEngine.WWW: the engine can't be had here.
// Reads local files and file: addresses at once; other addresses can't be reached from here.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		readonly byte[] data = new byte[0];
		readonly string failure;
		AssetBundle bundle;

		public WWW(string url)
		{
			string path = url;
			if (url.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				Uri uri;
				path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.LocalPath : url.Substring(5);
			}
			else if (url.Contains("://"))
			{
				failure = "Cannot resolve destination host";
				return;
			}
			if (File.Exists(path))
				data = File.ReadAllBytes(path);
			else
				failure = "Couldn't open file " + path;
		}

		/// <summary>
		/// The version is ignored and nothing is cached here. Unity caches the download by version.
		/// </summary>
		public static WWW LoadFromCacheOrDownload(string url, int version)
		{
			return new WWW(url);
		}

		public override bool keepWaiting { get { return false; } }

		public bool isDone { get { return true; } }

		public float progress { get { return 1f; } }

		public string error { get { return failure; } }

		public byte[] bytes { get { return data; } }

		public int bytesDownloaded { get { return data.Length; } }

		public string text { get { return Encoding.UTF8.GetString(data); } }

		public AssetBundle assetBundle
		{
			get
			{
				if (bundle == null && failure == null)
					bundle = AssetBundle.LoadFromMemory(data);
				return bundle;
			}
		}
	}
}
