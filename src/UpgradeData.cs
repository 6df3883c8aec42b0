/*
 * Holds the data for one upgrade read from a table row, plus cached activation state and a battle
 * countdown. Upgrade objects are created, filled in and queried by UpgradesManager.
 */
using UnityEngine;

public class UpgradeData : MonoBehaviour {
	public BeardyString id = "";
	public int order;
	public BeardyInt requirement = 0;
	public UpgradesManager.UpgradeRequirementType requirementType;
	public UpgradeData prerequisite;
	public BeardyString prerequisiteId = "";
	public BeardyString rewardType = "";
	public BeardyString rewardUnlock = "";
	public BeardyInt rewardValue = 0;
	public BeardyInt rewardDuration = 0;
	public string upgradeText = "";
	public string costText = "";
	/// <summary>
	/// Counts down during a battle; -1 means no countdown is set.
	/// </summary>
	public BeardyFloat secondsUntilExpiration = -1f;
	public bool staticItem;
	public bool sharedModes;
	public bool seasonAvailability;
	public BeardyBool active = false;
	public bool checkedActive;
	public BeardyBool upgradeEnabled = false;
}
