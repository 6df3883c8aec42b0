/*
 * Builds skill templates lazily: the first SkillFromId call parses the status-effect sheet into a
 * name lookup, then turns each skills-sheet row into a SkillTemplate, attaching a new StatusEffect
 * object when the row names a known effect. LinkSkills and the upgrade helpers read these
 * templates. The static resolvers turn "$n" placeholders and the word "level" into values and, for
 * effect strings, evaluate simple arithmetic with a small recursive-descent parser.
 * damageMultiplier holds the relic skill boost set by CalculateMultipliers, which SkillTemplate
 * applies to heroes' damage.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

/// <summary>
/// Loads the skills sheet (the TSVParser on this object) and the status-effect sheet, links skill
/// ids to templates and resolves the "$n" parameters of effect strings from a skill's values.
/// </summary>
public class SkillsManager : MonoBehaviour
{
	public TSVParser statusEffectsParser;
	public RelicsManager relicsManager;
	public EventsManager eventsManager;
	public float damageMultiplier = 1.0f;

	/// <summary>
	/// Null until the first parse; ParseData then replaces it with a new list.
	/// </summary>
	List<SkillTemplate> templates;
	bool showMultiples;

	void ParseData()
	{
		templates = new List<SkillTemplate>();

		Dictionary<string, StatusEffectData> effects = new Dictionary<string, StatusEffectData>();
		if (statusEffectsParser != null) {
			foreach (Dictionary<string, string> row in statusEffectsParser.Parse()) {
				StatusEffectData data = StatusEffectData.FromRow(row);
				// A later row with the same name replaces an earlier one.
				effects[data.name] = data;
			}
		}

		TSVParser parser = GetComponent<TSVParser>();
		// Without a skills sheet, templates stays an empty list, so lookups return null and do not
		// parse again.
		if (parser == null) {
			OurLog.LogError("SkillsManager has no skills sheet");
			return;
		}

		foreach (Dictionary<string, string> row in parser.Parse()) {
			SkillTemplate skill = CreateFromRow(row);
			string effectName = TSVParser.SafelyGetDataString(row, "Status Effect", string.Empty);
			if (effectName != string.Empty) {
				if (effects.ContainsKey(effectName)) {
					// Each skill gets its own StatusEffect object under this manager, even when
					// several skills name the same effect.
					GameObject effectObject = new GameObject(effectName);
					effectObject.transform.SetParent(transform);
					skill.statusEffect = effectObject.AddComponent<StatusEffect>();
					skill.statusEffect.Init(skill, effects[effectName]);
				} else {
					OurLog.LogError("SkillsManager skill " + skill.id + " has unknown status effect " + effectName);
				}
			}
			templates.Add(skill);
		}
	}

	static SkillTemplate CreateFromRow(Dictionary<string, string> row)
	{
		SkillTemplate skill = new SkillTemplate();
		skill.id = TSVParser.SafelyGetDataString(row, "Skill ID");
		skill.damageType = TSVParser.SafelyGetDataString(row, "Damage Type", "Physical");
		// int.Parse throws on text that is not a whole number, so a bad Base Damage cell stops the
		// parse with an exception.
		skill.baseDamage = int.Parse(TSVParser.SafelyGetDataString(row, "Base Damage", "0"), CultureInfo.InvariantCulture);
		skill.damageScaling = ParseFloat(TSVParser.SafelyGetDataString(row, "Damage Scaling", "0"));
		skill.timer = ParseFloat(TSVParser.SafelyGetDataString(row, "Timer", "1"));
		skill.target = TSVParser.SafelyGetDataString(row, "Target", "single").ToLower();
		string party = TSVParser.SafelyGetDataString(row, "Party", string.Empty).ToLower();
		// A blank Party column treats negative base damage as a heal on the own party: base -50
		// with no Party gives ownParty true, while "own" sets it at any damage.
		skill.ownParty = party == "own" || (party == string.Empty && skill.baseDamage < 0);
		skill.pool = SplitList(TSVParser.SafelyGetDataString(row, "Pool", string.Empty));
		skill.floatText = Localised(TSVParser.SafelyGetDataString(row, "Float Text", string.Empty));
		skill.floatColor = ParseColor(TSVParser.SafelyGetDataString(row, "Float Color", string.Empty));
		skill.effectParticles = TSVParser.SafelyGetDataString(row, "Particles", string.Empty);
		if (skill.effectParticles != string.Empty) {
			// With the default ParticlesPath, "Fire" becomes "Particles/Fire".
			skill.effectParticles = SkillTemplate.ParticlesPath + "/" + skill.effectParticles;
		}
		skill.effectParticlesTarget = TSVParser.SafelyGetDataString(row, "Particles Target", string.Empty);
		skill.effectTargetNode = TSVParser.SafelyGetDataString(row, "Target Node", string.Empty);
		skill.icon = TSVParser.SafelyGetDataString(row, "Icon", skill.id);
		string barSprite = TSVParser.SafelyGetDataString(row, "Bar Sprite", string.Empty);
		if (barSprite != string.Empty) {
			skill.barSprite = AssetsManager.GetSprite(barSprite);
		}
		string hitSound = TSVParser.SafelyGetDataString(row, "Hit Sound", string.Empty);
		if (hitSound != string.Empty) {
			skill.hitClip = Resources.Load<AudioClip>(hitSound);
		}
		skill.effectValues = SplitList(TSVParser.SafelyGetDataString(row, "Effect Values", string.Empty));
		IdleNumber.TryParse(TSVParser.SafelyGetDataString(row, "Upgrade Cost", "1"), out skill.upgradeCost);
		skill.upgradeCostScaling = ParseFloat(TSVParser.SafelyGetDataString(row, "Upgrade Cost Scaling", "1"));

		skill.skillName = Localised(TSVParser.SafelyGetDataString(row, "Name", skill.id));
		// The description's "$n" markers take the skill's own effect values; each upgrade below
		// uses its own values instead.
		skill.description = ResolveParameters(Localised(TSVParser.SafelyGetDataString(row, "Description", string.Empty)), skill.effectValues);

		// Upgrades are read as Upgrade1, Upgrade2, ... and stop at the first missing column or
		// blank level.
		for (int n = 1; row.ContainsKey("Upgrade" + n + " Level"); n++) {
			string level = TSVParser.SafelyGetDataString(row, "Upgrade" + n + " Level", string.Empty);
			if (level == string.Empty) {
				break;
			}
			SkillTemplate.SkillUpgrade upgrade = new SkillTemplate.SkillUpgrade();
			upgrade.level = int.Parse(level, CultureInfo.InvariantCulture);
			upgrade.effectValues = SplitList(TSVParser.SafelyGetDataString(row, "Upgrade" + n + " Values", string.Empty));
			upgrade.description = ResolveParameters(Localised(TSVParser.SafelyGetDataString(row, "Upgrade" + n + " Description", string.Empty)), upgrade.effectValues);
			skill.upgrades.Add(upgrade);
		}

		return skill;
	}

	static string Localised(string key)
	{
		if (key == string.Empty) {
			return key;
		}
		return Localisation.LocString(key);
	}

	static float ParseFloat(string text)
	{
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	static List<string> SplitList(string text)
	{
		List<string> list = new List<string>();
		if (text != string.Empty) {
			list.AddRange(text.Split(';'));
		}
		return list;
	}

	/// <summary>
	/// "RRGGBB" in hex; an empty or bad entry is white.
	/// </summary>
	static Color ParseColor(string hex)
	{
		hex = hex.TrimStart('#');
		int rgb;
		if (hex.Length != 6 || !int.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out rgb)) {
			return Color.white;
		}
		// Example: "#FF8000" gives 0xFF8000, split into red 1, green 128/255 (about 0.5) and blue
		// 0.
		return new Color(((rgb >> 16) & 255) / 255.0f, ((rgb >> 8) & 255) / 255.0f, (rgb & 255) / 255.0f);
	}

	public SkillTemplate SkillFromId(string id)
	{
		if (templates == null) {
			ParseData();
		}
		// Linear search; the first template with the id wins, so a duplicate id later in the sheet
		// is never found.
		foreach (SkillTemplate skill in templates) {
			if (skill.id == id) {
				return skill;
			}
		}
		return null;
	}

	/// <summary>
	/// Unknown ids are logged and left out.
	/// </summary>
	public List<SkillTemplate> LinkSkills(List<string> ids)
	{
		List<SkillTemplate> skills = new List<SkillTemplate>();
		foreach (string id in ids) {
			SkillTemplate skill = SkillFromId(id);
			if (skill == null) {
				OurLog.LogError("SkillsManager LinkSkills unknown skill " + id);
				continue;
			}
			skills.Add(skill);
		}
		return skills;
	}

	/// <summary>
	/// The index in template.upgrades of the last upgrade reached, -1 for none.
	/// </summary>
	public int HighestUpgrade(BattleSkill battleSkill)
	{
		return HighestUpgradeForLevel(battleSkill.template, battleSkill.Level());
	}

	public static int HighestUpgradeForLevel(SkillTemplate template, int level)
	{
		// Keeps the last index whose level is reached: with upgrades at levels 5, 10 and 20, skill
		// level 12 gives 1 and level 3 gives -1.
		int highest = -1;
		for (int i = 0; i < template.upgrades.Count; i++) {
			if (template.upgrades[i].level <= level) {
				highest = i;
			}
		}
		return highest;
	}

	public void CalculateMultipliers()
	{
		// Resets to 1; with a relics manager, the relic multiplier replaces it.
		damageMultiplier = 1.0f;
		if (relicsManager != null) {
			damageMultiplier = relicsManager.ActiveMultiplier(RelicsManager.RelicEffect.SkillBoost);
		}
	}

	public bool ShouldShowMultiples()
	{
		return showMultiples;
	}

	public void ShowMultiples(bool show)
	{
		showMultiples = show;
	}

	/// <summary>
	/// "$n" stands for the n-th value (from 1); a parameter with no value gives defaultValue.
	/// </summary>
	public static string ResolveParameter(string parameter, string defaultValue, List<string> values)
	{
		int index;
		// Example with values ["3", "7"]: "$2" gives "7", "$5" gives defaultValue, and "Attack"
		// comes back unchanged.
		if (parameter.StartsWith("$") && int.TryParse(parameter.Substring(1), out index)) {
			if (values != null && index >= 1 && index <= values.Count) {
				return values[index - 1];
			}
			return defaultValue;
		}
		if (parameter == string.Empty) {
			return defaultValue;
		}
		return parameter;
	}

	public static string ResolveParameters(string text, List<string> values)
	{
		if (string.IsNullOrEmpty(text) || values == null) {
			return text;
		}
		// A marker past the end of values stays as written, so with two values "$3" is left as
		// "$3".
		return Regex.Replace(text, @"\$(\d+)", delegate(Match match) {
			int index = int.Parse(match.Groups[1].Value);
			if (index >= 1 && index <= values.Count) {
				return values[index - 1];
			}
			return match.Value;
		});
	}

	/// <summary>
	/// Fills the "$n" values and the word "level" (the skill level), then works out the sum when
	/// the result is arithmetic, e.g. "$1*level" with 2.5 at level 4 gives "10". Any other text
	/// (a stat name) comes back as it is.
	/// </summary>
	public static string ResolveDetailedParameters(string value, MissionData mission, BattleSkill battleSkill, int level, BattleCharacter attacker)
	{
		string text = value;
		if (battleSkill != null) {
			text = ResolveParameters(text, battleSkill.effectValues);
		}
		// The word boundaries leave names such as "levels" or "maxlevel" untouched.
		text = Regex.Replace(text, @"\blevel\b", level.ToString(CultureInfo.InvariantCulture));

		int position = 0;
		double result;
		// Spaces are removed and the whole string must parse: "10abc" parses 10 but leaves text
		// over, so it is returned as it is, and a stat name fails at its first letter.
		if (TryExpression(text.Replace(" ", string.Empty), ref position, out result) && position == text.Replace(" ", string.Empty).Length) {
			return result.ToString(CultureInfo.InvariantCulture);
		}
		return text;
	}

	/// <summary>
	/// Recursive descent: an expression is terms joined by + and -, and a term is factors joined by
	/// * and /. So "2+3*4" gives 14, and operators of one level apply left to right, as in "8-2-1"
	/// giving 5.
	/// </summary>
	static bool TryExpression(string text, ref int position, out double result)
	{
		if (!TryTerm(text, ref position, out result)) {
			return false;
		}
		while (position < text.Length && (text[position] == '+' || text[position] == '-')) {
			char op = text[position++];
			double right;
			if (!TryTerm(text, ref position, out right)) {
				return false;
			}
			result = op == '+' ? result + right : result - right;
		}
		return true;
	}

	static bool TryTerm(string text, ref int position, out double result)
	{
		if (!TryFactor(text, ref position, out result)) {
			return false;
		}
		while (position < text.Length && (text[position] == '*' || text[position] == '/')) {
			char op = text[position++];
			double right;
			if (!TryFactor(text, ref position, out right)) {
				return false;
			}
			result = op == '*' ? result * right : result / right;
		}
		return true;
	}

	static bool TryFactor(string text, ref int position, out double result)
	{
		result = 0;
		if (position >= text.Length) {
			return false;
		}
		// A leading minus negates the next factor, so "-(2+1)" gives -3 and "--3" gives 3.
		if (text[position] == '-') {
			position++;
			bool ok = TryFactor(text, ref position, out result);
			result = -result;
			return ok;
		}
		if (text[position] == '(') {
			position++;
			// A parenthesis restarts at the expression level and must be closed; otherwise the
			// whole parse fails.
			if (!TryExpression(text, ref position, out result) || position >= text.Length || text[position] != ')') {
				return false;
			}
			position++;
			return true;
		}
		int start = position;
		// Reads a run of digits and dots; an empty run, as at a letter or operator, or a run like
		// "1.2.3" fails TryParse.
		while (position < text.Length && (char.IsDigit(text[position]) || text[position] == '.')) {
			position++;
		}
		return double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
	}
}
