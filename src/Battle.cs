/*
 * Runs one battle session: it sets up a mission or a PVP snapshot, ticks the attacking party
 * against the current engagement's defenders each frame, moves through the mission's encounters,
 * and hands the outcome to the reward and menu-return flows. A live battle starts through the
 * Begin coroutine, which waits for the scene and party callbacks before DoBegin and
 * StartEngagement run. BeginSimulation does the same setup synchronously, and the caller then
 * drives DoUpdate. When an engagement completes, PrepareNextEngagement arms a countdown, and
 * TransitionToNextEngagement repopulates the other of two engagement slots and swaps them. Win,
 * loss and draw go through EndBattle and TransitionAfterBattle, which later invokes a named
 * method. Teardown and ReturnToFrontend clear the shared state so that Init can run again; a
 * BattleVCR records or replays skills, and an optional battle chest is tied to one encounter.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;

public class Battle : MonoBehaviour
{
	/// <summary>
	/// Seconds between an engagement completing and the next one starting; PrepareNextEngagement
	/// copies it into TransitionWaitTimeSeconds, which DoUpdate counts down.
	/// </summary>
	private float moveOnDelaySeconds = 2f;
	/// <summary>
	/// Countdown length that TransitionAfterBattle puts into endBattleTransitionTimer before the
	/// end-of-battle destination method is invoked.
	/// </summary>
	private float showMissionEndingDelaySeconds = 4f;


	[Header("Managers")]
	public SceneManager scene;
	public MissionsManager missions;
	public EnemiesManager enemies;
	public ThemesManager themesManager;
	public Crusade crusade;
	public UpgradesManager upgrades;
	public RelicsManager relicsManager;
	public OnlineClient onlineClient;
	public DataManager dataManager;
	public PlayerData playerData;
	public FrontendNavigation frontend;
	public TimeManager timeManager;
	public SkillsManager skillsManager;
	public EventsManager eventsManager;
	public TutorialManager tutorialManager;

	[Header("Battle Projection")]
	public RectTransform renderView;

	[Header("Battle UI Overlay")]
	public BattleTopBar topBar;
	public BossBar bossBar;
	public Button menuButton;
	public BattleMenu menu;
	public BattleText battleText;
	public RectTransform healthContainer;

	[Header("3D Scene Dependencies")]
	public SpawnPoints spawnPoints;
	public Camera battleCamera;
	public GameObject charactersContainer;


	[Header("Internal Logic Dependencies")]
	public UIParty party;
	public MissionRewards rewards;

	[Header("External Dependencies")]
	public FrontendScreen campaignScreen;
	public GameObject battleCanvas;
	public GameObject loadingPanel;

	[Header("Prefabs")]
	public GameObject levelUpNumbersPrefab;
	public UIHealth healthPrefab;
	public GameObject goldCoinsFewPrefab;
	public GameObject goldCoinsPrefab;

	public AudioSource battleAmbience;

	public TSVParser statDataParser;

	/// <summary>
	/// Engagement slots. SwitchEngagements indexes [0] and [1], so at least two must be assigned.
	/// Only slot 0 is filled at start, and later encounters alternate between the slots.
	/// </summary>
	public List<Engagement> engagements = new List<Engagement>();
	/// <summary>
	/// Defaults to 1 and is replaced by Mission.numEncounters whenever a mission is loaded.
	/// EncounterIndexIsLastEncounter and the "n/total" counter read it.
	/// </summary>
	int numEncounters = 1;
	public int EncountersCleared { get { return encountersCleared; } private set { encountersCleared = value; } }
	/// <summary>
	/// Rises only for engagements completed with award true, is restored from a snapshot, and is
	/// set back to 0 for a fresh or continued mission.
	/// </summary>
	int encountersCleared = 0;
	public int NumEncounters { get { return numEncounters; } private set { numEncounters = value; } }

	MissionData mission;
	public MissionData Mission { get { return mission; } private set { mission = value; } }
	Engagement currentEngagement;
	public Engagement CurrentEngagement { get { return currentEngagement; } private set { currentEngagement = value; } }
	/// <summary>
	/// Zero-based index into Mission.encounters. ResetEncounterIndex sets it to -1 so that the next
	/// advance lands on 0.
	/// </summary>
	public BeardyInt encounterIndex = 0;
	/// <summary>
	/// Running damage totals for the two sides. DoBegin resets them, PerformSkill adds to them, and
	/// TimeOut compares them.
	/// </summary>
	public BeardyIdleNumber damageDealtToDefenders = 0.0f;
	public BeardyIdleNumber damageDealtToAttackers = 0.0f;

	/// <summary>
	/// Parsed from statDataParser at most once, the first time Init finds the list empty, and then
	/// kept across battles.
	/// </summary>
	List<System.Collections.Generic.Dictionary<string,string>> statData = new List<Dictionary<string, string>>();

	/// <summary>
	/// Makes Init run once per battle. EndSimulation and ReturnToFrontend clear it; Resume and
	/// WalkOnCharacter do nothing while it is false.
	/// </summary>
	bool initialised = false;

	/// <summary>
	/// Stays 1 unless the gold booster feature is available at Init, in which case it takes the
	/// C_CoinBoostMultiplier constant.
	/// </summary>
	BeardyFloat goldDoublerEffect = 1.0f;
	/// <summary>
	/// Name of a method on this class that TransitionToEndDestination invokes once the end
	/// countdown expires.
	/// </summary>
	string battleOverDestination = string.Empty;
	/// <summary>
	/// Lazily built cache; an empty value means ReviveParticlesPath has not built it yet.
	/// </summary>
	string reviveParticles = string.Empty;

	/// <summary>
	/// Relic multipliers recalculated at every Init by CalculateMultipliers.
	/// </summary>
	BeardyFloat xpMultiplier = 1.0f;
	BeardyFloat goldMultiplier = 1.0f;

	float showStartTextDelaySeconds = 0.5f;
	float showWaveTextDelaySeconds = 0.25f;
	float delayPVPStartSeconds = 1f;
	float loadingDelaySeconds = 0.25f;
	/// <summary>
	/// While this is positive, the battle is in its end-of-battle countdown. Pause and Resume then
	/// leave the timer and attacks alone, and UpdateCombat skips its stall checks.
	/// </summary>
	float endBattleTransitionTimer = 0;

	public bool simulation = false;
	public bool heroesDead = false;
	public bool completedMission = false;

	public RectTransform chestButtonContainer;
	public Button chestTestButton;

	/// <summary>
	/// Completion callback stored by Begin. Teardown hands it out once and clears it, and
	/// ReturnToFrontend runs it in place of screen navigation.
	/// </summary>
	System.Action onBattleComplete;

	public float TransitionWaitTimeSeconds { get { return transitionWaitTimeSeconds; } private set { transitionWaitTimeSeconds = value; } }
	/// <summary>
	/// Countdown before TransitionToNextEngagement. Only DoUpdate decrements it, and only outside
	/// simulation.
	/// </summary>
	float transitionWaitTimeSeconds = 0f;

	public bool InProgress { get { return inProgress; } private set { inProgress = value; } }
	bool inProgress = false;

	public bool Over { get { return over; } private set { over = value; } }
	bool over = false;

	public BattleVCR VCR { get { return vcr; } private set { vcr = value; } }
	BattleVCR vcr;


	/// <summary>
	/// The snapshot the battle was started with. It decides PVP handling, turn order and timer
	/// setup, and is nulled by EndSimulation, ReturnToFrontend and ContinueMission.
	/// </summary>
	Snapshot battleSnapshot;

	/// <summary>
	/// View aspect that SetupCamera last applied to battleCamera.
	/// </summary>
	float cameraAspect = -1f;

	/// <summary>
	/// Cleared at Init and at every non-simulated engagement start.
	/// </summary>
	List<Vector2> healthBarPositions = new List<Vector2>();
	public List<Vector2> HealthBarPositions { get { return healthBarPositions; } private set { healthBarPositions = value; } }

	public bool Simulation { get { return simulation; } private set { simulation = value; } }

	/// <summary>
	/// Does nothing after the first call until initialised is reset. The VCR is created once and
	/// reused, and multipliers are calculated before the party is initialised with the same
	/// snapshot.
	/// </summary>
	void Init(bool simulation, Snapshot snapshot)
	{
		if (initialised) {
			return;
		}


		initialised = true;
		battleSnapshot = snapshot;

		if (VCR == null) {
			VCR = new BattleVCR (this);
		}

		if (playerData.FeatureAvailable (ShopManager.GoldBoosterFeatureId, playerData.GetSaveData (PlayerData.DataMode.Offline))) {
			goldDoublerEffect = DataManager.FloatConstants["C_CoinBoostMultiplier"];
		}

		CalculateMultipliers(snapshot);

		if (party != null) {
			party.Init(simulation, snapshot);
		}
		if (statDataParser != null && (statData == null || statData.Count == 0)) {
			statData = statDataParser.Parse ();
		}
		HealthBarPositions.Clear ();
	}
		
	/// <summary>
	/// Simulated battles are not ticked here; their owner calls DoUpdate with its own time step.
	/// </summary>
	void Update()
	{
		if (!Simulation) {
			DoUpdate (Time.deltaTime, true);
		}
	}

	/// <summary>
	/// Freezes everything while the returned popup or the rewards are on screen. The combat tick
	/// runs before the InProgress check but returns early itself when not in progress. The
	/// end-of-battle countdown is checked before the Over guard, so it still fires after EndBattle
	/// has set Over.
	/// </summary>
	public void DoUpdate(float deltaTime, bool updateCombat)
	{
		if (menu.returned.showing) {
			return;
		}

		if (menu.rewards.showing) {
			return;
		}
		PositionBattleChestButton();
		if (updateCombat) {
			// The snapshot's weAreAttacker chooses which side is updated first; without a snapshot
			// the attackers go first.
			bool attackersFirst = true;
			if (battleSnapshot != null) {
				attackersFirst = battleSnapshot.weAreAttacker;
			}
			float timeUsed = UpdateCombat (deltaTime, attackersFirst);
			topBar.DoUpdate(timeUsed);
		}
			
		if (!InProgress) {
			return;
		}
			
		if (!Simulation && endBattleTransitionTimer > 0) {
			endBattleTransitionTimer -= deltaTime;
			if (endBattleTransitionTimer <= 0) {
				TransitionToEndDestination ();
			}
		}

		if (Over) {
			return;
		}

		// Upgrade multipliers tick in every mode except PVP, simulation included.
		if (battleSnapshot == null || battleSnapshot.mode != MissionsManager.Modes.PVP) {
			upgrades.UpdateMultipliers (deltaTime);
		}

		if (Simulation) {
			return;
		}

		// Simulation returns above, so a simulated battle never counts this wait down here.
		if (TransitionWaitTimeSeconds > 0) {
			TransitionWaitTimeSeconds -= deltaTime;
			if (TransitionWaitTimeSeconds <= 0) {
				TransitionToNextEngagement();
			}
		}
	}

	/// <summary>
	/// Returns the time step actually used, so the top bar advances by the same amount. In
	/// simulation the step is cut to the nearest skill timer: with deltaTime 1.0 and a skill due in
	/// 0.3, both sides advance 0.3 and 0.3 is returned. A shortest value of 0, or one at or above
	/// deltaTime, leaves the full step.
	/// </summary>
	public float UpdateCombat(float deltaTime, bool attackersFirst)
	{
		if (!InProgress) {
			return deltaTime;
		}

		if (Simulation) {
			float shortestSkill = ShortestTimeToNextSkill (attackersFirst);
			if (shortestSkill > 0 && shortestSkill < deltaTime) {
				deltaTime = shortestSkill;
			}
		}

		bool attackerEffected = false;
		bool defenderEffected = false;

		if (attackersFirst) {
			attackerEffected = UpdateAttackers (deltaTime);
			defenderEffected = UpdateDefenders (deltaTime);
		} else {
			defenderEffected = UpdateDefenders (deltaTime);
			attackerEffected = UpdateAttackers (deltaTime);
		}
			
		// The stall checks below run only when neither side acted on this tick and no transition,
		// scene change or tutorial is under way.
		if (Over || Simulation || attackerEffected || defenderEffected || TransitionWaitTimeSeconds > 0 || endBattleTransitionTimer > 0 || scene.transitioning || tutorialManager.Showing ()) {
			return deltaTime;
		}

		// Holds party.AllHeroesDead.
		bool acidDeadAlready = false;
		bool enemiesDeadAlready = false;
		if (!attackerEffected) {
			acidDeadAlready = party.AllHeroesDead ();
		}
			
		if (!defenderEffected && CurrentEngagement != null) {
			enemiesDeadAlready = CurrentEngagement.AllEnemiesAreDead ();
		}
		// Heroes alive with every enemy dead hands completion to the engagement. Heroes alive
		// against live enemies restarts both sides. Dead heroes against live enemies ends the
		// battle as a loss. If both sides are dead, only an error is logged.
		if (!attackerEffected && !acidDeadAlready) {
			if (enemiesDeadAlready) {
				CurrentEngagement.CheckAllDead (true);
			} else {
				ResumeAttacks ();
			}
		} else if (!defenderEffected && !enemiesDeadAlready) {
			if (acidDeadAlready) {
				CheckAttackersDeadAndEndIfShould ();
			} else {
				ResumeAttacks ();
			}
		} else {
			OurLog.LogError ("UpdateCombat I don't know what the hell");
		}
		return deltaTime;
	}

	/// <summary>
	/// Pushes back the skill timers on both sides by newShortTime, leaving ignoreSkill out;
	/// defenders are included only when an engagement exists.
	/// </summary>
	void TimeDelayOtherSkillsToPreserveSkillOrder(BattleSkill ignoreSkill, float newShortTime)
	{
		TimeDelayAttackerSkillsToPreserveSkillOrder (newShortTime, ignoreSkill);	
		TimeDelayDefenderSkillsToPreserveSkillOrder (newShortTime, ignoreSkill);	
	}

	void TimeDelayAttackerSkillsToPreserveSkillOrder(float newShortTime, BattleSkill ignoreSkill)
	{
		party.DelayAttackers (newShortTime, ignoreSkill);
	}

	void TimeDelayDefenderSkillsToPreserveSkillOrder(float newShortTime, BattleSkill ignoreSkill)
	{
		if (CurrentEngagement != null) {
			CurrentEngagement.DelayDefenders (newShortTime, ignoreSkill);
		}
	}
		
	bool UpdateAttackers(float deltaTime)
	{
		return party.UpdateAttackers (deltaTime);
	}

	/// <summary>
	/// With no current engagement, the defenders count as not having acted.
	/// </summary>
	bool UpdateDefenders(float deltaTime)
	{
		if (CurrentEngagement != null) {
			return CurrentEngagement.UpdateDefenders(deltaTime);
		}
		return false;
	}

	/// <summary>
	/// Starts from a 999999 sentinel, so with no skills at all the value is returned unchanged and
	/// UpdateCombat keeps its full step. The side order does not change the minimum.
	/// </summary>
	float ShortestTimeToNextSkill(bool attackersFirst)
	{
		float shortest = 999999f;
		if (attackersFirst) {
			GetShortestSkillTimeFromAttackers(ref shortest);
			GetShortestSkillTimeFromDefenders(ref shortest);
		} else {
			GetShortestSkillTimeFromDefenders(ref shortest);
			GetShortestSkillTimeFromAttackers(ref shortest);
		}

		return shortest;
	}

	/// <summary>
	/// Reads the skills of each active party member's battleHero.
	/// </summary>
	void GetShortestSkillTimeFromAttackers(ref float shortest)
	{
		foreach (UICharacter character in party.active) {
			List<BattleSkill> skills = character.battleHero.GetSkills ();
			GetShortestSkillTimeInList (skills, ref shortest);
		}
	}

	/// <summary>
	/// Covers both the hero and enemy lists of the current engagement.
	/// </summary>
	void GetShortestSkillTimeFromDefenders(ref float shortest)
	{
		if (CurrentEngagement != null) {
			foreach (BattleHero hero in CurrentEngagement.heroes) {
				List<BattleSkill> skills = hero.GetSkills ();
				GetShortestSkillTimeInList (skills, ref shortest);
			}

			foreach (BattleEnemy enemy in CurrentEngagement.enemies) {
				List<BattleSkill> skills = enemy.GetSkills ();
				GetShortestSkillTimeInList (skills, ref shortest);
			}
		}
	}

	/// <summary>
	/// Uses a strict less-than, so a tie keeps the earlier value.
	/// </summary>
	void GetShortestSkillTimeInList(List<BattleSkill> skills, ref float shortest)
	{
		foreach (BattleSkill skill in skills) {
			if (skill.currentTime < shortest) {
				shortest = skill.currentTime;
			}
		}
	}

	/// <summary>
	/// Synchronous counterpart of Begin. It has no scene transition or callbacks, and DoBegin runs
	/// at once. PVP records a fresh VCR log and skips SetupMission, so encounterIndex is left as it
	/// was; other modes load the current mission.
	/// </summary>
	public void BeginSimulation(Snapshot snapshot)
	{
		Simulation = true;
		Over = false;
		InProgress = true;

		Init (true, snapshot);

		if (snapshot.mode == MissionsManager.Modes.PVP) {
			// If we weren't interrupted while doing PVP Charge simulation, then record, don't playbacks
			VCR.StartRecording();
			Mission = null;
			InitEngagements (snapshot, Simulation);
		} else {
			SetupMission (snapshot, Simulation);
		}

		party.Begin (snapshot, Simulation, null);
		rewards.Begin(Mission);
		DoBegin (snapshot);
	}

	/// <summary>
	/// Coroutine: it shows the loading screen, waits loadingDelaySeconds, then prepares the
	/// mission, scene and party. InProgress becomes true only inside the party callback, so combat
	/// does not tick before the party is ready.
	/// </summary>
	public IEnumerator Begin(Snapshot snapshot, Action onReady, Action onComplete)
	{
		onBattleComplete = onComplete;

		menu.ShowLoading();

		yield return new WaitForSeconds(loadingDelaySeconds);

		if (snapshot.mode != MissionsManager.Modes.PVP)
		{
			RecordCurrentMissionPlayedIfShould();
		}

		SetupCamera (true);

		Simulation = false;
		Over = false;
		SetMissionCompleted(false);

		Init(false, snapshot);
		List<GameObject> enemyObjects = SetupMission (snapshot, false);

		// Seed order: a valid snapshot's non-zero seed comes first; otherwise the current
		// encounter's seed is used, with the first encounter used for a negative index.
		int seed = 0;
		if (snapshot.valid && snapshot.seed != 0) {
			seed = snapshot.seed;
		} else if (encounterIndex < 0) {
			seed = Mission.encounters [0].seed;
		} else if (encounterIndex > Mission.encounters.Count) {
			seed = Mission.encounters [Mission.encounters.Count - 1].seed;
		} else {
			seed = Mission.encounters [encounterIndex].seed;
		}

		// PVP uses the PVP theme. Missions use the campaign theme unless the mission names its own
		// environment theme and ThemesManager finds it.
		Theme sceneTheme = null;
		if (snapshot.mode == MissionsManager.Modes.PVP) {
			sceneTheme = themesManager.pvpTheme;
		} else {
			sceneTheme = Mission.campaignData.sceneTheme;

			// Override with lower-level per-mission themes if they exist
			if (Mission.environmentTheme != string.Empty)
			{
				Theme missionTheme = themesManager.GetTheme(Mission.environmentTheme);
				if (missionTheme != null)
				{
					sceneTheme = missionTheme;
				}
			}
		}

		// All three scene seeds stay 0 when there is no mission.
		int campaignSeed = 0;
		int firstSeed = 0;
		int secondSeed = 0;
		if (Mission != null)
		{
			campaignSeed = Mission.campaignData.seed;
			firstSeed = Mission.seed;
			secondSeed = seed;
		}

		scene.Show(campaignSeed, sceneTheme, firstSeed, secondSeed);

		// Saves stay paused for the whole battle setup. They are resumed only around the single
		// save further down.
		playerData.PauseSaves();
		Snapshot theSnapshot = snapshot;
		Action readyFunc = onReady;
		battleText.Init(delegate {
			party.Begin (theSnapshot, false, delegate(bool success) {
				if (!success) {
					// A failed party start leaves the battle 0.1 seconds later through the
					// parameterless LeaveBattleFromMenu, invoked by name.
					Invoke("LeaveBattleFromMenu", 0.1f);
					return;
				}

				SetupScene(enemyObjects, theSnapshot);
				party.ActivateSwipe(true);

				tutorialManager.Resume();
				if (snapshot.tutorial)
				{
					tutorialManager.StartTutorial("FirstLaunch");
				}

				if (readyFunc != null)
				{
					readyFunc();
				}

				menu.HideLoading();
				rewards.Begin(Mission, snapshot);

				InProgress = true;
				// The returned popup is shown only for a valid snapshot flagged showReturned,
				// outside the tutorial, in a mode that can be suspended. The battle pauses only if
				// the popup actually appeared. Continuing calls
				// ResumeIfHeroesAliveOrEndIfEnemiesKilled, and exiting aborts to the menu.
				if (snapshot.valid && snapshot.showReturned && !snapshot.tutorial && Mission != null && missions.CanSuspendMissionMode(Mission.mode)) {
					if (ShowReturnedPopup(snapshot, delegate {
						ResumeIfHeroesAliveOrEndIfEnemiesKilled();		
						}, delegate {
						AbortBattleToMenu();
					}))
					{
						Pause();
					}
				} else {
					// Without the popup, the stored snapshot for this mode is cleared.
					playerData.ClearSnapshot(snapshot.mode);
				}

				playerData.ResumeSaves();
				dataManager.Save(true, MissionsManager.Modes.Invalid);
				playerData.PauseSaves();

				RotationDetection.Instance.Force ();

				// An invalid snapshot means a fresh start. The encounter tutorial is tried after
				// 0.1 seconds, and the start text appears only on the first encounter.
				if (!snapshot.valid) {
					Invoke ("TutorialFirstEncounter", 0.1f);
					if (encounterIndex <= 0) {
						Invoke ("ShowStartText", showStartTextDelaySeconds);
					}
				} else if (snapshot.mode == MissionsManager.Modes.PVP) {
					DelayShowWaveText();
				}
			});
		});

		// These steps run once battleText.Init returns, not necessarily after the nested callbacks
		// above.
		HideOrShowSkills ();
		InitialiseTopBar ();
		HideBossBar ();
		AddMenuButtonClickEvent ();
		SetupTopBar (snapshot, Mission);
		PlayBattleAmbience();
		frontend.Hide ();
		GC.Collect ();
	}

	/// <summary>
	/// Waits a single frame before enabling swipe input.
	/// </summary>
	IEnumerator ActiveSwipeOnNextFrame()
	{
		yield return null;
		party.ActivateSwipe (true);
	}

	/// <summary>
	/// Skipped while a tutorial is on screen.
	/// </summary>
	void ShowStartText()
	{
		if (tutorialManager.Showing ()) {
			return;
		}
		battleText.ShowText (BattleText.TextType.Start);
	}

	void DelayShowWaveText()
	{
		Invoke ("ShowWaveText", showWaveTextDelaySeconds);
	}

	/// <summary>
	/// Shows the one-based wave number; encounterIndex 2 displays wave 3. A boss encounter shows
	/// the final text instead, and a battle without a mission shows the versus text.
	/// </summary>
	void ShowWaveText()
	{
		if (tutorialManager.Showing ()) {
			return;
		}
		if (Mission != null) {
			if (Mission.IsBossEncounter (encounterIndex)) {
				battleText.ShowText (BattleText.TextType.Final);
			} else {
				battleText.SetWaveText (encounterIndex + 1);
				battleText.ShowText (BattleText.TextType.Wave);
			}
		} else {
			battleText.ShowText (BattleText.TextType.Versus);
		}
	}

	/// <summary>
	/// Pauses only if the "Encounter0" tutorial actually started.
	/// </summary>
	void TutorialFirstEncounter()
	{
		if (tutorialManager.StartTutorial ("Encounter0")) {
			Pause ();
		}
	}

	/// <summary>
	/// Resumes only when some hero is alive. If the enemies turn out not to be all dead, any
	/// pending encounter countdown is cancelled.
	/// </summary>
	void ResumeIfHeroesAliveOrEndIfEnemiesKilled()
	{
		if(!party.AllHeroesDead())
		{
			Resume();
		}
		
		bool ended = EndIfEnemiesKilled();
		if (!ended) {
			TransitionWaitTimeSeconds = 0f;
		}
	}

	bool EndIfEnemiesKilled()
	{
		return CurrentEngagement.CheckAllDead (false);
	}

	/// <summary>
	/// Rescales the field of view by cameraAspect / viewAspect and then sets the camera to the
	/// view's aspect. A camera at 1.5 with a view at 2.0 turns a 60 degree field of view into 45.
	/// Later calls with an unchanged view keep the ratio at 1, and non-initial calls do nothing
	/// until one initial call has run.
	/// </summary>
	public void SetupCamera(bool initialSetup)
	{
		if (!initialSetup && !cameraSetup) {
			return;
		}
		Rect rect = renderView.rect;
		float viewAspect = rect.width / rect.height;
		float cameraAspect = battleCamera.aspect;

		float fovAdjust = 1 - (cameraAspect / viewAspect);
		float newFov = battleCamera.fieldOfView;
		newFov *= (1 - fovAdjust);

		this.cameraAspect = viewAspect;
		battleCamera.aspect = this.cameraAspect;
		battleCamera.fieldOfView = newFov;
		cameraSetup = true;
	}

	/// <summary>
	/// The item and gold counters are refreshed here only for valid snapshots; InitialiseTopBar
	/// sets them for fresh starts.
	/// </summary>
	void SetupTopBar(Snapshot snapshot, MissionData mission)
	{
		if (mission != null) {
			topBar.SetMission(mission.shortMissionName, mission.IsBossMission());
		}

		BattleTopBar.TopBarStyle style = BattleTopBar.TopBarStyle.PVE;
		if (snapshot.mode == MissionsManager.Modes.PVP) {
			style = BattleTopBar.TopBarStyle.PVP;
		}

		topBar.ShowStyle(style);

		if (!snapshot.valid)
		{
			return;
		}

		ResetItems(false);
		SetGold();
	}

	/// <summary>
	/// Fresh battles transition from start time -1. Restored ones take the snapshot's transition
	/// state and restart a saved mission timer, and a restore that is not mid-transition with an
	/// engagement index starts at 0. DoBegin runs when the scene transition completes.
	/// </summary>
	void SetupScene(List<GameObject> enemyObjects, Snapshot snapshot)
	{
		bool instant = true;
		float startTime = -1;

		bool valid = false;
		if (snapshot.valid)
		{
			valid = true;
		}

		if (valid) {
			if (snapshot.missionTimeSeconds > 0) {
				StartTimer (snapshot);
			}

			instant = snapshot.transitioning;
			startTime = snapshot.transitionTimeSeconds;
			if (!instant && snapshot.engagementIndex > -1) {
				startTime = 0;
			}
		}

		int encounterCount = 1;
		if (Mission != null && Mission.encounters != null) {
			encounterCount = Mission.encounters.Count;
		}

		// The seed comes from the encounter after the current one, wrapping to 0 at the end: with
		// 3 encounters, index 2 uses encounter 0's seed.
		int incomingEncounterIndex = (int)encounterIndex + 1;
		if (incomingEncounterIndex >= encounterCount) {
			incomingEncounterIndex = 0;
		}

		// Restores the countdown that was pending when the snapshot was taken.
		if (valid) {
			TransitionWaitTimeSeconds = snapshot.transitionWaitTimeSeconds;
		}

		Snapshot beginSnapshot = snapshot;
		int seed = 0;
		if (Mission != null && Mission.encounters != null)
		{
			seed = Mission.encounters[incomingEncounterIndex].seed;
		}
		scene.TransitionScene(enemyObjects, startTime, seed,
			delegate {
			DoBegin(beginSnapshot);
			}
		);
	}

	/// <summary>
	/// Wraps an index that is too high back to 0; negative values are left unchanged.
	/// </summary>
	void ClampEncounterIndex()
	{
		int encounterCount = 1;
		if (Mission != null && Mission.encounters != null) {
			encounterCount = Mission.encounters.Count;
		}
		if (encounterIndex >= encounterCount) {
			encounterIndex = 0;
		}
	}

	/// <summary>
	/// Loads the current mission unless a valid PVP snapshot is given. A fresh start begins at
	/// encounter 0 with no clears, while a valid snapshot restores the mission stats, encounter
	/// index and clear count. Returns the scene objects of the first engagement slot.
	/// </summary>
	List<GameObject> SetupMission(Snapshot snapshot, bool simulation)
	{
		Mission = null;
		if (!snapshot.valid || snapshot.mode != MissionsManager.Modes.PVP) {
			Mission = missions.GetCurrentMission ();
		}
		NumEncounters = 1;


		if (Mission != null) {
			Mission.PreloadEnemies ();
			Mission.ClearRecordedStats ();
			if (Mission.mode == MissionsManager.Modes.Crusade) {
				crusade.MissionPlayed ();
			}
			NumEncounters = (int)Mission.numEncounters;
		}
			
		if (!snapshot.valid) {
			encounterIndex = 0;
			ResetClearedEncounters ();
		} else {
			if (Mission != null) {
				Mission.SetRecordedStats (snapshot);
			}
			encounterIndex = snapshot.engagementIndex;
			EncountersCleared = snapshot.engagementsCleared;
			ClampEncounterIndex ();
		}

		return InitEngagements (snapshot, simulation);
	}

	/// <summary>
	/// The battle chest is prepared first so that the slot-0 population can place it. Only slot 0
	/// is populated, and null is returned when there are no slots. An existing CurrentEngagement is
	/// kept; otherwise slot 0 becomes current.
	/// </summary>
	List<GameObject> InitEngagements(Snapshot snapshot, bool simulation)
	{
		List<GameObject> objects = null;

		SetupBattleChest((int)encounterIndex, snapshot);

		for (int i = 0; i < engagements.Count; i++) {
			Engagement engagement = engagements [i];
			if (i == 0) {
				objects = PopulateEngagementWithEnemies (engagement, snapshot, simulation);
			} 

			if (CurrentEngagement == null) {
				CurrentEngagement = engagement;
			}
		}

		return objects;
	}

	/// <summary>
	/// Needs Mission in every mode except PVP, for the last-campaign record. An active VCR
	/// recording is cleared, and the damage totals and their display are reset before the
	/// engagement starts.
	/// </summary>
	void DoBegin(Snapshot snapshot)
	{
		if (snapshot.mode != MissionsManager.Modes.PVP)
		{
			playerData.SetLastCampaign(Mission.campaignData.mode, Mission.campaignData.number);
		}
		if (!Simulation) {
			StartTimer (snapshot);
		}
		if(snapshot.mode == MissionsManager.Modes.PVP)
		{
			party.WalkOnCharacters ();
		}

		if (VCR.Recording ()) {
			VCR.ClearRecord ();
		}

		damageDealtToDefenders = 0f;
		damageDealtToAttackers = 0f;

		UpdatePVPDamageCounts ();
		StartEngagement (CurrentEngagement, snapshot, Simulation);
	}

	/// <summary>
	/// -1 means no chest is placed, or the chest has already been opened.
	/// </summary>
	int battleChestEngagementIndex = -1;
	/// <summary>
	/// PVP and mission-less battles get no chest and an unbound chest button. A snapshot stub
	/// restores the chest and its encounter. A chest with no encounter index is dropped, but its
	/// object is kept. Otherwise a chest is rolled if there is none and given an encounter index.
	/// </summary>
	void SetupBattleChest(int engagementIndex, Snapshot snapshot)
	{
		if (Mission == null || snapshot.mode == MissionsManager.Modes.PVP) {
			RemoveBattleChestButtonEvent ();
			return;
		}

		if (snapshot.valid && snapshot.battleChest != null)
		{
			int saveIndex = snapshot.battleChest.engagementIndex;
			battleChest = timeManager.itemsManager.BattleChestFromStub(snapshot.battleChest);
			if (battleChest != null)
			{
				battleChestEngagementIndex = saveIndex;
			}
		}

		// Make sure that (if we have one happening) it is in the current battle
		if (battleChest != null && battleChestEngagementIndex <= -1) {
			ClearBattleChest (false);
			RemoveBattleChestButtonEvent ();
			return;
		}

		if (battleChest == null) {
			battleChest = timeManager.itemsManager.RollBattleChest (Mission);
		}

		if (battleChestEngagementIndex <= -1) {
			battleChestEngagementIndex = RandomHelper.Range(0, Mission.encounters.Count - 1);

			// Missions whose overallNumber is 4 always place the chest at encounter 1.
			if (Mission.overallNumber == 4)
			{
				battleChestEngagementIndex = 1;
			}
		}
	
		AddBattleChestButtonEvent ();
	}

	/// <summary>
	/// Swaps the two slots after `next` has started. The running engagement then sits in slot 0, so
	/// the next IndexOf result is 0 again and the two objects keep alternating.
	/// </summary>
	void SwitchEngagements()
	{
		Engagement one = engagements [0];
		Engagement other = engagements [1];
		engagements [0] = other;
		engagements [1] = one;
	}

	void StartEngagement(Engagement engagement)
	{
		StartEngagement (engagement, TimeManager.BlankSnapshot (), Simulation);
	}

	/// <summary>
	/// Does nothing once the battle is Over. RandomHelper's seed is reset before every engagement
	/// begins. Attacks resume only when some defender is alive, no returned popup is open and the
	/// battle is in progress.
	/// </summary>
	void StartEngagement(Engagement engagement, Snapshot snapshot, bool simulation)
	{
		if (Over) {
			return;
		}
		RandomHelper.ResetSeed ();
		CurrentEngagement = engagement;
		CurrentEngagement.Begin (snapshot, simulation);

		if (party != null) {
			party.SetEngagement (CurrentEngagement);

			if (CurrentEngagement.GetNumDead () < CurrentEngagement.defenders.Count && !menu.returned.showing && InProgress) {
				ResumeAttacks ();
			}
		}
		if (!simulation) {
			SetEncounterCounter ();

			bool acidAlreadyDead = CheckAttackersDeadAndEndIfShould ();
			party.SetVIPIndicator ();
		
			// Starts tutorial "Encounter" plus the one-based index, so index 0 tries "Encounter1".
			int currentLevel = encounterIndex + 1;
			tutorialManager.StartTutorial("Encounter" + currentLevel.ToString());

			// PVP holds both sides for the start delay. Other modes check at once for enemies that
			// are already dead, unless the heroes have already lost.
			if (snapshot.mode == MissionsManager.Modes.PVP) {
				PauseCombatantsAndDelayStart ();
			} else {
				if (!acidAlreadyDead) {
					EndIfEnemiesKilled ();
				}
			}
			HealthBarPositions.Clear ();
		}
	}

	/// <summary>
	/// Pauses both sides and the timer, then calls BeginPVP after delayPVPStartSeconds.
	/// </summary>
	void PauseCombatantsAndDelayStart()
	{
		PauseAttacks ();
		StopTimer ();
		Invoke ("BeginPVP", delayPVPStartSeconds);
	}

	/// <summary>
	/// Resets and restarts all skill timers, rebuilds health bars, restarts the timer with TimeOut
	/// attached, and starts VCR playback of the snapshot's events from this side's perspective.
	/// </summary>
	void BeginPVP()
	{
		ResetAttacks();
		ResumeAttacks ();
		ResetHeroHealthbars ();
		StartTimer (battleSnapshot);

		if (battleSnapshot.mode == MissionsManager.Modes.PVP) {
			VCR.BeginPlayback (battleSnapshot.events, battleSnapshot.weAreAttacker);
		}
	}

	void ResetHeroHealthbars()
	{
		if (CurrentEngagement != null) {
			foreach (BattleHero hero in CurrentEngagement.heroes) {
				hero.CreateHealthBar ();
			}
		}

		foreach(UICharacter hero in party.active) {
			hero.battleHero.CreateHealthBar ();
		}
	}

	/// <summary>
	/// Returns false when the skill was not performed, either because no engagement or party exists
	/// or because VCR playback declined it. While recording, the skill is logged before its effect
	/// and health after it. Skills that affect their own party heal; others damage the opposing
	/// side. Only the attacker side's damage and healing go into the mission's stats.
	/// </summary>
	public bool PerformSkill (BattleCharacter character, CharacterData data, BattleSkill battleSkill)
	{
		if (CurrentEngagement == null || party == null) {
			return false;
		}

		if (VCR.Recording ()) {
			VCR.RecordSkill (battleSkill);
		} else {
			if (!VCR.PlaybackSkillIfShould (battleSkill)) {
				return false;
			}
		}

		bool characterIsAttacker = true;
		if (CurrentEngagement.CharacterIsDefender (character)) {
			characterIsAttacker = false;
		}

		IdleNumber damage = 0;
		IdleNumber healing = 0;

		if (characterIsAttacker) {
			if (battleSkill.template.AffectsOwnParty ()) {
				healing = party.HealAttackerWithSkill (character, data, battleSkill);
			} else {
				damage = CurrentEngagement.AffectDefenderWithSkill (character, data, battleSkill);
				damageDealtToDefenders += damage;
				UpdatePVPDamageCounts ();
			}
			if (Mission != null) {
				Mission.RecordDamage (damage);
				Mission.RecordHealing (healing);
			}
		} else {
			if (battleSkill.template.AffectsOwnParty()) {
				healing = CurrentEngagement.HealDefenderWithSkill (character, data, battleSkill);
			} else {
				damage = party.AffectAttackerWithSkill (character, data, battleSkill);
				damageDealtToAttackers += damage;
				UpdatePVPDamageCounts ();
			}
		}

		if (VCR.Recording ()) {
			VCR.RecordHealth ();
		} else {
			VCR.AfterSkill (battleSnapshot, battleSkill);
		}

		// In a valid PVP battle the outcome is checked after every skill, with the hero-death
		// check first.
		if (battleSnapshot != null) {
			if (battleSnapshot.valid && battleSnapshot.mode == MissionsManager.Modes.PVP) {
				bool acidAlreadyDead = CheckAttackersDeadAndEndIfShould ();
				if (!acidAlreadyDead) {
					EndIfEnemiesKilled ();
				}
			}
		}

		return true;
	}


	/// <summary>
	/// Shows nothing outside PVP. The left counter always shows damage taken by the local side and
	/// turns red when it exceeds the damage dealt; the right counter shows damage dealt to the
	/// other side.
	/// </summary>
	void UpdatePVPDamageCounts()
	{
		if (battleSnapshot == null || battleSnapshot.mode != MissionsManager.Modes.PVP) {
			return;
		}

		if (battleSnapshot.weAreAttacker) {
			Color leftColor = Color.white;
			if (damageDealtToAttackers > damageDealtToDefenders)
			{
				leftColor = Color.red;
			}
			topBar.SetLeftDamage(damageDealtToAttackers, leftColor);
			topBar.SetRightDamage(damageDealtToDefenders, Color.white);
		} else {
			Color leftColor = Color.white;
			if (damageDealtToDefenders > damageDealtToAttackers)
			{
				leftColor = Color.red;
			}
			topBar.SetLeftDamage(damageDealtToDefenders, leftColor);
			topBar.SetRightDamage(damageDealtToAttackers, Color.white);
		}

	}

	/// <summary>
	/// Set to -1 so that the increment in TransitionToNextEngagement makes it 0.
	/// </summary>
	void ResetEncounterIndex()
	{
		encounterIndex = -1;
	}

	/// <summary>
	/// Detaches the party from the engagement, pauses both sides and arms the countdown that
	/// DoUpdate turns into TransitionToNextEngagement.
	/// </summary>
	void PrepareNextEngagement()
	{
		if (party != null) {
			party.SetEngagement (null);
			PauseAttacks ();
		}

		TransitionWaitTimeSeconds = moveOnDelaySeconds;
	}

	/// <summary>
	/// With 3 encounters, index 2 is the last because 2 + 1 &gt;= 3; index -1 gives 0 and is not.
	/// </summary>
	bool EncounterIndexIsLastEncounter()
	{
		if ((encounterIndex + 1) >= NumEncounters) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Completion reports from an engagement other than the current one are ignored. On the last
	/// encounter, live battles and PVP simulations win outright. Other simulations loop back to
	/// index -1 with healed heroes and then bank the looped reward.
	/// </summary>
	public void EngagementComplete(Engagement engagement, bool award)
	{
		if (engagement != CurrentEngagement) {
			return;
		}
		party.ClearStatusEffects();
		PauseAttacks ();

		if (award) {
			EncountersCleared++;
		}

		if (EncounterIndexIsLastEncounter()) {
			bool isPVP = engagement.snapshot.mode == MissionsManager.Modes.PVP;
			if (!Simulation || isPVP) {
				YouWin (true);
				return;
			}
			ResetEncounterIndex ();
			party.FullyHealHeroes ();

			// keepGoing is true only when EncountersCleared exceeds NumEncounters. With 3
			// encounters, a cleared count of 3 gives false, so true is passed to halt.
			bool keepGoing = false;
			if (EncountersCleared > NumEncounters) {
				keepGoing = true;
			}
			// Pause the timed missions ticking when there's no gold to be had
			timeManager.BankLoopedRewardAndHaltIfShould(!keepGoing);
		}

		PrepareNextEngagement ();
	}

	/// <summary>
	/// On the last encounter the current engagement is completed first, which can end the battle or
	/// loop the index back to -1. The index then advances by one, and encounterIndex returns to 0
	/// when the slot index wraps past the list.
	/// </summary>
	public void TransitionToNextEngagement()
	{
		// This could be a call from the VCR... need to advance an encounter
		if (EncounterIndexIsLastEncounter()) {
			EngagementComplete(CurrentEngagement, true);
		}

		TransitionWaitTimeSeconds = 0f;
		party.ReviveAndHealHeroes (false);

		if (CurrentEngagement != null) {
			CurrentEngagement.Clear (Simulation);
		}

		int index = engagements.IndexOf (CurrentEngagement);
		index++;
		encounterIndex++;
		if (index >= engagements.Count) {
			index = 0;
			encounterIndex = 0;
		}

		Engagement next = engagements [index];
		List<GameObject> objects = PopulateEngagementWithEnemies (next, TimeManager.BlankSnapshot (), Simulation);

		if (battleChestObject != null) {
			objects.Add (battleChestObject);
		}

		// A simulation starts the next engagement at once. A live battle shows the wave text and
		// starts it only when the scene transition to the new encounter's seed finishes.
		if (Simulation) {
			StartEngagement (next);
			SwitchEngagements ();
		} else {
			DelayShowWaveText ();
			scene.TransitionScene(objects, -1f, Mission.encounters[encounterIndex].seed,
				delegate {
				StartEngagement(next);
				SwitchEngagements();
			});
		}
	}

	/// <summary>
	/// Pulls encounterIndex into range and logs it: a negative index becomes 0, and 5 with 4
	/// encounters becomes 3. Without mission encounters the data stays null. The chest is added
	/// only when this encounter is the chest's encounter.
	/// </summary>
	List<GameObject> PopulateEngagementWithEnemies (Engagement engagement, Snapshot snapshot, bool simulation)
	{
        if (encounterIndex < 0 || (Mission != null && Mission.encounters != null && encounterIndex >= Mission.encounters.Count))
        {
            OurLog.Log("PopulateEngagementWithEnemies encounterIndex out of bounds: " + encounterIndex + ", resolving");
            if (encounterIndex < 0)
            {
                encounterIndex = 0;
            }
            else
            {
                encounterIndex = Mission.encounters.Count - 1;
            }

        }
        EncounterData encounterData = null;

        if (Mission != null && Mission.encounters != null && Mission.encounters.Count > 0) {
            encounterData = Mission.encounters [encounterIndex];
		}

        engagement.ClearEnemies(true);
		engagement.SetMission (Mission, encounterIndex);

		engagement.SetBossBarIfShould (bossBar);
		List<GameObject> objects = engagement.PopulateDefenders (spawnPoints, encounterData, snapshot, simulation);

		if (battleChest != null && encounterIndex == battleChestEngagementIndex) {
			battleChestObject = engagement.SetBattleChest (battleChest, spawnPoints);
			if (battleChestObject != null) {
				objects.Add (battleChestObject);
			}
		}

		return objects;
	}

	/// <summary>
	/// Plays the chest's "hide" animation and destroys the chest one second later through the
	/// coroutine.
	/// </summary>
	void HideBattleChest()
	{
		if (battleChestObject == null) {
			return;
		}
		Animation anim = battleChestObject.GetComponent<Animation> ();
		anim.Play ("hide");
		clearingBattleChest = StartCoroutine (DelayClearBattleChest ());
	}

	/// <summary>
	/// Alternates each frame so that PositionBattleChestButton works only every other call.
	/// </summary>
	bool chestPositionFlipFlop = false;
	Coroutine clearingBattleChest;
	IEnumerator DelayClearBattleChest()
	{
		yield return new WaitForSeconds (1f);
		ClearBattleChest (true);
	}

	/// <summary>
	/// Stops any pending delayed clear and always forgets the chest data and index. The scene
	/// object is removed and returned to the pool only when clearObject is true.
	/// </summary>
	void ClearBattleChest(bool clearObject)
	{
		if (clearingBattleChest != null) {
			StopCoroutine (clearingBattleChest);
			clearingBattleChest = null;
		}
		battleChest = null;
		battleChestEngagementIndex = -1;
		if (battleChestObject != null && clearObject) {
			RemoveChestParticles ();
			scene.RemoveEnemy (battleChestObject);
			Pooler.Destroy (battleChestObject);
			battleChestObject = null;
		}
	}

	/// <summary>
	/// Removes the first child particle system named after the chest object plus "_particles"; an
	/// object named "Chest" would match "Chest_particles".
	/// </summary>
	void RemoveChestParticles()
	{
		if (battleChestObject == null) {
			return;
		}
		
		ParticleSystem[] particles = battleChestObject.GetComponentsInChildren<ParticleSystem> ();
		if (particles == null || particles.Length <= 0) {
			return;
		}
		
		
		
		foreach (ParticleSystem particle in particles) {
			if (particle.name == battleChestObject.name + "_particles") {
				Pooler.Destroy (particle.gameObject);
				break;
			}
		}
	}

	/// <summary>
	/// Ends without saving and resets initialised and the snapshot so that a later Begin or
	/// BeginSimulation runs Init again.
	/// </summary>
	public void EndSimulation()
	{
		EndBattle (false);
		scene.StopTransitioning (false);
		Teardown (false);
		scene.Hide ();
		initialised = false;
		Simulation = false;
		battleSnapshot = null;
	}

	/// <summary>
	/// Always clears InProgress, but leaves the timer and skills alone during the end-of-battle
	/// countdown.
	/// </summary>
	public void Pause()
	{
		InProgress = false;
		if (endBattleTransitionTimer <= 0)
		{
			StopTimer();
			PauseAttacks();
		}
	}

	/// <summary>
	/// Does nothing before Init.
	/// </summary>
	public void Resume()
	{
		if (!initialised) {
			return;
		}

		InProgress = true;
		if (endBattleTransitionTimer <= 0) {
			ResumeTimer ();
			ResumeAttacks();
		}
	}

	void PauseAttacks()
	{
		party.PauseSkills ();
		if (CurrentEngagement != null) {
			CurrentEngagement.PauseEnemies ();
		}
	}

	/// <summary>
	/// The party resumes only when the engagement reports that its enemies resumed; with no
	/// engagement both sides stay paused.
	/// </summary>
	void ResumeAttacks()
	{
		if (CurrentEngagement != null && CurrentEngagement.ResumeEnemies ()) {
			party.ResumeSkills ();
		}
	}

	void ResetAttacks()
	{
		if (CurrentEngagement != null && CurrentEngagement.ResetEnemySkills ()) {
			party.ResetSkills ();
		}
	}

	public void EndBattle()
	{
		EndBattle (true);
	}

	/// <summary>
	/// Over is set first so that StartEngagement and DoUpdate stop acting. Menu button clicks are
	/// unbound. Only live battles touch the menu and timer, and they save only when shouldSave is
	/// true and a mission exists.
	/// </summary>
	public void EndBattle(bool shouldSave)
	{
		Over = true;
		Pause();
		VCR.ClearPlayback ();
		party.EndBattle ();
		playerData.ResumeSaves();
		ButtonEvents.RemoveClickEvent (menuButton);
		upgrades.EndBattle ();
		if (!Simulation) {
			if(menu.ShowingMenu()) {
				menu.HideMenu();
			}
			StopTimer();
			if (shouldSave && Mission != null) {
				dataManager.Save (true, Mission.mode);
			}
		}
	}

	/// <summary>
	/// In simulation the result is recorded only by setting Over, and the caller skips all
	/// presentation.
	/// </summary>
	bool ShouldEndSimulation()
	{
		if (Simulation) {
			Over = true;
			return true;
		}

		return false;
	}

	/// <summary>
	/// completedMission is set before the simulation check, so simulations also report a win. A win
	/// with claimChests false, as from a PVP timeout, takes the defeat route without rewards.
	/// </summary>
	void YouWin(bool claimChests)
	{
		OurLog.Log ("You Win!");
		SetMissionCompleted(true);

		// If we're simulating without the VCR, just end by faking the 
		if (ShouldEndSimulation()) {
			return;
		}

		battleText.ShowText (BattleText.TextType.Victory);
		EndBattle ();
		HideBossBar ();
		if (claimChests) {
			party.DoVictoryDance ();
			TransitionAfterBattle ("ClaimRewardsAndReturnToCampaignAfterMissionComplete");
		} else {
			TransitionAfterBattle ("ReturnToCampaignAfterDefeat");
		}
	}

	void YouLose()
	{
		OurLog.Log ("You Lose!");
		SetMissionCompleted(false);

		// If we're simulating without the VCR, just end by faking the 
		if (ShouldEndSimulation()) {
			return;
		}
		if (CurrentEngagement != null) {
			CurrentEngagement.DoEnemyVictoryDance ();
		}
		battleText.ShowText (BattleText.TextType.Defeat);
		EndBattle ();
		TransitionAfterBattle ("ReturnToCampaignAfterDefeat");
	}

	void Draw()
	{
		OurLog.Log ("Draw!");
		SetMissionCompleted(false);

		// If we're simulating without the VCR, just end by faking the 
		if (ShouldEndSimulation()) {
			return;
		}

		battleText.ShowText (BattleText.TextType.Draw);
		EndBattle ();
		TransitionAfterBattle ("ReturnToCampaignAfterDefeat");
	}

	/// <summary>
	/// Returns a new list holding the left-side spawn points; it is empty if there are none.
	/// </summary>
	public List<Transform> HeroSpawnPoints()
	{
		List<Transform> points = new List<Transform> ();
		if (spawnPoints.left.Count > 0) {
			points.AddRange(spawnPoints.left);
		}

		return points;
	}

	private void AddMenuButtonClickEvent()
	{
		ButtonEvents.AddClickEvent (menuButton, new System.Action (ClickedMenuButton));
	}

	/// <summary>
	/// Ignored while a tutorial, rewards or the returned popup are showing. The leave option is
	/// offered only when the mission can be suspended, while abort is always offered.
	/// </summary>
	private void ClickedMenuButton()
	{
		if (menu != null) {
			if(tutorialManager.Showing())
			{
				return;
			} 


			if(rewards.showing)
			{
				return;
			}

			if (menu.returned.showing)
			{
				return;
			}

			System.Action leaveFunc = new System.Action (ExitBattleToMenu);

			if (!missions.CanSuspendMission (Mission))
			{
				leaveFunc = null;
			}

			menu.ShowMenu (!dataManager.audioManager.MutedUI(), !dataManager.audioManager.MutedMusic(), 
				new System.Func<bool, bool> (HideSkillsToggled),
				new System.Func<bool, bool> (SoundToggled),
				new System.Func<bool, bool> (MusicToggled),
			    leaveFunc,
				new Action(AbortBattleToMenu));
		}
	}

	/// <summary>
	/// Shows the one-based encounter over the total: index 1 of 3 gives "2/3". Index -1 is shown as
	/// "1/3".
	/// </summary>
	private void SetEncounterCounter()
	{
		int current = encounterIndex + 1;
		if (current < 1) {
			current = 1;
		}
		string value = current.ToString () + "/" + NumEncounters.ToString ();
		topBar.SetEngagementCounter (value);
	}

	string ReturnScreenForMission(MissionData mission)
	{
		return ReturnScreenForMission (mission, false);
	}

	/// <summary>
	/// Chooses a frontend screen tag. No mission leads to "mainmenu". Map modes go to "mainmenu"
	/// when offline, the "Mission3" tutorial flag is unset and the mission was completed; otherwise
	/// they set the campaign map mode and return "currentmap" after completion unless forceInfo is
	/// set, or "missioninfo". Any mode not listed gives an empty string.
	/// </summary>
	string ReturnScreenForMission(MissionData mission, bool forceInfo)
	{
		string screen = string.Empty;		

		if(mission == null)
		{
			screen = "mainmenu";
		}
		else if(MissionsManager.ModeUsesMap(mission.mode))
		{
			if (onlineClient.Offline () && !playerData.GetTutorialFlag ("Mission3") && completedMission) {
				screen = "mainmenu";
			} else {
				CampaignMap map = campaignScreen.GetComponent<CampaignMap> ();
				map.SetMode (mission.mode);
				if (completedMission && !forceInfo) {
					screen = "currentmap";
				} else {
					screen = "missioninfo";
				}
			}
		}
		else if (mission.mode == MissionsManager.Modes.Trials)
		{
			screen = "trials";
		}
		else if (mission.mode == MissionsManager.Modes.Timed)
		{
			screen = "timed";
		}

		return screen;
	}

	void ClaimRewardsAndReturnToCampaignAfterMissionComplete()
	{
		ShowRewards(true);
	}

	void ReturnToCampaignAfterDefeat()
	{
		ShowRewards(false);
	}

	/// <summary>
	/// Puts this mission back as current before choosing the return screen. When chests can be
	/// opened, the remaining enemies are forced dead, and the chest is hidden in every case.
	/// </summary>
	void ShowRewards(bool canOpenChests)
	{
		OurLog.Log("ShowRewards canOpenChests: " + canOpenChests);
		missions.SetCurrentMission (Mission);
		string screen = ReturnScreenForMission (Mission);
		menu.ShowRewards (screen, canOpenChests);

		if (canOpenChests && CurrentEngagement != null) {
			CurrentEngagement.MakeSureEnemiesDead();
		}

		HideBattleChest ();
	}

	void LeaveBattleFromMenu()
	{
		LeaveBattleFromMenu (false);
	}

	/// <summary>
	/// forceInfo true sends a completed map mission to the mission info screen rather than the map.
	/// </summary>
	void LeaveBattleFromMenu(bool forceInfo)
	{
		string screen = ReturnScreenForMission (Mission, forceInfo);
		SetMissionInfoDataIfShould(screen);
		ReturnToFrontend (screen, false);
	}

	/// <summary>
	/// Only screens carrying a MissionInfo component are filled in, and those need a non-null
	/// Mission. For map modes the back path becomes the campaign screen's default path followed by
	/// the campaign screen.
	/// </summary>
	void SetMissionInfoDataIfShould(string screenName)
	{
		FrontendScreen forScreen = frontend.ScreenWithTag (screenName);
		if (forScreen == null) {
			OurLog.LogError ("Battle ReturnToMissionInfo screen not found with tag " + screenName);
			return;
		}
		MissionInfo screen = forScreen.GetComponent<MissionInfo> ();
		if (screen != null) {

			FrontendScreen mapScreen = null;
			if (MissionsManager.ModeUsesMap (Mission.mode)) {
				mapScreen = campaignScreen;
			}

			if (mapScreen != null) {
				List<FrontendScreen> path = new List<FrontendScreen>();
				path.AddRange(mapScreen.defaultPath);
				path.Add(mapScreen);
				forScreen.SetNavigationPath(path);
			}
			screen.SetMissionData (Mission, true);
		}
	}

	public bool ClaimLoopedReward(bool resetSeed)
	{
		return ClaimLoopedReward (resetSeed, false);
	}

	/// <summary>
	/// Returns false when any SP was looted and true when none was. The gold and SP amounts are
	/// recorded on the mission, which must be set.
	/// </summary>
	public bool ClaimLoopedReward(bool resetSeed, bool checkCanClaim)
	{
		if (resetSeed) {
			RandomHelper.ResetSeed ();
		}
		
		int spLooted = 0;
		int goldLooted = 0;
		
		goldLooted = rewards.ClaimOfflineReward (ref spLooted, checkCanClaim);
		
		Mission.RecordLootFound (goldLooted);
		Mission.RecordLootSold (spLooted);
		
		if (!Simulation) {
			SetItemCounter ();
		}
		
		if (spLooted > 0) {
			return false;
		}
		return true;
	}

	public void SetItemCounter()
	{
		ResetItems (false);
	}

	/// <summary>
	/// Stops every coroutine on this object, including a running Begin or a delayed chest clear. A
	/// stored completion callback takes the place of screen navigation. The battle-only pool is
	/// emptied afterwards.
	/// </summary>
	public void ReturnToFrontend(string restorePoint, bool save)
	{
		if (frontend == null) {
			return;
		}

        StopAllCoroutines ();

        SetMissionInfoDataIfShould(restorePoint);

        System.Action onComplete = Teardown (save);

        scene.Hide ();
		StopBattleAmbience ();
		initialised = false;
		Simulation = false;
		battleSnapshot = null;

		if (onComplete != null) {
			onComplete ();
		} else if (!frontend.RestoreToPointWithTag(restorePoint)) {
			frontend.ShowScreen(restorePoint);
		}

		Pooler.ClearFreePool (Pooler.PoolType.BattleOnly);

		GC.Collect ();
	}

	/// <summary>
	/// Upgrades multiplier times the relic SP multiplier; 1.5 from upgrades and 2 from relics gives
	/// 3.
	/// </summary>
	public float CurrentSPMultiplier()
	{
		float multiplier = upgrades.XPMultiplier ();
		multiplier *= (float)xpMultiplier;
		return multiplier;
	}

	/// <summary>
	/// Upgrades times gold booster times relic gold; 1.2, 2 and 1.5 give 3.6.
	/// </summary>
	public float CurrentGoldMultiplier()
	{
		float multiplier = upgrades.GoldMultiplier ();
		multiplier *= (float)goldDoublerEffect;
		multiplier *= (float)goldMultiplier;
		return multiplier;
	}

	public void SetMissionCompleted(bool completed)
	{
		completedMission = completed;
	}

	public void FlagMissionAsCompletedIfShould()
	{
		if (completedMission) {
			FlagMissionAsCompleted();
		}
	}

	public void FlagMissionAsCompleted()
	{
		if (Mission != null) {
			Mission.Completed(true, battleSnapshot);
		}
	}

	/// <summary>
	/// Only Campaign, Timed, Trials and Crusade missions count an event; other modes count nothing.
	/// </summary>
	public void IncrementMissionEvent()
	{
		if (Mission != null) {
			string eventName = string.Empty;
			if(Mission.mode == MissionsManager.Modes.Campaign)
			{
				eventName = "Campaign";
			} else if(Mission.mode == MissionsManager.Modes.Timed)
			{
				eventName = "Timed";
			} else if (Mission.mode == MissionsManager.Modes.Trials)
			{
				eventName = "Trial";
			} else if (Mission.mode == MissionsManager.Modes.Crusade)
			{
				eventName = "Crusade";
			}
			
			if (eventName != string.Empty)
			{
				eventsManager.IncrementEvents(eventName);
			}
		}
	}

	/// <summary>
	/// Clears the party, scene, engagements and chest, and returns the stored completion callback
	/// exactly once. With doSave and a mission, the online upload limit is reset before saving.
	/// </summary>
	public Action Teardown(bool doSave)
	{
		InProgress = false;
		TransitionWaitTimeSeconds = 0f;

		topBar.Clear ();
		party.Clear();
		scene.Clear (false);
		foreach (Engagement engagement in engagements) {
			engagement.Clear(true);
		}

		CurrentEngagement = null;
		encounterIndex = 0;

		Action action = null;

		rewards.Clear();

		action = onBattleComplete;
		onBattleComplete = null;

		if (doSave && Mission != null) {
			dataManager.saveManager.ResetOnlineUploadLimit();
			dataManager.Save (true, Mission.mode);
		}
		ClearBattleChest (true);
		RemoveBattleChestButtonEvent ();
		return action;
	}

	/// <summary>
	/// Only active heroes with a character that is alive and visible are offered to the skill,
	/// which picks the targets and may change the snapshot.
	/// </summary>
	public List<BattleCharacter> GetHeroTargetForSkill(SkillTemplate skill, BattleCharacter attacker, ref Snapshot snapshot)
	{
		List<BattleCharacter> targetableHeroes = new List<BattleCharacter>();
		List<BattleHero> heroes = party.ActiveHeroes ();
		foreach (BattleHero hero in heroes) {
			if (hero.battleCharacter == null) {
				continue;
			}

			if (hero.battleCharacter.IsDead ()) {
				continue;
			}

			if (!hero.battleCharacter.visible) {
				continue;
			}
			
			targetableHeroes.Add(hero.battleCharacter);
		}

		List<BattleCharacter> targets = skill.GetTargets (targetableHeroes, attacker, ref snapshot);

		return targets;
	}

	/// <summary>
	/// Applies the same null, dead and visible filtering to the given list before the skill
	/// chooses.
	/// </summary>
	public List<BattleCharacter> GetEnemyTargetsForSkill(List<BattleCharacter> enemies, SkillTemplate skill, BattleCharacter attacker, ref Snapshot snapshot)
	{
		List<BattleCharacter> targetableEnemies = new List<BattleCharacter>();

		foreach (BattleCharacter enemy in enemies) {
			if (enemy == null) {
				continue;
			}

			if (enemy.IsDead ()) {
				continue;
			}

			if (!enemy.visible) {
				continue;
			}

			targetableEnemies.Add(enemy);
		}
		
		List<BattleCharacter> targets = skill.GetTargets (targetableEnemies, attacker, ref snapshot);
		
		return targets;
	}

	void InitialiseTopBar()
	{
		SetEncounterCounter ();
		ResetTimer ();
		ResetItems (false);
		SetGold ();
	}

	void ResetTimer()
	{
		topBar.ResetTimer ();
	}

	/// <summary>
	/// Only the PVP timer gets TimeOut as its expiry callback.
	/// </summary>
	void StartTimer(Snapshot snapshot)
	{
		if (snapshot.mode == MissionsManager.Modes.PVP) {
			topBar.StartTimer (snapshot, TimeOut);
		} else {
			topBar.StartTimer (snapshot, null);
		}
	}

	void StopTimer()
	{
		topBar.StopTimer ();
	}

	void ResumeTimer()
	{
		topBar.ResumeTimer ();
	}

	public void ResetItems(bool animate = false)
	{
		int items = dataManager.items.InventorySpaceUsed ();
		int total =playerData.GetInventorySlots ();
		topBar.SetItemCounter (items, total, animate);
	}

	public void SetGold()
	{
		topBar.SetGoldCounter (playerData.GetGold ());
	}

	void HideBossBar()
	{
		bossBar.gameObject.SetActive (false);
	}

	/// <summary>
	/// Stores the choice in DataManager and returns it to the menu toggle.
	/// </summary>
	bool HideSkillsToggled(bool shouldHide)
	{
		dataManager.hideSkills = shouldHide;
		HideOrShowSkills ();
		return shouldHide;
	}

	void HideOrShowSkills()
	{
		if (dataManager.hideSkills) {
			party.HideSkills ();
		} else {
			party.ShowSkills ();
		}
	}

	bool SoundToggled(bool shouldPlay)
	{
		dataManager.audioManager.MuteUI (!shouldPlay);
		return shouldPlay;
	}

	/// <summary>
	/// Battle ambience volume is re-read so the mute change applies to it immediately.
	/// </summary>
	bool MusicToggled(bool shouldPlay)
	{
		dataManager.audioManager.MuteMusic (!shouldPlay);
		battleAmbience.volume = AudioManager.GetVolume(AudioManager.AudioType.Music);
		return shouldPlay;
	}

	/// <summary>
	/// Saves under the mission's mode, or Invalid without a mission, ends the battle with its own
	/// save and returns to the mission's normal screen.
	/// </summary>
	void AbortBattleToMenu()
	{
		playerData.ResumeSaves();
		MissionsManager.Modes mode = MissionsManager.Modes.Invalid;
		if (Mission != null) {
			mode = Mission.mode;
		}
		dataManager.Save (true, mode);
		StopTimer ();
		EndBattle ();
		scene.StopTransitioning (false);
		LeaveBattleFromMenu (false);
	}

	/// <summary>
	/// Saves under the Invalid mode, ends without a second save and opens the mission info screen.
	/// </summary>
	void ExitBattleToMenu()
	{
		ExitBattle ();
		LeaveBattleFromMenu (true);
	}

	void ExitBattle()
	{
		playerData.ResumeSaves();
		dataManager.Save (true, MissionsManager.Modes.Invalid);
		AudioManager.ClearBattleClips ();
		StopTimer ();
		EndBattle (false);
		scene.StopTransitioning (false);
	}



	/// <summary>
	/// Leaves heroesDead showing the result of the latest check, and an all-dead party triggers
	/// YouLose before returning true.
	/// </summary>
	public bool CheckAttackersDeadAndEndIfShould()
	{
		heroesDead = false;
		if (!party.AllHeroesDead()) {
			return false;
		}
			
		heroesDead = true;
		YouLose ();
		return true;
	}

	/// <summary>
	/// Returns whether the popup was shown; Begin pauses only in that case.
	/// </summary>
	bool ShowReturnedPopup(Snapshot snapshot, Action onComplete, Action onExit)
	{
		return menu.ShowReturned (snapshot, timeManager.DiffData(), timeManager.HaltedData(), timeManager.ProgressWasHalted(), onComplete, onExit);
	}

	/// <summary>
	/// Records the loop's loot, clears the mission's recorded stats and starts the same mission
	/// again in the current scene.
	/// </summary>
	public void RepeatMission(int numLoot, int numSold)
	{
		EndMissionCompleted (numLoot, numSold);

		// Reset the end of campaign loot numbers
		if (Mission != null) {
			Mission.ClearRecordedStats();
		}

		ContinueMission();
	}

	public void NextMission(int numLoot, int numSold)
	{
		EndMissionCompleted(numLoot, numSold);
		SetNextMission ();
		ContinueMission ();
	}

	/// <summary>
	/// Advances MissionsManager and reloads Mission and the encounter count from it.
	/// </summary>
	void SetNextMission()
	{
		missions.SetNextMission ();
		Mission = missions.GetCurrentMission ();
		NumEncounters = (int)Mission.numEncounters;
		SetupTopBar (new Snapshot(), Mission);
	}

	/// <summary>
	/// Restarts inside the current scene. The index is set to -1 and the next-engagement countdown
	/// is armed, so DoUpdate later moves to encounter 0. The save is made before saves are paused
	/// again.
	/// </summary>
	void ContinueMission()
	{
		RecordCurrentMissionPlayedIfShould();

		battleSnapshot = null;
		SetItemCounter ();

		HideBattleChest ();

		rewards.Begin(Mission);
		InProgress = true;
		Over = false;
		ResumeTimer ();
		ResetEncounterIndex ();
		party.FullyHealHeroes ();
		PrepareNextEngagement ();
		ResetClearedEncounters ();
		AddMenuButtonClickEvent ();
		SetupBattleChest ((int)encounterIndex, new Snapshot());
		dataManager.Save (true, Mission.mode);
		playerData.PauseSaves ();
	}

	/// <summary>
	/// Loot counts are recorded only when the mission was completed, and the completed flag is then
	/// cleared.
	/// </summary>
	void EndMissionCompleted(int numLoot, int numSold)
	{
		// End of a looped campaign, update counts
		if (this.completedMission && Mission != null) {
			Mission.RecordLootFound(numLoot);
			Mission.RecordLootSold (numSold);
		}
		SetMissionCompleted (false);
	}

	public List<Dictionary<string,string>> GetStatData()
	{
		return statData;
	}

	public void UpdateCharactersAfterSPChange()
	{
		party.UpdateCharactersAfterSPChange ();
	}

	/// <summary>
	/// Needs the theme that scene.Show set; with no theme the ambience is not changed.
	/// </summary>
	void PlayBattleAmbience()
	{
		if (scene.currentTheme == null)
			return;

		battleAmbience.clip = scene.currentTheme.backgroundAudio;
		AudioManager.PlayMusic (battleAmbience);
	}

	void StopBattleAmbience()
	{
		AudioManager.StopMusic (battleAmbience);
	}

	void ShowLoading()
	{
		battleCanvas.SetActive (false);
		loadingPanel.SetActive (true);
	}

	void HideLoading()
	{
		battleCanvas.SetActive (true);
		loadingPanel.SetActive (false);
	}

	/// <summary>
	/// The id "Enemy" walks on every enemy of the current engagement. Any other id, or "Enemy" with
	/// no engagement, goes to the party.
	/// </summary>
	public void WalkOnCharacter(string characterId)
	{
		if (!initialised) {
			return;
		}
		if (CurrentEngagement != null && characterId == "Enemy") {
			CurrentEngagement.WalkOnEnemies();
		} else {
			party.WalkOnCharacter (characterId);
		}
	}

	public void ForceShowRewards()
	{
		menu.ForceShowRewards ();
	}

	/// <summary>
	/// Sets InProgress back on after EndBattle paused it, so DoUpdate reaches the countdown. The
	/// destination runs showMissionEndingDelaySeconds later, plus the 0.1 second invoke delay.
	/// </summary>
	public void TransitionAfterBattle(string destination)
	{
		battleOverDestination = destination;
		endBattleTransitionTimer = showMissionEndingDelaySeconds;
		InProgress = true;
	}

	/// <summary>
	/// The stored name must match a method of this class, because Invoke looks it up by name.
	/// </summary>
	void TransitionToEndDestination()
	{
		endBattleTransitionTimer = 0f;
		Invoke (battleOverDestination, 0.1f);
		battleOverDestination = string.Empty;
	}

	void ResetClearedEncounters()
	{
		EncountersCleared = 0;
	}

	public string ReviveParticlesPath()
	{
		if (reviveParticles == string.Empty) {
			reviveParticles = SkillTemplate.ParticlesPath + "/" + DataManager.StringConstants["C_ReviveParticles"];
		}
		return reviveParticles;
	}

	public string ReviveParticlesNode()
	{
		return "b_Origin";
	}

	void CalculateMultipliers(Snapshot snapshot)
	{
		skillsManager.CalculateMultipliers ();
		xpMultiplier = relicsManager.ActiveMultiplier (RelicsManager.RelicEffect.SPBoost);
		goldMultiplier = relicsManager.ActiveMultiplier (RelicsManager.RelicEffect.Gold);

		upgrades.BeginBattle (snapshot);
	}

	/// <summary>
	/// Campaign missions are not recorded; the current mission must not be null.
	/// </summary>
	void RecordCurrentMissionPlayedIfShould()
	{
        MissionData currentMission = missions.GetCurrentMission();
		if (currentMission.mode != MissionsManager.Modes.Campaign)
		{
			playerData.RecordMissionPlayed(currentMission.id);
		}
	}

	/// <summary>
	/// Win when the defenders took more damage, lose when the attackers took more, and draw on a
	/// tie. The win takes the no-chest route.
	/// </summary>
	public void TimeOut()
	{
		IdleNumber enemyDamage = DamageDealtToDefenders();
		IdleNumber heroDamage = DamageDealtToAttackers();
		
		if (enemyDamage > heroDamage) {
			YouWin (false);
		} else if (heroDamage > enemyDamage) {
			YouLose();
		} else {
			Draw();
		}
	}

	public IdleNumber DamageDealtToAttackers()
	{
		return damageDealtToAttackers;
	}

	public IdleNumber DamageDealtToDefenders()
	{
		return damageDealtToDefenders;
	}

	/// <summary>
	/// Includes the chest's encounter index so that SetupBattleChest can restore its placement.
	/// </summary>
	public BattleChestDataStub BattleChestStub()
	{
		if (battleChest == null) {
			return null;
		}
		return battleChest.CreateStub(battleChestEngagementIndex);
	}

	GameObject battleChestObject;
	BattleChestData battleChest;

	void RemoveBattleChestButtonEvent()
	{
		ButtonEvents.RemoveClickEvent (chestTestButton);
	}

	void AddBattleChestButtonEvent()
	{
		ButtonEvents.AddClickEvent (chestTestButton, new System.Action (ClickedBattleChest));
	}

	/// <summary>
	/// Works only for an unopened chest at the current encounter while no rewards or menu are
	/// showing. Opening sets the index to -1, which stops further clicks and button positioning.
	/// </summary>
	void ClickedBattleChest()
	{
		if (battleChestObject == null || battleChestEngagementIndex <= -1) {
			return;
		}
		if (rewards.showing || menu.ShowingMenu()) {
			return;
		}

		if (battleChestEngagementIndex != encounterIndex) {
			return;
		}
		Animation anim = battleChestObject.GetComponent<Animation> ();
		anim.Play ("open");
		battleChestEngagementIndex = -1;
		RemoveChestParticles ();
		if (battleChest == null || battleChest.currentItem == null || Mission == null) {
			return;
		}

		// The tutorial chest is used only when keys replace ads, the mission's overallNumber is 4
		// and the BattleChest tutorial flag is unset.
		if (DataManager.Instance.UseKeysNotAds() && mission.overallNumber == 4 && !playerData.GetTutorialFlag("BattleChest"))
		{
			battleChest.MakeTutorialChest();
		}

		Item chestItem = battleChest.GenerateItem(Mission);
		if (chestItem == null) {
			return;
		}

		// The battle stays paused while the item is shown. Afterwards the item object is destroyed
		// unless it is equipment, and the chest is hidden.
		Pause ();
		rewards.ShowQuick (chestItem, battleChest.prefab, delegate {
			if(chestItem.data.itemType != ItemsManager.ItemType.Equipment)
			{
				Pooler.Destroy(chestItem.gameObject);
			}

			HideBattleChest();
			Resume();
		});
	}

	bool cameraSetup = false;
	/// <summary>
	/// Places the chest button over the chest's screen position on every other call and starts the
	/// BattleChest tutorial while its flag is unset.
	/// </summary>
	void PositionBattleChestButton()
	{
		if (chestTestButton == null || battleChestObject == null || battleChestEngagementIndex <= -1) {
			return;
		}

		// Reduce how often this gets called
		if (chestPositionFlipFlop) {
			chestPositionFlipFlop = false;
			return;
		}
		
		Vector3 eyeTest = battleChestObject.transform.position;
		

		Vector2 eyeTestScreenPos = battleCamera.WorldToScreenPoint (eyeTest);

		// Scales from render-texture pixels to the container's size, so a 1024-wide texture in a
		// 512-wide container halves x; a zero width skips the scaling.
		if (battleCamera.targetTexture.width != 0) {
			Vector2 ratio;
			ratio = new Vector2();
			ratio.x  = chestButtonContainer.rect.width / battleCamera.targetTexture.width;
			ratio.y = chestButtonContainer.rect.height / battleCamera.targetTexture.height;
			eyeTestScreenPos.x *= ratio.x;
			eyeTestScreenPos.y *= ratio.y;
		}


		
		RectTransform rect = chestTestButton.GetComponent<RectTransform> ();
		rect.anchoredPosition3D = new Vector3 (eyeTestScreenPos.x, eyeTestScreenPos.y, 0);

		if (!playerData.GetTutorialFlag("BattleChest"))
		{
			tutorialManager.StartTutorial("BattleChest");
		}
		
		chestPositionFlipFlop = true;
	}
}
