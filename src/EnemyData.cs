/*
 * Holds one enemy type's identity, its reward multipliers and its CharacterData. The CharacterData
 * is created as a child object and loads portraits and battle prefabs for the enemy's id.
 * EnemiesManager builds these objects from table rows and calls Init once the character data is
 * filled in. CloneData makes a new object from the shared data prefab with the same values.
 */
using UnityEngine;

public class EnemyData : MonoBehaviour
{
    public string id;
    public string enemyName;
    public BeardyFloat spMultiplier;
    public BeardyFloat goldMultiplier;
    public CharacterData characterData;
    public Sprite icon;
    public BeardyInt level;
    public PlayerData playerData;
    public HeroesManager heroesManager;

    public void Init(SkillsManager skillsManager, HeroesManager newHeroesManager, PlayerData newPlayerData)
    {
        name = enemyName;
        playerData = newPlayerData;
        heroesManager = newHeroesManager;
        characterData.Init(skillsManager);
    }

    public EnemyData CloneData()
    {
        GameObject go = Pooler.Instantiate(EnemiesManager.GetDataPrefab());
        EnemyData enemyCopy = go.GetComponent<EnemyData>();

        enemyCopy.name = name + " clone";
        enemyCopy.id = id;
        enemyCopy.enemyName = enemyName;
        enemyCopy.spMultiplier = spMultiplier;
        enemyCopy.goldMultiplier = goldMultiplier;
        // The clone shares this CharacterData component rather than getting its own, so changes to
        // it affect both.
        enemyCopy.characterData = characterData;
        enemyCopy.icon = icon;
        // playerData and heroesManager are not copied, and Init is not called on the clone.
        enemyCopy.level = level;

        return enemyCopy;
    }

    public void CreateCharacterData()
    {
        // Calling it again keeps the existing character data.
        if (characterData != null)
            return;

        GameObject go = Pooler.NewGameObject(id + "_data");
        characterData = go.GetComponent<CharacterData>();
        if(characterData == null)
        {
            characterData = go.AddComponent<CharacterData>();
        }
        characterData.enabled = true;
        // Parenting under this enemy keeps the data object with it in the hierarchy.
        characterData.transform.SetParent(gameObject.transform);
    }

    public Sprite LoadPortrait(int evolutionLevel)
    {
        return characterData.LoadPortrait(id, evolutionLevel, false, playerData);
    }

    public GameObject LoadBattlePrefab()
    {
        // Defaults to evolution level 1.
        return LoadBattlePrefab(1);
    }

    public GameObject LoadBattlePrefab(int evolutionLevel)
    {
        return characterData.LoadBattlePrefab(id, evolutionLevel, playerData);
    }
}

/// <summary>
/// Per-stat multipliers that GetEnemyScaling fills with independent random values.
/// </summary>
[System.Serializable]
public class EnemyScaling
{
    public BeardyFloat strength;
    public BeardyFloat agility;
    public BeardyFloat intelligence;
    public BeardyFloat healthPoints;
    public BeardyFloat healthRegen;
    public BeardyFloat armor;
    public BeardyFloat dodge;
    public BeardyFloat blockValue;
    public BeardyFloat physicalResist;
    public BeardyFloat fireResist;
    public BeardyFloat coldResist;
    public BeardyFloat arcaneResist;
    public BeardyFloat natureResist;
}
