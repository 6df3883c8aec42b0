/*
 * Polls the screen size each frame and, when width or height differs from the last seen values,
 * runs every registered callback; Force runs them at once without a change. A lazily created
 * singleton gives callers one shared instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Calls the registered callbacks when the screen's dimensions change, or when forced.
/// </summary>
public class RotationDetection : MonoBehaviour
{
	static RotationDetection instance;
	List<Action> callbacks = new List<Action>();
	int width;
	int height;

	public static RotationDetection Instance
	{
		get
		{
			if (instance == null)
				instance = new GameObject().AddComponent<RotationDetection>();
			return instance;
		}
	}

	void Awake()
	{
		if (instance == null)
			instance = this;
		width = Screen.width;
		height = Screen.height;
	}

	void Update()
	{
		if (Screen.width != width || Screen.height != height)
		{
			width = Screen.width;
			height = Screen.height;
			Force();
		}
	}

	public void RegisterCallback(Action callback, bool unique)
	{
		// With unique false the same delegate can be added twice and then runs twice per change,
		// while List.Remove takes out only its first copy.
		if (unique && callbacks.Contains(callback))
			return;
		callbacks.Add(callback);
	}

	public void DeregisterCallback(Action callback)
	{
		callbacks.Remove(callback);
	}

	public void Force()
	{
		// Iterates a copy so a callback may register or deregister callbacks without breaking the
		// enumeration.
		foreach (Action callback in callbacks.ToArray())
			callback();
	}
}
