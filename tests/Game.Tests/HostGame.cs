using System;
using System.IO;
using UnityEngine;

// Starts the game afresh as the host does: its own data folder (the server stand-in's store beside it), an empty
// engine, the scene built and loaded, the first second run.
public static class HostGame
{
	public static void Start()
	{
		string data = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"), "data");
		Directory.CreateDirectory(data);
		Environment.SetEnvironmentVariable("GAME_DATA_PATH", data);
		Engine.Reset();
		Scene.Build();
		Engine.Load();
		Host.Wait(1f);
	}

	public static T Get<T>(string path) where T : Component
	{
		return GameObject.Find(path).GetComponent<T>();
	}
}
