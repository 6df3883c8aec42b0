/*
 * Plain-typed counterpart of the Data_Misc fields in PlayerSaveData, using strings where that
 * class uses BeardyString. It also carries the player name, which PlayerSaveData keeps as a
 * top-level BeardyString. Every list starts null and tutorialDisabled starts false, so an absent
 * segment leaves them unset.
 */
using System.Collections.Generic;

[System.Serializable]
public class PlayerSaveData_Misc
{
    public List<string> features =                      null;
    public List<string> claimedAchievements =           null;
    public List<string> purchases =                     null;

    public List<string> tutorialFlagIds =               null;
    public List<bool> tutorialFlagValues =              null;

    public List<string> lastBattles =                   null;

    public List<string> removedFriends =                null;
    public List<string> giftedFriends =                 null;

    public string playerName =                          null;

    public List<SerializableTransaction> pendingTransactions =      null;
    public List<string> recordedTransactionIds =                    null;
    public List<string> recordedProductIds =                        null;

    public bool tutorialDisabled =                      false;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
