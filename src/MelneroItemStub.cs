using UnityEngine;

/// <summary>
/// Field bag with no logic; the defaults describe a common item with no type or sub-types.
/// </summary>
[System.Serializable]
public class MelneroItemStub {

	public bool blank = false;

	public string itemId = string.Empty;//preferbly they would match ItemsManager item id's but it's not important
	public string itemDataId = string.Empty;
	
	public BeardyInt baseLevel = 1;
	public BeardyInt level = 1;
	public BeardyInt quality = 0;
	public BeardyFloat qualityMultiplier = 0;
	public BeardyFloat rarityMultiplier = 0;
	public BeardyInt kills = 0;
	public BeardyInt quantity = 0;
	public BeardyString fragmentId = string.Empty;

	public ItemsManager.ItemType itemType = ItemsManager.ItemType.Invalid;
	
	public ItemsManager.EquipmentType equipmentType = ItemsManager.EquipmentType.Invalid;
	public ItemsManager.PotionType potionType = ItemsManager.PotionType.Invalid;
	public ItemsManager.PotionSize potionSize = ItemsManager.PotionSize.Invalid;
	public ItemsManager.CurrencyType currencyType = ItemsManager.CurrencyType.Invalid;
	public ItemsManager.Rarity rarity = ItemsManager.Rarity.Common;
	
	/// <summary>
	/// Stays null unless something assigns it, so code reading it must check for null, such as on
	/// items that are not equipment.
	/// </summary>
	public BeardyItemAttributesStub attributes = null;//attributes for gearable equitment
}
