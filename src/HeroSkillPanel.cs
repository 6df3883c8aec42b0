using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One skill's row on the hero profile's skills tab. HeroProfile hands its widgets to the UISkill
/// on content.
/// </summary>
public class HeroSkillPanel : MonoBehaviour
{
	public Image icon;
	public TextMeshProUGUI skillName;
	public TextMeshProUGUI skillDescription;
	public GameObject content;
	public Button upgrade;
	public TextMeshProUGUI upgradeCost;
	public TextMeshProUGUI level;
	public TextMeshProUGUI upgradeText;
	public GameObject upgradeParticlePrefab;
	public GameObject bigUpgradeParticlePrefab;
	public Button upgradesButton;
	public SkillUpgradesPanel upgrades;
}
