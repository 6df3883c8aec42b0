using UnityEngine;

/// <summary>
/// A cloud over the map: it drifts left or right, wrapping round its parent's width, and can
/// stay hidden until a delay has passed.
/// </summary>
public class MapCloud : MonoBehaviour
{
	public float speed = 10f;

	float direction = 0f;
	float showTimer = -1f;
	Vector3 shownScale = Vector3.one;

	public void MoveLeft()
	{
		direction = -1f;
	}

	public void MoveRight()
	{
		direction = 1f;
	}

	public void ShowDelay(float delay)
	{
		if (showTimer < 0)
		{
			shownScale = transform.localScale;
		}
		showTimer = delay;
		transform.localScale = Vector3.zero;
	}

	void Update()
	{
		if (showTimer >= 0)
		{
			showTimer -= Time.deltaTime;
			if (showTimer < 0)
			{
				transform.localScale = shownScale;
			}
		}

		RectTransform rect = GetComponent<RectTransform>();
		RectTransform parentRect = transform.parent != null ? transform.parent.GetComponent<RectTransform>() : null;
		if (direction == 0 || rect == null || parentRect == null)
		{
			return;
		}

		// A cloud that leaves one side comes back in on the other.
		float width = parentRect.rect.width;
		Vector3 pos = rect.anchoredPosition3D;
		pos.x += direction * speed * Time.deltaTime;
		if (pos.x > width + rect.rect.width)
		{
			pos.x = -rect.rect.width;
		}
		else if (pos.x < -rect.rect.width)
		{
			pos.x = width + rect.rect.width;
		}
		rect.anchoredPosition3D = pos;
	}
}
