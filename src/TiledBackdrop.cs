using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Has no behaviour of its own; Start and Update are empty.
/// </summary>
public class TiledBackdrop : MonoBehaviour {
     
	// Use this for initialization
	void Start () {
	}
	
	// Update is called once per frame
	void Update () {
	}
}
