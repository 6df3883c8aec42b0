using System.Collections.Generic;

/// <summary>
/// One reward tier of a season's leaderboard: the share of the board it covers, the rank that
/// share comes to, and the rewards it gives.
/// </summary>
public class RewardTierData
{
	public int number;
	public SeasonData season;
	public float percentageBreakpoint = 100.0f;
	public int requiredRank;
	public List<MelneroItemStub> rewards = new List<MelneroItemStub>();
}
