/*
 * Runs the front end's screens from a fresh game on its own folder, driving them with host taps
 * and reading results back from components and scene objects. Most tests start through
 * StartAndClaim, because a new player's daily login calendar must be claimed and closed before the
 * menu can be used. Tests that restart on the same folder check what the save carries over, such
 * as the profile, currencies, heroes and language.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The front end's jobs, each run from the start with taps as a player types them to the host.
public class FrontendJobTests
{
	[Fact]
	public void NewPlayerBootsToTheMenuAndASecondStartFindsThemAgain()
	{
		string folder = FreshGame.NewFolder();
		StartAndClaim(folder);
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		OnlineClient online = FreshGame.Find<OnlineClient>("OnlineClient");
		Assert.True(GameObject.Find("Main Menu").activeInHierarchy);
		Assert.True(online.Authenticated());
		string profile = online.GetOnlineProfileId();
		// Currencies are captured as rounded strings before the restart, because a new PlayerData
		// is read after it.
		string gold = player.GetGold().ToRoundedString(), gems = player.GetGems().ToRoundedString();
		List<string> heroes = PlayerData.GetHeroIds(player.GetSaveData());
		int items = player.GetUnusedItemStubs().Count;
		// A new player who has claimed the first login day holds 10 gems.
		Assert.Equal("10", gems);

		// Starting again on the same folder rebuilds the scene, so player is looked up anew and
		// must match the values captured above.
		FreshGame.Start(folder);
		player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(GameObject.Find("Main Menu").activeInHierarchy);
		Assert.Equal(profile, FreshGame.Find<OnlineClient>("OnlineClient").GetOnlineProfileId());
		Assert.Equal(gold, player.GetGold().ToRoundedString());
		Assert.Equal(gems, player.GetGems().ToRoundedString());
		Assert.Equal(heroes, PlayerData.GetHeroIds(player.GetSaveData()));
		Assert.Equal(items, player.GetUnusedItemStubs().Count);
	}

	// A new player first claims the day's login reward; the calendar comes back until they do.
	static FrontendNavigation StartAndClaim(string folder)
	{
		FrontendNavigation frontend = FreshGame.Start(folder);
		Assert.True(Host.Tap("Daily Login/Day(Clone)#1"));
		Assert.True(Host.Tap("Daily Login/closeButton"));
		return frontend;
	}

	[Fact]
	public void AMenuButtonOpensItsScreenWithItsMusicAndBackReturns()
	{
		FrontendNavigation frontend = StartAndClaim(FreshGame.NewFolder());
		FrontendScreen menu = frontend.ScreenWithTag("mainmenu");
		FrontendScreen upgrades = frontend.ScreenWithTag("upgrades");

		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(upgrades.gameObject.activeSelf);
		Assert.False(menu.gameObject.activeSelf);
		// Each screen carries its own music source, which plays while that screen is active.
		Assert.True(upgrades.music.isPlaying);

		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(menu.gameObject.activeSelf);
		Assert.False(upgrades.gameObject.activeSelf);
		Assert.True(menu.music.isPlaying);
		// On the main menu the back button is hidden, so Find returns null for it.
		Assert.Null(GameObject.Find("Top Bar/backButton"));
	}

	// A screen that leaves the stack when hidden, shown again while on top, keeps the screen beneath it for back;
	// a button whose Button is set in the scene, as the editor sets it, opens its screen too.
	[Fact]
	public void AScreenShownAgainOnTopStillGoesBackAndASceneWiredButtonNavigates()
	{
		FrontendNavigation frontend = StartAndClaim(FreshGame.NewFolder());
		FrontendScreen upgrades = frontend.ScreenWithTag("upgrades"), shop = frontend.ScreenWithTag("shop");
		// Set here so that the shop leaves the stack whenever it is hidden.
		shop.removeFromStack = true;
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Top Bar/shopButton"));
		// The second tap shows the shop again while it is already on top, and back must still
		// return to upgrades.
		Assert.True(Host.Tap("Top Bar/shopButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(upgrades.gameObject.activeSelf);

		GameObject go = new GameObject("wiredButton");
		// The object stays inactive while its components are set, so FrontendButton first runs
		// with button and toScreen already assigned, as it would on an object loaded from the
		// scene.
		go.SetActive(false);
		FrontendButton button = go.AddComponent<FrontendButton>();
		button.button = go.AddComponent<Button>();
		button.toScreen = shop;
		go.SetActive(true);
		// Invoking onClick the way a click would reaches the shop screen.
		button.button.onClick.Invoke();
		Assert.True(shop.gameObject.activeSelf);
	}

	[Fact]
	public void SettingsMuteAndUnmuteSwitchNotationAndOpenTheIntro()
	{
		StartAndClaim(FreshGame.NewFolder());
		AudioManager audio = FreshGame.Find<AudioManager>("AudioManager");
		// 1.5 at range 3 is 1.5 billion, shown as 1.5B in the default notation and as 1.5e9 in
		// scientific notation.
		FreshGame.Find<PlayerData>("PlayerData").AddGold(new IdleNumber(1.5, 3));
		TextMeshProUGUI gold = FreshGame.Find<TextMeshProUGUI>("Top Bar/goldText");
		Assert.Equal("1.5B", gold.text);

		Assert.True(Host.Tap("Main Menu/settingsButton"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/soundToggle"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/musicToggle"));
		// Sound muting is read from AudioManager and music muting from the menu music source
		// itself; a second tap on each switch unmutes it.
		Assert.True(audio.MutedUI());
		Assert.True(FreshGame.Find<AudioSource>("AudioManager/musicContainer/Menu Music").mute);
		Assert.True(Host.Tap("Main Menu/settingsPanel/soundToggle"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/musicToggle"));
		Assert.False(audio.MutedUI());
		Assert.False(audio.MutedMusic());

		Assert.True(Host.Tap("Main Menu/settingsPanel/scientificToggle"));
		Assert.Equal("1.5e9", gold.text);
		Assert.True(Host.Tap("Main Menu/settingsPanel/scientificToggle"));
		Assert.Equal("1.5B", gold.text);

		Assert.True(Host.Tap("Main Menu/settingsPanel/creditsButton"));
		// Credits reuse the intro screen with a credits heading, and continue returns to the menu.
		Assert.Equal("Credits", FreshGame.Find<TextMeshProUGUI>("Intro/headingText").text);
		Assert.True(Host.Tap("Intro/continueButton"));
		Assert.True(GameObject.Find("Main Menu").activeSelf);
	}

	[Fact]
	public void AChosenLanguageShowsAtTheNextStart()
	{
		string folder = FreshGame.NewFolder();
		StartAndClaim(folder);
		Assert.True(Host.Tap("Main Menu/settingsButton"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/languageButton"));
		// The second entry in the language list is French.
		Assert.Equal("Français", FreshGame.Find<TextMeshProUGUI>("Language Selector/list/Language(Clone)#2/nameText").text);
		Assert.True(Host.Tap("Language Selector/list/Language(Clone)#2/button"));
		Assert.True(Host.Tap("Language Selector/closeButton"));
		// The menu text stays English until the next start, which reads the saved language
		// preference.
		Assert.Equal("Season", FreshGame.Find<TextMeshProUGUI>("Main Menu/menuButtons/seasonButton/text").text);

		FreshGame.Start(folder);
		Assert.Equal("fr", PlayerData.GetLanguagePreference());
		Assert.Equal("Saison", FreshGame.Find<TextMeshProUGUI>("Main Menu/menuButtons/seasonButton/text").text);
	}

	[Fact]
	public void TheShopListsItsOffersAndAnUnpaidPurchaseGrantsNothing()
	{
		StartAndClaim(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Top Bar/shopButton"));
		// Offer 2 is sold for real money and offer 4 for gems.
		Assert.Equal("$4.99", FreshGame.Find<Text>(Offers + "2/costText").text);
		Assert.Equal("50 Gems", FreshGame.Find<Text>("Shop Screen/list/container/Offer(Clone)#4/costText").text);

		// No purchase was approved, so the store fails it: nothing is granted, VIP stays off and
		// the buy panel remains.
		Assert.True(Host.Tap(Offers + "2/buyPanel/buyButton"));
		Assert.Equal("Purchase failed", FreshGame.Find<TextMeshProUGUI>("Shop Screen/messageText").text);
		Assert.False(player.IsShopItemPurchased("gold_booster"));
		Assert.False(player.FeatureAvailable(ShopManager.GoldBoosterFeatureId));
		Assert.False(ShopManager.IsVIP());
		Assert.True(Host.Find(Offers + "2/buyPanel").activeSelf);
	}

	[Fact]
	public void ALockedButtonShowsItsPadlockWhichOpensOnceUnlockedAndTheBadgesCount()
	{
		StartAndClaim(FreshGame.NewFolder());
		UpgradesManager upgrades = FreshGame.Find<UpgradesManager>("UpgradesManager");
		Button chests = FreshGame.Find<Button>("Main Menu/menuButtons/chestsButton");
		// Before the chests upgrade, the button is disabled behind a padlock and has no
		// notification object, while the unlocks badge shows the number of upgrades available.
		Assert.False(chests.interactable);
		Assert.True(Host.Find("Main Menu/menuButtons/chestsButton/padlockButton").activeSelf);
		Assert.Null(Host.Find("Main Menu/menuButtons/chestsButton/chestsNotification"));
		Assert.Equal(upgrades.NumberOfUpgradesAvailable().ToString(), FreshGame.Find<TextMeshProUGUI>("Main Menu/menuButtons/unlocksButton/unlocksNotification/unlocksBadge").text);
		// Tapping the padlock shows the locked message in the tutorial bubble, and after a second
		// the screen button closes it.
		Assert.True(Host.Tap("Main Menu/menuButtons/chestsButton/padlockButton"));
		Assert.Equal("This is locked. Open it in the Upgrades.", FreshGame.Find<TextMeshProUGUI>("TutorialManager/tutorialCanvas/content/bubbleDivinity/divinitySpeech").text);
		Host.Wait(1f);
		Assert.True(Host.Tap("TutorialManager/tutorialCanvas/content/screenButton"));
		Assert.False(FreshGame.Find<TutorialManager>("TutorialManager").Showing());

		upgrades.ActivateUpgrade(upgrades.UpgradeFromId("chests"));
		// Showing the menu again after the upgrade enables the button and adds a "!" badge, while
		// the padlock stays until the menu is shown once more.
		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.True(chests.interactable);
		Assert.True(Host.Find("Main Menu/menuButtons/chestsButton/padlockButton").activeSelf);
		Assert.Equal("!", FreshGame.Find<TextMeshProUGUI>("Main Menu/menuButtons/chestsButton/chestsNotification/chestsBadge").text);

		Assert.True(Host.Tap("Main Menu/menuButtons/unlocksButton"));
		Assert.True(Host.Tap("Top Bar/backButton"));
		Assert.Null(Host.Find("Main Menu/menuButtons/chestsButton/padlockButton"));
	}

	/// <summary>
	/// Prefix of each shop offer's path; the number appended to it selects the offer.
	/// </summary>
	const string Offers = "Shop Screen/list/container/Offer(Clone)#";

	[Fact]
	public void AGemOfferNeedsTheGemsAndASingleUseOneSellsOnce()
	{
		StartAndClaim(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Top Bar/shopButton"));
		// With 10 gems the 50-gem offer fails; after 90 more, the same buy leaves 50 gems and
		// unlocks the hero.
		Assert.True(Host.Tap(Offers + "4/buyPanel/buyButton"));
		Assert.Equal("Purchase failed", FreshGame.Find<TextMeshProUGUI>("Shop Screen/messageText").text);
		Assert.False(player.HeroUnlocked("C001_Warrior_Brute"));
		Assert.Equal("10", player.GetGems().ToRoundedString());

		player.AddGems(90);
		Assert.True(Host.Tap(Offers + "4/buyPanel/buyButton"));
		Assert.Equal("Purchase succeeded", FreshGame.Find<TextMeshProUGUI>("Shop Screen/messageText").text);
		Assert.True(player.HeroUnlocked("C001_Warrior_Brute"));
		Assert.Equal("50", player.GetGems().ToRoundedString());
		Assert.True(Host.Find(Offers + "4/purchasedPanel").activeSelf);
		// A bought single-use offer shows its purchased panel, and its buy button can no longer be
		// tapped.
		Assert.False(Host.Tap(Offers + "4/buyPanel/buyButton"));
	}

	[Fact]
	public void AnApprovedRealMoneyPurchaseGrantsItsGemsAndVIPForItsDays()
	{
		StartAndClaim(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Top Bar/shopButton"));
		// Approves the store's next purchase so that the real-money offer succeeds.
		UnityEngine.Purchasing.StoreController.ApproveNextPurchase();
		Assert.True(Host.Tap(Offers + "1/buyPanel/buyButton"));
		// Offer 1 raises 10 gems to 110 and grants VIP for about 30 days.
		Assert.Equal("110", player.GetGems().ToRoundedString());
		Assert.True(ShopManager.IsVIP());
		Assert.Equal(30, Math.Round(ShopManager.VIPTimeRemaining().TotalDays));

		// Tapped again with no new approval, the offer grants no more gems.
		Assert.True(Host.Tap(Offers + "1/buyPanel/buyButton"));
		Assert.Equal("110", player.GetGems().ToRoundedString());
	}

	[Fact]
	public void AnApprovedSaleOfferIsBoughtUnderItsSaleSkuAndGrantsItsContents()
	{
		StartAndClaim(FreshGame.NewFolder());
		PlayerData player = FreshGame.Find<PlayerData>("PlayerData");
		Assert.True(Host.Tap("Top Bar/shopButton"));
		UnityEngine.Purchasing.StoreController.ApproveNextPurchase();
		// Offer 3 adds 50 gems (10 to 60) and the gold booster feature, then shows as purchased.
		Assert.True(Host.Tap(Offers + "3/buyPanel/buyButton"));
		Assert.Equal("60", player.GetGems().ToRoundedString());
		Assert.True(player.FeatureAvailable(ShopManager.GoldBoosterFeatureId));
		Assert.True(Host.Find(Offers + "3/purchasedPanel").activeSelf);
	}

	// A script's heading font stays its heading font; a selection that is no language code leaves the font as it is.
	[Fact]
	public void FontsFollowTheSelectedLanguage()
	{
		StartAndClaim(FreshGame.NewFolder());
		// Each selection is set on DataManager and applied before the localised version of the
		// heading font is requested, and both must return the same asset.
		TMP_FontAsset heading = Resources.Load<TMP_FontAsset>("Fonts/Header_Korean SDF");
		foreach (string language in new[] { "kr", "de" })
		{
			DataManager.Instance.language = language;
			Localisation.SetLanguageCodeFromSelection();
			Assert.Same(heading, Localisation.LocFont(heading));
		}
	}

	[Fact]
	public void ALanguageNotApprovedFallsBackToTheFirstApproved()
	{
		string folder = FreshGame.NewFolder();
		StartAndClaim(folder);
		Assert.True(Host.Tap("Main Menu/settingsButton"));
		Assert.True(Host.Tap("Main Menu/settingsPanel/languageButton"));
		// The fourth entry is chosen; its saved preference is "ge", but the game runs with "en",
		// so the menu reads English.
		Assert.True(Host.Tap("Language Selector/list/Language(Clone)#4/button"));

		FreshGame.Start(folder);
		Assert.Equal("ge", PlayerData.GetLanguagePreference());
		Assert.Equal("en", Localisation.currentCode);
		Assert.Equal("Season", FreshGame.Find<TextMeshProUGUI>("Main Menu/menuButtons/seasonButton/text").text);
	}
}
