using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Places the scenery of one theme component on one half of the scene. The seed given to Init
/// decides the picks, so the same seed gives the same scenery; the partner generator on the other
/// half is avoided where the prefabs allow, so the two halves don't repeat. What it places
/// belongs to the scene, which scrolls it.
/// </summary>
public class SceneryGenerator : MonoBehaviour
{
	public int dataIndex = -1;
	public ThemeComponentData data;

	List<int> items = new List<int>();
	int seed;
	SceneManager scene;

	public void Init(int newSeed, SceneManager newScene)
	{
		seed = newSeed;
		scene = newScene;
	}

	public List<GameObject> Generate(SceneryGenerator other)
	{
		List<GameObject> generated = new List<GameObject>();
		items.Clear();
		if (data == null || data.prefabs.Count <= 0) {
			return generated;
		}

		System.Random random = new System.Random(seed);
		int count = random.Next(data.minItems, data.maxItems + 1);
		for (int i = 0; i < count; i++) {
			List<int> choices = new List<int>();
			for (int p = 0; p < data.prefabs.Count; p++) {
				if (other == null || !other.items.Contains(p)) {
					choices.Add(p);
				}
			}
			if (choices.Count <= 0) {
				for (int p = 0; p < data.prefabs.Count; p++) {
					choices.Add(p);
				}
			}
			int index = choices[random.Next(choices.Count)];
			items.Add(index);

			Vector3 position = transform.position + new Vector3((float)random.NextDouble() * data.width, 0, 0);
			GameObject item = Pooler.Instantiate(Pooler.PoolType.BattleOnly, data.prefabs[index], position, transform.rotation);
			if (scene != null) {
				item.transform.SetParent(scene.transform, true);
			}
			generated.Add(item);
		}
		return generated;
	}

	/// <summary>
	/// The halves swap places, so each generator takes the record of what the other placed.
	/// </summary>
	public void SwapItems(SceneryGenerator other)
	{
		List<int> mine = items;
		items = other.items;
		other.items = mine;
	}

	public void Clear()
	{
		items.Clear();
	}
}
