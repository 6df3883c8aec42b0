using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The evolution tab of the hero profile: the next skill, the level, stars and gear it needs, and
/// the evolve and reset buttons. HeroProfile fills it.
/// </summary>
public class HeroProfileEvolutionPanel : MonoBehaviour
{
	public List<Image> stars = new List<Image>();
	public FramedIcon skillIcon;
	public TextMeshProUGUI skillText;
	public TextMeshProUGUI equipmentRarityText;
	public TextMeshProUGUI currentLevelText;
	public TextMeshProUGUI levelRequiredText;
	public TextMeshProUGUI currentStarsText;
	public TextMeshProUGUI starsRequiredText;
	public List<FramedIcon> equipment = new List<FramedIcon>();
	public List<Image> ticksAndCrosses = new List<Image>();
	public Sprite correctGearIcon;
	public Sprite wrongGearIcon;
	public Button evolveNowButton;
	public TextMeshProUGUI evolveNowCostText;
	public Button evolveResetButton;
	public GameObject resetWarningPanel;
	public Button confirmResetButton;
}
