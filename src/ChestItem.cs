/*
 * Holds the editor-set fields for one chest reward: item and currency type, id, quantity range and
 * roll chance.
 */
using UnityEngine;

public class ChestItem : MonoBehaviour 
{
    public ItemsManager.ItemType itemType;
    public ItemsManager.CurrencyType currencyType;
    public string itemId = string.Empty;
    public int quantityMin = 1;
    public int quantityMax = 1;
    public float rollChance = 20f;
}
