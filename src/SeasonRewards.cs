using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The "seasonrewards" screen, shown once the player's online season has ended. It reads the player's
/// rank on each of the season's boards; claiming gives the reward tiers' items and carries the season's
/// progress back to the offline save, after which the player is offline until they enter a new season.
/// </summary>
public class SeasonRewards : MonoBehaviour
{
	public OnlineClient onlineClient;
	public Leaderboard leaderboard;
	public ItemsManager itemsManager;
	public PlayerData playerData;
	public TextMeshProUGUI rewardsText;
	public Button claimButton;

	private List<MelneroItemStub> rewards = new List<MelneroItemStub>();

	private void Awake()
	{
		GetComponent<FrontendScreen>().AddShowingCallback(Showing, true);
	}

	private void Showing()
	{
		// Each showing asks again; answers to an earlier showing are dropped.
		List<MelneroItemStub> found = new List<MelneroItemStub>();
		rewards = found;
		rewardsText.text = Localisation.LocString("LEADERBOARD_CHECKING");
		claimButton.interactable = false;
		ButtonEvents.AddClickEvent(claimButton, ClickedClaim);
		int seasonNumber = PlayerData.GetOnlineSeason(playerData.GetSaveData(PlayerData.DataMode.Online));
		int ranksToGet = OnlineClient.GeneratedSeasonTypes.Length;
		string text = string.Empty;
		foreach (Leaderboard.LeaderboardType type in OnlineClient.GeneratedSeasonTypes)
		{
			Leaderboard.LeaderboardType theType = type;
			leaderboard.CurrentPlayerRank(seasonNumber, theType, false, true, (int rank, int score, int size) =>
			{
				if (found != rewards)
				{
					return;
				}
				// With no score the player is not on the board and gets no tier.
				int tier = score < 0 ? -1 : leaderboard.CalculateRewardTier(theType, seasonNumber, rank, size);
				RewardTierData tierData = leaderboard.GetRewardTierData(theType, seasonNumber, tier);
				if (tierData != null)
				{
					found.AddRange(tierData.rewards);
				}
				text += Localisation.LocString(theType == Leaderboard.LeaderboardType.Arena ? "LEADERBOARD_TAB_PVP" : "LEADERBOARD_TAB_PVE") + " " + leaderboard.GetRewardTierString(tier) + "\n";
				if (--ranksToGet == 0)
				{
					rewardsText.text = text;
					claimButton.interactable = true;
				}
			}, (string error) =>
			{
				OurLog.Log("SeasonRewards: " + error);
				if (found == rewards)
				{
					rewards = null;
					onlineClient.RewardsFailed();
					onlineClient.ShowMainMenu();
				}
			});
		}
	}

	private void ClickedClaim()
	{
		claimButton.interactable = false;
		onlineClient.TransferStuffToOffline();
		foreach (Item item in itemsManager.LoadItemsFromStubs(rewards))
		{
			itemsManager.AddUnusedItem(item);
		}
		PlayerData.SetOnlineSeason(0, playerData.GetSaveData(PlayerData.DataMode.Online));
		// The server's online save is read at the next start: it too must hold that the rewards are claimed.
		onlineClient.dataManager.saveManager.UpdateRemoteData(PlayerData.DataMode.Online, null, null, null);
		onlineClient.RewardsSucceeded();
		onlineClient.ShowMainMenu();
	}
}
