using UnityEngine;
using TMPro;

/// <summary>
/// The tooltip held open over a battle skill: its name, description and upgrades.
/// </summary>
public class BattleSkillInfo : MonoBehaviour
{
	public TextMeshProUGUI skillName;
	public TextMeshProUGUI skillDescription;
	public SkillUpgradesPanel upgrades;
}
