using System;
using System.IO;
using UnityEngine;

// Starts the game as the host does, on a data folder; what the game keeps in statics between starts is reset here.
static class FreshGame
{
	// A player's data folder; the server stand-in's store sits in its parent, so each test has its own server.
	public static string NewFolder()
	{
		return Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "player");
	}

	// Unless guided, the player has declined the tutorial (SkipEarly, as declining leaves it), so that
	// other jobs start from the menu.
	public static FrontendNavigation Start(string folder, bool guided = false)
	{
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", folder);
		Engine.Reset();
		Localisation.Reset();
		ButtonEvents.RestoreClickEvents();
		Scene.Build();
		// Sound and music start on, as in a new process (the mute switches are statics, not saved).
		AudioManager audio = Find<AudioManager>("AudioManager");
		audio.MuteUI(false);
		audio.MuteMusic(false);
		Engine.Load();
		Host.Wait(1f);
		if (!guided)
			Find<PlayerData>("PlayerData").SetTutorialFlag("SkipEarly", true);
		return Find<FrontendNavigation>("Frontend");
	}

	public static T Find<T>(string path) where T : Component
	{
		return Host.Find(path).GetComponent<T>();
	}
}
