/*
 * Builds AchievementData rows from the sheet once, on the first SetCompletionForAll, then marks
 * each row complete when the player's current count reaches its count, and claimed when its id is
 * in the player's claimed list. GetCurrentCompletion reads kills per enemy category or missions
 * completed per mode from playerData. SetAchievementAsClaimed records the claim and saves.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Loads the achievements sheet (the TSVParser on this object, tsvName "Achievements") on first
/// use and works out which stages are complete and claimed. Columns: AchievementID, Group,
/// GroupOrder, Description, Icon, Type, Target, Count, RewardType, RewardAmount,
/// RewardDescription.
/// </summary>
public class AchievementsManager : MonoBehaviour
{
	public PlayerData playerData;
	public List<AchievementData> achievements = new List<AchievementData>();

	/// <summary>
	/// Set at the start of ParseData, so parsing is tried at most once, even when no TSVParser is
	/// found and the list stays empty.
	/// </summary>
	bool parsed = false;

	void ParseData()
	{
		parsed = true;
		TSVParser parser = GetComponent<TSVParser>();
		if (parser == null)
		{
			return;
		}
		foreach (Dictionary<string, string> data in parser.Parse())
		{
			AchievementData achievement = new AchievementData();
			achievement.id = TSVParser.SafelyGetDataString(data, "AchievementID");
			if (achievement.id.Length <= 0)
			{
				continue;
			}
			achievement.groupName = TSVParser.SafelyGetDataString(data, "Group");
			// GroupOrder and Count default to "0" and "1"; int.Parse throws on any other
			// non-integer text, which stops the loop and keeps only the rows already added.
			achievement.groupOrder = int.Parse(TSVParser.SafelyGetDataString(data, "GroupOrder", "0"));
			achievement.description = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Description"));
			achievement.icon = TSVParser.SafelyGetDataString(data, "Icon");
			achievement.type = TSVParser.SafelyGetDataString(data, "Type");
			achievement.target = TSVParser.SafelyGetDataString(data, "Target");
			achievement.count = int.Parse(TSVParser.SafelyGetDataString(data, "Count", "1"));
			achievement.rewardType = TSVParser.SafelyGetDataString(data, "RewardType");
			// Invariant culture makes "2.5" parse the same in every locale.
			achievement.rewardAmount = float.Parse(TSVParser.SafelyGetDataString(data, "RewardAmount", "0"), CultureInfo.InvariantCulture);
			achievement.rewardDescription = Localisation.LocString(TSVParser.SafelyGetDataString(data, "RewardDescription"));
			achievements.Add(achievement);
		}
	}

	public void SetCompletionForAll()
	{
		if (!parsed)
		{
			ParseData();
		}
		List<string> claimed = playerData.GetAllClaimedAchievements();
		foreach (AchievementData achievement in achievements)
		{
			// For example, a Kill stage with count 50 becomes complete once 50 or more kills of
			// its target are recorded.
			achievement.isComplete = GetCurrentCompletion(achievement) >= achievement.count;
			// A null claimed list leaves every stage unclaimed.
			achievement.isClaimed = claimed != null && claimed.Contains(achievement.id);
		}
	}

	/// <summary>
	/// Kills of the target category, or missions completed in the target mode.
	/// </summary>
	public int GetCurrentCompletion(AchievementData achievement)
	{
		PlayerSaveData saveData = playerData.GetSaveData();
		if (achievement.type == "Kill")
		{
			int index = PlayerData.GetEnemyTypes(saveData).IndexOf(achievement.target);
			// Enemy types and enemy kills are parallel lists matched by index, and an unknown
			// target counts as 0.
			return index > -1 ? PlayerData.GetEnemyKills(saveData)[index] : 0;
		}
		if (achievement.type == "Missions")
		{
			// ConvertTargetToMode ignores case and throws if target names no Modes value.
			int index = playerData.MissionTypeIndex(achievement.ConvertTargetToMode());
			List<int> completed = playerData.GetMissionsCompleted();
			return index > -1 && index < completed.Count ? completed[index] : 0;
		}
		return 0;
	}

	public void SetAchievementAsClaimed(AchievementData achievement)
	{
		achievement.isClaimed = true;
		playerData.AddClaimedAchievement(achievement.id);
		DataManager.Instance.Save();
	}
}
