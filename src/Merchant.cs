using UnityEngine;

/// <summary>
/// The merchant. It keeps nothing in the save, so a save's reset leaves nothing of it to clear.
/// </summary>
public class Merchant : MonoBehaviour
{
	public void Reset(PlayerSaveData playerSaveData)
	{
	}
}
