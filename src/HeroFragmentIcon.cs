/*
 * Inspector-only holder for a hero Image; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class HeroFragmentIcon : MonoBehaviour {
	public Image heroIcon;
}
