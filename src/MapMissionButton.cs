using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The button a map slot shows for a mission or a chest: its number, stars and boss portrait,
/// the swords of a battle in progress, the relic of an unbeaten boss, and the explosion after a
/// boss victory. Parts the prefab lacks are left out.
/// </summary>
public class MapMissionButton : MonoBehaviour
{
	public TutorialPointer tutorialPointer;
	public ParticleSystem slotExplosionParticles;
	public Image icon;
	public Image bossIcon;
	public TextMeshProUGUI numberText;
	public List<GameObject> stars = new List<GameObject>();
	public GameObject swords;
	public Image swordsHeroIcon;
	public GameObject relic;

	public void SetMission(MissionData mission, Sprite bossPortrait)
	{
		if (numberText != null)
		{
			numberText.text = mission.number.ToString();
		}
		// One star object per star earned.
		for (int i = 0; i < stars.Count; i++)
		{
			stars[i].SetActive(i < mission.stateStars);
		}
		if (bossIcon != null && bossPortrait != null)
		{
			AssetsManager.SetSprite(bossIcon, bossPortrait);
		}
	}

	public void ShowSwords(HeroesManager heroes)
	{
		SetActive(swords, true);
		// The swords carry the portrait of the lead hero in that battle.
		List<HeroData> current = heroes.GetCurrentHeroes();
		if (swordsHeroIcon != null && current.Count > 0)
		{
			HeroData lead = current[0];
			AssetsManager.SetSprite(swordsHeroIcon, lead.LoadPortrait(lead.playerData.HeroEvolution(lead.id)));
		}
	}

	public void HideSwords()
	{
		SetActive(swords, false);
	}

	public void ShowRelic()
	{
		SetActive(relic, true);
	}

	public void HideRelic()
	{
		SetActive(relic, false);
	}

	public void ExplodeIcon(AudioSource sound)
	{
		slotExplosionParticles.Play();
		if (icon != null)
		{
			icon.enabled = false;
		}
		if (sound != null)
		{
			sound.Play();
		}
	}

	void SetActive(GameObject part, bool active)
	{
		if (part != null)
		{
			part.SetActive(active);
		}
	}
}
