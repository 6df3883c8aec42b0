using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Plain-typed hero record. MelneroPlayerHeroData has the same field list, with wrapped values for
/// xp, level, evolution, skill levels, items, fragments, health, potions and unlocked.
/// </summary>
[System.Serializable]
public class PlayerHeroData
{
    public string                               id = null;
    public IdleNumber                           xp;
    public IdleNumber                           lifetimeXP;                                         // not saved, updated on campaign start - used for showing number available for level up
    public IdleNumber                           spentXP;
    public int                                  level = 0;
    public int                                  evolution = 0;
    public ItemsManager.Rarity                  rarity;
    public List<string>                         skillNames;
    public List<int>                            skillLevels;
    /// <summary>
    /// Uses ItemStub, while the wrapped hero record uses MelneroItemStub for the same list.
    /// </summary>
    public List<ItemStub>                       items;
    public List<string>                         viewedItems =               null;
    public int                                  fragments =                 0;
    public IdleNumber                           health;                                                 // only used for player heroes
    public List<string>                         potions =                   null;
    public bool                                 unlocked =                  false;
}

/// <summary>
/// Wrapped counterpart of PlayerHeroData, held in PlayerSaveData.heroData. lifetimeXP and spentXP
/// stay plain IdleNumber here.
/// </summary>
[System.Serializable]
public class MelneroPlayerHeroData
{
    public string                               id = null;
    public BeardyIdleNumber                     xp;
    public IdleNumber                           lifetimeXP;                                 // not saved, updated on campaign start - used for showing number available for level up
    public IdleNumber                           spentXP;
    /// <summary>
    /// level, evolution and fragments have no initializer here, unlike the zero initializers in
    /// PlayerHeroData, so they start at the wrapper's default.
    /// </summary>
    public BeardyInt                            level;
    public BeardyInt                            evolution;
    public ItemsManager.Rarity                  rarity;
    public List<string>                         skillNames;
    public List<BeardyInt>                      skillLevels;
    public List<MelneroItemStub>                 items;
    public List<string>                         viewedItems =       null;
    public BeardyInt                            fragments;
    public BeardyIdleNumber                     health;                                         // only used for player heroes
    public List<BeardyString>                   potions =           null;
    public BeardyBool                           unlocked;
}
