using System;
using System.Collections.Generic;
using UnityEngine;

//---------------------------------------------------
// MissionData.cs
//
// Data object for a mission
//---------------------------------------------------

public class MissionData : MonoBehaviour {

    public CampaignData campaignData;

    // campaign index
    public BeardyInt campaignNumber;

    // index within a campaign
    public BeardyInt number;

    // index on right side of badge
    public BeardyInt overallNumber;

    // mission name
    public BeardyString missionName;

    // mission name shortened for map label
    public BeardyString shortMissionName;

    // image for the mission
    public Sprite image = null;

    // how many encounter sets
    public BeardyInt numEncounters;

    // how many enemies in mission total
    public BeardyInt numEnemies;

    // level of the mission
    public BeardyInt level;

    // the mission ID
    public BeardyString id;

    // how many xp per enemy for this mission
    public BeardyIdleNumber xpPerEnemy;

    // how many gold per enemy for this mission
    public BeardyIdleNumber goldPerEnemy;

    // the environement theme for this mission
    public string environmentTheme;

    // the vulnerability for the mission
    public string vulnerability;

    // random seed generated for this mission, affects enemies, loots etc.
    public int seed = 0;

    // uid to denote this mission
    public int uid = 0;

    // what mode is the mission for
    public MissionsManager.Modes mode = MissionsManager.Modes.Campaign;

    // the manager of the list of missions
    public MissionsManager manager = null;

    // enemy manager
    public EnemiesManager enemiesManager = null;

    // the player data
    public PlayerData playerData = null;

    // sets of encounters
    public List<EncounterData> encounters = new List<EncounterData> ();

    // stars awarded for this mission
    public BeardyInt stateStars;

    // flag to indicate the mission has been completed
    public BeardyBool stateCompleted = (BeardyBool)false;

    // flag for whether the mission was just completed (only set every time you navigate into it)
    public bool justCompleted = false;

    // records you view in mission completed box
    // xp awarded
    public BeardyIdleNumber xpAwarded;

    // gold awarded
    public BeardyIdleNumber goldAwarded;

    // loot found count
    public BeardyInt lootCount;

    // loot sold count (not stored in snapshot)
    public BeardyInt lootSoldCount;

    // damage caused
    public BeardyIdleNumber damageDealt;

    // healing caused
    public BeardyIdleNumber healingDealt;

    // enemies killed
    public BeardyInt enemiesKilled;

    // knockdowns
    public BeardyInt knockdowns;

    // loot gained (list of loot ids)
    public List<string> lootIds = new List<string> ();

    // init with campaign data
    public void Init(MissionsManager newManager, EnemiesManager newEnemies, PlayerData newPlayerData, List<string> newLootIds, MissionsManager.Modes newMode) {
        mode = newMode;

        // set media
        manager = newManager;
        enemiesManager = newEnemies;
        playerData = newPlayerData;
        lootIds = newLootIds;

        // get mode number
        int modeNumber = MissionsManager.ModeNumber(mode);

        // A nonzero seed is kept, so a seed restored before Init survives; only a zero seed is
        // rebuilt from the campaign seed and this mission's number.
        if (seed == 0) {
            // generate a seed for this mission
            string placesString = MissionsManager.DecimalPlacesForModeSeed(mode);
            // The campaign seed and mission number are each formatted with the mode's format, then
            // the two strings are joined and parsed. With two-digit padding, campaign seed 12 and
            // mission 3 give "12" + "03", which parses to 1203.
            string seedString = campaignData.seed.ToString(placesString) + number.ToString(placesString);
            seed = Int32.Parse(seedString);
        }

        // create uid
        uid = GenerateUID();

        // set unity name
        name = "Mission" + modeNumber + "-" + campaignNumber + "-" + number;

        // mission name
        if (MissionsManager.ModeUsesMap(mode)) {
            // Only modes that use the map get a generated name; other modes keep whatever
            // missionName already holds.
            if (mode == MissionsManager.Modes.Crusade) {
                missionName = Localisation.LocString("CRUSADE");
                missionName += " " + Crusade.Name();
                missionName += " - " + number.ToString();
                shortMissionName = Localisation.LocString("CRUSADE") + " " + number.ToString();
            }
            else {
                if (mode == MissionsManager.Modes.Elite) {
                    missionName = Localisation.LocString("ELITE_MISSION");
                }
                else if (mode == MissionsManager.Modes.Campaign) {
                    missionName = Localisation.LocString("CAMPAIGN");
                }
                else {
                    missionName = Localisation.LocString("MISSION");
                }
                missionName += " " + campaignNumber.ToString() + ":" + number.ToString();
                shortMissionName = missionName;
            }
        }

        // xp and gold
        xpPerEnemy = MissionsManager.XPPerEnemyForMissionLevel(level);
        goldPerEnemy = MissionsManager.GoldPerEnemyForMissionLevel(level);

        // lock the mission due to campaign completion, show with star uncompleted
        LockEliteIfShould();

        // need to know whether it's completed (doesn't equal first time you hit it)
        GetCompletedData(null);
    }

    // clear the state of this mission
    public void Clear() {
        // delete old encounters
        foreach (var encounter in encounters) {
            encounter.Clear();
            Pooler.Destroy(encounter.gameObject);
        }
        encounters.Clear();

        // clear mission state
        campaignData = null;
        campaignNumber = 0;
        number = 0;
        overallNumber = 0;
        missionName = string.Empty;
        shortMissionName = string.Empty;
        image = null;
        // This resets to 3 encounters, not 0.
        numEncounters = 3;
        numEnemies = 0;
        level = 0;
        id = string.Empty;
        xpPerEnemy = 0f;
        goldPerEnemy = 0f;

        environmentTheme = string.Empty;
        vulnerability = string.Empty;
        seed = 0;
        uid = 0;
        mode = MissionsManager.Modes.Campaign;
        lootIds.Clear();

        manager = null;
        enemiesManager = null;
        playerData = null;
    
        // A cleared mission reads as not completed, with the uncompleted star value.
        stateStars = (BeardyInt)MissionsManager.UncompletedStars;
        stateCompleted = (BeardyBool)false;
        justCompleted = false;
        xpAwarded = 0f;
        goldAwarded = 0f;
        lootCount = 0;
        lootSoldCount = 0;
        damageDealt = 0f;
        healingDealt = 0f;
        enemiesKilled = 0;
        knockdowns = 0;
    }

    // populate this mission with a bunch of encounters
    public int PopulateEncounters(List<List<string>> enemyIds) {
        // one encounter per list of enemy ids
        List<int> encounterSizes = CalculateEncounters(enemyIds);

        // set num encounters
        numEncounters = encounterSizes.Count;

        // now generate encounters
        for (int i = 0; i < numEncounters; i++) {
            // Pooled objects may already carry an EncounterData from earlier use, so it is reused
            // and cleared before Init.
            GameObject encounterObject = Pooler.NewGameObject();

            EncounterData encounter = encounterObject.GetComponent<EncounterData>();
            if (encounter == null) {
                encounter = encounterObject.AddComponent<EncounterData>();
            }

            encounter.Clear();
            encounter.enabled = true;
            encounter.number = i + 1;
            encounter.missionNumber = number;
            // campaignData must be set before populating, or this throws.
            encounter.campaignNumber = campaignData.number;
            encounter.numEnemies = encounterSizes[i];

            encounter.Init(this, manager, mode);

            // should be child game object
            encounter.gameObject.transform.SetParent(transform);
            encounters.Add(encounter);
        }
            
        // generate enemies for each incounter
        numEnemies = GenerateEnemiesForEncounters(enemyIds);
    
        return numEnemies;
    }

    public int PopulateEncounters(int totalMissionsRemaining) {
        // Seeding first makes the encounter sizes and enemy picks below repeat for the same
        // mission seed.
        RandomHelper.SetSeed(seed);

        // 2, 3 or 4 encounters
        List<int> encounterSizes = CalculateEncounters(totalMissionsRemaining);

        // set num encounters
        numEncounters = encounterSizes.Count;

        // now generate encounters
        for (int i = 0; i < numEncounters; i++) {
            GameObject encounterObject = Pooler.NewGameObject();

            EncounterData encounter = encounterObject.GetComponent<EncounterData>();
            if (encounter == null) {
                encounter = encounterObject.AddComponent<EncounterData>();
            }

            encounter.Clear();
            encounter.enabled = true;
            encounter.number = i + 1;
            encounter.missionNumber = number;
            encounter.campaignNumber = campaignData.number;
            encounter.numEnemies = encounterSizes[i];

            encounter.Init(this, manager, mode);

            // should be child game object
            encounter.gameObject.transform.SetParent(transform);
            encounters.Add(encounter);
        }
            
        // generate enemies for each incounter
        numEnemies = GenerateEnemiesForEncounters();
    
        return numEnemies;
    }

    // get the enemies for the mission
    public void GetEnemiesForMission(ref List<EnemyData> missionEnemies, ref List<EnemyData> missionBosses, ref EnemyData missionBoss) {
        // check bosses last, to catch doble-added enemies
        for (int i = encounters.Count - 1; i >= 0; i--) {
            EncounterData encounter = encounters[i];
            for (int j = 0; j < encounter.enemies.Count; j++) {
                EnemyData enemy = encounter.enemies[j];

                if (enemy == null) {
                    continue;
                }

                // check if it is a boss
                if (j == encounter.bossIndex) {
                    missionBoss = enemy;
                }
                else {
                    // check for miniBosses
                    bool miniBoss = false;
                    for (int k = 0; k < encounter.miniBossIndices.Count; k++) {
                        int miniBossIndex = encounter.miniBossIndices[k];
                        // check not already added
                        if (miniBossIndex == j && !missionBosses.Contains(enemy)) {
                            missionBosses.Add(enemy);
                            miniBoss = true;
                            break;
                        }
                    }

                    // continue if it was a mini boss
                    if (miniBoss) {
                        continue;
                    }

                    // add to enemies list if not already added
                    // note, uses Equals to compare
                    if (missionEnemies.Contains(enemy)) {
                        continue;
                    }
                    missionEnemies.Add(enemy);
                }
            }
        }
    }

    // get the loot for the mission
    public List<Item> GetLootForMission() {
        if (manager == null) {
            return new List<Item>();
        }
        return manager.GetLootForMission(this, lootIds);
    }


    // set the campaign data
    public void SetCampaignData(CampaignData newData) {
        campaignData = newData;
    }

    // populate enemies for each encounter
    private int GenerateEnemiesForEncounters(List<List<string>> enemyIds) {
        int numAdded = 0;

        // now get the enemies for each encounter
        for (int i = 0; i < encounters.Count; i++) {
            EncounterData encounter = encounters[i];

            // enemyIds needs at least one list per encounter; encounters were built from the same
            // lists, so counts match.
            List<string> enemyIdsForEncounter = enemyIds[i];

            // generate the encounters
            List<int> miniBossIndices = new List<int>();
            int bossIndex = -1;

            List<EnemyData> enemies = new List<EnemyData>();

            foreach (var encId in enemyIdsForEncounter) {
                string id = encId;
                // "; MiniBoss" does not contain "; Boss", so this check cannot take a mini boss
                // for the boss. If several ids carry "; Boss", the last one sets bossIndex.
                int findIndex = id.IndexOf("; Boss");
                if (findIndex > -1) {
                    // remove boss text
                    id = id.Substring(0, findIndex);
                    EnemyData bossEnemy = enemiesManager.GetEnemyWithId(id);
                    // The boss is also recorded as a mini boss index, so any encounter with a boss
                    // takes the with-bosses path below.
                    miniBossIndices.Add(enemies.Count);
                    bossIndex = enemies.Count;
                    enemies.Add(bossEnemy);
                }
                else {
                    findIndex = id.IndexOf("; MiniBoss");
                    if (findIndex > -1) {
                        // remove mini boss text
                        id = id.Substring(0, findIndex);
                        EnemyData miniBossEnemy = enemiesManager.GetEnemyWithId(id);
                        miniBossIndices.Add(enemies.Count);
                        enemies.Add(miniBossEnemy);
                    }
                    else if (id == string.Empty) {
                        // An empty id keeps a null placeholder, so later enemies stay at their
                        // slot index.
                        enemies.Add(null);
                    }
                    else {
                        // An unknown id is skipped without a placeholder, which shifts every later
                        // index in this encounter.
                        EnemyData enemy = enemiesManager.GetEnemyWithId(id);
                        if (enemy != null) {
                            enemies.Add(enemy);
                        }
                    }
                }
            }

            // populate enemies
            if (miniBossIndices.Count > 0) {
                numAdded += encounter.PopulateSpecificEnemiesWithBosses(enemies, miniBossIndices, bossIndex);
            }
            else {
                numAdded += encounter.PopulateSpecificEnemies(enemies);
            }
        }
            
        return numAdded;
    }

    // generate new enemies for the mission
    private int GenerateEnemiesForEncounters() {
        // are there any enemies?
        if (campaignData.enemyTheme == string.Empty) {
            return 0;
        }

        // get a list of enemies - max number of enemy types
        List<EnemyData> mapEnemies = new List<EnemyData>();
            
        // get enemies for theme
        List<EnemyData> enemies = manager.GetEnemiesInCategory(campaignData.enemyTheme);
        mapEnemies.AddRange(enemies);

        // now choose final map enemies
        List<EnemyData> preChosenEnemies = new List<EnemyData>();
        int numEnemiesAdded = 0;

        // final boss check
        EnemyData finalBoss = null;
        bool isBossMission = IsBossMission();
        // The final boss takes one of the enemy-type slots, so fewer regular types are chosen.
        if (isBossMission) {
            finalBoss = campaignData.Boss();
            isBossMission = false;
            numEnemiesAdded++;
        }

        while (numEnemiesAdded < DataManager.IntConstants["C_MaxEnemyTypesPerMission"]) {
            // choose an enemy
            int index = RandomHelper.Range(0, mapEnemies.Count);
            // Picks are with replacement, so the same enemy type can be chosen more than once.
            EnemyData enemy = mapEnemies[index];

            // any null enemies?
            if (enemy == null) {
                continue;
            }

            // skip field bosses
            if (enemy.characterData.boss == EnemiesManager.BossFieldBossOnly) {
                // choose another
                continue;
            }

            // add the enemy
            preChosenEnemies.Add(enemy);

            numEnemiesAdded++;
        }

        // now choose enemies per encounter
        int totalAdded = 0;
        for (int i = 0; i < encounters.Count; i++) {
            EncounterData encounter = encounters[i];

            // chose final boss for the boss encounter
            if (i == (encounters.Count - 1) && finalBoss != null) {
                totalAdded += encounter.PopulateEnemiesWithBoss(preChosenEnemies, finalBoss);
            }
            else {
                totalAdded += encounter.PopulateEnemies(preChosenEnemies);
            }
        }

        return totalAdded;
    }

    // is last mission in campaign or one of the encounters
    public bool IsBossMission() {
        if (campaignData != null) {
            // True for the campaign's last mission, or when any built encounter has a boss index.
            if (number == campaignData.numMissions) {
                return true;
            }
        }
        if (encounters != null) {
            foreach (var encounter in encounters) {
                if (encounter.bossIndex > -1) {
                    return true;
                }
            }
        }
        return false;
    }

    public bool IsBossEncounter(int encounterIndex) {
        if (encounterIndex < 0 || encounterIndex >= encounters.Count) {
            return false;
        }
        if (encounters[encounterIndex].bossIndex > -1) {
            return true;
        }
        return false;
    }

    // calculate number of enemies per encounter
    private List<int> CalculateEncounters(List<List<string>> enemyIds) {
        List<int> numEnemies = new List<int>();
        foreach (var idList in enemyIds) {
            numEnemies.Add(idList.Count);
        }
        return numEnemies;
    }

    // help distribute enemies in each encounter depending on remaining total
    private List<int> CalculateEncounters(int totalNumMissions) {
        List<int> encounters = null;

        bool isBoss = false;
        // When this runs, the mission number decides it, unless encounters are still in the list.
        if (IsBossMission()) {
            isBoss = true;
        }

        if (mode == MissionsManager.Modes.Crusade) {
            encounters = CalculateCrusadeEncounters(totalNumMissions, isBoss);
            return encounters;
        }

        encounters = new List<int>();

        int minEncounters = DataManager.IntConstants["C_MinEncountersPerCampaignMission"];
        int maxEncounters = DataManager.IntConstants["C_MaxEncountersPerCampaignMission"];

            // The upper bound is passed as max + 1, as in the boss draw, so the max constant
            // itself can come up.
            int numEncounters = RandomHelper.Range(minEncounters, maxEncounters + 1);

        // boss always uses one encounter
        if (isBoss) {
            // A boss mission gives up one regular encounter and appends a boss encounter below.
            // With a minimum of 2 and a draw of 2, that is 1 regular plus 1 boss, so the total
            // stays inside the drawn count.
            numEncounters--;
        }

        for (int i = 0; i < numEncounters; i++) {
            int numEnemies = NumEnemiesForEncounterIndex(i);
            
            encounters.Add(numEnemies);
        }

        // boss mission
        if (isBoss) {
            // add extra for boss
            int numEnemies = NumEnemiesForBossEncounter();
            encounters.Add(numEnemies);
        }

        return encounters;
    }

    private int NumEnemiesForEncounterIndex(int encounterIndex) {
        // Indices past the per-encounter tables reuse the last entry, so extra encounters get the
        // last encounter's size range. minEnemiesPerEncounter must not be empty, and
        // maxEnemiesPerEncounter must be at least as long.
        if (encounterIndex < 0) {
            encounterIndex = 0;
        }
        else if (encounterIndex >= manager.minEnemiesPerEncounter.Count) {
            encounterIndex = manager.minEnemiesPerEncounter.Count - 1;
        }

        int minEnemies = manager.minEnemiesPerEncounter[encounterIndex];
        int maxEnemies = manager.maxEnemiesPerEncounter[encounterIndex];

        int numEnemies = RandomHelper.Range(minEnemies, maxEnemies + 1);

        return numEnemies;
    }

    private int NumEnemiesForBossEncounter() {
        int minEnemies = DataManager.IntConstants["C_MinEnemiesPerBossEncounter"];
        int maxEnemies = DataManager.IntConstants["C_MaxEnemiesPerBossEncounter"];

        // inclusive both sides
        int numEnemies = UnityEngine.Random.Range(minEnemies, maxEnemies + 1);

        return numEnemies;
    }

    // method to calculate encounters for crusades
    // - smaller number of encounters per mission, but starts small and gets larger
    private List<int> CalculateCrusadeEncounters(int numMissions, bool isBoss) {
        List<int> encounters = new List<int>();

        int minEncounters = DataManager.IntConstants["C_MinEncountersPerCrusadeMission"];
        int maxEncounters = DataManager.IntConstants["C_MaxEncountersPerCrusadeMission"];

        // The encounter count grows by one per mission until it hits the max. With a minimum of 1
        // and a max of 3, missions 1, 2 and 5 give 1, 2 and 3 encounters.
        int numEncounters = numMissions + minEncounters - 1;
        numEncounters = Mathf.Min(numEncounters, maxEncounters);

        // boss always uses one encounter
        if (isBoss) {
            numEncounters--;
        }

        // populate encounters enemies
        for (int i = 0; i < numEncounters; i++) {
            int numEnemies = NumEnemiesForEncounterIndex(i);

            encounters.Add(numEnemies);
        }

        // boss mission
        if (isBoss) {
            // add extra for boss
            int numEnemies = NumEnemiesForBossEncounter();
            encounters.Add(numEnemies);
        }

        return encounters;
    }

    // get the indices of miniboss enemies
    public List<int> EncounterMiniBossIndices(int encounterIndex) {
        if (encounterIndex < 0 || encounterIndex >= encounters.Count) {
            return new List<int>();
        }
        EncounterData encounter = encounters[encounterIndex];
        // This is the encounter's own list, so changes made by the caller change the encounter.
        return encounter.miniBossIndices;
    }

    // gets the boss index of the encounter
    public int EncounterBossIndex(int encounterIndex) {
        if (encounterIndex < 0 || encounterIndex >= encounters.Count) {
            return -1;
        }
        EncounterData encounter = encounters[encounterIndex];
        return encounter.bossIndex;
    }

    // get whether encounters use specific placing or generate instead
    public bool SpecificEncounters() {
        if (encounters.Count <= 0) {
            return false;
        }
        // Only the first encounter decides this for the whole mission.
        return encounters[0].specificPlacing;
    }

    // generate a unique id for this mission
    private int GenerateUID() {
        return MissionsManager.MissionUID(mode, campaignNumber, number);
    }

    // call when mission is completed
    public void Completed(bool setJustCompleted, Snapshot snapshot) {
        // justCompleted and the completed-missions count change only on the first completion,
        // never on replays.
        if (!stateCompleted) {
            justCompleted = setJustCompleted;

            // track missions completed, mostly for elite daily, but for campaign mission it can also be used for progression number of stars
            playerData.AddCompletedMissions(1, mode);
        }

        // set completed flag
        stateCompleted = (BeardyBool)true;

        // completed with 3 stars by default
        int stars = MissionsManager.CompletedStars;

        // different action to take for campaign missions
        if (mode == MissionsManager.Modes.Campaign || mode == MissionsManager.Modes.Elite) {
            if (mode == MissionsManager.Modes.Campaign) {
                // calculate stars
                stars = CalculateStars(snapshot);

                // only award new, higher stars for this mission, not star count per snapshot
                if (stars > stateStars) {
                    // A first completion counts up from no stars, not from UncompletedStars (-1).
                    int newStars = stars - Math.Max((int)stateStars, 0);
                    stateStars = stars;

                    // so only awarding max stars per mission
                    playerData.AddStars(newStars);

                }
            }
            // not really used for campaign, used for elite though
            playerData.SetCampaignMissionCompleted(level, mode);

            // is boss? - set campaign as completed
            if (IsBossMission()) {
                playerData.SetCampaignCompleted(campaignNumber, mode);
            }
        }
        else {
            // crusade, uses state stars
            stateStars = stars;

            if (mode == MissionsManager.Modes.Crusade) {
                playerData.AddCrusadeMissionCompleted();
                playerData.UnlockMission(Crusade.MissionId + uid.ToString(), 1); // should be already done

                // is boss? - set campaign as completed
                if (IsBossMission() && justCompleted) {
                    playerData.SetCampaignCompleted(campaignNumber, mode);

                    NewsManager.Instance.ReportNewsToServer("crusade_map");
                }
            }
        }

        // record for mission complete box
        playerData.RecordMissionCompleted(uid, stateStars);

    }

    // get whether the mission has been completed using player save data
    public void GetCompletedData(PlayerSaveData playerSaveData) {
        // Starts from uncompleted, so a mission with no saved record reads as not done.
        stateCompleted = false;
        stateStars = MissionsManager.UncompletedStars;
    
        if (playerSaveData == null) {
            playerSaveData = playerData.GetSaveData();
        }

        if (mode == MissionsManager.Modes.Campaign) {
            // campaign mission - check mission stars in player data
            int completed = playerData.GetMissionStars(uid, playerSaveData);
            if (completed > MissionsManager.UncompletedStars) {
                stateCompleted = true;
                stateStars = completed;
            }
        }
        else if (mode == MissionsManager.Modes.Elite) {
            // elite mission - compare to highest campaign mission player data
            int completed = playerData.GetHighestCampaignMissionCompleted(MissionsManager.Modes.Elite, playerSaveData);
            // Elite missions count as done once the highest completed elite reaches this mission's
            // overall number, so clearing a later one marks earlier ones too.
            if (completed >= overallNumber) {
                stateCompleted = true;
                stateStars = MissionsManager.MinStarsPerMission;
            }
        }
        else if (mode == MissionsManager.Modes.Crusade) {
            bool completed = PlayerData.GetMissionUnlocked(Crusade.MissionId + uid.ToString(), playerSaveData);
            if (completed) {
                stateCompleted = true;
                // Saved elite and crusade progress keeps no star count, so the minimum is shown.
                stateStars = MissionsManager.MinStarsPerMission;
            }
        }
    }

    // record stats for mission completed box
    public void ClearRecordedStats() {
        xpAwarded = (BeardyIdleNumber)0f;
        goldAwarded = (BeardyIdleNumber)0f;
        lootCount = (BeardyInt)0;
        lootSoldCount = (BeardyInt)0;
        damageDealt = (BeardyIdleNumber)0f;
        healingDealt = (BeardyIdleNumber)0f;
        enemiesKilled = (BeardyInt)0;
        knockdowns = (BeardyInt)0;
    }

    public void SetRecordedStats(Snapshot snapshot) {
        // An invalid snapshot leaves the current stats untouched.
        if (!snapshot.valid) {
            return;
        }

        xpAwarded = snapshot.xpAwarded;
        goldAwarded = snapshot.goldAwarded;
        lootCount = snapshot.lootCount;
        lootSoldCount = snapshot.lootSoldCount;
        damageDealt = snapshot.damageDealt;
        healingDealt = snapshot.healingDealt;
        enemiesKilled = snapshot.enemiesKilled;
        knockdowns = snapshot.knockdowns;
    }

    public void RecordXPGain(IdleNumber xp) {
        xpAwarded += xp;
    }

    public void RecordGoldGain(IdleNumber gold) {
        goldAwarded += gold;
    }

    public void RecordLootFound(int numLoot) {
        lootCount += numLoot;
    }

    public void RecordLootSold(int numLoot) {
        lootSoldCount += numLoot;
    }

    public void RecordDamage(IdleNumber damage) {
        damageDealt += damage;
    }

    public void RecordHealing(IdleNumber healing) {
        healingDealt += healing;
    }

    public void RecordEnemyKilled(string category, int numKilled, bool isFromSuspended) {
        enemiesKilled += numKilled;
        // Player kill totals go up here only for suspended battles; otherwise only this mission's
        // count changes.
        if (isFromSuspended) {
            playerData.AddEnemyKills(category, numKilled);
        }
    }

    public void RecordBossesKilled(int numKilled) {
        playerData.AddBossesKilled(numKilled);
        // The boss is marked defeated under the mission id, not the enemy id.
        playerData.SetBossDefeated(id);
    }

    public void RecordMissionsCompleted(int numMissionsCompleted, MissionsManager.Modes mode) {
        playerData.AddCompletedMissions(numMissionsCompleted, mode);
    }

    public void RecordKnockdown(int numKnockedDown) {
        knockdowns += numKnockedDown;
    }

    // get the level of enemies you fight in this mission
    public int EnemyLevel() {
        return level;
    }

    // calculates max evolution you see in this random mission
    public int MaxEnemyEvolutionLevel() {
        int enemyLevel = EnemyLevel();
        return enemiesManager.EnemyEvolutionLevel(enemyLevel);
    }

    // calculate the number of stars for completing this mission
    public int CalculateStars(Snapshot snapshot) {
        // start with max stars
        int stars = MissionsManager.MaxStarsPerMission;

        // reduce stars due to knockdowns
        stars -= knockdowns;

        if (stars < MissionsManager.MinStarsPerMission) {
            stars = MissionsManager.MinStarsPerMission;
        }

        // A valid non-tutorial snapshot always yields the minimum, whatever the knockdowns.
        if (snapshot != null && snapshot.valid && !snapshot.tutorial) {
            stars = MissionsManager.MinStarsPerMission;
        }

        return stars;
    }

    // gets the boss data for the mission
    public EnemyData GetBossData() {
        foreach (EncounterData encounter in encounters) {
            int bossIndex = encounter.bossIndex;
            // Returns the boss of the first encounter with an in-range boss index; that slot can
            // hold null.
            if (bossIndex < 0 || bossIndex >= encounter.enemies.Count) {
                continue;
            }

            EnemyData data = encounter.enemies[bossIndex];
            return data;
        }
        return null;
    }

    // returns whether to select loot from the main/nightmare/crusade loot pool
    // or from nightmare/campaign (only determined by story/not story)
    public bool UseAlternateRarityTable() {
        // Only campaign missions use the main table; every other mode uses the alternate one.
        if (mode == MissionsManager.Modes.Campaign) {
            return false;
        }
        return true;
    }

    // pre-load the battle stage enemies, because battle can get slow when a new enemy
    // pops up
    public void PreloadEnemies() {
        foreach (EncounterData encounter in encounters) {
            for (int i = 0; i < encounter.enemies.Count; i++) {
                EnemyData enemy = encounter.enemies[i];
                if (enemy == null) {
                    continue;
                }

                // get evolution, 3 is boss, 2 is mini boss, 1 is standard
                int evolution = 1;
                if (encounter.bossIndex == i) {
                    evolution = 3;
                }
                else {
                    foreach (var minibossIndex in encounter.miniBossIndices) {
                        if (minibossIndex == i) {
                            evolution = 2;
                            break;
                        }
                    }
                }

                // create a pool object
                GameObject prefab = enemy.LoadBattlePrefab(evolution);
                if (prefab == null) {
                    // A missing prefab is logged and skipped, so the other enemies still load.
                    OurLog.LogError("PreloadEnemies no prefab for enemy " + enemy.name + " with evolution " + evolution);
                    continue;
                }

                // Creating and at once returning the object loads the prefab into the battle pool
                // ahead of the fight.
                GameObject obj = Pooler.Instantiate(Pooler.PoolType.BattleOnly, prefab);
                Pooler.Destroy(obj);
            }
        }
    }

    private void LockEliteIfShould() {
        if (mode != MissionsManager.Modes.Elite) {
            return;
        }

        // Both times start at now and are passed by ref, so the call can fill in the elite window.
        DateTime missionStartTime = UnbiasedTime.Instance.Now();
        DateTime missionEndTime = UnbiasedTime.Instance.Now();
        List<string> missionUnlockDateStrings = new List<string>();
        missionUnlockDateStrings.Add(DataManager.StringConstants["C_EliteUnlockTime"]);

        string missionUidStr = uid.ToString();

        bool eliteIsAvailable = manager.MissionIsAvailable(mode, missionUidStr, missionUnlockDateStrings, ref missionStartTime, ref missionEndTime);

        // reset state, so show incomplete mission with uncompleted stars
        if (eliteIsAvailable) {
            // remove played record, from today only
            // used for records of elitue
            playerData.RemoveRecordedMissionPlayed(missionUidStr);

            // used for marking each elite badge (overall stars etc)
            playerData.RemoveMissionStars(uid);
        }
    }

    public bool GotMinimumStars() {
        return stateStars >= MissionsManager.MinStarsPerMission;
    }
}
