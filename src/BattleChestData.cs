/*
 * Models one battle chest: a rarity, a loot table of BattleChestItem entries and the entry
 * currently chosen from it. RollItem picks that entry, and GenerateItem turns it into an Item
 * through ItemsManager. A choice can be saved as a BattleChestDataStub and later matched back into
 * the loot table. Quantities are strings that are resolved against the mission, and placeholder
 * ids are replaced by a boss or random equipment id.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using CodeControl;

/// <summary>
/// -1 and Invalid mark a stub that CreateStub has not filled.
/// </summary>
[Serializable]
public class BattleChestDataStub
{
	public BattleChestItem currentItem = null;
	public ItemsManager.Rarity rarity = ItemsManager.Rarity.Invalid;
	public int engagementIndex = -1;
}

public class BattleChestData
{
	public GameObject prefab = null;

	public ItemsManager.Rarity rarity = ItemsManager.Rarity.Invalid;
	public BeardyFloat chance = 1.0f;
	public List<BattleChestItem> loot = new List<BattleChestItem>();

	public BattleChestItem currentItem = null;

	private ItemsManager itemsManager = null;

	public BattleChestData(ItemsManager.Rarity newRarity, float newChance, GameObject newPrefab, ItemsManager newItemsManager)
	{
		rarity = newRarity;
		chance = newChance;
		prefab = newPrefab;
		itemsManager = newItemsManager;
	}

	public BattleChestDataStub CreateStub(int engagementIndex)
	{
		BattleChestDataStub result = new BattleChestDataStub();
		
		result.rarity = rarity;
		// Stores a copy, so the stub never shares a reference with this chest's loot table; this
		// is why SetCurrentItemFromStub has to match by field values.
		result.currentItem = currentItem != null ? CloneItem(currentItem) : null;
		result.engagementIndex = engagementIndex;

		return result;
	}

	public BattleChestItem CloneItem(BattleChestItem source)
	{
		BattleChestItem result = new BattleChestItem();

		result.itemType = source.itemType;
		result.currencyType = source.currencyType;
		result.itemId = source.itemId;
		result.quantityMin = source.quantityMin;
		result.quantityMax = source.quantityMax;
		result.rollChance = source.rollChance;

		return result;
	}

	public void SetCurrentItemFromStub(BattleChestDataStub stub)
	{
		// Clearing first means a null stub item, or one with no field-for-field match in loot,
		// leaves no choice, so GenerateItem will roll again. When several entries match, the first
		// one wins.
		currentItem = null;

		if (stub.currentItem == null)
		{
			return;
		}

		foreach (BattleChestItem item in loot)
		{
			if (item.itemType != stub.currentItem.itemType)
			{
				continue;
			}
			if (item.currencyType != stub.currentItem.currencyType)
			{
				continue;
			}
			if (item.itemId != stub.currentItem.itemId)
			{
				continue;
			}
			if (item.quantityMin != stub.currentItem.quantityMin)
			{
				continue;
			}
			if (item.quantityMax != stub.currentItem.quantityMax)
			{
				continue;
			}
			if (item.rollChance != stub.currentItem.rollChance)
			{
				continue;
			}

			currentItem = item;
			break;
		}
	}

	/// <summary>
	/// Fragments are blocked only when the mission's campaign boss has this id, compared in lower
	/// case, and fewer than 2 Campaign-mode campaigns are completed. A null mission or null
	/// campaign data allows them.
	/// </summary>
	public static bool AllowToken(MissionData mission)
	{
		bool result = true;

		if (mission != null && mission.campaignData != null)
		{
			EnemyData boss = mission.campaignData.Boss();

			if (boss != null && boss.characterData.id.ToLower() == "c004_goblinwarrior_twitch")
			{
				int campaignsDefeated = DataManager.Instance.playerData.GetNumCampaignsCompleted(MissionsManager.Modes.Campaign);

				if (campaignsDefeated < 2)
				{
					result = false;
				}
			}
		}

		return result;
	}

	public bool ContainsOnlyType(ItemsManager.ItemType itemType)
	{
		// An empty list counts as not containing only this type.
		if (loot.Count <= 0)
		{
			return false;
		}

		bool hasNotType = false;

		foreach (BattleChestItem item in loot)
		{
			if (item.itemType != itemType)
			{
				hasNotType = true;
			}
		}

		return !hasNotType;
	}

	public bool RollItem(MissionData mission)
	{
		if (loot.Count <= 0)
		{
			return false;
		}

		RandomHelper.ResetSeed();

		bool isTokenAllowed = AllowToken(mission);
		// Without this guard, a fragment-only table with fragments blocked would make the loop
		// below reroll forever.
		if (!isTokenAllowed && ContainsOnlyType(ItemsManager.ItemType.Fragment))
		{
			return false;
		}

		while (true)
		{
			currentItem = Chests.RollRandomChestItem(loot);
			if (currentItem == null)
			{
				// A null roll falls back to the last loot entry; a blocked fragment roll is thrown
				// away and the roll repeats.
				currentItem = loot[loot.Count - 1];
			}

			if (isTokenAllowed || (currentItem.itemType != ItemsManager.ItemType.Fragment))
			{
				break;
			}
		}

		if (currentItem == null)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Plain strings are parsed as int, and anything int.TryParse rejects gives 0. Otherwise "kill"
	/// is replaced by the mission's gold per enemy and the text is split on '*'. One part is parsed
	/// again by recursion, and two or more parts multiply the first two, rounded down. For example,
	/// "kill*3" with 10 gold per enemy gives 30. The mission must be non-null whenever "kill"
	/// appears.
	/// </summary>
	private IdleNumber ParseQuantity(string quantityString, MissionData mission)
	{
		IdleNumber result = 0;

		if (!quantityString.Contains("kill"))
		{
			int quantityInt = 0;
			if (int.TryParse(quantityString, out quantityInt))
			{
				result = quantityInt;
			}

			return result;
		}

		quantityString = quantityString.Replace("kill", mission.goldPerEnemy.ToDataString());
		string[] parts = quantityString.Split('*');
		if (parts.Length <= 0)
		{
			return result;
		}

		if (parts.Length == 1)
		{
			return ParseQuantity(parts[0], mission);
		}

		IdleNumber firstNumber = 0.0f;
		IdleNumber secondNumber = 0.0f;

		IdleNumber.TryParse(parts[0], out firstNumber);
		IdleNumber.TryParse(parts[1], out secondNumber);

		result = firstNumber * secondNumber;
		result = result.RoundDownSmallNumber();

		return result;
	}

	private string GetFinalItemId(BattleChestItem currentItem, MissionData mission)
	{
		string result = currentItem.itemId;

		if (mission == null || mission.campaignData == null)
		{
			return result;
		}

		// A fragment id of "Campaign" becomes the boss's character id, and an equipment id of
		// "Random" becomes a freshly rolled equipment id. Without a mission or boss, the id is
		// returned unchanged.
		if (currentItem.itemType == ItemsManager.ItemType.Fragment)
		{
			//replace boss fragments
			if (result == "Campaign")
			{
				EnemyData boss = mission.campaignData.Boss();
				if (boss == null)
				{
					return result;
				}
				result = boss.characterData.id;
			}
		}
		else if (currentItem.itemType == ItemsManager.ItemType.Equipment)
		{
			if (result == "Random")
			{
				RandomHelper.ResetSeed();
				ItemData itemData = itemsManager.RollItemData(currentItem.itemType);
				result = itemData.itemId;
			}
		}

		return result;
	}

	public Item GenerateItem(MissionData mission)
	{
		// A choice that already exists, from a stub or MakeTutorialChest, is used as is.
		if (currentItem == null && !RollItem(mission))
		{
			return null;
		}

		IdleNumber quantityMin = ParseQuantity(currentItem.quantityMin, mission);
		IdleNumber quantityMax = ParseQuantity(currentItem.quantityMax, mission);

		string finalItemId = GetFinalItemId(currentItem, mission);

		bool isUnique = false;

		// Equipment with a minimum quantity of at least 1 is generated as unique.
		if (currentItem.itemType == ItemsManager.ItemType.Equipment && quantityMin >= 1.0f)
		{
			isUnique = true;
		}

		int level = 1;
		if (mission != null)
		{
			level = (int)mission.level;
		}

		Item result = itemsManager.GenerateChestItem(currentItem.itemType, currentItem.currencyType, finalItemId, quantityMin, quantityMax, level, isUnique);
		return result;
	}

	/// <summary>
	/// Sets a fixed choice of 10 keys outside the loot table, so GenerateItem produces it without
	/// rolling.
	/// </summary>
	public void MakeTutorialChest()
	{
		BattleChestItem tutorialItem = new BattleChestItem();

		tutorialItem.itemType = ItemsManager.ItemType.Currency;
		tutorialItem.currencyType = ItemsManager.CurrencyType.Keys;
		tutorialItem.itemId = "Keys";
		tutorialItem.quantityMin = "10";
		tutorialItem.quantityMax = tutorialItem.quantityMin;
		tutorialItem.rollChance = 1.0f;

		currentItem = tutorialItem;
	}
}

/// <summary>
/// The quantities are strings so they can hold "kill" expressions.
/// </summary>
[Serializable]
public class BattleChestItem
{
	public ItemsManager.ItemType itemType;
	public ItemsManager.CurrencyType currencyType;
	public string itemId = string.Empty;
	public string quantityMin = string.Empty;
	public string quantityMax = string.Empty;
	public float rollChance = 1.0f;
}
