/*
 * Scrolls a side-on battle scene: ground tiles, sky tiles, theme prefabs placed in scenery nodes,
 * generated scenery, enemies and dead characters all slide left at one speed during each timed
 * transition. Show applies a theme, caches tile widths and start positions, fills the scenery
 * nodes and runs the scenery generators for the current and next sections from two seeds.
 * TransitionScene sets the speed and timing, then Update drives DoUpdate each frame until the time
 * runs out. Every second transition swaps the current and next ground sections and regenerates the
 * next one, while sky tiles loop on their own once they pass a bound.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class SceneManager : MonoBehaviour {

	//values
	public UIParty party;
	public Theme currentTheme;

	//gameobjects
	private int numMoveIterations = 2;
	/// <summary>
	/// Objects placed inside scenery nodes, indexed by the slot stored for each node in
	/// currentSceneryNodeIndices, so a node's old object can be found and replaced in place.
	/// </summary>
	private List<GameObject>  currentSceneryInNodes = new List<GameObject>();
	private List<GameObject>  currentParticlesInNodes = new List<GameObject>();
	private Dictionary<GameObject, int>  currentSceneryNodeIndices = new Dictionary<GameObject, int>();
	public GameObject charactersContainer;
	public GameObject sun;
	public List<GameObject>  sceneryNodes = new List<GameObject>();
	public List<GameObject>  currentSkyTiles = new List<GameObject>();
	public List<GameObject>  nextSkyTiles = new List<GameObject>();
	public List<GameObject>  currentGroundTiles = new List<GameObject>();
	public List<GameObject>  nextGroundTiles = new List<GameObject>();
	public Animator screenShake;

	//enemies
	public List<GameObject>  enemies;
	public List<GameObject>  deadCharacters;
	public List<GameObject>  deadCharactersToRemove;

	//variables
	public bool active;
	public bool transitioning;
	public bool swapped;
	public float transitionTimeSeconds;
	public float swapTime;
	public float moveSpeed;
	/// <summary>
	/// Fraction of the transition time that is left when the swap check runs, e.g. 0.5 with a 3 s
	/// transition checks at 1.5 s remaining.
	/// </summary>
	public float swapPosition;

	public List<float>  skyTileWidths = new List<float>();
	public List<float>  groundTileWidths = new List<float>();
	public List<float>  currentSkyTilePositions = new List<float>();
	public List<float>  nextSkyTilePositions = new List<float>();
	public List<float>  currentGroundTilePositions = new List<float>();
	public List<float>  nextGroundTilePositions = new List<float>();

	public List<float>  skyBounds = new List<float>(); //the x of where the tile ends

	public List<SceneryGenerator>  currentGenerators = new List<SceneryGenerator>();
	public List<SceneryGenerator>  nextGenerators = new List<SceneryGenerator>();

	public List<GameObject>  sceneryVolumes = new List<GameObject>();
	public List<GameObject>  currentScenery = new List<GameObject>();
	public List<GameObject>  nextScenery = new List<GameObject>();

	int nextSeed;
	/// <summary>
	/// Counts transitions since the last ground swap, from 0 up to numMoveIterations - 1.
	/// </summary>
	int moveIteration;

	//system
	Action completeFunc;

	/// <summary>
	/// Length every transition starts with; TransitionScene uses this rather than its time
	/// argument, which only shortens what is left.
	/// </summary>
	public static float TransitionSpeedSeconds = 3;

	void Start ()
	{
		// Widths come from the gap between current and next tiles, so they must be measured here
		// before any transition moves the tiles.
		GetWidthsAndBounds();
	}

	void Update ()
	{
		// Nothing moves unless a transition was started and Clear has not switched the scene off
		// since.
		if (!transitioning || !active) {
			return;
		}

		DoUpdate(Time.deltaTime);
	}

	/// <summary>
	/// Dead characters keep scrolling with the scene; those flagged with removeIt are also queued
	/// for destruction by ClearDeadCharacters at the end of the transition.
	/// </summary>
	public void AddDeadCharacter (GameObject character, bool removeIt)
	{
		if (deadCharacters == null) {
			deadCharacters = new List<GameObject>();
		}

		deadCharacters.Add(character);

		if (removeIt) {
			if (deadCharactersToRemove == null) {
				deadCharactersToRemove = new List<GameObject>();
			}
			deadCharactersToRemove.Add(character);
		}
	}

	public void Show (int campaignSeed, Theme newTheme, int firstSeed, int secondSeed)
	{
		SetTheme(newTheme);
		// The cached lists are filled only once, so after the first call this leaves the
		// measurements from the starting layout untouched.
		GetWidthsAndBounds();

		GenerateScene(firstSeed, secondSeed);
		this.gameObject.SetActive(true);
	}

	public void Hide ()
	{
		Clear(true);
		this.gameObject.SetActive(false);
	}

	void GetTileWidths ()
	{
		GetTileWidths(currentGroundTiles, nextGroundTiles, groundTileWidths);
		GetTileWidths(currentSkyTiles, nextSkyTiles, skyTileWidths);

		GetTilePositions(currentGroundTiles, currentGroundTilePositions);
		GetTilePositions(nextGroundTiles, nextGroundTilePositions);
		GetTilePositions(currentSkyTiles, currentSkyTilePositions);
		GetTilePositions(nextSkyTiles, nextSkyTilePositions);
	}

	/// <summary>
	/// Width of each tile is the x distance from the current tile to the next tile at the same
	/// index, e.g. 0 and 20 give 20; the list is skipped once it holds one entry per tile.
	/// </summary>
	void GetTileWidths (List<GameObject>  tiles, List<GameObject>  next, List<float>  widths)
	{
		if (widths.Count == tiles.Count) {
			return; //already got!
		}

		for (int i = 0; i < tiles.Count; i ++) {
			var current = tiles[i];
			var nextTile = next[i];

			var diff = nextTile.transform.localPosition.x - current.transform.localPosition.x;
			widths.Add(diff);
		}
	}

	/// <summary>
	/// Records each tile's starting x so ResetTiles can put the tiles back on a full clear.
	/// </summary>
	void GetTilePositions (List<GameObject>  tiles, List<float>  positions)
	{		
		if (positions.Count == tiles.Count) {
			return; //already got
		}

		for (int i = 0; i < tiles.Count; i ++) {
			var current = tiles[i];
			var position = current.transform.localPosition.x;
			positions.Add(position);
		}
	}

	/// <summary>
	/// A sky tile's bound is its start x minus its width, e.g. start 0 and width 20 give -20, the
	/// point where it has scrolled one full width. Needs skyTileWidths filled first, which
	/// GetWidthsAndBounds ensures.
	/// </summary>
	void GetSkyTileBounds ()
	{
		if (skyBounds.Count >= currentSkyTiles.Count) {
			return; //Already got
		}

		for (int i = 0; i < currentSkyTiles.Count; i ++) {
			var current = currentSkyTiles[i];
			float width = skyTileWidths[i];
			var bounds = current.transform.localPosition.x - width;
			skyBounds.Add(bounds);
		}
	}

	/// <summary>
	/// Index 0 reads the current ground section and any higher index the next one; the generators
	/// come from the SceneryChunk under its first tile, copied into a new list so later additions
	/// leave the chunk's own list alone. Returns null when the tile, chunk or its list is missing.
	/// </summary>
	List<SceneryGenerator>  GeneratorsFromGround (int index)
	{
		List<GameObject>  tiles = currentGroundTiles;
		if (index > 0) {
			tiles = nextGroundTiles;
		}

		GameObject firstTile = tiles[0];
		if (firstTile == null) {
			return null;
		}
		SceneryChunk chunk = firstTile.GetComponentInChildren<SceneryChunk>();
		if (chunk == null) {
			return null;
		}
		if (chunk.generators == null) {
			return null;
		}
		List<SceneryGenerator>  newGenerators = new List<SceneryGenerator>();
		newGenerators.AddRange(chunk.generators);
		return newGenerators;

	}

	/// <summary>
	/// Geometry for both sections is placed first, then current scenery is generated paired against
	/// the next generators; the next pass skips geometry because it was just inserted.
	/// </summary>
	void GenerateScene (int firstSeed, int secondSeed)
	{
		InsertSceneryGeometry(0, firstSeed);
		InsertSceneryGeometry(1, secondSeed);

		List<SceneryGenerator>  firstGenerators = GetCurrentGenerators();
		List<SceneryGenerator>  secondGenerators = GetNextGenerators();

		GenerateScene(0, firstSeed, firstGenerators, secondGenerators, currentScenery);
		GenerateNextScenery(secondSeed, false);

		nextSeed = secondSeed;
	}

	public void GenerateNextScenery (int seed)
	{
		GenerateNextScenery(seed, true);
	}

	/// <summary>
	/// Each next generator is paired with the current generator of the same index, so both lists
	/// must be rebuilt after any geometry change.
	/// </summary>
	public void GenerateNextScenery (int seed, bool insertGeometry)
	{
		nextSeed = seed;
		if (insertGeometry) {
			InsertSceneryGeometry(1, seed);
		}
		List<SceneryGenerator>  currGenerators = GetCurrentGenerators();
		List<SceneryGenerator>  nextGenerators = GetNextGenerators();
		GenerateScene(1, seed, nextGenerators, currGenerators, nextScenery);
	}

	/// <summary>
	/// Chunk generators of the current ground section come first, then the extra generators from
	/// the field, so the same position refers to the same generator each time both are built.
	/// </summary>
	public List<SceneryGenerator>  GetCurrentGenerators ()
	{
		List<SceneryGenerator>  fromGround = GeneratorsFromGround(0);
		if (fromGround == null || fromGround.Count <= 0) {
			fromGround = new List<SceneryGenerator>();
		}
		fromGround.AddRange(currentGenerators);
		return fromGround;
	}

	public List<SceneryGenerator>  GetNextGenerators ()
	{
		List<SceneryGenerator>  fromGround = GeneratorsFromGround(1);
		if (fromGround == null || fromGround.Count <= 0) {
			fromGround = new List<SceneryGenerator>();
		}
		fromGround.AddRange(nextGenerators);
		return fromGround;
	}

	void GenerateScene (int index, int seed, List<SceneryGenerator>  generators, List<SceneryGenerator>  otherGenerators, List<GameObject>  record)
	{
		SetThemeDataForGenerators(generators, currentTheme);
		SetThemeDataForGenerators(otherGenerators, currentTheme);
		GenerateSceneryFromGenerators(index, seed, generators, otherGenerators, record);
	}

	/// <summary>
	/// Generator i is paired with other generator i; when the other list is shorter the error is
	/// logged and the extra generators get a null partner. Every generated object is appended to
	/// record, which later decides what is moved and destroyed.
	/// </summary>
	void GenerateSceneryFromGenerators (int index, int seed, List<SceneryGenerator>  generators, List<SceneryGenerator>  otherGenerators, List<GameObject>  record)
	{
		//must have the same lengths - so we can check for doubles
		if (generators.Count != otherGenerators.Count) {
			OurLog.LogError("GenerateSceneryFromGenerators arrays don't match!");
		}

		for (int i = 0; i < generators.Count; i++) {
			SceneryGenerator otherGenerator = null;
			if (i < otherGenerators.Count) {
				otherGenerator = otherGenerators[i];
			} else {
				otherGenerator = null;
			}
			SceneryGenerator generator = generators[i];
			generator.Init(seed, this);
			List<GameObject>  generatedScenery = generator.Generate(otherGenerator);
			record.AddRange(generatedScenery);
		}
	}

	/// <summary>
	/// Seeding first makes the prefab picks follow from the seed. Index 0 fills even nodes and
	/// index 1 odd ones, in pairs: 0-1 ground, 2-3 hills, 4-5 mountains, 6-7 back mountains, 8-9
	/// sky; nodes from 10 on are left alone.
	/// </summary>
	void InsertSceneryGeometry (int index, int seed)
	{
		RandomHelper.SetSeed(seed);
		int chosenIndex = -1;
		for (int nodeIndex = index; nodeIndex < sceneryNodes.Count; nodeIndex = nodeIndex + 2) {
			List<GameObject>  themeNodes = null;
			if (nodeIndex < 2) {
				themeNodes = currentTheme.prefabGround;
			} else if (nodeIndex < 4) {
				themeNodes = currentTheme.prefabHills;
			} else if (nodeIndex < 6) {
				themeNodes = currentTheme.prefabMountains;
			} else if (nodeIndex < 8) {
				themeNodes = currentTheme.prefabMountainsBack;
			} else if (nodeIndex < 10) {
				themeNodes = currentTheme.prefabSky;
			} else {
				break;
			}

			int themeIndex = chosenIndex;
			// With chosenIndex left at -1, every layer draws its own random prefab index.
			if (chosenIndex <= -1 || chosenIndex >= themeNodes.Count) {
				themeIndex = RandomHelper.Range(0, themeNodes.Count);
			}
			var chosenPrefab = themeNodes[themeIndex];
			var sceneryNode = sceneryNodes[nodeIndex];

			int sceneryIndex = -1;
			// A node filled before has its old object destroyed, and its slot number is passed on
			// so the new object takes the same place in currentSceneryInNodes.
			if (currentSceneryNodeIndices.ContainsKey(sceneryNode)) {
				sceneryIndex = currentSceneryNodeIndices[sceneryNode];
				var gameObjToDestroy = currentSceneryInNodes[sceneryIndex];
				Pooler.Destroy(gameObjToDestroy);
				gameObjToDestroy = null;
				currentSceneryInNodes[sceneryIndex] = null;
			}
			InsertPrefabIntoNode(sceneryNode, chosenPrefab, sceneryIndex);
		}
	}

	/// <summary>
	/// Always stops the scene and empties the scenery nodes and particles; a full clear also resets
	/// tiles, destroys generated scenery, dead characters, all characters and everything under the
	/// scenery volumes.
	/// </summary>
	public void Clear (bool fullClear)
	{
		active = false;
		moveIteration = 0;

		if (fullClear) {
			ClearScene();
			ClearDeadCharacters();
			ClearAllCharacters();
		}
		ClearSceneryInNodes();

		if (fullClear) {
			foreach (GameObject obj in sceneryVolumes) {
				Transform [] transforms = obj.GetComponentsInChildren<Transform>();
				foreach (Transform t in transforms) {					
					// GetComponentsInChildren includes the volume's own transform, which must
					// survive so the volume can be found again by SceneryContainerFromId.
					if (t == obj.transform) {
						continue;
					}

					Pooler.DestroyUnpooled(t.gameObject);
				}
			}
		}
	}

	void ResetTiles ()
	{
		ResetTiles(currentGroundTiles, currentGroundTilePositions);
		ResetTiles(nextGroundTiles, nextGroundTilePositions);
		ResetTiles(currentSkyTiles, currentSkyTilePositions);
		ResetTiles(nextSkyTiles, nextSkyTilePositions);
	}

	/// <summary>
	/// Tiles go back to their recorded start positions before the generators of both sections are
	/// cleared.
	/// </summary>
	void ClearScene ()
	{
		ResetTiles();

		List<SceneryGenerator>  firstGenerators = GetCurrentGenerators();
		List<SceneryGenerator>  secondGenerators = GetNextGenerators();

		ClearScene(firstGenerators);
		ClearScene(secondGenerators);
	}

	void ClearScene (List<SceneryGenerator>  generators)
	{
		foreach (SceneryGenerator generator in generators) {
			generator.Clear();
		}

		ClearCurrentScenery();
		ClearNextScenery();
	}

	void ClearCurrentScenery ()
	{
		List<SceneryGenerator>  firstGenerators = GetCurrentGenerators();
		ClearGeneratedScenery(currentScenery, firstGenerators);
		currentScenery.Clear();
	}

	void ClearNextScenery ()
	{
		List<SceneryGenerator>  secondGenerators = GetNextGenerators();
		ClearGeneratedScenery(nextScenery, secondGenerators);
		nextScenery.Clear();
	}


	/// <summary>
	/// Generators are cleared before the objects they produced are returned to the pool.
	/// </summary>
	void ClearGeneratedScenery (List<GameObject>  scenery, List<SceneryGenerator>  generators)
	{
		foreach (SceneryGenerator generator in generators) {
			generator.Clear();
		}
		
		for (int i = 0; i < scenery.Count; i++) {
			GameObject obj = scenery[i];
			Pooler.Destroy(obj.gameObject);
			obj = null;
		}
	}

	/// <summary>
	/// The existing enemy list is replaced with moveEnemies, skipping duplicates, so each enemy
	/// moves once per frame.
	/// </summary>
	public void TransitionScene (List<GameObject>  moveEnemies, float newTransitionTime, int seed, Action onComplete)
	{
		nextSeed = seed;
		completeFunc = onComplete;
		transitioning = true;
		transitionTimeSeconds = TransitionSpeedSeconds;

		//important to clear this first, as it may already have enemies from a dying party in there
		enemies.Clear();

		//add any new enemies to the list - very important
		foreach (GameObject enemy in moveEnemies) {
			if (!enemies.Contains(enemy)) {
				enemies.Add(enemy);
			}
		}

		swapTime = transitionTimeSeconds * swapPosition;
		swapped = false;

		//speed
		var tileA = currentGroundTiles[0];
		var tileB = nextGroundTiles[0];
		// Speed covers one tile width over numMoveIterations transitions, e.g. width 20 and 2
		// iterations give 10 units per transition, and 10 / 3 s is about 3.33 units per second.
		var width = tileB.transform.localPosition.x - tileA.transform.localPosition.x;
		float widthPerIteration = width / numMoveIterations;
		moveSpeed = widthPerIteration / transitionTimeSeconds;

		// Advancing by duration minus newTransitionTime leaves newTransitionTime remaining, e.g. 3
		// - 1 jumps 2 s ahead and leaves 1 s.
		if (newTransitionTime > -1) { //jump forward the time
			float timeToJump = transitionTimeSeconds - newTransitionTime;
			DoUpdate(timeToJump);
		}

		//walking animations
		if (transitioning) {
			party.StartWalking();
		}

		active = true;
	}

	/// <summary>
	/// The completion callback is cleared after it runs, so it fires once per transition.
	/// </summary>
	public void StopTransitioning (bool callComplete)
	{
		transitioning = false;
		transitionTimeSeconds = 0;
		party.StopWalking();

		if (callComplete && completeFunc != null) {
			completeFunc();
			completeFunc = null;
		}
	}

	/// <summary>
	/// Ground tiles are moved and swapped before the scenery, and the new next section is generated
	/// last so it uses the swapped generators.
	/// </summary>
	void DoSwap ()
	{
		swapped = true;
		SwapAndPositionTiles();
		SwapScenery();
		GenerateNextScenery(nextSeed);
	}

	/// <summary>
	/// Movement happens before the clock is decremented. The swapped flag makes the swap check run
	/// once per transition: with 2 iterations, the first transition only raises moveIteration to 1,
	/// the second resets it to 0 and swaps. When time reaches zero the queued dead characters are
	/// destroyed and the callback runs.
	/// </summary>
	void DoUpdate (float deltaTime)
	{
		MoveStuff(deltaTime);
			
		transitionTimeSeconds -= deltaTime;
		if (transitionTimeSeconds <= swapTime && !swapped) {
			//swap after first full iteration
			if (moveIteration == numMoveIterations - 1) {
				moveIteration = 0;
				DoSwap();
			} else {
				moveIteration ++;
				swapped = true;
			}
		}
			
		if (transitionTimeSeconds <= 0) {
			ClearDeadCharacters();
			StopTransitioning(true);
		}
	}

	void MoveStuff (float deltaTime)
	{
		MoveEnemies(deltaTime, enemies);
		MoveEnemies(deltaTime, deadCharacters);
		MoveGroundTiles(deltaTime);
		MoveSkyTiles(deltaTime);
		MoveScenery(deltaTime);
	}

	void MoveEnemies (float deltaTime, List<GameObject>  enemyObjects)
	{
		if (enemyObjects == null) {
			return;
		}

		foreach (GameObject enemy in enemyObjects) {
			MoveObject(enemy, deltaTime);
		}
	}

	void MoveGroundTiles (float deltaTime)
	{
		MoveGroundTiles(currentGroundTiles, deltaTime);
		MoveGroundTiles(nextGroundTiles, deltaTime);
	}
	
	void MoveGroundTiles (List<GameObject>  tiles, float deltaTime)
	{
		foreach (GameObject tile in tiles) {
			MoveObject(tile, deltaTime);
		}
	}

	void GetWidthsAndBounds ()
	{
		GetTileWidths();
		GetSkyTileBounds();
	}
	
	/// <summary>
	/// Sky tiles that passed their bound jump ahead and trade places with their partner only after
	/// every tile has moved, so each tile moves exactly once this frame.
	/// </summary>
	void MoveSkyTiles (float deltaTime)
	{
		List<GameObject>  tilesToLoop = new List<GameObject>();

		GetWidthsAndBounds();

		for (int i = 0; i < currentSkyTiles.Count; i++) {
			GameObject tile = currentSkyTiles[i];
			float bounds = skyBounds[i];
			if (!MoveObjectWithBounds(tile, deltaTime, bounds)) {
				//If this object is out of bounds, move it ahead and swap it with the next one
				tilesToLoop.Add(tile);
				// Adding twice the width moves a tile from one width behind its partner to one
				// width ahead, e.g. -20 + 40 = 20 while the partner sits at 0.
				PositionTile(tile, skyTileWidths[i]);
			}
		}
		
		for (int i = 0; i < nextSkyTiles.Count; i++) {
			GameObject tile = nextSkyTiles[i];
			MoveObject(tile, deltaTime);
		}

		for (int i = 0; i < tilesToLoop.Count; i++) {
			GameObject tile = tilesToLoop[i];
			int currentIndex = currentSkyTiles.IndexOf(tile);
			GameObject nextTile = nextSkyTiles[currentIndex];
			currentSkyTiles[currentIndex] = nextTile;
			nextSkyTiles[currentIndex] = tile;
		}
	}

	void MoveScenery (float deltaTime)
	{
		MoveScenery(deltaTime, currentScenery);
		MoveScenery(deltaTime, nextScenery);
	}

	void MoveScenery (float deltaTime, List<GameObject>  scenery)
	{
		foreach (GameObject obj in scenery) {
			MoveObject(obj, deltaTime);
		}
	}

	void MoveObject (GameObject theObject, float deltaTime)
	{
		if (theObject == null) {
			return;
		}
		Vector3 pos = theObject.transform.localPosition;
		pos.x -= moveSpeed * deltaTime;
		theObject.transform.localPosition = pos;
	}

	/// <summary>
	/// Returns false once the object's x is at or left of the bound.
	/// </summary>
	bool MoveObjectWithBounds (GameObject theObject, float deltaTime, float bounds)
	{
		MoveObject(theObject, deltaTime);
		float pos = theObject.transform.localPosition.x;
		if (pos <= bounds) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Old current ground tiles are moved ahead of the next ones before the lists trade roles, so
	/// the new next section waits off-screen.
	/// </summary>
	void SwapAndPositionTiles ()
	{
		PositionTiles(currentGroundTiles, nextGroundTiles, groundTileWidths);
		SwapTiles();
	}

	void SwapTiles ()
	{
		List<GameObject>  newCurrentGroundTiles = new List<GameObject>();
		newCurrentGroundTiles.AddRange(nextGroundTiles);
		List<GameObject>  newNextGroundTiles = new List<GameObject>();
		newNextGroundTiles.AddRange(currentGroundTiles);
		currentGroundTiles = newCurrentGroundTiles;
		nextGroundTiles = newNextGroundTiles;
	}

	void PositionTiles (List<GameObject>  moveTiles, List<GameObject>  offsetTiles, List<float>  offsets)
	{
		for (int i = 0; i < moveTiles.Count; i++) {
			// Tiles without a cached width are logged and left where they are.
			if (i >= offsets.Count) {
				OurLog.LogError("Positions tiles more moveTiles than offsetTiles!");
				continue;
			}
	
			GameObject moveTile = moveTiles[i];
			PositionTile(moveTile, offsets[i]);
		}
	}

	void PositionTile (GameObject moveTile, float offset)
	{
		Vector3 pos = moveTile.transform.localPosition;
		pos.x += (offset * 2);
		moveTile.transform.localPosition = pos;
	}

	/// <summary>
	/// Tiles without a recorded start position are skipped.
	/// </summary>
	void ResetTiles (List<GameObject>  tiles, List<float>  positions)
	{
		for (int i = 0; i < tiles.Count; i++) {
			if (i >= positions.Count) {
				continue;
			}		
			GameObject tile = tiles[i];
			ResetTile(tile, positions[i]);
		}
	}

	void ResetTile (GameObject tile, float position)
	{
		Vector3 pos = tile.transform.localPosition;
		pos.x = position;
		tile.transform.localPosition = pos;
	}

	/// <summary>
	/// Current scenery is destroyed, then the next section's objects become current; nextScenery is
	/// only emptied, not destroyed, because those objects now belong to currentScenery.
	/// </summary>
	void SwapScenery ()
	{
		ClearCurrentScenery();
		currentScenery.AddRange(nextScenery);

		SwapGeneratorItems();
		nextScenery.Clear();
	}

	/// <summary>
	/// Counts that differ log an error and swap nothing.
	/// </summary>
	void SwapGeneratorItems ()
	{
		List<SceneryGenerator>  firstGenerators = GetCurrentGenerators();
		List<SceneryGenerator>  secondGenerators = GetNextGenerators();
		//must have the same lengths - so we can check for doubles
		if (firstGenerators.Count != secondGenerators.Count) {
			OurLog.LogError("SwapGeneratorItems arrays don't match!");
			return;
		}
		
		for (int i = 0; i < firstGenerators.Count; i++) {
			SceneryGenerator firstGenerator = firstGenerators[i];
			SceneryGenerator secondGenerator = secondGenerators[i];
			firstGenerator.SwapItems(secondGenerator);
		}
	}

	/// <summary>
	/// AddDeadCharacter puts every flagged character into deadCharacters too, so that list exists
	/// whenever this one does. Both lists are nulled once empty and rebuilt on the next add.
	/// </summary>
	public void ClearDeadCharacters ()
	{
		if (deadCharactersToRemove == null) {
			return;
		}

		foreach (GameObject deadCharacter in deadCharactersToRemove) {
			if (deadCharacters.Contains(deadCharacter)) {
				deadCharacters.Remove(deadCharacter);
			}
			Pooler.Destroy(deadCharacter);
		}
		deadCharactersToRemove.Clear();
		deadCharactersToRemove = null;

		if (deadCharacters.Count <= 0) {
			deadCharacters = null;
		}
	}

	public void ClearAllCharacters ()
	{
		foreach (Transform child in charactersContainer.transform) {
			Pooler.Destroy(child.gameObject);
		}
	}

	void SetTheme (Theme newTheme)
	{
		currentTheme = newTheme;

		// The halo is looked up by type name and toggled through reflection on its enabled
		// property.
		var sunEffect = sun.GetComponent("Halo");
		LensFlare sunLensFlare = sun.GetComponent<LensFlare>();
		if (currentTheme.showSun) {
			if (sunEffect != null) {
				sunEffect.GetType().GetProperty("enabled").SetValue(sunEffect, true, null);
			}

			if (sunLensFlare != null) {
				sunLensFlare.enabled = true;
			}
		} else {
			if (sunEffect != null) {
				sunEffect.GetType().GetProperty("enabled").SetValue(sunEffect, false, null);
			}
			if (sunLensFlare != null) {
				sunLensFlare.enabled = false;
			}
		}

		// Ground particles go under the first scenery node and scene particles under its parent;
		// each call adds new ones, which ClearSceneryInNodes removes.
		AddParticlesToScene(currentTheme.particlesGround, sceneryNodes[0].transform);
		AddParticlesToScene(currentTheme.particlesScene, sceneryNodes[0].transform.parent);
	}

	void SetThemeDataForGenerators (List<SceneryGenerator>  generators, Theme newTheme)
	{
		for (int i = 0; i < generators.Count; i++) {
			SceneryGenerator generator = generators[i];
			// A generator whose dataIndex does not fit the theme's list gets -1 and no data, so
			// later themes see it as unset.
			if (generator.dataIndex <= -1 || generator.dataIndex >= newTheme.list.Count) {
				generator.dataIndex = -1;
				generator.data = null;
				continue;
			}
			ThemeComponent item = newTheme.list[generator.dataIndex];
			ThemeComponentData data = item.GetComponent<ThemeComponentData>();
			generator.data = data;
		}
	}

	/// <summary>
	/// Local scale, position and rotation are copied after parenting so the prefab's values apply
	/// relative to the node.
	/// </summary>
	void AddParticlesToScene (List<GameObject>  particlesList, Transform node)
	{
		foreach (GameObject particle in particlesList) {
			GameObject newParticle = Instantiate(particle, Vector3.zero, Quaternion.identity) as GameObject;
			newParticle.transform.SetParent(node);
			newParticle.transform.localScale = particle.transform.localScale;
			newParticle.transform.localPosition = particle.transform.localPosition;
			newParticle.transform.localRotation = particle.transform.localRotation;
			currentParticlesInNodes.Add(newParticle);
		}
	}

	/// <summary>
	/// A null prefab still gets an empty object, keeping the node's slot filled. Dividing by the
	/// node's scale keeps the prefab's own size, e.g. prefab 1 in a node scaled 2 gets 0.5. An
	/// index of -1 appends a new slot; otherwise the given slot is overwritten.
	/// </summary>
	void InsertPrefabIntoNode (GameObject node, GameObject prefab, int sceneryIndex)
	{
		GameObject innerObject = null;
		if (prefab != null) {
			innerObject = Pooler.Instantiate(Pooler.PoolType.BattleOnly, prefab, Vector3.zero, Quaternion.identity);
		} else {
			innerObject = Pooler.NewGameObject();
		}
		innerObject.transform.SetParent(node.transform);
		var nodeScale = node.transform.localScale;
		Vector3 prefabScale = Vector3.one;

		if (prefab != null) {
			prefabScale = prefab.transform.localScale;
		}
		prefabScale.x /= nodeScale.x;
		prefabScale.y /= nodeScale.y;
		prefabScale.z /= nodeScale.z;
		innerObject.transform.localScale = prefabScale;	

		if (prefab != null) {
			innerObject.transform.localPosition = prefab.transform.localPosition;
			innerObject.transform.localRotation = prefab.transform.localRotation;
		}
		
		if (sceneryIndex <= -1) {
			currentSceneryNodeIndices[node] = currentSceneryInNodes.Count;
			currentSceneryInNodes.Add(innerObject);
		} else {
			currentSceneryNodeIndices[node] = sceneryIndex;			
			currentSceneryInNodes[sceneryIndex] = innerObject;
		}
		
		MeshRenderer mr = node.GetComponent<MeshRenderer>();
		mr.enabled = false; //to hide the axis indicator
	}

	/// <summary>
	/// Node objects came from the pooler, while particles were made with plain Instantiate and so
	/// are destroyed unpooled.
	/// </summary>
	void ClearSceneryInNodes ()
	{
		foreach (GameObject obj in currentSceneryInNodes) {
			Pooler.Destroy(obj);
		}

		foreach (GameObject obj in currentParticlesInNodes) {
			Pooler.DestroyUnpooled(obj);
		}
		
		currentSceneryInNodes.Clear();
		currentSceneryNodeIndices.Clear();
		currentParticlesInNodes.Clear();
	}

	/// <summary>
	/// Returns the first scenery volume whose name matches, or null when none does.
	/// </summary>
	public GameObject SceneryContainerFromId (string containerId)
	{
		foreach (GameObject obj in sceneryVolumes) {
			if (obj.name == containerId) {
				return obj;
			}
		}

		return null;
	}

	public void ScreenShake ()
	{
		if (screenShake != null) {
			screenShake.Play("Shake");
		}
	}

	/// <summary>
	/// Removed enemies stop scrolling with the scene.
	/// </summary>
	public void RemoveEnemy (GameObject enemyToRemove)
	{
		if (enemies.Contains(enemyToRemove)) {
			enemies.Remove(enemyToRemove);
		}
	}
}
