using System;

/// <summary>
/// One stage of an achievement group, a row of the achievements sheet: kill count of enemies of
/// the target category (type Kill), or missions completed in the target mode (type Missions),
/// and the reward for reaching it.
/// </summary>
public class AchievementData
{
	public string id;
	public string groupName;
	public int groupOrder;
	public string description;
	public string icon;
	public string type;
	public string target;
	public int count;
	public string rewardType;
	public float rewardAmount;
	public string rewardDescription;
	public bool isComplete;
	public bool isClaimed;

	public MissionsManager.Modes ConvertTargetToMode()
	{
		return (MissionsManager.Modes)Enum.Parse(typeof(MissionsManager.Modes), target, true);
	}
}
