/*
 * Reuses copies of prefabs. Instantiate takes a free copy made from the same prefab with the same
 * pool type if one exists; otherwise it clones the prefab and records the clone's prefab and type
 * in pooled. Destroy puts recorded copies back in free, inactive and unparented. DestroyUnpooled
 * and ClearFreePool remove copies from both collections and destroy them outright.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates and destroys game objects. Copies of a prefab made here are kept when destroyed, inactive,
/// and handed out again for the same prefab and pool type until their free pool is cleared.
/// </summary>
public static class Pooler
{
	public enum PoolType { NonBattleOnly, BattleOnly }

	class Pooled
	{
		public GameObject prefab;
		public PoolType type;
	}

	static Dictionary<GameObject, Pooled> pooled = new Dictionary<GameObject, Pooled>();
	static List<GameObject> free = new List<GameObject>();

	public static GameObject NewGameObject()
	{
		return new GameObject();
	}

	public static GameObject NewGameObject(string name)
	{
		GameObject gameObject = new GameObject();
		gameObject.name = name;
		return gameObject;
	}

	public static GameObject Instantiate(GameObject prefab)
	{
		return Instantiate(PoolType.NonBattleOnly, prefab);
	}

	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		return Instantiate(PoolType.NonBattleOnly, prefab, position, rotation);
	}

	public static GameObject Instantiate(PoolType type, GameObject prefab)
	{
		return Instantiate(type, prefab, prefab.transform.position, prefab.transform.rotation);
	}

	public static GameObject Instantiate(PoolType type, GameObject prefab, Vector3 position, Quaternion rotation)
	{
		// The null test skips free entries that Unity has destroyed elsewhere, which compare equal
		// to null; they stay in free until ClearFreePool, for either type, removes them.
		GameObject gameObject = free.Find(g => g != null && pooled[g].prefab == prefab && pooled[g].type == type);
		if (gameObject != null)
		{
			free.Remove(gameObject);
			gameObject.transform.position = position;
			gameObject.transform.rotation = rotation;
			// Destroy left this copy inactive, so it takes the prefab's own active state, as a
			// fresh clone would.
			gameObject.SetActive(prefab.activeSelf);
			return gameObject;
		}
		gameObject = Object.Instantiate(prefab, position, rotation);
		pooled[gameObject] = new Pooled { prefab = prefab, type = type };
		return gameObject;
	}

	/// <summary>
	/// Pools a copy made here; anything else is destroyed. Null is ignored.
	/// </summary>
	public static void Destroy(GameObject gameObject)
	{
		if (gameObject == null)
			return;
		if (!pooled.ContainsKey(gameObject))
		{
			Object.Destroy(gameObject);
			return;
		}
		// A copy already in free is not added again, so destroying it twice cannot hand the same
		// object to two callers.
		if (free.Contains(gameObject))
			return;
		gameObject.SetActive(false);
		// Unparenting keeps the pooled copy alive if its former parent is later destroyed.
		gameObject.transform.SetParent(null);
		free.Add(gameObject);
	}

	public static void DestroyUnpooled(GameObject gameObject)
	{
		if (gameObject == null)
			return;
		pooled.Remove(gameObject);
		free.Remove(gameObject);
		Object.Destroy(gameObject);
	}

	public static void ClearFreePool(PoolType type)
	{
		foreach (GameObject gameObject in free.FindAll(g => g == null || pooled[g].type == type))
		{
			free.Remove(gameObject);
			pooled.Remove(gameObject);
			if (gameObject != null)
				Object.Destroy(gameObject);
		}
	}
}
