// Stand-in for Unity's UnityEngine.Application: the engine can't be had here.
// persistentDataPath is the GAME_DATA_PATH environment variable, so each run and test can have its own folder.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public class Application
	{
		public static RuntimePlatform platform
		{
			get
			{
				// Only the Windows, macOS and Linux player values come back, chosen from the host
				// OS; Unity also reports editor and other platform values.
				if (OperatingSystem.IsWindows())
					return RuntimePlatform.WindowsPlayer;
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				while (!culture.IsNeutralCulture && culture.Parent != culture && culture.Parent != CultureInfo.InvariantCulture)
					culture = culture.Parent;
				string name = culture.EnglishName.Split('(')[0].Replace(" ", "");
				SystemLanguage language;
				return Enum.TryParse(name, true, out language) ? language : SystemLanguage.Unknown;
			}
		}

		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }

		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }

		public static string persistentDataPath
		{
			get
			{
				string path = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				if (string.IsNullOrEmpty(path))
				{
					string home = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					path = Path.Combine(string.IsNullOrEmpty(home) ? Path.GetTempPath() : home, "game-data");
				}
				Directory.CreateDirectory(path);
				return path;
			}
		}
	}
}
