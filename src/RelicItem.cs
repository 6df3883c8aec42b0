/*
 * Holds the icon, texts, button and data for one relic entry.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RelicItem : MonoBehaviour
{
	public Image	   	icon;
	public TextMeshProUGUI 	headingText;
	public TextMeshProUGUI 	costText;
	public Button 		button;

    public RelicItemData data;
}
