/*
 * Plays the campaign battle through the game's own UI: each test starts a save, taps object paths
 * on the host, advances simulated time with Host.Wait and then checks game state. The static
 * fields battle, player and rewards are set by whichever start a test uses and are read by the
 * helpers EnemiesHealth, Potions and Fight, so a start must come before them. WaitFor is the
 * polling loop behind most checks, and Fight is passed into it as a condition that always returns
 * false, so it acts once per simulated second. PlayFirstMission and WaitFor are also called from
 * CampaignJobTests.
 */
using System;
using UnityEngine;
using Xunit;

// The campaign battle's jobs, each run from the start with taps as a player types them to the host.
public class BattleJobTests
{
	/// <summary>
	/// Prefix of the rewards panel's paths, joined with a chest or button name such as "chest 1" or
	/// "nextButton".
	/// </summary>
	const string Rewards = "Battle UI/Battle Menu/rewards/panel/";

	/// <summary>
	/// Static, so the static helpers and the lambdas given to WaitFor read the objects of the
	/// latest start.
	/// </summary>
	static Battle battle;
	static PlayerData player;
	static MissionRewards rewards;

	// A new game, and its first mission played.
	static void StartFirstMission(string folder = null)
	{
		// A test that passes its own folder can later start again on the same save and read back
		// what was stored.
		FreshGame.Start(folder ?? FreshGame.NewFolder());
		battle = FreshGame.Find<Battle>("Battle");
		player = FreshGame.Find<PlayerData>("PlayerData");
		rewards = battle.menu.rewards;
		PlayFirstMission();
	}

	// Main menu, battle, campaign, the first mission, its info, play.
	internal static void PlayFirstMission()
	{
		// Tap returns false where a tap does nothing, as the asserts on locked chests and buttons
		// below show, so each step here fails the test if that screen is not reached.
		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		Assert.True(Host.Tap("Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)"));
		Assert.True(Host.Tap("Mission Info/playButton"));
	}

	// Waits a second at a time, up to a limit, until the condition holds.
	internal static void WaitFor(Func<bool> condition, float seconds = 300)
	{
		// The condition is checked before each one-second wait. With seconds = 10 it is checked at
		// most 11 times across 10 waits. The final assert turns a timeout into a failure and calls
		// the condition once more, so a condition with side effects runs again.
		for (float waited = 0; !condition() && waited < seconds; waited++)
			Host.Wait(1);
		Assert.True(condition());
	}

	[Fact]
	public void StartingAMissionWalksThePartyOnAndSpawnsTheFirstWave()
	{
		StartFirstMission();
		// Five seconds cover the walk-on and the first wave's spawn.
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
		// Gold is read before the win so the award shows as a rise.
		IdleNumber gold = player.GetGold();
		Host.Wait(2);
		string hero = battle.party.active[0].heroData.id;
		WaitFor(() => rewards.showing);
		Assert.True(player.GetGold() > gold);
		Assert.True(player.GetHeroSP(hero) > (IdleNumber)0f);
		Assert.True(Host.Tap(Rewards + "chest 1"));
		// Opening chest 1 marks it opened, and chest 2 then ignores a tap.
		Assert.True(rewards.ChestsStatus()[0].opened);
		Assert.False(Host.Tap(Rewards + "chest 2"));

		Assert.True(Host.Tap(Rewards + "nextButton"));
		// Next records mission 1 as the highest completed one in campaign mode before mission 2
		// starts.
		Assert.Equal(1, player.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign));
		Host.Wait(5);
		Assert.True(battle.InProgress);
		Assert.Equal(2, (int)battle.Mission.number);
	}

	[Fact]
	public void TheBossTooStrongForTheNewPartyEndsInDefeatWithoutChests()
	{
		StartFirstMission();
		// Missions 1 and 2 are won and passed with Next. Mission 3's boss beats the party, so its
		// rewards panel has no chest or Next, only Exit, and the highest completed mission stays
		// 2.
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

	// A transition moves the scenery half a tile, so the tiles swap at every second one: not at the walk-on.
	[Fact]
	public void TheSceneSwapsItsTilesOnEverySecondTransition()
	{
		StartFirstMission();
		SceneManager scene = battle.scene;
		// The tiles are captured before the walk-on: that transition leaves the same tiles, and
		// the next one swaps them.
		var tiles = scene.currentGroundTiles;
		WaitFor(() => battle.InProgress && !scene.transitioning);
		Assert.Same(tiles, scene.currentGroundTiles);
		WaitFor(() => scene.transitioning);
		WaitFor(() => !scene.transitioning);
		Assert.NotSame(tiles, scene.currentGroundTiles);
	}

	/// <summary>
	/// Joins the names from the root down with "/", which is the form Tap takes, so a button found
	/// through the battle objects can be tapped.
	/// </summary>
	static string PathOf(Component c)
	{
		return c.transform.parent == null ? c.name : PathOf(c.transform.parent) + "/" + c.name;
	}

	/// <summary>
	/// Sums the current defenders' hitpoints, so a skill's hit shows as a drop.
	/// </summary>
	static IdleNumber EnemiesHealth()
	{
		IdleNumber sum = 0f;
		foreach (BattleCharacter enemy in battle.CurrentEngagement.defenders)
			sum = sum + (IdleNumber)enemy.hitpoints;
		return sum;
	}

	[Fact]
	public void TappingASkillFiresItAndUpgradingItWithSPRaisesItsLevelAndCostAndIsSaved()
	{
		string folder = FreshGame.NewFolder();
		StartFirstMission(folder);
		WaitFor(() => battle.InProgress);
		UISkill bar = battle.party.skills.currentSkills.list[0];
		BattleSkill skill = bar.battleSkill;
		// A margin of 0.3 seconds at both ends keeps the skill's timer away from 0 and from
		// timeSeconds at the tap, and live defenders are needed so that damage can show.
		WaitFor(() => skill.currentTime > 0.3f && skill.currentTime < skill.timeSeconds - 0.3f && battle.CurrentEngagement.defenders.Count > 0);
		float before = skill.currentTime;
		IdleNumber health = EnemiesHealth();
		Assert.True(Host.Tap(PathOf(bar.activeButton)));
		Assert.True(skill.currentTime > before);
		Assert.True(EnemiesHealth() < health);

		string hero = battle.party.active[0].heroData.id;
		// The cost is read before the upgrade, to compare it with the SP spent and the next cost.
		IdleNumber cost = skill.UpgradeCost(false);
		WaitFor(() => player.GetHeroSP(hero) >= cost);
		IdleNumber sp = player.GetHeroSP(hero);
		int heroLevel = player.HeroLevel(hero);
		Assert.True(Host.Tap(PathOf(bar.upgradeButton)));
		Assert.Equal(2, skill.Level());
		Assert.True(skill.UpgradeCost(false) > cost);
		// The upgrade takes exactly its cost from the hero's SP and raises the hero's level by
		// one.
		Assert.Equal(sp - cost, player.GetHeroSP(hero));
		Assert.Equal(heroLevel + 1, player.HeroLevel(hero));

		// Saves wait while the battle runs; its end saves.
		WaitFor(() => rewards.showing);
		// Starting again on the same folder loads the save made at the battle's end, where the
		// skill's level is still 2.
		FreshGame.Start(folder);
		Assert.Equal(2, FreshGame.Find<PlayerData>("PlayerData").SkillLevel(hero, skill.template.id, 0));
	}

	[Fact]
	public void TappingTheSecondHeroShowsItsSkills()
	{
		StartFirstMission();
		WaitFor(() => battle.InProgress);
		UICharacter second = battle.party.active[1];
		// Until the tap, the skill bar shows another character's skills.
		Assert.NotSame(second, battle.party.skills.currentSkills.character);
		Assert.True(Host.Tap("Battle UI/Party/Character 2/button"));
		Assert.Same(second, battle.party.skills.currentSkills.character);
		Assert.Same(second.GetSkills()[0], battle.party.skills.currentSkills.list[0].battleSkill);
	}

	[Fact]
	public void AHealthPotionHealsThePartyAndUsesOnePotion()
	{
		StartFirstMission();
		// Waits until some hero is hurt, so the heal can be seen.
		WaitFor(() => battle.InProgress && battle.party.active.Exists(h => (IdleNumber)h.battleHero.battleCharacter.hitpoints < (IdleNumber)h.battleHero.battleCharacter.maxHitpoints));
		int potions = Potions();
		Assert.True(Host.Tap("Battle UI/Party/potions/button"));
		Assert.All(battle.party.active, h => Assert.Equal((IdleNumber)h.battleHero.battleCharacter.maxHitpoints, (IdleNumber)h.battleHero.battleCharacter.hitpoints));
		Assert.Equal(potions - 1, Potions());
	}

	// The stack the first battle made is the one a battle started again from the menu shows and uses.
	[Fact]
	public void ABattleStartedAgainFromTheMenuUsesThePotionsLeftFromTheFirst()
	{
		StartFirstMission();
		Host.Wait(5);
		// One potion is used, then the mission is aborted to Mission Info, whose Play starts it
		// again. The stack of 3 leaves 2 here and 1 after the next use.
		Assert.True(Host.Tap("Battle UI/Party/potions/button"));
		Assert.True(Host.Tap("Battle UI/menuButton"));
		Assert.True(Host.Tap("Battle UI/Battle Menu/menuPanel/abortMissionButton"));
		Assert.True(Host.Tap("Mission Info/playButton"));
		Host.Wait(5);
		Assert.Equal(2, Potions());
		Assert.True(Host.Tap("Battle UI/Party/potions/button"));
		Assert.Equal(1, Potions());
	}

	// The first battle of a session has the heroes' full max HP, the same as after a Repeat recomputes it.
	[Fact]
	public void AHerosMaxHPAtTheFirstBattleIsTheSameAfterRepeat()
	{
		StartFirstMission();
		WaitFor(() => battle.InProgress);
		// The same BattleCharacter object is read again after Repeat.
		BattleCharacter hero = battle.party.active[0].battleHero.battleCharacter;
		IdleNumber maxHP = hero.maxHitpoints;
		WaitFor(() => rewards.showing);
		Assert.True(Host.Tap(Rewards + "repeatButton"));
		Assert.Equal(maxHP, (IdleNumber)hero.maxHitpoints);
	}

	static int Potions()
	{
		// Reads the quantity of the first unused Potion_Health stub in the offline save data. A
		// stub must exist, because Find gives null when none matches.
		return PlayerData.GetUnusedItemStubs(player.GetSaveData(PlayerData.DataMode.Offline)).Find(s => s.itemDataId == "Potion_Health").quantity;
	}

	// A player's fight: a fallen hero drinks a potion, SP goes into each hero's first skill, a tutorial is tapped away.
	static int turn;
	/// <summary>
	/// The taps are not asserted, because a button may be missing or may refuse at that moment.
	/// turn++ % 2 + 1 alternates Character 1 and Character 2.
	/// </summary>
	static bool Fight()
	{
		if (battle.party.active.Exists(h => h.dead))
			Host.Tap("Battle UI/Party/potions/button");
		Host.Tap("Battle UI/Party/Character " + (turn++ % 2 + 1) + "/button");
		Host.Tap(PathOf(battle.party.skills.currentSkills.list[0].upgradeButton));
		Host.Tap("TutorialManager/tutorialCanvas/content/screenButton");
		return false;
	}

	// The first campaign won: the second campaign's first mission drops the first chest the player sees.
	[Fact]
	public void TheChestDroppedOnAWaveOpensOnATapAndGivesItsItem()
	{
		StartFirstMission();
		for (int mission = 1; mission <= 3; mission++)
		{
			// The || stops at a shown rewards panel, so Fight runs only while the mission goes on.
			WaitFor(() => rewards.showing || Fight());
			Assert.True(Host.Tap(Rewards + (mission < 3 ? "nextButton" : "exitButton")));
		}
		// Before the tutorial's third mission a won mission leads to the menu; the map moves on to the next campaign.
		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		// Five seconds let the map move on to the next campaign, where the tapped slot lies.
		Host.Wait(5);
		Assert.True(Host.Tap("Campaign Screen/viewport/nextMap/slotsContainer/nextMap_Slot0/prefabNext(Clone)"));
		Assert.True(Host.Tap("Mission Info/playButton"));
		Host.Wait(1);
		// Overall number 4 follows the first campaign's three missions.
		Assert.Equal(4, (int)battle.Mission.overallNumber);
		// Each poll fights and then taps the chest button. It ends once a tap hits and the quick
		// panel is up, with a 200-second limit.
		WaitFor(() => Fight() || Host.Tap("Battle UI/chestButtonContainer/chestTestButton") && rewards.quickPanel.activeSelf, 200);
		Assert.NotEmpty(rewards.quickName.text);
		// The quick panel stops the battle, and its button starts it again.
		Assert.False(battle.InProgress);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/quickPanel/quickButton"));
		Assert.True(battle.InProgress);
	}

	[Fact]
	public void TheBattleMenuTogglesSkillsSoundAndMusicReturnsAndAborts()
	{
		const string Menu = "Battle UI/Battle Menu/menuPanel/";
		StartFirstMission();
		WaitFor(() => battle.InProgress);
		AudioManager audio = FreshGame.Find<AudioManager>("AudioManager");
		Assert.True(Host.Tap("Battle UI/menuButton"));
		Assert.True(battle.menu.ShowingMenu());
		// Without the offline upgrade bought, the exit button refuses.
		Assert.False(Host.Tap(Menu + "exitMissionButton"));
		Assert.True(Host.Tap(Menu + "hideSkillsToggle"));
		// Hiding skills sets the skill bar's CanvasGroup alpha to 0.
		Assert.Equal(0f, battle.party.skills.GetComponent<CanvasGroup>().alpha);
		Assert.True(Host.Tap(Menu + "soundToggle"));
		Assert.True(audio.MutedUI());
		Assert.True(Host.Tap(Menu + "musicToggle"));
		Assert.True(audio.MutedMusic());
		Assert.True(Host.Tap(Menu + "returnButton"));
		Assert.False(battle.menu.ShowingMenu());
		Assert.True(battle.InProgress);

		Assert.True(Host.Tap("Battle UI/menuButton"));
		Assert.True(Host.Tap(Menu + "abortMissionButton"));
		Assert.False(battle.InProgress);
		Assert.True(GameObject.Find("Mission Info").activeInHierarchy);
	}

	// The offline upgrade is taken first: then a mission can be left (suspended) from the menu and resumed.
	[Fact]
	public void ASuspendedBattleResumedAfterTimeAwayShowsItsLootClaimsTheFreeShareAndAnUnaffordableShareOpensTheShop()
	{
		const string Returned = "Battle UI/Battle Menu/returned/";
		FreshGame.Start(FreshGame.NewFolder());
		battle = FreshGame.Find<Battle>("Battle");
		player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/offline"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/campaignButton"));
		Assert.True(Host.Tap("Campaign Screen/viewport/currentMap/slotsContainer/currentMap_Slot0/prefabNext(Clone)"));
		Assert.True(Host.Tap("Mission Info/playButton"));
		WaitFor(() => battle.InProgress);
		Assert.True(Host.Tap("Battle UI/menuButton"));
		Assert.True(Host.Tap("Battle UI/Battle Menu/menuPanel/exitMissionButton"));
		Assert.True(GameObject.Find("Mission Info").activeInHierarchy);
		// Exiting leaves a valid battle snapshot, from which the return is worked out.
		Assert.True(FreshGame.Find<TimeManager>("TimeManager").GetBattleSnapshot().valid);

		// Ten minutes away.
		Host.Wait(600);
		Assert.True(Host.Tap("Mission Info/playButton"));
		WaitFor(() => battle.menu.returned.showing, 10);
		TimeManager.EncounterDiffs diffs = FreshGame.Find<TimeManager>("TimeManager").DiffData();
		Assert.True(diffs.enemiesKilled > 0);
		// Gold awarded is the shaved gold per enemy times the enemies killed.
		Assert.Equal(battle.Mission.goldPerEnemy.Shave() * diffs.enemiesKilled, diffs.goldAwarded);

		IdleNumber gold = player.GetGold();
		Assert.True(Host.Tap(Returned + "lootPanel/continueButtonContainer/continueButton"));
		Host.Wait(2);
		// Continue pays a third of the gold awarded. The free claim then refuses, and the VIP
		// share, short of gems, opens the shop.
		Assert.Equal(gold + diffs.goldAwarded / 3, player.GetGold());
		Assert.False(Host.Tap(Returned + "spGoldPanel/free/claimButton"));
		Assert.True(Host.Tap(Returned + "spGoldPanel/vip/claimButton"));
		Assert.True(GameObject.Find("Shop Screen").activeInHierarchy);
	}

	// A second time away is folded from its own loop of the mission, so the bag, part filled the first time, fills and the rest is held back.
	[Fact]
	public void ASecondTimeAwayFillsTheBagAndHoldsTheRestBack()
	{
		const string Returned = "Battle UI/Battle Menu/returned/";
		FreshGame.Start(FreshGame.NewFolder());
		battle = FreshGame.Find<Battle>("Battle");
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/offline"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		// Pass 0 leaves once. Pass 1 first clears the returned panel and the daily login, which
		// may not show, so that tap is not asserted, and then leaves again.
		for (int away = 0; away < 2; away++)
		{
			if (away == 1)
			{
				Assert.True(Host.Tap(Returned + "lootPanel/continueButtonContainer/continueButton"));
				Host.Wait(2f);
				Assert.True(Host.Tap(Returned + "spGoldPanel/exitClaimsButton"));
				Host.Tap("Daily Login/closeButton");
			}
			PlayFirstMission();
			WaitFor(() => battle.InProgress);
			Assert.True(Host.Tap("Battle UI/menuButton"));
			Assert.True(Host.Tap("Battle UI/Battle Menu/menuPanel/exitMissionButton"));
			Host.Wait(600);
			Assert.True(Host.Tap("Mission Info/playButton"));
			WaitFor(() => battle.menu.returned.showing, 10);
			// Held-back kills are zero on the first time away and above zero on the second.
			Assert.Equal(away == 1, FreshGame.Find<TimeManager>("TimeManager").HaltedData().enemiesKilled > 0);
		}
	}
}
