/*
 * Holds an item's rolled affixes: prefix and suffix attribute definitions, a combined list of
 * both, and a list of roll values. The serializable stubs carry the saved form. FromStub resolves
 * each stub's description through ItemsManager to an ItemAttributesData and copies the roll values
 * as they are. Clone builds a pooled copy, and Clear empties all four lists so the object can be
 * reused.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ItemAttributesStub
{
    public List<ItemAttributesDataStub> prefixes = new List<ItemAttributesDataStub>();
    public List<ItemAttributesDataStub> suffixes = new List<ItemAttributesDataStub>();
    public List<ItemAttributesDataStub> attributes = new List<ItemAttributesDataStub>();
    public List<float> rollValues = new List<float>();    
}

[System.Serializable]
public class BeardyItemAttributesStub
{
    public List<ItemAttributesDataStub> prefixes = new List<ItemAttributesDataStub>();
    public List<ItemAttributesDataStub> suffixes = new List<ItemAttributesDataStub>();
    public List<ItemAttributesDataStub> attributes = new List<ItemAttributesDataStub>();
    public List<BeardyFloat> rollValues = new List<BeardyFloat>();
}
    
//Attributes of an item, generated on drop
public class ItemAttributes : MonoBehaviour
{
    //Lists of prefixs, suffixes, and all attributes
    public List<ItemAttributesData> prefixes = new List<ItemAttributesData>();
    public List<ItemAttributesData> suffixes = new List<ItemAttributesData>();
    public List<ItemAttributesData> attributes= new List<ItemAttributesData>();
    //The values rolled for each attribute
    public List<float> rollValues = new List<float>();    

    public void FromStub(BeardyItemAttributesStub stub, ItemsManager itemsManager)
    {
        // The BeardyFloat stub is first converted by ItemsManager into a plain-float stub, then
        // loaded by the overload below.
        ItemAttributesStub unstubbed_stub = ItemsManager.ShaveItemAttributesStubBeard(stub);

        FromStub(unstubbed_stub, itemsManager);
    }
    
    public void FromStub(ItemAttributesStub stub, ItemsManager itemsManager)
    {
        // This appends rather than replaces, so a reused object needs Clear first. Each prefix
        // goes into both prefixes and attributes, so attributes ends up ordered prefixes first,
        // then suffixes.
        foreach (ItemAttributesDataStub prefixStub in stub.prefixes)
        {
            ItemAttributesData prefix = itemsManager.AttributesDataFromDescription(prefixStub.description);
            prefixes.Add(prefix);
            attributes.Add(prefix);
        }
        foreach (ItemAttributesDataStub suffixStub in stub.suffixes)
        {
            ItemAttributesData suffix = itemsManager.AttributesDataFromDescription(suffixStub.description);
            suffixes.Add(suffix);
            attributes.Add(suffix);
        }
        rollValues.AddRange(stub.rollValues);
    }

    //Clone an itemAttrribute class object
    public ItemAttributes Clone() 
    {
        // Takes a GameObject from the pool and adds the component only when it is missing. The
        // lists on that component are then appended to, not replaced.
        GameObject go = Pooler.NewGameObject();
        ItemAttributes itemAttributes = go.GetComponent<ItemAttributes>();
        if(itemAttributes == null)itemAttributes = go.AddComponent<ItemAttributes>();
        itemAttributes.enabled = true;
        itemAttributes.name = name;
        foreach(ItemAttributesData data in prefixes) 
        {
            // The copy shares the same ItemAttributesData instances and rebuilds attributes as
            // prefixes then suffixes, in the same order as FromStub.
            itemAttributes.prefixes.Add(data);
            itemAttributes.attributes.Add(data);
        }
        foreach(ItemAttributesData data in suffixes) 
        {
            itemAttributes.suffixes.Add(data);
            itemAttributes.attributes.Add(data);
        }
        itemAttributes.rollValues.AddRange(rollValues);
        return itemAttributes;
    }

    //Clear itemAttribute class object of data
    public void Clear() 
    {
        // Only the lists are emptied; the ItemAttributesData objects they referenced are left
        // untouched.
        attributes.Clear();              
        prefixes.Clear();        
        suffixes.Clear();                   
        rollValues.Clear();       
    }
}
