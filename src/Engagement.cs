/*
 * Builds and runs one fight's defending side: enemies from a mission encounter or, in PVP, the
 * opponent's heroes taken from a snapshot. PopulateDefenders spawns the defenders and scales their
 * stats, and Begin then wires up health bars, snapshot state and attacking. During the fight,
 * CharacterDied, the skill methods and the pause, resume and reset helpers act on the enemies,
 * heroes and defenders lists. A deadEnemies counter decides when the engagement ends and is
 * reported to the Battle. Scaled data copies made while spawning stay owned here and are destroyed
 * by ClearEnemies(true).
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Defending side of a single encounter, owning its spawned characters and the scaled data copies
/// built for them.
/// </summary>
public class Engagement : MonoBehaviour {

	// enemies that will be in the fight
	public List<BattleEnemy> enemies = new List<BattleEnemy>();

	// our heroes that will be in the fight
	public List<BattleHero> heroes = new List<BattleHero>();

	// allies and enemies - will be all heroes and enemies in eng
	public List<BattleCharacter> defenders = new List<BattleCharacter>();

	public DataManager dataManager;
	public PlayerData playerData;
	public Battle battle;
	public EnemiesManager enemiesManager;
	public HeroesManager heroesManager;
	public ItemsManager itemsManager;
	public GameObject charactersContainer;
	public GameObject damageNumbersPrefab;
	public GameObject healNumbersPrefab;
	public GameObject statusTextPrefab;
	/// <summary>
	/// Position in the enemy list that becomes the boss when the encounter is a boss encounter
	/// without specific placing.
	/// </summary>
	public int BOSS_INDEX;
	public MissionData mission;
	/// <summary>
	/// -1 means no encounter is set; IsBossEncounter treats any value of -1 or below as not a boss
	/// fight.
	/// </summary>
	public int encounterIndex = -1;
	public EnemyData bossData;
	public SceneManager sceneManager;

	/// <summary>
	/// Counts deaths of both enemies and defending heroes; AllEnemiesAreDead compares it with the
	/// sum of both list sizes.
	/// </summary>
	public int deadEnemies;

	/// <summary>
	/// Every EnemyData clone made by CloneEnemyData is added here so DestroyClonedData can destroy
	/// it later.
	/// </summary>
	private List<EnemyData> clonedEnemyData = new List<EnemyData>();
	/// <summary>
	/// Holds the latest scaled CharacterData for each enemy; intermediate copies are taken out and
	/// destroyed by ApplyScaling as they are replaced.
	/// </summary>
	private List<CharacterData> clonedCharacterData = new List<CharacterData>();

	/// <summary>
	/// Passed by ref into target selection and hit or heal calls, so those calls can change this
	/// shared copy.
	/// </summary>
	[HideInInspector] public Snapshot snapshot;

	private BossBar bossBar;
	/// <summary>
	/// Set by PopulateDefenders for the first tutorial encounter; InitEnemies then makes the shown
	/// enemies invisible.
	/// </summary>
	private bool hideEnemies;

	/// <summary>
	/// Resets the mission binding and tears everything down; health bars are removed before the
	/// enemies list is emptied, because RemoveHealthBars walks that list.
	/// </summary>
	public void Clear(bool destroyEnemies) {
		this.mission = null;
		this.encounterIndex = -1;
		this.RemoveHealthBars();
		this.ClearEnemies(destroyEnemies);
	}

	/// <summary>
	/// Boss enemies are skipped here, because their health is shown on the BossBar and not on a
	/// separate bar.
	/// </summary>
	private void RemoveHealthBars() {
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy == null) {
				continue;
			}
			if (enemy.IsBoss()) {
				continue;
			}
			enemy.RemoveHealthBar();
		}
	}

	/// <summary>
	/// With destroyEnemies false, characters are only despawned and the cloned data is kept; with
	/// true, game objects and clones are destroyed too. The heroes and defenders lists and the dead
	/// counter are reset in both cases.
	/// </summary>
	public void ClearEnemies(bool destroyEnemies) {
		if (destroyEnemies) {
			this.DestroyClonedData();
		}

		this.ClearEnemiesInList(destroyEnemies, this.enemies);
		// heroes are despawned in the battle/engagement down here

		foreach (BattleHero hero in this.heroes) {
			hero.Despawn();
			if (destroyEnemies &&
				hero.gameObject != null) {
				Pooler.Destroy(hero.gameObject);
			}
		}
		this.heroes.Clear();
		this.defenders.Clear();
		this.deadEnemies = 0;
		// Boss data goes through DestroyUnpooled, not Pooler.Destroy, and is dropped whatever
		// destroyEnemies is.
		if (this.bossData != null) {
			Pooler.DestroyUnpooled(bossData.gameObject);
			this.bossData = null;
		}
	}

	/// <summary>
	/// Null entries are skipped, but the list is still cleared in full at the end.
	/// </summary>
	private void ClearEnemiesInList(bool destroyEnemies, List<BattleEnemy> list) {
		foreach (BattleEnemy enemy in list) {
			if (enemy == null) {
				continue;
			}
			enemy.Despawn();
			if (destroyEnemies &&
				enemy.gameObject != null) {
				Pooler.Destroy(enemy.gameObject);
			}
		}
		list.Clear();
	}

	/// <summary>
	/// Every clone is recorded so that it is destroyed on the next ClearEnemies(true).
	/// </summary>
	private EnemyData CloneEnemyData(EnemyData source) {
		EnemyData clone = source.CloneData();
		this.clonedEnemyData.Add(clone);
		return clone;
	}

	private void DestroyClonedData() {
		foreach (EnemyData data in this.clonedEnemyData) {
			if (data == null) {
				continue;
			}
			Pooler.Destroy(data.gameObject);
		}
		this.clonedEnemyData.Clear();
		foreach (CharacterData data in this.clonedCharacterData) {
			if (data == null) {
				continue;
			}
			Pooler.Destroy(data.gameObject);
		}
		this.clonedCharacterData.Clear();
	}

	/// <summary>
	/// Advances every living defender's timer and returns true if any of the UpdateTime calls
	/// returned true. Dead and null entries are skipped.
	/// </summary>
	public bool UpdateDefenders(float updateTime) {
		bool result = false;
		foreach (BattleHero hero in this.heroes) {
			if (hero == null) {
				continue;
			}
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			if (hero.UpdateTime(updateTime)) {
				result = true;
			}
		}
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy == null) {
				continue;
			}
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			if (enemy.UpdateTime(updateTime)) {
				result = true;
			}
		}
		return result;
	}

	/// <summary>
	/// Passes the new short time and the skill to ignore to every living hero and enemy.
	/// </summary>
	public void DelayDefenders(float newShortTime, BattleSkill ignoreSkill) {
		foreach (BattleHero hero in this.heroes) {
			if (hero == null) {
				continue;
			}
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			hero.DelayTime(newShortTime, ignoreSkill);
		}
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy == null) {
				continue;
			}
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			enemy.DelayTime(newShortTime, ignoreSkill);
		}
	}

	/// <summary>
	/// Must be called before PopulateEnemies, which reads mission.mode and mission.EnemyLevel()
	/// without a null check.
	/// </summary>
	public void SetMission(MissionData newMission, int newEncounterIndex) {
		this.mission = newMission;
		this.encounterIndex = newEncounterIndex;
	}

	/// <summary>
	/// The chest is first parented under the spawn point with worldPositionStays false, so it sits
	/// at the spawn point's local origin. It is then moved to charactersContainer with
	/// worldPositionStays true, keeping that world position, and given the spawn point's local
	/// scale and rotation.
	/// </summary>
	public GameObject SetBattleChest(BattleChestData battleChest, SpawnPoints spawnPoints) {
		// get a spawn point
		Transform spawnPoint = spawnPoints.SpawnPointForChest();

		// spawn it here
		GameObject newChest = Pooler.Instantiate(Pooler.PoolType.BattleOnly, battleChest.prefab, Vector3.zero, Quaternion.identity);
		newChest.name = "CHEST_" + battleChest.prefab.name;
		newChest.SetActive(true);
		newChest.transform.SetParent(spawnPoint, false);
		newChest.transform.localScale = spawnPoint.localPosition;
		newChest.transform.localScale = Vector3.one;
		newChest.transform.localRotation = Quaternion.identity;

		// set its position relative to the battle - on the ground
		newChest.transform.SetParent(this.charactersContainer.transform, true);
		newChest.transform.localScale = spawnPoint.localScale;
		newChest.transform.localRotation = spawnPoint.localRotation;

		// The spawn point only serves to place the chest, so it is destroyed once the chest has
		// been reparented.
		Pooler.Destroy(spawnPoint.gameObject);

		// spawn particles for chest
		GameObject particlesPrefab = AssetsManager.GetPrefab("Particles/" + battleChest.prefab.name + "_particles");
		// With no particle prefab the method returns here, before the drop animation code, so only
		// chests that have particles play "drop".
		if (particlesPrefab == null) {
			return newChest;
		}
		GameObject newParticles = Pooler.Instantiate(Pooler.PoolType.BattleOnly, particlesPrefab, Vector3.zero, Quaternion.identity);
		newParticles.name = newChest.name + "_particles";
		newParticles.transform.SetParent(newChest.transform);
		newParticles.transform.localPosition = particlesPrefab.transform.localPosition;
		newParticles.transform.localScale = Vector3.one;
		newParticles.transform.localRotation = Quaternion.identity;

		Animation animation = newChest.GetComponent<Animation>();
		if (animation != null) {
			animation.Play("drop");
		}
		return newChest;
	}

	/// <summary>
	/// In PVP the defenders are the opponent's heroes: the snapshot's enemies list if we attack,
	/// its heroes list if we defend. Ids that HeroesManager can't resolve are left out. Otherwise
	/// the encounter's enemy list is used, so encounter must be non-null there.
	/// </summary>
	public List<GameObject> PopulateDefenders(SpawnPoints spawnPoints, EncounterData encounter, Snapshot newSnapshot, bool simulation) {
		List<EnemyData> enemyList = null;
		List<HeroData> heroList = null;
		this.snapshot = newSnapshot;

		if (this.snapshot.valid &&
			this.snapshot.mode == MissionsManager.Modes.PVP) {
			heroList = new List<HeroData>();
			List<SnapshotCharacter> characters = this.snapshot.enemies;
			if (!this.snapshot.weAreAttacker) {
				characters = this.snapshot.heroes;
			}
			foreach (SnapshotCharacter snapshotCharacter in characters) {
				HeroData heroData = this.heroesManager.HeroFromId(snapshotCharacter.id);
				if (heroData != null) {
					heroList.Add(heroData);
				}
			}
		}
		else {
			enemyList = encounter.enemies;
		}

		// Returns null, not an empty list, when there is nothing to spawn, and leaves existing
		// state untouched.
		if ((enemyList == null ||
			enemyList.Count <= 0) &&
			(heroList == null ||
			heroList.Count <= 0)) {
			return null;
		}

		List<GameObject> result = new List<GameObject>();
		// PopulateEnemies runs first and always calls ClearEnemies(true), which also empties
		// heroes and defenders. PopulateHeroes must therefore come after it. In PVP enemyList is
		// null, so this call only clears.
		List<GameObject> enemyResult = this.PopulateEnemies(enemyList, spawnPoints, encounter, this.snapshot, simulation);
		result.AddRange(enemyResult);
		List<GameObject> heroResult = this.PopulateHeroes(heroList, spawnPoints, this.snapshot, simulation);
		result.AddRange(heroResult);

		// Enemies are hidden only in a real tutorial battle on encounter number 1; every other
		// call resets the flag.
		if (!simulation &&
			this.snapshot.tutorial &&
			encounter != null &&
			encounter.number == 1) {
			this.hideEnemies = true;
		}
		else {
			this.hideEnemies = false;
		}

		return result;
	}

	/// <summary>
	/// Spawns one BattleEnemy per non-null entry, with stats scaled by enemy level, boss or
	/// miniboss and elite campaign rules. Each enemy is added to both enemies and defenders. The
	/// returned list holds the spawned game objects in list order.
	/// </summary>
	public List<GameObject> PopulateEnemies(List<EnemyData> enemyList, SpawnPoints spawnPoints, EncounterData encounter, Snapshot newSnapshot, bool simulation) {
		this.snapshot = newSnapshot;

		// Clearing with destroy first releases the game objects and data clones of any earlier
		// population.
		this.ClearEnemies(true);

		if (enemyList == null ||
			enemyList.Count <= 0) {
			return new List<GameObject>();
		}

		SpecialEnemyScaling bossScaling = this.enemiesManager.bossScaling;
		SpecialEnemyScaling miniBossScaling = this.enemiesManager.miniBossScaling;
		SpecialEnemyScaling eliteScaling = this.enemiesManager.eliteScaling;
		GameObject enemyPrefab = this.enemiesManager.prefab;
		GameObject enemyBossPrefab = this.enemiesManager.bossPrefab;
		GameObject simulationPrefab = this.enemiesManager.simulationPrefab;

		bool isEliteCampaign = false;
		if (this.mission.mode == MissionsManager.Modes.Elite) {
			isEliteCampaign = true;
		}

		int enemyLevel = this.mission.EnemyLevel();

		// These three lists run parallel to enemyList, and null enemies get placeholder entries
		// (null, -1, -1) so that index i still matches spawnPointsList and enemyEvolutionLevels.
		List<CharacterData> enemyCharacterDataList = new List<CharacterData>();
		List<int> enemyLevels = new List<int>();
		List<int> enemyEvolutionLevels = new List<int>();

		// reset the seed cause see defender's enemies could have changed and we need to make sure the new enemies are the same for everyone
		if (this.snapshot.seed > 0) {
			RandomHelper.SetSeed(this.snapshot.seed);
			// The seed is bumped after use, so the next population on this snapshot draws a
			// different but still shared sequence.
			this.snapshot.seed += 1;
		}

		// Slot 0 always gets 0. The remaining slots are filled with distinct draws from
		// RandomHelper.Range(1, enemyList.Count) until the list is as long as enemyList. With a
		// single enemy the loop never runs.
		List<int> evolutionList = new List<int>();
		evolutionList.Add(0);
		while (evolutionList.Count < enemyList.Count) {
			int index = RandomHelper.Range(1, enemyList.Count);
			if (evolutionList.Contains(index)) {
				continue;
			}
			evolutionList.Add(index);
		}

		for (int i = 0; i < enemyList.Count; i++) {
			EnemyData enemyData = enemyList[i];
			if (enemyData != null) {
				enemyCharacterDataList.Add(enemyData.characterData);
				enemyLevels.Add(enemyLevel);

				// have the enemies evolve in a rando pattern
				int newEvolutionLevel = this.enemiesManager.EnemyEvolutionLevel(enemyLevel, evolutionList[i]);
				enemyEvolutionLevels.Add(newEvolutionLevel);
			}
			else {
				enemyCharacterDataList.Add(null);
				enemyLevels.Add(-1);
				enemyEvolutionLevels.Add(-1);
			}
		}

		bool bossEncounter = this.IsBossEncounter();
		List<SpawnPoints.SpawnPoint> spawnPointsList = null;

		if (encounter == null ||
			!encounter.specificPlacing) {
			// Without specific placing, SpawnPoints arranges the points from the characters and
			// levels. With specific placing the raw right-side points are used in their authored
			// order. Either way spawnPointsList[i] is read for each i, so the list must be at
			// least as long as enemyList.
			spawnPointsList = spawnPoints.SpawnPointForCharacters(enemyCharacterDataList, enemyLevels, SpawnPoints.SpawnPointsType.Right, SpawnPoints.SpawnPointsCharacterType.Enemy, bossEncounter);
		}
		else {
			spawnPointsList = spawnPoints.GetSpawnPoints(SpawnPoints.SpawnPointsType.Right);
		}

		List<GameObject> result = new List<GameObject>();

		IdleNumber xpForLevel = this.enemiesManager.XPForLevel(enemyLevel);

		for (int i = 0; i < enemyList.Count; i++) {
			EnemyData enemyData = enemyList[i];

			if (enemyData == null) {
				continue;
			}

			if (enemyData.characterData == null) {
				continue;
			}

			Vector3 enemyPosition = Vector3.zero;
			Quaternion enemyRotation = Quaternion.identity;
			SpawnPoints.SpawnPoint spawnPoint = spawnPointsList[i];
			enemyRotation = spawnPoint.transform.rotation;

			GameObject prefab = null;

			if (simulation) {
				prefab = simulationPrefab;
			}

			bool bossMonster = false;
			bool miniBossMonster = false;
			// With specific placing the encounter names the boss by index, and miniboss indices
			// also count as boss monsters. Otherwise BOSS_INDEX picks the boss, but only in a boss
			// encounter.
			if (encounter != null &&
				encounter.specificPlacing) {
				if (i == encounter.bossIndex) {
					bossMonster = true;
				}
				else {
					foreach (int miniBossIndex in encounter.miniBossIndices) {
						if (i == miniBossIndex) {
							bossMonster = true;
							miniBossMonster = true;
						}
					}
				}
			}
			else if ((encounter == null ||
				!encounter.specificPlacing) &&
				(bossEncounter &&
				i == this.BOSS_INDEX)) {
				bossMonster = true;
			}

			// Bosses load the model for the maximum evolution level and fall back to the boss
			// prefab; others use the minimum level and the generic enemy prefab. In simulation the
			// simulation prefab is used and no loading happens.
			if (bossMonster) {
				if (prefab == null) {
					prefab = enemyData.LoadBattlePrefab(this.playerData.maximumEvolutionModelLevel);
					if (prefab == null) {
						// just the default boss prefab
						prefab = enemyBossPrefab;
					}
				}
			}
			else { // no boss monster
				if (prefab == null) {
					prefab = enemyData.LoadBattlePrefab(this.playerData.minimumEvolutionModelLevel);
					if (prefab == null) {
						prefab = enemyPrefab;
					}
				}
			}
			
			GameObject enemyObject = Pooler.Instantiate(Pooler.PoolType.BattleOnly, prefab, enemyPosition, enemyRotation);
			enemyObject.name = "ENEMY_" + prefab.name + "_" + i;
			enemyObject.SetActive(true);
			dataManager.StartCoroutine(HeroesManager.FixCharacterShaders(enemyObject));
			result.Add(enemyObject);

			BattleCharacter battleCharacter = enemyObject.GetComponent<BattleCharacter>();
			if (battleCharacter == null) {
				battleCharacter = enemyObject.AddComponent<BattleCharacter>();
			}
			battleCharacter.enabled = true;

			battleCharacter.spawnPoint = spawnPoint;
			// The character is parented under its spawn point so that scaling the spawn point
			// scales the model.
			battleCharacter.transform.SetParent(spawnPoint.transform);

			// make bosses bigger
			float scale = DataManager.FloatConstants["C_EnemyModelScale"];
			if (bossMonster &&
				!simulation) {
				scale = DataManager.FloatConstants["C_BossModelScale"];
				if (miniBossMonster) {
					scale = DataManager.FloatConstants["C_MiniBossModelScale"];
				}
			}
			TransformHelper.Scale(spawnPoint.transform, scale);

			BattleEnemy battleEnemy = enemyObject.GetComponent<BattleEnemy>();
			if (battleEnemy == null) {
				battleEnemy = enemyObject.AddComponent<BattleEnemy>();
			}
			battleEnemy.enabled = true;

			battleEnemy.Init();

			battleEnemy.engagement = this;

			EnemyScaling enemyScaling = this.enemiesManager.GetEnemyScaling(enemyLevel);
			BossBar localBossBar = null;

			// create character data, apply special scaling if it's a boss etc
			CharacterData newCharacterData = enemyData.characterData;
			// The original parent is saved before cloning so the clone can be put back beside the
			// source data.
			Transform originalEnemyParent = enemyData.transform.parent;

			EnemyData clonedEnemyData = this.CloneEnemyData(enemyData);

			// Multiplied by each special scaling that applies. For example, a boss multiplier of 2
			// in an elite campaign with 1.5 gives skills 3 times their level.
			float skillLevelMultiplier = 1f;
			if (bossMonster) {
				SpecialEnemyScaling bossScalingToUse = bossScaling;
				// boss or miniboss
				if (!miniBossMonster) {
					clonedEnemyData.name += " Boss";
				}
				else { // mini boss
					clonedEnemyData.name += " MiniBoss";
					bossScalingToUse = miniBossScaling;
				}
				// The first ApplyScaling passes cleanup false because its input is the shared
				// source data, which must not be destroyed. Later calls pass true, destroying each
				// intermediate copy and dropping it from clonedCharacterData.
				newCharacterData = this.ApplyScaling(newCharacterData, enemyScaling, false);
				newCharacterData = this.ApplyScaling(newCharacterData, bossScalingToUse, true);
				skillLevelMultiplier *= bossScalingToUse.skillLevelMultiplier;
				if (isEliteCampaign) {
					newCharacterData = this.ApplyScaling(newCharacterData, eliteScaling, true);
					skillLevelMultiplier *= eliteScaling.skillLevelMultiplier;
				}
				if (!simulation) {
					newCharacterData.name += "_boss";
				}
				// only have a boss bar on the main boss
				if (!simulation &&
					!miniBossMonster) {
					if (this.bossBar == null) {
						OurLog.Log("PopulateEnemies bossBar not valid?!");
					}
					localBossBar = bossBar;
				}
			}
			else { // not a boss!
				newCharacterData = this.ApplyScaling(newCharacterData, enemyScaling, false);
				if (isEliteCampaign) {
					newCharacterData = this.ApplyScaling(newCharacterData, eliteScaling, true);
					skillLevelMultiplier *= eliteScaling.skillLevelMultiplier;
				}
			}

			clonedEnemyData.transform.SetParent(originalEnemyParent);
			// The scaled data is hung under the clone, so the clone's hierarchy owns everything
			// this enemy uses.
			newCharacterData.transform.SetParent(clonedEnemyData.transform);
			clonedEnemyData.characterData = newCharacterData;
			clonedEnemyData.characterData.playerData = this.playerData;
			battleEnemy.data = clonedEnemyData;
			battleCharacter.Init(newCharacterData, battle, localBossBar, playerData, false, null, simulation);
			battleCharacter.SetLevel(enemyLevel);
			battleCharacter.SetEvolution(enemyEvolutionLevels[i]);
			battleCharacter.SetEngagement(this);

			// set the character data skills (this is our own list, if we mess with the xml data it'll mess up all enemies and the GDE)
			for (int index = 0; index < clonedEnemyData.characterData.skills.Count; index++) {
				SkillTemplate skillTemplate = clonedEnemyData.characterData.skills[index];
				if (skillTemplate == null) {
					continue;
				}
				battleEnemy.AddSkill(skillTemplate);
			}

			battleEnemy.SetBattle(this.battle);
			// Skills are built from the XP for the enemy level, the product of the special
			// multipliers and the current snapshot.
			battleEnemy.CreateBattleSkills(xpForLevel, skillLevelMultiplier, this.snapshot);
				
			this.enemies.Add(battleEnemy);
			this.defenders.Add(battleCharacter);

			// In simulation the enemy stays under its spawn point. In a real battle it moves to
			// charactersContainer and is snapped to the spawn point's world position.
			if (!simulation) {
				// parent to the defender's pen
				enemyObject.transform.SetParent(this.charactersContainer.transform);

				enemyObject.transform.position = spawnPoint.transform.position;
			}
		}

		return result;
	}

	/// <summary>
	/// Spawns the opponent's heroes as defenders, looking up each one's snapshot record to
	/// initialise it. They are added to heroes and defenders, and the spawned objects are returned
	/// in list order.
	/// </summary>
	public List<GameObject> PopulateHeroes(List<HeroData> heroList, SpawnPoints spawnPoints, Snapshot snapshot, bool simulation) {
		if (heroList == null ||
			heroList.Count <= 0) {
			return new List<GameObject>();
		}

		// Heroes without a battle model fall back to the enemies manager's generic prefab.
		GameObject heroPrefab = this.enemiesManager.prefab;
		GameObject simulationPrefab = this.enemiesManager.simulationPrefab;

		List<CharacterData> enemyCharacterDataList = new List<CharacterData>();

		// fill the list
		if (heroList.Count > 0) {
			for (int i = 0; i < heroList.Count; i++) {
				HeroData heroData = heroList[i];
				if (heroData != null) {
					enemyCharacterDataList.Add(heroData.characterData);
				}
				else {
					enemyCharacterDataList.Add(null);
				}
			}
		}

		List<SpawnPoints.SpawnPoint> spawnPointsList = null;

		// Null heroes keep a null slot so that spawnPointsList[i] still lines up with heroList[i].
		spawnPointsList = spawnPoints.SpawnPointForCharacters(enemyCharacterDataList, null, SpawnPoints.SpawnPointsType.Right, SpawnPoints.SpawnPointsCharacterType.Hero, false);
		List<GameObject> result = new List<GameObject>();

		// Player data is switched to the opposite side's mode, so evolution and items are read
		// from the opponent's saved data. It is restored after the loop, and nothing may return
		// between the two calls.
		if (snapshot.weAreAttacker) {
			playerData.SetDataModeAndReload(PlayerData.DataMode.Defender);
		}
		else {
			playerData.SetDataModeAndReload(PlayerData.DataMode.Attacker);
		}

		for (int i = 0; i < heroList.Count; i++) {
			HeroData heroData = heroList[i];

			if (heroData == null) {
				continue;
			}

			if (heroData.characterData == null) {
				continue;
			}

			SpawnPoints.SpawnPoint spawnPoint = spawnPointsList[i];
			int heroEvolutionLevel = playerData.HeroEvolution(heroData.id);
			List<Item> heroItems = playerData.GetHeroItems(heroData.id, this.itemsManager);

			GameObject prefab = null;

			if (simulation) {
				prefab = simulationPrefab;
			}
			else {
				prefab = heroData.LoadBattlePrefab(heroEvolutionLevel);
				if (prefab == null) {
					prefab = heroPrefab;
				}
			}

			GameObject heroObject = Pooler.Instantiate(Pooler.PoolType.BattleOnly, prefab, spawnPoint.transform.position, spawnPoint.transform.rotation);
			heroObject.SetActive(true);
			dataManager.StartCoroutine(HeroesManager.FixCharacterShaders(heroObject));
			
			BattleHero battleHero = heroObject.GetComponent<BattleHero>();
			if (battleHero == null) {
				battleHero = heroObject.AddComponent<BattleHero>();
			}
			battleHero.enabled = true;

			List<SnapshotCharacter> snapshotCharacters = snapshot.enemies;
			if (!snapshot.weAreAttacker) {
				snapshotCharacters = snapshot.heroes;
			}
			// A hero missing from the snapshot is initialised with a blank snapshot character.
			SnapshotCharacter snapshotHero = TimeManager.BlankSnapshotCharacter();
			foreach (SnapshotCharacter snapshotCharacter in snapshotCharacters) {
				if (snapshotCharacter.id == heroData.id) {
					snapshotHero = snapshotCharacter;
					break;
				}
			}
			battleHero.Init(heroData, playerData, spawnPoint, snapshotHero, simulation, battle, heroItems, null);
			battleHero.name = "HERO_DEFENDER_" + heroData.id + "_" + i;
			result.Add(heroObject);
			
			BattleCharacter battleCharacter = battleHero.battleCharacter;
			battleCharacter.SetEngagement(this);
			battleCharacter.spawnPoint = spawnPoint;

			// make heroes bigger (regardless of sim or not)
			float scale = DataManager.FloatConstants["C_HeroModelScale"];
			TransformHelper.Scale(spawnPoint.transform, scale);

			this.heroes.Add(battleHero);
			this.defenders.Add(battleCharacter);

			if (!simulation) {
				// parent to the defender's pen
				battleHero.transform.SetParent(this.charactersContainer.transform);
				
				battleHero.transform.position = spawnPoint.transform.position;
			}
		}
		playerData.RestoreDataModeAndReload();
		return result;
	}

	/// <summary>
	/// Despawns and destroys any BattleEnemy under charactersContainer that is not in the current
	/// enemies list, such as leftovers from a previous encounter.
	/// </summary>
	private void RemoveExistingEnemies() {
		BattleEnemy[] battleEnemies = this.charactersContainer.GetComponentsInChildren<BattleEnemy>();
		foreach (BattleEnemy enemy in battleEnemies) {
			bool found = false;
			foreach (BattleEnemy battleEnemy in this.enemies) {
				if (enemy == battleEnemy) {
					found = true;
					break;
				}
			}
			if (!found) {
				enemy.Despawn();
				Pooler.Destroy(enemy.gameObject);
			}
		}
		battleEnemies = null;
	}

	/// <summary>
	/// Heroes in the battle's active party are kept as well as defending heroes, so only stray hero
	/// objects are destroyed.
	/// </summary>
	private void RemoveExistingHeroes() {
		BattleHero[] battleHeroes = this.charactersContainer.GetComponentsInChildren<BattleHero>();
		foreach (BattleHero hero in battleHeroes) {
			bool found = false;
			foreach (BattleHero battleHero in this.heroes) {
				if (hero == battleHero) {
					found = true;
					break;
				}
			}
			foreach (UICharacter uiCharacter in this.battle.party.active) {
				if (hero == uiCharacter.battleHero) {
					found = true;
					break;
				}
			}
			if (!found) {
				hero.Despawn();
				Pooler.Destroy(hero.gameObject);
			}
		}
		battleHeroes = null;
	}

	/// <summary>
	/// Call order: show the boss bar, remove stray enemies, then init enemies. In PVP the heroes
	/// follow; stray heroes are removed only in simulation, and defenders are walked on from the
	/// back of the pen.
	/// </summary>
	public void Begin(Snapshot snapshot, bool simulation) {
		if (this.bossBar != null &&
			!simulation) {
			this.bossBar.gameObject.SetActive(true);
		}

		// just clean out existing enemies, keep heroes
		RemoveExistingEnemies();
		InitEnemies(snapshot, simulation);

		if (snapshot.valid &&
			snapshot.mode == MissionsManager.Modes.PVP) {
			if (simulation) {
				RemoveExistingHeroes();
			}
			InitHeroes(snapshot, simulation);
			// by default, enemies are in back of the pen, walk them up if outside the window
			this.WalkOnEnemies();
		}
		// init will start attacking cause set encounterData - it's handled in battlecharacter start
	}

	/// <summary>
	/// An enemy is hidden when its snapshot record has 0 or fewer hitpoints, or when the snapshot
	/// is valid, has no record for it and is not transitioning. Hidden enemies get no health bar
	/// and never start attacking.
	/// </summary>
	private void InitEnemies(Snapshot snapshot, bool simulation) {
		for (int i = 0; i < this.enemies.Count; i++) {
			BattleEnemy enemy = this.enemies[i];

			SnapshotCharacter snapshotEnemy = TimeManager.BlankSnapshotCharacter();
			bool valid = false;
			if (snapshot.valid) {
				valid = true;
				foreach (SnapshotCharacter enemyData in snapshot.enemies) {
					if (enemyData.id == enemy.data.id) {
						snapshotEnemy = enemyData;
						// The matched snapshot character is given the snapshot's seed before being
						// passed to enemy.Init.
						snapshotEnemy.seed = snapshot.seed;
						break;
					}
				}
			}

			bool showEnemy = true;
			if ((snapshotEnemy.valid && snapshotEnemy.hitpoints <= 0) ||
				(!snapshotEnemy.valid && valid && !snapshot.transitioning)) {
				showEnemy = false;
			}

			if (!simulation &&
				showEnemy &&
				!enemy.IsBoss()) {
				enemy.CreateHealthBar(battle.healthPrefab, battle.healthContainer);
			}
			enemy.Init(enemiesManager, snapshotEnemy, valid, simulation);

			if (showEnemy) {
				// Attacking starts only while the battle is in progress and the returned menu is
				// not showing.
				if (!battle.menu.returned.showing &&
					battle.InProgress) {
					enemy.BeginAttacking();
				}
				if (this.hideEnemies) {
					enemy.battleCharacter.MakeInvisible();
				}
			}
		}
	}

	/// <summary>
	/// The snapshot lookup and the invalidation of missing heroes apply only outside PVP mode; in
	/// PVP mode every hero stays valid.
	/// </summary>
	private void InitHeroes(Snapshot snapshot, bool simulation) {
		for (int i = 0; i < this.heroes.Count; i++) {
			BattleHero hero = this.heroes[i];

			// find the data
			SnapshotCharacter snapshotHero = TimeManager.BlankSnapshotCharacter();
			if (snapshot.valid &&
				snapshot.mode != MissionsManager.Modes.PVP) {
				foreach (SnapshotCharacter heroData in snapshot.enemies) {
					if (heroData.id == hero.data.id.String()) {
						snapshotHero = heroData;
						break;
					}
				}
			}
			bool valid = true;
			if (snapshot.mode != MissionsManager.Modes.PVP &&
				!snapshotHero.valid &&
				!snapshot.transitioning) {
				valid = false;
			}
			
			if (!simulation &&
				valid) {
				hero.battleCharacter.CreateHealthBar(battle.healthPrefab, battle.healthContainer);
			}

			// The data mode is switched and restored around each hero's Begin, so evolution, level
			// and rarity come from the opponent's data.
			if (snapshot.weAreAttacker) {
				playerData.SetDataModeAndReload(PlayerData.DataMode.Defender);
			}
			else {
				playerData.SetDataModeAndReload(PlayerData.DataMode.Attacker);
			}

			int evolutionLevel = playerData.HeroEvolution(hero.data.id);
			int level = playerData.HeroLevel(hero.data.id);
			ItemsManager.Rarity heroRarity = playerData.HeroRarity(hero.data.id);

			hero.Begin(snapshot, snapshotHero, simulation, level, evolutionLevel, heroRarity, -1f);
			playerData.RestoreDataModeAndReload();
			if (valid) {
				if (!battle.menu.returned.showing &&
					battle.InProgress) {
					hero.BeginAttacking();
				}
				// Valid heroes are made invisible here; WalkOnEnemies later walks them on and
				// shows them.
				hero.battleCharacter.MakeInvisible();
				hero.CreateHealthBar();
			}
		}
	}

	/// <summary>
	/// Sorts the dead character into defending hero, attacking hero or enemy, updates counts,
	/// records and rewards, and may end the engagement. In a valid PVP snapshot the attacker-dead
	/// check and the final all-dead check are both skipped.
	/// </summary>
	public void CharacterDied(BattleCharacter character, BattleCharacter attacker, bool award, bool simulation) {
		bool killedEnemyBool = false;
		bool remember = false;
		if (this.snapshot != null &&
			this.snapshot.valid &&
			this.snapshot.mode == MissionsManager.Modes.PVP) {
			remember = true;
		}

		BattleEnemy enemy = character.GetComponent<BattleEnemy>();
		if (enemy == null) {
			
			bool support = false;
			BattleHero hero = character.GetComponent<BattleHero>();
			if (hero != null) {
				// A hero counts as support, meaning a defender, only if it is in this engagement's
				// heroes list; any other hero is on the attacking side.
				if (this.heroes.Contains(hero)) {
					support = true;
				}
			}

			if (support) {
				// don't remember heroes dying
				hero.PauseSkills();

				if (!simulation) {
					// don't despawn since it was a support hero, killedEnemy is true
					this.sceneManager.AddDeadCharacter(hero.gameObject, true);
				}

				// Defending heroes count toward deadEnemies, so HeroRevived must undo this.
				this.deadEnemies += 1;
				killedEnemyBool = true;
			}
			else {
				if (this.mission != null) {
					this.mission.RecordKnockdown(1);
				}

				// attackers died, fail mission
				if (this.battle.Mission != null &&
					!MissionsManager.CanHealInMode(this.battle.Mission.mode) &&
					!simulation) {
					this.sceneManager.AddDeadCharacter(character.gameObject, false);
				}
				if (!remember) {
					this.battle.CheckAttackersDeadAndEndIfShould();
				}
			}
		}
		else {
			// shower gold - do it now so we can use enemy data
			if (award) {
				IdleNumber goldAmount = this.RewardPlayerForEnemyKill(enemy, attacker, simulation);
				this.ShowerGold(character, enemy, goldAmount);
			}

			enemy.StopAttacking();
			if (this.enemies.Contains(enemy)) {
				// enemy, keep aside for heal skills to affect them
				if (!simulation) {
					// enemy died, killedEnemy is true
					this.sceneManager.AddDeadCharacter(enemy.gameObject, true);
				}
				if (award) {
					this.mission.RecordEnemyKilled(null, 1, false);
				}
				this.deadEnemies += 1;
battle.tutorialManager.StartTutorial("KilledEnemy");
				killedEnemyBool = true;
			}
		}

		// C# evaluates && before ||, so the kill is ignored when the battle has stopped and no
		// tutorial is showing, or whenever rewards are showing.
		if (!this.battle.InProgress &&
			!this.battle.tutorialManager.Showing() ||
			this.battle.rewards.showing) {
			killedEnemyBool = false;
		}

		if (killedEnemyBool) {
			// only check if we're battling a username sim while real battle is going, cause the server resolves all the defenders deaths
			if (this.snapshot == null ||
				!this.snapshot.valid ||
				this.snapshot.mode != MissionsManager.Modes.PVP) {
				this.CheckAllDead(award);
			}
		}
	}

	/// <summary>
	/// Ends the engagement only when the dead count covers every defender and no stray enemy was
	/// found and killed. That stray kill re-enters this path through Die.
	/// </summary>
	public bool CheckAllDead(bool award) {
		if (this.AllEnemiesAreDead() &&
			!this.MakeSureAllEnemiesAccountedFor()) {
			this.EnemiesKilled(award);
			return true;
		}
		return false;
	}

	public int GetNumDead() {
		return this.deadEnemies;
	}
	
	/// <summary>
	/// For example, 3 enemies and 2 defending heroes need deadEnemies to reach 5.
	/// </summary>
	public bool AllEnemiesAreDead() {
		int numEnemies = this.enemies.Count + this.heroes.Count;
		int numDead = this.GetNumDead();
		
		return (numDead >= numEnemies);
	}

	/// <summary>
	/// Returns true only after adopting and killing a stray BattleEnemy found under
	/// charactersContainer, which makes CheckAllDead wait. Only the first stray is handled per
	/// call, and in simulation strays are adopted but nothing is killed.
	/// </summary>
	public bool MakeSureAllEnemiesAccountedFor() {
		if (this.battle == null) {
			return false;
		}
		BattleEnemy[] depenedersInPen = this.charactersContainer.GetComponentsInChildren<BattleEnemy>();
		if (depenedersInPen.Length == this.enemies.Count) {
			return false;
		}
		foreach (BattleEnemy enemy in depenedersInPen) {
			if (!this.enemies.Contains(enemy)) {
				this.enemies.Add(enemy);
				if (!this.battle.Simulation) {
					this.sceneManager.AddDeadCharacter(enemy.gameObject, true);
					
					// this is an evil hack cause if we kill the enemy here via Die, it'll kick back here and try to end the engagement
					// but the engagement's still going here
					BattleCharacter dep = enemy.GetComponent<BattleCharacter>();
					dep.Die(true, false);
					return true;
				}
			}
		}
		return false;
	}
	
	/// <summary>
	/// Notifies the battle first and then starts the "KilledAllEnemies" tutorial.
	/// </summary>
	private void EnemiesKilled(bool award) {
		if (this.battle == null) {
			return;
		}
		this.battle.EngagementComplete(this, award);
battle.tutorialManager.StartTutorial("KilledAllEnemies");
	}
	
	/// <summary>
	/// The battle chooses the targets from defenders, and the result is the sum of each target's
	/// damage. With no defenders the result is 0 and the battle is not asked.
	/// </summary>
	public IdleNumber AffectDefenderWithSkill(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill) {
		if (this.defenders.Count <= 0) {
			return 0;
		}

		List<BattleCharacter> possibleAttackDefenders = this.battle.GetEnemyTargetsForSkill(this.defenders, battleSkill.template, attacker, ref this.snapshot);

		IdleNumber totalDamage = 0;
		foreach (BattleCharacter defender in possibleAttackDefenders) {
			totalDamage += defender.TakeHitFromSkill(this.battle.Mission, attacker, attackerData, battle, battleSkill, ref this.snapshot);
		}
		return totalDamage;
	}

	/// <summary>
	/// Only defending heroes decrement deadEnemies, mirroring the increment in CharacterDied.
	/// </summary>
	public void HeroRevived(BattleHero hero) {
		// don't remember heroes dying, so don't remember them being revived
		if (this.heroes.Contains(hero)) {
			this.deadEnemies -= 1;
		}
	}

	/// <summary>
	/// Works like AffectDefenderWithSkill but adds up the healing from each chosen target.
	/// </summary>
	public IdleNumber HealDefenderWithSkill(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill) {
		if (this.defenders.Count <= 0) {
			return 0;
		}

		List<BattleCharacter> possibleHealDefenders = this.battle.GetEnemyTargetsForSkill(this.defenders, battleSkill.template, attacker, ref this.snapshot);

		IdleNumber healAmount = 0;
		foreach (BattleCharacter defender in possibleHealDefenders) {
			healAmount += defender.HealFromSkill(attacker, attackerData, battleSkill, battle, ref this.snapshot);
		}
		return healAmount;
	}

	/// <summary>
	/// True only with a mission set, an encounter index of 0 or more, a boss mission and a boss
	/// encounter at that index.
	/// </summary>
	private bool IsBossEncounter() {
		if (this.mission == null) {
			return false;
		}

		if (this.encounterIndex <= -1) {
			return false;
		}
		
		if (!this.mission.IsBossMission()) {
			return false;
		}
		
		if (!this.mission.IsBossEncounter(this.encounterIndex)) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Pays SP to each living active party hero and gold to the player, records both on the
	/// mission, counts boss kills, saves and returns the gold. It returns 0 without side effects
	/// when the enemy, its data, the mission or the player data is missing.
	/// </summary>
	private IdleNumber RewardPlayerForEnemyKill(BattleEnemy enemy, BattleCharacter attacker, bool simulation) {
		if (enemy == null || enemy.data == null) {
			return 0;
		}
		if (this.mission == null) {
			return 0;
		}
		if (playerData == null) {
			return 0;
		}
		
		// personal XP based on cap level, not enemy level
		EnemyData data = enemy.data;
		// XP per enemy comes from the lower of the attacker's level plus 10 and the mission level.
		// For example, attacker level 5 in a level 30 mission uses level 15. This overwrites
		// mission.xpPerEnemy, which SetXP also reads.
		this.mission.xpPerEnemy = (BeardyIdleNumber)MissionsManager.XPPerEnemyForMissionLevel(System.Math.Min((int)(attacker.level + 10), (int)this.mission.level));
		// With an enemy SP multiplier of 2, a battle multiplier of 1 and a player bonus of 0.5, SP
		// is 2 × 1 × 1.5 = 3 times the shaved base. Gold follows the same pattern.
		IdleNumber sp = this.mission.xpPerEnemy.Shave() * (data.spMultiplier * battle.CurrentSPMultiplier() * (1 + playerData.GetSPMultiplier()));
		IdleNumber gp = this.mission.goldPerEnemy.Shave() * (data.goldMultiplier * battle.CurrentGoldMultiplier() * (1 + playerData.GetGoldMultiplier()));
			
		IdleNumber totalXP = 0;
		foreach (UICharacter hero in this.battle.party.active) {
			if (hero.dead) {
				continue;
			}
			if (hero.heroData == null) {
				continue;
			}
			// xp based on how many heroes are alive

			// spMultiplier of this particular hero (skull syndrome)
			IdleNumber heroXP = sp * hero.battleHero.battleCharacter.SPMultiplier();

			totalXP += heroXP;
			playerData.AddSP(hero.heroData.id, heroXP);
			hero.SetSP();
			if (hero.battleHero.battleCharacter == attacker) {
				hero.EnemyKilled();
			}
		}
			
		playerData.AddGold(gp);
		if (this.mission != null) {
			this.mission.RecordXPGain(totalXP);
			this.mission.RecordGoldGain(gp);
		}
		this.battle.SetGold();
		if (enemy.IsBoss()) {
			if (this.mission.mode == MissionsManager.Modes.Elite) {
				this.battle.eventsManager.IncrementEvents("Ecampaign");
			}
			this.mission.RecordBossesKilled(1);
		}
		
		if (!simulation) {
			// Update stats in PlayerData
			playerData.AddEnemyKills(enemy.data.characterData.category.String(), 1);
		}
		
		// i don't really want a save call here... but the save buttons seem to be under the character container thing, didn't work
		dataManager.Save(true, this.mission.mode);
		
		battle.party.CheckCharactersCanAffordUpgrades();

		return gp;
	}

	/// <summary>
	/// Returns the mission-based XP capped at the attacker-level XP times C_SpCapMulti plus
	/// C_SpCapAdd. For example, a level XP of 100 with a multiplier of 2 and an add of 10 gives a
	/// cap of 210.
	/// </summary>
	public IdleNumber SetXP(BattleEnemy enemy, BattleCharacter attacker) {
		IdleNumber personalXP = this.CalculateXP((IdleNumber)this.mission.xpPerEnemy, enemy);
		IdleNumber levelXP = this.CalculateXP(MissionsManager.XPPerEnemyForMissionLevel((int)attacker.level), enemy);
		IdleNumber personalXPCap = levelXP * DataManager.FloatConstants["C_SpCapMulti"] + DataManager.IntConstants["C_SpCapAdd"];
		
		if (personalXP <= personalXPCap) {
			return personalXP;
		}
		
		return personalXPCap;
	}
	
	/// <summary>
	/// Applies the enemy's SP multiplier, the battle's current multiplier and the player's bonus as
	/// (1 + bonus).
	/// </summary>
	private IdleNumber CalculateXP(IdleNumber xpPerEnemy, BattleEnemy enemy) {
		IdleNumber xpForEnemy = xpPerEnemy * enemy.data.spMultiplier * battle.CurrentSPMultiplier() * (1 + playerData.GetSPMultiplier());
		return xpForEnemy;
	}

	/// <summary>
	/// Outside a boss encounter the stored bar is cleared to null. PopulateEnemies reads this field
	/// when spawning, so this must run before it.
	/// </summary>
	public void SetBossBarIfShould(BossBar newBossBar) {
		BossBar bossBarToUse = newBossBar;
		
		if (!this.IsBossEncounter()) {
			bossBarToUse = null;
		}
		
		this.SetBossBar(bossBarToUse);
	}

	public void SetBossBar(BossBar newBossBar) {
		this.bossBar = newBossBar;
	}

	/// <summary>
	/// First only living idle enemies are tried, stopping at the first that dances. If none dances,
	/// Dance(true) is tried on each living enemy until one succeeds.
	/// </summary>
	public void DoEnemyVictoryDance() {
		// if any are idle, have them dance
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			if (!enemy.battleCharacter.IsIdling()) {
				continue;
			}
			if (enemy.battleCharacter.Dance()) {
				return;
			}
		}

		// no dancers? any that are walking on?
		// try dancing until one of them dances
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			if (enemy.battleCharacter.Dance(true)) {
				break;
			}
		}
	}

	/// <summary>
	/// Only living defenders are paused, both enemies and heroes.
	/// </summary>
	public void PauseEnemies() {
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			enemy.PauseSkills();
		}

		foreach (BattleHero hero in this.heroes) {
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			hero.PauseSkills();
		}
	}

	/// <summary>
	/// Returns true if at least one living enemy or hero was resumed.
	/// </summary>
	public bool ResumeEnemies() {
		bool result = false;
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}

			result = true;
			enemy.ResumeSkills();
		}

		foreach (BattleHero hero in this.heroes) {
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			
			result = true;
			hero.ResumeSkills();
		}
		return result;
	}

	/// <summary>
	/// Returns true if at least one living defender had its skills reset.
	/// </summary>
	public bool ResetEnemySkills() {
		bool result = false;
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}

			result = true;
			enemy.ResetSkills();
		}
		
		foreach (BattleHero hero in this.heroes) {
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			
			result = true;
			hero.ResetSkills();
		}
		return result;
	}

	/// <summary>
	/// Returns the scaled copy and tracks it in clonedCharacterData. With cleanup true the input
	/// copy is removed from tracking and destroyed, so the caller must not use it again. A null
	/// input gives null.
	/// </summary>
	private CharacterData ApplyScaling(CharacterData characterData, SpecialEnemyScaling scaling, bool cleanup) {
		if (characterData == null) {
			return null;
		}
		CharacterData newCharacterData = characterData.ApplyScaling(scaling);
		if (cleanup) {
			if (this.clonedCharacterData.Contains(characterData)) {
				this.clonedCharacterData.Remove(characterData);
			}
			Pooler.Destroy(characterData.gameObject);
			characterData = null;
		}
		this.clonedCharacterData.Add(newCharacterData);
		return newCharacterData;
	}

	/// <summary>
	/// Same as the SpecialEnemyScaling overload, for the per-level EnemyScaling.
	/// </summary>
	private CharacterData ApplyScaling(CharacterData characterData, EnemyScaling scaling, bool cleanup) {
		if (characterData == null) {
			return null;
		}
		CharacterData newCharacterData = characterData.ApplyScaling(scaling);
		if (cleanup) {
			if (this.clonedCharacterData.Contains(characterData)) {
				this.clonedCharacterData.Remove(characterData);
			}
			Pooler.Destroy(characterData.gameObject);
			characterData = null;
		}
		this.clonedCharacterData.Add(newCharacterData);
		return newCharacterData;
	}
	
	/// <summary>
	/// Walks on and shows invisible living defenders in order, returning as soon as a visible one
	/// is found. Heroes are reached only if every living enemy was invisible.
	/// </summary>
	public void WalkOnEnemies() {
		// if there's one that's visible, then return cause they're all visible
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter.IsDead()) {
				continue;
			}
			if (enemy.battleCharacter.visible) {
				return;
			}
			// any that aren't visible, make visible and have them walk on
			enemy.battleCharacter.WalkOn("right");
			enemy.battleCharacter.MakeVisible();
		}

		foreach (BattleHero hero in this.heroes) {
			if (hero.battleCharacter.IsDead()) {
				continue;
			}
			if (hero.battleCharacter.visible) {
				return;
			}
			// any that aren't visible, make visible and have them walk on
			hero.battleCharacter.WalkOn("right");
			hero.battleCharacter.MakeVisible();
		}
	}

	/// <summary>
	/// No effect for zero or negative gold; bosses get the larger coin prefab.
	/// </summary>
	private void ShowerGold(BattleCharacter character, BattleEnemy enemy, IdleNumber gold) {
		if (gold <= 0) {
			return;
		}

		GameObject prefab = this.battle.goldCoinsFewPrefab;

		if (enemy.IsBoss()) {
			prefab = this.battle.goldCoinsPrefab;
		}
		
		character.ShowerGold(prefab);
	}

	/// <summary>
	/// Linear search of both lists, comparing by BattleCharacter reference.
	/// </summary>
	public bool CharacterIsDefender(BattleCharacter character) {
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy.battleCharacter == character) {
				return true;
			}
		}
		foreach (BattleHero hero in this.heroes) {
			if (hero.battleCharacter == character) {
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Calls Die on every living enemy that has a BattleCharacter; null and already dead entries
	/// are skipped.
	/// </summary>
	public void MakeSureEnemiesDead() {
		foreach (BattleEnemy enemy in this.enemies) {
			if (enemy == null) {
				continue;
			}
			BattleCharacter battleCharacter = enemy.GetComponent<BattleCharacter>();
			if (battleCharacter == null) {
				continue;
			}
			if (battleCharacter.IsDead()) {
				continue;
			}
			battleCharacter.Die();
		}
	}
}
