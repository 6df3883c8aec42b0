using UnityEngine;

/// <summary>
/// Plays the ParticleSystem once the watched transform's x scale reaches parentScaleTrigger. With
/// no parent, it plays at once.
/// </summary>
public class ActivateWhenParentIsScaledUp : MonoBehaviour {

	public float parentScaleTrigger;
	private ParticleSystem particles;
	private Transform parent;
	private bool nothingToDo;

	// Use this for initialization
	void OnEnable () {
		particles = GetComponent<ParticleSystem>(); // cache the particle system
		parent = null;

		// Are we a piece of confetti?
		if(transform.parent != null)
		{
			// We are a confetti piece, so avoid the transitionLayer! (This is a hack)
			if(transform.parent.parent != null)
			{
				parent = transform.parent.parent;
			}
			else
			{
				parent = transform.parent;
			}
		}
	}
	
	// Update is called once per frame
	void Update () {
		if(nothingToDo)
			return;

		if (parent != null && parent.transform != null && parent.transform.localScale.x < parentScaleTrigger) {
			particles.Stop();
		} else { // animate unless the stamp is still too small
			particles.Play(); // notes: I think Burst could be better, such as a 10s emission time and 32 concurrent max particles, but we'll keep the same emission system at first
			// Latch so Play runs only once per enable. OnDisable resets it.
			nothingToDo = true;
		}
	}

	void OnDisable()
	{
		nothingToDo = false;
	}
}
