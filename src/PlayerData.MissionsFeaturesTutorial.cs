/*
 * Reads and writes one player's saved progress: free chest timing, suspended battle snapshots,
 * campaign, crusade, PvP and per-mode mission counts, feature unlocks, shop purchases and store
 * transactions, tutorial flags, the last campaign played, and online and giftable hero lists. Most
 * operations come in pairs: an instance method fetches the current save with GetSaveData() and
 * forwards to an overload that takes an explicit PlayerSaveData. Setters write the field and then
 * flag a named segment through SaveManager.DataSegmentIsDirty, so list edits follow a read,
 * change, write-back pattern to get that flag raised. PvP wins, purchases, recorded transactions
 * and giftable heroes always use the offline save. Feature lookups first pass through
 * SaveDataForFeature, which may switch to the offline save or refuse the feature.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class PlayerData : MonoBehaviour
{
	//===============================================
	//		Sale Data
	//===============================================
	public static void SetTimeOfLastPurchase(DateTime newTime,
	                                         PlayerSaveData playerSaveData)
	{
		// Writes the field only; unlike the setters further down, no save segment is flagged dirty
		// here.
		playerSaveData.timeOfLastPurchase = newTime;
	}

	public static DateTime GetTimeOfLastPurchase(PlayerSaveData playerSaveData)
	{
		return playerSaveData.timeOfLastPurchase;
	}

	//===============================================
	//		Free Chest Data
	//===============================================
	public DateTime GetTimeOfLastFreeChest()
	{
		return GetTimeOfLastFreeChest(GetSaveData());
	}

	public static DateTime GetTimeOfLastFreeChest(PlayerSaveData playerSaveData)
	{
		return playerSaveData.timeOfLastFreeChest;
	}

	public static void SetTimeOfLastFreeChest(DateTime newTime, PlayerSaveData playerSaveData)
	{
		// Writes the field only; no save segment is flagged dirty, matching SetTimeOfLastPurchase.
		playerSaveData.timeOfLastFreeChest = newTime;
	}

	public int NumChestsOpenable()
	{
		return canOpenChests;
	}

	public bool FreeChestDue()
	{
		return FreeChestDue(GetSaveData());
	}

	/// <summary>
	/// Due once the seconds since the stored chest time reach the cooldown. Example with
	/// C_HoursBetweenFreeChests = 4: cooldown is 14400 s; a chest taken 3 hours ago gives 10800
	/// &lt; 14400, so not due, while one taken 5 hours ago gives 18000 and is due. A stored time
	/// later than now gives a negative span, so the chest is not due.
	/// </summary>
	public static bool FreeChestDue(PlayerSaveData playerSaveData)
	{
		bool chestDue = false;
		DateTime timeOfLastChest = GetTimeOfLastFreeChest(playerSaveData);
		// The span is measured against UnbiasedTime rather than the device clock, and is narrowed
		// to float before comparing.
		float secondsFromLastFreeChest = Convert.ToSingle((UnbiasedTime.Instance.Now() - timeOfLastChest).TotalSeconds);
		if (secondsFromLastFreeChest >= SecondsBetweenFreeChests())
		{
			chestDue = true;
		}
		return chestDue;
	}

	public static float SecondsBetweenFreeChests()
	{
		// Converts the hour constant to seconds; the multiplication is done in int and only then
		// widened to float, e.g. 4 hours gives 14400.
		float secondsOfFreeChestCooldown = DataManager.IntConstants["C_HoursBetweenFreeChests"] * 60 * 60;
		return secondsOfFreeChestCooldown;
	}

	public float SecondsUntilNextFreeChest()
	{
		return SecondsUntilNextFreeChest(GetSaveData());
	}

	/// <summary>
	/// Remaining seconds are cooldown minus elapsed, clamped to the range 0 to the cooldown.
	/// Example: cooldown 14400, elapsed 10800 gives 3600; elapsed 20000 gives -5600, clamped to 0;
	/// a stored time in the future makes elapsed negative, and the result is clamped down to 14400.
	/// </summary>
	public static float SecondsUntilNextFreeChest(PlayerSaveData playerSaveData)
	{
		float secondsUntilNextFreeChest = SecondsBetweenFreeChests();
		DateTime timeOfLastChest = GetTimeOfLastFreeChest(playerSaveData);
		secondsUntilNextFreeChest -= Convert.ToSingle((UnbiasedTime.Instance.Now() - timeOfLastChest).TotalSeconds);
		if (secondsUntilNextFreeChest <= 0)
		{
			secondsUntilNextFreeChest = 0;
		}
		if (secondsUntilNextFreeChest >= SecondsBetweenFreeChests())
		{
			secondsUntilNextFreeChest = SecondsBetweenFreeChests();
		}
		return secondsUntilNextFreeChest;
	}

	public void ResetChestCountdown()
	{
		ResetChestCountdown(GetSaveData());
	}

	public static void ResetChestCountdown(PlayerSaveData playerSaveData)
	{
		// Restarting the countdown just stamps the current unbiased time as the last free chest,
		// so FreeChestDue turns false until a full cooldown passes.
		SetTimeOfLastFreeChest(UnbiasedTime.Instance.Now(), playerSaveData);
	}

	//===============================================
	//		Snapshot Methods
	//===============================================
	public static List<Snapshot> CleanSnapshots(List<Snapshot> snapshots)
	{
		if (snapshots == null)
		{
			return null;
		}
		List<Snapshot> cleanSnapshots = new List<Snapshot>();
		foreach (Snapshot snapshot in snapshots)
		{
			if (!snapshot.valid)
			{
				continue;
			}
			if (snapshot.heroes.Count <= 0)
			{
				continue;
			}
			if (snapshot.missionId == string.Empty)
			{
				continue;
			}
			if (snapshot.campaignNumber <= 0)
			{
				continue;
			}
			if (snapshot.missionNumber <= 0)
			{
				continue;
			}
			if (snapshot.mode != MissionsManager.Modes.Campaign)
			{
				continue;
			}
			if (snapshot.tutorial)
			{
				continue;
			}
			cleanSnapshots.Add(snapshot);
		}
		return cleanSnapshots;
	}

	/// <summary>
	/// GetSnapshots has already dropped every snapshot whose valid flag is false, so this count
	/// equals the length of the cleaned list.
	/// </summary>
	public int GetNumValidSnapshots()
	{
		int numValidSnapshots = 0;
		List<Snapshot> snapshots = GetSnapshots();
		foreach (Snapshot snapshot in snapshots)
		{
			if (snapshot.valid)
			{
				numValidSnapshots++;
			}
		}
		return numValidSnapshots;
	}

	public List<Snapshot> GetSnapshots()
	{
		return GetSnapshots(GetSaveData());
	}

	public static List<Snapshot> GetSnapshots(PlayerSaveData playerSaveData)
	{
		// make sure that snapshots are clean
		return CleanSnapshots(playerSaveData.snapshots);
	}

	public List<string> BusyHeroes()
	{
		return BusyHeroes(GetSaveData());
	}

	/// <summary>
	/// The heroes fighting in the save's suspended battles.
	/// </summary>
	public static List<string> BusyHeroes(PlayerSaveData playerSaveData)
	{
		// Each hero id is added once, in first-seen order, so a hero present in two suspended
		// battles still appears only once.
		List<string> busyHeroes = new List<string>();
		List<Snapshot> snapshots = GetSnapshots(playerSaveData);
		if (snapshots == null)
		{
			return busyHeroes;
		}
		foreach (Snapshot snapshot in snapshots)
		{
			foreach (SnapshotCharacter hero in snapshot.heroes)
			{
				if (!busyHeroes.Contains(hero.id))
				{
					busyHeroes.Add(hero.id);
				}
			}
		}
		return busyHeroes;
	}

	public void SetSnapshots(List<Snapshot> snapshots)
	{
		SetSnapshots(snapshots, GetSaveData());
	}

	public static void SetSnapshots(List<Snapshot> snapshots,
	                                PlayerSaveData playerSaveData)
	{
		// Replaces the stored list reference outright and flags the snapshots segment so the
		// change gets saved.
		playerSaveData.snapshots = snapshots;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameSnapshots,
		                               playerSaveData);
	}

	public void AddSnapshot(Snapshot snapshot)
	{
		AddSnapshot(snapshot, GetSaveData());
	}

	/// <summary>
	/// Works on the cleaned list, so saving it back also discards any snapshots the filter
	/// rejected. An added snapshot that itself fails the filter is hidden again the next time
	/// GetSnapshots runs.
	/// </summary>
	public static void AddSnapshot(Snapshot snapshot,
	                               PlayerSaveData playerSaveData)
	{
		List<Snapshot> snapshots = GetSnapshots(playerSaveData);
		snapshots.Add(snapshot);
		SetSnapshots(snapshots, playerSaveData);
	}

	public void ClearSnapshot(MissionsManager.Modes mode)
	{
		ClearSnapshot(mode, GetSaveData());
	}

	/// <summary>
	/// Removes every snapshot of the given mode from the cleaned list and saves the rest. Because
	/// the cleaned list only ever holds Campaign snapshots, any other mode matches nothing, but the
	/// save is still rewritten with the cleaned list.
	/// </summary>
	public static void ClearSnapshot(MissionsManager.Modes mode,
	                                 PlayerSaveData playerSaveData)
	{
		List<Snapshot> snapshots = new List<Snapshot>();
		List<Snapshot> targetSnapshots = GetSnapshots(playerSaveData);
		foreach (Snapshot targetSnapshot in targetSnapshots)
		{
			if (targetSnapshot.mode == mode)
			{
				snapshots.Add(targetSnapshot);
			}
		}

		// Matches are removed in a second pass because removing from targetSnapshots inside the
		// first foreach would invalidate its enumerator and throw.
		foreach (Snapshot snapshot in snapshots)
		{
			targetSnapshots.Remove(snapshot);
		}
		SetSnapshots(targetSnapshots, playerSaveData);
	}

	public void ClearSnapshots()
	{
		ClearSnapshots(GetSaveData());
	}

	public void ClearSnapshots(PlayerSaveData playerSaveData)
	{
		// Stores a fresh empty list rather than null, so later AddSnapshot calls have a list to
		// append to.
		SetSnapshots(new List<Snapshot>(), playerSaveData);
	}

	//===============================================
	//		Main Campaign Methods
	//===============================================
	public int GetHighestCampaignMissionCompleted(MissionsManager.Modes mode)
	{
		return GetHighestCampaignMissionCompleted(mode, GetSaveData());
	}

	/// <summary>
	/// Only Campaign and Elite keep a highest-mission value; every other mode reports 0.
	/// </summary>
	public int GetHighestCampaignMissionCompleted(MissionsManager.Modes mode,
	                                              PlayerSaveData playerSaveData)
	{
		int highest = 0;
		if (mode == MissionsManager.Modes.Campaign)
		{
			highest = (int)playerSaveData.highestCampaignMission;
		}
		else if (mode == MissionsManager.Modes.Elite)
		{
			highest = (int)playerSaveData.highestEliteCampaignMission;
		}
		return highest;
	}

	public void SetHighestCampaignMissionCompleted(int highest,
	                                               MissionsManager.Modes mode)
	{
		SetHighestCampaignMissionCompleted(highest, mode, GetSaveData());
	}

	/// <summary>
	/// Modes other than Campaign and Elite write nothing, but the missions segment is still flagged
	/// dirty.
	/// </summary>
	public void SetHighestCampaignMissionCompleted(int highest,
	                                               MissionsManager.Modes mode,
	                                               PlayerSaveData playerSaveData)
	{
		if (mode == MissionsManager.Modes.Campaign)
		{
			playerSaveData.highestCampaignMission = (BeardyInt)highest;
		}
		else if (mode == MissionsManager.Modes.Elite)
		{
			playerSaveData.highestEliteCampaignMission = (BeardyInt)highest;
		}
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public void SetCampaignMissionCompleted(int mission, MissionsManager.Modes mode)
	{
		SetCampaignMissionCompleted(mission, mode, GetSaveData());
	}

	public void SetCampaignMissionCompleted(int mission,
	                                        MissionsManager.Modes mode,
	                                        PlayerSaveData playerSaveData)
	{
		// The record only ever rises. Example: highest is 5; completing mission 4 changes nothing,
		// while completing 6 stores 6, reports analytics and posts the leaderboard score.
		if (mission > GetHighestCampaignMissionCompleted(mode, playerSaveData))
		{
			SetHighestCampaignMissionCompleted(mission, mode, playerSaveData);
			if (analyticsManager != null)
			{
				if (mode == MissionsManager.Modes.Campaign)
				{
					// The online flag comes from the current data mode, not from the mode of the
					// playerSaveData passed in.
					bool onlineMode = (GetDataMode() == DataMode.Online);
					analyticsManager.CampaignMissionComplete(onlineMode, mission);
				}
			}
			// A new highest campaign mission in the season is the player's score on its PvE board.
			if (mode == MissionsManager.Modes.Campaign && playerSaveData == onlineData)
			{
				// Posted only for the online save. On success the returned rank is stored with
				// SetPveRank against the same save captured by the lambda; failures are only
				// logged as warnings.
				dataManager.leaderboard.PostLeaderboardScore(Leaderboard.LeaderboardType.MissionLevel, mission, null,
					(int newRank, int newScore) => SetPveRank(newRank, playerSaveData), OurLog.LogWarning);
			}
		}
	}

	//===============================================
	//		Crusade Methods
	//===============================================
	public void AddCrusadeMissionCompleted()
	{
		AddCrusadeMissionCompleted(GetSaveData());
	}

	/// <summary>
	/// Read, increment, write back, so the missions segment is flagged dirty by
	/// SetCrusadeMissionsCompleted.
	/// </summary>
	public static void AddCrusadeMissionCompleted(PlayerSaveData playerSaveData)
	{
		int numMissions = GetCrusadeMissionsCompleted(playerSaveData);
		numMissions++;
		SetCrusadeMissionsCompleted(numMissions, playerSaveData);
	}

	public static int GetCrusadeMissionsCompleted(PlayerSaveData playerSaveData)
	{
		return (int)playerSaveData.numCrusadeMissions;
	}

	public static void SetCrusadeMissionsCompleted(int numMissions,
	                                               PlayerSaveData playerSaveData)
	{
		playerSaveData.numCrusadeMissions = (BeardyInt)numMissions;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	//===============================================
	//		PVP Methods
	//===============================================
	public void AddPVPMissionWon()
	{
		// Always counts against the offline save, whatever the current data mode.
		SetPvpMissionsWon(GetPvpMissionsWon() + 1);
	}

	public int GetPvpMissionsWon()
	{
		// PvP wins live only in the offline save, so online and offline play share one counter.
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		return (int)playerSaveData.numPvpWins;
	}

	public void SetPvpMissionsWon(int numMissions)
	{
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		playerSaveData.numPvpWins = (BeardyInt)numMissions;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	//===============================================
	//		Elite Methods
	//===============================================
	public List<MissionsManager.Modes> GetMissionTypes()
	{
		return GetMissionTypes(GetSaveData());
	}

	/// <summary>
	/// Returns the stored list itself, so callers that change it are changing the save;
	/// SetMissionTypes is still needed to flag the segment dirty.
	/// </summary>
	public static List<MissionsManager.Modes> GetMissionTypes(PlayerSaveData playerSaveData)
	{
		return playerSaveData.missionTypes;
	}

	public void SetMissionTypes(List<MissionsManager.Modes> newTypes)
	{
		SetMissionTypes(newTypes, GetSaveData());
	}

	public static void SetMissionTypes(List<MissionsManager.Modes> newTypes,
	                                   PlayerSaveData playerSaveData)
	{
		playerSaveData.missionTypes = newTypes;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public List<int> GetMissionsCompleted()
	{
		return GetMissionsCompleted(GetSaveData());
	}

	/// <summary>
	/// missionTypes and missionsCompleted are parallel lists: the count at index i belongs to the
	/// mode at index i of missionTypes.
	/// </summary>
	public static List<int> GetMissionsCompleted(PlayerSaveData playerSaveData)
	{
		return BeardyInt.IntListFromBeardyList(playerSaveData.missionsCompleted);
	}

	public void SetMissionsCompleted(List<int> newMissions)
	{
		SetMissionsCompleted(newMissions, GetSaveData());
	}

	public static void SetMissionsCompleted(List<int> newMissions,
	                                        PlayerSaveData playerSaveData)
	{
		playerSaveData.missionsCompleted = BeardyInt.BeardyListFromIntList(newMissions);
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public int MissionTypeIndex(MissionsManager.Modes missionType)
	{
		return MissionTypeIndex(missionType, GetSaveData());
	}

	public static int MissionTypeIndex(MissionsManager.Modes missionType,
	                                   PlayerSaveData playerSaveData)
	{
		List<MissionsManager.Modes> missionTypes = GetMissionTypes(playerSaveData);
		return missionTypes.IndexOf(missionType);
	}

	public void AddMissionType(MissionsManager.Modes missionType)
	{
		AddMissionType(missionType, GetSaveData());
	}

	public void AddMissionType(MissionsManager.Modes missionType,
	                           PlayerSaveData playerSaveData)
	{
		AddMissionType(missionType, 0, playerSaveData);
	}

	public void AddMissionType(MissionsManager.Modes missionType, int completed)
	{
		AddMissionType(missionType, completed, GetSaveData());
	}

	public static void AddMissionType(MissionsManager.Modes missionType, int completed,
	                                  PlayerSaveData playerSaveData)
	{
		// Both lists are appended together to keep them aligned index for index; appending to only
		// one would pair later counts with the wrong mode.
		List<MissionsManager.Modes> missionTypes = GetMissionTypes(playerSaveData);
		missionTypes.Add(missionType);
		SetMissionTypes(missionTypes, playerSaveData);

		List<int> missionsCompleted = GetMissionsCompleted(playerSaveData);
		missionsCompleted.Add(completed);
		SetMissionsCompleted(missionsCompleted, playerSaveData);
	}

	public void AddMissionCompleted(int index, int quantity)
	{
		AddMissionCompleted(index, quantity, GetSaveData());
	}

	public static void AddMissionCompleted(int index, int quantity,
	                                       PlayerSaveData playerSaveData)
	{
		List<int> missionsCompleted = GetMissionsCompleted(playerSaveData);
		// The index must already exist; a -1 from MissionTypeIndex for an unknown mode would throw
		// here, which is why AddCompletedMissions checks first.
		missionsCompleted[index] += quantity;
		SetMissionsCompleted(missionsCompleted, playerSaveData);
	}

	public void RemoveMissionsCompleted(int index, int quantity)
	{
		RemoveMissionsCompleted(index, quantity, GetSaveData());
	}

	public void RemoveMissionsCompleted(int index, int quantity,
	                                    PlayerSaveData playerSaveData)
	{
		List<int> missionsCompleted = GetMissionsCompleted(playerSaveData);
		// The count is not clamped, so removing more than is stored leaves a negative value.
		missionsCompleted[index] -= quantity;
		SetMissionsCompleted(missionsCompleted, playerSaveData);
	}

	public void AddCompletedMissions(int numMissions, MissionsManager.Modes mode)
	{
		AddCompletedMissions(numMissions, mode, GetSaveData());
	}

	/// <summary>
	/// Adds to the mode's count if the mode is known, otherwise registers the mode with numMissions
	/// as its starting count. Example: types [Campaign, Elite] with counts [10, 3]; adding 2 Elite
	/// gives [10, 5], and adding 1 Crusade appends Crusade with count 1.
	/// </summary>
	public void AddCompletedMissions(int numMissions,
	                                  MissionsManager.Modes mode,
	                                  PlayerSaveData playerSaveData)
	{
		List<MissionsManager.Modes> missionTypes = GetMissionTypes(playerSaveData);
		int missionTypeIndex = missionTypes.FindIndex(x => x == mode);
		if (missionTypeIndex < 0)
		{
			AddMissionType(mode, numMissions, playerSaveData);
		}
		else
		{
			AddMissionCompleted(missionTypeIndex, numMissions, playerSaveData);
		}
	}

	public void SetCampaignCompleted(int campaignNumber, MissionsManager.Modes mode)
	{
		SetCampaignCompleted(campaignNumber, mode, GetSaveData());
	}

	/// <summary>
	/// Campaign and Elite only raise their highest campaign, so replaying an earlier one leaves it
	/// unchanged. Crusade ignores campaignNumber and always adds one. Example: highestCrusade 3
	/// becomes 4 whatever number is passed. Other modes change nothing.
	/// </summary>
	public void SetCampaignCompleted(int campaignNumber,
	                                 MissionsManager.Modes mode,
	                                 PlayerSaveData playerSaveData)
	{
		if (mode == MissionsManager.Modes.Campaign ||
			mode == MissionsManager.Modes.Elite)
		{
			if (campaignNumber > GetNumCampaignsCompleted(mode, playerSaveData))
			{
				SetHighestCampaign(campaignNumber, mode, playerSaveData);
			}
		}
		else if (mode == MissionsManager.Modes.Crusade)
		{
			int numCampaignsCompleted = GetNumCampaignsCompleted(mode, playerSaveData);
			SetHighestCampaign(++numCampaignsCompleted, mode, playerSaveData);
		}
	}

	public void SetHighestCampaign(int campaignNumber,
	                               MissionsManager.Modes mode)
	{
		SetHighestCampaign(campaignNumber, mode, GetSaveData());
	}

	/// <summary>
	/// Modes other than Campaign, Elite and Crusade write no field, but the missions segment is
	/// still flagged dirty.
	/// </summary>
	public void SetHighestCampaign(int campaignNumber,
	                               MissionsManager.Modes mode,
	                               PlayerSaveData playerSaveData)
	{
		if (mode == MissionsManager.Modes.Campaign)
		{
			playerSaveData.highestCampaign = (BeardyInt)campaignNumber;
		}
		else if (mode == MissionsManager.Modes.Elite)
		{
			playerSaveData.highestEliteCampaign = (BeardyInt)campaignNumber;
		}
		else if (mode == MissionsManager.Modes.Crusade)
		{
			playerSaveData.highestCrusade = (BeardyInt)campaignNumber;
		}
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public int GetNumCampaignsCompleted(MissionsManager.Modes mode)
	{
		return GetNumCampaignsCompleted(mode, GetSaveData());
	}
	
	/// <summary>
	/// Returns -1 for any mode without a stored campaign count.
	/// </summary>
	public int GetNumCampaignsCompleted(MissionsManager.Modes mode,
	                                    PlayerSaveData playerSaveData)
	{
		if (mode == MissionsManager.Modes.Campaign)
		{
			return (int)playerSaveData.highestCampaign;
		}
		if (mode == MissionsManager.Modes.Elite)
		{
			return (int)playerSaveData.highestEliteCampaign;
		}
		if (mode == MissionsManager.Modes.Crusade)
		{
			return (int)playerSaveData.highestCrusade;
		}
		return -1;
	}

	//===============================================
	//		Features
	//===============================================
	private PlayerSaveData SaveDataForFeature(string featureName,
	                                          PlayerSaveData playerSaveData)
	{
		UpgradeData upgradeData = dataManager.upgrades.UpgradeFromFeature(featureName);
		if (upgradeData != null)
		{
			// upgrade needs to be enabled
			if (!(bool)upgradeData.upgradeEnabled)
			{
				return null;
			}

			// offline mode is always available
			if (GetDataMode(playerSaveData) == PlayerData.DataMode.Offline)
			{
				return playerSaveData;
			}

			// shared modes shares all upgrades except for those active in online mode...
			// such as TYLIUM_GAINS, etc
			if (upgradeData.sharedModes)
			{
				return GetSaveData(PlayerData.DataMode.Offline);
			}

			// online mode with specific upgrades being available only for a 
			// certain time
			if (!upgradeData.seasonAvailability)
			{
				return null;
			}
		}
		return playerSaveData;
	}

	public List<string> GetFeatures()
	{
		return GetFeatures(GetSaveData());
	}

	public static List<string> GetFeatures(PlayerSaveData playerSaveData)
	{
		// Falls back to an empty list so callers never have to null-check the result.
		List<string> features = BeardyString.StringListFromBeardyList(playerSaveData.features);
		if (features == null)
		{
			features = new List<string>();
		}
		return features;
	}

	public void SetFeatures(List<string> features)
	{
		SetFeatures(features, GetSaveData());
	}

	public static void SetFeatures(List<string> features,
	                               PlayerSaveData playerSaveData)
	{
		playerSaveData.features = BeardyString.BeardyListFromStringList(features);
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	public void AddFeature(string feature)
	{
		AddFeature(feature, GetSaveData());
	}

	/// <summary>
	/// Never adds a duplicate; the features segment is flagged dirty even when the feature was
	/// already present.
	/// </summary>
	public static void AddFeature(string feature, PlayerSaveData playerSaveData)
	{
		List<string> features = GetFeatures(playerSaveData);
		if (!features.Contains(feature))
		{
			features.Add(feature);
		}
		SetFeatures(features, playerSaveData);
	}

	public void RemoveFeature(string feature)
	{
		RemoveFeature(feature, GetSaveData());
	}

	public static void RemoveFeature(string feature, PlayerSaveData playerSaveData)
	{
		List<string> features = GetFeatures(playerSaveData);
		// List.Remove drops only the first match, which is enough because AddFeature never stores
		// duplicates.
		features.Remove(feature);
		SetFeatures(features, playerSaveData);
	}

	public bool FeatureAvailableInDataMode(string featureName, DataMode dataMode)
	{
		return FeatureAvailableInDataMode(featureName, dataMode, GetSaveData());
	}

	/// <summary>
	/// Offline play always allows the feature. Online, it is blocked only when some hero is tied up
	/// in a suspended battle and the feature name is found in the C_OnlineBusyFeatures constant;
	/// with no busy heroes everything is allowed. The busy heroes are read from playerSaveData,
	/// separately from the dataMode argument.
	/// </summary>
	public static bool FeatureAvailableInDataMode(string featureName, DataMode dataMode,
	                                              PlayerSaveData playerSaveData)
	{
		if (dataMode == DataMode.Offline)
		{
			return true;
		}

		List<string> busyHeroes = BusyHeroes(playerSaveData);
		if (busyHeroes == null || busyHeroes.Count <= 0)
		{
			return true;
		}

		if (!DataManager.StringConstants["C_OnlineBusyFeatures"].Contains(featureName))
		{
			return true;
		}

		// bad news!
		return false;
	}

	public bool FeatureAvailable(string featureName)
	{
		return FeatureAvailable(featureName, GetSaveData());
	}

	/// <summary>
	/// The features cheat makes everything available. Otherwise the feature must be unlocked in
	/// whichever save SaveDataForFeature picks, so a disabled or out-of-season upgrade reads as
	/// locked even if its name is stored.
	/// </summary>
	public bool FeatureAvailable(string featureName,
	                             PlayerSaveData playerSaveData)
	{
		if (dataManager.featuresCheat)
		{
			return true;
		}
		PlayerSaveData realPlayerSaveData = SaveDataForFeature(featureName, playerSaveData);
		if (realPlayerSaveData == null)
		{
			return false;
		}

		List<string> features = GetFeatures(realPlayerSaveData);
		if (features.Contains(featureName))
		{
			return true;
		}
		return false;
	}

	public void UnlockFeature(string featureName)
	{
		UnlockFeature(featureName, GetSaveData());
	}

	/// <summary>
	/// Returns early when the feature already counts as available, which includes the case where
	/// the features cheat is on, so nothing is recorded then.
	/// </summary>
	public void UnlockFeature(string featureName, PlayerSaveData playerSaveData)
	{
		if (FeatureAvailable(featureName, playerSaveData))
		{
			return;
		}

		PlayerSaveData realPlayerSaveData = SaveDataForFeature(featureName, playerSaveData);
		if (realPlayerSaveData == null)
		{
			return;
		}
		// The unlock is written to the save chosen by SaveDataForFeature, which for shared-mode
		// upgrades is the offline save even if an online save was passed in.
		AddFeature(featureName, realPlayerSaveData);

		if (analyticsManager != null)
		{
			bool onlineMode = (GetDataMode() == DataMode.Online);
			analyticsManager.FeatureUnlock(onlineMode, featureName);
		}
	}

	public void UnlockFeature(string featureName, bool trackAnalytics)
	{
		UnlockFeature(featureName, trackAnalytics, GetSaveData());
	}

	/// <summary>
	/// With trackAnalytics false this repeats the steps of UnlockFeature without reporting to
	/// analytics.
	/// </summary>
	public void UnlockFeature(string featureName, bool trackAnalytics,
	                          PlayerSaveData playerSaveData)
	{
		if (trackAnalytics)
		{
			UnlockFeature(featureName, playerSaveData);
		}
		else
		{
			if (FeatureAvailable(featureName, playerSaveData))
			{
				return;
			}
			PlayerSaveData realPlayerSaveData = SaveDataForFeature(featureName, playerSaveData);
			if (realPlayerSaveData == null)
			{
				return;
			}
			AddFeature(featureName, realPlayerSaveData);
		}
	}

	public void LockFeature(string featureName)
	{
		LockFeature(featureName, GetSaveData());
	}

	public void LockFeature(string featureName,
	                        PlayerSaveData playerSaveData)
	{
		// Removes the feature from the same save that FeatureAvailable and UnlockFeature would use
		// for it.
		PlayerSaveData realPlayerSaveData = SaveDataForFeature(featureName, playerSaveData);
		RemoveFeature(featureName, realPlayerSaveData);
	}

	public bool HeroAvailable(string id)
	{
		return HeroAvailable(id, GetSaveData());
	}

	/// <summary>
	/// Hero unlocks are stored as features named with a "HERO_" prefix, e.g. id "X" checks
	/// "HERO_X". The cheat flag is switched off for the check and then put back, so the result
	/// reflects real unlocks even while the features cheat is on.
	/// </summary>
	public bool HeroAvailable(string id, PlayerSaveData playerSaveData)
	{
		bool lastCheat = dataManager.featuresCheat;
		dataManager.featuresCheat = false;
		string uid = "HERO_" + id;
		bool result = FeatureAvailable(uid, playerSaveData);
		dataManager.featuresCheat = lastCheat;
		return result;
	}

	//===============================================
	//		Purchases
	//===============================================
	// we need to record purchases we make on any device
	// so we can see if we've purchased something already 
	// and valid in this save (this is generally for nonconsumable
	// and timed stuff
	private List<string> GetPurchases()
	{
		// Purchases are always kept in the offline save, so the same record is seen from either
		// data mode.
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		return playerSaveData.purchases;
	}

	private void SetPurchases(List<string> purchases)
	{
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		playerSaveData.purchases = purchases;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	public bool IsShopItemPurchased(string itemName)
	{
		// The sale suffix is stripped so a sale version of an item and its regular version count
		// as the same purchase. Replace removes every occurrence of the suffix, not just a
		// trailing one.
		string normalizedItemName = itemName.Replace(ShopManager.IAPSaleSuffix, string.Empty);
		List<string> purchases = GetPurchases();
		if (purchases.Contains(normalizedItemName))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Stores the stripped name, matching the lookup in IsShopItemPurchased, and skips items
	/// already recorded so the list has no duplicates.
	/// </summary>
	public void PurchaseShopItem(string itemName)
	{
		if (IsShopItemPurchased(itemName))
		{
			return;
		}
		string normalizedItemName = itemName.Replace(ShopManager.IAPSaleSuffix, string.Empty);
		List<string> purchases = GetPurchases();
		purchases.Add(normalizedItemName);
		SetPurchases(purchases);
	}

	public List<string> GetRecordedTransactionIds()
	{
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		// A missing or empty record gives a new empty list so RecordTransaction can always append
		// to it.
		if (playerSaveData.recordedTransactionIds == null ||
			playerSaveData.recordedTransactionIds.Count <= 0)
		{
			return new List<string>();
		}
		return new List<string>(BeardyString.StringListFromBeardyList(playerSaveData.recordedTransactionIds));
	}

	public List<string> GetRecordedProductIds()
	{
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		if (playerSaveData.recordedProductIds == null ||
		    playerSaveData.recordedProductIds.Count <= 0)
		{
			return new List<string>();
		}
		return new List<string>(BeardyString.StringListFromBeardyList(playerSaveData.recordedProductIds));
	}

	/// <summary>
	/// The two lists are parallel: the product at index i is the one bought in the transaction at
	/// index i.
	/// </summary>
	private void SetRecordedTransactions(List<string> newTransactions,
	                                     List<string> newProducts)
	{
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		playerSaveData.recordedTransactionIds = BeardyString.BeardyListFromStringList(newTransactions);
		playerSaveData.recordedProductIds = BeardyString.BeardyListFromStringList(newProducts);
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	/// <summary>
	/// Ignores calls with a null or empty id. Duplicates are detected by transaction id only, so
	/// the same product can be recorded many times under different transactions. Both lists are
	/// appended in the same step to keep them aligned.
	/// </summary>
	public void RecordTransaction(string transactionId,
	                              string productId)
	{
		if (string.IsNullOrEmpty(transactionId) || string.IsNullOrEmpty(productId))
		{
			return;
		}
		List<string> recordedTransactionIds = GetRecordedTransactionIds();
		if (recordedTransactionIds.Contains(transactionId))
		{
			return;
		}
		List<string> recordedProductIds = GetRecordedProductIds();
		recordedTransactionIds.Add(transactionId);
		recordedProductIds.Add(productId);
		SetRecordedTransactions(recordedTransactionIds, recordedProductIds);
	}

	//===============================================
	//		Tutorial Data
	//===============================================
	private List<string> GetTutorialFlagIds()
	{
		return GetTutorialFlagIds(GetSaveData());
	}

	/// <summary>
	/// Flag ids and flag values are parallel lists: the value at index i belongs to the id at index
	/// i.
	/// </summary>
	private static List<string> GetTutorialFlagIds(PlayerSaveData playerSaveData)
	{
		return playerSaveData.tutorialFlagIds;
	}

	private void SetTutorialFlagIds(List<string> tutorialFlagIds)
	{
		SetTutorialFlagIds(tutorialFlagIds, GetSaveData());
	}

	private static void SetTutorialFlagIds(List<string> tutorialFlagIds,
	                                       PlayerSaveData playerSaveData)
	{
		playerSaveData.tutorialFlagIds = tutorialFlagIds;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	private List<bool> GetTutorialFlagValues()
	{
		return GetTutorialFlagValues(GetSaveData());
	}

	private static List<bool> GetTutorialFlagValues(PlayerSaveData playerSaveData)
	{
		return playerSaveData.tutorialFlagValues;
	}

	private void SetTutorialFlagValues(List<bool> tutorialFlagValues)
	{
		SetTutorialFlagValues(tutorialFlagValues, GetSaveData());
	}

	private static void SetTutorialFlagValues(List<bool> tutorialFlagValues,
	                                          PlayerSaveData playerSaveData)
	{
		playerSaveData.tutorialFlagValues = tutorialFlagValues;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	private int TutorialFlagIndex(string flag)
	{
		return TutorialFlagIndex(flag, GetSaveData());
	}

	private static int TutorialFlagIndex(string flag, PlayerSaveData playerSaveData)
	{
		List<string> tutorialFlags = GetTutorialFlagIds(playerSaveData);
		return tutorialFlags.IndexOf(flag);
	}

	private void AddTutorialFlag(string flag, bool value)
	{
		AddTutorialFlag(flag, value, GetSaveData());
	}

	private static void AddTutorialFlag(string flag, bool value,
	                                    PlayerSaveData playerSaveData)
	{
		// Both lists are appended in the same call to keep ids and values aligned.
		List<string> tutorialFlags = GetTutorialFlagIds(playerSaveData);
		tutorialFlags.Add(flag);
		SetTutorialFlagIds(tutorialFlags, playerSaveData);

		List<bool> tutorialFlagValues = GetTutorialFlagValues(playerSaveData);
		tutorialFlagValues.Add(value);
		SetTutorialFlagValues(tutorialFlagValues, playerSaveData);
	}

	private void SetTutorialFlagWithIndex(int index, bool value)
	{
		SetTutorialFlagWithIndex(index, value, GetSaveData());
	}

	private static void SetTutorialFlagWithIndex(int index, bool value,
	                                            PlayerSaveData playerSaveData)
	{
		List<bool> tutorialFlagValues = GetTutorialFlagValues(playerSaveData);
		// The index must come from TutorialFlagIndex for an existing flag; an out-of-range index
		// throws.
		tutorialFlagValues[index] = value;
		SetTutorialFlagValues(tutorialFlagValues, playerSaveData);
	}

	public bool GetTutorialFlag(string id)
	{
		return GetTutorialFlag(id, GetSaveData());
	}

	/// <summary>
	/// In online mode the special allow-saves flag always reads true, whatever is stored. Any flag
	/// never set reads false.
	/// </summary>
	public bool GetTutorialFlag(string id, PlayerSaveData playerSaveData)
	{
		if ((GetDataMode(playerSaveData) == PlayerData.DataMode.Online) &&
		    (id == TutorialManager.specialFlag_AllowSaves))
		{
			return true;
		}
		int index = TutorialFlagIndex(id, playerSaveData);
		if (index <= -1)
		{
			return false;
		}

		List<bool> tutorialFlagValues = GetTutorialFlagValues(playerSaveData);
		return tutorialFlagValues[index];
	}

	public void SetTutorialFlag(string id, bool value)
	{
		SetTutorialFlag(id, value, GetSaveData());
	}

	/// <summary>
	/// Updates the flag's value if the id is known, otherwise appends a new id and value pair.
	/// </summary>
	public static void SetTutorialFlag(string id, bool value,
	                                   PlayerSaveData playerSaveData)
	{
		int index = TutorialFlagIndex(id, playerSaveData);
		if (index <= -1)
		{
			AddTutorialFlag(id, value, playerSaveData);
		}
		else
		{
			SetTutorialFlagWithIndex(index, value, playerSaveData);
		}
	}

	public void SetTutorialDisabled(bool newDisabled)
	{
		SetTutorialDisabled(newDisabled, GetSaveData());
	}

	public static void SetTutorialDisabled(bool newDisabled, PlayerSaveData playerSaveData)
	{
		playerSaveData.tutorialDisabled = (BeardyBool)newDisabled;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMisc,
		                               playerSaveData);
	}

	public bool GetTutorialDisabled()
	{
		return GetTutorialDisabled(GetSaveData());
	}

	public static bool GetTutorialDisabled(PlayerSaveData playerSaveData)
	{
		return (bool)playerSaveData.tutorialDisabled;
	}
	
	//===============================================
	//		Game State
	//===============================================
	public MissionsManager.Modes GetLastPlayedCampaignMode()
	{
		return GetLastPlayedCampaignMode(GetSaveData());
	}

	public static MissionsManager.Modes GetLastPlayedCampaignMode(PlayerSaveData playerSaveData)
	{
		// An Invalid stored mode, e.g. on a save that never recorded one, falls back to Campaign.
		MissionsManager.Modes mode = playerSaveData.lastMode;
		if (mode == MissionsManager.Modes.Invalid)
		{
			mode = MissionsManager.Modes.Campaign;
		}
		return mode;
	}

	private void SetLastPlayedCampaignMode(MissionsManager.Modes mode)
	{
		SetLastPlayedCampaignMode(mode, GetSaveData());
	}

	private static void SetLastPlayedCampaignMode(MissionsManager.Modes mode,
	                                  PlayerSaveData playerSaveData)
	{
		playerSaveData.lastMode = mode;
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public int GetLastPlayedCampaignIndex(MissionsManager.Modes mode)
	{
		return GetLastPlayedCampaignIndex(mode, GetSaveData());
	}

	/// <summary>
	/// The result is always at least 1: modes other than Campaign and Elite start at -1, and any
	/// value of zero or below becomes 1.
	/// </summary>
	public static int GetLastPlayedCampaignIndex(MissionsManager.Modes mode,
	                                             PlayerSaveData playerSaveData)
	{
		int number = -1;
		if (mode == MissionsManager.Modes.Campaign)
		{
			number = (int)playerSaveData.lastCampaignNumber;
		}
		else if (mode == MissionsManager.Modes.Elite)
		{
			number = (int)playerSaveData.lastEliteCampaignNumber;
		}
		if (number <= 0)
		{
			number = 1;
		}
		return number;
	}

	/// <summary>
	/// This overload takes mode before number, while the static overload it calls takes number
	/// first.
	/// </summary>
	private void SetLastPlayedCampaignIndex(MissionsManager.Modes mode, int number)
	{
		SetLastPlayedCampaignIndex(number, mode, GetSaveData());
	}

	public static void SetLastPlayedCampaignIndex(int number, MissionsManager.Modes mode,
	                                       PlayerSaveData playerSaveData)
	{
		if (mode == MissionsManager.Modes.Campaign)
		{
			playerSaveData.lastCampaignNumber = (BeardyInt)number;
		}
		else if (mode == MissionsManager.Modes.Elite)
		{
			playerSaveData.lastEliteCampaignNumber = (BeardyInt)number;
		}
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameMissions,
		                               playerSaveData);
	}

	public void SetLastCampaign(MissionsManager.Modes mode, int number)
	{
		SetLastCampaign(mode, number, GetSaveData());
	}

	/// <summary>
	/// Only Campaign and Elite are recorded; any other mode returns without touching the save. The
	/// mode is written before its campaign number.
	/// </summary>
	public static void SetLastCampaign(MissionsManager.Modes mode, int number,
	                            PlayerSaveData playerSaveData)
	{
		if (mode != MissionsManager.Modes.Campaign &&
		    mode != MissionsManager.Modes.Elite)
		{
			return;
		}
		SetLastPlayedCampaignMode(mode, playerSaveData);
		SetLastPlayedCampaignIndex(number, mode, playerSaveData);
	}

	public bool HasPlayedCrusadeSinceItRefreshed()
	{
		return HasPlayedCrusadeSinceItRefreshed(GetSaveData());
	}

	public static bool HasPlayedCrusadeSinceItRefreshed(PlayerSaveData playerSaveData)
	{
		// Starts at DateTime's default; if GetLastUsedGeneric leaves it unchanged, the comparison
		// below is false.
		DateTime lastUsedCrusade = new DateTime();
		GetLastUsedGeneric("crusade", ref lastUsedCrusade, playerSaveData);
		// The daily refresh point is midnight at the start of the current unbiased day. Example:
		// crusade last used at 09:00 today with now at 15:00 gives true; last used at 23:00
		// yesterday gives false.
		DateTime todayRefreshTimestamp = UnbiasedTime.Instance.Now().Date;
		return lastUsedCrusade >= todayRefreshTimestamp; // greater than today timestamp, so play only once per day
	}

	//===============================================
	//		Online Villain Data
	//===============================================
	public List<string> GetOnlineHeroes()
	{
		return GetOnlineHeroes(GetSaveData());
	}

	public static List<string> GetOnlineHeroes(PlayerSaveData playerSaveData)
	{
		// Null here means no online heroes were ever stored, as distinct from an empty list.
		if (playerSaveData.onlineHeroes == null)
		{
			return null;
		}

		return new List<string>(BeardyString.StringListFromBeardyList(playerSaveData.onlineHeroes));
	}

	public void SetOnlineHeroes(List<HeroData> newHeroes)
	{
		SetOnlineHeroes(newHeroes, GetSaveData());
	}

	/// <summary>
	/// Reduces each HeroData to its character id and stores only the ids, through the string
	/// overload below.
	/// </summary>
	public static void SetOnlineHeroes(List<HeroData> newHeroes,
	                                   PlayerSaveData playerSaveData)
	{
		List<string> heroes = new List<string>();
		foreach (HeroData hero in newHeroes)
		{
			heroes.Add((string)hero.characterData.id);
		}
		SetOnlineHeroes(heroes, playerSaveData);
	}

	public void SetOnlineHeroes(List<string> newHeroes)
	{
		SetOnlineHeroes(newHeroes, GetSaveData());
	}

	public static void SetOnlineHeroes(List<string> newHeroes,
	                                   PlayerSaveData playerSaveData)
	{
		// Flags the heroes segment rather than the missions or misc segment.
		playerSaveData.onlineHeroes = BeardyString.BeardyListFromStringList(newHeroes);
		SaveManager.DataSegmentIsDirty(SaveManager.SegmentNameHeroes,
		                               playerSaveData);
	}

	public List<string> GetGiftableHeroes()
	{
		// Giftable heroes are read only from the offline save; null means none were ever stored.
		PlayerSaveData playerSaveData = GetSaveData(PlayerData.DataMode.Offline);
		if (playerSaveData.giftableHeroes == null)
		{
			return null;
		}

		List<string> heroes = BeardyString.StringListFromBeardyList(playerSaveData.giftableHeroes);
		return heroes;
	}
}
