/*
 * Runs one phase of a status effect on a battle character. Begin turns the trigger and effect
 * strings into enum types, arms the timers and the hit countdown, and may act at once. Phases with
 * an empty trigger act on each tick driven by DoUpdate. Other phases wait for hits routed through
 * AffectIncomingDamage or AffectOutgoingDamage, while skill speed and stat changes are applied
 * when the battle asks for them. Amounts come from the values strings, resolved through
 * SkillsManager against the owner's skill and attacker, and End tells the owning StatusEffect
 * whether its next phase should run.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class StatusEffectPhase : MonoBehaviour
{
    /// <summary>
    /// StatusEffect this phase belongs to; its battleSkill, attacker and phase list are read
    /// throughout, and End reports back to it.
    /// </summary>
    public StatusEffect owner;
    /// <summary>
    /// Condition string: empty means act on ticks; otherwise a keyword such as "block", "dodge",
    /// "dmg" or "dmg_&lt;type&gt;", an "atk" prefix, or "hp_trigger;&lt;threshold&gt;" for instant
    /// phases.
    /// </summary>
    public string trigger = string.Empty;
    /// <summary>
    /// Effect keyword; GetEffectType overwrites it with its resolved, lower-cased form.
    /// </summary>
    public string effect = string.Empty;
    /// <summary>
    /// Parameter strings whose meaning depends on the effect type: amounts that are summed,
    /// per-value multipliers, or for stat changes a list of stat names followed by a type and an
    /// amount.
    /// </summary>
    public List<string> values = new List<string>();
    public Battle battle;
    public StatusEffect.EffectPhase phase;
    /// <summary>
    /// Character carrying the phase; it receives the damage, healing and removal call.
    /// </summary>
    public BattleCharacter target;
    /// <summary>
    /// Source credited for damage and healing dealt to target; AffectIncomingDamage overwrites it
    /// with the attacker.
    /// </summary>
    public BattleCharacter other;
    public StatusEffect.EffectTimeType timeType;

    /// <summary>
    /// Derived in Begin from trigger; only Active phases act inside TriggerEffectOnTick.
    /// </summary>
    public EffectTriggerType triggerType;

    public StatusEffect.EffectType effectType;
    /// <summary>
    /// Configured activation limit, copied into countdown by Begin; at zero Tick never ends the
    /// phase by count.
    /// </summary>
    public int counter;
    /// <summary>
    /// Configured duration and tick interval, copied into timer and tickTimer by Begin depending on
    /// timeType.
    /// </summary>
    public float time;
    public float tickTime;
    /// <summary>
    /// Remaining seconds; a positive value is counted down in DoUpdate and the phase ends when it
    /// reaches zero.
    /// </summary>
    public float timer;
    public float tickTimer;

    public int countdown;

    /// <summary>
    /// Passed to the owner by End; ChanceTriggerNextPhase sets it from its roll.
    /// </summary>
    public bool doNextPhase = true;

    /// <summary>
    /// Set by Conclude; once true, DoUpdate and both damage hooks leave everything unchanged.
    /// </summary>
    public bool concluded;

    /// <summary>
    /// Damage being handled by the current hook, so "dmg" or "atk" entries in values can scale with
    /// it.
    /// </summary>
    public IdleNumber incomingDamage = 0.0f;
    public IdleNumber outgoingDamage = 0.0f;
    /// <summary>
    /// Character that took part in the last triggering hit; DoDamageToAttacker does nothing while
    /// it is null.
    /// </summary>
    public BattleCharacter lastAttacker;

    /// <summary>
    /// Remaining absorption for Shield phases, filled in Begin and drained by DoShield.
    /// </summary>
    public IdleNumber shield = 0.0f;

    /// <summary>
    /// Set by Begin and needed by every values resolve and damage call; snapshot also carries the
    /// random seed.
    /// </summary>
    private MissionData mission;
    private Snapshot snapshot;

    /// <summary>
    /// Passive phases wait for the event named by trigger; Active ones act on ticks or instantly.
    /// </summary>
    public enum EffectTriggerType
    {
        Passive,
        Active
    }

    /// <summary>
    /// Must be called before DoUpdate or any hook, because it stores mission and snapshot. The
    /// types are resolved first because the shield and instant branches read effectType and
    /// triggerType.
    /// </summary>
    public void Begin(MissionData newMission, Snapshot newSnapshot)
    {
        mission = newMission;
        snapshot = newSnapshot;

        // Instant phases get no timer; Tick phases arm tickTimer as well as timer.
        if (timeType == StatusEffect.EffectTimeType.Constant || timeType == StatusEffect.EffectTimeType.Tick)
        {
            timer = time;
        }

        if (timeType == StatusEffect.EffectTimeType.Tick)
        {
            tickTimer = tickTime;
        }

        countdown = counter;

        GetTriggerType();
        GetEffectType();

        string valueList = string.Empty;
        foreach (string value in values)
        {
            valueList += value + " ";
        }

        // The owner is asked to advance while this first phase is still running, before the rest
        // of Begin.
        if (ShouldInstantlyDoNextPhase())
        {
            DoNextPhase();
        }

        StatusLog("StatusEffectPhase Begin type: " + owner.data.type
            + " trigger: " + trigger + ", effect: " 
            + effect + ", values " + valueList + ", counter: " + counter);

        // The shield amount is resolved once here and is only reduced afterwards by DoShield.
        if(effectType == StatusEffect.EffectType.Shield)
        {
            GetShield();
        }

        if (timeType == StatusEffect.EffectTimeType.Instant)
        {
            // An hp_trigger has a non-empty trigger and so was made Passive; forcing Active lets
            // Tick apply the effect. If the target's hp is above the threshold, the phase
            // concludes without acting and without calling End.
            if(trigger.Contains("hp_trigger"))
            {
                triggerType = EffectTriggerType.Active;
                if (CheckHPTrigger())
                {
                    Tick();
                }
                else
                {
                    Conclude();
                    return;
                }
            }
            else
            {
                Tick();
            }
        }
        else if (trigger.Length <= 0 && tickTimer <= 0)
        {
            Tick();
        }
    }

    /// <summary>
    /// Resets every field to an empty, zero or null state, including the private mission and
    /// snapshot, so a later Begin starts blank; doNextPhase goes back to true.
    /// </summary>
    public void Clear()
    {
        owner = null;

        battle = null;

        phase = StatusEffect.EffectPhase.Uninitialised;

        target = null;

        other = null;

        timeType = StatusEffect.EffectTimeType.None;

        trigger = string.Empty;

        triggerType = EffectTriggerType.Passive;

        effect = string.Empty;
        effectType = StatusEffect.EffectType.None;

        values.Clear();

        counter = 0;

        time = 0.0f;
        tickTime = 0.0f;

        timer = 0.0f;
        tickTimer = 0.0f;

        countdown = 0;

        doNextPhase = true;

        concluded = false;
        incomingDamage = 0.0f;
        outgoingDamage = 0.0f;

        lastAttacker = null;

        shield = 0.0f;

        mission = null;

        snapshot = null;
    }

    /// <summary>
    /// Concludes first so later updates and hooks do nothing, then hands control to the owner along
    /// with doNextPhase; with no owner the phase detaches itself from the target.
    /// </summary>
    public void End()
    {
        Conclude();

        if (owner != null)
        {
            owner.PhaseConcluded(this, doNextPhase);
        }
        else
        {
            RemoveFromTarget();
        }
    }

    void DoNextPhase()
    {
        owner.DoNextPhase(this);
    }

    /// <summary>
    /// Zeroing both timers stops DoUpdate from counting, and concluded blocks further effects; it
    /// does not notify owner or target, which End does.
    /// </summary>
    public void Conclude()
    {
        concluded = true;
        tickTimer = 0.0f;
        timer = 0.0f;
    }


    /// <summary>
    /// Per-frame driver. The tick is handled before the duration, so a tick due in the frame of
    /// expiry still applies: with tickTime 1, time 3 and one-second steps, ticks fire on the first,
    /// second and third update, and the third also ends the phase. A zero tickTime never arms
    /// tickTimer, so only the duration runs.
    /// </summary>
    public void DoUpdate(float deltaTime)
    {
        if (concluded)
        {
            return;
        }

        if (tickTimer > 0.0f)
        {
            tickTimer -= deltaTime;
            if (tickTimer <= 0.0f)
            {
                // Tick returns false after its countdown has already called End; the concluded
                // check keeps End from running twice.
                if (!Tick())
                {
                    if (!concluded)
                    {
                        End();
                    }
                    return;
                }

                // Restart the interval; any overshoot from this frame is dropped.
                tickTimer = tickTime;
            }
        }

        if (timer > 0.0f)
        {
            timer -= deltaTime;
            if (timer <= 0.0f)
            {
                timer = 0.0f;

                End();

                return;
            }            
        }        
    }

    /// <summary>
    /// Applies one activation and spends one count. With counter 3, the first two ticks return true
    /// and the third calls End through CountdownTriggered and returns false.
    /// </summary>
    private bool Tick()
    {
        if (owner != null && owner.data != null)
        {
            StatusLog("StatusEffectPhase Tick type: " + owner.data.type
                + ", countdown: " + countdown);
        }
        else
        {
            StatusLog("StatusEffectPhase Tick no owner, countdown: " + countdown);
        }



        TriggerEffectOnTick();

        if (countdown > 0)
        {
            countdown--;

            if (countdown <= 0)
            {
                CountdownTriggered();
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Only effects that act by themselves are handled here; multiplier, block, shield, skill speed
    /// and stat change act only when the battle calls the matching hook.
    /// </summary>
    private void TriggerEffectOnTick()
    {
        if (triggerType == EffectTriggerType.Passive)
        {
            return;
        }

        if (effectType == StatusEffect.EffectType.Damage)
        {
            DoDamageToTarget();
        }
        else if (effectType == StatusEffect.EffectType.DamageFraction)
        {
            DoFractionalDamageToTarget();
        }
        else if (effectType == StatusEffect.EffectType.DamageAttacker)
        {
            DoDamageToAttacker();
        }
        else if (effectType == StatusEffect.EffectType.Heal)
        {
            HealTarget();
        }
        else if (effectType == StatusEffect.EffectType.ChanceTrigger)
        {
            ChanceTriggerNextPhase();
        }
    }

    private void GetEffectType()
    {
        // Needs owner and owner.battleSkill set. An unknown keyword leaves effectType as it was.
        effect = SkillsManager.ResolveParameters(effect, owner.battleSkill.effectValues).ToLower();

        if(effect == "dmg_multi")
        {
            effectType = StatusEffect.EffectType.DamageMultiplier;
        }
        else if(effect == "block")
        {
            effectType = StatusEffect.EffectType.Block;
        }
        else if(effect == "skill_speed")
        {
            effectType = StatusEffect.EffectType.SkillSpeed;
        }
        else if(effect == "dmg")
        {
            effectType = StatusEffect.EffectType.Damage;
        }
        else if(effect == "dmg_fraction")
        {
            effectType = StatusEffect.EffectType.DamageFraction;
        }
        else if(effect == "dmg_attacker")
        {
            effectType = StatusEffect.EffectType.DamageAttacker;
        }
        else if (effect == "heal")
        {
            effectType = StatusEffect.EffectType.Heal;
        }
        else if (effect == "stat")
        {
            effectType = StatusEffect.EffectType.StatChange;
        }
        else if (effect == "chance_trigger")
        {
            effectType = StatusEffect.EffectType.ChanceTrigger;
        }
        else if(effect == "shield")
        {
            effectType = StatusEffect.EffectType.Shield;
        }
    }

    private void GetTriggerType()
    {
        if (trigger.Length <= 0)
        {
            triggerType = EffectTriggerType.Active;
        }
        else
        {
            triggerType = EffectTriggerType.Passive;
        }
    }

    /// <summary>
    /// Hook for damage arriving at the target; returns the possibly changed damage. The parameter
    /// named effect is the phase that caused the hit and hides the string field of the same name.
    /// The trigger is lower-cased in place, so later comparisons see the same text.
    /// </summary>
    public IdleNumber AffectIncomingDamage(BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, SkillTemplate skill,
        StatusEffectPhase effect, IdleNumber damage, bool dodged, bool blocked, bool fromDamageEffect)
    {
        if (concluded)
        {
            return damage;
        }

        incomingDamage = damage;

        int oldCountdown = countdown;

        trigger = trigger.ToLower();
        string dmgPrefix = "dmg_";
        // A "dmg_<type>" trigger must match the skill's damage type ignoring case: "dmg_fire"
        // passes a Fire skill and returns early for Ice. With "dmg_heal", positive damage is also
        // rejected.
        if (trigger.IndexOf(dmgPrefix) >= 0)
        {
            string dmgType = trigger.ToLower().Substring(dmgPrefix.Length);
            if (dmgType != ((string)skill.damageType).ToLower() || (dmgType == "heal" && damage > 0) )
            {
                StatusLog("StatusEffectPhase waiting to affect damage, but incoming type " + skill.damageType + " doesn't match expected type " + dmgType);
                return damage;
            }
        }

        // Block and dodge triggers go on only on that outcome; any other trigger must contain
        // "dmg".
        if (trigger == "block")
        {
            if (blocked)
            {
                StatusLog("StatusEffectPhase block triggered!");
                TriggerEffectOnTick();
            }
            else
            {
                StatusLog("StatusEffectPhase waiting for a block, this wasn't blocked");
                return damage;
            }
        }
        else if (trigger == "dodge")
        {
            if (dodged)
            {
                StatusLog("StatusEffectPhase dodge block triggered!");
                TriggerEffectOnTick();
            }
            else
            {
                StatusLog("StatusEffectPhase waiting for a dodge, this wasn't dodge");
                return damage;
            }
        }
        else if (!trigger.Contains("dmg"))
        {
            return damage;
        }

        other = attacker;

        lastAttacker = attacker;

        if (effectType == StatusEffect.EffectType.DamageMultiplier)
        {
            damage = MultiplyDamageIfShould(skill, damage);
        }
        else if (effectType == StatusEffect.EffectType.Block)
        {
            damage = Block(damage);
        }
        else if (!fromDamageEffect && effectType == StatusEffect.EffectType.Damage)
        {
            DoDamageToTarget();
        }
        else if (!fromDamageEffect && effectType == StatusEffect.EffectType.DamageFraction)
        {
            DoFractionalDamageToTarget();
        }
        else if (effectType == StatusEffect.EffectType.DamageAttacker && (effect == null || effect.effectType != StatusEffect.EffectType.DamageAttacker))
        {
            DoDamageToAttacker();
        }
        else if (effectType == StatusEffect.EffectType.Heal)
        {
            HealTarget();
        }
        else if (effectType == StatusEffect.EffectType.ChanceTrigger)
        {
            ChanceTriggerNextPhase();
        }
        else if (effectType == StatusEffect.EffectType.Shield)
        {
            damage = DoShield(damage);
        }

        // Multiplier and block spend a count inside their helpers; this ends the phase when that
        // spend used the last one. With counter 2, the second matching block ends it, while a
        // phase that started at zero goes negative and never ends this way.
        if (oldCountdown > 0 && countdown <= 0)
        {
            CountdownTriggered();
        }

        // Cleared so later ticks do not scale "dmg" values by a hit that is over.
        incomingDamage = 0.0f;

        return damage;
    }

    /// <summary>
    /// Hook for damage dealt by a character; it acts only when trigger starts with "atk" and the
    /// attacker carries this phase. outgoingDamage stays set after the call.
    /// </summary>
    public IdleNumber AffectOutgoingDamage(BattleCharacter defender, BattleCharacter attacker, CharacterData attackerData, SkillTemplate skill, IdleNumber damage)
    {
        if (concluded)
        {
            return damage;
        }

        outgoingDamage = damage;

        if (trigger.IndexOf("atk") == 0 && attacker.StatusEffectPhaseBelongs(this))
        {
            lastAttacker = attacker;

            if (effectType == StatusEffect.EffectType.DamageMultiplier)
            {
                damage = MultiplyDamageIfShould(skill, damage);
            }
            else if (effectType == StatusEffect.EffectType.Damage)
            {
                DoDamageToTarget();
            }
            else if (effectType == StatusEffect.EffectType.DamageFraction)
            {
                DoFractionalDamageToTarget();
            }
            else if (effectType == StatusEffect.EffectType.DamageAttacker)
            {
                DoDamageToAttacker();
            }
            else if (effectType == StatusEffect.EffectType.Heal)
            {
                HealTarget();
            }
            else if (effectType == StatusEffect.EffectType.ChanceTrigger)
            {
                ChanceTriggerNextPhase();
            }

            return damage;
        }
        else
        {
            return damage;
        }
    }

    /// <summary>
    /// Matches "dmg" for positive base damage, "dmg_heal" for negative base damage, and otherwise
    /// "dmg_" plus the lower-cased damage type. Each value is a percentage that compounds: values
    /// 50 and 20 turn 100 damage into 150 and then 180. A match spends one count even when owner
    /// data is missing.
    /// </summary>
    private IdleNumber MultiplyDamageIfShould(SkillTemplate skill, IdleNumber damage)
    {
        bool match = false;

        if (skill.baseDamage > 0 && trigger == "dmg")
        {
            match = true;
        }

        else if (skill.baseDamage < 0 && trigger.ToLower() == "dmg_heal")
        {
            match = true;
        }

        else
        {
            string dmgTypeTrigger = "dmg_" + ((string)skill.damageType).ToLower();
            if (dmgTypeTrigger == trigger.ToLower())
            {
                match = true;
            }
        }

        if (match)
        {
            IdleNumber oldDamage = damage;

            if (owner != null && owner.battleSkill != null && owner.attacker != null)
            {
                foreach (string value in values)
                {
                    IdleNumber changeValueF = 1.0f;
                    if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill, 
                            owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                    {
                        StatusLog("StatusEffectPhase MultiplyDamage got change value: " + changeValueF);
                        damage *= (1 + changeValueF / 100.0f);
                    }
                }
            }
            
            StatusLog("StatusEffectPhase MultiplyDamage, initial damage :" + oldDamage + " multiplied: " + damage);

            countdown--;
        }

        return damage;
    }

    /// <summary>
    /// Each value v scales damage by 1 - 100/v: v 200 halves 100 damage to 50, v 400 leaves 75, and
    /// v 100 blocks it all. It always spends one count.
    /// </summary>
    private IdleNumber Block(IdleNumber damage)
    {
        IdleNumber oldDamage = damage;

        if (owner != null && owner.battleSkill != null && owner.attacker != null)
        {
            foreach (string value in values)
            {
                    IdleNumber changeValueF = 1.0f;
                if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
                        owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                {
                    StatusLog("StatusEffectPhase Block got change value: " + changeValueF);
                    damage *= (1 - (100 / changeValueF));
                }
            }
        }

        StatusLog("StatusEffectPhase Block, initial damage :" + oldDamage + " blocked: " + damage);

        countdown--;

        return damage;
    }

    /// <summary>
    /// Sums values as a percent chance, then rolls from 0 to 100; a roll at or below the chance
    /// keeps doNextPhase true. Chance 30 with roll 42.7 fails, so End later tells the owner not to
    /// continue. A positive snapshot seed makes the roll repeatable and is advanced so the next
    /// roll differs.
    /// </summary>
    private void ChanceTriggerNextPhase()
    {
        IdleNumber chance = 0;
        if (owner != null && owner.battleSkill != null && owner.attacker != null)
        {
            foreach (string value in values)
            {
                    IdleNumber changeValueF = 1.0f;
                if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
                        owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                {
                    chance += changeValueF;
                }
            }
        }

        if (snapshot.seed > 0)
        {
            RandomHelper.SetSeed(snapshot.seed);
            snapshot.seed++;
        }
        float roll = RandomHelper.Range(0.0f, 100.0f);
        if (roll <= chance)
        {
            doNextPhase = true;
            StatusLog("StatusEffectPhase ChanceTriggerNextPhase, chance: " + chance + " roll: " + roll + " success!");
        }
        else
        {
            doNextPhase = false;
            StatusLog("StatusEffectPhase ChanceTriggerNextPhase, chance: " + chance + " roll: " + roll + " failed!");
        }
    }

    private void CountdownTriggered()
    {
        StatusLog("StatusEffectPhase trigger counter ran down, ending");

        End();
    }

    /// <summary>
    /// Only a first phase with no count limit, not yet concluded and in an effect with more than
    /// one phase asks for the next phase straight away.
    /// </summary>
    private bool ShouldInstantlyDoNextPhase()
    {
        if (concluded)
        {
            return false;
        }

        if(counter > 0)
        {
            return false;
        }

        if (owner.phases.Count <= 1)
        {
            return false;
        }

        if(owner.phases.IndexOf(this) != 0)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Scales the skill timer step by each value: value 1.5 turns a 0.02 step into 0.03. Other
    /// effect types pass the step through.
    /// </summary>
    public float AffectSkillUpdateTime(float deltaTime, int skillLevel)
    {
        if (effectType != StatusEffect.EffectType.SkillSpeed)
        {
            return deltaTime;
        }

        float oldDeltaTime = deltaTime;

        if (owner != null && owner.attacker != null && owner.battleSkill != null)
        {
            foreach (string value in values)
            {
                    IdleNumber changeValueD = 1.0f;
                if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
                        owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueD))
                {
                    StatusLog("StatusEffectPhase SkillSpeed, multiplier: " + changeValueD);
                        deltaTime = (float)(deltaTime * changeValueD);
                    }
            }
        }

        StatusLog("StatusEffectPhase SkillSpeed, initial update time :" + oldDeltaTime + " affected: " + deltaTime);

        return deltaTime;
    }

    /// <summary>
    /// Counter attacks go through the skill hit path with other as attacker and the owner's
    /// battleSkill; otherwise the hit is a status effect hit using owner.skill. Both need other to
    /// be set.
    /// </summary>
    private void DoDamageToTarget()
    {
        IdleNumber damage = ResolveEffectValuesForDamageOrHealing();

        StatusLog("StatusEffectPhase DoDamageToTarget, initial damage: " + damage);

        if (IsCounterAttack())
        {
            StatusLog("StatusEffectPhase DoDamageToTarget, is counter attack, attacking directly");
            target.TakeHitFromSkillWithDamage(mission, other, other.data, owner.battleSkill, this, battle, damage, false, false, false, ref snapshot);
        }
        else
        {
            StatusLog("StatusEffectPhase DoDamageToTarget, is not counter attack, attacking as status effect");
            target.TakeHitFromStatusEffect(mission, other, other.data, owner.skill, this, damage, battle, ref snapshot);
        }
    }

    /// <summary>
    /// The fraction multiplies target.hitpoints, which CheckHPTrigger treats as current hp: 0.1 on
    /// 500 hitpoints deals 50.
    /// </summary>
    private void DoFractionalDamageToTarget()
    {
        IdleNumber fraction = ResolveEffectValuesForDamageOrHealing();
        IdleNumber maxHP = target.hitpoints;

        IdleNumber damage = maxHP * fraction;

        target.TakeHitFromStatusEffect(mission, other, other.data, owner.skill, this, damage, battle, ref snapshot);
    }

    /// <summary>
    /// Damage goes back to whoever last triggered the phase, with target credited as source; a zero
    /// amount is not sent.
    /// </summary>
    private void DoDamageToAttacker()
    {
        if (lastAttacker == null)
        {
            return;
        }

        IdleNumber damage = ResolveEffectValuesForDamageOrHealing();

        if (damage != 0f)
        {
            lastAttacker.TakeHitFromSkillWithDamage(mission, target, target.data, owner.battleSkill, this, battle, damage, false, false, false, ref snapshot);
        }
    }

    /// <summary>
    /// Healing is sent as a negative amount: a resolved 40 becomes -40, and a value that is already
    /// negative is kept.
    /// </summary>
    private void HealTarget()
    {
        IdleNumber healing = ResolveEffectValuesForDamageOrHealing();
        if(healing > 0.0f)
        {
            healing = -healing;
        }

        StatusLog("StatusEffectPhase DoDamageToTarget, initial damage: " + healing);

        target.HealFromStatusEffect(other, other.data, owner.battleSkill, battle, healing, ref snapshot);
    }

    /// <summary>
    /// Sums all non-empty values; a missing owner, attacker or skill gives zero. Entries with "dmg"
    /// while damage is incoming, or "atk" while damage is outgoing, have the keyword replaced by
    /// 1.0, and the resolved number multiplies that damage: a value resolving to 0.5 with 80
    /// incoming adds 40. Other entries are resolved, then parsed raw if resolving gives no number.
    /// </summary>
    private IdleNumber ResolveEffectValuesForDamageOrHealing()
    {
        IdleNumber damage = 0.0f;

        if (owner == null || owner.attacker == null || owner.battleSkill == null)
        {
            return damage;
        }

        foreach (string value in values)
        {
            string adjustedValue = value;

            if(adjustedValue == string.Empty)
            {
                continue;
            }

                IdleNumber changeValueF = 0.0f;
                if (adjustedValue.Contains("dmg") && incomingDamage > 0.0f)
                {
                    adjustedValue = adjustedValue.Replace("dmg", "1.0");
                    IdleNumber dmgChange = 0.0f;
                changeValueF = 0.0f;
                if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(adjustedValue, mission, owner.battleSkill,
                        owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                        {
                            dmgChange = changeValueF * incomingDamage;
                        }

                        if (dmgChange != 0.0f)
                        {
                            damage += (IdleNumber)dmgChange;
                        }
                    }
                else if (adjustedValue.Contains("atk") && outgoingDamage > 0.0f)
                {
                    adjustedValue = adjustedValue.Replace("atk", "1.0");
                    IdleNumber dmgChange = 0.0f;
                    changeValueF = 0.0f;
                if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(adjustedValue, mission, owner.battleSkill,
                    owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                    {
                        dmgChange = changeValueF * outgoingDamage;
                    }

                    if (dmgChange != 0.0f)
                    {
                        damage += (IdleNumber)dmgChange;
                    }
                }
                else if (IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(adjustedValue, mission, owner.battleSkill,
                    owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValueF))
                {
                    damage += (IdleNumber)changeValueF;
                }
                else if (IdleNumber.TryParse(adjustedValue, out changeValueF))
                {
                    damage += (IdleNumber)changeValueF;
                }
        }

        return damage;
    }

    /// <summary>
    /// Values are laid out as stat names, then a type, then an amount, so at least three are
    /// needed. Names are lower-cased before matching, so statType must be lower case. Only the
    /// "percent" type applies, and the amount is the new share: "atk","def","percent","120" turns
    /// def 50 into 60, meaning 120 percent rather than plus 120.
    /// </summary>
    public IdleNumber AffectStat(string statType, IdleNumber statAmount)
    {
        if (effectType != StatusEffect.EffectType.StatChange)
        {
            return statAmount;
        }

        if (values.Count < 3)
        {
            return statAmount;
        }

        if (owner == null || owner.attacker == null || owner.battleSkill == null)
        {
            return statAmount;
        }

        bool match = false;
        string value = string.Empty;
        for (int i=0; i < values.Count -2; i++)
        {
            value = values[i];
            string resolvedStat = SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
              owner.attacker.SkillLevel(owner.battleSkill), owner.attacker).ToLower();
            if (resolvedStat == statType)
            {
                match = true;
                break;
            }
        }

        if (!match)
        {
            return statAmount;
        }

        IdleNumber changeValue = 0.0f;
        value = values[values.Count - 1];
        if (!IdleNumber.TryParse(SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
            owner.attacker.SkillLevel(owner.battleSkill), owner.attacker), out changeValue))
        {
            return statAmount;
        }

        value = values[values.Count - 2];
        string type = SkillsManager.ResolveDetailedParameters(value, mission, owner.battleSkill,
            owner.attacker.SkillLevel(owner.battleSkill), owner.attacker);
        if (type.ToLower() != "percent")
        {
            return statAmount;
        }

        IdleNumber oldAmount = statAmount;

        statAmount *= (changeValue / 100.0f);

        StatusLog("StatusEffectPhase AffectStat " + statType + " change amount " + type + ": " +
            changeValue + " stat was: " + oldAmount + " now: " + statAmount);

        return statAmount;
    }

    private bool IsCounterAttack()
    {
        return owner.PhaseIsCounterAttack(this);
    }

    /// <summary>
    /// Writes only when the status log switch is on.
    /// </summary>
    void StatusLog(string statusLog)
    {
        if (DataManager.ShowStatusLog)
        {
            OurLog.Log(statusLog);
        }
    }

    /// <summary>
    /// Detaches from the target once; target is nulled, so repeat calls only log.
    /// </summary>
    public void RemoveFromTarget()
    {
        if (target == null)
        {
            if (owner == null)
            {
                StatusLog("RemoveFromTarget owner is null " + phase + " no target");
            }
            else
            {
                StatusLog("RemoveFromTarget " + owner.name + " " + phase + " no target");
            }
            
            return;
        }

        if (owner == null)
        {
            StatusLog("RemoveFromTarget owner is null " + phase + " removing from target " + target.name);
        }
        else
        {
            StatusLog("RemoveFromTarget " + owner.name + " " + phase + " removing from target " + target.name);
        }

        target.RemoveStatusEffectPhase(this);

        target = null;
    }

    /// <summary>
    /// Expects "hp_trigger;&lt;threshold&gt;", with the threshold read in invariant culture as a
    /// fraction of max hitpoints: "hp_trigger;0.3" passes at 250 of 1000 (0.25). A missing or
    /// unreadable threshold returns false.
    /// </summary>
    private bool CheckHPTrigger()
    {
        if(!trigger.Contains("hp_trigger"))
        {
            return false;
        }

        string[] split = trigger.Split(';');

        if(split.Length <= 1)
        {
            return false;
        }

        float triggerHPPercentage = 0.0f;
        if (float.TryParse(split[1], NumberStyles.Float, CultureInfo.InvariantCulture, out triggerHPPercentage))
        {
            float currentHPPercentage = (float)(IdleNumber)(target.hitpoints / target.maxHitpoints);
            if (currentHPPercentage <= triggerHPPercentage)
            {
                return true;
            }
        }

        return false;
    }

    private void GetShield()
    {
        shield = ResolveEffectValuesForDamageOrHealing();
    }

    /// <summary>
    /// Absorbs up to the remaining shield: shield 30 against 50 damage lets 20 through and empties
    /// it, while shield 80 against 50 returns zero and keeps 30. An emptied shield passes later
    /// damage in full and does not end the phase.
    /// </summary>
    private IdleNumber DoShield(IdleNumber damage)
    {
        if(shield < damage)
        {
            IdleNumber remaining = damage - shield;
            shield = 0.0f;
            return remaining;
        }

        shield -= damage;
        return 0.0f;
    }

}
