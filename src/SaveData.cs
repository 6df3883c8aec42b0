/*
 * Converts player save state in both directions between a single PlayerSaveData record and a set
 * of per-section objects (heroes, stars, items, missions, kills, snapshots, relics, multipliers
 * and misc). The MergeData overloads copy one section into the whole record, converting lists with
 * the BeardyX.BeardyListFrom… helpers and the Grow… manager calls. The SplitData overloads run the
 * reverse conversions and stamp each section with the current time in seconds. Every Merge and
 * Split body catches SystemException, logs it and reports failure: Merge by returning false, Split
 * by nulling the destination. The DataValueFromStatisticsData overloads read typed values by key
 * from a JSON statistics object, which PlayerStatisticsFromUserData locates inside the user data.
 */
using System;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Holds only static helpers and no instance state, so constructing it serves no purpose for these
/// conversions.
/// </summary>
public class SaveData 
{
	public SaveData()
	{
	}

	/// <summary>
	/// Fills the hero fields of the destination from a hero section. Plain fields are assigned as
	/// they are, while list fields pass through the conversion helpers. Returns true unless one of
	/// those steps throws a SystemException.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Heroes source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			// heroNames goes across without conversion, while every other hero field below passes
			// through a helper; a change to its type has to keep both sides of this pair matching.
			destination.heroNames = source.heroNames;
			destination.heroData = HeroesManager.GrowHeroBeards(source.heroData);
			destination.selectedHeroes = BeardyString.BeardyListFromStringList(source.selectedHeroes);
			destination.onlineHeroes = BeardyString.BeardyListFromStringList(source.onlineHeroes);
			destination.giftableHeroes = BeardyString.BeardyListFromStringList(source.giftableHeroes);
		}
		catch (System.SystemException ex)
		{
			// Fields assigned before the exception keep their new values, so a false result can
			// leave destination holding a mix of merged and previous data.
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Copies the star indices unchanged and converts only the star values list.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Stars source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.starsDataIndices = source.starsDataIndices;
			destination.starsData = BeardyInt.BeardyListFromIntList(source.starsData);
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Both item stub lists go through the same ItemsManager helper, and SplitData reverses it with
	/// ShaveItemStubBeardList.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Items source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.unusedItemStubs = ItemsManager.GrowItemStubBeardList(source.unusedItemStubs);
			destination.usedItemStubs = ItemsManager.GrowItemStubBeardList(source.usedItemStubs);
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Most mission fields are scalars or collections copied directly. Only the lists named here
	/// pass through the BeardyInt, BeardyBool and BeardyString helpers.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Missions source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			// The assignment order matches SplitData's field for field, which makes it easier to
			// confirm that a field added to one side is also added to the other.
			destination.missionIds = source.missionIds;
			destination.missionLevels = BeardyInt.BeardyListFromIntList(source.missionLevels);
			destination.missionUnlocked = BeardyBool.BeardyListFromBoolList(source.missionUnlocked);
			destination.missionPlayed = BeardyString.BeardyListFromStringList(source.missionPlayed);
			destination.missionOpened = BeardyString.BeardyListFromStringList(source.missionOpened);
			destination.missionTypes = source.missionTypes;
			destination.missionsCompleted = BeardyInt.BeardyListFromIntList(source.missionsCompleted);
			destination.viewedMaps = source.viewedMaps;
			destination.lastMode = source.lastMode;
			destination.lastCampaignNumber = source.lastCampaignNumber;
			destination.highestCampaign = source.highestCampaign;
			destination.highestCampaignMission = source.highestCampaignMission;
			destination.highestCrusade = source.highestCrusade;
			destination.lastEliteCampaignNumber = source.lastEliteCampaignNumber;
			destination.highestEliteCampaign = source.highestEliteCampaign;
			destination.highestEliteCampaignMission = source.highestEliteCampaignMission;
			destination.numCrusadeMissions = source.numCrusadeMissions;
			destination.numPvpWins = source.numPvpWins;
			destination.bossesDefeated = BeardyString.BeardyListFromStringList(source.bossesDefeated);
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Kill counts per enemy type are converted, while the type list and the scalar totals are
	/// copied as they are.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Kills source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.enemyTypes = source.enemyTypes;
			destination.enemiesKilled = BeardyInt.BeardyListFromIntList(source.enemiesKilled);
			destination.bossesKilled = source.bossesKilled;
			destination.totalTaps = source.totalTaps;
			destination.totalFriends = source.totalFriends;
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Snapshots are assigned with no conversion. The result field cleared in SplitData is
	/// therefore absent from any snapshot merged back from a saved section.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Snapshots source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.snapshots = source.snapshots;
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Only allocatedRelics and activatedRelicItems are converted; the inactive and available relic
	/// fields are assigned directly.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Relics source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.inactiveRelics = source.inactiveRelics;
			destination.availableRelics = source.availableRelics;
			destination.allocatedRelics = BeardyInt.BeardyListFromIntList(source.allocatedRelics);
			destination.activatedRelicItems = BeardyString.BeardyListFromStringList(source.activatedRelicItems);
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// The gold and XP multipliers and the mission type list are copied directly. The enemy type
	/// list and both damage multiplier lists go through conversion helpers.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Multipliers source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.goldMultiplier = source.goldMultiplier;
			destination.xpMultiplier = source.xpMultiplier;
			destination.enemyTypesForDamageMulti = BeardyString.BeardyListFromStringList(source.enemyTypesForDamageMulti);
			destination.enemyDamageMulti = BeardyFloat.BeardyListFromFloatList(source.enemyDamageMulti);
			destination.missionTypesForDamageMulti = source.missionTypesForDamageMulti;
			destination.missionDamageMulti = BeardyFloat.BeardyListFromFloatList(source.missionDamageMulti);
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Several fields in this group are converted while others are assigned as they are. When
	/// adding a field, mirror its treatment in the matching SplitData overload.
	/// </summary>
	public static bool MergeData (PlayerSaveData_Misc source, ref PlayerSaveData destination)
	{
		var success = true;

		try
		{
			destination.features = BeardyString.BeardyListFromStringList(source.features);
			destination.claimedAchievements = BeardyString.BeardyListFromStringList(source.claimedAchievements);
			destination.purchases = source.purchases;
			destination.tutorialFlagIds = source.tutorialFlagIds;
			destination.tutorialFlagValues = source.tutorialFlagValues;
			destination.lastBattles = source.lastBattles;
			destination.removedFriends = source.removedFriends;
			destination.giftedFriends = BeardyString.BeardyListFromStringList(source.giftedFriends);
			destination.playerName = source.playerName;
			destination.pendingTransactions = source.pendingTransactions;
		    destination.recordedTransactionIds = BeardyString.BeardyListFromStringList(source.recordedTransactionIds);
		    destination.recordedProductIds = BeardyString.BeardyListFromStringList(source.recordedProductIds);
		    destination.tutorialDisabled = source.tutorialDisabled;
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			success = false;
		}

		return success;
	}

	/// <summary>
	/// Replaces the caller's destination with a fresh section before anything can fail. The
	/// previous object is therefore always discarded, and on a SystemException the caller receives
	/// null, which it has to check before saving.
	/// </summary>
	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Heroes destination)
	{
		destination = new PlayerSaveData_Heroes();

		try
		{
			destination.heroNames = source.heroNames;
			// Each conversion here is the inverse of the one MergeData applies to the same field:
			// Shave for Grow, StringListFromBeardyList for BeardyListFromStringList.
			destination.heroData = HeroesManager.ShaveHeroBeards(source.heroData);
			destination.selectedHeroes = BeardyString.StringListFromBeardyList(source.selectedHeroes);
			destination.onlineHeroes = BeardyString.StringListFromBeardyList(source.onlineHeroes);
			destination.giftableHeroes = BeardyString.StringListFromBeardyList(source.giftableHeroes);
			// The timestamp is written last, so a section that comes back non-null has passed
			// every conversion above.
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			// Setting null, rather than keeping the partly filled object, stops a half-built
			// section from reaching storage.
			destination = null;
		}
	}

	/// <summary>
	/// Same pattern as the hero split: indices copied as they are, values converted back to plain
	/// ints, then timestamped.
	/// </summary>
	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Stars destination)
	{
		destination = new PlayerSaveData_Stars();

		try
		{
			destination.starsDataIndices = source.starsDataIndices;
			destination.starsData = BeardyInt.IntListFromBeardyList(source.starsData);
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Items destination)
	{
		destination = new PlayerSaveData_Items();

		try
		{
			destination.unusedItemStubs = ItemsManager.ShaveItemStubBeardList(source.unusedItemStubs);
			destination.usedItemStubs = ItemsManager.ShaveItemStubBeardList(source.usedItemStubs);
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	/// <summary>
	/// Mirrors the mission MergeData field for field, running the opposite conversion on each
	/// converted list.
	/// </summary>
	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Missions destination)
	{
		destination = new PlayerSaveData_Missions();

		try
		{
			destination.missionIds = source.missionIds;
			destination.missionLevels = BeardyInt.IntListFromBeardyList(source.missionLevels);
			destination.missionUnlocked = BeardyBool.BoolListFromBeardyList(source.missionUnlocked);
			destination.missionPlayed = BeardyString.StringListFromBeardyList(source.missionPlayed);
			destination.missionOpened = BeardyString.StringListFromBeardyList(source.missionOpened);
			destination.missionTypes = source.missionTypes;
			destination.missionsCompleted = BeardyInt.IntListFromBeardyList(source.missionsCompleted);
			destination.viewedMaps = source.viewedMaps;
			destination.lastMode = source.lastMode;
			destination.lastCampaignNumber = source.lastCampaignNumber;
			destination.highestCampaign = source.highestCampaign;
			destination.highestCampaignMission = source.highestCampaignMission;
			destination.highestCrusade = source.highestCrusade;
			destination.lastEliteCampaignNumber = source.lastEliteCampaignNumber;
			destination.highestEliteCampaign = source.highestEliteCampaign;
			destination.highestEliteCampaignMission = source.highestEliteCampaignMission;
			destination.numCrusadeMissions = source.numCrusadeMissions;
			destination.numPvpWins = source.numPvpWins;
			destination.bossesDefeated = BeardyString.StringListFromBeardyList(source.bossesDefeated);
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Kills destination)
	{
		destination = new PlayerSaveData_Kills();

		try
		{
			destination.enemyTypes = source.enemyTypes;
			destination.enemiesKilled = BeardyInt.IntListFromBeardyList(source.enemiesKilled);
			destination.bossesKilled = source.bossesKilled;
			destination.totalTaps = source.totalTaps;
			destination.totalFriends = source.totalFriends;
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	/// <summary>
	/// Clears the result of each snapshot before storing the list. If source.snapshots is null, the
	/// foreach throws a NullReferenceException and the destination ends up null.
	/// </summary>
	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Snapshots destination)
	{
		destination = new PlayerSaveData_Snapshots();

		try
		{
			foreach (Snapshot shot in source.snapshots)
			{
				// Snapshot must be a reference type for this assignment in a foreach to compile.
				// The clearing therefore also removes results from the snapshots still held by
				// source, not only from the saved copy.
				shot.result = null;
			}
			// The list is assigned, not rebuilt, so the section refers to the same list object
			// that source holds.
			destination.snapshots = source.snapshots;
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Relics destination)
	{
		destination = new PlayerSaveData_Relics();

		try
		{
			destination.inactiveRelics = source.inactiveRelics;
			destination.availableRelics = source.availableRelics;
			destination.allocatedRelics = BeardyInt.IntListFromBeardyList(source.allocatedRelics);
			destination.activatedRelicItems = BeardyString.StringListFromBeardyList(source.activatedRelicItems);
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Multipliers destination)
	{
		destination = new PlayerSaveData_Multipliers();

		try
		{
			destination.goldMultiplier = source.goldMultiplier;
			destination.xpMultiplier = source.xpMultiplier;
			destination.enemyTypesForDamageMulti = BeardyString.StringListFromBeardyList(source.enemyTypesForDamageMulti);
			destination.enemyDamageMulti = BeardyFloat.FloatListFromBeardyList(source.enemyDamageMulti);
			destination.missionTypesForDamageMulti = source.missionTypesForDamageMulti;
			destination.missionDamageMulti = BeardyFloat.FloatListFromBeardyList(source.missionDamageMulti);
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	public static void SplitData (PlayerSaveData source, ref PlayerSaveData_Misc destination)
	{
		destination = new PlayerSaveData_Misc();

		try
		{
			destination.features = BeardyString.StringListFromBeardyList(source.features);
			destination.claimedAchievements = BeardyString.StringListFromBeardyList(source.claimedAchievements);
			destination.purchases = source.purchases;
			destination.tutorialFlagIds = source.tutorialFlagIds;
			destination.tutorialFlagValues = source.tutorialFlagValues;
			destination.lastBattles = source.lastBattles;
			destination.removedFriends = source.removedFriends;
			destination.giftedFriends = BeardyString.StringListFromBeardyList(source.giftedFriends);
			destination.playerName = source.playerName;
			destination.pendingTransactions = source.pendingTransactions;
			destination.recordedTransactionIds = BeardyString.StringListFromBeardyList(source.recordedTransactionIds);
			destination.recordedProductIds = BeardyString.StringListFromBeardyList(source.recordedProductIds);
		    // tutorialDisabled is copied directly on both sides; only the list fields near it are
		    // converted.
		    destination.tutorialDisabled = source.tutorialDisabled;
			destination.saveTimeStamp = TimeManager.GetTimeStampSeconds();
		}
		catch (System.SystemException ex)
		{
			OurLog.LogException(ex);
			destination = null;
		}
	}

	/// <summary>
	/// Returns the statistics object when userData has it at the stats key. Otherwise it descends
	/// through the response key and then the root element and tries again. Recursion stops once
	/// neither key is present, which yields null.
	/// </summary>
	public static JSONObject PlayerStatisticsFromUserData (JSONObject userData)
	{
		var statisticsData = JsonIdleHelper.ObjectAtPath(userData, SaveManager.DataStatsKey);
		if (statisticsData == null)
		{
			var response = JsonIdleHelper.ObjectAtPath(userData, SaveManager.DataResponseKey);
			if (response != null)
			{
				response = JsonIdleHelper.ObjectAtPath(response, SaveManager.DataRootElement);
				// The recursive call handles nested response wrappers at any depth, as long as
				// each level exposes the same response and root keys.
				return PlayerStatisticsFromUserData(response);
			}
			else
			{
				return null;
			}
		}
		else
		{
			return statisticsData;
		}
	}

	/// <summary>
	/// When the key is absent, the method returns false and leaves dataValue untouched, so callers
	/// can preload a default. When the key is present, the helper is called with 0 as its second
	/// argument and the result is written.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref double dataValue)
	{
		var valueData = JsonIdleHelper.ObjectAtPath(userData, dataKey);
		if (valueData == null)
		{
			return false;
		}
		var value = JsonIdleHelper.DoubleFromObject(valueData, 0);
		dataValue = value;
		return true;
	}

	/// <summary>
	/// Same contract as the double overload, reading through FloatFromObject.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref float dataValue)
	{
		var valueData = JsonIdleHelper.ObjectAtPath(userData, dataKey);
		if (valueData == null)
		{
			return false;
		}
		var value = JsonIdleHelper.FloatFromObject(valueData, 0);
		dataValue = value;
		return true;
	}

	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref int dataValue)
	{
		var valueData = JsonIdleHelper.ObjectAtPath(userData, dataKey);
		if (valueData == null)
		{
			return false;
		}
		var value = JsonIdleHelper.IntFromObject(valueData, 0);
		dataValue = value;
		return true;
	}

	/// <summary>
	/// Reads through the same IntFromObject helper as the int overload before widening into a long.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref long dataValue)
	{
		var valueData = JsonIdleHelper.ObjectAtPath(userData, dataKey);
		if (valueData == null)
		{
			return false;
		}
		long value = JsonIdleHelper.IntFromObject(valueData, 0);
		dataValue = value;
		return true;
	}

	/// <summary>
	/// An IdleNumber is stored as two keys built from dataKey. For dataKey "gold", it reads
	/// "goldRange" and then "goldNumber".
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref IdleNumber dataValue)
	{
		// Parts are read into a local copy, so if the Range key is found but the Number key is
		// missing, dataValue is left unchanged rather than half-updated.
		IdleNumber value = 0f;
		// Passing value.range by ref requires it to be a field of a local variable, which is why
		// the parts are not read straight into dataValue.
		if (!SaveData.DataValueFromStatisticsData(userData, dataKey + "Range", ref value.range))
		{
			return false;
		}
		if (!SaveData.DataValueFromStatisticsData(userData, dataKey + "Number", ref value.number))
		{
			return false;
		}
		dataValue = value;
		return true;
	}

	/// <summary>
	/// Booleans are stored as integers and only exactly 1 maps to true. A stored 0, 2 or -1 all
	/// give false, and a missing key leaves dataValue unchanged.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref bool dataValue)
	{
		var valueData = JsonIdleHelper.ObjectAtPath(userData, dataKey);
		if (valueData == null)
		{
			return false;
		}
		var value = JsonIdleHelper.IntFromObject(valueData, 0);
		dataValue = false;
		if (value == 1)
		{
			dataValue = true;
		}
		return true;
	}

	/// <summary>
	/// Unlike the primitive overloads, this one assigns dataValue even when the key is missing. A
	/// missing key therefore resets the wrapper to 0 while still returning false.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref BeardyInt dataValue)
	{
		int value = 0;
		var successfulReturn = SaveData.DataValueFromStatisticsData(userData, dataKey, ref value);
		dataValue = value;
		return successfulReturn;
	}

	/// <summary>
	/// Same always-assign behaviour: a missing key sets dataValue to 0f and returns false.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref BeardyFloat dataValue)
	{
		float value = 0;
		var successfulReturn = SaveData.DataValueFromStatisticsData(userData, dataKey, ref value);
		dataValue = value;
		return successfulReturn;
	}

	/// <summary>
	/// A missing key sets dataValue to 0 and returns false, because the local default is written
	/// unconditionally.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref BeardyDouble dataValue)
	{
		double value = 0;
		var successfulReturn = SaveData.DataValueFromStatisticsData(userData, dataKey, ref value);
		dataValue = value;
		return successfulReturn;
	}

	/// <summary>
	/// Delegates to the two-key IdleNumber overload. If either the Range or the Number key is
	/// missing, dataValue becomes the zero IdleNumber.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref BeardyIdleNumber dataValue)
	{
		IdleNumber value = 0;
		var successfulReturn = SaveData.DataValueFromStatisticsData(userData, dataKey, ref value);
		dataValue = value;
		return successfulReturn;
	}

	/// <summary>
	/// A missing key sets dataValue to false and returns false, so the result cannot tell a stored
	/// false apart from an absent one.
	/// </summary>
	public static bool DataValueFromStatisticsData (JSONObject userData, string dataKey, ref BeardyBool dataValue)
	{
		bool value = false;
		var successfulReturn = SaveData.DataValueFromStatisticsData(userData, dataKey, ref value);
		dataValue = value;
		return successfulReturn;
	}
}

/// <summary>
/// Carries one remote segment's name, its JSON payloads and a dirty flag, with no behaviour of its
/// own.
/// </summary>
public class RemoteSaveDataSegment
{
	public RemoteSaveDataSegment()
	{
	}

	public bool isDirty;
	/// <summary>
	/// Each string field starts as empty rather than null, so a new instance can be read or
	/// concatenated without null checks.
	/// </summary>
	public string segment = string.Empty;
	public string dataJSON = string.Empty;
	public string otherDataJSON = string.Empty;
	public string segmentJSON = string.Empty;
}
