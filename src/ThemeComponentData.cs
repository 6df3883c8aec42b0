using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// What a SceneryGenerator places for one theme component: between minItems and maxItems of the
/// prefabs, spread over width along the ground.
/// </summary>
public class ThemeComponentData : MonoBehaviour
{
	public List<GameObject> prefabs = new List<GameObject>();
	public int minItems = 1;
	public int maxItems = 3;
	public float width = 10f;
}
