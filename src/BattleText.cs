using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;

/// <summary>
/// The big words over the battle ("Start", "Wave n", "Final", "Versus", "Victory", "Defeat",
/// "Draw"): one object per TextType, in the enum's order, shown for showSeconds.
/// </summary>
public class BattleText : MonoBehaviour
{
	public enum TextType
	{
		Start,
		Wave,
		Final,
		Versus,
		Victory,
		Defeat,
		Draw
	}

	public List<GameObject> texts = new List<GameObject>();
	public TextMeshProUGUI waveNumber;
	public float showSeconds = 2f;

	/// <summary>
	/// Hides every text, then hands on to the battle.
	/// </summary>
	public void Init(Action onReady)
	{
		HideAll();
		if (onReady != null) {
			onReady();
		}
	}

	public void ShowText(TextType type)
	{
		HideAll();
		int index = (int)type;
		if (index < texts.Count && texts[index] != null) {
			texts[index].SetActive(true);
		}
		CancelInvoke("HideAll");
		Invoke("HideAll", showSeconds);
	}

	public void SetWaveText(BeardyInt wave)
	{
		waveNumber.text = ((int)wave).ToString();
	}

	void HideAll()
	{
		foreach (GameObject text in texts) {
			if (text != null) {
				text.SetActive(false);
			}
		}
	}
}
