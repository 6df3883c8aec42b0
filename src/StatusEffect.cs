/*
 * Runs a skill's status effect as up to two phases, Initial and Second, read from the effect1 and
 * effect2 fields of a StatusEffectData. Init builds a template with empty phase objects.
 * CreateActive clones that template into a pooled battle-only instance bound to a defender,
 * attacker, mission and snapshot, and fills each phase's timing, trigger, effect, values and
 * counter from the data strings, resolved against the battle skill's effectValues. Apply begins
 * Initial, or Second if Initial cannot start, and DoUpdate then drives the active phases each
 * frame. Phases report back through PhaseConcluded, which may start Second after Initial or else
 * Conclude, returning the object to the pool; because a destroyed Unity object compares equal to
 * null, several calls check this == null afterwards.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Globalization;

using GameDataEditor;

using UnityEngine.UI;

public class StatusEffect : MonoBehaviour
{
	/// <summary>
	/// Initial reads the data's effect1 fields and Second reads its effect2 fields.
	/// </summary>
	public enum EffectPhase
	{
		Uninitialised = 0,
		Initial,
		Second
	}
	
	/// <summary>
	/// Chosen in GetTimeTypeForPhase from the keyword in the phase's time string; None when no
	/// keyword matches.
	/// </summary>
	public enum EffectTimeType
	{
		None = 0,
		Constant,
		Tick,
		Instant
	}
	
	public enum EffectType
	{
		None = 0,
		DamageMultiplier,
		Block,
		SkillSpeed,
		Damage,
		DamageFraction,
		DamageAttacker,
		Heal,
		StatChange,
		ChanceTrigger,
		Shield
	}
	
	public SkillTemplate skill;
	public BattleSkill battleSkill;
	public StatusEffectData data;
	
	public BattleCharacter defender;
	public BattleCharacter attacker;
	
	/// <summary>
	/// Shared by all instances and built lazily by CreatePhasePrefab.
	/// </summary>
	private static GameObject phasePrefab;
	public List<StatusEffectPhase> phases = new List<StatusEffectPhase>();
	/// <summary>
	/// Phases that have begun and not yet concluded; when PhaseConcluded empties this list, it
	/// either starts the next phase or concludes the effect.
	/// </summary>
	private List<StatusEffectPhase> active = new List<StatusEffectPhase>();
	
	public bool destroying;

	public MissionData mission;
	public Snapshot snapshot;
								
	static GameObject prefab = null;
	/// <summary>
	/// Builds one shared template object with a StatusEffect component, parented under a scene
	/// object named ObjectPrefabs if one is found; CreateActive clones it through the pooler.
	/// </summary>
	static void CreatePrefab ()
	{
		if(prefab == null)
		{
			prefab = Pooler.NewGameObject();
			prefab.name = "StatusEffect";
			
			StatusEffect skillPrefabScript = prefab.GetComponent<StatusEffect>();
			if(skillPrefabScript == null)
			{
				skillPrefabScript = prefab.AddComponent<StatusEffect>();
			}
			skillPrefabScript.enabled = true;
		
			GameObject objectPrefabs = GameObject.Find("ObjectPrefabs");
			
			if(null != objectPrefabs)
			{
				skillPrefabScript.transform.SetParent(objectPrefabs.transform);
			}
		}
	}

	static void CreatePhasePrefab ()
	{
		if(phasePrefab == null)
		{
			phasePrefab = Pooler.NewGameObject();
			phasePrefab.name = "StatusEffectPhase";

			StatusEffectPhase phasePrefabScript = phasePrefab.GetComponent<StatusEffectPhase>();
			if(phasePrefabScript == null)
			{
				phasePrefabScript = phasePrefab.AddComponent<StatusEffectPhase>();
			}
			phasePrefabScript.enabled = true;
			
			GameObject objectPrefabs = GameObject.Find("ObjectPrefabs");
			
			if(null != objectPrefabs)
			{
				phasePrefabScript.transform.SetParent(objectPrefabs.transform);
			}
		}
	}

	/// <summary>
	/// Builds a template: the two phases get only owner and phase set here, and CreateActive fills
	/// the rest for each live copy.
	/// </summary>
	public void Init(SkillTemplate newSkill, StatusEffectData newData)
	{
		Clear();
		
		name = newData.name;
		skill = newSkill;
		data = newData;
		
		CreatePhase(EffectPhase.Initial);
		CreatePhase(EffectPhase.Second);
	}
	
	/// <summary>
	/// Drops every reference and phase so a pooled object carries nothing into its next use.
	/// </summary>
	public void Clear ()
	{
		skill = null;
		battleSkill = null;
		data = null;
		defender = null;
		attacker = null;
		
		foreach(StatusEffectPhase phase in phases)
		{
			phase.Clear();
		}
		phases.Clear();
		
		foreach(StatusEffectPhase phase in active)
		{
			phase.Clear();
		}
		active.Clear();
		
		destroying = false;

		mission = null;
		snapshot = null;
	}

	/// <summary>
	/// Called on a template made by Init; returns the new live instance, or null when no phase
	/// resolves a target.
	/// </summary>
	public StatusEffect CreateActive (MissionData mission, BattleSkill battleSkill, BattleCharacter newDefender, BattleCharacter newAttacker, Battle battle, Snapshot snapshot)
	{
		if(battleSkill == null)
		{
			OurLog.LogError("StatusEffect::CreateActive battleSkill invalid!");
		}
		
		CreatePrefab();
		
		GameObject obj = Pooler.Instantiate(Pooler.PoolType.BattleOnly, prefab);
		StatusEffect script = obj.GetComponent<StatusEffect>();
		
		script.name = name;
		
		script.mission = mission;
		script.skill = skill;
		script.battleSkill = battleSkill;
		script.data = data;
		script.defender = newDefender;
		script.attacker = newAttacker;
		script.snapshot = snapshot;
		
		CreatePhasePrefab();
		
		foreach(StatusEffectPhase originalPhase in phases)
		{
			// Resolved on the new instance so it uses the new defender and attacker; for a Second
			// phase aimed at "attacker", it reads the Initial clone's other, which is already set
			// because Init adds Initial before Second.
			BattleCharacter phaseTarget = script.GetTargetForPhase(originalPhase.phase);
			
			if(phaseTarget == null)
			{
				continue;
			}
			
			GameObject phaseObj = Pooler.Instantiate(Pooler.PoolType.BattleOnly, phasePrefab);
			StatusEffectPhase phaseScript = phaseObj.GetComponent<StatusEffectPhase>();
			
			phaseScript.name = "Phase";
			phaseScript.owner = script;
			phaseScript.phase = originalPhase.phase;
			phaseScript.battle = battle;
			phaseScript.target = phaseTarget;
			// other is whichever of the two parties is not the target; it stays null if the target
			// is neither.
			if(phaseScript.target == newDefender)
			{
				phaseScript.other = newAttacker;
			}
			else if(phaseScript.target == newAttacker)
			{
				phaseScript.other = newDefender;
			}
			phaseScript.timeType = originalPhase.timeType;
			phaseScript.trigger = originalPhase.trigger;
			phaseScript.effect = originalPhase.effect;
			foreach(string value in originalPhase.values)
			{
				phaseScript.values.Add(value);
			}
			phaseScript.counter = originalPhase.counter;
			phaseScript.time = originalPhase.time;
			phaseScript.tickTime = originalPhase.tickTime;
			
			// Don't copy as we're just resetting them all on create, pooled object leaking data in values
			string timeParametersString = string.Empty;
			// Overwrites the time type copied above; e.g. "timetick;5;1" gives Tick and the
			// parameter string "5;1".
			phaseScript.timeType = GetTimeTypeForPhase(originalPhase.phase, out timeParametersString);
			script.GetTimeForPhase(timeParametersString, out phaseScript.time, out phaseScript.tickTime);
			
			phaseScript.trigger = script.GetTriggerForPhase(originalPhase.phase);
			phaseScript.effect = script.GetEffectForPhase(originalPhase.phase);
			// Replaces the list filled by the copy loop above, so only the freshly parsed values
			// remain.
			phaseScript.values = script.GetValuesForPhase(originalPhase.phase);
			phaseScript.counter = script.GetCounterForPhase(originalPhase.phase);
			
			script.phases.Add(phaseScript);
			
			phaseScript.transform.SetParent(script.transform);
		}
		
		// A phase is added only when its target resolved, so zero phases means nothing can apply.
		if(script.phases.Count <= 0)
		{
			// Nothing created - wipe it
			script.Clear();
			Pooler.Destroy(script.gameObject);
			script = null;
		}
		
		return script;
	}
	
	/// <summary>
	/// Returns true when Initial begins; otherwise tries Second, and reports false if this object
	/// was destroyed along the way.
	/// </summary>
	public bool Apply ()
	{
		if(!BeginPhase(EffectPhase.Initial))
		{
			if(this == null)
			{
				return false;
			}
			
			bool began = BeginPhase(EffectPhase.Second);
			if(this == null)
			{
				return false;
			}
			
			return began;
		}
		
		return true;
	}
	
	public void CreatePhase (EffectPhase phase)
	{
		CreatePhasePrefab();
		
		GameObject obj = Pooler.Instantiate(phasePrefab);
		StatusEffectPhase script = obj.GetComponent<StatusEffectPhase>();
		script.name = "Phase";
		script.owner = this;
		script.phase = phase;
		script.transform.SetParent(transform);
		phases.Add(script);
	}
	
	/// <summary>
	/// Finds the phase by kind, registers the effect and phase on the target, then starts it;
	/// returns false when the phase is missing, has no target, or the effect was destroyed during
	/// Begin.
	/// </summary>
	public bool BeginPhase (EffectPhase newPhase)
	{
		StatusEffectPhase phase = null;
		foreach(StatusEffectPhase originalPhase in phases)
		{
			if(originalPhase.phase == newPhase)
			{
				phase = originalPhase;
				break;
			}
		}
		if(phase == null)
		{
			return false;
		}
		
		// An "attacker" target is resolved again on each begin, so a Second phase follows the
		// Initial phase's current other.
		if(phase.target == null || PhaseIsCounterAttack(phase))
		{
			phase.target = GetTargetForPhase(newPhase);
		}
		
		if(phase.target == null)

		{
			return false;
		}

		active.Add(phase);
		
		phase.target.AddStatusEffect(this);
		phase.target.AddStatusEffectPhase(phase);
		
		phase.Begin(mission, snapshot);

		// Phase begin may determine that this status effect not required and get cleared
		if(this == null)
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// "target" maps to the defender and "self" to the attacker; "attacker" means the attacker for
	/// Initial and the Initial phase's other for Second. Any other string gives null, which
	/// suppresses the phase.
	/// </summary>
	public BattleCharacter GetTargetForPhase (EffectPhase phase)
	{
		string phaseTarget = string.Empty;
		
		if(phase == EffectPhase.Initial)
		{
			phaseTarget = (string)data.effect1Target;
		}
		else if(phase == EffectPhase.Second)
		{
			phaseTarget = (string)data.effect2Target;
		}
		
		if(phaseTarget == "target")
		{
			return defender;
		}
		else if(phaseTarget == "self")
		{
			return attacker;
		}
		else if(phaseTarget == "attacker")
		{
			if(phase == EffectPhase.Initial)
			{
				return attacker;
			}
			else if(phase == EffectPhase.Second)
			{
				StatusEffectPhase initialPhase = GetPhaseForPhase(EffectPhase.Initial);
				if(initialPhase != null)
				{
					return initialPhase.other;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Matches keywords with Contains, testing constant, then tick, then instant; the parameters
	/// are taken as everything after the keyword length plus one separator character, which assumes
	/// the keyword starts the string.
	/// </summary>
	public EffectTimeType GetTimeTypeForPhase (EffectPhase phase, out string timeParametersString)
	{
		string phaseTime = string.Empty;

		timeParametersString = string.Empty;

		if(phase == EffectPhase.Initial)
		{
			phaseTime = (string)data.effect1Time;
		}
		else if(phase == EffectPhase.Second)
		{
			phaseTime = (string)data.effect2Time;
		}

		const string timeConstant = "timeconstant";
		const string timeTick = "timetick";
		const string timeInstant = "instant";

		EffectTimeType timeType = EffectTimeType.None;

		if(phaseTime.Contains(timeConstant))
		{
			timeType = EffectTimeType.Constant;
			if(phaseTime.Length > timeConstant.Length)
			{
				timeParametersString = phaseTime.Substring(timeConstant.Length + 1);
			}
		}
		else if(phaseTime.Contains(timeTick))
		{
			timeType = EffectTimeType.Tick;
			if(phaseTime.Length > timeTick.Length)
			{
				timeParametersString = phaseTime.Substring(timeTick.Length + 1);
			}
		}
		else if(phaseTime.Contains(timeInstant))
		{
			timeType = EffectTimeType.Instant;
			if(phaseTime.Length > timeInstant.Length)
			{
				timeParametersString = phaseTime.Substring(timeInstant.Length + 1);
			}
		}

		return timeType;
	}

	/// <summary>
	/// Zeros stay when the parameter string is empty, since splitting "" yields one empty element;
	/// otherwise the first part is time and the optional second part is tickTime.
	/// </summary>
	public void GetTimeForPhase (string timeParametersString, out float time, out float tickTime)
	{
		time = 0.0f;
		tickTime = 0.0f;

		string[] timeParameters = timeParametersString.Split(';');
		if(timeParameters.Length <= 0 ||
		   (timeParameters.Length == 1 && timeParameters[0] == string.Empty))
		{
			return;
		}

		// Each part is resolved through SkillsManager.ResolveParameter with default "0";
		// InvariantCulture keeps "0.5" parsing the same in every locale.
		time = float.Parse(SkillsManager.ResolveParameter(timeParameters[0], "0", battleSkill.effectValues), CultureInfo.InvariantCulture);
		if(timeParameters.Length > 1)
		{
			tickTime = float.Parse(SkillsManager.ResolveParameter(timeParameters[1], "0", battleSkill.effectValues), CultureInfo.InvariantCulture);
		}
	}
	
	public string GetTriggerForPhase (EffectPhase phase)
	{
		string phaseTrigger = string.Empty;
		
		if(phase == EffectPhase.Initial)
		{
			phaseTrigger = (string)data.effect1Trigger;
		}
		else if(phase == EffectPhase.Second)
		{
			phaseTrigger = (string)data.effect2Trigger;
		}

		phaseTrigger = SkillsManager.ResolveParameters(phaseTrigger, battleSkill.effectValues);
		
		return phaseTrigger;
	}
	
	public string GetEffectForPhase (EffectPhase phase)
	{
		string effect = string.Empty;
		
		if(phase == EffectPhase.Initial)
		{
			effect = (string)data.effect1Effect;
		}
		else if(phase == EffectPhase.Second)
		{
			effect = (string)data.effect2Effect;
		}

		effect = SkillsManager.ResolveParameters(effect, battleSkill.effectValues);
		
		return effect;
	}
	
	/// <summary>
	/// Split always returns at least one element, so "10;20" gives ["10","20"] and "10" gives
	/// ["10"].
	/// </summary>
	public List<string> GetValuesForPhase (EffectPhase phase)
	{
		string value = string.Empty;
		
		if(phase == EffectPhase.Initial)
		{
			value = (string)data.effect1Value;
		}
		else if(phase == EffectPhase.Second)
		{
			value = (string)data.effect2Value;
		}

		value = SkillsManager.ResolveParameters(value, battleSkill.effectValues);

		string[] multipleValues = value.Split(';');
		List<string> values = null;
		if(multipleValues.Length <= 0)
		{
			// Single value - put into assuming no modifiers coming in
			values = new List<string>();
			values.Add(value);
		}
		else
		{
			// Multiple values - split on ; for multival
			values = new List<string>(multipleValues);
		}
		
		return values;
	}
	
	/// <summary>
	/// Any "inf" in the resolved string gives -1; otherwise the IdleNumber parse is cast to int,
	/// and empty or unparsable text gives 0.
	/// </summary>
	public int GetCounterForPhase (EffectPhase phase)
	{
		string counter = string.Empty;
		
		if(phase == EffectPhase.Initial)
		{
			counter = (string)data.effect1Counter;
		}
		else if(phase == EffectPhase.Second)
		{
			counter = (string)data.effect2Counter;
		}

		counter = SkillsManager.ResolveParameters(counter, battleSkill.effectValues);
		
		int finalCounter = 0;
		
		if(counter.Contains("inf"))
		{
			finalCounter = -1;
		}
		else if(counter.Length > 0)
		{
			IdleNumber counterValue = 0.0f;
			if(IdleNumber.TryParse(counter, out counterValue))
			{
				finalCounter = (int)counterValue;
			}
		}
		
		return finalCounter;
	}
	
	public void DoUpdate (float deltaTime)
	{
		// Iterates a copy so that a phase concluding during its update, which removes it from
		// active, does not break the enumeration.
		List<StatusEffectPhase> tmp = new List<StatusEffectPhase>(active);
		foreach( StatusEffectPhase phase in tmp)
		{
			phase.DoUpdate(deltaTime);
		}
	}
	
	/// <summary>
	/// When the last active phase ends, doNext asks DoNextPhase to start a successor; if there is
	/// none, or doNext is false, the whole effect concludes. If a successor began, the effect stays
	/// alive.
	/// </summary>
	public void PhaseConcluded (StatusEffectPhase phase, bool doNext)
	{
		StatusLog("StatusEffect " + name + " PhaseConcluded donext " + doNext);
		
		active.Remove(phase);
		
		if(phase.target != null)
		{
			StatusLog("StatusEffect " + name + " removing phase from target " + phase.target.name);
			phase.RemoveFromTarget();
		}
		
		if(active.Count <= 0)
		{
			bool concludeAfterPhases = false;
			if(doNext)
			{
				if(!DoNextPhase(phase))
				{
					// Only active will freeze things
					concludeAfterPhases = true;
				}
			}
			else
			{
				concludeAfterPhases = true;
			}

			// Phases may have been destroyed
			if(this == null)
			{
				return;
			}

			if(concludeAfterPhases)
			{
				Conclude();
			}
		}
	}
	
	private StatusEffectPhase GetPhaseForPhase(EffectPhase phase)
	{
		foreach(StatusEffectPhase originalPhase in phases)
		{
			if(originalPhase.phase == phase)
			{
				return originalPhase;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Only an Initial phase has a successor; this returns false when Second is missing, already
	/// active, or fails to begin, which makes the caller conclude.
	/// </summary>
	public bool DoNextPhase (StatusEffectPhase phase)
	{
		StatusEffectPhase otherPhase = null;
		if(phase.phase == EffectPhase.Initial)
		{
			foreach(StatusEffectPhase originalPhase in phases)
			{
				if(originalPhase.phase == EffectPhase.Second)
				{
					otherPhase = originalPhase;
					break;
				}
			}
		}
		
		if(otherPhase != null)
		{
			bool foundOther = false;
			foreach(StatusEffectPhase activePhase in active)
			{
				if(activePhase == otherPhase)
				{
					foundOther = true;
					break;
				}
			}
			
			if(foundOther)
			{
				return false;
			}
			
			if(!BeginPhase(EffectPhase.Second))
			{
				return false;
			}
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Clears active first, then detaches every phase from its target, resets and returns the
	/// object to the pool; the instance must not be used afterwards.
	/// </summary>
	public void Conclude ()
	{
		StatusLog("Conclude " + name);
		
		active.Clear();
		
		foreach(StatusEffectPhase phase in phases)
		{
			phase.RemoveFromTarget();
		}
		
		Clear();
		
		Pooler.Destroy(gameObject);
	}
	
	/// <summary>
	/// Phases aimed at "attacker" count as counter attacks, which makes BeginPhase resolve their
	/// target again.
	/// </summary>
	public bool PhaseIsCounterAttack (StatusEffectPhase phase)
	{
		string phaseTarget = string.Empty;
		
		if(phase.phase == EffectPhase.Initial)
		{
			phaseTarget = (string)data.effect1Target;
		}
		else if(phase.phase == EffectPhase.Second)
		{
			phaseTarget = (string)data.effect2Target;
		}
		
		if(phaseTarget == "attacker")
		{
			return true;
		}
		
		return false;
	}

	/// <summary>
	/// Writes only when DataManager.ShowStatusLog is set.
	/// </summary>
	void StatusLog(string statusLog)
	{
		if(DataManager.ShowStatusLog)
		{
			OurLog.Log(statusLog);
		}
	}
	
}
