using System.Collections.Generic;

/// <summary>
/// Holds the snapshot list together with the same timestamp field as the other segments.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Snapshots
{
    public List<Snapshot> snapshots =                   null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
