/*
 * Wraps the BattleCharacter on the same GameObject as an enemy combatant and drives its skills.
 * Templates are collected with AddSkill, and CreateBattleSkills turns them into BattleSkill
 * objects, levels them by spending an XP budget, and leaves them paused. Init then restores
 * hitpoints and skill timers from a snapshot, or gives each skill a random start offset.
 * UpdateTime advances the character and skills only while attacking is set, which BeginAttacking
 * and StopAttacking toggle together with resuming or pausing every skill. CreateBattleSkills reads
 * battle.skillsManager, so SetBattle must run first, and Despawn clears all of this state.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleUI;
using System;
using System.Collections.Generic;

public class BattleEnemy : MonoBehaviour {
	/// <summary>
	/// Gate for UpdateTime. It is set by BeginAttacking, and cleared by StopAttacking, PauseSkills
	/// and Despawn.
	/// </summary>
	public bool attacking;
	
	public EnemyData data;
	
	public List<SkillTemplate> skills = new List<SkillTemplate>();
	public List<BattleSkill> battleSkills = new List<BattleSkill>();
	
	public BattleCharacter battleCharacter;
	public Engagement engagement;
	
	private EnemiesManager enemiesManager;
	
	private Battle battle;
	
	private bool simulation;
	
	/// <summary>
	/// Caches the character early so methods that run before any Init already have it.
	/// </summary>
	private void Awake() {
		GetBattleCharacter();
	}
	
	/// <summary>
	/// Resets to an empty state, which also drops the BattleCharacter reference. Later callers
	/// re-fetch it through GetBattleCharacter.
	/// </summary>
	public void Init() {
		Despawn();
	}
	
	/// <summary>
	/// RemoveBattleCharacter nulls the field, so each method that needs the character calls this
	/// first to fetch it again from the GameObject.
	/// </summary>
	private void GetBattleCharacter() {
		if (battleCharacter != null) {
			return;
		}
		battleCharacter = GetComponent<BattleCharacter>();
	}
	
	/// <summary>
	/// enemiesManager is assigned before SetSkillStates because the random start offsets read its
	/// startAttackRandomOffsetFraction.
	/// </summary>
	public void Init(EnemiesManager newManager, SnapshotCharacter snapshot, bool shouldHaveSnapshot, bool newSimulation) {
		enemiesManager = newManager;
		simulation = newSimulation;
		
		SetSkillStates(snapshot);
		
		// There are three cases. With no snapshot and none expected, hitpoints go to max and
		// DieOrIdleAndMakeReady is skipped. With a valid snapshot, its hitpoints are restored.
		// With an invalid snapshot where one was expected, hitpoints are left unchanged.
		if (snapshot.valid == false && shouldHaveSnapshot == false) {
			SetHitpoints(battleCharacter.maxHitpoints);
			return;
		}
		
		if (snapshot.valid) {
			SetHitpoints(snapshot.hitpoints);
		}
		
		GetBattleCharacter();
		battleCharacter.DieOrIdleAndMakeReady(snapshot);
	}
	
	public void AddSkill(SkillTemplate skill) {
		if (skill == null) {
			return;
		}
		skills.Add(skill);
	}
	
	/// <summary>
	/// Only non-null templates whose index in skills is below the character's evolution are used.
	/// For example, with evolution 2 and skills [A, null, C], only A is kept, because index 1 is
	/// null and index 2 is not below 2.
	/// </summary>
	public void CreateBattleSkills(IdleNumber xpToSpend, float levelScaling, Snapshot snapshot) {
		GetBattleCharacter();
		
		List<SkillTemplate> useSkills = new List<SkillTemplate>();
		for (int i = 0; i < skills.Count; i++) {
			SkillTemplate skill = skills[i];
			if (skill == null) {
				continue;
			}
			if (i >= battleCharacter.evolution) {
				continue;
			}
			
			useSkills.Add(skill);
		}
		
		// The XP budget is split evenly across the used skills. For example, 300 XP over 3 skills
		// gives each skill 100.
		IdleNumber xpPerSkill = xpToSpend / useSkills.Count;
		
		for (int i = 0; i < useSkills.Count; i++) {
			SkillTemplate skill = useSkills[i];
			if (skill == null) {
				continue;
			}
			
			// Declared null first so both lambdas capture this variable and, when invoked later,
			// act on the constructed skill.
			BattleSkill battleSkill = null;
			battleSkill = new BattleSkill(skill, battleCharacter, simulation, battle.skillsManager, 
				() => DoSkill(battleSkill),
				() => { DoAttackAnim(battleSkill); return; },
				null, false, snapshot
			);
			battleSkill.available = true;
			battleSkills.Add(battleSkill);
			
			// Upgrades are bought greedily at the current cost until the next one no longer fits.
			// With 100 XP and costs 30, 40 and 50, two upgrades are bought (70 spent), and the
			// remaining 30 is dropped.
			IdleNumber remainingXp = xpPerSkill;
			while (remainingXp > 0) {
				IdleNumber upgradeCost = battleSkill.UpgradeCost(true);
				if (upgradeCost > remainingXp) {
					break;
				}

				// i is the index within useSkills, which differs from the template's position in
				// skills when earlier entries were skipped.
				battleSkill.Upgrade(i, upgradeCost, snapshot, null);
				remainingXp -= upgradeCost;
			}
		}
		
		foreach (BattleSkill battleSkill in battleSkills) {
			// The level is scaled after the upgrades, then rounded. Level 5 with scaling 1.3 gives
			// 6.5, and Mathf.RoundToInt rounds halves to even, giving 6.
			float newLevel = (battleSkill.Level()) * levelScaling;
			battleSkill.SetLevel(Mathf.RoundToInt(newLevel), snapshot);
		}
		battleCharacter.SetBattleSkills(battleSkills);
		
		// New skills start paused, and BeginAttacking is needed before they run.
		StopAttacking();
	}
	
	/// <summary>
	/// Every skill is updated even after one reports completion. The return value is true if at
	/// least one UpdateSkill call returned true.
	/// </summary>
	public bool UpdateTime(float deltaTime) {
		if (!attacking || battleCharacter == null) {
			return false;
		}
		
		battleCharacter.DoUpdate(deltaTime);
		
		bool anySkillDone = false;
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			
			if (battleCharacter.UpdateSkill(skill, deltaTime)) {
				anySkillDone = true;
			}
		}
		
		return anySkillDone;
	}
	
	/// <summary>
	/// Pushes back the timers of every skill except ignoreSkill, for example the skill that has
	/// just fired.
	/// </summary>
	public void DelayTime(float newShortTime, BattleSkill ignoreSkill) {
		if (battleCharacter == null) {
			return;
		}
		
		foreach (BattleSkill skill in battleSkills) {
			if (skill == ignoreSkill) {
				continue;
			}
			
			battleCharacter.DelaySkill(newShortTime, skill);
		}
	}
	
	/// <summary>
	/// The stored battle supplies the skillsManager that CreateBattleSkills passes to each
	/// BattleSkill.
	/// </summary>
	public void SetBattle(Battle newBattle) {
		battle = newBattle;
		GetBattleCharacter();
		battleCharacter.SetCamera(battle.battleCamera);
	}
	
	/// <summary>
	/// The skill callbacks may still fire after Despawn has nulled the character, so this returns
	/// false instead.
	/// </summary>
	private bool DoSkill(BattleSkill skill) {
		if (battleCharacter != null) {
			return battleCharacter.PerformSkill(skill);
		}
		return false;
	}
	
	private void DoAttackAnim(BattleSkill skill) {
		if (battleCharacter != null) {
			battleCharacter.PlayAttackAnim(skill);
		}
	}
	
	public void BeginAttacking() {
		attacking = true;
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Resume();
		}
	}
	
	public void StopAttacking() {
		attacking = false;
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Pause();
		}
	}
	
	public void CreateHealthBar(UIHealth healthPrefab, RectTransform healthContainer) {
		if (battleCharacter == null) {
			return;
		}
		battleCharacter.CreateHealthBar(healthPrefab, healthContainer);
	}
	
	/// <summary>
	/// Skills are cleared before the character is despawned, and every reference is reset so the
	/// object can be reused.
	/// </summary>
	public void Despawn() {
		skills.Clear();
		RemoveBattleSkills();
		attacking = false;
		enemiesManager = null;
		battle = null;
		simulation = false;
		data = null;
		
		RemoveBattleCharacter();
	}
	
	private void RemoveBattleSkills() {
		foreach (BattleSkill skill in battleSkills) {
			skill.Clear();
		}
		battleSkills.Clear();
	}
	
	private void RemoveBattleCharacter() {
		if (battleCharacter != null) {
			battleCharacter.Despawn();
			battleCharacter = null;
		}
	}
	
	public void RemoveHealthBar() {
		if (battleCharacter == null) {
			return;
		}
		battleCharacter.RemoveHealthBar();
	}
	
	public bool IsBoss() {
		if (battleCharacter != null) {
			return battleCharacter.IsBoss();
		}
		return false;
	}
	
	private void SetHitpoints(IdleNumber hitpoints) {
		GetBattleCharacter();
		battleCharacter.SetHitPoints(hitpoints, false);
	}
	
	/// <summary>
	/// A valid snapshot supplies stored timers. Otherwise each available skill gets a random start
	/// time from 0 up to a base scaled by startAttackRandomOffsetFraction. The base is the attack
	/// time for that skill index, or the skill's timeSeconds when the attack time is 0 or less. For
	/// example, an attack time of 2 s and a fraction of 0.5 give an offset between 0 and 1 s.
	/// </summary>
	private void SetSkillStates(SnapshotCharacter snapshot) {
		GetBattleCharacter();
		Dictionary<string, float> restoreSkillStates = null;
		if (snapshot.valid) {
			restoreSkillStates = snapshot.skillStates;
		} else {
			restoreSkillStates = new Dictionary<string, float>();
			for (int s = 0; s < battleSkills.Count; s++) {
				BattleSkill skill = battleSkills[s];
				if (skill.available == false) {
					continue;
				}
				
				float attackTime = battleCharacter.data.GetAttackTime(s);
				
				float maxRandomOffsetTime = attackTime;
				if (maxRandomOffsetTime <= 0) {
					maxRandomOffsetTime = (float)skill.timeSeconds;
				}
				maxRandomOffsetTime *= enemiesManager.startAttackRandomOffsetFraction;
				float randomOffsetTime = RandomHelper.Range(0, maxRandomOffsetTime);
				restoreSkillStates[skill.template.id] = randomOffsetTime;
			}
		}
		
		// Reached only when the valid snapshot carries no skillStates.
		if (restoreSkillStates == null) {
			return;
		}
		
		// Entries are matched to skills by template id, and only the first matching skill is set.
		// Keys with no matching skill are ignored.
		foreach (KeyValuePair<string, float> pair in restoreSkillStates) {
			foreach (BattleSkill battleSkill in battleSkills) {
				if (battleSkill.template.id == pair.Key) {
					battleSkill.SetCurrentTime(pair.Value);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Pausing also clears attacking, so UpdateTime stops advancing the character as well.
	/// </summary>
	public void PauseSkills() {
		StopAttacking();
	}
	
	public void ResumeSkills() {
		BeginAttacking();
	}
	
	public void ResetSkills() {
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Reset();
		}
	}
	
	public List<BattleSkill> GetSkills() {
		return battleSkills;
	}
}
