/*
 * Writes the character's full stats into one text, one localised "name: value" line per stat in a
 * fixed order; Reset blanks it.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;

/// <summary>
/// The stats tab of the hero profile: the hero's full stats with its level, rarity and gear.
/// </summary>
public class HeroStats : MonoBehaviour
{
	public TextMeshProUGUI statsText;

	public void Show(BattleCharacter character)
	{
		CharacterData data = character.data;
		// The same empty effect list goes to every stat call that takes one.
		List<StatusEffectPhase> effects = new List<StatusEffectPhase>();

		statsText.text = Line("STAT_HEALTH", data.FullHealthPoints(character, effects))
			+ Line("STAT_DAMAGE", data.FullAllDamage(character))
			+ Line("STAT_STRENGTH", data.FullStrength(character, effects))
			+ Line("STAT_AGILITY", data.FullAgility(character, effects))
			+ Line("STAT_INTELLIGENCE", data.FullIntelligence(character, effects))
			+ Line("STAT_ARMOR", data.FullArmor(character, effects))
			+ Line("STAT_DODGE", data.FullDodgeValue(character, effects))
			+ Line("STAT_SPEED", data.FullSpeed(character));
	}

	public void Reset()
	{
		statsText.text = string.Empty;
	}

	string Line(string key, IdleNumber value)
	{
		// Each line ends in a newline, and values use IdleNumber's rounded form, so 1500 shows as
		// "1.5K".
		return Localisation.LocString(key) + ": " + value.ToRoundedString() + "\n";
	}
}
