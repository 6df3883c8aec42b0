/*
 * Loads relic definitions from a TSV table into RelicItemData components and turns them into
 * multipliers and hero unlocks. ParseData has to run first, since every lookup scans itemsData.
 * Activation state lives in PlayerData: GetRelicItems rebuilds each item's activated flag from it,
 * and ActivateRelicItem writes to it and saves. Relic counts pass straight through to PlayerData.
 * The gem functions price relics with a per-relic cost that falls by a fixed step down to a
 * minimum.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class RelicsManager : MonoBehaviour
{
    public enum RelicEffect
    {
        SPBoost,
        Gold,
        SkillBoost,
        Hero,
        Invalid
    };

    public PlayerData playerData;
    public DataManager dataManager;
    public MissionsManager missionsManager;
    public Crusade crusade;
    public Merchant merchant;
    public ItemsManager itemsManager;
    public Relics relics;
    public HeroesManager heroesManager;

    /// <summary>
    /// Starts empty and grows only in CreateRelicDataFromData.
    /// </summary>
    public List<RelicItemData> itemsData =                  new List<RelicItemData>();

    /// <summary>
    /// Does nothing when no TSVParser is on the same GameObject, which leaves itemsData empty.
    /// </summary>
    public void ParseData()
    {
        TSVParser parser = GetComponent<TSVParser>();
        if (parser != null)
        {
            List<Dictionary<string, string>> data = parser.Parse();
            CreateRelicDataFromData(data);
        }
    }

    void CreateRelicDataFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> itemData = data[i];
            RelicItemData relic = CreateRelicFromData(itemData);
            if (relic == null)
            {
                continue;
            }

            itemsData.Add(relic);
            relic.gameObject.transform.SetParent(transform);
        }
    }

    /// <summary>
    /// Builds one relic from a row keyed by column name. A row whose ID is empty after Shave
    /// returns null, and its object is destroyed. Cost goes through int.Parse, so a non-numeric
    /// Cost throws.
    /// </summary>
    RelicItemData CreateRelicFromData(Dictionary<string, string> data)
    {
        GameObject relicObject = Pooler.NewGameObject();
        RelicItemData relic = relicObject.GetComponent<RelicItemData>();
        if (relic == null)
        {
            relic = relicObject.AddComponent<RelicItemData>();
        }
        relic.enabled = true;

        relic.id = (BeardyString)TSVParser.SafelyGetDataString(data, "ID");
        if (relic.id.Shave().Length <= 0)
        {
            Pooler.DestroyUnpooled(relicObject);
            return null;
        }

        relic.cost = (BeardyInt)int.Parse(TSVParser.SafelyGetDataString(data, "Cost", "0"));
        relic.description = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Description"));
        relic.activated = false;

        string effect = TSVParser.SafelyGetDataString(data, "Effect Type");
        // Effect Type is matched case-insensitively. The three multiplier types read Effect Value
        // as a float, while Hero and unknown types keep it as a string.
        bool useFloatEffect = true;
        if (effect.ToLower() == "damage_multi")
        {
            relic.effect = RelicEffect.SkillBoost;
        }
        else if (effect.ToLower() == "experience_multi")
        {
            relic.effect = RelicEffect.SPBoost;
        }
        else if (effect.ToLower() == "experience_gold")
        {
            relic.effect = RelicEffect.Gold;
        }
        else if (effect.ToLower() == "hero")
        {
            relic.effect = RelicEffect.Hero;
            useFloatEffect = false;
        }
        else
        {
            relic.effect = RelicEffect.Invalid;
            useFloatEffect = false;
        }

        if (useFloatEffect)
        {
            // Uses the invariant culture so a value like 1.5 parses the same under any device
            // locale. A missing value becomes 1.0.
            relic.effectValueFloat = (BeardyFloat)float.Parse(TSVParser.SafelyGetDataString(data, "Effect Value", "1.0"), CultureInfo.InvariantCulture);
        }
        else
        {
            relic.effectValueString = (BeardyString)TSVParser.SafelyGetDataString(data, "Effect Value");
        }

        return relic;
    }

    /// <summary>
    /// Refreshes the activated flags first, then returns a new list holding the same RelicItemData
    /// objects.
    /// </summary>
    public List<RelicItemData> GetRelicItems()
    {
        GetPlayerData();

        List<RelicItemData> itemDataCopy = new List<RelicItemData>();
        itemDataCopy.AddRange(itemsData);
        return itemDataCopy;
    }

    public RelicItemData RelicItemFromId(string relicItemId)
    {
        foreach (RelicItemData item in itemsData)
        {
            if (item.id == (BeardyString)relicItemId)
            {
                return item;
            }
        }

        return null;
    }

    void GetPlayerData()
    {
        foreach (RelicItemData item in itemsData)
        {
            item.activated = false;
        }

        List<string> activated = playerData.GetActivatedRelicItems();
        if (activated != null)
        {
            foreach (string relicId in activated)
            {
                RelicItemData item = RelicItemFromId(relicId);
                if (item == null)
                {
                    continue;
                }

                item.activated = true;
            }
        }
    }

    public void ActivateRelicItem(string itemId)
    {
        RelicItemData item = RelicItemFromId(itemId);
        if (item == null)
        {
            return;
        }

        ActivateRelicItem(item);
    }

    /// <summary>
    /// An item that is already activated returns early, so there is no second PlayerData write,
    /// hero unlock or save.
    /// </summary>
    public void ActivateRelicItem(RelicItemData relicItem)
    {
        if (relicItem.activated)
        {
            return;
        }

        relicItem.activated = true;
        playerData.ActivateRelicItem((string)relicItem.id);
        if (relicItem.effect == RelicEffect.Hero)
        {
            heroesManager.MakeHeroAvailable((string)relicItem.effectValueString);
        }

        dataManager.Save();
    }

    public void DeactivateRelicItem(RelicItemData relicItem)
    {
        playerData.DeactivateRelicItem((string)relicItem.id);
        if (relicItem.effect == RelicEffect.Hero)
        {
            heroesManager.MakeHeroUnavailable((string)relicItem.effectValueString);
        }
    }

    public int GetInactiveRelics()
    {
        return playerData.GetInactiveRelics();
    }

    public int GetAvailableRelics()
    {
        return playerData.GetAvailableRelics();
    }

    public List<int> GetAllocatedRelics()
    {
        return playerData.GetAllocatedRelics();
    }

    public void SetAvailableRelics(int available)
    {
        playerData.SetAvailableRelics(available);
    }

    public void SetAllocatedRelics(List<int> allocated)
    {
        playerData.SetAllocatedRelics(allocated);
    }

    /// <summary>
    /// Adds up a per-relic cost that starts at G_ActivateRelic and falls by
    /// C_RelicGemsCostReduction while it is above G_ActivateRelicMinimum, then rounds up. With cost
    /// 10, minimum 7 and reduction 1.5, four relics cost 10 + 8.5 + 7 + 7 = 32.5, returned as 33.
    /// </summary>
    public int GemsCostForRelics(int numRelics)
    {
        float gemCost = DataManager.IntConstants["G_ActivateRelic"];
        float gemMinimum = DataManager.IntConstants["G_ActivateRelicMinimum"];
        float gemReduction = DataManager.FloatConstants["C_RelicGemsCostReduction"];

        float totalGemCost = 0;
        for (int i = 0; i < numRelics; i++)
        {
            totalGemCost += gemCost;
            if (gemCost > gemMinimum)
            {
                gemCost -= gemReduction;
            }
            else
            {
                gemCost = gemMinimum;
            }
        }

        int roundedGemCost = (int)totalGemCost;
        float remainder = totalGemCost - (float)roundedGemCost;
        if (remainder > 0.0f)
        {
            roundedGemCost++;
        }

        return roundedGemCost;
    }

    /// <summary>
    /// Inverse of GemsCostForRelics: buys relics greedily while whole gems remain and cover the
    /// current cost. With the same numbers, 33 gems fall to 23, 14.5, 7.5 and 0.5, giving 4 relics.
    /// </summary>
    public int GetRelicsForGems(int numGems)
    {
        float gemsLeft = numGems;

        float gemCost = DataManager.IntConstants["G_ActivateRelic"];
        float gemMinimum = DataManager.IntConstants["G_ActivateRelicMinimum"];
        float gemReduction = DataManager.FloatConstants["C_RelicGemsCostReduction"];

        int numRelicsActivated = 0;
        while (Mathf.FloorToInt(gemsLeft) > 0)
        {
            if (gemsLeft < gemCost)
            {
                break;
            }

            gemsLeft -= gemCost;
            numRelicsActivated++;
            if (gemCost > gemMinimum)
            {
                gemCost -= gemReduction;
            }
            else
            {
                gemCost = gemMinimum;
            }
        }

        return numRelicsActivated;
    }

    /// <summary>
    /// Moves numRelics from the inactive count to the available count, and resets game progress
    /// only when doReset is set.
    /// </summary>
    public void ActivateRelics(int numRelics, bool doReset)
    {
        playerData.AddAvailableRelics(numRelics);
        playerData.RemoveInactiveRelics(numRelics);
        if (!doReset)
        {
            return;
        }

        dataManager.ResetGameProgress(true);
    }

    public void DeactivateRelicItems()
    {
        foreach (RelicItemData item in itemsData)
        {
            DeactivateRelicItem(item);
        }
    }

    /// <summary>
    /// The constant name is built from the enum value, for example
    /// C_RelicEffectMultiplierAmountGold. A missing key returns 0, which makes AssignedMultiplier
    /// 1.
    /// </summary>
    public float ActiveRelicsEffectMultiplier(RelicEffect type)
    {
        string key = "C_RelicEffectMultiplierAmount" + type.ToString();

        if (!DataManager.FloatConstants.ContainsKey(key))
        {
            return 0.0f;
        }

        float amount = DataManager.FloatConstants[key];
        return amount;
    }

    /// <summary>
    /// Reads the allocated count at the effect's enum position (SPBoost 0, Gold 1, SkillBoost 2,
    /// Hero 3). For example, an amount of 0.1 with 3 allocated gives 1.3. A list too short for the
    /// index gives 1.
    /// </summary>
    public float AssignedMultiplier(RelicEffect effect)
    {
        float multiplier = 1.0f;

        List<int> allocated = GetAllocatedRelics();
        int index = (int)effect;
        if (index < 0 || index >= allocated.Count)
        {
            return multiplier;
        }

        int numAllocated = allocated[index];
        multiplier = 1.0f + (ActiveRelicsEffectMultiplier(effect) * numAllocated);
        return multiplier;
    }

    /// <summary>
    /// Multiplies the effectValueFloat of each activated item with this effect, using the flags
    /// just refreshed. With no such item the result is 1.
    /// </summary>
    public float PurchasedMultiplier(RelicEffect effect)
    {
        float multiplier = 1.0f;

        List<RelicItemData> itemsData = GetRelicItems();
        foreach (RelicItemData item in itemsData)
        {
            if (!item.activated)
            {
                continue;
            }

            if (item.effect != effect)
            {
                continue;
            }

            multiplier *= (float)item.effectValueFloat;
        }

        return multiplier;
    }

    /// <summary>
    /// For example, assigned 1.3 and one bought relic of 1.5 give 1.95.
    /// </summary>
    public float ActiveMultiplier(RelicEffect effect)
    {
        float multiplier = AssignedMultiplier(effect);
        multiplier *= PurchasedMultiplier(effect);
        return multiplier;
    }

    /// <summary>
    /// Includes every Hero relic, activated or not.
    /// </summary>
    public List<string> RelicHeroes()
    {
        List<string> heroIds = new List<string>();

        List<RelicItemData> itemsData = GetRelicItems();
        foreach (RelicItemData item in itemsData)
        {
            if (item.effect != RelicEffect.Hero)
            {
                continue;
            }

            heroIds.Add((string)item.effectValueString);
        }

        return heroIds;
    }
}
