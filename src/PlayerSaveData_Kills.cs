using System.Collections.Generic;

/// <summary>
/// Plain-typed counterpart of the Data_Kills fields, which PlayerSaveData keeps as BeardyInt
/// counters.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Kills
{
    public List<string> enemyTypes =                    null;
    public List<int> enemiesKilled =                    null;
    public int bossesKilled =                           0;
    public int totalTaps =                              0;
    public int totalFriends =                           0;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
