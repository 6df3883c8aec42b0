using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plain-typed counterpart of the Data_Multipliers fields in PlayerSaveData, which keeps the damage
/// multipliers and enemy types as Melnero wrappers.
/// </summary>
[System.Serializable]
public class PlayerSaveData_Multipliers
{
    public float goldMultiplier;                                                // old, not used anymore
    public float xpMultiplier;                                                  // old, not used anymore

    public List<string> enemyTypesForDamageMulti =      null;
    public List<float> enemyDamageMulti =               null;

    public List<MissionsManager.Modes> missionTypesForDamageMulti =     null;
    public List<float> missionDamageMulti =             null;

    public double saveTimeStamp =                       0.0;                    // not a real variable, written to, read from and stripped by the DataManager
}
