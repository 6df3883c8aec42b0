using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// A skill's timer on one character. currentTime is the time left until it fires: the attack
/// callback runs when it passes the character's attack time for this skill, the fire callback at
/// zero, and the timer then reloads from the skill's timer and the owner's items.
/// </summary>
public class BattleSkill
{
	public SkillTemplate template;
	public BattleCharacter owner;
	public SkillsManager skillsManager;
	public bool available = true;
	public float currentTime;
	public float timeSeconds;
	public List<string> effectValues = new List<string>();
	public bool nextUpgrade;
	public bool newUpgrade;

	bool simulation;
	bool playerSkill;
	bool paused;
	Func<bool> onFire;
	Action onAttackAnim;

	public BattleSkill(SkillTemplate newTemplate, BattleCharacter newOwner, bool newSimulation, SkillsManager newSkillsManager,
		Func<bool> newOnFire = null, Action newOnAttackAnim = null, object unused = null, bool newPlayerSkill = true, Snapshot snapshot = null)
	{
		template = newTemplate;
		owner = newOwner;
		simulation = newSimulation;
		skillsManager = newSkillsManager;
		onFire = newOnFire;
		onAttackAnim = newOnAttackAnim;
		playerSkill = newPlayerSkill;
		Recalculate(snapshot);
		currentTime = timeSeconds;
	}

	/// <summary>
	/// Returns true when the skill fired in this step. A fire that its callback refuses (the
	/// replay waits for another skill) leaves the skill due, so it fires as soon as it is let.
	/// </summary>
	public bool Update(float deltaTime, bool ignorePause)
	{
		if ((paused && !ignorePause) || !available) {
			return false;
		}

		float before = currentTime;
		currentTime -= deltaTime;

		float attackTime = owner.data.GetAttackTime(owner.data.skills.IndexOf(template));
		if (attackTime > 0 && before > attackTime && currentTime <= attackTime && onAttackAnim != null) {
			onAttackAnim();
		}

		if (currentTime > 0) {
			return false;
		}

		currentTime = 0;
		if (onFire != null && !onFire()) {
			return false;
		}
		Reload();
		return true;
	}

	void Reload()
	{
		timeSeconds = owner.CalculateSkillTimerFromItems(template);
		currentTime = timeSeconds;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void Reset()
	{
		Reload();
	}

	public void Clear()
	{
		paused = true;
		onFire = null;
		onAttackAnim = null;
	}

	/// <summary>
	/// Makes the skill wait at least newShortTime more.
	/// </summary>
	public void Delay(float newShortTime)
	{
		if (currentTime < newShortTime) {
			currentTime = newShortTime;
		}
	}

	public void SetCurrentTime(float time)
	{
		currentTime = time;
	}

	/// <summary>
	/// Reloads the timer length and the values of the highest upgrade reached.
	/// </summary>
	public void Recalculate(Snapshot snapshot)
	{
		if (owner != null && owner.data != null) {
			timeSeconds = owner.CalculateSkillTimerFromItems(template);
		} else {
			timeSeconds = template.timer;
		}
		if (currentTime > timeSeconds) {
			currentTime = timeSeconds;
		}

		int highest = SkillsManager.HighestUpgradeForLevel(template, Level());
		effectValues = template.effectValues;
		if (highest > -1 && template.upgrades[highest].effectValues.Count > 0) {
			effectValues = template.upgrades[highest].effectValues;
		}
		nextUpgrade = highest + 1 < template.upgrades.Count && template.upgrades[highest + 1].level == Level() + 1;
	}

	/// <summary>
	/// Skips the cooldown: the skill fires on its next update.
	/// </summary>
	public void Skip(int index)
	{
		currentTime = 0;
	}

	public int Level()
	{
		if (owner == null) {
			return 0;
		}
		return owner.SkillLevel(this);
	}

	public void SetLevel(int level, Snapshot snapshot)
	{
		owner.SetSkillLevel(this, level);
		Recalculate(snapshot);
	}

	public IdleNumber UpgradeCost(bool useMultiples)
	{
		return template.UpgradeCost(Level() + 1, NumLevelsToBuy(useMultiples));
	}

	int NumLevelsToBuy(bool useMultiples)
	{
		if (useMultiples && playerSkill && skillsManager != null && skillsManager.ShouldShowMultiples()) {
			return DataManager.IntConstants["C_BuySkillsNumMultiple"];
		}
		return 1;
	}

	/// <summary>
	/// The tap on the upgrade button: buys one level, or the multiple while it is shown, and saves.
	/// </summary>
	public bool Upgrade(int index, Snapshot snapshot)
	{
		int count = NumLevelsToBuy(true);
		bool upgraded = false;
		for (int i = 0; i < count; i++) {
			if (!Upgrade(index, template.UpgradeCost(Level() + 1), snapshot, null)) {
				break;
			}
			upgraded = true;
		}
		if (upgraded && owner.hero) {
			DataManager.Instance.Save();
		}
		return upgraded;
	}

	public bool Upgrade(int index, IdleNumber cost, Snapshot snapshot, PlayerSaveData saveData)
	{
		int highestBefore = SkillsManager.HighestUpgradeForLevel(template, Level());
		if (!owner.UpgradeSkill(this, index, cost, saveData)) {
			return false;
		}
		Recalculate(snapshot);
		if (SkillsManager.HighestUpgradeForLevel(template, Level()) > highestBefore) {
			newUpgrade = true;
		}
		return true;
	}

	public AudioClip HitClip()
	{
		return template.hitClip;
	}

	public Sprite GetIcon()
	{
		return template.LoadIcon(available);
	}
}
