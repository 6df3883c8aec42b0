using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The battle themes, found by their object name.
/// </summary>
public class ThemesManager : MonoBehaviour
{
	public List<Theme> themes = new List<Theme>();
	public Theme pvpTheme;
	public MissionsManager missionsManager;

	public Theme GetTheme(string themeName)
	{
		foreach (Theme theme in themes) {
			if (theme != null && theme.name == themeName) {
				return theme;
			}
		}
		return null;
	}

	// A campaign past the sheet's last has no template, so it takes one of the scene's themes by its number.
	public Theme GetTheme(CampaignData campaign)
	{
		return missionsManager.ThemeForCampaign(campaign.number) ?? themes[campaign.number % themes.Count];
	}
}
