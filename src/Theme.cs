using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A battle scene's look: the geometry prefabs for each layer, the generated scenery components,
/// particles, sun and ambience, and the map's look for the same campaign.
/// </summary>
public class Theme : MonoBehaviour
{
	public MapTheme map;
	public List<ThemeComponent> list = new List<ThemeComponent>();
	public AudioClip backgroundAudio;
	public bool showSun = true;
	public List<GameObject> particlesGround = new List<GameObject>();
	public List<GameObject> particlesScene = new List<GameObject>();
	public List<GameObject> prefabGround = new List<GameObject>();
	public List<GameObject> prefabHills = new List<GameObject>();
	public List<GameObject> prefabMountains = new List<GameObject>();
	public List<GameObject> prefabMountainsBack = new List<GameObject>();
	public List<GameObject> prefabSky = new List<GameObject>();
}
