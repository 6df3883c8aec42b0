/*
 * Runs the player's party during a battle: it lays heroes out in UI slots, tracks which hero is
 * selected, and relays battle commands to every active hero. Begin matches each slot to a current
 * hero, a spawn point and any saved snapshot state. It then selects a first hero. Update waits
 * until every active hero's battle character is ready and then calls the onReady callback. In
 * simulation that callback runs inside Begin. Swiping left or right moves the selection through
 * the active list with wrap-around, and a cooldown counted down in Update spaces out swipes. Clear
 * undoes Begin's callbacks, selection, spawned characters and potions.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class UIParty : MonoBehaviour
{
	// 0-based index for character when they're on the new center-front position A
	public int positionIndexFrontA = 0;
	// 0-based index for character when they're on the new center-front position B 
	public int positionIndexFrontB = 1;
	// 0-based index for character when they're on the middle-row
	public int positionIndexMid = 2;
	// 0-based index for character when they're on the back row
	public int positionIndexBack = 3;
	public Battle battle = null;
	public UISkills skills = null;
	public HeroesManager heroesManager = null;
	public PlayerData playerData = null;
	public UIBar levelBar = null;
	public HeroPortraits heroPortraits = null;

	// The following fields are related to swiping the heroes in the party left and right
	public SwipeDetector swipe;
	[Tooltip("The amount of time that must pass after one swipe before another hero can be swiped to.")]
	public float swipeCooldown = 0.5f;
	/// <summary>
	/// Cleared by HaltSwiping and SetupTutorial; set again by SwipeCooldownEnded, by Begin when
	/// more than one hero is active, and by WalkOnCharacter(string).
	/// </summary>
	private bool canSwipe = true;
	public AudioSource swipeSound;
	
	public BattlePotions potions = null;

	public Sprite vipOnSprite;
	public Sprite vipOffSprite;
	public Image vipIndicator;
	public HoldButton vipInfoButton;
	public GameObject vipPanel;
	public TextMeshProUGUI vipPanelDescription;
	public TextMeshProUGUI vipPanelTimerText;
	public VIPTimer vipTimer;

	/// <summary>
	/// The selected hero: it holds the level bar and its skills fill the skills panel.
	/// </summary>
	private UICharacter current = null;

	/// <summary>
	/// Fixed pool of slots; Begin gives slot i the hero at index i and deactivates any slot beyond
	/// the hero count.
	/// </summary>
	public List<UICharacter> characters = new List<UICharacter>();
	/// <summary>
	/// Slots that received a hero in the last Begin, including heroes despawned as already dead;
	/// nearly every party-wide method iterates this list.
	/// </summary>
	public List<UICharacter> active = new List<UICharacter>();

	/// <summary>
	/// Set to null before it is invoked, so each Begin reports to it at most once, with true when
	/// ready or false when no party could be built.
	/// </summary>
	Action<bool> readyFunc = null;
	bool simulation = false;
	Snapshot snapshot;
	/// <summary>
	/// Once true, Update stops polling heroes for readiness until the next Begin.
	/// </summary>
	bool ready = false;
	
	/// <summary>
	/// Seconds left in the swipe cooldown; zero or less means none is running.
	/// </summary>
	private float cooldownTimer;

	/// <summary>
	/// Copied from a valid non-PVP snapshot in Begin; when set, Update hides the living heroes once
	/// the party is ready.
	/// </summary>
	bool tutorial = false;

	/// <summary>
	/// Skills are always initialised, but the VIP indicator and its hold handlers are set up only
	/// outside simulation.
	/// </summary>
	public void Init(bool simulation, Snapshot snapshot) {
		skills.Init(simulation, snapshot);
		if (simulation == false) {
			SetVIPIndicator();
		}
	}

	public void Clear() {
		readyFunc = null;
		RemoveClicked();
		RemoveSwipeDetection();

		skills.Clear();

		foreach (UICharacter character in this.active) {
			character.Despawn();
		}
		current = null;
		heroPortraits.Clear();
		// Potions are saved unless a PVP snapshot is in effect; with no snapshot at all they are
		// saved too.
		if (snapshot == null || snapshot.mode != MissionsManager.Modes.PVP) {
			ClearAndSavePotions();
		}
		
		// vip
		ButtonEvents.RemoveHoldEvents(vipInfoButton);
		HideVIP();
	}

	/// <summary>
	/// Builds the party for a battle and reports readiness through onReady, either here in
	/// simulation or later from Update.
	/// </summary>
	public void Begin(Snapshot newSnapshot, bool newSimulation, Action<bool> onReady) {
		readyFunc = onReady;
		this.simulation = newSimulation;
		this.snapshot = newSnapshot;
		tutorial = false;
		
		// With no slots there is nothing to build, so readiness fails straight away.
		if (this.characters.Count <= 0) {
			if (readyFunc != null) readyFunc(false);
			return;
		}
		

		this.ready = false;
		
		// In PVP the current heroes are replaced by the snapshot side that belongs to the player:
		// snapshot.enemies when defending, snapshot.heroes when attacking. Player data switches
		// mode first, so the hero levels read below come from that mode.
		if (snapshot.mode == MissionsManager.Modes.PVP) {
			List<HeroData> playerHeroDatas = new List<HeroData>();
			if (snapshot.weAreAttacker == false) {
				// we are defenders
				playerData.SetDataModeAndReload(PlayerData.DataMode.Defender);
				foreach (SnapshotCharacter character in snapshot.enemies) {
					HeroData data = heroesManager.HeroFromId(character.id);
					playerHeroDatas.Add(data);
				}
			} else {
				playerData.SetDataModeAndReload(PlayerData.DataMode.Attacker);
				foreach (SnapshotCharacter character in snapshot.heroes) {
					HeroData data = heroesManager.HeroFromId(character.id);
					playerHeroDatas.Add(data);
				}
			}
			heroesManager.SetCurrentHeroes(playerHeroDatas);	
		}

		List<HeroData> currentHeroes = heroesManager.GetCurrentHeroes();
		UICharacter first = null;
		List<CharacterData> currentHeroesCharacterDatas = new List<CharacterData>();
		List<int> currentHeroLevels = new List<int>();
		// Parallel lists of character data and levels let all spawn points be fetched in one call;
		// heroSPs is then indexed by the same i as currentHeroes.
		for (int i = 0; i < currentHeroes.Count; i++) {
			HeroData currentHero = currentHeroes[i];
			currentHeroesCharacterDatas.Add(currentHero.characterData);
			int currentHeroLevel = playerData.HeroLevel(currentHero.characterData.id);
			currentHeroLevels.Add(currentHeroLevel);
		}
		List<SpawnPoints.SpawnPoint> heroSPs = battle.spawnPoints.SpawnPointForCharacters(currentHeroesCharacterDatas, currentHeroLevels, SpawnPoints.SpawnPointsType.Left, SpawnPoints.SpawnPointsCharacterType.Hero);

		active.Clear();
		for (int i = 0; i < characters.Count; i++) {
			UICharacter character = characters[i];
			// For example, with 4 slots and 3 heroes, slot 3 is deactivated and kept out of
			// active.
			if (i >= currentHeroes.Count) {
				// don't have a hero to place in this slot
				character.SetActive(false);
				continue;
			}
			character.SetActive(true);
			HeroData data = currentHeroes[i];
			SpawnPoints.SpawnPoint heroSP = heroSPs[i];
			// Each hero starts from a blank state. That state is replaced by the snapshot entry
			// whose id matches, but only for a valid non-PVP snapshot.
			SnapshotCharacter mysteryState = TimeManager.BlankSnapshotCharacter();
			if (snapshot.valid && snapshot.mode != MissionsManager.Modes.PVP) {
				tutorial = snapshot.tutorial;
				foreach (SnapshotCharacter heroCharacterState in snapshot.heroes) {
					if ((BeardyString) heroCharacterState.id == data.id) {
						mysteryState = heroCharacterState;
						break;
					}
				}
			}
			character.Init(data, heroSP, snapshot, mysteryState, simulation);

			BattleHero bh = character.battleHero;
			// A hero saved with no hitpoints, in a mode that cannot heal, is despawned and marked
			// ready so Update does not wait on it. It still joins active but cannot be chosen as
			// first.
			if (
				!simulation
				&& snapshot.valid
				&& !MissionsManager.CanHealInMode(snapshot.mode)
				&& bh.battleCharacter.hitpoints <= 0
			) 
			{
				bh.battleCharacter.Despawn();
				bh.battleCharacter.Disable();
				bh.battleCharacter.ready = true;
			} else {
				if (first == null) first = character;
			}
			
			active.Add(character);
			
			// PVP heroes start invisible; WalkOnCharacter reveals them later.
			if (snapshot.mode == MissionsManager.Modes.PVP) {
				bh.battleCharacter.MakeInvisible();
			}
		}

		// Reached when there are slots but no current heroes.
		if (active.Count <= 0) {
			OurLog.LogError($"{nameof(UIParty)} {nameof(Begin)} no active heroes?!?");
			if (readyFunc != null) readyFunc(false);
			return;
		}
		
		if (simulation == false) {
			// currentCharacter is the first character by default unless they are dead
			if (first == null) first = active[0];
			ClickedCharacter(first);
			foreach (UICharacter character in active) {
				if (character == first) continue;
				character.UpdateXPandSP();
			}
		} else {
			// Simulation has nothing to wait for, so readiness is reported at once; readyFunc is
			// then null and Update will not call it again.
			if (readyFunc != null) {
				Action<bool> func = readyFunc;
				readyFunc = null;
				func(true);
			}
		}
		
		CheckCharactersCanAffordUpgrades();
		heroPortraits.Show();
		
		// Swiping needs at least two heroes to move between.
		if (active.Count > 1) {
			canSwipe = true;
			AddSwipeDetection();
		} else {
			canSwipe = false;
		}
		
		SetupPotions();
	}

	/// <summary>
	/// There is no break, so if several heroes share an id, the last match ends up selected.
	/// </summary>
	public void SelectCharacter(string heroId) {
		foreach (UICharacter character in active) {
			if (character.heroData.id == heroId) ClickedCharacter(character);
		}
	}

	/// <summary>
	/// The swipe cooldown keeps counting after the party is ready.
	/// </summary>
	void Update() {
		if (cooldownTimer > 0f) {
			cooldownTimer -= Time.deltaTime;
			if (cooldownTimer <= 0f) SwipeCooldownEnded();
		}
		
		if (ready) return;
		

		// Slots without a battle character are skipped, so they count as ready. One hero that is
		// not ready returns early, and the check repeats next frame.
		foreach (UICharacter character in active) {
			if (character == null) continue;
			if (character.battleHero == null || character.battleHero.battleCharacter == null) continue;
			if (character.battleHero.battleCharacter.ready == false) return;
		}
		ready = true;
		if (tutorial) {
			SetupTutorial();
		}
		if (readyFunc != null) {
			Action<bool> func = readyFunc;
			readyFunc = null;
			func(true);
		}
	}

	/// <summary>
	/// Every hero's timer is advanced with no early exit; the result is true if any hero reported
	/// time remaining.
	/// </summary>
	public bool UpdateAttackers(float deltaTime) {
		bool stillTime = false;
		foreach (UICharacter character in active) {
			if (character.UpdateTime(deltaTime)) stillTime = true;
		}
		return stillTime;
	}

	public void DelayAttackers(float newShortTime, BattleSkill ignoreSkill) {
		foreach (UICharacter character in active) {
			character.DelayTime(newShortTime, ignoreSkill);
		}
	}

	void RemoveClicked() {
		if (this.current != null) {
			this.current.RemoveLevelBar();
			this.current.SetDeselected();
		}
	}
	
	/// <summary>
	/// A click moves the new hero's skills into the current panel directly, while SlideCharacter
	/// splits old and new heroes across the current and next panels.
	/// </summary>
	public void ClickedCharacter(UICharacter character) {
		if (current == character) return;
		SelectCharacter(character);
		SetCurrentSkillsFromCharacter(current);
	}

	/// <summary>
	/// Moves the level bar and selected look from the previous hero to the new one.
	/// </summary>
	void SelectCharacter(UICharacter character) {
		if (current == character) return;
		RemoveClicked();

		this.current = character;
		this.current.SetLevelBar(levelBar);
		this.current.SetSelected();
	}
	
	void SetCurrentSkillsFromCharacter(UICharacter character) {
		if (this.skills == null || character == null) return;
		this.skills.SetCurrentSkillsWithList(character, character.GetSkills(), snapshot);
	}
	void SetNextSkillsFromCharacter(UICharacter character) {
		if (this.skills == null || character == null) return;
		this.skills.SetNextSkillsWithList(character, character.GetSkills(), snapshot);
	}

	/// <summary>
	/// Only the selected hero's skills are on screen, so hits by other heroes show no effect.
	/// </summary>
	public void DoSkillHitEffect(UICharacter character, int skillIndex) {
		if (character != current) return;
		skills.DoHitEffect(character, skillIndex);
	}


	public void PauseSkills() {
		foreach (UICharacter character in active) {
			character.PauseSkills();
		}
	}

	/// <summary>
	/// Pausing covers every hero, but dead heroes are not resumed.
	/// </summary>
	public void ResumeSkills() {
		foreach (UICharacter character in active) {
			if (character.dead) continue;
			character.ResumeSkills();
		}
	}

	public void ResetSkills() {
		foreach (UICharacter character in active) {
			character.ResetSkills();
		}
	}

	/// <summary>
	/// The selected hero's skills are pushed to the panel again after the recalculation.
	/// </summary>
	public void RecalculateHeroes() {
		foreach (UICharacter character in active) {
			character.Recalculate(snapshot);
		}
		if (current != null) {
			SetCurrentSkillsFromCharacter(current);
		}
	}


	/// <summary>
	/// Targets come from the battle for this skill, and the damage from each target's hit is
	/// summed. The snapshot is passed by reference, so targeting and hits can update it. An empty
	/// party returns 0 without targeting.
	/// </summary>
	public IdleNumber AffectAttackerWithSkill(BattleCharacter attacker, CharacterData attackerData, BattleSkill battleSkill) {
		if (active.Count <= 0) return 0f;
		IdleNumber damageGiven = 0f;
		List<BattleCharacter> targets = battle.GetHeroTargetForSkill(battleSkill.template, attacker, ref snapshot);

		foreach (BattleCharacter target in targets) {
			damageGiven += target.TakeHitFromSkill(battle.Mission, attacker, attackerData, battle, battleSkill, ref snapshot);
		}
		return damageGiven;
	}
	
	/// <summary>
	/// Adds up the healing from each target in the same way as AffectAttackerWithSkill.
	/// </summary>
	public IdleNumber HealAttackerWithSkill(BattleCharacter healer, CharacterData data, BattleSkill battleSkill) {
		if (active.Count <= 0) return 0f;
		IdleNumber healed = 0f;
		List<BattleCharacter> targets = battle.GetHeroTargetForSkill(battleSkill.template, healer, ref snapshot);

		foreach (BattleCharacter target in targets) {
			healed += target.HealFromSkill(healer, data, battleSkill, battle, ref snapshot);
		}
		return healed;
	}
	
	public void SetEngagement(Engagement engagement) {
		foreach (UICharacter character in active) {
			character.SetEngagement(engagement);
		}
	}

	/// <summary>
	/// Returns true for an empty party as well.
	/// </summary>
	public bool AllHeroesDead() {
		foreach (UICharacter character in active) {
			if (character.dead == false) return false;
		}
		return true;
	}

	public void ReviveAndHealHeroes(bool resume) {
		foreach (UICharacter character in active) {
			character.HealAndRevive(resume, true);
		}
	}

	/// <summary>
	/// Potions are disabled while walking and enabled again in StopWalking. Dead heroes stay put
	/// only in modes that cannot heal.
	/// </summary>
	public void StartWalking() {
		potions.Disable();
		
		foreach (UICharacter character in active) {
			if (character.dead && MissionsManager.CanHealInMode(battle.Mission.mode) == false) continue;
			character.StartWalking();
		}
	}

	public void StopWalking() {
		potions.Enable();
		
		foreach (UICharacter character in active) {
			character.StopWalking();
		}
	}
	
	public void FullyHealHeroes() {
		foreach (UICharacter character in active) {
			character.HealFully();
		}
	}

	/// <summary>
	/// Only the hero shown in the current skills panel receives that panel's UI list; the others
	/// get null.
	/// </summary>
	public void CheckCharactersCanAffordUpgrades() {
		foreach (UICharacter character in active) {
			List<UISkill> list = null;
			if (character == skills.currentSkills.character) list = skills.currentSkills.list;
			character.SkillAffordChanged(list);
		}
	}
	

	public void ShowSkills() {
		skills.Show();
	}
	
	public void HideSkills() {
		skills.Hide();
	}

	/// <summary>
	/// Only living heroes that are idling dance.
	/// </summary>
	public void DoVictoryDance() {
		foreach (UICharacter character in active) {
			if (character.battleHero.battleCharacter.IsDead()) continue;
			if (character.battleHero.battleCharacter.IsIdling() == false) continue;
			character.battleHero.battleCharacter.Dance(true);
		}
	}

	// Here til end of file are the methods related to swiping the heroes in the party left and right
	// Fields definitions are near the top of the file.

	void AddSwipeDetection()
	{
		swipe.AddSwipeCallback(SwipeDetector.Direction.Left, SwipedLeft);
		swipe.AddSwipeCallback(SwipeDetector.Direction.Right, SwipedRight);
	}
	
	void RemoveSwipeDetection()
	{
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Left, SwipedLeft);
		swipe.RemoveSwipeCallback(SwipeDetector.Direction.Right, SwipedRight);
	}

	/// <summary>
	/// A left swipe selects the next hero (+1) and a right swipe the previous one (-1); each starts
	/// the cooldown.
	/// </summary>
	public void SwipedLeft()
	{
		if (!canSwipe) return;
		
		if (swipeSound != null) {
			swipeSound.Play();
		}
		
		MoveLeft();
		HaltSwiping();
	}
	
	public void SwipedRight()
	{
		if (!canSwipe) return;

		if (swipeSound != null) {
			swipeSound.Play();
		}

		MoveRight();
		HaltSwiping();
	}

	
	
	void HaltSwiping()
	{
		canSwipe = false;
		cooldownTimer = this.swipeCooldown;
	}
	
	void MoveRight()
	{
		SlideCharacter(-1);
		skills.SlideRight();
	}

	void MoveLeft()
	{
		SlideCharacter(1);
		skills.SlideLeft();
	}

	/// <summary>
	/// Selection changes first. The old hero's skills are then kept in the current panel and the
	/// new hero's go into the next panel while the skills UI slides. SwipeCooldownEnded later hides
	/// the container that is no longer shown.
	/// </summary>
	void SlideCharacter(int changeIndex)
	{
		var oldCharacter = current;
		var newCharacter = GetCharacter(changeIndex);

		SelectCharacter(newCharacter);

		SetCurrentSkillsFromCharacter(oldCharacter);
		SetNextSkillsFromCharacter(newCharacter);
	}

	/// <summary>
	/// Returns the character in the active list that is 'changeIndex' places away from the current one,
	/// wrapping around at either end of the list.
	/// 
	/// Returns null if the current character is not in the active list.
	/// </summary>
	UICharacter GetCharacter(int changeIndex)
	{
		int index = active.IndexOf(current);

		if (index <= -1) {
			return null;
		}

		// The wrap is applied only once. For example, with 3 heroes, index 2 moved by +1 gives 3,
		// which becomes 0; index 0 moved by -1 gives -1, which becomes 2.
		index += changeIndex;

		if (index >= active.Count) {
			index -= active.Count;
		} else if (index < 0) {
			index += active.Count;
		}

		UICharacter validHero = active[index];
		return validHero;
	}

	/// <summary>
	/// Ends the cooldown by hiding the skills container left behind by the slide, then allows
	/// swiping again.
	/// </summary>
	void SwipeCooldownEnded()
	{
		skills.HideInactiveContainer();
		cooldownTimer = 0f;
		canSwipe = true;
	}

	/// <summary>
	/// Refreshes SP on every active hero that has hero data, then rechecks which upgrades can be
	/// afforded.
	/// </summary>
	public void UpdateCharactersAfterSPChange() {
		foreach (UICharacter character in active) {
			if (character.heroData == null) continue;
			character.SetSP();
		}
		// if they've got an increased dps we should see them change state into have enough SP
		CheckCharactersCanAffordUpgrades();
	}
	
	void SetupPotions() {
		if (this.potions == null) return;
		this.potions.Init();
	}

	void ClearAndSavePotions() {
		if (this.potions == null) return;
		this.potions.ClearAndSave();
	}
	
	public void EndBattle() {
		foreach (UICharacter character in active) {
			character.BankKills();
		}
	}
	
	
	/// <summary>
	/// Old hold handlers are removed before new ones are added, so repeated calls leave one pair.
	/// The panel starts hidden and shows only while the button is held.
	/// </summary>
	public void SetVIPIndicator() {
		ButtonEvents.RemoveHoldEvents(vipInfoButton);
		ButtonEvents.AddHoldEvents(vipInfoButton, ShowVIP, HideVIP);
		HideVIP();

		if (ShopManager.IsVIP()) {
			AssetsManager.SetSprite(vipIndicator, vipOnSprite);
		} else {
			AssetsManager.SetSprite(vipIndicator, vipOffSprite);
		}
	}
	
	/// <summary>
	/// Lifetime VIP shows the localised "FOREVER" text and other VIP shows the time remaining; both
	/// show the timer and hide the description. Non-VIP shows the description instead.
	/// </summary>
	void ShowVIP() {
		if (ShopManager.IsVIP()) {
			if (ShopManager.IsLifetimeVIP()) {
				vipTimer.SetTimerText(Localisation.LocString("FOREVER"));
			} else {
				TimeSpan timeLeft = ShopManager.VIPTimeRemaining();
				vipTimer.SetTimerText(timeLeft);
			}
			if (vipPanelDescription != null) vipPanelDescription.gameObject.SetActive(false);
			if (vipPanelTimerText != null) vipPanelTimerText.gameObject.SetActive(true);
			if (vipTimer != null) vipTimer.gameObject.SetActive(true);
		} else {
			if (vipPanelDescription != null) vipPanelDescription.gameObject.SetActive(true);
			if (vipPanelTimerText != null) vipPanelTimerText.gameObject.SetActive(false);
			if (vipTimer != null) vipTimer.gameObject.SetActive(false);
		}
		vipPanel.SetActive(true);
	}
	void HideVIP() {
		vipPanel.SetActive(false);
	}


	/// <summary>
	/// Reveals the first hero with this id, then allows swiping even if no hero matched.
	/// </summary>
	public void WalkOnCharacter(string heroId) {
		foreach (UICharacter character in active) {
			if (character.heroData.id == heroId) {
				WalkOnCharacter(character);
				break;
			}
		}
		canSwipe = true;
	}

	public void WalkOnCharacters() {
		foreach (UICharacter character in active) {
			WalkOnCharacter(character);
		}
	}
	
	/// <summary>
	/// Dead or already visible heroes are skipped, so each hero walks on only once.
	/// </summary>
	void WalkOnCharacter(UICharacter hero) {
		if (hero.battleHero.battleCharacter.IsDead()) return;
		if (hero.battleHero.battleCharacter.visible) return;
		
		hero.battleHero.battleCharacter.WalkOn("left");
		hero.battleHero.battleCharacter.MakeVisible();
		hero.SetActive(true);
	}
	
	/// <summary>
	/// Living heroes are hidden and swiping is blocked until WalkOnCharacter brings them in; dead
	/// heroes stay as they are.
	/// </summary>
	void SetupTutorial() {
		foreach (UICharacter character in active) {
			if (character.battleHero.battleCharacter.IsDead()) continue;
			character.SetActive(false);
			character.battleHero.battleCharacter.MakeInvisible();
		}
		canSwipe = false;
	}

	public void ClearStatusEffects() {
		foreach (UICharacter character in active) {
			character.ClearStatusEffects();
		}
	}

	/// <summary>
	/// The list follows the order of active.
	/// </summary>
	public List<BattleHero> ActiveHeroes() {
		List<BattleHero> heroes = new List<BattleHero>();
		foreach (UICharacter character in active) {
			heroes.Add(character.battleHero);
		}
		return heroes;
	}
	public List<string> ActiveHeroIds() {
		List<string> heroIds = new List<string>();
		foreach (UICharacter character in active) {
			heroIds.Add(character.heroData.id);
		}
		return heroIds;
	}

	/// <summary>
	/// Turns the swipe detector component itself on or off, separately from the canSwipe cooldown
	/// flag.
	/// </summary>
	public void ActivateSwipe(bool value)
	{
		swipe.enabled = value;
	}
}
