/*
 * Overlay that lists season reward tiers. Show stores the items manager, the tier data and the
 * close callback, fills a scrolling list with one RewardTier per tier, and wires the close and
 * hide buttons. Clicking an item inside a tier shows its icon, name and stats in a bottom panel.
 * Hide tears down the tier objects and icons, hides that panel and then calls the close callback.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

using System.Collections.Generic;
using System;

public class SeasonRewardsOverlay : MonoBehaviour
{
    public GameObject 	rewardItemPrefab;
    public ScrollingList scrollingList;
	public Button	closeButton;

	public GameObject 	bottomPanel;
	public FramedIcon 	selectedItem;
    public TextMeshProUGUI selectedName;
    public TextMeshProUGUI selectedStats;
	public Button 		hideSelectedButton;

	private ItemsManager 			itemsManager;
	private List<RewardTierData> 	rewardTiers 		= new List<RewardTierData>();
	private Action 					onClosed;


	private List<RewardTier> 		rewardTierObjects	= new List<RewardTier>();

    public void Show(ItemsManager newManager, List<RewardTierData> newRewardTiers, Action closedFunc)
    {
        this.itemsManager = newManager;
        this.rewardTiers = newRewardTiers;
        this.onClosed = closedFunc;

        PopulateRewardTiers();

        ButtonEvents.AddClickEvent(closeButton, Hide);
        ButtonEvents.AddClickEvent(hideSelectedButton, HideItem);
    }

    public void Hide()
    {
        Clear();

        ButtonEvents.RemoveClickEvent(closeButton);
        ButtonEvents.RemoveClickEvent(hideSelectedButton);

		HideItem();

        if (onClosed != null)
        {
            onClosed();
        }
    }

    /// <summary>
    /// Each tier is cleared before its object is destroyed. itemsManager must already be set by
    /// Show, because Clear calls it.
    /// </summary>
    public void Clear()
    {
	    foreach (RewardTier rewardTier in rewardTierObjects)
	    {
			rewardTier.Clear();

            Pooler.DestroyUnpooled(rewardTier.gameObject);
	    }

        rewardTierObjects.Clear();

        itemsManager.ClearIcons();
    }

    private void PopulateRewardTiers()
    {
        Clear();

		List<GameObject> objectList = scrollingList.Populate(rewardTiers.Count);
        // On a count mismatch the method returns before any tier is initialised.
        if (objectList.Count != rewardTiers.Count)
        {
            OurLog.LogWarning("PopulateRewardTiers icons from list, count doesn't match tiers!");
            return;
        }

        for (int i=0; i<rewardTiers.Count; i++)
        {
            RewardTierData rewardTierData   = rewardTiers[i];
			GameObject rewardObject         = objectList[i];

			RewardTier rewardTier           = rewardObject.GetComponent<RewardTier>();
			rewardTier.InitContent(rewardTierData, rewardItemPrefab, itemsManager, (clickedItem) => { ShowItem(clickedItem); });
            rewardTierObjects.Add(rewardTier);
        }
    }

	private void ShowItem(Item showItem)
	{
		Inventory.SetIconFromItem(selectedItem, showItem, true);
		selectedName.text 			= showItem.Name();
		selectedStats.text		    = showItem.StatsString();

		// Re-adds the hide handler, because HideItem removes it each time the panel closes.
		ButtonEvents.AddClickEvent(hideSelectedButton, HideItem);

		bottomPanel.SetActive(true);
	}

	private void HideItem()
	{
		bottomPanel.SetActive(false);

		ButtonEvents.RemoveClickEvent(hideSelectedButton);
	}
}
