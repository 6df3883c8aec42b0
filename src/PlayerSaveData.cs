using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Working save record that gathers every segment in one place. Most values use Melnero wrapper
/// types. The PlayerSaveData_* classes hold plain-typed copies of the same fields, each with its
/// own timestamp.
/// </summary>
[System.Serializable]
public class PlayerSaveData
{
    /// <summary>
    /// Starts false, so a freshly constructed record counts as not valid until it is filled in.
    /// </summary>
    public bool                         valid =                         false;
    public float                        gameVersion =                   0.0f;
    public double                       saveTimeStamp =                 0.0;

    /// <summary>
    /// These wrapped fields have no initializer and start at their type's default value.
    /// </summary>
    public MelneroIdleNumber             xp;
    public MelneroIdleNumber             gold;
    public MelneroIdleNumber             stars;
    public MelneroIdleNumber             gems;
    public MelneroIdleNumber             keys;
    public MelneroInt                    adverts;
    public MelneroInt                    inventorySlots;
    /// <summary>
    /// new DateTime() equals DateTime.MinValue, so any elapsed-time check against it sees a very
    /// large gap until a real time is stored.
    /// </summary>
    public System.DateTime              timeOfLastFreeChest =           new System.DateTime();
    public System.DateTime              timeOfLastPurchase =            new System.DateTime();
    public MelneroInt                    onlineSeason;
    public int                          onlineRating =                  0;
    public MelneroInt                    pvpRank;
    public MelneroInt                    pveRank;
    public MelneroFloat                  filteredVersion;
    public MelneroBool                   lifetimeVIP;
    public MelneroString                 playerName;
    public string                       playerId =                      null;                   // not encrypted, only needed for the cloud save
    public string                       password =                      null;
    public string                       temporaryPlayerId =             null;                   // for signing into new accounts, only written to save if it's in use

    #region Data_Heroes

    /// <summary>
    /// Every collection in this class starts null rather than empty, so readers must check for null
    /// before use.
    /// </summary>
    public List<string>                 heroNames =                     null;
    public List<MelneroPlayerHeroData>   heroData =                      null;
    public List<MelneroString>           selectedHeroes =                null;
    public List<MelneroString>           onlineHeroes =                  null;
    public List<MelneroString>           giftableHeroes =                null;

    #endregion

    #region Data_Stars

    public List<int>                    starsDataIndices =              null;
    public List<MelneroInt>              starsData =                     null;

    #endregion
   
    #region Data_Items

    public List<MelneroItemStub>         unusedItemStubs =               null;
    public List<MelneroItemStub>         usedItemStubs =                 null;

    #endregion

    #region Data_Missions

    public List<string>                 missionIds =                    null;
    public List<MelneroInt>              missionLevels =                 null;
    public List<MelneroBool>             missionUnlocked =               null;
    public List<MelneroString>           missionPlayed =                 null;
    public List<MelneroString>           missionOpened =                 null;
    public List<MissionsManager.Modes>  missionTypes =                  null;
    public List<MelneroInt>              missionsCompleted =             null;
    public List<int>                    viewedMaps =                    null;

    /// <summary>
    /// Has no initializer, so it starts as the first member of MissionsManager.Modes.
    /// </summary>
    public MissionsManager.Modes        lastMode;

    /// <summary>
    /// Assigning a bare 0 to a MelneroInt field compiles only through an implicit conversion from
    /// int.
    /// </summary>
    public MelneroInt              lastCampaignNumber =                  0;
    public MelneroInt              highestCampaign =                     0;
    public MelneroInt              highestCampaignMission =              0;
    public MelneroInt              highestCrusade =                      0;
    public MelneroInt              lastEliteCampaignNumber =             0;
    public MelneroInt              highestEliteCampaign =                0;
    public MelneroInt              highestEliteCampaignMission =         0;
    public MelneroInt              numCrusadeMissions =                  0;
    public MelneroInt              numPvpWins =                          0;

    public List<MelneroString>           bossesDefeated =                null;
    
    #endregion

    #region Data_Kills

    public List<string>                 enemyTypes =                    null;
    public List<MelneroInt>              enemiesKilled =                 null;
    /// <summary>
    /// Unlike the mission counters above, these have no initializer and start at the wrapper's
    /// default.
    /// </summary>
    public MelneroInt                    bossesKilled;
    public MelneroInt                    totalTaps;
    public MelneroInt                    totalFriends;

    #endregion

    #region Data_Snapshots

    public List<Snapshot>               snapshots =                     null;

    #endregion

    #region Data_Relics

    public MelneroInt                    inactiveRelics;
    public MelneroInt                    availableRelics;
    /// <summary>
    /// The matching list from PlayerData.GetAllocatedRelics is indexed by RelicsManager.RelicEffect
    /// value. An entry past the end counts as no allocation.
    /// </summary>
    public List<MelneroInt>              allocatedRelics =               null;
    public List<MelneroString>           activatedRelicItems =           null;

    #endregion

    #region Data_Multipliers

    public MelneroFloat                  goldMultiplier;                                 // old, not used anymore
    public MelneroFloat                  xpMultiplier;                                   // old, not used anymore

    public List<MelneroString>           enemyTypesForDamageMulti =      null;
    public List<MelneroFloat>            enemyDamageMulti =              null;

    public List<MissionsManager.Modes>  missionTypesForDamageMulti =    null;
    public List<MelneroFloat>            missionDamageMulti =            null;

    #endregion

    #region Data_Misc

    public List<MelneroString>           features =                      null;
    public List<MelneroString>           claimedAchievements =           null;
    public List<string>                 purchases =                     null;

    public List<string>                 tutorialFlagIds =               null;
    public List<bool>                   tutorialFlagValues =            null;

    public List<string>                 lastBattles =                   null;

    public List<string>                 removedFriends =                null;
    public List<MelneroString>           giftedFriends =                 null;

    public List<SerializableTransaction> pendingTransactions =          null;
    public List<MelneroString>            recordedTransactionIds =       null;
    public List<MelneroString>            recordedProductIds =           null;

    public MelneroBool                   tutorialDisabled;

    /// <summary>
    /// Both dictionaries are keyed by string and start null, like the lists.
    /// </summary>
    public Dictionary<string, bool>     dirtySegments =                 null;
    public Dictionary<string, bool>     haveSegments =                  null;

    public bool                         showFilteredMessage =           false;      // only saved in scenes - notification no longer required if you get to the last scene & dismiss it
    #endregion
}
