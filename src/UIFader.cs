/*
 * Fade only records the target alpha and the callback; Update then steps the alpha toward the
 * target each frame and runs the callback when it arrives. On and Off set the alpha at once and
 * cancel any fade along with its callback. A new fade drops a pending callback without running it.
 */
using System;
using UnityEngine;

/// <summary>
/// Fades its object's CanvasGroup in or out over fadeTime seconds, then runs the given action.
/// </summary>
public class UIFader : MonoBehaviour
{
	public float fadeTime = 0.25f;
	CanvasGroup canvasGroup;
	bool fading = false;
	float targetAlpha = 1f;
	Action onFaded;

	CanvasGroup Group()
	{
		if (canvasGroup == null)
		{
			canvasGroup = GetComponent<CanvasGroup>();
			if (canvasGroup == null)
				canvasGroup = gameObject.AddComponent<CanvasGroup>();
		}
		return canvasGroup;
	}

	public void FadeIn()
	{
		FadeIn(null);
	}

	public void FadeIn(Action onFadedIn)
	{
		Fade(1f, onFadedIn);
	}

	public void FadeOut()
	{
		FadeOut(null);
	}

	public void FadeOut(Action onFadedOut)
	{
		Fade(0f, onFadedOut);
	}

	public void On()
	{
		Set(1f);
	}

	public void Off()
	{
		Set(0f);
	}

	public bool Visible()
	{
		return gameObject.activeInHierarchy && Group().alpha > 0f;
	}

	void Fade(float alpha, Action onDone)
	{
		targetAlpha = alpha;
		onFaded = onDone;
		fading = true;
	}

	void Set(float alpha)
	{
		fading = false;
		onFaded = null;
		Group().alpha = alpha;
	}

	void Update()
	{
		if (!fading)
			return;
		CanvasGroup group = Group();
		// For example, a fadeTime of 0.25 and a deltaTime of 0.05 give a step of 0.2, so a full
		// fade takes five frames; a fadeTime of 0 or less finishes in one frame.
		float step = fadeTime > 0f ? Time.deltaTime / fadeTime : 1f;
		group.alpha = targetAlpha > group.alpha ? Math.Min(targetAlpha, group.alpha + step) : Math.Max(targetAlpha, group.alpha - step);
		if (group.alpha != targetAlpha)
			return;
		fading = false;
		Action done = onFaded;
		onFaded = null;
		if (done != null)
			done();
	}
}
