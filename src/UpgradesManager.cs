/*
 * Loads upgrade definitions from a TSV table into pooled game objects, links each to its
 * prerequisite and sorts them by order. It then answers which upgrades are visible, affordable and
 * active. Activating an upgrade spends its cost, records the unlock in player data and files
 * multiplier rewards into three lists, whose summed values give the damage, XP and gold
 * multipliers. Active state is cached per upgrade through checkedActive, so fresh checks need
 * GetActivatedUpgrades, or GetUpgrades with resetChecked, to clear it first. During a battle,
 * timed multipliers count down each frame and deactivate when they run out, and upgrades with
 * sharedModes switch player data to offline mode around each read or write.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UpgradesManager : MonoBehaviour {

	public enum UpgradeRequirementType {
		Invalid,
		Gold,
		Progress,
		Kill,
		HeroCount,
		Gems,
		Adverts,
		FriendLogins
	}

	/// <summary>
	/// Holds every upgrade that passed the platform and parse checks, sorted ascending by order
	/// once InitUpgrades has run.
	/// </summary>
	private List<UpgradeData> list = new List<UpgradeData>();
	/// <summary>
	/// Active upgrades grouped by reward type. GetActivatedUpgrades rebuilds these lists from
	/// scratch, ActivateUpgrade appends to them and DeactivateUpgrade prunes them.
	/// </summary>
	private List<UpgradeData> damageMulti = new List<UpgradeData>();
	private List<UpgradeData> xpMulti = new List<UpgradeData>();
	private List<UpgradeData> goldMulti = new List<UpgradeData>();
	public PlayerData playerData;
	public DataManager dataManager;
	public HeroesManager heroesManager;
	public TSVParser parser;
	/// <summary>
	/// Set by BeginBattle and cleared by EndBattle; UpdateMultipliers counts down only while it is
	/// true.
	/// </summary>
	private bool begunBattle;
	/// <summary>
	/// Appended to rewardUnlock to form a second feature name that ActivateUpgrade unlocks
	/// alongside the feature itself.
	/// </summary>
	public static string padlockSuffix = "_padlock";

	/// <summary>
	/// Uses the TSVParser component on this same object, not the parser field; if no such component
	/// is attached, nothing is loaded and the list stays empty.
	/// </summary>
	public void ParseData() {
		TSVParser tsvParser = GetComponent<TSVParser>();
		if (tsvParser != null) {
			List<Dictionary<string, string>> data = tsvParser.Parse();
			CreateUpgradesFromData(data);
		}
	}
	
	/// <summary>
	/// Rows are handled in table order, and created objects are parented under this manager.
	/// Prerequisite links and sorting run only after every row exists, because a prerequisite may
	/// appear later in the table.
	/// </summary>
	private void CreateUpgradesFromData(List<Dictionary<string, string>> data) {
		for(int rowIndex = 0; rowIndex < data.Count; rowIndex++) {
			Dictionary<string, string> rowData = data[rowIndex];
			if (!UpgradeIsForThisPlatform(rowData)) {
				continue;
			}
			UpgradeData upgrade = CreateUpgradeFromData(rowData);
			if (upgrade == null) {
				continue;
			}
			list.Add(upgrade);
			upgrade.gameObject.transform.SetParent(transform);
		}
		InitUpgrades();
	}

	/// <summary>
	/// The Mobile column decides inclusion. For the VIP row the result is inverted when DataManager
	/// reports keys are used instead of ads, so Mobile false then means the row is included.
	/// </summary>
	private bool UpgradeIsForThisPlatform(Dictionary<string, string> data) {
		string mobile = TSVParser.SafelyGetDataString(data, "Mobile");
		bool upgradeForThisPlatform = StringHelper.ParseBool(mobile);
		if (TSVParser.SafelyGetDataString(data, "UpgradeID") == "VIP" && DataManager.Instance.UseKeysNotAds()) {
			upgradeForThisPlatform = !upgradeForThisPlatform;
		}
		return upgradeForThisPlatform;
	}

	/// <summary>
	/// Linear search that returns the first upgrade with a matching id, or null.
	/// </summary>
	public UpgradeData UpgradeFromId(string upgradeId) {
		foreach (UpgradeData upgrade in list) {
			if (upgrade.id == upgradeId) {
				return upgrade;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the first upgrade whose unlock reward names this feature, or null.
	/// </summary>
	public UpgradeData UpgradeFromFeature(string featureName) {
		foreach (UpgradeData upgrade in list) {
			if (upgrade.rewardUnlock == featureName) {
				return upgrade;
			}
		}
		return null;
	}

	/// <summary>
	/// A prerequisiteId that matches no loaded upgrade leaves prerequisite null, which makes that
	/// upgrade always visible.
	/// </summary>
	private void InitUpgrades() {
		foreach (UpgradeData upgrade in list) {
			if (upgrade.prerequisiteId != string.Empty) {
				upgrade.prerequisite = UpgradeFromId(upgrade.prerequisiteId);
			}
		}
		// List.Sort is not stable, so upgrades with equal order may end up in any relative order.
		list.Sort(delegate (UpgradeData upgrade1, UpgradeData upgrade2) {
			return upgrade1.order.CompareTo(upgrade2.order);
		});
	}

	/// <summary>
	/// Clears the multiplier lists and every cached active flag, so UpgradeActive rereads player
	/// data. It then re-unlocks features and refiles multipliers for each upgrade that is still
	/// active. The reward type here matches Unlock in any letter case.
	/// </summary>
	public void GetActivatedUpgrades() {
		damageMulti.Clear();
		xpMulti.Clear();
		goldMulti.Clear();
		foreach (UpgradeData upgrade in list) {
			upgrade.checkedActive = false;
		}
		foreach (UpgradeData upgrade in list) {
			if (UpgradeActive(upgrade)) {
				if (upgrade.rewardType.ToLower() == "unlock") {
					playerData.UnlockFeature(upgrade.rewardUnlock);
				}
				ActivateMultiplier(upgrade);
			}
		}
	}

	/// <summary>
	/// Returns null for an empty UpgradeID, or for an unknown Requirement1, in which case the
	/// pooled object is destroyed. int.Parse throws on non-numeric text in the order, requirement,
	/// reward value or duration columns; the third argument to SafelyGetDataString supplies each
	/// fallback.
	/// </summary>
	private UpgradeData CreateUpgradeFromData(Dictionary<string, string> data) {
		string upgradeID = TSVParser.SafelyGetDataString(data, "UpgradeID");
		if (upgradeID.Length <= 0) {
			return null;
		}
		GameObject upgradeObject = Pooler.NewGameObject();
		UpgradeData newUpgrade = upgradeObject.GetComponent<UpgradeData>();
		if (newUpgrade == null) {
			newUpgrade = upgradeObject.AddComponent<UpgradeData>();
		}
		newUpgrade.enabled = false;
		newUpgrade.id = upgradeID;
		newUpgrade.name = "Upgrade " + newUpgrade.id;
		string enabled = TSVParser.SafelyGetDataString(data, "Enabled");
		newUpgrade.upgradeEnabled = StringHelper.ParseBool(enabled);
		string staticItem = TSVParser.SafelyGetDataString(data, "Static");
		newUpgrade.staticItem = StringHelper.ParseBool(staticItem);
		string sharedModes = TSVParser.SafelyGetDataString(data, "Shared Modes");
		newUpgrade.sharedModes = StringHelper.ParseBool(sharedModes);
		string season = TSVParser.SafelyGetDataString(data, "Season Availability");
		newUpgrade.seasonAvailability = StringHelper.ParseBool(season);
		newUpgrade.order = int.Parse(TSVParser.SafelyGetDataString(data, "Order", "0"));
		string requirement1 = TSVParser.SafelyGetDataString(data, "Requirement1");
		newUpgrade.requirementType = RequirementTypeFromString(requirement1);
		if (newUpgrade.requirementType == UpgradeRequirementType.Invalid) {
			Pooler.DestroyUnpooled(upgradeObject);
			return null;
		}
		newUpgrade.requirement = int.Parse(TSVParser.SafelyGetDataString(data, "Requirement1 Value", "1"));
		newUpgrade.prerequisiteId = TSVParser.SafelyGetDataString(data, "Requirement2");
		newUpgrade.rewardType = TSVParser.SafelyGetDataString(data, "Reward Type");
		// For Unlock rewards the Reward Value column holds a feature name and duration is not
		// read, so it stays 0 and the upgrade never expires. Other rewards read a number and a
		// duration in hours.
		if (newUpgrade.rewardType == "Unlock") {
			newUpgrade.rewardUnlock = TSVParser.SafelyGetDataString(data, "Reward Value");
		} else {
			newUpgrade.rewardValue = int.Parse(TSVParser.SafelyGetDataString(data, "Reward Value", "1"));
			newUpgrade.rewardDuration = int.Parse(TSVParser.SafelyGetDataString(data, "Reward Duration", "1"));
		}
		newUpgrade.upgradeText = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Upgrade Text"));
		newUpgrade.costText = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Cost Text"));
		return newUpgrade;
	}

	/// <summary>
	/// Exact, case-sensitive match; any other text gives Invalid, which makes CreateUpgradeFromData
	/// reject the row.
	/// </summary>
	private UpgradeRequirementType RequirementTypeFromString(string typeString) {
		if (typeString == "Gold") {
			return UpgradeRequirementType.Gold;
		}
		if (typeString == "Progress") {
			return UpgradeRequirementType.Progress;
		}
		if (typeString == "Kill") {
			return UpgradeRequirementType.Kill;
		}
		if (typeString == "HeroCount") {
			return UpgradeRequirementType.HeroCount;
		}
		if (typeString == "Gems") {
			return UpgradeRequirementType.Gems;
		}
		if (typeString == "Adverts") {
			return UpgradeRequirementType.Adverts;
		}
		if (typeString == "FriendLogins") {
			return UpgradeRequirementType.FriendLogins;
		}
		return UpgradeRequirementType.Invalid;
	}

	/// <summary>
	/// Walks the sorted list and skips disabled upgrades. getStatic selects either static or
	/// non-static items, and getActivated false drops active ones. Upgrades whose prerequisite is
	/// not active are hidden, and those without season availability are dropped while player data
	/// is in online mode. resetChecked clears the active cache first, so each check rereads player
	/// data.
	/// </summary>
	public List<UpgradeData> GetUpgrades(bool getStatic, bool getActivated,
	                                                          bool resetChecked) {
		List<UpgradeData> upgrades = new List<UpgradeData>();
		if (resetChecked) {
			foreach (UpgradeData upgrade in list) {
				upgrade.checkedActive = false;
				upgrade.active = false;
			}
		}
		foreach (UpgradeData upgrade in list) {
			if (!upgrade.upgradeEnabled) {
			}
			else {
				if (getStatic && !upgrade.staticItem) {
					continue;
				}
				if (!getStatic && upgrade.staticItem) {
					continue;
				}
				if (!getActivated && UpgradeActive(upgrade)) {
					continue;
				}
				if (!UpgradeVisible(upgrade)) {
					continue;
				}
				if (!upgrade.seasonAvailability && 
				    playerData.GetDataMode() == PlayerData.DataMode.Online) {
					continue;
				}
				upgrades.Add(upgrade);
			}
		}
		return upgrades;
	}

	/// <summary>
	/// The first answer is cached in checkedActive and active and returned until reset. An upgrade
	/// is active when player data has it unlocked; a timed one also needs its last use plus
	/// rewardDuration hours to lie in the future, or no recorded use at all. Example: last used
	/// 10:00, duration 2 gives expiry 12:00, so it is active at 11:30 and relocked at 12:30. Every
	/// return restores the data mode if sharedModes switched it.
	/// </summary>
	public bool UpgradeActive(UpgradeData upgrade) {
		if (upgrade == null) {
			return false;
		}
		if (upgrade.checkedActive) {
			return upgrade.active;
		}
		upgrade.checkedActive = true;
		upgrade.active = false;
		if (upgrade.sharedModes) {
			playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		}
		if (!playerData.HaveUnlockedGenericData(upgrade.id, 0, false)) {
			if (upgrade.sharedModes) {
				playerData.RestoreDataModeAndDontReload();
			}
			return false;
		}
		if (!playerData.GetUnlockedGeneric(upgrade.id)) {
			if (upgrade.sharedModes) {
				playerData.RestoreDataModeAndDontReload();
			}
			return false;
		}
		if (upgrade.rewardDuration > 0) {
			// Seeded with now so it holds a value even when no use is recorded.
			DateTime lastUsed = UnbiasedTime.Instance.Now();
			if (!playerData.GetLastUsedGeneric(upgrade.id, ref lastUsed)) {
				upgrade.active = true;
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return true;
			}
			DateTime expiryDate = lastUsed.AddHours(upgrade.rewardDuration);
			if (expiryDate > UnbiasedTime.Instance.Now()) {
				upgrade.active = true;
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return true;
			}
			playerData.RemoveRecordedGenericUsed(upgrade.id);
			playerData.LockGeneric(upgrade.id, 0);
			if (upgrade.sharedModes) {
				playerData.RestoreDataModeAndDontReload();
			}
			return false;
		}
		upgrade.active = true;
		if (upgrade.sharedModes) {
			playerData.RestoreDataModeAndDontReload();
		}
		return true;
	}

	/// <summary>
	/// Checks and spends the cost first. Gems, gold and adverts are deducted, friend logins only
	/// need a high enough count, and Progress, Kill and HeroCount are not charged here. A short
	/// balance returns with nothing changed. Otherwise it unlocks the upgrade, starts the timer for
	/// timed rewards, unlocks the feature and its padlock name, files the multiplier and saves.
	/// </summary>
	public void ActivateUpgrade(UpgradeData upgrade) {
		if (upgrade == null) {
			return;
		}
		if (upgrade.sharedModes) {
			playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		}
		if (upgrade.requirementType == UpgradeRequirementType.Gems) {
			if (playerData.GetGems() < upgrade.requirement) {
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return;
			}
			playerData.RemoveGems(upgrade.requirement, "Unlock Upgrade " + upgrade.id);
		} else if (upgrade.requirementType == UpgradeRequirementType.Gold) {
			if (playerData.GetGold() < upgrade.requirement) {
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return;
			}
			playerData.RemoveGold(upgrade.requirement);
		} else if (upgrade.requirementType == UpgradeRequirementType.Adverts) {
			if (playerData.GetAdverts() < upgrade.requirement) {
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return;
			}
			playerData.RemoveAdverts(upgrade.requirement);
		} else if (upgrade.requirementType == UpgradeRequirementType.FriendLogins) {
			if (playerData.GetActiveFriends() < upgrade.requirement) {
				if (upgrade.sharedModes) {
					playerData.RestoreDataModeAndDontReload();
				}
				return;
			}
		}
		playerData.UnlockGeneric(upgrade.id, 0);
		if (upgrade.rewardDuration > 0) {
			playerData.RecordGenericUsed(upgrade.id);
		}
		if (upgrade.rewardType == "Unlock") {
			playerData.UnlockFeature(upgrade.rewardUnlock);
			playerData.UnlockFeature(upgrade.rewardUnlock + padlockSuffix);
		}
		ActivateMultiplier(upgrade);
		dataManager.Save();
		if (upgrade.sharedModes) {
			playerData.RestoreDataModeAndDontReload();
		}
	}

	/// <summary>
	/// Reward types other than the three multiplier names are not filed in any list.
	/// </summary>
	private void ActivateMultiplier(UpgradeData upgrade) {
		if (upgrade == null) {
			return;
		}
		if (upgrade.rewardType == "Damage Multi") {
			damageMulti.Add(upgrade);
		} else if (upgrade.rewardType == "XP Multi") {
			xpMulti.Add(upgrade);
		} else if (upgrade.rewardType == "Gold Multi") {
			goldMulti.Add(upgrade);
		}
	}

	/// <summary>
	/// Reverses ActivateUpgrade: it relocks the feature but not its padlock name, clears the use
	/// record and unlock, removes the upgrade from its multiplier list and saves. The cached active
	/// flag is left unchanged.
	/// </summary>
	public void DeactivateUpgrade(UpgradeData upgrade) {
		if (upgrade == null) {
			return;
		}
		if (upgrade.sharedModes) {
			playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		}
		if (upgrade.rewardType == "Unlock") {
			playerData.LockFeature(upgrade.rewardUnlock);
		}
		playerData.RemoveRecordedGenericUsed(upgrade.id);
		playerData.LockGeneric(upgrade.id, 0);

		if (upgrade.rewardType == "Damage Multi") {
			damageMulti.Remove(upgrade);
		} else if (upgrade.rewardType == "XP Multi") {
			xpMulti.Remove(upgrade);
		} else if (upgrade.rewardType == "Gold Multi") {
			goldMulti.Remove(upgrade);
		}
		dataManager.Save();
		if (upgrade.sharedModes) {
			playerData.RestoreDataModeAndDontReload();
		}
	}

	/// <summary>
	/// Visible when there is no prerequisite or the prerequisite is active, which may read player
	/// data through UpgradeActive.
	/// </summary>
	public bool UpgradeVisible(UpgradeData upgrade) {
		if (upgrade == null) {
			return false;
		}
		if (upgrade.prerequisite != null) {
			return UpgradeActive(upgrade.prerequisite);
		}
		return true;
	}

	public bool UpgradeAvailable(string upgradeId) {
		UpgradeData upgrade = UpgradeFromId(upgradeId);
		if (upgrade == null) {
			return false;
		}
		return UpgradeAvailable(upgrade);
	}

	/// <summary>
	/// Gem upgrades count as available once visible; whether they are affordable is checked in
	/// ActivateUpgrade. Other types compare the collected amount with the requirement: for example,
	/// a Kill requirement of 100 with 80 kills gives false. -1 marks a type with no counter.
	/// </summary>
	public bool UpgradeAvailable(UpgradeData upgrade) {
		if (!UpgradeVisible(upgrade)) {
			return false;
		}
		if (upgrade.requirementType == UpgradeRequirementType.Gems) {
			return true;
		}
		IdleNumber total = UpgradeCollectedAmount(upgrade);
		if (total <= -1) {
			return false;
		}
		if (total < upgrade.requirement) {
			return false;
		}
		return true;
	}

	/// <summary>
	/// Stays -1 when the requirement type matches none of the branches, such as Invalid.
	/// </summary>
	public IdleNumber UpgradeCollectedAmount(UpgradeData upgrade) {
		IdleNumber total = -1;
		if (upgrade.requirementType == UpgradeRequirementType.Gold) {
			total = playerData.GetGold();
		} else if (upgrade.requirementType == UpgradeRequirementType.Gems) {
			total = playerData.GetGems();
		} else if (upgrade.requirementType == UpgradeRequirementType.Adverts) {
			total = playerData.GetAdverts();
		} else if (upgrade.requirementType == UpgradeRequirementType.Progress) {
			total = playerData.GetNumCampaignsCompleted(MissionsManager.Modes.Campaign);
		} else if (upgrade.requirementType == UpgradeRequirementType.Kill) {
			total = playerData.NumEnemiesKilled(playerData.GetDataMode());
		} else if (upgrade.requirementType == UpgradeRequirementType.HeroCount) {
			total = heroesManager.NumUnlockedHeroes();
		} else if (upgrade.requirementType == UpgradeRequirementType.FriendLogins) {
			total = playerData.GetActiveFriends();
		}
		return total;
	}

	/// <summary>
	/// Returns true and sets expirationTime only for an active, timed upgrade that has a recorded
	/// last use.
	/// </summary>
	public bool UpgradeExpirationTime(UpgradeData upgrade, ref DateTime expirationTime) {
		if (!UpgradeActive(upgrade)) {
			return false;
		}
		if (upgrade.rewardDuration <= 0) {
			return false;
		}
		DateTime lastUsed = UnbiasedTime.Instance.Now();
		if (upgrade.sharedModes) {
			playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		}
		bool recorded = playerData.GetLastUsedGeneric(upgrade.id, ref lastUsed);
		if (upgrade.sharedModes) {
			playerData.RestoreDataModeAndDontReload();
		}
		if (!recorded) {
			return false;
		}
		expirationTime = lastUsed.AddHours(upgrade.rewardDuration);
		return true;
	}

	/// <summary>
	/// Each upgrade adds its rewardValue minus one to a base of 1. Values 2 and 3 give 1 + 1 + 2 =
	/// 4, and an empty list gives 1.
	/// </summary>
	private float Multiplier(List<UpgradeData> upgradeList) {
		float multiplier = 1f;
		foreach (UpgradeData upgrade in upgradeList) {
			multiplier += upgrade.rewardValue - 1f;
		}
		return multiplier;
	}

	public float DamageMultiplier() {
		return Multiplier(damageMulti);
	}

	public float XPMultiplier() {
		return Multiplier(xpMulti);
	}

	public float GoldMultiplier() {
		return Multiplier(goldMulti);
	}

	/// <summary>
	/// PVP battles do not refresh the countdowns; the battle flag is set in every mode.
	/// </summary>
	public void BeginBattle(Snapshot snapshot) {
		if (snapshot.mode != MissionsManager.Modes.PVP) {
			SetupMultiplierExpirations(damageMulti);
			SetupMultiplierExpirations(xpMulti);
			SetupMultiplierExpirations(goldMulti);
		}
		begunBattle = true;
	}

	public void EndBattle() {
		begunBattle = false;
	}

	/// <summary>
	/// Deactivation waits for a second pass, because DeactivateUpgrade removes items from the list
	/// being enumerated. Any multiplier without a known expiry is deactivated, including one with
	/// rewardDuration 0.
	/// </summary>
	private void SetupMultiplierExpirations(List<UpgradeData> upgradeList) {
		List<UpgradeData> upgradesForRemoval = new List<UpgradeData>();
		foreach (UpgradeData upgrade in upgradeList) {
			float time = GetUpgradeExpirationSeconds(upgrade);
			if (time != -1) {
				upgrade.secondsUntilExpiration = time;
			} else {
				upgradesForRemoval.Add(upgrade);
			}
		}
		foreach (UpgradeData upgrade in upgradesForRemoval) {
			DeactivateUpgrade(upgrade);
		}
	}

	/// <summary>
	/// Returns the seconds from now until expiry, or -1 when UpgradeExpirationTime gives no expiry.
	/// </summary>
	private float GetUpgradeExpirationSeconds(UpgradeData upgrade) {
		DateTime current = UnbiasedTime.Instance.Now();
		DateTime expirationTime = current;
		if (UpgradeExpirationTime(upgrade, ref expirationTime)) {
			TimeSpan timeUntilExpiration = expirationTime.Subtract(current);
			float remainingSeconds = (float)timeUntilExpiration.TotalSeconds;
			return remainingSeconds;
		}
		return -1f;
	}

	/// <summary>
	/// Takes the elapsed seconds since the last call; nothing counts down outside a battle.
	/// </summary>
	public void UpdateMultipliers(float deltaTime) {
		if (!begunBattle) {
			return;
		}
		ProcessMultipliers(deltaTime);
	}

	private void ProcessMultipliers(float deltaTime) {
		ProcessMultipliers(damageMulti, deltaTime);
		ProcessMultipliers(xpMulti, deltaTime);
		ProcessMultipliers(goldMulti, deltaTime);
	}

	/// <summary>
	/// Iterates a copy, because ProcessMultiplier can deactivate an upgrade and so remove it from
	/// upgradeList.
	/// </summary>
	private void ProcessMultipliers(List<UpgradeData> upgradeList, float deltaTime) {
		if (upgradeList.Count <= 0) {
			return;
		}
		List<UpgradeData> upgrades = new List<UpgradeData>();
		upgrades.AddRange(upgradeList);
		foreach (UpgradeData upgrade in upgrades) {
			ProcessMultiplier(upgrade, deltaTime);
		}
	}

	/// <summary>
	/// Example: 5 seconds left and deltaTime 0.5 leaves 4.5. At zero or below, the countdown is set
	/// to -1 and the upgrade is deactivated.
	/// </summary>
	private void ProcessMultiplier(UpgradeData upgrade, float deltaTime) {
		upgrade.secondsUntilExpiration -= deltaTime;
		if (upgrade.secondsUntilExpiration <= 0) {
			upgrade.secondsUntilExpiration = - 1f;
			DeactivateUpgrade(upgrade);
		}
	}

	/// <summary>
	/// True when any list sums above 1, that is, when it holds an upgrade with rewardValue over 1.
	/// </summary>
	public bool MultipliersActive() {
		if (DamageMultiplier() > 1.0f) {
			return true;
		}
		if (XPMultiplier() > 1.0f) {
			return true;
		}
		if (GoldMultiplier() > 1.0f) {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Counts the inactive static and non-static upgrades that are currently obtainable. Static
	/// items count only when their requirement is Adverts or FriendLogins.
	/// </summary>
	public int NumberOfUpgradesAvailable() {
		int numberOfUpgrades = 0;
		List<UpgradeData> available = GetUpgrades(true, false, false);
		available.AddRange(GetUpgrades(false, false, false));
		foreach (UpgradeData upgrade in available) {
			if (upgrade.staticItem && upgrade.requirementType != UpgradeRequirementType.Adverts && upgrade.requirementType != UpgradeRequirementType.FriendLogins) {
				continue;
			}
			if (UpgradeAvailable(upgrade)) {
				numberOfUpgrades++;
			}
		}
		return numberOfUpgrades;
	}

	private void UnlockSteamAchievement(string upgradeId) {
	}

}
