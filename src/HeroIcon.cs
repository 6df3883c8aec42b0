/*
 * Fills a reusable hero icon with a hero's portrait, rarity-coloured frame, level number and
 * evolution stars. The PlayerData overload looks up the player's level, evolution and rarity for
 * the hero's id and passes them to the main Init. Init only switches the optional overlays on, so
 * Clear must run before an icon is reused for another hero.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class HeroIcon : MonoBehaviour
{
    public Image icon;
    public Image frame;
    public TextMeshProUGUI text;
    public Image checkMark;
    public HeroIconStars stars;
    public GameObject busyPanel;
    public UIHealth healthBar;
    public GameObject freeBanner;
    public HeroData data;

    public void Init(HeroData newData, bool busy, PlayerData playerData, ItemsManager itemsManager, bool freeHero)
    {
        MelneroPlayerHeroData instanceData = playerData.Hero(newData.id);
        Init(newData, busy, (int)instanceData.level, (int)instanceData.evolution, instanceData.rarity, itemsManager, freeHero);
    }

    public void Init(HeroData newData, bool busy, int level, int evolution, ItemsManager.Rarity rarity, ItemsManager itemsManager, bool freeHero)
    {
        data = newData;
        // The GameObject is renamed to the hero id, and Clear restores the name HeroIcon.
        name = data.id;

        AssetsManager.SetSprite(icon, data.LoadPortrait(evolution, busy));
        frame.color = itemsManager.ColorFromRarity(rarity);

        // The busy panel and free banner are optional and may be left unassigned.
        if (busy == true && busyPanel != null)
            busyPanel.SetActive(true);

        if (freeHero == true && freeBanner != null)
            freeBanner.SetActive(true);

        text.text = level.ToString();
        stars.SetNumberStars(evolution);
    }

    public void Clear()
    {
        data = null;
        name = "HeroIcon";

        AssetsManager.SetSprite(icon, null);
        frame.color = Color.white;

        if (busyPanel != null)
            busyPanel.SetActive(false);

        if (freeBanner != null)
            freeBanner.SetActive(false);

        text.text = string.Empty;
        stars.SetNumberStars(0);
    }

}
