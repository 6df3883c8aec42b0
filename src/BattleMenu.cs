/*
 * Controls the battle overlay panels: the pause menu, tooltips, upgrades, mission rewards, the
 * returned-progress summary, loading and a spinner. Each Show method first hides the competing
 * panels, then activates this GameObject. Hide only turns off the dimmed backdrop and never
 * deactivates the object. ShowMenu stores the exit and abort callbacks and wires the toggles and
 * buttons, and HideMenu removes those handlers again. Hiding the returned summary can hand control
 * back to the battle when rewards are waiting.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using SimpleUI;

public class BattleMenu : MonoBehaviour {
	public DataManager dataManager;
	
	public Battle battle;
	
	public OptionsToggle hideSkillsToggle;
	public OptionsToggle soundToggle;
	public OptionsToggle musicToggle;
	
	public Button abortMissionButton;
	public Button exitMissionButton;
	public Button returnButton;
	
	public GameObject backdrop;
	
	public MissionRewards rewards;
	public BattleReturned returned;
	
	public GameObject tooltips;
	public GameObject upgrades;
	
	public GameObject loading;
	
	public Button closeUpgrades;
	
	public GameObject dimmer;
	
	public GameObject spinner;
	public TextMeshProUGUI spinnerText;
	
	public RectTransform menuPanel;
	
	private Action onAbort;
	private Action onExit;
	
	private Action onCloseReturned;
	
	private bool showingUpgrades;
	
	private bool showingMenu;


	private void Start() {
	}
	
	public void ShowTooltips() {
		HideDimmedBackdrop();
		tooltips.SetActive(true);
		Show();
	}
	
	public void HideTooltips() {
		tooltips.SetActive(false);
		Hide();
	}
	
	public bool ShowingTooltips() {
		return tooltips.activeSelf;
	}
	
	/// <summary>
	/// The showingUpgrades guard keeps the close-button handler from being registered twice and
	/// keeps HideUpgrades from removing it twice.
	/// </summary>
	public void ShowUpgrades() {
		if (showingUpgrades) {
			return;
		}
		ButtonEvents.AddClickEvent(closeUpgrades, HideUpgrades);
		ShowDimmedBackdrop();
		upgrades.SetActive(true);
		Show();
		showingUpgrades = true;
	}
	
	public void HideUpgrades() {
		if (showingUpgrades == false) {
			return;
		}
		ButtonEvents.RemoveClickEvent(closeUpgrades);
		upgrades.SetActive(false);
		Hide();
		showingUpgrades = false;
	}
	
	public bool ShowingMenu() {
		return showingMenu;
	}
	
	public void ShowMenu(bool soundOn, bool musicOn, 
		System.Func<bool, bool> newHideSkillsToggled,
		System.Func<bool, bool> newOnSoundToggled,
		System.Func<bool, bool> newOnMusicToggled,
		Action newOnExit, Action newOnAbort) {
		
		showingMenu = true;
		
		hideSkillsToggle.SetInitialState(dataManager.hideSkills);
		soundToggle.SetInitialState(soundOn);
		musicToggle.SetInitialState(musicOn);
		hideSkillsToggle.OnToggled(newHideSkillsToggled);
		soundToggle.OnToggled(newOnSoundToggled);
		musicToggle.OnToggled(newOnMusicToggled);

		// The callbacks are stored before AddMenuButtonClickEvents, which enables the exit button
		// based on onExit.
		onExit = newOnExit;
		onAbort = newOnAbort;
		
		AddMenuButtonClickEvents();
		
		HideRewards();
		HideReturned();
		HideTooltips();
		HideUpgrades();
		HideLoading();
		
		menuPanel.gameObject.SetActive(true);
		ShowDimmedBackdrop();
		Show();
	}
	
	public void HideMenu() {
		RemoveMenuButtonClickEvents();
		
		Hide();
		
		menuPanel.gameObject.SetActive(false);
		
		hideSkillsToggle.RemoveOnToggled();
		soundToggle.RemoveOnToggled();
		musicToggle.RemoveOnToggled();
		
		showingMenu = false;
	}
	
	/// <summary>
	/// If the returned summary is open, rewards are shown on top of it (third argument true)
	/// without hiding anything else.
	/// </summary>
	public void ShowRewards(string newTarget, bool canOpenChests) {
		if (returned.showing) {
			rewards.Show(newTarget, canOpenChests, true);
			return;
		}
		HideMenu();
		HideReturned();
		HideTooltips();
		HideUpgrades();
		HideLoading();
		Show();
		rewards.Show(newTarget, canOpenChests, false);
		HideDimmedBackdrop();
	}
	
	public void ForceShowRewards() {
		HideMenu();
		HideReturned();
		HideTooltips();
		HideUpgrades();
		HideLoading();
		rewards.ForceShow();
		Show();
		HideDimmedBackdrop();
	}
	
	public void HideRewards() {
		rewards.Hide();
		
		Hide();
	}
	
	/// <summary>
	/// Returns false, with the summary hidden again, when returned.Show declines to display it.
	/// </summary>
	public bool ShowReturned(Snapshot snapshot, TimeManager.EncounterDiffs diffs, TimeManager.EncounterDiffs haltedData, bool progressHalted, Action onComplete, Action onExit) {
		HideMenu();
		HideRewards();
		HideTooltips();
		HideUpgrades();
		HideLoading();
		if (returned.Show(snapshot, diffs, haltedData, progressHalted, onComplete, onExit) == false) {
			HideReturned();
			return false;
		}
		ShowDimmedBackdrop();
		Show();
		
		return true;
	}
	
	public void HideReturned() {
		returned.Hide();
		
		Hide();
		// Rewards held back while the summary was open are shown now through the battle
		// transition.
		if (rewards.waiting) {
			battle.TransitionAfterBattle("ForceShowRewards");
		}
	}
	
	public void ShowLoading() {
		HideMenu();
		HideRewards();
		HideTooltips();
		HideUpgrades();
		loading.SetActive(true);
		Show();
	}
	
	public void HideLoading() {
		loading.SetActive(false);
		// Keeps the backdrop when the returned summary is still visible.
		if (returned.showing == false) {
			Hide();
		}
	}
	
	public void Show() {
		base.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Deactivates only the backdrop, leaving this GameObject active.
	/// </summary>
	public void Hide() {
		HideDimmedBackdrop();
	}
	
	/// <summary>
	/// Non-tutorial missions can always be left. A tutorial mission can be left before the
	/// TutorialAccept flag is set, and after that only once the Taunt2 flag is set.
	/// </summary>
	public bool CanExitMission() {
		if (battle.missions.IsTutorialMission() == false) {
			return true;
		}
		
		if (battle.playerData.GetTutorialFlag("TutorialAccept") == false) {
			return true;
		}
		
		if (battle.playerData.GetTutorialFlag("Taunt2")) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// The exit button is enabled and wired only when onExit was supplied, and the abort button
	/// only when CanExitMission allows it. The return button is always wired.
	/// </summary>
	private void AddMenuButtonClickEvents() {
		if (onExit == null) {
			exitMissionButton.interactable = false;
		} else {
			exitMissionButton.interactable = true;
			ButtonEvents.AddClickEvent(exitMissionButton, ClickedExit);
		}
		
		if (CanExitMission() == false) {
			abortMissionButton.interactable = false;
		} else {
			abortMissionButton.interactable = true;
			ButtonEvents.AddClickEvent(abortMissionButton, ClickedAbort);
		}
		
		ButtonEvents.AddClickEvent(returnButton, ClickedReturn);
	}
	
	/// <summary>
	/// Removes the handlers from all three buttons regardless of which ones were wired.
	/// </summary>
	private void RemoveMenuButtonClickEvents() {
		ButtonEvents.RemoveClickEvent(abortMissionButton);
		ButtonEvents.RemoveClickEvent(exitMissionButton);
		ButtonEvents.RemoveClickEvent(returnButton);
	}
	
	private void ClickedAbort() {
		HideMenu();
		if (onAbort != null) {
			onAbort();
		}
	}
	
	private void ClickedExit() {
		HideMenu();
		if (onExit != null) {
			onExit();
		}
	}
	
	private void ClickedReturn() {
		HideMenu();
	}
	
	public void ShowDimmedBackdrop() {
		backdrop.SetActive(true);
	}
	
	public void HideDimmedBackdrop() {
		backdrop.SetActive(false);
	}
	
	public void ShowSpinner(string message) {
		dimmer.SetActive(true);
		spinner.SetActive(true);
		// The message is passed through Localisation.LocString before it is shown.
		spinnerText.text = Localisation.LocString(message);
		spinnerText.gameObject.SetActive(true);
		
		Show();
	}
	
	/// <summary>
	/// Leaves the menu object and backdrop unchanged and turns off only the spinner parts.
	/// </summary>
	public void HideSpinner() {
		dimmer.SetActive(false);
		spinner.SetActive(false);
		spinnerText.gameObject.SetActive(false);
	}
}
