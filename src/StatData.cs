using UnityEngine;

/// <summary>
/// One row of the stats sheet: a stat's id, group, name, description and colour.
/// </summary>
public class StatData : MonoBehaviour
{
	public string statId = string.Empty;
	public int groupId = -1;
	public string statName = string.Empty;
	public string description = string.Empty;
	public Color color = Color.white;

	public void setColorFromHexString(string hex)
	{
		color = ColorHelper.HexToRGB(hex);
	}
}
