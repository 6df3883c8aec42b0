/*
 * Holds a map theme's tint and line colours and its prefab lists for pieces, rare pieces, roads
 * and clouds, as serialised fields.
 */
using System.Collections.Generic;
using UnityEngine;

public class MapTheme : MonoBehaviour 
{
	public Color tint = Color.white;
	public Color line = Color.red;

	public List<GameObject> piecePrefabs = new List<GameObject>();
	public List<GameObject> rarePiecePrefabs = new List<GameObject>();
	public List<GameObject> roadPiecePrefabs = new List<GameObject>();
	public List<GameObject> cloudPrefabs = new List<GameObject>();
}
