using System.Collections.Generic;

/// <summary>
/// Holds ItemStub, while PlayerSaveData keeps the same lists as MelneroItemStub.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Items
{
    public List<ItemStub> unusedItemStubs =             null;
    public List<ItemStub> usedItemStubs =               null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
