using System.Collections.Generic;
using System.Threading.Tasks;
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
	static void Win(int campaign)
	{
		foreach (MissionData mission in FreshGame.Find<MissionsManager>("MissionsManager").GetCampaign(campaign, MissionsManager.Modes.Campaign).missions)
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
		Win(1);
		Assert.Equal(9, player.GetStars());
		// Campaign and mission numbers are padded, so campaign 1's mission 11 and campaign 11's mission 1 keep their own stars.
		Assert.NotEqual(MissionsManager.MissionUID(MissionsManager.Modes.Campaign, 1, 11), MissionsManager.MissionUID(MissionsManager.Modes.Campaign, 11, 1));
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
		Assert.Equal("Elite campaign 1", Title());
		Assert.False(Host.Tap(Slot(0, "prefabUnavailable")));
		Assert.False(Host.Tap("Campaign Screen/previousButton"));
		Host.Wait(2f);
		Assert.True(Host.Tap(Slot(0, "prefabNext")));
		Assert.StartsWith("Elite", FreshGame.Find<TMPro.TextMeshProUGUI>("Mission Info/missionNameText").text);
	}

	// Past the sheet's last campaign the game makes its own: once campaign 3's boss is beaten the map moves on to campaign 4,
	// whose first mission plays.
	[Fact]
	public void CampaignPastTheSheetsLastIsShownAndItsFirstMissionStarts()
	{
		ToTheMap();
		// Each beaten boss's map moves on to the next campaign.
		for (int campaign = 1; campaign <= 3; campaign++)
		{
			Win(campaign);
			ReopenMap();
			Host.Wait(5f);
		}
		Assert.EndsWith(" 4", Title());
		Assert.True(Host.Tap(Slot(0, "prefabNext")));
		Assert.True(Host.Tap("Mission Info/playButton"));
		Host.Wait(1f);
		Assert.True(FreshGame.Find<Battle>("Battle").InProgress);
	}

	// A campaign far on (210, whose first draw meets the theme before it) still gets its enemy theme, in good time.
	[Fact]
	public async Task ACampaignFarOnGetsItsEnemyTheme()
	{
		ToTheMap();
		MissionsManager missions = FreshGame.Find<MissionsManager>("MissionsManager");
		CampaignData campaign = null;
		Task generate = Task.Run(() => campaign = missions.GetCampaign(210, MissionsManager.Modes.Campaign));
		Assert.Same(generate, await Task.WhenAny(generate, Task.Delay(20000)));
		Assert.NotEqual(string.Empty, campaign.enemyTheme);
	}

	// Campaigns 2 and 3 split the loot: between their missions each item is found once.
	[Fact]
	public void PairedCampaignsSplitTheLootBetweenThem()
	{
		FreshGame.Start(FreshGame.NewFolder());
		List<string> loot = new List<string>(), all = new List<string>(FreshGame.Find<ItemsManager>("ItemsManager").lootItemIds);
		foreach (int campaign in new[] { 2, 3 })
			foreach (MissionData mission in FreshGame.Find<MissionsManager>("MissionsManager").GetCampaign(campaign, MissionsManager.Modes.Campaign).missions)
				loot.AddRange(mission.lootIds);
		loot.Sort();
		all.Sort();
		Assert.Equal(all, loot);
	}

	// An elite mission won through Mission Info is held there for C_EliteUnlockTime (4:00): play is refused, its time
	// and open-now price show. With the gems they go and it starts, and the next open costs more; short of them the
	// shop opens.
	[Fact]
	public void EliteMissionIsHeldUntilItsCooldownHasPassedOrItIsOpenedForGems()
	{
		PlayerData player = ToTheMap();
		player.UnlockFeature("Elite");
		Battle battle = FreshGame.Find<Battle>("Battle");
		Assert.True(Host.Tap("Campaign Screen/eliteButton"));
		Assert.True(Host.Tap(Slot(0, "prefabNext")));
		Assert.True(Host.Tap("Mission Info/playButton"));
		BattleJobTests.WaitFor(() => battle.menu.rewards.showing);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/panel/exitButton"));
		Assert.StartsWith("03h 5", Text("timeText"));
		Assert.False(Host.Tap("Mission Info/playButton"));
		// The day's login left 10 gems.
		foreach (int cost in new[] { 10, 20 })
		{
			Assert.Equal(cost.ToString(), Text("openCostText"));
			if (cost > 10)
			{
				Assert.True(Host.Tap("Mission Info/openButton"));
				Assert.True(GameObject.Find("Shop Screen").activeInHierarchy);
				Assert.True(Host.Tap("Top Bar/backButton"));
				player.AddGems(cost);
			}
			Assert.True(Host.Tap("Mission Info/openButton"));
			Assert.Equal("0", player.GetGems().ToRoundedString());
			Host.Wait(1f);
			Assert.True(battle.InProgress);
			Assert.True(Host.Tap("Battle UI/menuButton"));
			Assert.True(Host.Tap("Battle UI/Battle Menu/menuPanel/abortMissionButton"));
		}

		Host.Wait(4 * 3600f);
		Assert.Equal("", Text("openCostText"));
		Assert.True(Host.Tap("Mission Info/playButton"));
	}

	static string Text(string name)
	{
		return FreshGame.Find<TMPro.TextMeshProUGUI>("Mission Info/" + name).text;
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

	// What a chest can give: items, gold or gems.
	static string Loot(PlayerData player)
	{
		return player.GetUnusedItemStubs().Count + " " + player.GetGold().ToRoundedString() + " " + player.GetGems().ToRoundedString();
	}

	[Fact]
	public void CrusadePlaysInOrderAndItsChestIsClaimedOnceReached()
	{
		PlayerData player = ToTheMap();
		// As buying the crusades upgrade leaves it.
		player.UnlockFeature("Crusades");
		const string Slots = "Crusade/viewport/crusadeMap/slotsContainer/crusadeMap_Slot";
		Host.Tap("Top Bar/backButton");
		ToThe("crusadeButton");
		Assert.NotNull(GameObject.Find(Slots + "0/prefabNext(Clone)"));
		Assert.False(Host.Tap(Slots + "31/prefabBoss(Clone)"));
		Assert.True(Host.Tap(Slots + "21/prefabChestUnavailable(Clone)"));
		string loot = Loot(player);
		Assert.Equal(loot, Loot(player));

		List<MissionData> crusade = FreshGame.Find<MissionsManager>("MissionsManager").GetCampaign(1, MissionsManager.Modes.Crusade).missions;
		crusade[0].Completed(true, null);
		crusade[1].Completed(true, null);
		Host.Tap("Top Bar/backButton");
		ToThe("crusadeButton");
		Assert.True(Host.Tap(Slots + "21/prefabChestAvailable(Clone)"));
		Assert.NotEqual(loot, loot = Loot(player));
		Assert.True(Host.Tap(Slots + "21/prefabChestOpened(Clone)"));
		Assert.Equal(loot, Loot(player));
		Assert.True(Host.Tap(Slots + "31/prefabBoss(Clone)"));
		Assert.True(GameObject.Find("Mission Info").activeInHierarchy);
	}

	// A won crusade mission returns to the campaign screen's map, in crusade mode; its next mission opens there with its name
	// and plays, though that map last showed campaign 2.
	[Fact]
	public void CrusadeMissionWonReturnsToTheMapWithTheNextMissionToPlay()
	{
		PlayerData player = ToTheMap();
		Win(1);
		ReopenMap();
		Host.Wait(5f);
		player.UnlockFeature("Crusades");
		Host.Tap("Top Bar/backButton");
		ToThe("crusadeButton");
		Assert.True(Host.Tap("Crusade/viewport/crusadeMap/slotsContainer/crusadeMap_Slot0/prefabNext(Clone)"));
		Assert.True(Host.Tap("Mission Info/playButton"));
		Battle battle = FreshGame.Find<Battle>("Battle");
		BattleJobTests.WaitFor(() => battle.menu.rewards.showing);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/panel/exitButton"));
		Assert.True(Host.Tap("Campaign Screen/viewport/crusadeMap/slotsContainer/crusadeMap_Slot10/prefabNext(Clone)"));
		Assert.Equal("Crusade 1 - 2", Text("missionNameText"));
		Assert.True(Host.Tap("Mission Info/playButton"));
		Host.Wait(1f);
		Assert.True(battle.InProgress);
	}

	[Fact]
	public void AchievementStageIsClaimedOnceForItsReward()
	{
		FreshGame.Start(FreshGame.NewFolder());
		Host.Tap("Daily Login/Day(Clone)");
		Host.Tap("Daily Login/closeButton");
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		const string Goblins = "Achievements/container/Goblins";
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Host.Wait(1f);
		Assert.False(Host.Tap(Goblins + "/claimButton"));
		Host.Tap("Top Bar/backButton");
		// As a sheet served with stage 2 before stage 1 leaves the rows.
		FreshGame.Find<AchievementsManager>("AchievementsManager").achievements.Reverse(0, 2);

		// The kills a battle counts, enough for the first goblin stage.
		player.AddEnemyKills("Goblin", 12);
		Assert.True(Host.Tap("Top Bar/achievementsButton"));
		Host.Wait(1f);
		Assert.True(Host.Tap(Goblins + "/claimButton"));
		Assert.Equal("15", player.GetGems().ToRoundedString());
		Assert.False(Host.Tap(Goblins + "/claimButton"));
		Assert.Equal(new List<string> { "Goblins1" }, player.GetAllClaimedAchievements());
	}

	[Fact]
	public void DailyEventCountsLoginsAndIsClaimedOncePerDay()
	{
		FreshGame.Start(FreshGame.NewFolder());
		Host.Tap("Daily Login/Day(Clone)");
		Host.Tap("Daily Login/closeButton");
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Top Bar/eventsButton"));
		Assert.Equal("Log in today.\n1/1", FreshGame.Find<TMPro.TextMeshProUGUI>("Events/list/container/Login/text").text);
		Assert.True(Host.Tap("Events/list/container/Login"));
		// The sheet's Login reward is 5, on the calendar's 10.
		Assert.Equal("15", player.GetGems().ToRoundedString());
		Assert.False(Host.Tap("Events/list/container/Login"));
		Assert.Equal("15", player.GetGems().ToRoundedString());

		Host.Wait(86400f);
		Host.Tap("Top Bar/backButton");
		ToThe("campaignButton");
		Host.Tap("Top Bar/backButton");
		Assert.True(Host.Tap("Top Bar/eventsButton"));
		Assert.True(Host.Tap("Events/list/container/Login"));
	}

	[Fact]
	public void TimedMissionOutsideItsHourOpensForGemsAndStartsItsBattle()
	{
		PlayerData player = ToTheMap();
		player.UnlockFeature("Timed1");
		player.AddGems(20);
		// Its windows open at 12:00 and 18:00 for an hour.
		int hour = UnbiasedTime.Instance.Now().Hour;
		if (hour == 12 || hour == 18)
			Host.Wait(3600f);
		Host.Tap("Top Bar/backButton");
		ToThe("timedMissionsButton");
		Assert.False(Host.Tap("Timed/Timed1/details/play"));
		Assert.True(Host.Tap("Timed/useButton"));
		Assert.Equal("10", player.GetGems().ToRoundedString());
		Assert.True(Host.Tap("Timed/Timed1/details/play"));
		Assert.Equal("Timed1", FreshGame.Find<MissionsManager>("MissionsManager").GetCurrentMission().id);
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
		// The first battle makes the stack of potions a battle shows (3).
		BattleJobTests.PlayFirstMission();
		BattleJobTests.WaitFor(() => FreshGame.Find<Battle>("Battle").menu.rewards.showing);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/panel/exitButton"));

		Host.Wait(86400f);
		ToThe("campaignButton");
		Host.Tap("Top Bar/backButton");
		Host.Wait(1f);
		Assert.True(GameObject.Find("Daily Login").activeInHierarchy);
		// The next day, unless it is in a new month, when the calendar starts again.
		bool newMonth = UnbiasedTime.Instance.Now().Day == 1;
		Assert.True(Host.Tap("Daily Login/Day(Clone)" + (newMonth ? "" : "#2")));
		Assert.Equal(newMonth ? 1 : 2, player.GetLastDailyLoginDay());
		// Day 2 gives two health potions, saved and in that stack at once.
		ItemsManager items = FreshGame.Find<ItemsManager>("ItemsManager");
		Assert.Equal(newMonth ? 3 : 5, items.NumPotionsOfType(ItemsManager.PotionType.Heal));
		Assert.Equal(newMonth ? 3 : 5, (int)items.FirstUnusedItemWithDataId("Potion_Health").level);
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

		// Until three missions are won Battle leads to the map; back on the main menu after the third win (as a battle's
		// exit leads there) the tutorial's Mission3 is marked, so the first Battle tap shows the battle group.
		Win(1);
		Host.Tap("Top Bar/eventsButton");
		Host.Tap("Top Bar/backButton");
		Host.Wait(1f);
		ToThe("campaignButton");
	}
}
