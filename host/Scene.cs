// Builds the game's scene in code, as the editor holds it: the managers and their data sheets, the
// objects the code finds by name, the screens with their tags, the lists and values set in the
// inspector, and the prefabs the code instantiates. Every other field is bound by Engine.Load, but
// those the game fills as it runs, which the editor leaves at None.
using System.Collections.Generic;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Scene
{
	static FrontendNavigation frontend;
	static TutorialManager tutorial;
	static AudioSource menuMusic;
	static readonly string[] slotTypes = { "Weapon", "OH", "Head", "Chest", "Legs", "Trinket" };

	// What is drawn: the UI under these, while active.
	public static List<Canvas> canvases = new List<Canvas>();

	// Adds the objects and prefabs; the caller then runs Engine.Load().
	public static void Build()
	{
		canvases.Clear();
		Managers();
		frontend = Add<FrontendNavigation>("Frontend");
		frontend.bar = Add<NavigationBar>("Top Bar");
		Draw(frontend.bar);
		frontend.frontendElements.Add(frontend.bar.gameObject);
		Engine.None(frontend, "entryPoint", "lastScreen");
		Screens();
		GameObject bar = frontend.bar.gameObject;
		MenuButton(bar, "backButton", null);
		MenuButton(bar, "dailyButton", frontend.ScreenWithTag("dailylogin"));
		MenuButton(bar, "heroesButton", frontend.ScreenWithTag("heroprofile"));
		MenuButton(bar, "inventoryButton", frontend.ScreenWithTag("heroprofile"));
		MenuButton(bar, "achievementsButton", frontend.ScreenWithTag("achievements"));
		MenuButton(bar, "shopButton", frontend.ScreenWithTag("shop"));
		MenuButton(bar, "eventsButton", frontend.ScreenWithTag("events"));
		// The events and heroes badges on their buttons: two, so no other badge field (PvP's, a button's) binds to one as the only one.
		GameObject.Find("EventsManager").GetComponent<EventsManager>().notificationIcon = Badge("eventsCount", "eventsButton");
		GameObject.Find("HeroesManager").GetComponent<HeroesManager>().notificationIcon = Badge("heroesCount", "heroesButton");
		BattleScene();
	}

	static void Managers()
	{
		Sheets(Add<DataManager>("DataManager"), "masterParser", "Master", "constantsParser", "Constants");
		PlayerData player = Add<PlayerData>("PlayerData");
		Sheet(player.gameObject, "Levels");
		player.initialGold = 100;
		player.initialHeroEvolution = 1;
		Add<SaveManager>("SaveManager");
		HeroesManager heroes = Add<HeroesManager>("HeroesManager");
		Engine.None(heroes, "currentHero");
		Sheet(heroes.gameObject, "Heroes");
		Sheets(heroes, "statsParser", "HeroStats", "attackTimesParser", "AttackTimes");
		ItemsManager items = Add<ItemsManager>("ItemsManager");
		Sheet(items.gameObject, "Equipment");
		Sheets(items, "namesParser", "ItemNames", "attributesParser", "Attributes", "colorsParser", "Colours",
			"crusadeLootParser", "CrusadeLoot", "crusadeBigLootParser", "CrusadeBigLoot", "chestsLootParser", "ChestLoot",
			"chestLevelsParser", "ChestLevels", "chestsBattleParser", "BattleChests", "consumablesParser", "Consumables",
			"legacyParser", "Legacy");
		items.chestPrefabs.Add(Prefab<Animation>("Chest").gameObject);
		foreach (string hero in new[] { "C024_KnightErrant_SirKnight", "C027_Sorcerer_Mystikai", "C004_GoblinWarrior_Twitch",
			"C001_Warrior_Brute", "C002_Archer_Sylva", "N001_Santa", "E001_Egg" })
			Engine.Prefab(Character(hero), hero);
		SkillsManager skills = Add<SkillsManager>("SkillsManager");
		Sheet(skills.gameObject, "Skills");
		Sheets(skills, "statusEffectsParser", "StatusEffects");
		MissionsManager missions = Add<MissionsManager>("MissionsManager");
		Engine.None(missions, "currentMission", "nextMission");
		Sheets(missions, "missionsParser", "Missions", "missionEnemiesParser", "MissionEnemies",
			"campaignsParser", "Campaigns");
		EnemiesManager enemies = Add<EnemiesManager>("EnemiesManager");
		Sheet(enemies.gameObject, "Enemies");
		foreach (string scaling in new[] { "BossScaling", "MiniBossScaling", "EliteScaling" })
			Sheet(Add<SpecialEnemyScaling>(scaling, enemies.transform).gameObject, scaling);
		enemies.prefab = Character("Enemy");
		enemies.bossPrefab = Character("Boss");
		enemies.simulationPrefab = Character("Simulation");
		Sheet(Add<RelicsManager>("RelicsManager").gameObject, "Relics");
		Sheet(Add<UpgradesManager>("UpgradesManager").gameObject, "Upgrades");
		Sheet(Add<EventsManager>("EventsManager").gameObject, "Events");
		tutorial = Add<TutorialManager>("TutorialManager");
		Sheet(tutorial.gameObject, "Tutorial");
		Tutorial(tutorial.transform);
		Sheets(Add<DailyLoginManager>("DailyLoginManager"), "loginDataParser", "DailyLogin");
		Sheets(Add<OnlineClient>("OnlineClient"), "rewardsParser", "SeasonRewards", "seasonsParser", "Seasons");
		Sheets(Add<ShopManager>("ShopManager"), "shopParser", "Shop");
		menuMusic = Add<AudioSource>("Menu Music", Obj("musicContainer", Add<AudioManager>("AudioManager").transform).transform);
		Sheet(Add<Localisation>("Strings").gameObject, "Strings");
		Add<AssetsManager>("Assets");
		Transform auth = Add<AuthenticationManager>("Authentication").transform;
		Popup<Authentication>(auth, "authenticationPanel", "facebookButton", "emailButton", "backButton");
		Popup<LoginPanel>(auth, "loginPanel", "loginButton", "resetPasswordButton", "backButton");
		Popup<UsernameEntry>(auth, "usernamePanel");
		Popup<SaveConflictPanel>(auth, "saveConflictPanel");
		Popup<SimplePopup>(auth, "progressPopup");
		Add<Matchmaking>("Matchmaking");
		Add<NewsManager>("NewsManager");
		Add<TimeManager>("TimeManager");
		Themes(Add<ThemesManager>("ThemesManager"));
		Sheet(Add<AchievementsManager>("AchievementsManager").gameObject, "Achievements");
		Inventory inventory = Add<Inventory>("Inventory");
		inventory.slotTypes = new List<string>(slotTypes);
		// Its own full-bag warning, drawn over the screens when shown.
		Popup<InventoryFullWarning>(inventory.transform, "fullWarning", "upgradeButton", "closeButton");
		Add<AudioListener>("UI Camera");
		Obj("ObjectPrefabs");
	}

	// A battle theme, with its map's look and blank scenery for each layer, for each theme the campaigns and missions name; one for PvP.
	static void Themes(ThemesManager manager)
	{
		foreach (string sheet in new[] { "Campaigns", "Missions" })
		{
			foreach (Dictionary<string, string> row in TSVParser.Parse(Resources.Load<TextAsset>(sheet).text))
			{
				string name = TSVParser.SafelyGetDataString(row, "Theme");
				if (name.Length > 0 && manager.GetTheme(name) == null)
					manager.themes.Add(AddTheme(manager.transform, name));
			}
		}
		manager.pvpTheme = AddTheme(manager.transform, "PvP");
	}

	static Theme AddTheme(Transform parent, string name)
	{
		Theme theme = Add<Theme>(name, parent);
		theme.map = Add<MapTheme>("map", theme.transform);
		GameObject art = Engine.Prefab(new GameObject(name + " Scenery"));
		foreach (List<GameObject> layer in new[] { theme.prefabGround, theme.prefabHills, theme.prefabMountains, theme.prefabMountainsBack, theme.prefabSky })
			layer.Add(art);
		return theme;
	}

	static void Screens()
	{
		MainMenu menu = AddScreen<MainMenu>("Main Menu", "mainmenu");
		CampaignMap map = AddScreen<CampaignMap>("Campaign Screen", "currentmap");
		FrontendScreen campaign = map.GetComponent<FrontendScreen>();
		// Its default path, as the editor sets it: reached on an empty stack (back from Mission Info after a battle), back leads to the main menu.
		campaign.defaultPath.Add(menu.GetComponent<FrontendScreen>());
		Transform viewport = Obj("viewport", map.transform).transform;
		map.currentMap = Map(viewport, "currentMap");
		map.nextMap = Map(viewport, "nextMap");
		map.crusadeMap = Map(viewport, "crusadeMap");
		foreach (FieldInfo f in typeof(CampaignMap).GetFields())
			if (f.FieldType == typeof(MapMissionButton))
				f.SetValue(map, MissionButton(f.Name));
		map.nextButton = Add<Button>("nextButton", map.transform);
		map.previousButton = Add<Button>("previousButton", map.transform);
		Add<Button>("eliteButton", map.transform).onClick.AddListener(map.ShowElite);
		Add<Button>("normalButton", map.transform).onClick.AddListener(map.ShowNormal);
		map.missionInfo = AddScreen<MissionInfo>("Mission Info", "missioninfo");
		map.nextScreen = map.missionInfo.GetComponent<FrontendScreen>();
		Profile(AddScreen<HeroProfile>("Hero Profile", "heroprofile"));
		Chests chestsScreen = ChestsScreen(AddScreen<Chests>("Chests", "chests"));
		FrontendScreen chests = chestsScreen.GetComponent<FrontendScreen>();
		FrontendScreen relics = RelicsScreen(AddScreen<Relics>("Relics", "relics")).GetComponent<FrontendScreen>();
		Upgrades upgradesScreen = AddScreen<Upgrades>("Upgrades", "upgrades");
		Button panel = Add<Button>("Upgrade Panel");
		Add<TextMeshProUGUI>("text", panel.transform);
		upgradesScreen.list = List("list", upgradesScreen.transform, Engine.Prefab(panel.gameObject));
		FrontendScreen upgrades = upgradesScreen.GetComponent<FrontendScreen>();
		Events events = AddScreen<Events>("Events", "events");
		Button row = Add<Button>("Event");
		Add<Image>("icon", row.transform);
		Add<TextMeshProUGUI>("text", row.transform);
		events.list = List("list", events.transform, Engine.Prefab(row.gameObject));
		FrontendScreen trials = Panels(AddScreen<TrialsTimed>("Trials", "trials"), MissionsManager.Modes.Trials, "Trial1", "Trial2");
		FrontendScreen timed = Panels(AddScreen<TrialsTimed>("Timed", "timed"), MissionsManager.Modes.Timed, "Timed1");
		FrontendScreen crusade = CrusadeMap(map);
		FrontendScreen merchant = AddScreen<Merchant>("Merchant", "merchant").GetComponent<FrontendScreen>();
		Achievements achievements = AddScreen<Achievements>("Achievements", "achievements");
		achievements.container = Obj("container", achievements.transform).GetComponent<RectTransform>();
		achievements.panelPrefab = AchievementPanel();
		// The rewards overlay: a row for each stage a panel shows, its count and its reward.
		AchievementsOverlay overlay = achievements.rewardsOverlay = Add<AchievementsOverlay>("rewardsOverlay", achievements.transform);
		overlay.rewardIconText = new List<TextMeshProUGUI>();
		overlay.rewardText = new List<TextMeshProUGUI>();
		for (int i = 1; i <= 3; i++)
		{
			overlay.rewardIconText.Add(Add<TextMeshProUGUI>("stageCount" + i, overlay.transform));
			overlay.rewardText.Add(Add<TextMeshProUGUI>("stageReward" + i, overlay.transform));
		}
		DailyLogin daily = AddScreen<DailyLogin>("Daily Login", "dailylogin");
		daily.dayPrefab = Day();
		daily.daysContainer = (RectTransform)daily.transform;
		daily.closeButton = Add<Button>("closeButton", daily.transform);
		Shop shop = AddScreen<Shop>("Shop Screen", "shop");
		shop.closeButton = Add<Button>("closeButton", shop.transform);
		CashShopButton offer = Add<CashShopButton>("Offer");
		Add<Button>("buyButton", Obj("buyPanel", offer.transform).transform);
		shop.list = List("list", shop.transform, Engine.Prefab(offer.gameObject));
		chestsScreen.shopScreen = shop.GetComponent<FrontendScreen>();
		Leaderboard leaderboard = AddScreen<Leaderboard>("Leaderboard", "leaderboard");
		leaderboard.cellViewPrefab = Prefab<LeaderboardCellView>("Leaderboard Cell");
		SeasonRewardsOverlay rewardsOverlay = Add<SeasonRewardsOverlay>("Season Rewards Overlay");
		RewardTier tier = Add<RewardTier>("Reward Tier");
		Add<TextMeshProUGUI>("tierText", tier.transform);
		tier.content = Obj("content", tier.transform).transform;
		rewardsOverlay.scrollingList = List("list", rewardsOverlay.transform, Engine.Prefab(tier.gameObject));
		rewardsOverlay.rewardItemPrefab = Engine.Prefab(Icon("Reward", null, true).gameObject);
		Buttons(rewardsOverlay, "closeButton", "hideSelectedButton");
		Engine.Prefab(rewardsOverlay.gameObject);
		leaderboard.rewardsOverlayPrefab = rewardsOverlay;
		PVPChallenges pvp = AddScreen<PVPChallenges>("PvP Challenges", "pvpchallenges");
		pvp.opponentPanelPrefab = Prefab<OpponentPanel>("Opponent Panel", true).gameObject;
		pvp.opponentPanelPrefab.AddComponent<Button>();
		pvp.scrollingList = List("list", pvp.transform, pvp.opponentPanelPrefab);
		// The defences' list is screen high, so the rows it shows (C_NumDefendedBattlesToShow) all fit.
		pvp.scroller = Add<ScrollRect>("scroller", pvp.transform);
		((RectTransform)pvp.scroller.transform).sizeDelta = new Vector2(100f, Screen.height);
		Buttons(pvp, "warningButton", "resetCancelButton", "resetConfirmButton", "refreshButton", "startButton", "attackButton", "defendButton");
		SeasonRewards seasonRewards = AddScreen<SeasonRewards>("Season Rewards", "seasonrewards");
		Add<TextMeshProUGUI>("rewardsText", seasonRewards.transform);
		Buttons(seasonRewards, "claimButton");
		OnlineSetup setup = AddScreen<OnlineSetup>("Online Setup", "onlinesetup");
		setup.heroButtonPrefab = Prefab<Button>("Hero Button").gameObject;
		setup.heroesContainer = Obj("heroesContainer", setup.transform).transform;
		Buttons(setup, "startButton");
		Friends friendsScreen = AddScreen<Friends>("Friends", "friends");
		friendsScreen.list = List("list", friendsScreen.transform, leaderboard.cellViewPrefab.gameObject);
		// Its own Continue, not the returned screen's of the same name.
		Buttons(AddScreen<Intro>("Intro", "intro"), "continueButton");

		GameObject menuButtons = Obj("menuButtons", menu.transform);
		GameObject battleButtons = Obj("battleButtons", menu.transform);
		MenuButton(menuButtons, "nonSeasonButton", null);
		MenuButton(menuButtons, "seasonButton", null);
		MenuButton(menuButtons, "battleButton", null);
		MenuButton(menuButtons, "unlocksButton", upgrades);
		MenuButton(menuButtons, "relicsButton", relics);
		MenuButton(menuButtons, "merchantButton", merchant);
		MenuButton(menuButtons, "chestsButton", chests);
		MenuButton(menuButtons, "friendsButton", null);
		MenuButton(menuButtons, "leaderboardsButton", null);
		MenuButton(battleButtons, "campaignButton", campaign);
		MenuButton(battleButtons, "eliteCampaignButton", null);
		MenuButton(battleButtons, "trialsButton", trials);
		MenuButton(battleButtons, "timedMissionsButton", timed);
		MenuButton(battleButtons, "crusadeButton", crusade);
		Pointer(menuButtons.transform.Find("battleButton"), "Battle");
		MenuButton(Obj("arenaContainer", battleButtons.transform), "arenaButton", null);
		menu.campaignScreen = campaign;
		Add<TextMeshProUGUI>("tickerText", menu.transform);
		Settings(menu);
		Engine.None(menu, "backdrop", "messageText", "messagePanel", "whatsNewPanel");
	}

	// The settings panel: its switches, sign-in, intro, credits and the language list.
	static void Settings(MainMenu menu)
	{
		Transform settings = Obj("settingsPanel", menu.transform).transform;
		Toggles(settings, "soundToggle", "musicToggle");
		Add<Toggle>("scientificToggle", settings);
		Add<Button>("authButton", Obj("authContainer", settings).transform);
		Add<Button>("introButton", settings);
		Add<Button>("creditsButton", settings);
		LanguageSelector languages = Add<LanguageSelector>("Language Selector");
		Draw(languages).gameObject.SetActive(false);
		languages.closeButton = Add<Button>("closeButton", languages.transform);
		LanguageButton language = Add<LanguageButton>("Language");
		Add<Button>("button", language.transform);
		languages.panelPrefab = Engine.Prefab(language.gameObject);
		Add<Button>("languageButton", settings).onClick.AddListener(languages.Show);
	}

	static void BattleScene()
	{
		Battle battle = Add<Battle>("Battle");
		Engine.None(battle, "statDataParser");
		SpawnPoints spawn = Add<SpawnPoints>("spawnPoints", battle.transform);
		for (int i = 0; i < 6; i++)
		{
			spawn.left.Add(Obj("Left " + (i + 1), spawn.transform).transform);
			spawn.right.Add(Obj("Right " + (i + 1), spawn.transform).transform);
		}
		SceneManager scene = Add<SceneManager>("Scene", battle.transform);
		scene.enemies = new List<GameObject>();
		scene.swapPosition = 0.5f;
		for (int i = 0; i < 10; i++)
			scene.sceneryNodes.Add(Add<MeshRenderer>("Scenery Node " + (i + 1), scene.transform).gameObject);
		foreach (List<GameObject> tiles in new[] { scene.currentGroundTiles, scene.nextGroundTiles, scene.currentSkyTiles, scene.nextSkyTiles })
			tiles.Add(Obj("Tile", scene.transform));
		for (int i = 0; i < 2; i++)
		{
			Engagement engagement = Add<Engagement>("Engagement " + (i + 1), battle.transform);
			Engine.None(engagement, "mission", "bossData");
			engagement.damageNumbersPrefab = Numbers("Damage Numbers");
			engagement.healNumbersPrefab = Numbers("Heal Numbers");
			engagement.statusTextPrefab = Numbers("Status Text");
			battle.engagements.Add(engagement);
		}
		UIHealth health = Add<UIHealth>("Health Bar");
		// Bars that draw no number: a health bar's, a skill's cooldown.
		Engine.None(Add<UIBar>("bar", health.transform), "text");
		battle.healthPrefab = Engine.Prefab(health.gameObject).GetComponent<UIHealth>();
		battle.levelUpNumbersPrefab = Numbers("Level Up Numbers");
		GameObject ui = Draw(Obj("Battle UI").transform).gameObject;
		frontend.battleElements.Add(ui);
		UISkills skills = Add<UISkills>("skills", ui.transform);
		skills.gameObject.AddComponent<CanvasGroup>();
		// Two rows of skills; the current one is either.
		skills.currentSkills = skills.leftSkills = Add<SkillsContainer>("leftSkills", skills.transform);
		skills.rightSkills = Add<SkillsContainer>("rightSkills", skills.transform);
		foreach (SkillsContainer container in new[] { skills.leftSkills, skills.rightSkills })
		{
			Engine.None(container, "character");
			for (int i = 0; i < 6; i++)
			{
				UISkill skill = Add<UISkill>("Skill " + (i + 1), container.transform);
				Engine.None(skill, "battleSkill", "hero");
				Engine.None(skill.progressBar = Add<UIBar>("progressBar", skill.transform), "text");
				HoldButton(skill.transform, "infoButton");
				Buttons(skill.gameObject, "activeButton", "upgradeButton");
				container.list.Add(skill);
			}
		}
		UIParty party = Add<UIParty>("Party", ui.transform);
		party.levelBar = Bar("levelBar", party.transform);
		HoldButton(party.transform, "vipInfoButton");
		HoldButton(Add<BattlePotions>("potions", party.transform).transform, "button");
		for (int i = 0; i < 4; i++)
		{
			UICharacter character = Add<UICharacter>("Character " + (i + 1), party.transform);
			Engine.None(character, "heroData", "battleHero");
			// Its level, named apart from the screens' levelText: with the level bar's, the battle UI holds more than one text, so no skill's counter binds to one as the only one.
			character.levelText = Add<TextMeshProUGUI>("levelNumber", character.transform);
			// The portrait's model is the hero it spawns, none until then.
			Engine.None(character.modelPortrait = Add<HeroPortrait3D>("modelPortrait", character.transform), "model");
			Buttons(character.gameObject, "button");
			party.characters.Add(character);
		}
		battle.menuButton = Add<Button>("menuButton", ui.transform);
		battle.chestButtonContainer = Obj("chestButtonContainer", ui.transform).GetComponent<RectTransform>();
		battle.chestTestButton = Add<Button>("chestTestButton", battle.chestButtonContainer);
		BattleMenu menu = Add<BattleMenu>("Battle Menu", ui.transform);
		GameObject panel = Obj("menuPanel", menu.transform);
		menu.menuPanel = panel.GetComponent<RectTransform>();
		Toggles(panel.transform, "hideSkillsToggle", "soundToggle", "musicToggle");
		Buttons(panel, "abortMissionButton", "exitMissionButton", "returnButton");
		MissionRewards rewards = Add<MissionRewards>("rewards", menu.transform);
		rewards.panel = Obj("panel", rewards.transform);
		for (int i = 0; i < 3; i++)
			rewards.chestButtons.Add(Add<Button>("chest " + (i + 1), rewards.panel.transform));
		Buttons(rewards.panel, "repeatButton", "nextButton", "exitButton");
		rewards.quickPanel = Obj("quickPanel", rewards.transform);
		Buttons(rewards.quickPanel, "quickButton");
		foreach (GameObject hidden in new[] { panel, rewards.panel, rewards.quickPanel })
			hidden.SetActive(false);
		// The offline-return screen: its claim panel holds a share to claim for free, one for VIP players and one for gems.
		BattleReturned returned = Add<BattleReturned>("returned", menu.transform);
		returned.spGoldPanel = Obj("spGoldPanel", returned.transform);
		foreach (string type in new[] { "free", "vip", "gems" })
		{
			ReturnedButton share = Add<ReturnedButton>(type, returned.spGoldPanel.transform);
			share.type = type;
			Buttons(share.gameObject, "claimButton");
			returned.buttons.Add(share);
		}
		Buttons(returned.spGoldPanel, "continueClaimsButton", "exitClaimsButton");
		// The time-away panels: Continue alone, or Continue and Exit when there is nothing to claim.
		foreach (string name in new[] { "lootPanel", "lootLostPanel" })
		{
			BattleReturnedLoot loot = Add<BattleReturnedLoot>(name, returned.transform);
			Buttons(Obj("continueButtonContainer", loot.transform), "continueButton");
			Buttons(Obj("doubleButtonContainer", loot.transform), "continueDoubleButton", "exitButton");
		}
		returned.spGoldPanel.SetActive(false);
		returned.gameObject.SetActive(false);
		foreach (string name in new[] { "tooltips", "upgrades", "loading", "dimmer", "spinner", "backdrop" })
			Obj(name, menu.transform).SetActive(false);
	}

	// The hero profile's lists: equipment slots in Inventory's order, the tabs (items, skills, stats, evolution) with
	// their close buttons, stars, potion slots, the evolution panel's rows, and the cells of the hero bar, the item
	// list and the skills list.
	static void Profile(HeroProfile profile)
	{
		Transform t = profile.transform;
		Engine.None(profile, "currentItem", "heroData", "battleCharacter", "currentSlot");
		ItemComparison comparison = profile.itemComparison = Add<ItemComparison>("itemComparison", t);
		Engine.None(comparison, "slot");
		comparison.current = Compared("current", comparison.transform);
		comparison.current.current = true;
		comparison.next = Compared("next", comparison.transform);
		profile.HeroParticles = Add<Animator>("HeroParticles", t).gameObject;
		profile.heroSwipe = Add<HeroRotator>("heroSwipe", t);
		profile.heroSwipe.gameObject.AddComponent<UIFader>();
		profile.tokensBar = Add<UIBar>("tokensBar", t);
		profile.tokensBar.bar = (RectTransform)Obj("fill", profile.tokensBar.transform).transform;
		Transform slots = Obj("slots", t).transform;
		foreach (string type in slotTypes)
		{
			HeroProfileSlot slot = Add<HeroProfileSlot>(type + "Slot", slots);
			slot.type = type;
			slot.button = slot.gameObject.AddComponent<Button>();
			slot.item = Icon("item", slot.transform, false);
			slot.newText = Add<TextMeshProUGUI>("newText", slot.transform);
			profile.slotButtons.Add(slot);
		}
		Transform tabs = Obj("tabBar", t).transform;
		foreach (string tab in new[] { "items", "skills", "stats", "evolution" })
		{
			profile.tabButtons.Add(Add<Button>(tab + "Tab", tabs));
			profile.tabCloseButtons.Add(Add<Button>(tab + "Close", tabs));
		}
		for (int i = 0; i < 4; i++)
			profile.stars.Add(Add<Image>("star" + (i + 1), t));
		Transform potions = Obj("potionButtons", t).transform;
		foreach (ItemsManager.PotionType type in new[] { ItemsManager.PotionType.XP, ItemsManager.PotionType.Damage })
		{
			ProfilePotion potion = Add<ProfilePotion>(type + "Potion", potions);
			potion.type = type;
			potion.button = potion.gameObject.AddComponent<Button>();
			profile.potions.Add(potion);
		}
		PotionSelector selector = profile.potionPopup = Add<PotionSelector>("potionPopup", t);
		selector.container = Obj("potionPanel", selector.transform);
		selector.closeButton = Add<Button>("close", selector.container.transform);
		foreach (ItemsManager.PotionSize size in new[] { ItemsManager.PotionSize.Small, ItemsManager.PotionSize.Medium, ItemsManager.PotionSize.Large })
		{
			FramedIcon icon = Icon(size.ToString(), selector.container.transform, true);
			selector.potions.Add(icon);
			selector.potionButtons.Add(icon.GetComponent<Button>());
			selector.potionLabels.Add(Add<TextMeshProUGUI>("label", icon.transform));
			selector.potionSizes.Add(size);
		}
		profile.feed = Add<ProfilePotion>("feed", potions);
		profile.feed.button = profile.feed.gameObject.AddComponent<Button>();
		HeroProfileEvolutionPanel evolution = Add<HeroProfileEvolutionPanel>("evolutionContent", t);
		for (int i = 0; i < 4; i++)
			evolution.stars.Add(Add<Image>("star" + (i + 1), evolution.transform));
		foreach (string type in slotTypes)
		{
			evolution.equipment.Add(Icon(type + "Gear", evolution.transform, false));
			evolution.ticksAndCrosses.Add(Add<Image>(type + "Tick", evolution.transform));
		}
		HeroProfileButtons bar = Add<HeroProfileButtons>("heroButtons", t);
		HeroButtonCellView heroCell = Prefab<HeroButtonCellView>("Hero Cell");
		heroCell.icon = Add<HeroIcon>("icon", heroCell.transform);
		heroCell.button = heroCell.icon.gameObject.AddComponent<Button>();
		bar.cellViewPrefab = heroCell;
		InventoryCellView itemCell = Prefab<InventoryCellView>("Item Cell");
		for (int i = 0; i < 3; i++)
			itemCell.icons.Add(Icon("icon" + i, itemCell.transform, true));
		profile.cellViewPrefab = itemCell;
		HeroSkillPanel skill = Add<HeroSkillPanel>("Skill Panel");
		skill.content = Obj("content", skill.transform);
		skill.upgrade = Add<Image>("upgrade", skill.transform).gameObject.AddComponent<Button>();
		profile.skillsContent = List("skillsContent", t, Engine.Prefab(skill.gameObject));
	}

	// The relics screen: an allocation a relic effect in the effects' order with its - and + buttons, the list of relic
	// items and the panel that activates relics for gems.
	static Relics RelicsScreen(Relics relics)
	{
		foreach (RelicsManager.RelicEffect effect in new[] { RelicsManager.RelicEffect.SPBoost, RelicsManager.RelicEffect.Gold,
			RelicsManager.RelicEffect.SkillBoost, RelicsManager.RelicEffect.Hero })
		{
			RelicAllocation allocation = Add<RelicAllocation>(effect.ToString(), relics.transform);
			allocation.type = effect;
			allocation.minusButton = Add<HoldButton>("minus", allocation.transform);
			allocation.plusButton = Add<HoldButton>("plus", allocation.transform);
			relics.relicAllocations.Add(allocation);
		}
		RelicItem item = Prefab<RelicItem>("Relic Item");
		item.button = item.gameObject.AddComponent<Button>();
		relics.itemsList = List("itemsList", relics.transform, item.gameObject);
		relics.gemsPanel = Add<RelicGems>("gemsPanel", relics.transform);
		relics.gemsPanel.gemsConfirm = Add<Button>("confirm", relics.gemsPanel.transform);
		relics.gemsPanel.minusButton = Add<Button>("minus", relics.gemsPanel.transform);
		relics.gemsPanel.plusButton = Add<Button>("plus", relics.gemsPanel.transform);
		relics.gemsPanel.gameObject.SetActive(false);
		return relics;
	}

	// The chests screen's chest, its ten reward icons with their frames, its full-bag warning and its progress bar.
	static Chests ChestsScreen(Chests chests)
	{
		chests.framedIcons = new List<FramedIcon>();
		chests.fancyFrames = new List<Image>();
		Transform rewards = (chests.rewards = Obj("rewardIcons", chests.transform)).transform;
		for (int i = 0; i < 10; i++)
		{
			chests.framedIcons.Add(Icon("reward" + i, rewards, true));
			chests.fancyFrames.Add(Add<Image>("fancyFrame" + i, rewards));
		}
		chests.chestPrefab = Prefab<Animation>("Chest").gameObject;
		chests.fullWarning = Add<InventoryFullWarning>("fullWarning", chests.transform);
		chests.fullWarning.upgradeButton = Add<Button>("buySlots", chests.fullWarning.transform);
		chests.fullWarning.closeButton = Add<Button>("close", chests.fullWarning.transform);
		chests.fullWarning.gameObject.SetActive(false);
		chests.chestXpBar = Add<UIBar>("chestXpBar", chests.transform);
		chests.chestXpBar.bar = (RectTransform)Obj("fill", chests.chestXpBar.transform).transform;
		return chests;
	}

	// One side of the item comparison: the item (none until one is shown), its equip and upgrade buttons.
	static ComparisonItem Compared(string name, Transform parent)
	{
		ComparisonItem side = Add<ComparisonItem>(name, parent);
		Engine.None(side, "item");
		side.framedIcon = Icon("framedIcon", side.transform, false);
		side.equipButtonContainer = Obj("equipPanel", side.transform);
		side.equipButton = Add<Button>("equip", side.equipButtonContainer.transform);
		side.upgradeButton = Add<Button>("upgradeItem", side.transform);
		side.upgradeCostText = Add<TextMeshProUGUI>("upgradePrice", side.upgradeButton.transform);
		return side;
	}

	// A list laid out from one slot into its container.
	static ScrollingList List(string name, Transform parent, GameObject itemPrefab)
	{
		ScrollingList list = Add<ScrollingList>(name, parent);
		list.container = (RectTransform)Obj("container", list.transform).transform;
		list.slots.Add((RectTransform)Obj("slot", list.transform).transform);
		list.itemPrefab = itemPrefab;
		return list;
	}

	// An item's icon, frame and texts; in a list, tapped through its own Button.
	static FramedIcon Icon(string name, Transform parent, bool button)
	{
		FramedIcon icon = Add<FramedIcon>(name, parent);
		icon.icon = Add<Image>("iconImage", icon.transform);
		icon.equipmentFrame = Add<Image>("frameImage", icon.transform);
		icon.text = Add<TextMeshProUGUI>("qtyText", icon.transform);
		icon.textb = Add<TextMeshProUGUI>("qtyTextB", icon.transform);
		if (button)
			icon.gameObject.AddComponent<Button>();
		return icon;
	}

	// The tutorial's overlay, hidden until a step shows: its characters' speech, the option to take it and the tap to go on.
	static void Tutorial(Transform manager)
	{
		Transform canvas = Draw(Obj("tutorialCanvas", manager).transform).transform;
		canvas.gameObject.SetActive(false);
		Transform content = Add<UIFader>("content", canvas).transform;
		Obj("tutorialDimmer", content);
		Add<Button>("screenButton", content);
		foreach (string who in new[] { "Divinity", "Twitch" })
			Add<TextMeshProUGUI>(who.ToLower() + "Speech", Add<UIFader>("bubble" + who, content).transform);
		Transform option = Obj("optionObject", content).transform;
		option.gameObject.SetActive(false);
		tutorial.divinityPrefab = Prefab<UIFader>("Divinity").gameObject;
		tutorial.twitchPrefab = Prefab<UIFader>("Twitch").gameObject;
		foreach (string choice in new[] { "accept", "decline" })
			Add<TextMeshProUGUI>(choice + "ButtonText", Add<Button>(choice + "Button", option).transform);
	}

	// A popup, hidden until shown; its own buttons named like others in the scene are made here.
	static void Popup<T>(Transform parent, string name, params string[] buttons) where T : Component
	{
		T popup = Add<T>(name, parent);
		Buttons(popup, buttons);
		Draw(popup).gameObject.SetActive(false);
	}

	// An owner's own buttons, made where the editor's would bind by name before another of the scene's.
	static void Buttons(Component owner, params string[] names)
	{
		foreach (string name in names)
			Add<Button>(name, owner.transform);
	}

	static Canvas Draw(Component ui)
	{
		Canvas canvas = ui.gameObject.AddComponent<Canvas>();
		canvases.Add(canvas);
		return canvas;
	}

	// A screen: inactive until shown, with its tag, in the navigation's list (the main menu first).
	static T AddScreen<T>(string name, string tag) where T : Component
	{
		FrontendScreen screen = Add<FrontendScreen>(name);
		Draw(screen);
		screen.restorePointTag = tag;
		screen.music = menuMusic;
		screen.gameObject.SetActive(false);
		Engine.None(screen, "backToScreen", "initialTab");
		frontend.screens.Add(screen);
		return screen as T ?? screen.gameObject.AddComponent<T>();
	}

	// A map that scrolls in and out with its animation; its scenery lies along its line of mission slots.
	static MapScroll Map(Transform viewport, string name)
	{
		MapScroll map = Add<MapScroll>(name, viewport);
		Engine.None(map, "campaign");
		map.gameObject.AddComponent<Animation>();
		map.line = Add<MapLine>("line", map.transform);
		map.scenery = Add<MapScenery>("scenery", map.transform);
		map.scenery.line = map.line;
		map.slotsContainer = map.scenery.slotsContainer = Obj("slotsContainer", map.transform);
		return map;
	}

	static MapMissionButton MissionButton(string name)
	{
		MapMissionButton button = Add<MapMissionButton>(name);
		button.gameObject.AddComponent<Button>();
		Add<TextMeshProUGUI>("numberText", button.transform);
		for (int i = 1; i <= MissionsManager.MaxStarsPerMission; i++)
			button.stars.Add(Obj("star" + i, button.transform));
		button.tutorialPointer = Pointer(button.transform, "Mission");
		tutorial.pointers.Remove(button.tutorialPointer);
		Engine.Prefab(button.gameObject);
		return button;
	}

	// The crusade's screen: a map like the campaign's, in crusade mode, with the crusade's chests.
	static FrontendScreen CrusadeMap(CampaignMap campaign)
	{
		CampaignMap map = AddScreen<CampaignMap>("Crusade", "crusade");
		map.gameObject.AddComponent<Crusade>();
		map.mode = MissionsManager.Modes.Crusade;
		Transform viewport = Obj("viewport", map.transform).transform;
		map.crusadeMap = Map(viewport, "crusadeMap");
		map.currentMap = Map(viewport, "currentMap");
		map.nextMap = Map(viewport, "nextMap");
		foreach (FieldInfo f in typeof(CampaignMap).GetFields())
			if (f.FieldType == typeof(MapMissionButton))
				f.SetValue(map, f.GetValue(campaign));
		map.missionInfo = campaign.missionInfo;
		map.nextScreen = campaign.nextScreen;
		map.nextButton = Add<Button>("nextButton", map.transform);
		map.previousButton = Add<Button>("previousButton", map.transform);
		return map.GetComponent<FrontendScreen>();
	}

	// An achievement group's panel: its stages, the button that claims a completed one and the one that shows the rewards.
	static GameObject AchievementPanel()
	{
		AchievementPanel panel = Add<AchievementPanel>("Achievement Panel");
		panel.gameObject.AddComponent<UIFader>();
		panel.claimButton = Add<ClaimButton>("claimButton", panel.transform);
		panel.buttonClaims = panel.claimButton.gameObject.AddComponent<Button>();
		panel.rewardButton = Add<RewardButton>("rewardButton", panel.transform);
		panel.buttonRewards = panel.rewardButton.gameObject.AddComponent<Button>();
		for (int i = 1; i <= 3; i++)
		{
			panel.upgradeStages.Add(Add<Image>("stage" + i, panel.transform).gameObject);
			panel.upgradeStagesText.Add(Add<TextMeshProUGUI>("stageText" + i, panel.transform).gameObject);
		}
		return Engine.Prefab(panel.gameObject);
	}

	// The trials or timed missions screen: a panel for each mission, its header a button.
	static FrontendScreen Panels(TrialsTimed screen, MissionsManager.Modes mode, params string[] missionIds)
	{
		screen.gameMode = mode;
		foreach (string id in missionIds)
		{
			TrialPanel panel = Add<TrialPanel>(id, screen.transform);
			panel.missionId = id;
			panel.buttonComponent = panel.gameObject.AddComponent<Button>();
			panel.content = Obj("details", panel.transform);
			panel.playButton = Add<Button>("play", panel.content.transform);
			screen.panels.Add(panel);
		}
		return screen.GetComponent<FrontendScreen>();
	}

	// A count on a top bar button, named apart from the fields elsewhere that bind by name.
	static NotificationIcon Badge(string name, string button)
	{
		NotificationIcon badge = Add<NotificationIcon>(name, frontend.bar.transform.Find(button));
		badge.text = Add<TextMeshProUGUI>(name + "Text", badge.transform);
		return badge;
	}

	// A menu button hooks its own Button when it goes to a screen by itself; the menu or the bar hooks the others.
	static void MenuButton(GameObject group, string name, FrontendScreen toScreen)
	{
		GameObject go = Obj(name, group.transform);
		go.AddComponent<Button>();
		Add<Button>("padlockButton", go.transform).gameObject.SetActive(false);
		FrontendButton button = go.AddComponent<FrontendButton>();
		button.toScreen = toScreen;
		Engine.None(button, "button", "withTab");
		if (toScreen == null)
			Engine.None(button, "toScreen");
		// The menu's buttons carry their label and their badge: unlocksNotification, its count in unlocksBadge.
		if (group == frontend.bar.gameObject)
			return;
		Add<TextMeshProUGUI>("text", go.transform);
		Add<TextMeshProUGUI>(name.Replace("Button", "Badge"), Add<MainMenuNotification>(name.Replace("Button", "Notification"), go.transform).transform);
	}

	// The tutorial's pointer at a button, hidden until a step names it.
	static TutorialPointer Pointer(Transform button, string name)
	{
		TutorialPointer pointer = Add<TutorialPointer>(TutorialManager.pointerPrefix + name, button);
		pointer.gameObject.SetActive(false);
		tutorial.pointers.Add(pointer);
		return pointer;
	}

	// Settings switches: a button that toggles, with its slider.
	static void Toggles(Component owner, params string[] names)
	{
		foreach (string name in names)
		{
			OptionsToggle toggle = Add<OptionsToggle>(name, owner.transform);
			toggle.gameObject.AddComponent<ButtonToggle>().ourButton = toggle.gameObject.AddComponent<Button>();
			Add<Slider>("slider", toggle.transform).gameObject.AddComponent<SliderToggle>();
		}
	}

	static void Buttons(GameObject parent, params string[] names)
	{
		foreach (string name in names)
			Add<Button>(name, parent.transform);
	}

	// A bar that fills: its fill and the frame it fills (named apart from the fields elsewhere that bind by name), and its text.
	static UIBar Bar(string name, Transform parent)
	{
		UIBar bar = Add<UIBar>(name, parent);
		bar.text = Add<TextMeshProUGUI>(name + "Text", bar.transform);
		bar.container = Obj("frame", bar.transform).GetComponent<RectTransform>();
		bar.bar = Obj("fill", bar.container).GetComponent<RectTransform>();
		return bar;
	}

	static void HoldButton(Transform parent, string name)
	{
		Add<Button>(name, parent).gameObject.AddComponent<HoldButton>();
	}

	static GameObject Obj(string name, Transform parent = null)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent, false);
		return go;
	}

	static T Add<T>(string name, Transform parent = null) where T : Component
	{
		return Obj(name, parent).AddComponent<T>();
	}

	static void Sheet(GameObject go, string tsvName)
	{
		go.AddComponent<TSVParser>().tsvName = tsvName;
	}

	// Parsers on children named like the owner's fields: field, sheet, field, sheet, ...
	static void Sheets(Component owner, params string[] fieldsAndSheets)
	{
		for (int i = 0; i < fieldsAndSheets.Length; i += 2)
			Sheet(Obj(fieldsAndSheets[i], owner.transform), fieldsAndSheets[i + 1]);
	}

	static T Prefab<T>(string name, bool fader = false) where T : Component
	{
		T component = Add<T>(name);
		if (fader)
			component.gameObject.AddComponent<UIFader>();
		Engine.Prefab(component.gameObject);
		return component;
	}

	static GameObject Numbers(string name)
	{
		GameObject go = Prefab<TextMeshProUGUI>(name).gameObject;
		go.AddComponent<FloatUpRemove>();
		return go;
	}

	static GameObject Character(string name)
	{
		return Prefab<Animator>(name).gameObject;
	}

	// A day of the daily login calendar: a button with its reward icon and its number.
	static GameObject Day()
	{
		GameObject day = Add<Button>("Day").gameObject;
		Add<Image>("icon", day.transform);
		Add<TextMeshProUGUI>("number", day.transform);
		return Engine.Prefab(day);
	}
}
