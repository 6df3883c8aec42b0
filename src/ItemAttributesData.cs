using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemAttributesDataStub
{
    public string description;
    public string typeString;
    public ItemsManager.AttributesType type;
    public int minRarity;
    public float baseValue;
    public float scalingValue;
    
    public List<string> names;
}

//Attribute data class object, different that attribute class itself,
//it has all the information on how an attribute effects stats, scales,
//names
public class ItemAttributesData : MonoBehaviour
{    
    //The description, used for checking what the attribute is against 
    //item and player stats.
    public string description = string.Empty;
    public string typeString = string.Empty;
    public ItemsManager.AttributesType type;    
    public BeardyInt minRarity = 0;    
    //Its base stat value from lowest level player and item
    public BeardyFloat baseValue = 0;
    //A multiplier based on player and item level
    public BeardyFloat scalingValue = 0;
    
    //Names based on this attribute's rarity tier
    public List<string> names = new List<string>();

    //Clear data in an itemAttribute class object
    public void Clear()
    {        
        // Leaves every field as it is and only logs a warning.
        OurLog.LogWarning("Clearing object of type ItemAttributesData, but these objects are created at startup and are NOT recreated.");        
    }

    public void FromStub(ItemAttributesDataStub source)
    {
        description = source.description;
        typeString = source.typeString;
        type = source.type;
        minRarity = source.minRarity;
        baseValue = source.baseValue;
        scalingValue = source.scalingValue;
        // names is assigned by reference, so it is the same list as the stub's.
        names = source.names;
    }

    //Naming for this attributes, based on its tier of rarity
    public string NameFromValue(float value, ItemsManager manager) 
    {                            
        // Index 0 of the thresholds is never compared. Example: with thresholds [0, 0.3, 0.7], a
        // value of 0.5 gives names[1]. A value at or above the last threshold falls through to
        // the last name.
        for(int i=1; i < manager.attributeQualityThresholds.Count; i++) 
        {
            float threshold = manager.attributeQualityThresholds[i];
            if(value < threshold)
            {
                return names[i-1];
            }
        }
        return names[names.Count - 1];
    }

    //Get stat based on the attribute and it's roll value
    //If prefix, suffix, or attribute stat doesn't match this stat name, it will  
    //return 0 to apply no additional stat value
    public float StatFromName(string statName, int level, float roll)
    {
        string lowerCase = description.ToLower();
        bool match = false;
        // Matches an exact case-insensitive name. Any damage stat that is not a multiplier also
        // matches a "damage add" description.
        if(lowerCase == statName.ToLower())
        {
            match = true;
        }
        else if(statName.Contains("damage") && !statName.Contains("multi") &&  lowerCase.Contains("damage add"))
        {
            match = true;
        }
        if(!match)
        {
            return 0;
        }

        float value = baseValue;        
        // Speed gets one added to its base value before scaling.
        if(statName.ToLower() == "speed") value += 1;

        // A roll of 0.25 scales the stat by 1.25, and a roll of 0 leaves it unscaled.
        float rollMult = (1+roll);

        return (float)(DataManager.Stat(value, scalingValue, level) * rollMult);
    }    
}
