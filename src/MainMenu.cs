/*
 * Runs the main menu screen. As its FrontendScreen starts to appear, Showing saves data, may clear
 * pools, corrects the online or offline mode and wires the buttons of the active group (menu or
 * battle). It then either saves season-end rewards for Shown to open, or queues StartTutorial.
 * StartTutorial shows at most one startup popup at a time: daily login, special event, tutorials,
 * save conflict, then what's new. The popups resume the chain or restart the menu from their close
 * callbacks. Clear removes handlers and resets the flags, and every restart path calls Clear
 * before Showing.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class MainMenu : MonoBehaviour 
{
	/// <summary>
	/// The group that ShowButtonGroup last activated. AddButtonAvailabilities and
	/// ProcessNotifications read it to choose which buttons get padlocks and badges.
	/// </summary>
	private GameObject buttonGroup;

	[Header("External Dependencies")]
	public PlayerData playerData;
	public HeroesManager heroesManager;
	public ShopManager shopManager;
	public TutorialManager tutorialManager;
	public FrontendNavigation navigation;
	public DataManager dataManager;
	public SpecialEvents specialEvents;
	/// <summary>
	/// trials and timed share a type. The "trials" badge counts from trials and the "timed" badge
	/// counts from timed.
	/// </summary>
	public TrialsTimed trials;
	public TrialsTimed timed;
	public UpgradesManager upgrades;
	public EventsManager events;
	public DailyLoginManager dailyLoginManager;
	public PVPChallenges pvpChallenges;
	public OnlineClient onlineClient;
	public Matchmaking matchmaking;
	public NavigationBar topBar; 
	public FrontendScreen campaignScreen;
	public AuthenticationManager authenticationManager;
	public DailyLogin dailyLogin;
	public Friends friendsScreen;
	public Intro intro;

	[Header("Backdrop")]
	[Space(10)]
	public Backdrop backdrop;

	[Space(10)]
	[Header("Popups")]
	public TextMeshProUGUI messageText;
	public GameObject messagePanel;
	public GameObject spinner;
	public List<Animator> padlockSheens = new List<Animator>();

	[Space(10)]
	[Header("Buttons")]
	public GameObject menuButtons;
	public GameObject battleButtons;
	public FrontendButton nonSeasonButton;
	public FrontendButton seasonButton;
	public FrontendButton unlocksButton;
	public FrontendButton relicsButton;
	public FrontendButton merchantButton;
	public FrontendButton chestsButton;
	public FrontendButton friendsButton;
	public FrontendButton leaderboardsButton;
	public FrontendButton battleButton;
	public FrontendButton campaignButton;
	public FrontendButton eliteCampaignButton;
	public FrontendButton trialsButton;
	public FrontendButton timedMissionsButton;
	public FrontendButton crusadeButton;
	public FrontendButton arenaButton;
	public GameObject arenaContainer;

	[Header("Settings")]
	[Space(10)]
	public Button settingsButton;
	public GameObject settingsPanel;
	public OptionsToggle soundToggle;
	public OptionsToggle musicToggle;
	public Toggle scientificToggle;
	public TextMeshProUGUI usernameText;
	public Color usernameColor = Color.green;
	public Button authButton;
	public Button introButton;
	public Button creditsButton;
	public TextMeshProUGUI dlcInstalledText;

	[Space(10)]
	[Header("Events")]
	public GameObject eventPopup;
	public GameObject eventButton;
	public GameObject eventButtonContainer;
	public List<Button> eventCloseButtons = new List<Button>();
	public TextMeshProUGUI eventTextA;
	public TextMeshProUGUI eventTextB;
	public TextMeshProUGUI eventButtonText;
	/// <summary>
	/// Set when the event popup shows and never reset, not even by Clear, so this component shows
	/// the popup at most once.
	/// </summary>
	private bool shownSpecialEvents;
	// The daily login shows once per display, and not on the way back from the calendar itself, so
	// closing it unclaimed goes on down the chain.
	private bool shownDailyLogin;
	/// <summary>
	/// Clear does not reset this, so SaveBackup writes at most one backup for this component.
	/// </summary>
	private bool savedBackup;
	public Color onlineTextColor;
	public Color offlineTextColor;

	[Header("Notifications")]
	[Space(10)]
	public MainMenuNotification nonSeasonNotification;
	public MainMenuNotification seasonNotification;
	public MainMenuNotification unlocksNotification;
	public MainMenuNotification relicsNotification;
	public MainMenuNotification merchantNotification;
	public MainMenuNotification chestsNotification;
	public MainMenuNotification friendsNotification;
	public MainMenuNotification leaderboardsNotification;
	public MainMenuNotification battleNotification;
	public MainMenuNotification campaignNotification;
	public MainMenuNotification eliteCampaignNotification;
	public MainMenuNotification trialsNotification;
	public MainMenuNotification timedMissionsNotification;
	public MainMenuNotification crusadeNotification;
	public MainMenuNotification arenaNotification;

	[Space(10)]
	public GameObject whatsNewPanel;
	public TextMeshProUGUI whatsNewHeading;
	public TextMeshProUGUI whatsNewText;
	public Button whatsNewButton;

	/// <summary>
	/// Guards Showing and Clear against running twice in a row. Clear resets it, which is why each
	/// restart path calls Clear before Showing.
	/// </summary>
	private bool showing;
	/// <summary>
	/// Guards Shown in the same way, and Clear resets it too.
	/// </summary>
	private bool shown;
	/// <summary>
	/// Counts Showing calls since the last free-pool clear.
	/// </summary>
	private int clearPoolCount;
	/// <summary>
	/// Set in Showing and read in Shown. When true, Showing skips the tutorial chain, online text
	/// and theme, and Shown opens season rewards instead of processing notifications.
	/// </summary>
	private bool jumpToRewards;
	private static Dictionary<string, int> ahs;

	[Header("Seasonal Differences")]
	[Space(10)]
	public List<TextMeshProUGUI> textToColorWhenOnline = new List<TextMeshProUGUI>();

	// Use this for initialization
	void Awake ()
	{
		AddShowingHidingCallbacks();
	}

	private void AddShowingHidingCallbacks()
	{
		// With no FrontendScreen on this object, none of Showing, Shown or Clear is ever
		// registered.
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
		{
			screen.AddShowingCallback(Showing, true);
			screen.AddHidingCallback(Clear);
			screen.AddShownCallback(Shown, false);
		}
	}

	public void Showing()
	{
		// Without this early return, a repeated showing callback would save, re-wire and restart
		// the popup chain a second time.
		if (showing)
		{
			return;
		}

		dataManager.Save();
		ClearPoolAndCollectGarbageIfShould();
		SetOnlineOfflineModeAppropriately();
		showing = true;

		FrontendScreen me = GetComponent<FrontendScreen>();
		navigation.ClearStack(me);
		heroesManager.RefreshHeroesCount();

		// The && stops GoOfflineIfShould from being called when already offline. The historical
		// battle check runs only if that call leaves the client online.
		if (onlineClient.Online() && !onlineClient.GoOfflineIfShould())
		{
			matchmaking.CheckForHistoricalBattle();	
		}

		AddCampaignModeEvent();
		SetupSettings();
		navigation.ProcessNotifications();
		StartSheenAnimations();
		playerData.SetTopBarValues();
		authenticationManager.Hide();
		events.IncrementEvents("Login");

		// Each display starts on the menu group, so returning to the main menu never lands in the
		// battle group.
		ShowButtonGroup(menuButtons);

		// This check runs after the buttons are wired, so the buttons are set up even when rewards
		// take over.
		jumpToRewards = ShouldJumpToOnlineSeasonEnd();
		if (!jumpToRewards)
		{
			if (!tutorialManager.Paused())
			{
				// Invoke finds the method by its name string, so renaming StartTutorial breaks
				// this without a compile error.
				Invoke("StartTutorial", 0.001f); // Otherwise, screen does not show yet.
			}
			SetOnlineText();
			SetTheme();
		}
	}

	private void ShowButtonGroup(GameObject group)
	{
		// Both groups are hidden first so that exactly one is active afterwards.
		menuButtons.SetActive(false);
		battleButtons.SetActive(false);
		buttonGroup = group;
		buttonGroup.SetActive(true);
		if (group == battleButtons)
		{
			ShowBackButton();
		}
		else
		{
			HideBackButton();
		}
		// SetupButtons must run before ProcessNotifications. AddNotification hides the badge of
		// any non-interactable button, and the availability pass is what sets interactable.
		SetupButtons();
		ProcessNotifications();
	}

	private void ShowBackButton()
	{
		navigation.ShowBackButton(() =>
		{
			ShowButtonGroup(menuButtons);
		});
	}

	private void HideBackButton()
	{
		navigation.HideBackButton();
	}

	private void ClearPoolAndCollectGarbageIfShould()
	{
		clearPoolCount++;
		// The counter increments on each Showing. For example, with a configured count of 3, the
		// pool clears on the 3rd, 6th and later multiples, while GC.Collect runs every time.
		if (clearPoolCount >= DataManager.IntConstants["C_ClearPoolIterationCount"])
		{
			Pooler.ClearFreePool(Pooler.PoolType.NonBattleOnly);
			clearPoolCount = 0;
		}
		System.GC.Collect();
	}

	private void SetOnlineOfflineModeAppropriately()
	{
		// Only ever moves to offline, when the save is in online mode but online play isn't
		// possible. Nothing here switches back to online.
		if (playerData.GetDataMode() == PlayerData.DataMode.Online && !onlineClient.CanPlayOnline())
		{
			onlineClient.GoOffline(true);
		}
	}

	private void Shown()
	{
		if (shown)
		{
			return;
		}
		
		shown = true;		
		shopManager.UnlockDLC(); // Once the mainmenu is up, we can initialise our shop safely.

		// Rewards take the place of notifications, friends data and the leaderboard reward test
		// for this display.
		if (jumpToRewards)
		{
			onlineClient.ShowSeasonRewards();
			return;
		}

		ProcessNotifications();
		
		// Friends data is fetched only for an authenticated real user.
		if (onlineClient.Authenticated() && onlineClient.HaveRealUser())
		{
			friendsScreen.PopulateData(true, true);
		}

		DataManager.Instance.leaderboard.TestRewards();
	}

	private void AddCampaignModeEvent()
	{
		campaignButton.AddBeforeNavigatedCallback(SetCampaignMode);
	}

	private void RemoveCampaignModeEvent()
	{
		campaignButton.RemoveBeforeNavigatedCallback(SetCampaignMode);
	}

	/// <summary>
	/// Puts the map in Campaign mode just before the campaign button navigates, so an earlier elite
	/// click can't leave it in Elite mode. It then registers itself again.
	/// </summary>
	private void SetCampaignMode()
	{
		CampaignMap map = campaignButton.toScreen.GetComponent<CampaignMap>();
		map.SetMode(MissionsManager.Modes.Campaign);
		AddCampaignModeEvent();
	}

	private void SetupButtons()
	{
		// Handlers are removed first, so switching groups doesn't stack them. Availabilities run
		// after the online events, so a locked season feature overrides the interactable flag
		// AddOnlineButtonClickEvents just set.
		RemoveButtonClickEvents();
		AddOnlineButtonClickEvents();
		AddButtonAvailabilities();

		ButtonEvents.AddClickEvent(friendsButton.GetButton(), ClickedFriends);
		ButtonEvents.AddClickEvent(leaderboardsButton.GetButton(), ClickedLeaderboards);

		ButtonEvents.AddClickEvent(battleButton.GetButton(), ClickedStartBattle);
		ButtonEvents.AddClickEvent(campaignButton.GetButton(), ClickedCampaign);
		ButtonEvents.AddClickEvent(eliteCampaignButton.GetButton(), ClickedEliteCampaign);

		// The arena container is visible, and its button wired, only while online.
		if (onlineClient.Online())
		{
			arenaContainer.SetActive(true);
			ButtonEvents.AddClickEvent(arenaButton.GetButton(), ClickedPVP);
		}
		else
		{
			arenaContainer.SetActive(false);
		}
	}

	private void RemoveButtonClickEvents()
	{
		RemoveOnlineButtonClickEvents();

		ButtonEvents.RemoveClickEvent(friendsButton.GetButton());
		ButtonEvents.RemoveClickEvent(leaderboardsButton.GetButton());

		ButtonEvents.RemoveClickEvent(battleButton.GetButton());
		ButtonEvents.RemoveClickEvent(campaignButton.GetButton());
		ButtonEvents.RemoveClickEvent(eliteCampaignButton.GetButton());
		ButtonEvents.RemoveClickEvent(arenaButton.GetButton());
	}

	private void ClickedFriends()
	{
		// Navigates only when the call returns false. When it returns true, its callback later
		// restarts the menu or resumes StartTutorial.
		if (!ShowAuthenticationAndConflictIfShould())
		{
			navigation.ShowScreen("friends");
		}
	}

	private void ClickedLeaderboards()
	{
		if (!ShowAuthenticationAndConflictIfShould())
		{
			navigation.ShowScreen("leaderboard");
		}
	}

	private void ClickedCampaign()
	{
		ShowCampaign(MissionsManager.Modes.Campaign);
	}

	private void ClickedEliteCampaign()
	{
		ShowCampaign(MissionsManager.Modes.Elite);
	}

	private void ShowCampaign(MissionsManager.Modes mode)
	{
		CampaignMap map = campaignScreen.GetComponent<CampaignMap>();
		map.SetMode(mode);
		navigation.ShowScreen(campaignScreen);
	}

	private void ClickedPVP()
	{
		if (!onlineClient.Online())
		{
			onlineClient.ClickedSeason();
		}
		else
		{
			onlineClient.ShowChallenges();
		}
	}

	private void ClickedStartBattle()
	{
		// After the tutorial is accepted but before the Mission3 flag is set, Start Battle goes
		// straight to the campaign map instead of opening the battle group.
		if (playerData.GetTutorialFlag("TutorialAccept") && !playerData.GetTutorialFlag("Mission3"))
		{
			navigation.ShowScreen(campaignScreen);
		}
		else
		{
			ShowButtonGroup(battleButtons);
		}
	}

	private void AddButtonAvailabilities()
	{
		// The season button is locked only while offline.
		if (onlineClient.Offline())
		{
			AddButtonAvailability(seasonButton, "Online", false);
		}

		// Only the active group is updated, and buttons in the hidden group keep their last state.
		if (buttonGroup == menuButtons)
		{
			AddButtonAvailability(relicsButton, "Relics", true);
			AddButtonAvailability(merchantButton, "Merchant", true);
			AddButtonAvailability(chestsButton, "Chests", true);
		}
		else if (buttonGroup == battleButtons)
		{
			AddButtonAvailability(eliteCampaignButton, "Elite", false);
			AddButtonAvailability(trialsButton, "Trial1", false);
			AddButtonAvailability(timedMissionsButton, "Timed1", false);
			AddButtonAvailability(crusadeButton, "Crusades", false);
			AddButtonAvailability(arenaButton, "Online", false);
		}
	}

	/// <summary>
	/// There are three outcomes. If the feature is available and unlocked, the button is
	/// interactive and the padlock shows only while its unlock animation plays. If it is allowed in
	/// this data mode but still locked, the padlock starts the "Lock" tutorial when
	/// forceShowUnlocks is set and "Lock_NoUnlocks" otherwise. If it isn't allowed in this mode,
	/// the padlock shows the can't-play message.
	/// </summary>
	private void AddButtonAvailability(FrontendButton button, string featureId, bool forceShowUnlocks)
	{
		Button button1 = button.GetComponent<Button>();
		if (button1 == null)
		{
			return;
		}

		if (button.padlockButton == null)
		{
			// This shouldn't happen, but if it does, don't die horribly.
			return;
		}
		Button padlockButton = button.padlockButton;

		// FeatureJustUnlocked consumes a one-shot flag, so the unlock animation plays at most once
		// per unlock.
		bool unlockJustAvailable = FeatureJustUnlocked(featureId);
		bool availableToPlay = playerData.FeatureAvailableInDataMode(featureId, playerData.GetDataMode());
		if (availableToPlay && playerData.FeatureAvailable(featureId))
		{
			padlockButton.gameObject.SetActive(unlockJustAvailable);
			if (unlockJustAvailable)
			{
				button.PlayUnlockAnimation();
			}
			padlockButton.interactable = false;
			button1.interactable = true;
			// Clears a padlock handler left over from a pass where the feature was still locked.
			ButtonEvents.RemoveClickEvent(padlockButton);
		}
		else
		{
			button1.interactable = false;
			padlockButton.gameObject.SetActive(true);
			padlockButton.interactable = true;

			if (availableToPlay)
			{
				if (forceShowUnlocks)
				{
					ButtonEvents.AddClickEvent(padlockButton, ClickedPadlock);
				}
				else
				{
					ButtonEvents.AddClickEvent(padlockButton, ClickedPadlockNoUnlocks);
				}
				button.PlayLockedAnimation();
			}
			else
			{
				ButtonEvents.AddClickEvent(padlockButton, ShowCantPlayFeature);
				button.PlayUnlockedAnimation();
			}
		}
	}

	private void AddOnlineButtonClickEvents()
	{
		Button seasonButton1 = seasonButton.GetButton();
		Button nonSeasonButton1 = nonSeasonButton.GetButton();

		// Only one of the two season buttons is interactive at a time. Offline it is seasonButton
		// and online it is nonSeasonButton, and both open ClickedSeason.
		if (onlineClient.Offline())
		{
			nonSeasonButton1.interactable = false;
			seasonButton1.interactable = true;
			ButtonEvents.AddClickEvent(seasonButton1, ClickedSeason);
		}
		else
		{
			seasonButton1.interactable = false;
			nonSeasonButton1.interactable = true;
			ButtonEvents.AddClickEvent(nonSeasonButton1, ClickedSeason);
		}
	}

	private void RemoveOnlineButtonClickEvents()
	{
		ButtonEvents.RemoveClickEvent(nonSeasonButton.GetButton());
		ButtonEvents.RemoveClickEvent(seasonButton.GetButton());
	}

	private void ClickedSeason()
	{
		if (!onlineClient.ClickedSeason())
		{
			// The syncing popup gets ClickedSeason back as its callback, so the attempt repeats
			// after syncing and shows the popup again if it fails again.
			authenticationManager.ShowSyncingPopup(ClickedSeason);
		}
	}

	private bool ShouldJumpToOnlineSeasonEnd()
	{
		// The jump happens only when online, the season has ended and the rewards haven't failed.
		// When they have failed, the normal menu flow runs instead.
		if (!(onlineClient.Online() && onlineClient.SeasonEnded()))
		{
			return false;
		}

		if (onlineClient.SeasonRewardsHaveFailed())
		{
			return false;	
		}

		return true;
	}

	private bool FeatureJustUnlocked(string featureId)
	{
		// The padlock flag is featureId plus padlockSuffix, for example "Relics" plus the suffix.
		// It is checked and then locked, so this returns true once until something sets the flag
		// again.
		string padlockId = featureId + UpgradesManager.padlockSuffix;
		bool available = playerData.FeatureAvailable(padlockId);
		if (available)
		{
			playerData.LockFeature(padlockId);
		}
		return available;
	}

	private void ProcessNotifications()
	{
		AddNotification(nonSeasonNotification, "nonSeason", nonSeasonButton);
		AddNotification(seasonNotification, "season", seasonButton);

		if (buttonGroup == menuButtons)
		{
			AddNotification(unlocksNotification, "upgrades", unlocksButton);
			AddNotification(relicsNotification, "relics", relicsButton);
			AddNotification(merchantNotification, "merchant", merchantButton);
			AddNotification(chestsNotification, "chests", chestsButton);
			AddNotification(friendsNotification, "friends", friendsButton);
			AddNotification(leaderboardsNotification, "leaderboards", leaderboardsButton);
			AddNotification(battleNotification, "battle", battleButton);
		}
		else if (buttonGroup == battleButtons)
		{
			AddNotification(campaignNotification, "battle", campaignButton);
			AddNotification(trialsNotification, "trials", trialsButton);
			AddNotification(timedMissionsNotification, "timed", timedMissionsButton);
			AddNotification(crusadeNotification, "crusade", crusadeButton);
			AddNotification(arenaNotification, "arena", arenaButton);
		}
	}

	private void AddNotification(MainMenuNotification notification, string screenType, FrontendButton button)
	{
		Button button1 = button.GetComponent<Button>();
		// The badge is hidden on every non-interactable button, so locked features never show a
		// count.
		if (!button1.interactable)
		{
			notification.gameObject.SetActive(false);
			return;
		}

		bool show = false;
		string text = string.Empty;
		// "battle" serves both battleButton and campaignButton, so each shows "!" when valid
		// snapshots exist. Keys with no case, such as "season" or "relics", return early and leave
		// the badge as it was.
		switch (screenType)
		{
			case "trials":
				int trial1Missions = trials.NumberAvailable();
				if (trial1Missions > 0)
				{
					show = true;
					text = trial1Missions.ToString();
				}
				break;
			case "timed":
				int timedMissions = timed.NumberAvailable();
				if (timedMissions > 0)
				{
					show = true;
					text = timedMissions.ToString();
				}
				break;
			case "crusade":
				if (!playerData.HasPlayedCrusadeSinceItRefreshed())
				{
					show = true;
					text = "!";
				}
				break;
			case "chests":
				if (playerData.FreeChestDue())
				{
					show = true;
					text = "!";
				}
				break;
			case "upgrades":
				int numLocked = upgrades.NumberOfUpgradesAvailable();
				if (numLocked > 0)
				{
					show = true;
					text = numLocked.ToString();
				}
				break;
			case "arena":
				// This call sets show through the ref argument and returns the badge text.
				text = pvpChallenges.HistoricalBattlesNotificationText(ref show);
				break;
			case "battle":
				int missions = playerData.GetNumValidSnapshots();
				if (missions > 0)
				{
					show = true;
					text = "!";
				}
				break;
			case "friends":
				int numGifts = friendsScreen.GetNumGiftsWaiting();
				if (numGifts > 0)
				{
					show = true;
					text = numGifts.ToString();
				}
				break;
			default:
			    return;
		}

		// Text is written only when the badge is shown, and a hidden badge keeps its old text.
		notification.gameObject.SetActive(show);
		if (show)
		{
			notification.SetText(text);
		}
	}

	/// <summary>
	/// Each popup step returns early and hands StartTutorial on as its close callback, so the chain
	/// reruns from the top. The shownDailyLogin and shownSpecialEvents flags stop those steps from
	/// repeating.
	/// </summary>
	private void StartTutorial()
	{
		// The daily login shows only offline, once per display, and only when a reward is waiting
		// to be claimed.
		if (onlineClient.Offline() && !shownDailyLogin && !navigation.CameFromScreen("dailylogin") && dailyLoginManager.RewardAvailableToClaim())
		{
			shownDailyLogin = true;
			dailyLogin.Show(StartTutorial);	
			return;
		}

		if (ProcessSpecialEvents(StartTutorial))
		{
			// Show the event popup first.
			return;
		}

		// Control continues to the conflict check below whether or not a tutorial started here.
		if (!tutorialManager.StartTutorial("FrontEnd"))
		{
			// No Tutorial, so show collected popup...
			if (playerData.GetInactiveRelics() > 0)
			{
				tutorialManager.StartTutorial("Collected Relic", () =>
				{
					StartTutorial();
				});
			}
		}

		// After the conflict is resolved, the backup is saved. If remote data replaced the local
		// save, the menu restarts so it rebuilds from the new data.
		bool showingAuthConflict = authenticationManager.ShowConflictPopupIfShould(string.Empty, () =>
		{
			SaveBackup();
			if (authenticationManager.saveConflictPanel.DidUseRemoteData())
			{
				Clear();
				Showing();
			}
		});

		if (!showingAuthConflict)
		{
			// What's new appears only when no conflict popup is up, and ShowWhatsNewIfShould adds
			// its own checks for tutorials and choices.
			ShowWhatsNewIfShould();
		}
	}

	private void SaveBackup()
	{
		// Won't always show if already logged in.  e.g. logged in, then offline, then back into main menu
		// So, we must make sure we back up the data even if the user doesn't log in during the session.
		if (!savedBackup && !tutorialManager.Showing() && showing) 
		{
			dataManager.SaveBackup();
			savedBackup = true;
		}
	}

	private void ClickedPadlock()
	{
		tutorialManager.StartTutorial("Lock");
	}

	private void ClickedPadlockNoUnlocks()
	{
		tutorialManager.StartTutorial("Lock_NoUnlocks");
	}

	public void ShowCantPlayFeature()
	{
		if (messageText != null)
		{
			messageText.text = Localisation.LocString("ONLINE_HEROES_BUSY");
		}
		if (messagePanel != null)
		{
			messagePanel.SetActive(true);
		}
	}

	/// <summary>
	/// Called on every Showing. It rewires the settings buttons, loads the stored audio and
	/// notation states, and leaves the panel closed.
	/// </summary>
	private void SetupSettings()
	{
		ButtonEvents.AddClickEvent(settingsButton, ClickedSettings);
		ButtonEvents.AddClickEvent(authButton, ClickedAuthenticate);
		ButtonEvents.AddClickEvent(introButton, ClickedIntro);
		ButtonEvents.AddClickEvent(creditsButton, ClickedCredits);

		// Toggles read "on" when not muted, so each state is the inverse of its mute flag.
		soundToggle.SetInitialState(! dataManager.audioManager.MutedUI());
		soundToggle.OnToggled(SoundToggled);
		musicToggle.SetInitialState(! dataManager.audioManager.MutedMusic());
		musicToggle.OnToggled(MusicToggled);

		scientificToggle.isOn = dataManager.scientificNotation;
		scientificToggle.onValueChanged.AddListener((newValue) =>
		{
			ScientificToggled(newValue);
		});
		// Applied once right away so the top bar matches the stored notation before any toggle.
		ScientificToggled(dataManager.scientificNotation);

		HideSettings();
	}

	private void HideSettings()
	{
		settingsPanel.SetActive(false);
	}

	private void ClickedSettings()
	{
		settingsPanel.SetActive(true);
		SetupDLCInstalled();

		SetAuthButtonActivation();
	}

	private void SetupDLCInstalled()
	{
		// The DLC text is always hidden when settings open.
		dlcInstalledText.gameObject.SetActive(false);
	}

	// Returns whether or not we're currently logged in!
	private bool SetAuthButtonActivation()
	{
		// Logged in means a real user who is also authenticated. In that case the auth button's
		// parent is hidden and the name is shown if one exists.
		if (onlineClient.HaveRealUser() && onlineClient.Authenticated())
		{
			authButton.transform.parent.gameObject.SetActive(false);
			string name = playerData.GetPlayerName();
			if (!string.IsNullOrEmpty(name))
			{
				usernameText.gameObject.SetActive(true);
				string prefix = Localisation.LocString("LOGGED_IN_AS") + ":\n";
				string whole = prefix;
				// Builds a TextMeshPro rich-text colour tag from usernameColor, giving the
				// localised prefix, a line break, then the name in that colour.
				whole += "<color=" + ColorHelper.RGBToHex(usernameColor) +">" + name;
				usernameText.text = whole;
			}
			else
			{
				usernameText.gameObject.SetActive(false);
			}
			return true;
		}
		else
		{
			authButton.transform.parent.gameObject.SetActive(true);
			usernameText.gameObject.SetActive(false);
			return false;
		}
	}

	private bool SoundToggled(bool shouldPlay)
	{
		// Returns the requested state unchanged as the toggle's result.
		dataManager.audioManager.MuteUI(! shouldPlay);
		return shouldPlay;
	}

	private bool MusicToggled(bool shouldPlay)
	{
		dataManager.audioManager.MuteMusic(! shouldPlay);
		FrontendScreen me = GetComponent<FrontendScreen>();
		navigation.ResetMusicVolume(me);
		return shouldPlay;
	}

	private void ScientificToggled(bool newValue)
	{
		dataManager.SetScientificNotation(newValue);
		playerData.SetTopBarValues();
	}

	private bool ProcessSpecialEvents(System.Action onClosed)
	{
		// These two calls run every time, even when no popup follows, so any earlier close
		// handlers are removed.
		specialEvents.StartEventIfShould();
		HideEventsPopup();

		if (shownSpecialEvents)
		{
			return false;
		}

		if (tutorialManager.Showing())
		{
			return false;
		}

		// The popup needs the UnlockedHero flag and an "EventPopup1" constant that is present and
		// true. "EventPopup1ButtonShop" is optional and defaults to false.
		if (! playerData.GetTutorialFlag("UnlockedHero"))
		{
			return false;
		}

		string constId = "EventPopup1";
		if (! DataManager.BoolConstants.ContainsKey(constId))
		{
			return false;
		}

		bool show = DataManager.BoolConstants[constId];
		if (! show)
		{
			return false;
		}

		bool showButton = false;
		if (DataManager.BoolConstants.ContainsKey(constId + "ButtonShop"))
		{
			showButton = DataManager.BoolConstants[constId + "ButtonShop"];
		}

		ShowSpecialEventPopup(showButton, onClosed);
		return true;
	}

	private void ShowSpecialEventPopup(bool showButton, System.Action onClosed)
	{
		shownSpecialEvents = true;

		System.Action closedFunc = onClosed; // callback info 'this' if we don't do this.
		// Each close button gets a handler that hides the popup and then runs the callback.
		// HideEventsPopup removes these handlers again.
		foreach(Button button in eventCloseButtons)
		{
			ButtonEvents.AddClickEvent(button, () =>
			{
				HideEventsPopup();
				if (closedFunc != null)
				{
					closedFunc();
				}
			});
		}

		eventTextA.text = Localisation.LocString("EventPopup1A");
		eventTextB.text = Localisation.LocString("EventPopup1B");
		eventButtonText.text = Localisation.LocString("EventPopup1Button");
		eventPopup.SetActive(true);

		if (showButton == true)
		{
			eventButtonContainer.SetActive(true);
		}
		else
		{
			eventButtonContainer.SetActive(false);
		}
	}

	private void HideEventsPopup()
	{
		foreach(Button button in eventCloseButtons)
		{
			ButtonEvents.RemoveClickEvent(button);
		}

		eventPopup.SetActive(false);
	}

	public bool ShowAuthenticationAndConflictIfShould()
	{
		// After authentication, the menu restarts if remote data was used. Otherwise the popup
		// chain resumes.
		return authenticationManager.ShowAuthenticationAndConflictIfShould(false, () =>
		{
			if (authenticationManager.saveConflictPanel.DidUseRemoteData())
			{
				Clear();
				Showing();	
			}
			else
			{
				StartTutorial();
			}
		}
		);
	}

	private void ClickedAuthenticate()
	{
		HideSettings();
		spinner.SetActive(true);
		authenticationManager.AuthenticateOrPromptAndDownloadDataIfShould(false, () =>
		{
			spinner.SetActive(false);
			// The || stops SetAuthButtonActivation from running when remote data was used. The
			// menu restarts when remote data was used or the user is now logged in.
			if (authenticationManager.saveConflictPanel.DidUseRemoteData() || SetAuthButtonActivation())
			{
				Clear();
				Showing();
			}
		}
		);
	}
	
	private void ClickedIntro()
	{
		// Only the intro clears the log file. Both intro and credits set ShowIntroAgain and open
		// the "intro" screen.
		OurLog.ClearLogFile();
		intro.SetupIntro();
		playerData.SetTutorialFlag("ShowIntroAgain", true);
		navigation.ShowScreen("intro");
	}

	private void ClickedCredits()
	{
		intro.SetupCredits();
		playerData.SetTutorialFlag("ShowIntroAgain", true);
		navigation.ShowScreen("intro");
	}

	private void StartSheenAnimations()
	{
		foreach(Animator sheen in padlockSheens)
		{
			// Each sheen starts at a random normalised time between 0 and 1, so the sheens don't
			// animate in step.
			sheen.Play(0, -1, RandomHelper.Range(0.0f, 1.0f));
		}
	}

	private void SetOnlineText()
	{
		// Clear sets showing to false, which ends the once-a-second refresh loop.
		if (!this.showing)
		{
			// User has changed fragments; stop.
			return;
		}

		string text = onlineClient.PortalText();
		seasonButton.text.text = text;
		// Re-queues itself by name every second while the menu is showing.
		Invoke("SetOnlineText", 1);
	}

	public void SetTheme()
	{
		if (backdrop == null)
		{
			OurLog.LogWarning("MainMenu Backdrop not found!");
			return;
		}

		// Online uses the night backdrop and offline uses the day backdrop.
		if (onlineClient.Online())
		{
			backdrop.SetMode(Backdrop.BackdropMode.Night);
		}
		else
		{
			backdrop.SetMode(Backdrop.BackdropMode.Day);
		}

		// Top bar icons are hidden unless the top bar is showing settings.
		if (!topBar.ShowingSettings())
		{
			topBar.DisplayIcons(false);
		}
	}

	private void ShowWhatsNewIfShould()
	{
		if (whatsNewPanel == null)
		{
			return;
		}

		if (tutorialManager.Showing())
		{
			return;
		}

		if (authenticationManager.ChoiceShowing())
		{
			// Don't show people two popups at once!
			return;
		}

		bool show = false;
		string heading = string.Empty;
		string text = string.Empty;
		// Reads the offline save whatever the current mode. The filtered-data notice takes
		// priority over what's new and is cleared once shown.
		var saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		if (saveData.showFilteredMessage)
		{
			saveData.showFilteredMessage = false;
			show = true;
			heading = Localisation.LocString("DATA_FILTERED_HEADING");
			text = Localisation.LocString("DATA_FILTERED_CHANGES");
		}
		else
		{
			// For example, a stored 1.2 against a current 1.3 stores 1.3 and shows the changes.
			// The stored version is updated even when the text is empty, so that version's notice
			// is skipped for good.
			float version = SaveManager.GetPlayerDataValueFloat(SaveManager.DataKeyWhatsNew);
			if (version < dataManager.currentVersion)
			{
				SaveManager.SetPlayerDataValue(SaveManager.DataKeyWhatsNew, dataManager.currentVersion);
				heading = Localisation.LocString("WHATS_NEW_HEADING");
				text = Localisation.LocString("WHATS_NEW_CHANGES");
				if (!string.IsNullOrEmpty(text))
				{
					show = true;
				}
			}			
		}

		if (show)
		{
			// Closing what's new restarts the menu through Clear and Showing.
			ButtonEvents.AddClickEvent(whatsNewButton, () =>
			{
				Clear();
				Showing();
			});
			whatsNewHeading.text = heading;
			whatsNewText.text = text;
			whatsNewPanel.SetActive(true);
		}
	}

	public void Clear()
	{
		// Does nothing unless the menu is showing. It resets showing, shown and shownDailyLogin,
		// but not shownSpecialEvents or savedBackup.
		if (!showing)
		{
			return;
		}

		HideEventsPopup();
		authenticationManager.Hide();
		RemoveButtonClickEvents();
		RemoveCampaignModeEvent();
		HideWhatsNew();

		showing = false;
		shown = false;
		shownDailyLogin = false;
	}

	private void HideWhatsNew()
	{
		if (whatsNewPanel != null)
		{
			whatsNewPanel.SetActive(false);
		}
		// The button handler is removed even when the panel is missing.
		ButtonEvents.RemoveClickEvent(whatsNewButton);
	}
}
