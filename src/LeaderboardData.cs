/// <summary>
/// One row of a leaderboard.
/// </summary>
public class LeaderboardData
{
	public int playerRank;
	public int playerScore;
	public string profileId = string.Empty;
	public string playerName = string.Empty;
	public HeroesListData heroes = new HeroesListData();
}
