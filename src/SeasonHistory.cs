/*
 * Builds the history text from the online client's seasons, walking the list from its end and
 * skipping any season whose end lies after the current unbiased time, then shows the panel with
 * its close button bound to Hide.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The leaderboard's history panel: lists the seasons that have ended, newest first.
/// </summary>
public class SeasonHistory : MonoBehaviour
{
	public OnlineClient onlineClient;
	public TextMeshProUGUI listText;
	public Button closeButton;

	public void Show()
	{
		string text = string.Empty;
		var seasons = onlineClient.AllSeasons();
		for (int i = seasons.Count - 1; i >= 0; --i)
		{
			SeasonData season = seasons[i];
			if (season.end > UnbiasedTime.Instance.Now())
				continue;

			text += Localisation.LocString("SEASON") + " " + season.number + ": " + season.name + " (" + season.start.ToShortDateString() + " - " + season.end.ToShortDateString() + ")\n";
		}
		listText.text = text;

		gameObject.SetActive(true);
		// Removing first keeps repeated Show calls from stacking Hide handlers.
		ButtonEvents.RemoveClickEvent(closeButton);
		ButtonEvents.AddClickEvent(closeButton, Hide);
	}

	public void Hide()
	{
		ButtonEvents.RemoveClickEvent(closeButton);
		gameObject.SetActive(false);
	}
}
