/*
 * Highlights one bottom-bar background by screen name after hiding all four; an unknown name
 * leaves none highlighted.
 */
using UnityEngine;

public class BottomButtons : MonoBehaviour
{
  public GameObject heroesBackground;
  public GameObject inventoryBackground;
  public GameObject achievementsBackground;
  public GameObject shopBackground;

  /// <summary>
  /// The names matched are "heroes", "inventory", "achievements" and "shop".
  /// </summary>
  public void DisplaySelectedBackground(string screenName)
  {
    DisplayNoneSelected();
    switch(screenName)
    {
      case "heroes":
        heroesBackground.SetActive(true);
        break;
      case "inventory":
        inventoryBackground.SetActive(true);
        break;
      case "achievements":
        achievementsBackground.SetActive(true);
        break;
      case "shop":
        shopBackground.SetActive(true);
        break;
      default:
        break;
    }
  }

  public void DisplayNoneSelected()
  {
    heroesBackground.SetActive(false);
    inventoryBackground.SetActive(false);
    achievementsBackground.SetActive(false);
    shopBackground.SetActive(false);
  }
}
