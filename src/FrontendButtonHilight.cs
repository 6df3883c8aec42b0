/*
 * Inspector-only holder for a highlight image and a particle prefab.
 */
using UnityEngine;
using UnityEngine.UI;

public class FrontendButtonHilight : MonoBehaviour {
	public Image insertUnderImage;
	public GameObject particlePrefab;
}
