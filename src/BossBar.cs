using UnityEngine;

/// <summary>
/// The boss's health bar across the top of the battle.
/// </summary>
public class BossBar : MonoBehaviour
{
	public UIBar bar;

	public void SetBossHealthBar(BeardyIdleNumber hitpoints, BeardyIdleNumber maxHitpoints)
	{
		bar.SetSize(hitpoints, maxHitpoints, false);
	}
}
