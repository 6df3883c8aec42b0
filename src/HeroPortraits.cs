/*
 * Groups the 3D hero portraits so they can be cleared together and the whole panel hidden or
 * shown.
 */
using UnityEngine;
using System.Collections.Generic;

public class HeroPortraits : MonoBehaviour {
  public List<HeroPortrait3D> portraits = new List<HeroPortrait3D>();

  //------------
  public void Clear() {
    foreach (HeroPortrait3D next in portraits) {
      next.Clear();
    }

    gameObject.SetActive(false);
  }

  //------------
  public void Show() {
    gameObject.SetActive(true);
  }
}
