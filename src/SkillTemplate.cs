using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// One skill as defined by a row of the skills sheet. A negative base damage heals. The target
/// rule picks from the party given to GetTargets: "single" (highest target priority), "all",
/// "random", "lowest" (lowest health fraction) or "self".
/// </summary>
public class SkillTemplate
{
	[Serializable]
	public class SkillUpgrade
	{
		public int level;
		public string description;
		public List<string> effectValues = new List<string>();
	}

	public static float EffectScale = 1.0f;
	public static string ParticlesPath = "Particles";

	public string id;
	public string skillName;
	public string description;
	public string damageType;
	public int baseDamage;
	public float damageScaling;
	public float timer;
	public string target = "single";
	public bool ownParty;
	public List<string> pool = new List<string>();
	public string floatText = string.Empty;
	public Color floatColor = Color.white;
	public string effectParticles = string.Empty;
	public string effectParticlesTarget = string.Empty;
	public string effectTargetNode = string.Empty;
	public string icon;
	public Sprite barSprite;
	public AudioClip hitClip;
	public IdleNumber upgradeCost = 0;
	public float upgradeCostScaling = 1.0f;
	public List<string> effectValues = new List<string>();
	public List<SkillUpgrade> upgrades = new List<SkillUpgrade>();
	public StatusEffect statusEffect;

	public bool AffectsOwnParty()
	{
		return ownParty;
	}

	/// <summary>
	/// Base damage grows by damageScaling per level above 1, then with the attacker's primary stat
	/// and item damage (percent), its potions, the skill relics and upgrades for heroes, and last
	/// the attacker's outgoing status effects. Heals stay negative.
	/// </summary>
	public IdleNumber CalculateDamageWithData(BattleCharacter attacker, BattleCharacter defender, CharacterData attackerData, List<StatusEffectPhase> statusEffects, Battle battle, BattleSkill battleSkill, bool ignoreStatusEffects, Snapshot snapshot)
	{
		int level = attacker.SkillLevel(battleSkill);
		IdleNumber damage = (IdleNumber)baseDamage * (1.0f + damageScaling * (level - 1));

		IdleNumber percent = attackerData.PrimaryStat(statusEffects, (int)attacker.level, attacker.rarity);
		percent += attackerData.FullAllDamage(attacker);
		if (!string.IsNullOrEmpty(damageType)) {
			percent += attackerData.FullDamageMulti(damageType.ToLower(), attacker, statusEffects);
		}
		damage *= (1.0f + (float)percent / 100.0f);
		damage *= attacker.DamageMultiplier();

		if (attacker.hero) {
			if (battleSkill.skillsManager != null) {
				damage *= battleSkill.skillsManager.damageMultiplier;
			}
			if (battle != null && battle.upgrades != null && (snapshot == null || snapshot.mode != MissionsManager.Modes.PVP)) {
				damage *= battle.upgrades.DamageMultiplier();
			}
		}

		if (!ignoreStatusEffects && statusEffects != null) {
			damage = attacker.AffectOutgoingDamageWithStatusEffects(defender, this, statusEffects, damage);
		}

		return damage;
	}

	/// <summary>
	/// The list holds only living, visible characters of the party the skill acts on.
	/// </summary>
	public List<BattleCharacter> GetTargets(List<BattleCharacter> characters, BattleCharacter attacker, ref Snapshot snapshot)
	{
		List<BattleCharacter> targets = new List<BattleCharacter>();
		if (characters.Count <= 0) {
			return targets;
		}

		if (target == "all") {
			targets.AddRange(characters);
		} else if (target == "self") {
			if (characters.Contains(attacker)) {
				targets.Add(attacker);
			}
		} else if (target == "random") {
			if (snapshot != null && snapshot.seed > 0) {
				RandomHelper.SetSeed(snapshot.seed);
				snapshot.seed++;
			}
			targets.Add(characters[RandomHelper.Range(0, characters.Count)]);
		} else if (target == "lowest") {
			BattleCharacter lowest = characters[0];
			foreach (BattleCharacter character in characters) {
				if (HealthFraction(character) < HealthFraction(lowest)) {
					lowest = character;
				}
			}
			targets.Add(lowest);
		} else {
			BattleCharacter first = characters[0];
			foreach (BattleCharacter character in characters) {
				if (character.data.targetPriority > first.data.targetPriority) {
					first = character;
				}
			}
			targets.Add(first);
		}

		return targets;
	}

	static float HealthFraction(BattleCharacter character)
	{
		if ((IdleNumber)character.maxHitpoints <= 0) {
			return 0.0f;
		}
		return (float)((IdleNumber)character.hitpoints / (IdleNumber)character.maxHitpoints);
	}

	public void ApplyEffect(BattleSkill battleSkill, BattleCharacter defender, BattleCharacter attacker, Battle battle, ref Snapshot snapshot)
	{
		if (statusEffect == null) {
			return;
		}

		MissionData mission = null;
		if (battle != null) {
			mission = battle.Mission;
		}

		StatusEffect active = statusEffect.CreateActive(mission, battleSkill, defender, attacker, battle, snapshot);
		if (active != null) {
			active.Apply();
		}
	}

	public Sprite LoadIcon(bool available)
	{
		if (available) {
			return AssetsManager.GetSprite(icon);
		}
		return AssetsManager.GetSprite(icon + "_desat");
	}

	public IdleNumber UpgradeCost(int level)
	{
		return UpgradeCost(level, 1);
	}

	/// <summary>
	/// The price of buying count levels, the first being level: each level costs the base cost
	/// times the scaling to the power of (level - 1).
	/// </summary>
	public IdleNumber UpgradeCost(int level, int count)
	{
		IdleNumber cost = 0;
		for (int i = 0; i < count; i++) {
			cost += upgradeCost * (float)Math.Pow(upgradeCostScaling, Math.Max(0, level + i - 1));
		}
		return cost;
	}
}
