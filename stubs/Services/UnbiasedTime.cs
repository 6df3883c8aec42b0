// Stand-in for the UnbiasedTime clock asset (a device clock that resists changes to the device's
// time): the machine's clock, corrected by the server stand-in's time once synced, plus the
// engine's game time, which the host's frames (its "wait") move on.
using System;
using UnityEngine;

public class UnbiasedTime
{
	public static UnbiasedTime Instance = new UnbiasedTime();

	public bool isSynced;

	TimeSpan serverOffset;

	public DateTime Now()
	{
		return DateTime.Now + serverOffset + TimeSpan.FromSeconds(Time.time);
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
