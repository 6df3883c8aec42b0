/*
 * Per-relic data component that RelicsManager fills from one TSV row. effectValueFloat starts at
 * 1.0, the neutral factor in the PurchasedMultiplier product. effectValueString holds the hero id
 * for Hero relics.
 */
using UnityEngine;

public class RelicItemData : MonoBehaviour
{
    public BeardyString id =                                (BeardyString)string.Empty;
    public BeardyInt cost =                                  (BeardyInt)0;
    public string description =                             string.Empty;
    public RelicsManager.RelicEffect effect =               RelicsManager.RelicEffect.Invalid;
    public BeardyString effectType =                        (BeardyString)string.Empty;
    public BeardyFloat effectValueFloat =                   (BeardyFloat)1.0f;
    public BeardyString effectValueString =                 (BeardyString)string.Empty;
    public bool activated =                                 false;          // idle stuff, not saved
}
