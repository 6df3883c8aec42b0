/*
 * Keeps one list of callbacks for each direction, created the first time a callback is added for
 * it; Swiped is the entry point that runs them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs the callbacks added for a swipe's direction, while enabled and when the direction lies on
/// the checked axis.
/// </summary>
public class SwipeDetector : MonoBehaviour
{
	public enum Direction { Up, Down, Left, Right }
	public enum SwipeDirection { LeftRight, UpDown }

	public SwipeDirection checkDirection = SwipeDirection.LeftRight;
	Dictionary<Direction, List<Action>> callbacks = new Dictionary<Direction, List<Action>>();

	public void AddSwipeCallback(Direction direction, Action callback)
	{
		List<Action> list;
		if (!callbacks.TryGetValue(direction, out list))
		{
			list = new List<Action>();
			callbacks[direction] = list;
		}
		// A delegate already on the list is not added again, so it runs once per swipe.
		if (!list.Contains(callback))
			list.Add(callback);
	}

	public void RemoveSwipeCallback(Direction direction, Action callback)
	{
		List<Action> list;
		if (callbacks.TryGetValue(direction, out list))
			list.Remove(callback);
	}

	public void Swiped(Direction direction)
	{
		bool upDown = direction == Direction.Up || direction == Direction.Down;
		// With checkDirection set to LeftRight, an Up swipe gives upDown true against false, so it
		// is ignored.
		if (!enabled || upDown != (checkDirection == SwipeDirection.UpDown))
			return;
		List<Action> list;
		if (callbacks.TryGetValue(direction, out list))
		{
			// Running over a copy lets a callback add or remove callbacks during the loop.
			foreach (Action callback in list.ToArray())
				callback();
		}
	}
}
