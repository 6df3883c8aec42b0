using System;

/// <summary>
/// The game clock: the machine's clock, corrected by the server's time once synced, plus the time
/// the host's "wait" (or a test) has skipped ahead.
/// </summary>
public class UnbiasedTime
{
	public static UnbiasedTime Instance = new UnbiasedTime();

	public bool isSynced;

	static TimeSpan skipped;
	TimeSpan serverOffset;

	public static void Skip(double seconds)
	{
		skipped += TimeSpan.FromSeconds(seconds);
	}

	public DateTime Now()
	{
		return DateTime.Now + serverOffset + skipped;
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
