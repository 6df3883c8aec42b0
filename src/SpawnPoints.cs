using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The places in the battle scene where characters stand: heroes on the left, enemies or the
/// opposing heroes on the right. Character i stands at point i (wrapping round); in a boss
/// encounter the character at bossIndex stands apart at the boss point.
/// </summary>
public class SpawnPoints : MonoBehaviour
{
	[Serializable]
	public class SpawnPoint
	{
		public Transform transform;
	}

	public enum SpawnPointsType
	{
		Left,
		Right
	}

	public enum SpawnPointsCharacterType
	{
		Hero,
		Enemy
	}

	public List<Transform> left = new List<Transform>();
	public List<Transform> right = new List<Transform>();
	public Transform boss;
	public int bossIndex;
	public Transform chest;

	Dictionary<Transform, SpawnPoint> points = new Dictionary<Transform, SpawnPoint>();

	SpawnPoint PointFor(Transform point)
	{
		if (!points.ContainsKey(point)) {
			SpawnPoint spawnPoint = new SpawnPoint();
			spawnPoint.transform = point;
			points[point] = spawnPoint;
		}
		return points[point];
	}

	public List<SpawnPoint> GetSpawnPoints(SpawnPointsType type)
	{
		List<SpawnPoint> list = new List<SpawnPoint>();
		foreach (Transform point in type == SpawnPointsType.Left ? left : right) {
			list.Add(PointFor(point));
		}
		return list;
	}

	/// <summary>
	/// One point for every entry of characters, empty entries included.
	/// </summary>
	public List<SpawnPoint> SpawnPointForCharacters(List<CharacterData> characters, List<int> levels, SpawnPointsType type, SpawnPointsCharacterType characterType, bool bossEncounter = false)
	{
		List<SpawnPoint> all = GetSpawnPoints(type);
		List<SpawnPoint> list = new List<SpawnPoint>();
		for (int i = 0; i < characters.Count; i++) {
			if (bossEncounter && i == bossIndex && boss != null) {
				list.Add(PointFor(boss));
			} else {
				list.Add(all[i % all.Count]);
			}
		}
		return list;
	}

	/// <summary>
	/// A new object at the chest point, each call; the caller destroys it.
	/// </summary>
	public Transform SpawnPointForChest()
	{
		GameObject point = Pooler.NewGameObject("ChestSpawnPoint");
		point.transform.SetParent(chest.parent, false);
		point.transform.localPosition = chest.localPosition;
		point.transform.localRotation = chest.localRotation;
		point.transform.localScale = chest.localScale;
		return point.transform;
	}
}
