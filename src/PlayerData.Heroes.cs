/*
 * Keeps each hero's progress in the save data as two index-matched lists, one of hero ids and one
 * of hero records, plus a pair of index-matched lists for star counts keyed by uid. Almost every
 * operation comes as overloads: one uses GetSaveData(), one takes an explicit PlayerSaveData, and
 * the by-id form first calls Hero(), which creates and stores a default record when the id is
 * absent, so even reads can add heroes. Changes reach the save through SetHeroData, which finds
 * the record's slot by id and replaces it. When the cheat flags on dataManager are set, some
 * getters report raised values and Hero() pushes stored progress upward.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using BeardyDictionary.Generic;

public partial class PlayerData : MonoBehaviour {
	/// <summary>
	/// Inserts or updates a star count for uid. The uid list and the star list must stay the same
	/// length, so position k in one always pairs with position k in the other.
	/// </summary>
	public void SetStarsData(int uid, int newStars, PlayerSaveData playerSaveData) {
		List<int> starDataIndices = GetStarsDataIndices(playerSaveData);
		List<int> starDataStandard = GetStarsData(playerSaveData);

		// recordIndex < 0 means not found (since IndexOf returns -1 for not found).
		var recordIndex = starDataIndices.IndexOf( uid );
		if( recordIndex <= -1 ) {
			// uid is NOT found.
			// add a new set of values for both lists
			starDataIndices.Add( uid );
			starDataStandard.Add( newStars );
		} else {
			// uid IS found.
			// overwrite the values at corresponding indexes only
			starDataStandard[recordIndex] = newStars;
		}
		// Both lists are written back after every change so the stored pair keeps the same index
		// alignment.
		SetStarsDataIndices( starDataIndices, playerSaveData );
		SetStarsData( starDataStandard, playerSaveData );
	}

	public bool RemoveStarsData(int uid) {
		return RemoveStarsData(uid, GetSaveData());
	}

	/// <summary>
	/// Returns false and changes nothing when uid has no entry. Otherwise the position found in the
	/// uid list is handed to RemoveStarsDataAtIndex, which relies on the two lists being aligned.
	/// </summary>
	public bool RemoveStarsData(int uid, PlayerSaveData playerSaveData) {
		List<int> starDataIndices = GetStarsDataIndices(playerSaveData);
		var recordIndex = starDataIndices.IndexOf( uid );
		if( recordIndex <= -1 ) {
			return false;
		}
		RemoveStarsDataAtIndex( recordIndex, playerSaveData );
		return true;
	}


	public MelneroPlayerHeroData Hero(string id) {
		return Hero(id, GetSaveData());
	}

	/// <summary>
	/// Looks the id up in the id list and returns the record at the same position in the hero list.
	/// On a miss it builds a new record, stores it and returns it, so callers never get a missing
	/// hero back.
	/// </summary>
	public MelneroPlayerHeroData Hero(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData result = BlankHeroData();

		var heroIndex = GetHeroIds(playerSaveData).IndexOf(id);
		if (heroIndex <= -1) {
			// no hero with this id yet!
			// need to create it

			int initialHeroLevel = this.initialHeroLevel;
			int evolution = this.initialHeroEvolution;

			IdleNumber sp = this.initialHeroXP;
			List<MelneroItemStub> gear = null;

			HeroData heroData = dataManager.heroes.HeroFromId(id);
			if (heroData == null) {
				OurLog.LogError("PlayerData Hero no hero found with id: " + id);
			} else {
				// Starting SP is the larger of the default and the hero's own starting XP. For
				// example, a default of 10 with startingXP 50 gives 50, while startingXP 5 keeps
				// 10.
				if (heroData.startingXP > sp) {
					sp = heroData.startingXP;
				}

				gear = heroData.startingGear;
			}

			// The SP cheat replaces whatever was chosen above, even the hero's own starting XP.
			if (dataManager.spCheat) {
				sp = cheatHeroXP;
			}

			result = CreateInitialHeroData(id, initialHeroLevel, evolution, sp, gear, playerSaveData);

		} else {
			// found hero with matching index - just return the data from that index
			result = GetHeroesData(playerSaveData)[heroIndex];
		}

		// Runs for new and existing heroes alike. Because AddHeroSP and SpendHeroSP store through
		// SetHeroData, the boosted progress is saved, not just returned.
		if (dataManager.heroPowerCheat) {
			OurLog.Log("Applying Hero Power cheat to " + id + ", evo: " + result.evolution + " level: " + result.level);
			if (result.evolution < cheatHeroEvolution) {
				// evolution by itself doesn't use SP
				result.evolution = cheatHeroEvolution;
			}

			DateTime startTime = UnbiasedTime.Instance.Now();
			// Each pass grants enough SP to reach the threshold for the current level, then spends
			// all unspent xp, so the loop depends on SpendHeroSP raising result.level. It stops at
			// the end of levelThresholds, or after two seconds, in which case the cheat is
			// switched off for all later calls.
			while (result.level < cheatHeroLevel) {
				OurLog.Log("Applying Hero Power cheat to " + id + ", level now: " + result.level);
				int currentLevel = result.level;
				if (currentLevel >= levelThresholds.Count) {
					break;
				}
				
				// Worked example: threshold 100 and lifetimeXP 70 give 30. If lifetimeXP is
				// already 120, the difference is not positive, so a full 100 is granted instead.
				IdleNumber sp = HeroLevelThreshold(currentLevel) - result.lifetimeXP;
				if (sp <= 0) {
					sp = HeroLevelThreshold(currentLevel);
				}
				result = AddHeroSP(result, sp, playerSaveData);
				result = SpendHeroSP(result, result.xp, playerSaveData);
				// this loop can take a _long_ time for heroes that have been around a while
				// so safeguard against taking a really long time to finish
				if (dataManager.heroPowerCheat && UnbiasedTime.Instance.Now() - startTime > TimeSpan.FromSeconds(2.0d) ) {
					OurLog.LogWarning("Disabled Hero Power Cheat because it was taking too long!");
					dataManager.heroPowerCheat = false;
					break;
				}
			}
			
			// After leveling, cheatHeroXP is added on top as unspent points.
			result = AddHeroSP(result, cheatHeroXP, playerSaveData);
		}

		return result;
	}

	public void SetHeroData(MelneroPlayerHeroData hero) {
		SetHeroData(hero, GetSaveData());
	}

	/// <summary>
	/// Ids not already in the id list are ignored, so only heroes created through Hero or
	/// CreateInitialHeroData can be stored. The id's position is used to index the hero list, which
	/// relies on the two lists being aligned.
	/// </summary>
	public static void SetHeroData(MelneroPlayerHeroData hero, PlayerSaveData playerSaveData) {
		var heroIndex = GetHeroIds(playerSaveData).IndexOf(hero.id);
		if (heroIndex <= -1) {
			return;
		}
		List<MelneroPlayerHeroData> data = GetHeroesData(playerSaveData);
		data[heroIndex] = hero;
		SetHeroesData(data, playerSaveData);
	}

	public int HeroFragments(string id) {
		return HeroFragments(id, GetSaveData());
	}

	public int HeroFragments(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroFragments(data);
	}

	public int HeroFragments(MelneroPlayerHeroData heroData) {
		return heroData.fragments;
	}

	public void AddHeroFragments(string id, int quantity) {
		AddHeroFragments(id, quantity, GetSaveData());
	}

	public void AddHeroFragment(string id) {
		AddHeroFragment(id, GetSaveData());
	}

	/// <summary>
	/// Calling Hero first creates an unknown hero before adding. A negative quantity is allowed and
	/// the sum is clamped at zero, so 3 fragments plus -5 stores 0.
	/// </summary>
	public void AddHeroFragments(string id, int quantity, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		SetHeroFragments(data, data.fragments + quantity, playerSaveData);
	}

	public void AddHeroFragment(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		SetHeroFragments(data, data.fragments + 1, playerSaveData);
	}

	public void SetHeroFragments(string id, int fragments) {
		SetHeroFragments(id, fragments, GetSaveData());
	}

	public void SetHeroFragments(string id, int fragments, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		SetHeroFragments(data, fragments, playerSaveData);
	}

	public void SetHeroFragments(MelneroPlayerHeroData data, int fragments) {
		SetHeroFragments(data, fragments, GetSaveData());
	}

	/// <summary>
	/// Negative counts are stored as 0. This is the only floor applied to fragments here.
	/// </summary>
	public static void SetHeroFragments(MelneroPlayerHeroData data, int fragments, PlayerSaveData playerSaveData) {
		if (fragments < 0) {
			fragments = 0;
		}
		data.fragments = fragments;
		SetHeroData(data, playerSaveData);
	}

	
	public int HeroLevel(string id) {
		return HeroLevel(id, GetSaveData());
	}

	public int HeroLevel(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroLevel(data);
	}

	/// <summary>
	/// While the cheat is on, the reported level is at least cheatHeroLevel, but the stored level
	/// is not changed.
	/// </summary>
	public int HeroLevel(MelneroPlayerHeroData data) {
		if (dataManager.heroPowerCheat && data.level < cheatHeroLevel) {
			return cheatHeroLevel;
		}

		return data.level;
	}

	public void ResetHeroes() {
		ResetHeroes(GetSaveData());
	}

	/// <summary>
	/// Runs the reset over a separate list holding the same records.
	/// </summary>
	public void ResetHeroes(PlayerSaveData playerSaveData) {
		List<MelneroPlayerHeroData> heroes = new List<MelneroPlayerHeroData>();
		heroes.AddRange(GetHeroesData(playerSaveData));

		DoResetHeroes(heroes, playerSaveData);
	}

	public void ResetOnlineHeroes() {
		ResetOnlineHeroes(GetSaveData());
	}

	/// <summary>
	/// Keeps only records whose id is in the online list. An id listed twice there adds its record
	/// twice, so it is reset twice.
	/// </summary>
	public void ResetOnlineHeroes(PlayerSaveData playerSaveData) {
		List<MelneroPlayerHeroData> allHeroData = GetHeroesData(playerSaveData);
		List<string> onlineHeroes = GetOnlineHeroes(playerSaveData);

		List<MelneroPlayerHeroData> onlineHeroData = new List<MelneroPlayerHeroData>();

		foreach (MelneroPlayerHeroData data in allHeroData) {
			foreach (string onlineId in onlineHeroes) {
				if (data.id == onlineId) {
					onlineHeroData.Add(data);
				}
			}
		}

		DoResetHeroes(onlineHeroData, playerSaveData);
	}

	private void DoResetHeroes(List<MelneroPlayerHeroData> heroes) {
		DoResetHeroes(heroes, GetSaveData());
	}

	/// <summary>
	/// Each step stores the record through SetHeroData, and the final store writes the combined
	/// result. Skill levels are reset through InitialSkillLevelForIndex, so they depend on whether
	/// the hero power cheat is on at that moment.
	/// </summary>
	private void DoResetHeroes(List<MelneroPlayerHeroData> heroes, PlayerSaveData playerSaveData) {
		for (int i = 0; i < heroes.Count; i++) {
			MelneroPlayerHeroData heroData = heroes[i];

			heroData = ResetHeroLevel(heroData, playerSaveData);
			heroData = ResetHeroSkillLevels(heroData, playerSaveData);
			heroData = ResetHeroXP(heroData, playerSaveData);
			heroData = ResetHeroItems(heroData, playerSaveData);

			SetHeroData(heroData, playerSaveData);
		}
	}

	public void ResetAllHeroData() {
		ResetAllHeroData(GetSaveData());
	}

	/// <summary>
	/// Clears both lists together so they stay aligned. The next Hero call for any id then
	/// recreates a default record.
	/// </summary>
	public void ResetAllHeroData(PlayerSaveData playerSaveData) {
		SetHeroesData(new List<MelneroPlayerHeroData>(), playerSaveData);
		SetHeroIds(new List<string>(), playerSaveData);
	}
	
	public MelneroPlayerHeroData ResetHeroLevel(string id) {
		return ResetHeroLevel(id, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroLevel(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData heroData = Hero(id, playerSaveData);
		return ResetHeroLevel(heroData, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroLevel(MelneroPlayerHeroData heroData) {
		return ResetHeroLevel(heroData, GetSaveData());
	}

	/// <summary>
	/// Resets only the level. Skills, xp and items keep their values.
	/// </summary>
	public MelneroPlayerHeroData ResetHeroLevel(MelneroPlayerHeroData heroData, PlayerSaveData playerSaveData) {
		heroData.level = initialHeroLevel;
		SetHeroData(heroData, playerSaveData);
		return heroData;
	}

	public MelneroPlayerHeroData ResetHeroSkillLevels(string id) {
		return ResetHeroSkillLevels(id, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroSkillLevels(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return ResetHeroSkillLevels(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroSkillLevels(MelneroPlayerHeroData heroData) {
		return ResetHeroSkillLevels(heroData, GetSaveData());
	}

	/// <summary>
	/// The names are copied first and walked in order; position i picks the initial level, with
	/// position 0 getting the first-skill value. If a name appears twice, IndexOf finds its first
	/// slot both times, so the later slot keeps its old level.
	/// </summary>
	public MelneroPlayerHeroData ResetHeroSkillLevels(MelneroPlayerHeroData heroData, PlayerSaveData playerSaveData) {
		List<string> skillNames = new List<string>();
		foreach (string skillName in heroData.skillNames) {
			skillNames.Add(skillName);
		}

		int i = 0;
		foreach (string skillId in skillNames) {
			int skillLevel = InitialSkillLevelForIndex(i, true);
			var skillIndex = heroData.skillNames.IndexOf(skillId);
			if (skillIndex > -1) {
				heroData.skillLevels[skillIndex] = skillLevel;
			}
			i++;
		}

		SetHeroData(heroData, playerSaveData);
		return heroData;
	}

	public bool HeroUnlocked(string id) {
		return HeroUnlocked(id, GetSaveData());
	}

	/// <summary>
	/// For an unknown id this creates and stores a record, which starts locked because
	/// CreateInitialHeroData sets unlocked to false.
	/// </summary>
	public bool HeroUnlocked(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData heroData = Hero(id, playerSaveData);
		return HeroUnlocked(heroData);
	}

	public bool HeroUnlocked(MelneroPlayerHeroData data) {
		return data.unlocked;
	}

	public void UnlockHero(string id) {
		UnlockHero(id, GetSaveData());
	}

	public void UnlockHero(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		UnlockHero(data, playerSaveData);
	}

	public void UnlockHero(MelneroPlayerHeroData heroData) {
		UnlockHero(heroData, GetSaveData());
	}

	public void UnlockHero(MelneroPlayerHeroData heroData, PlayerSaveData playerSaveData) {
		heroData.unlocked = true;
		SetHeroData(heroData, playerSaveData);
	}

	public void LockHero(string id) {
		LockHero(id, GetSaveData());
	}

	public void LockHero(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		LockHero(data, playerSaveData);
	}

	public void LockHero(MelneroPlayerHeroData heroData) {
		LockHero(heroData, GetSaveData());
	}

	public void LockHero(MelneroPlayerHeroData heroData, PlayerSaveData playerSaveData) {
		heroData.unlocked = false;
		SetHeroData(heroData, playerSaveData);
	}

	public void SetHeroLevelFromCampaigns(string id) {
		SetHeroLevelFromCampaigns(id, GetSaveData());
	}

	public void SetHeroLevelFromCampaigns(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		SetHeroLevelFromCampaigns(data, playerSaveData);
	}

	public void SetHeroLevelFromCampaigns(MelneroPlayerHeroData playerHeroData) {
		SetHeroLevelFromCampaigns(playerHeroData, GetSaveData());
	}

	/// <summary>
	/// Derives a target level from mission progress and, only if it is above the hero's current
	/// level, grants the SP for that level and spends it evenly on skill upgrades. Before that, it
	/// makes sure there is one skill entry for each evolution step.
	/// </summary>
	public void SetHeroLevelFromCampaigns(MelneroPlayerHeroData playerHeroData, PlayerSaveData playerSaveData) {
		float highestCampaign = GetHighestCampaignMissionCompleted(MissionsManager.Modes.Campaign, playerSaveData);
		if (highestCampaign < 1.0f) {
			highestCampaign = 1.0f;
		}
		float highestElite = GetHighestCampaignMissionCompleted(MissionsManager.Modes.Elite, playerSaveData);
		if (highestElite < 1.0f) {
			highestElite = 1.0f;
		}

		if (highestElite > highestCampaign) {
			highestCampaign = highestElite;
		}

		// The higher of the campaign and elite progress, each floored at 1, is scaled by the
		// constant and rounded down. For example, campaign 40, elite 10 and a fraction of 0.5 give
		// level 20, which is then raised to initialHeroLevel if it is lower.
		int newLevel = Mathf.FloorToInt(highestCampaign * DataManager.FloatConstants["C_HeroUnlockFromMissionCompletionFraction"]);
		if (newLevel < initialHeroLevel) {
			newLevel = initialHeroLevel;
		}

		// Returning here means progress never lowers a hero and a second call at the same progress
		// grants nothing.
		if (newLevel <= playerHeroData.level) {
			return;
		}

		HeroData herodata = dataManager.heroes.HeroFromId(playerHeroData.id);
		// Appends template skills in template order until there is one per evolution step. For
		// example, evolution 3 with two skills adds template skill index 2. The template is
		// indexed by skillNames.Count, which assumes the name and level lists are the same length.
		while (playerHeroData.skillLevels.Count < playerHeroData.evolution) {
			string skillId = herodata.characterData.skills[playerHeroData.skillNames.Count].id;
			playerHeroData.skillNames.Add(skillId);
			playerHeroData.skillLevels.Add(initialSkillLevel);
		}

		SetHeroData(playerHeroData, playerSaveData);

		// The full threshold for newLevel is added as xp and lifetimeXP. The level field itself is
		// not assigned in this method.
		IdleNumber sp = HeroLevelThreshold(newLevel);
		playerHeroData = AddHeroSP(playerHeroData, sp, playerSaveData);

		// split the SP evenly across all skills and spend each share on upgrades
		IdleNumber spEquivAllSkills = sp / playerHeroData.evolution;

		// canSave is captured before PauseSaves so that ResumeSaves runs only if saves were
		// enabled at the start. A state that was already paused stays paused.
		bool startedCanSave = canSave;

		PauseSaves();

		for (int i = 0 ; i < playerHeroData.evolution ; i++) {
			SkillTemplate skillData = herodata.characterData.skills[i];
			
			int skillLevel = playerHeroData.skillLevels[i];
			IdleNumber spLeft = spEquivAllSkills;
			// Each pass tries the next level up and prices a single upgrade. The loop stops when
			// that cost exceeds what is left of the share. For example, a share of 100 with costs
			// 30, 40 and 50 buys two upgrades and leaves 30 unused. The int.MaxValue check stops
			// the level from overflowing.
			while (spLeft > 0f) {
				if (skillLevel < int.MaxValue) {
					skillLevel++;
				}
				IdleNumber cost = skillData.UpgradeCost( skillLevel, 1 );

				if( cost > spLeft ) {
					break;
				}

				bool didUpgrade = false;
				// playerHeroData is passed by ref so the local record reflects the SP spent and
				// the new skill level for the next pass.
				UpgradeSkillData(ref playerHeroData, playerHeroData.id, skillData.id, i, cost, ref didUpgrade, playerSaveData);
				if (didUpgrade == false) {
					// shouldn't get here - but just in case it does, break out of while loop
					break;
				}
				
				spLeft -= cost;
			}
		}

		if (startedCanSave) {
			ResumeSaves();
		}

		// Stores the record once more after the upgrades, because SetSkillLevel does not store
		// changes to existing skills itself.
		SetHeroData(playerHeroData, playerSaveData);
	}

	public void MakeHeroAvailable(string id, bool isAvailable) {
		MakeHeroAvailable(id, isAvailable, GetSaveData());
	}

	/// <summary>
	/// featuresCheat is turned off while the feature changes and then restored to its earlier
	/// value, so UnlockFeature and LockFeature run without it. Making a hero unavailable also locks
	/// the hero record, but making it available does not unlock the record.
	/// </summary>
	public void MakeHeroAvailable(string id, bool isAvailable, PlayerSaveData playerSaveData)
	{
		bool startFeaturesCheat = dataManager.featuresCheat;
		dataManager.featuresCheat = false;

		string featureId = "HERO_" + id;

		if (isAvailable)
		{
			UnlockFeature(featureId, playerSaveData);
		}
		else
		{
			LockHero(id, playerSaveData);
			LockFeature(featureId, playerSaveData);
		}

		dataManager.featuresCheat = startFeaturesCheat;
	}

	public IdleNumber HeroHealth(string id) {
		return HeroHealth(id, GetSaveData());
	}

	public IdleNumber HeroHealth(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroHealth(data);
	}

	public IdleNumber HeroHealth(MelneroPlayerHeroData data) {
		return data.health;
	}

	public int HeroEvolution(string id) {
		return HeroEvolution(id, GetSaveData());
	}

	public int HeroEvolution(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroEvolution(data);
	}

	public static int HeroEvolution(MelneroPlayerHeroData data) {
		return data.evolution;
	}

	public MelneroPlayerHeroData SetHeroEvolution(string id, int level) {
		return SetHeroEvolution(id, level, GetSaveData());
	}

	public MelneroPlayerHeroData SetHeroEvolution(string id, int level, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return SetHeroEvolution(data, level, playerSaveData);
	}

	public MelneroPlayerHeroData SetHeroEvolution(MelneroPlayerHeroData data, int level) {
		return SetHeroEvolution(data, level, GetSaveData());
	}

	public static MelneroPlayerHeroData SetHeroEvolution(MelneroPlayerHeroData data, int level, PlayerSaveData playerSaveData) {
		data.evolution = level;
		SetHeroData(data, playerSaveData);
		return data;
	}

	public MelneroPlayerHeroData IncreaseHeroEvolution(string id) {
		return IncreaseHeroEvolution(id, GetSaveData());
	}

	public MelneroPlayerHeroData IncreaseHeroEvolution(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return IncreaseHeroEvolution(data, playerSaveData);
	}

	public MelneroPlayerHeroData IncreaseHeroEvolution(MelneroPlayerHeroData data) {
		return IncreaseHeroEvolution(data, GetSaveData());
	}

	/// <summary>
	/// Evolution has no upper bound here. The increment is stored through SetHeroEvolution.
	/// </summary>
	public static MelneroPlayerHeroData IncreaseHeroEvolution(MelneroPlayerHeroData data, PlayerSaveData playerSaveData) 
	{
		data.evolution += 1;
		return SetHeroEvolution(data, data.evolution, playerSaveData);
	}
	
	public ItemsManager.Rarity HeroRarity(string id) {
		return HeroRarity(id, GetSaveData());
	}

	public ItemsManager.Rarity HeroRarity(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroRarity(data);
	}

	public static ItemsManager.Rarity HeroRarity(MelneroPlayerHeroData data) {
		return data.rarity;
	}

	public MelneroPlayerHeroData SetHeroRarity(string id, ItemsManager.Rarity rarity) {
		return SetHeroRarity( id, rarity, GetSaveData() );
	}

	public MelneroPlayerHeroData SetHeroRarity(string id, ItemsManager.Rarity rarity, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return SetHeroRarity(data, rarity, playerSaveData);
	}

	public MelneroPlayerHeroData SetHeroRarity(MelneroPlayerHeroData data, ItemsManager.Rarity rarity) {
		return SetHeroRarity( data, rarity, GetSaveData() );
	}

	public static MelneroPlayerHeroData SetHeroRarity(MelneroPlayerHeroData data, ItemsManager.Rarity rarity, PlayerSaveData playerSaveData) {
		data.rarity = rarity;
		SetHeroData(data, playerSaveData);
		return data;
	}

	public MelneroPlayerHeroData IncreaseHeroRarity(string id) {
	   return IncreaseHeroRarity(id, GetSaveData());
	}

	public MelneroPlayerHeroData IncreaseHeroRarity(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return IncreaseHeroRarity(data, playerSaveData);
	}

	public MelneroPlayerHeroData IncreaseHeroRarity(MelneroPlayerHeroData data) {
		return IncreaseHeroRarity(data, GetSaveData());
	}

	/// <summary>
	/// Moves to the Rarity whose underlying integer value is one higher, then stores the record.
	/// </summary>
	public static MelneroPlayerHeroData IncreaseHeroRarity(MelneroPlayerHeroData data, PlayerSaveData playerSaveData) {
		int rarityAsInt = (int)data.rarity;
		rarityAsInt += 1;
		data.rarity = (ItemsManager.Rarity)rarityAsInt;
		return SetHeroRarity(data, data.rarity, playerSaveData);
	}

	public IdleNumber GetHeroSP(string id) {
		return GetHeroSP(id, GetSaveData());
	}

	public IdleNumber GetHeroSP(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return GetHeroSP(data);
	}

	/// <summary>
	/// While the cheat is on, reported SP is at least cheatHeroXP. The stored xp is unchanged.
	/// </summary>
	public IdleNumber GetHeroSP(MelneroPlayerHeroData data) {
		if (dataManager.heroPowerCheat) {
			IdleNumber cheatSPForLevel = cheatHeroXP;
			if (data.xp < cheatSPForLevel) {
				return cheatSPForLevel;
			}
		}

		return data.xp;
	}

	public void RemoveSP(string id, IdleNumber spToRemove) {
		RemoveSP(id, spToRemove, GetSaveData());
	}

	public void RemoveSP(string id, IdleNumber spToRemove, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		RemoveSP(data, spToRemove, playerSaveData);
	}

	public void RemoveSP(MelneroPlayerHeroData data, IdleNumber spToRemove) {
		RemoveSP(data, spToRemove, GetSaveData());
	}

	/// <summary>
	/// Subtracts without any floor, so xp can go below zero, unlike fragments.
	/// </summary>
	public static void RemoveSP(MelneroPlayerHeroData data, IdleNumber spToRemove, PlayerSaveData playerSaveData) {
		data.xp -= spToRemove;
		SetHeroData(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroXP(string id) {
		return ResetHeroXP(id, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroXP(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return ResetHeroXP(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroXP(MelneroPlayerHeroData data) {
		return ResetHeroXP(data, GetSaveData());
	}

	/// <summary>
	/// Clears unspent and spent SP but leaves lifetimeXP, which the cheat loop in Hero still
	/// measures thresholds against.
	/// </summary>
	public static MelneroPlayerHeroData ResetHeroXP(MelneroPlayerHeroData data, PlayerSaveData playerSaveData) {
		data.xp = 0f;
		data.spentXP = 0f;
		SetHeroData(data, playerSaveData);
		return data;
	}

	public ItemsManager.Rarity HeroLowestEquippedRarity(string id) {
		return HeroLowestEquippedRarity(id, GetSaveData());
	}

	public ItemsManager.Rarity HeroLowestEquippedRarity(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return HeroLowestEquippedRarity(data);
	}

	/// <summary>
	/// Starts from the first item's rarity, or Common when there are no items, and keeps the
	/// smallest value found. This relies on the numeric order of Rarity.
	/// </summary>
	public static ItemsManager.Rarity HeroLowestEquippedRarity(MelneroPlayerHeroData data) {
		ItemsManager.Rarity lowestRarity = data.items.Count > 0 ? data.items[0].rarity : ItemsManager.Rarity.Common;
		foreach (MelneroItemStub stub in data.items) {
			if (stub.rarity < lowestRarity) {
				lowestRarity = stub.rarity;
			}
		}
		return lowestRarity;
	}

	/// <summary>
	/// Without the hero cheat, index 0 gets initialFirstSkillLevel and any other index gets
	/// initialSkillLevel. With the hero cheat, index 0 gets cheatSkillLevel and the others get
	/// cheatFirstSkillLevel.
	/// </summary>
	public int InitialSkillLevelForIndex(int index, bool hero) {
		int result = initialSkillLevel;
		if (hero && dataManager.heroPowerCheat) {
			result = cheatFirstSkillLevel;
		}

		if (index == 0) {
			result = initialFirstSkillLevel;
			if (hero && dataManager.heroPowerCheat) {
				result = cheatSkillLevel;
			}
		}

		return result;
	}

	public int SkillLevel(string heroId, string skillId, int index) {
		return SkillLevel(heroId, skillId, index, GetSaveData());
	}

	/// <summary>
	/// A skill not yet on the hero is appended and stored with its initial level, so reading a
	/// level can change the save. The index only chooses that initial level, not where the skill is
	/// placed. With the hero power cheat on, the reported value may be raised above the stored one.
	/// </summary>
	public int SkillLevel(string heroId, string skillId, int index, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		int level = -1;
		var skillIndex = data.skillNames.IndexOf(skillId);
		if (skillIndex <= -1) {
			// no skill with this id found
			int initialLevel = InitialSkillLevelForIndex(index, true);
			level = CreateInitialSkillData(data, skillId, initialLevel, playerSaveData);
		} else {
			level = data.skillLevels[skillIndex];
		}
		if (dataManager.heroPowerCheat) {
			if (index == 0 && level < cheatFirstSkillLevel) {
				return cheatFirstSkillLevel;
			} else if (index != 0 && level < cheatSkillLevel) {
				return cheatFirstSkillLevel;
			}
		}
		return level;
	}

	private MelneroPlayerHeroData CreateInitialHeroData(string id, int level, int evolution, IdleNumber sp, List<MelneroItemStub> gear) {
		return CreateInitialHeroData(id, level, evolution, sp, gear, GetSaveData());
	}

	/// <summary>
	/// Builds a blank record with the given starting values, then puts it in the id's existing slot
	/// or adds it as a new hero. The new record starts locked with no spent SP.
	/// </summary>
	private MelneroPlayerHeroData CreateInitialHeroData(string id, int level, int evolution, IdleNumber sp, List<MelneroItemStub> gear, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData result = BlankHeroData();

		// new hero data! create an empty set of data and put it in all the right places
		result.id = id;
		result.level = level;
		result.evolution = evolution;
		result.xp = sp;
		result.spentXP = (IdleNumber)0;
		result.unlocked = false;
		
		result = ResetHeroItems(result, playerSaveData);
		// The items left by ResetHeroItems are replaced with the hero's starting gear, which is
		// null when Hero found no template for the id.
		result.items = gear;

		List<string> heroIds = GetHeroIds( playerSaveData );
		var heroIndex = heroIds.IndexOf(id);
		if( heroIndex <= -1 ) {
			// if there's no hero at all in heroIds, or no hero with that id, add it
			AddHero(id, result, playerSaveData);
		} else {
			// found hero with matching id at matching index - overwrite existing spot
			SetHeroDataWithIndex(heroIndex, result, playerSaveData);
		}

		return result;
	}

	private int CreateInitialSkillData(MelneroPlayerHeroData data, string skillId, int level) {
		return CreateInitialSkillData(data, skillId, level, GetSaveData());
	}

	/// <summary>
	/// Appends to both lists together so each skill name keeps the same position as its level, then
	/// stores the record.
	/// </summary>
	private int CreateInitialSkillData(MelneroPlayerHeroData data, string skillId, int level, PlayerSaveData playerSaveData) {
		data.skillNames.Add(skillId);
		data.skillLevels.Add(level);
		
		SetHeroData(data, playerSaveData);

		return level;
	}

	public int UpgradeSkillData(string heroId, string skillId, int index, IdleNumber spCost, ref bool didUpgrade) {
		return UpgradeSkillData(heroId, skillId, index, spCost, ref didUpgrade, GetSaveData());
	}

	public int UpgradeSkillData(string heroId, string skillId, int index, IdleNumber spCost, ref bool didUpgrade, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);

		return UpgradeSkillData(ref data, heroId, skillId, index, spCost, ref didUpgrade, playerSaveData);
	}

	public int UpgradeSkillData(ref MelneroPlayerHeroData hero, string heroId, string skillId, int index, IdleNumber spCost, ref bool didUpgrade) {
		return UpgradeSkillData(ref hero, heroId, skillId, index, spCost, ref didUpgrade, GetSaveData());
	}

	/// <summary>
	/// Reads the current level through SkillLevel, which can create the skill entry and can report
	/// a cheat-raised level. If the cost exceeds the stored xp, didUpgrade is false and the
	/// returned level is the unchanged one. Otherwise the SP is spent and the level goes up by one.
	/// </summary>
	public int UpgradeSkillData(ref MelneroPlayerHeroData hero, string heroId, string skillId, int index, IdleNumber spCost, ref bool didUpgrade, PlayerSaveData playerSaveData)
	{
		int skillLevel = SkillLevel(heroId, skillId, index, playerSaveData);

		if (spCost > hero.xp) {
			didUpgrade = false;
		} else {
			// hero is replaced by the record SpendSP returns, and SetSkillLevel then writes the
			// new level into that record.
			hero = SpendSP(heroId, spCost, playerSaveData);

			if (skillLevel < int.MaxValue) {
				skillLevel += 1;
			}
			
			hero = SetSkillLevel(hero, skillId, skillLevel, playerSaveData);

			didUpgrade = true;
		}

		return skillLevel;
	}

	private MelneroPlayerHeroData SetSkillLevel(string heroId, string skillId, int level) {
		return SetSkillLevel(heroId, skillId, level, GetSaveData());
	}

	private MelneroPlayerHeroData SetSkillLevel(string heroId, string skillId, int level, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(heroId, playerSaveData);
		return SetSkillLevel(data, skillId, level, playerSaveData);
	}

	private MelneroPlayerHeroData SetSkillLevel(MelneroPlayerHeroData data, string skillId, int level) {
		return SetSkillLevel(data, skillId, level, GetSaveData());
	}

	/// <summary>
	/// A new skill is appended and stored through CreateInitialSkillData. An existing skill is only
	/// changed on the returned record, so callers must store it, as SetHeroLevelFromCampaigns does
	/// at its end.
	/// </summary>
	private MelneroPlayerHeroData SetSkillLevel(MelneroPlayerHeroData data, string skillId, int level, PlayerSaveData playerSaveData) {
		var skillIndex = data.skillNames.IndexOf(skillId);
		if (skillIndex <= -1) {
			// no skill with this id found
			CreateInitialSkillData(data, skillId, level, playerSaveData);
		} else {
			data.skillLevels[skillIndex] = level;
		}
		
		return data;
	}

	public void ResetHeroesHealth() {
		ResetHeroesHealth(GetSaveData());
	}

	/// <summary>
	/// Does nothing when there is no hero list. Otherwise every stored hero gets the reset health
	/// value.
	/// </summary>
	public void ResetHeroesHealth(PlayerSaveData playerSaveData) {
		List<MelneroPlayerHeroData> heroDataList = GetHeroesData(playerSaveData);
		if (heroDataList != null) {
			foreach (MelneroPlayerHeroData heroData in heroDataList) {
				ResetHeroHealth(heroData, playerSaveData);
			}
		}
	}

	public MelneroPlayerHeroData ResetHeroHealth(string id) {
		return ResetHeroHealth(id, GetSaveData());
	}

	public MelneroPlayerHeroData ResetHeroHealth(string id, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return ResetHeroHealth(data, playerSaveData);
	}

	public MelneroPlayerHeroData ResetHeroHealth(MelneroPlayerHeroData data) {
		return ResetHeroHealth(data, GetSaveData());
	}

	/// <summary>
	/// Stores -1 as the reset health value.
	/// </summary>
	public MelneroPlayerHeroData ResetHeroHealth(MelneroPlayerHeroData data, PlayerSaveData playerSaveData) {
		data.health = -1f;
		SetHeroData(data, playerSaveData);
		return data;
	}

	public MelneroPlayerHeroData SetHeroHealth(string id, IdleNumber health) {
		return SetHeroHealth(id, health, GetSaveData());;
	}

	public MelneroPlayerHeroData SetHeroHealth(string id, IdleNumber health, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return SetHeroHealth(data, health, playerSaveData);
	}

	public MelneroPlayerHeroData SetHeroHealth(MelneroPlayerHeroData data, IdleNumber health) {
		return SetHeroHealth(data, health, GetSaveData());
	}

	public MelneroPlayerHeroData SetHeroHealth(MelneroPlayerHeroData data, IdleNumber health, PlayerSaveData playerSaveData) {
		data.health = health;
		SetHeroData(data, playerSaveData);
		return data;
	}

	private MelneroPlayerHeroData AddHeroSP(string id, IdleNumber sp) {
		return AddHeroSP(id, sp, GetSaveData());
	}

	private MelneroPlayerHeroData AddHeroSP(string id, IdleNumber sp, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return AddHeroSP(data, sp, playerSaveData);
	}

	private MelneroPlayerHeroData AddHeroSP(MelneroPlayerHeroData data, IdleNumber sp) {
		return AddHeroSP(data, sp, GetSaveData());
	}

	/// <summary>
	/// Raises both unspent xp and lifetimeXP. Spending lowers only xp, so lifetimeXP keeps a
	/// running total, which the cheat loop in Hero uses to size each grant.
	/// </summary>
	private MelneroPlayerHeroData AddHeroSP(MelneroPlayerHeroData data, IdleNumber sp, PlayerSaveData playerSaveData) {
		data.xp += sp;
		data.lifetimeXP += sp;
		SetHeroData(data, playerSaveData);
		return data;
	}

	private MelneroPlayerHeroData SpendHeroSP(string id, IdleNumber sp) {
		return SpendHeroSP(id, sp, GetSaveData());
	}

	private MelneroPlayerHeroData SpendHeroSP(string id, IdleNumber sp, PlayerSaveData playerSaveData) {
		MelneroPlayerHeroData data = Hero(id, playerSaveData);
		return SpendHeroSP(data, sp, playerSaveData);
	}

	private MelneroPlayerHeroData SpendHeroSP(MelneroPlayerHeroData data, IdleNumber sp) {
		return SpendHeroSP(data, sp, GetSaveData());
	}
}
