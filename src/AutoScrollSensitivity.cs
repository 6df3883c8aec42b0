/*
 * Each time this is enabled, it sets the ScrollRect on the same object to a scroll sensitivity of
 * 50.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent (typeof (ScrollRect))]
public class AutoScrollSensitivity : MonoBehaviour
{
  private static readonly int ScrollSensitivity = 50;

  void OnEnable()
  {
    ScrollRect theScroll = GetComponent<ScrollRect>();
    if(theScroll != null)
    {
      theScroll.scrollSensitivity = ScrollSensitivity;
    }
  }
}
