using UnityEngine;
using TMPro;
using System;

/// <summary>
/// The bar over the battle: mission name, wave counter, gold and inventory counts, and the mission
/// clock. A PvE clock counts the mission time up; a PvP clock counts the bout's length down and
/// calls the timeout at zero. In PvP the two sides' damage is shown.
/// </summary>
public class BattleTopBar : MonoBehaviour
{
	public enum TopBarStyle
	{
		PVE,
		PVP
	}

	public TextMeshProUGUI missionText;
	public GameObject bossIcon;
	public TextMeshProUGUI engagementText;
	public TextMeshProUGUI timerText;
	public TextMeshProUGUI goldText;
	public TextMeshProUGUI itemText;
	public TextMeshProUGUI leftDamageText;
	public TextMeshProUGUI rightDamageText;
	public GameObject pveGroup;
	public GameObject pvpGroup;

	public float missionTimer;

	bool running;
	Action onTimeout;

	public void DoUpdate(float deltaTime)
	{
		if (!running) {
			return;
		}

		if (onTimeout == null) {
			missionTimer += deltaTime;
		} else {
			missionTimer -= deltaTime;
			if (missionTimer <= 0) {
				missionTimer = 0;
				running = false;
				ShowTime();
				onTimeout();
				return;
			}
		}
		ShowTime();
	}

	/// <summary>
	/// A PvP timer starts from the snapshot's bout length; a PvE one carries on from the time a
	/// restored snapshot had reached.
	/// </summary>
	public void StartTimer(Snapshot snapshot, Action newOnTimeout)
	{
		onTimeout = newOnTimeout;
		if (onTimeout != null || snapshot.valid) {
			missionTimer = snapshot.missionTimeSeconds;
		}
		running = true;
		ShowTime();
	}

	public void StopTimer()
	{
		running = false;
	}

	public void ResumeTimer()
	{
		running = true;
	}

	public void ResetTimer()
	{
		running = false;
		missionTimer = 0;
		ShowTime();
	}

	public void UpdateTime(float time)
	{
		missionTimer = time;
		ShowTime();
	}

	void ShowTime()
	{
		if (timerText == null) {
			return;
		}
		TimeSpan time = TimeSpan.FromSeconds(Math.Max(0f, missionTimer));
		timerText.text = ((int)time.TotalMinutes).ToString("00") + ":" + time.Seconds.ToString("00");
	}

	public void SetMission(BeardyString missionName, bool boss)
	{
		missionText.text = missionName;
		if (bossIcon != null) {
			bossIcon.SetActive(boss);
		}
	}

	public void ShowStyle(TopBarStyle style)
	{
		if (pveGroup != null) {
			pveGroup.SetActive(style == TopBarStyle.PVE);
		}
		if (pvpGroup != null) {
			pvpGroup.SetActive(style == TopBarStyle.PVP);
		}
	}

	public void SetLeftDamage(BeardyIdleNumber damage, Color color)
	{
		leftDamageText.text = ((IdleNumber)damage).ToRoundedString();
		leftDamageText.color = color;
	}

	public void SetRightDamage(BeardyIdleNumber damage, Color color)
	{
		rightDamageText.text = ((IdleNumber)damage).ToRoundedString();
		rightDamageText.color = color;
	}

	public void SetEngagementCounter(string counter)
	{
		engagementText.text = counter;
	}

	public void SetGoldCounter(IdleNumber gold)
	{
		goldText.text = gold.ToRoundedString();
	}

	public void SetItemCounter(int items, int total, bool animate)
	{
		itemText.text = items + "/" + total;
	}

	public void Clear()
	{
		ResetTimer();
		onTimeout = null;
		engagementText.text = string.Empty;
		missionText.text = string.Empty;
	}
}
