using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Drives one skill slot in the battle skills panel. SetSkill binds a BattleSkill and fills the
/// slot's icon, level, cost, damage and attack-type texts, while Update redraws the cooldown bar
/// and countdown from the skill every frame. The parent UISkills passed to Init supplies sprites,
/// sounds, colours, the tooltip and the tap rate limit, so Init must run before the button handlers
/// fire. Upgrade clicks call battleSkill.Upgrade and refresh the texts, holding the info button
/// shows a tooltip, and the active button skips the skill's timer.
/// </summary>
public class UISkill : MonoBehaviour {

	public Image image;
	public Image buttonImage;
	public TextMeshProUGUI counter;
	public Image bar;
	public Image barImage;
	public Button upgradeButton;
	public HoldButton infoButton;
	public TextMeshProUGUI attackTypeString;
	public TextMeshProUGUI damageString;
	public TextMeshProUGUI unlockString;
	public TextMeshProUGUI upgradeString;
	public TextMeshProUGUI levelString;
	public GameObject newText;
	public TextMeshProUGUI upgradeText;
	public Button activeButton;

	public BattleSkill battleSkill;
	public BattleHero hero;

	public int skillIndex;
	public string heroId;
	public UIBar progressBar;
	/// <summary>
	/// Last cost fetched by ShowUpgradeCost; ShowUpgradeButtonIfCanAfford compares against this
	/// cached value, so it is only current after ShowUpgradeCost or RefreshUpgradeCost.
	/// </summary>
	public IdleNumber upgradeCost;
	public GameObject upgradeParticlePrefab;
	public GameObject bigUpgradeParticlePrefab;

	private UISkills skills;
	private Action upgradeCallback;
	private float offset;
	private float containerPosition;
	/// <summary>
	/// Set by ShowUpgradeButton and cleared by HideUpgradeButton; ClickedUpgrade only plays the
	/// refusal sound while it is false.
	/// </summary>
	private bool canUpgrade;
	private TutorialManager tutorialManager;
	/// <summary>
	/// In PVP mode this snapshot stops the upgrade button from appearing and blocks active-button
	/// skips.
	/// </summary>
	private Snapshot snapshot;
	/// <summary>
	/// Together with timeOfLastTap, limits active-button skips to one per frame and to the parent's
	/// tap rate.
	/// </summary>
	private bool haveSkippedThisFrame;
	private float timeOfLastTap;
	
	public void Init(UISkills newSkills, Snapshot newSnapshot) {
		skills = newSkills;
		snapshot = newSnapshot;
		CalculateOffset();
	}
	
	void Update() {
		SizeBar();
		UpdateCounter();
	}
	
	/// <summary>
	/// Stores the container's y and this slot's y plus its height for ClickedInfo's tooltip
	/// placement; an early return leaves the previous values in place.
	/// </summary>
	void CalculateOffset() {
		if (skills == null) {
			return;
		}
		RectTransform container = skills.transform.parent.GetComponent<RectTransform>();
		if (container == null) {
			return;
		}
		RectTransform rectTransform = GetComponent<RectTransform>();
		if (rectTransform == null) {
			return;
		}
		containerPosition = container.anchoredPosition3D.y;
		offset = rectTransform.anchoredPosition3D.y + rectTransform.sizeDelta.y;
	}
	
	public void SetSkill(BattleHero newHero, string newHeroId, BattleSkill newSkill, int index, bool simulation, TutorialManager newTutorialManager) {
		// Clearing first means a null skill leaves no stale skill, so Update stops drawing the bar
		// and counter; simulation mode binds the data but skips every visual step.
		RemoveSkill();
		
		if (newSkill == null) {
			if (!simulation) {
				SetUnused();
			}
			return;
		}
		
		battleSkill = newSkill;
		hero = newHero;
		skillIndex = index;
		heroId = newHeroId;
		tutorialManager = newTutorialManager;
		
		if (!simulation) {
			SetBarSprite();
			SizeBarInitial();
			UpdateCounter();
			int level = ShowLevel();
			ShowUpgradeCost();
			SetAttackTypeString();
			SetDamageString(level);
			SetAvailability();
			if (image != null) {
				AssetsManager.SetSprite(image, battleSkill.GetIcon());
			}
			ShowNewIfShould();
			// Pressing the info button shows the tooltip and releasing it hides it again.
			ButtonEvents.AddHoldEvents(infoButton, ClickedInfo, HideInfoIfShould);
		}
	}
	
	public void Clear() {
		HideUpgradeButton();
		RemoveUpgradedCallback();
		RemoveSkill();
		RemoveButtonClickEvents();
	}
	
	public void SetAvailability() {
		// The upgrade click handler is only registered for available skills; unavailable ones are
		// dimmed as unused.
		if (battleSkill.available) {
			ButtonEvents.AddClickEvent(upgradeButton, ClickedUpgrade);
			SetUsed();
		} else {
			SetUnused();
		}
	}
	
	public void RemoveSkill() {
		battleSkill = null;
	}
	
	void SizeBar() {
		if (battleSkill == null) {
			return;
		}
		
		if (bar == null) {
			return;
		}

		// When the skill is not counting down, the bar is drawn full at 1 of 1.
		float current = 1.0f;
		float max = 1.0f;

		if (battleSkill.currentTime > 0.0f && battleSkill.timeSeconds > 0.0f) {
			// The bar fills as the timer runs down: with timeSeconds 10 and currentTime 4, it
			// shows 6 of 10.
			max = (float)battleSkill.timeSeconds;
			current = max - battleSkill.currentTime;
		}

		SizeBar(current, max);
	}
	
	/// <summary>
	/// Floats passed here convert implicitly to IdleNumber.
	/// </summary>
	void SizeBar(IdleNumber current, IdleNumber max) {
		if (progressBar != null) {
			progressBar.SetSize(current, max, true);
		}
	}
	
	void SizeBarInitial() {
		if (progressBar != null) {
			progressBar.SetSize(1.0f, 1.0f, true);
		}
	}
	
	void UpdateCounter() {
		if (battleSkill == null) {
			return;
		}

		if (counter != null) {
			counter.text = TimeManager.TimeStringFromSeconds(battleSkill.currentTime);
		}
	}
	
	void ResetCounter() {
		if (counter != null) {
			counter.text = TimeManager.TimeStringFromSeconds(0.0f);
		}
	}
	
	void RemoveButtonClickEvents() {
		// Turning off the tint transition as well leaves the active button with no press feedback
		// once events are removed.
		DisableActiveEffect();
		ButtonEvents.RemoveHoldEvents(infoButton);
		ButtonEvents.RemoveClickEvent(upgradeButton);
		ButtonEvents.RemoveClickEvent(activeButton);
	}
	
	void ClickedUpgrade() {
		if (!canUpgrade) {
			AudioManager.PlayClip(skills.cannotUpgradeClip);
			return;
		}
		
		if (battleSkill == null || battleSkill.template == null) {
			return;
		}
		
		// Sound and particles play before Upgrade is attempted, so they appear even when the
		// upgrade then fails.
		if (battleSkill.nextUpgrade) {
			AudioManager.PlayClip(skills.bigUpgradeClip);
			AddUpgradeParticle(bigUpgradeParticlePrefab);
		} else {
			AudioManager.PlayClip(skills.clickedUpgradeClip);
			AddUpgradeParticle(upgradeParticlePrefab);
		}
		
		// On failure the button is hidden and the texts keep their old values.
		if (!battleSkill.Upgrade(skillIndex, snapshot)) {
			HideUpgradeButton();
			return;
		}
		
		int level = ShowLevel();
		ShowUpgradeCost();
		SetAttackTypeString();
		SetDamageString(level);
		CallUpgradedCallback();
		ShowNewIfShould();
		
		// Every successful upgrade that ends at level 10 or higher asks the tutorial manager to
		// start the SkillUpgrade tutorial.
		if (level >= 10) {
			tutorialManager.StartTutorial("SkillUpgrade");
		}
	}
	
	void ClickedInfo() {
		int level = skills.skillsManager.HighestUpgrade(battleSkill);
		
		// A pending new upgrade opens the upgrades panel instead of the tooltip and clears the
		// flag, so the next hold shows the normal tooltip.
		if (battleSkill.newUpgrade) {
			skills.upgradesPanel.SetSkill(battleSkill.template, level, true);
			skills.menu.ShowUpgrades();
			battleSkill.newUpgrade = false;
			return;
		} else if (battleSkill.nextUpgrade) {
			skills.skillsTooltip.skillName.text = Localisation.LocString("SKILL_NEXT_UPGRADE");
			// Shows the description of the upgrade after the highest one reached, so upgrades must
			// hold an entry at level + 1.
			skills.skillsTooltip.skillDescription.text = battleSkill.template.upgrades[level + 1].description;
		} else {
			skills.skillsTooltip.skillName.text = battleSkill.template.skillName;
			skills.skillsTooltip.skillDescription.text = battleSkill.template.description;
		}

		skills.skillsTooltip.upgrades.SetSkill(battleSkill.template, level, false);
		
		RectTransform rectTransform = skills.skillsTooltip.GetComponent<RectTransform>();
		Vector3 position = rectTransform.anchoredPosition3D;
		CalculateOffset();
		// Offset is recalculated first because layout may have moved; for example, a slot at y
		// -120 with height 80 gives offset -40, and a container at y 50 gives -40 + 100 + 300 =
		// 360.
		position.y = offset + (2.0f * containerPosition) + 300.0f;
		rectTransform.anchoredPosition3D = position;
		skills.menu.ShowTooltips();
		ShowNewIfShould();
	}
	
	void HideInfoIfShould() {
		// Does nothing unless tooltips are showing; closing them can also advance a tutorial that
		// is waiting for the skill icon.
		if (skills.menu.ShowingTooltips()) {
			HideInfo();
			if (battleSkill.owner.battle.tutorialManager.WaitingForSkillIcon()) {
				battleSkill.owner.battle.tutorialManager.AdvanceSubStep();
			}
		}
	}
	
	void HideInfo() {
		skills.menu.HideTooltips();
	}
	
	void AddUpgradeParticle(GameObject prefab) {
		if (prefab == null) {
			return;
		}
		
		GameObject newParticle = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;
		// With worldPositionStays false, the zero position from Instantiate becomes the local
		// position, so the particle sits at the button image's origin.
		newParticle.transform.SetParent(buttonImage.transform, false);
	}
	
	void SetBarSprite() {
		if (barImage == null) {
			return;
		}
		
		if (battleSkill != null && battleSkill.template != null && battleSkill.template.barSprite != null) {
			AssetsManager.SetSprite(barImage, battleSkill.template.barSprite);
		}
	}
	
	void SetDamageString(int level) {
		if (battleSkill == null || battleSkill.template == null || damageString == null) {
			return;
		}
		
		IdleNumber damage = battleSkill.template.CalculateDamageWithData(hero.battleCharacter, null, hero.battleCharacter.data, null, hero.battle, battleSkill, false, snapshot);
		// Healing skills produce negative damage, so the magnitude is shown, for example -250
		// displays as 250.
		if (damage < 0.0f) {
			damage = -damage;
		}
		damageString.text = damage.ToRoundedString();	
	}

	void SetAttackTypeString() {
		if (battleSkill == null || battleSkill.template == null || attackTypeString == null) {
			return;
		}

		string text = battleSkill.template.floatText;
		Color color = battleSkill.template.floatColor;

		// An empty floatText falls back to a healing label when base damage is negative and an
		// attack label otherwise; the template colour is replaced only when the parent is known.
		if (text.Length == 0) {
			if (battleSkill.template.baseDamage < 0.0f) {
				text = Localisation.LocString("DAMAGE_TYPE_HEALING");
				if (skills != null) {
					color = skills.healingTextColor;
				}
			} else {
				text = Localisation.LocString("DAMAGE_TYPE_ATTACK");
				if (skills != null) {
					color = skills.attackTextColor;
				}
			}
		}
		
		attackTypeString.text = text;
		attackTypeString.color = color;
	}

	/// <summary>
	/// Returns whether the button is shown; for example, 100 XP against a cost of 120 hides it and
	/// returns false.
	/// </summary>
	public bool ShowUpgradeButtonIfCanAfford(IdleNumber xpTotal) {
		if (battleSkill.available && xpTotal >= upgradeCost) {
			ShowUpgradeButton();
			return true;
		}
		
		HideUpgradeButton();
		return false;
	}
	
	public void ShowUpgradeButton() {
		// In PVP the method returns before setting canUpgrade, so the button keeps whatever state
		// it already had.
		if (snapshot != null && snapshot.valid && snapshot.mode == MissionsManager.Modes.PVP) {
			return;
		}
		
		canUpgrade = true;
		
		if (buttonImage != null) {
			if (battleSkill.nextUpgrade) {
				if (skills != null) {
					AssetsManager.SetSprite(buttonImage, skills.specialButton);
				}
				upgradeText.gameObject.SetActive(true);
			} else {
				if (skills != null) {
					AssetsManager.SetSprite(buttonImage, skills.availableButton);
				}
				upgradeText.gameObject.SetActive(false);
			}
		}
		
		// Multiples mode replaces the text with the configured count and forces the label visible
		// even for an ordinary upgrade.
		if (skills.skillsManager.ShouldShowMultiples()) {
			upgradeText.text = "+" + DataManager.IntConstants["C_BuySkillsNumMultiple"];
			upgradeText.gameObject.SetActive(true);
		} else {
			upgradeText.text = Localisation.LocString("UPGRADE");
		}
	}
	
	public void HideUpgradeButton() {
		canUpgrade = false;
		
		if (buttonImage != null && skills != null) {
			AssetsManager.SetSprite(buttonImage, skills.unavailableButton);
			upgradeText.gameObject.SetActive(false);
		}
	}
	
	int ShowLevel() {
		int level = battleSkill.Level();
		levelString.text = level.ToString();
		return level;
	}
	
	public void RefreshUpgradeCost() {
		ShowUpgradeCost();
	}
	
	void ShowUpgradeCost() {
		if (battleSkill == null) {
			return;
		}

		upgradeCost = battleSkill.UpgradeCost(true);
		upgradeString.text = upgradeCost.ToRoundedString();
	}
	
	void SetUnused() {
		SetOpacity(0.5f);
		ResetCounter();
		SizeBarInitial();
		
		if (bar != null) {
			bar.gameObject.SetActive(false);
		}
		
		if (activeButton != null) {
			activeButton.interactable = false;
			ButtonEvents.RemoveClickEvent(activeButton);
			DisableActiveEffect();
		}
		
		if (unlockString != null) {
			unlockString.gameObject.SetActive(true);
			// Shows the slot number counting from one, so skill index 2 reads as 3.
			unlockString.text = Localisation.LocString("SKILL_UNLOCKED_AT") + " " + (skillIndex + 1).ToString();
		}
		
		if (damageString != null) {
			damageString.gameObject.SetActive(false);
		}
		
		if (attackTypeString != null) {
			attackTypeString.gameObject.SetActive(false);
		}

	}
	
	void SetUsed() {
		SetOpacity(1.0f);
		
		if (bar != null) {
			bar.gameObject.SetActive(true);
		}
		
		if (activeButton != null) {
			activeButton.interactable = true;
			ButtonEvents.AddClickEvent(activeButton, ClickedActive);
			// The tint transition gives press feedback only when a skip would be accepted.
			if (CanClickActive()) {
				EnableActiveEffect();
			} else {
				DisableActiveEffect();
			}
		}
		
		if (unlockString != null) {
			unlockString.gameObject.SetActive(false);
		}
		
		if (damageString != null) {
			damageString.gameObject.SetActive(true);
		}

		if (attackTypeString != null) {
			attackTypeString.gameObject.SetActive(true);
		}
	}

	void SetOpacity(float opacity) {
		CanvasGroup canvasGroup = GetComponent<CanvasGroup>();
		if (canvasGroup != null) {
			canvasGroup.alpha = opacity;
		}
	}
	
	void CallUpgradedCallback() {
		if (upgradeCallback != null) {
			// Invoked after each successful upgrade; SetUpgradedCallback replaces any earlier
			// callback rather than adding to it.
			upgradeCallback();
		}
	}
	
	public void SetUpgradedCallback(Action newCallback) {
		upgradeCallback = newCallback;
	}
	
	public void RemoveUpgradedCallback() {
		upgradeCallback = null;
	}

	public void DoHitEffect() {
		if (skills == null || skills.skillsHitEffectPrefab == null) {
			return;
		}
		
		GameObject effect = Instantiate(skills.skillsHitEffectPrefab);
		if (effect == null) {
			return;
		}
		
		// The effect is parented to the progress bar, has its scale reset, takes the prefab's
		// anchored position and gets its local z flattened to zero.
		effect.transform.SetParent(progressBar.transform);
		effect.transform.localScale = Vector2.one;
		
		RectTransform prefabRect = skills.skillsHitEffectPrefab.GetComponent<RectTransform>();
		if (prefabRect != null) {
			RectTransform effectRect = effect.GetComponent<RectTransform>();
			if (effectRect != null) {
				effectRect.anchoredPosition3D = prefabRect.anchoredPosition3D;
				Vector3 vec = effect.transform.localPosition;
				vec.z = 0.0f;
				effect.transform.localPosition = vec;
			}
		}
	}
	
	void ShowNewIfShould() {
		if (newText == null) {
			return;
		}
		
		// The marker shows while the skill has either a new upgrade to view or a next upgrade
		// pending.
		if (battleSkill.newUpgrade || battleSkill.nextUpgrade) {
			newText.gameObject.SetActive(true);
		} else {
			newText.gameObject.SetActive(false);
		}
	}
	
	bool CanClickActive() {
		// Level 0 always blocks skips; otherwise only a PVP snapshot blocks them, and a missing
		// skill or snapshot allows them.
		if (battleSkill != null && battleSkill.Level() == 0) {
			return false;
		}
		
		if (snapshot == null) {
			return true;
		}

		if (snapshot.mode != MissionsManager.Modes.PVP) {
			return true;
		}
		
		return false;
	}
	
	void ClickedActive() {
		// A skip needs an allowed state, no skip earlier this frame, and enough time since the
		// last accepted tap.
		if (CanClickActive() && !haveSkippedThisFrame && skills.TapAllowed(timeOfLastTap, Time.time)) {
			timeOfLastTap = Time.time;
			battleSkill.Skip(skillIndex);
			haveSkippedThisFrame = true;
			StartCoroutine(ResetSkippedFlag());
		}
	}
	
	void EnableActiveEffect() {
		activeButton.transition = Selectable.Transition.ColorTint;
	}
	
	void DisableActiveEffect() {
		activeButton.transition = Selectable.Transition.None;
	}
	
	IEnumerator ResetSkippedFlag() {
		// The flag clears at the end of the frame, so a repeated click in the same frame is
		// ignored.
		yield return new WaitForEndOfFrame();
		haveSkippedThisFrame = false;
	}
}
