/*
 * Holds one status-effect row as raw text. FromRow copies each named column's cell into a field
 * without parsing or checking it, so every value stays a string, numbers included, for later code
 * to read. A missing column or an empty cell becomes an empty string, never null, and a null row
 * gives an object whose fields are all empty.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// One row of the status-effect sheet: the target, time, trigger, effect, value and counter
/// strings of its two phases, as StatusEffect and StatusEffectPhase parse them.
/// </summary>
[Serializable]
public class StatusEffectData
{
	public string name;
	public string type;
	/// <summary>
	/// The effect1 fields hold the first phase and the effect2 fields hold the second, with the
	/// same columns for each.
	/// </summary>
	public string effect1Target;
	public string effect1Time;
	public string effect1Trigger;
	public string effect1Effect;
	public string effect1Value;
	public string effect1Counter;
	public string effect2Target;
	public string effect2Time;
	public string effect2Trigger;
	public string effect2Effect;
	public string effect2Value;
	public string effect2Counter;

	public static StatusEffectData FromRow(Dictionary<string, string> row)
	{
		StatusEffectData data = new StatusEffectData();
		// The default argument here is also empty, so Name behaves like the other columns.
		data.name = TSVParser.SafelyGetDataString(row, "Name");
		data.type = TSVParser.SafelyGetDataString(row, "Type", string.Empty);
		data.effect1Target = TSVParser.SafelyGetDataString(row, "Effect1 Target", string.Empty);
		data.effect1Time = TSVParser.SafelyGetDataString(row, "Effect1 Time", string.Empty);
		data.effect1Trigger = TSVParser.SafelyGetDataString(row, "Effect1 Trigger", string.Empty);
		data.effect1Effect = TSVParser.SafelyGetDataString(row, "Effect1 Effect", string.Empty);
		data.effect1Value = TSVParser.SafelyGetDataString(row, "Effect1 Value", string.Empty);
		data.effect1Counter = TSVParser.SafelyGetDataString(row, "Effect1 Counter", string.Empty);
		data.effect2Target = TSVParser.SafelyGetDataString(row, "Effect2 Target", string.Empty);
		data.effect2Time = TSVParser.SafelyGetDataString(row, "Effect2 Time", string.Empty);
		data.effect2Trigger = TSVParser.SafelyGetDataString(row, "Effect2 Trigger", string.Empty);
		data.effect2Effect = TSVParser.SafelyGetDataString(row, "Effect2 Effect", string.Empty);
		data.effect2Value = TSVParser.SafelyGetDataString(row, "Effect2 Value", string.Empty);
		data.effect2Counter = TSVParser.SafelyGetDataString(row, "Effect2 Counter", string.Empty);
		return data;
	}
}
