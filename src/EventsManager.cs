/*
 * Loads event definitions from a tab-separated sheet into child EventData objects. It tracks each
 * event's progress and claim state in PlayerData generic records keyed by FullEventId. Progress
 * records carry a last-used date, and SetEventProgress resets a record to 0 once that date falls
 * before the start of the current day, week or month; the read, increment and claim paths all go
 * through it. Single events keep one counter per specific key and show the largest. Each method
 * that touches PlayerData switches it to offline mode first and restores the mode on each return
 * path.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventsManager : MonoBehaviour
{
	public PlayerData playerData;
	public AnalyticsManager analyticsManager;
	public NotificationIcon notificationIcon;
	public TSVParser parser;
	/// <summary>
	/// Every loaded event across all frequencies; several entries can share an id when their
	/// frequencies differ.
	/// </summary>
	private List<EventData> list = new List<EventData>();
	private string idPrefix = "event_";
	/// <summary>
	/// When false, GetEvents returns an empty list and the increment and single-event refresh paths
	/// do nothing; claiming is not blocked.
	/// </summary>
	private bool changesEnabled = true;

	private static Dictionary<string, int> adv;

	public void ParseData()
	{
		// The parser is looked up on this GameObject; without one nothing is loaded.
		TSVParser sheetParser = GetComponent<TSVParser>();
		if (sheetParser != null)
		{
			List<Dictionary<string, string>> parsed = sheetParser.Parse();
			CreateEventsFromData(parsed);
		}
	}

	private void CreateEventsFromData(List<Dictionary<string, string>> data)
	{
		for (int i = 0; i < data.Count; i++)
		{
			Dictionary<string, string> row = data[i];
			EventData eventData = CreateEventFromData(row);
			// Rows whose EventID is blank come back as null and are skipped.
			if (!(eventData == null))
			{
				list.Add(eventData);
				eventData.gameObject.transform.SetParent(base.transform);
			}
		}
	}

	/// <summary>
	/// Only Daily events match, so the string overload of EventCanBeClaimed cannot see weekly or
	/// monthly events with the same id.
	/// </summary>
	private EventData EventFromId(string eventId)
	{
		foreach (EventData item in list)
		{
			if (item.id == eventId && item.frequency == "Daily")
			{
				return item;
			}
		}
		return null;
	}

	/// <summary>
	/// Unlike EventFromId, this returns every event with the id whatever its frequency, so one
	/// IncrementEvents call advances the daily, weekly and monthly variants together.
	/// </summary>
	private List<EventData> EventsFromId(string eventId)
	{
		List<EventData> events = new List<EventData>();
		foreach (EventData item in this.list)
		{
			if (item.id == eventId)
			{
				events.Add(item);
			}
		}
		return events;
	}

	private EventData CreateEventFromData(Dictionary<string, string> data)
	{
		GameObject eventObject = Pooler.NewGameObject();
		EventData eventData = eventObject.GetComponent<EventData>();
		if (eventData == null)
		{
			eventData = eventObject.AddComponent<EventData>();
		}
		eventData.enabled = true;
		eventData.id = TSVParser.SafelyGetDataString(data, "EventID");
		// A blank id drops the row: the pooled object is destroyed unpooled and the caller skips
		// the null.
		if (eventData.id.Shave().Length <= 0)
		{
			Pooler.DestroyUnpooled(eventObject);
			return null;
		}
		eventData.name = "Event " + eventData.id;
		eventData.frequency = TSVParser.SafelyGetDataString(data, "Frequency");
		// Count and Reward pass "1" as the lookup default; int.Parse throws FormatException on any
		// non-numeric cell.
		eventData.count = int.Parse(TSVParser.SafelyGetDataString(data, "Count", "1"));
		eventData.reward = int.Parse(TSVParser.SafelyGetDataString(data, "Reward", "1"));
		eventData.description = Localisation.LocString(TSVParser.SafelyGetDataString(data, "Description"));
		string singleCell = TSVParser.SafelyGetDataString(data, "Single");
		eventData.single = StringHelper.ParseBool(singleCell);
		return eventData;
	}

	/// <summary>
	/// Builds the PlayerData record key: "event_", then "w_" for Weekly or "m_" for Monthly and
	/// nothing for any other frequency, then the id. Example: a Weekly event "Kills" gives
	/// "event_w_Kills", and a Daily one gives "event_Kills".
	/// </summary>
	public string FullEventId(EventData eventData)
	{
		string frequencyInfix = string.Empty;
		if (eventData.frequency == "Weekly")
		{
			frequencyInfix = "w_";
		}
		else if (eventData.frequency == "Monthly")
		{
			frequencyInfix = "m_";
		}
		return idPrefix + frequencyInfix + eventData.id;
	}

	/// <summary>
	/// An empty frequency returns all events. Each returned event's progress is reloaded from
	/// PlayerData, which also resets records left over from a past period.
	/// </summary>
	public List<EventData> GetEvents(string frequency = "")
	{
		if (!changesEnabled)
		{
			return new List<EventData>();
		}
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		List<EventData> events = new List<EventData>();
		if (frequency == string.Empty)
		{
			events.AddRange(this.list);
		}
		else
		{
			foreach (EventData item in this.list)
			{
				if (item.frequency == frequency)
				{
					events.Add(item);
				}
			}
		}
		foreach (EventData eventData in events)
		{
			eventData.progress = 0;
			if (eventData.single)
			{
				CheckSingleEventData(eventData);
				continue;
			}
			string fullId = FullEventId(eventData);
			int progress = SetEventProgress(fullId, eventData);
			// -1 signals that the record was just reset for a new period, so progress reads as 0.
			if (progress <= -1)
			{
				progress = 0;
			}
			eventData.progress = progress;
		}
		playerData.RestoreDataModeAndDontReload();
		return events;
	}

	/// <summary>
	/// Counts events that have reached their count but are not yet claimed, and shows that number
	/// on the icon. While changes are disabled GetEvents is empty, so the icon shows 0.
	/// </summary>
	public void CheckCompletionForAll()
	{
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		int claimable = 0;
		List<EventData> events = GetEvents();
		foreach (EventData item in events)
		{
			if (EventCanBeClaimed(item))
			{
				claimable++;
			}
		}
		notificationIcon.ShowNumber(claimable);
		playerData.RestoreDataModeAndDontReload();
	}

	/// <summary>
	/// Returns the stored progress when the record's last-used date lies in the current period.
	/// Otherwise, including when no date was ever recorded, it removes the date, writes 0 and locks
	/// the record, which makes EventClaimed false again, and then returns -1.
	/// </summary>
	public int SetEventProgress(string recordId, EventData eventData)
	{
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		// UnbiasedTime supplies the clock; only the date part is compared.
		DateTime today = UnbiasedTime.Instance.Now().Date;
		DateTime date = today;
		bool needsReset = true;
		int progress = 0;
		if (playerData.GetLastUsedGeneric(recordId, ref date))
		{
			date = date.Date;
			if (!IsInDateRange(today, date, eventData.frequency))
			{
				playerData.RemoveRecordedGenericUsed(recordId);
			}
			else
			{
				needsReset = false;
				progress = playerData.GenericData(recordId, progress);
			}
		}
		if (needsReset)
		{
			playerData.SetGenericData(recordId, progress);
			playerData.LockGeneric(recordId, progress);
			playerData.RestoreDataModeAndDontReload();
			return -1;
		}
		playerData.RestoreDataModeAndDontReload();
		return progress;
	}

	/// <summary>
	/// Weekly periods start on Monday and Monthly periods on the 1st; any other frequency starts
	/// today, so Daily records expire at midnight. Example: on Sunday DayOfWeek is 0, mapped to 7,
	/// so the start is today minus 6 days, the Monday before; on Wednesday (3) it is today minus 2.
	/// </summary>
	private bool IsInDateRange(DateTime today, DateTime date, string frequency)
	{
		DateTime periodStart = today;
		switch (frequency)
		{
		case "Weekly":
		{
			int dayOfWeek = (int)today.DayOfWeek;
			if (dayOfWeek == 0)
			{
				dayOfWeek = 7;
			}
			periodStart = today.AddDays(1 - dayOfWeek);
			break;
		}
		case "Monthly":
			periodStart = new DateTime(today.Year, today.Month, 1);
			break;
		}
		return date >= periodStart;
	}

	/// <summary>
	/// A single event's progress is the largest of its per-specific counters, the ids
	/// GetGenericDataIds returns for the base key. If any counter is from a past period, all of
	/// them are removed and the base record is reset to 0 and locked, so the event starts the new
	/// period empty.
	/// </summary>
	private void CheckSingleEventData(EventData eventData)
	{
		if (!changesEnabled)
		{
			return;
		}
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		string fullId = FullEventId(eventData);
		List<string> genericDataIds = playerData.GetGenericDataIds(fullId);
		bool anyStale = false;
		foreach (string item in genericDataIds)
		{
			int progress = SetEventProgress(item, eventData);
			if (progress <= -1)
			{
				anyStale = true;
				// Stopping at the first stale counter is enough because the whole set is discarded
				// below.
				break;
			}
			if (progress > eventData.progress)
			{
				eventData.progress = progress;
			}
		}
		if (anyStale)
		{
			eventData.progress = 0;
			playerData.RemoveGenericDataIds(fullId);
			playerData.SetGenericData(fullId, eventData.progress);
			playerData.LockGeneric(fullId, eventData.progress);
		}
		playerData.RestoreDataModeAndDontReload();
	}

	public void IncrementEvents(string eventId)
	{
		if (!changesEnabled)
		{
			return;
		}
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		List<EventData> events = EventsFromId(eventId);
		foreach (EventData item in events)
		{
			IncrementEvent(item);
		}
		playerData.RestoreDataModeAndDontReload();
	}

	/// <summary>
	/// Adds one to the shared counter, capped at count. Example: with count 3 and stored 3 the
	/// value becomes 4 and is clamped back to 3. The Login analytics event is logged only when the
	/// increment was not clamped.
	/// </summary>
	public void IncrementEvent(EventData eventData)
	{
		if (!changesEnabled || eventData == null)
		{
			return;
		}
		string fullId = FullEventId(eventData);
		int progress = SetEventProgress(fullId, eventData);
		if (progress <= -1)
		{
			progress = 0;
		}
		eventData.progress = progress;
		eventData.progress++;
		if (eventData.progress > eventData.count)
		{
			eventData.progress = eventData.count;
		}
		else if (eventData.id == "Login")
		{
			analyticsManager.LogEvent(false, "Daily Login", string.Empty, string.Empty, 0L);
		}
		// Recording the use stamps today's date, so the next SetEventProgress in this period keeps
		// the value instead of resetting it.
		playerData.RecordGenericUsed(fullId);
		playerData.SetGenericData(fullId, eventData.progress);
	}

	public void IncrementEvents(string eventId, string specific)
	{
		if (!changesEnabled)
		{
			return;
		}
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		List<EventData> events = EventsFromId(eventId);
		foreach (EventData item in events)
		{
			IncrementEvent(item, specific);
		}
		playerData.RestoreDataModeAndDontReload();
	}

	/// <summary>
	/// Each specific key has its own counter, stored under the full id with the key appended, e.g.
	/// "event_w_Boss" + "Dragon". Counters are not capped at count, and the event's progress rises
	/// only when the new counter exceeds the current maximum.
	/// </summary>
	public void IncrementEvent(EventData eventData, string specific)
	{
		if (!changesEnabled || eventData == null)
		{
			return;
		}
		// Runs first so counters from a past period are cleared and progress holds the current
		// maximum before the comparison.
		CheckSingleEventData(eventData);
		string recordId = FullEventId(eventData) + specific;
		int specificCount = playerData.GenericData(recordId, 0);
		specificCount++;
		if (specificCount > eventData.progress)
		{
			eventData.progress = specificCount;
		}
		playerData.RecordGenericUsed(recordId);
		playerData.SetGenericData(recordId, specificCount);
	}

	/// <summary>
	/// An event counts as claimed when its generic record is unlocked; ClaimEvent unlocks it and a
	/// period reset locks it again.
	/// </summary>
	public bool EventClaimed(EventData eventData)
	{
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		string fullId = FullEventId(eventData);
		bool unlockedGeneric = playerData.GetUnlockedGeneric(fullId);
		playerData.RestoreDataModeAndDontReload();
		return unlockedGeneric;
	}

	public bool EventCanBeClaimed(string eventId)
	{
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		EventData eventData = EventFromId(eventId);
		bool result = EventCanBeClaimed(eventData);
		playerData.RestoreDataModeAndDontReload();
		return result;
	}

	/// <summary>
	/// Relies on the progress already on the object, so GetEvents must have loaded it first.
	/// </summary>
	public bool EventCanBeClaimed(EventData eventData)
	{
		if (eventData == null)
		{
			return false;
		}
		if (eventData.progress < eventData.count)
		{
			return false;
		}
		if (EventClaimed(eventData))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// An already claimed event returns early without paying again. Otherwise the reward is added
	/// as gems and the record is unlocked. Once every loaded event of every frequency is claimed, a
	/// news report is sent.
	/// </summary>
	public void ClaimEvent(EventData eventData)
	{
		playerData.SetDataModeAndDontReload(PlayerData.DataMode.Offline);
		if (EventClaimed(eventData))
		{
			playerData.RestoreDataModeAndDontReload();
			return;
		}
		string fullId = FullEventId(eventData);
		playerData.AddGems(eventData.reward);
		playerData.UnlockGeneric(fullId, eventData.progress);
		if (AllEventsClaimed())
		{
			NewsManager.Instance.ReportNewsToServer("daily_events");
		}
		playerData.RestoreDataModeAndDontReload();
	}

	private bool AllEventsClaimed()
	{
		foreach (EventData item in list)
		{
			if (!EventClaimed(item))
			{
				return false;
			}
		}
		return true;
	}

	public void DisableChanges()
	{
		changesEnabled = false;
	}

	public void EnableChanges()
	{
		changesEnabled = true;
	}
}
