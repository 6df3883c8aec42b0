/*
 * Caps a RectTransform's height and width at maxHeight and maxWidth, each ignored when not
 * positive, and rechecks when the object is enabled and on every rotation callback. It records the
 * offsets and anchors from its first check and restores them before each measurement, so the cap
 * applies to the original layout and not to the last capped one.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(RectTransform))]
public class MaxSizeRect : MonoBehaviour
{
	public float maxHeight;
	public float maxWidth;
	
	/// <summary>
	/// Index 0 holds the min value and index 1 the max; both lists are filled on the first check
	/// and never updated.
	/// </summary>
	List<Vector2> initialOffset = new List<Vector2>();
	List<Vector2> initialAnchor = new List<Vector2>();
	
	void Awake()
	{
		RotationDetection.Instance.RegisterCallback(AutoSize, true);
	}
	
	void OnEnable()
	{
		AutoSize();
	}

	void OnDestroy()
	{
		if (RotationDetection.Instance != null)
		{
			RotationDetection.Instance.DeregisterCallback(AutoSize);
		}
	}

	void AutoSize ()
	{
		// The measurement is deferred by Invoke, so it runs on a later frame rather than inside
		// the enable or rotation call.
		Invoke("DoAutoSize", 0.0001f);
	}

	void DoAutoSize ()
	{
		if (gameObject.activeInHierarchy == false)
		{
			return;
		}
		
		if (maxHeight <= 0 && maxWidth <= 0)
		{
			return;
		}
		
		RectTransform tr = GetComponent<RectTransform>();
		
		if (initialOffset.Count <= 0)
		{
			initialOffset.Add(tr.offsetMin);
			initialOffset.Add(tr.offsetMax);
		}
		
		if (initialAnchor.Count <= 0)
		{
			initialAnchor.Add(tr.anchorMin);
			initialAnchor.Add(tr.anchorMax);
		}
		
		// Vertical offsets and anchors go back to their recorded values, so the height is measured
		// uncapped.
		tr.offsetMin = new Vector2(tr.offsetMin.x, initialOffset[0].y);
		tr.offsetMax = new Vector2(tr.offsetMax.x, initialOffset[1].y);
		tr.anchorMin = new Vector2(tr.anchorMin.x, initialAnchor[0].y);
		tr.anchorMax = new Vector2(tr.anchorMax.x, initialAnchor[1].y);
		
		if (maxHeight > 0)
		{
			// An oversized rect is centered vertically: with both y anchors at 0.5, sizeDelta.y is
			// its height, so a 1200-high rect with a 900 cap becomes 900 high around the middle.
			if (tr.rect.height > maxHeight)
			{
				
				tr.offsetMin = new Vector2(initialOffset[0].x, initialOffset[0].y);
				tr.offsetMax = new Vector2(initialOffset[1].x, initialOffset[1].y);
				tr.anchorMin = new Vector2(tr.anchorMin.x, 0.5f);
				tr.anchorMax = new Vector2(tr.anchorMax.x, 0.5f);
				tr.sizeDelta = new Vector2(tr.sizeDelta.x, maxHeight);
			}
		}
		
		if (maxWidth > 0)
		{
			// The width is measured at the original horizontal offsets, so an earlier cap is never
			// taken as the natural width.
			tr.offsetMin = new Vector2(initialOffset[0].x, tr.offsetMin.y);
			tr.offsetMax = new Vector2(initialOffset[1].x, tr.offsetMax.y);
			if (tr.rect.width > maxWidth)
			{
				// Half the excess comes off each side, keeping the center: a width of 1000 with a
				// cap of 800 moves each edge in by 100.
				float extraWidth = tr.rect.width - maxWidth;
				float halfWidth = extraWidth * 0.5f;
				tr.offsetMin = new Vector2(initialOffset[0].x + halfWidth, tr.offsetMin.y);
				tr.offsetMax = new Vector2(initialOffset[1].x - halfWidth, tr.offsetMax.y);
			}
		}
	}
}
