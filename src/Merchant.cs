using UnityEngine;

/// <summary>
/// The merchant. It keeps no record in the save: its wares are rolled from the alternate
/// (C_MerchantGrade) tables when generated, so resetting a save leaves nothing of it to clear.
/// </summary>
public class Merchant : MonoBehaviour
{
	public void Reset(PlayerSaveData playerSaveData)
	{
		OurLog.Log("Merchant reset for " + PlayerData.GetPlayerName(playerSaveData));
	}
}
