using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The events screen: a panel for each daily, weekly and monthly event with its icon, description and progress.
/// Tapping a completed one claims its reward; the list and the badge are then refreshed.
/// </summary>
public class Events : MonoBehaviour
{
	public EventsManager eventsManager;
	public ScrollingList list;

	List<GameObject> panels = new List<GameObject>();

	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		screen.AddShowingCallback(Init, true);
		screen.AddHidingCallback(Clear);
	}

	void Init()
	{
		Clear();
		List<EventData> events = eventsManager.GetEvents();
		panels = list.Populate(events.Count);
		for (int i = 0; i < panels.Count; i++)
		{
			EventData eventData = events[i];
			GameObject panel = panels[i];
			panel.name = eventData.id;
			panel.GetComponentInChildren<Image>().sprite = eventData.LoadIcon();
			panel.GetComponentInChildren<TextMeshProUGUI>().text = eventData.description + "\n"
				+ (int)eventData.progress + "/" + (int)eventData.count;
			Button button = panel.GetComponent<Button>();
			button.interactable = eventsManager.EventCanBeClaimed(eventData);
			ButtonEvents.AddClickEvent(button, () =>
			{
				eventsManager.ClaimEvent(eventData);
				DataManager.Instance.Save();
				Init();
				eventsManager.CheckCompletionForAll();
			});
		}
	}

	void Clear()
	{
		foreach (GameObject panel in panels)
		{
			ButtonEvents.RemoveClickEvent(panel.GetComponent<Button>());
			Pooler.Destroy(panel);
		}
		panels.Clear();
	}
}
