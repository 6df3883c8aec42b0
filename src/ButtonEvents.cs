using System;
using System.Collections.Generic;
using UnityEngine.UI;

/// <summary>
/// The click and hold handlers of the game's buttons. AddClickEvent replaces the button's handlers,
/// unless removeExisting is false, when it stacks; a handler already on the button is not added
/// twice, so a tap runs each handler once. DisableClickEvents sets every handler aside (and any
/// added while disabled) until RestoreClickEvent frees one button or RestoreClickEvents all.
/// </summary>
public static class ButtonEvents
{
	static Dictionary<Button, List<Action>> clickEvents = new Dictionary<Button, List<Action>>();
	static Dictionary<Button, List<Action>> disabledEvents = new Dictionary<Button, List<Action>>();
	static HashSet<Button> listening = new HashSet<Button>();
	static HashSet<Button> restored = new HashSet<Button>();
	static bool disabled = false;

	public static void AddClickEvent(Button button, Action onClick)
	{
		AddClickEvent(button, onClick, true);
	}

	public static void AddClickEvent(Button button, Action onClick, bool removeExisting)
	{
		if (button == null || onClick == null)
			return;

		if (removeExisting)
			RemoveClickEvent(button);

		if (listening.Add(button))
			button.onClick.AddListener(() => Clicked(button));

		Dictionary<Button, List<Action>> events = clickEvents;
		if (disabled && !restored.Contains(button))
			events = disabledEvents;

		List<Action> actions;
		if (!events.TryGetValue(button, out actions))
		{
			actions = new List<Action>();
			events[button] = actions;
		}
		if (!actions.Contains(onClick))
			actions.Add(onClick);
	}

	public static void RemoveClickEvent(Button button)
	{
		if (button == null)
			return;
		clickEvents.Remove(button);
		disabledEvents.Remove(button);
	}

	public static void RemoveClickEvent(HoldButton holdButton)
	{
		if (holdButton != null)
			RemoveClickEvent(holdButton.GetButton());
	}

	static void Clicked(Button button)
	{
		List<Action> actions;
		if (!clickEvents.TryGetValue(button, out actions))
			return;
		foreach (Action action in actions.ToArray())
			action();
	}

	public static void AddHoldEvents(HoldButton holdButton, Action onDown, Action onUp)
	{
		if (holdButton == null)
			return;
		holdButton.onDown = onDown;
		holdButton.onUp = onUp;
	}

	public static void RemoveHoldEvents(HoldButton holdButton)
	{
		AddHoldEvents(holdButton, null, null);
	}

	public static void DisableClickEvents()
	{
		disabled = true;
		restored.Clear();
		foreach (KeyValuePair<Button, List<Action>> pair in clickEvents)
		{
			List<Action> actions;
			if (!disabledEvents.TryGetValue(pair.Key, out actions))
				disabledEvents[pair.Key] = pair.Value;
			else
				actions.AddRange(pair.Value.FindAll(a => !actions.Contains(a)));
		}
		clickEvents.Clear();
	}

	/// <summary>
	/// Frees the button from the disabled set without its handlers, which are handed back in
	/// clickFuncLists (one list per button, matching buttons) for the caller to wrap.
	/// </summary>
	public static void RestoreClickEvent(Button button, ref List<Button> buttons, ref List<List<Action>> clickFuncLists)
	{
		if (button == null)
			return;
		List<Action> actions;
		if (!disabledEvents.TryGetValue(button, out actions))
			actions = new List<Action>();
		disabledEvents.Remove(button);
		restored.Add(button);
		buttons.Add(button);
		clickFuncLists.Add(actions);
	}

	/// <summary>
	/// As above, for every disabled button whose object has the given name.
	/// </summary>
	public static void RestoreClickEvent(string buttonName, ref List<Button> buttons, ref List<List<Action>> clickFuncLists)
	{
		foreach (Button button in new List<Button>(disabledEvents.Keys))
		{
			if (button != null && button.gameObject.name == buttonName)
				RestoreClickEvent(button, ref buttons, ref clickFuncLists);
		}
	}

	public static void RestoreClickEvents()
	{
		disabled = false;
		restored.Clear();
		foreach (KeyValuePair<Button, List<Action>> pair in disabledEvents)
		{
			foreach (Action action in pair.Value)
				AddClickEvent(pair.Key, action, false);
		}
		disabledEvents.Clear();
	}

	public static int NumActiveClickEvents()
	{
		int count = 0;
		foreach (KeyValuePair<Button, List<Action>> pair in clickEvents)
		{
			if (pair.Key != null)
				count += pair.Value.Count;
		}
		return count;
	}
}
