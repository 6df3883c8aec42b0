using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain-typed counterpart of the Data_Relics fields. These counters are plain ints here and
/// BeardyInt in PlayerSaveData.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Relics
{
    public int inactiveRelics =                         0;
    public int availableRelics =                        0;
    public List<int> allocatedRelics =                  null;
    public List<string> activatedRelicItems =           null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
