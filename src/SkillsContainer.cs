/*
 * Slides a row of skill slots sideways. position is -1, 0 or 1, and Update moves the anchored x
 * toward position * slideWidth at slideSpeed per second, snapping once it is within one frame's
 * step. SetPosition jumps there at once. MoveLeft and MoveRight wrap at the ends by jumping to the
 * far side first, so the slide animates in from there. Init hands the UISkills owner and snapshot
 * to each slot, SetSkills fills the slots by index, and Clear empties them and returns hit effects
 * to the pool.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One hero's row of skill slots in the battle bar. UISkills keeps two and slides them between
/// the positions "Left", "On" (in view) and "Right", slideWidth apart.
/// </summary>
public class SkillsContainer : MonoBehaviour
{
	public UICharacter character;
	public List<UISkill> list = new List<UISkill>();
	public float slideWidth = 1000f;
	public float slideSpeed = 4000f;

	UISkills skills;
	int position;
	/// <summary>
	/// Indexed by slot; entries may be null where a slot has had no hit yet.
	/// </summary>
	List<GameObject> hitEffects = new List<GameObject>();

	public void Init(UISkills newSkills, Snapshot snapshot)
	{
		skills = newSkills;
		foreach (UISkill uiSkill in list) {
			uiSkill.Init(skills, snapshot);
		}
	}

	void Update()
	{
		RectTransform rect = GetComponent<RectTransform>();
		Vector2 anchored = rect.anchoredPosition;
		float step = slideSpeed * Time.deltaTime;
		float target = position * slideWidth;
		// Snapping stops overshoot: at 60 fps with slideSpeed 4000 the step is about 66.7, so from
		// x 950 toward 1000 the row lands exactly on 1000.
		if (Math.Abs(target - anchored.x) <= step) {
			anchored.x = target;
		} else {
			anchored.x += Math.Sign(target - anchored.x) * step;
		}
		rect.anchoredPosition = anchored;
	}

	public void SetPosition(string newPosition)
	{
		position = 0;
		if (newPosition == "Left") {
			position = -1;
		} else if (newPosition == "Right") {
			position = 1;
		}
		RectTransform rect = GetComponent<RectTransform>();
		rect.anchoredPosition = new Vector2(position * slideWidth, rect.anchoredPosition.y);
	}

	/// <summary>
	/// Slides one place left; from the far left it comes round to the right, out of view.
	/// </summary>
	public void MoveLeft()
	{
		// From -1 the row jumps to +slideWidth and then steps to 0, so it slides in from the right
		// rather than moving further left.
		if (position <= -1) {
			SetPosition("Right");
		}
		position--;
	}

	public void MoveRight()
	{
		if (position >= 1) {
			SetPosition("Left");
		}
		position++;
	}

	public void SetSkills(UICharacter newCharacter, List<BattleSkill> battleSkills, bool simulation)
	{
		character = newCharacter;
		TutorialManager tutorialManager = null;
		if (character.battle != null) {
			tutorialManager = character.battle.tutorialManager;
		}
		for (int i = 0; i < list.Count; i++) {
			BattleSkill battleSkill = null;
			// Slots past the hero's skills get null, so with two skills and four slots the last
			// two are set empty.
			if (i < battleSkills.Count) {
				battleSkill = battleSkills[i];
			}
			list[i].SetSkill(character.battleHero, character.heroData.id, battleSkill, i, simulation, tutorialManager);
		}
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}

	public void Clear()
	{
		foreach (UISkill uiSkill in list) {
			uiSkill.Clear();
		}
		foreach (GameObject effect in hitEffects) {
			if (effect != null) {
				Pooler.Destroy(effect);
			}
		}
		hitEffects.Clear();
		character = null;
	}

	/// <summary>
	/// One effect per slot: a new hit replaces the slot's last one.
	/// </summary>
	public void DoHitEffect(int index)
	{
		if (skills == null || skills.skillsHitEffectPrefab == null || index < 0 || index >= list.Count) {
			return;
		}
		// Pads the list to the slot count so the index below is always in range.
		while (hitEffects.Count < list.Count) {
			hitEffects.Add(null);
		}
		if (hitEffects[index] != null) {
			Pooler.Destroy(hitEffects[index]);
		}
		GameObject effect = Pooler.Instantiate(Pooler.PoolType.BattleOnly, skills.skillsHitEffectPrefab);
		effect.transform.SetParent(list[index].transform, false);
		hitEffects[index] = effect;
	}

	public void RefreshUpgradeCosts()
	{
		foreach (UISkill uiSkill in list) {
			if (uiSkill.battleSkill != null) {
				uiSkill.RefreshUpgradeCost();
			}
		}
	}

	public void SkillsChanged()
	{
		if (character != null) {
			character.SkillAffordChanged(list);
		}
	}
}
