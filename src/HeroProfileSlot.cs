using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One equipment slot button on the hero profile: its slot type ("Weapon", "OH", ...), the icon
/// of the item worn there and the "new" marker.
/// </summary>
public class HeroProfileSlot : MonoBehaviour
{
	public string type = string.Empty;
	public Button button;
	public FramedIcon item;
	public TextMeshProUGUI newText;
}
