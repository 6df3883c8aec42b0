/*
 * Loads item definitions and drop tables from tab-separated data into pooled GameObjects, then
 * generates, stores, equips, sells and destroys the player's items built from them. ParseData must
 * run first. GetConstants fills the rarity, quality, relic and potion tables from numbered
 * DataManager constants, and then each parser feeds a Create...FromData method; the name table is
 * read after the item tables because names are attached to ItemData that already exists. Items
 * live in two shared lists, unusedItems and usedItems, which LoadItems rebuilds from save stubs
 * and MakeItemUsed/MakeItemUnused move items between, with changes setting dirtyItems. Equipment
 * generation rolls data, rarity, plus level, quality and attributes from the loaded tables, while
 * consumables are counted in the offline save's stubs, where an item's level serves as its stack
 * size.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Globalization;

public class ItemsManager : MonoBehaviour
{
	// Component references
	public PlayerData playerData;
	public DataManager dataManager;
	public HeroesManager heroesManager;
	public MissionsManager missionsManager;
	public Inventory inventory;
	public EventsManager eventsManager;
	public OnlineClient onlineClient;
	public Matchmaking matchmaking;
	public TSVParser namesParser;
	public TSVParser attributesParser;
	public TSVParser colorsParser;
	public TSVParser crusadeLootParser;
	public TSVParser crusadeBigLootParser;
	public TSVParser chestsLootParser;
	public TSVParser chestLevelsParser;
	public TSVParser chestsBattleParser;
	public TSVParser consumablesParser;
	public TSVParser legacyParser;

	public GameObject dataItemsContainer;
	public GameObject dataAttributesContainer;
	public GameObject listContainer;
	public Sprite rarityFrame; // Sprite for equipment inside character's "Fighting" frame
	public Sprite fragmentFrame; // Sprite for fragments and more default frames
	public Sprite consumableFrame; // Sprite for consumables inside character's "Fighting" frame
	/// <summary>
	/// Level given to every Legacy item by GenerateCompleteItem, in place of the rolled or stub
	/// level.
	/// </summary>
	public int specialLevel = -1;
	public int defaultFragmentQuantity = 1;
	public List<Color> rarityColors = new List<Color>();
	public List<Color> rarityGlowColors = new List<Color>();
	/// <summary>
	/// Keyed by column name of the names table; the position of a name in its list is the quality
	/// index, because each table row adds one name per column in row order.
	/// </summary>
	public Dictionary<string, List<string>> qualityNames = new Dictionary<string, List<string>>();
	/// <summary>
	/// Ids of non-legacy equipment rows, without duplicates; RandomLootItemId draws from this list.
	/// </summary>
	public List<string> lootItemIds = new List<string>();

	/// <summary>
	/// Raised here whenever the item lists or item contents change; nothing in this class clears
	/// it.
	/// </summary>
	public bool dirtyItems;
	public List<ItemData> dataList = new List<ItemData>();
	public List<ItemAttributesData> attributePrefixes = new List<ItemAttributesData>();
	public List<ItemAttributesData> attributeSuffixes = new List<ItemAttributesData>();
	public List<ChestItem> crusadeLoot = new List<ChestItem>();
	public List<ChestItem> crusadeBigLoot = new List<ChestItem>();
	public List<ChestItem> chestsLoot = new List<ChestItem>();
	public List<ChestLevel> chestLevels = new List<ChestLevel>();
	/// <summary>
	/// Items the player owns but has not equipped. For consumables there is one entry per data id,
	/// and its level mirrors the stub quantity.
	/// </summary>
	public List<Item> unusedItems = new List<Item>();
	public List<Item> usedItems = new List<Item>();
	/// <summary>
	/// Parallel to relicDropsDistribution: entry i is the highest campaign number served by
	/// distribution i, and -1 matches any number.
	/// </summary>
	public List<int> relicDropsMaxCampaign = new List<int>();
	public List<string> relicDropsDistribution = new List<string>();
	public List<float> eliteFragmentChestChances = new List<float>();
	public List<float> rarityMultipliers = new List<float>();
	/// <summary>
	/// Only the first and last entries are used, as the bounds of RollAttributeValue.
	/// </summary>
	public List<float> attributeQualityThresholds = new List<float>();
	/// <summary>
	/// qualityMinLevel, qualitySpread and qualityMultipliers are filled together in GetConstants,
	/// so they always have the same length. Index 0 is the lowest quality tier.
	/// </summary>
	public List<int> qualityMinLevel = new List<int>();
	public List<int> qualitySpread = new List<int>();
	public List<float> qualityMultipliers = new List<float>();
	public List<GameObject> chestPrefabs = new List<GameObject>();
	/// <summary>
	/// These four lists and rarityMultipliers are filled in lockstep, so index i in each describes
	/// Rarity (i). The Alt pair holds the merchant tables used when useAlternateTables is set.
	/// </summary>
	private List<int> rarityMinLevel = new List<int>();
	private List<int> rarityChance = new List<int>();
	private List<int> rarityAltMinLevel = new List<int>();
	private List<int> rarityAltChance = new List<int>();
	/// <summary>
	/// Indexed by quality; ColorMapForQuality falls back to a default map past the end.
	/// </summary>
	private List<ColorMap> colorMaps = new List<ColorMap>();
	/// <summary>
	/// One map per entry of rarityGlowColors, indexed by the int value of Rarity.
	/// </summary>
	private List<ColorMap> rarityColorMaps = new List<ColorMap>();
	private List<int> potionLifetimeHours = new List<int>();
	/// <summary>
	/// Sprite cache keyed either by a plain id or by
	/// "&lt;itemId&gt;q&lt;quality&gt;r&lt;rarity&gt;", for example "Sword01q2r3".
	/// </summary>
	private Dictionary<string, Sprite> itemIcons = new Dictionary<string, Sprite>();
	/// <summary>
	/// Start value lets the first Rare item report at once; after that Rare reports are spaced at
	/// least 60 minutes apart.
	/// </summary>
	private DateTime timeLastReportedRareItem = DateTime.MinValue;
	/// <summary>
	/// At most one chest per rarity. GetBattleChestData creates it on the first row with a positive
	/// chance and a known prefab.
	/// </summary>
	private Dictionary<ItemsManager.Rarity, BattleChestData> battleChests = new Dictionary<ItemsManager.Rarity, BattleChestData>();

	[Serializable]
	public enum CurrencyType
	{
		Invalid,
		Gold,
		Gems,
		Relics,
		Stars,
		Keys
	}

	/// <summary>
	/// Order matters: the int values index rarityColors, rarityColorMaps and the rarity tables, are
	/// written into NameComponents, and are walked from last to first by RollBattleChest.
	/// </summary>
	[Serializable]
	public enum Rarity
	{
		Common,		// * white *
		Uncommon,	// * green *
		Rare,		// * blue *
		Epic,		// * purple *
		Legendary,	// * orange *
		Legacy,		// * gold *
		Invalid
	}
	
	/// <summary>
	/// ItemTypeFromItemString maps the string "Token" to Fragment; the other names map one to one.
	/// </summary>
	[Serializable]
	public enum ItemType
	{
		Invalid,
		Equipment,
		Fragment,
		Consumable,
		Currency
	}
	
	[Serializable]
	public enum EquipmentType
	{
		Invalid,
		Armor,
		Weapon,
		Trinket
	}
	
	[Serializable]
	public enum AttributesType
	{
		Invalid,
		Prefix,
		Suffix
	}
	
	[Serializable]
	public enum PotionSize
	{
		Invalid,
		Small,
		Medium,
		Large
	}
	
	[Serializable]
	public enum PotionType
	{
		Invalid,
		Damage,
		XP,
		Heal,
		Carrot
	}
	
	/// <summary>
	/// Matches case-insensitively by lowercasing first, so "Prefix" and "PREFIX" both give Prefix;
	/// any other text gives Invalid.
	/// </summary>
	public static AttributesType AttributesTypeFromString(string type)
	{
		type = type.ToLower();
		if(type == "prefix")
			return AttributesType.Prefix;
		else if(type == "suffix")
			return AttributesType.Suffix;
		return AttributesType.Invalid;
	}
	
	/// <summary>
	/// Each loop reads numbered constants (for example C_RarityG1..., C_RarityG2...) until the
	/// first missing key, so the tables grow with the data and need no count. Clearing first lets
	/// ParseData be run again without duplicates.
	/// </summary>
	private void GetConstants()
	{
		rarityMinLevel.Clear();
		rarityChance.Clear();
		rarityMultipliers.Clear();
		rarityAltMinLevel.Clear();
		rarityAltChance.Clear();
		
		// A tier counts only when all five of its keys exist; the loop stops at the first tier
		// missing any of them, which keeps the five parallel lists the same length. Counting
		// starts at 1, but the tier is stored at index 0.
		int checkRarity = 1;
		while(true)
		{
			string rarityId = "C_RarityG" + checkRarity.ToString();
			string rarityMinLevelName = rarityId + "MinLevel";
			string rarityChanceName = rarityId + "Chance";
			string rarityMultiplierName = rarityId + "Multi";
			
			string altRarityId = "C_MerchantGrade" + checkRarity.ToString();
			string altRarityMinLevelName = altRarityId + "MinLevel";
			string altRarityChanceName = altRarityId + "Percent";
			
			if(!DataManager.IntConstants.ContainsKey(rarityMinLevelName))
				break;
			if(!DataManager.IntConstants.ContainsKey(rarityChanceName))
				break;
			if(!DataManager.FloatConstants.ContainsKey(rarityMultiplierName))
				break;
			if(!DataManager.IntConstants.ContainsKey(altRarityMinLevelName))
				break;
			if(!DataManager.IntConstants.ContainsKey(altRarityChanceName))
				break;
			
			rarityMinLevel.Add(DataManager.IntConstants[rarityMinLevelName]);
			rarityChance.Add(DataManager.IntConstants[rarityChanceName]);
			rarityMultipliers.Add(DataManager.FloatConstants[rarityMultiplierName]);
			rarityAltMinLevel.Add(DataManager.IntConstants[altRarityMinLevelName]);
			rarityAltChance.Add(DataManager.IntConstants[altRarityChanceName]);
			
			checkRarity++;
		}
		
		qualityMinLevel.Clear();
		qualitySpread.Clear();
		qualityMultipliers.Clear();
		
		// The quality tier loop also starts at key 1 and stores at index 0, stopping when any of
		// the three keys is missing.
		int checkQuality = 1;
		while(true)
		{
			string qualityId = "C_QualityT" + checkQuality.ToString();
			string qualityMinLevelName = qualityId + "MinLevel";
			string qualitySpreadName = qualityId + "Spread";
			string qualityMultiplierName = qualityId + "Multi";
			if(!DataManager.IntConstants.ContainsKey(qualityMinLevelName))
				break;
			if(!DataManager.IntConstants.ContainsKey(qualitySpreadName))
				break;
			if(!DataManager.FloatConstants.ContainsKey(qualityMultiplierName))
				break;
			
			qualityMinLevel.Add(DataManager.IntConstants[qualityMinLevelName]);
			qualitySpread.Add(DataManager.IntConstants[qualitySpreadName]);
			qualityMultipliers.Add(DataManager.FloatConstants[qualityMultiplierName]);
			
			checkQuality++;
		}
		
		attributeQualityThresholds.Clear();
		// Unlike the rarity and quality loops, this one starts at key 0.
		int checkAttrThreshold = 0;
		while(true)
		{
			string attrThreshName = "C_AttributeRoll" + checkAttrThreshold.ToString();
			if(!DataManager.FloatConstants.ContainsKey(attrThreshName))
				break;
			
			attributeQualityThresholds.Add(DataManager.FloatConstants[attrThreshName]);
			
			checkAttrThreshold++;
		}
		
		eliteFragmentChestChances.Clear();
		int checkChance = 1;
		while(true)
		{
			string chanceName = "C_EliteFragmentChestChance" + checkChance.ToString();
			if(!DataManager.IntConstants.ContainsKey(chanceName))
				break;
			
			// Stored as an int constant and widened to float, so fractional chances cannot be
			// expressed.
			eliteFragmentChestChances.Add((float)DataManager.IntConstants[chanceName]);
			
			checkChance++;
		}
		
		relicDropsMaxCampaign.Clear();
		int checkSegment = 0;
		// get each segment per campaign number for how many relic drops off of campaigns
		while(true)
		{
			string drop_chanceName = "C_RelicDropsMaxCampaign" + checkSegment.ToString();
			if(!DataManager.IntConstants.ContainsKey(drop_chanceName))
				break;
			
			relicDropsMaxCampaign.Add(DataManager.IntConstants[drop_chanceName]);
			checkSegment++;
		}
		
		relicDropsDistribution.Clear();
		checkSegment = 0;
		// get the distribution of relics per campaign for comos with a segment up to that many campaigns
		while(true)
		{
			string drop_distributionName = "C_RelicDropsDistribution" + checkSegment.ToString();
			if(!DataManager.StringConstants.ContainsKey(drop_distributionName))
				break;
			
			relicDropsDistribution.Add(DataManager.StringConstants[drop_distributionName]);
			checkSegment++;
		}
		
		// Indexed by PotionSize minus one in PotionLifetimeHours; index 0 also serves as the
		// fallback.
		potionLifetimeHours.Clear();
		int checkNum = 0;
		while(true)
		{
			string potionLifetimeName = "C_PotionLifetimeHours" + checkNum.ToString();
			if(!DataManager.IntConstants.ContainsKey(potionLifetimeName))
				break;
			
			potionLifetimeHours.Add(DataManager.IntConstants[potionLifetimeName]);
			
			checkNum++;
		}
	}
	
	/// <summary>
	/// Order of steps matters. Constants come first, because item Init and the roll tables rely on
	/// them. Equipment and legacy rows come before names, because AddItemNameWithData attaches
	/// names to ItemData already in dataList. Color maps come last. Each table is skipped when its
	/// parser is not assigned.
	/// </summary>
	public void ParseData()
	{
		GetConstants();
		
		// The equipment table comes from a TSVParser on this same GameObject, not from a
		// serialized field.
		TSVParser tsvParser = this.GetComponent<TSVParser>();
		if(tsvParser != null)
		{
			List<Dictionary<string, string>> itemValues = tsvParser.Parse();
			CreateItemsGenerationData(itemValues, false);
		}
		
		// Legacy rows go through the same builder but are marked Rarity.Legacy and kept out of
		// lootItemIds.
		if(legacyParser != null)
		{
			List<Dictionary<string, string>> itemValues = legacyParser.Parse();
			CreateItemsGenerationData(itemValues, true);
		}
		
		if(namesParser != null)
		{
			List<Dictionary<string, string>> nameValues = namesParser.Parse();
			CreateItemNamesFromData(nameValues);
		}
		
		if(attributesParser != null)
		{
			List<Dictionary<string, string>> attributeValues = attributesParser.Parse();
			CreateAttributesFromData(attributeValues);
		}
		
		if(crusadeLootParser != null)
		{
			List<Dictionary<string, string>> crusadeLootValues = crusadeLootParser.Parse();
			// small crusade chest
			CreateCrusadeLootFromData(crusadeLootValues, Crusade.ChestType.Small);
		}
		
		if(crusadeBigLootParser != null)
		{
			List<Dictionary<string, string>> bigCrusadeLootValues = crusadeBigLootParser.Parse();
			// large crusade chest
			CreateCrusadeLootFromData(bigCrusadeLootValues, Crusade.ChestType.Large);
		}
		
		if(chestsLootParser != null)
		{
			List<Dictionary<string, string>> chestsLootValues = chestsLootParser.Parse();
			CreateChestsLootFromData(chestsLootValues);
		}
		
		if(chestLevelsParser != null)
		{
			List<Dictionary<string, string>> chestLevelValues = chestLevelsParser.Parse();
			CreateChestsLevelsFromData(chestLevelValues);
		}
		
		if(chestsBattleParser != null)
		{
			List<Dictionary<string, string>> battleLootValues = chestsBattleParser.Parse();
			CreateBattleChestsFromData(battleLootValues);
		}
		
		if(consumablesParser != null)
		{
			List<Dictionary<string, string>> consumableValues = consumablesParser.Parse();
			CreateConsumablesFromData(consumableValues);
		}
		
		// InitColorMaps appends to rarityColorMaps, so it depends on rarityGlowColors being set in
		// the inspector.
		InitColorMaps();
	}
	
	private void InitColorMaps()
	{
		if(colorsParser != null)
		{
			List<Dictionary<string, string>> colorValues = colorsParser.Parse();
			CreateColorMapsFromData(colorValues);
		}
		
		foreach(Color color in rarityGlowColors)
		{
			HSBColor hsb = HSBColor.FromColor(color);
			// -999 is the "unset" sentinel of the color map format (see AddColorMapWithData), so
			// only hue and saturation of the glow color are carried over.
			hsb.b = -999f;
			
			ColorMap colorMap = new ColorMap();
			colorMap.SetDefault();
			colorMap.alpha = hsb;
			
			rarityColorMaps.Add(colorMap);
		}
	}
	
	// Names
	
	private void CreateItemNamesFromData(List<Dictionary<string, string>> data)
	{
		// Every non-empty column except "Version" is a name type; row i supplies the i-th quality
		// name for that type.
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			foreach( string nameType in variableData.Keys )
			{
				if(nameType.Length <= 0)
					continue;
				
				if(nameType == "Version")
					continue;
				
				AddItemNameWithData(variableData, i, nameType);
			}
		}
	}
	
	void AddItemNameWithData(Dictionary<string, string> data, int index, string type)
	{
		List<string> names = null;
		
		// The list is created on the first row and stored under the key only once a non-empty name
		// is found. A type whose every cell is empty never appears in qualityNames.
		if(!qualityNames.ContainsKey(type))
		{
			names = new List<string>();
		}
		else
		{
			names = qualityNames[type];
		}
		
		// Empty cells are skipped, so a blank cell shifts the later names of that column down one
		// quality index.
		string name = Localisation.LocString(TSVParser.SafelyGetDataString(data, type));
		if(name != null && name.Length > 0)
		{
			names.Add(name);
			qualityNames[type] = names;
			
			// Matching is by substring of the item id, so every item whose id contains the column
			// name shares this same list instance. Each later row grows it for all of them.
			List<ItemData> items = ItemDataFromItemType(type);
			foreach(ItemData item in items)
			{
				item.SetQualityNames(names);
			}
		}
	}
	
	private void CreateAttributesFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateAttributesData(variableData);
		}
	}
	
	/// <summary>
	/// Builds one ItemAttributesData per row on a pooled object and files it as a prefix or a
	/// suffix. Rows that are neither go back to the pool.
	/// </summary>
	private void CreateAttributesData(Dictionary<string, string> data)
	{
		string description = TSVParser.SafelyGetDataString(data, "Description");
		// Any row whose description contains "Add" is skipped entirely.
		if(description.Contains("Add"))
			return;
		
		GameObject attributesObject = Pooler.NewGameObject();
		ItemAttributesData attributesData = attributesObject.GetComponent<ItemAttributesData>();
		if(attributesData == null)
			attributesData = attributesObject.AddComponent<ItemAttributesData>();
		attributesData.enabled = true;
		attributesData.name = "AttributesData";
		
		attributesData.description = description;
		attributesData.name = attributesData.description;
		attributesData.typeString = TSVParser.SafelyGetDataString(data, "Type");
		
		// MinRarity is compared with a rarity int in RollAttribute, so 0 makes the attribute
		// eligible for every rarity.
		string minRarity = TSVParser.SafelyGetDataString(data, "MinRarity", "0");
		attributesData.minRarity = int.Parse(minRarity);
		
		string defaultVal = "0.0";
		string baseVal = TSVParser.SafelyGetDataString(data, "Base", defaultVal);
		string scalingVal = TSVParser.SafelyGetDataString(data, "Scaling", defaultVal);
		attributesData.baseValue = float.Parse(baseVal, CultureInfo.InvariantCulture);
		attributesData.scalingValue = float.Parse(scalingVal, CultureInfo.InvariantCulture);

		// Localized names are read from Tier1, Tier2 and onward, and reading stops at the first
		// missing column, so a gap ends the list.
		int teir = 1;
		while(true)
		{
			string key = "Tier" + teir.ToString();
			if(!data.ContainsKey(key))
				break;
			string dataName = TSVParser.SafelyGetDataString(data, key);
			string name = Localisation.LocString(dataName);
			attributesData.names.Add(name);

			teir++;
		}
		
		attributesData.type = AttributesTypeFromString(attributesData.typeString);
		if(attributesData.type == AttributesType.Prefix)
		{
			attributePrefixes.Add(attributesData);
		}
		else if(attributesData.type == AttributesType.Suffix)
		{
			attributeSuffixes.Add(attributesData);
		}
		else
		{
			// Type text other than prefix/suffix returns the pooled object at once, so no invalid
			// entry stays in either list.
			Pooler.Destroy(attributesObject.gameObject);
			attributesObject = null;
			return;
		}
		attributesObject.transform.SetParent(dataAttributesContainer.transform);
	}
	
	private void CreateItemsGenerationData(List<Dictionary<string, string>> data, bool legacy)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateItemGenerationData(variableData, legacy);
		}
	}
	
	private void CreateConsumablesFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateConsumableData(variableData);
		}
	}
	
	// Crusade Loot
	private void CreateCrusadeLootFromData(List<Dictionary<string, string>> data, Crusade.ChestType chestType)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateCrusadeLootItemFromData(variableData, chestType);
		}
	}
	
	// Chests Loot
	private void CreateChestsLootFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateChestsLootItemFromData(variableData);
		}
	}
	
	// Chests Level Loot
	private void CreateChestsLevelsFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateChestLevelItemFromData(variableData);
		}
	}
	
	// Battle Loot
	private void CreateBattleChestsFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			CreateBattleChestFromData(variableData);
		}
	}
	

	/// <summary>
	/// Every ItemData is taken from the pool, reset with Clear and parented under
	/// dataItemsContainer. Callers may re-parent it afterwards, as the fragment, currency and
	/// consumable paths do.
	/// </summary>
	private ItemData NewItemData()
	{
		GameObject dataObject = Pooler.NewGameObject();
		ItemData itemData = dataObject.GetComponent<ItemData>();
		if (itemData == null)
			itemData = dataObject.AddComponent<ItemData> ();
		itemData.enabled = true;
		itemData.Clear();

		itemData.gameObject.transform.SetParent (dataItemsContainer.transform);

		return itemData;
	}

	/// <summary>
	/// Numeric columns default to "0.0" and are parsed with the invariant culture, so decimal
	/// points read the same on every locale. A non-numeric cell throws FormatException.
	/// </summary>
	private void CreateItemGenerationData(Dictionary<string, string> data, bool legacy)
	{
		ItemData itemData = NewItemData();

		itemData.itemId = TSVParser.SafelyGetDataString(data, "Item ID");
		itemData.name = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Item Name"));
		itemData.slot = TSVParser.SafelyGetDataString(data, "Slot");
		itemData.armorType = TSVParser.SafelyGetDataString(data, "Armor Type");
		itemData.armorName = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Armor Name", string.Empty));
		itemData.extraRandAttributeString = TSVParser.SafelyGetDataString(data, "Extra Rand Attribute");
		
		string defaultValue = "0.0";
		itemData.armor = float.Parse(TSVParser.SafelyGetDataString(data, "Armor", defaultValue), CultureInfo.InvariantCulture);
		itemData.armorScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Armor Scaling", defaultValue), CultureInfo.InvariantCulture);
		itemData.resist = float.Parse(TSVParser.SafelyGetDataString(data, "Resist", defaultValue), CultureInfo.InvariantCulture);
		itemData.resistScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Resist Scaling", defaultValue), CultureInfo.InvariantCulture);
		itemData.damage = float.Parse(TSVParser.SafelyGetDataString(data, "Damage", defaultValue), CultureInfo.InvariantCulture);
		itemData.damageScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Damage Scaling", defaultValue), CultureInfo.InvariantCulture);
		itemData.speed = float.Parse(TSVParser.SafelyGetDataString(data, "Speed", defaultValue), CultureInfo.InvariantCulture);
		itemData.speedScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Speed Scaling", defaultValue), CultureInfo.InvariantCulture);
		itemData.blockChancePercent = float.Parse(TSVParser.SafelyGetDataString(data, "Block Chance %", defaultValue), CultureInfo.InvariantCulture);
		itemData.blockChanceScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Block Chance Scaling", defaultValue), CultureInfo.InvariantCulture);
		itemData.blockValue = float.Parse(TSVParser.SafelyGetDataString(data, "Block Value", defaultValue), CultureInfo.InvariantCulture);
		itemData.blockValueScaling = float.Parse(TSVParser.SafelyGetDataString(data, "Block Value Scaling", defaultValue), CultureInfo.InvariantCulture);

		// Legacy rows have a fixed rarity. Non-legacy rows keep the rarity that
		// ItemData.Clear/Init leaves, which RollItemData and GenerateCompleteItem treat as "roll
		// it".
		if(legacy)
		{
			itemData.rarity = Rarity.Legacy;
		}
		else
		{
			// track which items should be in the loot
			if(!lootItemIds.Contains(itemData.itemId))
				lootItemIds.Add(itemData.itemId);
		}

		// Affix columns Affix1, Affix2 and so on are read until the first empty or missing one;
		// any affixes make RollAttributes use these fixed attributes instead of rolling.
		int affixNumber = 1;
		while(true)
		{
			string key = "Affix" + affixNumber;
			string affix = TSVParser.SafelyGetDataString(data, key);

			if(affix == null || affix.Length <= 0)
				break;

			itemData.affixes.Add(affix);
			affixNumber++;
		}

		if(legacy)
		{
			itemData.rarity = Rarity.Legacy;
		}

		// Init runs after all fields are filled, so it can derive values from them.
		itemData.Init(this, ItemsManager.ItemType.Equipment);

		dataList.Add(itemData);
	}
	
	/// <summary>
	/// Consumables share dataList with equipment and are found by the same GetItemDataFromId
	/// lookup.
	/// </summary>
	private void CreateConsumableData(Dictionary<string, string> data)
	{
		ItemData itemData = NewItemData();

		itemData.itemId = TSVParser.SafelyGetDataString(data, "Id");
		string nameString = TSVParser.SafelyGetDataString(data, "Name");
		itemData.name = Localisation.LocString(nameString);
		itemData.description = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Description"));
		itemData.potionType = PotionTypeFromString(TSVParser.SafelyGetDataString(data, "Type"));
		// Size comes from the untranslated name text: a name containing "small", "medium" or
		// "large" in any case sets the size, and anything else gives Invalid.
		itemData.potionSize = PotionSizeFromString(nameString);
		string defaultIntValue = "0";
		string durationString = TSVParser.SafelyGetDataString(data, "Duration", defaultIntValue);
		itemData.duration = int.Parse(durationString);
		itemData.quantity = 0;
		// "%D" in the localized description is replaced by the duration; for example "Lasts %D
		// turns" with Duration 3 becomes "Lasts 3 turns".
		itemData.description = itemData.description.Replace("%D", itemData.duration.ToString());

		itemData.Init(this, ItemType.Consumable);
		// These data objects are parented under the consumables parser rather than
		// dataItemsContainer.
		itemData.gameObject.transform.SetParent(consumablesParser.transform);

		dataList.Add(itemData);
	}
	
	/// <summary>
	/// Case-insensitive Enum.Parse, so "heal" gives Heal; null or empty gives Invalid, and an
	/// unknown name throws ArgumentException.
	/// </summary>
	public PotionType PotionTypeFromString(string typeString)
	{
		if(string.IsNullOrEmpty(typeString))
			return ItemsManager.PotionType.Invalid;

		return (PotionType)Enum.Parse(typeof(PotionType), typeString, true);
	}
	
	private PotionSize PotionSizeFromString(string sizeString)
	{
		string sizeStringUpper = sizeString.ToUpper();
		if(sizeStringUpper.Contains("SMALL"))
			return PotionSize.Small;
		else if(sizeStringUpper.Contains("MEDIUM"))
			return PotionSize.Medium;
		else if(sizeStringUpper.Contains("LARGE"))
			return PotionSize.Large;
		
		return PotionSize.Invalid;
	}

	/// <summary>
	/// Each crusade row becomes a pooled ChestItem added to the small or large list by chestType.
	/// </summary>
	private void CreateCrusadeLootItemFromData(Dictionary<string, string> data, Crusade.ChestType chestType)
	{
		GameObject lootObject = Pooler.NewGameObject();
		ChestItem loot = lootObject.GetComponent<ChestItem>();
		if (loot == null)
			loot = lootObject.AddComponent<ChestItem> ();
		loot.enabled = true;

		// ItemType parsing is case-sensitive and throws on unknown text; a Currency row's ItemID
		// must also be a CurrencyType name.
		loot.itemType = (ItemType)Enum.Parse(typeof(ItemType), TSVParser.SafelyGetDataString(data, "ItemType"));
		loot.name = loot.itemType.ToString();
		loot.itemId = TSVParser.SafelyGetDataString(data, "ItemID", string.Empty);
		// Rows granting keys are dropped when the game uses ads instead of keys, and their pooled
		// object is returned.
		if(loot.itemId.ToLower() == "keys" && !DataManager.Instance.UseKeysNotAds())
		{
			Pooler.Destroy(lootObject.gameObject);
			return;
		}

		if(loot.itemType == ItemType.Currency)
		{
			loot.currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), loot.itemId);
		}
		
		// Three quantity formats are accepted: "Rand3:7" gives min 3 and max 7, "Rand5" gives 5
		// and 5, and "4" gives 4 and 4. An empty cell leaves the quantities untouched.
		string quantityString = TSVParser.SafelyGetDataString(data, "Quantity", string.Empty);
		if(quantityString != string.Empty)
		{
			string randomQuantityIdentifier = "Rand";
			int randIndex = quantityString.IndexOf(randomQuantityIdentifier);
			bool setSuccess = false;
			if(randIndex > -1)
			{
				quantityString = quantityString.Substring(randIndex + randomQuantityIdentifier.Length);
				string[] quantityStringComponents = quantityString.Split(':');
				if(quantityStringComponents.Length > 0)
				{
					loot.quantityMin = int.Parse(quantityStringComponents[0]);
					if(quantityStringComponents.Length > 1)
					{
						loot.quantityMax = int.Parse(quantityStringComponents[1]);
					}
					else
					{
						loot.quantityMax = loot.quantityMin;
					}
					setSuccess = true;
				}
			}
			// Split always returns at least one element, so the plain parse is reached only when
			// the text has no "Rand" marker.
			if(!setSuccess)
			{
				loot.quantityMin = int.Parse(quantityString);
				loot.quantityMax = loot.quantityMin;
			}
		}

		// The value is stored as parsed; no range is enforced here.
		loot.rollChance = float.Parse(TSVParser.SafelyGetDataString(data, "Chance", "0.0"), CultureInfo.InvariantCulture);
		
		loot.transform.SetParent(crusadeLootParser.transform);

		if(chestType == Crusade.ChestType.Small)
			crusadeLoot.Add(loot);
		else if(chestType == Crusade.ChestType.Large)
			crusadeBigLoot.Add(loot);
	}

	/// <summary>
	/// A fragment id wins over an item data id when the stub has both, and the stub's single
	/// quantity becomes both bounds.
	/// </summary>
	public ChestItem CreateChestLootItem(MelneroItemStub fromStub = null)
	{
		GameObject lootObject = Pooler.NewGameObject();
		ChestItem loot = lootObject.GetComponent<ChestItem>();
		if (loot == null)
			loot = lootObject.AddComponent<ChestItem> ();
		loot.enabled = true;

		if(fromStub != null)
		{
			loot.itemType = fromStub.itemType;
			loot.currencyType = fromStub.currencyType;
			if(!string.IsNullOrEmpty(fromStub.fragmentId))
			{
				loot.itemId = fromStub.fragmentId;
			}
			else if(!string.IsNullOrEmpty(fromStub.itemDataId))
			{
				loot.itemId = fromStub.itemDataId;
			}
			loot.quantityMin = fromStub.quantity;
			loot.quantityMax = fromStub.quantity;
		}

		return loot;
	}

	/// <summary>
	/// The same text serves as the object name and the item id, so a gold row's ItemID is both its
	/// label and its key.
	/// </summary>
	private void CreateChestsLootItemFromData(Dictionary<string, string> data)
	{
		ChestItem loot = CreateChestLootItem();

		loot.itemType = (ItemType)Enum.Parse(typeof(ItemType), TSVParser.SafelyGetDataString(data, "ItemType"));
		// id used for gold is name
		loot.name = loot.itemId = TSVParser.SafelyGetDataString(data, "ItemID");
		if(loot.itemId.ToLower() == "keys" && !DataManager.Instance.UseKeysNotAds())
		{
			Pooler.Destroy(loot.gameObject);
			return;
		}

		// Only quantityMin is read from this table.
		loot.quantityMin = int.Parse(TSVParser.SafelyGetDataString(data, "Quantity"));
		loot.rollChance = float.Parse(TSVParser.SafelyGetDataString(data, "Chance"), CultureInfo.InvariantCulture);
		
		loot.transform.SetParent(chestsLootParser.transform);

		chestsLoot.Add(loot);
	}

	private void CreateChestLevelItemFromData(Dictionary<string, string> data)
	{
		GameObject levelObject = Pooler.NewGameObject();
		ChestLevel chestLevel = levelObject.GetComponent<ChestLevel>();
		if (chestLevel == null)
			chestLevel = levelObject.AddComponent<ChestLevel> ();
		chestLevel.enabled = true;

		chestLevel.level = int.Parse(TSVParser.SafelyGetDataString(data, "Level"));
		// Fractional kill counts round up, so "12.2" becomes 13.
		chestLevel.enemiesKilled = (int)Math.Ceiling(double.Parse(TSVParser.SafelyGetDataString(data, "Enemies Killed"), CultureInfo.InvariantCulture));
		chestLevel.name = "Level " + chestLevel.level.ToString();
		
		chestLevel.transform.SetParent(chestLevelsParser.transform);
		
		chestLevels.Add(chestLevel);
	}
	
	/// <summary>
	/// Rows are grouped by Rarity into one BattleChestData each. Only the first usable row of a
	/// rarity sets that chest's chance and prefab; later rows for the same rarity just add loot.
	/// </summary>
	private void CreateBattleChestFromData(Dictionary<string, string> data)
	{
		string rarityName = TSVParser.SafelyGetDataString(data, "Rarity");
		Rarity rarity = (Rarity)Enum.Parse(typeof(Rarity), rarityName);
		float chance = float.Parse(TSVParser.SafelyGetDataString(data, "Chance"), CultureInfo.InvariantCulture);
		string prefabName = TSVParser.SafelyGetDataString(data, "Prefab");
		GameObject prefab = ChestPrefabFromName(prefabName);
		
		if(prefab == null)
			return;

		// A null result means the rarity has no chest yet and this row's chance is zero or less,
		// so the row is dropped.
		BattleChestData chestLootData = GetBattleChestData(rarity, chance, prefab);
		if(chestLootData == null)
			return;

		BattleChestItem loot = new BattleChestItem();

		loot.itemType = (ItemType)Enum.Parse(typeof(ItemType), TSVParser.SafelyGetDataString(data, "ItemType"));
		loot.itemId = TSVParser.SafelyGetDataString(data, "ItemID");
		if(loot.itemId.ToLower() == "keys" && !DataManager.Instance.UseKeysNotAds())
		{
			return;
		}
		if(loot.itemType == ItemType.Currency)
		{
			loot.currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), loot.itemId);
		}

		// Quantities stay as raw strings here, unlike the crusade and chest tables.
		loot.quantityMin = TSVParser.SafelyGetDataString(data, "MinQuantity");
		loot.quantityMax = TSVParser.SafelyGetDataString(data, "MaxQuantity");
		loot.rollChance = float.Parse(TSVParser.SafelyGetDataString(data, "ItemChance"), CultureInfo.InvariantCulture);

		chestLootData.loot.Add(loot);
	}
	
	/// <summary>
	/// Matches by exact GameObject name among the inspector-assigned prefabs; no match drops the
	/// battle chest row.
	/// </summary>
	private GameObject ChestPrefabFromName(string prefabName)
	{
		foreach(GameObject prefab in chestPrefabs)
		{
			if(prefab.name == prefabName)
				return prefab;
		}
		
		return null;
	}
	
	private void CreateColorMapsFromData(List<Dictionary<string, string>> data)
	{
		for( int i = 0; i < data.Count; ++i )
		{
			Dictionary<string, string> variableData = data[i];
			AddColorMapWithData(variableData);
		}
	}
	
	private void AddColorMapWithData(Dictionary<string, string> data)
	{
		ColorMap colorMap = new ColorMap();
		// -999 marks a channel as unset. It passes through unscaled, so later code can tell it
		// apart from real values in the 0..1 range.
		float defaultHSBValue = -999f;
		float hueRange = 360f;
		float satbrightRange = 200f;

		colorMap.red.h = GetFloatFromDataInRange(data, "Red Hue", defaultHSBValue, hueRange);
		colorMap.green.h = GetFloatFromDataInRange(data, "Green Hue", defaultHSBValue, hueRange);
		colorMap.blue.h = GetFloatFromDataInRange(data, "Blue Hue", defaultHSBValue, hueRange);
		colorMap.alpha.h = GetFloatFromDataInRange(data, "Alpha Hue", defaultHSBValue, hueRange);
		
		colorMap.red.s = GetFloatFromDataInRange(data, "Red Saturation", defaultHSBValue, satbrightRange);
		colorMap.green.s = GetFloatFromDataInRange(data, "Green Saturation", defaultHSBValue, satbrightRange);
		colorMap.blue.s = GetFloatFromDataInRange(data, "Blue Saturation", defaultHSBValue, satbrightRange);
		colorMap.alpha.s = GetFloatFromDataInRange(data, "Alpha Saturation", defaultHSBValue, satbrightRange);
		
		colorMap.red.b = GetFloatFromDataInRange(data, "Red Brightness", defaultHSBValue, satbrightRange);
		colorMap.green.b = GetFloatFromDataInRange(data, "Green Brightness", defaultHSBValue, satbrightRange);
		colorMap.blue.b = GetFloatFromDataInRange(data, "Blue Brightness", defaultHSBValue, satbrightRange);
		colorMap.alpha.b = GetFloatFromDataInRange(data, "Alpha Brightness", defaultHSBValue, satbrightRange);
		
		colorMaps.Add(colorMap);
	}
	
	/// <summary>
	/// Scales a cell into a fraction of its range: hue 180 of 360 gives 0.5, and saturation 100 of
	/// 200 gives 0.5. A missing cell or the sentinel returns defaultValue unchanged.
	/// </summary>
	private float GetFloatFromDataInRange(Dictionary<string, string> data, string key, float defaultValue, float range)
	{
		string stringValue = defaultValue.ToString();
		float fVal = float.Parse(TSVParser.SafelyGetDataString(data, key, stringValue), CultureInfo.InvariantCulture);

		if(fVal == -999f)
			fVal = defaultValue;
		else
			fVal /= range;

		return fVal;
	}
	
	/// <summary>
	/// Substring match on the shaved item id, so one name type can cover several items.
	/// </summary>
	private List<ItemData> ItemDataFromItemType(string type)
	{
		List<ItemData> items = new List<ItemData>();
		
		foreach(ItemData itemData in dataList)
		{
			if(itemData.itemId.Shave().Contains(type))
			{
				items.Add(itemData);
			}
		}
		
		return items;
	}
	
	/// <summary>
	/// Linear search returning the first ItemData with that exact id, or null. ItemDataFromId below
	/// does the same.
	/// </summary>
	public ItemData GetItemDataFromId(string dataId)
	{
		foreach(ItemData itemData in dataList)
		{
			if(itemData.itemId == dataId)
			{
				return itemData;
			}
		}

		return null;
	}
	
	/// <summary>
	/// Retries until the GUID is unused by any item in usedItems or unusedItems.
	/// </summary>
	private string NewGuid()
	{
		while(true)
		{
			string guid = System.Guid.NewGuid().ToString();
			Item item = GetItemFromId(guid);
			if(item == null)
				return guid;
		}
	}
	
	/// <summary>
	/// Fills free inventory evenly across all item data at the cheat item level, using the highest
	/// quality tier. Legacy data is generated once, because setting x ends its inner loop.
	/// </summary>
	private void GenerateTestItems()
	{
		// Integer division; for example 50 free slots and 20 data entries gives 2 each, and fewer
		// free slots than entries still gives 1.
		int numForEachData = InventorySpaceFree() / dataList.Count;
		if(numForEachData < 1)
			numForEachData = 1;
		
		int qualityNum = qualityMinLevel.Count - 1;
		foreach(ItemData itemData in dataList)
		{
			for(int x = 0; x < numForEachData; x++)
			{
				Item item = GenerateChestItem(playerData.cheatItemLevel, false, false, itemData, true);
				if(! item.data.IsLegacy() )
				{
					item.quality = qualityNum;
				}
				else
				{
					x = numForEachData; // break out of loop
				}
				AddUnusedItem(item);
			}
		}
		dataManager.Save();
	}
	
	/// <summary>
	/// Returns null when no hero shares the enemy's id, so callers must handle a missing fragment.
	/// </summary>
	public Item FragmentFromData(EnemyData enemy, int quantity)
	{
		HeroData hero = heroesManager.HeroFromId(enemy.id);
		if(hero == null)
		{
			return null;
		}
		
		return FragmentFromData(hero, quantity);
	}

	public Item FragmentFromData(HeroData hero, int quantity)
	{
		return FragmentFromId(hero.id, quantity);
	}

	/// <summary>
	/// Each call makes a fresh ItemData, which is parented under the new item so the two are pooled
	/// together.
	/// </summary>
	public Item FragmentFromId(string id, IdleNumber quantity)
	{
		ItemData itemData = FragmentDataWithId(id, quantity);
		Item fragment = CreateBlankItem();
		fragment.data = itemData;
		fragment.Init(this);
		itemData.transform.SetParent(fragment.transform);
		fragment.transform.SetParent(listContainer.transform);
		return fragment;
	}

	private ItemData FragmentDataWithId(string id, IdleNumber quantity)
	{
		ItemData itemData = NewItemData();
		itemData.SetFragment(id, quantity);
		itemData.Init(this, ItemType.Fragment);
		itemData.name = id + " data";
		return itemData;
	}

	/// <summary>
	/// Currency items carry their amount in ItemData.quantity and are always Common.
	/// </summary>
	public Item CurrencyItem(CurrencyType type, IdleNumber quantity)
	{
		ItemData itemData = NewItemData();
		itemData.Init(this, ItemType.Currency);
		itemData.SetCurrency(type, quantity);

		Item currencyItem = CreateBlankItem();
		currencyItem.data = itemData;
		itemData.transform.SetParent(currencyItem.transform);
		currencyItem.name = Localisation.LocString(type.ToString());
		if(type == CurrencyType.Relics)
			currencyItem.rarity = ItemsManager.Rarity.Common;
		else
			currencyItem.rarity = ItemsManager.Rarity.Common;
		currencyItem.SetItemsManager(this);
		currencyItem.transform.SetParent(listContainer.transform);

		return currencyItem;
	}
	
	/// <summary>
	/// Level is drawn with maxLevel + 1 as the upper bound, so that maxLevel itself can come up.
	/// </summary>
	public Item GenerateRandomItem(ItemsManager.ItemType itemType, int minLevel, int maxLevel, bool useAlternateTables)
	{
		int itemLevel = RandomHelper.Range(minLevel, maxLevel + 1);
		ItemData data = RollItemData(itemType);
		return GenerateChestItem(itemLevel, false, false, data, useAlternateTables);
	}

	public Item GenerateChestItem(int value, bool stubOnly, bool recordNew, ItemData data)
	{
		return GenerateChestItem(value, stubOnly, recordNew, data, false);
	}
	
	/// <summary>
	/// value is the item level; for consumables it doubles as the stack count, which AddUnusedItem
	/// reads as the quantity. Null data rolls a random equipment entry with no fixed rarity.
	/// </summary>
	public Item GenerateChestItem(int value, bool stubOnly, bool recordNew, ItemData data, bool useAlternateTables)
	{
		Item item = CreateBlankItem();

		item.data = data;
		
		if(item.data == null)
			item.data = RollItemData();

		item.baseLevel = item.level = value; // no plus levels from drops

		// Stubs skip all rolling and stay Common; the complete path builds a second item and
		// returns the blank one to the pool.
		if(stubOnly)
		{
			item.stub = true;
			item.rarity = Rarity.Common;
		}
		else
		{
			Item newItem = GenerateCompleteItem(item, recordNew, useAlternateTables);
			Pooler.Destroy(item.gameObject);
			item = null;

			item = newItem;
		}
		
		item.Init(this);
		
		dirtyItems = true;
		
		return item;
	}
	
	/// <summary>
	/// Currency and fragments are rebuilt from the stub's quantity; everything else needs ItemData
	/// known by itemDataId, or null is returned.
	/// </summary>
	public Item GenerateItemWithStub(MelneroItemStub stub)
	{
		if(stub == null)
			return null;

		if(stub.itemType == ItemsManager.ItemType.Invalid)
			return null;

		if(stub.itemType == ItemsManager.ItemType.Currency)
			return CurrencyItem(stub.currencyType, stub.quantity);

		if(stub.itemType == ItemsManager.ItemType.Fragment)
			return FragmentFromId(stub.fragmentId, stub.quantity);

		ItemData itemData = GetItemDataFromId(stub.itemDataId);
		if(itemData == null)
			return null;


		GameObject itemGO = Pooler.NewGameObject();
		Item newItem = itemGO.GetComponent<Item>();
		if(newItem == null)
			newItem = itemGO.AddComponent<Item>();
		newItem.enabled = true;
		newItem.SetItemsManager(this);

		// FromStub restores the saved rarity, quality and attributes, so nothing is re-rolled when
		// loading.
		newItem.FromStub(stub, itemData);
		
		newItem.Init(this);
		
		return newItem;
	}
	
	/// <summary>
	/// Copies data, rarity and level from the stub item onto a new pooled item. For equipment it
	/// then resolves rarity, plus level, quality and attributes; other item types keep the stub's
	/// values.
	/// </summary>
	public Item GenerateCompleteItem(Item stub, bool recordNew, bool useAlternateTables )
	{
		Item item = CreateBlankItem();

		item.stub = false;
		item.data = stub.data;
		item.rarity = stub.rarity; // Default, if overriden later
		
		// Legacy is checked twice: here from the data, and again below when the data's rarity is
		// Legacy. Either way the item gets specialLevel and quality 0.
		bool legacy = item.data.IsLegacy();
		if(legacy)
		{
			item.SetLevel(specialLevel);
		}
		else
		{
			item.SetLevel(stub.level);
		}
		
		if(stub.data.itemType == ItemType.Equipment)
		{
			List<int> rarityMinimumLevels = rarityMinLevel;
			List<int> rarityChances = rarityChance;
			if(useAlternateTables)
			{
				rarityMinimumLevels = rarityAltMinLevel;
				rarityChances = rarityAltChance;
			}
			Rarity itemRarity = item.data.rarity;
			// Invalid on the data means "no fixed rarity", so it is rolled against the normal or
			// merchant tables for the base level.
			if(itemRarity == Rarity.Invalid)
			{
				itemRarity = RollRarity(item.baseLevel, rarityMinimumLevels, rarityChances);
				item.rarity = itemRarity;
			}
			else if(itemRarity == Rarity.Legacy)
			{
				item.SetLevel(specialLevel);
				item.rarity = item.data.rarity;
				legacy = true;
			}
			else
			{
				item.rarity = itemRarity;
			}

			// Plus level and quality are rolled from baseLevel, so a plus level never feeds back
			// into the quality roll.
			if(legacy)
			{
				item.quality = 0;
			}
			else
			{
				item.level = RollPlusLevel(item.baseLevel);
				item.quality = RollQuality(item.baseLevel);
			}

			// The rarity int sets the attribute count and eligibility in RollAttributes; a Legacy
			// item therefore passes 5.
			ItemAttributes attributes = RollAttributes(item.data, (int)item.rarity);
			item.AddAttributes(attributes);
			
			if(recordNew)
				eventsManager.IncrementEvents("Items");
		}
		
		item.transform.SetParent(listContainer.transform);
		return item;
	}

	/// <summary>
	/// Rolls one chest reward. Quantity is drawn between the bounds only when they differ, then
	/// rounded down for Gems, Keys, Relics and Stars, and for Gold only when its range field is
	/// zero or less. Returns null for an unknown hero or consumable id.
	/// </summary>
	public Item GenerateChestItem(ItemType itemType, CurrencyType currencyType, string itemId, IdleNumber quantityMin, IdleNumber quantityMax, int chestLevel, bool useAlternateTable)
	{
		Item item = null;
		ItemData itemData = null;

		IdleNumber quantity = quantityMin;
		if(quantityMin != quantityMax)
		{
			quantity = RandomHelper.Range(quantityMin, quantityMax);
			if(itemType == ItemType.Currency)
			{
				if(currencyType == CurrencyType.Gems ||
				   currencyType == CurrencyType.Keys ||
				   currencyType == CurrencyType.Relics ||
				   currencyType == CurrencyType.Stars)
				{
					// whole currency values for these types
					quantity = (IdleNumber)Mathf.Floor((float)quantity);
				}
				else if(currencyType == CurrencyType.Gold && quantity.range <= 0)
				{
					// whole gold values for normal range (gold ranges should prob be whole numbers, anyhow)
					quantity.number = Mathf.Floor((float)quantity.number);
				}
			}
		}

		switch(itemType)
		{
		case ItemsManager.ItemType.Equipment:
		{
			itemData = GetItemDataFromId(itemId);
			// Equipment ignores the rolled quantity; its level comes from the chest level, and
			// recordNew is true so it counts toward the "Items" event.
			int itemLevel = Chests.RollChestItemLevel(chestLevel);
			item = GenerateChestItem(itemLevel, false, true, itemData, useAlternateTable);
			break;
		}
		case ItemsManager.ItemType.Fragment:
		{
			string dataId = itemId;
			HeroData hero = heroesManager.HeroFromId(dataId);
			if(hero != null)
				item = FragmentFromId(dataId, quantity);
			break;
		}
		case ItemsManager.ItemType.Consumable:
		{
			itemData = GetItemDataFromId(itemId);
			// The quantity is passed as the level, which is how consumable stacks carry their
			// count.
			if(itemData != null)
				item = GenerateChestItem((int)quantity, false, false, itemData);
			break;
		}
		case ItemsManager.ItemType.Currency:
		{
			item = CurrencyItem(currencyType, quantity);
			break;
		}
		}

		return item;
	}
	
	/// <summary>
	/// Chance of an upgrade is C_EquipLevelUpChance in percent. For example, baseLevel 40 with
	/// C_EquipLevelUpAmount 10 gives a divisor of 4, so addLevel is drawn by RandomHelper.Range(1,
	/// 4).
	/// </summary>
	private int RollPlusLevel(int baseLevel)
	{
		// check for upgraded item
		int upgradeRoll = RandomHelper.Range(0, 100);
		if(upgradeRoll > DataManager.IntConstants["C_EquipLevelUpChance"])
			return baseLevel;
		
		float divisor = (float)baseLevel / (float)DataManager.IntConstants["C_EquipLevelUpAmount"];
		int addLevel = RandomHelper.Range(1, Mathf.CeilToInt(divisor));
		// Guards the addition so a very high base level saturates at int.MaxValue instead of
		// wrapping negative.
		if(baseLevel <= int.MaxValue - addLevel)
		{
			return baseLevel + addLevel;
		}
		
		return int.MaxValue;
	}
	
	public bool AddUnusedItem(Item item)
	{
		return AddUnusedItem(item, true);
	}
	
	/// <summary>
	/// A consumable's level is added to the quantity of the offline save stub with the same data id
	/// and to its stack in unusedItems, or a new stub is written and the item kept as the stack.
	/// Fragments go to the hero and currency is credited at once; both return true.
	/// </summary>
	public bool AddUnusedItem(Item item, bool sellForGold)
	{
		// For consumables, duplicates are expected and merged by data id, so the duplicate check
		// below applies only to other types.
		if(item.data.itemType == ItemsManager.ItemType.Consumable)
		{
			PlayerSaveData saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
			bool added = false;

			List<MelneroItemStub> stubs = PlayerData.GetUnusedItemStubs(saveData);
			foreach(MelneroItemStub itemStub in stubs)
			{
				if(itemStub.itemDataId == item.data.itemId)
				{
					// item.level is the number of potions being added; the live stack item is
					// updated to the stub's new total, so UI and save agree.
					itemStub.quantity += item.level;
					Item stack = FirstUnusedItemWithDataId(item.data.itemId);
					if(stack != null)
						stack.level = itemStub.quantity;
					added = true;
					break;
				}
			}
			if(!added)
			{
				// For a consumable stub, quantity is taken from the level, since level is where
				// generation stored the count.
				MelneroItemStub stub = Item.StubFromItem(item);
				if (stub.itemType == ItemsManager.ItemType.Consumable)
					stub.quantity = stub.level;
				PlayerData.AddUnusedItemStub(stub, saveData);
				unusedItems.Add(item);
			}
			else
			{
				PlayerData.SetUnusedItemStubs(stubs, saveData);
			}
			
			return true;
		}
		
		// Adding the same item instance twice is refused and returns false.
		if(unusedItems.Contains(item))
		{
			return false;
		}
		
		if(item.data.itemType == ItemsManager.ItemType.Fragment)
		{
			AddFragment(item.data.fragmentId, (int)item.data.quantity.Shave());
			return true;
		}

		if (item.data.itemType == ItemType.Currency)
		{
			ClaimCurrencyItem (item);
			return true;
		}
		
		// The item is added before the capacity check; if it overflows it is sold for gold or
		// discarded and false is returned, so inventory never stays above capacity.
		unusedItems.Add(item);
		
		if(InventorySpaceUsed() > TotalInventorySpace())
		{
			if(sellForGold)
			{
				SellItem(item);
			}
			else
			{
				DestroyItem(item, false);
			}
			return false;
		}
		
		// Only items that were kept are reported.
		ReportItemToNewsManager(item);

		dirtyItems = true;
		
		return true;
	}
	
	/// <summary>
	/// Compares by data id only, so any copy of the same legacy data counts, whether equipped or in
	/// the bag.
	/// </summary>
	public bool HasLegacyItem(Item legacyItem)
	{
		if(legacyItem.rarity != Rarity.Legacy)
		{
			return false;
		}
		
		foreach(Item item in usedItems)
		{
			if(item.data.itemId == legacyItem.data.itemId)
			{
				return true;
			}
		}
		
		foreach(Item unusedItem in unusedItems)
		{
			if(unusedItem.data.itemId == legacyItem.data.itemId)
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void ReportItemToNewsManager(Item itemToReport)
	{
		if(itemToReport.data.itemType != ItemsManager.ItemType.Equipment)
			return;
		
		string newsEntryName = string.Empty;
		
		// Switches on the data's rarity, not the rolled item rarity. Rare reports are throttled to
		// one per hour of UnbiasedTime, and lower rarities are never reported.
		switch(itemToReport.data.rarity)
		{
		case ItemsManager.Rarity.Legacy:
			newsEntryName = "legacy_item";
			break;
		case ItemsManager.Rarity.Legendary:
			newsEntryName = "legendary_item";
			break;
		case ItemsManager.Rarity.Epic:
			newsEntryName = "epic_item";
			break;
		case ItemsManager.Rarity.Rare:
			DateTime timeNow = UnbiasedTime.Instance.Now();
			if(timeNow > timeLastReportedRareItem.AddMinutes(60))
			{
				timeLastReportedRareItem = timeNow;
				newsEntryName = "rare_item";
			}
			else
				return;
			break;
		default:
			return;
		}
		
		string[] nameComponents = NameComponents(itemToReport);
		// News is sent only outside cheat and development modes.
		if(! dataManager.itemsCheat && ! dataManager.development)
		{
			NewsManager.Instance.ReportNewsToServer(newsEntryName, nameComponents);
		}
	}
	
	/// <summary>
	/// Produces six strings: a legacy flag, rarity int, quality int, first prefix and first suffix
	/// descriptions (empty when absent), and the data id. ItemNameFromComponents reads them back in
	/// this order.
	/// </summary>
	public static string[] NameComponents(Item item)
	{
		string[] nameComponents = new string[6];
		nameComponents[0] = item.data.IsLegacy() ? "1" : "0";
		nameComponents[1] = ((int)item.rarity).ToString();
		nameComponents[2] = ((int)item.quality).ToString();
		string firstPrefix = string.Empty;
		if(item.attributes != null && item.attributes.prefixes.Count > 0)
			firstPrefix = item.attributes.prefixes[0].description;
		nameComponents[3] = firstPrefix;
		string firstSuffix = string.Empty;
		if(item.attributes != null && item.attributes.suffixes.Count > 0)
			firstSuffix = item.attributes.suffixes[0].description;
		nameComponents[4] = firstSuffix;
		string itemDataId = item.data.itemId;
		nameComponents[5] = itemDataId;
		return nameComponents;
	}
	
	/// <summary>
	/// For example ["0","3","2","Sharp","Burning","Sword01"] becomes the localized Epic tag, then
	/// "Sharp", the quality-2 name, the data name and "Burning". Legacy names drop prefix and
	/// suffix. Anything but six components, or an unknown id, gives an empty string.
	/// </summary>
	public string ItemNameFromComponents(string[] components)
	{
		string itemName = string.Empty;
		
		if(components.Length != 6)
		{
			return string.Empty;
		}
		
		ItemData data = ItemDataFromId(components[5]);
		if(data == null)
		{
			return string.Empty;
		}
		
		string itemDataName = data.name;
		bool legacy = components[0] == "1";
		Rarity rarity = (Rarity)int.Parse(components[1]);
		int quality = int.Parse(components[2]);
		// The quality must be a valid index into that data's qualityNames.
		string qualityName = data.qualityNames[quality];
		
		itemName = Localisation.LocString( Item.RarityStringTag(rarity) ) + " ";
		if(legacy)
		{
			itemName += qualityName + " " + itemDataName;
			return itemName;
		}
		
		string prefixName = components[3];
		string suffixName = components[4];
		if(prefixName != string.Empty)
			itemName += prefixName + " ";
		itemName += qualityName + " " + itemDataName + " " + suffixName;
		
		return itemName;
	}
	
	private ItemData ItemDataFromId(string id)
	{
		foreach(ItemData itemData in dataList)
		{
			if(itemData.itemId == id)
			{
				return itemData;
			}
		}

		return null;
	}
	
	public void AddFragment(string fragmentId, int quantity)
	{
		heroesManager.AddHeroFragment(fragmentId, quantity);
	}
	
	/// <summary>
	/// Builds a fresh list each call. With includeFragments, a new fragment item is made per hero
	/// holding fragments, ordered by whole multiples of the fragments required.
	/// </summary>
	public List<Item> GetUnusedItems(bool includeFragments)
	{
		List<Item> items = new List<Item>();
		items.AddRange(unusedItems);

		if(includeFragments)
		{
			List<HeroData> heroes = heroesManager.Heroes();
			List<HeroData> fragments = new List<HeroData>();
			foreach(HeroData hero in heroes)
			{
				if(hero.fragmentCount > 0)
				{
					fragments.Add(hero);
				}
			}
			
			// Integer division ranks by completed sets: 7 of 10 gives 0 and 25 of 10 gives 2. The
			// Max(...,1) keeps a zero requirement from dividing by zero.
			fragments.Sort((HeroData fragment1, HeroData fragment2) => (fragment1.fragmentCount / (int)Mathf.Max(fragment1.fragmentsRequired, 1)).CompareTo(fragment2.fragmentCount / (int)Mathf.Max(fragment2.fragmentsRequired, 1)));
			
			foreach(HeroData hero in fragments)
			{
				Item fragment = FragmentFromData(hero, (int)hero.fragmentCount);
				items.Add(fragment);
			}
		}
		
		return items;
	}
	
	public void SavePotions(Item potions)
	{
		// Only the non-offline save is written here; offline counts are written by AddUnusedItem
		// and UsePotion.
		if(playerData.GetDataMode() == PlayerData.DataMode.Offline)
			return;
		
		List<MelneroItemStub> stubs = playerData.GetUnusedItemStubs();
		foreach(MelneroItemStub stub in stubs)
		{
			if(stub.itemId == potions.itemId)
			{
				stub.quantity = potions.level;
				// With the potions cheat an empty stack is kept at 1.
				if(stub.quantity <= 0 && dataManager.potionsCheat)
					stub.quantity = 1;
				break;
			}
		}

		dirtyItems = true;
	}

	/// <summary>
	/// Reads counts from the offline save stubs and skips empty stacks, creating new Item objects
	/// each call.
	/// </summary>
	public List<Item> GetConsumables()
	{
		List<Item> items = new List<Item>();

		PlayerSaveData saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		List<MelneroItemStub> stubs = PlayerData.GetUnusedItemStubs(saveData);
		foreach(MelneroItemStub potionStub in stubs)
		{
			if(potionStub.itemType != ItemsManager.ItemType.Consumable)
				continue;

			if(potionStub.quantity <= 0)
				continue;

			Item potions = GenerateItemWithStub(potionStub);
			if (potions != null)
			{
				items.Add(potions);
			}
		}

		return items;
	}

	public Item FirstUnusedItemWithDataId(string dataId)
	{
		foreach(Item item in unusedItems)
		{
			if(item.data.itemId == dataId)
			{
				return item;
			}
		}
		return null;
	}
	
	public ItemData RollItemData()
	{
		return RollItemData(ItemType.Invalid);
	}

	public ItemData RollItemData(ItemType itemType)
	{
		return RollItemData(itemType, ItemsManager.Rarity.Invalid);
	}

	/// <summary>
	/// Filters dataList by exact rarity, and by type unless it is Invalid. The default rarity
	/// Invalid selects entries without a fixed rarity. At least one entry must match, since an
	/// index is drawn from the filtered list.
	/// </summary>
	public ItemData RollItemData(ItemType itemType, ItemsManager.Rarity rarity)
	{
		List<ItemData> itemList = new List<ItemData>();
		
		if(itemType == ItemsManager.ItemType.Invalid)
		{
			foreach(ItemData data in dataList)
			{
				if(data.rarity == rarity)
					itemList.Add(data);
			}
		}
		else
		{
			foreach(ItemData data in dataList)
			{
				if(data.itemType == itemType && data.rarity == rarity)
					itemList.Add(data);
			}
		}

		int roll = RandomHelper.Range(0, itemList.Count);
		return itemList[ roll ];
	}
	
	// Stats
	
	private Rarity RollRarity(int level, List<int> itemRarityMinLevel, List<int> itemRarityChance )
	{
		// Tries tiers from highest to lowest; a tier is eligible when level reaches its minimum
		// and wins when the percent roll is at most its chance. With minimums [1,5,10], chances
		// [100,30,10] and level 7, tier 2 is skipped and a roll of 20 gives Uncommon. Common is
		// the result when nothing wins.
		Rarity rarity = Rarity.Common;
		for(int i = itemRarityMinLevel.Count - 1; i >= 0; i--)
		{
			int minLevel = itemRarityMinLevel[i];
			if(level < minLevel)
				continue;
			
			int chance = itemRarityChance[i];
			int roll = RollPercent();
			if(roll > chance)
				continue;
			
			rarity = (Rarity)i;
			
			break;
		}
		
		return rarity;
	}

	/// <summary>
	/// Works like RollRarity, but over quality tiers, and the tier index itself is returned as the
	/// quality.
	/// </summary>
	private int RollQuality(int level)
	{
		int quality = 0;
		for(int i = qualityMinLevel.Count - 1; i >= 0; i--)
		{
			int minLevel = qualityMinLevel[i];
			if(level < minLevel)
				continue;
			int spread = qualitySpread[i];
			int chance = DataManager.IntConstants["C_QualityMaxChance"];
			if(level < minLevel)
			{
				chance = DataManager.IntConstants["C_QualityMinChance"];
			}
			else
			{
				// Chance grows by 10 per full spread above the tier minimum, using integer
				// division: level 25, minimum 10 and spread 5 gives 15/5*10 = 30, then capped by
				// C_QualityChanceCap.
				chance = (level - minLevel) / spread * 10;
			}
			int maxChance = DataManager.IntConstants["C_QualityChanceCap"];
			if(chance > maxChance)
				chance = maxChance;
			
			int roll = RollPercent();
			if(roll > chance)
				continue;
			
			quality = i;
			
			break;
		}
		
		return quality;
	}
	
	// Attributes
	
	public ItemAttributes RollAttributes(ItemData itemData, int rarity)
	{
		// Returns a new pooled ItemAttributes, which the caller attaches to an item.
		EquipmentType equipmentType = itemData.equipmentType;
		AttributesType extraRandAttribute = itemData.extraRandAttribute;
		
		GameObject attributesObject = Pooler.NewGameObject();
		ItemAttributes attributes = attributesObject.GetComponent<ItemAttributes>();
		if(attributes == null)
			attributes = attributesObject.AddComponent<ItemAttributes>();
		attributes.enabled = true;
		attributes.name = "Attributes";
		
		// pre-made attributes for the item
		if(itemData.affixes.Count > 0)
		{
			// Fixed affixes replace rolling entirely, and each gets a roll value of 0.
			AddSetAttributesToItem(BeardyString.StringListFromBeardyList(itemData.affixes), attributes);
		}
		else
		{
			// roll attributes
			if(extraRandAttribute != AttributesType.Invalid)
				rarity++;
			
			// The attribute count equals the rarity int, plus one when the data names an extra
			// attribute type; for example a Rare (2) armor with no extra type rolls two
			// attributes.
			int numAttributesToUse = rarity;
			if(numAttributesToUse == 0 && extraRandAttribute == AttributesType.Invalid)
				return attributes;
			
			AttributesType attributeType = AttributesType.Invalid;
			
			// The first type comes from the extra attribute, from armor (prefix) or weapon
			// (suffix), or from a roll otherwise; the loop then alternates, so Rare armor gets a
			// prefix then a suffix.
			if(extraRandAttribute != AttributesType.Invalid)
				attributeType = extraRandAttribute;
			else if(equipmentType == EquipmentType.Armor)
				attributeType = AttributesType.Prefix;
			else if(equipmentType == EquipmentType.Weapon)
				attributeType = AttributesType.Suffix;
			else
			{
				int typeRoll = RandomHelper.Range((int)AttributesType.Prefix, (int)AttributesType.Suffix);
				attributeType = (AttributesType)typeRoll;
			}
			
			// Duplicate rolls keep only the higher value and add no entry, so an item can end up
			// with fewer attributes than numAttributesToUse.
			for(int i = 0; i < numAttributesToUse; i++)
			{
				RollAndAddAttributeToItem(attributeType, rarity, attributes);

				if(attributeType == AttributesType.Prefix)
					attributeType = AttributesType.Suffix;
				else
					attributeType = AttributesType.Prefix;
			}
		}
		
		return attributes;
	}
	
	/// <summary>
	/// Prefixes are searched before suffixes, so a description present in both resolves to the
	/// prefix.
	/// </summary>
	public ItemAttributesData AttributesDataFromDescription(string description)
	{
		foreach(ItemAttributesData attributeSuffix in attributePrefixes)
		{
			if(attributeSuffix.description == description)
				return attributeSuffix;
		}
		foreach(ItemAttributesData attributeSuffix in attributeSuffixes)
		{
			if(attributeSuffix.description == description)
				return attributeSuffix;
		}
		return null;
	}
	
	private void AddSetAttributesToItem(List<string> affixes, ItemAttributes attributes)
	{
		foreach(string affix in affixes)
		{
			ItemAttributesData affixData = AttributesDataFromDescription(affix);
			if(affixData == null)
				continue;
			
			float affixValue = 0f;
			
			attributes.attributes.Add(affixData);
			attributes.rollValues.Add(affixValue);

			if(affixData.type == AttributesType.Prefix)
			{
				attributes.prefixes.Add(affixData);
			}
			else if(affixData.type == AttributesType.Suffix)
			{
				attributes.suffixes.Add(affixData);
			}
		}
	}
	
	/// <summary>
	/// Returns true only when a new attribute is appended; a repeat just raises the stored roll if
	/// the new one is higher, and returns false either way.
	/// </summary>
	private bool RollAndAddAttributeToItem(AttributesType type, int minRarity, ItemAttributes attributes)
	{
		ItemAttributesData attribute = RollAttribute(type, minRarity);
		if(attribute == null)
			return false;

		float rollValue = RollAttributeValue();
		
		// try to find exiting attribute
		int index = attributes.attributes.IndexOf(attribute);
		if( index > -1 )
		{
			// update values
			float currentValue = attributes.rollValues[index];
			if(currentValue >= rollValue)
			{
				return false;
			}
			
			attributes.rollValues[index] = rollValue;
			return false;
		}

		attributes.attributes.Add(attribute);
		attributes.rollValues.Add(rollValue);

		if(type == AttributesType.Prefix)
		{
			attributes.prefixes.Add(attribute);
		}
		else if(type == AttributesType.Suffix)
		{
			attributes.suffixes.Add(attribute);
		}

		return true;
	}
	
	/// <summary>
	/// Picks uniformly among attributes whose minRarity is at or below the given rarity, or returns
	/// null when none qualify.
	/// </summary>
	private ItemAttributesData RollAttribute(AttributesType type, int minRarity)
	{
		if(type == AttributesType.Invalid)
			return null;

		List<ItemAttributesData> attributeList = null;
		if(type == AttributesType.Prefix)
			attributeList = attributePrefixes;
		else
			attributeList = attributeSuffixes;
		
		List<ItemAttributesData> eligibleAttributes = new List<ItemAttributesData>();
		
		foreach(ItemAttributesData attribute in attributeList)
		{
			if(attribute.minRarity > minRarity)
				continue;
			
			eligibleAttributes.Add(attribute);
		}
		
		if(eligibleAttributes.Count <= 0)
			return null;
		
		int roll = RandomHelper.Range(0, eligibleAttributes.Count);
		return eligibleAttributes[roll];
	}
	
	/// <summary>
	/// Draws between the first and last thresholds, so at least one C_AttributeRoll constant must
	/// exist.
	/// </summary>
	public float RollAttributeValue()
	{
		float minimum = attributeQualityThresholds[0];
		float maximum = attributeQualityThresholds[attributeQualityThresholds.Count - 1];
		return RandomHelper.Range(minimum, maximum);
	}
	
	// Utility
	
	public int RollPercent()
	{
		// Draws from RandomHelper.Range(0, 100), the same percent scale compared with chance
		// values in the rarity and quality rolls.
		return RandomHelper.Range(0, 100);
	}
	
	/// <summary>
	/// Matches by slot string and returns the first equipped item in that slot, or null; empty hero
	/// slots are skipped.
	/// </summary>
	public Item EquippedHeroItemInSlotWithItem(HeroData hero, Item comparison)
	{
		List<Item> items = playerData.GetHeroItems(hero.id, this);
		foreach(Item item in items)
		{
			if(item == null)
				continue;
			
			if(item.data.slot == comparison.data.slot)
				return item;
		}
		
		return null;
	}
	
	/// <summary>
	/// The hero's item list is positional, with index i matching inventory.slotTypes[i]. Replacing
	/// an item moves the old one to unusedItems, the new one is moved to usedItems, and the list is
	/// written back with SetHeroItems.
	/// </summary>
	public List<Item> EquipItemOnHero(HeroData hero, Item newItem, Item existing)
	{
		List<Item> items = playerData.GetHeroItems(hero.id, this);
		
		if(existing != null)
		{
			for(int i = 0; i < items.Count; i++)
			{
				Item item = items[i];
				if(item == existing)
				{
					// Validate Pair
					if(Inventory.ShouldUnequipCorrespondingItem(newItem, item))
					{
						// When the pair rule applies, the new item also occupies the paired
						// Weapon/OH slot, so it sits in two positions.
						string correspondingType = null;
						string type = inventory.slotTypes[i];
						if(type == "Weapon")
							correspondingType = "OH";
						else if(type == "OH")
							correspondingType = "Weapon";
						for(int j = 0; j < items.Count; j++)
						{
							if(inventory.slotTypes[j] == correspondingType)
							{
								items[j] = newItem;
								break;
							}
						}
					}

					items[i] = newItem;
					MakeItemUnused(item);
					break;
				}
			}
		}
		else
		{
			// Without a target, the new item fills the first slots it can be equipped in. It
			// claims two slots when its armor type contains "2" and one otherwise, and each
			// displaced item goes to unusedItems.
			for(int i = 0; i < inventory.slotTypes.Count; i++)
			{
				string type = inventory.slotTypes[i];
				string[] slots = hero.characterData.weaponType.Shave().Split(';');
				string[] offhandSlots = hero.characterData.offhandType.Shave().Split(';');
				int numClaims = newItem.data.armorType.Shave().IndexOf("2") > -1 ? 2 : 1;
				
				if( Inventory.ItemCanBeEquippedInSlot(newItem, type, slots, offhandSlots))
				{
					Item oldItem = items[i];
					items[i] = newItem;
					if(oldItem != null)
					{
						MakeItemUnused(oldItem);
					}
					numClaims--;
					if(numClaims < 1)
						break;
				}
			}
		}
		
		// Runs even when no slot accepted the item, so it can leave the bag without being placed.
		MakeItemUsed(newItem);
		playerData.SetHeroItems(hero.id, items);
		return items;
	}
	
	public bool HeroCanEquipItem(HeroData hero, Item item)
	{
		string[] weaponTypes = hero.characterData.weaponType.Shave().Split(';');
		string[] offhandTypes = hero.characterData.offhandType.Shave().Split(';');
		return HeroCanEquipItem(hero, item, weaponTypes, offhandTypes);
	}
	
	/// <summary>
	/// Trinkets always fit, and armor needs the hero's exact armor type. Weapons match when any
	/// weapon or offhand entry equals the item's armor type or its data id.
	/// </summary>
	public bool HeroCanEquipItem(HeroData hero, Item item, string[] weaponTypes, string[] offhandTypes)
	{
		EquipmentType type = item.data.equipmentType;
		
		if(type == EquipmentType.Trinket)
		{
			return true;
		}
		else if(type == EquipmentType.Armor)
		{
			if(item.data.armorType == hero.characterData.armorType)
			{
				return true;
			}
		}
		else if(type == EquipmentType.Weapon)
		{
			foreach(string weaponSlot in weaponTypes)
			{
				if(weaponSlot == item.data.armorType)
				{
					return true;
				}
				if(weaponSlot == item.data.itemId)
				{
					return true;
				}
			}
			
			foreach(string offhandSlot in offhandTypes)
			{
				if(offhandSlot == item.data.armorType)
				{
					return true;
				}
				if(offhandSlot == item.data.itemId)
				{
					return true;
				}
			}
		}
		
		return false;
	}
	
	/// <summary>
	/// The split type arrays are computed once and reused for every unused item.
	/// </summary>
	public List<Item> GetItemsForHero(HeroData hero)
	{
		List<Item> heroItems = new List<Item>();
		string[] weaponTypes = hero.characterData.weaponType.Shave().Split(';');
		string[] offhandTypes = hero.characterData.offhandType.Shave().Split(';');
		foreach(Item item in unusedItems)
		{
			if( HeroCanEquipItem(hero, item, weaponTypes, offhandTypes) )
				heroItems.Add(item);
		}
		return heroItems;
	}
	
	/// <summary>
	/// Out-of-range rarities fall back to index 0, and white is returned only when rarityColors is
	/// empty.
	/// </summary>
	public Color ColorFromRarity(Rarity rarity)
	{
		int rarityIndex = (int)rarity;
		
		if((rarityIndex <= -1) || (rarityIndex >= rarityColors.Count))
			rarityIndex = 0;
		
		if((rarityIndex <= -1) || (rarityIndex >= rarityColors.Count))
			return Color.white;
		
		return rarityColors[rarityIndex];
	}

	public void MakeItemUsed(Item item)
	{
		MoveItem(unusedItems, usedItems, item);
	}
	
	public void MakeItemUnused(Item item)
	{
		MoveItem(usedItems, unusedItems, item);
	}
	
	/// <summary>
	/// The item is added to the destination before being removed from the source; null is ignored.
	/// </summary>
	private void MoveItem(List<Item> source, List<Item> destination, Item item)
	{
		if(item == null)
			return;
		
		destination.Add(item);
		source.Remove(item);
		
		dirtyItems = true;
	}

	/// <summary>
	/// Only drops the list entry; the GameObject is not returned to the pool here.
	/// </summary>
	public void DestroyUnusedItem(Item item)
	{
		unusedItems.Remove(item);
		dirtyItems = true;
	}
	
	/// <summary>
	/// A copy is passed so DestroyItems can remove from unusedItems while iterating.
	/// </summary>
	public void DestroyItems()
	{
		List<Item> itemsList = new List<Item>();
		itemsList.AddRange(unusedItems);
		DestroyItems(itemsList);
	}
	
	/// <summary>
	/// Legacy items are skipped. Every other item is removed from both lists, nulled in place in
	/// the given list, cleared and returned to the pool. The same list is returned so callers see
	/// which positions were emptied.
	/// </summary>
	public List<Item> DestroyItems(List<Item> items)
	{
		if(items == null)
			return items;

		List<Item> removed = new List<Item>();

		foreach(Item item in items)
		{
			if(item == null)
				continue;
			
			// don't destroy legacy items
			if(item.data.IsLegacy())
				continue;
			
			unusedItems.Remove(item);
			usedItems.Remove(item);

			if(! removed.Contains(item))
				removed.Add(item);
		}

		// Pooling happens in a second pass, so the first loop finishes before any object is
		// cleared.
		foreach(Item item in removed)
		{
			int index = items.IndexOf(item);
			items[index] = null;

			item.Clear();
			Pooler.Destroy(item.gameObject);
		}
		removed.Clear();

		return items; 
	}

	private void DestroyItemObjects()
	{
		DestroyItemObjectsList(usedItems);
		DestroyItemObjectsList(unusedItems);
	}

	/// <summary>
	/// Clears and pools every item, then empties the list itself.
	/// </summary>
	public void DestroyItemObjectsList(List<Item> itemsList)
	{
		foreach(Item item in itemsList)
		{
			item.Clear();
			if(item != null && item.gameObject != null)
			{
				Pooler.Destroy(item.gameObject);
			}
		}
		
		itemsList.Clear();
	}
	
	/// <summary>
	/// In attacker and defender modes only the matchmaking lists are searched, with no fallback to
	/// unusedItems. The id "new" generates the item and adds it to the searched list.
	/// </summary>
	public Item GetItemFromStub(MelneroItemStub itemStub)
	{
		Item item = null;

		PlayerData.DataMode mode = playerData.GetDataMode();
		bool restricted = false;
		List<Item> listToSearch = usedItems;
		if(mode == PlayerData.DataMode.Attacker)
		{
			listToSearch = matchmaking.AttackerItems();
			restricted = true;
		}
		else if(mode == PlayerData.DataMode.Defender)
		{
			listToSearch = matchmaking.DefenderItems();
			restricted = true;
		}
		
		if(itemStub.itemId == "new")
		{
			item = NewItemFromStub(itemStub, listToSearch);
		}
		else
		{
			item = GetItemFromStub(itemStub, listToSearch);
			if(item == null && ! restricted)
			{
				item = GetItemFromStub(itemStub, unusedItems);
			}
		}
		
		return item;
	}
	
	/// <summary>
	/// Blank stubs never match; otherwise the first item with the same GUID is returned.
	/// </summary>
	public Item GetItemFromStub(MelneroItemStub itemStub, List<Item> listToCheck)
	{
		if(! itemStub.blank)
		{
			foreach(Item item in listToCheck)
			{
				if(item.itemId == itemStub.itemId)
				{
					return item;
				}
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// The generated item always gets a fresh GUID, and the stub takes it in place of "new", so the
	/// item is found again in the list.
	/// </summary>
	public Item NewItemFromStub(MelneroItemStub itemStub, List<Item> listToAdd)
	{
		Item item = null;

		if(itemStub.blank)
			return item;
		
		item = GenerateItemWithStub(itemStub);
		
		if(item != null)
		{
			itemStub.itemId = item.itemId = NewGuid();
			listToAdd.Add(item);
		}
		
		return item;
	}
	
	/// <summary>
	/// usedItems is searched before unusedItems.
	/// </summary>
	public Item GetItemFromId(string itemId)
	{
		Item item = GetItemFromId(itemId, usedItems);
		if(item == null)
		{
			item = GetItemFromId(itemId, unusedItems);
		}
		return item;
	}
	
	public Item GetItemFromId(string itemId, List<Item> listToCheck)
	{
		foreach(Item item in listToCheck)
		{
			if(item.itemId == itemId)
			{
				return item;
			}
		}
		
		return null;
	}
	
	/// <summary>
	/// Existing item objects are pooled before both lists are replaced from the player's stubs, so
	/// nothing is duplicated. Stubs that cannot be rebuilt are dropped.
	/// </summary>
	public void LoadItems()
	{
		DestroyItemObjects();

		List<MelneroItemStub> unusedItemStubs = playerData.GetUnusedItemStubs();
		List<MelneroItemStub> usedItemStubs = playerData.GetUsedItemStubs();

		unusedItems = LoadItemsFromStubs(unusedItemStubs);
		usedItems = LoadItemsFromStubs(usedItemStubs);
		
		// With the items cheat on, test items are generated when fewer unused items exist than
		// free slots.
		if(dataManager.itemsCheat)
		{
			if(unusedItems == null || unusedItems.Count < InventorySpaceFree())
			{
				GenerateTestItems();
			}
		}
	}

	public List<Item> LoadItemsFromStubs(List<MelneroItemStub> stubs)
	{
		List<Item> outItems = new List<Item>();
		if(stubs != null)
		{
			foreach(MelneroItemStub stub in stubs)
			{
				Item item = GenerateItemWithStub(stub);
				if(item == null)
					continue;

				outItems.Add(item);
			}
		}
		return outItems;
	}

	public void SellItem(Item item)
	{
		DestroyItem(item, true);
	}

	/// <summary>
	/// Only items in unusedItems are affected, and they are removed only when their gold value is
	/// positive; gold is paid only when sellItem is true.
	/// </summary>
	public void DestroyItem(Item item, bool sellItem)
	{
		if(! unusedItems.Contains(item))
			return;
		
		IdleNumber goldValue = item.GoldSellValue();
		if(goldValue > 0)
		{
			if(sellItem)
			{
				playerData.AddGold(goldValue, true);
			}
			unusedItems.Remove(item);
			dirtyItems = true;
		}
	}

	public bool UpgradeItem(Item item)
	{
		// The cost is read before Upgrade, so any change Upgrade makes to the item does not alter
		// the amount charged.
		IdleNumber cost = item.UpgradeCost();
		if (item.Upgrade())
		{
			if (dataManager.skills != null)
			{
				dataManager.skills.eventsManager.IncrementEvents("Equip", item.itemId);
			}
			playerData.RemoveGold(cost);
			dataManager.Save();
			return true;
		}
		return false;
	}

	/** Gets the total inventory space you have on your device **/
	public int TotalInventorySpace()
	{
		return playerData.GetInventorySlots();
	}
	
	/** Gets the total inventory space your are using **/
	public int InventorySpaceUsed()
	{
		int itemCount = 0; 
		foreach (Item item in unusedItems)
		{
			// Only equipment counts toward capacity; consumables, fragments and currency take no
			// slot.
			if (item.data.itemType == ItemType.Equipment)
				itemCount += 1;
		}
				
		return itemCount;
	}
	
	/** Gets the total inventory space free to be used **/
	public int InventorySpaceFree()
	{
		return TotalInventorySpace() - InventorySpaceUsed();
	}
	
	// display string with "inventory space used" / "total inventory space"
	public string InventoryCountDisplay()
	{
		string inventory = InventorySpaceUsed() + "/" + TotalInventorySpace();
		return inventory;
	}
	
	// Determines whether you are able to pick up new items
	public bool InventoryFull()
	{		
		// Full at or above capacity, whereas AddUnusedItem rejects only when strictly above.
		if(InventorySpaceUsed() >= TotalInventorySpace())
			return true;
		else				
			return false;
	}

	/// <summary>
	/// Every new item gets a fresh GUID and starts under listContainer, so GetItemFromId can find
	/// it once it is in a list.
	/// </summary>
	private Item CreateBlankItem()
	{
		GameObject itemObject = Pooler.NewGameObject();
		Item item = itemObject.GetComponent<Item>();
		if (item == null)
			item = itemObject.AddComponent<Item> ();
		item.enabled = true;
		item.Clear();

		item.itemId = NewGuid();
		item.transform.SetParent(listContainer.transform);
		return item;
	}

	/// <summary>
	/// Qualities past the loaded maps get a new default map.
	/// </summary>
	public ColorMap ColorMapForQuality(int quality)
	{
		if(quality >= colorMaps.Count)
		{
			ColorMap colorMap = new ColorMap();
			colorMap.SetDefault();
			return colorMap;
		}
		
		return colorMaps[quality];
	}
	
	/// <summary>
	/// Rarities past the loaded maps, such as Invalid, get a new default map.
	/// </summary>
	public ColorMap ColorMapForRarity(Rarity rarity)
	{
		int rarityIndex = (int)rarity;
		if(rarityIndex >= rarityColorMaps.Count)
		{
			ColorMap colorMap = new ColorMap();
			colorMap.SetDefault();
			return colorMap;
		}
		else
		{
			return rarityColorMaps[rarityIndex];
		}
	}
	
	/// <summary>
	/// Needs at least one non-legacy equipment row loaded.
	/// </summary>
	public string RandomLootItemId()
	{
		int roll = RandomHelper.Range(0, lootItemIds.Count);
		return lootItemIds[roll];
	}
	
	/// <summary>
	/// The icon keyed by potion type, such as "Potion_Heal_Empty", is tried first, then one keyed
	/// by size.
	/// </summary>
	public Sprite EmptyPotionIcon(PotionType type, PotionSize size)
	{
		string key = "Potion_" + type.ToString() + "_Empty";
		Sprite icon = EmptyPotionIcon(key);
		if(icon == null)
		{
			key = "Potion_" + size.ToString() + "_Empty";
			icon = EmptyPotionIcon(key);
		}
		
		return icon;
	}
	
	/// <summary>
	/// The item icon cache is checked before loading through AssetsManager, and a successful load
	/// is stored there.
	/// </summary>
	public Sprite EmptyPotionIcon(string key)
	{
		Sprite icon = GetItemIcon(key);
		if(icon == null)
		{
			icon = AssetsManager.GetSprite(key);
			if(icon != null)
			{
				SetItemIcon(key, icon);
			}
		}
		return icon;
	}

	public Sprite GetItemIcon(Item item)
	{
		// Same key format as SetItemIcon, so icons differ per quality and rarity.
		string key = item.data.itemId + "q" + item.quality + "r" + ((int)item.rarity);
		return GetItemIcon(key);
	}
	
	public Sprite GetItemIcon(string key)
	{
		if(key == null || key == string.Empty)
			return null;
		
		if(! itemIcons.ContainsKey(key))
			return null;
		
		return itemIcons[key];
	}

	public void SetItemIcon(Item item, Sprite sprite)
	{
		string key = item.data.itemId + "q" + item.quality + "r" + ((int)item.rarity);
		SetItemIcon(key, sprite);
	}
	
	public void SetItemIcon(string key, Sprite sprite)
	{
		itemIcons[key] = sprite;
	}
	
	public void ClearIcons()
	{
		itemIcons.Clear();
	}
	
	/// <summary>
	/// The cache key is the fragment id when set, otherwise the data id. A cache hit returns
	/// immediately, and otherwise the sprite at path is loaded and cached under that key.
	/// </summary>
	public Sprite LoadRawIcon(Item item, string path)
	{
		ItemData id = item.data;
		
		string key = id.fragmentId;
		if(key == null || key == string.Empty)
			key = id.itemId;
		
		string itemName = string.Empty;
		if(item != null)
			itemName = item.name;
		string itemDataName = string.Empty;
		if(id != null)
			itemDataName = id.name;
		string rawName = string.Empty;

		Sprite sprite = null;
		
		if(key != null && key != string.Empty)
		{
			sprite = GetItemIcon(key);
			if(sprite != null)
			{
				rawName = sprite.name;
				OurLog.Log("LoadRawIcon got " + name + " itemName " + itemName + " itemDataName " + itemDataName + " path " + path + " key " + key + " rawName " + rawName);
				return sprite;
			}
		}
		
		string actualPath = path;
		sprite = AssetsManager.GetSprite(actualPath);
		if(sprite != null)
		{
			rawName = sprite.name;
			SetItemIcon(key, sprite);
		}
		OurLog.Log("LoadRawIcon loaded " + name + " itemName " + itemName + " itemDataName " + itemDataName + " path " + path + " key " + key + " rawName " + rawName);

		return sprite;
	}
	
	public IdleNumber GoldPerEnemyForLevel(int level)
	{
		return MissionsManager.GoldPerEnemyForMissionLevel(level);
	}

	public void ClaimCurrencyItem(Item item)
	{
		// Gold keeps its full IdleNumber amount; the other currencies are shaved and cast to int.
		if (item.data.currencyType == CurrencyType.Gold)
		{
			playerData.AddGold(item.data.quantity, true);
		}
		else if (item.data.currencyType == CurrencyType.Gems)
		{
			playerData.AddGems((int)item.data.quantity.Shave());
		}
		else if (item.data.currencyType == CurrencyType.Relics)
		{
			playerData.AddInactiveRelics((int)item.data.quantity.Shave());
		}
		else if (item.data.currencyType == CurrencyType.Stars)
		{
			playerData.AddStars((int)item.data.quantity.Shave());
		}
		else if (item.data.currencyType == CurrencyType.Keys)
		{
			playerData.AddKeys((int)item.data.quantity.Shave());
		}
	}

	public int NumRelicDropsForCampaign(MissionsManager.Modes mode, int number)
	{
		// should only drop in campaign
		if(mode != MissionsManager.Modes.Campaign)
			return 0;

		// Picks the first segment whose maximum is at least the campaign number, or -1: with
		// maxima [10, 20, -1], campaign 15 gives segment 1 and campaign 40 gives segment 2.
		int numSegment = -1;
		for (int i = 0; i < relicDropsMaxCampaign.Count; i++)
		{
			int segment = relicDropsMaxCampaign[i];
			if(segment > -1 && number > segment)
				continue;
			numSegment = i;
			break;
		}
		if(numSegment <= -1)
			return 0;

		string distribution = relicDropsDistribution[numSegment];
		string[] distributionSegments = distribution.Split(';');
		if(distributionSegments.Length <= 0)
			return 0;

		// A single "campaigns:relics" entry gives a fixed count, for example "1:2" returns 2 for
		// every campaign in the segment.
		if(distributionSegments.Length == 1)
		{
			distribution = distributionSegments[0];

			int numCampaigns = 0;
			int numRelics = 0;
			if(! GetRelicDistributionFromString(distribution, out numCampaigns, out numRelics) )
				return 0;

			return numRelics;
		}
		else
		{
			// Several entries expand into one relic count per campaign; "2:1;3:0" gives
			// [1,1,0,0,0] over five campaigns.
			int totalCampaigns = 0;
			List<int> numRelicsPerCampaign = new List<int>();
			
			foreach(string subDistribution in distributionSegments)
			{
				int numCampaigns = 0;
				int numRelics = 0;
				if(! GetRelicDistributionFromString(subDistribution, out numCampaigns, out numRelics) )
					continue;
				
				totalCampaigns += numCampaigns;
				for(int i=0; i<numCampaigns; i++)
				{
					numRelicsPerCampaign.Add(numRelics);
				}
			}

			// correct differing or over-spanning segment ranges
			int numLowLimit = numSegment > 0 ? relicDropsMaxCampaign[numSegment-1] + 1 : 1;
			// On the last segment the base snaps to the start of the current cycle: 5 campaigns
			// and campaign 37 give base 35. Other segments start one past the previous maximum.
			if(numSegment == relicDropsMaxCampaign.Count - 1)
				numLowLimit = (number / totalCampaigns) * totalCampaigns;

			// The seed depends only on the segment base, so every campaign of the same cycle draws
			// the same shuffle.
			int setSeed = CampaignData.Seed(MissionsManager.Modes.Campaign, numLowLimit);
			RandomHelper.SetSeed(setSeed);
			
			// shuffle 
			List<int> shuffledNumRelicsPerCampaign = new List<int>();
			while(numRelicsPerCampaign.Count > 0)
			{
				int rand = UnityEngine.Random.Range(0, numRelicsPerCampaign.Count);

				int numRelics = numRelicsPerCampaign[rand];
				shuffledNumRelicsPerCampaign.Add(numRelics);
				
				numRelicsPerCampaign.RemoveAt(rand);
			}

			int numberModifier = numLowLimit;

			// get by cycle
			int numberGoals = number - (numberModifier);
			// The offset from the base picks the entry; campaign 37 with base 35 reads index 2.
			// The offset must fall within the expanded list.
			int relicDrops = shuffledNumRelicsPerCampaign[numberGoals];

			return relicDrops;
		}
	}

	/// <summary>
	/// Expects "campaigns:relics" with both parts integers; anything else returns false and leaves
	/// both outputs at 0.
	/// </summary>
	private bool GetRelicDistributionFromString(string distribution, out int numCampaigns, out int numRelics)
	{
		numCampaigns = 0;
		numRelics = 0;
		
		string[] components = distribution.Split(':');
		if(components.Length <= 1)
			return false;
		
		if(! int.TryParse(components[0], out numCampaigns) )
			return false;
		
		if(! int.TryParse(components[1], out numRelics) )
			return false;

		return true;
	}

	public bool ItemIsDisposable(Item item)
	{
		if(item.data.itemType == ItemsManager.ItemType.Currency ||
		   item.data.itemType == ItemsManager.ItemType.Fragment)
		{
			// not equipment or potions -> sell
			return true;
		}
		return false;
	}

	/// <summary>
	/// Sums offline stub quantities of the given potion type; the potions cheat turns a zero total
	/// into 1.
	/// </summary>
	public int NumPotionsOfType(ItemsManager.PotionType type)
	{
		int numPotions = 0;

		PlayerSaveData saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		List<MelneroItemStub> stubs = PlayerData.GetUnusedItemStubs(saveData);
		foreach(MelneroItemStub potionStub in stubs)
		{
			if(potionStub.itemType != ItemsManager.ItemType.Consumable)
				continue;
			if(potionStub.potionType != type)
				continue;

			numPotions += potionStub.quantity;
		}

		if(numPotions <= 0 && dataManager.potionsCheat)
		{
			numPotions = 1;
		}
		return numPotions;
	}

	public MelneroItemStub PotionStubWithType(ItemsManager.PotionType type)
	{
		PlayerSaveData saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		List<MelneroItemStub> stubs = PlayerData.GetUnusedItemStubs(saveData);
		foreach(MelneroItemStub potionStub in stubs)
		{
			if(potionStub.itemType != ItemsManager.ItemType.Consumable)
				continue;
			if(potionStub.potionType != type)
				continue;
			return potionStub;
		}

		// With the cheat, a one-potion stack is created and added, then the search repeats to
		// return its stub.
		if(dataManager.potionsCheat)
		{
			MelneroItemStub potionHealStub = ItemStubFromString("Consumable,Potion_" + type.ToString() + ",1");
			if(potionHealStub != null)
			{
				Item potionHeal = GenerateItemWithStub(potionHealStub);
				if(potionHeal != null)
				{
					AddUnusedItem(potionHeal);
					return PotionStubWithType(type);
				}
			}
		}
		
		return null;
	}
	
	public int PotionLifetimeHours(PotionType type, PotionSize size)
	{
		// Small maps to index 0, Medium to 1 and Large to 2; Invalid, Small or any index past the
		// table uses entry 0.
		int index = ((int)size) - 1;
		if(index <= 0 || index >= potionLifetimeHours.Count)
		{
			return potionLifetimeHours[0];
		}
		return potionLifetimeHours[index];
	}

	public Item UsePotion(Item potion)
	{
		return UsePotion(string.Empty, potion);
	}
	
	/// <summary>
	/// The potion is matched to its offline stub by GUID, and null is returned when none matches.
	/// Heal potions take no timed effect but still use up one from the stack.
	/// </summary>
	public Item UsePotion(string heroId, Item potion)
	{
		PlayerSaveData saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
		List<MelneroItemStub> stubs = PlayerData.GetUnusedItemStubs(saveData);
		MelneroItemStub foundStub = null;
		foreach(MelneroItemStub potionStub in stubs)
		{
			if(potionStub.itemId == potion.itemId)
			{
				foundStub = potionStub;
				break;
			}
		}
		
		if(foundStub == null)
			return null;
		
		HeroData hero = heroesManager.HeroFromId(heroId);
		
		if(potion.data.potionType != ItemsManager.PotionType.Heal)
		{
			int lifetimeSecs = 0;
			if(hero != null && hero.hatchFeedFrequencySeconds > 0)
			{
				lifetimeSecs = hero.hatchFeedFrequencySeconds;
			}
			if(lifetimeSecs <= 0)
			{
				// Hours become seconds; a 2-hour entry gives 7200. A hero's positive hatch feed
				// frequency overrides the table.
				lifetimeSecs = PotionLifetimeHours(potion.data.potionType, potion.data.potionSize) * 60 * 60;
			}
			playerData.HeroUsePotion(heroId, potion.data.potionType.ToString(), lifetimeSecs);
		}

		// The count never drops below zero, and the potion's level mirrors the stub so the display
		// follows.
		foundStub.quantity--;
		if(foundStub.quantity <= 0)
		{
			foundStub.quantity = 0;
		}
		potion.level = foundStub.quantity;

		return potion;
	}
	
	// index 0 == itemType, index 1 == itemString or ItemStub String
	public ItemsManager.ItemType ItemTypeFromItemString(string itemString)
	{
		// Only the first comma-separated field is read, for example "Token,Hero01,5" gives
		// Fragment.
		ItemsManager.ItemType itemType = ItemsManager.ItemType.Invalid;

		string[] components = itemString.Split(',');
		if (components.Length <= 0)
			return itemType;
		
		string itemTypeString = components[0];
		if(itemTypeString == "Token")
			itemType = ItemsManager.ItemType.Fragment;
		else if(itemTypeString == "Equipment")
			itemType = ItemsManager.ItemType.Equipment;
		else if(itemTypeString == "Consumable")
			itemType = ItemsManager.ItemType.Consumable;
		else if(itemTypeString == "Currency")
			itemType = ItemsManager.ItemType.Currency;

		return itemType;
	}

	public MelneroItemStub ItemStubFromString(string itemString)
	{
		ItemsManager.ItemType itemType = ItemTypeFromItemString(itemString);
		if (itemType == ItemType.Invalid)
			return null;
		
		// remove first component
		string[] components = itemString.Split(',');
		// Rejoins the remaining fields, so "Equipment,Sword01,Epic,10,2" becomes
		// "Sword01,Epic,10,2".
		itemString = string.Empty;
		for(int i=1; i<components.Length; i++)
		{
			itemString += components[i];
			if(i < components.Length-1)
				itemString += ",";
		}
		
		return ItemStubFromString(itemType, itemString);
	}

	public MelneroItemStub ItemStubFromString(ItemsManager.ItemType itemType, string itemString)
	{
		string[] components = itemString.Split(',');
		if(components.Length <= 0)
			return null;
		
		MelneroItemStub stub = null;
		string itemDataId = components[0];
		
		// equipment type is: itemDataId,rarity,level,quality,randomAttribute
		// item data id is any unique string as per DataParser
		
		// fragment type is: itemDataId,quantity
		// item data id is its id as per HeroParser
		
		// consumable type is: itemDataId,quantity
		// item data id is its id as per ItemParser
		
		// pass stubs in as comma seperated strings where the exact value is not known
		if(itemType == ItemType.Equipment)
		{
			// Missing trailing fields keep their defaults (Common, level 1, quality 0, no
			// attribute), so "Sword01" alone is a valid equipment string.
			Rarity newRarity = Rarity.Common;
			int newLevel = 1;
			int newQuality = 0;
			string randAttribute = string.Empty;
			
			if(components.Length > 1)
			{
				string rarityString = components[1];
				// Rarity parsing ignores case and throws on unknown names; level and quality use
				// int.Parse and throw on bad text.
				newRarity = (Rarity)Enum.Parse(typeof(Rarity), rarityString, true);
				if(components.Length > 2)
				{
					string levelString = components[2];
					newLevel = int.Parse(levelString);
					if(components.Length > 3)
					{
						string qualityString = components[3];
						newQuality = int.Parse(qualityString);
						if(components.Length > 4)
						{
							randAttribute = components[4];
						}
					}
				}
			}
			
			stub = ItemStubFromData(itemDataId, newLevel, newRarity, newQuality, randAttribute);
		}
		else if(itemType == ItemType.Consumable)
		{
			// Consumable, fragment and currency strings need a quantity field, or null is
			// returned.
			if(components.Length > 1)
			{
				string itemQtyString = components[1];
				stub = Item.BlankStub();
				stub.attributes = null;
				stub.itemType = itemType;
				stub.itemDataId = itemDataId;
				stub.quantity = int.Parse(itemQtyString);
			}
		}
		else if(itemType == ItemType.Fragment)
		{
			if(components.Length > 1)
			{
				string fragmentQtyString = components[1];
				stub = Item.BlankStub();
				stub.attributes = null;
				stub.itemType = itemType;
				stub.fragmentId = itemDataId;
				stub.quantity = int.Parse(fragmentQtyString);
			}
		}
		else if(itemType == ItemType.Currency)
		{
			if(components.Length > 1)
			{
				string currencyQtyString = components[1];
				stub = Item.BlankStub();
				stub.attributes = null;
				stub.itemType = itemType;
				stub.quantity = int.Parse(currencyQtyString);
				stub.currencyType = (CurrencyType)Enum.Parse(typeof(CurrencyType), itemDataId, true);
			}
		}
		
		return stub;
	}
	
	/// <summary>
	/// Quality is clamped into the loaded tiers and Invalid rarity becomes Common. The id "new"
	/// makes GetItemFromStub generate the item on first lookup.
	/// </summary>
	public MelneroItemStub ItemStubFromData(string dataId, int level, Rarity rarity, int quality, string randomAttribute)
	{
		if(quality >= qualityMultipliers.Count)
		{
			quality = qualityMultipliers.Count - 1;
		}
		else if(quality < 0)
		{
			quality = 0;
		}
		if(rarity == ItemsManager.Rarity.Invalid)
			rarity = Rarity.Common;
		
		MelneroItemStub stub = new MelneroItemStub();
		
		stub.blank = false;
		stub.itemId = "new";
		stub.itemDataId = dataId;
		stub.itemType = ItemType.Equipment;
		stub.equipmentType = EquipmentType.Invalid;
		stub.baseLevel = level;
		stub.level = level;
		stub.rarity = rarity;
		stub.quality = quality;
		
		// -1 for both multipliers leaves them unset in the stub.
		stub.qualityMultiplier = -1f;
		stub.rarityMultiplier = -1f;
		
		// create constant attribute if set
		if(randomAttribute != null && randomAttribute.Length > 0)
		{
			// A named attribute is copied into a one-entry attributes stub with roll value 0,
			// matching how fixed affixes are stored. An unknown description adds nothing.
			ItemAttributesData attributeData = AttributesDataFromDescription(randomAttribute);
			if(attributeData != null)
			{
				BeardyItemAttributesStub attributesStub = new BeardyItemAttributesStub();
				ItemAttributesDataStub attributeDataStub = new ItemAttributesDataStub();
				
				attributeDataStub.description = attributeData.description;
				attributeDataStub.typeString = attributeData.typeString;
				attributeDataStub.type = attributeData.type;
				attributeDataStub.minRarity = attributeData.minRarity;
				attributeDataStub.baseValue = attributeData.baseValue;
				attributeDataStub.scalingValue = attributeData.scalingValue;
				attributeDataStub.names = new List<string>();
				foreach(string name in attributeData.names)
				{
					attributeDataStub.names.Add(name);
				}

				attributesStub.prefixes = new List<ItemAttributesDataStub>();
				attributesStub.suffixes = new List<ItemAttributesDataStub>();
				attributesStub.attributes = new List<ItemAttributesDataStub>();
				if(attributeData.type == AttributesType.Prefix)
				{
					attributesStub.prefixes.Add(attributeDataStub);
				}
				else
				{
					attributesStub.suffixes.Add(attributeDataStub);
				}
				attributesStub.attributes.Add(attributeDataStub);
				
				attributesStub.rollValues = new List<BeardyFloat>();
				attributesStub.rollValues.Add(0f);
				
				stub.attributes = attributesStub;
			}
		}
		
		return stub;
	}

	/// <summary>
	/// Creates a chest only when given a positive chance and a prefab; lookups pass -1 and null, so
	/// they never create one.
	/// </summary>
	private BattleChestData GetBattleChestData(ItemsManager.Rarity rarity, float chance, GameObject prefab)
	{
		if(! battleChests.ContainsKey(rarity))
		{
			if(chance <= 0f || prefab == null)
				return null;

			battleChests[rarity] = new BattleChestData(rarity, chance, prefab, this);
		}
		return battleChests[rarity];
	}

	public BattleChestData RollBattleChest(MissionData mission)
	{
		// make it predictable
		RandomHelper.ResetSeed();

		// The seed is reset first so the same mission rolls the same result. The roll lies in
		// hundredths between 0 and 1.
		float roll = ((float)RollPercent()) / 100f;

		// Campaigns 1 and below get a roll of 100, which exceeds maxCeil whenever the summed
		// chances are below 100, so no chest drops.
		if(mission.campaignNumber <= 1)
		{
			roll = 100f;
		}
		else if ((mission.overallNumber == 4 && !playerData.GetTutorialFlag("SeenChest")) // Force a battle chest for the tutorial
			|| dataManager.battleChestCheat)
		{
			roll = 0f;
		}

		// see if we should roll at all
		float maxCeil = 0f;
		// The chances of all chests form a cumulative range; a roll above their sum means no
		// chest.
		foreach(KeyValuePair<ItemsManager.Rarity, BattleChestData> rarityChest in battleChests)
		{
			maxCeil += rarityChest.Value.chance;
		}
		if(roll > maxCeil)
			return null;

		bool useTokens = BattleChestData.AllowToken(mission);
		
		BattleChestData chestData = null;
		Array rarities = Enum.GetValues(typeof(ItemsManager.Rarity));
		// Walks rarities from the last enum value down, subtracting each chance. With Rare 0.1 and
		// Common 0.3, a roll of 0.35 passes Rare (leaving 0.25) and lands on Common.
		for(int i = rarities.Length - 1; i >= 0; i--)
		{
			ItemsManager.Rarity rarity = (ItemsManager.Rarity)rarities.GetValue(i);
			if(! battleChests.ContainsKey(rarity))
				continue;

			chestData = GetBattleChestData(rarity, -1f, null);
			if(chestData == null)
				continue;

			// A fragment-only chest is skipped when the mission allows no tokens, and its chance
			// is still subtracted.
			bool preventPick = true;
			if(! useTokens && chestData.ContainsOnlyType(ItemsManager.ItemType.Fragment))
			{
				preventPick = false;
			}

			if(preventPick && roll <= chestData.chance)
				break;

			roll -= chestData.chance;
		}
		// If the walk ends without a pick, chestData holds the last chest visited, the lowest
		// rarity present.
		if(chestData == null)
			return null;

		// The chest is returned only when it rolls an item for the mission.
		if(! chestData.RollItem(mission))
			return null;

		return chestData;
	}
	
	/// <summary>
	/// Restores a saved chest into the shared per-rarity instance, so its current item replaces any
	/// earlier one.
	/// </summary>
	public BattleChestData BattleChestFromStub(BattleChestDataStub chestStub)
	{
		BattleChestData chestData = GetBattleChestData(chestStub.rarity, -1f, null);
		if(chestData == null)
			return null;

		chestData.SetCurrentItemFromStub(chestStub);
		if(chestData.currentItem == null)
			return null;

		return chestData;
	}

	public List<ChestItem> CrusadeLoot(Crusade.ChestType chestType)
	{
		// return a deep copy of crusade loot list
		List<ChestItem> loot = new List<ChestItem>();

		// A new list is returned, so callers may add or remove entries; the ChestItem objects in
		// it are the ones held here.
		if(chestType == Crusade.ChestType.Small)
			loot.AddRange(crusadeLoot);
		else
			loot.AddRange(crusadeBigLoot);
		
		return loot;
	}

	/// <summary>
	/// Converts field by field into the other stub type, with attributes converted the same way;
	/// null gives null.
	/// </summary>
	public static MelneroItemStub GrowItemStubBeard(ItemStub itemStub)
	{
		if(itemStub == null)
			return null;

		MelneroItemStub newStub = new MelneroItemStub()
		{
			blank = itemStub.blank,
			itemId = itemStub.itemId,
			itemDataId = itemStub.itemDataId,
			itemType = itemStub.itemType,
			equipmentType = itemStub.equipmentType,
			potionType = itemStub.potionType,
			potionSize = itemStub.potionSize,
			currencyType = itemStub.currencyType,
			baseLevel = itemStub.baseLevel,
			level = itemStub.level,
			rarity = itemStub.rarity,
			quality = itemStub.quality,
			qualityMultiplier = itemStub.qualityMultiplier,
			rarityMultiplier = itemStub.rarityMultiplier,
			attributes = GrowItemAttributesStubBeard(itemStub.attributes),
			kills = itemStub.kills,
			quantity = itemStub.quantity,
			fragmentId = itemStub.fragmentId
		};
		
		return newStub;
	}

	/// <summary>
	/// The reverse of GrowItemStubBeard, with the same field set and null handling.
	/// </summary>
	public static ItemStub ShaveItemStubBeard(MelneroItemStub itemStub)
	{
		if(itemStub == null)
			return null;

		ItemStub newStub = new ItemStub()
		{
			blank = itemStub.blank,
			itemId = itemStub.itemId,
			itemDataId = itemStub.itemDataId,
			itemType = itemStub.itemType,
			equipmentType = itemStub.equipmentType,
			potionType = itemStub.potionType,
			potionSize = itemStub.potionSize,
			currencyType = itemStub.currencyType,
			baseLevel = itemStub.baseLevel,
			level = itemStub.level,
			rarity = itemStub.rarity,
			quality = itemStub.quality,
			qualityMultiplier = itemStub.qualityMultiplier,
			rarityMultiplier = itemStub.rarityMultiplier,
			attributes = ShaveItemAttributesStubBeard(itemStub.attributes),
			kills = itemStub.kills,
			quantity = itemStub.quantity,
			fragmentId = itemStub.fragmentId
		};

		return newStub;
	}

	/// <summary>
	/// Null gives null and an empty list gives a new empty list; each element is converted in
	/// order.
	/// </summary>
	public static List<MelneroItemStub> GrowItemStubBeardList(List<ItemStub> source)
	{
		List<MelneroItemStub> outList = null;

		if(source == null)
			return outList;

		outList = new List<MelneroItemStub>();

		if(source.Count <= 0)
			return outList;

		foreach(ItemStub itemStub in source)
		{
			MelneroItemStub newItemStub = GrowItemStubBeard(itemStub);
			outList.Add(newItemStub);
		}

		return outList;
	}

	/// <summary>
	/// Same list rules as GrowItemStubBeardList, in the other direction.
	/// </summary>
	public static List<ItemStub> ShaveItemStubBeardList(List<MelneroItemStub> source)
	{
		List<ItemStub> outList = null;
		
		if(source == null)
			return outList;
		
		outList = new List<ItemStub>();
		
		if(source.Count <= 0)
			return outList;
		
		foreach(MelneroItemStub itemStub in source)
		{
			ItemStub newItemStub = ShaveItemStubBeard(itemStub);
			outList.Add(newItemStub);
		}
		
		return outList;
	}
	
	/// <summary>
	/// Clones the three attribute lists and converts roll values to the other float list format.
	/// </summary>
	public static BeardyItemAttributesStub GrowItemAttributesStubBeard(ItemAttributesStub stub)
	{
		if(stub == null)
			return null;
		
		BeardyItemAttributesStub newStub = new BeardyItemAttributesStub()
		{
			prefixes = CloneItemAttributesDataStubList(stub.prefixes),
			suffixes = CloneItemAttributesDataStubList(stub.suffixes),
			attributes = CloneItemAttributesDataStubList(stub.attributes),
			rollValues = BeardyFloat.BeardyListFromFloatList(stub.rollValues)
		};
		
		return newStub;
	}

	public static ItemAttributesStub ShaveItemAttributesStubBeard(BeardyItemAttributesStub stub)
	{
		if(stub == null)
			return null;

		ItemAttributesStub newStub = new ItemAttributesStub()
		{
			prefixes = CloneItemAttributesDataStubList(stub.prefixes),
			suffixes = CloneItemAttributesDataStubList(stub.suffixes),
			attributes = CloneItemAttributesDataStubList(stub.attributes),
			rollValues = BeardyFloat.FloatListFromBeardyList(stub.rollValues)
		};
		
		return newStub;
	}
	
	/// <summary>
	/// Null stays null, so callers can tell an absent list from an empty one.
	/// </summary>
	public static List<ItemAttributesDataStub> CloneItemAttributesDataStubList(List<ItemAttributesDataStub> source)
	{
		List<ItemAttributesDataStub> outList = null;
		
		if(source == null)
			return outList;
		
		outList = new List<ItemAttributesDataStub>();
		
		if(source.Count <= 0)
			return outList;

		foreach(ItemAttributesDataStub attrStub in source)
		{
			ItemAttributesDataStub newAttrStub = CloneItemAttributesDataStub(attrStub);
			outList.Add(newAttrStub);
		}

		return outList;
	}

	public static ItemAttributesDataStub CloneItemAttributesDataStub(ItemAttributesDataStub stub)
	{
		if(stub == null)
			return null;

		ItemAttributesDataStub newStub = new ItemAttributesDataStub()
		{
			description = stub.description,
			typeString = stub.typeString,
			type = stub.type,
			minRarity = stub.minRarity,
			baseValue = stub.baseValue,
			scalingValue = stub.scalingValue
		};

		// Names go into a new list, so the clone does not share it with the source.
		newStub.names = new List<string>();
		if(stub.names.Count > 0)
			newStub.names.AddRange(stub.names);

		return newStub;
	}

	/// <summary>
	/// Parses like PotionTypeFromString: case-insensitive, Invalid on null or empty, and
	/// ArgumentException on an unknown name.
	/// </summary>
	public PotionType ConsummableTypeFromString(string typeString)
	{
		if(string.IsNullOrEmpty(typeString))
			return ItemsManager.PotionType.Invalid;
		
		return (PotionType)Enum.Parse(typeof(PotionType), typeString, true);
	}
}
