/*
 * Loads enemy definitions from a TSV table and serves them to encounter generation. ParseData
 * reads the scaling constants and makes sure the shared data prefab exists. It then builds one
 * EnemyData per valid record, initialises each one and gathers their categories, and finally
 * parses the boss, mini-boss and elite scaling. The category list, in first-seen order, feeds
 * GetEnemyTheme, which picks a campaign's enemy theme either from the campaign seed or from a
 * seeded, chunked sequence. The constant tables back GetEnemyScaling and EnemyEvolutionLevel, so
 * ParseData must run before either.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

public class EnemiesManager : MonoBehaviour
{
    /// <summary>
    /// Values of a character's boss field; BossFieldEnemyOnly is left at its default of 0.
    /// </summary>
    public static readonly int BossFieldInvalid = -1;
    public static readonly int BossFieldEnemyOnly;
    public static readonly int BossFieldNormal = 1;
    public static readonly int BossFieldBossOnly = 2;
    public static readonly int BossFieldPlacedOnly = 3;
    public List<EnemyData> list = new List<EnemyData>();
    public List<string> categories = new List<string>();
    public PlayerData playerData;
    public HeroesManager heroesManager;
    public SkillsManager skills;
    public ItemsManager itemsManager;
    public SpecialEnemyScaling bossScaling;
    public SpecialEnemyScaling miniBossScaling;
    public SpecialEnemyScaling eliteScaling;
    public GameObject prefab;
    public GameObject bossPrefab;
    public GameObject simulationPrefab;
    public float startAttackRandomOffsetFraction = 0.5f;
    private List<float> equipmentMinScale = new List<float>();
    private List<float> equipmentMaxScale = new List<float>();
    private List<int> requiredLevelForEvolution = new List<int>();
    private List<float> evolutionLevelReduction = new List<float>();

    /// <summary>
    /// Shared template object cloned for every EnemyData. It is created lazily and parented under
    /// "ObjectPrefabs" when that object exists.
    /// </summary>
    static GameObject DataPrefab;

    public static GameObject GetDataPrefab()
    {
        CreateDataPrefab();
        return DataPrefab;
    }

    static void CreateDataPrefab()
    {
        if (DataPrefab == null)
        {
            DataPrefab = Pooler.NewGameObject();
            DataPrefab.name = "EnemyData";
            var data = DataPrefab.GetComponent<EnemyData>();
            if (data == null)
            {
                data = DataPrefab.AddComponent<EnemyData>();
            }
            data.enabled = true;

            GameObject ourPrefabs = GameObject.Find("ObjectPrefabs");
            if (ourPrefabs != null)
            {
                data.transform.SetParent(ourPrefabs.transform);
            }
        }
    }

    public void ParseData()
    {
        GetConstants();
        // The data prefab must exist before records are turned into enemies, since each one is
        // cloned from it.
        CreateDataPrefab();

        TSVParser parser = GetComponent<TSVParser>();
        if (parser != null)
        {
            List<Dictionary<string, string>> records = parser.Parse();
            CreateEnemiesFromData(records);
        }

        bossScaling.ParseData();
        miniBossScaling.ParseData();
        eliteScaling.ParseData();
    }

    void CreateEnemiesFromData(List<Dictionary<string, string>> data)
    {
        for (int i = 0; i < data.Count; i++)
        {
            Dictionary<string, string> properties = data[i];
            EnemyData enemyData = CreateEnemyFromData(properties);
            // Records that fail to build are dropped and never reach the list.
            if (enemyData == null)
                continue;
            list.Add(enemyData);
            enemyData.gameObject.transform.SetParent(this.transform);
        }
        // Initialising after all records are read keeps the category order the same as the order
        // in which enemies appear in the table.
        InitEnemies();
    }

    void InitEnemies()
    {
        for (int i = 0; i < list.Count; i++)
        {
            EnemyData enemy = list[i];
            enemy.Init(skills, heroesManager, playerData);
            // Each category is added only once, in order of first appearance.
            if (!categories.Contains(enemy.characterData.category))
                categories.Add(enemy.characterData.category);
        }
    }

    EnemyData CreateEnemyFromData(Dictionary<string, string> data)
    {
        GameObject enemyDataObject = Pooler.Instantiate(DataPrefab);
        EnemyData enemyData = enemyDataObject.GetComponent<EnemyData>();
        enemyData.id = TSVParser.SafelyGetDataString(data, "Enemy ID");
        // The id must be set first, because the character data object is named after it.
        enemyData.CreateCharacterData();

        // float.Parse throws on a missing or malformed value and uses the invariant culture's
        // decimal separator.
        enemyData.spMultiplier = float.Parse(TSVParser.SafelyGetDataString(data, "XP_Multiplier"), CultureInfo.InvariantCulture);
        enemyData.goldMultiplier = float.Parse(TSVParser.SafelyGetDataString(data, "Gold_Multiplier"), CultureInfo.InvariantCulture);
        if (!enemyData.characterData.CreateFromData(
            enemyData.id, 
            data, 
            playerData, 
            itemsManager,
            heroesManager,
            heroesManager.GetAttackTimesForCharacter(enemyData.id)))
        {
            // A record rejected by CreateFromData has its object destroyed and yields null.
            Pooler.DestroyUnpooled(enemyDataObject);
            return null;
        }

        bool useBossLocName = false;
        // Only enemies whose boss field is BossFieldBossOnly use the boss form of the localised
        // name.
        if (enemyData.characterData.boss == BossFieldBossOnly)
            useBossLocName = true;

        enemyData.enemyName = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Enemy Name"), useBossLocName);

        return enemyData;
    }

    void GetConstants()
    {
        equipmentMinScale.Clear();
        equipmentMaxScale.Clear();

        // Reads C_EnemyItemScalingM0Min/Max, M1Min/Max and so on until either key of a pair is
        // missing. Entry n of the two lists holds the range for level n+1.
        int level = 0;
        while (true)
        {
            string baseConstantString = "C_EnemyItemScalingM" + level.ToString();
            string constantStringMin = baseConstantString + "Min";
			if (!DataManager.FloatConstants.ContainsKey (constantStringMin)) {
				break;
			}
			var minValue = DataManager.FloatConstants [constantStringMin];

            string constantStringMax = baseConstantString + "Max";
			if (!DataManager.FloatConstants.ContainsKey (constantStringMax)) {
				break;
			}
			var maxValue = DataManager.FloatConstants [constantStringMax];

            equipmentMinScale.Add(minValue);
            equipmentMaxScale.Add(maxValue);

            level += 1;
        }

        requiredLevelForEvolution.Clear();
        evolutionLevelReduction.Clear();

        // Evolution steps start at 1 and stop at the first step lacking either its level threshold
        // or its reduction factor; list index 0 holds step 1.
        level = 1;
        while (true)
        {
            string levelMinString = "C_EnemyEvoLevel" + level.ToString() + "Min";
			if (!DataManager.IntConstants.ContainsKey (levelMinString)) {
				break;
			}
			var levelMinValue = DataManager.IntConstants [levelMinString];

            string targetReductionString = "C_Enemy" + level.ToString() + "ReductionForEvoLvl";
			if (!DataManager.FloatConstants.ContainsKey (targetReductionString)) {
				break;
			}
			var targetReductionValue = DataManager.FloatConstants [targetReductionString];

            requiredLevelForEvolution.Add(levelMinValue);
            evolutionLevelReduction.Add(targetReductionValue);

            level++;
        }
    }

    void AddSkillIdToEnemyData(EnemyData enemy, string skillId)
    {
        if (skillId == null || skillId.Length <= 0)
            return;

        enemy.characterData.skillIds.Add(skillId);
    }

    public List<EnemyData> GetEnemies()
    {
        // Returns a copy, so callers can change the list without touching the manager's own.
        var retList = new List<EnemyData>(list);
        
        return retList;    
    }

    public EnemyData GetEnemyWithId(string enemyId)
    {
        foreach (var testEnemy in list)
        {
            if (testEnemy.id == enemyId)
                return testEnemy;
        }

        return null;
    }

    public string RandomEnemyCategory()
    {
        // Picks the category of a random enemy, so categories with more enemies are more likely.
        int randomIndex = RandomHelper.Range(0, list.Count - 1);
        EnemyData testEnemy = list[randomIndex];

        return testEnemy.characterData.category;
    }

    public List<EnemyData> GetEnemiesInCategory(string category)
    {
        var newList = new List<EnemyData>();

        foreach (var entry in list)
        {
            if (entry.characterData.category == category
                && entry.characterData.boss != BossFieldPlacedOnly)
            {
                newList.Add(entry);
            }
        }

        return newList;
    }

    public int EnemyEvolutionLevel(int level)
    {
        return EnemyEvolutionLevel(level, 0);
    }

    public int EnemyEvolutionLevel(int level, int enemyNumber)
    {
        // The level is first scaled by the reduction for this enemy number and rounded up. The
        // last threshold it reaches then gives the evolution level. For example, reduction 0.5 and
        // level 25 give 13, and thresholds [1, 10, 20] return 2. Below every threshold the result
        // is 1.
        level = (int)Mathf.Ceil(level * evolutionLevelReduction[enemyNumber]);

        for (int i = requiredLevelForEvolution.Count - 1; i >= 0; i--)
        {
            var testLevel = requiredLevelForEvolution[i];
            if (level >= testLevel)
                return i + 1;
        }

        return 1;
    }

    public IdleNumber XPForLevel(int level)
    {
        IdleNumber xp = playerData.HeroLevelThreshold(level);
        return xp;
    }

    public EnemyScaling GetEnemyScaling(int level)
    {
        // Levels are 1-based, and levels past the table use its last entry.
        level = level - 1;

        float minScale = 0;
        float maxScale = 0;

        if (level >= equipmentMinScale.Count)
        {
            minScale = equipmentMinScale[equipmentMinScale.Count - 1];
            maxScale = equipmentMaxScale[equipmentMaxScale.Count - 1];
        }
        else
        {
            minScale = equipmentMinScale[level];
            maxScale = equipmentMaxScale[level];
        }

        EnemyScaling scaling = new EnemyScaling();
        // Each stat is drawn separately from the same range, so the stats of one enemy differ.
        scaling.armor = RandomHelper.Range(minScale, maxScale);
        scaling.dodge = RandomHelper.Range(minScale, maxScale);
        scaling.physicalResist = RandomHelper.Range(minScale, maxScale);
        scaling.fireResist = RandomHelper.Range(minScale, maxScale);
        scaling.coldResist = RandomHelper.Range(minScale, maxScale);
        scaling.arcaneResist = RandomHelper.Range(minScale, maxScale);
        scaling.natureResist = RandomHelper.Range(minScale, maxScale);
        scaling.blockValue = RandomHelper.Range(minScale, maxScale);
        scaling.healthPoints = RandomHelper.Range(minScale, maxScale);
        scaling.healthRegen = RandomHelper.Range(minScale, maxScale);
        scaling.strength = RandomHelper.Range(minScale, maxScale);
        scaling.agility = RandomHelper.Range(minScale, maxScale);
        scaling.intelligence = RandomHelper.Range(minScale, maxScale);

        return scaling;
    }

    int ChunkSize()
    {
        // Each chunk of campaigns holds three themes per category.
        return categories.Count * 3;
    }

    public string GetEnemyTheme(CampaignData campaign)
    {
        // Crusade campaigns pick a category from their own seed alone.
        if (campaign.mode == MissionsManager.Modes.Crusade)
        {
            RandomHelper.SetSeed(campaign.seed);
            int randomIndex = RandomHelper.Range(0, categories.Count);

            return categories[randomIndex];
        }

        int index = campaign.number;
        int size = ChunkSize();

        // For example, with 4 categories the chunk size is 12, so campaign 27 falls in chunk 2 at
        // position 3.
        int chunk = Mathf.FloorToInt((float)index / (float)size);
        int chunkIndex = index - (chunk * size);

        // A new cache is made on each call, so every call rebuilds chunks 0 up to the needed one
        // through recursion.
        var indices = new Dictionary<int, List<int>>();
        List<int> chunkIndices = GetThemeIndicesForChunk(chunk, indices);

        int themeListIndex = chunkIndices[chunkIndex];
        return categories[themeListIndex];
    }

    List<int> GetThemeIndicesForChunk(int chunkIndex, Dictionary<int, List<int>> indices)
    {
        int size = ChunkSize();

        List<int> themeIndices = null;
        if (indices.ContainsKey(chunkIndex))
        {
            themeIndices = indices[chunkIndex];
        }
        else
        {
            themeIndices = new List<int>();
        }

        int previousChunkLastValue = -1;
        // The previous chunk is built first, recursively, to learn its last theme. This happens
        // before this chunk's SetSeed call, because building that chunk calls SetSeed itself.
        if (chunkIndex > 0 && themeIndices.Count < size)
        {
            List<int> testPreviousChunkIndices = GetThemeIndicesForChunk(chunkIndex - 1, indices);
            previousChunkLastValue = testPreviousChunkIndices[testPreviousChunkIndices.Count - 1];
        }

        RandomHelper.SetSeed(chunkIndex);
        while(themeIndices.Count < size)
        {
            int currentIndex = themeIndices.Count;
            int prevValue = -1;
            if (currentIndex > 0)
                prevValue = themeIndices[currentIndex - 1];

            int value = prevValue;
            // Draws repeat until the value differs from the previous theme, so no two neighbouring
            // campaigns share a theme.
            while (value == prevValue)
            {
                value = UnityEngine.Random.Range(0, categories.Count);
                if (currentIndex == 0 && chunkIndex > 0)
                {
                    var testValue = previousChunkLastValue;
                    if (value == testValue)
                    {
                        // For a chunk's first entry prevValue is -1, so matching the previous
                        // chunk's last theme sets value back to -1 and forces another draw. This
                        // carries the no-repeat rule across chunk boundaries.
                        value = prevValue;
                    }
                }
                
            }

            themeIndices.Add(value);
        }

        indices[chunkIndex] = themeIndices;

        return themeIndices;
    }
}
