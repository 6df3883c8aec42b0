/*
 * Fills the multiplier fields from a sheet. ParseData asks the TSVParser on the same object for
 * its rows and turns each named column of the first row into a float through Multiplier. The
 * fields start at 1, so an object with no TSVParser, or a sheet with no data rows, leaves every
 * multiplier as it was.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// The stat multipliers for bosses, mini-bosses or elite campaigns, read from the first row of the
/// sheet on this object (columns named like the enemy sheet's stats, plus "Skill Level").
/// </summary>
public class SpecialEnemyScaling : MonoBehaviour
{
	public BeardyFloat strength = 1f;
	public BeardyFloat agility = 1f;
	public BeardyFloat intelligence = 1f;
	public BeardyFloat healthPoints = 1f;
	public BeardyFloat healthRegen = 1f;
	public BeardyFloat armor = 1f;
	public BeardyFloat physicalResist = 1f;
	public BeardyFloat fireResist = 1f;
	public BeardyFloat coldResist = 1f;
	public BeardyFloat arcaneResist = 1f;
	public BeardyFloat natureResist = 1f;
	public BeardyFloat fireDamage = 1f;
	public BeardyFloat coldDamage = 1f;
	public BeardyFloat arcaneDamage = 1f;
	public BeardyFloat natureDamage = 1f;
	public float skillLevelMultiplier = 1f;

	public void ParseData()
	{
		TSVParser parser = GetComponent<TSVParser>();
		if (parser == null) {
			return;
		}
		List<Dictionary<string, string>> rows = parser.Parse();
		if (rows.Count <= 0) {
			return;
		}
		// Rows after the first are ignored.
		Dictionary<string, string> row = rows[0];
		strength = Multiplier(row, "Strength");
		agility = Multiplier(row, "Agility");
		intelligence = Multiplier(row, "Intelligence");
		healthPoints = Multiplier(row, "Health Points");
		healthRegen = Multiplier(row, "Health Regen");
		armor = Multiplier(row, "Armor");
		physicalResist = Multiplier(row, "Physical Resist");
		fireResist = Multiplier(row, "Fire Resist");
		coldResist = Multiplier(row, "Cold Resist");
		arcaneResist = Multiplier(row, "Arcane Resist");
		natureResist = Multiplier(row, "Nature Resist");
		fireDamage = Multiplier(row, "Fire Damage");
		coldDamage = Multiplier(row, "Cold Damage");
		arcaneDamage = Multiplier(row, "Arcane Damage");
		natureDamage = Multiplier(row, "Nature Damage");
		skillLevelMultiplier = Multiplier(row, "Skill Level");
	}

	/// <summary>
	/// A missing column or an empty cell reads as "1", which gives a multiplier of 1. The invariant
	/// culture reads "1.5" as 1.5 whatever the device's locale. A cell that is not a number throws,
	/// and the fields already set earlier in that ParseData call keep their new values.
	/// </summary>
	static float Multiplier(Dictionary<string, string> row, string column)
	{
		return float.Parse(TSVParser.SafelyGetDataString(row, column, "1"), CultureInfo.InvariantCulture);
	}
}
