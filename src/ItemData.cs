using System.Collections.Generic;
using UnityEngine;

//Base item data class, different than item class
//Used to store the data, not the item itself
public class ItemData : MonoBehaviour
{
    public BeardyString itemId = string.Empty;
    //The description isn't neccessarily the name of the item, but its type in general terms
    //but its how the game determines stat modifiers.
    public string description = string.Empty;
    public ItemsManager.ItemType itemType = ItemsManager.ItemType.Invalid;
    public ItemsManager.EquipmentType equipmentType = ItemsManager.EquipmentType.Invalid;
    public ItemsManager.PotionType potionType = ItemsManager.PotionType.Invalid;
    public ItemsManager.PotionSize potionSize = ItemsManager.PotionSize.Invalid;
    public ItemsManager.CurrencyType currencyType = ItemsManager.CurrencyType.Invalid;
    public ItemsManager.Rarity rarity = ItemsManager.Rarity.Invalid;
    public BeardyString slot = string.Empty;
    public BeardyString armorType = string.Empty;
    //The armor.name in item itself has a proper name for the type, this is the "generic"
    //and unused name of that type for stats purposes.
    public BeardyString armorName = string.Empty;
    public BeardyString extraRandAttributeString = string.Empty;
    public ItemsManager.AttributesType extraRandAttribute = ItemsManager.AttributesType.Invalid;
    //Stats a player has of this item without any mods, purely base item stats
    public BeardyFloat armor = 0;
    public BeardyFloat armorScaling = 0;
    public BeardyFloat resist = 0;
    public BeardyFloat resistScaling = 0;    
    public BeardyFloat damage = 0;
    public BeardyFloat damageScaling = 0;
    public BeardyFloat speed = 0;
    public BeardyFloat speedScaling = 0;        
    public List<BeardyString> affixes = new List<BeardyString>();

    //Stuff unique to items based on their item types
    public BeardyFloat blockChancePercent = 0;
    public BeardyFloat blockChanceScaling = 0;
    public BeardyFloat blockValue = 0;
    public BeardyFloat blockValueScaling = 0;
    public BeardyString fragmentId = string.Empty;
    public BeardyInt duration = 0;
    public BeardyIdleNumber quantity = 0;

    //Loaded on startup, these correspond with quality rolled, naming attributes        
    public List<string> qualityNames = new List<string>();

    //type of item in words, like War Potion (Large), Legendary Weapon
    public string typeString = string.Empty;

    //Clear an item data object
    public void Clear() {
        itemId = string.Empty;
        description = string.Empty;
        itemType = ItemsManager.ItemType.Invalid;
        equipmentType = ItemsManager.EquipmentType.Invalid;
        potionType = ItemsManager.PotionType.Invalid;                
        potionSize = ItemsManager.PotionSize.Invalid;                
        currencyType = ItemsManager.CurrencyType.Invalid;
        rarity = ItemsManager.Rarity.Invalid;
        slot = string.Empty;
        armorType = string.Empty;
        armorName = string.Empty;
        extraRandAttributeString = string.Empty;
        extraRandAttribute = ItemsManager.AttributesType.Invalid;
        //Stats a player has of this item
        armor = 0;
        armorScaling = 0;
        resist = 0;
        resistScaling = 0;
        damage = 0;
        damageScaling = 0;
        speed = 0;
        speedScaling = 0;
        affixes.Clear();
        //Stuff unique to items based on their item types
        blockChancePercent = 0;
        blockChanceScaling = 0;
        blockValue = 0;
        blockValueScaling = 0;
        fragmentId = string.Empty;
        duration = 0;
        quantity = 0;
        qualityNames.Clear();
        typeString = string.Empty;                
        // Also drops the cached icons and the manager, so Init must run again before icons are
        // loaded.
        colorMap = null;
        rawIcon = null;
        itemsManager = null;
        
    }

    public void Init(ItemsManager newItemsManager, ItemsManager.ItemType newItemType) 
	{                
        itemsManager = newItemsManager;
        itemType = newItemType;	
        // Trinket is matched exactly and checked first. Any other slot containing "Hand" is a
        // weapon, and all remaining slots are armor.
        if(itemType == ItemsManager.ItemType.Equipment) {	
            if(slot == "Trinket") {
                equipmentType = ItemsManager.EquipmentType.Trinket;
            }
            else if(slot.Shave().Contains("Hand")) {
                equipmentType = ItemsManager.EquipmentType.Weapon;
            }
            else {
                equipmentType = ItemsManager.EquipmentType.Armor;
            }            
            // The extra random attribute is only parsed for equipment. Other item types keep the
            // value they already had.
            extraRandAttribute = ItemsManager.AttributesTypeFromString(extraRandAttributeString);
        }          
        // Runs last because the label reads the equipmentType set above.
        ConstructTypeString();                
    }

    //Construct a name and typeString from its base ItemData itself.
    void ConstructTypeString() {        
        if(itemType == ItemsManager.ItemType.Consumable) {            
            // Example: a War potion of size Large gives the key "POTION_WAR_LARGE". Small adds no
            // size, giving "POTION_WAR".
            string key = "POTION_" + potionType.ToString().ToUpper();
            if(potionSize != ItemsManager.PotionSize.Small) {
                key += "_" + potionSize.ToString().ToUpper();
            }                                    
            typeString = Localisation.LocString(key);            
        }
        else if(itemType == ItemsManager.ItemType.Equipment) {                
            string rarityKey = rarity.ToString().ToUpper();
            string typeKey = equipmentType.ToString().ToUpper();
            // An Invalid rarity or equipment type is shown as its raw upper-case name instead of
            // being looked up.
            if(rarity != ItemsManager.Rarity.Invalid) {
                typeString = Localisation.LocString(rarityKey, true);                
            }
            else {
                typeString = rarityKey;
            }
            // The label reads rarity then type, e.g. "Legendary Weapon".
            typeString += " ";
            if(equipmentType != ItemsManager.EquipmentType.Invalid) {
                typeString += Localisation.LocString(typeKey, true);
            }
            else {
                typeString += typeKey;
            }
        }
        else {
            typeString = Localisation.LocString(itemType.ToString().ToUpper());                        
        }                
    }

    //Load fragment data
    public void SetFragment(string newId, IdleNumber newQuantity) {
        fragmentId = newId;
        quantity = newQuantity;
    }    

    //Load currency data
    public void SetCurrency(ItemsManager.CurrencyType newType, IdleNumber newQuantity) {
        currencyType = newType;
        quantity = newQuantity;
        // Currency ids are the lower-case type name, while the icon path uses the type name as
        // written.
        itemId = newType.ToString().ToLower();
        // The quantity is part of the object name.
        name = "Currency_"+newType.ToString()+"_"+newQuantity.ToString()+"_data";
    }

    //Get the iconPath for this item
    private string IconPath() {
        if(itemType == ItemsManager.ItemType.Currency) {
            // Currency icons are found by currency type, not by itemId.
            return "Currency_"+currencyType.ToString();
        }
        else {
            return itemId;      
        }
    }
     
    //Raw icons are loaded for each item quality type, just like before.
    //Colormaps stay the same and can be reused. Raw icons will not be loaded 
    //until they are first requested. After being requested a single time, 
    //it will be cached.
    private Sprite colorMap = null;
    private Sprite rawIcon = null;        
    ItemsManager itemsManager;

    //Use the item resource fields to construct the path to the item's icon
    public Sprite LoadIcons(Item item) 
    {		
        // Fragments have no colour map, so their icon is never tinted.
        if(itemType == ItemsManager.ItemType.Fragment) {            
            colorMap = null;
            
            string portraitName = "Portrait_" + fragmentId + "_Evo";
            // Tries Evo1 to Evo3 and keeps the first icon found. rawIcon stays null if none of
            // them load.
            for(int i=1; i <= 3; i++) {
                string name = portraitName + i.ToString();
                rawIcon = itemsManager.LoadRawIcon(item, name);
                if(rawIcon != null) {
                    break;
                }
            }                        
        }
        else {            
            string resourcePath = IconPath();
            rawIcon = itemsManager.LoadRawIcon(item, resourcePath);  
            // The colour map sits beside the icon under a "_map" suffix. If it is missing, the
            // icon is returned untinted.
            resourcePath += "_map";
            colorMap = AssetsManager.GetSprite(resourcePath);
        }
        return rawIcon;        
    }

    public void SetQualityNames(List<string> newQuality) {
        // Keeps the caller's list rather than a copy.
        qualityNames = newQuality;
    }

    //Colourize an icon from the icon path
    public Sprite LoadColorizedIcon(Item item) {
        // rawIcon is loaded once and then reused on later calls.
        if(rawIcon == null) {
            rawIcon = LoadIcons(item);
            if(rawIcon == null) {
                return null;
            }
        }
        
        if(colorMap == null) {
            return rawIcon;
        }        

        int qualityInt = (int)item.quality;
        ItemsManager.Rarity rarity = item.rarity;
        ColorMap qualityMap = itemsManager.ColorMapForQuality(qualityInt);
        ColorMap rarityMap = itemsManager.ColorMapForRarity(rarity);
        Texture2D itemTexture = null;
        // Legacy items are tinted by rarity only. Other items get the quality tint first, and the
        // rarity pass then works on that result, so the order of the two passes matters.
        if(item.data.IsLegacy()) {            
            itemTexture = Textures.HueChangeWithMask(rawIcon.texture, colorMap.texture, rarityMap, false);            
        }
        else {            
            itemTexture = Textures.HueChangeWithMask(rawIcon.texture, colorMap.texture, qualityMap, true);
            itemTexture = Textures.HueChangeWithMask(itemTexture, colorMap.texture, rarityMap, false);            
        }
        // A new sprite is built from the tinted texture, with rawIcon as its source.
        return Textures.SpriteWithTextureAndSource(itemTexture, rawIcon);
    }
    
    //Is this a legacy item 
    public bool IsLegacy() {
        return rarity == ItemsManager.Rarity.Legacy;
    }
}
