using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The screen before a mission's battle: its name, level, enemies, stars and boss. Play resumes
/// the mission's suspended battle when one may be resumed, and otherwise starts a new battle
/// with the current heroes (the available heroes, strongest first, when none are chosen).
/// An Elite mission played within C_EliteUnlockTime is held, as its map shows it done: Play is
/// refused, the time until it is free shows, and open now starts it for OpenMissionCost's gems
/// (the shop when short of them). A timer in Update re-checks the hold every second.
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
	public TextMeshProUGUI timeText;
	public Button openButton;
	public TextMeshProUGUI openCostText;

	MissionData mission;
	bool canResume;
	bool held;
	// Seconds to the next check of the hold; below zero while the screen is hidden.
	float checkTimer = -1f;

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
		ButtonEvents.AddClickEvent(openButton, OpenNow);
		checkTimer = 1f;
	}

	void Clear()
	{
		ButtonEvents.RemoveClickEvent(playButton);
		ButtonEvents.RemoveClickEvent(openButton);
		checkTimer = -1f;
	}

	void Update()
	{
		if (checkTimer >= 0)
		{
			checkTimer -= Time.deltaTime;
			if (checkTimer < 0 && mission != null)
			{
				checkTimer = 1f;
				CheckHold();
			}
		}
	}

	void CheckHold()
	{
		DateTime now = UnbiasedTime.Instance.Now();
		DateTime availableTime = now;
		DateTime unavailableTime = now;
		List<string> unlockTimes = new List<string> { DataManager.StringConstants["C_EliteUnlockTime"] };
		held = mission.mode == MissionsManager.Modes.Elite && !missions.MissionIsAvailable(mission.mode, mission.id, unlockTimes, ref availableTime, ref unavailableTime);
		timeText.text = held ? TimeManager.TimeStringFromSeconds((availableTime - now).TotalSeconds) : string.Empty;
		openCostText.text = held ? missions.OpenMissionCost(mission).ToString() : string.Empty;
		playButton.interactable = !held;
		openButton.interactable = held;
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
		CheckHold();
	}

	public void StartMission()
	{
		if (mission == null)
		{
			return;
		}
		CheckHold();
		if (!held)
		{
			Play();
		}
	}

	// The paid open is counted where OpenMissionCost reads it, so the next one costs more.
	void OpenNow()
	{
		if (mission == null)
		{
			return;
		}
		CheckHold();
		if (!held)
		{
			return;
		}
		int cost = missions.OpenMissionCost(mission);
		if ((int)playerData.GetGems() < cost)
		{
			navigation.ShowScreen("shop");
			return;
		}
		playerData.RemoveGems(cost, "Open " + mission.mode.ToString());
		string openedId = mission.id + MissionsManager.EliteOpenedSuffix;
		playerData.SetGenericData(openedId, playerData.GenericData(openedId, 0) + 1);
		Play();
	}

	void Play()
	{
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
