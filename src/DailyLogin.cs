using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using TMPro;

/// <summary>
/// The daily login calendar: one cell per day of this month's rewards, claimed days greyed out,
/// today's reward claimed by tapping it. Closing the screen calls back the one who showed it.
/// The day prefab needs a Button, an Image for the reward icon and a TextMeshProUGUI for the day.
/// </summary>
public class DailyLogin : MonoBehaviour
{
	public DailyLoginManager dailyLoginManager;
	public DataManager dataManager;
	public FrontendNavigation navigation;
	public GameObject dayPrefab;
	public RectTransform daysContainer;
	public Button closeButton;
	public Color claimedColor = Color.grey;

	List<GameObject> days = new List<GameObject>();
	Action onClosed;

	// Shown as a screen (the top bar's button), closing goes back.
	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		if (screen != null)
			screen.AddShowingCallback(() => Show(navigation.GoBack), false);
	}

	public void Show(Action newOnClosed)
	{
		onClosed = newOnClosed;
		gameObject.SetActive(true);
		ButtonEvents.AddClickEvent(closeButton, Close);
		Populate();
	}

	void Populate()
	{
		ClearDays();
		dailyLoginManager.SetAvailability();
		foreach (DailyLoginData data in dailyLoginManager.loginData)
		{
			if (!dailyLoginManager.DateIsInThisMonth(data))
			{
				continue;
			}
			GameObject day = Pooler.Instantiate(dayPrefab);
			day.transform.SetParent(daysContainer, false);
			days.Add(day);

			day.GetComponentInChildren<TextMeshProUGUI>().text = data.day.ToString();
			Image icon = day.GetComponentInChildren<Image>();
			dailyLoginManager.SetIcon(data, icon);
			icon.color = data.state == DailyLoginManager.ButtonState.Claimed ? claimedColor : Color.white;

			Button button = day.GetComponent<Button>();
			button.interactable = data.state == DailyLoginManager.ButtonState.Available;
			DailyLoginData theData = data;
			ButtonEvents.AddClickEvent(button, () => Claim(theData));
		}
	}

	void Claim(DailyLoginData data)
	{
		if (data.state != DailyLoginManager.ButtonState.Available)
		{
			return;
		}
		dailyLoginManager.ClaimReward(data);
		dataManager.Save();
		Populate();
	}

	void ClearDays()
	{
		foreach (GameObject day in days)
		{
			ButtonEvents.RemoveClickEvent(day.GetComponent<Button>());
			Pooler.Destroy(day);
		}
		days.Clear();
	}

	void Close()
	{
		ButtonEvents.RemoveClickEvent(closeButton);
		ClearDays();
		gameObject.SetActive(false);
		Action closedFunc = onClosed;
		onClosed = null;
		if (closedFunc != null)
		{
			closedFunc();
		}
	}
}
