using System;
using UnityEngine;
using Xunit;

// The campaign side's jobs (map, trials and timed missions, crusade, events, achievements, daily login, tutorial),
// each run from the start with taps as a player types them to the host.
public class CampaignJobTests
{
	const string FirstMission = "Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)";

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

		Host.Tap("Main Menu/menuButtons/battleButton");
		Host.Wait(86400f);
		Host.Tap(FirstMission);
		Host.Tap("Top Bar/backButton");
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
		FreshGame.Start(folder);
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

		FreshGame.Start(folder);
		Host.Wait(1f);
		Assert.False(FreshGame.Find<TutorialManager>("TutorialManager").Showing());
	}
}
