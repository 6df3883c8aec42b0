/*
 * Shows a star rating: the first numStars images get the active sprite and the rest get the
 * inactive one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class HeroIconStars : MonoBehaviour
{
    public Sprite activeSprite;
    public Sprite inactiveSprite;
    public List<Image> list = new List<Image>();

    public void SetNumberStars(int numStars)
    {
        for (int i = 0; i < list.Count; i++)
        {
            Image img = list[i];

            // With 5 images and numStars 3, indices 0 to 2 are active and 3 to 4 inactive, while 0
            // leaves every star inactive.
            if (i > numStars - 1)
                AssetsManager.SetSprite(img, inactiveSprite);
            else
                AssetsManager.SetSprite(img, activeSprite);
        }
    }
}
