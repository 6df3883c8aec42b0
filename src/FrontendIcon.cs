/*
 * Inspector-only holder for one icon Image; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrontendIcon : MonoBehaviour {
	public Image icon;
}
