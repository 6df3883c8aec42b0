/*
 * Shows the player's friends as rows of a scrolling list. PopulateData fetches the current
 * season's social mission-level leaderboard, drops the player's own entry and keeps the rest.
 * Later showings reuse that kept list unless refresh is set. The rows are pooled objects, cleared
 * when the screen hides and rebuilt each time it shows. The kept list also gives the count of
 * friends active in the last day.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The friends screen: the player's friends from the social leaderboard of the current season,
/// with their heroes, and the heroes waiting to be gifted.
/// </summary>
public class Friends : MonoBehaviour
{
	public Leaderboard leaderboard;
	public OnlineClient onlineClient;
	public PlayerData playerData;
	public HeroesManager heroesManager;
	public ItemsManager itemsManager;
	public ScrollingList list;
	public GameObject spinner;

	private List<LeaderboardData> friends = new List<LeaderboardData>();
	private List<GameObject> rows = new List<GameObject>();

	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
		{
			screen.AddShowingCallback(() => PopulateData(true, false), false);
			screen.AddHidingCallback(ClearRows);
		}
	}

	public void PopulateData(bool showSpinner, bool refresh)
	{
		// The kept list counts as filled only when it has entries, so an empty result is fetched
		// again at the next showing.
		if (!refresh && friends.Count > 0)
		{
			ShowRows();
			return;
		}

		SeasonData season = onlineClient.CurrentSeason();
		if (season == null)
			return;

		spinner.SetActive(showSpinner);
		leaderboard.GetSocialLeaderboard(season.number, Leaderboard.LeaderboardType.MissionLevel, false, string.Empty, (List<LeaderboardData> data, int rank, int score, int size) =>
		{
			spinner.SetActive(false);
			string profileId = onlineClient.GetOnlineProfileId();
			friends = data.FindAll(entry => entry.profileId != profileId);
			// The reply may come after the screen has been hidden; no rows are built then, and
			// ShowRows uses the kept list at the next showing.
			if (gameObject.activeInHierarchy)
				ShowRows();
		}, (string error) =>
		{
			spinner.SetActive(false);
			OurLog.Log("Friends: " + error);
		});
	}

	public int GetNumGiftsWaiting()
	{
		List<string> gifts = playerData.GetGiftableHeroes();
		return gifts == null ? 0 : gifts.Count;
	}

	public int NumberOfFriendsActiveInLastDay()
	{
		// A friend counts as active when their heroes' timestamp is later than this moment minus
		// one day.
		System.DateTime dayAgo = UnbiasedTime.Instance.Now().AddDays(-1);
		return friends.FindAll(entry => entry.heroes.timestamp > dayAgo).Count;
	}

	void ShowRows()
	{
		ClearRows();
		rows = list.Populate(friends.Count);
		for (int i = 0; i < rows.Count; ++i)
		{
			LeaderboardCellView row = rows[i].GetComponent<LeaderboardCellView>();
			row.SetData(friends[i], Leaderboard.LeaderboardType.MissionLevel, onlineClient.GetOnlineProfileId(), heroesManager, itemsManager);
		}
	}

	void ClearRows()
	{
		foreach (GameObject row in rows)
			Pooler.Destroy(row);
		rows.Clear();
	}
}
