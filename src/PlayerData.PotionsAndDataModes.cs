/*
 * Merges the player's unused consumable item stubs so that each potion type and size appears once,
 * and declares the DataMode and DataType enums. StackPotionStubs reads the list through
 * GetUnusedItemStubs and keeps non-consumable stubs in their original order. It folds consumables
 * into a dictionary keyed by type, then by size. It then appends the merged potions after the
 * other stubs and writes the list back with SetUnusedItemStubs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public partial class PlayerData : MonoBehaviour
{
    void StackPotionStubs()
    {
        List<MelneroItemStub> itemStubs = GetUnusedItemStubs();
        // With a null or empty list there is nothing to merge, so the stored list is left as it
        // is.
        if (itemStubs == null || itemStubs.Count <= 0)
        {
            return;
        }

        List<MelneroItemStub> newUnusedStubs = new List<MelneroItemStub>();

        Dictionary<ItemsManager.PotionType, Dictionary<ItemsManager.PotionSize, MelneroItemStub>> dict =
            new Dictionary<ItemsManager.PotionType, Dictionary<ItemsManager.PotionSize, MelneroItemStub>>();

        foreach (MelneroItemStub stub in itemStubs)
        {
            if (stub.itemType != ItemsManager.ItemType.Consumable)
            {
                // not a potion, keep it out of the dictionary
                newUnusedStubs.Add(stub);
            }
            else
            {
                // this is a potion
                Dictionary<ItemsManager.PotionSize, MelneroItemStub> sizeDict = null;
                if (dict.ContainsKey(stub.potionType))
                {
                    sizeDict = dict[stub.potionType];
                }
                else
                {
                    sizeDict = new Dictionary<ItemsManager.PotionSize, MelneroItemStub>();
                }

                MelneroItemStub currentStub = null;
                if (sizeDict.ContainsKey(stub.potionSize))
                {
                    currentStub = sizeDict[stub.potionSize];
                    // A merge adds into the first stub seen for this type and size, changing that
                    // object in place. For example, quantities 2 then 3 leave one stub of 5, and
                    // the second stub is dropped from the result.
                    currentStub.quantity += stub.quantity;
                }
                else
                {
                    currentStub = stub;
                }

                sizeDict[stub.potionSize] = currentStub;
                dict[stub.potionType] = sizeDict;

                // This check runs after every consumable, merges included, so with potionsCheat
                // on, a stack of zero or less is raised to 1.
                if ((int)currentStub.quantity <= 0 && dataManager.potionsCheat)
                {
                    // give the player at least one
                    currentStub.quantity = 1;
                }
            }
        }

        // Potions come out in the dictionaries' enumeration order, grouped by type and then by
        // size, after all non-consumable stubs.
        foreach (KeyValuePair<ItemsManager.PotionType, Dictionary<ItemsManager.PotionSize, MelneroItemStub>> pair in dict)
        {
            foreach (KeyValuePair<ItemsManager.PotionSize, MelneroItemStub> pair2 in pair.Value)
            {
                MelneroItemStub stub = pair2.Value;
                newUnusedStubs.Add(stub);
            }
        }

        SetUnusedItemStubs(newUnusedStubs);
    }

    public enum DataMode
    {
        Offline,
        Online,
        Attacker,
        Defender,
        Invalid
    }

    public enum DataType
    {
        Invalid,
        Heroes,
        Stars,
        Gold,
        Gems,
        Keys
    }
}
