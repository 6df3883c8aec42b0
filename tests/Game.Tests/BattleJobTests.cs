using System;
using UnityEngine;
using Xunit;

// The campaign battle's jobs, each run from the start with taps as a player types them to the host.
public class BattleJobTests
{
	const string Rewards = "Battle UI/Battle Menu/rewards/panel/";

	static Battle battle;
	static PlayerData player;
	static MissionRewards rewards;

	// Main menu, battle, campaign, the first mission, its info, play.
	static void StartFirstMission(string folder = null)
	{
		FreshGame.Start(folder ?? FreshGame.NewFolder());
		battle = FreshGame.Find<Battle>("Battle");
		player = FreshGame.Find<PlayerData>("PlayerData");
		rewards = battle.menu.rewards;
		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		Assert.True(Host.Tap("Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)"));
		Assert.True(Host.Tap("Mission Info/playButton"));
	}

	// Waits a second at a time, up to a limit, until the condition holds.
	static void WaitFor(Func<bool> condition, float seconds = 300)
	{
		for (float waited = 0; !condition() && waited < seconds; waited++)
			Host.Wait(1);
		Assert.True(condition());
	}

	[Fact]
	public void StartingAMissionWalksThePartyOnAndSpawnsTheFirstWave()
	{
		StartFirstMission();
		Host.Wait(5);
		Assert.True(battle.InProgress);
		Assert.Equal(1, (int)battle.Mission.number);
		Assert.NotEmpty(battle.CurrentEngagement.defenders);
		Assert.All(battle.CurrentEngagement.defenders, enemy => Assert.True((IdleNumber)enemy.hitpoints > (IdleNumber)0f));
		Assert.Equal(2, battle.party.active.Count);
	}

	[Fact]
	public void WinningAwardsGoldAndSPOpensAChestRecordsTheMissionAndNextStartsMissionTwo()
	{
		StartFirstMission();
		IdleNumber gold = player.GetGold();
		Host.Wait(2);
		string hero = battle.party.active[0].heroData.id;
		WaitFor(() => rewards.showing);
		Assert.True(player.GetGold() > gold);
		Assert.True(player.GetHeroSP(hero) > (IdleNumber)0f);
		Assert.True(Host.Tap(Rewards + "chest 1"));
		Assert.True(rewards.ChestsStatus()[0].opened);
		Assert.False(Host.Tap(Rewards + "chest 2"));

		Assert.True(Host.Tap(Rewards + "nextButton"));
		Assert.Equal(1, player.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign));
		Host.Wait(5);
		Assert.True(battle.InProgress);
		Assert.Equal(2, (int)battle.Mission.number);
	}

	[Fact]
	public void TheBossTooStrongForTheNewPartyEndsInDefeatWithoutChests()
	{
		StartFirstMission();
		for (int mission = 1; mission <= 2; mission++)
		{
			WaitFor(() => rewards.showing);
			Assert.True(Host.Tap(Rewards + "nextButton"));
		}
		WaitFor(() => rewards.showing);
		Assert.Equal(3, (int)battle.Mission.number);
		Assert.False(Host.Tap(Rewards + "chest 1"));
		Assert.False(Host.Tap(Rewards + "nextButton"));
		Assert.True(Host.Tap(Rewards + "exitButton"));
		Assert.Equal(2, player.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign));
		Assert.False(battle.InProgress);
	}
}
