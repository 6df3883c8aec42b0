/*
 * Stores and edits player progress fields on PlayerSaveData objects: a giftable-hero queue, season
 * and version numbers, recent battle times, removed and gifted friends, pending purchase
 * transactions, and daily-login data. Most setters write to the object returned by GetSaveData for
 * a given DataMode and then call SaveManager.DataSegmentIsDirty for the matching segment; the add
 * and remove helpers read the stored list, change it and pass it back through those setters. A
 * version-gated filtering pass lowers hero levels, missions, relics, items, stars and gold to
 * configured caps. It runs once per current version and then records that version on the save.
 * Language and video preferences skip the save object and are plain text files under
 * SaveManager.SaveFilePath().
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class PlayerData : MonoBehaviour
{
    #region HEROES

    /// <summary>
    /// Replaces the whole giftable list in offline data, converting it to the stored BeardyString
    /// form and marking the heroes segment dirty. The other giftable helpers all write through
    /// here.
    /// </summary>
    public void SetGiftableHeroes(List<string> newHeroes)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        playerSaveData.giftableHeroes = BeardyString.BeardyListFromStringList(newHeroes);
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameHeroes, playerSaveData);
    }

    public void AddGiftableHero(string newHero)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        List<string> stringList = BeardyString.StringListFromBeardyList(playerSaveData.giftableHeroes);
        // If the stored list converts to null, a fresh list is used, so the first add works. The
        // duplicate check only runs when something was stored, and it keeps each hero id at most
        // once.
        if (stringList == null) stringList = new List<string>();
        else if (stringList.Contains(newHero)) return;
        stringList.Add(newHero);
        SetGiftableHeroes(stringList);
    }

    /// <summary>
    /// Nothing is written when the list is null or lacks the hero, so the segment is not marked
    /// dirty for a no-op. Remove drops only the first matching entry.
    /// </summary>
    public void RemoveGiftableHero(string oldHero)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        List<string> stringList = BeardyString.StringListFromBeardyList(playerSaveData.giftableHeroes);
        if (stringList == null) return;
        if (!stringList.Contains(oldHero)) return;
        stringList.Remove(oldHero);
        SetGiftableHeroes(stringList);
    }

    /// <summary>
    /// Treats the list as a queue: AddGiftableHero appends, so index 0 is the oldest entry. For
    /// example, [A, B] becomes [B] and the method returns true. A null or empty list returns false
    /// and writes nothing.
    /// </summary>
    public bool RemoveFirstGiftableHero()
    {
        List<string> stringList = GetGiftableHeroes();
        if (stringList == null || stringList.Count <= 0) return false;
        stringList.RemoveAt(0);
        SetGiftableHeroes(stringList);
        return true;
    }

    #endregion

    public int GetOnlineSeason()
    {
        // The instance overloads use GetSaveData() with its default mode. The static overloads
        // work on any save object, which lets VerifyUnlockedHeroesInOnlineOfflineModes read the
        // online data directly.
        return GetOnlineSeason(GetSaveData());
    }

    public static int GetOnlineSeason(PlayerSaveData playerSaveData)
    {
        // The stored onlineSeason is cast to int before it is returned.
        return (int)playerSaveData.onlineSeason;
    }

    public void SetOnlineSeason(int number)
    {
        SetOnlineSeason(number, GetSaveData());
    }

    public static void SetOnlineSeason(int number, PlayerSaveData playerSaveData)
    {
        // Unlike the list setters, this writes only the field and marks no segment dirty.
        playerSaveData.onlineSeason = number;
    }

    public float GetGameVersion()
    {
        return GetGameVersion(GetSaveData());
    }

    public static float GetGameVersion(PlayerSaveData playerSaveData)
    {
        return playerSaveData.gameVersion;
    }

    public void SetGameVersion(float version)
    {
        SetGameVersion(version, GetSaveData());
    }

    public static void SetGameVersion(float version, PlayerSaveData playerSaveData)
    {
        // Like SetOnlineSeason, this only writes the field and marks no segment dirty.
        playerSaveData.gameVersion = version;
    }

    public PlayerSaveData SaveDataFromString(string dataString)
    {
        // The direct cast throws InvalidCastException if the deserialized object is some other
        // type. A null result passes through as null.
        PlayerSaveData playerSaveData = (PlayerSaveData)EasySerializer.DeserializeObjectFromString(dataString);
        return playerSaveData;
    }

    /// <summary>
    /// Always reads the online data, whatever the current mode. It returns the stored list itself,
    /// so AddLastBattle changes it in place before writing it back.
    /// </summary>
    List<string> GetLastBattlesStrings()
    {
        // last battles are only for server
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Online);
        return playerSaveData.lastBattles;
    }

    void SetLastBattlesStrings(List<string> battles)
    {
        // last battles are only for server
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Online);
        playerSaveData.lastBattles = battles;
        // Battle history is flagged under the Misc segment, not a segment of its own.
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
    }

    /// <summary>
    /// Parses every stored battle string and keeps only those dated today or later by UnbiasedTime.
    /// If any were dropped, it rewrites the store. For example, stored [yesterday 23:00, today
    /// 08:00] returns [today 08:00] and leaves one stored entry.
    /// </summary>
    public List<DateTime> GetLastBattles()
    {
        List<DateTime> dateTimes = new List<DateTime>();

        List<string> battleStringList = GetLastBattlesStrings();
        if (battleStringList != null)
        {
            // Both sides are compared by calendar date, so a battle from earlier today is kept and
            // only whole past days fall out.
            DateTime now = UnbiasedTime.Instance.Now().Date;
            foreach (string dateString in battleStringList)
            {
                DateTime parsedDate = TimeManager.ParseDateTime(dateString);
                DateTime date = parsedDate.Date;
                if (date < now) continue;
                dateTimes.Add(parsedDate);
            }
            // The store is rebuilt only when something was dropped. Each kept time goes back
            // through AddLastBattle, so all entries are re-formatted by DateTimeToString. Each add
            // marks the Misc segment dirty again.
            if (dateTimes.Count != battleStringList.Count)
            {
                ClearLastBattles();
                foreach (DateTime dateTime in dateTimes)
                {
                    AddLastBattle(dateTime);
                }
            }
        }
        return dateTimes;
    }

    public void AddLastBattle(DateTime lastBattle)
    {
        // Appends with no duplicate check, so two battles at the same time are both recorded.
        string dateString = TimeManager.DateTimeToString(lastBattle);
        List<string> battleStringList = GetLastBattlesStrings();
        battleStringList.Add(dateString);
        SetLastBattlesStrings(battleStringList);
    }

    public void ClearLastBattles()
    {
        SetLastBattlesStrings(new List<string>());
    }

    public List<string> GetRemovedFriends()
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        // Returns the stored list itself. AddRemovedFriend and RemoveRemovedFriend change it in
        // place, then call SetRemovedFriends to flag the Misc segment.
        return playerSaveData.removedFriends;
    }

    public void SetRemovedFriends(List<string> removed)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);

        playerSaveData.removedFriends = removed;
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
    }

    public void AddRemovedFriend(string removed)
    {
        List<string> removedList = GetRemovedFriends();
        // Skipping ids already present keeps the list free of duplicates and avoids a needless
        // dirty mark.
        if (removedList.Contains(removed)) return;
        removedList.Add(removed);
        SetRemovedFriends(removedList);
    }

    public void RemoveRemovedFriend(string removed)
    {
        List<string> removedList = GetRemovedFriends();
        // An absent id returns early without writing. Otherwise only the first match is removed.
        if (!removedList.Contains(removed)) return;
        removedList.Remove(removed);
        SetRemovedFriends(removedList);
    }

    /// <summary>
    /// Each stored entry has the form "id;time". Entries without a ';' are skipped, parts after the
    /// second are ignored, and a repeated id keeps the last time read. A missing or empty stored
    /// list gives an empty dictionary, never null.
    /// </summary>
    public Dictionary<string, DateTime> GetGiftedFriends()
    {
        Dictionary<string, DateTime> gifted = new Dictionary<string, DateTime>();
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        List<string> giftedList = BeardyString.StringListFromBeardyList(playerSaveData.giftedFriends);
        if (giftedList == null || giftedList.Count <= 0) return gifted;

        foreach (string giftedString in giftedList)
        {
            string[] components = giftedString.Split(';');
            if (components.Length <= 1) continue;
            DateTime time = TimeManager.ParseDateTime(components[1]);
            // Indexer assignment, not Add, so a duplicate id overwrites the earlier entry instead
            // of throwing.
            gifted[components[0]] = time;
        }

        return gifted;
    }

    /// <summary>
    /// Inverse of GetGiftedFriends: it writes each pair as "id;" plus DateTimeToString(time). A
    /// null dictionary stores an empty list, which clears all gifted entries.
    /// </summary>
    public void SetGiftedFriends(Dictionary<string, DateTime> gifted)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        List<string> giftedList = new List<string>();
        if (gifted != null)
        {
            foreach (KeyValuePair<string, DateTime> giftKvp in gifted)
            {
                string giftString = giftKvp.Key + ";" + TimeManager.DateTimeToString(giftKvp.Value);
                giftedList.Add(giftString);
            }
        }
        playerSaveData.giftedFriends = BeardyString.BeardyListFromStringList(giftedList);
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
    }

    public DateTime GetGiftedFriend(string giftedFriend)
    {
        Dictionary<string, DateTime> gifted = GetGiftedFriends();
        // An unknown friend gets the time DateTimeFromEpochWithMilliseconds(0) instead of a
        // missing-key exception.
        if (!gifted.ContainsKey(giftedFriend)) return TimeManager.DateTimeFromEpochWithMilliseconds(0);
        return gifted[giftedFriend];
    }

    public void AddGiftedFriend(string giftedFriend)
    {
        Dictionary<string, DateTime> gifted = GetGiftedFriends();
        // Adds or overwrites this friend's entry with the current UnbiasedTime, then rewrites the
        // whole list.
        gifted[giftedFriend] = UnbiasedTime.Instance.Now();
        SetGiftedFriends(gifted);
    }

    #region TRANSACTIONS

    public List<SerializableTransaction> GetPendingTransactions()
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        // Returns the stored list itself. Add and remove change it, then write it back through
        // SetPendingTransactions to flag the Misc segment.
        return playerSaveData.pendingTransactions;
    }

    public void SetPendingTransactions(List<SerializableTransaction> pending)
    {
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);

        playerSaveData.pendingTransactions = pending;
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc, playerSaveData);
    }

    /// <summary>
    /// Finds the first pending entry whose transactionId equals the transaction's id, using a
    /// linear scan. A null transaction, or no match, returns null.
    /// </summary>
    public SerializableTransaction GetPendingTransaction(OurTransaction transaction)
    {
        SerializableTransaction ret = null;
        if (transaction == null) return ret;
        List<SerializableTransaction> pendingTransactions = GetPendingTransactions();
        foreach (SerializableTransaction pendingTransaction in pendingTransactions)
        {
            if ((string)pendingTransaction.transactionId == transaction.transactionId)
            {
                ret = pendingTransaction;
                break;
            }
        }
        return ret;
    }

    public void AddPendingTransaction(OurTransaction transaction)
    {
        SerializableTransaction existingTransaction = GetPendingTransaction(transaction);
        // An id already pending is not added again, so each transaction id is stored once. The new
        // entry wraps the OurTransaction in a SerializableTransaction.
        if (existingTransaction != null) return;
        List<SerializableTransaction> pendingTransactions = GetPendingTransactions();
        existingTransaction = new SerializableTransaction(transaction);
        pendingTransactions.Add(existingTransaction);
        SetPendingTransactions(pendingTransactions);
    }

    public void RemovePendingTransaction(OurTransaction transaction)
    {
        SerializableTransaction existingTransaction = GetPendingTransaction(transaction);
        // Unknown transactions return early. Otherwise the entry found by id is passed to
        // List.Remove and the list is written back.
        if (existingTransaction == null) return;
        List<SerializableTransaction> pendingTransactions = GetPendingTransactions();
        pendingTransactions.Remove(existingTransaction);
        SetPendingTransactions(pendingTransactions);
    }

    #endregion

    public void VerifyUnlockedHeroesInOnlineOfflineModes()
    {
        PlayerSaveData onlineData = GetSaveData(DataMode.Online);
        PlayerSaveData offlineData = GetSaveData(DataMode.Offline);

        // Both online and offline data must exist and be valid, or nothing is touched.
        if (onlineData == null || !onlineData.valid) return;
        if (offlineData == null || !offlineData.valid) return;

        bool changed = false;
        int onlineSeasonNumber = GetOnlineSeason(onlineData);
        List<string> onlineHeroes = GetOnlineHeroes(onlineData);
        List<MelneroPlayerHeroData> offlineHeroes = GetHeroesData(offlineData);
        List<MelneroPlayerHeroData> onlineHeroesPlayer = GetHeroesData(onlineData);

        // Every id in the online hero list is unlocked in the offline hero data and the online
        // hero data, using the online season to pick the free hero that is skipped.
        foreach (string heroId in onlineHeroes)
        {
            // Only changes to offline data count. The online list's return value is ignored, so a
            // change only there does not trigger dataManager.Save.
            if (UnlockHeroInListWithId(heroId, offlineHeroes, onlineSeasonNumber)) changed = true;
            UnlockHeroInListWithId(heroId, onlineHeroesPlayer, onlineSeasonNumber);
        }

        // Both hero lists are written back every time, even when nothing changed.
        SetHeroesData(offlineHeroes, offlineData);
        SetHeroesData(onlineHeroesPlayer, onlineData);

        if (changed) dataManager.Save();
    }

    /// <summary>
    /// Gathers the ids of heroes unlocked offline, switches to online mode and reloads, unlocks
    /// those heroes there, then restores the earlier mode. The ids must be read before the switch,
    /// because Hero(heroId) is called after it.
    /// </summary>
    public void UnlockHeroesInOnlineModeFromOffline()
    {
        PlayerSaveData offlineData = GetSaveData(DataMode.Offline);

        if (offlineData == null || !offlineData.valid) return;

        List<string> unlockedHeroIds = new List<string>();
        List<MelneroPlayerHeroData> offlineHeroesData = GetHeroesData(offlineData);
        foreach (MelneroPlayerHeroData offlineHero in offlineHeroesData)
        {
            if (offlineHero.unlocked == false) continue;
            unlockedHeroIds.Add(offlineHero.id);
        }

        SetDataModeAndReload(DataMode.Online);

        foreach (string heroId in unlockedHeroIds)
        {
            MelneroPlayerHeroData playerHero = Hero(heroId);
            HeroData heroData = dataManager.heroes.HeroFromId(heroId);
            if (heroData == null) continue;
            // Only heroes short of the fragment requirement are changed. For example, required 50
            // and fragments 20 becomes 50 and unlocked. A hero already at 50 but still locked is
            // left as it is.
            if (playerHero.fragments < heroData.fragmentsRequired)
            {
                playerHero.fragments = heroData.fragmentsRequired;
                playerHero.unlocked = true;
            }
        }

        RestoreDataModeAndReload();
    }

    /// <summary>
    /// Returns true only when at least one entry in the list was raised to its fragment requirement
    /// and unlocked.
    /// </summary>
    bool UnlockHeroInListWithId(string heroId, List<MelneroPlayerHeroData> heroList, int seasonNumber)
    {
        bool changed = false;

        SeasonData seasonData = dataManager.onlineClient.SeasonFromNumber(seasonNumber);
        // The free hero of the given season is never unlocked here. A season number with no
        // SeasonData skips this check.
        if (seasonData != null && (string)seasonData.freeHeroId == heroId) return changed;

        foreach (MelneroPlayerHeroData playerHero in heroList)
        {
            if (playerHero.id != heroId) continue;
            // Heroes already unlocked, and ids with no HeroData, are left alone.
            if (playerHero.unlocked == true) continue;
            HeroData heroData = dataManager.heroes.HeroFromId(heroId);
            if (heroData == null) continue;

            if (playerHero.fragments < heroData.fragmentsRequired)
            {
                playerHero.fragments = heroData.fragmentsRequired;
                playerHero.unlocked = true;
                changed = true;
            }
        }

        return changed;
    }

    #region PlayerData Filtering
    public void FilterPlayerData()
    {
        // Filtering always runs against the offline save data.
        FilterPlayerData(GetSaveData(DataMode.Offline));
    }

    void FilterPlayerData(PlayerSaveData playerSaveData)
    {
        if (!playerSaveData.valid) return;

        OurLog.Log("FilterPlayerData " + playerSaveData.filteredVersion);
        // filteredVersion is stamped at the end of a pass, so once it reaches
        // dataManager.currentVersion every later call returns here.
        if ((float)playerSaveData.filteredVersion >= dataManager.currentVersion) return;

        bool filtered = false;

        // The hero-level pass runs only when dataManager.filterVersion was set to the current
        // version. It uses dataManager.filterLevel as the cap.
        if (dataManager.filterVersion == dataManager.currentVersion)
        {
            filtered = FilterPlayerData_VeryWell(playerSaveData, dataManager.filterLevel);
        }
        
        if (playerSaveData.heroData != null && playerSaveData.heroData.Count > 0)
        {
            // In this branch the result replaces the earlier value of filtered. Saves with game
            // version 0 or exactly 1.21f therefore count as filtered whatever the hero-level pass
            // returned.
            if (playerSaveData.gameVersion == 0 || playerSaveData.gameVersion == 1.21f)
            {
                filtered = FilterPlayerData_LostCurrency(playerSaveData);
            }
        }
        else
        {
            // A save with no hero data is stamped as filtered straight away, so it is never
            // checked again for this version.
            filtered = true;
        }

        if (filtered)
        {
            // After a successful pass, the request fields are reset to -1 and 0, so the hero-level
            // pass won't run again until something sets them once more.
            dataManager.filterLevel = -1;
            dataManager.filterVersion = 0f;
            SetFilteredVersion(dataManager.currentVersion, playerSaveData);
        }
    }

    /// <summary>
    /// Lowers a save to the level in C_DataFilter_Dragon_Level. It caps mission levels, campaign
    /// and elite progress, relics, hero level and skills, and item levels. It also sets stars and
    /// locks one hero unless its relic is active. When anything changed, it resets the merchant and
    /// crusade, caps gold and sets the VIP and message flags. Event changes are disabled during the
    /// pass, except that a save with no heroes returns before that.
    /// </summary>
    void FilterPlayerData_Dragon(PlayerSaveData playerSaveData)
    {
        OurLog.Log("FilterPlayerData_Dragon");
        if (playerSaveData.heroData.Count <= 0) return;

        dataManager.events.DisableChanges();
        bool filtered = false;

        // heroes in all missions
        int ourLevel = DataManager.IntConstants["C_DataFilter_Dragon_Level"];
        OurLog.Log("FilterPlayerData_Dragon missionLevels");
        for (int i = 0; i < playerSaveData.missionLevels.Count; i++)
        {
            int missionLevel = playerSaveData.missionLevels[i];
            // Any stored mission level above the cap is lowered to the cap.
            if (missionLevel > ourLevel)
            {
                playerSaveData.missionLevels[i] = ourLevel;
                filtered = true;
            }
        }

        // missions in campaign and elite
        if (CapMissionLevelInMode(MissionsManager.Modes.Campaign, ourLevel, playerSaveData)) filtered = true;
        // Both campaign and elite progress are trimmed to missions whose level is within the cap.
        if (CapMissionLevelInMode(MissionsManager.Modes.Elite, ourLevel, playerSaveData)) filtered = true;

        // unallocate extra relics
        OurLog.Log("FilterPlayerData_Dragon relics");
        // The relic count is the total from GetTotalRelics plus the cost of every activated relic.
        // Any excess over C_DataFilter_Dragon_CappedRelics is removed.
        int maxRelics = DataManager.IntConstants["C_DataFilter_Dragon_CappedRelics"];
        int totalRelics = GetTotalRelics(playerSaveData);
        List<string> activeRelics = GetActivatedRelicItems(playerSaveData);
        foreach (string relicName in activeRelics)
        {
            RelicItemData relic = dataManager.relics.RelicItemFromId(relicName);
            if (relic == null) continue;
            totalRelics += (int)relic.cost;
        }
        int extraRelics = totalRelics - maxRelics;
        if (extraRelics > 0)
        {
            int retVal = extraRelics;
            int oldActivatedRelics = 0;
            int availableRelics = GetAvailableRelics(playerSaveData);
            int inactiveRelics = GetInactiveRelics(playerSaveData);
            inactiveRelics -= retVal;
            // Excess is taken first from inactive relics. If those run out, every active relic is
            // refunded to the available pool, allocations are zeroed into it, and the shortfall is
            // subtracted, floored at 0. For example, extra 5 and inactive 3 gives a shortfall of
            // 2. With available 0, active costs 4 and allocated [1,2], available becomes
            // 0+4+3-2=5.
            if (inactiveRelics < 0)
            {
                oldActivatedRelics = 0 - inactiveRelics;
                retVal = oldActivatedRelics;
                inactiveRelics = 0;
                foreach (string relicName in activeRelics)
                {
                    RelicItemData relic = dataManager.relics.RelicItemFromId(relicName);
                    if (relic == null) continue;
                    availableRelics += (int)relic.cost;
                }
                activeRelics.Clear();
                SetActivatedRelicItems(activeRelics, playerSaveData);
                List<int> allocated = GetAllocatedRelics(playerSaveData);
                for (int i = 0; i < allocated.Count; i++)
                {
                    availableRelics += allocated[i];
                    allocated[i] = 0;
                }
                SetAllocatedRelics(allocated, playerSaveData);
                availableRelics -= retVal;
                if (availableRelics < 0) availableRelics = 0;
            }
            SetInactiveRelics(inactiveRelics, playerSaveData);
            SetAvailableRelics(availableRelics, playerSaveData);
            if (oldActivatedRelics > 0)
            {
                // Each relic of the shortfall is repaid with G_ActivateRelic gems.
                int gems = oldActivatedRelics * DataManager.IntConstants["G_ActivateRelic"];
                playerSaveData.gems += gems;
            }
            filtered = true;
        }

        // cap xp for the heroes
        OurLog.Log("FilterPlayerData_Dragon heroData");
        // XP given back to a capped hero comes from a configured number and range pair.
        IdleNumber cappedXP = new IdleNumber(DataManager.FloatConstants["C_DataFilter_Dragon_CappedXP_Number"], DataManager.IntConstants["C_DataFilter_Dragon_CappedXP_Range"]);
        int xpToReduce = 0;
        foreach (MelneroPlayerHeroData playerHeroData in playerSaveData.heroData)
        {
            OurLog.Log("FilterPlayerData_Dragon playerHeroData " + playerHeroData.id + " " + playerHeroData.level);

            // heroData
            HeroData heroData = dataManager.heroes.HeroFromId(playerHeroData.id);
            if (heroData == null) continue;

            // increment the required number of stars
            for (int i = playerHeroData.evolution; i > heroData.startingEvoLevel; i--)
            {
                string constant = "C_StarsToEvolve" + i;
                if (DataManager.IntConstants.ContainsKey(constant))
                {
                    xpToReduce += DataManager.IntConstants[constant];
                }
            }

            // only filter a hero if it's too high level
            if (playerHeroData.level <= ourLevel) continue;

            // A temporary pooled BattleCharacter is set up at the capped level so BattleSkill can
            // work out upgrade costs. It is destroyed once the skills are rebuilt.
            GameObject charGo = Pooler.NewGameObject();
            BattleCharacter char1 = charGo.GetComponent<BattleCharacter>();
            if (char1 == null) char1 = charGo.AddComponent<BattleCharacter>();
            char1.enabled = true;
            playerHeroData.level = ourLevel;
            playerHeroData.xp = cappedXP;
            playerHeroData.lifetimeXP = 0;
            playerHeroData.spentXP = 0;
            char1.level = playerHeroData.level;
            char1.Init(heroData.characterData, null, null, this, true, new List<Item>(), true);
            // The skill budget is cappedXP divided by evolution. It is computed once per hero and
            // spent across the skills in order, so earlier skills are upgraded first.
            IdleNumber xp = (IdleNumber)playerHeroData.xp / (IdleNumber)playerHeroData.evolution;
            for (int i = 0; i < playerHeroData.skillNames.Count; i++)
            {
                // Every skill level is reset to 0, but only the first evolution-count skills are
                // upgraded again.
                playerHeroData.skillLevels[i] = 0;
                if (i >= playerHeroData.evolution) continue;
                SkillTemplate s1 = dataManager.skills.SkillFromId(playerHeroData.skillNames[i]);
                if (s1 == null) continue;
                BattleSkill skill = new BattleSkill(s1, char1, true, dataManager.skills, null, null, null, true, null);
                char1.SetSkillLevel(skill, 0);
                skill.available = true;
                // Upgrading stops at a non-positive cost, a cost above the remaining budget, or a
                // failed Upgrade.
                while (xp > 0)
                {
                    IdleNumber cost = skill.UpgradeCost(true);
                    if (cost <= 0) break;
                    if (cost > xp) break;
                    if (!skill.Upgrade(i, cost, null, playerSaveData)) break;
                    xp -= cost;
                }
            }
            // XP left unspent after the skill loop is discarded.
            playerHeroData.xp = 0;
            Pooler.Destroy(charGo);

            OurLog.Log("FilterPlayerData_Dragon playerHeroData " + playerHeroData.id + " new level " + playerHeroData.level);

            SetHeroData(playerHeroData, playerSaveData);

            filtered = true;
        }

        // cap Kingdragon at no reeks kings breve relic
        OurLog.Log("FilterPlayerData_Dragon C020_X_KingDragon");
        // The hero always loses its fragments. It is locked and made unavailable unless
        // relic_kingdragon is active. If the relic step cleared the active relics, it is locked
        // too.
        MelneroPlayerHeroData kingdragonPlayerHeroData = Hero("C020_X_KingDragon", playerSaveData);
        if (kingdragonPlayerHeroData != null)
        {
            kingdragonPlayerHeroData.fragments = 0;
            if (!activeRelics.Contains("relic_kingdragon"))
            {
                kingdragonPlayerHeroData.unlocked = false;
                MakeHeroAvailable(kingdragonPlayerHeroData.id, false, playerSaveData);
            }
            SetHeroData(kingdragonPlayerHeroData, playerSaveData);
        }

        // stars
        if (filtered)
        {
            // Stars are set to three per capped level minus the evolution total, floored at 0. For
            // example, level 20 with 15 to reduce gives 45.
            int newStarsToSet = ourLevel * 3 - xpToReduce;
            if (newStarsToSet < 0) newStarsToSet = 0;
            SetStars(newStarsToSet, playerSaveData, false);
        }

        // cap items at the same level
        if (CapItemLevelInItemStubsList(playerSaveData.unusedItemStubs, ourLevel)) filtered = true;
        // Items are capped after stars, so a change that only affects items does not reset stars
        // but still triggers the resets below.
        if (CapItemLevelInItemStubsList(playerSaveData.usedItemStubs, ourLevel)) filtered = true;

        if (filtered)
        {
            // reset the merchant
            dataManager.merchant.Reset(playerSaveData);

            dataManager.crusade.Reset(playerSaveData);

            // reduce gold
            IdleNumber newGold = dataManager.missions.GoldFromMissionNumber(MissionsManager.Modes.Campaign, ourLevel) * DataManager.FloatConstants["C_DataFilter_Dragon_CappedGold_Multiplier"];
            // Gold is only lowered, never raised. The ceiling is the campaign gold at the capped
            // mission times C_DataFilter_Dragon_CappedGold_Multiplier.
            if (GetGold(playerSaveData) > newGold)
            {
                SetGold(newGold, playerSaveData, true);
            }

            playerSaveData.lifetimeVIP = true;
            playerSaveData.showFilteredMessage = true;
        }

        OurLog.Log("FilterPlayerData_Dragon end");
        dataManager.events.EnableChanges();
    }

    /// <summary>
    /// Lowers every hero above filterLevel to that level and spends its existing XP on skills, then
    /// re-inits data after loading. A hero at or below the level keeps its level but loses its XP.
    /// It returns true if any hero with HeroData was handled, and false for an empty hero list
    /// without disabling events.
    /// </summary>
    bool FilterPlayerData_VeryWell(PlayerSaveData playerSaveData, int filterLevel)
    {
        OurLog.Log("FilterPlayerData_VeryWell");
        if (playerSaveData.heroData.Count <= 0) return false;

        dataManager.events.DisableChanges();
        bool filtered = false;

        OurLog.Log("FilterPlayerData_VeryWell heroData");
        foreach (MelneroPlayerHeroData playerHeroData in playerSaveData.heroData)
        {
            OurLog.Log("FilterPlayerData_VeryWell playerHeroData " + playerHeroData.id + " " + playerHeroData.level);

            // heroData
            HeroData heroData = dataManager.heroes.HeroFromId(playerHeroData.id);
            if (heroData == null) continue;

            // only filter a hero if it's too high level
            if (playerHeroData.level <= filterLevel)
            {
                // A hero at or below the level still counts as filtered, because its XP is
                // cleared.
                filtered = true;
                playerHeroData.xp = 0;
                SetHeroData(playerHeroData, playerSaveData);
                continue;
            }

            GameObject charGo = Pooler.NewGameObject();
            BattleCharacter char1 = charGo.GetComponent<BattleCharacter>();
            if (char1 == null) char1 = charGo.AddComponent<BattleCharacter>();
            char1.enabled = true;
            playerHeroData.level = filterLevel;
            playerHeroData.lifetimeXP = 0;
            playerHeroData.spentXP = 0;
            char1.level = playerHeroData.level;
            char1.Init(heroData.characterData, null, null, this, true, new List<Item>(), true);
            // Unlike the Dragon pass, the budget comes from the hero's current XP, not a
            // configured cap. It is split by evolution in the same way.
            IdleNumber xp = (IdleNumber)playerHeroData.xp / (IdleNumber)playerHeroData.evolution;
            for (int i = 0; i < playerHeroData.skillNames.Count; i++)
            {
                playerHeroData.skillLevels[i] = 0;
                if (i >= playerHeroData.evolution) continue;
                SkillTemplate s1 = dataManager.skills.SkillFromId(playerHeroData.skillNames[i]);
                if (s1 == null) continue;
                BattleSkill skill = new BattleSkill(s1, char1, true, dataManager.skills, null, null, null, true, null);
                char1.SetSkillLevel(skill, 0);
                skill.available = true;
                while (xp > 0)
                {
                    IdleNumber cost = skill.UpgradeCost(true);
                    if (cost <= 0) break;
                    if (cost > xp) break;
                    if (!skill.Upgrade(i, cost, null, playerSaveData)) break;
                    xp -= cost;
                }
            }
            playerHeroData.xp = 0;
            Pooler.Destroy(charGo);

            OurLog.Log("FilterPlayerData_VeryWell playerHeroData " + playerHeroData.id + " new level " + playerHeroData.level);

            SetHeroData(playerHeroData, playerSaveData);

            filtered = true;
        }

        // Derived data is rebuilt only when a hero changed, before event changes are enabled
        // again.
        if (filtered) dataManager.InitDataAfterLoading(true);

        OurLog.Log("FilterPlayerData_VeryWell end");
        dataManager.events.EnableChanges();

        return filtered;
    }

    bool FilterPlayerData_LostCurrency(PlayerSaveData playerSaveData)
    {
        // Makes no change to the data and returns true, so its branch in FilterPlayerData only
        // decides the filtered flag.
        return true;
    }

    /// <summary>
    /// When either level of a stub is above maxLevel, both are set to maxLevel. For example,
    /// baseLevel 5 and level 30 with max 20 become 20 and 20, so the base level can go up. Stubs
    /// are changed in place.
    /// </summary>
    bool CapItemLevelInItemStubsList(List<MelneroItemStub> itemStubs, int maxLevel)
    {
        bool filtered = false;
        foreach (MelneroItemStub stubData in itemStubs)
        {
            if (stubData.baseLevel > maxLevel || stubData.level > maxLevel)
            {
                stubData.baseLevel = stubData.level = maxLevel;
                filtered = true;
            }
        }
        return filtered;
    }

    /// <summary>
    /// Walks the campaigns of one mode from number 1 upward. In each, it reads missions in order up
    /// to the first uncompleted one. Completed missions above maxLevel lose their stars, and the
    /// others advance the highest kept campaign and mission. It then stores that highest progress
    /// and pulls the last-played index back to it.
    /// </summary>
    bool CapMissionLevelInMode(MissionsManager.Modes mode, int maxLevel, PlayerSaveData playerSaveData)
    {
        bool filtered = false;
        int campNumber = 1;
        int maxCampaign = 0;
        int maxCampaignNumber = 0;
        int maxCampaignMissionOverall = 0;
        while (true)
        {
            CampaignData campaign = dataManager.missions.GetCampaign(campNumber, mode, false);
            bool hasMissions = false;
            for (int i = 0; i < campaign.missions.Count; i++)
            {
                MissionData mission = campaign.missions[i];
                mission.GetCompletedData(playerSaveData);
                // hasMissions ends true only if the last mission checked was completed. A fully
                // completed campaign moves on to the next, while an uncompleted mission or an
                // empty campaign ends the walk.
                hasMissions = false;
                if (mission.stateCompleted == false) break;
                hasMissions = true;
                if (mission.level > maxLevel)
                {
                    RemoveMissionStars(mission.uid, playerSaveData);
                    filtered = true;
                }
                else
                {
                    maxCampaign = campaign.number;
                    maxCampaignNumber = (int)mission.number;
                    maxCampaignMissionOverall = (int)mission.overallNumber;
                }
            }
            // Loaded campaigns are cleared after each one, so the walk does not keep every
            // campaign in memory.
            dataManager.missions.ClearLoadedCampaigns();
            if (hasMissions) campNumber++;
            else break;
        }
        
        SetHighestCampaign(maxCampaign, mode, playerSaveData);
        SetHighestCampaignMissionCompleted(maxCampaignMissionOverall, mode, playerSaveData);
        int lastPlayedCampaign = GetLastPlayedCampaignIndex(mode, playerSaveData);
        if (lastPlayedCampaign > maxCampaign) SetLastPlayedCampaignIndex(maxCampaign, mode, playerSaveData);

        if (filtered && mode == MissionsManager.Modes.Campaign)
        {
            // get rid of the maps that aren't available
            List<int> campaignMaps = new List<int>();
            // Viewed maps are reset to 1 through maxCampaign, so with maxCampaign 0 the list is
            // empty.
            for (int i = 1; i <= maxCampaign; i++) campaignMaps.Add(i);
            SetViewedMapIndices(campaignMaps, playerSaveData);

            // get rid of the snapshots past the highest kept mission
            List<Snapshot> snapshots = GetSnapshots(playerSaveData);
            // The scan runs over the original list and removes from a copy, because removing from
            // a list while enumerating it would throw.
            List<Snapshot> keptSnapshots = new List<Snapshot>(snapshots);
            bool snapshotsChanged = false;
            foreach (Snapshot snapshot in snapshots)
            {
                if (snapshot.mode != mode) continue;
                // Snapshots after the last kept mission are dropped. For example, with maxCampaign
                // 3 and mission 5, (3,6) and (4,1) go and (3,5) stays.
                if (snapshot.campaignNumber > maxCampaign || (snapshot.campaignNumber == maxCampaign && snapshot.missionNumber > maxCampaignNumber))
                {
                    snapshotsChanged = true;
                    keptSnapshots.Remove(snapshot);
                }
            }
            if (snapshotsChanged) SetSnapshots(keptSnapshots, playerSaveData);
        }

        return filtered;
    }

    public static int ClampInt(int intIn)
    {
        // An int can't go above Int32.MaxValue, so only MaxValue itself changes, to MaxValue - 1.
        // Negative values pass through unchanged.
        if (intIn > Int32.MaxValue - 1) intIn = Int32.MaxValue - 1;
        return intIn;
    }
    #endregion

    #region Daily Login

    private void LoadDailyLoginData()
    {
        // Loads once and caches the result in dailyLoginData. Later calls reuse the cached object,
        // even after the file changes.
        if (dailyLoginData != null) return;
        dailyLoginData = saveManager.LoadDailyLoginData();
    }

    private void SaveDailyLoginData()
    {
        // Does nothing if the data was never loaded. Otherwise it writes through saveManager and
        // flags the Daily segment on offline data.
        if (dailyLoginData == null) return;
        saveManager.SaveDailyLoginData(dailyLoginData);
        PlayerSaveData playerSaveData = GetSaveData(DataMode.Offline);
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameDaily, playerSaveData);
    }

    public void SetDailyLoginData(PlayerSaveData_DailyLogin newDailyLoginData)
    {
        // A null argument is ignored, so the cached data cannot be cleared through this method.
        if (newDailyLoginData == null) return;
        dailyLoginData = newDailyLoginData;
        SaveDailyLoginData();
    }

    public bool GetUsingNewDailyLogin()
    {
        LoadDailyLoginData();
        return dailyLoginData.usingNewData;
    }

    public void SetUsingNewDailyLogin()
    {
        LoadDailyLoginData();
        // Sets the flag only in memory. It is persisted when SaveDailyLoginData runs, as
        // SetLastDailyData does.
        dailyLoginData.usingNewData = true;
    }

    public bool GetLastDailyLogin(ref int day, ref int month, ref int year)
    {
        LoadDailyLoginData();
        // Returns false, leaving the ref arguments untouched, unless new-format data is in use, a
        // day was claimed, and day, month and year are all 0 or more.
        if (!dailyLoginData.usingNewData) return false;
        if (dailyLoginData.lastClaimedDay <= -1) return false;
        if (dailyLoginData.day <= -1 || dailyLoginData.month <= -1 || dailyLoginData.year <= -1) return false;

        day = dailyLoginData.day;
        month = dailyLoginData.month;
        year = dailyLoginData.year;
        return true;
    }

    /// <summary>
    /// Writes the date only to the cached object. SetLastDailyData saves it.
    /// </summary>
    private void SetLastDailyLogin(int day, int month, int year)
    {
        LoadDailyLoginData();
        dailyLoginData.day = day;
        dailyLoginData.month = month;
        dailyLoginData.year = year;
    }

    public int GetLastDailyLoginDay()
    {
        LoadDailyLoginData();
        return dailyLoginData.lastClaimedDay;
    }

    private void SetLastDailyLoginDay(int newDay)
    {
        LoadDailyLoginData();
        dailyLoginData.lastClaimedDay = newDay;
    }

    /// <summary>
    /// Writes the date, the claimed day and the new-format flag, then saves once, so all three
    /// reach storage together.
    /// </summary>
    public void SetLastDailyData(int dateClaimed, int day, int month, int year)
    {
        SetLastDailyLogin(day, month, year);
        SetLastDailyLoginDay(dateClaimed);
        SetUsingNewDailyLogin();
        SaveDailyLoginData();
    }

    #endregion

    #region Language Preferences
    
    static string LanguageFilePath(bool useOld = false)
    {
        // Both file names are appended to the same save directory, and useOld picks the older
        // name.
        string path = SaveManager.SaveFilePath();
        if (useOld)
        {
            path += SaveManager.LanguageFilename_Old;
        }
        else
        {
            path += SaveManager.LanguageFilename;
        }
        return path;
    }

    public static bool HaveOldLanguagePreference()
    {
        string path = LanguageFilePath(true);
        return System.IO.File.Exists(path);
    }

    public static string GetLanguagePreference()
    {
        string path = LanguageFilePath();
        // The new file wins when both exist. With neither present, an empty string is returned.
        if (!System.IO.File.Exists(path)) // use old file if new file does not exit
        {
            path = LanguageFilePath(true);
            if (!System.IO.File.Exists(path)) return string.Empty;
        }
        return System.IO.File.ReadAllText(path);
    }

    public static void SetLanguagePreference(string code)
    {
        string path = LanguageFilePath();
        // "default" deletes only the new file and returns early. A leftover old file is kept and
        // no segment is flagged.
        if (code == "default")
        {
            AssetsManager.DeleteFile(path);
            return;
        }
        System.IO.File.WriteAllText(path, code);
        PlayerSaveData playerSaveData = DataManager.Instance.playerData.GetSaveData(DataMode.Offline);
        SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameLanguage, playerSaveData);

        path = LanguageFilePath(true);
        // Once the new file is written, the old one is deleted, so later reads use the new file.
        if (System.IO.File.Exists(path)) AssetsManager.DeleteFile(path); // delete file if it is the old one
    }

    #endregion

    #region Resolution And FullScreen Preferences
    static string VideoFilePath(bool useOld = false)
    {
        string path = SaveManager.SaveFilePath();
        path += SaveManager.VideoFilename;
        return path;
    }

    /// <summary>
    /// Reads text of the form "&lt;bool&gt;;&lt;width&gt;x&lt;height&gt;". For example,
    /// "True;1920x1080" gives true, 1920 and 1080. A missing file, missing parts or unparseable
    /// numbers return false with the outputs left at false, -1 and -1. Parts after the first two
    /// are ignored.
    /// </summary>
    public static bool GetVideoPreference(out bool fullscreen, out int width, out int height)
    {
        fullscreen = false; width = -1; height = -1;
        string path = VideoFilePath();
        if (!System.IO.File.Exists(path)) return false;
        string text = System.IO.File.ReadAllText(path);
        if (string.IsNullOrEmpty(text)) return false;
        string[] components = text.Split(';');
        if (components.Length <= 1) return false;
        string fullscreenString = components[0];
        string resolution = components[1];
        if (string.IsNullOrEmpty(fullscreenString) || string.IsNullOrEmpty(resolution)) return false;
        string[] resolutionComponents = resolution.Split('x');
        if (resolutionComponents.Length <= 1) return false;
        string widthString = resolutionComponents[0];
        string heightString = resolutionComponents[1];
        if (string.IsNullOrEmpty(widthString) || string.IsNullOrEmpty(heightString)) return false;

        int tryWidth = -1;
        if (!System.Int32.TryParse(widthString, out tryWidth)) return false;
        int tryHeight = -1;
        if (!System.Int32.TryParse(heightString, out tryHeight)) return false;
        bool tryFullscreenBool = StringHelper.ParseBool(fullscreenString);

        fullscreen = tryFullscreenBool;
        width = tryWidth;
        height = tryHeight;
        return true;
    }

    public static void SetVideoPreference(bool fullscreen, int width, int height)
    {
        string path = VideoFilePath();
        // Writes the same format that GetVideoPreference reads. bool.ToString gives "True" or
        // "False", and the file is overwritten. No save segment is flagged here.
        string text = fullscreen.ToString() + ";" + width + "x" + height;
        System.IO.File.WriteAllText(path, text);
    }
    #endregion
}
