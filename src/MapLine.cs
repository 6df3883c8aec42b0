using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

/// <summary>
/// The path across a campaign map. CreateLine lays a seeded, winding row of segments from the
/// bottom of this rect to the top; each segment becomes a slot for a mission or a chest. With
/// animateOn the segments are drawn one after another over animateLengthSeconds.
/// </summary>
public class MapLine : MonoBehaviour
{
	public float animateStartDelaySeconds = 1f;
	public float animateLengthSeconds = 2f;
	public float segmentSize = 24f;
	public float margin = 80f;
	public int maxWindings = 3;

	List<RectTransform> segments = new List<RectTransform>();

	public void Clear()
	{
		// Segments handed on to the map's slots are destroyed with the slots; the rest go here.
		foreach (RectTransform segment in segments)
		{
			if (segment != null && segment.transform.parent == transform)
			{
				Pooler.Destroy(segment.gameObject);
			}
		}
		segments.Clear();
	}

	public List<RectTransform> CreateLine(int seed, int numSegments, Theme theme, bool animateOn, bool showComplexElements)
	{
		Clear();
		RandomHelper.SetSeed(seed);

		Rect area = GetComponent<RectTransform>().rect;
		float width = area.width - margin * 2;
		float height = area.height - margin * 2;
		// The line swings from side to side a seeded number of times, starting at a seeded phase.
		float windings = RandomHelper.Range(1, maxWindings + 1);
		float phase = RandomHelper.Range(0f, (float)Math.PI * 2);

		for (int i = 0; i < numSegments; i++)
		{
			float t = numSegments > 1 ? (float)i / (numSegments - 1) : 0f;
			float x = margin + width * 0.5f * (1f + (float)Math.Sin(phase + t * windings * Math.PI * 2));
			float y = margin + height * (1f - t);

			GameObject segmentObject = Pooler.NewGameObject("LineSegment" + i);
			RectTransform segment = segmentObject.GetComponent<RectTransform>();
			if (segment == null)
			{
				segment = segmentObject.AddComponent<RectTransform>();
			}
			segment.SetParent(transform, false);
			segment.localScale = Vector3.one;
			// Top-left anchor, y down as negative, as MapScenery reads the slots.
			segment.anchorMin = new Vector2(0, 1);
			segment.anchorMax = new Vector2(0, 1);
			segment.pivot = new Vector2(0.5f, 0.5f);
			segment.sizeDelta = new Vector2(segmentSize, segmentSize);
			segment.anchoredPosition3D = new Vector3(x, -y, 0);

			Image dot = segmentObject.GetComponent<Image>();
			if (dot == null)
			{
				dot = segmentObject.AddComponent<Image>();
			}
			dot.enabled = showComplexElements;
			if (theme != null && theme.map != null)
			{
				dot.color = theme.map.line;
			}

			if (animateOn)
			{
				MapPiece piece = segmentObject.GetComponent<MapPiece>();
				if (piece == null)
				{
					piece = segmentObject.AddComponent<MapPiece>();
				}
				piece.enabled = true;
				piece.DisplayDelay(animateStartDelaySeconds + animateLengthSeconds * t);
			}
			segments.Add(segment);
		}
		return new List<RectTransform>(segments);
	}
}
