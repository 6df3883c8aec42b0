/*
 * Drives one profile potion slot for a fixed potion type. Init looks for the battle character's
 * active potion of that type and then shows either an owned potion, as a generated item with its
 * count, or an empty icon. While a potion is active, Update counts its lifetime down every frame,
 * shows the remaining time in place of the count and disables the button. Once the lifetime goes
 * below zero, the slot calls Init again. Clicks go to the optional callbacks passed to Init, or
 * else to the PotionSelector or the shop screen.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ProfilePotion : MonoBehaviour
{
    public HeroProfile          heroProfile;
    public ItemsManager         itemsManager;
    public FrontendNavigation   navigation;

	public Button       button;
	public Image        icon;
	public TextMeshProUGUI 
                        countText;
	public TextMeshProUGUI 
                        headerText;
    public PotionSelector
                        selector;

    public ItemsManager.PotionType 
                        type;

    /// <summary>
    /// The battle character's active potion of this type, or null when none is running. A non-null
    /// value switches the slot into countdown mode.
    /// </summary>
    private CharacterPotion        characterPotion;

    private Item                currentPotion;
    private int                 numPotions;

    private Action<Item>            onClicked;
    private Action                  onClickedEmpty;

    /// <summary>
    /// Clear runs first, so a previously generated item is returned to Pooler and the selector is
    /// hidden before the slot is rebuilt. Omitting the callbacks makes clicks fall back to the
    /// selector and the shop.
    /// </summary>
    public void Init(Action<Item> clickedFunc = null, Action clickedEmptyFunc = null)
    {
        Clear();

        onClicked       = clickedFunc;
        onClickedEmpty  = clickedEmptyFunc;

        BattleCharacter battleCharacter = heroProfile.battleCharacter;
        List<CharacterPotion> potions   = battleCharacter.GetPotions();

        foreach (CharacterPotion potionEntry in potions)
        {
            if (potionEntry.type == type)
            {
                characterPotion         = potionEntry;
                break;
            }
        }

        // This local hides the numPotions field. The field is only set later, by SetPotion.
        int numPotions                  = itemsManager.NumPotionsOfType(type);
        MelneroItemStub potionStub       = itemsManager.PotionStubWithType(type);
        if (potionStub == null || numPotions == 0)
        {
            SetEmpty();
            return;
        }

        // The item is generated only for display. Clear destroys it through Pooler on the next
        // Init.
        Item potion                     = itemsManager.GenerateItemWithStub(potionStub);
        SetPotion(potion, numPotions);
    }

    public void Clear()
    {
        onClicked                       = null;
        onClickedEmpty                  = null;

        characterPotion                 = null;
        numPotions                      = 0;

        if (currentPotion != null)
        {
            Pooler.Destroy(currentPotion.gameObject);
            currentPotion               = null;
        }

        selector.Hide();

        SetEmpty();
    }

    private void Refresh()
    {
        Init();
    }

    private void Update()
    {
        if (characterPotion == null)
        {
            return;
        }

        // Subtracts the frame's elapsed seconds from the potion entry's lifetime, so the countdown
        // text updates every frame.
        characterPotion.lifetime        -= Time.deltaTime;
        SetCountdown();
    }

    private void SetEmpty()
    {
        SetIcon(itemsManager.EmptyPotionIcon(type, ItemsManager.PotionSize.Large));

        // Check if there's a countdown active that hasn't been cleared yet
        if (ShowCountdownIfShould())
        {
            return;
        }

        SetCount(0);
        button.interactable             = true;
        ButtonEvents.AddClickEvent(button, ClickedEmpty);
    }

    private void SetPotion(Item potion, int numPotions)
    {
        this.numPotions                 = numPotions;
        this.currentPotion              = potion;

        SetIcon(currentPotion.LoadIcon());

        // Check if there's a countdown active that hasn't been cleared yet
        if (ShowCountdownIfShould())
        {
            return;
        }

        SetCount(this.numPotions);
        button.interactable             = true;
        ButtonEvents.AddClickEvent(button, Clicked);
    }

    /// <summary>
    /// Returns true while a potion is active, after showing the countdown and making the button
    /// non-interactable. Callers then return before adding a click handler.
    /// </summary>
    private bool ShowCountdownIfShould()
    {
	    if (characterPotion == null)
	    {
	        return false;
	    }

        SetCountdown();
        button.interactable             = false;
        return true;
    }

    private void SetCount(int count)
    {
        countText.text                  = count.ToString();
    }

    private void SetIcon(Sprite newSprite)
    {
        if (newSprite == null)
        {
            return;
        }

        AssetsManager.SetSprite(icon, newSprite);
    }

    private void SetCountdown()
    {
        // Below zero, Init rebuilds the slot from the character's potion list and the owned count.
        if (characterPotion.lifetime < 0f)
        {
            Init();
            return;
        }

        string countdownString		= TimeManager.TimeStringFromSeconds(characterPotion.lifetime, true);
        countText.text				= countdownString;
    }

    private void Clicked()
    {
        if (onClicked != null)
        {
            onClicked(currentPotion);
            return;
        }

        // With no onClicked callback, the selector opens for this type and reuses the header text
        // as its heading.
        selector.Show(type, headerText.text);
    }

    private void ClickedEmpty()
    {
        if (onClickedEmpty != null)
        {
            onClickedEmpty();
            return;
        }

        navigation.ShowScreen("shop");
    }
}
