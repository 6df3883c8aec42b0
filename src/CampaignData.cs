/*
 * Builds one campaign of a game mode: its seed, scene and enemy themes, boss, relic count, loot
 * ids and the pooled MissionData objects that carry them. Init stores the managers and, with
 * checkData, resolves the themes, boss and relics. Populate then fills the loot and builds the
 * missions, and Clear returns the missions to the pool for reuse. Random draws go through
 * RandomHelper, reseeded from campaign seeds, so the same mode and number rebuild the same
 * content. Paired campaigns split the loot table, and bosses avoid repeating the previous boss of
 * the same enemy theme.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeControl;

public class CampaignData : MonoBehaviour
{
	/// <summary>
	/// Crusade uses the number alone. Other modes join the mode seed and the number, each formatted
	/// with the mode's format string, and parse the text as int. With format "00", mode seed 3 and
	/// number 7 this gives "0307", which is 307. The text must fit an int or int.Parse throws.
	/// </summary>
	public static int Seed(MissionsManager.Modes mode, int number)
	{
		int modeSeed = MissionsManager.ModeSeed(mode);
		string decimalPlaces = MissionsManager.DecimalPlacesForModeSeed(mode);

		string seedString = string.Empty;
		if (mode == MissionsManager.Modes.Crusade)
		{
			seedString = number.ToString(decimalPlaces);
		}
		else
		{
			seedString = modeSeed.ToString(decimalPlaces) + number.ToString(decimalPlaces);
		}

		int result = int.Parse(seedString);

		return result;
	}

	public MissionsManager.Modes mode = MissionsManager.Modes.Campaign;

	public int number = -1;
	/// <summary>
	/// 0 means not derived yet; Init only computes it then, so a seed set earlier is kept.
	/// </summary>
	public int seed = 0;

	public string enemyTheme = string.Empty;

	public List<MissionData> missions = new List<MissionData>();
	public int numMissions = -1;
	public Theme sceneTheme = null;
	public int relicsCount = 0;

	public bool populated = false;
	public PlayerData playerData = null;

	private int numEnemies = 0;
	private EnemyData boss = null;
	private List<BeardyString> loot = new List<BeardyString>();
	private int firstMissionNumber = -1;

	private MissionsManager manager = null;
	private ThemesManager themes = null;
	private EnemiesManager enemiesManager = null;
	private ItemsManager itemsManager = null;

	public void Clear()
	{
		number = -1;
		mode = MissionsManager.Modes.Campaign;
		seed = 0;

		numEnemies = 0;
		sceneTheme = null;
		enemyTheme = string.Empty;
		boss = null;

		foreach (MissionData missionData in missions)
		{
			missionData.Clear();
			Pooler.Destroy(missionData.gameObject);
		}

		missions.Clear();
		loot.Clear();

		numMissions = -1;
		firstMissionNumber = -1;
		relicsCount = 0;
		populated = false;
		playerData = null;

		manager = null;
		themes = null;
		enemiesManager = null;
		itemsManager = null;
	}

	public void Init(MissionsManager.Modes newMode, MissionsManager newManager, ThemesManager newThemes, PlayerData newPlayerData, EnemiesManager newEnemies, ItemsManager newItems, int newMinEnemies, int newMaxEnemies, bool checkData)
	{
		mode = newMode;

		manager = newManager;
		themes = newThemes;
		enemiesManager = newEnemies;
		itemsManager = newItems;
		playerData = newPlayerData;

		if (seed == 0)
		{
			seed = Seed(mode, number);
		}

		name = newMode.ToString() + number;

		if (checkData)
		{
			GetSceneThemeIfShould();
			GetEnemyThemeIfShould();
			CheckBoss();

			GetRelicsCount();
		}
	}

	public void Populate(PlayerSaveData playerSaveData = null)
	{
		// Loot must exist before the missions are built, because they receive it.
		PopulateLoot();
		PopulateMissions(playerSaveData);
	}

	private void PopulateMissions(PlayerSaveData playerSaveData)
	{
		populated = true;

		// This reseeds RandomHelper for each earlier campaign, so it must run before this
		// campaign's seed is set below.
		firstMissionNumber = CalculateFirstMissionNumber(mode);

		RandomHelper.SetSeed(seed);
		numMissions = manager.GenerateNumMissions(number, mode);

		Dictionary<int, List<string>> lootDictionary = new Dictionary<int, List<string>>();

		// From campaign 2 on, loot ids are dealt one each to missions from the last backwards,
		// wrapping around. An id whose mission already holds C_MaxLootPerMission is dropped. With
		// 5 ids, 3 missions and a cap of 1, missions 3, 2 and 1 get ids 0, 1 and 2, and ids 3 and
		// 4 are dropped.
		if (number > 1)
		{
			int missionIndex = numMissions - 1;

			for (int i = 0; i < loot.Count; i++)
			{
				List<string> lootList;

				if (!lootDictionary.ContainsKey(missionIndex))
				{
					lootList = new List<string>();
					lootDictionary[missionIndex] = lootList;
				}
				else
				{
					lootList = lootDictionary[missionIndex];
				}

				string itemId = loot[i];

				if (lootList.Count < DataManager.IntConstants["C_MaxLootPerMission"])
				{
					lootList.Add(itemId);
				}

				lootDictionary[missionIndex] = lootList;

				missionIndex--;
				if (missionIndex < 0)
				{
					missionIndex = numMissions - 1;
				}
			}
		}

		int currentLevel = firstMissionNumber;
		// Crusade starts from the player's stored level, read from the given save data if one is
		// passed.
		if (mode == MissionsManager.Modes.Crusade)
		{
			if (playerSaveData != null)
			{
				currentLevel = playerData.GetMissionLevel(Crusade.MissionId, Crusade.DefaultLevel, playerSaveData);
			}
			else
			{
				currentLevel = playerData.GetMissionLevel(Crusade.MissionId, Crusade.DefaultLevel);
			}
		}

		List<int> levels = manager.MissionLevels(numMissions, currentLevel, mode);

		// Missions are built last to first. The Reverse below restores ascending order, so
		// missions[k] has number k + 1, which MissionFromNumber and ResetMissionLevels rely on.
		for (int i = numMissions - 1; i >= 0; i--)
		{
			GameObject missionObject = Pooler.NewGameObject();
			MissionData mission = missionObject.GetComponent<MissionData>();

			if (mission == null)
			{
				mission = missionObject.AddComponent<MissionData>();
			}

			mission.enabled = true;
			mission.Clear();

			mission.number = i + 1;
			mission.overallNumber = firstMissionNumber + i;
			mission.level = levels[i];
			mission.campaignNumber = number;
			mission.SetCampaignData(this);

			InstancedMissionData instancedMission = null;

			// Campaign 1 and lower use instanced missions named "Tutorial" plus the mission
			// number, with their own rewards and encounters.
			if (number <= 1)
			{
				string instancedMissionId = "Tutorial" + mission.number.ToString();
				instancedMission = manager.InstancedMissionFromId(instancedMissionId);
			}

			List<string> rewards = null;
			if (instancedMission != null)
			{
				rewards = new List<string>(instancedMission.rewards);
			}
			else if (lootDictionary.ContainsKey(i))
			{
				rewards = lootDictionary[i];
			}
			else
			{
				rewards = new List<string>();
			}

			mission.Init(manager, enemiesManager, playerData, rewards, mode);

			string missionId = mission.uid.ToString();
			mission.id = missionId;

			int minEnemiesForMission = 0;
			if (instancedMission != null)
			{
				minEnemiesForMission = mission.PopulateEncounters(instancedMission.encounterEnemies);
			}
			else
			{
				minEnemiesForMission = mission.PopulateEncounters(mission.number);
			}

			numEnemies += minEnemiesForMission;

			AddMission(mission);
		}

		missions.Reverse();

		ParentMissions();
	}

	public void ResetMissionLevels(int startLevel)
	{
		// With no missions built, nothing changes.
		if (missions.Count <= 0)
		{
			return;
		}

		List<int> levels = manager.MissionLevels(numMissions, startLevel, mode);
		for (int i = 0; i < missions.Count; i++)
		{
			MissionData mission = missions[i];
			mission.level = levels[i];
		}
	}

	public void ParentMissions()
	{
		foreach (MissionData mission in missions)
		{
			mission.gameObject.transform.SetParent(transform);
		}
	}

	/// <summary>
	/// Matches by number rather than by position, and returns null if no mission has that number.
	/// </summary>
	public MissionData GetMission(int number)
	{
		foreach (MissionData mission in missions)
		{
			if (mission.number == number)
			{
				return mission;
			}
		}

		return null;
	}

	/// <summary>
	/// A mission whose number is already present is ignored.
	/// </summary>
	public void AddMission(MissionData mission)
	{
		foreach (MissionData missionData in missions)
		{
			if (missionData.number == mission.number)
			{
				return;
			}
		}
		missions.Add(mission);
	}

	private void PopulateLoot()
	{
		// An existing list is kept. Crusade takes every loot id in a seeded shuffle. Campaign 1
		// joins the rewards of Tutorial1, Tutorial2 and so on, up to the first id that does not
		// exist.
		if (loot.Count > 0)
		{
			return;
		}

		int lootSeed = seed;

		List<string> lootIds = new List<string>();
		List<string> possibleLootIds = new List<string>();

		if (mode == MissionsManager.Modes.Crusade)
		{
			possibleLootIds.AddRange(itemsManager.lootItemIds);
			int numLoot = possibleLootIds.Count;

			RandomHelper.SetSeed(lootSeed);
			while(lootIds.Count < numLoot)
			{
				int randomIndex = RandomHelper.Range(0, possibleLootIds.Count);
				string randomLootId = possibleLootIds[randomIndex];
				lootIds.Add(randomLootId);
				possibleLootIds.RemoveAt(randomIndex);
			}
		}
		else
		{
			int campaignNumber = number;
			if (campaignNumber == 1)
			{
				int totalNumTutorials = 1;
				while (true)
				{
					string tutorialId = "Tutorial" + totalNumTutorials.ToString();
					InstancedMissionData instancedMission = manager.InstancedMissionFromId(tutorialId);
					if (instancedMission == null)
					{
						break;
					}
					lootIds.AddRange(instancedMission.rewards);
					totalNumTutorials++;
				}
			}
			else
			{
				possibleLootIds.AddRange(itemsManager.lootItemIds);
				int numLoot = possibleLootIds.Count;

				// Campaigns pair as 2 and 3, 4 and 5, and so on. The second of a pair reuses its
				// partner's seed, replays the same picks, discards them and takes the rest, so the
				// pair covers every id once. If the partner is missing, the campaign's own seed is
				// used instead.
				campaignNumber--;
				if (campaignNumber % 2 == 0)
				{
					//has previous campaign to split worthy items with
					CampaignData prevCampaign = manager.GetCampaign(campaignNumber, mode, true);
					if (prevCampaign != null)
					{
						lootSeed = prevCampaign.seed;
					}
				}

				RandomHelper.SetSeed(lootSeed);

				// This is half the ids rounded up: 7 ids give 3.5, floored to 3 and raised to 4,
				// so the partner gets 3.
				float halfNumLoot = (float)numLoot / 2.0f;
				int numToPick = Mathf.FloorToInt(halfNumLoot);
				if (halfNumLoot - (float)numToPick > 0)
				{
					numToPick++;
				}

				while (lootIds.Count < numToPick)
				{
					int randomIndex = RandomHelper.Range(0, possibleLootIds.Count);
					string randomLootId = possibleLootIds[randomIndex];
					lootIds.Add(randomLootId);
					possibleLootIds.RemoveAt(randomIndex);
				}

				if (campaignNumber % 2 == 1)
				{
					//has next campaign to split items with
					loot = BeardyString.BeardyListFromStringList(lootIds);
					return;
				}

				lootIds.Clear();
				int numToPickRest = numLoot - numToPick;
				while (lootIds.Count < numToPickRest)
				{
					int randomIndex = RandomHelper.Range(0, possibleLootIds.Count);
					string randomLootId = possibleLootIds[randomIndex];
					lootIds.Add(randomLootId);
					possibleLootIds.RemoveAt(randomIndex);
				}
			}
		}

	
		loot = BeardyString.BeardyListFromStringList(lootIds);
	}

	private void GetSceneThemeIfShould()
	{
		if (sceneTheme != null)
		{
			return;
		}

		sceneTheme = themes.GetTheme(this);
	}

	public void SetSceneTheme(Theme newTheme)
	{
		sceneTheme = newTheme;
	}

	public void SetEnemyTheme(string theme)
	{
		enemyTheme = theme;
	}

	private void GetEnemyThemeIfShould()
	{
		if (enemyTheme != string.Empty)
		{
			return;
		}

		enemyTheme = enemiesManager.GetEnemyTheme(this);
	}

	public void SetBoss(EnemyData newBoss)
	{
		boss = newBoss;
	}

	private void CheckBoss()
	{
		// This runs only while no boss is set and the mode uses the map. Outside Crusade it walks
		// back to the nearest earlier campaign with the same enemy theme and records its boss. It
		// stops at campaign 0 or when GetCampaign returns null. Calling Boss() on that campaign
		// may resolve that campaign's own boss the same way.
		if (boss != null || !MissionsManager.ModeUsesMap(mode))
		{
			return;
		}

		GetEnemyThemeIfShould();

		List<EnemyData> previousBosses = new List<EnemyData>();

		if (mode != MissionsManager.Modes.Crusade)
		{
			int previousCampaignNumber = number - 1;

			CampaignData previousCampaign = manager.GetCampaign(previousCampaignNumber, mode, true);

			if (previousCampaign != null)
			{
				int totalNumBossesToGo = 3;
				while (true)
				{
					if (previousCampaign.enemyTheme == enemyTheme)
					{
						EnemyData previousBoss = previousCampaign.Boss();
						if (previousBoss != null)
						{
							previousBosses.Add(previousBoss);
						}
						break;
					}

					previousCampaignNumber--;
					if (previousCampaignNumber <= 0)
					{
						break;
					}

					if (previousBosses.Count >= totalNumBossesToGo)
					{
						break;
					}

					previousCampaign = manager.GetCampaign(previousCampaignNumber, mode, true);
					if (previousCampaign == null)
					{
						break;
					}
				}
			}
		}

		EnemyData newBoss = RandomBoss(previousBosses);
		SetBoss(newBoss);
	}

	/// <summary>
	/// Crusade may force a boss. Candidates are theme enemies that are not marked field-only. If
	/// there are as many candidates as previous bosses, the last previous boss is reused. Otherwise
	/// previous bosses are removed and one remaining candidate is picked with the campaign seed,
	/// giving null if none remain. With candidates A and B and previous boss A, B is chosen.
	/// </summary>
	private EnemyData RandomBoss(List<EnemyData> previousBosses)
	{
		if (mode == MissionsManager.Modes.Crusade)
		{
			EnemyData result = manager.crusade.ForceCrusadeBossIfShould();
			if (result != null)
			{
				return result;
			}
		}

		List<EnemyData> possibleBosses = new List<EnemyData>();

		List<EnemyData> bosses = enemiesManager.GetEnemiesInCategory(enemyTheme);
		foreach (EnemyData boss in bosses)
		{
			if (boss.characterData.boss != EnemiesManager.BossFieldEnemyOnly)
			{
				possibleBosses.Add(boss);
			}
		}

		EnemyData nextBoss = null;

		if (possibleBosses.Count == previousBosses.Count && previousBosses.Count > 0)
		{
			nextBoss = previousBosses[previousBosses.Count - 1];
			return nextBoss;
		}

		foreach (EnemyData previousBoss in previousBosses)
		{
			possibleBosses.Remove(previousBoss);
		}

		RandomHelper.SetSeed(seed);
		while (possibleBosses.Count > 0)
		{
			int bossIndex = RandomHelper.Range(0, possibleBosses.Count);
			nextBoss = possibleBosses[bossIndex];
			break;
		}

		return nextBoss;
	}

	private void GetRelicsCount()
	{ 
		relicsCount = itemsManager.NumRelicDropsForCampaign(mode, number);
	}

	/// <summary>
	/// Campaign and Elite number their missions across campaigns; other modes start at 1. Each
	/// earlier campaign's mission count is regenerated with that campaign's own seed, so earlier
	/// counts of 4 and 5 make campaign 3 start at 10.
	/// </summary>
	private int CalculateFirstMissionNumber(MissionsManager.Modes mode)
	{
		int cumulativeFirstMissionNumber = 1;

		if (mode != MissionsManager.Modes.Campaign && mode != MissionsManager.Modes.Elite)
		{
			return cumulativeFirstMissionNumber;
		}

		int minEnemies, maxEnemies;

		for (int campNum = 1; campNum < number; campNum++)
		{
			manager.GetNumEnemyRangeForCampaign(campNum, mode, out minEnemies, out maxEnemies);

			int campSeed = Seed(mode, campNum);
			RandomHelper.SetSeed(campSeed);

			int numMissions = manager.GenerateNumMissions(campNum, mode);

			cumulativeFirstMissionNumber += numMissions;
		}

		return cumulativeFirstMissionNumber;
	}

	public MissionData MissionFromNumber(int missionNumber)
	{
		int missionIndex = missionNumber - 1;
		if (missionIndex < 0 || missionIndex >= missions.Count)
		{
			return null;
		}

		return missions[missionIndex];
	}

	/// <summary>
	/// Resolves the boss on first request; Init must already have stored the managers.
	/// </summary>
	public EnemyData Boss()
	{
		if (boss == null)
		{
			CheckBoss();
		}

		return boss;
	}

	/// <summary>
	/// Lists each distinct non-null enemy once, in encounter order, then adds the boss-slot enemy
	/// at the end. Boss slots never enter the main list, and only the last boss slot found is kept.
	/// </summary>
	public List<EnemyData> Enemies()
	{
		List<EnemyData> result = new List<EnemyData>();
		EnemyData boss = null;

		foreach (MissionData mission in missions)
		{
			foreach (EncounterData encounter in mission.encounters)
			{
				for (int i = 0; i < encounter.enemies.Count; i++)
				{
					EnemyData enemy = encounter.enemies[i];
					if (enemy == null)
					{
						continue;
					}

					if (i == encounter.bossIndex)
					{
						boss = enemy;
						continue;
					}

					if (!result.Contains(enemy))
					{
						result.Add(enemy);
					}
				}
			}
		}

		if(boss != null)
		{
			result.Add(boss);
		}

		return result;
	}
}
