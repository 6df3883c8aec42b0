/*
 * Coordinates two skill containers that slide between the current character's skills and the next
 * character's. Init sets them up unless running a simulation, and SetSkillsWithList calls Init on
 * demand with the stored simulation flag. Each slide makes the other container current, and
 * HideInactiveContainer then hides and clears the one no longer shown. Holding Control turns on
 * showing upgrade multiples in the skills manager and refreshes both containers' costs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UISkills : MonoBehaviour {

	public SkillsManager skillsManager;
	public BattleSkillInfo skillsTooltip;
	public SkillUpgradesPanel upgradesPanel;
	public ScrollRect scroller;
	public Color healingTextColor = Color.green;
	public Color attackTextColor = Color.red;
	public BattleMenu menu;
	public Sprite availableButton;
	public Sprite unavailableButton;
	public Sprite specialButton;
	public AudioClip clickedUpgradeClip;
	public AudioClip bigUpgradeClip;
	public AudioClip cannotUpgradeClip;
	public SkillsContainer currentSkills;
	public SkillsContainer leftSkills;
	public SkillsContainer rightSkills;
	public GameObject skillsHitEffectPrefab;
	public int maxTapsPerSecond = 15;

	public bool initialised;
	
	/// <summary>
	/// Starts false, so an on-demand Init before any explicit Init builds the containers.
	/// </summary>
	bool simulation;
	
	void Update() {
		if (!initialised) {
			return;
		}
		
		// Pressing either Control key turns multiples on and releasing it turns them off; both
		// calls return early when the state already matches, so a second Control key triggers no
		// extra refresh.
		if (Input.GetKeyDown(KeyCode.LeftControl) || Input.GetKeyDown(KeyCode.RightControl)) {
			StartShowingMultiples();
		} else if (Input.GetKeyUp(KeyCode.LeftControl) || Input.GetKeyUp(KeyCode.RightControl)) {
			StopShowingMultiples();
		}
	}
	
	public void Init(bool newSimulation, Snapshot snapshot) {
		initialised = true;
		simulation = newSimulation;
		
		if (!simulation) {
			InitSkillsContainers(snapshot);	
		}
	}
	
	void InitSkillsContainers(Snapshot snapshot) {
		// The left container starts as current and the right one is prepared but hidden until a
		// slide brings it in.
		currentSkills = leftSkills;
		InitSkillsContainer(leftSkills, snapshot, "On", true);
		InitSkillsContainer(rightSkills, snapshot, "Right", true);
		rightSkills.gameObject.SetActive(false);
	}
	
	void InitSkillsContainer(SkillsContainer container, Snapshot snapshot, string position, bool setActive) {
		container.Init(this, snapshot);
		container.SetPosition(position);
		container.gameObject.SetActive(setActive);
	}
	
	public void SetCurrentSkillsWithList(UICharacter character, List<BattleSkill> skills, Snapshot snapshot) {
		SetSkillsWithList(currentSkills, character, skills, snapshot);
	}
	
	public void SetNextSkillsWithList(UICharacter character, List<BattleSkill> skills, Snapshot snapshot) {
		// Fills whichever container is not current, ready to be slid into view.
		SkillsContainer container = leftSkills;
		if (currentSkills == leftSkills) {
			container = rightSkills;
		}

		SetSkillsWithList(container, character, skills, snapshot);
	}
	
	public void SetSkillsWithList(SkillsContainer container, UICharacter character, List<BattleSkill> skills, Snapshot snapshot) {
		if (!initialised) {
			Init(simulation, snapshot);
		}
		
		container.SetSkills(character, skills, simulation);
	}
	
	public void ShowEmpty() {
		leftSkills.Hide();
		rightSkills.Hide();
	}
	
	public void Clear() {
		StopShowingMultiples();
		leftSkills.Clear();
		rightSkills.Clear();
		initialised = false;
	}
	
	public void Show() {
		SetOpacity(1.0f);
	}
	
	public void Hide() {
		SetOpacity(0.0f);
	}
	
	void SetOpacity(float opacity) {
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup != null) {
			canvasGroup.alpha = opacity;
		}
	}
	
	public void DoHitEffect(UICharacter character, int index) {
		SkillsContainer container = null;
		
		// Hit effects go only to the container currently bound to that character; an unknown
		// character is ignored.
		if (leftSkills.character == character) {
			container = leftSkills;
		} else if (rightSkills.character == character) {
			container = rightSkills;
		} else {
			return;
		}
		
		container.DoHitEffect(index);
	}
	
	public void SlideLeft() {
		// Both containers are activated before moving so the outgoing and incoming ones animate
		// together; the incoming one is always the container that was not current.
		SkillsContainer currentToHide = currentSkills;
		SkillsContainer nextToShow = rightSkills;
		
		if (currentSkills == rightSkills) {
			nextToShow = leftSkills;
		}
		
		currentToHide.gameObject.SetActive(true);
		nextToShow.gameObject.SetActive(true);
		
		currentToHide.MoveLeft();
		nextToShow.MoveLeft();
		
		currentSkills = nextToShow;
	}
	
	public void SlideRight() {
		SkillsContainer currentToHide = currentSkills;
		SkillsContainer nextToShow = rightSkills;
		
		if (currentSkills == rightSkills) {
			nextToShow = leftSkills;
		}
		
		currentToHide.gameObject.SetActive(true);
		nextToShow.gameObject.SetActive(true);
		
		currentToHide.MoveRight();
		nextToShow.MoveRight();
		
		currentSkills = nextToShow;
	}
	
	public void HideInactiveContainer() {
		SkillsContainer container = rightSkills;
		// Called after a slide, this deactivates and clears the container that is no longer
		// current.
		if (currentSkills == rightSkills) {
			container = leftSkills;
		}
		
		container.gameObject.SetActive(false);
		container.Clear();
	}

	public bool TapAllowed(float previousTapTime, float newTapTime) {
		// With the default of 15 taps per second, taps must be at least 1/15 s (about 0.067 s)
		// apart; a value of 0 makes the limit infinite, so no tap passes.
		return (newTapTime - previousTapTime >= 1.0f / maxTapsPerSecond);
	}
	
	void StartShowingMultiples() {
		if (skillsManager.ShouldShowMultiples()) {
			return;
		}
		
		skillsManager.ShowMultiples(true);
		RefreshContainers();
	}
	
	void StopShowingMultiples() {
		if (!skillsManager.ShouldShowMultiples()) {
			return;
		}
		
		skillsManager.ShowMultiples(false);
		RefreshContainers();
	}
	
	void RefreshContainers() {
		RefreshContainer(leftSkills);
		RefreshContainer(rightSkills);
	}
	
	/// <summary>
	/// Costs are refreshed before SkillsChanged so the containers see the new upgrade costs.
	/// </summary>
	void RefreshContainer(SkillsContainer container) {
		container.RefreshUpgradeCosts();
		container.SkillsChanged();
	}
}
