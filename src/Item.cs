/*
 * Represents one inventory item as a Unity component and converts it to and from serialisable stub
 * objects. Stubs are made with StubFromItem or StubFromStub, and FromStub turns a stub back into a
 * live item. Init, Upgrade, SetLevel and kill tracking then compute base stats from ItemData, the
 * level and quality and rarity multipliers held in the ItemsManager. Display text comes from Name,
 * which joins rarity, the highest-rolled prefix and suffix and a quality name, and from the nested
 * ItemStats, which merges base and attribute stats into colour-tagged comparison text. Many
 * instance methods read the itemsManager field, so SetItemsManager or Init must run before them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
    public BeardyString itemId;
    public ItemData data;
    /// <summary>
    /// True while the item was loaded from a stub and not yet rebuilt. Init then skips
    /// GetMultipliers, and Name shows only the plain data name. FromStub sets it back to false.
    /// </summary>
    public bool stub;
    public BeardyInt baseLevel;
    public BeardyInt level;
    public ItemsManager.Rarity rarity;
    public BeardyInt quality;
    public ItemAttributes attributes;
    /// <summary>
    /// Filled by GetMultipliers from the manager's tables, indexed by quality and rarity.
    /// CalculateStats treats zero or negative values as 1.
    /// </summary>
    public BeardyFloat qualityMultiplier;
    public BeardyFloat rarityMultiplier;
    //stats
    public BeardyIdleNumber armor = IdleNumber.NegativeInfinity();
    /// <summary>
    /// These stat fields start at negative infinity, which Clear also restores, until
    /// CalculateStats fills them. Init only calls CalculateStats for equipment, so other item types
    /// keep the starting value.
    /// </summary>
    public BeardyIdleNumber resist = IdleNumber.NegativeInfinity();
    public BeardyIdleNumber damage = IdleNumber.NegativeInfinity();
    public BeardyIdleNumber speed = IdleNumber.NegativeInfinity();
    public BeardyIdleNumber blockChancePercent = IdleNumber.NegativeInfinity(); //0-100
    public BeardyIdleNumber blockValue = IdleNumber.NegativeInfinity();
    public BeardyInt kills;
    /// <summary>
    /// Set through SetItemsManager. Many instance methods read it, and Clone hands it to the copy.
    /// </summary>
    ItemsManager itemsManager;

    //ItemStub
    public static MelneroItemStub BlankStub()
    {
        // A blank stub carries an empty beardy attributes stub rather than null, so callers can
        // read its attributes directly.
        MelneroItemStub stub = new MelneroItemStub(){blank = true,
            attributes = BeardyBlankAttributesStub()};
        
        return stub;
    }
    
    /// <summary>
    /// Returns a blank stub for a null item. Otherwise it copies identity, level, rarity, quality
    /// and multipliers from the item and the type fields from its ItemData, so source.data must be
    /// set.
    /// </summary>
    public static MelneroItemStub StubFromItem(Item source)
    {
        MelneroItemStub stub = Item.BlankStub();
        
        if ( source == null )
            return stub;
        
        stub.blank = false;
        stub.itemId = source.itemId;
        stub.itemDataId = source.data.itemId;
        stub.itemType = source.data.itemType;
        stub.equipmentType = source.data.equipmentType;
        stub.potionType = source.data.potionType;
        stub.potionSize = source.data.potionSize;
        stub.currencyType = source.data.currencyType;
        stub.baseLevel = source.baseLevel;
        stub.level = source.level;
        stub.rarity = source.rarity;
        stub.quality = source.quality;
        stub.qualityMultiplier = source.qualityMultiplier;
        stub.rarityMultiplier = source.rarityMultiplier;
        // The attributes are first flattened into a plain ItemAttributesStub, then passed through
        // GrowItemAttributesStubBeard to get the stub's attribute type.
        stub.attributes = ItemsManager.GrowItemAttributesStubBeard(Item.AttributesStubFromItem(source.attributes));
        stub.kills = source.kills;
        // Quantity comes from the item's ItemData, not the item itself, and is cast to int.
        stub.quantity = (int)source.data.quantity;
        stub.fragmentId = source.data.fragmentId;
        
        return stub;
    }

    //Just for bringing into beardy dynamic stub
    public static MelneroItemStub StubFromStub(MelneroItemStub source)
    {
        // Copies every field of an existing stub into a fresh one, including its blank flag; a
        // null source gives a blank stub. Attributes go through AttributesStubFromStub, so the
        // result gets new attribute containers and new per-attribute data objects.
        MelneroItemStub stub = Item.BlankStub();
        
        if ( source == null )
            return stub;
        
        stub.blank = source.blank;
        stub.itemId = source.itemId;
        stub.itemDataId = source.itemDataId;
        stub.itemType = source.itemType;
        stub.equipmentType = source.equipmentType;
        stub.potionType = source.potionType;
        stub.potionSize = source.potionSize;
        stub.currencyType = source.currencyType;
        stub.baseLevel = source.baseLevel;
        stub.level = source.level;
        stub.rarity = source.rarity;
        stub.quality = source.quality;
        stub.qualityMultiplier = source.qualityMultiplier;
        stub.rarityMultiplier = source.rarityMultiplier;
        stub.attributes = AttributesStubFromStub(source.attributes);
        stub.kills = source.kills;
        stub.quantity = source.quantity;
        stub.fragmentId = source.fragmentId;
        
        return stub;
    }

    //ItemAttributesStub
    public static ItemAttributesStub BlankAttributesStub()
    {
        // Returns a new empty stub. The conversion methods below add to its prefixes, suffixes,
        // attributes and rollValues lists without checking them for null.
        ItemAttributesStub stub = new ItemAttributesStub();
        
        return stub;
    }

    public static BeardyItemAttributesStub BeardyBlankAttributesStub()
    {
        BeardyItemAttributesStub stub = new BeardyItemAttributesStub();
        
        return stub;
    }
    
    /// <summary>
    /// Flattens a live ItemAttributes component into a stub. Each prefix, then each suffix, is
    /// converted once, and that same stub object goes into both its own list and the combined
    /// attributes list, so the combined list holds prefixes before suffixes. Roll values are
    /// appended unchanged, so an index into rollValues matches the combined list only when the
    /// source kept the same prefix-then-suffix order. A null source gives an empty stub.
    /// </summary>
    public static ItemAttributesStub AttributesStubFromItem(ItemAttributes source)
    {
        ItemAttributesStub stub = Item.BlankAttributesStub();
        
        if ( source == null )
            return stub;
        
        if ( source.prefixes != null )
        {
            foreach ( ItemAttributesData attribute in source.prefixes )
            {
                var attributeStub = AttributesDataStubFromItem(attribute);
                stub.prefixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        if ( source.suffixes != null )
        {
            foreach ( ItemAttributesData attribute in source.suffixes )
            {
                var attributeStub = AttributesDataStubFromItem(attribute);
                stub.suffixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        // The source's rollValues must be non-null, since AddRange is called on it directly.
        stub.rollValues.AddRange(source.rollValues);
        
        return stub;
    }
    
    /// <summary>
    /// Same flattening as AttributesStubFromItem, but it starts from an existing plain stub and
    /// makes a separate copy of each attribute through AttributesDataStubFromStub.
    /// </summary>
    public static ItemAttributesStub AttributesStubFromStub(ItemAttributesStub source)
    {
        ItemAttributesStub stub = Item.BlankAttributesStub();
        
        if ( source == null )
            return stub;
        
        if ( source.prefixes != null )
        {
            foreach ( ItemAttributesDataStub attribute in source.prefixes )
            {
                ItemAttributesDataStub attributeStub = AttributesDataStubFromStub(attribute);
                stub.prefixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        if ( source.suffixes != null )
        {
            foreach ( ItemAttributesDataStub attribute in source.suffixes )
            {
                ItemAttributesDataStub attributeStub = AttributesDataStubFromStub(attribute);
                stub.suffixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        stub.rollValues.AddRange(source.rollValues);
        
        return stub;
    }
    
    /// <summary>
    /// Beardy variant of the copy above; it differs only in the stub type it creates and returns.
    /// </summary>
    public static BeardyItemAttributesStub AttributesStubFromStub(BeardyItemAttributesStub source)
    {
        BeardyItemAttributesStub stub = Item.BeardyBlankAttributesStub();
        
        if ( source == null )
            return stub;
        
        if ( source.prefixes != null )
        {
            foreach ( ItemAttributesDataStub attribute in source.prefixes )
            {
                ItemAttributesDataStub attributeStub = AttributesDataStubFromStub(attribute);
                stub.prefixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        if ( source.suffixes != null )
        {
            foreach ( ItemAttributesDataStub attribute in source.suffixes )
            {
                ItemAttributesDataStub attributeStub = AttributesDataStubFromStub(attribute);
                stub.suffixes.Add(attributeStub);
                stub.attributes.Add(attributeStub);
            }
        }
        
        stub.rollValues.AddRange(source.rollValues);
        
        return stub;
    }
    
    //ItemAttributesDataStub
    public static ItemAttributesDataStub AttributesDataStubFromItem(ItemAttributesData source)
    {
        // Copies one attribute's display and scaling data into a stub, casting minRarity to int
        // and the base and scaling values to float. Source must not be null.
        return new ItemAttributesDataStub() { 
            names = source.names,
            description = source.description,
            typeString = source.typeString,
            type = source.type,
            minRarity = (int)source.minRarity,
            baseValue = (float)source.baseValue,
            scalingValue = (float)source.scalingValue};
    }
    
    public static ItemAttributesDataStub AttributesDataStubFromStub(ItemAttributesDataStub source)
    {
        // Makes a new data stub with the same field values as the source. Source must not be null.
        return new ItemAttributesDataStub() { 
            names = source.names,
            description = source.description,
            typeString = source.typeString,
            type = source.type,
            minRarity = source.minRarity,
            baseValue = source.baseValue,
            scalingValue = source.scalingValue};
    }

    /// <summary>
    /// Prepares an item after it is created or loaded. It stores the manager, computes multipliers
    /// and stats for equipment, sets the GameObject name, then parents the item under the manager's
    /// list container.
    /// </summary>
    public void Init(ItemsManager newManager)
    {
        SetItemsManager(newManager);
         
        if ( data.itemType == ItemsManager.ItemType.Equipment )
        {
            //Breaks if we do this off a stub
            //But we want stats if we bring most items in as a stub
            if ( !stub )
            {
                GetMultipliers();
            }

            // Stats are calculated even for stub items, using whatever multipliers the stub
            // carried. CalculateStats substitutes 1 for non-positive ones.
            CalculateStats();
        }
        
        // SetName runs after stats and multipliers are ready. Name reads the stub flag, so stub
        // equipment gets its plain name here.
        SetName();
        
        // The manager passed in must be non-null, or this line throws.
        transform.SetParent(itemsManager.listContainer.transform);
    }

    public void SetItemsManager(ItemsManager newManager)
    {
        itemsManager = newManager;
    }
    
    /// <summary>
    /// Resets every field except itemId, data and itemsManager to its default and destroys any
    /// attached attributes. Clone calls this on a pooled object before copying, so nothing from an
    /// earlier use remains.
    /// </summary>
    public void Clear()
    {
        stub = false;
        baseLevel = 0;
        level = 0;
        rarity = ItemsManager.Rarity.Common;
        quality = 0;
        qualityMultiplier = 1;
        rarityMultiplier = 1;
        armor = IdleNumber.NegativeInfinity();
        resist = IdleNumber.NegativeInfinity();
        damage = IdleNumber.NegativeInfinity();
        speed = IdleNumber.NegativeInfinity();
        blockChancePercent = IdleNumber.NegativeInfinity();
        blockValue = IdleNumber.NegativeInfinity();
        kills = 0;
        ClearAttributes();
    }

    /// <summary>
    /// Clears the attributes component, returns its GameObject to the Pooler and drops the
    /// reference. Calling it again does nothing, because attributes is then null.
    /// </summary>
    void ClearAttributes()
    {
        if ( attributes != null )
        {
            attributes.Clear();
            Pooler.Destroy(attributes.gameObject);
            attributes = null;
        }
    }
    
    /// <summary>
    /// Builds a copy on a pooled GameObject, adding an Item component if the pooled object lacks
    /// one. Value fields are copied directly. Attributes are cloned through ItemAttributes.Clone
    /// and parented under the copy's transform.
    /// </summary>
    public Item Clone()
    {
        GameObject obj = Pooler.NewGameObject();
        Item item = obj.GetComponent<Item>();
        
        if ( item == null )
        {
            item = obj.AddComponent<Item>();
        }

        item.enabled = true;
        item.name = this.name;
        // Clear wipes any state left on the pooled object, including attributes from an earlier
        // use, before fields are copied.
        item.Clear();
        
        item.itemId = this.itemId;

        item.data = this.data;
        item.stub = this.stub;
        item.baseLevel = this.baseLevel;
        item.level = this.level;
        item.rarity = this.rarity;
        item.quality = this.quality;
        
        if ( this.attributes != null )
        {
            item.attributes = this.attributes.Clone();
            item.attributes.transform.SetParent(item.transform);
        }
        
        item.qualityMultiplier = this.qualityMultiplier;
        item.rarityMultiplier = this.rarityMultiplier;
        //stats
        item.armor = this.armor;
        item.resist = this.resist;
        item.damage = this.damage;
        item.speed = this.speed;
        item.blockChancePercent = this.blockChancePercent;
        item.blockValue = this.blockValue;
        item.kills = this.kills;
        
        item.SetItemsManager(this.itemsManager);
        
        // Parents the copy using this item's manager, so the source item must have a manager set.
        item.transform.SetParent(itemsManager.listContainer.transform);
 
        return item;
    }
    
    /// <summary>
    /// Rebuilds a live item from a stub and its looked-up ItemData. The manager must already be
    /// set, because loading and rolling attributes both use it. Attributes are rebuilt from the
    /// stub when present; otherwise equipment gets attributes from RollAttributes at the item's
    /// rarity.
    /// </summary>
    public void FromStub(MelneroItemStub itemStub, ItemData newData)
    {
        itemId = itemStub.itemId;

        data = newData;
        baseLevel = itemStub.baseLevel;
        level = itemStub.level;
        rarity = itemStub.rarity;
        quality = itemStub.quality;
        qualityMultiplier = itemStub.qualityMultiplier;
        rarityMultiplier = itemStub.rarityMultiplier;
        kills = itemStub.kills;
        
        // Existing attributes are destroyed first, so a reused item does not keep old affixes.
        ClearAttributes();
        
        if ( itemStub.attributes != null )
        {
            // The attributes component goes on a pooled GameObject, and is added if the pooled
            // object lacks it.
            GameObject obj = Pooler.NewGameObject();
            attributes = obj.GetComponent<ItemAttributes>();
            if ( attributes == null )
            {
                attributes = obj.AddComponent<ItemAttributes>();
            }
            attributes.enabled = true;
            attributes.name = "Attributes";
            
            attributes.FromStub(itemStub.attributes, itemsManager);
        }
        else if ( newData.itemType == ItemsManager.ItemType.Equipment )
        {
            attributes = itemsManager.RollAttributes(data, (int)this.rarity);
        }

        if ( attributes != null )
        {
            attributes.transform.SetParent(this.transform);
        }
        
        // The stub's quantity is written into the ItemData, so it is stored there rather than on
        // the item.
        data.quantity = (int)itemStub.quantity;
        
        if ( itemStub.itemType == ItemsManager.ItemType.Consumable )
        {
            // For consumables, the level field mirrors the quantity.
            level = (int)data.quantity;
        }
        
        // Multipliers are recomputed from the manager tables when the stored quality multiplier is
        // -1 or less or the rarity multiplier is 1 or less. For example, a stub with rarity
        // multiplier 1 takes its value from the rarity table instead.
        if ( qualityMultiplier <= -1 || rarityMultiplier <= 1)
        {
            GetMultipliers();
        }
        
        // Once rebuilt the item is no longer a stub, so Name uses the full rarity, affix and
        // quality form.
        stub = false;
    }
    
    /// <summary>
    /// Looks up both multipliers in the manager's lists: quality indexes qualityMultipliers and
    /// rarity indexes rarityMultipliers. Each enum value must be within its list's range.
    /// </summary>
    private void GetMultipliers()
    {
        qualityMultiplier = itemsManager.qualityMultipliers[(int)quality];
        
        int rarityId = (int)rarity;
        //Legacy items need to have a constant multiplier
        if ( data.IsLegacy() )
        {
            // Legacy items always take the middle entry. With five rarity multipliers the index is
            // 5 / 2 = 2; with four it is also 2.
            rarityId = itemsManager.rarityMultipliers.Count / 2;
        }
        
        rarityMultiplier = itemsManager.rarityMultipliers[rarityId];
    }

    /// <summary>
    /// Replaces the current attributes with the given component, destroying the old one first.
    /// Passing null leaves the item with no attributes.
    /// </summary>
    public void AddAttributes(ItemAttributes newAttributes)
    {
        ClearAttributes();
        
        if ( newAttributes == null )
            return;
        
        attributes = newAttributes;
        attributes.transform.SetParent(this.transform);
    }

    /// <summary>
    /// Gives the name of the prefix with the highest roll value, or an empty string when there is
    /// none; Suffix does the same for suffixes.
    /// </summary>
    public string Prefix()
    {
        return Affix(ItemsManager.AttributesType.Prefix);
    }

    public string Suffix()
    {
        return Affix(ItemsManager.AttributesType.Suffix);
    }
    
    /// <summary>
    /// HighestAttributeIndex returns a position in the combined attributes list, not in the prefix
    /// or suffix list. That position is used for both the attribute and its roll value. If the roll
    /// value is missing, a warning is logged and the name is chosen for a value of 0.
    /// </summary>
    string Affix(ItemsManager.AttributesType type)
    {
        string retVal = string.Empty;

        int attributeIndex = HighestAttributeIndex(type);
        
        if ( attributeIndex <= -1 )
            return retVal;
            
        ItemAttributesData data = attributes.attributes[attributeIndex];
        
        float value = 0;
        if ( attributeIndex < attributes.rollValues.Count )
        {
            value = attributes.rollValues[attributeIndex];
        }
        else
        {
            OurLog.LogWarning("Item Affix index out of bounds of roll values");
        }
            
        retVal = data.NameFromValue(value, itemsManager);
        
        return retVal;
    }
    
    /// <summary>
    /// Finds the prefix or suffix with the highest roll value and returns its position in the
    /// combined attributes list. Returns -1 when there are no attributes, no affixes of that kind,
    /// or none of them is in the combined list. Affixes missing from the combined list are skipped,
    /// and ties keep the earlier affix because the comparison is strict. Example: suffixes at
    /// combined indexes 2 and 3 with rolls 0.4 and 0.7 give 3.
    /// </summary>
    int HighestAttributeIndex(ItemsManager.AttributesType type)
    {
        int retVal = -1;
        
        if ( attributes == null )
            return retVal;
                
        List<ItemAttributesData> affixes = null;
        if ( type == ItemsManager.AttributesType.Prefix )
        {
            affixes = attributes.prefixes;
        }
        else
        {
            affixes = attributes.suffixes;
        }
            
        if ( affixes == null || affixes.Count <= 0 )
            return retVal;
        
        
        int bestAttribute = -1;
        // Starting at negative infinity lets any finite roll beat it, including negatives and the
        // default 0. So any affix found in the combined list gives a result.
        float bestAttributeRoll = float.NegativeInfinity;
        for ( int i = 0; i < affixes.Count; i++ )
        {
            ItemAttributesData affix = affixes[i];
            int index = attributes.attributes.IndexOf(affix);
            if ( index <= -1 )
                continue;
            
            float rollValue = 0;
            if ( index < attributes.rollValues.Count )
            {
                rollValue = attributes.rollValues[index];
            }
            else
            {
                OurLog.LogWarning("Item HighestAttributeIndex attributeIndex out of bounds of roll values");
            }
            
            if ( rollValue > bestAttributeRoll )
            {
                bestAttributeRoll = rollValue;
                bestAttribute = index;
            }
        }
        
        return bestAttribute;
    }
    
    /// <summary>
    /// Builds the display name by item type. Fragments use the hero's name plus a localised word,
    /// currencies a localised currency name, consumables the data name. Stub equipment shows the
    /// plain data name, with the armor name first for armor. Otherwise the name is rarity text
    /// (left out for Common), then quality name and item name for legacy items, or prefix, quality
    /// name, item name and suffix for all other items.
    /// </summary>
    public string Name()
    {
        if ( data.itemType == ItemsManager.ItemType.Fragment )
        { 
            // If the heroes manager finds no hero for the fragment id, the name uses the UNKNOWN
            // label.
            HeroData fragHero = itemsManager.heroesManager.HeroFromId(data.fragmentId.Value);
            string fragName = string.Empty;
            if ( fragHero != null )
            {
                 fragName = fragHero.heroName;
            }
            else
            {
                fragName = "UNKNOWN";
            }
           return fragName + " " + Localisation.LocString("FRAGMENT");
        }
        else if ( data.itemType == ItemsManager.ItemType.Currency )
        {
            if ( data.currencyType == ItemsManager.CurrencyType.Gold )
            {
                return Localisation.LocString("GOLD");
            }
            else if ( data.currencyType == ItemsManager.CurrencyType.Gems )
            {
                return Localisation.LocString("ACHIEVEMENTS_REWARDS_GEMS");
            }
            else if ( data.currencyType == ItemsManager.CurrencyType.Keys )
            {
                return Localisation.LocString("KEYS");
            }
            else if ( data.currencyType == ItemsManager.CurrencyType.Relics )
            {
                return Localisation.LocString("RELICS");
            }
            else if ( data.currencyType == ItemsManager.CurrencyType.Stars )
            {
                return Localisation.LocString("STARS");
            }
            else
            {
                // Currency types not listed here get an empty name.
                return string.Empty;
            }
        }
        else if ( data.itemType == ItemsManager.ItemType.Consumable )
        {
            return data.name;
        }
        
        string retVal = string.Empty;
        if ( stub == true )
        {
            if ( data.equipmentType == ItemsManager.EquipmentType.Armor )
            {
                retVal += data.armorName + " ";
            }
            retVal += data.name;
            return retVal;
        }

        if ( rarity != ItemsManager.Rarity.Common )
        {
            string rarityName = Localisation.LocString(RarityStringTag(this.rarity));
            retVal = rarityName + " ";
        }

        string itemName = data.name;
        // quality indexes qualityNames directly, so the list needs an entry for every quality the
        // item can reach, including steps gained from kills.
        string qualityName = data.qualityNames[(int)this.quality];

        //Legacy items don't use prefix/suffix
        if ( data.IsLegacy() )
        {
            retVal += qualityName + " " + itemName;
            return retVal;
        }

        //New items with prefix/suffixes
        string prefix = Prefix();
        string suffix = Suffix();
        if ( prefix != string.Empty )
        {
            retVal += prefix + " ";
        }

        // Example: with no prefix, quality name "Fine", item name "Sword" and suffix "of Ice", a
        // non-common item becomes the rarity text followed by " Fine Sword of Ice".
        retVal += qualityName + " " + itemName + " " + suffix;
        
        return retVal;
    }
    
    /// <summary>
    /// Builds the localisation key from the enum name, so Rarity.Rare becomes RARITY_RARE.
    /// </summary>
    public static string RarityStringTag(ItemsManager.Rarity rarity)
    {
        return "RARITY_" + rarity.ToString().ToUpper();
    }
    
    /// <summary>
    /// Gives the fallback sprite name when no colorized icon exists. Trinkets map to Accessory,
    /// weapons whose data name contains "shield" in any letter case map to Shield, and other
    /// weapons map to Weapon. Everything else uses the data's slot string.
    /// </summary>
    string IconName()
    {
        //Accessories
        if ( data.equipmentType == ItemsManager.EquipmentType.Trinket )
        {
            return "Accessory";
        }
        
        //Weapons
        if ( data.equipmentType == ItemsManager.EquipmentType.Weapon )
        {
            if ( data.name.ToLower().Contains("shield") )
            {
                return "Shield";
            }
            else
            {
                return "Weapon";
            }
        }
        
        return data.slot;
    }

    /// <summary>
    /// For equipment, this first asks the manager through GetItemIcon, then builds a colorized icon
    /// and stores it with SetItemIcon. Only when both give null does it fall back to the generic
    /// sprite named by IconName. Other item types return the result of LoadIcons directly, with no
    /// fallback.
    /// </summary>
    public Sprite LoadIcon()
    {
        if ( data.itemType == ItemsManager.ItemType.Equipment )
        {
            Sprite colorizedIcon = itemsManager.GetItemIcon(this);
            if ( colorizedIcon != null )
            {
                return colorizedIcon;
            }
            
            colorizedIcon = data.LoadColorizedIcon(this);
            if ( colorizedIcon != null )
            {
                itemsManager.SetItemIcon(this, colorizedIcon);
                return colorizedIcon;
            }
        }
        else
        {
            Sprite iconSprite = data.LoadIcons(this); 

            return iconSprite;
        }

        string iconName = IconName();
        Sprite sprite = AssetsManager.GetSprite(iconName);

        return sprite;
    }
    
    /// <summary>
    /// Computes base stats from the ItemData values and scaling at the current level. Multipliers
    /// of zero or less are replaced by 1, and levels below 1 are raised to 1. Every stat except
    /// speed is multiplied by the quality and rarity multipliers. Example: a DataManager.Stat
    /// result of 20 with quality 1.5 and rarity 2 gives 20 * 1.5 * 2 = 60.
    /// </summary>
    void CalculateStats()
    {
        IdleNumber qualityMul = 1;
        IdleNumber rarityMul = 1;
        if ( qualityMultiplier > 0 )
        {
            qualityMul = qualityMultiplier;
        }
        if ( rarityMultiplier > 0 )
        {
            rarityMul = rarityMultiplier;
        }

        int currLevel = level;
        if ( currLevel < 1 )
        {
            currLevel = 1;
        }

        armor = DataManager.Stat(data.armor, data.armorScaling, currLevel) * qualityMul * rarityMul;
        resist = DataManager.Stat(data.resist, data.resistScaling, currLevel) * qualityMul * rarityMul;
        damage = DataManager.Stat(data.damage, data.damageScaling, currLevel) * qualityMul * rarityMul;
        speed = DataManager.Stat(data.speed, data.speedScaling, currLevel);
        blockChancePercent = DataManager.Stat(data.blockChancePercent, data.blockChanceScaling, currLevel) * qualityMul * rarityMul;
        blockValue = DataManager.Stat(data.blockValue, data.blockValueScaling, currLevel) * qualityMul * rarityMul;
    }
    
    /// <summary>
    /// Returns a base stat after passing it through each status effect in list order. Each effect
    /// receives the previous effect's result.
    /// </summary>
    public IdleNumber AffectedStat(string statName, List<StatusEffectPhase> statusEffects)
    {
        IdleNumber stat = StatFromName(statName);
        
        return AffectStat(stat, statName, statusEffects);
    }
    
    /// <summary>
    /// Same as AffectedStat, but starts from the summed attribute value of the stat.
    /// </summary>
    public IdleNumber AffectedAttributeStat(string statName, List<StatusEffectPhase> statusEffects)
    {
        IdleNumber stat = AttributeStatsFromName(statName);
        
        return AffectStat(stat, statName, statusEffects);
    }
    
    /// <summary>
    /// A null effect list returns the stat unchanged.
    /// </summary>
    IdleNumber AffectStat(IdleNumber stat, string statName, List<StatusEffectPhase> statusEffects)
    {
        if ( statusEffects != null )
        {
            foreach ( StatusEffectPhase statusEffect in statusEffects )
            {
                stat = statusEffect.AffectStat(statName, stat);
            }
        }
        
        return stat;
    }
    
    /// <summary>
    /// Maps a lower-case stat name to a base stat field. Names must match exactly, including the
    /// space in "block chance" and "block value"; any other name gives 0.
    /// </summary>
    IdleNumber StatFromName(string statName)
    {
        IdleNumber stat = 0;
        
        if ( statName == "armor" )
        {
            stat = armor;
        }
        else if ( statName == "resist" )
        {
            stat = resist;
        }
        else if ( statName == "damage" )
        {
            stat = damage;
        }
        else if ( statName == "speed" )
        {
            stat = speed;
        }
        else if ( statName == "block chance" )
        {
            stat = blockChancePercent;
        }
        else if ( statName == "block value" )
        {
            stat = blockValue;
        }
        
        return stat;
    }
    
    /// <summary>
    /// Sums the named stat over all prefixes and then all suffixes, each taken at the item level
    /// (at least 1) and at its own roll value. Except for speed, the sum is multiplied by the
    /// stored quality and rarity multipliers as they are, without the substitution of 1 that
    /// CalculateStats makes. Example: affixes giving 3 and 5 with multipliers 1.5 and 2 yield (3 +
    /// 5) * 3 = 24. No attributes gives 0.
    /// </summary>
    IdleNumber AttributeStatsFromName(string statName)
    {
        IdleNumber stat = 0;
        
        if ( attributes == null )
            return stat;
        
        int currLevel = level;
        if ( currLevel < 1 )
        {
            currLevel = 1;
        }

        foreach ( ItemAttributesData prefix in attributes.prefixes )
        {
            float value = RollValueForAttribute(prefix);
            IdleNumber prefixStat = prefix.StatFromName(statName, currLevel, value);
            stat += prefixStat;
        }
        
        foreach ( ItemAttributesData suffix in attributes.suffixes )
        {
            float value = RollValueForAttribute(suffix);
            IdleNumber suffixStat = suffix.StatFromName(statName, currLevel, value);
            stat += suffixStat;
        }
        
        //Speed should not be affected by quality etc. Since it's a multiplier
        if ( statName.ToLower() != "speed" )
        {
            // The name check ignores case, so both "Speed" and "speed" skip the multipliers.
            stat *= qualityMultiplier * rarityMultiplier;
        }

        return stat;
    }

    /// <summary>
    /// Finds the attribute's position in the combined list and returns the roll value at that
    /// index. Returns 0 when the attribute is absent or has no roll value.
    /// </summary>
    float RollValueForAttribute(ItemAttributesData attribute)
    {
        float retVal = 0;
        
        if ( attributes != null )
        {
            int index = attributes.attributes.IndexOf(attribute);
            if ( index > -1 && index < attributes.rollValues.Count )
            {
                retVal = attributes.rollValues[index];
            }
        }
        
        return retVal;
    }
    
    /// <summary>
    /// Fragments and consumables get their own frames; every other item type uses the manager's
    /// rarity frame.
    /// </summary>
    public Sprite Frame()
    {
        Sprite retVal = itemsManager.rarityFrame;
        if ( data.itemType == ItemsManager.ItemType.Fragment )
        {
            retVal = itemsManager.fragmentFrame;
        }
        else if ( data.itemType == ItemsManager.ItemType.Consumable )
        {
            retVal = itemsManager.consumableFrame;
        }
        
        return retVal;
    }

    /// <summary>
    /// The frame colour comes from the manager's colour for this item's rarity.
    /// </summary>
    public Color FrameColor()
    {
        Color retVal = itemsManager.ColorFromRarity(this.rarity);
        
        return retVal;
    }

    /// <summary>
    /// Holds a snapshot of an item's combined base and attribute stats, computed once in the
    /// constructor. It builds the colour-tagged stat text, optionally compared against another
    /// item.
    /// </summary>
    public class ItemStats
    {
        public Item item;
        public BeardyIdleNumber armor;
        public BeardyIdleNumber dodge;
        public BeardyIdleNumber resist;
        public BeardyIdleNumber physicalResist;
        public BeardyIdleNumber fireResist;
        public BeardyIdleNumber coldResist;
        public BeardyIdleNumber arcaneResist;
        public BeardyIdleNumber natureResist;
        public BeardyIdleNumber blockChance;
        public BeardyIdleNumber blockValue;
        public BeardyIdleNumber healthPoints;
        public BeardyIdleNumber healthRegen;
        public BeardyIdleNumber humanDamageMulti;
        public BeardyIdleNumber orcDamageMulti;
        public BeardyIdleNumber goblinDamageMulti;
        public BeardyIdleNumber dragonDamageMulti;
        public BeardyIdleNumber impDamageMulti;
        public BeardyIdleNumber robotDamageMulti;
        public BeardyIdleNumber animalDamageMulti;
        public BeardyIdleNumber damage;
        public BeardyIdleNumber damageMulti;
        public BeardyIdleNumber physicalDamageMulti;
        public BeardyIdleNumber fireDamageMulti;
        public BeardyIdleNumber coldDamageMulti;
        public BeardyIdleNumber arcaneDamageMulti;
        public BeardyIdleNumber natureDamageMulti;
        public BeardyIdleNumber strength;
        public BeardyIdleNumber agility;
        public BeardyIdleNumber intelligence;
        public BeardyIdleNumber speed;
        

        /// <summary>
        /// A null source leaves item and every stat field unset.
        /// </summary>
        public ItemStats(Item source)
        {
            if ( source == null )
                return;
            
            item = source;
            // Each name is lower-cased before lookup, so "Block Chance" matches the "block chance"
            // base field. Armor and all resistances are divided by 100 for display. Speed becomes
            // (1 - value) * 100, so a combined speed of 0.8 shows as 20.
            armor = ResolvedCombinedStat("Armor", stat => {stat /= 100f; return stat;} );
            // Names with no base field, such as Dodge, get 0 from StatFromName, so their value
            // comes only from attributes.
            dodge = ResolvedCombinedStat("Dodge");
            resist = ResolvedCombinedStat("Resist", stat => {stat /= 100f; return stat;} );
            physicalResist = ResolvedCombinedStat("Physical Resist", stat => {stat /= 100f; return stat;} );
            fireResist = ResolvedCombinedStat("Fire Resist", stat => {stat /= 100f; return stat;} );
            coldResist = ResolvedCombinedStat("Cold Resist", stat => {stat /= 100f; return stat;} );
            arcaneResist = ResolvedCombinedStat("Arcane Resist", stat => {stat /= 100f; return stat;} );
            natureResist = ResolvedCombinedStat("Nature Resist", stat => {stat /= 100f; return stat;} );
            blockChance = ResolvedCombinedStat("Block Chance");
            blockValue = ResolvedCombinedStat("Block Value");
            healthPoints = ResolvedCombinedStat("Health Points");
            healthRegen = ResolvedCombinedStat("Health Regen");
            humanDamageMulti = ResolvedCombinedStat("Human Damage Multi");
            orcDamageMulti = ResolvedCombinedStat("Orc Damage Multi");
            goblinDamageMulti = ResolvedCombinedStat("Goblin Damage Multi");
            dragonDamageMulti = ResolvedCombinedStat("Dragon Damage Multi");
            impDamageMulti = ResolvedCombinedStat("Imp Damage Multi");
            robotDamageMulti = ResolvedCombinedStat("Robot Damage Multi");
            animalDamageMulti = ResolvedCombinedStat("Animal Damage Multi");
            damageMulti = ResolvedCombinedStat("Damage Multi");
            damage = ResolvedCombinedStat("Damage");
            physicalDamageMulti = ResolvedCombinedStat("Physical Damage Multi");
            fireDamageMulti = ResolvedCombinedStat("Fire Damage Multi");
            coldDamageMulti = ResolvedCombinedStat("Cold Damage Multi");
            arcaneDamageMulti = ResolvedCombinedStat("Arcane Damage Multi");
            natureDamageMulti = ResolvedCombinedStat("Nature Damage Multi");
            strength = ResolvedCombinedStat("Strength");
            agility = ResolvedCombinedStat("Agility");
            intelligence = ResolvedCombinedStat("Intelligence");
            speed = ResolvedCombinedStat("Speed", stat => {stat = (1f - stat) * 100f; return stat;} );
        }
        
        /// <summary>
        /// Adds the attribute total to the base stat, except for speed. For speed, a positive
        /// attribute value multiplies a positive base or replaces a non-positive one; a
        /// non-positive speed attribute leaves the base as it is. Example: base speed 1.2 and
        /// attribute 0.9 give 1.08. The type must already be lower case.
        /// </summary>
        IdleNumber CombinedStat(string type)
        {
            IdleNumber stat = item.StatFromName(type);
            IdleNumber attribute = item.AttributeStatsFromName(type);

            //This is a multiplier
            if ( type == "speed" )
            {
                //Multiplies with base stat
                if ( attribute > 0 )
                {
                    if ( stat > 0 )
                    {
                        stat *= attribute;
                    }
                    else
                    {
                        stat = attribute;
                    }
                }
            }
            else
            {
                stat += attribute;
            }
            
            return stat;
        }

        IdleNumber ResolvedCombinedStat(string statName)
        {
            return ResolvedCombinedStat(statName, null);
        }

        /// <summary>
        /// Lower-cases the name, combines the stat, and applies the display transform only when the
        /// value is at least 0.01 away from zero. Smaller values, including 0, are returned
        /// unprocessed, so an armor of 0.005 stays 0.005 rather than becoming 0.00005.
        /// </summary>
        IdleNumber ResolvedCombinedStat(string statName, System.Func<IdleNumber, IdleNumber> processStat)
        {
            IdleNumber stat = CombinedStat(statName.ToLower());
            //Don't show tiny values
            if ( stat >= 0.01f || stat <= -0.01f )
            {
                if ( processStat != null )
                {
                    stat = processStat(stat);
                }
            }
            
            return stat;
        }
        
        /// <summary>
        /// Opens a rich-text colour tag: green when this item's value is higher, red when lower,
        /// white when equal. StatString adds the closing tag.
        /// </summary>
        string CompareStats(IdleNumber left, IdleNumber right)
        {
            string retVal = "<color=";
            if ( left > right )
            {
                retVal += "#83da2a";
            }
            else if ( left < right )
            {
                retVal += "#e42e44";
            }
            else
            {
                retVal += "white";
            }
            retVal += ">";
            return retVal;
        }
        
        /// <summary>
        /// Formatting is left entirely to IdleNumber.ToString.
        /// </summary>
        string RoundedStat(IdleNumber stat)
        {
            string retVal = stat.ToString();
            
            return retVal;
        }

        string StatString(string statName, IdleNumber left, IdleNumber right)
        {
            return StatString(statName, left, right, string.Empty, string.Empty, false);
        }

        string StatString(string statName, IdleNumber left, IdleNumber right, string prefix, string suffix)
        {
            return StatString(statName, left, right, prefix, suffix, false);
        }

        /// <summary>
        /// Returns an empty string for a zero value, so absent stats are hidden. Otherwise it gives
        /// the name, a colon and a colour tag, then the prefix, an optional plus sign for positive
        /// values, the number and the suffix. It ends with a closing tag and a space so entries can
        /// be joined one after another.
        /// </summary>
        string StatString(string statName, IdleNumber left, IdleNumber right, string prefix, string suffix, bool showPositive)
        {
            string retVal = string.Empty;
            
            string leftString = RoundedStat(left);
            if ( left.IsZero() )
            {
                return retVal;
            }
            
            string coloredPosi = string.Empty;
            if ( showPositive == true && left > 0 )
            {
                coloredPosi = "+";
            }

            string color = CompareStats(left, right);
            retVal = statName + ": " + color + prefix + coloredPosi + leftString + suffix + "</color> ";
            
            return retVal;
        }

        public string ComparedString()
        {
            return ComparedString(null);
        }
        
        /// <summary>
        /// Builds the full stat text for this item. With no comparison item it compares against
        /// itself, so every value is white; otherwise each value is coloured against the other
        /// item's stats. Multiplier stats are shown times 100 with a plus prefix and a percent
        /// sign, so 0.25 becomes +25%.
        /// </summary>
        public string ComparedString(Item compare)
        {
            ItemStats compareStats = null;
            if ( compare == null )
            {
                compareStats = this;
            }
            else
            {
                compareStats = new ItemStats(compare);
            }
            
            string retVal = string.Empty;
            
            //Attributes that are seen by user
            //Stats
            retVal += StatString(Localisation.LocString("STAT_STRENGTH"), strength, compareStats.strength);
            retVal += StatString(Localisation.LocString("STAT_AGILITY"), agility, compareStats.agility);
            retVal += StatString(Localisation.LocString("STAT_INTELLIGENCE"), intelligence, compareStats.intelligence);
            //Combat
            retVal += StatString(Localisation.LocString("STAT_ARMOR"), armor, compareStats.armor);
            retVal += StatString(Localisation.LocString("STAT_DODGE"), dodge, compareStats.dodge);
            retVal += StatString(Localisation.LocString("STAT_ALL_RESIST"), resist, compareStats.resist);
            retVal += StatString(Localisation.LocString("STAT_PHYSICAL_RESIST"), physicalResist, compareStats.physicalResist);
            retVal += StatString(Localisation.LocString("STAT_FIRE_RESIST"), fireResist, compareStats.fireResist);
            retVal += StatString(Localisation.LocString("STAT_COLD_RESIST"), coldResist, compareStats.coldResist);
            retVal += StatString(Localisation.LocString("STAT_ARCANE_RESIST"), arcaneResist,  compareStats.arcaneResist);
            retVal += StatString(Localisation.LocString("STAT_NATURE_RESIST"), natureResist, compareStats.natureResist);
            retVal += StatString(Localisation.LocString("STAT_BLOCK_CHANCE"), blockChance, compareStats.blockChance, string.Empty, "%");
            retVal += StatString(Localisation.LocString("STAT_BLOCK"), blockValue, compareStats.blockValue);
            retVal += StatString(Localisation.LocString("STAT_HEALTH_POINTS"), healthPoints, compareStats.healthPoints);
            retVal += StatString(Localisation.LocString("STAT_HEALTH_REGEN"), healthRegen, compareStats.healthRegen);
            //Damage
            retVal += StatString(Localisation.LocString("STAT_HUMAN_DAMAGE"), (humanDamageMulti*100f), (compareStats.humanDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_ORC_DAMAGE"), (orcDamageMulti*100f), (compareStats.orcDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_GOBLIN_DAMAGE"), (goblinDamageMulti*100f), (compareStats.goblinDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_DRAGON_DAMAGE"), (dragonDamageMulti*100f), (compareStats.dragonDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_IMP_DAMAGE"), (impDamageMulti*100f), (compareStats.impDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_ROBOT_DAMAGE"), (robotDamageMulti*100f), (compareStats.robotDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_ANIMAL_DAMAGE"), (animalDamageMulti*100f), (compareStats.animalDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_DAMAGE"), damage, compareStats.damage);
            // Flat damage and the damage multiplier share the STAT_DAMAGE label; the multiplier is
            // the one shown as a percentage.
            retVal += StatString(Localisation.LocString("STAT_DAMAGE"), (damageMulti*100f), (compareStats.damageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_PHYSICAL_DAMAGE"), (physicalDamageMulti*100f), (compareStats.physicalDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_FIRE_DAMAGE"), (fireDamageMulti*100f), (compareStats.fireDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_COLD_DAMAGE"), (coldDamageMulti*100f), (compareStats.coldDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_ARCANE_DAMAGE"), (arcaneDamageMulti*100f), (compareStats.arcaneDamageMulti*100f), "+", "%");
            retVal += StatString(Localisation.LocString("STAT_NATURE_DAMAGE"), (natureDamageMulti*100f), (compareStats.natureDamageMulti*100f), "+", "%");

            // Speed is the only entry that passes showPositive, which puts a plus sign before
            // positive values.
            retVal += StatString(Localisation.LocString("STAT_SPEED"), speed, compareStats.speed, string.Empty, "%", true);
            
            return retVal;
        }
    }

    public string StatsString()
    {
        return StatsString(null);
    }

    /// <summary>
    /// Fragments show the hero's fragment progress, currencies their quantity with a plus sign, and
    /// consumables the data description. Only other item types build ItemStats, optionally compared
    /// against another item.
    /// </summary>
    public string StatsString(Item compare)
    {
        if ( data.itemType == ItemsManager.ItemType.Fragment )
        {
            return FragmentDescription();
        }
        else if ( data.itemType == ItemsManager.ItemType.Currency )
        {
            return "+" + data.quantity.ToString();
        }
        else if ( data.itemType == ItemsManager.ItemType.Consumable )
        {
            return data.description;
        }

        ItemStats stats = new ItemStats(this);
        string retVal = stats.ComparedString(compare);

        return retVal;
    }

    /// <summary>
    /// Legacy items sell for 0; other items are priced with the sell constants at the current
    /// level.
    /// </summary>
    public IdleNumber GoldSellValue()
    {
        if ( data.IsLegacy() )
        {
            return 0;
        }
        
        // FloatConstants is indexed directly, so these keys must exist in it.
        float cost = DataManager.FloatConstants["C_EquipSellCost"];
        float scaling = DataManager.FloatConstants["C_EquipSellCostScaling"];

        return GoldValue(cost, scaling, (int)level, qualityMultiplier, rarityMultiplier);
    }
    
    public IdleNumber GoldBuyValue()
    {
        float cost = DataManager.FloatConstants["C_EquipBuyCost"];
        float scaling = DataManager.FloatConstants["C_EquipBuyCostScaling"];

        return GoldValue(cost, scaling, (int)level, qualityMultiplier, rarityMultiplier);
    }
    
    /// <summary>
    /// The price is scaling raised to the level, times the base cost and both multipliers, then
    /// passed through RoundDownSmallNumber. Example: cost 10, scaling 1.5, level 2, quality 1.2 and
    /// rarity 2 give 1.5^2 * 10 * 1.2 * 2 = 54.
    /// </summary>
    public static IdleNumber GoldValue(float cost, float scaling, int level, float quality = 1.0f, float rarity = 1.0f)
    {
        IdleNumber goldCost = IdleNumber.Pow(scaling, level) * cost * quality * rarity;
        goldCost = goldCost.RoundDownSmallNumber();

        return goldCost;
    }
    
    /// <summary>
    /// Legacy items return -1, which CanUpgrade treats as not upgradeable. Other items price the
    /// next level, so an item at level 4 is charged as level 5.
    /// </summary>
    public IdleNumber UpgradeCost()
    {
        if ( data.IsLegacy() )
        {
            return -1;
        }

        double level = 1.0 + (int)this.level;
        
        float cost = DataManager.FloatConstants["C_EquipUpgradeCostA"];
        float scaling = DataManager.FloatConstants["C_EquipUpgadeCostB"];
        
        IdleNumber goldCost = GoldValue(cost, scaling, (int)level, qualityMultiplier, rarityMultiplier);
        
        return goldCost;
    }

    /// <summary>
    /// Requires a positive cost that is no greater than the player's gold. This check does not
    /// spend any gold.
    /// </summary>
    public bool CanUpgrade()
    {
        IdleNumber upgradeCost = UpgradeCost();
        if ( upgradeCost > 0 && upgradeCost <= itemsManager.playerData.GetGold() )
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false with no change when CanUpgrade fails. Otherwise it raises the level by one,
    /// recomputes stats and marks the manager's items dirty. The level stays put at int.MaxValue so
    /// the increment cannot overflow.
    /// </summary>
    public bool Upgrade()
    {
        if ( CanUpgrade() == false )
            return false;

        if ( level < int.MaxValue )
        {
            level += 1;
        }
            
        CalculateStats();

        itemsManager.dirtyItems = true;

        return true;
    }

    /// <summary>
    /// Fills the %X and %Y placeholders of the localised text with the hero's collected and
    /// required fragment counts. Both are 0 when the hero is not found.
    /// </summary>
    string FragmentDescription()
    {
        HeroData fragHero = itemsManager.heroesManager.HeroFromId(data.fragmentId.Value);
        int count = fragHero != null ? (int)fragHero.fragmentCount : 0;
        int max = fragHero != null ? (int)fragHero.fragmentsRequired : 0;
        
        string description = Localisation.LocString("FRAGMENTS_DESCRIPTION");
        description = description.Replace("%X", count.ToString());
        description = description.Replace("%Y", max.ToString());
        
        return description;
    }

    /// <summary>
    /// Gold is the manager's gold per enemy at the item level times the quantity, so 50 per enemy
    /// and quantity 3 give 150. Other currencies return their quantity, and non-currency items
    /// return 0.
    /// </summary>
    public IdleNumber GetCurrency()
    {
        IdleNumber retVal = 0;
        
        if ( data.itemType != ItemsManager.ItemType.Currency )
            return retVal;
        
        if ( data.currencyType == ItemsManager.CurrencyType.Gold )
        {
            retVal = itemsManager.GoldPerEnemyForLevel(level) * data.quantity;
        }
        else
        {
            retVal = data.quantity;
        }
        
        return retVal;
    }

    /// <summary>
    /// Sets base and current level together and recomputes stats. It does not refresh the name or
    /// the multipliers.
    /// </summary>
    public void SetLevel(int newLevel)
    {
        baseLevel = level = newLevel;
         
        CalculateStats();
    }
    
    /// <summary>
    /// Only legacy items can gain quality from kills; every call marks the manager's items dirty.
    /// </summary>
    public void AddKills (int newKills)
    {
        kills += newKills;
        
        if ( data.IsLegacy() )
        {
            IncrementQualityFromKillsIfShould();
        }
        
        itemsManager.dirtyItems = true;
    }

    /// <summary>
    /// Starts from the minimum threshold and multiplies it once per quality step of the item. With
    /// minimum 10, multiplier 3 and quality 2, the threshold is 10 * 3 * 3 = 90.
    /// </summary>
    int KillsQualityThresholds(int qualityLevel)
    {
        int retVal = DataManager.IntConstants["C_LegacyQualityThresholdMinimum"];
        int multiply = DataManager.IntConstants["C_LegacyQualityThresholdMultiplier"];
        for ( int i = 0; i < quality; i++ )
        {
            retVal *= multiply;
        }

        return retVal;
    }

    /// <summary>
    /// Quality rises by at most one step per call, and only when kills strictly exceed the
    /// threshold. Stats and the name are then recomputed, so the new quality name shows.
    /// </summary>
    void IncrementQualityFromKillsIfShould()
    {
        int requiredKills = KillsQualityThresholds((int)this.quality);
        if ( kills > requiredKills )
        {
            quality += 1;

            CalculateStats();

            SetName();
        }
    }

    /// <summary>
    /// Copies Name() onto the GameObject name, which Clone later copies to the new object.
    /// </summary>
    void SetName()
    {
        this.name = Name();
    }
}
