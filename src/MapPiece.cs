using UnityEngine;

/// <summary>
/// A map piece that pops in after a delay, optionally with a particle effect that stays for a
/// given time once it is shown.
/// </summary>
public class MapPiece : MonoBehaviour
{
	float showTimer = -1f;
	float particlesSeconds = 0f;
	Vector3 shownScale = Vector3.one;
	GameObject particlesPrefab;
	GameObject particles;

	public void DisplayDelay(float delay)
	{
		DisplayDelay(delay, 0f);
	}

	public void DisplayDelay(float delay, float newParticlesSeconds)
	{
		// A piece already waiting keeps the scale it had before it was hidden.
		if (showTimer < 0)
		{
			shownScale = transform.localScale;
		}
		showTimer = delay;
		particlesSeconds = newParticlesSeconds;
		transform.localScale = Vector3.zero;
	}

	public void DisplayParticles(GameObject prefab)
	{
		particlesPrefab = prefab;
	}

	void Update()
	{
		if (showTimer >= 0)
		{
			showTimer -= Time.deltaTime;
			if (showTimer < 0)
			{
				Show();
			}
		}
		else if (particles != null)
		{
			particlesSeconds -= Time.deltaTime;
			if (particlesSeconds <= 0)
			{
				RemoveParticles();
				enabled = false;
			}
		}
	}

	void Show()
	{
		transform.localScale = shownScale;
		if (particlesPrefab != null && particlesSeconds > 0)
		{
			particles = Pooler.Instantiate(particlesPrefab);
			particles.transform.SetParent(transform, false);
			particles.transform.localPosition = Vector3.zero;
		}
		if (particles == null)
		{
			enabled = false;
		}
	}

	void RemoveParticles()
	{
		if (particles != null)
		{
			Pooler.Destroy(particles);
			particles = null;
		}
	}

	public void Despawn()
	{
		if (showTimer >= 0)
		{
			transform.localScale = shownScale;
		}
		showTimer = -1f;
		RemoveParticles();
		particlesPrefab = null;
		enabled = false;
	}
}
