/// <summary>
/// The plain, serializable form of MelneroItemStub that the save data holds. ItemsManager copies
/// between the two (GrowItemStubBeard/ShaveItemStubBeard).
/// </summary>
[System.Serializable]
public class ItemStub
{
	public bool blank = false;
	public string itemId = string.Empty;
	public string itemDataId = string.Empty;
	/// <summary>
	/// The five kind fields start at Invalid, so a stub that was never filled in carries no item,
	/// equipment, potion or currency kind.
	/// </summary>
	public ItemsManager.ItemType itemType = ItemsManager.ItemType.Invalid;
	public ItemsManager.EquipmentType equipmentType = ItemsManager.EquipmentType.Invalid;
	public ItemsManager.PotionType potionType = ItemsManager.PotionType.Invalid;
	public ItemsManager.PotionSize potionSize = ItemsManager.PotionSize.Invalid;
	public ItemsManager.CurrencyType currencyType = ItemsManager.CurrencyType.Invalid;
	/// <summary>
	/// baseLevel and level both start at 1, while quality, the quality and rarity multipliers,
	/// kills and quantity start at 0.
	/// </summary>
	public int baseLevel = 1;
	public int level = 1;
	public ItemsManager.Rarity rarity = ItemsManager.Rarity.Common;
	public int quality = 0;
	public float qualityMultiplier = 0;
	public float rarityMultiplier = 0;
	/// <summary>
	/// attributes stays null until set, so a fresh stub holds no attributes object.
	/// </summary>
	public ItemAttributesStub attributes = null;
	public int kills = 0;
	public int quantity = 0;
	public string fragmentId = string.Empty;
}
