/*
 * Holds the scenery generators that SceneManager reads from a ground tile.
 */
using System.Collections.Generic;
using UnityEngine;

public class SceneryChunk : MonoBehaviour {

	public List<SceneryGenerator> generators = new List<SceneryGenerator>();

}
