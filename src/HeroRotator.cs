using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Turns a sideways swipe over the hero's model into a rotation velocity for its listeners.
/// </summary>
public class HeroRotator : MonoBehaviour
{
	public SwipeDetector swipe;
	public float swipeVelocity = 1.0f;

	private List<Action<float>> callbacks = new List<Action<float>>();

	void Awake()
	{
		swipe.AddSwipeCallback(SwipeDetector.Direction.Left, () => Rotate(-swipeVelocity));
		swipe.AddSwipeCallback(SwipeDetector.Direction.Right, () => Rotate(swipeVelocity));
	}

	public void AddCallback(Action<float> callback)
	{
		if (!callbacks.Contains(callback))
			callbacks.Add(callback);
	}

	public void RemoveCallback(Action<float> callback)
	{
		callbacks.Remove(callback);
	}

	void Rotate(float velocity)
	{
		foreach (Action<float> callback in callbacks.ToArray())
			callback(velocity);
	}
}
