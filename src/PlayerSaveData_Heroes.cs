using System.Collections.Generic;

/// <summary>
/// Plain-typed counterpart of the Data_Heroes fields in PlayerSaveData, where most of these lists
/// hold Melnero wrapper types.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Heroes
{
    public List<string> heroNames =                     null;
    public List<PlayerHeroData> heroData =              null;
    public List<string> selectedHeroes =                null;
    public List<string> onlineHeroes =                  null;
    public List<string> giftableHeroes =                null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
