/*
 * Runs a scripted tutorial from rows of tab-separated data: rows with the same StepID are grouped
 * into a chunk, and each row is one substep. When a chunk's trigger and requirements match, the
 * chunk pauses the battle and shows each substep in turn with a character, speech bubble, pointer
 * and dim layer. Each substep waits for a screen tap, an option choice, a swipe or a named button,
 * or advances by itself if it has nothing to show. When a substep ends, its flag is applied,
 * either as a game action or as a stored tutorial flag. When a chunk ends, the "TutorialClosed"
 * trigger is tried before the caller's completion callback runs. Only one chunk runs at a time,
 * tracked by currentStep.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.UI;
using System;
using TMPro;

public class TutorialManager : MonoBehaviour
{
	/// <summary>
	/// Pointer objects registered through AddPointer and RemovePointer; a substep's pointer is
	/// found by object name.
	/// </summary>
	public List<TutorialPointer> pointers = new List<TutorialPointer>();

	/// <summary>
	/// A substep's Pointer value is appended to this prefix to form the object name, so a Pointer
	/// of "Shop" matches the object named "TutPointer_Shop".
	/// </summary>
	public static string pointerPrefix = "TutPointer_";

	public static string specialFlag_StartFighting = "StartFighting";
	/// <summary>
	/// Flag names ending in an underscore are prefixes, and the rest of the flag name is a
	/// character name; "StartWalking_Hero" walks on the character named "Hero".
	/// </summary>
	public static string specialFlag_StartWalking = "StartWalking_";
	public static string specialFlag_SelectCharacter = "SelectCharacter_";
	public static string specialFlag_CheckEquipment = "CheckEquipment_";
	public static string specialFlag_EnableSwipes = "EnableSwipes";
	public static string specialFlag_AllowSaves = "AllowSaves";
	public static string specialFlag_ShowSwipes = "ShowSwipes";
	public static string specialFlag_DoSave = "DoSave";

	public enum Character
	{
		Divinity,
		Twitch,
		Invalid
	}

	public PlayerData playerData;
	public DataManager dataManager;
	public ShopManager shopManager;
	public UpgradesManager upgradesManager;
	public Battle battle;
	public HeroesManager heroesManager;
	public MissionsManager missionsManager;
	public EnemiesManager enemiesManager;
	public UIParty uiParty;
	public BattleMenu battleMenu;
	public AnalyticsManager analyticsManager;
	public TimeManager timeManager;
	public OnlineClient onlineClient;
	public MainMenu mainMenu;

	public TSVParser parser;

	public GameObject swipePointer;
	public GameObject tapPrompt;
	public Button screenButton;
	public Button acceptButton;
	public Button declineButton;
	public TextMeshProUGUI acceptButtonText;
	public TextMeshProUGUI declineButtonText;

	public GameObject optionObject;

	public GameObject tutorialCanvas;
	public GameObject tutorialDimmer;
	public GameObject charactersContainer;
	public GameObject bubbleDivinity;
	public GameObject bubbleTwitch;
	public TextMeshProUGUI divinitySpeech;
	public TextMeshProUGUI twitchSpeech;
	public UIFader content;

	public GameObject divinityPrefab;
	public GameObject twitchPrefab;

	/// <summary>
	/// Chunks keyed by StepID; filled by ParseData and only read after that.
	/// </summary>
	private Dictionary<string, TutorialChunk> steps = new Dictionary<string, TutorialChunk>();

	/// <summary>
	/// Index into currentStep.steps of the substep on screen; it can equal steps.Count once the
	/// last substep has been passed.
	/// </summary>
	private int subStepIndex;
	/// <summary>
	/// The running chunk, or null when no tutorial is showing; StartTutorial refuses to start while
	/// it is set.
	/// </summary>
	private TutorialChunk currentStep;
	private GameObject currentCharacter;
	/// <summary>
	/// The prefab the current character came from, so that InsertCharacter can skip re-creating the
	/// same character.
	/// </summary>
	private GameObject currentPrefab;
	/// <summary>
	/// The completion callback passed to StartTutorial; EndStep runs it once, after the chunk
	/// finishes, if no "TutorialClosed" chunk starts instead.
	/// </summary>
	private Action onShown;
	private bool paused = false; // if true, does not start a new tutorial chunk
	/// <summary>
	/// Loads every row from the TSVParser on this same GameObject into chunks; if that component is
	/// missing, no steps are loaded and StartTutorial never matches.
	/// </summary>
	public void ParseData()
	{
		TSVParser parser = GetComponent<TSVParser>();
		if (parser != null)
		{
			List<Dictionary<string, string>> data = parser.Parse();
			CreateStepsFromData(data);
		}
	}

	void CreateStepsFromData(List<Dictionary<string, string>> data)
	{
		for (int index = 0; index < data.Count; ++index)
		{
			Dictionary<string, string> tacData = data[index];
			CreateStepFromData(tacData);
		}
	}

	/// <summary>
	/// Turns one row into a substep and adds it to the chunk with the row's StepID. Rows with an
	/// empty StepID are dropped.
	/// </summary>
	void CreateStepFromData(Dictionary<string, string> data)
	{
		// Steps
		TutorialStep step = new TutorialStep();

		string id = TSVParser.SafelyGetDataString(data, "StepID");
		if (id.Length <= 0)
			return;

		string trigger = TSVParser.SafelyGetDataString(data, "Trigger");
		List<string> requirementId = new List<string>();
		List<string> requirementValue = new List<string>();
		List<TutorialStep.RequirementComparison> requirementComparison = new List<TutorialStep.RequirementComparison>();
		// Reads the columns Requirement1, Requirement2 and so on, until a column is missing or
		// empty. An entry containing neither '=' nor '>' is skipped, but reading carries on with
		// the next number.
		int requirementIndex = 1;
		while (true)
		{
			string requirementName = "Requirement" + requirementIndex;
			if (!data.ContainsKey(requirementName))
				break;

			string req = TSVParser.SafelyGetDataString(data, requirementName, string.Empty);
			if (req.Length <= 0)
				break;

			TutorialStep.RequirementComparison reqComp = TutorialStep.RequirementComparison.Invalid;
			// '=' is tested first, so "Gold>5" becomes id "Gold", value "5", GreaterThan.
			// "Missions 3=true" becomes id "Missions 3", value "true", Equals. Only the first two
			// parts are kept.
			string[] result = req.Split('=');
			if (result.Length > 1)
				reqComp = TutorialStep.RequirementComparison.Equals;
			else
			{
				result = req.Split('>');
				if (result.Length > 1)
					reqComp = TutorialStep.RequirementComparison.GreaterThan;
			}

			if (reqComp != TutorialStep.RequirementComparison.Invalid)
			{
				requirementId.Add(result[0]);
				requirementValue.Add(result[1]);
				requirementComparison.Add(reqComp);
			}

			requirementIndex++;
		}

		string character = TSVParser.SafelyGetDataString(data, "Character", string.Empty);
		if (character == "Tut_Divinity")
			step.character = Character.Divinity;
		else if (character == "Tut_Twitch")
			step.character = Character.Twitch;
		else
			step.character = Character.Invalid;
		// The Text column holds a localisation key, so the stored text is already translated.
		step.text = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Text", string.Empty));
		step.pointer = TSVParser.SafelyGetDataString(data, "Pointer", string.Empty);
		step.clickToAdvance = TSVParser.SafelyGetDataString(data, "ClickToAdvance", string.Empty);
		string dimScreenString = TSVParser.SafelyGetDataString(data, "DimScreen", string.Empty);
		step.dimScreen = StringHelper.ParseBool(dimScreenString);

		string flagNameValue = TSVParser.SafelyGetDataString(data, "Flag", string.Empty);
		// A Flag of the form "Name=true" sets flagName and flagValue. A value without '=' leaves
		// both at their defaults.
		if (flagNameValue.Length > 0)
		{
			string[] result = flagNameValue.Split('=');
			if (result.Length > 1)
			{
				step.flagName = result[0];
				step.flagValue = StringHelper.ParseBool(result[1]);
			}
		}

		string funnelStepString = TSVParser.SafelyGetDataString(data, "FunnelStep", string.Empty);
		// Converts the value from a string to a flag enum
		bool knownFunnelStep = Enum.IsDefined(typeof(AnalyticsManager.TutorialSteps), funnelStepString);
		if (knownFunnelStep)
			step.funnelStep = (AnalyticsManager.TutorialSteps) Enum.Parse(typeof(AnalyticsManager.TutorialSteps), funnelStepString, true);

		// Add To Chunk
		bool online = StringHelper.ParseBool(TSVParser.SafelyGetDataString(data, "Online", string.Empty));
		AddStepToChunk(id, trigger, online, requirementId, requirementValue, requirementComparison, step);
	}

	/// <summary>
	/// Rows sharing an id are appended to one chunk in file order. Only the first row's trigger,
	/// Online value and requirements are used; later rows add only their substep.
	/// </summary>
	void AddStepToChunk(string id, string trigger, bool online, List<string> requirementId, List<string> requirementValue, List<TutorialStep.RequirementComparison> requirementComparison, TutorialStep step)
	{
		if (!steps.ContainsKey(id))
		{
			steps[id] = new TutorialChunk();
			steps[id].id = id;
			steps[id].online = online;
			if (trigger.Length > 0)
				steps[id].trigger = trigger;
			if (requirementId.Count > 0)
			{
				steps[id].requirementId = requirementId;
				steps[id].requirementValue = requirementValue;
				steps[id].requirementComparison = requirementComparison;
			}
		}

		steps[id].steps.Add(step);
	}

	private float clickDelaySeconds = 1.0f;
	private float clickTimeDelay = 0.0f;

	/// <summary>
	/// Counts down the screen-tap delay that SetupClicks sets, stopping at zero; ClickedScreen
	/// ignores taps until it gets there.
	/// </summary>
	void Update()
	{
		if (clickTimeDelay > 0.0f)
		{
			clickTimeDelay -= Time.deltaTime;
			if (clickTimeDelay <= 0.0f)
			{
				clickTimeDelay = 0.0f;
			}
		}
	}

	// Start and stop
	public bool StartTutorial(string trigger)
	{
		return StartTutorial(trigger, null);
	}
	
	public bool Paused()
	{
		return paused;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	/// <summary>
	/// Returns true only when a chunk was started. It does nothing while paused, while a chunk is
	/// running, or when the player has disabled tutorials.
	/// </summary>
	public bool StartTutorial(string trigger, Action onComplete)
	{
		// If paused, do nothing
		if (paused)
			return false;
		// Don't start if a tutorial is already shown
		if (currentStep != null)
			return false;

		// Do not show if you don't want to see the tutorial
		if (playerData.GetTutorialDisabled())
			return false;

		PlayerData.DataMode mode = playerData.GetDataMode();

		// Compare Triggers and Requirements
		foreach (KeyValuePair<string, TutorialChunk> ta in steps)
		{
			// Outside Online data mode, chunks whose Online column is false are skipped.
			if (mode != PlayerData.DataMode.Online)
			{
				if (!ta.Value.online)
					continue;
			}

			if (ta.Value.trigger != trigger)
				continue;

			// requirementsMet starts false and only the loop sets it. A chunk therefore matches
			// only if it has at least one requirement and every requirement passes, checked in
			// order and stopping at the first failure.
			bool requirementsMet = false;
			for (int index = 0; index < ta.Value.requirementId.Count; ++index)
			{
				requirementsMet = StepRequirementMet(ta.Value, index);
				if (!requirementsMet)
					break;
			}
			if (!requirementsMet)
				continue;

			// If several chunks match, the first one the dictionary enumerates is the one started.
			onShown = onComplete;
			StartTutorialStep(ta.Value);
			return true;
		}

		return false;
	}

	#region Requirements
	/// <summary>
	/// Checks one requirement of a chunk, chosen by the prefix of its id. The ids Gold, Gems and
	/// Relics compare currency. Feature, Upgrade, Campaigns, Missions, MissionsAtLeast and Platform
	/// take a second word. Any other id is read as a tutorial flag name.
	/// </summary>
	bool StepRequirementMet(TutorialChunk step, int index)
	{
		string requirementId = step.requirementId[index];
		string requirementValue = step.requirementValue[index];
		TutorialStep.RequirementComparison reqComparison = step.requirementComparison[index];

		// Currencies
		if (requirementId == "Gold" || requirementId == "Gems" || requirementId == "Relics")
		{
			int number = 0;
			// A currency value that is not an integer fails the requirement.
			if (!int.TryParse(requirementValue, out number))
				return false;

			IdleNumber currentNumber = 0f;
			if (requirementId == "Gold")
				currentNumber = playerData.GetGold();
			else if (requirementId == "Gems")
				currentNumber = playerData.GetGems();
			else if (requirementId == "Relics")
				currentNumber = playerData.GetAvailableRelics();

			if (reqComparison == TutorialStep.RequirementComparison.Equals)
			{
				if (number == currentNumber)
					return true;
				return false;
			}

			// GreaterThan passes when the player's amount is at least the value, so "Gold>100"
			// passes with exactly 100 gold.
			if (reqComparison == TutorialStep.RequirementComparison.GreaterThan)
			{
				if (number <= currentNumber)
					return true;
				return false;
			}

			return false;
		}

		// "Feature X=true" passes when feature X is available; "=false" passes when it is not.
		if (requirementId.IndexOf("Feature ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			bool available = playerData.FeatureAvailable(parts[1]);

			bool requirementArgument = StringHelper.ParseBool(requirementValue);
			return available == requirementArgument;
		}

		if (requirementId.IndexOf("Upgrade ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			bool available = upgradesManager.UpgradeAvailable(parts[1]);

			bool requirementArgument = StringHelper.ParseBool(requirementValue);
			return available == requirementArgument;
		}

		// Do we have a progression point?
		if (requirementId.IndexOf("Campaigns ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			int campaignTarget = int.Parse(parts[1]);
			bool requirementArgument = StringHelper.ParseBool(requirementValue);
			int currentCampaign = playerData.GetNumCampaignsCompleted(MissionsManager.Modes.Campaign);
			if (requirementArgument)
			{
				if (currentCampaign == campaignTarget)
					return true;
			}
			else
			{
				if (!(currentCampaign == campaignTarget))
					return true;
			}
			return false;
		}

		// The trailing space keeps "MissionsAtLeast 5" from matching here. "Missions N" tests the
		// highest campaign mission for being equal to N.
		if (requirementId.IndexOf("Missions ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			int missionTarget = int.Parse(parts[1]);
			bool requirementArgument = StringHelper.ParseBool(requirementValue);
			int currentMission = playerData.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign);
			if (requirementArgument)
			{
				if (currentMission == missionTarget)
					return true;
			}
			else
			{
				if (!(currentMission == missionTarget))
					return true;
			}
			return false;
		}

		// "MissionsAtLeast 5=true" passes from mission 5 upward; "=false" passes only below 5.
		if (requirementId.IndexOf("MissionsAtLeast ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			int missionTarget = int.Parse(parts[1]);
			bool requirementArgument = StringHelper.ParseBool(requirementValue);
			int currentMission = playerData.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign);
			if (requirementArgument)
			{
				if (currentMission >= missionTarget)
					return true;
			}
			else
			{
				if (currentMission < missionTarget)
					return true;
			}
			return false;
		}

		// Platform checks
		if (requirementId.IndexOf("Platform ") == 0)
		{
			string[] parts = requirementId.Split(' ');
			if (parts.Length <= 1)
				return false;

			string compType = parts[1].ToLower();
			bool requirementArgument = StringHelper.ParseBool(requirementValue);

			// Passes only for the platform words "android" or "mobile" with a true value; every
			// other platform requirement fails.
			if (compType == "android" || compType == "mobile")
			{
				if (requirementArgument)
					return true;
			}

			// time to break; these are the only checks we do
			return false;
		}

		// Do we have the flag?
		else
		{
			bool requirementArgument = StringHelper.ParseBool(requirementValue);

			// Passes when the stored tutorial flag equals the parsed value; "X=false" passes when
			// X is false.
			if (playerData.GetTutorialFlag(requirementId) != requirementArgument)
			{
				return false;
			}
		}

		return true;
	}
	#endregion Requirements

	/// <summary>
	/// Hides the battle menu and pauses a running battle before the chunk's first substep is shown.
	/// </summary>
	void StartTutorialStep(TutorialChunk step)
	{
		if (currentStep != null)
			return;

		if (battle.menu.ShowingMenu())
			battle.menu.HideMenu();

		currentStep = step;
		if (battle.InProgress)
			battle.Pause();
		StartTutorialSubstep(step, 0);
	}

	/// <summary>
	/// Applies the ending effects of the current substep before showing the next one. Moving past
	/// the last substep ends the chunk through StartTutorialSubstep.
	/// </summary>
	public void AdvanceSubStep()
	{
		EndSubStep(currentStep, subStepIndex);
		StartTutorialSubstep(currentStep, subStepIndex + 1);
	}

	/// <summary>
	/// Runs the current substep's ending effects (pointer, flag, input restore, analytics) without
	/// showing the next one or hiding the overlay.
	/// </summary>
	public void Stop()
	{
		EndSubStep(currentStep, subStepIndex);
	}

	/// <summary>
	/// A missing chunk or an index past the end closes the chunk and lets EndStep look for a
	/// follow-up.
	/// </summary>
	void StartTutorialSubstep(TutorialChunk step, int subIndex)
	{
		if (step == null || step.steps == null)
		{
			EndStep(true);
			return;
		}

		subStepIndex = subIndex;
		if (subStepIndex >= step.steps.Count)
		{
			EndStep(true);
			return;
		}
		
		TutorialStep subStep = step.steps[subStepIndex];
		ShowSubStep(subStep);
	}

	public void ReinitCurrentSubStep()
	{
		ReinitCurrentSubStep(null);
	}

	/// <summary>
	/// Shows the current substep again, for example after the UI is rebuilt. A given button is
	/// wired up in place of a lookup by name.
	/// </summary>
	public void ReinitCurrentSubStep(Button currentButton)
	{
		if (currentStep == null)
			return;

		if (subStepIndex <= -1 || subStepIndex >= currentStep.steps.Count)
			return;

		TutorialStep subStep = currentStep.steps[subStepIndex];
		ShowSubStep(subStep, currentButton);
	}

	void ShowSubStep(TutorialStep subStep)
	{
		ShowSubStep(subStep, null);
	}

	/// <summary>
	/// The pointer is shown before any early return, so it stays on even when the substep has no
	/// overlay.
	/// </summary>
	void ShowSubStep(TutorialStep subStep, Button currentButton)
	{
		battleMenu.HideUpgrades();
		ShowSubStepPointer(subStep);

		// A pointer of "Auth" does not wait for input. It advances at once, then shows
		// authentication, or starts the "FrontEnd" trigger when a real user is already signed in.
		if (subStep.pointer == "Auth")
		{
			AdvanceSubStep();
			if (!onlineClient.HaveRealUser())
			{
				mainMenu.ShowAuthenticationAndConflictIfShould();
			}
			else
			{
				StartTutorial("FrontEnd");
			}
			return;
		}

		// Unless the skip setting on dataManager is on, a substep that sets the TutorialAccept
		// flag is passed over, and so is its accept/decline prompt.
		if (!dataManager.tutorialSkipCheat)
		{
			if (subStep.flagName == "TutorialAccept")
			{
				AdvanceSubStep();
				return;
			}
		}

		bool ended = false;
		// With an input to wait for but nothing to show, the overlay is hidden while the input
		// handlers stay armed. With neither, the substep advances by itself.
		if (SetupClicks(subStep, currentButton, ref ended))
		{
			if (!SubStepHasOnScreenContent(subStep))
			{
				Hide();
				return;
			}
		}
		else
		{
			if (!SubStepHasOnScreenContent(subStep))
			{
				AdvanceSubStep();
				return;
			}
		}

		tutorialCanvas.SetActive(true);
		ShowCharacter(subStep.character, subStep.text);
		if (subStep.dimScreen)
			tutorialDimmer.SetActive(true);
		else
			tutorialDimmer.SetActive(false);

		content.FadeIn();
	}

	/// <summary>
	/// A substep counts as visible when it has text or a character; pointers and dimming alone do
	/// not count.
	/// </summary>
	bool SubStepHasOnScreenContent(TutorialStep subStep)
	{
		if (subStep.text != string.Empty)
			return true;

		if (subStep.character != Character.Invalid)
			return true;

		return false;
	}

	void EndSubStep(TutorialChunk step, int subIndex)
	{
		if (step == null || step.steps == null)
			return;
		if (subIndex >= step.steps.Count)
			return;

		TutorialStep subStep = step.steps[subIndex];
		EndSubStep(subStep);
	}

	/// <summary>
	/// Hides the pointer, applies the flag, restores normal input, and sends a funnel analytics
	/// event if the substep names one.
	/// </summary>
	void EndSubStep(TutorialStep subStep)
	{
		HideSubStepPointer(subStep);
		SetFlagsForSubStep(subStep);

		RestoreInteractionEvents();

		if (subStep.funnelStep != AnalyticsManager.TutorialSteps.Invalid)
		{
			bool online = playerData.GetDataMode() == PlayerData.DataMode.Online;
			analyticsManager.TutorialFunnelEvent(online, subStep.funnelStep);
		}
	}

	/// <summary>
	/// Takes the tutorial overlay down without applying the substep's flag or analytics, and always
	/// turns on the AllowSaves flag.
	/// </summary>
	public void EndPrematurely()
	{
		TutorialChunk step = currentStep;
		int subIndex = subStepIndex;

		if (step == null || step.steps == null)
			return;
		if (subIndex >= step.steps.Count)
			return;

		TutorialStep subStep = step.steps[subIndex];
		HideSubStepPointer(subStep);
		RestoreInteractionEvents();

		Hide();

		// Always allow saves when stuff gets screwed up
		playerData.SetTutorialFlag(specialFlag_AllowSaves, true);
	}

	/// <summary>
	/// Undoes everything SetupClicks installs: button click overrides, swipe callbacks and the
	/// watchdog coroutine.
	/// </summary>
	public void RestoreInteractionEvents()
	{
		ButtonEvents.RestoreClickEvents();
		uiParty.swipe.RemoveSwipeCallback(SwipeDetector.Direction.Left, Swiped);
		uiParty.swipe.RemoveSwipeCallback(SwipeDetector.Direction.Right, Swiped);
		ResetCheckButtonsCoroutine();
	}

	/// <summary>
	/// currentStep is cleared before the fade, so the "TutorialClosed" check in the callback can
	/// start a new chunk. onShown runs only if no such chunk starts, and it is nulled before it is
	/// called so it runs only once.
	/// </summary>
	void EndStep(bool checkNext)
	{
		bool doCheckNext = checkNext;

		currentStep = null;
		Hide(()=>
		{
			if (doCheckNext)
			{
				if (!StartTutorial("TutorialClosed"))
				{
					if (onShown != null)
					{
						Action temp = onShown;
						onShown = null;
						temp();
					}
				}
			}
		});
	}

	void Hide()
	{
		Hide(null);
	}

	/// <summary>
	/// When the content is already invisible, hiding happens at once instead of waiting for a fade.
	/// </summary>
	void Hide(Action onHidden)
	{
		Action hiddenFunc = onHidden;

		if (!content.Visible())
		{
			DoHideTutorial(hiddenFunc);
			return;
		}

		content.FadeOut(()=>
		{
			DoHideTutorial(hiddenFunc);
		});
	}

	void DestroyCharacter()
	{
		DestroyCharacter(currentCharacter);
		currentCharacter = null;
		currentPrefab = null;
	}

	void DestroyCharacter(GameObject character)
	{
		if (character != null)
		{
			Pooler.Destroy(character);
			character = null;
		}
	}

	/// <summary>
	/// Removes the character, clears both speech bubbles without fading, closes the option buttons
	/// and turns off the canvas.
	/// </summary>
	void DoHideTutorial(Action onHidden)
	{
		DestroyCharacter();
		RemoveText(false);
		HideOption();

		tutorialCanvas.SetActive(false);

		if (onHidden != null)
			onHidden();
	}

	/// <summary>
	/// Any other Character value fades out the current character, and SetText is not called, so the
	/// bubbles keep their earlier text.
	/// </summary>
	void ShowCharacter(Character character, string text)
	{
		if (character == Character.Divinity)
		{
			InsertCharacter(divinityPrefab);
			SetText(character, text);
		}
		else if (character == Character.Twitch)
		{
			InsertCharacter(twitchPrefab);
			SetText(character, text);
		}
		else
		{
			RemoveCurrentCharacter();
		}
	}

	bool RemoveCurrentCharacter()
	{
		return RemoveCurrentCharacter(null);
	}

	/// <summary>
	/// Clears the fields at once, but the object is destroyed only after its fade-out ends. Returns
	/// whether there was a character to remove.
	/// </summary>
	bool RemoveCurrentCharacter(Action onRemoved)
	{
		if (currentCharacter != null)
		{
			GameObject current = currentCharacter;
			Action removedFunc = onRemoved;
			UIFader characterFader = current.GetComponent<UIFader>();
			characterFader.FadeOut(()=>
			{
				DestroyCharacter(current);
				if (removedFunc != null)
					removedFunc();
			});

			currentCharacter = null;
			currentPrefab = null;
			return true;
		}

		currentPrefab = null;
		return false;
	}

	/// <summary>
	/// With doFade, each bubble fades out and is then emptied; otherwise both bubbles are emptied
	/// and hidden at once.
	/// </summary>
	void RemoveText(bool doFade)
	{
		if (doFade)
		{
			bool needDelay = false;
			if (divinitySpeech.text != null)
			{
				UIFader textFader = bubbleDivinity.GetComponent<UIFader>();
				textFader.FadeOut(()=>
				{
					divinitySpeech.text = string.Empty;
					bubbleDivinity.SetActive(false);
				});
				needDelay = true;
			}

			if (twitchSpeech.text != null)
			{
				UIFader textFader = bubbleTwitch.GetComponent<UIFader>();
				textFader.FadeOut(()=>
				{
					twitchSpeech.text = string.Empty;
					bubbleTwitch.SetActive(false);
				});
				needDelay = true;
			}

			if (needDelay)
				return;
		}

		divinitySpeech.text = string.Empty;
		twitchSpeech.text = string.Empty;
		bubbleDivinity.SetActive(false);
		bubbleTwitch.SetActive(false);
	}

	/// <summary>
	/// Does nothing when the prefab is null or is already the one shown. Otherwise it replaces the
	/// current character with a pooled instance under the container, using the prefab's scale and
	/// anchored position.
	/// </summary>
	void InsertCharacter(GameObject prefab)
	{
		if (prefab == null)
			return;
		if (prefab == currentPrefab)
			return;

		DestroyCharacter();

		GameObject newObject = Pooler.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		if (newObject == null)
			return;

		newObject.transform.SetParent(charactersContainer.transform);

		RectTransform prefabRect = prefab.GetComponent<RectTransform>();
		RectTransform newObjectRect = newObject.GetComponent<RectTransform>();
		newObjectRect.transform.localScale = prefabRect.transform.localScale;
		newObjectRect.anchoredPosition3D = prefabRect.anchoredPosition3D;

		currentPrefab = prefab;
		currentCharacter = newObject;
		UIFader characterFader = newObject.GetComponent<UIFader>();
		characterFader.FadeIn();
	}

	/// <summary>
	/// A bubble fades in only if it was empty before. The speaker's bubble is then shown and the
	/// other character's bubble is hidden.
	/// </summary>
	void SetText(Character character, string text)
	{
		bool needDivinityFade = false;
		bool needTwitchFade = false;
		if (character == Character.Divinity)
		{
			if (divinitySpeech.text == string.Empty)
			{
				needDivinityFade = true;
			}
		}
		else if (character == Character.Twitch)
		{
			if (twitchSpeech.text == string.Empty)
			{
				needTwitchFade = true;
			}
		}

		RemoveText(false);

		if (character == Character.Divinity)
		{
			divinitySpeech.text = text;
			bubbleDivinity.SetActive(true);
			if (needDivinityFade)
			{
				UIFader textFader = bubbleDivinity.GetComponent<UIFader>();
				textFader.FadeIn();
			}
		}
		else if (character == Character.Twitch)
		{
			twitchSpeech.text = text;
			bubbleTwitch.SetActive(true);
			if (needTwitchFade)
			{
				UIFader textFader = bubbleTwitch.GetComponent<UIFader>();
				textFader.FadeIn();
			}
		}
	}

	bool SetupClicks(TutorialStep subStep, ref bool endedEarly)
	{
		return SetupClicks(subStep, null, ref endedEarly);
	}

	/// <summary>
	/// Sets how the substep advances, from clickToAdvance: empty means no input (returns false);
	/// "Screen" waits for a tap; "Option" and "Option2" show the two buttons; "Swipe" waits for a
	/// left or right swipe. Any other value names the buttons to wait for.
	/// </summary>
	bool SetupClicks(TutorialStep subStep, Button currentButton, ref bool endedEarly)
	{
		screenButton.gameObject.SetActive(false);
		screenButton.interactable = false;
		tapPrompt.gameObject.SetActive(false);
		ButtonEvents.RemoveClickEvent(screenButton);

		if (subStep.clickToAdvance == string.Empty)
			return false;

		if (subStep.clickToAdvance == "Screen")
		{
			// Taps are ignored for clickDelaySeconds (1 s) after a Screen substep appears.
			clickTimeDelay = clickDelaySeconds;
			screenButton.interactable = true;
			screenButton.gameObject.SetActive(true);
			tapPrompt.gameObject.SetActive(true);
			ButtonEvents.AddClickEvent(screenButton, ClickedScreen);
			return true;
		}

		if (subStep.clickToAdvance == "Option")
		{
			ShowOption(subStep);
			return true;
		}

		if (subStep.clickToAdvance == "Option2")
		{
			ShowOptionYesNo();
			return true;
		}

		// From here on, normal click handling is switched off, so the swipe, or the named button,
		// is the input left.
		ButtonEvents.DisableClickEvents();

		if (subStep.clickToAdvance == "Swipe")
		{
			uiParty.swipe.AddSwipeCallback(SwipeDetector.Direction.Left, Swiped);
			uiParty.swipe.AddSwipeCallback(SwipeDetector.Direction.Right, Swiped);
			return true;
		}

		// RestoreClickEvent gives back the matching buttons, each with its original click actions
		// at the same index.
		List<List<Action>> clickFuncLists = new List<List<Action>>();
		List<Button> buttons = new List<Button>();
		if (currentButton != null)
		{
			ButtonEvents.RestoreClickEvent(currentButton, ref buttons, ref clickFuncLists);
		}
		else
		{
			ButtonEvents.RestoreClickEvent(subStep.clickToAdvance, ref buttons, ref clickFuncLists);
		}

		bool eventsPossible = false;
		for (int index = 0; index < buttons.Count; ++index)
		{
			Button button = buttons[index];
			List<Action> clickFuncs = clickFuncLists[index];

			if (clickFuncs.Count > 0)
			{
				eventsPossible = true;
			}

			// Clean up the Tutorial Click Button actions
			// but also lets not lets it impede game play
			// by making this a radio button and not a check box
			bool lastStep = false;
			// lastStep is fixed when the substep is set up.
			if (subStepIndex == currentStep.steps.Count - 1)
				lastStep = true;

			// On a click, the wrapper puts back the original actions, then runs them and advances.
			// On the last substep it advances first, which clears currentStep, so an original
			// action can start a new tutorial chunk.
			ButtonEvents.AddClickEvent(button, ()=>
			{
				ButtonEvents.RemoveClickEvent(button);
				foreach (Action func in clickFuncs)
				{
					ButtonEvents.AddClickEvent(button, func, false);
				}
				if (lastStep)
				{
					ClickedButton();
				}
				foreach (Action func in clickFuncs)
				{
					func();
				}
				if (!lastStep)
				{
					ClickedButton();
				}
			});
		}

		if (subStep.clickToAdvance.ToLower() != "Screen")
		{
			// The watchdog started here is stopped when interaction is restored, and replaced the
			// next time a button substep is set up.
			checkButtons = StartCoroutine(CheckButtonsAndEndIfShould());
		}
		return true;
	}

	/// <summary>
	/// If no click events are active 5 seconds after setup, the waited-for button cannot be
	/// clicked, so tutorials are disabled and the battle resumes.
	/// </summary>
	IEnumerator CheckButtonsAndEndIfShould()
	{
		yield return new WaitForSeconds(5.0f);

		int numEvents = ButtonEvents.NumActiveClickEvents();
		if (numEvents <= 0)
		{
			ShutdownTutorials();
		}
	}

	void ResetCheckButtonsCoroutine()
	{
		if (checkButtons != null)
		{
			StopCoroutine(checkButtons);
			checkButtons = null;
		}
	}

	Coroutine checkButtons = null;

	void ClickedButton()
	{
		AdvanceSubStep();
	}

	void ClickedScreen()
	{
		if (clickTimeDelay > 0.0f)
			return;
		
		AdvanceSubStep();
	}

	void Swiped()
	{
		AdvanceSubStep();
	}

    #region Special Flags
	/// <summary>
	/// Reserved names trigger game actions; any other name is stored as a tutorial flag. AllowSaves
	/// both switches saving and stores the flag. The prefix names act only when the value is true.
	/// </summary>
	void SetFlagsForSubStep(TutorialStep subStep)
	{
		if (subStep.flagName != string.Empty)
		{
			if (subStep.flagName == specialFlag_StartFighting)
			{
				// StartFighting only touches the battle while its GameObject is active: true
				// resumes it, false pauses it.
				if (battle.gameObject.activeSelf)
				{
					if (subStep.flagValue)
					{
						battle.Resume();
					}
					else if (!subStep.flagValue)
					{
						battle.Pause();
					}
				}
			}
			else if (subStep.flagName.IndexOf(specialFlag_StartWalking) == 0 && subStep.flagValue == true)
			{
				string characterName = subStep.flagName.Substring(specialFlag_StartWalking.Length);
				battle.WalkOnCharacter(characterName);
			}
			else if (subStep.flagName.IndexOf(specialFlag_SelectCharacter) == 0 && subStep.flagValue == true)
			{
				string characterName = subStep.flagName.Substring(specialFlag_SelectCharacter.Length);
				battle.party.SelectCharacter(characterName);
			}
			else if (subStep.flagName.IndexOf(specialFlag_CheckEquipment) == 0 && subStep.flagValue == true)
			{
				string characterName = subStep.flagName.Substring(specialFlag_CheckEquipment.Length);
				heroesManager.CheckHeroEquipment(characterName);
			}
			else if (subStep.flagName == specialFlag_EnableSwipes)
			{
				uiParty.ActivateSwipe(subStep.flagValue);
			}
			else if (subStep.flagName == specialFlag_ShowSwipes)
			{
				swipePointer.SetActive(subStep.flagValue);
			} else if (subStep.flagName == specialFlag_AllowSaves)
			{
				dataManager.SetCanSave(subStep.flagValue);
				playerData.SetTutorialFlag(subStep.flagName, subStep.flagValue);
			} else if (subStep.flagName == specialFlag_DoSave)
			{
				if (subStep.flagValue)
				{
					dataManager.Save();
				}
			}
			else
			{
				playerData.SetTutorialFlag(subStep.flagName, subStep.flagValue);
			}
		}
	}
	#endregion
    #region Pointers

	void ShowSubStepPointer(TutorialStep subStep)
	{
		ShowHideSubStepPointer(subStep, true);
	}

	void HideSubStepPointer(TutorialStep subStep)
	{
		ShowHideSubStepPointer(subStep, false);
	}

	/// <summary>
	/// Switches on or off every registered pointer whose name is the prefix plus the substep's
	/// Pointer value; null entries are skipped.
	/// </summary>
	void ShowHideSubStepPointer(TutorialStep subStep, bool show)
	{
		if (subStep.pointer == string.Empty)
			return;

		foreach (TutorialPointer pointer in pointers)
		{
			if (pointer == null)
				continue;
			if (pointer.name == pointerPrefix + subStep.pointer)
			{
				pointer.gameObject.SetActive(show);
			}
		}
	}
    #endregion

    #region Options

	void HideOption()
	{
		optionObject.SetActive(false);
		ButtonEvents.RemoveClickEvent(acceptButton);
		ButtonEvents.RemoveClickEvent(declineButton);
	}

	/// <summary>
	/// Accept and decline both end the whole chunk through TutorialDecided, recording the choice as
	/// tutorial flags.
	/// </summary>
	void ShowOption(TutorialStep subStep)
	{
		optionObject.SetActive(true);
		acceptButtonText.text = Localisation.LocString("BUTTON_ACCEPT");
		declineButtonText.text = Localisation.LocString("BUTTON_DECLINE");
		ButtonEvents.AddClickEvent(acceptButton, ClickedAccept);
		ButtonEvents.AddClickEvent(declineButton, ClickedDecline);
	}

	/// <summary>
	/// Yes and No both advance to the next substep instead of ending the chunk.
	/// </summary>
	void ShowOptionYesNo()
	{
		optionObject.SetActive(true);
		acceptButtonText.text = Localisation.LocString("VIP_POPUP_YES");
		declineButtonText.text = Localisation.LocString("VIP_POPUP_NO");
		ButtonEvents.AddClickEvent(acceptButton, ClickedYes);
		ButtonEvents.AddClickEvent(declineButton, ClickedNo);
	}
	
	void ClickedAccept()
	{
		TutorialDecided(true);
	}

	void ClickedDecline()
	{
		TutorialDecided(false);
	}

	void ClickedYes()
	{
		// The id is read before advancing, because advancing past the last substep clears
		// currentStep.
		string currentTutorialId = currentStep.id;
		AdvanceSubStep();
		if (currentTutorialId == "RateApp2")
		{
			GoToRateApp();
		}
		else
		{
			StartTutorial("ClickedYes");
		}
	}

	void ClickedNo()
	{
		AdvanceSubStep();
	}

	/// <summary>
	/// Stores the choice as two opposite flags, TutorialAccept and SkipEarly, and ends the chunk,
	/// so a follow-up can run.
	/// </summary>
	void TutorialDecided(bool accepted)
	{
		playerData.SetTutorialFlag("TutorialAccept", accepted);
		playerData.SetTutorialFlag("SkipEarly", !accepted);
		EndStep(true);
	}
    #endregion
    #region Snapshots
	/// <summary>
	/// Builds a starting snapshot for campaign 1, mission 1: the enemies of the first encounter at
	/// the mission's enemy level and Common rarity, with their skill timers, and two fixed heroes
	/// built by TimeManager.
	/// </summary>
	public Snapshot TutorialSnapshot()
	{
		Snapshot snapshot = TimeManager.BlankSnapshot();
		snapshot.valid = true;
		snapshot.tutorial = true;
		snapshot.campaignNumber = 1;
		snapshot.missionNumber = 1;
		snapshot.engagementIndex = 0;
		snapshot.engagementsCleared = 0;
		snapshot.missionTimeSeconds = 0.0f;
		snapshot.transitioning = false;
		snapshot.transitionTimeSeconds = 0.9f;
		snapshot.transitionWaitTimeSeconds = 0.0f;
		snapshot.xpAwarded = 0f;
		snapshot.goldAwarded = 0f;
		snapshot.lootCount = 0;
		snapshot.lootSoldCount = 0;
		snapshot.damageDealt = 0f;
		snapshot.healingDealt = 0f;
		snapshot.enemiesKilled = 0;
		snapshot.knockdowns = 0;
		snapshot.mode = MissionsManager.Modes.Campaign;
		snapshot.enemies = new List<SnapshotCharacter>();
		snapshot.missionChests = new List<ChestButtonStubData>();

		CampaignData campaign = missionsManager.GetCampaign(snapshot.campaignNumber, snapshot.mode);
		MissionData mission = campaign.missions[0];
		EncounterData encounter = mission.encounters[0];
		foreach (EnemyData enemy in encounter.enemies)
		{
			if (enemy == null)
				continue;

			SnapshotCharacter snapEnemy = TimeManager.BlankSnapshotCharacter();
			snapEnemy.valid = true;
			snapEnemy.id = enemy.id;
			snapEnemy.hitpoints = enemy.characterData.HealthPoints(mission.EnemyLevel(), ItemsManager.Rarity.Common);
			foreach (SkillTemplate skill in enemy.characterData.skills)
			{
				snapEnemy.skillStates[skill.id] = (float)skill.timer;
			}
			snapshot.enemies.Add(snapEnemy);
		}
		snapshot.enemyCategory = campaign.enemyTheme;
		snapshot.missionId = MissionsManager.MissionUID(snapshot.mode, snapshot.campaignNumber, snapshot.missionNumber).ToString();

		SnapshotCharacter heroSnapshot = timeManager.HeroSnapshot("C024_KnightErrant_SirKnight");
		snapshot.heroes.Add(heroSnapshot);
		heroSnapshot = timeManager.HeroSnapshot("C027_Sorcerer_Mystikai");
		snapshot.heroes.Add(heroSnapshot);

		return snapshot;
	}

	/// <summary>
	/// Builds a hero entry from the player's level for that hero and the hero's starting rarity,
	/// with no kills and every skill timer at its template value.
	/// </summary>
	SnapshotCharacter HeroSnapshot(string heroId)
	{
		// Party Members
		HeroData heroData = heroesManager.HeroFromId(heroId);
		MelneroPlayerHeroData playerHero = playerData.Hero(heroData.id);
		SnapshotCharacter snapHero = TimeManager.BlankSnapshotCharacter();
		snapHero.valid = true;
		snapHero.id = heroData.id;
		snapHero.hitpoints = heroData.characterData.HealthPoints(playerHero.level, heroData.startingRarity);
		snapHero.kills = 0;
		foreach (SkillTemplate skill in heroData.characterData.skills)
		{
			snapHero.skillStates[skill.id] = (float)skill.timer;
		}
		return snapHero;
	}
	#endregion
    /// <summary>
    /// True only while the shown substep waits for "SkillIcon", which SetupClicks handles as a
    /// button name.
    /// </summary>
    public bool WaitingForSkillIcon()
	{
		if (currentStep == null)
			return false;

		if (subStepIndex <= -1)
			return false;
		
		if (subStepIndex >= currentStep.steps.Count)
			return false;
		
		TutorialStep subStep = currentStep.steps[subStepIndex];
		if (subStep.clickToAdvance == "SkillIcon")
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Duplicate registrations are ignored, so a pointer appears only once in the list.
	/// </summary>
	public void AddPointer(TutorialPointer newPointer)
	{
		if (pointers.Contains(newPointer))
			return;

		pointers.Add(newPointer);
	}

	public void RemovePointer(TutorialPointer newPointer)
	{
		pointers.Remove(newPointer);
	}

	public bool Showing()
	{
		return currentStep != null;
	}

	public bool IsCurrentStep(string stepId)
	{
		if (!Showing())
			return false;

		return currentStep.id == stepId;
	}

	/// <summary>
	/// Applies the flags of this substep and all later substeps in the chunk. A substep not in the
	/// chunk makes it start from the first substep.
	/// </summary>
	void SetRestOfFlagsInThisTutorial(TutorialChunk chunk, TutorialStep subStep)
	{
		int initialIndex = chunk.steps.IndexOf(subStep);
		if (initialIndex < 0)
			initialIndex = 0;
		for (int index = initialIndex; index < chunk.steps.Count; ++index)
		{
			TutorialStep ending = chunk.steps[index];
			SetFlagsForSubStep(ending);
		}
	}

	/// <summary>
	/// Applies every flag of the "DeclinedTutorial" chunk, then ends the current chunk. That chunk
	/// must have been loaded, or the dictionary lookup throws.
	/// </summary>
	void EndEarlyTutorials()
	{
		TutorialChunk chunk = steps["DeclinedTutorial"];
		foreach (TutorialStep step in chunk.steps)
		{
			SetFlagsForSubStep(step);
		}

		EndStep(true);
	}

	void GoToRateApp()
	{
		dataManager.ShowAppStore();
	}

	public void AfterRelicReset()
	{
		TutorialDecided(false);
		EndEarlyTutorials();
	}

	/// <summary>
	/// Turns tutorials off for the player so StartTutorial refuses from now on, takes down the
	/// overlay and resumes the battle.
	/// </summary>
	void ShutdownTutorials()
	{
		playerData.SetTutorialDisabled(true);
		EndPrematurely();
		battle.Resume();
	}
}
