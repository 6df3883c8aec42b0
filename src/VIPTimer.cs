using UnityEngine;
using TMPro;
using System;

/// <summary>
/// The time left on the VIP subscription, or a text in its place.
/// </summary>
public class VIPTimer : MonoBehaviour
{
	public TextMeshProUGUI timerText;

	public void SetTimerText(string text)
	{
		timerText.text = text;
	}

	public void SetTimerText(TimeSpan timeLeft)
	{
		if (timeLeft.TotalHours >= 1) {
			timerText.text = (int)timeLeft.TotalHours + " " + Localisation.LocString((int)timeLeft.TotalHours == 1 ? "HOUR" : "HOURS");
		} else {
			timerText.text = timeLeft.Minutes.ToString("00") + ":" + timeLeft.Seconds.ToString("00");
		}
	}
}
