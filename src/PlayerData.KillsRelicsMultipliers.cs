/*
 * Keeps per-player counters, relic pools, multipliers, hero records and star data on a
 * PlayerSaveData object, with clamps, parallel-list bookkeeping and dirty-segment marking. Most
 * values come as an instance method that fetches the current save through GetSaveData() and a
 * static overload that takes any PlayerSaveData explicitly, so the same logic can run on a save
 * other than the live one. Several setters also call SaveManager.DataSegmentIsDirty with a segment
 * name (kills, relics, misc, multipliers, heroes or stars) after writing. Several stores are pairs
 * of lists matched by position (enemy types and kills, damage-multiplier types and values, hero
 * ids and data, star indices and stars), and the add and remove methods change both lists of a
 * pair together.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Facebook.Unity;

public partial class PlayerData: MonoBehaviour
{

	#region Keys
	/// <summary>
	/// Goes through SetKeys, so a removal larger than the current count leaves zero keys rather
	/// than a negative value.
	/// </summary>
	public void RemoveKeys(int numKeys)
	{
		SetKeys(GetKeys() - numKeys);
	}

	/// <summary>
	/// Negative totals are stored as zero. Passing updateTopBar false skips the top bar refresh,
	/// for callers that redraw it themselves or need no display update.
	/// </summary>
	public void SetKeys(IdleNumber newKeys, bool updateTopBar = true)
	{
		if (newKeys < 0)
		{
			newKeys = 0;
		}

		// Keys are read and written on the save returned for DataMode.Offline, not on the default
		// GetSaveData() used by the slot, relic and multiplier methods.
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		
		pd.keys = newKeys;

		if (updateTopBar)
		{
			// The top bar reads the value back through GetKeys after the write, so it shows the
			// clamped figure.
			topBar.SetValue(DataType.Keys, GetKeys());
		}
	}
	/// <summary>
	/// Takes one key without refreshing the top bar. At zero keys the decrement gives -1, which
	/// SetKeys clamps back to 0.
	/// </summary>
	public void UseKey()
	{
		int numKeys = GetKeys();
		numKeys--;
		SetKeys(numKeys, false);
	}
	#endregion
	#region Adverts

	/// <summary>
	/// Adverts use the same Offline save as keys, and AddAdverts and RemoveAdverts both route
	/// through SetAdverts, so a total never goes below zero.
	/// </summary>
	public IdleNumber GetAdverts()
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		return pd.adverts;
	}
	
	public void AddAdverts(int newAdverts)
	{
		SetAdverts(GetAdverts() + newAdverts);
	}
	
	public void RemoveAdverts(int newAdverts)
	{
		SetAdverts(GetAdverts() - newAdverts);
	}

	/// <summary>
	/// Negative totals are stored as zero. This setter writes the field only and calls no
	/// DataSegmentIsDirty.
	/// </summary>
	public void SetAdverts(IdleNumber newAdverts)
	{
		if (newAdverts < 0)
		{
			newAdverts = 0;
		}
		
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		pd.adverts = newAdverts;
	}
	#endregion
	#region InventorySlots
	
	public int GetInventorySlots()
	{
		return GetInventorySlots(GetSaveData());
	}
	
	/// <summary>
	/// The static slot methods work on whichever PlayerSaveData is passed in. The instance
	/// overloads above and below simply pass GetSaveData().
	/// </summary>
	public static int GetInventorySlots(PlayerSaveData playerSaveData)
	{
		return playerSaveData.inventorySlots;
	}
	
	public void AddInventorySlots(int newSlots)
	{
		AddInventorySlots(newSlots, GetSaveData());
	}
	
	public static void AddInventorySlots(int newSlots, PlayerSaveData playerSaveData)
	{
		SetInventorySlots(GetInventorySlots(playerSaveData) + newSlots, playerSaveData);
	}
	
	public void RemoveInventorySlots(int newSlots)
	{
		RemoveInventorySlots(newSlots, GetSaveData());
	}
	
	public static void RemoveInventorySlots(int newSlots, PlayerSaveData playerSaveData)
	{
		SetInventorySlots(GetInventorySlots(playerSaveData) - newSlots, playerSaveData);
	}
	
	public void SetInventorySlots(int newSlots)
	{
		SetInventorySlots(newSlots, GetSaveData());
	}
	
	/// <summary>
	/// Every add, remove and set of slots ends here. For example, removing 5 slots from 3 gives -2,
	/// which is stored as 0.
	/// </summary>
	public static void SetInventorySlots(int newSlots, PlayerSaveData playerSaveData)
	{
		if (newSlots < 0)
		{
			newSlots = 0;
		}
		
		playerSaveData.inventorySlots = newSlots;
	}

	/// <summary>
	/// True while the current slot count is strictly below the C_MaxInventorySlots constant, so
	/// reaching the maximum exactly counts as fully upgraded.
	/// </summary>
	public bool CanUpgradeInventory()
	{
		return GetInventorySlots() < DataManager.IntConstants["C_MaxInventorySlots"];
	}

	public bool InventoryIsFullyUpgraded()
	{
		return !CanUpgradeInventory();
	}

	/// <summary>
	/// Order matters: the cap is checked first so no gems are taken at the limit, then gems are
	/// charged, the increment is applied, and the result is saved.
	/// </summary>
	public void UpgradeInventory()
	{
		if (!CanUpgradeInventory())
		{
			return;
		}
		// The full gem price is charged even when the clamp below grants fewer slots than one
		// increment.
		RemoveGems(DataManager.IntConstants["G_InventorySlotUpgrade"], "Inventory");
		int slots = GetInventorySlots() + DataManager.IntConstants["C_InventorySlotsIncrement"];
		// Clamps to the maximum. With 40 slots, an increment of 10 and a maximum of 45, the sum 50
		// is cut to 45.
		SetInventorySlots(Mathf.Min(slots, DataManager.IntConstants["C_MaxInventorySlots"]));
		// Saves explicitly, because SetInventorySlots only writes the field.
		dataManager.Save();
	}
	
	#endregion
	#region FilteredVersion

	public float GetFilteredVersion()
	{
		return GetFilteredVersion(GetSaveData());
	}
	
	public static float GetFilteredVersion(PlayerSaveData playerSaveData)
	{
		return playerSaveData.filteredVersion;
	}
	
	public void SetFilteredVersion(float newVersion)
	{
		SetFilteredVersion(newVersion, GetSaveData());
	}
	
	/// <summary>
	/// Stores the value as given, with no range check and no dirty-segment call.
	/// </summary>
	public static void SetFilteredVersion(float newVersion, PlayerSaveData playerSaveData)
	{
		playerSaveData.filteredVersion = newVersion;
	}
	#endregion
	
	#region lifetime VIP
	public bool GetLifetimeVIP()
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		return pd.lifetimeVIP;
	}
	
	/// <summary>
	/// Reads and writes the Offline save, like keys and adverts.
	/// </summary>
	public void SetLifetimeVIP(bool newVIP)
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		pd.lifetimeVIP = newVIP;
	}
	
	#endregion
	#region kills

	#region TotalTaps
	public int GetTotalTaps()
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		return pd.totalTaps;
	}
	
	/// <summary>
	/// Adds taps but saturates at int.MaxValue instead of wrapping around to a negative number.
	/// </summary>
	public void AddTotalTaps(int newTaps)
	{
		// The headroom left below int.MaxValue. This subtraction cannot overflow because the
		// stored total is never negative.
		int absoluteMax = int.MaxValue - GetTotalTaps();
		// Example: with a total of int.MaxValue - 5 and 10 new taps, the headroom is 5, so only 5
		// are added and the total lands exactly on int.MaxValue.
		if (absoluteMax < newTaps) {
			newTaps = absoluteMax; 		// Can't get more taps if we would exceed top level
		}
		// A negative newTaps passes the headroom check unchanged and is clamped at zero by
		// SetTotalTaps.
		SetTotalTaps (GetTotalTaps() + newTaps);
	}
	
	public void SetTotalTaps(int taps)
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);

		if (taps < 0)
		{
			taps = 0;
		}

		pd.totalTaps = taps;
		// Tap counts belong to the kills save segment, so that segment is flagged for saving.
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameKills, pd);
	}
	#endregion
	#region TotalFriends
	public int GetTotalFriends()
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		return pd.totalFriends;
	}

	/// <summary>
	/// The stored friend count only ever rises. A lower value, or a negative one clamped to zero,
	/// is ignored.
	/// </summary>
	public void SetTotalFriends(int friends)
	{
		PlayerSaveData pd = GetSaveData(DataMode.Offline);
		if (friends < 0) {
			friends = 0;
		}
		// Example: with 12 stored, a call with 8 keeps 12, while a call with 15 stores 15.
		if(friends > pd.totalFriends)
		{
			pd.totalFriends = friends;
		}
		// The kills segment is flagged even when the value did not change.
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameKills, pd);
	}

	/// <summary>
	/// Asks the friends screen on the online client's main menu for its count, so the result comes
	/// from that UI component rather than from the save data.
	/// </summary>
	public int GetActiveFriends(){
		return saveManager.onlineClient.mainMenu.friendsScreen.NumberOfFriendsActiveInLastDay();
	}
	#endregion
	
	#region BossesKilled
	public int GetBossesKilled()
	{
		return GetBossesKilled(GetSaveData());
	}
	
	public static int GetBossesKilled(PlayerSaveData playerSaveData)
	{
		return playerSaveData.bossesKilled;
	}
	
	public void AddBossesKilled(int newBosses)
	{
		AddBossesKilled(newBosses, GetSaveData());
	}
	
	/// <summary>
	/// Adds by reading and then setting, so the zero clamp in SetBossesKilled also applies to a
	/// negative newBosses.
	/// </summary>
	public static void AddBossesKilled(int newBosses, PlayerSaveData playerSaveData)
	{
		SetBossesKilled(GetBossesKilled(playerSaveData) + newBosses, playerSaveData);
	}
	
	public void RemoveBossesKilled(int newBosses)
	{
		RemoveBossesKilled(newBosses, GetSaveData());
	}
	
	public static void RemoveBossesKilled(int newBosses, PlayerSaveData playerSaveData)
	{
		SetBossesKilled(GetBossesKilled(playerSaveData) - newBosses, playerSaveData);
	}
	
	public void SetBossesKilled(int killed)
	{
		SetBossesKilled(killed, GetSaveData());
	}
	
	/// <summary>
	/// Clamps to zero and flags the kills segment. This is the single write path for the add,
	/// remove and set boss methods.
	/// </summary>
	public static void SetBossesKilled(int killed, PlayerSaveData playerSaveData)
	{
		if (killed < 0)
		{
			killed = 0;
		}
		
		playerSaveData.bossesKilled = killed;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameKills, playerSaveData);
	}
	#endregion
	#region EnemyKills
	// Kills by enemy category, in the parallel enemyTypes and enemiesKilled lists.
	public static List<string> GetEnemyTypes(PlayerSaveData playerSaveData)
	{
		// Returns the stored list object itself. Anything added to it changes the save data
		// directly, before SetEnemyTypes is called.
		return playerSaveData.enemyTypes;
	}

	public static void SetEnemyTypes(List<string> enemyTypes, PlayerSaveData playerSaveData)
	{
		playerSaveData.enemyTypes = enemyTypes;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameKills, playerSaveData);
	}

	public static List<int> GetEnemyKills(PlayerSaveData playerSaveData)
	{
		// Kills are stored in Beardy form and converted to a plain int list here. SetEnemyKills
		// converts them back and flags the kills segment.
		return BeardyInt.IntListFromBeardyList(playerSaveData.enemiesKilled);
	}

	public static void SetEnemyKills(List<int> kills, PlayerSaveData playerSaveData)
	{
		playerSaveData.enemiesKilled = BeardyInt.BeardyListFromIntList(kills);
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameKills, playerSaveData);
	}

	/// <summary>
	/// Adds numKilled to the category's count, creating the category with a count of zero first if
	/// it is new. Negative amounts lower the count.
	/// </summary>
	public void AddEnemyKills(string category, int numKilled)
	{
		PlayerSaveData playerSaveData = GetSaveData();
		List<string> enemyTypes = GetEnemyTypes(playerSaveData);
		List<int> kills = GetEnemyKills(playerSaveData);
		// IndexOf gives the category's position in enemyTypes, and the same position in the kills
		// list holds its count.
		int index = enemyTypes.IndexOf(category);
		// When the category is new it is appended to both lists, which keeps them matched by
		// position, and its index becomes the last slot.
		if (index <= -1)
		{
			enemyTypes.Add(category);
			kills.Add(0);
			index = kills.Count - 1;
		}
		// A count never drops below zero.
		kills[index] = Mathf.Max(0, kills[index] + numKilled);
		// Writes both lists back, so the kills segment is flagged twice. Both calls are needed to
		// store the kill count in its Beardy form.
		SetEnemyTypes(enemyTypes, playerSaveData);
		SetEnemyKills(kills, playerSaveData);
	}

	public void RemoveEnemyKills(string category, int numKilled)
	{
		// Negates the amount and reuses AddEnemyKills, so the zero floor still applies. An unknown
		// category is added with a count of 0.
		AddEnemyKills(category, -numKilled);
	}

	/// <summary>
	/// Adds up the kill counts of every category in the save for the given mode. Empty kill data
	/// gives 0.
	/// </summary>
	public int NumEnemiesKilled(PlayerData.DataMode mode)
	{
		int total = 0;
		foreach (int kills in GetEnemyKills(GetSaveData(mode)))
		{
			total += kills;
		}
		return total;
	}
	#endregion
	#endregion
	#region relics

	#region Total
	/// <summary>
	/// Uses the default save. The static overload below adds up the three relic pools.
	/// </summary>
	public int GetTotalRelics()
	{
		return GetTotalRelics(GetSaveData());
	}
	
	/// <returns>
	/// The sum of all inactive relics, active but unallocated relics and active, allocated relics (relics that are revealed to the user and have been counted)
	/// </returns>
	/// <param name="playerSaveData">Scope of the data</param>
	public static int GetTotalRelics(PlayerSaveData playerSaveData)
	{
		// Example: 3 inactive, 2 available and allocations of [1, 4, 0] give 3 + 2 + 5 = 10
		// relics.
		int numberOfRelics = GetInactiveRelics(playerSaveData);
		numberOfRelics += GetAvailableRelics(playerSaveData);
		List<int> allocationPerHero = GetAllocatedRelics(playerSaveData);
		foreach (int allocatedAmount in allocationPerHero)
		{
			numberOfRelics += allocatedAmount;
		}
		
		return numberOfRelics;
	}
	#endregion
	
	#region inactive
	public int GetInactiveRelics()
	{
		return GetInactiveRelics(GetSaveData());
	}
	
	/// <returns>
	/// Player holds the relics but has not unlocked the heroes required to socket them yet
	/// </returns>
	/// <param name="playerSaveData">Scope of the data</param>
	public static int GetInactiveRelics(PlayerSaveData playerSaveData)
	{
		return playerSaveData.inactiveRelics;
	}
	
	public void AddInactiveRelics(int newRelics)
	{
		AddInactiveRelics(newRelics, GetSaveData());
	}
	
	public static void AddInactiveRelics(int newRelics, PlayerSaveData playerSaveData)
	{
		SetInactiveRelics(GetInactiveRelics(playerSaveData) + newRelics, playerSaveData);
	}
	
	public void RemoveInactiveRelics(int newRelics)
	{
		RemoveInactiveRelics(newRelics, GetSaveData());
	}
	
	public static void RemoveInactiveRelics(int newRelics, PlayerSaveData playerSaveData)
	{
		SetInactiveRelics(GetInactiveRelics(playerSaveData) - newRelics, playerSaveData);
	}
	
	public void SetInactiveRelics(int newRelics)
	{
		SetInactiveRelics(newRelics, GetSaveData());
	}
	
	/// <summary>
	/// All inactive-relic changes end here. They are clamped to zero and the relics segment is
	/// flagged.
	/// </summary>
	public static void SetInactiveRelics(int newRelics, PlayerSaveData playerSaveData)
	{
		if (newRelics < 0)
		{
			newRelics = 0;
		}
		
		playerSaveData.inactiveRelics = newRelics;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameRelics, playerSaveData);
	}
	#endregion
	#region active

	#region Unallocated
	public int GetAvailableRelics()
	{
		return GetAvailableRelics(GetSaveData());
	}
	
	/// <returns>
	/// The active relics that have not been either placed into heroes or wasted
	/// </returns>
	/// <param name="playerSaveData">Scope of the data</param>
	public static int GetAvailableRelics(PlayerSaveData playerSaveData)
	{
		return playerSaveData.availableRelics;
	}
	
	public void AddAvailableRelics(int newRelics)
	{
		AddAvailableRelics(newRelics, GetSaveData());
	}
	
	/// <summary>
	/// Reads the current pool and writes the sum, so a negative newRelics acts as a removal with
	/// the same zero floor.
	/// </summary>
	public static void AddAvailableRelics(int newRelics, PlayerSaveData playerSaveData)
	{
		int currentRelics = GetAvailableRelics(playerSaveData);
		SetAvailableRelics(currentRelics + newRelics, playerSaveData);
	}
	
	public void RemoveAvailableRelics(int newRelics)
	{
		RemoveAvailableRelics(newRelics, GetSaveData());
	}
	
	public static void RemoveAvailableRelics(int newRelics, PlayerSaveData playerSaveData)
	{
		SetAvailableRelics(GetAvailableRelics(playerSaveData) - newRelics, playerSaveData);
	}
	
	public void SetAvailableRelics(int newRelics)
	{
		SetAvailableRelics(newRelics, GetSaveData());
	}
	
	/// <summary>
	/// The single write path for available relics. A negative result, such as removing 4 from 3, is
	/// stored as 0.
	/// </summary>
	public static void SetAvailableRelics(int newRelics, PlayerSaveData playerSaveData)
	{

		if (newRelics < 0)
		{
			newRelics = 0;
		}

		playerSaveData.availableRelics = newRelics;

		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameRelics, playerSaveData);

	}
	#endregion
	#region Allocated
	public List<int> GetAllocatedRelics()
	{
		return GetAllocatedRelics(GetSaveData());
	}
	
	/// <returns>
	/// The active relics that have been placed into heroes
	/// </returns>
	/// <param name="playerSaveData">Scope of the data</param>
	public static List<int> GetAllocatedRelics(PlayerSaveData playerSaveData)
	{
		return BeardyInt.IntListFromBeardyList(playerSaveData.allocatedRelics);
	}
	
	public void SetAllocatedRelics(List<int> newAllocated)
	{
		SetAllocatedRelics(newAllocated, GetSaveData());
	}
	
	/// <summary>
	/// Replaces the whole per-hero allocation list, converted to Beardy form, and flags the relics
	/// segment.
	/// </summary>
	public static void SetAllocatedRelics(List<int> newAllocated, PlayerSaveData playerSaveData)
	{
		playerSaveData.allocatedRelics = BeardyInt.BeardyListFromIntList(newAllocated);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameRelics, playerSaveData);
	}
	
	public void ClearAllocatedRelics()
	{
		ClearAllocatedRelics(GetSaveData());
	}
	
	/// <summary>
	/// Sets every per-hero allocation to zero but keeps the list's length.
	/// </summary>
	public static void ClearAllocatedRelics(PlayerSaveData playerSaveData)
	{
		List<int> allocatedRelics = GetAllocatedRelics(playerSaveData);
		
		// When there is no allocation list at all, nothing is written and no segment is flagged.
		if (allocatedRelics == null)
		{
			return;
		}
		
		// Zeroes in place and then writes the list back once.
		for (int i = 0; i < allocatedRelics.Count; i++)
		{
			allocatedRelics[i] = 0;
		}
		
		SetAllocatedRelics(allocatedRelics, playerSaveData);
	}
	
	#endregion
	#region activated
	public List<string> GetActivatedRelicItems()
	{
		return GetActivatedRelicItems(GetSaveData());
	}
	
	/// <returns>
	/// The Ids of all active reliquaries that have unused relic slots
	/// </returns>
	/// <param name="playerSaveData">Scope of the data</param>
	public static List<string> GetActivatedRelicItems(PlayerSaveData playerSaveData)
	{
		return BeardyString.StringListFromBeardyList(playerSaveData.activatedRelicItems);
	}
	
	public void SetActivatedRelicItems(List<string> relics)
	{
		SetActivatedRelicItems(relics, GetSaveData());
	}
	
	public static void SetActivatedRelicItems(List<string> relics, PlayerSaveData playerSaveData)
	{
		playerSaveData.activatedRelicItems = BeardyString.BeardyListFromStringList(relics);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameRelics, playerSaveData);
	}
	
	public void ActivateRelicItem(string id)
	{
		ActivateRelicItem(id, GetSaveData());
	}
	
	/// <summary>
	/// Adds a reliquary id only if it is not already present, so the list never holds the same id
	/// twice through this path.
	/// </summary>
	public static void ActivateRelicItem(string id, PlayerSaveData playerSaveData)
	{
		List<string> activated = GetActivatedRelicItems(playerSaveData);
		
		// A duplicate returns early, so neither a write nor a dirty flag happens.
		if (activated.Contains(id))
		{
			return;
		}
		
		activated.Add(id);
		
		SetActivatedRelicItems(activated, playerSaveData);
	}
	
	public void DeactivateRelicItem(string id)
	{
		DeactivateRelicItem(id, GetSaveData());
	}
	
	/// <summary>
	/// Removes the id if present. The list is written back and the relics segment flagged even when
	/// the id was not there.
	/// </summary>
	public static void DeactivateRelicItem(string id, PlayerSaveData playerSaveData)
	{
		List<string> activated = GetActivatedRelicItems(playerSaveData);

		// List.Remove drops only the first matching entry.
		activated.Remove(id);
		
		SetActivatedRelicItems(activated, playerSaveData);
	}
	#endregion
	#endregion
	#endregion
	#region SP

	public void SetSP(IdleNumber newSP)
	{
		SetSP(newSP, GetSaveData());
	}

	public static void SetSP(IdleNumber newSP, PlayerSaveData playerSaveData)
	{
		playerSaveData.xp = newSP;
	}
	
	public MelneroPlayerHeroData AddSP(string heroId, IdleNumber newSP)
	{
		return AddSP(heroId, newSP, GetSaveData());
	}

	/// <summary>
	/// Raises the account-wide xp total by newSP, then hands the same amount to AddHeroSP for the
	/// named hero and returns the hero record it gives.
	/// </summary>
	public MelneroPlayerHeroData AddSP(string heroId, IdleNumber newSP, PlayerSaveData playerSaveData)
	{
		playerSaveData.xp = playerSaveData.xp + newSP;
		MelneroPlayerHeroData heroData = AddHeroSP(heroId, newSP, playerSaveData);
		
		return heroData;
	}
	
	public MelneroPlayerHeroData SpendSP(string heroId, IdleNumber newSP)
	{
		return SpendSP(heroId, newSP, GetSaveData());
	}

	public MelneroPlayerHeroData SpendSP(string heroId, IdleNumber newSP, PlayerSaveData playerSaveData)
	{
		// Lowers the account-wide xp total with no floor, then lets SpendHeroSP apply the same
		// amount to the hero.
		playerSaveData.xp = playerSaveData.xp - newSP;

		MelneroPlayerHeroData heroData = SpendHeroSP(heroId, newSP, playerSaveData);

		return heroData;
	}
	#endregion
	
	#region ClaimedAchievements
	public void SetAllClaimedAchievements(List<string> newAchievementIds)
	{
		SetAllClaimedAchievements(newAchievementIds, GetSaveData());
	}
	
	public static void SetAllClaimedAchievements(List<string> newAchievementIds, PlayerSaveData playerSaveData)
	{
		playerSaveData.claimedAchievements = BeardyString.BeardyListFromStringList(newAchievementIds);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
	}
	
	public List<string> GetAllClaimedAchievements()
	{
		return GetAllClaimedAchievements(GetSaveData());
	}
	
	public static List<string> GetAllClaimedAchievements(PlayerSaveData playerSaveData)
	{
		return BeardyString.StringListFromBeardyList(playerSaveData.claimedAchievements);
	}
	
	public void AddClaimedAchievement(string achievementId)
	{
		AddClaimedAchievement(achievementId, GetSaveData());
	}
	
	/// <summary>
	/// Unlike ActivateRelicItem, this appends without a Contains check and then writes the whole
	/// list back to the misc segment.
	/// </summary>
	public static void AddClaimedAchievement(string achievementId, PlayerSaveData playerSaveData)
	{
		List<string> claimed = GetAllClaimedAchievements(playerSaveData);
		
		claimed.Add(achievementId);
		
		SetAllClaimedAchievements(claimed, playerSaveData);
	}
	#endregion
	
	#region Multipliers
	#region Gold
	public float GetGoldMultiplier()
	{
		return GetGoldMultiplier(GetSaveData());
	}
	
	public static float GetGoldMultiplier(PlayerSaveData playerSaveData)
	{
		return playerSaveData.goldMultiplier;
	}
	
	public void AddToGoldMultiplier(float additionalMultiplier)
	{
		AddToGoldMultiplier(additionalMultiplier, GetSaveData());
	}
	
	/// <summary>
	/// Reads and then sets with no clamp, so a negative additionalMultiplier lowers the gold
	/// multiplier and can take it below zero.
	/// </summary>
	public static void AddToGoldMultiplier(float additionalMultiplier, PlayerSaveData playerSaveData)
	{
		SetGoldMultiplier(GetGoldMultiplier(playerSaveData) + additionalMultiplier, playerSaveData);
	}
	
	public void SetGoldMultiplier(float newMultiplier)
	{
		SetGoldMultiplier(newMultiplier, GetSaveData());
	}
	
	/// <summary>
	/// Stores the value as given and flags the multipliers segment.
	/// </summary>
	public static void SetGoldMultiplier(float newMultiplier, PlayerSaveData playerSaveData)
	{
		playerSaveData.goldMultiplier = newMultiplier;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	#endregion
	
	#region SP
	public float GetSPMultiplier()
	{
		return GetSPMultiplier(GetSaveData());
	}
	
	/// <summary>
	/// The SP multiplier lives in the xpMultiplier field, and SP itself lives in the xp field.
	/// </summary>
	public static float GetSPMultiplier(PlayerSaveData playerSaveData)
	{
		return playerSaveData.xpMultiplier;
	}
	
	public void SetSPMultiplier(float newMultiplier)
	{
		SetSPMultiplier(newMultiplier, GetSaveData());
	}
	
	public static void SetSPMultiplier(float newMultiplier, PlayerSaveData playerSaveData)
	{
		playerSaveData.xpMultiplier = newMultiplier;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	
	public void AddToSPMultiplier(float additionalMultiplier)
	{
		AddToSPMultiplier(additionalMultiplier, GetSaveData());
	}
	
	/// <summary>
	/// The same read-then-set pattern as gold, with no clamp on the result.
	/// </summary>
	public static void AddToSPMultiplier(float additionalMultiplier, PlayerSaveData playerSaveData)
	{
		SetSPMultiplier(GetSPMultiplier(playerSaveData) + additionalMultiplier, playerSaveData);
	}
	#endregion
	
	#region Enemy damage
	#region ManageLists
	private List<string> GetEnemyTypesForDamageMultipliers()
	{
		return GetEnemyTypesForDamageMultipliers(GetSaveData());
	}
	
	/// <summary>
	/// Enemy damage multipliers are kept as two Beardy lists matched by position: the enemy type
	/// names and their multiplier values.
	/// </summary>
	private static List<string> GetEnemyTypesForDamageMultipliers(PlayerSaveData playerSaveData)
	{
		return BeardyString.StringListFromBeardyList(playerSaveData.enemyTypesForDamageMulti);
	}
	
	private void SetEnemyTypesForDamageMultipliers(List<string> enemyTypes)
	{
		SetEnemyTypesForDamageMultipliers(enemyTypes, GetSaveData());
	}
	
	private static void SetEnemyTypesForDamageMultipliers(List<string> enemyTypes, PlayerSaveData playerSaveData)
	{
		playerSaveData.enemyTypesForDamageMulti = BeardyString.BeardyListFromStringList(enemyTypes);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	
	private List<float> GetEnemyDamageMultipliers()
	{
		return GetEnemyDamageMultipliers(GetSaveData());
	}
	
	private static List<float> GetEnemyDamageMultipliers(PlayerSaveData playerSaveData)
	{
		return BeardyFloat.FloatListFromBeardyList(playerSaveData.enemyDamageMulti);
	}
	
	private void SetEnemyDamageMultipliers(List<float> damageMulti)
	{
		SetEnemyDamageMultipliers(damageMulti, GetSaveData());
	}
	
	private static void SetEnemyDamageMultipliers(List<float> damageMulti, PlayerSaveData playerSaveData)
	{
		playerSaveData.enemyDamageMulti = BeardyFloat.BeardyListFromFloatList(damageMulti);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	
	private void AddEnemyDamageMultiplier(string enemyType, float damageMulti)
	{
		AddEnemyDamageMultiplier(enemyType, damageMulti, GetSaveData());
	}
	
	/// <summary>
	/// Appends a type and its value together so both lists grow by one. Each list is written and
	/// flagged separately.
	/// </summary>
	private static void AddEnemyDamageMultiplier(string enemyType, float damageMulti, PlayerSaveData playerSaveData)
	{
		List<string> types = GetEnemyTypesForDamageMultipliers(playerSaveData);
		types.Add(enemyType);
		SetEnemyTypesForDamageMultipliers(types, playerSaveData);
		
		List<float> damageMultis = GetEnemyDamageMultipliers(playerSaveData);
		damageMultis.Add(damageMulti);
		SetEnemyDamageMultipliers(damageMultis, playerSaveData);
	}
	
	private void SetEnemyDamageMultplierWithIndex(int index, float damageMulti)
	{
		SetEnemyDamageMultplierWithIndex(index, damageMulti, GetSaveData());
	}
	
	/// <summary>
	/// Overwrites one value in place. An index outside the list makes the List indexer throw
	/// ArgumentOutOfRangeException.
	/// </summary>
	private static void SetEnemyDamageMultplierWithIndex(int index, float damageMulti, PlayerSaveData playerSaveData)
	{
		List<float> damageMultis = GetEnemyDamageMultipliers(playerSaveData);
		damageMultis[index] = damageMulti;
		
		SetEnemyDamageMultipliers(damageMultis, playerSaveData);
	}
	#endregion
	#region GetData
	public int GetIndexOfEnemyTypeForDamageMultiplier(string enemyType)
	{
		return GetIndexOfEnemyTypeForDamageMultiplier(enemyType, GetSaveData());
	}
	
	/// <summary>
	/// Returns the type's position in the type list, or -1 if the type is unknown.
	/// </summary>
	public static int GetIndexOfEnemyTypeForDamageMultiplier(string enemyType, PlayerSaveData playerSaveData)
	{
		List<string> types = GetEnemyTypesForDamageMultipliers(playerSaveData);		
		return types.IndexOf(enemyType);
	}
	
	public float GetEnemyDamageMultiplierAtIndex(int index)
	{
		return GetEnemyDamageMultiplierAtIndex(index, GetSaveData());
	}
	
	/// <summary>
	/// Reads from a freshly converted list. The index must be valid, or the List indexer throws.
	/// </summary>
	public static float GetEnemyDamageMultiplierAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<float> damageMultis = GetEnemyDamageMultipliers(playerSaveData);
		
		return damageMultis[index];
	}
	#endregion
	#region SetData
	public void AddToEnemyDamageMultiplier(string enemyType, float additionalMulti)
	{
		AddToEnemyDamageMultiplier(enemyType, additionalMulti, GetSaveData());
	}
	
	/// <summary>
	/// Adds additionalMulti to an existing type's multiplier. For a new type it creates an entry
	/// whose starting value is additionalMulti itself.
	/// </summary>
	public static void AddToEnemyDamageMultiplier(string enemyType, float additionalMulti, PlayerSaveData playerSaveData)
	{
		int enemyIndex = GetIndexOfEnemyTypeForDamageMultiplier(enemyType, playerSaveData);
		
		// Don't let it add a new entry and besomehow make the multi lists uneven
		if (enemyIndex >= GetEnemyDamageMultipliers(playerSaveData).Count)
		{
			// Returns without change when the type sits at a position past the end of the
			// multiplier list. Example: types [a, b, c] with values [1.0, 1.5] leave c at index 2,
			// so adding to c does nothing.
			return;
		}
		if (enemyIndex < 0)
		{
			// Index -1 means the type is new. Adding 0.5 for it stores 0.5 as its value.
			AddEnemyDamageMultiplier(enemyType, additionalMulti, playerSaveData);
		}
		else
		{
			// Example: an existing value of 1.5 plus an additionalMulti of 0.25 is stored as 1.75.
			SetEnemyDamageMultplierWithIndex(enemyIndex, GetEnemyDamageMultiplierAtIndex(enemyIndex, playerSaveData) + additionalMulti, playerSaveData);
		}
	}
	#endregion
	#endregion
	
	#region Mission damage
	#region ManageLists
	private List<MissionsManager.Modes> GetMissionTypesForDamageMultipliers()
	{
		return GetMissionTypesForDamageMultipliers(GetSaveData());
	}
	
	private static List<MissionsManager.Modes> GetMissionTypesForDamageMultipliers(PlayerSaveData playerSaveData)
	{
		// Mission types are stored as a plain list of MissionsManager.Modes with no Beardy
		// conversion. The returned list is the stored object, so Add on it changes the save at
		// once.
		return playerSaveData.missionTypesForDamageMulti;
	}
	
	private void SetMissionTypesForDamageMultipliers(List<MissionsManager.Modes> missionTypes)
	{
		SetMissionTypesForDamageMultipliers(missionTypes, GetSaveData());
	}
	
	private static void SetMissionTypesForDamageMultipliers(List<MissionsManager.Modes> missionTypes, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionTypesForDamageMulti = missionTypes;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	
	private List<float> GetMissionDamageMultipliers()
	{
		return GetMissionDamageMultipliers(GetSaveData());
	}
	
	private static List<float> GetMissionDamageMultipliers(PlayerSaveData playerSaveData)
	{
		return BeardyFloat.FloatListFromBeardyList(playerSaveData.missionDamageMulti);
	}
	
	private void SetMissionDamageMultipliers(List<float> damageMulti)
	{
		SetMissionDamageMultipliers(damageMulti, GetSaveData());
	}
	
	private static void SetMissionDamageMultipliers(List<float> damageMulti, PlayerSaveData playerSaveData)
	{
		playerSaveData.missionDamageMulti = BeardyFloat.BeardyListFromFloatList(damageMulti);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMultipliers, playerSaveData);
	}
	
	private void AddMissionDamageMultiplier(MissionsManager.Modes missionType, float damageMulti)
	{
		AddMissionDamageMultiplier(missionType, damageMulti, GetSaveData());
	}
	
	private static void AddMissionDamageMultiplier(MissionsManager.Modes missionType, float damageMulti, PlayerSaveData playerSaveData)
	{
		// Appends the mode and its value together so the two lists stay matched by position, as in
		// AddEnemyDamageMultiplier.
		List<MissionsManager.Modes> types = GetMissionTypesForDamageMultipliers(playerSaveData);
		types.Add(missionType);
		SetMissionTypesForDamageMultipliers(types, playerSaveData);
		
		List<float> damageMultis = GetMissionDamageMultipliers(playerSaveData);
		damageMultis.Add(damageMulti);
		SetMissionDamageMultipliers(damageMultis, playerSaveData);
	}
	
	private void SetMissionDamageMultplierWithIndex(int index, float damageMulti)
	{
		SetMissionDamageMultplierWithIndex(index, damageMulti, GetSaveData());
	}
	
	/// <summary>
	/// Overwrites one mission multiplier in place. The index must lie inside the list.
	/// </summary>
	private static void SetMissionDamageMultplierWithIndex(int index, float damageMulti, PlayerSaveData playerSaveData)
	{
		List<float> damageMultis = GetMissionDamageMultipliers(playerSaveData);
		damageMultis[index] = damageMulti;
		
		SetMissionDamageMultipliers(damageMultis, playerSaveData);
	}
	#endregion
	#region GetData
	public int GetIndexOfMissionTypeForDamageMultiplier(MissionsManager.Modes missionType)
	{
		return GetIndexOfMissionTypeForDamageMultiplier(missionType, GetSaveData());
	}
	
	/// <summary>
	/// Returns -1 for a mode that has no multiplier yet.
	/// </summary>
	public static int GetIndexOfMissionTypeForDamageMultiplier(MissionsManager.Modes missionType, PlayerSaveData playerSaveData)
	{
		List<MissionsManager.Modes> types = GetMissionTypesForDamageMultipliers(playerSaveData);		
		return types.IndexOf(missionType);
	}
	
	public float GetMissionDamageMultiplierAtIndex(int index)
	{
		return GetMissionDamageMultiplierAtIndex(index, GetSaveData());
	}
	
	public static float GetMissionDamageMultiplierAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<float> damageMultis = GetMissionDamageMultipliers(playerSaveData);
		
		return damageMultis[index];
	}
	#endregion
	#region SetData
	public void AddToMissionDamageMultiplier(MissionsManager.Modes missionType, float additionalMulti)
	{
		AddToMissionDamageMultiplier(missionType, additionalMulti, GetSaveData());
	}
	
	public static void AddToMissionDamageMultiplier(MissionsManager.Modes missionType, float additionalMulti, PlayerSaveData playerSaveData)
	{
		// Accounts created in the wrong DSM call can end up with a bigger damage multiplier list than type list.
		int missionIndex = GetIndexOfMissionTypeForDamageMultiplier(missionType, playerSaveData);
		
		// Don't let it add a new entry and besomehow make the multi lists uneven
		if (missionIndex >= GetMissionDamageMultipliers(playerSaveData).Count)
		{
			// Returns without change when the mode's position is past the end of the multiplier
			// list.
			return;
		}
		if (missionIndex < 0)
		{
			// A new mode gets additionalMulti as its starting value.
			AddMissionDamageMultiplier(missionType, additionalMulti, playerSaveData);
		}
		else
		{
			// An existing mode gets its stored value plus additionalMulti.
			SetMissionDamageMultplierWithIndex(missionIndex, GetMissionDamageMultiplierAtIndex(missionIndex, playerSaveData) + additionalMulti, playerSaveData);
		}
	}
	#endregion
	#endregion
	#endregion
	
	#region Heroes
	public IdleNumber[] XPData(string heroId)
	{
		return XPData(heroId, GetSaveData());
	}
	
	/// <summary>
	/// Gets the hero xp data.
	/// </summary>
	/// <returns>The hero's xp, spent xp and the lower and upper xp bounds of its level.</returns>
	/// <param name="heroId">Hero identifier.</param>
	public IdleNumber[] XPData(string heroId, PlayerSaveData playerSaveData)
	{
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);
		return XPData(data);
	}
	
	/// <summary>
	/// Builds a four-element array: current xp, spent xp, the threshold for level - 1 and the
	/// threshold for the hero's level.
	/// </summary>
	public IdleNumber[] XPData(MelneroPlayerHeroData data)
	{
		// Example: a level 3 hero gets HeroLevelThreshold(2) as its lower bound and
		// HeroLevelThreshold(3) as its upper bound.
		IdleNumber levelLowerBound = HeroLevelThreshold(data.level - 1);
		IdleNumber levelUpperBound = HeroLevelThreshold(data.level);
		IdleNumber[] heroXPData = new IdleNumber[] { data.xp, data.spentXP, levelLowerBound, levelUpperBound };
		return heroXPData;
	}
	
	#region hero_ids
	public List<string> GetHeroIds()
	{
		return GetHeroIds(GetSaveData());
	}
	
	/// <summary>
	/// Returns a new list copied from heroNames, so changes to the result do not reach the save
	/// until SetHeroIds is called. Returns null when no names are stored.
	/// </summary>
	public static List<string> GetHeroIds(PlayerSaveData playerSaveData)
	{
		if (playerSaveData.heroNames == null)
		{
			return null;
		}
		
		return new List<string>(playerSaveData.heroNames);
	}
	
	public void SetHeroIds(List<string> newIds)
	{
		SetHeroIds(newIds, GetSaveData());
	}
	
	public static void SetHeroIds(List<string> newIds, PlayerSaveData playerSaveData)
	{
		playerSaveData.heroNames = newIds;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameHeroes, playerSaveData);
	}
	
	public void AddHeroId(string newId)
	{
		AddHeroId(newId, GetSaveData());
	}
	
	/// <summary>
	/// Appends to a copy of the id list and stores that copy back, flagging the heroes segment.
	/// </summary>
	public static void AddHeroId(string newId, PlayerSaveData playerSaveData)
	{
		List<string> ids = GetHeroIds(playerSaveData);
		
		ids.Add(newId);
		
		SetHeroIds(ids, playerSaveData);
	}
	#endregion
	
	#region hero_data
	public List<MelneroPlayerHeroData> GetHeroesData()
	{
		return GetHeroesData(GetSaveData());
	}
	
	/// <summary>
	/// Returns a new list copied from heroData, or null when none is stored. The list is new, but
	/// its elements are the same objects held in the save.
	/// </summary>
	public static List<MelneroPlayerHeroData> GetHeroesData(PlayerSaveData playerSaveData)
	{
		if (playerSaveData.heroData == null)
		{
			return null;
		}
		
		return new List<MelneroPlayerHeroData>(playerSaveData.heroData);
	}
	
	public void SetHeroesData(List<MelneroPlayerHeroData> newData)
	{
		SetHeroesData(newData, GetSaveData());
	}
	
	public static void SetHeroesData(List<MelneroPlayerHeroData> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.heroData = newData;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameHeroes, playerSaveData);
	}
	
	public void AddHeroData(MelneroPlayerHeroData newData)
	{
		AddHeroData(newData, GetSaveData());
	}
	
	/// <summary>
	/// Appends to a copy of the hero data list and stores it back.
	/// </summary>
	public static void AddHeroData(MelneroPlayerHeroData newData, PlayerSaveData playerSaveData)
	{
		List<MelneroPlayerHeroData> data = GetHeroesData(playerSaveData);
		
		data.Add(newData);
		
		SetHeroesData(data, playerSaveData);
	}
	
	/// <summary>
	/// Replaces the record at heroIndex in a copy of the list and then stores the copy. An index
	/// outside the list makes the indexer throw.
	/// </summary>
	public static void SetHeroDataWithIndex(int heroIndex, MelneroPlayerHeroData data, PlayerSaveData playerSaveData)
	{
		List<MelneroPlayerHeroData> currData = GetHeroesData(playerSaveData);
		
		currData[heroIndex] = data;
		
		SetHeroesData(currData, playerSaveData);
	}
	#endregion

	public void AddHero(string newId, MelneroPlayerHeroData newData)
	{
		AddHero(newId, newData, GetSaveData());
	}
	
	/// <summary>
	/// Adds the id first and then the data, so heroNames and heroData grow together and a hero's id
	/// and record share the same position.
	/// </summary>
	public static void AddHero(string newId, MelneroPlayerHeroData newData, PlayerSaveData playerSaveData)
	{
		AddHeroId(newId, playerSaveData);
		AddHeroData(newData, playerSaveData);
	}
	#endregion
	
	#region stars
	
	/// <summary>
	/// Gets the stars data indices.
	/// The indices align with the stars.
	/// </summary>
	/// <returns>The stars data indices.</returns>
	private List<int> GetStarsDataIndices()
	{
		return GetStarsDataIndices(GetSaveData());
	}
	
	private static List<int> GetStarsDataIndices(PlayerSaveData playerSaveData)
	{
		// Returns the stored index list itself, while GetStarsData returns a converted list. The
		// two lists are matched by position.
		return playerSaveData.starsDataIndices;
	}
	
	/// <summary>
	/// Gets the stars data.
	/// </summary>
	/// <returns>The stars data.</returns>
	private List<int> GetStarsData()
	{
		return GetStarsData(GetSaveData());
	}
	
	private static List<int> GetStarsData(PlayerSaveData playerSaveData)
	{
		return BeardyInt.IntListFromBeardyList(playerSaveData.starsData);
	}
	
	#region clear
	public void ClearStarsData()
	{
		ClearStarsData(GetSaveData());
	}
	
	/// <summary>
	/// Replaces both star lists with empty ones and flags the stars segment for each.
	/// </summary>
	public static void ClearStarsData(PlayerSaveData playerSaveData)
	{
		SetStarsDataIndices(new List<int>(), playerSaveData);
		SetStarsData(new List<int>(), playerSaveData);
	}
	#endregion
	
	#region remove
	public void RemoveStarsDataAtIndex(int index)
	{
		RemoveStarsDataAtIndex(index, GetSaveData());
	}
	
	/// <summary>
	/// Removes the same position from both star lists so they stay matched. An index outside either
	/// list makes RemoveAt throw.
	/// </summary>
	public static void RemoveStarsDataAtIndex(int index, PlayerSaveData playerSaveData)
	{
		List<int> stars = GetStarsData(playerSaveData);
		List<int> ids = GetStarsDataIndices(playerSaveData);
		
		// Star values are removed before indices. Since both writes happen only after both
		// removals, the save is unchanged if either RemoveAt throws.
		stars.RemoveAt(index);
		ids.RemoveAt(index);

		SetStarsData(stars, playerSaveData);
		SetStarsDataIndices(ids, playerSaveData);
	}
	#endregion
	
	#region set
	public void SetStarsDataIndices(List<int> newIndices)
	{
		SetStarsDataIndices(newIndices, GetSaveData());
	}
	
	public static void SetStarsDataIndices(List<int> newIndices, PlayerSaveData playerSaveData)
	{
		playerSaveData.starsDataIndices = newIndices;
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameStars, playerSaveData);
	}
	
	public void SetStarsData(List<int> newData)
	{
		SetStarsData(newData, GetSaveData());
	}
	
	/// <summary>
	/// Converts the values to Beardy form before storing and flags the stars segment.
	/// </summary>
	public static void SetStarsData(List<int> newData, PlayerSaveData playerSaveData)
	{
		playerSaveData.starsData = BeardyInt.BeardyListFromIntList(newData);
		
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameStars, playerSaveData);
	}
	
	/// <summary>
	/// Passes the uid and star count on with the current save from GetSaveData().
	/// </summary>
	public void SetStarsData(int uid, int newStars)
	{
		SetStarsData(uid, newStars, GetSaveData());
	}
	#endregion
	#endregion
}
