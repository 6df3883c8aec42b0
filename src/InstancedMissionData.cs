using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A row of the missions sheet: a mission played on its own (trials, timed missions, and the
/// missions that replace the first campaign's), with its encounters from the mission enemies
/// sheet. MissionsManager.InstanceMission turns it into a MissionData at a level.
/// </summary>
public class InstancedMissionData : MonoBehaviour
{
	public string id;
	public int missionNumber;
	public BeardyString missionName;
	public string description;
	public string theme;
	public int startLevel = 1;
	public string vulnerability;
	public List<string> openTimes = new List<string>();
	public List<string> rewards = new List<string>();
	// One list of enemy cells per encounter, in sheet order.
	public List<List<string>> encounterEnemies = new List<List<string>>();

	public void AddEncounter(List<string> enemies)
	{
		encounterEnemies.Add(enemies);
	}
}
