using System;
using UnityEngine;
using Xunit;

// The campaign side's jobs (map, trials and timed missions, crusade, events, achievements, daily login, tutorial),
// each run from the start with taps as a player types them to the host.
public class CampaignJobTests
{
	const string FirstMission = "Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)";

	// Past the calendar to the campaign map.
	static PlayerData ToTheMap(string folder = null)
	{
		FreshGame.Start(folder ?? FreshGame.NewFolder());
		Host.Tap("Daily Login/Day(Clone)");
		Host.Tap("Daily Login/closeButton");
		ToThe("campaignButton");
		return FreshGame.Find<PlayerData>("PlayerData");
	}

	static void ToThe(string battleButton)
	{
		Host.Tap("Main Menu/menuButtons/battleButton");
		Assert.True(Host.Tap("Main Menu/battleButtons/" + battleButton));
		Host.Wait(1f);
	}

	// Wins each mission of a campaign as a battle's end does.
	static void Win(int campaign, MissionsManager.Modes mode)
	{
		foreach (MissionData mission in FreshGame.Find<MissionsManager>("MissionsManager").GetCampaign(campaign, mode).missions)
			mission.Completed(true, null);
	}

	static void ReopenMap()
	{
		Host.Tap("Top Bar/backButton");
		ToThe("campaignButton");
	}

	static int Stars(string slot)
	{
		int n = 0;
		foreach (Transform child in GameObject.Find("Campaign Screen/viewport/currentMap/slotsContainer/" + slot).transform)
			if (child.name.StartsWith("star") && child.gameObject.activeSelf)
				n++;
		return n;
	}

	static string Title()
	{
		return FreshGame.Find<TMPro.TextMeshProUGUI>("Campaign Screen/campaignNameText").text;
	}

	[Fact]
	public void CampaignMapShowsProgressBrowsesAndSwitchesToElite()
	{
		PlayerData player = ToTheMap();
		Win(1, MissionsManager.Modes.Campaign);
		Assert.Equal(9, player.GetStars());
		ReopenMap();
		Assert.EndsWith(" 1", Title());
		Assert.Equal(3, Stars("currentMap_Slot0/prefabPerfect(Clone)"));
		// The beaten boss's map moves on to the next campaign by itself.
		Host.Wait(5f);
		Assert.EndsWith(" 2", Title());
		Assert.NotNull(GameObject.Find("Campaign Screen/viewport/nextMap/slotsContainer/nextMap_Slot0/prefabNext(Clone)"));
		Assert.False(Host.Tap("Campaign Screen/viewport/nextMap/slotsContainer/nextMap_Slot1/prefabUnavailable(Clone)"));
		Assert.False(Host.Tap("Campaign Screen/nextButton"));
		Assert.True(Host.Tap("Campaign Screen/previousButton"));
		Host.Wait(2f);
		Assert.EndsWith(" 1", Title());
		Assert.True(Host.Tap("Campaign Screen/nextButton"));
		Host.Wait(2f);
		Assert.EndsWith(" 2", Title());

		player.UnlockFeature("Elite");
		Assert.True(Host.Tap("Campaign Screen/eliteButton"));
		Assert.Equal("Elite campaign 2", Title());
		Assert.False(Host.Tap(Slot(0, "prefabUnavailable")));
		Assert.True(Host.Tap("Campaign Screen/previousButton"));
		Host.Wait(2f);
		Assert.True(Host.Tap(Slot(0, "prefabNext")));
		Assert.StartsWith("Elite", FreshGame.Find<TMPro.TextMeshProUGUI>("Mission Info/missionNameText").text);
	}

	static string Slot(int i, string prefab)
	{
		string map = FreshGame.Find<CampaignMap>("Campaign Screen").currentMap.name;
		return "Campaign Screen/viewport/" + map + "/slotsContainer/" + map + "_Slot" + i + "/" + prefab + "(Clone)";
	}

	[Fact]
	public void TrialStartsItsBattleThenReopensForGemsOrTheShop()
	{
		string folder = FreshGame.NewFolder();
		PlayerData player = ToTheMap(folder);
		// As buying the trials upgrade leaves it.
		player.UnlockFeature("Trial1");
		ToTheTrials();
		Assert.False(GameObject.Find("Trials/Trial2") != null);
		Assert.True(Host.Tap("Trials/Trial1/details/play"));
		Host.Wait(1f);
		Assert.Equal("Trial1", FreshGame.Find<MissionsManager>("MissionsManager").GetCurrentMission().id);
		Assert.False(GameObject.Find("Trials") != null);

		FreshGame.Start(folder);
		player = FreshGame.Find<PlayerData>("PlayerData");
		ToTheTrials();
		Assert.False(Host.Tap("Trials/Trial1/details/play"));
		Assert.True(Host.Tap("Trials/useButton"));
		Assert.True(GameObject.Find("Shop Screen").activeInHierarchy);
		player.AddGems(20);
		Host.Tap("Top Bar/backButton");
		Host.Wait(1f);
		Assert.True(Host.Tap("Trials/useButton"));
		Assert.Equal("10", player.GetGems().ToRoundedString());
		Assert.True(Host.Tap("Trials/Trial1/details/play"));
	}

	static void ToTheTrials()
	{
		Host.Tap("Top Bar/backButton");
		Host.Tap("Main Menu/menuButtons/battleButton");

		Assert.True(Host.Tap("Main Menu/battleButtons/trialsButton"));

		Host.Wait(1f);
	}

	[Fact]
	public void DailyLoginGivesTodaysRewardOnceAndTheNextDayTheNext()
	{
		FreshGame.Start(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(GameObject.Find("Daily Login").activeInHierarchy);
		Assert.True(Host.Tap("Daily Login/Day(Clone)"));
		Assert.Equal("10", player.GetGems().ToRoundedString());
		Assert.False(Host.Tap("Daily Login/Day(Clone)"));
		Assert.True(Host.Tap("Daily Login/closeButton"));

		Host.Wait(86400f);
		ToThe("campaignButton");
		Host.Tap("Top Bar/backButton");
		Host.Wait(1f);
		Assert.True(GameObject.Find("Daily Login").activeInHierarchy);
		// The next day, unless it is in a new month, when the calendar starts again.
		bool newMonth = UnbiasedTime.Instance.Now().Day == 1;
		Assert.True(Host.Tap("Daily Login/Day(Clone)" + (newMonth ? "" : "#2")));
		Assert.Equal(newMonth ? 1 : 2, player.GetLastDailyLoginDay());
	}

	[Fact]
	public void NewPlayerIsGuidedToTheFirstMissionOnce()
	{
		string folder = FreshGame.NewFolder();
		FreshGame.Start(folder, true);
		TutorialManager tutorial = FreshGame.Find<TutorialManager>("TutorialManager");
		Host.Tap("Daily Login/Day(Clone)");
		Host.Tap("Daily Login/closeButton");
		Host.Wait(1f);
		Assert.True(tutorial.Showing());
		Assert.True(GameObject.Find("Main Menu/menuButtons/battleButton/TutPointer_Battle").activeSelf);
		Host.Tap("Main Menu/menuButtons/unlocksButton");
		Assert.True(GameObject.Find("Main Menu").activeInHierarchy);

		Host.Tap("Main Menu/menuButtons/battleButton");
		Host.Wait(1f);
		Assert.True(GameObject.Find("Campaign Screen").activeInHierarchy);
		Assert.True(GameObject.Find(FirstMission + "/TutPointer_Mission").activeSelf);
		Host.Tap(FirstMission);
		Assert.False(tutorial.Showing());
		Assert.True(GameObject.Find("Mission Info").activeInHierarchy);

		FreshGame.Start(folder, true);
		Host.Wait(1f);
		Assert.False(FreshGame.Find<TutorialManager>("TutorialManager").Showing());
	}
}
