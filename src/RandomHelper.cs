using UnityEngine;

/// <summary>
/// Rolls through UnityEngine.Random, so a SetSeed also seeds the game's direct Random calls.
/// ResetSeed starts the last seed over, so the same rolls repeat.
/// </summary>
public static class RandomHelper
{
	static int seed;

	public static void SetSeed(int newSeed)
	{
		seed = newSeed;
		Random.InitState(seed);
	}

	public static void ResetSeed()
	{
		Random.InitState(seed);
	}

	/// <summary>max is excluded.</summary>
	public static int Range(int min, int max)
	{
		return Random.Range(min, max);
	}

	public static float Range(float min, float max)
	{
		return Random.Range(min, max);
	}

	public static IdleNumber Range(IdleNumber min, IdleNumber max)
	{
		return min + (max - min) * Random.Range(0f, 1f);
	}
}
