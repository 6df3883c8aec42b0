/*
 * Keeps a player's progression in the save data: hero levelling from spent XP, evolution, mission
 * star and boss records, hero equipment stubs and timed potions, item stub inventories, selected
 * heroes, viewed maps, and level, unlock and time records keyed by id. Many operations come as
 * overloads that fetch the save data with GetSaveData and forward to the version taking a
 * PlayerSaveData. Hero operations load a record with Hero, change it and write it back with
 * SetHeroData. Levelling saves through dataManager.Save, while the static list setters only mark a
 * SaveManager segment dirty. Ids, levels and unlock flags live in three index-aligned lists, so
 * every add or remove must touch all three together.
 */
using UnityEngine;
using System.Collections.Generic;

public partial class PlayerData : MonoBehaviour
{
	// ==========================================================================
	// ------------------------      Hero Abilities      ------------------------
	// ==========================================================================

	#region Levellng / XP

	private MelneroPlayerHeroData SpendHeroSP(MelneroPlayerHeroData data, IdleNumber sp, PlayerSaveData playerSaveData)
	{
		// Moves sp from the unspent pool into spentXP, which is the figure compared against level
		// thresholds. The hero is written back before any level-up runs.
		data.xp -= sp;
		data.spentXP += sp;
		SetHeroData(data, playerSaveData);

		bool needSave = false;

		// Levels up one step at a time until spentXP falls below the threshold of the new level,
		// so one large spend can cross several levels. Example: with thresholds 100 at level 1,
		// 250 at level 2 and more than 300 at level 3, spentXP 300 takes a level-1 hero to level
		// 3. The loop ends only once a threshold exceeds spentXP, so it relies on thresholds
		// rising with level.
		while (HeroExceedsLevelThreshold(data))
		{
			needSave = true;
			data = LevelUpHero(data, playerSaveData);
		}

		// Each LevelUpHero call already saves, so the explicit save is made only when no level was
		// gained, and every path ends with a save.
		if (!needSave)
		{
			dataManager.Save();
		}

		return data;
	}

	private MelneroPlayerHeroData SetHeroSP(string id, IdleNumber sp)
	{
		PlayerSaveData playerSaveData = GetSaveData();

		return this.SetHeroSP(id, sp, playerSaveData);
	}

	private MelneroPlayerHeroData SetHeroSP(string id, IdleNumber sp, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = this.Hero(id, playerSaveData);

		return this.SetHeroSP(data, sp, playerSaveData);
	}

	private MelneroPlayerHeroData SetHeroSP(MelneroPlayerHeroData data, IdleNumber sp)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return SetHeroSP(data, sp, playerSaveData);
	}

	private MelneroPlayerHeroData SetHeroSP(MelneroPlayerHeroData data, IdleNumber sp, PlayerSaveData playerSaveData)
	{
		// Overwrites the unspent pool with sp and shifts lifetimeXP by the same change. Raising xp
		// from 100 to 150 adds 50 to lifetimeXP, and lowering it to 40 takes 60 away. spentXP and
		// level are left alone, and no level-up check runs.
		IdleNumber difference = (IdleNumber)data.xp - sp;

		data.lifetimeXP -= difference;
		data.xp = sp;

		// Only writes the hero back through SetHeroData; no save is requested here.
		SetHeroData(data, playerSaveData);

		return data;
	}

	public IdleNumber HeroLevelThreshold(string id)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.HeroLevelThreshold(id, playerSaveData);
	}

	public IdleNumber HeroLevelThreshold(string id, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(id, playerSaveData);

		return this.HeroLevelThreshold(data);
	}

	public IdleNumber HeroLevelThreshold(MelneroPlayerHeroData data)
	{
		return HeroLevelThreshold((int)data.level);
	}

	/// <summary>
	/// Returns the spentXP a hero at this level must reach to level up. Levels at or below zero use
	/// the first table entry, and levels inside the table use their own entry. Levels past the last
	/// index are computed from constants read from DataManager.
	/// </summary>
	public IdleNumber HeroLevelThreshold(int level)
	{
		// The table must hold at least one entry, since level 0 and below read index 0.
		int maximumLevel = levelThresholds.Count - 1;

		if (level <= 0)
		{
			return levelThresholds[0];
		}
		else if (level > maximumLevel)
		{
			float xpPerEnemyScaling = DataManager.FloatConstants["C_XpPerEnemyScaling"];
			float baseXpperEnemy = DataManager.FloatConstants["C_BaseXpperEnemy"];
			int averageEnemiesPerMission = DataManager.IntConstants["C_AverageEnemiesPerMission"];

			float xpMagicNumberBase = DataManager.FloatConstants["C_XpMagicNumberBase"];
			float xpMagicNumberScale = DataManager.FloatConstants["C_XpMagicNumberScale"];

			// XPBase times (scaling^level - 1) equals enemies times base XP times the sum of
			// scaling^k for k from 0 to level - 1, a geometric series of per-mission XP. The
			// scaling constant must differ from 1 because it is a divisor here.
			float XPBase = averageEnemiesPerMission * baseXpperEnemy / (xpPerEnemyScaling - 1);

			// The series is then multiplied by a factor that grows linearly with level. Example
			// with assumed constants (scaling 2, base XP 1, 10 enemies, magic base 1, scale 0.5)
			// and level 3 past the table: XPBase is 10, and the result is 10 × (8 − 1) × (1 + 1.5)
			// = 175.
			return XPBase * (IdleNumber.Pow(xpPerEnemyScaling, level) - 1) * (xpMagicNumberBase + (xpMagicNumberScale*level));
		}
		else
		{
			return levelThresholds[level];
		}
	}

	private bool HeroExceedsLevelThreshold(string id)
	{
        PlayerSaveData playerSaveData = GetSaveData();
        return this.HeroExceedsLevelThreshold(id, playerSaveData);
    }

	private bool HeroExceedsLevelThreshold(string id, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(id, playerSaveData);

		return this.HeroExceedsLevelThreshold(data);
	}

	private bool HeroExceedsLevelThreshold(MelneroPlayerHeroData data)
	{
		// Uses the threshold for the hero's current level, so a hero levels up once cumulative
		// spentXP reaches the entry for the level being left.
		IdleNumber nextLevelThreshold = HeroLevelThreshold(data);

		if (data.spentXP >= nextLevelThreshold)
		{
			return true;
		}

		return false;
	}

	public MelneroPlayerHeroData LevelUpHero(string id)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.LevelUpHero(id, playerSaveData);
	}

	public MelneroPlayerHeroData LevelUpHero(string id, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(id, playerSaveData);

		return this.LevelUpHero(data, playerSaveData);
	}

	public MelneroPlayerHeroData LevelUpHero(MelneroPlayerHeroData data)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return LevelUpHero(data, playerSaveData);
	}

	public MelneroPlayerHeroData LevelUpHero(MelneroPlayerHeroData data, PlayerSaveData playerSaveData)
	{
		// Stops at int.MaxValue so the increment cannot overflow; at the cap the hero is still
		// written back and saved.
		if (data.level < int.MaxValue)
		{
			data.level++;
		}

		SetHeroData(data, playerSaveData);
		// Every single level-up saves immediately, so a multi-level gain in SpendHeroSP saves once
		// per level.
		dataManager.Save();

		return data;
	}

	#endregion

	#region EVOLVING

	public bool CanEvolveHero(string id)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.CanEvolveHero(id, playerSaveData);
	}

	public bool CanEvolveHero(string id, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(id, playerSaveData);

		return CanEvolveHero(data, playerSaveData);
	}

	public bool CanEvolveHero(MelneroPlayerHeroData data)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return CanEvolveHero(data, playerSaveData);
	}

	public bool CanEvolveHero(MelneroPlayerHeroData data, PlayerSaveData playerSaveData)
	{
		// Evolution numbers start at 1, because the three requirement tables are indexed by
		// currentEvolution - 1. Evolution 1 reads entry 0, so the evolution must be at least 1 and
		// no greater than the tables' length.
		int currentEvolution = HeroEvolution(data);
		int currentHeroLevel = HeroLevel(data);

		int requiredLevel = requiredLevelToEvolve[currentEvolution - 1];

		if (currentHeroLevel < requiredLevel)
		{
			return false;
		}

		int requiredStars = requiredStarsToEvolve[currentEvolution - 1];

		// Stars here are the player's overall balance from GetStars, not a count tied to this
		// hero.
		if (requiredStars > this.GetStars(playerSaveData))
		{
			return false;
		}

		ItemsManager.Rarity requiredRarity = requiredGearToEvolve[currentEvolution - 1];
		// The comparison uses the Rarity enum's underlying order, so the hero's weakest equipped
		// item must rank at or above the required rarity.
		ItemsManager.Rarity heroRarity = HeroLowestEquippedRarity(data);

		if (requiredRarity > heroRarity)
		{
			return false;
		}

		return true;
	}

	public bool EvolveHero(string id, int spendStars, bool doReset)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.EvolveHero(id, spendStars, doReset, playerSaveData);
	}

	public bool EvolveHero(string id, int spendStars, bool doReset, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(id, playerSaveData);

		return EvolveHero(data, spendStars, doReset, playerSaveData);
	}

	public bool EvolveHero(MelneroPlayerHeroData data, int spendStars, bool doReset)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.EvolveHero(data, spendStars, doReset, playerSaveData);
	}

	public bool EvolveHero(MelneroPlayerHeroData data, int spendStars, bool doReset, PlayerSaveData playerSaveData)
	{
		// Only the star balance is checked here; the level, star and gear rules of CanEvolveHero
		// are not applied. spendStars is taken as given rather than read from
		// requiredStarsToEvolve. On failure nothing changes and false is returned.
		if (GetStars(playerSaveData) < spendStars)
		{
			return false;
		}

		RemoveStars(spendStars, playerSaveData);

		data = IncreaseHeroEvolution(data, playerSaveData);

		// Each reset takes the data returned by the previous one, so all five changes land on the
		// same record before the final write. With doReset false, the hero keeps its level,
		// skills, XP, items and viewed items.
		if (doReset)
		{
			data = ResetHeroLevel(data, playerSaveData);
			data = ResetHeroSkillLevels(data, playerSaveData);
			data = ResetHeroXP(data, playerSaveData);
			data = ResetHeroItems(data, playerSaveData);
			data = ResetViewedItems(data, playerSaveData);
		}

		SetHeroData(data, playerSaveData);

		return true;
	}
	#endregion

	// ==========================================================================
	// --------------------      Mission Completion Data      -------------------
	// ==========================================================================

	#region Mission Stars

	public int GetMissionStars(int uid)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.GetMissionStars(uid, playerSaveData);
	}

	public int GetMissionStars(int uid, PlayerSaveData playerSaveData)
	{
		List<int> starsIndices = GetStarsDataIndices(playerSaveData);

		// Stars are held as two parallel lists, and the uid's position in the first gives the
		// position of its star count in the second. IndexOf returns the first match, so a uid
		// stored twice reads its earliest entry.
		int dataIndex = starsIndices.IndexOf(uid);

		if (dataIndex <= -1)
		{
			return MissionsManager.UncompletedStars;
		}

		List<int> starsData = GetStarsData(playerSaveData);
		int stars = starsData[dataIndex];

		return stars;
	}

	public void RecordMissionCompleted(int uid, int newStars)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		RecordMissionCompleted(uid, newStars, playerSaveData);
	}

	public void RecordMissionCompleted(int uid, int newStars, PlayerSaveData playerSaveData)
	{
		SetStarsData(uid, newStars, playerSaveData);
	}

	public bool RemoveMissionStars(int uid)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.RemoveMissionStars(uid, playerSaveData);
	}

	public bool RemoveMissionStars(int uid, PlayerSaveData playerSaveData)
	{
		return RemoveStarsData(uid, playerSaveData);
	}

	public void ResetMissionStars()
	{
		PlayerSaveData playerSaveData = GetSaveData();
		this.ResetMissionStars(playerSaveData);
	}

	public void ResetMissionStars(PlayerSaveData playerSaveData)
	{
		ClearStarsData(playerSaveData);

		// Clearing the per-mission records also zeroes the player's total star balance, which
		// EvolveHero spends from.
		SetStars(0, playerSaveData, true);
	}
	#endregion

	public int UidOfLastThreeStarMission()
	{
		PlayerSaveData playerSaveData = GetSaveData();

		return UidOfLastThreeStarMission(playerSaveData);
	}

	public int UidOfLastThreeStarMission(PlayerSaveData playerSaveData)
	{
		List<int> uids = GetStarsDataIndices(playerSaveData);
		List<int> starRatings = GetStarsData(playerSaveData);

		// Walks the star records from the last entry back, returning the first mission at
		// MaxStarsPerMission whose uid has at least MinimumCampaignMissionUIDLength decimal
		// characters. Example with a minimum of 4 and both at full stars: uid 512 is skipped and
		// 1203 is returned. If nothing qualifies, the result is -1. The uid list must be at least
		// as long as the star list.
		for (int index = starRatings.Count - 1; index >= 0; index--)
		{
			int stars = starRatings[index];

			if (stars == MissionsManager.MaxStarsPerMission)
			{
				int uid = uids[index];

				string uidString = uid.ToString();

				if (uidString.Length >= MissionsManager.MinimumCampaignMissionUIDLength)
				{
					return uid;
				}
			}
		}

		return -1;
	}

	#region Mission Progress

	public void ResetMissionProgress()
	{
		PlayerSaveData playerSaveData = GetSaveData();
		this.ResetMissionProgress(playerSaveData);
	}

	public void ResetMissionProgress(PlayerSaveData playerSaveData)
	{
		// Replaces the mode and completed lists with empty ones and zeroes the highest campaign
		// for three modes. The highest completed mission is zeroed only for Campaign and Elite.
		List<MissionsManager.Modes> modeTypes = new List<MissionsManager.Modes>();
		List<int> missionsCompleted = new List<int>();

		SetMissionTypes(modeTypes, playerSaveData);
		SetMissionsCompleted(missionsCompleted, playerSaveData);

		SetHighestCampaign(0, MissionsManager.Modes.Campaign, playerSaveData);
		SetHighestCampaign(0, MissionsManager.Modes.Elite, playerSaveData);
		SetHighestCampaign(0, MissionsManager.Modes.Crusade, playerSaveData);

		SetHighestCampaignMissionCompleted(0, MissionsManager.Modes.Campaign, playerSaveData);
		SetHighestCampaignMissionCompleted(0, MissionsManager.Modes.Elite, playerSaveData);
	}

	public void ResetBossesDefeated()
	{
		PlayerData.ResetBossesDefeated(GetSaveData());
	}

	static public void ResetBossesDefeated(PlayerSaveData playerSaveData)
	{
		List<string> empty = new List<string>();

		SetBossesDefeated(empty, playerSaveData);
	}

	public List<string> GetBossesDefeated()
	{
		return PlayerData.GetBossesDefeated(GetSaveData());
	}

	static public List<string> GetBossesDefeated(PlayerSaveData playerSaveData)
	{
		List<string> outList = new List<string>();

		// Returns a fresh list, so changes to it are kept only after passing it to
		// SetBossesDefeated. A null or empty stored list yields an empty list rather than null.
		if (playerSaveData.bossesDefeated != null && playerSaveData.bossesDefeated.Count > 0)
		{
			outList.AddRange(BeardyString.StringListFromBeardyList(playerSaveData.bossesDefeated));
		}

		return outList;
	}

	public void SetBossesDefeated(List<string> newProgress)
	{
		PlayerData.SetBossesDefeated(newProgress, GetSaveData());
	}

	static public void SetBossesDefeated(List<string> newProgress, PlayerSaveData playerSaveData)
	{
		// Converts to the stored form and marks the Missions segment dirty instead of saving at
		// once. Each static setter below follows this pattern, with the segment varying.
		playerSaveData.bossesDefeated = BeardyString.BeardyListFromStringList(newProgress);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	public void SetBossDefeated(string missionId)
	{
		PlayerData.SetBossDefeated(missionId, GetSaveData());
	}

	static public void SetBossDefeated(string missionId, PlayerSaveData playerSaveData)
	{
		List<string> bosses = GetBossesDefeated(playerSaveData);

		// A boss already listed is not added twice, though the list is still written back.
		if (!bosses.Contains(missionId))
		{
			bosses.Add(missionId);
		}

		SetBossesDefeated(bosses, playerSaveData);
	}

	public bool BossAlreadyDefeated(string missionId)
	{
		return BossAlreadyDefeated(missionId, GetSaveData());
	}

	static public bool BossAlreadyDefeated(string missionId, PlayerSaveData playerSaveData)
	{
		List<string> bosses = GetBossesDefeated(playerSaveData);

		return bosses.Contains(missionId);
	}
	#endregion

	// ==========================================================================
	// -------------------------      Item Inventory      -----------------------
	// ==========================================================================

	#region Hero Items

	// sets the items list for a hero, using blank stubs for empty items
	public MelneroPlayerHeroData SetHeroItems(string heroId, List<Item> items)
	{
		return this.SetHeroItems(heroId, items, GetSaveData());
	}

	public MelneroPlayerHeroData SetHeroItems(string heroId, List<Item> items, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return this.SetHeroItems(data, items, playerSaveData);
	}

	public MelneroPlayerHeroData SetHeroItems(MelneroPlayerHeroData data, List<Item> items)
	{
		return this.SetHeroItems(data, items, GetSaveData());
	}

	public MelneroPlayerHeroData SetHeroItems(MelneroPlayerHeroData data, List<Item> items, PlayerSaveData playerSaveData)
	{
		// Rebuilds the list from scratch, one stub per input entry in the same order. A null entry
		// becomes a blank stub, so slot positions survive, and the stored list ends up exactly as
		// long as items.
		data.items = new List<MelneroItemStub>();

		foreach (Item item in items)
		{
			MelneroItemStub itemStub = Item.BlankStub();

			if (item != null)
			{
				itemStub = Item.StubFromItem(item);
			}

			data.items.Add(itemStub);
		}

		SetHeroData(data, playerSaveData);

		return data;
	}

	// gets the items list for a hero (from our id), creates items from their stubs
	public List<Item> GetHeroItems(string heroId, ItemsManager itemsManager)
	{
		return this.GetHeroItems(heroId, itemsManager, GetSaveData());
	}

	public List<Item> GetHeroItems(string heroId, ItemsManager itemsManager, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return GetHeroItems(data, itemsManager);
	}

	public List<Item> GetHeroItems(MelneroPlayerHeroData data, ItemsManager itemsManager)
	{
		List<Item> items = new List<Item>();

		// Keeps one entry per stored stub, adding null where the stub is null or the items manager
		// returns no item, so indices still match equipment slots.
		foreach (MelneroItemStub itemStub in data.items)
		{
			Item item = null;

			if (itemStub != null)
			{
				item = itemsManager.GetItemFromStub(itemStub);
			}

			if (item != null)
			{
				// Legacy items take their level from the hero: both base and current level are set
				// to the hero's level each time they are loaded.
				if (item.data.IsLegacy())
				{
					item.baseLevel = item.level = data.level;
				}
			}

			items.Add(item);
		}

		return items;
	}

	// blank out all hero item stubs except for the legacy items
	public MelneroPlayerHeroData ResetHeroItems(string heroId)
	{
		return this.ResetHeroItems(heroId, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroItems(string heroId, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return this.ResetHeroItems(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroItems(MelneroPlayerHeroData data)
	{
		return this.ResetHeroItems(data, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroItems(MelneroPlayerHeroData data, PlayerSaveData playerSaveData)
	{
		// Pads the list to itemSlots entries and blanks each slot, except those holding a Legacy
		// stub, which stay in place. Example with itemSlots 4 and stored [legacy A, B, null]: the
		// result is [A, blank, blank, blank]. Entries past itemSlots are left as they are.
		for (int i = 0; i < itemSlots; i++)
		{
			MelneroItemStub stub = Item.BlankStub();

			if (i < data.items.Count)
			{
				MelneroItemStub currentStub = data.items[i];

				if (currentStub != null)
				{
					if (currentStub.rarity == ItemsManager.Rarity.Legacy)
					{
						continue;
					}
				}

				data.items[i] = stub;
			}
			else
			{
				data.items.Add(stub);
			}
		}

		SetHeroData(data, playerSaveData);

		return data;
	}
	#endregion

	// ==========================================================================
	// --------------------      Items: Hero Active Authority      --------------
	// ==========================================================================

	#region Item Data

	public bool HeroViewedItem(string heroId, string itemId)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.HeroViewedItem(heroId, itemId, playerSaveData);
	}

	public bool HeroViewedItem(string heroId, string itemId, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return HeroViewedItem(data, itemId);
	}

	static public bool HeroViewedItem(MelneroPlayerHeroData data, string itemId)
	{
		if (data.viewedItems.Contains(itemId))
		{
			return true;
		}

		return false;
	}


	public MelneroPlayerHeroData RecordHeroViewedItem(string heroId, string itemId)
	{
		return this.RecordHeroViewedItem(heroId, itemId, GetSaveData());
	}

	public MelneroPlayerHeroData RecordHeroViewedItem(string heroId, string itemId, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return RecordHeroViewedItem(data, itemId, playerSaveData);
	}

	public MelneroPlayerHeroData RecordHeroViewedItem(MelneroPlayerHeroData data, string itemId)
	{
		return RecordHeroViewedItem(data, itemId, GetSaveData());
	}

	public MelneroPlayerHeroData RecordHeroViewedItem(MelneroPlayerHeroData data, string itemId, PlayerSaveData playerSaveData)
	{
		// Keeps viewedItems free of duplicates; the write-back happens even when the id was
		// already recorded.
		if (!data.viewedItems.Contains(itemId))
		{
			data.viewedItems.Add(itemId);
		}

		SetHeroData(data, playerSaveData);

		return data;
	}

	public MelneroPlayerHeroData ResetViewedItems(string heroId)
	{
		return ResetViewedItems(heroId, GetSaveData());
	}

	public MelneroPlayerHeroData ResetViewedItems(string heroId, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return this.ResetViewedItems(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetViewedItems(MelneroPlayerHeroData data)
	{
		return this.ResetViewedItems(data, GetSaveData());
	}

	public MelneroPlayerHeroData ResetViewedItems(MelneroPlayerHeroData data, PlayerSaveData playerSaveData)
	{
		// The list is cleared in place rather than replaced, then written back.
		data.viewedItems.Clear();

		SetHeroData(data, playerSaveData);

		return data;
	}

	public bool HeroHasPotion(string heroId, string potionType, ref int potionLifetime)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		return this.HeroHasPotion(heroId, potionType, ref potionLifetime, playerSaveData);
	}

	public bool HeroHasPotion(string heroId, string potionType, ref int potionLifetime, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return HeroHasPotion(data, potionType, ref potionLifetime);
	}

	static public bool HeroHasPotion(MelneroPlayerHeroData data, string potionType, ref int potionLifetime)
	{
		// potionLifetime is zeroed first, so every false return leaves it at 0. Each potion entry
		// is text in the form type;lifetime seconds;start time, as written by HeroUsePotion.
		potionLifetime = 0;

		if (data.potions == null || data.potions.Count <= 0)
		{
			return false;
		}

		string dataFromPotionType = string.Empty;

		// Matches by substring, so the first entry whose text contains potionType anywhere is
		// used. An older entry of the same type is found before a newer one.
		foreach (string current in data.potions)
		{
			if (current.Contains(potionType))
			{
				dataFromPotionType = current;
				break;
			}
		}

		if (dataFromPotionType == string.Empty)
		{
			return false;
		}

		string[] dataElements = dataFromPotionType.Split(';');

		// Entries must hold three fields with an integer lifetime, since the second and third are
		// read without checks.
		potionLifetime = int.Parse(dataElements[1]);

		string potionStartTime = dataElements[2];
		System.DateTime startTime = TimeManager.ParseDateTime(potionStartTime);

		// Elapsed time comes from UnbiasedTime, the same clock that stamped the entry in
		// HeroUsePotion.
		System.TimeSpan potionTime = UnbiasedTime.Instance.Now() - startTime;

		if (potionTime.TotalSeconds > potionLifetime)
		{
			// An expired entry is removed from data.potions; this method does not call SetHeroData
			// itself.
			data.potions.Remove((BeardyString)dataFromPotionType);
			return false;
		}

		// Returns the remaining seconds. A 600-second potion started 250.4 seconds ago leaves 600
		// − 250 = 350, as the elapsed time is truncated.
		potionLifetime = potionLifetime - (int)potionTime.TotalSeconds;

		return true;
	}

	public void HeroUsePotion(string heroId, string potionType, int potionLifetime)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		this.HeroUsePotion(heroId, potionType, potionLifetime, playerSaveData);
	}

	public void HeroUsePotion(string heroId, string potionType, int potionLifetime, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		HeroUsePotion(data, potionType, potionLifetime, playerSaveData);
	}

	public void HeroUsePotion(MelneroPlayerHeroData data, string potionType, int potionLifetime)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		HeroUsePotion(data, potionType, potionLifetime, playerSaveData);
	}

	public void HeroUsePotion(MelneroPlayerHeroData data, string potionType, int potionLifetime, PlayerSaveData playerSaveData)
	{
		// Appends a new entry stamped with the current unbiased time; any earlier entry of the
		// same type stays in the list.
		BeardyString potionData = (BeardyString)(potionType.ToString() + ";" + potionLifetime.ToString() + ";" + TimeManager.DateTimeToString(UnbiasedTime.Instance.Now()));

		if (data.potions == null)
		{
			data.potions = new List<BeardyString>();
		}

		data.potions.Add(potionData);

		SetHeroData(data, playerSaveData);
	}
	#endregion

	#region Item Inventory

	public List<MelneroItemStub> GetUnusedItemStubs()
	{
		PlayerSaveData playerSaveData = GetSaveData();

		return GetUnusedItemStubs(playerSaveData);
	}

	static public List<MelneroItemStub> GetUnusedItemStubs(PlayerSaveData playerSaveData)
	{
		return playerSaveData.unusedItemStubs;
	}

	public void SetUnusedItemStubs(List<MelneroItemStub> newData)
	{
		SetUnusedItemStubs(newData, GetSaveData());
	}

	static public void SetUnusedItemStubs(List<MelneroItemStub> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.unusedItemStubs = newData;

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameItems, playerSaveData);
	}

	public void AddUnusedItemStub(MelneroItemStub newStub)
	{
		AddUnusedItemStub(newStub, GetSaveData());
	}

	static public void AddUnusedItemStub(MelneroItemStub newStub, PlayerSaveData playerSaveData)
	{
		// Reads the stored list, appends, and writes it back through the setter so the Items
		// segment is marked dirty. No duplicate check is made.
		List<MelneroItemStub> currentData = GetUnusedItemStubs(playerSaveData);

		currentData.Add(newStub);

		SetUnusedItemStubs(currentData, playerSaveData);
	}

	public void AddUnusedItemStubs(List<MelneroItemStub> newStubs)
	{
		AddUnusedItemStubs(newStubs, GetSaveData());
	}

	static public void AddUnusedItemStubs(List<MelneroItemStub> newStubs, PlayerSaveData playerSaveData)
	{
		List<MelneroItemStub> currentData = GetUnusedItemStubs(playerSaveData);

		currentData.AddRange(newStubs);

		SetUnusedItemStubs(currentData, playerSaveData);
	}

	public List<MelneroItemStub> GetUsedItemStubs()
	{
		return GetUsedItemStubs(GetSaveData());
	}

	static public List<MelneroItemStub> GetUsedItemStubs(PlayerSaveData playerSaveData)
	{
		return playerSaveData.usedItemStubs;
	}

	public void SetUsedItemStubs(List<MelneroItemStub> newData)
	{
		SetUsedItemStubs(newData, GetSaveData());
	}

	static public void SetUsedItemStubs(List<MelneroItemStub> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.usedItemStubs = newData;

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameItems, playerSaveData);
	}

	public void AddUsedItemStub(MelneroItemStub newStub)
	{
		AddUsedItemStub(newStub, GetSaveData());
	}

	static public void AddUsedItemStub(MelneroItemStub newStub, PlayerSaveData playerSaveData)
	{
		// Same read-append-write sequence as the unused stubs, applied to the used list.
		List<MelneroItemStub> currentData = GetUsedItemStubs(playerSaveData);

		currentData.Add(newStub);

		SetUsedItemStubs(currentData, playerSaveData);
	}

	public void AddUsedItemStubs(List<MelneroItemStub> newStubs)
	{
		AddUsedItemStubs(newStubs, GetSaveData());
	}

	static public void AddUsedItemStubs(List<MelneroItemStub> newStubs, PlayerSaveData playerSaveData)
	{
		List<MelneroItemStub> currentData = GetUsedItemStubs(playerSaveData);

		currentData.AddRange(newStubs);

		SetUsedItemStubs(currentData, playerSaveData);
	}
	#endregion

	#region Selected Heroes

	public List<string> GetSelectedHeroesIds()
	{
		return GetSelectedHeroesIds(GetSaveData());
	}

	static public List<string> GetSelectedHeroesIds(PlayerSaveData playerSaveData)
	{
		// A list that was never set comes back as null rather than empty, so callers must handle
		// null. Otherwise a new list is returned.
		if (playerSaveData.selectedHeroes == null)
		{
			return null;
		}

		return new List<string>(BeardyString.StringListFromBeardyList(playerSaveData.selectedHeroes));
	}

	public void SetSelectedHeroesIds(List<string> selectedIds)
	{
		SetSelectedHeroesIds(selectedIds, GetSaveData());
	}

	static public void SetSelectedHeroesIds(List<string> selectedIds, PlayerSaveData playerSaveData)
	{
		playerSaveData.selectedHeroes = BeardyString.BeardyListFromStringList(selectedIds);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameHeroes, playerSaveData);
	}
	#endregion

	#region Mission Map
	public List<int> GetViewedMapIndices()
	{
		return GetViewedMapIndices(GetSaveData());
	}

	static public List<int> GetViewedMapIndices(PlayerSaveData playerSaveData)
	{
		return playerSaveData.viewedMaps;
	}

	public void SetViewedMapIndices(List<int> indices)
	{
		SetViewedMapIndices(indices, GetSaveData());
	}

	static public void SetViewedMapIndices(List<int> indices, PlayerSaveData playerSaveData)
	{
		playerSaveData.viewedMaps = indices;

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	public void AddViewedMapIndex(int newIndex)
	{
		AddViewedMapIndex(newIndex, GetSaveData());
	}

	static public void AddViewedMapIndex(int newIndex, PlayerSaveData playerSaveData)
	{
		// Appends without checking for duplicates; SetViewedMap adds an index only if it is not
		// yet present.
		List<int> currentIndices = GetViewedMapIndices(playerSaveData);

		currentIndices.Add(newIndex);

		SetViewedMapIndices(currentIndices, playerSaveData);
	}

	public bool ViewedMap(int index)
	{
		return GetViewedMapIndices().Contains(index);
	}

	public void SetViewedMap(int index)
	{
		if (!ViewedMap(index))
		{
			AddViewedMapIndex(index);
		}
	}
	#endregion

	#region Replay

	public List<string> GetMissionIds()
	{
		return GetMissionIds(GetSaveData());
	}

	static public List<string> GetMissionIds(PlayerSaveData playerSaveData)
	{
		return playerSaveData.missionIds;
	}

	public void SetMissionIds(List<string> newData)
	{
		SetMissionIds(newData, GetSaveData());
	}

	static public void SetMissionIds(List<string> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionIds = newData;

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	public void AddMissionId(string newData)
	{
		AddMissionId(newData, GetSaveData());
	}

	static public void AddMissionId(string newData, PlayerSaveData playerSaveData)
	{
		List<string> current = GetMissionIds(playerSaveData);

		current.Add(newData);

		SetMissionIds(current, playerSaveData);
	}

	public int GetMissionDataIndexFromId(string missionId)
	{
		return GetMissionDataIndexFromId(missionId, GetSaveData());
	}

	static public int GetMissionDataIndexFromId(string missionId, PlayerSaveData playerSaveData)
	{
		List<string> tempMissionIds = GetMissionIds(playerSaveData);

		// Returns -1 when the id is absent, and the first position when it appears more than once.
		// The position also addresses missionLevels and missionUnlocked.
		return tempMissionIds.IndexOf(missionId);
	}

	public void RemoveMissionIdAtIndex(int index)
	{
		RemoveMissionIdAtIndex(index, GetSaveData());
	}

	static public void RemoveMissionIdAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<string> current = GetMissionIds(playerSaveData);

		// Removes only from missionIds; RemoveGenericData removes the same index from the level
		// and unlock lists to keep them aligned.
		current.RemoveAt(index);

		SetMissionIds(current, playerSaveData);
	}

	public List<int> GetMissionLevels()
	{
		return GetMissionLevels(GetSaveData());
	}

	static public List<int> GetMissionLevels(PlayerSaveData playerSaveData)
	{
		return BeardyInt.IntListFromBeardyList(playerSaveData.missionLevels);
	}

	public void SetMissionLevels(List<int> newData)
	{
		SetMissionLevels(newData, GetSaveData());
	}

	static public void SetMissionLevels(List<int> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionLevels = BeardyInt.BeardyListFromIntList(newData);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	public void AddMissionLevel(int newLevel)
	{
		AddMissionLevel(newLevel, GetSaveData());
	}

	static public void AddMissionLevel(int newData, PlayerSaveData playerSaveData)
	{
		List<int> current = GetMissionLevels(playerSaveData);

		if (current != null)
		{
			current.Add(newData);
			SetMissionLevels(current, playerSaveData);
		}
	}

	public void SetMissionLevel(int index, int newData)
	{
		SetMissionLevel(index, newData, GetSaveData());
	}

	static public void SetMissionLevel(int index, int newData, PlayerSaveData playerSaveData)
	{
		List<int> current = GetMissionLevels(playerSaveData);

		if (current != null)
		{
			current[index] = newData;
			SetMissionLevels(current, playerSaveData);
		}
	}

	public int GetMissionLevel(int index)
	{
		return GetMissionLevel(index, GetSaveData());
	}

	static public int GetMissionLevel(int index, PlayerSaveData playerSaveData)
	{
		List<int> current = GetMissionLevels(playerSaveData);

		if (current == null)
		{
			return -1;
		}

		// Out-of-range indices, including -1 from a failed id lookup, return -1 instead of
		// throwing.
		if (index <= -1 || index >= current.Count)
		{
			return -1;
		}

		return current[index];
	}

	public void RemoveMissionLevelAtIndex(int index)
	{
		RemoveMissionLevelAtIndex(index, GetSaveData());
	}

	static public void RemoveMissionLevelAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<int> current = GetMissionLevels(playerSaveData);

		if (current != null)
		{
			current.RemoveAt(index);
			SetMissionLevels(current, playerSaveData);
		}
	}

	public List<bool> GetMissionsUnlocked()
	{
		return GetMissionsUnlocked(GetSaveData());
	}

	static public List<bool> GetMissionsUnlocked(PlayerSaveData playerSaveData)
	{
		return BeardyBool.BoolListFromBeardyList(playerSaveData.missionUnlocked);
	}

	public void SetMissionsUnlocked(List<bool> newData)
	{
		SetMissionsUnlocked(newData, GetSaveData());
	}

	static public void SetMissionsUnlocked(List<bool> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionUnlocked = BeardyBool.BeardyListFromBoolList(newData);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	public void AddMissionUnlocked(bool newData)
	{
		AddMissionUnlocked(newData, GetSaveData());
	}

	static public void AddMissionUnlocked(bool newData, PlayerSaveData playerSaveData)
	{
		List<bool> current = GetMissionsUnlocked(playerSaveData);

		if (current != null)
		{
			current.Add(newData);
			SetMissionsUnlocked(current, playerSaveData);
		}
	}

	public bool GetMissionUnlocked(int index)
	{
		return GetMissionUnlocked(index, GetSaveData());
	}

	static public bool GetMissionUnlocked(int index, PlayerSaveData playerSaveData)
	{
		List<bool> current = GetMissionsUnlocked(playerSaveData);

		// No bounds check here, so an index outside the list throws ArgumentOutOfRangeException.
		// The string overload filters out a missing id before calling this.
		return current[index];
	}

	public void SetMissionUnlocked(int index, bool newData)
	{
		SetMissionUnlocked(index, newData, GetSaveData());
	}

	static public void SetMissionUnlocked(int index, bool newData, PlayerSaveData playerSaveData)
	{
		List<bool> current = GetMissionsUnlocked(playerSaveData);

		if (current != null)
		{
			current[index] = newData;
			SetMissionsUnlocked(current, playerSaveData);
		}
	}

	public void RemoveMissionUnlockedAtIndex(int index)
	{
		RemoveMissionUnlockedAtIndex(index, GetSaveData());
	}

	static public void RemoveMissionUnlockedAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<bool> current = GetMissionsUnlocked(playerSaveData);

		current.RemoveAt(index);

		SetMissionsUnlocked(current, playerSaveData);
	}

	public List<string> GetMissionsPlayed()
	{
		return GetMissionsPlayed(GetSaveData());
	}

	static public List<string> GetMissionsPlayed(PlayerSaveData playerSaveData)
	{
		// Null save data gives null rather than an empty list.
		List<string> tmp = null;

		if (playerSaveData != null)
		{
			tmp = BeardyString.StringListFromBeardyList(playerSaveData.missionPlayed);
		}

		return tmp;
	}

	public void SetMissionsPlayed(List<string> newData)
	{
		SetMissionsPlayed(newData, GetSaveData());
	}

	static public void SetMissionsPlayed(List<string> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionPlayed = BeardyString.BeardyListFromStringList(newData);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	static public List<string> GetMissionsOpened(PlayerSaveData playerSaveData)
	{
		return BeardyString.StringListFromBeardyList(playerSaveData.missionOpened);
	}

	static public void SetMissionsOpened(List<string> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionOpened = BeardyString.BeardyListFromStringList(newData);

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions, playerSaveData);
	}

	// Played, opened and used times are "id;date" entries, one per id.
	static bool GetTimeRecord(List<string> records, string id, ref System.DateTime time)
	{
		if (records == null)
		{
			return false;
		}
		foreach (string record in records)
		{
			// Records without a ';' are skipped, and the first record whose id part matches is
			// parsed. When none matches, the time argument is left untouched.
			string[] components = record.Split(';');
			if (components.Length > 1 && components[0] == id)
			{
				time = TimeManager.ParseDateTime(components[1]);
				return true;
			}
		}
		return false;
	}

	static List<string> RemoveTimeRecord(List<string> records, string id)
	{
		// Changes and returns the same list passed in, so callers can write it straight back;
		// records must not be null.
		records.RemoveAll(record => record.Split(';')[0] == id);
		return records;
	}

	static List<string> AddTimeRecord(List<string> records, string id)
	{
		// Dropping any previous entry first keeps a single entry per id, stamped with the current
		// unbiased time.
		RemoveTimeRecord(records, id);
		records.Add(id + ";" + TimeManager.DateTimeToString(UnbiasedTime.Instance.Now()));
		return records;
	}

	public void RecordMissionPlayed(string missionId)
	{
		SetMissionsPlayed(AddTimeRecord(GetMissionsPlayed(), missionId));
	}

	public bool GetLastPlayedMission(string missionId, ref System.DateTime lastPlayed)
	{
		return GetTimeRecord(GetMissionsPlayed(), missionId, ref lastPlayed);
	}

	public void RemoveRecordedMissionPlayed(string missionId)
	{
		SetMissionsPlayed(RemoveTimeRecord(GetMissionsPlayed(), missionId));
	}

	public void RecordMissionOpened(string missionId)
	{
		// Opened times are kept in the separate missionOpened list but follow the same
		// one-entry-per-id format as played times.
		SetMissionsOpened(AddTimeRecord(GetMissionsOpened(GetSaveData()), missionId), GetSaveData());
	}

	public bool GetMissionOpened(string missionId, ref System.DateTime opened)
	{
		return GetTimeRecord(GetMissionsOpened(GetSaveData()), missionId, ref opened);
	}

	public void RemoveRecordedMissionOpened(string missionId)
	{
		SetMissionsOpened(RemoveTimeRecord(GetMissionsOpened(GetSaveData()), missionId), GetSaveData());
	}
	#endregion

	#region Records By Id
	// Levels and unlocks by id (missions and the generic records) are held at the same index of
	// missionIds, missionLevels and missionUnlocked; a new id gets a new entry in all three.
	static int RecordIndex(string id, int level, bool unlocked, PlayerSaveData playerSaveData)
	{
		int index = GetMissionDataIndexFromId(id, playerSaveData);
		if (index <= -1)
		{
			AddMissionId(id, playerSaveData);
			AddMissionLevel(level, playerSaveData);
			AddMissionUnlocked(unlocked, playerSaveData);
			// The new entry is last in all three lists, so its index is the id count minus one.
			// This holds only while the three lists stay the same length.
			index = GetMissionIds(playerSaveData).Count - 1;
		}
		return index;
	}

	public int GetMissionLevel(string id, int defaultLevel)
	{
		return GetMissionLevel(id, defaultLevel, GetSaveData());
	}

	public int GetMissionLevel(string id, int defaultLevel, PlayerSaveData playerSaveData)
	{
		int index = GetMissionDataIndexFromId(id, playerSaveData);
		if (index <= -1)
		{
			// A missing id yields defaultLevel without creating a record.
			return defaultLevel;
		}
		return GetMissionLevel(index, playerSaveData);
	}

	static public bool GetMissionUnlocked(string id, PlayerSaveData playerSaveData)
	{
		int index = GetMissionDataIndexFromId(id, playerSaveData);
		if (index <= -1)
		{
			// A missing id counts as locked, and no record is created.
			return false;
		}
		return GetMissionUnlocked(index, playerSaveData);
	}

	public void UnlockMission(string id, int level)
	{
		UnlockGeneric(id, level);
	}

	public int GenericData(string id, int defaultData)
	{
		return GetMissionLevel(id, defaultData);
	}

	public void SetGenericData(string id, int newData)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		// A missing id is created with newData and locked. An existing id keeps its unlock flag
		// and only its level changes.
		SetMissionLevel(RecordIndex(id, newData, false, playerSaveData), newData, playerSaveData);
	}

	public void SetDefaultGenericData(string id, int defaultData)
	{
		// Writes unconditionally, so an existing value is overwritten rather than only filled in
		// when absent.
		SetGenericData(id, defaultData);
	}

	public void UnlockGeneric(string id, int newData)
	{
		SetGenericUnlocked(id, newData, true);
	}

	public void LockGeneric(string id, int newData)
	{
		SetGenericUnlocked(id, newData, false);
	}

	void SetGenericUnlocked(string id, int newData, bool unlocked)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		// A new id is created with both values already set, and the two writes below then repeat
		// them. An existing id has both level and flag overwritten.
		int index = RecordIndex(id, newData, unlocked, playerSaveData);
		SetMissionLevel(index, newData, playerSaveData);
		SetMissionUnlocked(index, unlocked, playerSaveData);
	}

	public bool GetUnlockedGeneric(string id)
	{
		return GetMissionUnlocked(id, GetSaveData());
	}

	/// <summary>
	/// Whether a record exists for the id; a missing one is made with the given level and unlock.
	/// </summary>
	public bool HaveUnlockedGenericData(string id, int defaultData, bool defaultUnlocked)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		// Only presence is tested; the unlock flag is not read. The result reflects the state
		// before any record is made, so the first call for a new id returns false and later calls
		// return true.
		bool haveData = GetMissionDataIndexFromId(id, playerSaveData) > -1;
		if (!haveData)
		{
			RecordIndex(id, defaultData, defaultUnlocked, playerSaveData);
		}
		return haveData;
	}

	public List<string> GetGenericDataIds(string idPrefix)
	{
		// FindAll returns a new list, so RemoveGenericDataIds can delete records while iterating
		// over it.
		return GetMissionIds().FindAll(id => id.StartsWith(idPrefix));
	}

	public void RemoveGenericData(string id)
	{
		int index = GetMissionDataIndexFromId(id);
		if (index <= -1)
		{
			return;
		}
		// The same index is removed from all three lists, so later ids stay aligned across them.
		RemoveMissionIdAtIndex(index);
		RemoveMissionLevelAtIndex(index);
		RemoveMissionUnlockedAtIndex(index);
	}

	public void RemoveGenericDataIds(string idPrefix)
	{
		foreach (string id in GetGenericDataIds(idPrefix))
		{
			RemoveGenericData(id);
			// The id's entry in the played-time records is cleared too.
			RemoveRecordedGenericUsed(id);
		}
	}

	public void RecordGenericUsed(string id)
	{
		// Generic use times are stored in the same missionPlayed records as mission plays, so an
		// id used both ways shares one entry.
		RecordMissionPlayed(id);
	}

	public bool GetLastUsedGeneric(string id, ref System.DateTime lastUsed)
	{
		return GetLastUsedGeneric(id, ref lastUsed, GetSaveData());
	}

	static public bool GetLastUsedGeneric(string id, ref System.DateTime lastUsed, PlayerSaveData playerSaveData)
	{
		return GetTimeRecord(GetMissionsPlayed(playerSaveData), id, ref lastUsed);
	}

	public void RemoveRecordedGenericUsed(string id)
	{
		RemoveRecordedMissionPlayed(id);
	}
	#endregion
}
