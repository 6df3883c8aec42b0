/*
 * Gathers a player's saved state in one serializable object, grouped by regions that match the
 * PlayerSaveData_* segment classes. It holds currencies and ranks, heroes, stars, item stubs,
 * mission progress, kill counts, snapshots, relics, damage multipliers, and miscellaneous flags
 * and purchase records. The class has no methods, so it enforces nothing itself. Keyed data sits
 * in pairs of lists side by side, and nothing here keeps a pair the same length. Every list starts
 * null rather than empty, so readers have to check for null before use.
 */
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
    /// Starts false, so a freshly constructed record is marked not valid until something sets it.
    /// </summary>
    public bool                         valid =                         false;
    public float                        gameVersion =                   0.0f;
    /// <summary>
    /// A double, matching the saveTimeStamp field of each segment class.
    /// </summary>
    public double                       saveTimeStamp =                 0.0;

    public BeardyIdleNumber             xp;
    public BeardyIdleNumber             gold;
    public BeardyIdleNumber             stars;
    public BeardyIdleNumber             gems;
    public BeardyIdleNumber             keys;
    public BeardyInt                    adverts;
    public BeardyInt                    inventorySlots;
    /// <summary>
    /// new DateTime() is DateTime.MinValue, so a time that was never set compares earlier than any
    /// real time.
    /// </summary>
    public System.DateTime              timeOfLastFreeChest =           new System.DateTime();
    public System.DateTime              timeOfLastPurchase =            new System.DateTime();
    public BeardyInt                    onlineSeason;
    /// <summary>
    /// A plain int, unlike the wrapped season and rank values around it.
    /// </summary>
    public int                          onlineRating =                  0;
    public BeardyInt                    pvpRank;
    public BeardyInt                    pveRank;
    public BeardyFloat                  filteredVersion;
    public BeardyBool                   lifetimeVIP;
    public BeardyString                 playerName;
    public string                       playerId =                      null;                   // not encrypted, only needed for the cloud save
    public string                       password =                      null;
    public string                       temporaryPlayerId =             null;                   // for signing into new accounts, only written to save if it's in use

    #region Data_Heroes

    /// <summary>
    /// Hero ids and hero records are separate lists, and this class does not tie their lengths or
    /// order together.
    /// </summary>
    public List<string>                 heroNames =                     null;
    public List<MelneroPlayerHeroData>   heroData =                      null;
    public List<BeardyString>           selectedHeroes =                null;
    public List<BeardyString>           onlineHeroes =                  null;
    public List<BeardyString>           giftableHeroes =                null;

    #endregion

    #region Data_Stars

    /// <summary>
    /// Stars are stored as a plain int index list next to a BeardyInt value list.
    /// </summary>
    public List<int>                    starsDataIndices =              null;
    public List<BeardyInt>              starsData =                     null;

    #endregion
   
    #region Data_Items

    public List<MelneroItemStub>         unusedItemStubs =               null;
    public List<MelneroItemStub>         usedItemStubs =                 null;

    #endregion

    #region Data_Missions

    public List<string>                 missionIds =                    null;
    public List<BeardyInt>              missionLevels =                 null;
    public List<BeardyBool>             missionUnlocked =               null;
    public List<BeardyString>           missionPlayed =                 null;
    public List<BeardyString>           missionOpened =                 null;
    public List<MissionsManager.Modes>  missionTypes =                  null;
    public List<BeardyInt>              missionsCompleted =             null;
    /// <summary>
    /// Plain ints, not wrapped like the other mission counters.
    /// </summary>
    public List<int>                    viewedMaps =                    null;

    /// <summary>
    /// Has no initializer, so it holds the enum's zero value until set.
    /// </summary>
    public MissionsManager.Modes        lastMode;

    /// <summary>
    /// Assigning a bare 0 to a BeardyInt field compiles only through an implicit conversion from
    /// int.
    /// </summary>
    public BeardyInt              lastCampaignNumber =                  0;
    public BeardyInt              highestCampaign =                     0;
    public BeardyInt              highestCampaignMission =              0;
    public BeardyInt              highestCrusade =                      0;
    public BeardyInt              lastEliteCampaignNumber =             0;
    public BeardyInt              highestEliteCampaign =                0;
    public BeardyInt              highestEliteCampaignMission =         0;
    public BeardyInt              numCrusadeMissions =                  0;
    public BeardyInt              numPvpWins =                          0;

    public List<BeardyString>           bossesDefeated =                null;
    
    #endregion

    #region Data_Kills

    public List<string>                 enemyTypes =                    null;
    public List<BeardyInt>              enemiesKilled =                 null;
    /// <summary>
    /// Single running counters, kept beside the per-type kill lists above.
    /// </summary>
    public BeardyInt                    bossesKilled;
    public BeardyInt                    totalTaps;
    public BeardyInt                    totalFriends;

    #endregion

    #region Data_Snapshots

    /// <summary>
    /// The same Snapshot type as in PlayerSaveData_Snapshots, with no wrapper.
    /// </summary>
    public List<Snapshot>               snapshots =                     null;

    #endregion

    #region Data_Relics

    public BeardyInt                    inactiveRelics;
    public BeardyInt                    availableRelics;
    public List<BeardyInt>              allocatedRelics =               null;
    public List<BeardyString>           activatedRelicItems =           null;

    #endregion

    #region Data_Multipliers

    public BeardyFloat                  goldMultiplier;                                 // old, not used anymore
    public BeardyFloat                  xpMultiplier;                                   // old, not used anymore

    /// <summary>
    /// Damage multipliers are keyed by enemy type in one pair of lists and by mission mode in
    /// another.
    /// </summary>
    public List<BeardyString>           enemyTypesForDamageMulti =      null;
    public List<BeardyFloat>            enemyDamageMulti =              null;

    public List<MissionsManager.Modes>  missionTypesForDamageMulti =    null;
    public List<BeardyFloat>            missionDamageMulti =            null;

    #endregion

    #region Data_Misc

    public List<BeardyString>           features =                      null;
    public List<BeardyString>           claimedAchievements =           null;
    public List<string>                 purchases =                     null;

    /// <summary>
    /// Tutorial flags are ids and bool values in two lists rather than a dictionary.
    /// </summary>
    public List<string>                 tutorialFlagIds =               null;
    public List<bool>                   tutorialFlagValues =            null;

    public List<string>                 lastBattles =                   null;

    public List<string>                 removedFriends =                null;
    public List<BeardyString>           giftedFriends =                 null;

    /// <summary>
    /// Pending purchase transactions, kept next to lists of recorded transaction and product ids.
    /// </summary>
    public List<SerializableTransaction> pendingTransactions =          null;
    public List<BeardyString>            recordedTransactionIds =       null;
    public List<BeardyString>            recordedProductIds =           null;

    public BeardyBool                   tutorialDisabled;

    /// <summary>
    /// Both map a segment key to a flag. They start null, and nothing in this class fills them.
    /// </summary>
    public Dictionary<string, bool>     dirtySegments =                 null;
    public Dictionary<string, bool>     haveSegments =                  null;

    public bool                         showFilteredMessage =           false;      // only saved in scenes - notification no longer required if you get to the last scene & dismiss it
    #endregion
}
