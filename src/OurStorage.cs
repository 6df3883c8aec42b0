/*
 * Returns Application.persistentDataPath, the folder OurLog writes log.txt to.
 */
using UnityEngine;

public static class OurStorage
{
	public static string persistentDataPath
	{
		get { return Application.persistentDataPath; }
	}
}
