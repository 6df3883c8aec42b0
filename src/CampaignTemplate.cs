/*
 * Holds one campaign's number, enemy category, theme name, boss id, mission count and enemy total.
 */
using UnityEngine;
using CodeControl;

public class CampaignTemplate : MonoBehaviour
{
	public BeardyInt number;
	public BeardyString enemyCategory;
	public BeardyString themeName;
	public BeardyString bossId;
	public BeardyInt numberOfMissions;
	public BeardyInt totalEnemies;
}
