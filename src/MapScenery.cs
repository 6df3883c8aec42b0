/*
 * Fills a rectangular ground area with randomly chosen, tinted scenery images laid out left to
 * right in rows, skipping over rectangles registered to be avoided. It then places road pieces at
 * corners of the line rectangles and scatters clouds at row breaks. Generate seeds RandomHelper
 * before any draw, and it reads avoidList and lineList, so AddLineRect and AddAvoidRect must be
 * called before it. Clear empties those lists and resets the seed. When animating, pieces get
 * shuffled staggered delays, then road pieces are timed across the line's animation, and clouds
 * show last.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class MapScenery : MonoBehaviour {

	public MapLine line;

	/// <summary>
	/// Its offsetMin.x and offsetMax.y shift row coordinates into anchored space, and its rect
	/// width and height bound the rows.
	/// </summary>
	public RectTransform spaceToFill;	// Covering the ground of the level.
	public GameObject slotsContainer;
	public Image backdrop;

	public float pieceScaling = 0.8f;
	/// <summary>
	/// Percent from 0 to 100; a row break spawns a cloud when a roll in [0, 100] is at or below it.
	/// </summary>
	public float cloudsChancePercent = 50;
	public float cloudsMinScale = 1f;
	public float cloudsMaxScale = 2f;
	public float rarePieceChancePercentage = 5;
	public float initialDisplayDelaySeconds = 2f;
	public float displayIntervalSeconds = 0.01f;
	public float cloudsShowDelaySeconds = 2f;

	public List<RectTransform> avoid = new List<RectTransform>();
	public List<Image> pieces = new List<Image>();
	public List<Image> cloudPieces = new List<Image>();

	/// <summary>
	/// -1 means nothing has been generated; Initialized and Clear rely on this sentinel.
	/// </summary>
	int seed = -1;

	/// <summary>
	/// avoidList holds line rects, enlarged avoid rects and the inspector avoid rects; lineList
	/// holds only line rects, for road placement.
	/// </summary>
	List<RectTransform> avoidList = new List<RectTransform>();
	List<RectTransform> lineList = new List<RectTransform>();

	public bool Initialized()
	{
		return seed != -1;
	}

	public void Clear()
	{
		ClearScenery();
		avoidList.Clear();
		lineList.Clear();
		seed = -1;
	}

	/// <summary>
	/// Returns every piece and cloud to the pool but keeps the avoid and line lists and the seed,
	/// so Generate can rebuild around the same rectangles.
	/// </summary>
	void ClearScenery()
	{
		foreach(Image cp in pieces)
		{
			ClearPiece(cp);
		}
		pieces.Clear();

		foreach(Image cp in cloudPieces)
		{
			ClearPiece(cp);
		}
		cloudPieces.Clear();
	}

	/// <summary>
	/// Null entries are skipped; a MapPiece gets Despawn before its object goes back to the Pooler.
	/// </summary>
	void ClearPiece(Image piece)
	{
		if(piece == null)
		{
			return;
		}
		
		MapPiece mapPiece = piece.GetComponent<MapPiece>();
		if(mapPiece != null)
		{
			mapPiece.Despawn();
		}
		Pooler.Destroy(piece.gameObject);
		piece = null;
	}

	public void AddLineRect(RectTransform newLine)
	{
		lineList.Add(newLine);
		avoidList.Add(newLine);
	}

	/// <summary>
	/// Mutates the caller's RectTransform into a square with side twice its width, e.g. 40×30
	/// becomes 80×80, before it is used for overlap tests.
	/// </summary>
	public void AddAvoidRect(RectTransform newAvoid)
	{
		Vector2 s = newAvoid.sizeDelta;
		float sizeNew = s.x * 2;
		s.x = sizeNew;
		s.y = sizeNew;
		newAvoid.sizeDelta = s;
		avoidList.Add(newAvoid);
	}

	public void Generate(int newSeed, Theme theme, bool animateOn)
	{
		ClearScenery();

		backdrop.color = theme.map.tint;

		seed = newSeed;
		RandomHelper.SetSeed(seed);

		// Drawn once per Generate, so all clouds drift the same way.
		bool moveLeft = true;
		if(RandomHelper.Range(0, 2) == 1)
		{
			moveLeft = false;
		}

		float x = 0;
		float y = 0;
		float yMax = 0;
		// x grows right from the area's left edge and y grows downward from its top; yMax tracks
		// the lowest bottom edge placed in the current row.
		float yOffset = spaceToFill.offsetMax.y;
		float xOffset = spaceToFill.offsetMin.x;
		float widthMax = spaceToFill.rect.width;
		float heightMax = spaceToFill.rect.height;

		// Counts every attempt, including skips and row breaks, so the loop ends after 200 even if
		// nothing fits.
		int maxCount = 200;
		int count = 0;
		// Remembers the last normal prefab so the same one is not drawn twice in a row.
		int prefabIndex = -1;

        foreach(RectTransform rect in avoid)
		{
			avoidList.Add(rect);
		}

		List<Image> animateList = null;
		if(animateOn == true)
		{
			animateList = new List<Image>();
		}
		List<Image> cloudsList = new List<Image>();
		while(true)
		{
			count++;
			if(count > maxCount)
			{
				break;
			}
			GameObject newPrefab = null;
			if(ShouldUseRarePiece())
			{
				newPrefab = GetRandomPrefabPiece(theme.map.rarePiecePrefabs);
			}
			else
			{
				newPrefab = GetRandomPrefabPiece(theme.map.piecePrefabs, ref prefabIndex);
			}

			if(newPrefab == null)
			{
				break;
			}

			RectTransform prefabRect = newPrefab.GetComponent<RectTransform>();

			float prefabWidth = prefabRect.rect.width;
			float prefabHeight = prefabRect.rect.height;

			// Each row starts at a random offset up to half the piece width.
			if(x == 0)
			{
				// Mix something up
				x = RandomHelper.Range(x, prefabWidth * 0.5f);
			}

			bool newLine = false;

			// Candidate rect in anchored space: min is top-left, max is bottom-right, with y
			// negative going down.
			Vector2 min = new Vector2(x + xOffset, -y + yOffset);
			Vector2 max = new Vector2(min.x + prefabWidth, min.y - prefabHeight);

			// On overlap, x jumps one unit past the avoided rect's right edge and the attempt is
			// retried; if several overlap, the last one in the list sets x.
			foreach(RectTransform avoidRect in avoidList)
			{
				Vector2 minAvoid = new Vector2(avoidRect.anchoredPosition3D.x, avoidRect.anchoredPosition3D.y);
				Vector2 maxAvoid = new Vector2(minAvoid.x + avoidRect.rect.width, minAvoid.y - avoidRect.rect.height);

				if(SimpleCollision.RectangleIntersectsRectangle(min, max, minAvoid, maxAvoid) == true)
				{
					x = maxAvoid.x + 1 - xOffset;
					newLine = true;
				}
			}

			bool shouldMoveToClouds = false;
			// Row overflow moves y down to the row's bottom; if nothing was placed in the row
			// (yMax == y), it steps 10 units so rows still advance.
			if(x > widthMax || (x + prefabWidth) > widthMax)
			{
				x = 0;
				if(yMax == y)
				{
					yMax += 10;
				}
				y = yMax;

				shouldMoveToClouds = true;
			}

			if(newLine == true)
			{
				continue;
			}

			// A row break places no piece, only a possible cloud; an overlap retry skips this
			// roll.
			if(shouldMoveToClouds == true)
			{
				float cloudsRoll = RandomHelper.Range(0, 100f);
				
				if(cloudsRoll <= cloudsChancePercent)
				{
					// Spawn Clouds
					GameObject cloudPrefab = GetRandomPrefabPiece(theme.map.cloudPrefabs);
					if(cloudPrefab != null)
					{
						RectTransform cloudRect = cloudPrefab.GetComponent<RectTransform>();
						RectTransform cloudSceneryRect;
						Image cloudImage;
						CreateSceneryObject(cloudPrefab, theme.map.tint, out cloudSceneryRect, out cloudImage);
						float c = RandomHelper.Range(cloudsMinScale, cloudsMaxScale);
						float cW = cloudRect.rect.width * c;
						float cH = cloudRect.rect.height * c;
						// Keeps the cloud inside the width: with width 800 and a 150-wide cloud,
						// the left edge is 0..650 and the centre 75..725; its top sits 1.5 heights
						// above the new row.
						float cLeft = RandomHelper.Range(0f, widthMax - cW) + cW / 2;
						float cTop = y - cH * 1.5f;
						cloudSceneryRect.anchoredPosition3D = new Vector3(cLeft, -cTop, 0); // Centered on scenery rect
						cloudSceneryRect.sizeDelta = new Vector2(cW, cH);

						MapCloud cloud = cloudImage.gameObject.GetComponent<MapCloud>();
						if(cloud != null)
						{
							if(moveLeft == true)
							{
								cloud.MoveLeft();
							}
							else
							{
								cloud.MoveRight();
							}
						}

						cloudsList.Add(cloudImage);

					}
				}

				continue;
			}

			// Ends generation once a piece would extend below the area.
			if((y + prefabHeight) > heightMax)
			{
				break;
			}

			RectTransform sceneryRect;
			Image piecesImage;
			CreateSceneryObject(newPrefab, theme.map.tint, out sceneryRect, out piecesImage);
			piecesImage.color = theme.map.tint;

			// The pivot is centred, so half the size is added to the top-left point.
			sceneryRect.anchoredPosition3D = new Vector3(x + sceneryRect.rect.width / 2, -y - sceneryRect.rect.height / 2, 0); // Centered on scenery rect
			sceneryRect.sizeDelta = new Vector2(prefabWidth, prefabHeight);

			if(animateOn == true)
			{
				animateList.Add(piecesImage);
			}
			pieces.Add(piecesImage);

			// Leaves a gap of a quarter width: a 40-wide piece moves x forward by 50.
			x += prefabWidth * 1.25f;

			if((y + prefabHeight) > yMax)
			{
				yMax = y + prefabHeight;
			}
		}

		// DISPLAY

		float delay = initialDisplayDelaySeconds;
		// Draws pieces at random without replacement, so they appear in random order at 2.00,
		// 2.01, 2.02 s with the default delays; a piece whose delay is 0 gets no MapPiece setup.
		if(animateOn == true)
		{
			// Shuffle List
			while(animateList.Count > 0)
			{
				int animIndex = RandomHelper.Range(0, animateList.Count);
				Image a = animateList[animIndex];

				if(delay > 0)
				{
					MapPiece mapPiece = a.gameObject.GetComponent<MapPiece>();
					if(mapPiece == null)
					{
						mapPiece = a.gameObject.AddComponent<MapPiece>();
					}
					mapPiece.enabled = true;
					mapPiece.DisplayDelay(delay);
				}

				delay += displayIntervalSeconds;

				animateList.RemoveAt(animIndex);
			}
			animateList.Clear();
		}

		// LINE

		lineList.Reverse();

		for(int i = 0; i < lineList.Count; i++)
		{
			int lineAvoidIndex = -1;
			// Reset for every line, so consecutive road pieces may repeat a prefab.
			GameObject newPrefab = GetRandomPrefabPiece(theme.map.roadPiecePrefabs, ref lineAvoidIndex);

			if(newPrefab == null)
			{
				break;
			}

			RectTransform lineRect = lineList[i];

			Vector2 lineCorner = Vector2.zero;
			List<int> cornerList = new List<int>();
			cornerList.Add(0);	// Top Left
			cornerList.Add(1);	// Top Right
			cornerList.Add(2);	// Bottom Right
			cornerList.Add(3);	// Bottom Left

			bool validCorner = false;
			bool leftCorner = false;
			// Tries the four corners in random order without replacement, rejecting corners inside
			// the previous or next line rect; if all four are rejected the line gets no road
			// piece.
			while(true)
			{
				if(cornerList.Count <= 0)
				{
					break;
				}

				int cornerIndex = RandomHelper.Range(0, cornerList.Count);
				int useCorner = cornerList[cornerIndex];
				leftCorner = false;
				if(useCorner == 0)
				{
					lineCorner = new Vector2(lineRect.anchoredPosition.x, lineRect.anchoredPosition.y);
					leftCorner = true;
				}
				else if(useCorner == 1)
				{
					lineCorner = new Vector2(lineRect.anchoredPosition.x + lineRect.rect.width, lineRect.anchoredPosition.y);
				}
				else if(useCorner == 2)
				{
					lineCorner = new Vector2(lineRect.anchoredPosition.x + lineRect.rect.width, lineRect.anchoredPosition.y - lineRect.rect.height);
				}
				else
				{
					lineCorner = new Vector2(lineRect.anchoredPosition.x, lineRect.anchoredPosition.y - lineRect.rect.height);
					leftCorner = true;
				}

				cornerList.RemoveAt(cornerIndex);

				bool hitSomething = false;

				if(i > 0)
				{
					RectTransform avoidRect = lineList[i - 1];
					Vector2 avoidMin = new Vector2(avoidRect.anchoredPosition.x, avoidRect.anchoredPosition.y);
					Vector2 avoidMax = new Vector2(avoidMin.x + avoidRect.rect.width, avoidMin.y - avoidRect.rect.height);
					
					if(SimpleCollision.PointIntersectsRectangle(lineCorner, avoidMin, avoidMax) == true)
					{
						hitSomething = true;
					}
				}
				if(hitSomething == true)
				{
					continue;
				}
				if(i < lineList.Count - 1)
				{
					RectTransform avoidRect = lineList[i + 1];
					Vector2 avoidMin = new Vector2(avoidRect.anchoredPosition.x, avoidRect.anchoredPosition.y);
					Vector2 avoidMax = new Vector2(avoidMin.x + avoidRect.rect.width, avoidMin.y - avoidRect.rect.height);
					
					if(SimpleCollision.PointIntersectsRectangle(lineCorner, avoidMin, avoidMax) == true)
					{
						hitSomething = true;
					}
				}
				if(hitSomething == true)
				{
					continue;
				}

				validCorner = true;
				break;
			}
			
			if(validCorner == false)
			{
				continue;
			}

			bool hitOther = false;
			// The chosen corner must also lie outside every other avoid rect, the line's own rect
			// excepted.
			foreach(RectTransform avoidRect in avoidList)
			{
				if(avoidRect == lineRect)
				{
					continue;
				}
				Vector2 avoidMin = new Vector2(avoidRect.anchoredPosition3D.x, avoidRect.anchoredPosition3D.y);
				Vector2 avoidMax = new Vector2(avoidMin.x + avoidRect.rect.width, avoidMin.y - avoidRect.rect.height);

				if(SimpleCollision.PointIntersectsRectangle(lineCorner, avoidMin, avoidMax) == true)
				{
					hitOther = true;
					break;
				}
			}

			if(hitOther == true)
			{
				continue;
			}

			RectTransform sceneryRect;
			Image piecesImage;
			CreateSceneryObject(newPrefab, theme.map.tint, out sceneryRect, out piecesImage);
			float lineWidth = sceneryRect.rect.width;
			float lineHeight = sceneryRect.rect.height;

			// Adjust to corner
			lineCorner.y = lineCorner.y + lineHeight;
			if(leftCorner == false)
			{
				lineCorner.x = lineCorner.x - lineWidth;
			}

			// Converts back from anchored space to the area-relative coordinates used for pieces,
			// then centres.
			sceneryRect.anchoredPosition3D = new Vector3(lineCorner.x - xOffset + lineWidth / 2, lineCorner.y + yOffset - lineHeight / 2, 0); // Centered on scenery rect

			pieces.Add(piecesImage);
			if(animateOn == true)
			{
				animateList.Add(piecesImage);
			}
		}

		// Only road pieces are in animateList now; since lineList was reversed, reversing again
		// shows them in the order line rects were added.
		if(animateOn == true)
		{
			// REVERSE
			animateList.Reverse();
			delay = line.animateStartDelaySeconds;

			// Spreads the line animation length over the road pieces, e.g. 3 s over 6 pieces gives
			// 0.5 s apart.
			float timePerItem = line.animateLengthSeconds / animateList.Count;

			foreach(Image p in animateList)
			{
				MapPiece mapPiece = p.gameObject.GetComponent<MapPiece>();
				if(mapPiece == null)
				{
					mapPiece = p.gameObject.AddComponent<MapPiece>();
				}
				mapPiece.enabled = true;
				mapPiece.DisplayDelay(delay);

				delay += timePerItem;
			}

			animateList.Clear();
		}

		// Clear Clouds
		if(cloudPieces != null)
		{
			foreach(Image cp in cloudPieces)
			{
				Pooler.Destroy(cp.gameObject);
			}
			cloudPieces.Clear();
		}

		cloudPieces = cloudsList;
		if(animateOn == true)
		{
			// Clouds appear after the initial delay, the whole line animation and the extra cloud
			// delay, staggered by the interval; objects without MapCloud get no delay.
			delay = initialDisplayDelaySeconds + line.animateStartDelaySeconds + line.animateLengthSeconds + cloudsShowDelaySeconds;

			foreach(Image p in cloudPieces)
			{
				MapCloud mapCloud = p.gameObject.GetComponent<MapCloud>();
				if(mapCloud == null)
				{
					continue;
				}
				mapCloud.ShowDelay(delay);

				delay += displayIntervalSeconds;
			}
		}
	}

	/// <summary>
	/// -1 never matches an index, so no prefab is excluded.
	/// </summary>
	GameObject GetRandomPrefabPiece(List<GameObject> list)
	{
		int dud = -1;
		return GetRandomPrefabPiece(list, ref dud);
	}

	/// <summary>
	/// Redraws until the index differs from avoidIndex unless the list has one entry, then writes
	/// the choice back; an empty list returns null, which ends piece placement or road placement.
	/// </summary>
	GameObject GetRandomPrefabPiece(List<GameObject> list, ref int avoidIndex)
	{
		if(list.Count <= 0)
		{
			return null;
		}

		int index = -1;

		while(true)
		{
			index = RandomHelper.Range(0, list.Count);
			if(index != avoidIndex || list.Count == 1)
			{
				break;
			}
		}

		avoidIndex = index;

		return list[index];
	}

	/// <summary>
	/// Takes a pooled instance, copies the prefab's size and sprite, and parents it here with
	/// top-left anchors and a centred pivot, so anchoredPosition is the piece centre relative to
	/// the parent's top-left. The prefab needs a RectTransform and an Image.
	/// </summary>
	GameObject CreateSceneryObject(GameObject prefab, Color tint, out RectTransform sceneryRect, out Image sceneryPiece)
	{
		GameObject slot = null;
		slot = Pooler.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		slot.name = prefab.name;

		RectTransform prefabRect = prefab.GetComponent<RectTransform>();
		RectTransform piecesRect = slot.GetComponent<RectTransform>();
		if(piecesRect == null)
		{
			piecesRect = slot.AddComponent<RectTransform>();
		}
		piecesRect.sizeDelta = new Vector2(prefabRect.sizeDelta.x, prefabRect.sizeDelta.y);

		Image prefabImage = prefab.GetComponent<Image>();
		Image image = slot.GetComponent<Image>();
		if(image == null)
		{
			image = slot.AddComponent<Image>();
		}
		image.enabled = true;
		AssetsManager.SetSprite(image, prefabImage.sprite);

		slot.transform.SetParent(this.transform);
		slot.transform.localScale = Vector3.one;

		piecesRect.anchorMin = new Vector2(0, 1);
		piecesRect.anchorMax = new Vector2(0, 1);
		piecesRect.pivot = new Vector2(0.5f, 0.5f);

		sceneryRect = piecesRect;
		sceneryPiece = image;

		return slot;
	}

	/// <summary>
	/// True when a roll in [0, 100] is at or below the chance, e.g. about 5% of draws for 5.
	/// </summary>
	bool ShouldUseRarePiece()
	{
		float r = RandomHelper.Range(0, 100f);
		if(r > rarePieceChancePercentage)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Reparents with world position kept; making each the last sibling draws it over the earlier
	/// children of slotsContainer.
	/// </summary>
	public void BringCloudsToFront()
	{
		if(cloudPieces == null)
		{
			return;
		}
		foreach(Image cp in cloudPieces)
		{
			cp.transform.SetParent(slotsContainer.transform, true);
			cp.transform.SetAsLastSibling();
		}
	}

	/// <summary>
	/// Resets pieces and clouds to identity world rotation so they stay upright.
	/// </summary>
	public void OnScreenRotate()
	{
		foreach(Image piece in pieces)
		{
			piece.transform.rotation = Quaternion.identity;
		}
		foreach(Image piece in cloudPieces)
		{
			piece.transform.rotation = Quaternion.identity;
		}
	}
}
