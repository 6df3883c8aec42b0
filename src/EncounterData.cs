/*
 * Describes one encounter of a mission and builds its enemy list. Init stores the mission, manager
 * and mode, derives a seed if none is set, and names the object. One of the Populate methods then
 * fills enemies, either by seeded random picks up to numEnemies or from a given list. Clear resets
 * everything, including the seed, so the component can be reused for another encounter.
 */
using UnityEngine;
using System.Collections.Generic;

public class EncounterData : MonoBehaviour
{
    public BeardyInt number;
    public BeardyInt missionNumber;
    public BeardyInt campaignNumber;
    public BeardyInt numEnemies;
    public List<EnemyData> enemies = new List<EnemyData>();
    public MissionsManager.Modes mode;
    public int seed;
    public bool specificPlacing;

    public MissionData missionData;
    public MissionsManager manager;

    public List<int> miniBossIndices = new List<int>();
    /// <summary>
    /// -1 means no boss is assigned.
    /// </summary>
    public int bossIndex = -1;

    /// <summary>
    /// The seed is reset here too, so a later Init computes a new seed for the new mission.
    /// </summary>
    public void Clear()
    {
        enemies.Clear();
        number = 0;
        missionNumber = 0;
        campaignNumber = 0;
        numEnemies = 0;
        seed = 0;
        mode = MissionsManager.Modes.Campaign;
        specificPlacing = true;
        missionData = null;
        manager = null;
        miniBossIndices.Clear();
        bossIndex = -1;
    }

    public void Init(MissionData mission, MissionsManager newManager, MissionsManager.Modes newMode)
    {
        mode = newMode;
        missionData = mission;
        manager = newManager;

        int modeNumber = MissionsManager.ModeNumber(mode);

        // A nonzero seed is kept, so repeated Init calls reuse it.
        if (seed == 0)
        {
            string seedString = MissionsManager.DecimalPlacesForModeSeed(mode);
            // The mission seed and encounter number are each formatted with the mode's format
            // string and joined as text. For example, with a format of "00", mission seed 7 and
            // number 3 give "07" + "03", which is parsed as 703.
            string completeSeedString = mission.seed.ToString(seedString) + number.ToString(seedString);
            seed = int.Parse(completeSeedString);
        }
        name = "Encounter" + modeNumber + "-" + campaignNumber + "-" + missionNumber + ":" + number;
    }

    public int PopulateEnemiesWithBoss(List<EnemyData> potentials, EnemyData newBoss)
    {
        // The boss goes at the current end of the list and counts toward numEnemies, so the random
        // fill adds one fewer enemy.
        bossIndex = enemies.Count;
        enemies.Add(newBoss);
        return PopulateEnemies(potentials);
    }

    public int PopulateEnemies(List<EnemyData> potentials)
    {
        specificPlacing = false;

        if (potentials.Count <= 0)
        {
            OurLog.Log("PopulateEnemies no potential enemies!");
            return 0;
        }

        // Seeding with the encounter seed makes the same seed pick the same enemies.
        RandomHelper.SetSeed(seed);

        while(enemies.Count<numEnemies)
        {
            int randomIndex = RandomHelper.Range(0, potentials.Count);
            EnemyData newEnemy = potentials[randomIndex];

            // A null entry is skipped and another index is drawn; the loop ends only once the list
            // holds numEnemies entries.
            if(newEnemy == null)
                continue;

            enemies.Add(newEnemy);
        }

        // Returns the target count, not the number added. If the list already held numEnemies or
        // more, nothing is added.
        return numEnemies;
    }

    public int PopulateSpecificEnemiesWithBosses(List<EnemyData> encounterEnemies, List<int> newBossIndices, int newBossIndex)
    {
        // The caller's list is stored by reference, not copied.
        miniBossIndices = newBossIndices;
        bossIndex = newBossIndex;

        return PopulateSpecificEnemies(encounterEnemies);
    }

    public int PopulateSpecificEnemies(List<EnemyData> encounterEnemies)
    {
        specificPlacing = true;

        // Appends to any enemies already present, so the returned count includes them.
        enemies.AddRange(encounterEnemies);
        return enemies.Count;
    }
}
