using System.Collections.Generic;

/// <summary>
/// Plain-typed counterpart of the Data_Missions fields in PlayerSaveData. The int counters here are
/// BeardyInt there.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Missions
{
    public List<string> missionIds =                    null;
    public List<int> missionLevels =                    null;
    public List<bool> missionUnlocked =                 null;
    public List<string> missionPlayed =                 null;
    public List<string> missionOpened =                 null;
    public List<MissionsManager.Modes> missionTypes =   null;
    public List<int> missionsCompleted =                null;
    public List<int> viewedMaps =                       null;

    /// <summary>
    /// Has no initializer, so it starts as the enum's zero value, which is whichever member comes
    /// first in MissionsManager.Modes.
    /// </summary>
    public MissionsManager.Modes lastMode;

    public int lastCampaignNumber =                     0;
    public int highestCampaign =                        0;
    public int highestCampaignMission =                 0;
    public int highestCrusade =                         0;
    public int lastEliteCampaignNumber =                0;
    public int highestEliteCampaign =                   0;
    public int highestEliteCampaignMission =            0;
    public int numCrusadeMissions =                     0;
    public int numPvpWins =                             0;

    public List<string> bossesDefeated =                null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
