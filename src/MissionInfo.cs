using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The screen before a mission's battle: its name, level, enemies, stars and boss. Play resumes
/// the mission's suspended battle when one may be resumed, and otherwise starts a new battle
/// with the current heroes (the available heroes, strongest first, when none are chosen).
/// </summary>
public class MissionInfo : MonoBehaviour
{
	public MissionsManager missions;
	public HeroesManager heroesManager;
	public PlayerData playerData;
	public TimeManager timeManager;
	public FrontendNavigation navigation;
	public TextMeshProUGUI missionNameText;
	public TextMeshProUGUI levelText;
	public TextMeshProUGUI enemiesText;
	public List<GameObject> stars = new List<GameObject>();
	public Image bossIcon;
	public Button playButton;

	MissionData mission;
	bool canResume;

	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
		{
			screen.AddShowingCallback(Showing, true);
			screen.AddHidingCallback(Clear);
		}
	}

	public void SetMissionData(MissionData newMission, bool newCanResume)
	{
		mission = newMission;
		canResume = newCanResume;
		if (gameObject.activeInHierarchy)
		{
			Refresh();
		}
	}

	void Showing()
	{
		Refresh();
		ButtonEvents.AddClickEvent(playButton, StartMission);
	}

	void Clear()
	{
		ButtonEvents.RemoveClickEvent(playButton);
	}

	void Refresh()
	{
		if (mission == null)
		{
			return;
		}
		missionNameText.text = mission.missionName;
		levelText.text = mission.level.ToString();
		enemiesText.text = mission.numEnemies.ToString();
		for (int i = 0; i < stars.Count; i++)
		{
			stars[i].SetActive(i < mission.stateStars);
		}
		if (bossIcon != null)
		{
			EnemyData boss = mission.GetBossData();
			bossIcon.gameObject.SetActive(boss != null);
			if (boss != null)
			{
				AssetsManager.SetSprite(bossIcon, boss.LoadPortrait(playerData.maximumEvolutionModelLevel));
			}
		}
	}

	public void StartMission()
	{
		if (mission == null)
		{
			return;
		}

		if (canResume && ResumeBattle())
		{
			return;
		}

		missions.SetCurrentMission(mission);
		if (heroesManager.GetCurrentHeroes().Count <= 0)
		{
			heroesManager.SetCurrentHeroes(heroesManager.ListSortedByLevel(true));
		}
		navigation.ShowBattle();
	}

	bool ResumeBattle()
	{
		Snapshot snapshot = timeManager.GetBattleSnapshot();
		if (!snapshot.valid || snapshot.mode != mission.mode || snapshot.campaignNumber != mission.campaignNumber || snapshot.missionNumber != mission.number)
		{
			return false;
		}
		return timeManager.LoadBattleSnapshot();
	}
}
