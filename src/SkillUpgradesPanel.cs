using UnityEngine;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Lists a skill's upgrades, one row each: the level it comes at and what it does. Rows up to the
/// highest upgrade reached are shown as reached; with highlightHighest that one stands out.
/// </summary>
public class SkillUpgradesPanel : MonoBehaviour
{
	public List<TextMeshProUGUI> rows = new List<TextMeshProUGUI>();
	public Color reachedColor = Color.white;
	public Color lockedColor = Color.grey;
	public Color highlightColor = Color.yellow;

	public void SetSkill(SkillTemplate skill, int highest, bool highlightHighest)
	{
		for (int i = 0; i < rows.Count; i++) {
			TextMeshProUGUI row = rows[i];
			if (i >= skill.upgrades.Count) {
				row.gameObject.SetActive(false);
				continue;
			}
			SkillTemplate.SkillUpgrade upgrade = skill.upgrades[i];
			row.gameObject.SetActive(true);
			row.text = Localisation.LocString("SKILL_UNLOCKED_AT") + " " + upgrade.level + ": " + upgrade.description;
			if (highlightHighest && i == highest) {
				row.color = highlightColor;
			} else if (i <= highest) {
				row.color = reachedColor;
			} else {
				row.color = lockedColor;
			}
		}
	}
}
