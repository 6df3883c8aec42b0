using System.Collections.Generic;

/// <summary>
/// A PvP opponent as found by matchmaking, or a past battle's opponent in the history.
/// </summary>
public class OnlineOpponent
{
	public string profileId = string.Empty;
	public string playerName = string.Empty;
	public int playerRating;
	public int playerRank;
	public int scoreGain;
	public bool completeData;
	public PlayerSaveData playerSaveData;
	public OnlineManager.BattleResult result;
	public List<string> playerHeroIds = new List<string>();
	public List<int> playerHeroLevels = new List<int>();
	public List<int> playerHeroEvolutions = new List<int>();
	public List<ItemsManager.Rarity> playerHeroRarities = new List<ItemsManager.Rarity>();
}
