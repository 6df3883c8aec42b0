using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The online jobs, each run from the start with taps and typing as a player gives them to the host;
// two players are two data folders beside one server store.
public class OnlineJobTests
{
	const string Panel = "Authentication/authenticationPanel/", Login = "Authentication/loginPanel/", Name = "Authentication/usernamePanel/";

	static void Type(string path, string text)
	{
		Assert.True(Host.Type(path + " " + text));
	}

	static void OpenSignIn()
	{
		Host.Tap("Daily Login/closeButton");
		Assert.True(Host.Tap("Main Menu/settingsButton"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/authContainer/authButton"));
		Host.Wait(1f);
	}

	// A new email account (or the folder's Facebook user) from the sign-in panel, named through the
	// username entry; a minute later (the uploads' spacing) the daily reward is claimed and saved.
	internal static void SignUp(string folder, string name, bool facebook = false)
	{
		FreshGame.Start(folder);
		OpenSignIn();
		if (!facebook)
		{
			Type(Panel + "emailInput", name + "@b.c");
			Type(Panel + "passwordInput", "secret");
		}
		Assert.True(Host.Tap(Panel + (facebook ? "facebookButton" : "emailButton")));
		Host.Wait(2f);
		Type(Name + "usernameInput", name);
		Assert.True(Host.Tap(Name + "goButton"));
		Host.Wait(60f);
		Assert.True(Host.Tap("Top Bar/dailyButton"));
		Assert.True(Host.Tap("Daily Login/Day(Clone)"));
		Host.Wait(2f);
		Assert.True(Host.Tap("Top Bar/backButton"));
		Host.Wait(1f);
	}

	// A third hero (and any more), as the heroes' jobs give them; the Online upgrade, open at three heroes, from the upgrades screen.
	internal static void ThirdHeroAndOnline(params string[] heroes)
	{
		HeroesManager heroesManager = FreshGame.Find<HeroesManager>("HeroesManager");
		foreach (string hero in heroes)
			heroesManager.UnlockAndSetHero(heroesManager.HeroFromId(hero));
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Upgrades/list/container/online"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Host.Wait(1f);
	}

	// A named player in the season with their three heroes and any more given, from the menu's season button.
	// The first three chosen fight: the ones given, then the starting heroes.
	internal static void EnterSeason(string folder, string name, params string[] extraHeroes)
	{
		SignUp(folder, name);
		JoinSeason(extraHeroes);
	}

	static void JoinSeason(params string[] extraHeroes)
	{
		string[] unlocked = extraHeroes.Prepend("C004_GoblinWarrior_Twitch").ToArray();
		ThirdHeroAndOnline(unlocked);
		Assert.True(Host.Tap("Main Menu/menuButtons/seasonButton"));
		Host.Wait(1f);
		foreach (string hero in extraHeroes.Concat(new[] { "C024_KnightErrant_SirKnight", "C027_Sorcerer_Mystikai", "C004_GoblinWarrior_Twitch" }))
			Assert.True(Host.Tap("Online Setup/heroesContainer/" + hero));
		Assert.True(Host.Tap("Online Setup/startButton"));
		Host.Wait(2f);
		PastTheTutorial();
	}

	// The season's save starts the tutorial afresh; the player is past it, as FreshGame leaves them offline.
	static void PastTheTutorial()
	{
		foreach (string flag in new[] { "TutorialAccept", "FirstCombat", "Mission1", "Mission3", "SeenChest" })
			FreshGame.Find<PlayerData>("PlayerData").SetTutorialFlag(flag, true);
		FreshGame.Find<TutorialManager>("TutorialManager").EndPrematurely();
	}

	// From the menu to the challenges screen.
	internal static void OpenChallenges()
	{
		Assert.True(Host.Tap("Main Menu/menuButtons/battleButton"));
		Assert.True(Host.Tap("Main Menu/battleButtons/arenaContainer/arenaButton"));
		Host.Wait(3f);
	}

	// Nina and Otto enter the season, Otto with two stronger heroes to fight, so that he wins; Otto attacks Nina and watches the replay.
	internal static string OttoAttacksNina()
	{
		string first = FreshGame.NewFolder();
		EnterSeason(first, "Nina");
		EnterSeason(Path.Combine(Path.GetDirectoryName(first), "second"), "Otto", "C001_Warrior_Brute", "N001_Santa");
		OpenChallenges();
		Attack();
		return first;
	}

	// The first opponent, the start, the replay watched and left.
	static void Attack()
	{
		Assert.True(Host.Tap("PvP Challenges/list/container/Opponent Nina"));
		Assert.True(Host.Tap("PvP Challenges/startButton"));
		Host.Wait(70f);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/panel/exitButton"));
		Host.Wait(1f);
	}

	[Fact]
	public void GuestAtStartThenEmailAccountThenLoginPanelRefusesAWrongPassword()
	{
		string first = FreshGame.NewFolder();
		FreshGame.Start(first);
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		Assert.True(online.Authenticated());
		Assert.False(online.HaveRealUser());
		string guest = online.GetOnlineProfileId();
		SignUp(first, "Nina");
		string account = FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId();
		Assert.NotEqual(guest, account);

		FreshGame.Start(Path.Combine(Path.GetDirectoryName(first), "second"));
		OpenSignIn();
		Assert.True(Host.Tap(Panel + "backButton"));
		Type(Login + "emailInput", "Nina@b.c");
		Type(Login + "passwordInput", "wrong");
		Assert.True(Host.Tap(Login + "loginButton"));
		Host.Wait(2f);
		Assert.Equal("Token does not match user", FreshGame.Find<TMPro.TextMeshProUGUI>(Login + "warning").text);
		Assert.True(Host.Tap(Login + "resetPasswordButton"));
		Host.Wait(1f);
		Assert.Contains("Nina@b.c", FreshGame.Find<TMPro.TextMeshProUGUI>(Login + "warning").text);
		Type(Login + "passwordInput", "secret");
		Assert.True(Host.Tap(Login + "loginButton"));
		Host.Wait(2f);
		Assert.Equal(account, FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId());
	}

	[Fact]
	public void FacebookSignInMakesARealUser()
	{
		FreshGame.Start(FreshGame.NewFolder());
		OpenSignIn();
		Assert.True(Host.Tap(Panel + "facebookButton"));
		Host.Wait(3f);
		Assert.True(FreshGame.Find<OnlineClient>("OnlineClient").HaveRealUser());
		Assert.Equal("facebook", PlayerData.GetAuthMethod());
		Assert.True(GameObject.Find(Name + "usernameInput").activeInHierarchy);
	}

	[Fact]
	public void UsernameEntryRefusesShortAndSpacedNamesAndStoresAValidOne()
	{
		string folder = FreshGame.NewFolder();
		FreshGame.Start(folder);
		OpenSignIn();
		Type(Panel + "emailInput", "Nina@b.c");
		Type(Panel + "passwordInput", "secret");
		Assert.True(Host.Tap(Panel + "emailButton"));
		Host.Wait(2f);
		Type(Name + "usernameInput", "Al");
		Assert.False(Host.Tap(Name + "goButton"));
		Type(Name + "usernameInput", "Al Bo");
		Assert.False(Host.Tap(Name + "goButton"));
		Type(Name + "usernameInput", "Nina");
		Assert.True(Host.Tap(Name + "goButton"));
		Host.Wait(2f);
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.Equal("Nina", PlayerData.GetPlayerName(player.GetSaveData(PlayerData.DataMode.Offline)));
		Assert.Equal("Nina", PlayerData.GetPlayerName(player.GetSaveData(PlayerData.DataMode.Online)));
		Assert.Contains("\"playerName\":\"Nina\"", File.ReadAllText(Path.Combine(Path.GetDirectoryName(folder), "braincloud-server.json")));
		// Opened again on the name its field still holds, the entry can go at once.
		FreshGame.Find<AuthenticationManager>("Authentication").usernamePanel.Show("Nina", null);
		Assert.True(Host.Tap(Name + "goButton"));
	}

	[Fact]
	public void SigningInOnASecondFolderOffersTheCloudSaveAndTakesIt()
	{
		string first = FreshGame.NewFolder();
		SignUp(first, "Nina");
		FreshGame.Start(Path.Combine(Path.GetDirectoryName(first), "second"));
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.Equal("0", player.GetGems().ToRoundedString());
		OpenSignIn();
		Assert.True(Host.Tap(Panel + "backButton"));
		Type(Login + "emailInput", "Nina@b.c");
		Type(Login + "passwordInput", "secret");
		Assert.True(Host.Tap(Login + "loginButton"));
		Host.Wait(2f);
		Assert.Contains("Nina", FreshGame.Find<TMPro.TextMeshProUGUI>("Authentication/saveConflictPanel/remoteText").text);
		Assert.True(Host.Tap("Authentication/saveConflictPanel/useRemoteButton"));
		Host.Wait(1f);
		Assert.Equal("10", player.GetGems().ToRoundedString());
		Assert.Equal("Nina", player.GetPlayerName());
	}

	[Fact]
	public void TheSeasonIsEnteredWithChosenHeroesAndLeftForOfflineData()
	{
		EnterSeason(FreshGame.NewFolder(), "Nina");
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(online.Online());
		Assert.Equal(3, player.GetOnlineHeroes().Count);
		Assert.Equal("0", player.GetGold().ToRoundedString());
		Assert.StartsWith("The season ends in", FreshGame.Find<MainMenu>("Main Menu").seasonButton.text.text);
		Assert.True(Host.Tap("Main Menu/menuButtons/nonSeasonButton"));
		Host.Wait(1f);
		Assert.True(online.Offline());
		Assert.Equal("100", player.GetGold().ToRoundedString());
	}

	[Fact]
	public void AnAttackOnASecondPlayerIsFoughtRecordedAndRefreshCostsGems()
	{
		OttoAttacksNina();
		PlayerData otto = FreshGame.Find<PlayerData>("PlayerData");
		Assert.Single(otto.GetLastBattles());
		Assert.Equal("1", FreshGame.Find<TMPro.TextMeshProUGUI>("PvP Challenges/battlesNumberText").text);
		Assert.Equal("10", otto.GetGems().ToRoundedString());
		Assert.True(Host.Tap("PvP Challenges/refreshButton"));
		Host.Wait(3f);
		Assert.Equal("5", otto.GetGems().ToRoundedString());
	}

	[Fact]
	public void TheDefenderSeesTheBattleInTheHistoryAndTappingItClearsIt()
	{
		string nina = OttoAttacksNina();
		FreshGame.Start(nina);
		Assert.True(Host.Tap("Main Menu/menuButtons/seasonButton"));
		Host.Wait(2f);
		PastTheTutorial();
		OpenChallenges();
		Assert.True(Host.Tap("PvP Challenges/defendButton"));
		Host.Wait(3f);
		TMPro.TextMeshProUGUI row = FreshGame.Find<TMPro.TextMeshProUGUI>("PvP Challenges/list/container/Opponent /playerNameText");
		Assert.StartsWith("(Defend - Lost) Otto", row.text);
		Assert.True(Host.Tap("PvP Challenges/list/container/Opponent "));
		Host.Wait(3f);
		Assert.Null(GameObject.Find("PvP Challenges/list/container/Opponent "));
	}

	// Nina leaves the history for the attack list before it has loaded: the list shows no history.
	[Fact]
	public void LeavingTheHistoryAtOnceForTheAttackListLoadsNoHistoryIntoIt()
	{
		FreshGame.Start(OttoAttacksNina());
		Assert.True(Host.Tap("Main Menu/menuButtons/seasonButton"));
		Host.Wait(2f);
		PastTheTutorial();
		OpenChallenges();
		Assert.True(Host.Tap("PvP Challenges/defendButton"));
		Assert.True(Host.Tap("PvP Challenges/attackButton"));
		Host.Wait(3f);
		Assert.Null(GameObject.Find("PvP Challenges/list/container/Opponent "));
	}

	[Fact]
	public void ThePvpBoardRanksTheWinnerAndShowsTheRewardTiers()
	{
		OttoAttacksNina();
		Assert.True(Host.Tap("Top Bar/backButton"));
		Host.Wait(1f);
		Assert.True(Host.Tap("Main Menu/menuButtons/leaderboardsButton"));
		Host.Wait(3f);
		Assert.Equal("1", FreshGame.Find<TMPro.TextMeshProUGUI>("Leaderboard/currentRankText").text);
		Assert.Contains(FreshGame.Find<Transform>("Leaderboard/listScroller").GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.name == "nameText" && text.text == "Otto");
		Assert.True(Host.Tap("Leaderboard/showRewardsButton"));
		Host.Wait(1f);
		Assert.True(GameObject.Find("Leaderboard/Season Rewards Overlay(Clone)").activeInHierarchy);
	}

	// On a board longer than a page, the tiers are cut from the whole board: second of 301 is in the top 1%.
	[Fact]
	public void OnABoardLongerThanAPageTheRewardTierCountsTheWholeBoard()
	{
		string store = Path.Combine(Path.GetDirectoryName(OttoAttacksNina()), "braincloud-server.json");
		JsonObject root = JsonNode.Parse(File.ReadAllText(store)).AsObject();
		JsonObject board = root["leaderboards"][FreshGame.Find<Matchmaking>("Matchmaking").leaderboard.LeaderboardId(Leaderboard.LeaderboardType.Arena)].AsObject();
		long otto = (long)board[FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId()]["score"];
		for (int i = 0; i < 299; i++)
			board["rival" + i] = new JsonObject { ["playerId"] = "rival" + i, ["score"] = i == 0 ? otto + 1 : -1, ["createdAt"] = 0 };
		File.WriteAllText(store, root.ToJsonString());
		Assert.True(Host.Tap("Top Bar/backButton"));
		Host.Wait(1f);
		Assert.True(Host.Tap("Main Menu/menuButtons/leaderboardsButton"));
		Host.Wait(3f);
		Assert.Equal("2", FreshGame.Find<TMPro.TextMeshProUGUI>("Leaderboard/currentRankText").text);
		Assert.Equal("Tier 1", FreshGame.Find<TMPro.TextMeshProUGUI>("Leaderboard/currentRewardText").text);
	}

	// Nina wins the first mission after Otto, who signed up by email and links Facebook from the
	// board: on the board of his Facebook friends she is first and he is second, and at the next
	// start he is still Otto.
	[Fact]
	public void AnEmailPlayerLinksFacebookFromTheBoardWhoseFriendsBoardHoldsTheOtherFacebookPlayerAndRanksHim()
	{
		string first = FreshGame.NewFolder(), otto = Path.Combine(Path.GetDirectoryName(first), "second");
		SignUp(first, "Nina", true);
		JoinSeason();
		WinTheFirstMission();
		SignUp(otto, "Otto");
		JoinSeason();
		WinTheFirstMission();
		OpenPveBoard();
		Assert.True(Host.Tap("Leaderboard/showFriendsButton"));
		Assert.True(Host.Tap(Panel + "facebookButton"));
		Host.Wait(3f);
		Assert.True(FreshGame.Find<Leaderboard>("Leaderboard").UsingSocial());
		Assert.Equal("2", FreshGame.Find<TMPro.TextMeshProUGUI>("Leaderboard/currentRankText").text);
		Assert.Contains(FreshGame.Find<Transform>("Leaderboard/listScroller").GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.name == "nameText" && text.text == "Nina");
		string account = FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId();
		FreshGame.Start(otto);
		Host.Wait(2f);
		Assert.Equal(account, FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId());
	}

	// From the menu to the season's PvE board.
	static void OpenPveBoard()
	{
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(Host.Tap("Main Menu/menuButtons/leaderboardsButton"));
		Host.Wait(3f);
		Assert.True(Host.Tap("Leaderboard/pveTab"));
		Host.Wait(3f);
	}

	static void WinTheFirstMission()
	{
		BattleJobTests.PlayFirstMission();
		Host.Wait(120f);
		Assert.True(Host.Tap("Battle UI/Battle Menu/rewards/panel/exitButton"));
		Host.Wait(1f);
	}

	// Otto, first on the board after his win, comes back to Nina (unranked, the rank below his) and
	// is offered less than an equal rank's gain.
	[Fact]
	public void BeatingALowerRankedOpponentGainsLessThanAnEqualRank()
	{
		FreshGame.Start(Path.Combine(Path.GetDirectoryName(OttoAttacksNina()), "second"));
		Assert.True(Host.Tap("Main Menu/menuButtons/seasonButton"));
		Host.Wait(2f);
		PastTheTutorial();
		OpenChallenges();
		Assert.EndsWith("(+<sprite=0>9)", FreshGame.Find<TMPro.TextMeshProUGUI>("PvP Challenges/list/container/Opponent Nina/playerRankText").text);
	}

	// Nina wins the season's first campaign mission: it is her score on the season's PvE board.
	[Fact]
	public void ACampaignMissionWonInTheSeasonRanksThePlayerOnThePveBoard()
	{
		EnterSeason(FreshGame.NewFolder(), "Nina");
		WinTheFirstMission();
		OpenPveBoard();
		Assert.Equal("1", FreshGame.Find<TMPro.TextMeshProUGUI>("Leaderboard/currentRankText").text);
		Assert.Contains(FreshGame.Find<Transform>("Leaderboard/listScroller").GetComponentsInChildren<TMPro.TextMeshProUGUI>(), text => text.name == "nameText" && text.text == "Nina");
	}

	[Fact]
	public void AnExpiredSessionSignsInAgain()
	{
		SignUp(FreshGame.NewFolder(), "Nina");
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		string profile = online.GetOnlineProfileId();
		Host.Wait(BrainCloud.BrainCloudClient.SessionTimeoutSeconds + 60f);
		Assert.True(Host.Tap("Main Menu/menuButtons/leaderboardsButton"));
		Host.Wait(3f);
		Assert.False(FreshGame.Find<AuthenticationManager>("Authentication").progressPopup.gameObject.activeSelf);
		Assert.Equal(profile, online.GetOnlineProfileId());
		Assert.True(online.Authenticated());
	}

	[Fact]
	public void AHeroUnlockIsNewsThatAnotherPlayerReads()
	{
		string first = FreshGame.NewFolder();
		SignUp(first, "Nina");
		HeroesManager heroes = FreshGame.Find<HeroesManager>("HeroesManager");
		heroes.UnlockAndSetHero(heroes.HeroFromId("C001_Warrior_Brute"));
		Host.Wait(1f);
		SignUp(Path.Combine(Path.GetDirectoryName(first), "second"), "Otto");
		Host.Wait(1f);
		Assert.Equal("Nina unlocked Brute!", FreshGame.Find<TMPro.TextMeshProUGUI>("Main Menu/tickerText").text);
	}

	[Fact]
	public void PastTheDailyBattlesAResetForGemsStartsTheNext()
	{
		OttoAttacksNina();
		for (int i = 1; i < DataManager.IntConstants["C_FreePVPBattlesPerDay"]; i++)
			Attack();
		PlayerData otto = FreshGame.Find<PlayerData>("PlayerData");
		otto.AddGems(DataManager.IntConstants["G_PVPReset"]);
		Assert.True(Host.Tap("PvP Challenges/list/container/Opponent Nina"));
		Assert.True(Host.Tap("PvP Challenges/startButton"));
		Assert.True(FreshGame.Find<PVPChallenges>("PvP Challenges").resetPanel.activeSelf);
		Assert.True(Host.Tap("PvP Challenges/resetConfirmButton"));
		Assert.Equal("10", otto.GetGems().ToRoundedString());
		Host.Wait(5f);
		Assert.Single(otto.GetLastBattles());
	}

	// Otto won his battle: at the season's end the first arena tier's rewards are his, and the gold he
	// earned in the season goes back to his offline save; the claim is made once.
	[Fact]
	public void AtTheSeasonsEndTheTierRewardsAreClaimedAndTheSeasonsProgressCarriedOffline()
	{
		string otto = Path.Combine(Path.GetDirectoryName(OttoAttacksNina()), "second");
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		player.AddGold(500, true);
		Host.Wait((float)(online.CurrentSeason().end - UnbiasedTime.Instance.Now()).TotalSeconds + 86400f);
		Assert.True(Host.Tap("Top Bar/backButton"));
		Host.Wait(3f);
		Assert.StartsWith("PvP Tier 1\n", FreshGame.Find<TMPro.TextMeshProUGUI>("Season Rewards/rewardsText").text);
		Assert.True(Host.Tap("Season Rewards/claimButton"));
		Host.Wait(1f);
		Assert.True(online.Offline());
		Assert.Equal("600", player.GetGold().ToRoundedString());
		Assert.Equal("210", player.GetGems().ToRoundedString());
		FreshGame.Start(otto);
		Assert.True(Host.Tap("Main Menu/menuButtons/seasonButton"));
		Host.Wait(2f);
		Assert.Null(GameObject.Find("Season Rewards"));
		Assert.Equal("210", FreshGame.Find<PlayerData>("PlayerData").GetGems().ToRoundedString());
	}
}
