/*
 * Drives one combatant in a battle: it holds the character's level, skills, equipment, potions,
 * status effects and hit points, and turns incoming hits and heals into hit point changes,
 * animations, floating numbers and health bar updates. A battle calls Init, then feeds time
 * through DoUpdate and UpdateSkill. Damage flows from TakeHitFromSkill or TakeHitFromStatusEffect
 * through the defender's data, its status effect phases, Hit and RemoveHitPoints to SetHitPoints,
 * which clamps the value and updates the bars. When the simulation flag is set, animation, audio,
 * floating numbers, hit particles and movement are skipped so the same combat rules run without
 * visuals. Despawn resets the instance and disables it so it can be initialised again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;

public class BattleCharacter : MonoBehaviour
{
    public ItemsManager.Rarity rarity;
	public CharacterData data;
    /// <summary>
    /// Current hit points; SetHitPoints keeps this within 0 to maxHitpoints, and IsDead and
    /// ShouldDie treat any value at or below zero as dead.
    /// </summary>
    public BeardyIdleNumber hitpoints = 0.0f;
    public BeardyInt level = 1;
    public BeardyInt evolution = 1;
    /// <summary>
    /// Parallel to data.skills: entry i holds the level of data.skills[i], filled in Init and read
    /// by SkillLevel; skillTimers is filled alongside with the item-adjusted timer for the same
    /// skill.
    /// </summary>
    public List<BeardyInt> skillLevels = new List<BeardyInt>();
    public List<BeardyFloat> skillTimers = new List<BeardyFloat>();
    public bool hero;
    public SpawnPoints.SpawnPoint spawnPoint;
    public PlayerData playerData;
    public Battle battle;
    public BeardyIdleNumber maxHitpoints = 0.0f;
	public List<StatusEffect> statusEffects = new List<StatusEffect>();
    public List<StatusEffectPhase> statusEffectPhases = new List<StatusEffectPhase>();    
    public List<Item> equippedItems = new List<Item>();
    public bool visible = true;
    public bool ready = false;
    public LevelUpText levelUpText;

    /// <summary>
    /// Three parallel lists caching skills built by TemporaryBattleSkill: the same index in each
    /// gives the skill, its template and the level it was built at, so every removal must touch all
    /// three together.
    /// </summary>
    private List<BattleSkill> tempSkills = new List<BattleSkill>();
    private List<SkillTemplate> tempSkillTemplates = new List<SkillTemplate>();
    private List<int> tempSkillLevels = new List<int>();
	/// <summary>
	/// Set by SetBattleSkills; AboutToAttack pairs entry i with data.attackTimes[i], and PlayAnim
	/// clears one attack bool per entry.
	/// </summary>
	private List<BattleSkill> battleSkills = new List<BattleSkill>();
    /// <summary>
    /// Local position to walk to; Vector3.zero doubles as 'no target', so Update only moves while
    /// this is non-zero and MoveToTarget resets it on arrival.
    /// </summary>
    private Vector3 targetPosition = Vector3.zero;
    private static float WalkOnSpeed = 100.0f;
    private static float WalkOnOffset = 100.0f;
    /// <summary>
    /// Cached health bar anchor in GUI space; Vector2.zero means not yet computed, so TopPosition
    /// recalculates it, and RemoveHealthBar and RotationDetected reset it.
    /// </summary>
    private Vector2 topPosition = Vector2.zero;
    private Engagement engagement;
    private List<GameObject> floatingNumbers = new List<GameObject>();
    /// <summary>
    /// When true the character runs combat rules only: Update, animation, audio, floating numbers
    /// and hit particles all return early.
    /// </summary>
    private bool simulation = false;
    private GameObject statusEffectContainer;
    private List<CharacterPotion> potions = new List<CharacterPotion>();
    private bool boss = false;
    /// <summary>
    /// Set once an attack animation is requested through the controller; Hit only switches to the
    /// Damage animation after this is true.
    /// </summary>
    private bool haveAttacked = false;
    /// <summary>
    /// Name of an attack animation started by PlayAttackAnim and not yet matched by
    /// DidPlayAttackAnim; empty means none pending, and any non-attack PlayAnim clears it.
    /// </summary>
    private string lastAttackAnimName = string.Empty;
    private Camera battleCamera;
    private Animator animatorComponent;
    private BossBar bossBar;
	private UIHealth healthBar;
    private UIHealth healthbarPrefab;
    private RectTransform healthbarContainer;   

    /// <summary>
    /// Equipment is set before the skill loop because CalculateSkillTimerFromItems reads
    /// equippedItems; legacy items are levelled to the current level field, which is still its
    /// default of 1 on a fresh instance unless SetLevel ran earlier.
    /// </summary>
    public void Init(CharacterData characterData, Battle newBattle, BossBar newBossBar, PlayerData newPlayerData, bool isHero, List<Item> items, bool newSimulation)
	{
        battle = newBattle;
        hero = isHero;
        data = characterData;
        playerData = newPlayerData;
        simulation = newSimulation;

        // Any non-null boss bar marks this character as a boss, which lets PlayAttackAnim run even
        // when not idling.
        if (newBossBar != null)
        {
            boss = true;
        }

        bossBar = newBossBar;
        
        SetEquipment(items);

        for (int i = 0; i < characterData.skills.Count; i++ )
        {
            int level = playerData.InitialSkillLevelForIndex(i, hero);
            skillLevels.Add(level);
            float skillTimer = CalculateSkillTimerFromItems(characterData.skills[i]);
            skillTimers.Add(skillTimer);
        }
        
        if (battle != null && battle.levelUpNumbersPrefab != null)
        {
            levelUpText = new LevelUpText();
            levelUpText.Init(this, battle.levelUpNumbersPrefab);
        }

        // Registers for screen rotation so the health bar can be repositioned; Despawn deregisters
        // it.
        RotationDetection.Instance.RegisterCallback(RotationDetected, true);
    }

    /// <summary>
    /// The snapshot is only consulted for death when valid: a valid snapshot with hit points at or
    /// below zero kills the character with the animation skipped and no award, otherwise it returns
    /// to Wait immediately. ready is set either way.
    /// </summary>
    public void DieOrIdleAndMakeReady(SnapshotCharacter snapshot)
    {
        if (!snapshot.valid || !ShouldDie(true, null, false))
        {
            PlayIdle(true);
        }

        ready = true;
    }

	/// <summary>
	/// Only handles presentation, walk-on movement and level-up text; combat time is advanced
	/// separately through DoUpdate.
	/// </summary>
	private void Update()
	{
		if (simulation)
		{
			return;
		}

		if (targetPosition != Vector3.zero)
        {
            MoveToTarget(Time.deltaTime);
        }
        
        if (levelUpText != null)
        {
            levelUpText.Update();
        }
	}

	public void DoUpdate(float deltaTime)
    {
        UpdatePotions(deltaTime);

        // Iterates a copy because a status effect's update can remove it from statusEffects, which
        // would break enumeration of the live list.
        List<StatusEffect> list = new List<StatusEffect>(statusEffects);

        foreach (StatusEffect effect in list)
        {
            effect.DoUpdate(deltaTime);
        }
    }

    /// <summary>
    /// Counts each potion's lifetime down by deltaTime and drops those at zero or below. Expired
    /// potions are collected first and removed after the loop, since removing from potions while
    /// enumerating it would throw. Example: lifetime 0.3 with deltaTime 0.5 becomes -0.2 and is
    /// removed this call.
    /// </summary>
    public void UpdatePotions(float deltaTime)
    {
        if (potions.Count <= 0)
        {
            return;
        }

        List<CharacterPotion> expiredPotions = null;

        foreach (CharacterPotion potion in potions)
        {
            potion.lifetime -= deltaTime;

            if (potion.lifetime <= 0.0f)
            {
                if (expiredPotions == null)
                {
                    expiredPotions = new List<CharacterPotion>();
                }

                expiredPotions.Add(potion);
            }
        }

        if (expiredPotions != null)
        {
            foreach (CharacterPotion potion in expiredPotions)
            {
                potions.Remove(potion);
            }
        }
    }

    public void SetCamera(Camera newCamera)
    {
        battleCamera = newCamera;
    }

	/// <summary>
	/// Builds a fresh list of clones before clearing the old one. The order matters when SetLevel
	/// passes equippedItems itself: the clones must exist before ClearEquippedItems empties that
	/// list and returns its items to the pool. Null entries are skipped; a legacy item has its
	/// level set on the source item before cloning.
	/// </summary>
	public void SetEquipment(List<Item> items)
    {
        List<Item> newEquippedItems = new List<Item>();

        if (items != null)
        {
            for (int i = 0; i < items.Count; i++)
            {
                Item item = items[i];

                if (item != null)
                {
                    if (item.data.IsLegacy())
                    {
                        item.SetLevel(level);
                    }
                    
                    Item newItem = item.Clone();
                    newEquippedItems.Add(newItem);
                }
            }
        }
        
        ClearEquippedItems();
        equippedItems = newEquippedItems;
    }

	/// <summary>
	/// A rise in level with animateHealth and a battle starts the Levelup tutorial and shows stat
	/// deltas, reading the old level before it is overwritten.
	/// </summary>
	public void SetLevel(int newLevel, bool animateHealth = false)
    {
        if (newLevel > level && animateHealth && battle != null)
        {
            battle.tutorialManager.StartTutorial("Levelup");           
            ShowLevelUpNumbers(level, newLevel);
        }

        level = newLevel;

        // Heroes in a mission mode that disallows healing keep their saved health: when PlayerData
        // reports a stored value above -1 the method returns here, leaving hit points, max hit
        // points and equipment levels untouched.
        if (battle != null && battle.Mission != null && hero && !MissionsManager.CanHealInMode(battle.Mission.mode))
        {
            IdleNumber currentHealth = playerData.HeroHealth(data.id);
            if (currentHealth > -1)
            {
                return;
            }
        }

		// Refills to the new maximum, then re-clones equipment so legacy items pick up the new
		// level.
		SetHitpointsFromMax(animateHealth);
    	SetEquipment(equippedItems);
    }

    /// <summary>
    /// Max must be recomputed first because SetHitPoints clamps against maxHitpoints.
    /// </summary>
    public void SetHitpointsFromMax(bool animateHealth)
    {
        SetMaxHitpoints();
        SetHitPoints(maxHitpoints, animateHealth);
    }

    public void SetEvolution(int newEvolution)
    {
        evolution = newEvolution;
    }

	public void SetRarity(ItemsManager.Rarity newRarity)
	{
		rarity = newRarity;
	}

    public void SetEngagement(Engagement newEngagement)
    {
        engagement = newEngagement;
    }

    /// <summary>
    /// Lazily computes and caches the bar anchor; once non-zero it is returned unchanged until
    /// reset.
    /// </summary>
    public Vector2 TopPosition(RectTransform guiContainer)
	{
		if (topPosition == Vector2.zero)
		{
			CalculateTopPosition(guiContainer);
		}
		
		return topPosition;
	}

    /// <summary>
    /// Like the one-argument form but also moves the result away from other bars and registers it
    /// in battle.HealthBarPositions, which only happens on the call that computes it.
    /// </summary>
    public Vector2 TopPosition(RectTransform guiContainer, UIHealth healthPrefab)
    {
        if (topPosition == Vector2.zero)
        {
            CalculateTopPosition(guiContainer);
            AlterTopPositionToAvoidOthersBars(guiContainer, healthPrefab);
        }

        return topPosition;
    }

    /// <summary>
    /// Finds a point just above the model, projects it to screen space, converts it to the GUI
    /// container's coordinates, then clamps it so the bar stays inside the container. Returns
    /// without touching topPosition when no camera has been set.
    /// </summary>
    public void CalculateTopPosition(RectTransform guiContainer)
    {
        if (battleCamera == null)
        {
            return;
        }

        float addY = 10.0f;
        SkinnedMeshRenderer[] renderers = gameObject.GetComponentsInChildren<SkinnedMeshRenderer>();

        if (renderers != null)
        {
            float maxY = 0.0f;

            foreach (SkinnedMeshRenderer renderer in renderers)
            {
                // A renderer whose name contains 'body' wins outright: its world centre height
                // plus half its local height times the object's y scale gives the top of the
                // model.
                if (renderer.name.ToLower().Contains("body"))
                {
                    maxY = renderer.bounds.center.y;
                    maxY += renderer.localBounds.size.y * 0.5f * gameObject.transform.localScale.y;
                    break;
                }
            }

            // Without a body renderer, every renderer is scanned and maxY is replaced whenever a
            // renderer's local height exceeds the current maxY.
            if (maxY <= 0.0f)
            {
	            foreach(SkinnedMeshRenderer renderer in renderers)
	            {   
                    if (renderer.localBounds.size.y > maxY)
                    {
                        maxY = renderer.bounds.center.y;
                        maxY += renderer.localBounds.size.y * 0.5f * gameObject.transform.localScale.y;
                    }
	            }    
            }
            
            // The 10 unit margin is kept even when no height was found, so the anchor then sits 10
            // units above the object's position.
            if (maxY > 0)
            {
                addY += maxY;
            }
        }
        
        Vector3 centerPos = gameObject.transform.position;
        centerPos.y += addY;
        Vector2 screenPos = battleCamera.WorldToScreenPoint(centerPos);
        
        // The battle camera renders to a texture, so screen coordinates are rescaled by container
        // size over texture size; a 1920 wide container over a 960 wide texture doubles x.
        if (battle.battleCamera.targetTexture.width != 0)
        {   
            Vector2 guiScale = new Vector2();
            guiScale.x = guiContainer.rect.width / battle.battleCamera.targetTexture.width;
            guiScale.y = guiContainer.rect.height / battle.battleCamera.targetTexture.height;

            screenPos.x *= guiScale.x;
            screenPos.y *= guiScale.y;
        }       
        
        // When the bar already sits in this container its height is added to y. x is then shifted
        // left by half the bar width, clamped to the left edge or so the whole bar fits before the
        // right edge, and shifted back. Example: width 100, right edge 800, x 780 becomes 730, 730
        // plus 100 reaches 800 so it is set to 700, and it ends at 750.
        float barWidth = 0.0f;
        if (healthBar != null)
        {
            RectTransform barRect = healthBar.GetComponent<RectTransform>();
            if (barRect.transform.IsChildOf(guiContainer))
            {
                screenPos.y += barRect.sizeDelta.y;
            }
            barWidth = barRect.rect.width;
        }
        float offset = barWidth * 0.5f;
        screenPos.x -= offset;

        // y is capped at the container height so the bar never sits above the top.
        float heightContainer = guiContainer.rect.height;
        if (screenPos.y > heightContainer)
        {
            screenPos.y = heightContainer;
        }

        float leftEdgeContainer = guiContainer.anchoredPosition3D.x;
        float rightEdgeContainer = guiContainer.rect.width;
        if (screenPos.x < leftEdgeContainer)
        {
            screenPos.x = leftEdgeContainer;
        }
        else if (screenPos.x + barWidth >= rightEdgeContainer)
        {
            screenPos.x = rightEdgeContainer - barWidth;
        }

        screenPos.x += offset;

        topPosition = screenPos;
    }

    /// <summary>
    /// Collects registered bar positions within one bar width horizontally, sorts them by ascending
    /// y, and for each within one bar height vertically moves this bar to one bar height below it.
    /// Example: bar height 20, this bar at y 500 and another at 510 gives 490. The final position
    /// is then added to the shared list so later bars avoid it.
    /// </summary>
    private void AlterTopPositionToAvoidOthersBars(RectTransform guiContainer, UIHealth healthPrefab)
    {
        RectTransform barRect = healthPrefab.GetComponent<RectTransform>();
        if (barRect == null)
        {
            return;
        }

        List<Vector2> takenSpots = new List<Vector2>();
        foreach (Vector2 pos in battle.HealthBarPositions)
        {
            // Zero entries are skipped, matching the zero 'not computed' value used for
            // topPosition.
            if (pos != Vector2.zero)
            {
                if (Mathf.Abs(topPosition.x - pos.x) < barRect.rect.width)
                {
                    takenSpots.Add(pos);
                }
            }
        }

        takenSpots.Sort((Vector2 a, Vector2 b) => { return a.y.CompareTo(b.y); });

        for (int i = 0; i < takenSpots.Count; i++ )
        {
            if (Mathf.Abs(takenSpots[i].y - topPosition.y) < barRect.rect.height)
            {
                topPosition.y = takenSpots[i].y - barRect.rect.height;
            }
        }

        battle.HealthBarPositions.Add(topPosition);
    }

	/// <summary>
	/// healthBar must be assigned and parented before TopPosition runs, because
	/// CalculateTopPosition reads its width and checks its parent. The bar starts hidden until
	/// SetHitPoints sees health between zero and max, and the prefab and container are kept so
	/// RotationDetected can recompute the position.
	/// </summary>
	public void CreateHealthBar(UIHealth healthPrefab, RectTransform guiContainer)
	{
        RemoveHealthBar();

        GameObject healthObj = Pooler.Instantiate(healthPrefab.gameObject);
        healthObj.name = data.id + " healthbar";
        healthBar = healthObj.GetComponent<UIHealth>();
        healthBar.transform.SetParent(guiContainer.transform);

        TopPosition(guiContainer, healthPrefab);
        PositionHealthBar();

        healthObj.SetActive(false);

        healthbarPrefab = healthPrefab;
        healthbarContainer = guiContainer;
	}

    /// <summary>
    /// Copies the cached topPosition onto the bar's anchored position and resets its scale; no-op
    /// without a bar or RectTransform.
    /// </summary>
    private void PositionHealthBar()
    {
        if (healthBar == null)
        {
            return;
        }

        RectTransform barRect = healthBar.GetComponent<RectTransform>();
        if (barRect == null)
        {
            return;
        }

        barRect.anchoredPosition3D = new Vector3(topPosition.x, topPosition.y, 0.0f);
        barRect.localScale = Vector2.one;
    }
	   
	/// <summary>
	/// Resets the cached anchor so the next bar recomputes its position, then returns the bar to
	/// the pool.
	/// </summary>
	public void RemoveHealthBar()
	{
        if (healthBar == null)
        {
            return;
        }

        healthBar.Reset();
        topPosition = Vector2.zero;
        Pooler.Destroy(healthBar.gameObject);
        healthBar = null;
	}

	/// <summary>
	/// Computes raw damage from the attacker's skill and the attacker's status effect phases, then
	/// runs the full defensive path with dodge, block and the skill's effect all allowed.
	/// </summary>
	public IdleNumber TakeHitFromSkill(MissionData mission, BattleCharacter attacker, CharacterData attackerData, Battle battle, BattleSkill battleSkill, ref Snapshot snapshot)
	{
        data.DamageLog("Taking hit, Attacker: " + attacker.data.id + " Defender: " + data.id + " Skill: " + battleSkill.template.id);
        IdleNumber damage = battleSkill.template.CalculateDamageWithData(attacker, this, attackerData, attacker.statusEffectPhases, battle, battleSkill, false, snapshot);
        return TakeHitFromSkillWithDamage(mission, attacker, attackerData, battleSkill, null, battle, damage, true, true, true, ref snapshot);
	}

	/// <summary>
	/// Order: dodge and block through this character's data, then incoming modifiers from its
	/// phases, then hit particles, then Hit, and finally the skill effect. Returns the damage after
	/// mitigation.
	/// </summary>
	public IdleNumber TakeHitFromSkillWithDamage(MissionData mission, BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill, StatusEffectPhase effect, Battle battle, IdleNumber damage, bool canDodge, bool canBlock, bool canAddEffect, ref Snapshot snapshot)
	{
        // A character hitting itself can never dodge or block.
        if (attacker == this)
		{
			canDodge = false;
			canBlock = false;
		}

        bool dodged = false;
        bool blocked = false;
        damage = data.DefendAgainstAttack(mission, this, attacker, attackerData, statusEffectPhases, battleSkill.template, damage, canDodge, canBlock, out dodged, out blocked, ref snapshot);
        damage = AffectIncomingDamageWithStatusEffects(attacker, attackerData, battleSkill.template, effect, damage, dodged, blocked, canAddEffect);
        bool hitResult = true;

        if (damage != 0.0f && !simulation)
		{
            // The template can ask for particles on the attacker instead of the target; nothing is
            // shown for zero damage or in simulation.
            if (battleSkill.template.effectParticlesTarget == "Attacker")
            {
                attacker.ShowHitEffect(battleSkill);
            }
            else
            {
                ShowHitEffect(battleSkill);
            }
		}

        hitResult = Hit(battleSkill.template, damage, attacker, snapshot);

        // Hit returns false when the target was already dead or dies from this hit, so the effect
        // is only applied to a surviving target that did not dodge.
        if (canAddEffect && hitResult && !dodged)
        {
            battleSkill.template.ApplyEffect(battleSkill, this, attacker, battle, ref snapshot);
        }
        
        return damage;
	}

    /// <summary>
    /// Runs damage through each phase's incoming modifier in list order, each receiving the
    /// previous result. The count is captured up front and re-checked against the live list because
    /// a modifier can remove phases; phases added during the loop are not visited. The phase passed
    /// as effect is skipped, so the phase dealing the damage does not modify it.
    /// </summary>
    public IdleNumber AffectIncomingDamageWithStatusEffects(BattleCharacter attacker, CharacterData attackerData, SkillTemplate skill, StatusEffectPhase effect, IdleNumber damage, bool dodged, bool blocked, bool fromDamageEffect)
    {
        int count = statusEffectPhases.Count;

        for (int i = 0; i < count; i++)
        {
            if (i >= statusEffectPhases.Count)
            {
                break;
            }

            StatusEffectPhase statusEffect = statusEffectPhases[i];

            if (statusEffect != effect)
            {
                damage = statusEffect.AffectIncomingDamage(this, attacker, attackerData, skill, effect, damage, dodged, blocked, fromDamageEffect);
            }
        }  

        return damage;
    }

	/// <summary>
	/// Status effect damage cannot be dodged or blocked, shows no hit particles and applies no
	/// further skill effect; only mitigation, incoming modifiers and Hit run.
	/// </summary>
	public void TakeHitFromStatusEffect(MissionData mission, BattleCharacter attacker, CharacterData attackerData, SkillTemplate skill, StatusEffectPhase effect, IdleNumber damage, Battle battle, ref Snapshot snapshot)
	{
        data.DamageLog("Taking hit from status effect, Attacker: " + attacker.data.id + " Defender: " + data.id + " Skill: " + skill.id + " initial damage: " + damage);
        
        damage = data.DefendAgainstAttack(mission, this, attacker, attackerData, statusEffectPhases, skill, damage, false, false, ref snapshot);
        damage = AffectIncomingDamageWithStatusEffects(attacker, attackerData, skill, effect, damage, false, false, true);
        
        Hit(skill, damage, attacker, snapshot);
	}	
	
    /// <summary>
    /// Unlike the incoming version this applies every phase in the given list, iterating a copy so
    /// a modifier that edits the caller's list does not disturb the loop. A null list leaves damage
    /// unchanged.
    /// </summary>
    public IdleNumber AffectOutgoingDamageWithStatusEffects(BattleCharacter defender, SkillTemplate skill, List<StatusEffectPhase> statusEffects, IdleNumber damage)
    {
        if (statusEffects == null)
        {
            return damage;
        }

        List<StatusEffectPhase> phases = new List<StatusEffectPhase>();
        phases.AddRange(statusEffects);

        for (int i = 0; i < phases.Count; i++)
        {
            StatusEffectPhase statusEffect = phases[i];
            damage = statusEffect.AffectOutgoingDamage(defender, this, data, skill, damage);
        }  

        return damage;
    }
	
	/// <summary>
	/// Returns false if the character was already dead or this damage kills it, true if it
	/// survives.
	/// </summary>
	public bool Hit(SkillTemplate skill, IdleNumber damage, BattleCharacter attacker, Snapshot snapshot)
	{
        if (IsDead())
		{
            return false;	
		}

        // The Damage reaction only plays from the idle state after at least one attack, and not
        // when any skill fired within the damage-overlap window, so a fresh attack animation is
        // not replaced.
        if (IsIdling() && haveAttacked && !AboutToAttack(DataManager.FloatConstants["C_AttackAnimPriorityTimeDamageOverlap"]))
		{
            PlayAnim("Damage", false);
		}

        IdleNumber displayDamage = damage;

        // In PVP snapshots the number shown is zero while the real damage is still applied.
        if (snapshot != null && snapshot.mode == MissionsManager.Modes.PVP)
        {
            displayDamage = 0;
        }

        ShowDamageNumbers(skill, displayDamage);
        RemoveHitPoints(damage, snapshot);
		
        // award is true only when the dying character is not a hero.
        if (ShouldDie(false, attacker, !hero))
		{
            return false;
		}

		return true;
	}
	
	/// <summary>
	/// Healing uses the same formula as damage; the amount is then applied through
	/// HealFromSkillWithAmount.
	/// </summary>
	public IdleNumber HealFromSkill(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill, Battle battle, ref Snapshot snapshot)
	{
        data.DamageLog("Being healed, Attacker: " + attacker.data.id + " Defender: " + data.id + " Skill: " + battleSkill.template.id);
        IdleNumber healing = battleSkill.template.CalculateDamageWithData(attacker, this, attackerData, attacker.statusEffectPhases, battle, battleSkill, false, snapshot);
        return HealFromSkillWithAmount(attacker, attackerData, battleSkill, battle, healing, ref snapshot);
	}

    /// <summary>
    /// The skill's effect is applied only when Heal succeeds, which requires the target to be
    /// alive; particles show for any non-zero amount outside simulation, whatever Heal returned.
    /// </summary>
    public IdleNumber HealFromSkillWithAmount(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill, Battle battle, IdleNumber healing, ref Snapshot snapshot)
    {
        data.DamageLog("Being healed directly, Attacker: " + attacker.data.id + " Defender: " + data.id + " Skill: " + battleSkill.template.id);
        bool result = Heal(battleSkill.template, healing, snapshot);

        if (result)
        {
            battleSkill.template.ApplyEffect(battleSkill, this, attacker, battle, ref snapshot);
        }

        if (healing != 0.0f && !simulation)
        {
            ShowHitEffect(battleSkill);
        }
        
        return healing;
    }

    /// <summary>
    /// Differs from HealFromSkillWithAmount only in that no skill effect is applied.
    /// </summary>
    public IdleNumber HealFromStatusEffect(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill, Battle battle, IdleNumber healing, ref Snapshot snapshot)
    {
        data.DamageLog("Healed from status effect, Attacker: " + attacker.data.id + " Defender: " + data.id + " Skill: " + battleSkill.template.id);        
        Heal(battleSkill.template, healing, snapshot); 

        if (healing != 0.0f && !simulation)
        {
            ShowHitEffect(battleSkill);
        }

        return healing;
    }
	
	/// <summary>
	/// Returns false without change on a dead character. The amount is negated: a negative input
	/// becomes positive and goes to AddHitPoints, while a positive input becomes negative and
	/// RemoveHitPoints subtracts it. Example: healing 30 becomes -30, and hitpoints minus -30 adds
	/// 30. Floating numbers show the negated value, or zero in PVP.
	/// </summary>
	public bool Heal(SkillTemplate skill, IdleNumber amount, Snapshot snapshot)
	{
		if (IsDead())
		{
		    return false;	
		}

        amount = -amount;

        IdleNumber displayAmount = amount;

        if (snapshot != null && snapshot.mode == MissionsManager.Modes.PVP)
        {
            displayAmount = 0;
        }
		
        ShowHealNumbers(skill, displayAmount);
		
		if (amount > 0.0f)
		{
            AddHitPoints(amount);
		}
		else
		{
			RemoveHitPoints(amount, snapshot);
		}
		
		return true;
	}

	/// <summary>
	/// Kills the character when hit points are at or below zero and reports whether it did.
	/// </summary>
	private bool ShouldDie(bool skipAnimation, BattleCharacter attacker, bool award)
	{
        if ((IdleNumber)hitpoints <= (IdleNumber)0.0f)
		{
			Die(skipAnimation, award, attacker);
			return true;
		}
		
		return false;
	}
	
	public void Die()
	{
		Die(false, false, null);
	}
	public void Die(bool skipAnimation, bool award)
	{
		Die(skipAnimation, award, null);
	}
	/// <summary>
	/// Forces hit points to zero, plays Dead, skipping to its end when asked, ends every status
	/// effect phase, then notifies a BattleHero component if present and the engagement.
	/// </summary>
	public void Die(bool skipAnimation, bool award, BattleCharacter attacker)
	{
        hitpoints = 0.0f;
		PlayAnim("Dead", false, skipAnimation);
        RemoveStatusEffects();

        BattleHero thisHero = GetComponent<BattleHero>();
        if (thisHero != null)
        {
            thisHero.Die();
        }

        if (engagement != null)
        {
            engagement.CharacterDied(this, attacker, award, simulation);
        }
	}

    /// <summary>
    /// Only a dead character is revived, playing Wait at once and the revive effect unless
    /// simulated or suppressed; in either case the character then gains its full regen amount,
    /// which SetHitPoints caps at max.
    /// </summary>
    public void HealAndRevive(bool showEffect)
    {
        if (IsDead())
        {
            if (!simulation && showEffect)
            {
                ShowReviveEffect();
            }

            PlayIdle(true);
        }

        IdleNumber healthRegen = data.FullHealthRegen(this, statusEffectPhases);
        AddHitPoints(healthRegen);
    }

    public void DoAttack()
    {

    }

	/// <summary>
	/// The battle decides whether the skill fires. Hit audio then plays when no attack animation is
	/// pending, or when the pending one matches this skill's index, which DidPlayAttackAnim also
	/// clears.
	/// </summary>
	public bool PerformSkill(BattleSkill skill)
	{
        if (!battle.PerformSkill(this, data, skill))
		{
			return false;
		}

		int index = data.skills.IndexOf(skill.template);
        if (lastAttackAnimName == string.Empty || DidPlayAttackAnim(index))
        {
            PlayAudio(skill.HitClip());
        }

		return true;
	}

    public string AttackAnimName(int index)
    {
        // The first attack anim happens on the first attackTime which is indexed as 0
        index++;
        // Index 0 gives Attack, index 1 gives Attack2, index 2 gives Attack3.
        string name = "Attack";

        if (index > 1)
        {
            name += index.ToString();
        }

        return name;
    }

	/// <summary>
	/// Starts at most one attack animation at a time: it waits until lastAttackAnimName is cleared,
	/// requires the idle state unless this is a boss, and yields to any higher-indexed skill that
	/// fired within the overlap window.
	/// </summary>
	public void PlayAttackAnim(BattleSkill skill)
	{
		if (simulation)
		{
			return;
		}

        if (lastAttackAnimName != string.Empty)
        {
            return;
        }

        if (!IsIdling() && !IsBoss())
        {
            return;
        }

        // Don't play the attack anim if another skill will play during this one.
        int index = battleSkills.IndexOf(skill);
        if (AboutToAttack(index, DataManager.FloatConstants["C_AttackAnimPriorityTimeOverlap"]))
        {
            return;
        }

        string animName = AttackAnimName(index);
        lastAttackAnimName = animName;
        PlayAnim(animName, false);
	}

    private bool AboutToAttack(float overlap)
    {
        return AboutToAttack(-1, overlap);
    }

    /// <summary>
    /// Checks skills with an index above the given one, from last down. A skill counts when its
    /// currentTime has passed its attack time by less than overlap; null entries and skills without
    /// an attack time are ignored. Example: attack time 0.5, current time 0.6, overlap 0.2 gives
    /// elapsed 0.1, so true. The one-argument overload passes -1 to check all skills.
    /// </summary>
    private bool AboutToAttack(int index, float overlap)
    {
        // Don't play the attack anim if another skill will play during this one.
        for (int i = (battleSkills.Count - 1); i > index; i--)
        {
            if (i >= data.attackTimes.Count)
            {
                continue;
            }

            BattleSkill thisSkill = battleSkills[i];
            if (thisSkill == null)
            {
                continue;
            }

            float time = thisSkill.currentTime;
            float attackTime = (float)data.attackTimes[i];
            if (time < attackTime)
            {
                continue;
            }

            float elapsedTime = time - attackTime;
            if (elapsedTime < overlap)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Caches the Animator lookup; Despawn clears the cache so a reused instance looks it up again.
    /// </summary>
    private void GetAnimComponents()
    {
        if (animatorComponent == null)
        {
            animatorComponent = GetComponent<Animator>();
        }
    }

    public bool IsIdling()
	{
		return (PlayingAnim("Wait"));
	}

    public bool IsBeingDamaged()
    {
        return (PlayingAnim("Damage"));
    }

    /// <summary>
    /// Consumes the pending attack name when it matches this index, so each started attack
    /// animation pairs with one skill.
    /// </summary>
    public bool DidPlayAttackAnim(int index)
    {
        string animName = AttackAnimName(index);
        if (animName == lastAttackAnimName)
        {
            lastAttackAnimName = string.Empty;
            return true;
        }
        return false;
    }

    /// <summary>
    /// True when any animator layer is in the named state; always false in simulation or without an
    /// Animator.
    /// </summary>
    private bool PlayingAnim(string animName)
	{
        if (simulation)
        {
            return false;
        }

        GetAnimComponents();

        if (animatorComponent != null)
        {
	        for (int i = 0; i < animatorComponent.layerCount; i++)
	        {
	            if (animatorComponent.GetCurrentAnimatorStateInfo(i).IsName(animName))
	            {
	                return true;
	            }
	        }

	        return false;
        }

		return false;
	}
    
    public void PlayImmediateAnim(string animName)
    {
        PlayImmediateAnim(animName, 0, 0.0f);
    }

    public void PlayImmediateAnim(string animName, int layer, float normalisedTime)
    {
        GetAnimComponents();
        if (animatorComponent == null)
        {
            return;
        }

        if (UseOldAnims() && animName == "Walk")
        {
            return;
        }

        animatorComponent.Play(animName, 0, 0.0f);
    }
	
	public bool PlayAnim(string animName, bool force = false)
	{
        return PlayAnim(animName, force, false);
    }

    /// <summary>
    /// Chooses between playing a state directly and steering the controller through bool
    /// parameters. Returns false in simulation, without an Animator, while walking unless Wait is
    /// requested, or when the state is already playing and force is false.
    /// </summary>
    public bool PlayAnim(string animName, bool force, bool skipToEnd)
    {
		if (simulation)
		{
			return false;
		}

        // Any non-attack request cancels the pending attack, so DidPlayAttackAnim will not match
        // it afterwards.
        if (!animName.Contains("Attack"))
        {
            lastAttackAnimName = string.Empty;
        }

        GetAnimComponents();

        if (animatorComponent != null)
        {
            float normalisedTime = 0.0f;
            if (skipToEnd)
            {
                normalisedTime = 1.0f;
            }

            // Only layers whose current state has a non-zero length count as playing.
            List<AnimatorStateInfo> playingState = new List<AnimatorStateInfo>();

            for (int i = 0; i < animatorComponent.layerCount; i++)
            {
                AnimatorStateInfo stateInfo = animatorComponent.GetCurrentAnimatorStateInfo(i);

                if (stateInfo.length > 0)
                {
                    playingState.Add(stateInfo);
                }
            }

            bool playingWait = false;
            bool playingWalk = false;
            bool playingAnim = false;
            bool playImmediate = false;

            // Dead always plays immediately, as does any request when no layer is playing, and
            // Walk when the controller is in neither Wait nor Walk.
            if (animName == "Dead")
            {
                playImmediate = true;
            }
            else if (playingState.Count <= 0)
            {
                playImmediate = true;
            }
            else
            {
                foreach (AnimatorStateInfo state in playingState)
                {
                    if (state.IsName("Wait"))
                    {
                        playingWait = true;
                    }
                    else if (state.IsName("Walk"))
                    {
                        playingWalk = true;
                    }
                    else if (state.IsName(animName))
                    {
                        playingAnim = true;
                    }
                }

                if (!playingWait && !playingWalk)
                {
                    if (animName == "Walk")
                    {
                        // Invalid states, just play
                        playImmediate = true;
                    }
                }
            }

            if (!playImmediate)
            {
                if (UseOldAnims())
                {
                    playImmediate = true;
                }
            }

            if (playImmediate)
            {
                PlayImmediateAnim(animName, -1, normalisedTime);

                return true;
            }

            if (playingWalk && animName != "Wait")
            {
                return false;
            }

            if (playingAnim && !force)
            {
                return false;
            }

            // Parameter names include a trailing space and must match the controller exactly. Stop
            // Walking is cleared first, then one bool is set for the request.
            SetAnimationTrigger("Should Stop Walking ", false);

            if (animName == "Wait")
            {
                SetAnimationTrigger("Should Stop Walking ", true);
            }
            else if (animName == "Walk")
            {
                SetAnimationTrigger("Should Start Walking ", true);
            }
            else if (animName.IndexOf("Attack") == 0)
            {
                haveAttacked = true;

                // Every attack bool from Attack to AttackN, N being the battle skill count, is
                // cleared before the requested one is set, so only one attack state is asked for.
                SetAnimationTrigger("Should Attack ", false);

                for (int i = 2; i <= battleSkills.Count; i++ )
                {
                    SetAnimationTrigger("Should Attack" + i + " ", false);
                }

                SetAnimationTrigger("Should " + animName + " ", true);
            }
            else if (animName == "Damage")
            {
                SetAnimationTrigger("Should Take Damage ", true);
            }
            else
            {
                // States without a controller bool, such as Victory, are played directly.
                PlayImmediateAnim(animName, -1, normalisedTime);
            }

            return true;
        }

		return false;
    }

    /// <summary>
    /// Sets a bool parameter, not an Animator trigger, so the value stays until another call
    /// changes it.
    /// </summary>
    public void SetAnimationTrigger(string triggerName, bool trigger)
    {
        GetAnimComponents();
        if (animatorComponent == null)
        {
            return;
        }

        animatorComponent.SetBool(triggerName, trigger);
    }

    public int FloatingNumbersSize()
    {
        return floatingNumbers.Count;
    }
		
	public void ShowHealNumbers(SkillTemplate skill, IdleNumber amount)
	{
        if (simulation)
        {
            return;
        }

        if (engagement == null || engagement.healNumbersPrefab == null)
        {
            return;
        }

        GameObject prefab = engagement.healNumbersPrefab;
        ShowFloatingNumbers(skill, amount, prefab);
	}

	public void ShowDamageNumbers(SkillTemplate skill, IdleNumber damage)
	{
        if (simulation)
        {
            return;
        }

        if (engagement == null || engagement.damageNumbersPrefab == null)
        {
            return;
        }

        GameObject prefab = engagement.damageNumbersPrefab;
        ShowFloatingNumbers(skill, damage, prefab);
	}
	
	/// <summary>
	/// A skill with float text swaps to the status text prefab coloured by the skill; otherwise the
	/// prefab's own text colour is used, falling back to white.
	/// </summary>
	private void ShowFloatingNumbers(SkillTemplate skill, IdleNumber amount, GameObject prefab)
	{
        Color textColor = Color.white;

        if (skill.floatText != string.Empty)
        {
            prefab = engagement.statusTextPrefab;
            textColor = skill.floatColor;
        }
        else
        {
            TextMeshProUGUI numbersText = prefab.GetComponent<TextMeshProUGUI>();
            if (numbersText != null)
            {
                textColor = numbersText.color;
            }
        }

        ShowFloatingNumber(skill, amount, prefab, textColor);        
	}	

    /// <summary>
    /// Shows the change in each stat between the two levels at this character's rarity; dodge is
    /// computed without rarity.
    /// </summary>
    private void ShowLevelUpNumbers(int oldLevel, int newLevel)
    {
        if (simulation)
        {
            return;
        }

        if (levelUpText == null)
        {
            OurLog.LogError("ShowLevelUpNumbers levelUpText is null");
            return;
        }

        LevelUpText.LevelUpStats newStats = new LevelUpText.LevelUpStats();

        newStats.strengthChange = data.Strength(newLevel, rarity) - data.Strength(oldLevel, rarity);
        newStats.agilityChange = data.Agility(newLevel, rarity) - data.Agility(oldLevel, rarity);
        newStats.intelligenceChange = data.Intelligence(newLevel, rarity) - data.Intelligence(oldLevel, rarity);
        newStats.healthpointsChange = data.HealthPoints(newLevel, rarity) - data.HealthPoints(oldLevel, rarity);
        newStats.armorChange = data.Armor(newLevel, rarity) - data.Armor(oldLevel, rarity);
        newStats.resistChange = data.PhysicalResist(newLevel, rarity) - data.PhysicalResist(oldLevel, rarity);
        newStats.dodgeChange = data.Dodge(newLevel) - data.Dodge(oldLevel);

        levelUpText.NewStatChanges(newStats);
    }

    /// <summary>
    /// Tracks the instance only when its FloatUpRemove initialises; otherwise it is returned to the
    /// pool at once.
    /// </summary>
    private void ShowFloatingNumber(SkillTemplate skill, IdleNumber number, GameObject prefab, Color textColor)
    {
        GameObject numbers = Pooler.Instantiate(prefab);
        numbers.name = data.id + " number";
        FloatUpRemove damageNumbers = numbers.GetComponent<FloatUpRemove>();

        if (damageNumbers != null && damageNumbers.Init(skill, number, textColor, battle.healthContainer, this))
        {
            floatingNumbers.Add(numbers);

            // It's the damage numbers object's responsibitlity to call DamageFloated when it's done so it can be returned to the pool and makes it's memory footprint available to the next use of the prefab
        }
        else
        {
            Pooler.Destroy(numbers.gameObject);
        }
    }

    /// <summary>
    /// Stat-change variant used for level-up text, with a start delay passed through; same pooling
    /// rule as the skill variant.
    /// </summary>
    public void ShowFloatingNumber(string statType, IdleNumber statChange, GameObject prefab, float delay)
    {
        GameObject numbers = Pooler.Instantiate(prefab);
        numbers.name = data.id + " number";
        FloatUpRemove damageNumbers = numbers.GetComponent<FloatUpRemove>();

        if (damageNumbers != null && damageNumbers.Init(statType, statChange, battle.healthContainer, battle.dataManager.heroes, this, delay))
        {
            floatingNumbers.Add(numbers);

            // It's the damage numbers object's responsibitlity to call DamageFloated when it's done so it can be returned to the pool and makes it's memory footprint available to the next use of the prefab
        }
        else
        {
            Pooler.Destroy(numbers.gameObject);
        }
    }

	/// <summary>
	/// Ignores objects not tracked here, so a second call for the same object does not destroy it
	/// twice.
	/// </summary>
	public void DamageFloated(GameObject numbers)
	{
        if (!floatingNumbers.Contains(numbers))
        {
            return;
        }

        floatingNumbers.Remove(numbers);
		Pooler.Destroy(numbers.gameObject);
	}

    public void RemoveFloatingNumbers()
    {
        foreach (GameObject numbers in floatingNumbers)
        {
            Pooler.Destroy(numbers.gameObject);
        }

        floatingNumbers.Clear();
    }

	/// <summary>
	/// Looks the template up in data.skills and reads the parallel skillLevels entry; failing that,
	/// looks the skill itself up among temporary skills. Returns 0 for unknown skills and, with a
	/// logged error, for missing data, skills, skill or template.
	/// </summary>
	public int SkillLevel(BattleSkill skill)
	{
        if (data == null)
        {
            OurLog.LogError("SkillLevel data invalid for character " + name);
            return 0;
        }

        if (data.skills == null)
        {
            OurLog.LogError("SkillLevel data skills invalid for character " + name);
            return 0;
        }

        if (skill == null)
        {
            OurLog.LogError("SkillLevel skill invalid for character " + name);
            return 0;
        }

        if (skill.template == null)
        {
            OurLog.LogError("SkillLevel skill template invalid for character " + name);
            return 0;
        }

		int index = data.skills.IndexOf(skill.template);

		if (index > -1)
		{
			return (int)skillLevels[index];
		}

        index = tempSkills.IndexOf(skill);
        if (index > -1)
        {
            return tempSkillLevels[index];
        }

		return 0;
	}

	/// <summary>
	/// Only skills from data.skills can be set; temporary skills keep the level they were built at.
	/// </summary>
	public void SetSkillLevel(BattleSkill skill, int newLevel)
	{
		int index = data.skills.IndexOf(skill.template);
		
		if (index > -1)
		{
            skillLevels[index] = newLevel;
		}
	}

	public void AddStatusEffectPhase(StatusEffectPhase effect)
	{
		if (statusEffectPhases.Contains(effect))
		{
			return;
		}

		statusEffectPhases.Add(effect);
	}

	/// <summary>
	/// Removing the last phase that shares an owner also removes that owning status effect.
	/// </summary>
	public void RemoveStatusEffectPhase(StatusEffectPhase effect)
	{
		int index = statusEffectPhases.IndexOf(effect);
		if (index <= -1)
		{
			return;
		}

		statusEffectPhases.RemoveAt(index);

        bool differentPhaseStillPresent = false;
        foreach (StatusEffectPhase phase in statusEffectPhases)
        {
            if (phase.owner == effect.owner)
            {
                differentPhaseStillPresent = true;
                break;
            }
        }

        if (!differentPhaseStillPresent)
        {
            RemoveStatusEffect(effect.owner);
        }
    }

    public void RemoveStatusEffects()
    {
        List<StatusEffectPhase> removalPhases = new List<StatusEffectPhase>();

        foreach(StatusEffectPhase phase in statusEffectPhases)
        {
            removalPhases.Add(phase);
        }

        foreach (StatusEffectPhase phase in removalPhases)
        {
            phase.End();
        }

        // The phase will remove itself when it's invalid.
    }

    /// <summary>
    /// Matching uses substring tests: a pool containing All clears everything, otherwise an effect
    /// goes when its skill's pool string contains the given pool. Targets are gathered first
    /// because RemoveStatusEffect edits statusEffects.
    /// </summary>
    public void RemoveStatusEffectsInPool(string pool)
    {
        List<StatusEffect> removalEffects = new List<StatusEffect>();

        if (pool.Contains("All"))
        {
            removalEffects.AddRange(statusEffects);
        }
        else
        {
            foreach (StatusEffect effect in statusEffects)
            {
                if (effect.skill.pool.Contains(pool))
                {
                    removalEffects.Add(effect);
                }
            }
        }

        foreach (StatusEffect effect in removalEffects)
        {
            RemoveStatusEffect(effect);
        }
    }

	public void AddStatusEffect(StatusEffect effect)
	{
		if (statusEffects.Contains(effect))
		{
			return;
		}

		statusEffects.Add(effect);
	}

	/// <summary>
	/// Detaches each of the effect's phases whose target is this character before dropping the
	/// effect; does nothing when the effect is not registered.
	/// </summary>
	public void RemoveStatusEffect(StatusEffect effect)
	{
		int index = statusEffects.IndexOf(effect);
		if (index <= -1)
		{
			return;
		}
		
        foreach (StatusEffectPhase phase in effect.phases)
        {
            if (phase.target == this)
            {
                phase.RemoveFromTarget();
            }
        }
        
        statusEffects.Remove(effect);
	}

	/// <summary>
	/// Creates the Status Effects container under this character on first use and parents the
	/// effect to it.
	/// </summary>
	public void AttachStatusEffect(StatusEffect effect)
	{
        if (statusEffectContainer == null)
        {
            statusEffectContainer = Pooler.NewGameObject();
            statusEffectContainer.name = "Status Effects";
            statusEffectContainer.transform.SetParent(transform);
        }

        effect.transform.SetParent(statusEffectContainer.transform);	
	}

	/// <summary>
	/// Destroys the container that AttachStatusEffect parents effects to, then clears references
	/// back to this character from the phases' owners and from the effects before emptying both
	/// lists. Phases are not ended here.
	/// </summary>
	public void ClearStatusEffects()
	{
        if (statusEffectContainer != null)
        {
            Pooler.DestroyUnpooled(statusEffectContainer);
            statusEffectContainer = null;
        }
        
        // Our lists become defunct, pointing to invalid objects, so null those out.
        foreach (StatusEffectPhase effect in statusEffectPhases)
        {
            if (effect == null)
            {
                continue;
            }

            if (effect.owner == null)
            {
                continue;
            }

            if (effect.owner.attacker == this)
            {
                effect.owner.attacker = null;
            }

            if (effect.owner.defender == this)
            {
                effect.owner.defender = null;
            }
        }

        statusEffectPhases.Clear();

        foreach (StatusEffect effect in statusEffects)
        {
            if (effect == null)
            {
                continue;
            }
            if (effect.attacker == this)
            {
                effect.attacker = null;
            }

            if (effect.defender == this)
            {
                effect.defender = null;
            }
        }

        statusEffects.Clear();

	}

	public bool StatusEffectPhaseBelongs(StatusEffectPhase effect)
	{
		if (statusEffectPhases.Contains(effect))
		{
            return true;
		}

		return false;
    }

    /// <summary>
    /// deltaTime is scaled by status effects first; the skill's own Update then decides the return
    /// value.
    /// </summary>
    public bool UpdateSkill(BattleSkill skill, float deltaTime)
    {
        deltaTime = AffectSkillUpdateTimeWithStatusEffects(skill, deltaTime);
        return skill.Update(deltaTime, false);
    }

    /// <summary>
    /// A skill at level 0 receives no time, so it never advances. Otherwise each phase can rescale
    /// the time in list order.
    /// </summary>
    private float AffectSkillUpdateTimeWithStatusEffects(BattleSkill skill, float deltaTime)
    {
        int skillLevel = SkillLevel(skill);

        if (skillLevel == 0)
        {
            return 0.0f;
        }

        foreach (StatusEffectPhase statusEffect in statusEffectPhases)
        {
            deltaTime = statusEffect.AffectSkillUpdateTime(deltaTime, skillLevel);
        }

        return deltaTime;
    }

    public void DelaySkill(float newShortTime, BattleSkill skill)
	{
		skill.Delay(newShortTime);
    }
       
    /// <summary>
    /// Max health depends on active phases, so it is taken from data together with
    /// statusEffectPhases.
    /// </summary>
    public void SetMaxHitpoints()
	{ 
        maxHitpoints = data.FullHealthPoints(this, statusEffectPhases);
	}

    /// <summary>
    /// Clamps to 0..maxHitpoints; 120 with max 100 becomes 100 and -5 becomes 0. The small bar
    /// shows only while health is strictly between zero and max, so it hides at full health and at
    /// death. In no-heal mission modes a hero's value is saved to PlayerData, which SetLevel reads
    /// back.
    /// </summary>
    public void SetHitPoints(IdleNumber newHitpoints, bool animateChange)
    {
        if (newHitpoints > (IdleNumber)maxHitpoints)
		{
            newHitpoints = maxHitpoints;
		}
        else if (newHitpoints < 0.0f)
		{
			newHitpoints = 0.0f;
		}

        hitpoints = newHitpoints;

        if (healthBar != null)
        {
            if (hitpoints > (IdleNumber)0.0f && hitpoints < (IdleNumber)maxHitpoints)
            {
                healthBar.gameObject.SetActive(true);
            }
            else
            {
                healthBar.gameObject.SetActive(false);
            }
        }

        if (bossBar != null)
        {
            bossBar.SetBossHealthBar(hitpoints, maxHitpoints);
        }

        if (healthBar != null)
        {
            healthBar.SetHealth(hitpoints, maxHitpoints, animateChange);
        }

        if (hero && battle != null && battle.Mission != null && !MissionsManager.CanHealInMode(battle.Mission.mode))
        {
            playerData.SetHeroHealth(data.id, hitpoints);
        }
    }

    /// <summary>
    /// Zero is a no-op; any change goes through SetHitPoints with animation.
    /// </summary>
    public void AddHitPoints(IdleNumber addHitpoints)
	{
        if (addHitpoints == 0.0f)
        {
            return;
        }

        IdleNumber newHitpoints = hitpoints + addHitpoints;
        SetHitPoints(newHitpoints, true);
	}

    /// <summary>
    /// Clamps the result to at least 1 for heroes in simulation outside PVP, and outside simulation
    /// for enemies or heroes when the matching immortality cheat is on. Example: 3 hit points minus
    /// 10 gives -7, raised to 1.
    /// </summary>
    public void RemoveHitPoints(IdleNumber removeHitpoints, Snapshot snapshot)
	{
		if (removeHitpoints == 0.0f)
		{
			return;
		}

        IdleNumber newHitpoints = hitpoints - removeHitpoints;

        if ((simulation && hero && (snapshot == null || snapshot.mode != MissionsManager.Modes.PVP)) ||
            (!simulation && DataManager.Instance.immortalEnemiesCheat && !hero) ||
			(!simulation && DataManager.Instance.immortalHeroesCheat && hero))
		{
            if (newHitpoints <= 1)
			{
                newHitpoints = 1;
			}
		}

        SetHitPoints(newHitpoints, true);
    }

    /// <summary>
    /// Heroes upgrade through PlayerData, which returns the new skill level and sets hasUpgraded;
    /// if that raises the hero's level, SetLevel runs with animation. A null save data is fetched
    /// from PlayerData first. Non-heroes gain one level and always report success.
    /// </summary>
    public bool UpgradeSkill(BattleSkill battleSkill, int index, IdleNumber cost, PlayerSaveData playerSaveData)
    {
		bool hasUpgraded = false;

        if (hero)
        {
            if (playerSaveData == null)
            {
                playerSaveData = playerData.GetSaveData();
            }

            int oldLevel = playerData.HeroLevel(data.id, playerSaveData);
            skillLevels[index] = playerData.UpgradeSkillData(data.id, battleSkill.template.id, index, cost, ref hasUpgraded, playerSaveData);
            int newLevel = playerData.HeroLevel(data.id, playerSaveData);

            if (newLevel > oldLevel)
            {
                SetLevel(newLevel, true);
            }
        }
        else
        {
			hasUpgraded = true;

            skillLevels[index] = (int)skillLevels[index] + 1;
        }

        return hasUpgraded;
    }

    public void StartWalking()
    {
        PlayAnim("Walk", true);
    }

    /// <summary>
    /// Dead characters stay in their Dead animation instead of returning to Wait.
    /// </summary>
    public void StopWalking()
    {
        if (IsDead())
        {
            return;
        }

        PlayIdle(false);
    }

    /// <summary>
    /// immediate jumps straight to Wait; otherwise Wait is requested through PlayAnim with force,
    /// which goes through the controller's Stop Walking bool.
    /// </summary>
    public void PlayIdle(bool immediate)
    {
        if (simulation)
        {
            return;
        }

        if (immediate)
        {
            PlayImmediateAnim("Wait");
            return;
        }

        PlayAnim("Wait", true);
    }

    /// <summary>
    /// Sums a lower-cased stat over equipped items, counting an item that appears more than once
    /// only once. attributesOnly skips the base stat and useAttributes adds the attribute stat.
    /// Example with useAttributes true and attributesOnly false: an item with base 5 and attribute
    /// 2 adds 7.
    /// </summary>
    public IdleNumber StatItems(string stat, List<StatusEffectPhase> statusEffects, bool useAttributes, bool attributesOnly)
    {
        stat = stat.ToLower();

        IdleNumber value = 0.0f;
		List<Item> sharedItems = new List<Item>();

        foreach (Item item in equippedItems)
        {
            if (item == null)
            {
                continue;
            }

            if (sharedItems.Contains(item))
            {               
                continue;
            }

            IdleNumber newValue = 0.0f;
            if (!attributesOnly)
            {
				newValue = item.AffectedStat(stat, statusEffects);
            }
            value += newValue;

			if (useAttributes)
			{
				newValue = item.AffectedAttributeStat(stat, statusEffects);
				value += newValue;
			}

			sharedItems.Add(item);
        }

        return value;
    }

    public IdleNumber PrimaryStatItems(string primaryStat, List<StatusEffectPhase> statusEffects)
    {
        return StatItems(primaryStat, statusEffects, true, false);
    }

    public IdleNumber WeaponDamage(List<StatusEffectPhase> statusEffects)
    {
		return StatItems("damage", statusEffects, true, false);
    }

    /// <summary>
    /// The two calls split the sum: the first takes only base stats, the second only attribute
    /// stats, giving base plus attributes for the '&lt;type&gt; damage multi' stat.
    /// </summary>
    public IdleNumber ElementDamageTypeMultiplierItems(string damageType, List<StatusEffectPhase> statusEffects)
    {
        damageType = damageType.ToLower() + " damage multi";

        IdleNumber value = StatItems(damageType, statusEffects, false, false);
		value += StatItems(damageType, statusEffects, true, true);

		return value;
    }

    /// <summary>
    /// Averages the non-zero speed stats of weapons only, each item counted once; 0.8 and 1.2
    /// average 1.0. With no such weapon, or a non-positive average, returns 1.
    /// </summary>
    public float WeaponSpeed()
    {
        float value = 1.0f;
        string stat = "speed";

        float result = 0.0f;
        int count = 0;

        List<Item> sharedItems = new List<Item>();
        foreach (Item item in equippedItems)
        {
            if (item == null)
            {
                continue;
            }

            if (sharedItems.Contains(item))
            {
                continue;
            }

            if (item.data.equipmentType != ItemsManager.EquipmentType.Weapon)
            {
                continue;
            }

            float newValue = (float)item.AffectedStat(stat, statusEffectPhases);

            if (newValue != 0.0f)
            {
                result += newValue;
                count++;
            }

            sharedItems.Add(item);
        }
        float average = 0.0f;

        if (count > 0)
        {
            average = result / (float)count;
        }

        if (average > 0.0f)
        {
            value *= average;  
        }

        return value;
    }

    /// <summary>
    /// Multiplies the non-zero attribute speeds of every non-weapon item; a negative value is
    /// logged and made positive. Example: 0.9 and 0.8 give 0.72; no contributing items give 1.
    /// </summary>
    public float ItemSpeed()
    {
        float value = 1.0f;
        string stat = "speed";

        foreach (Item item in equippedItems)
        {
            if (item == null)
            {
                continue;
            }

            if (item.data.equipmentType == ItemsManager.EquipmentType.Weapon)
            {
                continue;
            }

            float newValue = (float)item.AffectedAttributeStat(stat, statusEffectPhases);
            if (newValue < 0.0f)
            {
                OurLog.LogError("CalculateSkillTimerFromItems speed value from item " + item.data.itemId + " is less than zero: " + newValue);
                newValue = -newValue;
            }
            if (newValue != 0.0f)
            {
                value *= newValue;
            }
        }                

        return value;
    }

    public float TotalItemSpeed()
    {
        float weaponSpeed = WeaponSpeed();
        float itemSpeed = ItemSpeed();

        return (weaponSpeed * itemSpeed);
    }

    /// <summary>
    /// Scales the skill's base timer by combined speed, so factors below 1 shorten it. Example:
    /// timer 2, weapon speed 1.0 and item speed 0.72 give 1.44.
    /// </summary>
    public float CalculateSkillTimerFromItems(SkillTemplate skill)
    {
        float time = (float)skill.timer;
        float totalSpeed = TotalItemSpeed();

        time *= totalSpeed;

        return time;
    }

    public IdleNumber ItemDodgeValue(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("dodge", statusEffects, true, false);
    }

    public IdleNumber ItemArmorValue(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("armor", statusEffects, true, false);
    }

    public IdleNumber ItemResistance(string damageType, List<StatusEffectPhase> statusEffects)
    {
        string stat = damageType.ToLower() + " resist";
        return StatItems(stat, statusEffects, true, false);
    }

    public IdleNumber ItemBlockChance(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("block chance", statusEffects, true, false);
    }

    public IdleNumber ItemBlockValue(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("block value", statusEffects, true, false);
    }

    public IdleNumber ItemHealthRegenValue(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("health regen", statusEffects, true, false);
    }

    public IdleNumber ItemHealthPointsValue(List<StatusEffectPhase> statusEffects)
    {
        return StatItems("health points", statusEffects, true, false);
    }

    public bool IsBoss()
    {
        return boss;
    }

    /// <summary>
    /// Tears the instance down for reuse: deregisters the rotation callback, releases status
    /// effects, skills, potions, floating numbers, the health bar and equipment, resets state to
    /// the defaults Init starts from, and disables this and any BattleHero or BattleEnemy
    /// component.
    /// </summary>
    public void Despawn()
    {
        RotationDetection.Instance.DeregisterCallback(RotationDetected);
        ClearStatusEffects();
        ClearBattleSkills();
        ClearPotions();
        RemoveFloatingNumbers();
        RemoveStatusEffects();
        RemoveHealthBar();
        hitpoints = 0.0f;
        level = 1;
        evolution = 1;
        rarity = ItemsManager.Rarity.Common;
        skillLevels.Clear();
        skillTimers.Clear();
        maxHitpoints = 0.0f;
        data = null;
        hero = false;
        spawnPoint = null;	
        ClearEquippedItems();	
        playerData = null;
        battle = null;
        ready = false;
        levelUpText = null;
        visible = true;
        engagement = null;
        simulation = false;
        tempSkills.Clear();
        tempSkillTemplates.Clear();
        tempSkillLevels.Clear();
        statusEffectContainer = null;
        boss = false;
        targetPosition = Vector3.zero;
        haveAttacked = false;
        battleCamera = null;   
        animatorComponent = null;
        topPosition = Vector2.zero;
        bossBar = null;
        lastAttackAnimName = string.Empty;
        healthbarPrefab = null;
        healthbarContainer = null;
                 
		BattleHero thisHero = GetComponent<BattleHero>();
		if (thisHero != null)
        {
			thisHero.enabled = false;
		}

		BattleEnemy thisEnemy = GetComponent<BattleEnemy>();
		if (thisEnemy != null)
		{
			thisEnemy.enabled = false;
		}

        enabled = false;
    }

    /// <summary>
    /// Runs only when a health bar was created; drops the old spot from the shared list before
    /// recomputing so this bar does not avoid itself.
    /// </summary>
    private void RotationDetected()
    {
        if (healthbarPrefab == null || healthbarContainer == null || healthBar == null)
        {
            return;
        }

        battle.HealthBarPositions.Remove(topPosition);
        topPosition = Vector2.zero;

        TopPosition(healthbarContainer, healthbarPrefab);
        PositionHealthBar();
    }

    /// <summary>
    /// Clears each item and returns it to the pool, then empties the list.
    /// </summary>
    private void ClearEquippedItems()
    {
        int itemCount = equippedItems.Count;
        for (int i = 0; i < itemCount; i++)
        {
            Item item = equippedItems[i];

            if (item != null)
            {
                item.Clear();
                Pooler.Destroy(item.gameObject);
            }
        }

        equippedItems.Clear();
    }

	public bool IsDead()
	{
        if ((IdleNumber)hitpoints <= (IdleNumber)0.0f)
		{
			return true;
		}

		return false;
	}	

    public bool Dance()
    {
        return Dance(false);
    }
    
    /// <summary>
    /// Plays Victory through the normal rules, so it is refused while walking or when Victory is
    /// already playing unless forced.
    /// </summary>
    public bool Dance(bool force)
    {
        return PlayAnim("Victory", force);
    }

    private bool UseOldAnims()
    {
        return false;
    }

    /// <summary>
    /// Needs both a particle path and a target node on the template; either missing or empty shows
    /// nothing.
    /// </summary>
    public void ShowHitEffect(BattleSkill skill)
    {
        if (skill.template.effectParticles == null || skill.template.effectParticles.Length <= 0)
        {
            return;
        }

        if (skill.template.effectTargetNode == null || skill.template.effectTargetNode.Length <= 0)
        {
            return;
        }

        AttachEffectPrefab(skill.template.effectParticles, skill.template.effectTargetNode);
    }

    public void ShowReviveEffect()
    {
        AttachEffectPrefab(battle.ReviveParticlesPath(), battle.ReviveParticlesNode());
    }

    /// <summary>
    /// The gold effect is placed at a node named in the string constants, then re-parented to the
    /// character root.
    /// </summary>
    public void ShowerGold(GameObject prefab)
    {
        GameObject instance = AttachEffectPrefab(prefab, DataManager.StringConstants["C_GoldenShowerNode"]);
        if (instance == null)
        {
            return;
        }

        instance.transform.SetParent(transform);
    }

    /// <summary>
    /// Loads the prefab from Resources by path; a missing prefab, or a missing node later, gives
    /// null.
    /// </summary>
    private GameObject AttachEffectPrefab(string particlesPath, string node)
    {
        GameObject prefab = Resources.Load<GameObject>(particlesPath);

        if (prefab == null)
        {
            return null;
        }

        return AttachEffectPrefab(prefab, node);
    }

    /// <summary>
    /// Instantiates the prefab under the named child node, copying the prefab's local rotation and
    /// position and resetting scale to one. Particle start size, start speed and renderer velocity
    /// scale are then multiplied by SkillTemplate.EffectScale.
    /// </summary>
    private GameObject AttachEffectPrefab(GameObject prefab, string node)
    {
        Transform parent = TransformHelper.FindChildTransformInTransform(base.transform, node);

        if (parent == null)
        {
            return null;
        }

        GameObject instance = Instantiate(prefab, Vector3.zero, Quaternion.identity) as GameObject;

        if (instance == null)
        {
            return null;
        }

        instance.transform.localRotation = prefab.transform.localRotation;
        instance.transform.SetParent(parent, true);
        instance.transform.localPosition = prefab.transform.localPosition;
        instance.transform.localScale = Vector3.one;

        ParticleSystem[] systems = instance.GetComponentsInChildren<ParticleSystem>();
        foreach (ParticleSystem system in systems)
        {
            system.startSize *= SkillTemplate.EffectScale;
            system.startSpeed *= SkillTemplate.EffectScale;
            
            ParticleSystemRenderer systemRenderer = system.GetComponent<ParticleSystemRenderer>();
            if ((bool)systemRenderer)
            {
                systemRenderer.velocityScale *= SkillTemplate.EffectScale;
            }
        }

        return instance;
    }

    public void Enable()
    {
        gameObject.SetActive(true);
    }

    public void Disable()
    {
        gameObject.SetActive(false);
    }

	public List<Dictionary<string, string>> GetStatData()
	{
		return battle.GetStatData();
	}

	public void PlayAudio(AudioClip audio)
	{
        if (simulation)
        {
            return;
        }

		if (audio == null)
		{
			return;
		}

        AudioManager.PlayBattleClip(audio);
	}

    /// <summary>
    /// Caches one temporary skill per template. A cached skill is reused only if it was built at
    /// the source skill's current level; otherwise all three parallel entries are dropped and a new
    /// one is built. Example: cached at level 2 with the source now at 3, so it is rebuilt and
    /// stored at 3.
    /// </summary>
    public BattleSkill TemporaryBattleSkill(BattleSkill source, SkillTemplate sourceTemplate, Snapshot snapshot)
    {
        int skillLevel = SkillLevel(source);
        int tempBattleSkillIndex = tempSkillTemplates.IndexOf(sourceTemplate);

        if (tempBattleSkillIndex > -1)
        {
            int tempSkillLevel = tempSkillLevels[tempBattleSkillIndex];

            if (tempSkillLevel != skillLevel)
            {
                tempSkillTemplates.RemoveAt(tempBattleSkillIndex);
                tempSkillLevels.RemoveAt(tempBattleSkillIndex);
                tempSkills.RemoveAt(tempBattleSkillIndex);
                tempBattleSkillIndex = -1;
            }
        }

        if (tempBattleSkillIndex > -1)
        {
            return tempSkills[tempBattleSkillIndex];
        }

        tempSkillTemplates.Add(sourceTemplate);
        tempSkillLevels.Add(skillLevel);
        
        BattleSkill newTempSkill = new BattleSkill(sourceTemplate, this, simulation, battle.skillsManager, null, null, null, true, snapshot);
        tempSkills.Add(newTempSkill);

        return newTempSkill;
    }

    /// <summary>
    /// Clears first so repeated calls do not stack potions.
    /// </summary>
    public void InitPotions()
    {
        MelneroPlayerHeroData saveData = playerData.Hero(data.id);

        ClearPotions();

        foreach (ItemsManager.PotionType potionType in (ItemsManager.PotionType[])Enum.GetValues(typeof(ItemsManager.PotionType)))
        {   
            // Invalid and Heal are skipped, so only timed potion types are restored from save data.
            if (potionType == ItemsManager.PotionType.Invalid)
            {
                continue;
            }

            if (potionType == ItemsManager.PotionType.Heal)
            {
                continue;
            }

            AddPotionIfUsed(saveData, potionType);
        }
    }

    /// <summary>
    /// A potion found in the hero's save data starts with its saved duration as lifetime, which
    /// UpdatePotions counts down in deltaTime units.
    /// </summary>
    private void AddPotionIfUsed(MelneroPlayerHeroData saveData, ItemsManager.PotionType potionType)
    {
        int duration = 0;

        if (PlayerData.HeroHasPotion(saveData, potionType.ToString(), ref duration))
        {
            CharacterPotion potion = new CharacterPotion();
            potion.type = potionType;
            potion.lifetime = duration;
            AddPotion(potion);
        }
    }

    public void ClearPotions()
    {
        potions.Clear();
    }

    public void AddPotion(CharacterPotion potion)
    {
        potions.Add(potion);
    }

    public float SPMultiplier()
    {
        return PotionMultiplier(ItemsManager.PotionType.XP, DataManager.FloatConstants["C_PotionXPMultiplier"]);
    }

    public float DamageMultiplier()
    {
        return PotionMultiplier(ItemsManager.PotionType.Damage, DataManager.FloatConstants["C_PotionDamageMultiplier"]);
    }

    /// <summary>
    /// Returns amount when any potion of the type is active, else 1; several potions of one type do
    /// not stack.
    /// </summary>
    private float PotionMultiplier(ItemsManager.PotionType type, float amount)
    {     
        float multi = 1.0f;
        foreach (CharacterPotion potion in potions)
        {
            if (potion.type == type)
            {
                multi = amount;
                break;
            }
        }

        return multi;
    }

    /// <summary>
    /// Returns copies so callers cannot change the live lifetimes.
    /// </summary>
    public List<CharacterPotion> GetPotions()
    {
        List<CharacterPotion> newPotions = new List<CharacterPotion>();

        foreach (CharacterPotion potion in potions)
        {
            CharacterPotion newPotion = new CharacterPotion();
            newPotion.type = potion.type;
            newPotion.lifetime = potion.lifetime;
            newPotions.Add(newPotion);
        }

        return newPotions;
    }

    public void MakeInvisible()
    {
        gameObject.SetActive(false);
        visible = false;
    }

    /// <summary>
    /// Also starts a shader fix coroutine hosted on playerData, so playerData must be set.
    /// </summary>
    public void MakeVisible()
    {
        gameObject.SetActive(true);
        visible = true;

        playerData.StartCoroutine(HeroesManager.FixCharacterShaders(gameObject));
    }

    /// <summary>
    /// Moves the character WalkOnOffset units to one side, left for 'left' and right for any other
    /// value, and sets its original position as the target for Update to walk back to. Returns at
    /// once unless the Animator has already been cached.
    /// </summary>
    public void WalkOn(string fromSide)
    {
        if (animatorComponent == null)
        {
            return;
        }

        Vector3 onPoint = transform.localPosition;
        Vector3 offPoint = onPoint;

        if (fromSide == "left")
        {
            offPoint.x -= BattleCharacter.WalkOnOffset;
        }
        else
        {
            offPoint.x += BattleCharacter.WalkOnOffset;
        }

        transform.localPosition = offPoint;
        targetPosition = onPoint;
        SetAnimationTrigger("Should Start Walking ", true);
    }

    /// <summary>
    /// Steps toward the target at WalkOnSpeed units per second. Arrival is detected when x reaches
    /// or passes the target x; it then snaps to the target, clears it, flips the walking bools and
    /// returns to idle. Example: x 0, target 100, deltaTime 0.5 moves to 50; the next such frame
    /// reaches 100.
    /// </summary>
    private void MoveToTarget(float deltaTime)
    {
        SetAnimationTrigger("Should Start Walking ", true);

        Vector3 move = targetPosition - transform.localPosition;
        move.Normalize();

        move *= deltaTime * WalkOnSpeed;

        Vector3 pos = transform.localPosition;
        Vector3 newPos = pos;
        newPos += move;

        if (((targetPosition.x < pos.x) && (targetPosition.x >= newPos.x)) ||
            ((targetPosition.x > pos.x) && (targetPosition.x <= newPos.x)))
        {
            newPos = targetPosition;
            targetPosition = Vector3.zero;

            SetAnimationTrigger("Should Start Walking ", false);
            SetAnimationTrigger("Should Stop Walking ", true);

            StopWalking();
        }

        transform.localPosition = newPos;
    }

    /// <summary>
    /// Stores the caller's list by reference, so ClearBattleSkills in Despawn also empties that
    /// list.
    /// </summary>
    public void SetBattleSkills(List<BattleSkill> newBattleSkills)
    {
        battleSkills = newBattleSkills;
    }

	private void ClearBattleSkills()
	{
        battleSkills.Clear();
	}
}
