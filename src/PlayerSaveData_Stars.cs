using System.Collections.Generic;

/// <summary>
/// Plain-typed counterpart of the Data_Stars fields in PlayerSaveData.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Stars
{
    public List<int> starsDataIndices =                 null;
    public List<int> starsData =                        null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
