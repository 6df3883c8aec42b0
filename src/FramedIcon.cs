using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// An item icon in its frame, with two texts.
/// </summary>
public class FramedIcon : MonoBehaviour
{
	public Image icon;
	public Image equipmentFrame;
	public TextMeshProUGUI text;
	public TextMeshProUGUI textb;
}
