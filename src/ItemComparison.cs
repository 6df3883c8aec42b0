/*
 * Drives a side-by-side comparison of the item in a hero slot and a candidate item, and passes
 * equip and upgrade actions to the owning hero profile. The current panel is drawn alone, while
 * the next panel is drawn against the current item. Changing the current item therefore redraws
 * the next one too.
 */
using UnityEngine;
using System;
using System.Collections;
using TMPro;

public class ItemComparison : MonoBehaviour
{
    // references
    public PlayerData playerData;
    public HeroProfile owner;

    public ComparisonItem current;
    public ComparisonItem next;

    public Sprite blankFrame;

    // data
    public HeroProfileSlot slot;

    Action onEquipped = null;

    // public methods

    public void SetSlot(HeroProfileSlot newSlot)
    {
        slot = newSlot;
    }

    /// <summary>
    /// Redraws next against the new item so the two panels stay in step.
    /// </summary>
    public void SetCurrentItem(Item item)
    {
        current.SetItem(item, null);
        next.SetItem(next.item, item);
    }

    public void SetNextItem(Item item)
    {
        Item other = null;
        if (current != null) other = current.item;

        next.SetItem(item, other);
    }

    /// <summary>
    /// Equip a unique next item in the passed-in hero profile
    /// </summary>
    public void EquipItem(Item item)
    {
        // The equip waits for the animation in a coroutine, but onEquipped below runs at once,
        // before that wait ends.
        if (owner != null)
        {
            StartCoroutine(EquipItemInSlot(item));
        }

        if (onEquipped != null) onEquipped();
    }

    public void UpgradeItem(Item item)
    {
        if (owner != null) owner.UpgradeItem(item);

        // After an upgrade only the panel holding that item is redrawn. When it is the current
        // item, the hero's slot is refreshed as well.
        if (item == current.item)
        {
            SetCurrentItem(item);
            if (owner != null) owner.UpdateItemInSlot(item, slot);
        }
        else if (item == next.item)
        {
            SetNextItem(item);
        }
    }

    // IEnumerators ------------------------------------------------

    IEnumerator EquipItemInSlot(Item item)
    {
        // The close button stays disabled for the length of the equip animation.
        owner.DisableEquipOverlayCloseButton();

        yield return new WaitForSeconds(HeroProfile.equipAnimationLength);

        owner.EquipItemInSlot(next.framedIcon, item, slot, true);

        owner.EnableEquipOverlayCloseButton();
    }

    public void AddOnEquippedCallback(Action callback)
    {
        onEquipped = callback;
    }

    /// <summary>
    /// Clears only when this same callback is registered, so a newer registration stays in place.
    /// </summary>
    public void RemoveOnEquippedCallback(Action callback)
    {
        if (onEquipped == callback) onEquipped = null;
    }
}
