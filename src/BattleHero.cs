/*
 * Sets up and drives a hero's BattleCharacter on this GameObject. Init places the character at its
 * spawn point and builds its health bar. Begin applies level, evolution, rarity and health,
 * rebuilds skills from player skill levels, restores snapshot timers, and leaves the skills paused
 * until BeginAttacking. The skill callbacks also trigger party UI hit effects when not simulating.
 * Unlike the enemy, UpdateTime has no attacking flag, so whether anything runs depends on the
 * skills being paused or resumed. The dead flag lets HealAndRevive know whether to resume skills.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using SimpleUI;
using System;
using System.Collections.Generic;

public class BattleHero : MonoBehaviour {
	public HeroData data;
	
	public List<BattleSkill> battleSkills = new List<BattleSkill>();
	
	public BattleCharacter battleCharacter;
	
	public Battle battle;
	
	private UICharacter uiCharacter;
	private PlayerData playerData;
	
	private bool dead;
	
	private bool simulation;
	
	/// <summary>
	/// References are stored before InstantiateBattleCharacter because that method reads battle,
	/// data and playerData.
	/// </summary>
	public void Init(HeroData newData, PlayerData newPlayerData, SpawnPoints.SpawnPoint newSpawnPoint, SnapshotCharacter snapshot, bool newSimulation, Battle newBattle, List<Item> eqippedItems, UICharacter newUICharacter) {
		data = newData;
		battle = newBattle;
		uiCharacter = newUICharacter;
		playerData = newPlayerData;
		
		simulation = newSimulation;
		InstantiateBattleCharacter(newSpawnPoint, eqippedItems, simulation);
	}
	
	/// <summary>
	/// Snapshot hitpoints are applied before SetPlayerData and again after it, because setting the
	/// level recomputes hitpoints. health is replaced by the snapshot value so the no-heal branch
	/// of SetPlayerData keeps it.
	/// </summary>
	public void Begin(Snapshot snapshot, SnapshotCharacter characterSnapshot, bool newSimulation, int level, int evolutionLevel, ItemsManager.Rarity rarity, IdleNumber health) {
		if (battleCharacter == null) {
			OurLog.Log("BattleHero Begin no battle character!");
			return;
		}
		
		simulation = newSimulation;
		
		if (characterSnapshot.valid) {
			SetHitpoints(characterSnapshot.hitpoints);
			SetSkillStates(characterSnapshot.skillStates);
			health = characterSnapshot.hitpoints;
		}
		
		SetPlayerData(level, evolutionLevel, rarity, health);
		if (characterSnapshot.valid) {
			SetHitpoints(characterSnapshot.hitpoints);
			SetSkillStates(characterSnapshot.skillStates);
			health = characterSnapshot.hitpoints;
		}
		
		// CreateSkills discards the earlier skill list, so only this SetSkillStates call reaches
		// the skills actually used.
		CreateSkills(snapshot);
		if (characterSnapshot.valid) {
			SetSkillStates(characterSnapshot.skillStates);
		}
		PauseSkills();
		
		battleCharacter.DieOrIdleAndMakeReady(characterSnapshot);
	}
	
	/// <summary>
	/// Runs whenever a character exists, and paused skills are what keep it idle.
	/// </summary>
	public bool UpdateTime(float deltaTime) {
		if (battleCharacter == null) {
			return false;
		}
		
		battleCharacter.DoUpdate(deltaTime);
		
		bool anySkillDone = false;
		foreach (BattleSkill skill in battleSkills) {
			if (battleCharacter.UpdateSkill(skill, deltaTime)) {
				anySkillDone = true;
			}
		}
		
		return anySkillDone;
	}
	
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
	/// Reuses an existing BattleCharacter component or adds one. The component sits on this
	/// GameObject, so both SetParent calls move the same transform, and the container parent
	/// replaces the spawn point when a container exists.
	/// </summary>
	private void InstantiateBattleCharacter(SpawnPoints.SpawnPoint spawnPoint, List<Item> equippedItems, bool simulation) {
		RemoveBattleCharacter();
		
		BattleCharacter newCharacter = gameObject.GetComponent<BattleCharacter>();
		if (newCharacter == null) {
			newCharacter = gameObject.AddComponent<BattleCharacter>();
		}
		newCharacter.enabled = true;
		
		newCharacter.spawnPoint = spawnPoint;
		newCharacter.transform.SetParent(spawnPoint.transform);
		if (battle != null) {
			GameObject battleContainer = battle.charactersContainer;
			if (battleContainer != null) {
				transform.SetParent(battleContainer.transform);
			}
		}
		
		battleCharacter = newCharacter;
		battleCharacter.SetCamera(battle.battleCamera);
		battleCharacter.Init(data.characterData, battle, null, playerData, true, equippedItems, simulation);
		CreateHealthBar();
		// Sets the GameObject name to the "HERO_" prefix followed by the hero id.
		battleCharacter.name = "HERO_"+ data.id;	
	}
	
	public void CreateHealthBar() {
		battleCharacter.CreateHealthBar(battle.healthPrefab, battle.healthContainer);
	}
	
	private void RemoveBattleCharacter() {
		if (battleCharacter != null) {
			battleCharacter.Despawn();
			battleCharacter = null;
		}
	}
	
	private void RemoveBattleSkills() {
		foreach (BattleSkill skill in battleSkills) {
			skill.Clear();
		}
		battleSkills.Clear();
	}
	
	/// <summary>
	/// Each template gets a level from SkillLevels, which is also written into
	/// battleCharacter.skillLevels at the same index. Only skills whose index is below evolution
	/// are available. For example, evolution 2 with four skills makes only the first two available.
	/// </summary>
	private void CreateSkills(Snapshot snapshot) {
		RemoveBattleSkills();
		
		List<int> playerUpgrades = SkillLevels();
		
		for (int i = 0; i < data.characterData.skills.Count; i++) {
			SkillTemplate skill = data.characterData.skills[i];
			
			int playerLevel = 1;
			if (playerUpgrades != null && i < playerUpgrades.Count) {
				playerLevel = playerUpgrades[i];
			}
			battleCharacter.skillLevels[i] = playerLevel;
			
			int skillIndex = i; // copy for block
			BattleSkill battleSkill = null;
			// Captured per iteration so the callback uses the simulation value from when the skill
			// was built.
			bool isSimulation = simulation;
			battleSkill = new BattleSkill(skill, battleCharacter, simulation, battle.skillsManager, 
				delegate() {
					bool success = DoSkill(battleSkill);
					// The party UI hit effect for this skill index only plays for successful
					// skills outside simulation.
					if (success && isSimulation == false) {
						battle.party.DoSkillHitEffect(uiCharacter, skillIndex);
					}
					return success;
				},
				delegate() { DoAttackAnim(battleSkill); return; },
				null, true, snapshot
			);
			
			battleSkills.Add(battleSkill);
		}
		
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			if (i < battleCharacter.evolution) {
				skill.available = true;
			} else {
				skill.available = false;
			}
		}
		
		battleCharacter.SetBattleSkills(battleSkills);
	}
	
	public List<BattleSkill> GetSkills() {
		return battleSkills;
	}
	
	/// <summary>
	/// Returns one level per template, in template order, looked up by hero id, skill id and index.
	/// </summary>
	private List<int> SkillLevels() {
		List<int> levels = new List<int>();
		for (int i = 0; i < data.characterData.skills.Count; i++) {
			int playerLevel = playerData.initialSkillLevel;
			SkillTemplate skill = data.characterData.skills[i];
			playerLevel = playerData.SkillLevel(data.id, skill.id, i);
			
			levels.Add(playerLevel);
		}
		
		return levels;
	}
	
	public void Recalculate(Snapshot snapshot) {
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Recalculate(snapshot);
		}
	}
	
	private bool DoSkill(BattleSkill skill) {
		return battleCharacter.PerformSkill(skill);
	}
	
	private void DoAttackAnim(BattleSkill skill) {
		battleCharacter.PlayAttackAnim(skill);
	}
	
	public void PauseSkills() {
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Pause();
		}
	}
	
	public void ResumeSkills() {
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Resume();
		}
	}
	
	public void ResetSkills() {
		for (int i = 0; i < battleSkills.Count; i++) {
			BattleSkill skill = battleSkills[i];
			skill.Reset();
		}
	}
	
	public void BeginAttacking() {
		ResumeSkills();
	}
	
	/// <summary>
	/// If the UI already marks the hero dead, this returns before setting dead or pausing.
	/// Otherwise the UI is updated first, then the skills are paused.
	/// </summary>
	public void Die() {
		if (uiCharacter != null) {
			if (uiCharacter.dead) {
				return;
			}
			uiCharacter.Die();
		}
		
		dead = true;
		PauseSkills();
	}
	
	/// <summary>
	/// Skills resume only if the hero was dead and resume is requested, so healing a living hero
	/// leaves paused skills paused.
	/// </summary>
	public void HealAndRevive(bool resume, bool showEffect) {
		bool wasDead = dead;
		dead = false;
		
		if (battleCharacter != null) {
			battleCharacter.HealAndRevive(showEffect);
		}
		
		if (wasDead && resume) {
			ResumeSkills();
		}
	}
	
	/// <summary>
	/// Despawns the character before clearing skills, and resets every reference and the dead flag
	/// for reuse.
	/// </summary>
	public void Despawn() {
		RemoveBattleCharacter();
		RemoveBattleSkills();
		
		data = null;
		battle = null;
		uiCharacter = null;
		playerData = null;
		
		dead = false;
	}
	
	/// <summary>
	/// Evolution and rarity are set before the level, which sets hitpoints from them. In modes without healing, health
	/// carries between fights, and a value of -1 or lower is replaced by maxHitpoints.
	/// </summary>
	private void SetPlayerData(int level, int evolution, ItemsManager.Rarity rarity, IdleNumber health) {
		battleCharacter.SetEvolution(evolution);
		battleCharacter.SetRarity(rarity);
		battleCharacter.SetLevel(level, false);
		if (battle.Mission != null) {
			if (MissionsManager.CanHealInMode(battle.Mission.mode) == false) {
				battleCharacter.SetMaxHitpoints();
				if (health <= -1) {
					health = battleCharacter.maxHitpoints;
				}
				
				battleCharacter.SetHitPoints(health, false);
			}
		}
		battleCharacter.InitPotions();
	}
	
	public void SetEngagement(Engagement engagement) {
		if (battleCharacter != null) {
			battleCharacter.SetEngagement(engagement);
		}
	}
	
	public int SkillIndex(BattleSkill battleSkill) {
		return battleSkills.IndexOf(battleSkill);
	}
	
	public void StartWalking() {
		if (battleCharacter != null) {
			battleCharacter.StartWalking();
		}
	}
	
	public void StopWalking() {
		if (battleCharacter != null) {
			battleCharacter.StopWalking();
		}
	}
	
	private void SetHitpoints(IdleNumber hitpoints) {
		battleCharacter.SetHitPoints(hitpoints, false);
	}
	
	/// <summary>
	/// Matches stored timers to skills by template id. A null map is a no-op, and unknown ids are
	/// ignored.
	/// </summary>
	private void SetSkillStates(Dictionary<string, float> skillStates) {
		if (skillStates == null) {
			return;
		}
		
		foreach (KeyValuePair<string, float> pair in skillStates) {
			foreach (BattleSkill battleSkill in battleSkills) {
				if (battleSkill.template.id == pair.Key) {
					battleSkill.SetCurrentTime(pair.Value);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Does nothing in modes where healing is not allowed, so carried-over health stays.
	/// </summary>
	public void HealFully() {
		if (MissionsManager.CanHealInMode(battle.Mission.mode) == false) {
			return;
		}
		
		battleCharacter.SetHitpointsFromMax(true);
	}
	
	public void ClearStatusEffects() {
		if (battleCharacter != null) {
			battleCharacter.ClearStatusEffects();
		}
	}
}
