/*
 * Covers battle skills and scenery placement. LoadSkills parses the Skills and StatusEffects
 * sheets into a SkillsManager. Character builds a bare fighter from those templates: 100 hit
 * points, strength as its main stat, and one attack time. The tests then run BattleSkill timers
 * and work out damage and healing at different levels. They also pick targets, tick a burn and
 * compare scenery seeds. LoadSkills and Character both write static DataManager state (Instance
 * and the constant tables), so they must run before anything reads it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class BattleSkillTests
{
	/// <summary>
	/// Replaces DataManager.Instance and resets Localisation first. Skills parsed in this test
	/// therefore never see the data of an earlier test.
	/// </summary>
	static SkillsManager LoadSkills()
	{
		DataManager.Instance = new GameObject("Data").AddComponent<DataManager>();
		Localisation.Reset();
		GameObject go = new GameObject("Skills");
		go.AddComponent<TSVParser>().tsvName = "Skills";
		SkillsManager skills = go.AddComponent<SkillsManager>();
		skills.statusEffectsParser = new GameObject("StatusEffects").AddComponent<TSVParser>();
		skills.statusEffectsParser.tsvName = "StatusEffects";
		return skills;
	}

	/// <summary>
	/// Every call writes the same four constants into the static DataManager tables, so the last
	/// character built sets them for all. The hero flag passed to Init decides which party the
	/// character fights for.
	/// </summary>
	static BattleCharacter Character(string id, bool hero, float targetPriority, List<SkillTemplate> skills)
	{
		DataManager.FloatConstants["C_PotionDamageMultiplier"] = 2f;
		DataManager.FloatConstants["C_AttackAnimPriorityTimeDamageOverlap"] = 0.2f;
		DataManager.IntConstants["C_Armor"] = 20;
		DataManager.IntConstants["C_Resist"] = 20;
		GameObject go = new GameObject(id);
		PlayerData playerData = go.AddComponent<PlayerData>();
		playerData.dataManager = go.AddComponent<DataManager>();
		ItemsManager items = go.AddComponent<ItemsManager>();
		// Six rarity multipliers, all 1.
		items.rarityMultipliers.AddRange(new float[] { 1f, 1f, 1f, 1f, 1f, 1f });
		CharacterData data = go.AddComponent<CharacterData>();
		data.id = id;
		data.primaryStat = "strength";
		data.healthPoints = 100f;
		data.healthPointsScaling = 1f;
		data.strengthScaling = 1f;
		data.targetPriority = targetPriority;
		data.playerData = playerData;
		data.itemsManager = items;
		data.skills.AddRange(skills);
		data.attackTimes.Add(0.5f);
		BattleCharacter character = go.AddComponent<BattleCharacter>();
		character.Init(data, null, null, playerData, hero, null, true);
		// Starts the character at its full hit points, which is 100 with a health scaling of 1.
		character.SetHitpointsFromMax(false);
		return character;
	}

	[Fact]
	public void SkillPlaysItsAttackThenFiresAfterItsTimeAndReloads()
	{
		SkillTemplate slash = LoadSkills().SkillFromId("Slash");
		BattleCharacter owner = Character("knight", false, 1f, new List<SkillTemplate> { slash });
		int fired = 0;
		int attacks = 0;
		// The fire callback counts each fire and returns true, so every fire is let through. The
		// attack callback counts the attack plays.
		BattleSkill skill = new BattleSkill(slash, owner, true, null, () => { fired++; return true; }, () => attacks++, null, false, null);

		// A new Slash starts with 3 seconds on its timer. After 2.6 seconds (0.4 left) the attack
		// has played once but the skill has not fired. The next 0.5 seconds takes the timer past
		// 0, so it fires and reloads to 3.
		Assert.Equal(3f, skill.currentTime);
		Assert.False(skill.Update(2.6f, false));
		Assert.Equal(1, attacks);
		Assert.Equal(0, fired);
		Assert.True(skill.Update(0.5f, false));
		Assert.Equal(1, fired);
		Assert.Equal(3f, skill.currentTime);

		// While paused, 5 seconds of updates leave the timer at 3 and nothing fires.
		skill.Pause();
		Assert.False(skill.Update(5f, false));
		Assert.Equal(3f, skill.currentTime);
	}

	[Fact]
	public void RefusedFireStaysDueUntilLetThrough()
	{
		SkillTemplate slash = LoadSkills().SkillFromId("Slash");
		BattleCharacter owner = Character("knight", false, 1f, new List<SkillTemplate> { slash });
		bool allow = false;
		// The fire callback returns whatever allow holds, so the test can refuse or let through
		// each fire.
		BattleSkill skill = new BattleSkill(slash, owner, true, null, () => allow, null, null, false, null);

		// 4 seconds runs the 3-second timer down to 0, where it stops. The refused fire returns
		// false, and the timer is not reloaded.
		Assert.False(skill.Update(4f, false));
		Assert.Equal(0f, skill.currentTime);
		allow = true;
		// Once the fire is allowed, the timer is already at 0, so the next small step fires at
		// once and reloads to 3.
		Assert.True(skill.Update(0.01f, false));
		Assert.Equal(3f, skill.currentTime);
	}

	[Fact]
	public void DamageAndHealGrowWithLevel()
	{
		SkillsManager skills = LoadSkills();
		SkillTemplate slash = skills.SkillFromId("Slash");
		SkillTemplate heal = skills.SkillFromId("Heal");
		BattleCharacter owner = Character("cleric", false, 1f, new List<SkillTemplate> { slash, heal });
		BattleSkill slashSkill = new BattleSkill(slash, owner, true, skills);
		BattleSkill healSkill = new BattleSkill(heal, owner, true, skills);
		// Both skills are set to level 1 through their owner before any damage is worked out.
		owner.SetSkillLevel(slashSkill, 1);
		owner.SetSkillLevel(healSkill, 1);

		// Negative damage is healing. At level 1 Slash deals 10 and Heal heals 15. At level 11
		// both double, to 20 and 30.
		Assert.Equal(10.0, (double)slash.CalculateDamageWithData(owner, null, owner.data, null, null, slashSkill, false, null), 3);
		Assert.Equal(-15.0, (double)heal.CalculateDamageWithData(owner, null, owner.data, null, null, healSkill, false, null), 3);

		slashSkill.SetLevel(11, null);
		healSkill.SetLevel(11, null);
		Assert.Equal(20.0, (double)slash.CalculateDamageWithData(owner, null, owner.data, null, null, slashSkill, false, null), 3);
		Assert.Equal(-30.0, (double)heal.CalculateDamageWithData(owner, null, owner.data, null, null, healSkill, false, null), 3);
	}

	[Fact]
	public void HealTargetsTheMostWoundedAllyAndAttackTheFirstFoe()
	{
		SkillsManager skills = LoadSkills();
		SkillTemplate heal = skills.SkillFromId("Heal");
		SkillTemplate slash = skills.SkillFromId("Slash");
		List<SkillTemplate> list = new List<SkillTemplate> { heal, slash };
		BattleCharacter cleric = Character("cleric", true, 1f, list);
		BattleCharacter wounded = Character("wounded", true, 1f, list);
		// The wounded ally is at 40 of 100 hit points, while the cleric is at full.
		wounded.SetHitPoints(40, false);
		BattleCharacter back = Character("back", false, 1f, list);
		BattleCharacter front = Character("front", false, 3f, list);
		// GetTargets takes the snapshot by ref, and here it starts out null.
		Snapshot snapshot = null;

		Assert.True(heal.AffectsOwnParty());
		Assert.False(slash.AffectsOwnParty());
		// Heal picks the ally with fewer hit points, not its caster. Slash picks front, whose
		// target priority is 3, over back, whose priority is 1.
		Assert.Equal(new List<BattleCharacter> { wounded }, heal.GetTargets(new List<BattleCharacter> { cleric, wounded }, cleric, ref snapshot));
		Assert.Equal(new List<BattleCharacter> { front }, slash.GetTargets(new List<BattleCharacter> { back, front }, cleric, ref snapshot));
	}

	[Fact]
	public void BurnTicksForTheStepItIsGiven()
	{
		SkillsManager skills = LoadSkills();
		SkillTemplate fireball = skills.SkillFromId("Fireball");
		List<SkillTemplate> list = new List<SkillTemplate> { fireball };
		BattleCharacter mage = Character("mage", false, 1f, list);
		BattleCharacter foe = Character("foe", true, 1f, list);
		BattleSkill skill = new BattleSkill(fireball, mage, true, skills);
		Snapshot snapshot = TimeManager.BlankSnapshot();

		// The Fireball's effect leaves exactly one status effect on the foe.
		fireball.ApplyEffect(skill, foe, mage, null, ref snapshot);
		Assert.Single(foe.statusEffects);
		// Each 1-second update burns 5 hit points: from 100 to 95, then to 90.
		foe.DoUpdate(1.0f);
		Assert.Equal(95.0, (double)(IdleNumber)foe.hitpoints, 3);
		foe.DoUpdate(1.0f);
		Assert.Equal(90.0, (double)(IdleNumber)foe.hitpoints, 3);
	}

	// In PvP a simulated hero is not kept at 1 hit point, by a burn no more than by a hit.
	[Fact]
	public void BurnKillsASimulatedHeroInPvp()
	{
		SkillsManager skills = LoadSkills();
		SkillTemplate fireball = skills.SkillFromId("Fireball");
		List<SkillTemplate> list = new List<SkillTemplate> { fireball };
		BattleCharacter mage = Character("mage", false, 1f, list);
		BattleCharacter foe = Character("foe", true, 1f, list);
		Snapshot snapshot = TimeManager.BlankSnapshot();
		snapshot.mode = MissionsManager.Modes.PVP;
		// With 3 hit points left, a single 5-point burn tick takes the foe to 0.
		foe.SetHitPoints(3, false);

		fireball.ApplyEffect(new BattleSkill(fireball, mage, true, skills), foe, mage, null, ref snapshot);
		foe.DoUpdate(1.0f);
		Assert.True(foe.IsDead());
	}

	[Fact]
	public void SameSeedGivesTheSameScenery()
	{
		// Four tree prefabs and at most 5 items. Seed 42 must give the same names and x positions
		// twice, and seed 7 a different list.
		ThemeComponentData data = new GameObject("trees").AddComponent<ThemeComponentData>();
		for (int i = 0; i < 4; i++) {
			data.prefabs.Add(new GameObject("tree" + i));
		}
		data.maxItems = 5;

		List<string> first = Generate(data, 42);
		Assert.Equal(first, Generate(data, 42));
		Assert.NotEqual(first, Generate(data, 7));
	}

	/// <summary>
	/// Builds a new generator on each call, so no state carries over between seeds. Each placed
	/// item is recorded as its name, "@" and its x position.
	/// </summary>
	static List<string> Generate(ThemeComponentData data, int seed)
	{
		SceneryGenerator generator = new GameObject("generator").AddComponent<SceneryGenerator>();
		generator.data = data;
		generator.Init(seed, null);
		List<string> placed = new List<string>();
		foreach (GameObject item in generator.Generate(null)) {
			placed.Add(item.name + "@" + item.transform.position.x);
		}
		return placed;
	}
}
