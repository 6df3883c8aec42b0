// Stand-in for the UnbiasedTime clock asset (a device clock that resists changes to the device's
// time): the machine's clock, corrected by the server stand-in's time once synced, plus the game
// time the engine's frames (the host's "wait") have moved. That game time is kept in the player's
// data folder (UnbiasedTime.txt in Application.persistentDataPath) and goes on from there at the
// next start, so the game's clock never moves back.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public class UnbiasedTime
{
	public static UnbiasedTime Instance = new UnbiasedTime();

	public bool isSynced;

	TimeSpan serverOffset;

	string file;
	double earlierStarts;
	double kept;
	float lastTime;

	public DateTime Now()
	{
		return DateTime.Now + serverOffset + TimeSpan.FromSeconds(Moved());
	}

	// The game time moved in this data folder: by its earlier starts, read at a start (a new folder,
	// or the engine's time back at 0), and by this one.
	double Moved()
	{
		string path = Path.Combine(Application.persistentDataPath, "UnbiasedTime.txt");
		if (path != file || Time.time < lastTime)
		{
			file = path;
			earlierStarts = kept = File.Exists(path) ? double.Parse(File.ReadAllText(path), CultureInfo.InvariantCulture) : 0;
		}
		lastTime = Time.time;
		double moved = earlierStarts + Time.time;
		if (moved != kept)
		{
			File.WriteAllText(path, moved.ToString("R", CultureInfo.InvariantCulture));
			kept = moved;
		}
		return moved;
	}

	/// <summary>Unix time in seconds.</summary>
	public long NowSeconds()
	{
		return new DateTimeOffset(Now()).ToUnixTimeSeconds();
	}

	public void UpdateTimeOffsetServer()
	{
		serverOffset = DateTimeOffset.FromUnixTimeMilliseconds(BrainCloud.BrainCloudServer.Now()) - DateTimeOffset.UtcNow;
		isSynced = true;
	}
}
