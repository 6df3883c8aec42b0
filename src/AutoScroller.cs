using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// AutoScroller handles fading a scroll rect from its current position to a new target position.
/// </summary>
public class AutoScroller : MonoBehaviour
{
	/// <summary>
	/// Active only while scrolling. Update disables the component when idle, and
	/// ScrollToVerticalPosition enables it again.
	/// </summary>
	private UnityEngine.UI.ScrollRect scrollRect;
	private bool scrolling = false;
	private Action onScrolled;
	
	// Vertical
	private float verticalTarget = 1f;
	private float verticalRate = 0.075f;
	/// <summary>
	/// Each frame moves 7.5% of the remaining distance, but never less than this floor, so the
	/// target is always reached. At 0.5 away it moves 0.0375; under about 0.0133 away the floor
	/// applies. Steps are per frame, so the duration depends on frame rate.
	/// </summary>
	private float verticalMinimumAmount = 0.001f;

	void Update()
	{
		if (!scrolling)
		{
			Disable();
		}
		else
		{
			Scroll();
		}
	}

	/// <summary>
	/// Get the scroll rect for this object.
	/// </summary>
	private void GetScrollRect()
	{
		scrollRect = GetComponent<ScrollRect>();
		if (!scrollRect)
		{
			Disable();
		}
	}

	private void Disable()
	{
		scrolling = false;
		enabled = false;
	}

	private void Finish()
	{
		Disable();
		if (onScrolled != null)
		{
			Action callback = onScrolled;
			onScrolled = null;
			callback();
		}
	}

	private void Scroll()
	{
		float verticalAmount = 0;
		if (verticalTarget > scrollRect.verticalNormalizedPosition)
		{
			verticalAmount = verticalTarget - scrollRect.verticalNormalizedPosition;
		}
		else
		{
			verticalAmount = scrollRect.verticalNormalizedPosition - verticalTarget;
		}

		verticalAmount *= verticalRate;
		if (verticalAmount < verticalMinimumAmount)
		{
			verticalAmount = verticalMinimumAmount;
		}

		float verticalNormalizedPosition = scrollRect.verticalNormalizedPosition;
		if (verticalTarget > scrollRect.verticalNormalizedPosition)
		{
			verticalNormalizedPosition += verticalAmount;
			if (verticalNormalizedPosition >= verticalTarget)
			{
				verticalNormalizedPosition = verticalTarget;
				// Finish runs before the write below, so onScrolled is called before the
				// ScrollRect holds the target.
				Finish();
			}
		}
		else
		{
			verticalNormalizedPosition -= verticalAmount;
			if (verticalNormalizedPosition <= verticalTarget)
			{
				verticalNormalizedPosition = verticalTarget;
				Finish();
			}
		}

		scrollRect.verticalNormalizedPosition = verticalNormalizedPosition;
	}

	/// <summary>
	/// Stops all scrolling.
	/// </summary>
	public void StopScrolling()
	{
		Disable();
	}
	
	/// <summary>
	/// Scrolls to the provided vertical position from the current position.
	/// </summary>
	/// <param name="newPosition">New position.</param>
	/// <param name="newScrolled">New scrolled action.</param>
	public void ScrollToVerticalPosition(float newPosition, Action newScrolled)
	{
		verticalTarget = newPosition;
		scrolling = true;
		onScrolled = newScrolled;

		// Enable our script
		enabled = true;

		// Without a ScrollRect this disables the component again, so no scroll runs and onScrolled
		// never fires.
		GetScrollRect();
	}
}
