/*
 * Keeps four player save records (offline, online, attacker and defender) and picks the one that
 * parameterless accessors act on through currentDataMode, with a stack so that SetDataMode calls
 * can later be undone by RestoreDataMode. GetSaveData creates any missing record on demand: it
 * builds a blank record, has VerifySaveData replace every null collection with an empty one, and
 * applies starting values for new records. Currency methods each have a form for the current
 * record and a form for an explicit record; setters push the new value to the navigation bar,
 * while gems and keys always use the offline record. Identity values such as player id, password
 * and auth method are stored through SaveManager's static player-data store rather than in a
 * record. GetConstants and ParseData fill evolution requirements and level thresholds from
 * DataManager constants and a TSV table.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;
using BraveHeroClasses;

public partial class PlayerData : MonoBehaviour
{
    /// <summary>
    /// Load and save calls are forwarded to this manager, while the identity getters and setters
    /// below use SaveManager's static player-data functions.
    /// </summary>
    public SaveManager saveManager;
    public DataManager dataManager;
    public NavigationBar topBar;
    public AnalyticsManager analyticsManager;

    /// <summary>
    /// NewSaveData applies initialGold, initialStars and initialRelics to every newly created
    /// record. Its inventory slots come from the C_InitialInventorySlots constant instead.
    /// </summary>
    public float initialGold;
    public int initialStars;
    public int initialGems;
    public int initialRelics;
    public int initialAdverts;
    public int initialKeys;

    public int initialHeroEvolution;
    public int canOpenChests = 1;

    public int initialHeroLevel = 1;
    public int initialFirstSkillLevel = 1;
    public int initialSkillLevel;
    public IdleNumber initialHeroXP = 0;
    
    public int itemSlots = 6;

    /// <summary>
    /// Overwritten by GetConstants from DataManager.FloatConstants.
    /// </summary>
    public float damageDivisor;
    public float healingDivisor;
    public float healthBase;

    /// <summary>
    /// The offline record is told apart from the others only by reference identity, in
    /// SaveDataUsesPlayerPrefs and GetDataMode(PlayerSaveData).
    /// </summary>
    public PlayerSaveData offlineData;
    public PlayerSaveData onlineData;
    public PlayerSaveData attackerData;
    public PlayerSaveData defenderData;
    /// <summary>
    /// Chooses which record GetSaveData() returns. It changes only through SetDataMode and
    /// RestoreDataMode.
    /// </summary>
    PlayerData.DataMode currentDataMode;
    PlayerSaveData_DailyLogin dailyLoginData;

    public int minimumEvolutionModelLevel = 1;
    public int maximumEvolutionModelLevel = 3;

    /// <summary>
    /// Filled by CreateLevelsFromData with one entry per TSV row, in row order. Earlier entries are
    /// cleared first.
    /// </summary>
    public List<IdleNumber> levelThresholds = new List<IdleNumber>();

    /// <summary>
    /// These act as floors. When dataManager's matching cheat flag is set, InitCheats and the star
    /// and key getters raise lower values up to them and never lower a higher value.
    /// </summary>
    public int cheatHeroLevel = 100;
    public int cheatHeroEvolution = 3;
    public int cheatFirstSkillLevel = 100;
    public int cheatSkillLevel = 50;
    public int cheatItemLevel = 200;
    public IdleNumber cheatHeroXP = 999999999;
    public int cheatStars = 99999;
    public IdleNumber cheatGold = 999999999;
    public IdleNumber cheatGems = 99999;
    public IdleNumber cheatKeys = 99;
    public int cheatInactiveRelics = 1000;
    public int cheatAvailableRelics = 500;
    public int cheatAdverts = 20;

    /// <summary>
    /// Defaults of 1 last only until GetConstants overwrites them.
    /// </summary>
    public float damageMultiplierHeroAttack = 1;
    public float damageMultiplierHeroHeal = 1;
    public float damageMultiplierEnemyAttack = 1;
    public float damageMultiplierEnemyHeal = 1;

    /// <summary>
    /// Parallel lists indexed by evolution step. Entry i holds the requirements from the constants
    /// whose key ends in i+1, and GetConstants keeps all three lists the same length.
    /// </summary>
    public List<int> requiredStarsToEvolve = new List<int>();
    public List<ItemsManager.Rarity> requiredGearToEvolve = new List<ItemsManager.Rarity>();
    public List<int> requiredLevelToEvolve = new List<int>();

    /// <summary>
    /// Flipped by PauseSaves and ResumeSaves. Nothing in this class reads it.
    /// </summary>
    public bool canSave = true;

    public void Load(Action onComplete, Action onProgress)
    {
        saveManager.Load(onComplete, onProgress);
    }

    /// <summary>
    /// Returns SaveManager.Save's result unchanged.
    /// </summary>
    public bool Save(bool saveSnapshot, MissionsManager.Modes clearMode, bool backup)
    {
        return saveManager.Save(saveSnapshot, clearMode, backup);
    }

    public void ForceSave()
    {
        saveManager.ForceSave();
    }

    public void PauseSaves()
    {
        canSave = false;
    }

    public void ResumeSaves()
    {
        canSave = true;
    }

    /// <summary>
    /// Writes the items manager's live equipment back into the current save's stubs, once the
    /// items are loaded. Consumables are kept as stubs all along (ItemsManager.AddItem), so their
    /// stubs stay as they are.
    /// </summary>
    public void ReadyItemsForSaving()
    {
        ItemsManager itemsManager = dataManager.items;
        // When items are not loaded yet, the stubs are left as they are, so a mode switch before
        // loading does not wipe them.
        if (itemsManager == null || !dataManager.loaded)
        {
            return;
        }
        // Only consumable stubs are kept from the saved list. Old non-consumable stubs are dropped
        // because the loop below re-adds every live non-consumable item, and keeping them would
        // duplicate them.
        List<MelneroItemStub> unusedStubs = GetUnusedItemStubs().FindAll(stub => stub.itemType == ItemsManager.ItemType.Consumable);
        foreach (Item item in itemsManager.unusedItems)
        {
            if (item.data.itemType != ItemsManager.ItemType.Consumable)
            {
                unusedStubs.Add(Item.StubFromItem(item));
            }
        }
        SetUnusedItemStubs(unusedStubs);
        // The used list is rebuilt entirely from the live equipped items.
        SetUsedItemStubs(itemsManager.usedItems.ConvertAll(item => Item.StubFromItem(item)));
    }

    public bool SaveDataUsesPlayerPrefs(PlayerSaveData saveData)
    {
        // This compares references, so a record that has equal contents but is a different object
        // returns false.
        return (saveData == offlineData);
    }

    public bool CurrentDataModeUsesPlayerPrefs()
    {
        return (currentDataMode == DataMode.Offline);
    }

    public PlayerData.DataMode GetDataMode()
    {
        return currentDataMode;
    }

    /// <summary>
    /// Checks each field in turn: offline, then online, then attacker, then defender. An unknown
    /// record returns Invalid. A null argument matches the first field that is still null, so it
    /// returns Offline while offlineData is unset.
    /// </summary>
    public PlayerData.DataMode GetDataMode(PlayerSaveData playerSaveData)
    {
        if (playerSaveData == offlineData)
        {
            return PlayerData.DataMode.Offline;
        }
        if (playerSaveData == onlineData)
        {
            return PlayerData.DataMode.Online;
        }
        if (playerSaveData == attackerData)
        {
            return PlayerData.DataMode.Attacker;
        }
        if (playerSaveData == defenderData)
        {
            return PlayerData.DataMode.Defender;
        }

        return PlayerData.DataMode.Invalid;
    }

    /// <summary>
    /// SetDataMode pushes the mode it replaces, and RestoreDataMode pops one. Calls must therefore
    /// come in pairs, or a later restore returns to the wrong mode.
    /// </summary>
    Stack<PlayerData.DataMode> restoreDataModes = new Stack<PlayerData.DataMode>();
    public void SetDataModeAndReload(PlayerData.DataMode dataMode) {
        SetDataMode(dataMode, true);
    }
    public void SetDataModeAndDontReload(PlayerData.DataMode dataMode) {
        SetDataMode(dataMode, false);
    }
    void SetDataMode(PlayerData.DataMode dataMode, bool reloadData) {
        // An Invalid mode is only logged and is still applied. GetSaveData then falls through to
        // the offline record.
        if (dataMode == PlayerData.DataMode.Invalid) {
            OurLog.LogError("PlayerData SetDataMode invalid");
        }
        if(currentDataMode != dataMode) {
            // Runs before currentDataMode is reassigned, so the item flush happens while the old
            // mode is still current.
            ReadyItemsForSaving(); // Make sure items are saved in datastructures properly before switching data
        }
        PlayerData.DataMode previousDataMode = currentDataMode;
        // The push happens even when the mode does not change, so every SetDataMode still needs a
        // matching restore.
        restoreDataModes.Push(currentDataMode);
        currentDataMode = dataMode;
        // Cheat floors are applied to the newly selected record.
        InitCheats();

        // A reload happens only on a real change from a valid mode. For example, switching Offline
        // to Online reloads, but Online to Online or Invalid to Offline does not.
        if (reloadData && previousDataMode != PlayerData.DataMode.Invalid && previousDataMode != dataMode) {
            dataManager.InitDataAfterLoading(true);
        }
    }
    public void RestoreDataModeAndReload() {
        RestoreDataMode(true);
    }
    public void RestoreDataModeAndDontReload() {
        RestoreDataMode(false);
    }
    void RestoreDataMode(bool reloadData) {
        // When the stack is empty, the call does nothing.
        if (restoreDataModes.Count <= 0) return;
        PlayerData.DataMode newDataMode = restoreDataModes.Pop();
        // A popped Invalid entry is discarded, and the mode stays as it is.
        if (newDataMode == PlayerData.DataMode.Invalid) return;
        currentDataMode = newDataMode;

        // Unlike SetDataMode, this reloads even when the restored mode equals the current one. It
        // also does not flush items first.
        if (reloadData) {
            dataManager.InitDataAfterLoading(true);
        }
    }
    public void ClearDataModeStack() {
        restoreDataModes.Clear();
    }

    public void GetConstants()
    {
        #region Power & Evolution Constants

        damageDivisor = DataManager.FloatConstants["C_DamageDivisor"];
        healingDivisor = DataManager.FloatConstants["C_HealingDivisor"];
        healthBase = DataManager.FloatConstants["C_HealthBase"];
        damageMultiplierHeroAttack = DataManager.FloatConstants["C_DamageMulltiplierHeroAttack"];
        damageMultiplierHeroHeal = DataManager.FloatConstants["C_DamageMulltiplierHeroHeal"];
        damageMultiplierEnemyAttack = DataManager.FloatConstants["C_DamageMulltiplierEnemyAttack"];
        damageMultiplierEnemyHeal = DataManager.FloatConstants["C_DamageMulltiplierEnemyHeal"];

        // The lists are cleared first so that calling GetConstants again does not append a second
        // copy of the requirements.
        requiredStarsToEvolve.Clear();
        requiredGearToEvolve.Clear();
        requiredLevelToEvolve.Clear();

        // Steps are read from index 1 upward and stop at the first index where any of the three
        // keys is missing or the gear name is not recognised. For example, with steps 1, 2 and 4
        // defined, the lists hold two entries and step 4 is ignored.
        int index = 1;
        while (true)
        {
            string starsKey = "C_StarsToEvolve" + index;
            if (DataManager.IntConstants.ContainsKey(starsKey) == false) { break; }

            string gearKey = "C_GearToEvolve" + index;
            if (DataManager.StringConstants.ContainsKey(gearKey) == false) { break; }

            string levelKey = "C_LevelToEvolve" + index;
            if (DataManager.IntConstants.ContainsKey(levelKey) == false) { break; }
            
            ItemsManager.Rarity gearType = ItemsManager.Rarity.Invalid;
            string gearconst = DataManager.StringConstants[gearKey];
            // Matching is exact and case-sensitive. Any other text, such as "rare", ends the loop
            // without adding that step.
            if (gearconst == "Common")
            {
                gearType = ItemsManager.Rarity.Common;
            }
            else if (gearconst == "Uncommon")
            {
                gearType = ItemsManager.Rarity.Uncommon;
            }
            else if (gearconst == "Rare")
            {
                gearType = ItemsManager.Rarity.Rare;
            }
            else if (gearconst == "Epic")
            {
                gearType = ItemsManager.Rarity.Epic;
            }
            else if (gearconst == "Legendary")
            {
                gearType = ItemsManager.Rarity.Legendary;
            }
            else
            {
                break;
            }

            
            // All three values are added together, which keeps the lists aligned by index.
            requiredStarsToEvolve.Add(DataManager.IntConstants[starsKey]);
            requiredGearToEvolve.Add(gearType);
            requiredLevelToEvolve.Add(DataManager.IntConstants[levelKey]);
            index++;
        }

        #endregion -- Power & Evolution Constants
    }

    public string GetPlayerName()
    {
        // Always reads the offline record, whatever the current mode is.
        return GetPlayerName(GetSaveData(PlayerData.DataMode.Offline));
    }
    public static string GetPlayerName(PlayerSaveData playerSaveData) {
        return playerSaveData.playerName;
    }

    public void SetPlayerName(string newName)
    {
        // The name is written to both the offline and the online record. GetSaveData creates the
        // online record if it does not exist yet.
        SetPlayerName(newName, GetSaveData(PlayerData.DataMode.Offline));
        SetPlayerName(newName, GetSaveData(PlayerData.DataMode.Online));
    }
    public static void SetPlayerName(string newName, PlayerSaveData playerSaveData) {
        // An unchanged name returns early, so the Misc segment is not marked dirty for nothing.
        if (playerSaveData.playerName == newName) return;
        playerSaveData.playerName = newName;
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
    }

    public static string GetPlayerId()
    {
        // A non-empty test id from AuthenticationManager takes precedence. Only an empty one falls
        // back to the stored value, so a null test id is returned as it is.
        string playerId = AuthenticationManager.GetTestPlayerId();
        if (playerId == string.Empty) {
            playerId = SaveManager.GetPlayerDataValueString(SaveManager.DataKeyPlayerId);
        }
        return playerId;
    }

    public static void SetPlayerId(string newId)
    {
        SaveManager.SetPlayerDataValue(SaveManager.DataKeyPlayerId, newId);
    }

    public static bool GetUsingFacebook()
    {
        return SaveManager.GetPlayerDataValueBool(SaveManager.DataKeyUsingFacebook);
    }

    public static void SetUsingFacebook(bool usingFacebook)
    {
        SaveManager.SetPlayerDataValue(SaveManager.DataKeyUsingFacebook, usingFacebook);
    }

    public static string GetTemporaryPlayerId()
    {
        return SaveManager.GetPlayerDataValueString(SaveManager.DataKeyTemporaryPlayerId);
    }

    public static void SetTemporaryPlayerId(string newId)
    {
        SaveManager.SetPlayerDataValue(SaveManager.DataKeyTemporaryPlayerId, newId);
    }

    public void SetTemporaryPlayerIdIfBlank(PlayerSaveData playerSaveData) {
        // Returns when the online client can sign in. Otherwise it makes sure a temporary id
        // exists and then stores a fixed password value on every call.
        if (dataManager.onlineClient.CanSignIntoBraincloud()) return;
        string temporaryId = GetTemporaryPlayerId();
        if (temporaryId == null || temporaryId == string.Empty) {
            temporaryId = GetRandomTemporaryId();
            SetTemporaryPlayerId(temporaryId);
        }
        SetPassword("password");
    }

    static string GetRandomTemporaryId() {
        // Guid.ToString() gives the 36-character hyphenated form of the GUID's 32 hex digits.
        string returnString = Guid.NewGuid().ToString();
        return returnString;
    }

    public static string GetPassword()
    {
        // Uses the same precedence as GetPlayerId: an empty test value falls back to the stored
        // one.
        string password = AuthenticationManager.GetTestPassword();
        if (password == string.Empty) {
            password = SaveManager.GetPlayerDataValueString("password");
        }
        return password;
    }

    public static void SetPassword(string newPassword)
    {
        SaveManager.SetPlayerDataValue("password", newPassword);
    }

    public static string GetAuthMethod()
    {
        // Uses the same precedence as GetPlayerId: an empty test value falls back to the stored
        // one.
        string method = AuthenticationManager.GetTestAuthMethod();
        if (method == string.Empty) {
            method = SaveManager.GetPlayerDataValueString("authmethod");
        }
        return method;
    }

    public static void SetAuthMethod(string newAuthMethod)
    {
        SaveManager.SetPlayerDataValue("authmethod", newAuthMethod);
    }

    public void SetOfflineData(PlayerSaveData newData) {
        // The old record's name is captured before it is replaced.
        string playerName = string.Empty;
        if (offlineData != null) {
            playerName = offlineData.playerName;
        }

        // These five identity values are read before the swap and written back at the end.
        // Whatever VerifySaveData, VerifyOfflineData or dataManager.Save do in between, they
        // finish with the values they had on entry.
        string tempPlayerId = GetTemporaryPlayerId();
        string playerId = GetPlayerId();
        string password = GetPassword();
        string authMethod = GetAuthMethod();
        bool usingFacebook = GetUsingFacebook();

        // A null newData is replaced here by a blank, verified record through the ref parameter.
        VerifySaveData(ref newData, PlayerData.DataMode.Offline);
        offlineData = newData;
        VerifyOfflineData();

        // A non-empty previous name overrides the incoming record's name. It is written to both
        // records and saved at once.
        if (!string.IsNullOrEmpty(playerName))
        {
            SetPlayerName(playerName);
            dataManager.Save();
        }

        SetTemporaryPlayerId(tempPlayerId);
        SetPlayerId(playerId);
        SetPassword(password);
        SetAuthMethod(authMethod);
        SetUsingFacebook(usingFacebook);
    }

    public void SetOnlineData(PlayerSaveData newData) {
        // Unlike SetOfflineData, this keeps no previous name or identity values.
        VerifySaveData(ref newData, PlayerData.DataMode.Online);
        onlineData = newData;
    }

    public void SetAttackerData(PlayerSaveData newData) {
        VerifySaveData(ref newData, PlayerData.DataMode.Attacker);
        attackerData = newData;
    }

    public void SetDefenderData(PlayerSaveData newData) {
        VerifySaveData(ref newData, PlayerData.DataMode.Defender);
        defenderData = newData;
    }

    public void CreateOfflineData() {
        PlayerSaveData newData = NewSaveData(PlayerData.DataMode.Offline);
        SetOfflineData(newData);
    }

    public void CreateOnlineData() {
        PlayerSaveData newData = NewSaveData(PlayerData.DataMode.Online);
        SetOnlineData(newData);
    }

    public void CreateAttackerData() {
        PlayerSaveData newData = NewSaveData(PlayerData.DataMode.Attacker);
        SetAttackerData(newData);
    }

    public void CreateDefenderData() {
        PlayerSaveData newData = NewSaveData(PlayerData.DataMode.Defender);
        SetDefenderData(newData);
    }

    public void ClearOnlineData() {
        // The next GetSaveData(Online) builds a fresh record.
        onlineData = null;
    }

    PlayerSaveData NewSaveData(PlayerData.DataMode mode) {
        // Starts from a blank record, which is invalid, then marks it valid and applies starting
        // values. The gold and star setters also refresh the top bar from this new record, even
        // when it is not the current one.
        PlayerSaveData returnData = BlankSaveData(mode);
        returnData.valid = true;
        SetGold((IdleNumber)initialGold, returnData);
        SetInventorySlots(DataManager.IntConstants["C_InitialInventorySlots"], returnData);
        SetStars((IdleNumber)initialStars, returnData);
        SetInactiveRelics(initialRelics, returnData);

        // When there is no free chest at the start, the last-free-chest time is set to now.
        // Otherwise it stays at DateTime.MinValue from BlankSaveData.
        if (!DataManager.BoolConstants["C_StartWithFreeChest"]) {
            SetTimeOfLastFreeChest(UnbiasedTime.Instance.Now(), returnData);
        }
        return returnData;
    }

    public static MelneroPlayerHeroData BlankHeroData() {
		// Every list starts empty rather than null.
		MelneroPlayerHeroData returnDataHeroData = new MelneroPlayerHeroData {
			skillNames = new List<string>(),
			skillLevels = new List<BeardyInt>(),
			items = new List<MelneroItemStub>(),
			viewedItems = new List<string>(),
			health = -1f,
			potions = new List<BeardyString>(),
		};
        return returnDataHeroData;
    }

	public PlayerSaveData BlankSaveData(PlayerData.DataMode mode) {
		// Starts invalid with zeroed counters. VerifySaveData then fills every null collection,
		// and because the record is not null, that call does not come back here.
		PlayerSaveData returnData = new PlayerSaveData();
        returnData.valid = false;
		SetBossesKilled(0, returnData);
		SetTimeOfLastFreeChest(DateTime.MinValue, returnData);
		SetInactiveRelics(0, returnData);
		SetAvailableRelics(0, returnData);
		SetGoldMultiplier(0, returnData);
		SetSPMultiplier(0, returnData);
		VerifySaveData(ref returnData, mode);
        return returnData;
    }

	public void VerifySaveData(ref PlayerSaveData verifyData, PlayerData.DataMode mode) {
		// A null record is swapped for a blank one, which is already verified inside
		// BlankSaveData, so the early return skips nothing.
		if (verifyData == null) {
			verifyData = BlankSaveData(mode);
			return;
		}

		// Heroes
		if(GetHeroIds(verifyData) == null) { SetHeroIds(new List<string>(), verifyData); }
		if (GetHeroesData(verifyData) == null) { SetHeroesData(new List<MelneroPlayerHeroData>(), verifyData); }

		if(GetStarsDataIndices(verifyData) == null) { SetStarsDataIndices(new List<int>(), verifyData); }
		if(GetStarsData(verifyData) == null) { SetStarsData(new List<int>(), verifyData); }

		if(GetUnusedItemStubs(verifyData) == null) { SetUnusedItemStubs(new List<MelneroItemStub>(), verifyData); }
		if(GetUsedItemStubs(verifyData) == null) { SetUsedItemStubs(new List<MelneroItemStub>(), verifyData); }

		// One empty slot per mission mode is created, but only when the list is null. An existing
		// list with a different length is not resized.
		int numSelectedHeroes = MissionsManager.NumModes();
		if (GetSelectedHeroesIds(verifyData) == null) {
			List<string> newSelectedIds = new List<string>();
			for (int i = 0; i < numSelectedHeroes; ++i) {
				newSelectedIds.Add(string.Empty);
			}
			SetSelectedHeroesIds(newSelectedIds, verifyData);
		}

        // Offline records get C_MinimumOnlineHeroes empty slots when the list is null. An existing
        // list is left untouched.
        if (mode == PlayerData.DataMode.Offline) {
			if (GetOnlineHeroes(verifyData) == null) {
				List<string> newSelectedIds = new List<string>();
				for (int i = 0, iMax = DataManager.IntConstants["C_MinimumOnlineHeroes"]; i < iMax; ++i) {
					newSelectedIds.Add(string.Empty);
				}
				SetOnlineHeroes(newSelectedIds, verifyData);
			}
		}
		else if (mode == PlayerData.DataMode.Online) {
			List<string> onlineHeroes = GetOnlineHeroes(verifyData);
			if (onlineHeroes == null) {
				List<string> newHeroIds = new List<string>();
				SetOnlineHeroes(newHeroIds, verifyData);
			}

			onlineHeroes = GetOnlineHeroes(verifyData);
			int minOnlineHeroes = DataManager.IntConstants["C_MinimumOnlineHeroes"];
			int numHeroesSelected = 0;
			// Entries that are null or empty do not count as selected.
			foreach (string heroId in onlineHeroes) {
				if (heroId != null && heroId != string.Empty) {
					++numHeroesSelected;
				}
			}
			// When too few heroes are selected, the whole list is emptied. For example, with a
			// minimum of 3, the list a, empty, b counts 2 and is cleared to zero entries.
			if (numHeroesSelected < minOnlineHeroes) {
				onlineHeroes.Clear();
				SetOnlineHeroes(onlineHeroes, verifyData);
			}

			if (verifyData.lastBattles == null) {
				verifyData.lastBattles = new List<string>();
			}
		}

		if (GetViewedMapIndices(verifyData) == null) { SetViewedMapIndices(new List<int>(), verifyData); }
		if(GetMissionIds(verifyData) == null) { SetMissionIds(new List<string>(), verifyData); }
		if(GetMissionLevels(verifyData) == null) { SetMissionLevels(new List<int>(), verifyData); }
		if(GetMissionsUnlocked(verifyData) == null) { SetMissionsUnlocked(new List<bool>(), verifyData); }
		if(GetMissionsPlayed(verifyData) == null) { SetMissionsPlayed(new List<string>(), verifyData); }
		if(GetMissionsOpened(verifyData) == null) { SetMissionsOpened(new List<string>(), verifyData); }
		if(GetMissionTypes(verifyData) == null) { SetMissionTypes(new List<MissionsManager.Modes>(), verifyData); }
        if(GetMissionsCompleted(verifyData) == null) { SetMissionsCompleted(new List<int>(), verifyData); }

		// Save Game Snapshots
		if(GetSnapshots(verifyData) == null) { SetSnapshots(new List<Snapshot>(), verifyData); }

		if(GetAllocatedRelics(verifyData) == null) { SetAllocatedRelics(new List<int>(), verifyData); }

		if(GetActivatedRelicItems(verifyData) == null) { SetActivatedRelicItems(new List<string>(), verifyData); }

		// Misc
		if(GetAllClaimedAchievements(verifyData) == null) { SetAllClaimedAchievements(new List<string>(), verifyData); }

		// Damage Multipliers by Enemy
		if(GetEnemyTypesForDamageMultipliers(verifyData) == null) { 
			SetEnemyTypesForDamageMultipliers(new List<string>(), verifyData); }
		if(GetEnemyDamageMultipliers(verifyData) == null) { 
			SetEnemyDamageMultipliers(new List<float>(), verifyData); }
		if (GetMissionTypesForDamageMultipliers(verifyData) == null) {
			SetMissionTypesForDamageMultipliers(new List<MissionsManager.Modes>(), verifyData);
		}
		if (GetMissionDamageMultipliers(verifyData) == null) {
			SetMissionDamageMultipliers(new List<float>(), verifyData);
		}


		// Emblems
		if(GetBossesDefeated(verifyData) == null) { SetBossesDefeated(new List<string>(), verifyData); }
		
		// Tutorial
		if(GetTutorialFlagIds(verifyData) == null) { SetTutorialFlagIds(new List<string>(), verifyData); }
		if(GetTutorialFlagValues(verifyData) == null) { SetTutorialFlagValues(new List<bool>(), verifyData); }

		List<string> tutorialFlagIds = GetTutorialFlagIds(verifyData);
		// The allow-saves flag is forced to true on every verify. It is added if it is missing and
		// overwritten if it is present.
		int indexOfAllowSaves = tutorialFlagIds.IndexOf(TutorialManager.specialFlag_AllowSaves);
		if (indexOfAllowSaves <= -1) {
			AddTutorialFlag(TutorialManager.specialFlag_AllowSaves, true, verifyData);
		}
		else {
			SetTutorialFlagWithIndex(indexOfAllowSaves, true, verifyData);
		}

		if (GetPlayerName(verifyData) == null) { SetPlayerName(string.Empty, verifyData); }
		if(GetEnemyTypes(verifyData) == null) { SetEnemyTypes(new List<string>(), verifyData); }
		if(GetEnemyKills(verifyData) == null) { SetEnemyKills(new List<int>(), verifyData); }

		// Only offline records reconcile their last purchase time.
		if (mode == DataMode.Offline) {
			CheckPurchaseTimeLocation(verifyData);
		}
         
        if (verifyData.pendingTransactions == null) {
            verifyData.pendingTransactions = new List<SerializableTransaction>();
        }
        
        if (verifyData.dirtySegments == null) {
           verifyData.dirtySegments = new Dictionary<string, bool>();
        }

        if (verifyData.haveSegments == null) {
           verifyData.haveSegments = new Dictionary<string, bool>();
        }
        
        #region Backwards Compatibility

        // A player who has progressed in the campaign but has no tutorial flags beyond
        // the allow-saves flag is assumed to be past the tutorial, so it is turned off.
        if (verifyData.highestCampaignMission > 0 && verifyData.tutorialFlagIds.Count <= 1) {
            // At this point the allow-saves flag is already present, so a count of 1 means that
            // flag is the only one.
            SetTutorialDisabled(true, verifyData);
        }

        #endregion Backwards Compatibility
    }

    void VerifyOfflineData() {
        // These run after offlineData has been replaced and fill its missing lists.
        if (GetFeatures() == null) { SetFeatures(new List<string>()); }
        if (GetPurchases() == null) { SetPurchases(new List<string>()); }
        if (GetRemovedFriends() == null) { SetRemovedFriends(new List<string>()); }
        if (GetPassword() == null) { SetPassword(string.Empty); }

        StackPotionStubs();
    }

    public static void CheckPurchaseTimeLocation(PlayerSaveData verifyData) {
        // Starts from TimeManager.StartDateTime(). GetLastUsedGeneric may overwrite it through ref
        // when the last-purchased entry is found.
        DateTime dateTime = TimeManager.StartDateTime();
        if (GetLastUsedGeneric(ShopManager.LastPurchasedId, ref dateTime, verifyData)) {
            DateTime timeOfLastPurchase = GetTimeOfLastPurchase(verifyData);
            // The purchase time can only move later here. An earlier found time leaves it
            // unchanged.
            if (dateTime > timeOfLastPurchase) {
                SetTimeOfLastPurchase(dateTime, verifyData);
            }
        }
    }

    public void Init()
    {
        // Cheats and the inventory minimum are skipped for attacker and defender records.
        if (currentDataMode != PlayerData.DataMode.Attacker && currentDataMode != PlayerData.DataMode.Defender) {
            InitCheats();
            VerifyInventorySlots();
        }
        // Heroes are seeded for every mode.
        InitHeroes();

        if (currentDataMode != PlayerData.DataMode.Attacker && currentDataMode != PlayerData.DataMode.Defender)
        {
            // The top bar is not refreshed from attacker or defender records.
            SetTopBarValues();
        }
    }

	void InitCheats() {
		// Gold
		if (dataManager.goldCheat) {
			// Each cheat only raises a value. For example, gold of 500 becomes cheatGold, while
			// gold above cheatGold stays as it is.
			if (GetGold() < cheatGold) {
				SetGold(cheatGold);
			}
		}

        // Stars
        if (dataManager.starsCheat) {
            if (GetStars() < cheatStars) {
                SetStars(cheatStars);
            }
        }

        // Gems
        if (dataManager.gemsCheat) {
            if (GetGems() < cheatGems) {
                SetGems(cheatGems);
            }
        }

        // Adverts
        if (dataManager.advertsCheat) {
            if (GetAdverts() < cheatAdverts) {
                SetAdverts(cheatAdverts);
            }
        }

        // Relics
        if (dataManager.relicsCheat) {
            if (GetInactiveRelics() < cheatInactiveRelics) {
                SetInactiveRelics(cheatInactiveRelics);
            }
            if (GetAvailableRelics() < cheatAvailableRelics) {
                SetAvailableRelics(cheatAvailableRelics);
            }
        }

        // The inventory cheat raises slots to C_InitialInventorySlots, not to a cheat field. When
        // that key is missing, the target is 0 and nothing changes.
        int inventorySlots = 0;
        if (DataManager.IntConstants.ContainsKey("C_InitialInventorySlots")) {
            inventorySlots = DataManager.IntConstants["C_InitialInventorySlots"];
        }
        // Inventory Slots
        if (dataManager.inventoryCheat) {
            if (GetInventorySlots() < inventorySlots) {
                SetInventorySlots(inventorySlots);
            }
        }
	}

	void VerifyInventorySlots() {
		int inventorySlots = 0;
		if (DataManager.IntConstants.ContainsKey("C_InitialInventorySlots")) {
			inventorySlots = DataManager.IntConstants["C_InitialInventorySlots"];
		}
		// Both the offline and online records are raised to the minimum. GetSaveData creates
		// either one if it is missing, so the null check in the overload is not reached from here.
		VerifyInventorySlots(GetSaveData(PlayerData.DataMode.Offline), inventorySlots);
		VerifyInventorySlots(GetSaveData(PlayerData.DataMode.Online), inventorySlots);
	}

	void VerifyInventorySlots(PlayerSaveData playerSaveData, int numSlots) {
		if (playerSaveData == null) { return; }

		if (GetInventorySlots(playerSaveData) < numSlots) {
			SetInventorySlots(numSlots, playerSaveData);
		}
	}

    public PlayerSaveData GetSaveData()
    {
        return GetSaveData(currentDataMode);
    }

    public PlayerSaveData GetSaveData(PlayerData.DataMode mode)
    {
        // Each missing record is created on first access. Offline and Invalid modes both reach the
        // offline record at the end.
        if (mode == PlayerData.DataMode.Online)
        {
            if (onlineData == null) { CreateOnlineData(); }
            return onlineData;
        }
        else if (mode == PlayerData.DataMode.Attacker)
        {
            if (attackerData == null) { CreateAttackerData(); }
            return attackerData;
        }
        else if (mode == PlayerData.DataMode.Defender)
        {
            if (defenderData == null) { CreateDefenderData(); }
            return defenderData;
        }

        if (offlineData == null) { CreateOfflineData(); }
        return offlineData;
    }

    public void InitHeroes() {
        InitHeroes(GetSaveData());
    }

    public void InitHeroes(PlayerSaveData playerSaveData)
    {
        List<MelneroPlayerHeroData> heroesData = GetHeroesData(playerSaveData);

        // Starting heroes are seeded only into a record whose hero list exists and is empty, so a
        // record that already has heroes keeps them.
        if (heroesData == null || heroesData.Count > 0)
        {
            return;
        }

        List<HeroData> initialHeroesData = dataManager.heroes.InitialHeroes();
        foreach (HeroData newHeroData in initialHeroesData)
        {
            Hero(newHeroData.id, playerSaveData);
		}
    }

    public void ParseData() {
        TSVParser parser = GetComponent<TSVParser>();
        // When there is no TSVParser component, the existing thresholds are kept.
        if (parser != null)
        {
            List<Dictionary<string, string>> data = parser.Parse();
            CreateLevelsFromData(data);
        }
    }

    void CreateLevelsFromData(List<Dictionary<string, string>> data)
    {
        levelThresholds.Clear();

        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> row = data[i];
            // int.Parse uses the current culture, while the value is parsed with the invariant
            // culture, so "1.5" reads the same in any locale. Text that cannot be parsed throws
            // FormatException.
            int powerFactor = int.Parse(TSVParser.SafelyGetDataString(row, "Range"));
            double valueDouble = double.Parse(TSVParser.SafelyGetDataString(row, "Value"), CultureInfo.InvariantCulture);

            IdleNumber idleValue = new IdleNumber(valueDouble, powerFactor);
            levelThresholds.Add(idleValue);
        }
    }

    public void SetTopBarValues()
    {
        // Each value is written back to itself so that the setters push it to the top bar. Stars
        // go through GetStars, so with the stars cheat on, for example, a stored 10 becomes a
        // stored 99999.
        SetStars(GetStars());
        SetGold(GetGold());
        SetGems(GetGems());
        SetKeys((IdleNumber)GetKeys(), true);
    }

    public void SetPvpRank(int newRank)
    {
        SetPvpRank(newRank, GetSaveData());
    }

    public void SetPveRank(int newRank)
    {
        SetPveRank(newRank, GetSaveData());
    }
    public void SetPvpRank(int newRank, PlayerSaveData playerSaveData) {
        // News is sent only on entering the top 10 from unranked (-1) or from a rank above 10. For
        // example, 15 to 7 reports, while 5 to 3 does not. The new rank is stored in every case.
        bool reportsNews = ((playerSaveData.pvpRank == -1)
            || (playerSaveData.pvpRank > 10));
        if (reportsNews) {
            // They go from not being in the top 10 to being in the Top 10. Report to news.
            if (newRank <= 10 && newRank > 0) {
                NewsManager.Instance.ReportNewsToServer("pvp_leaderboard", newRank.ToString());
            }
        }
        playerSaveData.pvpRank = newRank;
    }

    public void SetPveRank(int newRank, PlayerSaveData playerSaveData) {
        // Uses the same rule as SetPvpRank, reported under the PvE leaderboard key.
        bool reportsNews = ((playerSaveData.pveRank == -1)
            || (playerSaveData.pveRank > 10));
        if (reportsNews) {
            // They go from not being in the top 10 to being in the Top 10. Report to news.
            if (newRank <= 10 && newRank > 0) {
                NewsManager.Instance.ReportNewsToServer("pve_leaderboard", newRank.ToString());
            }
        }
        playerSaveData.pveRank = newRank;
    }

    public void SetHeroes(int newHeroes)
    {
        // Only the top bar is updated. No record stores this value here.
        topBar.SetValue(DataType.Heroes, newHeroes);
    }

    public IdleNumber GetGold()
    {
        return GetGold(GetSaveData());
    }

    public static IdleNumber GetGold(PlayerSaveData playerSaveData) {
        return playerSaveData.gold;
    }

    public void AddGold(IdleNumber newGold, bool playEffect = true)
    {
        AddGold(newGold, GetSaveData(), playEffect);
    }
    public void AddGold(IdleNumber newGold, PlayerSaveData playerSaveData, bool playEffect = true) {
        SetGold(GetGold(playerSaveData) + newGold, playerSaveData);

        // The effect plays only for a positive amount when playEffect is true.
        if (playEffect && newGold > 0)
        {
            topBar.PlayGoldEffect();
        }
    }

    public void RemoveGold(IdleNumber newGold)
    {
        RemoveGold(newGold, GetSaveData());
    }
    public void RemoveGold(IdleNumber newGold, PlayerSaveData playerSaveData) {
        // SetGold stores the result as given, without the zero clamp that SetStars and SetGems
        // apply.
        SetGold(GetGold(playerSaveData) - newGold, playerSaveData);
    }
    public void SetGold(IdleNumber newGold) {
        SetGold(newGold, GetSaveData());
    }
    public void SetGold(IdleNumber newGold, PlayerSaveData playerSaveData, bool updateTopBar=true)
    {
        playerSaveData.gold = newGold;

        if (updateTopBar)
        {
            // The top bar shows this record's gold even when the record is not the current one.
            topBar.SetValue(DataType.Gold, GetGold(playerSaveData));
        }
    }
    public void ResetGold()
    {
        SetGold(0);
    }

    public int GetStars()
    {
        return GetStars(GetSaveData());
    }

    public int GetStars(PlayerSaveData playerSaveData) {
        // With the stars cheat on, a lower stored amount reads as cheatStars.
        int returnStars = (int)playerSaveData.stars.Shave();
        if (dataManager.starsCheat && returnStars < cheatStars) {
            return cheatStars;
        }
        return returnStars;
    }

    public void AddStars(int numStars) {
        AddStars(numStars, GetSaveData());
    }
    public void AddStars(int numStars, PlayerSaveData playerSaveData) {
        // The sum starts from GetStars, so a cheat floor is written into the record. For example,
        // with 10 stars stored and the cheat on, adding 5 stores 99999 + 5 = 100004.
        SetStars(GetStars(playerSaveData) + numStars, playerSaveData);
        if (numStars > 0)
        {
            topBar.PlayStarsEffect();
        }
    }
    public void RemoveStars(int numStars) {
        RemoveStars(numStars, GetSaveData());
    }
    public void RemoveStars(int numStars, PlayerSaveData playerSaveData) {
        SetStars(GetStars(playerSaveData) - numStars, playerSaveData);
    }
    public void SetStars(IdleNumber newStars) {
        SetStars(newStars, GetSaveData());
    }
    public void SetStars(IdleNumber newStars, PlayerSaveData playerSaveData, bool updateTopBar=true)
    {
        // Negative results are clamped to 0.
        if (newStars < 0) { newStars = 0; }
        playerSaveData.stars = newStars;

        if (updateTopBar)
        {
            topBar.SetValue(DataType.Stars, playerSaveData.stars);
        }
    }

    public IdleNumber GetGems()
    {
        // Gems always live in the offline record, so every data mode shares the same balance.
        PlayerSaveData saveData = GetSaveData(PlayerData.DataMode.Offline);
        return saveData.gems;
    }

    public void AddGems(int newGems)
    {
        SetGems(GetGems() + newGems);
        if (newGems > 0)
        {
            topBar.PlayGemsEffect();
        }
    }

    public void RemoveGems(int newGems, string spentOn)
    {
        SetGems(GetGems() - newGems);
        // Analytics is logged only when an analytics manager is set and the amount is positive.
        // The online flag reflects the current mode.
        if (analyticsManager != null && newGems > 0)
        {
            bool isOnlineMode = GetDataMode() == PlayerData.DataMode.Online;
            analyticsManager.LogEvent(isOnlineMode, "Spend Gems", "Purchase", spentOn, newGems);
        }
    }

    public void SetGems(IdleNumber newGems)
    {
        // Negative results are clamped to 0 before being stored in the offline record.
        if (newGems < 0) { newGems = 0; }
        PlayerSaveData saveData = GetSaveData(PlayerData.DataMode.Offline);
        saveData.gems = newGems;
        topBar.SetValue(DataType.Gems, GetGems());
    }

    public int GetKeys() {
        // Keys are also read from the offline record in every mode.
        PlayerSaveData saveData = GetSaveData(PlayerData.DataMode.Offline);

        int returnKeys = (int)saveData.keys.Shave();
        // With the keys cheat on, a lower stored count reads as cheatKeys.
        if (dataManager.keysCheat && returnKeys < cheatKeys) {
            return (int)cheatKeys;
        }
        return returnKeys;
    }

    public void AddKeys(int numKeys)
    {
        // The sum starts from GetKeys, so a cheat floor is carried into the stored value.
        SetKeys(GetKeys() + numKeys, true);
        if (numKeys > 0) {
            topBar.PlayKeysEffect();
        }
    }
}
