/*
 * Holds one character's stat template and works out its combat numbers from it. CreateFromData
 * fills the template from one parsed TSV row, and Init must follow to turn the collected skill ids
 * into linked SkillTemplate objects. ApplyScaling copies the template onto a pooled object,
 * multiplying selected stats by an enemy scaling set. The stat methods combine a per-level base
 * value from DataManager.Stat with the rarity multipliers from itemsManager, item values read from
 * the BattleCharacter, and status-effect adjustments. DefendAgainstAttack runs an incoming hit
 * through dodge, armor, resist and block using dice rolls that a snapshot seed can make
 * repeatable. Portraits and battle prefabs are looked up by evolution level, falling back to lower
 * levels, with results cached in heroesManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class CharacterData : MonoBehaviour {
    /// <summary>
    /// Used as the name prefix of the object ApplyScaling creates, and as the character's label in
    /// every damage log line.
    /// </summary>
    public BeardyString id;
    public BeardyString category;
    public BeardyString armorType;
    public BeardyString weaponType;
    public BeardyString offhandType;
    public BeardyString position;
    /// <summary>
    /// Kept as a plain float, unlike the other stats; CreateFromData reads it from "Target
    /// Priority" and defaults it to 1.0 when the column is missing.
    /// </summary>
    public float targetPriority;
    /// <summary>
    /// Holds the raw skill ids only between CreateFromData and Init; Init links them into skills
    /// and then clears this list, and ApplyScaling copies skills rather than these ids.
    /// </summary>
    public List<BeardyString> skillIds = new List<BeardyString>(6);
    public BeardyString primaryStat; // strength, agility, or intelligence
    /// <summary>
    /// Compared against EnemiesManager.BossFieldInvalid in CreateFromData; an int so the row's Boss
    /// column can be parsed straight into it.
    /// </summary>
    public BeardyInt boss;
    public BeardyFloat strength;
    public BeardyFloat strengthScaling;
    public BeardyFloat agility;
    public BeardyFloat agilityScaling;
    public BeardyFloat intelligence;
    public BeardyFloat intelligenceScaling;
    public BeardyFloat healthPoints;
    public BeardyFloat healthPointsScaling;
    public BeardyFloat healthRegen;
    public BeardyFloat healthRegenScaling;
    public BeardyFloat armor;
    public BeardyFloat armorScaling;
    public BeardyFloat blockChancePercentage;
    public BeardyFloat blockChanceScaling;
    public BeardyFloat blockValue;
    public BeardyFloat blockValueScaling;
    public BeardyFloat dodge;
    public BeardyFloat dodgeScaling;
    public BeardyFloat physicalResist;
    public BeardyFloat physicalResistScaling;
    public BeardyFloat fireResist;
    public BeardyFloat fireResistScaling;
    public BeardyFloat coldResist;
    public BeardyFloat coldResistScaling;
    public BeardyFloat arcaneResist;
    public BeardyFloat arcaneResistScaling;
    public BeardyFloat natureResist;
    public BeardyFloat natureResistScaling;
    public BeardyFloat fireDamage;
    public BeardyFloat fireDamageScaling;
    public BeardyFloat coldDamage;
    public BeardyFloat coldDamageScaling;
    public BeardyFloat arcaneDamage;
    public BeardyFloat arcaneDamageScaling;
    public BeardyFloat natureDamage;
    public BeardyFloat natureDamageScaling;
    /// <summary>
    /// Defaults to 1 so that unscaled characters keep their health; ApplyScaling multiplies it
    /// instead of healthPoints, and HealthPoints applies it after playerData.healthBase has been
    /// added, so the base health is scaled too.
    /// </summary>
    public BeardyFloat healthPointsOverallScaling = 1f;
    public ItemsManager.Rarity rarity;
    /// <summary>
    /// Filled by Init from skillIds; ApplyScaling adds the same SkillTemplate references to the
    /// copy's list.
    /// </summary>
    public List<SkillTemplate> skills = new List<SkillTemplate>();
    /// <summary>
    /// Read by GetAttackTime, which returns -1 for an index past the end.
    /// </summary>
    public List<BeardyFloat> attackTimes = new List<BeardyFloat>();
    /// <summary>
    /// CreateFromData does not set this list; it is filled elsewhere or copied by ApplyScaling, and
    /// GetEffectTime returns -1 past its end.
    /// </summary>
    public List<BeardyFloat> effectTimes = new List<BeardyFloat>();
    public PlayerData playerData;
    public ItemsManager itemsManager;
    public HeroesManager heroesManager;

    /// <summary>
    /// Builds a scaled copy on a new pooled object and leaves this template unchanged. Strength,
    /// agility, intelligence, health regen, armor, all five resists and all four elemental damages
    /// are multiplied by the matching scaling fields; block and dodge are copied as they are. For
    /// example strength 10 with scaling.strength 1.5 gives the copy strength 15, while
    /// strengthScaling is copied unchanged, so the per-level growth curve keeps its shape.
    /// </summary>
    public CharacterData ApplyScaling(SpecialEnemyScaling scaling) {
        // Create a new object
        var newObj = Pooler.NewGameObject(id + "_data");
        var newData = newObj.GetComponent<CharacterData>();
        // A pooled object may already carry a CharacterData from earlier use, so one is only added
        // when none is found; enabling it covers a reused component that was switched off.
        if (newData == null) {
            newData = newObj.AddComponent<CharacterData>();
        }
        newData.enabled = true;

        // Send to new object
        newData.id = id;
        newData.category = category;
        newData.armorType = armorType;
        newData.weaponType = weaponType;
        newData.offhandType = offhandType;
        newData.position = position;
        newData.targetPriority = targetPriority;
        newData.primaryStat = primaryStat;
        newData.boss = boss;
        newData.strength = strength * scaling.strength;
        newData.strengthScaling = strengthScaling;
        newData.agility = agility * scaling.agility;
        newData.agilityScaling = agilityScaling;
        newData.intelligence = intelligence * scaling.intelligence;
        newData.intelligenceScaling = intelligenceScaling;
        newData.healthPoints = healthPoints;
        // Health is scaled through the overall factor, not through healthPoints; with an overall
        // factor of 1 and scaling.healthPoints of 2 the copy's HealthPoints result doubles at
        // every level, base health included.
        newData.healthPointsOverallScaling = healthPointsOverallScaling * scaling.healthPoints;
        newData.healthPointsScaling = healthPointsScaling;
        newData.healthRegen = healthRegen * scaling.healthRegen;
        newData.healthRegenScaling = healthRegenScaling;
        newData.armor = armor * scaling.armor;
        newData.armorScaling = armorScaling;
        newData.blockChancePercentage = blockChancePercentage;
        newData.blockChanceScaling = blockChanceScaling;
        newData.blockValue = blockValue;
        newData.blockValueScaling = blockValueScaling;
        newData.dodge = dodge;
        newData.dodgeScaling = dodgeScaling;
        newData.physicalResist = physicalResist * scaling.physicalResist;
        newData.physicalResistScaling = physicalResistScaling;
        newData.fireResist = fireResist * scaling.fireResist;
        newData.fireResistScaling = fireResistScaling;
        newData.coldResist = coldResist * scaling.coldResist;
        newData.coldResistScaling = coldResistScaling;
        newData.arcaneResist = arcaneResist * scaling.arcaneResist;
        newData.arcaneResistScaling = arcaneResistScaling;
        newData.natureResist = natureResist * scaling.natureResist;
        newData.natureResistScaling = natureResistScaling;
        newData.fireDamage = fireDamage * scaling.fireDamage;
        newData.fireDamageScaling = fireDamageScaling;
        newData.coldDamage = coldDamage * scaling.coldDamage;
        newData.coldDamageScaling = coldDamageScaling;
        newData.arcaneDamage = arcaneDamage * scaling.arcaneDamage;
        newData.arcaneDamageScaling = arcaneDamageScaling;
        newData.natureDamage = natureDamage * scaling.natureDamage;
        newData.natureDamageScaling = natureDamageScaling;
        // New lists, so adding or removing entries on the copy does not change this template's
        // lists.
        newData.attackTimes = new List<BeardyFloat>(attackTimes);
        newData.effectTimes = new List<BeardyFloat>(effectTimes);
        // Clearing first matters on a reused pooled component, whose skills list could still hold
        // entries from its previous use.
        newData.skills.Clear();
        foreach (SkillTemplate skill in skills) {
            newData.skills.Add(skill);
        }
        newData.playerData = playerData;
        newData.itemsManager = itemsManager;
        newData.heroesManager = heroesManager;

        return newData;
    }

    /// <summary>
    /// Same copy as the other overload, except that the four elemental damages and their scalings
    /// are copied without any multiplier; only the primary stats, health, health regen, armor and
    /// resists are scaled.
    /// </summary>
    public CharacterData ApplyScaling(EnemyScaling scaling) {
        // Create a new object
        var newObj = Pooler.NewGameObject(id + "_data");
        var newData = newObj.GetComponent<CharacterData>();
        if (newData == null) {
            newData = newObj.AddComponent<CharacterData>();
        }
        newData.enabled = true;

        // Send to new object
        newData.id = id;
        newData.category = category;
        newData.armorType = armorType;
        newData.weaponType = weaponType;
        newData.offhandType = offhandType;
        newData.position = position;
        newData.targetPriority = targetPriority;
        newData.primaryStat = primaryStat;
        newData.boss = boss;
        newData.fireDamage = fireDamage;
        newData.fireDamageScaling = fireDamageScaling;
        newData.coldDamage = coldDamage;
        newData.coldDamageScaling = coldDamageScaling;
        newData.arcaneDamage = arcaneDamage;
        newData.arcaneDamageScaling = arcaneDamageScaling;
        newData.natureDamage = natureDamage;
        newData.natureDamageScaling = natureDamageScaling;
        newData.strength = strength * scaling.strength;
        newData.strengthScaling = strengthScaling;
        newData.agility = agility * scaling.agility;
        newData.agilityScaling = agilityScaling;
        newData.intelligence = intelligence * scaling.intelligence;
        newData.intelligenceScaling = intelligenceScaling;
        newData.healthPoints = healthPoints;
        newData.healthPointsOverallScaling = healthPointsOverallScaling * scaling.healthPoints;
        newData.healthPointsScaling = healthPointsScaling;
        newData.healthRegen = healthRegen * scaling.healthRegen;
        newData.healthRegenScaling = healthRegenScaling;
        newData.armor = armor * scaling.armor;
        newData.armorScaling = armorScaling;
        newData.blockChancePercentage = blockChancePercentage;
        newData.blockChanceScaling = blockChanceScaling;
        newData.blockValue = blockValue;
        newData.blockValueScaling = blockValueScaling;
        newData.dodge = dodge;
        newData.dodgeScaling = dodgeScaling;
        newData.physicalResist = physicalResist * scaling.physicalResist;
        newData.physicalResistScaling = physicalResistScaling;
        newData.fireResist = fireResist * scaling.fireResist;
        newData.fireResistScaling = fireResistScaling;
        newData.coldResist = coldResist * scaling.coldResist;
        newData.coldResistScaling = coldResistScaling;
        newData.arcaneResist = arcaneResist * scaling.arcaneResist;
        newData.arcaneResistScaling = arcaneResistScaling;
        newData.natureResist = natureResist * scaling.natureResist;
        newData.natureResistScaling = natureResistScaling;
        newData.attackTimes = new List<BeardyFloat>(attackTimes);
        newData.effectTimes = new List<BeardyFloat>(effectTimes);
        newData.skills.Clear();
        foreach (SkillTemplate skill in skills) {
            newData.skills.Add(skill);
        }
        newData.playerData = playerData;
        newData.itemsManager = itemsManager;
        newData.heroesManager = heroesManager;

        return newData;
    }

    /// <summary>
    /// Returns false when the Boss value equals BossFieldInvalid, and the row should then be
    /// dropped. By that point the managers, attack times, id and boss are already set. A missing
    /// Boss column counts as BossFieldEnemyOnly. int.Parse and float.Parse throw on text that is
    /// not a number; decimals are read with a dot, whatever the device's culture.
    /// </summary>
    public bool CreateFromData(string ownerId, Dictionary<string, string> data, PlayerData newPlayerData, ItemsManager newItemsManager, 
        HeroesManager newHeroesManager, List<float> newAttackTimes) {
        playerData = newPlayerData;
        itemsManager = newItemsManager;
        heroesManager = newHeroesManager;
        // Attack times are set before the Boss check, so a row that is rejected still leaves them,
        // the managers, id and boss on this object.
        attackTimes = BeardyFloat.BeardyListFromFloatList(newAttackTimes);

        id = ownerId;
        boss = int.Parse(TSVParser.SafelyGetDataString(data, "Boss", EnemiesManager.BossFieldEnemyOnly.ToString()));
        // If this enemy is boss only but not a boss... skip it
        if (boss == EnemiesManager.BossFieldInvalid) {
            return false;
        }
        category = TSVParser.SafelyGetDataString(data, "Category");
        armorType = TSVParser.SafelyGetDataString(data, "Armor Type", string.Empty);
        weaponType = TSVParser.SafelyGetDataString(data, "Weapon Type", string.Empty);
        offhandType = TSVParser.SafelyGetDataString(data, "Offhand Type", string.Empty);
        position = TSVParser.SafelyGetDataString(data, "Position");
        // The fallback text "1.0" is parsed with the invariant culture like every other number
        // here, so the default target priority is 1.
        targetPriority = float.Parse(TSVParser.SafelyGetDataString(data, "Target Priority", "1.0"), CultureInfo.InvariantCulture);

        // Skill associated with this hero
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 1"));
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 2"));
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 3"));
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 4"));
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 5"));
        AddSkillId(TSVParser.SafelyGetDataString(data, "Skill 6"));

        // Primary stat is the stat that drives a lot of the hero's strength
        primaryStat = TSVParser.SafelyGetDataString(data, "Primary Stat");

        // Strength stats
        strength = float.Parse(TSVParser.SafelyGetDataString(data, "Strength"), CultureInfo.InvariantCulture);
        strengthScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Strength Scaling"), CultureInfo.InvariantCulture);

        // Agility stats
        agility = float.Parse(TSVParser.SafelyGetDataString(data, "Agility"), CultureInfo.InvariantCulture);
        agilityScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Agility Scaling"), CultureInfo.InvariantCulture);

        // Intelligence stats
        intelligence = float.Parse(TSVParser.SafelyGetDataString(data, "Intelligence"), CultureInfo.InvariantCulture);
        intelligenceScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Intelligence Scaling"), CultureInfo.InvariantCulture);

        // Health stats
        healthPoints = float.Parse(TSVParser.SafelyGetDataString(data, "Health Points"), CultureInfo.InvariantCulture);
        // The column read is "Health Point Scaling", singular, although the field is
        // healthPointsScaling.
        healthPointsScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Health Point Scaling"), CultureInfo.InvariantCulture);
        healthRegen = float.Parse(TSVParser.SafelyGetDataString(data, "Health Regen"), CultureInfo.InvariantCulture);
        healthRegenScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Health Regen Scaling"), CultureInfo.InvariantCulture);

        // Armor
        armor = float.Parse(TSVParser.SafelyGetDataString(data, "Armor"), CultureInfo.InvariantCulture);
        armorScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Armor Scaling"), CultureInfo.InvariantCulture);

        // Block
        blockChancePercentage = float.Parse(TSVParser.SafelyGetDataString(data, "Block Chance %"), CultureInfo.InvariantCulture);
        blockChanceScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Block Chance Scaling"), CultureInfo.InvariantCulture);
        blockValue = float.Parse(TSVParser.SafelyGetDataString(data, "Block Value"), CultureInfo.InvariantCulture);
        blockValueScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Block Value Scaling"), CultureInfo.InvariantCulture);

        // Dodge
        dodge = float.Parse(TSVParser.SafelyGetDataString(data, "Dodge"), CultureInfo.InvariantCulture);
        dodgeScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Dodge Scaling"), CultureInfo.InvariantCulture);

        // Resists
        physicalResist = float.Parse(TSVParser.SafelyGetDataString(data, "Physical Resist"), CultureInfo.InvariantCulture);
        physicalResistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Physical Resist Scaling"), CultureInfo.InvariantCulture);
        fireResist = float.Parse(TSVParser.SafelyGetDataString(data, "Fire Resist"), CultureInfo.InvariantCulture);
        fireResistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Fire Resist Scaling"), CultureInfo.InvariantCulture);
        coldResist = float.Parse(TSVParser.SafelyGetDataString(data, "Cold Resist"), CultureInfo.InvariantCulture);
        coldResistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Cold Resist Scaling"), CultureInfo.InvariantCulture);
        arcaneResist = float.Parse(TSVParser.SafelyGetDataString(data, "Arcane Resist"), CultureInfo.InvariantCulture);
        arcaneResistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Arcane Resist Scaling"), CultureInfo.InvariantCulture);
        natureResist = float.Parse(TSVParser.SafelyGetDataString(data, "Nature Resist"), CultureInfo.InvariantCulture);
        natureResistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Nature Resist Scaling"), CultureInfo.InvariantCulture);

        // Damage
        fireDamage = float.Parse(TSVParser.SafelyGetDataString(data, "Fire Damage"), CultureInfo.InvariantCulture);
        fireDamageScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Fire Damage Scaling"), CultureInfo.InvariantCulture);
        coldDamage = float.Parse(TSVParser.SafelyGetDataString(data, "Cold Damage"), CultureInfo.InvariantCulture);
        coldDamageScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Cold Damage Scaling"), CultureInfo.InvariantCulture);
        arcaneDamage = float.Parse(TSVParser.SafelyGetDataString(data, "Arcane Damage"), CultureInfo.InvariantCulture);
        arcaneDamageScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Arcane Damage Scaling"), CultureInfo.InvariantCulture);
        natureDamage = float.Parse(TSVParser.SafelyGetDataString(data, "Nature Damage"), CultureInfo.InvariantCulture);
        natureDamageScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Nature Damage Scaling"), CultureInfo.InvariantCulture);

        return true;
    }

    /// <summary>
    /// Null or empty ids are dropped so that blank skill columns in a row do not turn into entries
    /// that LinkSkills would try to resolve.
    /// </summary>
    private void AddSkillId(string skillId) {
       if (skillId == null || skillId.Length <= 0) {
            return;
        }
        skillIds.Add(skillId);
    }

    /// <summary>
    /// Must run after CreateFromData has filled skillIds. The ids are converted to plain strings
    /// for SkillsManager.LinkSkills, whose result replaces skills outright; clearing skillIds
    /// afterwards means a second call would link an empty list.
    /// </summary>
    public void Init(SkillsManager skillsManager) {
        skills = skillsManager.LinkSkills(BeardyString.StringListFromBeardyList(skillIds));
        skillIds.Clear();
    }

    /// <summary>
    /// Passes the stat through each status effect in list order, each receiving the result of the
    /// one before: with effects A then B the result is B.AffectStat(name, A.AffectStat(name,
    /// stat)). A null list returns the stat unchanged, as does an empty one.
    /// </summary>
    private IdleNumber AffectedStat(IdleNumber stat, string statName, List<StatusEffectPhase> statusEffects) {
        if (statusEffects != null) {
            foreach (var statusEffect in statusEffects) {
                stat = statusEffect.AffectStat(statName, stat);
            }
        }
        return stat;
    }

    #region Primary Stat
    /// <summary>
    /// The primary stat name is lowercased, so "Strength" in the data matches "strength", and that
    /// lowercased name is also the key status effects see. Any other name returns 0 at once,
    /// without status effects applied. The rarity parameter, not the rarity field, picks the
    /// multiplier.
    /// </summary>
    public IdleNumber PrimaryStat(List<StatusEffectPhase> statusEffects, int level, ItemsManager.Rarity rarity) {
        var stat = primaryStat.ToLower();
        var totalStat = (IdleNumber)0;
        switch (stat) {
            case "strength":
                totalStat = Strength(level, rarity);
                break;
            case "agility":
                totalStat = Agility(level, rarity);
                break;
            case "intelligence":
                totalStat = Intelligence(level, rarity);
                break;
            default:
                return totalStat;
        }
        return AffectedStat(totalStat, stat, statusEffects);
    }

    /// <summary>
    /// Returns zero whatever the status effects are.
    /// </summary>
    public IdleNumber SkillDamageMultipliersItems(List<StatusEffectPhase> statusEffects) {
        return 0;
    }
    #endregion

    /// <summary>
    /// Same shape as PrimaryStat: the damage type is lowercased to pick one of five resist stats
    /// and is the key status effects receive, such as "fire". An unknown type returns 0 with no
    /// status effects applied.
    /// </summary>
    public IdleNumber ElementResistance(string damageType, List<StatusEffectPhase> statusEffects, int level, ItemsManager.Rarity rarity) {
        var element = damageType.ToLower();
        var totalResist = (IdleNumber)0;
        switch (element) {
            case "physical":
                totalResist = PhysicalResist(level, rarity);
                break;
            case "fire":
                totalResist = FireResist(level, rarity);
                break;
            case "cold":
                totalResist = ColdResist(level, rarity);
                break;
            case "arcane":
                totalResist = ArcaneResist(level, rarity);
                break;
            case "nature":
                totalResist = NatureResist(level, rarity);
                break;
            default:
                return totalResist;
        }
        return AffectedStat(totalResist, element, statusEffects);
    }

    /// <summary>
    /// Convenience overload for callers that do not need to know whether the hit was dodged or
    /// blocked; it forwards to the full version and discards both flags.
    /// </summary>
    public IdleNumber DefendAgainstAttack(MissionData mission, BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, 
        List<StatusEffectPhase> statusEffects, SkillTemplate skill, IdleNumber damage, bool canDodge, bool canBlock, ref Snapshot snapshot) {
        bool didDodgeUnused;
        bool didBlockUnused;
        return DefendAgainstAttack(mission, defender, attacker, attackerData, statusEffects, skill, damage, canDodge, canBlock, out didDodgeUnused, out didBlockUnused, ref snapshot);
    }

    /// <summary>
    /// Order of steps is dodge, armor, resist, block. A dodge returns 0 at once; armor and resist
    /// each scale the damage by one minus a fraction, and block then subtracts a flat amount.
    /// Example: 100 damage, armor reduction 0.2 leaves 80, resist reduction 0.25 leaves 60, and a
    /// successful block of 15 leaves 45. Each dodge or block check takes one dice roll, so with a
    /// seeded snapshot changing the order or the flags changes which seed each roll uses.
    /// </summary>
    public IdleNumber DefendAgainstAttack(MissionData mission, BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData,
        List<StatusEffectPhase> statusEffects, SkillTemplate skill, IdleNumber damage, bool canDodge, bool canBlock, out bool didDodge, out bool didBlock,
        ref Snapshot snapshot) {
        DamageLog("Defending! Defender: " + id + " attacker: " + attackerData.id + " incoming skill: " + skill.id + " incoming damage: " + damage);

        // Both out flags are reset first because out parameters must be assigned on every path,
        // including the early return after a dodge.
        didDodge = false;
        didBlock = false;

        // Check if defender dodges attack
        if (canDodge && Dodged(defender, attacker, attackerData, statusEffects, (int)defender.level, ref snapshot)) {
            DamageLog(id + " dodged " + skill.id);
            didDodge = true;
            return 0;
        }

        // Damage
        var totalDamage = damage;

        // Reduce damage with armor
        var armorReduction = ReduceDamageWithArmor(defender, attacker, attackerData, statusEffects);
        // Multiplicative rather than subtractive, so the result stays non-negative as long as the
        // reduction fraction stays at or below 1.
        totalDamage *= 1 - armorReduction;

        // Reduce damage with resists
        var resistReduction = ReduceDamageWithResists(mission, defender, attacker, attackerData, skill, statusEffects);
        totalDamage *= 1 - resistReduction;

        // Reduce damage with block
        if (canBlock) {
            // Block works on the damage left after armor and resist, which makes a flat block
            // value worth more against hits that have already been reduced.
            totalDamage = ReduceDamageWithBlock(defender, totalDamage, statusEffects, out didBlock, ref snapshot);          
        }
        DamageLog("Defending! Final damage after reductions: " + totalDamage);

        return totalDamage;
    }

    /// <summary>
    /// The dodge chance is on the same 0 to 100 scale as the roll, and a roll at or below the
    /// chance counts as a dodge. With dodge value 50, attacker level 10 and C_Dodge 5, the chance
    /// is 50 / (50 + 50) * 100 = 50, so about half of rolls dodge.
    /// </summary>
    public bool Dodged(BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, List<StatusEffectPhase> statusEffects, int level, 
        ref Snapshot snapshot) {
        // Dodge attack
        var totalDodgeValue = FullDodgeValue(defender, statusEffects);
        var totalDodge = DodgePercentage(totalDodgeValue, attacker);
        DamageLog("Defending! Dodge check, dodge: total dodge value: " + totalDodgeValue + " total dodge chance: " + totalDodge + " attacker level: " + attacker.level + 
            " final dodge chance: " + totalDodge);
        var randomRoll = DiceRoll(ref snapshot);
        if (randomRoll <= totalDodge) {
            DamageLog("Defending! Dodge check, roll: " + randomRoll + " = dodge succeeds!");
            return true;
        }
        DamageLog("Defending! Dodge check, roll: " + randomRoll + " = dodge fails!");
        return false;
    }

    /// <summary>
    /// Returns the reduction fraction, not the reduced damage; the caller applies it. With armor
    /// 100, attacker level 10 and C_Armor 10 the fraction is 100 / (100 + 100) = 0.5. For positive
    /// armor and a positive second term in the denominator the fraction stays below 1, and
    /// higher-level attackers get less reduction from the same armor.
    /// </summary>
    public IdleNumber ReduceDamageWithArmor(BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, List<StatusEffectPhase> statusEffects) {
        // Reduce damage with armor
        var totalArmor = FullArmor(defender, statusEffects);
        var armorReduction = ArmorReduction(totalArmor, attacker);
        DamageLog("Defending! Reducing damage with armor, total armor: " + totalArmor + " attacker level: " + attacker.level + " final damage reduction: " + armorReduction);

        return armorReduction;
    }

    public IdleNumber ReduceDamageWithResists(MissionData mission, BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, 
        SkillTemplate skill, List<StatusEffectPhase> statusEffects) {
        // Reduce damage with resists
        // Enemies get no resists against the damage type the mission makes them vulnerable to
        var totalResist = (IdleNumber)0;
        // Heroes always use their resists. An enemy hit by the damage type named in
        // mission.vulnerability keeps resist 0, which makes the reduction 0, so the hit passes
        // this step unreduced; the skill's damage type is lowercased for the comparison, so
        // mission.vulnerability must be lowercase to ever match.
        if (defender.hero || mission.vulnerability != skill.damageType.ToLower()) {
            totalResist = FullDamageResist(defender, skill.damageType, statusEffects);
        }
        var resistReduction = DamageResistReduction(totalResist, attacker);
        DamageLog("Defending! Reducing damage with resist to damage type: " + skill.damageType + " total resist: " + totalResist + " attacker level: " + attacker.level + 
            " final damage reduction: " + resistReduction);

        return resistReduction;
    }

    /// <summary>
    /// A roll above the block chance fails and returns the damage untouched; a roll equal to or
    /// below it succeeds. A successful block subtracts the full block value and clamps at 0, so 30
    /// damage against block value 50 gives 0, not -20.
    /// </summary>
    public IdleNumber ReduceDamageWithBlock(BattleCharacter defender, IdleNumber damage, List<StatusEffectPhase> statusEffects, out bool didBlock, ref Snapshot snapshot) {
        // Reduce damage with block
        var totalBlockChance = FullBlockChance(defender, statusEffects);
        var blockRoll = DiceRoll(ref snapshot);
        DamageLog("Defending! Reducing damage with block, block chance: total block chance: " + totalBlockChance);
        didBlock = false;
        if (blockRoll > totalBlockChance) {
            DamageLog("Defending! Block roll " + blockRoll + ", failure!");
            return damage;
        }

        var totalBlockValue = FullBlockValue(defender, statusEffects);
        var damageReduction = damage - totalBlockValue;
        var finalDamage = damageReduction;
        if (finalDamage < 0) {
            finalDamage = 0;
        }
        DamageLog("Defending! Block roll " + blockRoll + ", success! Initial damage: " + damage + " block amount: " + totalBlockValue + " damage reduction: " + 
            damageReduction + " final damage: " + finalDamage);
        didBlock = true;
        return finalDamage;
    }

    /// <summary>
    /// A positive snapshot seed reseeds RandomHelper before the roll and then advances by one, so
    /// each roll in a defend sequence gets its own seed and replaying from the same snapshot gives
    /// the same rolls; a seed of 0 or below rolls from RandomHelper's current state without
    /// reseeding.
    /// </summary>
    public float DiceRoll(ref Snapshot snapshot) {
        if (snapshot.seed > 0) {
            RandomHelper.SetSeed(snapshot.seed);
			snapshot.seed++;
        }
        return RandomHelper.Range(0f, 100f);
    }

    /// <summary>
    /// Callers build the message strings before this check, so the text is assembled even when the
    /// damage log is off.
    /// </summary>
    public void DamageLog(string logText) {
        if (DataManager.ShowDamageLog) {
            OurLog.Log(logText);
        }
    }

    #region Attack Stats
    /// <summary>
    /// Primary stats grow with level through DataManager.Stat and are then multiplied by the rarity
    /// multiplier at index (int)rarity, so rarity enum values must stay valid indexes into
    /// itemsManager.rarityMultipliers.
    /// </summary>
    public IdleNumber Strength(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(strength, strengthScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber Agility(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(agility, agilityScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber Intelligence(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(intelligence, intelligenceScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    /// <summary>
    /// The four elemental damages use level only; unlike the primary stats and resists they get no
    /// rarity multiplier.
    /// </summary>
    public IdleNumber FireDamage(int level) {
        return DataManager.Stat(fireDamage, fireDamageScaling, level);
    }

    public IdleNumber ColdDamage(int level) {
        return DataManager.Stat(coldDamage, coldDamageScaling, level);
    }

    public IdleNumber ArcaneDamage(int level) {
        return DataManager.Stat(arcaneDamage, arcaneDamageScaling, level);
    }

    public IdleNumber NatureDamage(int level) {
        return DataManager.Stat(natureDamage, natureDamageScaling, level);
    }
    #endregion Attack Stats

    #region Generic Stats
    /// <summary>
    /// Uses level - 1, unlike the other stats, so level 1 passes 0 to DataManager.Stat. The base
    /// health from playerData is added before both multipliers: with Stat giving 200, healthBase
    /// 50, overall scaling 2 and rarity multiplier 1.5 the result is (200 + 50) * 2 * 1.5 = 750.
    /// </summary>
    public IdleNumber HealthPoints(int level, ItemsManager.Rarity rarity) {
        var hp = DataManager.Stat(healthPoints, healthPointsScaling, level - 1) + playerData.healthBase;
        hp *= (IdleNumber)healthPointsOverallScaling;
        hp *= itemsManager.rarityMultipliers[(int)rarity];

        return hp;
    }

    public IdleNumber HealthRegen(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(healthRegen, healthRegenScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber PhysicalResist(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(physicalResist, physicalResistScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber ColdResist(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(coldResist, coldResistScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber ArcaneResist(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(arcaneResist, arcaneResistScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber FireResist(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(fireResist, fireResistScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber NatureResist(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(natureResist, natureResistScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    /// <summary>
    /// Dodge, block chance and block value scale with level only and take no rarity multiplier.
    /// </summary>
    public IdleNumber Dodge(int level) {
        return DataManager.Stat(dodge, dodgeScaling, level);
    }

    public IdleNumber Armor(int level, ItemsManager.Rarity rarity) {
        return DataManager.Stat(armor, armorScaling, level) * itemsManager.rarityMultipliers[(int)rarity];
    }

    public IdleNumber BlockChancePercentage(int level) {
        return DataManager.Stat(blockChancePercentage, blockChanceScaling, level);
    }

    public IdleNumber BlockValue(int level) {
        return DataManager.Stat(blockValue, blockValueScaling, level);
    }
    #endregion Generic Stats

    #region Full Stats
    #region Primary Stats
    /// <summary>
    /// The Hero, Item and Full families each split a stat into the template's value at the
    /// character's level and rarity, the value from the character's items, and their sum.
    /// </summary>
    public IdleNumber HeroStrength(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        return Strength((int)character.level, character.rarity);
    }
    public IdleNumber ItemStrength(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        // The item part is asked for by the lowercase stat name, matching the names PrimaryStat
        // switches on.
        return character.PrimaryStatItems("strength", statusEffects);
    }
    public IdleNumber FullStrength(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseStrength = HeroStrength(character, statusEffects);
        var bonusStrength = ItemStrength(character, statusEffects);
        return baseStrength + bonusStrength;
    }

    public IdleNumber HeroAgility(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        return Agility((int)character.level, character.rarity);
    }

    public IdleNumber ItemAgility(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        return character.PrimaryStatItems("agility", statusEffects);
    }

    public IdleNumber FullAgility(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseAgility = HeroAgility(character, statusEffects);
        var bonusAgility = ItemAgility(character, statusEffects);
        return baseAgility + bonusAgility;
    }

    public IdleNumber HeroIntelligence(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        return Intelligence((int)character.level, character.rarity);
    }

    public IdleNumber ItemIntelligence(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        return character.PrimaryStatItems("intelligence", statusEffects);
    }

    public IdleNumber FullIntelligence(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseInt = HeroIntelligence(character, statusEffects);
        var bonusInt = ItemIntelligence(character, statusEffects);
        return baseInt + bonusInt;
    }

    public IdleNumber WeaponSpeed(BattleCharacter character) {
        IdleNumber result = character.WeaponSpeed();
        return result;
    }

    public IdleNumber ItemSpeed(BattleCharacter character) {
        IdleNumber itemSpeed = character.ItemSpeed();
        return itemSpeed;
    }

    /// <summary>
    /// Returns the character's TotalItemSpeed directly rather than summing WeaponSpeed and
    /// ItemSpeed here.
    /// </summary>
    public IdleNumber FullSpeed(BattleCharacter character) {
        IdleNumber result = character.TotalItemSpeed();
        return result;
    }

    /// <summary>
    /// Always 0, so FullAllDamage equals the item "Damage Multi" value alone.
    /// </summary>
    public IdleNumber HeroAllDamage(BattleCharacter character) {
        var heroDamage = (IdleNumber)0;
        return heroDamage;
    }
    public IdleNumber ItemAllDamage(BattleCharacter character) {
        var itemDamage = character.StatItems("Damage Multi", null, true, true);
        return itemDamage;
    }
    public IdleNumber FullAllDamage(BattleCharacter character) {
        var heroDamage = HeroAllDamage(character);
        var itemDamage = ItemAllDamage(character);
        return heroDamage + itemDamage;
    }
    #endregion Primary Stats

    #region Dodge Stats
    public IdleNumber ItemDodgeValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemDodge = character.ItemDodgeValue(statusEffects);
        return itemDodge;
    }
    /// <summary>
    /// Only the template part passes through AffectedStat here, under the key "dodge"; the status
    /// effects are also handed to the character's ItemDodgeValue.
    /// </summary>
    public IdleNumber HeroDodgeValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var dodgeValue = Dodge((int)character.level);
        dodgeValue = AffectedStat(dodgeValue, "dodge", statusEffects);
        return dodgeValue;
    }
    public IdleNumber FullDodgeValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemDodge = ItemDodgeValue(character, statusEffects);
        var heroDodge = HeroDodgeValue(character, statusEffects);
        var totalValue = heroDodge + itemDodge;

        return totalValue;
    }
    /// <summary>
    /// The ratio dodge / (dodge + attacker level * C_Dodge) is in 0 to 1 and is multiplied by 100
    /// to match DiceRoll's 0 to 100 range; for positive dodge and a positive second term it stays
    /// below 100, so a dodge never becomes certain.
    /// </summary>
    public IdleNumber DodgePercentage(IdleNumber dodgeValue, BattleCharacter attacker) {
        IdleNumber cap = 100;  // Can't dodge a hit 100%
        var dodgeChance = (dodgeValue / (dodgeValue + (int)attacker.level * DataManager.IntConstants["C_Dodge"])) * cap;

        return dodgeChance;
    }
    #endregion Dodge Stats

    #region Armor Stats
    /// <summary>
    /// Status effects adjust the template armor under the key "armor" before item armor is added.
    /// </summary>
    public IdleNumber HeroArmor(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var armorValue = Armor((int)character.level, character.rarity);
        var newArmorValue = AffectedStat(armorValue, "armor", statusEffects);
        return newArmorValue;
    }
    public IdleNumber ItemArmor(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemArmor = character.ItemArmorValue(statusEffects);

        return itemArmor;
    }
    public IdleNumber FullArmor(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalArmor = HeroArmor(character, statusEffects) + ItemArmor(character, statusEffects);

        return totalArmor;
    }
    /// <summary>
    /// The attacker's level is cast to int before use, so any fraction in a BattleCharacter's level
    /// is dropped.
    /// </summary>
    public IdleNumber ArmorReduction(IdleNumber armorValue, BattleCharacter attacker) {
        var armorReduction = armorValue / (armorValue + (int)attacker.level * DataManager.IntConstants["C_Armor"]);

        return armorReduction;
    }
    #endregion Armor Stats

    #region Resist Stats
    /// <summary>
    /// Goes through ElementResistance, so status effects keyed by the lowercased element already
    /// apply to the template part.
    /// </summary>
    public IdleNumber HeroDamageResist(BattleCharacter character, string damageType, List<StatusEffectPhase> statusEffects) {
        var newResistValue = ElementResistance(damageType, statusEffects, (int)character.level, character.rarity);
        return newResistValue;
    }
    /// <summary>
    /// FullDamageResist, used by the defence path, takes item resist from ItemResistance, while
    /// FullResist below reads it through StatItems with "&lt;type&gt; resist".
    /// </summary>
    public IdleNumber ItemDamageResist(BattleCharacter character, string damageType, List<StatusEffectPhase> statusEffects) {
        var itemResist = character.ItemResistance(damageType, statusEffects);
        
        return itemResist;
    }
    public IdleNumber FullDamageResist(BattleCharacter character, string damageType, List<StatusEffectPhase> statusEffects) {
        var totalResist = HeroDamageResist(character, damageType, statusEffects) + ItemDamageResist(character, damageType, statusEffects);

        return totalResist;
    }
    /// <summary>
    /// Same curve as ArmorReduction but with C_Resist; a resist of 0 gives a fraction of 0 whenever
    /// the attacker term is non-zero.
    /// </summary>
    public IdleNumber DamageResistReduction(IdleNumber resistValue, BattleCharacter attacker) {
        var resistReduction = resistValue / (resistValue + (int)attacker.level * DataManager.IntConstants["C_Resist"]);

        return resistReduction;
    }
    #endregion Resist Stats

    #region Block Stats
    /// <summary>
    /// Status effects change block chance under the key "block chance", a percentage compared to
    /// the 0 to 100 roll in ReduceDamageWithBlock.
    /// </summary>
    public IdleNumber HeroBlockChance(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var blockChance = BlockChancePercentage((int)character.level);
        var newBlockChance = AffectedStat(blockChance, "block chance", statusEffects);
        return newBlockChance;
    }
    public IdleNumber ItemBlockChance(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemBlockChance = character.ItemBlockChance(statusEffects);

        return itemBlockChance;
    }
    public IdleNumber FullBlockChance(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalBlockChance = HeroBlockChance(character, statusEffects) + ItemBlockChance(character, statusEffects);

        return totalBlockChance;
    }
    /// <summary>
    /// Unlike block chance, the template block value is returned without passing through
    /// AffectedStat.
    /// </summary>
    public IdleNumber HeroBlockValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var blockValue = BlockValue((int)character.level);
        return blockValue;
    }
    public IdleNumber ItemBlockValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemBlockValue = character.ItemBlockValue(statusEffects);

        return itemBlockValue;
    }
    public IdleNumber FullBlockValue(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalBlockValue = HeroBlockValue(character, statusEffects) + ItemBlockValue(character, statusEffects);

        return totalBlockValue;
    }
    #endregion Block Stats

    #region Generic Stats
    /// <summary>
    /// Status effects change the template regen under the key "health regen" before item regen is
    /// added.
    /// </summary>
    public IdleNumber HeroHealthRegen(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseHealthRegen = HealthRegen((int)character.level, character.rarity);
        var newHealthRegen = AffectedStat(baseHealthRegen, "health regen", statusEffects);
        return newHealthRegen;
    }
    public IdleNumber ItemHealthRegen(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemHealthRegen = character.ItemHealthRegenValue(statusEffects);
        
        return itemHealthRegen;
    }
    public IdleNumber FullHealthRegen(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalHealthRegen = HeroHealthRegen(character, statusEffects) + ItemHealthRegen(character, statusEffects);

        return totalHealthRegen;
    }
    /// <summary>
    /// Status effects see the template health after base health, overall scaling and rarity have
    /// all been applied, under the key "health points".
    /// </summary>
    public IdleNumber HeroHealthPoints(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseHealthPoints = HealthPoints((int)character.level, character.rarity);
        var newHealthPoints = AffectedStat(baseHealthPoints, "health points", statusEffects);
        return newHealthPoints;
    }
    public IdleNumber ItemHealthPoints(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemHealthPoints = character.ItemHealthPointsValue(statusEffects);

        return itemHealthPoints;
    }
    public IdleNumber FullHealthPoints(BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalHealthPoints = HeroHealthPoints(character, statusEffects) + ItemHealthPoints(character, statusEffects);

        return totalHealthPoints;
    }
    /// <summary>
    /// Gives the same result as HeroDamageResist with the arguments in a different order.
    /// </summary>
    public IdleNumber HeroResist(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var heroResist = ElementResistance(damageType, statusEffects, (int)character.level, character.rarity);
        return heroResist;
    }
    public IdleNumber ItemResist(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemResist = character.StatItems(damageType + " resist", statusEffects, true, false);
        return itemResist;
    }
    public IdleNumber FullResist(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalResist = HeroResist(damageType, character, statusEffects) + ItemResist(damageType, character, statusEffects);
        return totalResist;
    }
    /// <summary>
    /// Always 0, so FullDamageMulti equals the item value for "&lt;type&gt; damage multi".
    /// </summary>
    public IdleNumber HeroDamageMulti(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var baseDamageMulti = (IdleNumber)0;
        return baseDamageMulti;
    }
    public IdleNumber ItemDamageMulti(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var itemMulti = character.StatItems(damageType + " damage multi", statusEffects, true, false);
        return itemMulti;
    }
    public IdleNumber FullDamageMulti(string damageType, BattleCharacter character, List<StatusEffectPhase> statusEffects) {
        var totalMulti = HeroDamageMulti(damageType, character, statusEffects) + ItemDamageMulti(damageType, character, statusEffects);
        return totalMulti;
    }
    #endregion Generic Stats
    #endregion Full Stats

    /// <summary>
    /// An index at or past the end returns -1 as a "no entry" value; a negative index is not caught
    /// and makes the List indexer throw.
    /// </summary>
    public float GetAttackTime(int index) {
        if(attackTimes.Count <= index) {
            return -1f;
        }
        return attackTimes[index];
    }

    public float GetEffectTime(int index) {
        if (effectTimes.Count <= index) {
            return -1f;
        }
        return effectTimes[index];
    }

    /// <summary>
    /// Builds the name "Portrait_" + baseId, then "_Evo" + level for levels above 0, then "_desat"
    /// for greyscale; baseId X at level 2 in greyscale gives "Portrait_X_Evo2_desat". The
    /// heroesManager cache is checked first, then AssetsManager. A miss at a level no higher than
    /// playerData.maximumEvolutionModelLevel retries one level lower until level 0, where null is
    /// returned.
    /// </summary>
    public Sprite LoadPortrait(string baseId, int evolutionLevel, bool greyscale, PlayerData playerData) {
        var portraitName = "Portrait_" + baseId;
        if (evolutionLevel > 0) {
            portraitName += "_Evo" + evolutionLevel;
        }
        if (greyscale) {
            portraitName += "_desat";
        }

        var portrait = heroesManager.GetHeroPortrait(portraitName, greyscale);
        if (portrait != null) {
            return portrait;
        }

        portrait = AssetsManager.GetSprite(portraitName);
        // When the sprite is missing and the level is above maximumEvolutionModelLevel this branch
        // is skipped, so no lower level is tried and null is returned.
        if (portrait == null && evolutionLevel <= playerData.maximumEvolutionModelLevel) {
            if (evolutionLevel == 0) {
                return null;
            }
            var nextEvo = evolutionLevel -1;
            // The recursive call caches what it finds under the lower level's name only, so a
            // later request at this level repeats the lookup before falling back again.
            return LoadPortrait(baseId, nextEvo, greyscale, playerData);
        }
        heroesManager.SetHeroPortrait(portraitName, portrait, greyscale);

        return portrait;
    }

    /// <summary>
    /// Same lookup and fallback as LoadPortrait without the portrait prefix or greyscale suffix:
    /// baseId X at level 2 gives "X_Evo2". Resources.Load, which returns null for a missing asset,
    /// is tried before AssetsManager.
    /// </summary>
    public GameObject LoadBattlePrefab(string baseId, int evolutionLevel, PlayerData playerData) {
        var prefabName = baseId;
        if (evolutionLevel > 0) {
            prefabName += "_Evo" + evolutionLevel;
        }

        var prefab = heroesManager.GetCharacterPrefab(prefabName);
        if (prefab != null) {
            return prefab;
        }

        prefab = Resources.Load<GameObject>(prefabName);
        if (prefab == null) {
            prefab = AssetsManager.GetPrefab(prefabName);
        }
        // Falls back one evolution level only while the level is within
        // maximumEvolutionModelLevel; at level 0 a missing prefab returns null without being
        // cached.
        if (prefab == null && evolutionLevel <= playerData.maximumEvolutionModelLevel) {
            if (evolutionLevel == 0) {
                return null;
            }
            var nextEvo = evolutionLevel - 1;
            return LoadBattlePrefab(baseId, nextEvo, playerData);
        }
        heroesManager.SetCharacterPrefab(prefabName, prefab);

        return prefab;
    }
}
