using UnityEngine;

/// <summary>
/// One relic row from the data table. Multiplier effects use effectValueFloat and Hero effects use
/// effectValueString.
/// </summary>
public class RelicItemData : MonoBehaviour
{
    public MelneroString id =                                (MelneroString)string.Empty;
    public MelneroInt cost =                                  (MelneroInt)0;
    public string description =                             string.Empty;
    public RelicsManager.RelicEffect effect =               RelicsManager.RelicEffect.Invalid;
    public MelneroString effectType =                        (MelneroString)string.Empty;
    public MelneroFloat effectValueFloat =                   (MelneroFloat)1.0f;
    public MelneroString effectValueString =                 (MelneroString)string.Empty;
    public bool activated =                                 false;          // idle stuff, not saved
}
