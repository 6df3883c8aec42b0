/*
 * Loads hero, stat and attack-timing rows from tab-separated tables into HeroData and StatData
 * components, then answers queries about the hero roster, such as lookups by id, filtered and
 * level-sorted lists, the current team, random picks and unlock counts. ParseData must run first:
 * it reads constants, then attack times, then heroes, because each hero row pulls its attack
 * timings while it is built. Lock, unlock and fragment state lives on each HeroData and in
 * PlayerData; the methods here combine the two and push counts to the notification icon. Portrait
 * and prefab caches are plain dictionaries filled and cleared by callers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

public class HeroesManager : MonoBehaviour
{
    public PlayerData playerData;
    public DataManager dataManager;
    public SkillsManager skills;
    public ItemsManager itemsManager;
    public RelicsManager relicsManager;
    public OnlineClient onlineClient;
    public NotificationIcon notificationIcon;

    public HeroData currentHero;
    public TSVParser statsParser;
    public TSVParser attackTimesParser;
    /// <summary>
    /// Every hero row that was enabled and built without error, in table order; most lookups scan
    /// it linearly.
    /// </summary>
    public List<HeroData> list = new List<HeroData>();
    /// <summary>
    /// The current hero team, kept as a separate list from the full roster.
    /// </summary>
    public List<HeroData> current = new List<HeroData>();
    public List<StatData> statDataList = new List<StatData>();
    /// <summary>
    /// Impact times in seconds per attack, keyed by lower-cased character id.
    /// </summary>
    public Dictionary<string, List<float>> attackTimes = new Dictionary<string, List<float>>();

    /// <summary>
    /// Evolution values read from numbered constants, in constant order; ModelEvolutionLevel maps
    /// an evolution onto them.
    /// </summary>
    List<int> modelEvolutionBreakpoints = new List<int>();
    Dictionary<ItemsManager.Rarity, int> rarityTokensRequired = new Dictionary<ItemsManager.Rarity, int>();
    Dictionary<string, GameObject> characterPrefabs = new Dictionary<string, GameObject>();
    Dictionary<string, Sprite> portraits = new Dictionary<string, Sprite>();
    Dictionary<string, Sprite> greyPortraits = new Dictionary<string, Sprite>();
    static Dictionary<string, Shader> characterShaders = new Dictionary<string, Shader>();

    /// <summary>
    /// Constants come first because attack times need the frames-per-second constant. Attack times
    /// must be loaded before heroes, since CreateHeroFromData reads them through
    /// GetAttackTimesForCharacter. Each parser is optional; the hero table comes from a TSVParser
    /// on this same GameObject.
    /// </summary>
    public void ParseData()
    {
        GetConstants();

        if (attackTimesParser != null)
        {
            List<Dictionary<string, string>> attackTimesData = attackTimesParser.Parse();
            CreateAttackTimesFromData(attackTimesData);
        }

        TSVParser heroesParser = GetComponent<TSVParser>();
        if (heroesParser != null)
        {
            List<Dictionary<string, string>> heroesData = heroesParser.Parse();
            CreateHeroesFromData(heroesData);
        }

        if (statsParser != null)
        {
            List<Dictionary<string, string>> statsData = statsParser.Parse();
            CreateStatsFromData(statsData);
        }
    }

    /// <summary>
    /// Rows that CreateHeroFromData rejects are skipped. Heroes are parented under this manager,
    /// and InitHeroes runs only once every row is built, so each hero is initialised against the
    /// complete list.
    /// </summary>
    void CreateHeroesFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> dataLine = data[i];
            HeroData hero = CreateHeroFromData(dataLine);
            if (hero == null)
            {
                continue;
            }

            list.Add(hero);
            hero.gameObject.transform.SetParent(transform);
        }

        InitHeroes();
    }

    void InitHeroes()
    {
        for (int i = 0; i < list.Count; i++)
        {
            HeroData hero = list[i];
            hero.Init(skills, this, playerData, dataManager);
            hero.CreateCharacterData();
        }
    }

    /// <summary>
    /// Returns null, and destroys any object it made, when the row is disabled, has a blank id or
    /// its character data fails to build. Numeric columns fall back to defaults such as one
    /// fragment required or evolution level 1 when absent, and floats parse with the invariant
    /// culture, so a decimal point is expected whatever the device locale.
    /// </summary>
    HeroData CreateHeroFromData(Dictionary<string, string> data)
    {
        // check to see if hero is enabled
        string enabled = TSVParser.SafelyGetDataString(data, "Enabled");
        if (!StringHelper.ParseBool(enabled))
        {
            return null;
        }

        GameObject heroGO = Pooler.NewGameObject();
        HeroData hero = heroGO.GetComponent<HeroData>();
        if (hero == null)
            hero = heroGO.AddComponent<HeroData>();

        hero.enabled = true;
        hero.id = TSVParser.SafelyGetDataString(data, "Hero ID");

        // might as well quit now
        if (hero.id.Shave().Length <= 0)
        {
            Pooler.DestroyUnpooled(heroGO);
            return null;
        }

        // Character data is created before the rest of the row is read, because
        // characterData.CreateFromData near the end depends on it.
        hero.CreateCharacterData();

        hero.heroName = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Hero Name"));
        hero.flavourText = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Flavour Text"));
        hero.locationString = TSVParser.SafelyGetDataString(data, "LocationString");
        hero.fragmentsRequired = int.Parse(TSVParser.SafelyGetDataString(data, "Fragments Required", "1"));
        hero.fragmentCount = int.Parse(TSVParser.SafelyGetDataString(data, "Fragment Count", "1"));
		hero.initialFragmentCount = hero.fragmentCount;
        hero.startingEvoLevel = int.Parse(TSVParser.SafelyGetDataString(data, "StartingEvoLevel", "1"));
        hero.startingXP = float.Parse(TSVParser.SafelyGetDataString(data, "StartingXP", "0.0"), CultureInfo.InvariantCulture);
        string availableStart = TSVParser.SafelyGetDataString(data, "AvailableStart");
        // Seasonal dates are stored without a year, so "/" and the current year are appended
        // before parsing. A hero with no AvailableStart gets Epoch for both bounds, which
        // SeasonalHeroAvailable treats as always available.
        if (!string.IsNullOrEmpty(availableStart))
        {
            string availableEnd = TSVParser.SafelyGetDataString(data, "AvailableEnd");
            string yearString = "/" + UnbiasedTime.Instance.Now().Year.ToString();
            hero.seasonalStart = TimeManager.ParseDateTime(availableStart + yearString).ToUniversalTime();
            hero.seasonalEnd = TimeManager.ParseDateTime(availableEnd + yearString).ToUniversalTime();
        }
        else
        {
            hero.seasonalStart = TimeManager.Epoch();
            hero.seasonalEnd = TimeManager.Epoch();
        }

        hero.hatchesIntoHeroId = TSVParser.SafelyGetDataString(data, "HatchesInto");
        hero.hatchesFromHeroId = TSVParser.SafelyGetDataString(data, "HatchesFrom");
        hero.hatchFeedFrequencySeconds = int.Parse(TSVParser.SafelyGetDataString(data, "FeedFrequency", "-1"));
        hero.hatchFeedType = itemsManager.PotionTypeFromString(TSVParser.SafelyGetDataString(data, "HatchFeed"));
                        
        string gearString = TSVParser.SafelyGetDataString(data, "StartingGear", string.Empty);
        hero.startingGear = ParseStartingGear(gearString);

        hero.backgroundColor = ColorHelper.HexToRGB(TSVParser.SafelyGetDataString(data, "Color", string.Empty));
        hero.scaling = float.Parse(TSVParser.SafelyGetDataString(data, "Scaling", "1.0"), CultureInfo.InvariantCulture);
        hero.yPosition = float.Parse(TSVParser.SafelyGetDataString(data, "Y Position", "0.0"), CultureInfo.InvariantCulture);
        hero.rotation = float.Parse(TSVParser.SafelyGetDataString(data, "Rotation", "0.0"), CultureInfo.InvariantCulture);
        string specialAvail = TSVParser.SafelyGetDataString(data, "Special Availability");
        hero.specialAvailability = StringHelper.ParseBool(specialAvail);
        string canBuy = TSVParser.SafelyGetDataString(data, "CanBuy");
        hero.canBuySolo = StringHelper.ParseBool(canBuy);
        string giftable = TSVParser.SafelyGetDataString(data, "Giftable");
        hero.giftable = StringHelper.ParseBool(giftable);

        // The rarity name matches enum names without regard to case; when nothing matches,
        // startingRarity keeps its existing value.
        string startingRarity = TSVParser.SafelyGetDataString(data, "StartingRarity").ToLower();
        foreach (ItemsManager.Rarity rarity in System.Enum.GetValues(typeof(ItemsManager.Rarity)))
        {
            if (rarity.ToString().ToLower() == startingRarity)
            {
                hero.startingRarity = rarity;
                break;
            }
        }

        // The attack-time list handed over is already padded to the maximum evolution count.
        if (!hero.characterData.CreateFromData(hero.id, data, playerData, itemsManager, this, GetAttackTimesForCharacter(hero.id)))
        {
            Pooler.DestroyUnpooled(heroGO);
            return null;
        }

        return hero;
    }

    /// <summary>
    /// Returns one entry per equip slot, with null where no starting item is given. Item ids are
    /// separated by ';'. Ids that resolve to no stub or item data are skipped, and a later item for
    /// the same slot replaces an earlier one.
    /// </summary>
    List<MelneroItemStub> ParseStartingGear(string gearString)
    {
        int EQUIP_SLOTS = DataManager.IntConstants["C_NumEquipSlots"];
        List<MelneroItemStub> itemStubs = new List<MelneroItemStub>();
        for (int i = 0; i < EQUIP_SLOTS; i++)
            itemStubs.Add(null);

        if (gearString == null || gearString.Length <= 0)
        {
            return itemStubs;
        }

        string[] gearIDs = gearString.Split(';');
        if (gearIDs.Length <= 0)
            gearIDs[0] = gearString;

        foreach (string gearID in gearIDs)
        {
            MelneroItemStub itemStub = itemsManager.ItemStubFromString(ItemsManager.ItemType.Equipment, gearID);
            if (itemStub == null)
                continue;
            string itemDataId = itemStub.itemDataId;
            ItemData itemData = itemsManager.GetItemDataFromId(itemDataId);
            if (itemData == null)
                continue;
            string itemSlot = itemData.slot;
            // Slot names are mapped onto constant names. A slot containing "Hand" and "2", such as
            // "Hand2", maps to Offhand; any other "Hand" slot maps to Weapon, and "Trinket" maps
            // to Accessory. The final slot index then comes from the matching C_EquipSlot
            // constant.
            if (itemSlot.Contains("Hand"))
            {
                if (itemSlot.Contains("2"))
                    itemSlot = "Offhand";
                else
                    itemSlot = "Weapon";
            }
            else if (itemSlot == "Trinket")
                itemSlot = "Accessory";

            string slotConstID = "C_EquipSlot" + itemSlot;
            // A slot with no matching constant is ignored instead of throwing.
            if (!DataManager.IntConstants.ContainsKey(slotConstID))
                continue;
            int slotID = DataManager.IntConstants[slotConstID];
            itemStubs[slotID] = itemStub;
        }

        return itemStubs;
    }

    void CreateStatsFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> dataLine = data[i];
            CreateStatFromData(dataLine);
        }
    }

    /// <summary>
    /// GroupID defaults to -1, so a row without a usable group is discarded and its object
    /// destroyed.
    /// </summary>
    void CreateStatFromData(Dictionary<string, string> data)
    {
        GameObject statGO = Pooler.NewGameObject();
        StatData stat = statGO.GetComponent<StatData>();
        if (stat == null)
            stat = statGO.AddComponent<StatData>();

        stat.enabled = true;
        stat.statId = TSVParser.SafelyGetDataString(data, "StatID");
        stat.groupId = int.Parse(TSVParser.SafelyGetDataString(data, "GroupID", "-1"));
        if (stat.groupId <= -1)
        {
            Pooler.DestroyUnpooled(statGO);
            return;
        }
        stat.statName = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Name"));
        stat.setColorFromHexString(TSVParser.SafelyGetDataString(data, "Color"));
        stat.description = TSVParser.SafelyGetDataString(data, "Description");

        // The GameObject is named after the stat id, which makes entries easy to spot in the scene
        // hierarchy.
        stat.name = stat.statId;

        stat.transform.SetParent(statsParser.transform);

        statDataList.Add(stat);
    }

    /// <summary>
    /// Reads the columns "Attack1 Impact Time", "Attack2 Impact Time" and so on until the first
    /// missing number. Each value is given in animation frames and divided by
    /// C_AnimFramesPerSecond, so 15 frames at 30 fps becomes 0.5 seconds. A later row with the same
    /// character id replaces an earlier one.
    /// </summary>
    void CreateAttackTimesFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> dataLine = data[i];
            string characterId = TSVParser.SafelyGetDataString(dataLine, "CharacterID").ToLower();
            List<float> timings = new List<float>();
            int index = 1;
            string attackTimingKey = "Attack" + index.ToString() + " Impact Time";
            while (dataLine.ContainsKey(attackTimingKey))
            {
                float time = float.Parse(TSVParser.SafelyGetDataString(dataLine, attackTimingKey, "0.0"), CultureInfo.InvariantCulture);
                time /= (float)DataManager.FloatConstants["C_AnimFramesPerSecond"];
                timings.Add(time);
                index++;
                attackTimingKey = "Attack" + index.ToString() + " Impact Time";
            }

            attackTimes[characterId] = timings;
        }
    }

    /// <summary>
    /// Both collections are cleared first, so a repeated parse does not duplicate entries.
    /// Breakpoint constants are numbered from 1 and read until the first gap; a rarity with no
    /// token constant is left out of the dictionary.
    /// </summary>
    void GetConstants()
    {
        modelEvolutionBreakpoints.Clear();
        rarityTokensRequired.Clear();
        int i = 1;
        while (true)
        {
            string evoBreakpointKey = "C_HeroModelEvoBreakpoints" + i.ToString();
            if (!DataManager.IntConstants.ContainsKey(evoBreakpointKey))
            {
                break;
            }

            modelEvolutionBreakpoints.Add(DataManager.IntConstants[evoBreakpointKey]);
            ++i;
        }          

        foreach (ItemsManager.Rarity rarity in System.Enum.GetValues(typeof(ItemsManager.Rarity)))
        {
            string tokenKey = "C_HeroRarirtyFragsRequired" + rarity.ToString();
            if (!DataManager.IntConstants.ContainsKey(tokenKey))
            {
                continue;
            }

            rarityTokensRequired[rarity] = DataManager.IntConstants[tokenKey];
        }
    }

    /// <summary>
    /// Returns a new list, so callers can reorder or filter it without touching the roster.
    /// </summary>
    public List<HeroData> Heroes()
    {
        List<HeroData> heroList = null;
        if (list != null && list.Count > 0)
        {
            heroList = new List<HeroData>(list);
        }
        else
        {
            heroList = new List<HeroData>();
        }
        return heroList;
    }

    /// <summary>
    /// Comparison ignores case on both sides; the first match wins, and null is returned when no
    /// hero matches.
    /// </summary>
    public HeroData HeroFromId(string heroId)
    {
        heroId = heroId.ToLower();

        foreach (HeroData hero in list)
        {
            if (hero.id.ToLower() == heroId)
            {
                return hero;
            }
        }

        return null;
    }

    /// <summary>
    /// Ids that match no hero are dropped without any error.
    /// </summary>
    public void SetCurrentHeroes(List<string> newIds)
    {
        List<HeroData> newCurrent = new List<HeroData>();
        foreach (string heroId in newIds)
        {
            HeroData hero = HeroFromId(heroId);
            if (hero != null)
            {
                newCurrent.Add(hero);
            }
        }

        SetCurrentHeroes(newCurrent);
    }

    /// <summary>
    /// Copies the heroes into the existing current list instead of replacing it, so other code
    /// holding that list object sees the change.
    /// </summary>
    public void SetCurrentHeroes(List<HeroData> newCurrent)
    {
        current.Clear();
        foreach (HeroData hero in newCurrent)
        {
            current.Add(hero);
        }
    }

    /// <summary>
    /// When the team is empty in online mode, it is filled lazily from the player's online heroes.
    /// The result is a fresh list with null entries removed.
    /// </summary>
    public List<HeroData> GetCurrentHeroes()
    {
        if (current.Count <= 0 && playerData.GetDataMode() == PlayerData.DataMode.Online)
        {
            SetCurrentHeroes(playerData.GetOnlineHeroes());
        }

        List<HeroData> heroList = new List<HeroData>();
        for (int i = 0; i < current.Count; i++)
        {
            HeroData hero = current[i];
            if (hero == null)
            {
                continue;
            }

            heroList.Add(hero);
        }

        return heroList;
    }

    public void SetCurrentHero(HeroData newCurrentHero)
    {
        currentHero = newCurrentHero;
    }

    public HeroData GetCurrentHero()
    {
        return currentHero;
    }

    /// <summary>
    /// Sorts in place and returns the same list, highest level first, because hero2 is compared
    /// against hero1. For example, levels 3 and 7 come out as 7, 3. List.Sort is not stable, so
    /// heroes of equal level may appear in any order.
    /// </summary>
    List<HeroData> SortHeroListByLevel(List<HeroData> heroList)
    {
        heroList.Sort(delegate(HeroData hero1, HeroData hero2) 
            {
                int hero1Level = playerData.HeroLevel(hero1.id);
                return playerData.HeroLevel(hero2.id).CompareTo(hero1Level);
            });
        return heroList;
    }

    /// <summary>
    /// Same descending order, but using the stored level field instead of asking PlayerData.
    /// </summary>
    public static List<MelneroPlayerHeroData> SortHeroListByLevel(List<MelneroPlayerHeroData> heroList)
    {
        heroList.Sort(delegate (MelneroPlayerHeroData hero1, MelneroPlayerHeroData hero2)
        {
            int hero1Level = hero1.level;
            return ((int)hero2.level).CompareTo(hero1Level);
        });
        return heroList;
    }

    public List<HeroData> ListSortedByLevel()
    {
        return ListSortedByLevel(false);
    }

    /// <summary>
    /// Skips heroes outside their seasonal window. A hero that hatches into another is left out
    /// when includeHatchable is false, or when its evolved form is already unlocked. A hero hatched
    /// from another appears only once it is unlocked. With availableOnly set, every locked hero is
    /// skipped.
    /// </summary>
    public List<HeroData> ListSortedByLevel(bool availableOnly, bool includeHatchable = true)
    {
        List<HeroData> heroList = new List<HeroData>();
        foreach(HeroData hero in list)
        {
            if(!SeasonalHeroAvailable(hero))
            {
                continue;
            }
            
            if (!string.IsNullOrEmpty(hero.hatchesIntoHeroId))
            {
                if (!includeHatchable)
                {
                    continue;
                }
                else
                {
                    HeroData evoHero = HeroFromId(hero.hatchesIntoHeroId);
                    if(evoHero != null && evoHero.Unlocked())
                    {
                        continue;
                    }
                }
            }

            if(!string.IsNullOrEmpty(hero.hatchesFromHeroId))
            {
                if(!hero.Unlocked())
                {
                    continue;
                }
            }

            if (availableOnly && !hero.Unlocked())
            {
                continue;
            }

            heroList.Add(hero);
        }

        return SortHeroListByLevel(heroList);
    }


    /// <summary>
    /// Keeps the order of the online id list before sorting; ids must match exactly, including
    /// case, unlike HeroFromId.
    /// </summary>
    public List<HeroData> OnlineHeroesSortedByLevel()
    {
        List<HeroData> heroList = new List<HeroData>();

        List<string> onlineHeroIds = playerData.GetOnlineHeroes();
        if (onlineHeroIds == null)
        {
            return heroList;
        }

        foreach (string onlineHeroId in onlineHeroIds)
        {
            foreach (HeroData hero in list)
            {
                if (hero.id == onlineHeroId)
                {
                    heroList.Add(hero);
                    break;
                }
            }
        }

        return SortHeroListByLevel(heroList);
    }

    /// <summary>
    /// Returns null both when PlayerData has no busy list and when no busy id matches a hero, never
    /// an empty list.
    /// </summary>
    public List<HeroData> BusyHeroes()
    {
        List<string> busyIds = playerData.BusyHeroes();
        if (busyIds == null)
            return null;

        List<HeroData> heroList = new List<HeroData>();
        foreach (string busyId in busyIds)
        {
            foreach (HeroData hero in list)
            {
                if (hero.id == busyId)
                {
                    heroList.Add(hero);
                }
            }
        }

        if (heroList.Count <= 0)
            return null;

        return heroList;
    }

    /// <summary>
    /// In online mode, only heroes on the player's online list are counted; offline, every unlocked
    /// hero counts.
    /// </summary>
    public int NumUnlockedHeroes()
    {
        bool dataIsOnline = false;
        if (playerData.GetDataMode() == PlayerData.DataMode.Online)
        {
            dataIsOnline = true;
        }

        List<string> onlineHeroIds = playerData.GetOnlineHeroes();

        // count how many unlocked
        int count = 0;
        foreach (HeroData hero in list)
        {
            if (dataIsOnline)
            {
                if (!onlineHeroIds.Contains(hero.id))
                {
                    continue;
                }
            }

            if (hero.Unlocked())
            {
                count++;
            }
        }

        return count;
    }

    /// <summary>
    /// A shallow copy of the whole roster, including locked and out-of-season heroes.
    /// </summary>
    public List<HeroData> InitialHeroes()
    {
        List<HeroData> heroList = new List<HeroData>();
        heroList.AddRange(list);
        return heroList;
    }

    public void ClearPortraits()
    {
        portraits.Clear();
        greyPortraits.Clear();
    }

    /// <summary>
    /// Coloured and greyscale portraits are cached separately under the same name; a miss returns
    /// null so the caller can load and store one.
    /// </summary>
    public Sprite GetHeroPortrait(string portraitName, bool greyscale)
    {
        Dictionary<string, Sprite> dict = portraits;
        if (greyscale)
            dict = greyPortraits;

        if (!dict.ContainsKey(portraitName))
        {
            return null;
        }

        return dict[portraitName];
    }

    public void SetHeroPortrait(string portraitName, Sprite portrait, bool greyscale)
    {
        Dictionary<string, Sprite> dict = portraits;
        if (greyscale)
            dict = greyPortraits;

        dict[portraitName] = portrait;
    }

    public void ClearPrefabs()
    {
        characterPrefabs.Clear();
    }

    public GameObject GetCharacterPrefab(string prefabName)
    {
        if (!characterPrefabs.ContainsKey(prefabName))
        {
            return null;
        }

        return characterPrefabs[prefabName];
    }

    public void SetCharacterPrefab(string prefabName, GameObject prefab)
    {
        characterPrefabs[prefabName] = prefab;
    }


    /// <summary>
    /// Scans breakpoints from the last one down and returns the 1-based position of the first
    /// breakpoint met. For example, with breakpoints 1, 3 and 5, an evolution of 4 returns 2; an
    /// evolution below every breakpoint, or an empty list, returns 1.
    /// </summary>
    public int ModelEvolutionLevel(int heroEvolution)
    {
        for (int i = modelEvolutionBreakpoints.Count - 1; i >= 0; --i)
        {
            int evoBreakpoint = modelEvolutionBreakpoints[i];
            if (heroEvolution >= evoBreakpoint)
            {
                return i + 1; // api starts at 1
            }
        }

        return 1;
    }

    public void ClearData()
    {
        foreach (HeroData hero in list)
        {
            hero.Clear();
        }
    }

    /// <summary>
    /// Each hero is treated as locked unless its id appears among the relic heroes. The hero count
    /// and the fragment notification are refreshed only after all heroes have loaded their data.
    /// </summary>
    public void GetHeroData(bool getFragments)
    {
        List<string> relicHeroIds = relicsManager.RelicHeroes();
        foreach (HeroData hero in list)
        {
            bool locked = true;
            foreach (string id in relicHeroIds)
            {
                if (hero.id == id)
                {
                    locked = false;
                    break;
                }
            }

            hero.GetData(getFragments, locked);
        }

        RefreshHeroesCount();
        CheckFragmentsToUnlock();
    }

    public void AddHeroFragment(string heroId)
    {
        AddHeroFragment(heroId, 1);
    }

    /// <summary>
    /// Unknown ids are ignored.
    /// </summary>
    public void AddHeroFragment(string heroId, int numFragments)
    {
        HeroData hero = HeroFromId(heroId);
        if (hero == null)
        {
            return;
        }

        hero.AddFragment(numFragments);
    }

    /// <summary>
    /// Pushes the number of unlocked heroes across the whole roster to PlayerData.
    /// </summary>
    public void RefreshHeroesCount()
    {
        int numHeroes = 0;
        foreach (HeroData hero in list)
        {
            if (hero.Unlocked())
            {
                numHeroes++;
            }
        }

        playerData.SetHeroes(numHeroes);
    }

    /// <summary>
    /// Picks from the whole roster, locked and unlocked alike.
    /// </summary>
    public string GetRandomFragmentId()
    {
        int randomIndex = RandomHelper.Range(0, list.Count);
        HeroData hero = list[randomIndex];
        string idToReturn = hero.id;
        return idToReturn;
    }

    /// <summary>
    /// Counts locked heroes that hold fragments. A hero flagged for special availability counts
    /// only while SpecialAvailability() returns true. When the client is online, the count stays
    /// zero, so the icon is still updated but shows 0.
    /// </summary>
    public void CheckFragmentsToUnlock()
    {
	    int count = 0;
        
	    if( onlineClient.Offline() )	// only show for offline players
	    {
		    // find out how many hero fragments the player has
            foreach (HeroData hero in list)
		    {
			    if(!hero.Unlocked())
			    {
				    if(hero.specialAvailability)
				    {
					    if(!hero.SpecialAvailability())
					    {
						    continue;
					    }
					    else
					    {
						    if(hero.HaveFragments())
						    {
							    count++;
						    }
					    }
				    }
				    else
				    {
					    if(hero.HaveFragments())
					    {
						    count++;
					    }
				    }
			    }
		    }
	    }

        notificationIcon.ShowNumber(count);
    }

    /// <summary>
    /// Always returns at least C_MaxEvolution entries, padded with zeros; for example, two known
    /// times with a maximum of 5 give a, b, 0, 0, 0. For a known character the stored list itself
    /// is returned and padded in place, so changes made through the result show up in attackTimes.
    /// An unknown id gets a fresh list of zeros.
    /// </summary>
    public List<float> GetAttackTimesForCharacter(string characterId)
    {
        int maxEvo = DataManager.IntConstants["C_MaxEvolution"];
        characterId = characterId.ToLower();

        List<float> times = new List<float>();
        if (attackTimes.ContainsKey(characterId))
        {
            times = attackTimes[characterId];
        }

        while (times.Count < maxEvo)
        {
            times.Add(0f);
        }
        
        return times;
    }

    /// <summary>
    /// Rarities without a configured constant need 0 tokens.
    /// </summary>
    public int TokensRequiredForRarityUpgrade(ItemsManager.Rarity rarity)
    {
        if (!rarityTokensRequired.ContainsKey(rarity))
        {
            return 0;
        }
        return rarityTokensRequired[rarity];
    }

    /// <summary>
    /// The hero's local state is changed before PlayerData records it.
    /// </summary>
    public void MakeHeroAvailable(string heroId)
    {
        HeroData hero = HeroFromId(heroId);
        if (hero == null)
        {
            return;
        }

        hero.Unlock();

        // set on server as available
        playerData.MakeHeroAvailable(heroId, true);
    }

    public void MakeHeroUnavailable(string heroId)
    {
        HeroData hero = HeroFromId(heroId);
        if (hero == null)
        {
            return;
        }

        hero.Lock();

        // set on server as no longer available
        playerData.MakeHeroAvailable(heroId, false);
    }

    /// <summary>
    /// Fills only the empty equipment slots with the hero's starting gear, matching by slot index,
    /// so items already equipped stay in place. The slot list is then written back to PlayerData.
    /// </summary>
    public void CheckHeroEquipment(string heroId)
    {
        HeroData hero = HeroFromId(heroId);
        if (hero == null)
        {
            return;
        }

        List<Item> playerItems = playerData.GetHeroItems(hero.id, itemsManager);
        for (int i = 0; i < playerItems.Count; i++)
        {
            Item item = playerItems[i];
            if (item != null) // already has an item in slot
                continue;

            MelneroItemStub startGearStub = hero.startingGear[i];
            if (startGearStub == null) 
                continue;

            Item startItem = itemsManager.GetItemFromStub(startGearStub);
            playerItems[i] = startItem;
        }

        playerData.SetHeroItems(hero.id, playerItems);
    }

    /// <summary>
    /// With no minimum rarity, any hero is picked uniformly. Otherwise a hero qualifies when its
    /// starting rarity is at or above the minimum in enum order and is not the excluded rarity. The
    /// pre-check returns an empty string when nothing qualifies; once it passes, the retry loop
    /// keeps drawing until it hits a qualifying hero.
    /// </summary>
    public string RandomHeroId(ItemsManager.Rarity minimumRarity = ItemsManager.Rarity.Invalid, ItemsManager.Rarity excludeRarity = ItemsManager.Rarity.Invalid)
    {
        if (minimumRarity == ItemsManager.Rarity.Invalid)
        {
            int heroNum = RandomHelper.Range(0, list.Count);
            return list[heroNum].id;
        }

        bool anyQualifies = false;
        foreach (HeroData candidate in list)
        {
            if (candidate.startingRarity >= minimumRarity && (excludeRarity == ItemsManager.Rarity.Invalid || candidate.startingRarity != excludeRarity))
            {
                anyQualifies = true;
                break;
            }
        }
        if (!anyQualifies)
            return string.Empty;

        while (true)
        {
            int heroNum = RandomHelper.Range(0, list.Count);
            HeroData hero = list[heroNum];
            if (hero.startingRarity < minimumRarity)
                continue;

            if (excludeRarity != ItemsManager.Rarity.Invalid && hero.startingRarity == excludeRarity)
                continue;

            return hero.id;
        }
    }

    /// <summary>
    /// Ids are matched exactly, and an unknown id returns an empty string.
    /// </summary>
    public string HeroNameFromID(string heroID)
    {
        string heroName = string.Empty;

        foreach (HeroData hero in list)
        {
            if (hero.id == heroID)
            {
                heroName = hero.heroName;
                break;
            }
        }

        return heroName;
    }

    /// <summary>
    /// Builds JSON by hand: an optional "name", a "timestamp", and a "heroes" array of strings
    /// shaped as "id;level;evolution;rarity". The name comes from the live player unless saveData
    /// belongs to neither the offline nor the online slot. A null currentHeroes falls back to the
    /// online heroes stored in saveData.
    /// </summary>
    public string HeroesJSONFromSaveData(PlayerSaveData saveData, List<string> currentHeroes, bool includeName)
    {
        string jsonString = "{";
        if (includeName)
        {
            string playerName = playerData.GetPlayerName();
            if (saveData != playerData.offlineData && saveData != playerData.onlineData)
            {
                playerName = PlayerData.GetPlayerName(saveData);
            }
            jsonString += "\"name\":\"" + Matchmaking.JsonEscape(playerName) + "\", ";
        }
        System.DateTime now = UnbiasedTime.Instance.Now();
        jsonString += "\"timestamp\":\"" + TimeManager.DateTimeToString(now) + "\", ";
        jsonString += "\"heroes\": [";
        if (currentHeroes == null)
        {
            currentHeroes = PlayerData.GetOnlineHeroes(saveData);
        }

        for (int i = 0; i < currentHeroes.Count; i++)
        {
            string heroId = currentHeroes[i];

            // find the hero in save data
            MelneroPlayerHeroData heroData = null;
            List<string> heroIds = PlayerData.GetHeroIds(saveData);
            List<MelneroPlayerHeroData> heroDatas = PlayerData.GetHeroesData(saveData);
            // Hero ids and hero data are parallel lists. The loop keeps the last matching index
            // and stops at an index the data list does not reach; a hero with no data is skipped.
            for (int j = 0; j < heroIds.Count; j++)
            {
                if (heroIds[j] != heroId)
                    continue;

                if (j >= heroDatas.Count)
                    break;

                heroData = heroDatas[j];
            }

            if (heroData == null)
                continue;

            jsonString += "\"" + heroId + ";" + heroData.level.ToString() + ";" + heroData.evolution.ToString() + ";" + heroData.rarity.ToString() + "\"";

            if (i < currentHeroes.Count - 1)
            {
                jsonString += ",";
            }
        }
        jsonString += "]}";

        return jsonString;
    }

    /// <summary>
    /// The order matters. The hero is unlocked locally and in PlayerData, news is reported for
    /// every hero but one specific id, the level is set from campaigns, and the data is saved
    /// before the notification count is refreshed. Last, the hero is flagged as just unlocked and
    /// becomes the current hero.
    /// </summary>
    public void UnlockAndSetHero(HeroData hero)
    {
        hero.Unlock();
        playerData.UnlockHero(hero.id);
		
        if( hero.id != "C004_GoblinWarrior_Twitch")
		{
			NewsManager.Instance.ReportNewsToServer("hero_unlock", hero.id);
					
		}
        playerData.SetHeroLevelFromCampaigns(hero.id);
        dataManager.Save();

        CheckFragmentsToUnlock();

        hero.justUnlocked = true;
        SetCurrentHero(hero);
    }

    public static IEnumerator FixCharacterShaders(GameObject character)
    {
        yield return new WaitForSeconds(0.001f);
    }

    /// <summary>
    /// Copies each PlayerHeroData into a MelneroPlayerHeroData field by field, converting skill
    /// levels, items and potions with the matching Beardy and ItemsManager helpers. A null source
    /// gives null.
    /// </summary>
    public static List<MelneroPlayerHeroData> GrowHeroBeards(List<PlayerHeroData> source)
    {
        List<MelneroPlayerHeroData> returnValue = null;
        if (source == null)
            return returnValue;

        returnValue = new List<MelneroPlayerHeroData>();
        foreach (PlayerHeroData src in source)
        {
            MelneroPlayerHeroData dest = new MelneroPlayerHeroData();
            dest.id = src.id;
            dest.xp = src.xp;
            dest.lifetimeXP = src.lifetimeXP;
            dest.spentXP = src.spentXP;
            dest.level = src.level;
            dest.evolution = src.evolution;
            dest.rarity = src.rarity;
            dest.skillNames = src.skillNames;
            dest.skillLevels = BeardyInt.BeardyListFromIntList(src.skillLevels);
            dest.items = ItemsManager.GrowItemStubBeardList(src.items);
            dest.viewedItems = src.viewedItems;
            dest.fragments = src.fragments;
            dest.health = src.health;
            dest.potions = BeardyString.BeardyListFromStringList(src.potions);
            dest.unlocked = src.unlocked;
            returnValue.Add(dest);
        }

        return returnValue;
    }

    /// <summary>
    /// The reverse of GrowHeroBeards, converting field by field back into PlayerHeroData; a null
    /// source gives null.
    /// </summary>
    public static List<PlayerHeroData> ShaveHeroBeards(List<MelneroPlayerHeroData> source)
    {
        List<PlayerHeroData> returnValue = null;
        if (source == null)
            return returnValue;

        returnValue = new List<PlayerHeroData>();
        foreach (MelneroPlayerHeroData src in source)
        {
            PlayerHeroData dest = new PlayerHeroData();
            dest.id = src.id;
            dest.xp = src.xp;
            dest.lifetimeXP = src.lifetimeXP;
            dest.spentXP = src.spentXP;
            dest.level = src.level;
            dest.evolution = src.evolution;
            dest.rarity = src.rarity;
            dest.skillNames = src.skillNames;
            dest.skillLevels = BeardyInt.IntListFromBeardyList(src.skillLevels);
            dest.items = ItemsManager.ShaveItemStubBeardList(src.items);
            dest.viewedItems = src.viewedItems;
            dest.fragments = src.fragments;
            dest.health = src.health;
            dest.potions = BeardyString.StringListFromBeardyList(src.potions);
            dest.unlocked = src.unlocked;
            returnValue.Add(dest);
        }

        return returnValue;
    }

    /// <summary>
    /// Returns the first giftable id that resolves to a known hero, or null when none resolve.
    /// </summary>
    public HeroData GetNextGiftableHero()
    {
        List<string> giftableHeroes = playerData.GetGiftableHeroes();
        if (giftableHeroes == null || giftableHeroes.Count <= 0)
            return null;

        HeroData heroToReturn = null;
        for(int i = 0; i < giftableHeroes.Count; ++i)
        {
            string heroId = giftableHeroes[i];
            HeroData hero = HeroFromId(heroId);
            if (hero != null)
            {
                heroToReturn = hero;
                break;
            }
        }

        return heroToReturn;
    }

    /// <summary>
    /// A bound equal to Epoch means no limit on that side. The hero is unavailable when its start
    /// is still in the future or its end has already passed.
    /// </summary>
    public bool SeasonalHeroAvailable(HeroData hero)
    {
        System.DateTime epoch = TimeManager.Epoch();
        System.DateTime now = UnbiasedTime.Instance.Now();

        if (hero.seasonalStart != epoch)
        {
            if (hero.seasonalStart > now)
            {
                return false;
            }
        }

        if (hero.seasonalEnd != epoch)
        {
            if (hero.seasonalEnd < now)
            {
                return false;
            }
        }

        return true;
    }
}
