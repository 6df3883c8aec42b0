/*
 * Drives the campaign map screen: when its FrontendScreen starts showing, it either waits to
 * resume a suspended battle or picks a campaign and builds the maps for it. Two MapScroll objects,
 * currentMap and nextMap, swap roles on each animated transition, while crusade mode uses
 * crusadeMap alone and has no navigation buttons or swipes. The showing and shown flags make each
 * showing callback run once per display until Clear, the hiding callback, resets them; cleared
 * guards the pruning of loaded campaigns in the same way. campaignIndex is the displayed campaign,
 * and the buttons and swipes step from it. Moving to the following campaign is offered only when
 * the displayed one has its last mission completed, or when dataManager.missionsCheat is set.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;
using TMPro;

public class CampaignMap : MonoBehaviour
{
	/// <summary>
	/// Number of the campaign on the map. A value of -1 or below means none, and Clear,
	/// HideOrShowNavigationButtons and the swipe handlers then skip their campaign work.
	/// </summary>
	public int campaignIndex = 1;
	public DataManager dataManager;
	public PlayerData playerData;
	public FrontendNavigation navigation;
	public MissionInfo missionInfo;
	public MissionsManager missions;
	public Crusade crusade;
	public TutorialManager tutorialManager;
	public TimeManager timeManager;
	public OnlineClient onlineClient;
	public MainMenu mainMenu;
	public ItemsManager itemsManager;
	public HeroesManager heroesManager;
	public SwipeDetector swipe;
	public Button nextButton;
	public Button previousButton;
	public TextMeshProUGUI campaignNameText;
	/// <summary>
	/// Delay before the map advances by itself to the next campaign, used only when the final
	/// mission of a campaign was just completed.
	/// </summary>
	public static float secondsBeforeAutoScroll = 4;
	public MissionsManager.Modes mode = MissionsManager.Modes.Campaign;
	
	public GameObject bossEffectPrefab;
	
	public MapMissionButton prefabUnavailable;
	public MapMissionButton prefabNext;
	public MapMissionButton prefabPerfect;
	public MapMissionButton prefabCompleted;
	public MapMissionButton prefabBoss;
	
	public MapMissionButton prefabChestUnavailable;
	public MapMissionButton prefabChestAvailable;
	public MapMissionButton prefabChestOpened;
	
	public MapMissionButton prefabChestBigUnavailable;
	public MapMissionButton prefabChestBigAvailable;
	public MapMissionButton prefabChestBigOpened;

	public AudioSource slotClickSound;
	public AudioSource slotExplodeSound;
	
	public FrontendScreen nextScreen;
	
	public MapScroll currentMap;
	public MapScroll nextMap;

	public MapScroll crusadeMap;
	public RectTransform crusadeContent;

	/// <summary>
	/// Set once missions have pruned loaded campaigns. CompleteShowingSequence resets it, so
	/// pruning happens at most once per display.
	/// </summary>
	private bool cleared = false;
	private bool showing = false;
	private bool shown = false;

	void Awake()
	{
		AddShowingCallback();
	}

	void Start()
	{
		AddButtonClickEvents();
	}

    public void AddShowingCallback()
    {
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
		{
			screen.AddShowingCallback(Showing, true);
			screen.AddShownCallback(Shown, true);
			screen.AddHidingCallback(Clear);
		}
    }

	void Showing()
	{
		if (showing)
		{
			return;
		}
		showing = true;

		// While a suspended battle is pending, the map is not built here. Shown attempts the jump
		// instead and builds the map only if the jump fails.
		if (ShouldJumpToBattleInfo())
		{
			return;
		}

		CompleteShowingSequence();
	}

	void CompleteShowingSequence()
	{
		cleared = false;
		InitMaps();
		InitWithCurrentCampaign();
		AddSwipeDetection();
	}

	void Shown()
	{
		if (shown)
		{
			return;
		}
		shown = true;

		if (ShouldJumpToBattleInfo())
		{
			// Invoke defers the jump by 0.01 seconds, so it runs after this shown callback has
			// returned.
			Invoke("JumpToBattleInfo", 0.01f);
		}
	}

	void JumpToBattleInfo()
	{
		if (!DoJumpToBattleInfo())
		{
			// Reached when no valid snapshot exists for this mode, its mission cannot be found, or
			// the mission info object has no FrontendScreen. The map is then built as if no battle
			// were pending.
			CompleteShowingSequence();
		}
	}

	void Clear()
	{
		CampaignData campaign = null;
		// Keeps the displayed campaign while missions discards the others. With no campaign index,
		// null is passed instead.
		if (campaignIndex > -1)
		{
			campaign = missions.GetCampaign(campaignIndex, mode);
		}
		ClearCampaignsButThis(campaign);
		
		currentMap.FullClear();
		nextMap.FullClear();

		crusadeMap.FullClear();

		RemoveSwipeDetection();
		
		heroesManager.ClearPortraits();
		itemsManager.ClearIcons();
		
		// Resetting both flags lets the next display run Showing and Shown again.
		showing = false;
		shown = false;
	}

	public void SetMode(MissionsManager.Modes newMode)
	{
		mode = newMode;
	}

	void ClearCampaignsButThis(CampaignData butThis)
	{
		if (cleared)
		{
			return;
		}
		cleared = true;

		missions.ClearUselessCampaigns(butThis);
	}
	
	void InitMaps()
	{
		if (mode == MissionsManager.Modes.Crusade)
		{
			currentMap.gameObject.SetActive(false);
			nextMap.gameObject.SetActive(false);
			crusadeMap.gameObject.SetActive(true);
		}
		else
		{
			crusadeMap.gameObject.SetActive(false);
			currentMap.gameObject.SetActive(true);
			nextMap.gameObject.SetActive(true);
			currentMap.Init(MapScroll.ScrollPosition.On);
			nextMap.Init(MapScroll.ScrollPosition.Top);
		}
	}

	/// <summary>
	/// Picks the campaign to open on. Outside crusade, the completed count (at least 1) selects a
	/// campaign, and its last completed mission is found. Example: campaign 3 has 10 missions and
	/// mission 10 is completed with justCompleted set, so campaign 3 is shown and showNext
	/// schedules the move to campaign 4. In crusade, crusade.Init supplies the number.
	/// </summary>
	void InitWithCurrentCampaign()
	{
		int index = 1;
		bool showNext = false;
		bool isCrusade = false;
		CampaignData campaign = null;

		if (IsCrusade())
		{
			isCrusade = true;
		}

		if (isCrusade)
		{
			index = crusade.Init();
		}
		else
		{
			index = playerData.GetNumCampaignsCompleted(mode);
			if (index < 1)
			{
				index = 1;
			}
			
			campaign = missions.GetCampaign(index, mode);
			List<MissionData> campaignMissions = campaign.missions;
			MissionData lastCompleted = null;
			for (int i = 0; i < campaignMissions.Count; ++i)
			{
				MissionData mission = campaignMissions[i];
				if (mission.stateCompleted)
				{
					lastCompleted = mission;
				}
			}
			
			index = campaign.number;
			showNext = false;
			if (lastCompleted != null && lastCompleted.number == campaignMissions.Count)
			{
				index = (int)lastCompleted.campaignNumber;
				if (lastCompleted.justCompleted)
				{
					showNext = true;
				}
				else
				{
					++index;
				}
			}
		}

		// Unless an automatic advance is scheduled, the last played campaign replaces the index
		// worked out above.
		if (!isCrusade && !showNext)
		{
			index = playerData.GetLastPlayedCampaignIndex(mode);
		}
		
		campaign = missions.GetCampaign(index, mode);
		InitWithCampaign(campaign, false);
		
		if (showNext)
		{
			// ForceShowNextCampaign starts the tutorial itself after advancing. Otherwise the
			// "Campaign" tutorial starts almost at once.
			Invoke("ForceShowNextCampaign", secondsBeforeAutoScroll);
		}
		else
		{
			Invoke("StartTutorial", 0.001f);
		}
	}

	void StartTutorial()
	{
		tutorialManager.StartTutorial("Campaign");
	}

	/// <summary>
	/// For Campaign and Elite, if the previous campaign is not defeated, the method calls itself on
	/// that previous campaign. It therefore settles on the earliest requested-or-lower campaign
	/// whose predecessor is defeated. Example: asking for 5 when 4 is unfinished and 3 is finished
	/// shows 4. Every call updates the buttons, the title and the saved last campaign.
	/// </summary>
	public void InitWithCampaign(CampaignData campaign, bool transition)
	{
		if (IsCrusade())
		{
			campaignIndex = campaign.number;
			crusadeMap.InitWithCampaign(campaign, null, false);
		}
		else
		{
			// have we unlocked this campaign?
			if (campaign.mode == MissionsManager.Modes.Campaign || campaign.mode == MissionsManager.Modes.Elite)
			{
				if (campaign.number > 1 && !CampaignDefeated(missions.GetCampaign(campaign.number - 1, campaign.mode)))
				{
					campaign = missions.GetCampaign(campaign.number - 1, campaign.mode);
					InitWithCampaign(campaign, transition);
					return;
				}
			}

			// Animation happens only when the number changes. Moving to a lower number sets
			// reverse, which TransitionMap treats as moving up.
			if (transition && campaignIndex != campaign.number)
			{
				bool reverse = false;
				if (campaign.number < campaignIndex)
				{
					reverse = true;
				}
				campaignIndex = campaign.number;
				TransitionMap(campaign, reverse);
			}
			else
			{
				campaignIndex = campaign.number;
				currentMap.InitWithCampaign(campaign, null, false);
			}
		}

		HideOrShowNavigationButtons(campaign);

		if (campaign.mode != MissionsManager.Modes.Crusade)
		{
			// Crusade skips the pruning of far-away campaigns.
			missions.ClearFarAwayCampaigns(campaignIndex);
		}

		SetCampaignName(campaign);

		// Each call stores this campaign as the last played and saves. InitWithCurrentCampaign
		// reads that value on the next display.
		playerData.SetLastCampaign(campaign.mode, campaign.number);
		dataManager.Save();
	}

	/// <summary>
	/// Schedules SwipedUp, which moves to the previous campaign, 1.5 seconds later. All of these
	/// must hold: Campaign mode, Elite feature available, client offline, ViewedElite flag unset,
	/// and no tutorial showing.
	/// </summary>
	void ShowEliteTutorialIfShould(CampaignData campaign)
	{
		if (mode != MissionsManager.Modes.Campaign)
		{
			return;
		}

		if (!playerData.FeatureAvailable("Elite"))
		{
			return;
		}

		if (onlineClient.Online())
		{
			return;
		}

		// tutorial already seen
		if (playerData.GetTutorialFlag("ViewedElite"))
		{
			return;
		}

		if (tutorialManager.Showing())
		{
			return;
		}

		Invoke("SwipedUp", 1.5f);
	}

	void SetCampaignName(CampaignData campaign)
	{
		if (campaignNameText == null)
		{
			return;
		}

		campaignNameText.gameObject.SetActive(true);
		// The key is the mode name in upper case plus "_CAMPAIGN". Example: Elite mode, campaign
		// 2, gives the localized ELITE_CAMPAIGN text followed by " 2".
		string name = Localisation.LocString(campaign.mode.ToString().ToUpper() + "_CAMPAIGN") + " ";
		if (campaign.mode == MissionsManager.Modes.Crusade)
		{
			name += Crusade.Name();
		}
		else
		{
			name += campaign.number.ToString();
		}
		campaignNameText.text = name;
	}

	/// <summary>
	/// nextMap is first placed off screen (Bottom when moveUp, otherwise Top) and loaded with the
	/// new campaign. Both maps then animate: nextMap moves on screen and currentMap moves off the
	/// opposite way. The swap afterwards keeps currentMap pointing at the visible map for later
	/// calls.
	/// </summary>
	public void TransitionMap(CampaignData newCampaign, bool moveUp)
	{
		if (moveUp)
		{
			nextMap.SetPosition(MapScroll.ScrollPosition.Bottom);
		}
		else
		{
			nextMap.SetPosition(MapScroll.ScrollPosition.Top);
		}
		
		nextMap.InitWithCampaign(newCampaign, null, true);
		
		if (moveUp)
		{
			nextMap.AnimatePosition(MapScroll.ScrollPosition.On);
			currentMap.AnimatePosition(MapScroll.ScrollPosition.Top);
		}
		else
		{
			nextMap.AnimatePosition(MapScroll.ScrollPosition.On);
			currentMap.AnimatePosition(MapScroll.ScrollPosition.Bottom);
		}
		
		MapScroll tmp = nextMap;
		MapScroll oldCurrentMap = currentMap;
		currentMap = tmp;
		nextMap = oldCurrentMap;

		currentMap.ResetBossAnimation();

		StartTutorial();
	}
	
	/// <summary>
	/// Returns true when the mission is in the list, the mission after it is missing or not
	/// completed, and the mission before it is missing or completed. The mission's own completion
	/// state is not checked.
	/// </summary>
	public bool MissionIsNext(MissionData mission, List<MissionData> missionsList)
	{
		int index = missionsList.IndexOf(mission);
		if (index <= -1)
		{
			return false;
		}
		
		MissionData nextMission = missions.NextMission(mission);
		MissionData previousMission = missions.PreviousMission(mission);
		if (nextMission != null && nextMission.stateCompleted)
		{
			return false;
		}
		
		if (previousMission != null && !previousMission.stateCompleted)
		{
			return false;
		}
		
		return true;
	}

	void AddButtonClickEvents()
	{
		// Uses mode as it stands when Start runs, so crusade never gets button click events.
		if (mode == MissionsManager.Modes.Crusade)
		{
			return;
		}

		ButtonEvents.AddClickEvent(nextButton, ShowNextCampaign);
		ButtonEvents.AddClickEvent(previousButton, ShowPreviousCampaign);
	}
	
	void ForceShowNextCampaign()
	{
		ShowNextCampaign();
		StartTutorial();
	}
	
	void ShowNextCampaign()
	{
		// Uses missions.GetCampaign through ShowCampaign, which does nothing if no campaign exists
		// at that number.
		ShowCampaign(campaignIndex + 1);
	}
	
	void ShowPreviousCampaign()
	{
		ShowCampaign(campaignIndex - 1);
	}
	
	CampaignData ShowCampaign(int index)
	{
		// Returns null and leaves the map unchanged when GetCampaign finds no campaign for the
		// index.
		CampaignData campaign = missions.GetCampaign(index, mode);
		if (campaign != null)
		{
			InitWithCampaign(campaign, true);
		}
		return campaign;
	}

	/// <summary>
	/// Clearing justCompleted stops InitWithCurrentCampaign from scheduling the automatic advance
	/// again for this campaign.
	/// </summary>
	public void ClearJustCompletedFlags(CampaignData campaign)
	{
		if (campaign == null)
		{
			return;
		}

		foreach (MissionData mission in campaign.missions)
		{
			mission.justCompleted = false;
		}
	}

	void HideOrShowNavigationButtons(CampaignData campaign)
	{
		// Modes other than Campaign and Elite hide both buttons.
		if (mode != MissionsManager.Modes.Campaign && mode != MissionsManager.Modes.Elite)
		{
			HidePreviousButton();
			HideNextButton();
			return;
		}

		if (campaignIndex <= -1)
		{
			return;
		}

		if (CanShowPreviousCampaign(campaign))
		{
			ShowPreviousButton();
		}
		else
		{
			HidePreviousButton();
		}

		if (CanShowNextCampaign(campaign))
		{
			ShowNextButton();
		}
		else
		{
			HideNextButton();
		}
	}

	void HideButton(Button button)
	{
		button.gameObject.SetActive(false);
	}

	void ShowButton(Button button)
	{
		button.gameObject.SetActive(true);
	}
	
	void HideNextButton()
	{ 
		HideButton(nextButton);
	}
	
	void HidePreviousButton()
	{
		HideButton(previousButton);
	}
	
	void ShowNextButton()
	{
		ShowButton(nextButton);
	}
	
	void ShowPreviousButton()
	{
		ShowButton(previousButton);
	}

	/// <summary>
	/// A campaign counts as defeated when the final entry of its missions list is completed, or
	/// always when missionsCheat is set.
	/// </summary>
	bool CampaignDefeated(CampaignData campaign)
	{
		if (!dataManager.missionsCheat && !campaign.missions[campaign.missions.Count-1].stateCompleted)
		{
			return false;
		}

		return true;
	}

	bool CanShowPreviousCampaign(CampaignData campaign)
	{
		if (campaign.number <= 1)
		{
			return false;
		}

		return true;
	}

	bool CanShowNextCampaign(CampaignData campaign)
	{
		return (CampaignDefeated(campaign));
	}
	
	/// <summary>
	/// SwipedUp moves to the previous campaign, and SwipedDown moves to the next one. Each checks
	/// the same rules the buttons use.
	/// </summary>
	void SwipedUp()
	{
		if (campaignIndex <= -1)
		{
			return;
		}
		
		CampaignData campaign = missions.GetCampaign(campaignIndex, mode);
		if (!CanShowPreviousCampaign(campaign))
		{
			return;
		}
		
		ShowPreviousCampaign();
	}
	
	void SwipedDown()
	{
		if (campaignIndex <= -1)
		{
			return;
		}
		
		CampaignData campaign = missions.GetCampaign(campaignIndex, mode);
		if (!CanShowNextCampaign(campaign))
		{
			return;
		}
		
		ShowNextCampaign();
	}

	public Sprite BossIconForMission(MissionData mission)
	{
		EnemyData boss = mission.GetBossData();
		if (boss == null)
		{
			return null;
		}

		return boss.LoadPortrait(playerData.maximumEvolutionModelLevel);
	}

	/// <summary>
	/// If the Offline feature is unavailable, the method also clears every stored snapshot.
	/// Otherwise it returns true only when the mode can be suspended and a valid snapshot for the
	/// mode exists. The parameter hides the mode field.
	/// </summary>
	public bool BattleIsInProgress(MissionsManager.Modes mode)
	{
		if (!playerData.FeatureAvailable("Offline"))
		{
			playerData.ClearSnapshots();
			return false;
		}

		if (!missions.CanSuspendMissionMode(mode))
		{
			return false;
		}

		List<Snapshot> snapshots = playerData.GetSnapshots();
		bool battleIsInProgress = false;
		for (int i = snapshots.Count - 1; i >= 0; i--)
		{
			Snapshot snapshot = snapshots[i];
			if (snapshot.valid && snapshot.mode == mode)
			{
				battleIsInProgress = true;
				break;
			}
		}
		
		return battleIsInProgress;
	}

	/// <summary>
	/// Matches on mode, campaign number and mission number only. The snapshot's valid flag is not
	/// checked.
	/// </summary>
	public bool MissionIsInProgress(MissionData mission)
	{
		List<Snapshot> snapshots = playerData.GetSnapshots();
		bool inProgess = false;
		foreach (Snapshot snapshot in snapshots)
		{
			if (snapshot.mode != mission.mode)
			{
				continue;
			}
			
			if (snapshot.campaignNumber != mission.campaignNumber)
			{
				continue;
			}
			
			if (snapshot.missionNumber != mission.number)
			{
				continue;
			}
			
			inProgess = true;
			break;
		}

		return inProgess;
	}

	bool DoJumpToBattleInfo()
	{
		// BlankSnapshot is the default, so valid stays false when the newest-first search finds
		// nothing for this mode.
		Snapshot battleSnapShot = TimeManager.BlankSnapshot();
		List<Snapshot> snapshots = playerData.GetSnapshots();
		for (int i = snapshots.Count - 1; i >= 0; i--)
		{
			Snapshot snapshot = snapshots[i];
			if (snapshot.valid && snapshot.mode == mode)
			{
				battleSnapShot = snapshot;
				break;
			}
		}
		
		if (!battleSnapShot.valid)
		{
			return false;
		}

		MissionData mission = missions.MissionFromNumbers(battleSnapShot.mode, battleSnapShot.campaignNumber, battleSnapShot.missionNumber);
		if (mission == null)
		{
			return false;
		}

		missionInfo.SetMissionData(mission, true);
		FrontendScreen missionInfoScreen = missionInfo.GetComponent<FrontendScreen>();
		if (missionInfoScreen == null)
		{
			return false;
		}

		FrontendScreen campaignMapScreen = GetComponent<FrontendScreen>();
		// The path handed to the mission info screen is the campaign map's defaultPath followed by
		// the campaign map screen itself.
		List<FrontendScreen> path = new List<FrontendScreen>();
		path.AddRange(campaignMapScreen.defaultPath);
		path.Add(campaignMapScreen);
		missionInfoScreen.SetNavigationPath(path);
		
		navigation.ClearStack();
		navigation.ShowScreen(missionInfoScreen, true);

		return true;
	}

	bool ShouldJumpToBattleInfo()
	{
		// The jump needs three things: a battle in progress, arrival from the "mainmenu" screen,
		// and a valid battle snapshot from timeManager.
		if (!BattleIsInProgress(mode) || !navigation.CameFromScreen("mainmenu"))
		{
			return false;
		}

		Snapshot snapshot = timeManager.GetBattleSnapshot();
		if (!snapshot.valid)
		{
			return false;
		}

		if (snapshot.heroes == null || snapshot.heroes.Count <= 0)
		{
			// A snapshot without heroes is discarded for its mode, and the map is shown normally.
			playerData.ClearSnapshot(snapshot.mode);
			return false;
		}

		return true;
	}

	void AddSwipeDetection()
	{
		if (mode == MissionsManager.Modes.Crusade)
		{
			return;
		}

		// Right acts like Up and Left acts like Down. OnScreenRotate chooses which axis the
		// detector checks. RemoveSwipeDetection removes all four callbacks in every mode.
		swipe.AddSwipeCallback(SwipeDetector.Direction.Up, SwipedUp);
		swipe.AddSwipeCallback(SwipeDetector.Direction.Down, SwipedDown);
		swipe.AddSwipeCallback(SwipeDetector.Direction.Right, SwipedUp);
		swipe.AddSwipeCallback(SwipeDetector.Direction.Left, SwipedDown);
	}

	void RemoveSwipeDetection()
	{
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Up, SwipedUp);
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Down, SwipedDown);
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Right, SwipedUp);
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Left, SwipedDown);
	}

	public void ShowElite()
	{
		// Availability is checked for the player's current data mode. If Elite is unavailable,
		// mainMenu shows its cannot-play message and the mode stays as it was.
		if (playerData.FeatureAvailableInDataMode("Elite", playerData.GetDataMode()))
		{
			InitMode(MissionsManager.Modes.Elite);
		}
		else 
		{
			mainMenu.ShowCantPlayFeature();
		}
	}

	public void ShowNormal()
	{
		InitMode(MissionsManager.Modes.Campaign);
	}

	void InitMode(MissionsManager.Modes newMode)
	{
		mode = newMode;

		// The new mode opens on the same campaign number as before, subject to the unlock fallback
		// in InitWithCampaign.
		CampaignData campaign = missions.GetCampaign(campaignIndex, mode);
		InitWithCampaign(campaign, false);
		if (newMode == MissionsManager.Modes.Elite)
		{
			tutorialManager.StartTutorial("EliteCampaign");
		}
		// InitWithCampaign may fall back to an earlier campaign, so the buttons follow campaignIndex.
		HideOrShowNavigationButtons(missions.GetCampaign(campaignIndex, mode));
	}

	bool IsCrusade()
	{
		return mode == MissionsManager.Modes.Crusade;
	}

	public void AfterRelicReset()
	{
		// Only the index is reset. The maps are rebuilt the next time the screen shows.
		campaignIndex = 1;
	}

	public void OnScreenRotate()
	{
		currentMap.OnScreenRotate();
		nextMap.OnScreenRotate();
		campaignNameText.transform.rotation = Quaternion.identity;

		// Portrait mode checks vertical swipes, and landscape checks horizontal ones.
		bool portrait = ScreenRotation.Instance.IsPortrait();
		if (portrait)
		{
			swipe.checkDirection = SwipeDetector.SwipeDirection.UpDown;
		}
		else
		{
			swipe.checkDirection = SwipeDetector.SwipeDirection.LeftRight;
		}
	}
}
