using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The crusade: one map of missions at a time, each crusade at least DefaultLevel and starting
/// one level above where the last one ended, with a chest after every chestsStep missions (the
/// last a large one). Its level and chests are kept in the player's generic data under MissionId.
/// </summary>
public class Crusade : MonoBehaviour
{
	public enum ChestType
	{
		Small,
		Large,
	}

	public static string MissionId = "crusade";
	public static int DefaultLevel = 1;

	static string NumberId = MissionId + "number";
	static string ChestId = MissionId + "chest";

	public DataManager dataManager;
	public PlayerData playerData;
	public MissionsManager missions;
	public ItemsManager itemsManager;
	public EnemiesManager enemies;

	int numChests = 0;

	public int chestsStep
	{
		get { return DataManager.IntConstants["C_CrusadeChestAfterEveryXMissions"]; }
	}

	public static string Name()
	{
		return (DataManager.Instance.playerData.GetNumCampaignsCompleted(MissionsManager.Modes.Crusade) + 1).ToString();
	}

	/// <summary>
	/// Returns the number of the crusade to play. When the last one has been finished since, the
	/// new one starts one level above the last mission of the old one.
	/// </summary>
	public int Init()
	{
		int index = playerData.GetNumCampaignsCompleted(MissionsManager.Modes.Crusade) + 1;
		int levelIndex = playerData.GenericData(NumberId, index);
		if (levelIndex < index)
		{
			CampaignData last = missions.GetCampaign(levelIndex, MissionsManager.Modes.Crusade);
			int level = last.missions[last.missions.Count - 1].level + 1;
			playerData.SetGenericData(MissionId, Mathf.Max(level, DefaultLevel));
			missions.ClearLoadedCampaigns();
		}
		playerData.SetGenericData(NumberId, index);
		return index;
	}

	public void MissionPlayed()
	{
		playerData.RecordGenericUsed(MissionId);
	}

	public void SetNumChests(int newNumChests)
	{
		numChests = newNumChests;
	}

	string ChestRecordId(int chestIndex)
	{
		return ChestId + playerData.GenericData(NumberId, 1) + "_" + chestIndex;
	}

	public bool ChestOpened(int chestIndex)
	{
		return playerData.GetUnlockedGeneric(ChestRecordId(chestIndex));
	}

	public bool ChestAvailable(int chestIndex)
	{
		return chestIndex < numChests && !ChestOpened(chestIndex);
	}

	/// <summary>
	/// Rolls one item from the small (or, for the last chest, the large) crusade loot at the
	/// crusade's level, gives it to the player and marks the chest opened.
	/// </summary>
	public void ClaimChest(int chestIndex, Action onClaimed)
	{
		if (ChestOpened(chestIndex))
		{
			return;
		}
		ChestType chestType = chestIndex >= numChests - 1 ? ChestType.Large : ChestType.Small;
		List<ChestItem> loot = itemsManager.CrusadeLoot(chestType);
		Item item = null;
		// A roll that generates nothing is tried again, as Chests does.
		for (int tries = 0; tries < 10 && item == null && loot.Count > 0; tries++)
		{
			ChestItem chestItem = Chests.RollRandomChestItem(loot);
			item = itemsManager.GenerateChestItem(chestItem.itemType, chestItem.currencyType, chestItem.itemId, chestItem.quantityMin, chestItem.quantityMax, playerData.GenericData(MissionId, DefaultLevel), false);
			OurLog.Log("Crusade chest " + chestIndex + " rolled " + chestItem.itemId);
		}
		if (item != null)
		{
			itemsManager.AddUnusedItem(item);
		}
		playerData.UnlockGeneric(ChestRecordId(chestIndex), 1);
		dataManager.Save();
		if (onClaimed != null)
		{
			onClaimed();
		}
	}

	/// <summary>
	/// A crusade boss named in the constants (C_CrusadeBoss) replaces the random one.
	/// </summary>
	public EnemyData ForceCrusadeBossIfShould()
	{
		string bossId;
		if (!DataManager.StringConstants.TryGetValue("C_CrusadeBoss", out bossId) || string.IsNullOrEmpty(bossId))
		{
			return null;
		}
		return enemies.GetEnemyWithId(bossId);
	}

	/// <summary>
	/// Drops every crusade record of the save: the level, the chests and the missions completed.
	/// </summary>
	public void Reset(PlayerSaveData playerSaveData)
	{
		List<string> ids = PlayerData.GetMissionIds(playerSaveData);
		for (int i = ids.Count - 1; i >= 0; i--)
		{
			if (!ids[i].StartsWith(MissionId))
			{
				continue;
			}
			PlayerData.RemoveMissionIdAtIndex(i, playerSaveData);
			PlayerData.RemoveMissionLevelAtIndex(i, playerSaveData);
			PlayerData.RemoveMissionUnlockedAtIndex(i, playerSaveData);
		}
	}
}
