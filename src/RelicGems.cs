/*
 * Panel for trading relics for gems. A slider from 1 to the number of relics offered picks how
 * many, and the plus and minus buttons move it by one. The cost from
 * relicsManager.GemsCostForRelics shows green when the player has enough gems and grey otherwise.
 * While the panel is available, Update polls the slider and refreshes the texts only when its
 * whole-number value changes. Confirm passes the chosen count to the callback and hides the panel,
 * or opens the shop when gems fall short.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RelicGems : MonoBehaviour
{
	public PlayerData		playerData;
	public RelicsManager	relicsManager;
	public FrontendNavigation 	navigation;

	public Slider     		gemsSlider;
	public TextMeshProUGUI 	relicsCountText;
	public TextMeshProUGUI 	gemsCountText;
	public Button 			gemsConfirm;
	public Button 			minusButton;
	public Button 			plusButton;

    private Action<int>     onConfirm;

    private int	      		maxRelics           = 0;
    private bool       		available			= false;
	private int             currentCost;
	/// <summary>
	/// The slider never holds -1, so the first CheckSliderValue after Clear always refreshes the
	/// texts.
	/// </summary>
	private int	      		lastValue           = -1;

    public void Show(int numRelics, int numGems, Action<int> confirmFunc)
    {
		Clear();
		
		maxRelics               = numRelics;
        onConfirm               = confirmFunc;

		Init();

		gameObject.SetActive(true);
    }

    public void Hide()
    {
        Clear();

        gameObject.SetActive(false);
    }

	private void Clear()
	{
		maxRelics               = 0;
        onConfirm               = null;

		lastValue				= -1;

		ButtonEvents.RemoveClickEvent(minusButton);
		ButtonEvents.RemoveClickEvent(plusButton);
		ButtonEvents.RemoveClickEvent(gemsConfirm);
	}

	private void Update()
	{
		if (!available)
		{
			return;
		}

		CheckSliderValue();
	}

	private void Init()
	{
		// Init with the number of relics that can be traded in
		playerData      = relicsManager.playerData;

		// With nothing to trade, the slider is pinned to 0, confirm is disabled and no click
		// events are added.
		if (maxRelics <= 0)
		{
			available 	= false;
			SetUnavailable();
			return;
		}

		AddPlusMinusClickEvents();

		SetSlider(maxRelics);
		CheckSliderValue();

		available 		= true;
		gemsConfirm.interactable	= true;
		ButtonEvents.AddClickEvent(gemsConfirm,Confirm);
	}

	private void SetUnavailable()
	{
	    gemsSlider.minValue 		    = 0f;
	    gemsSlider.maxValue 		    = 0f;

		gemsConfirm.interactable 	    = false;
		
		relicsCountText.text		    = 0.ToString();
		
		gemsCountText.text			    = 0.ToString();
		gemsCountText.color			    = Color.grey;
	}

	private void SetSlider(int numRelics)
	{
	    gemsSlider.minValue 		    = 1;
	    gemsSlider.maxValue 		    = numRelics;
	    gemsSlider.value 			    = numRelics;
	}

	private void ChangeSliderValue(int amount)
	{
		int newValue 				    = (int)gemsSlider.value;
		newValue                        = newValue + amount;
		// The slider clamps the assigned value to its range, so minus at 1 or plus at the maximum
		// leaves it unchanged.
		gemsSlider.value			    = newValue;
	}

	private void CheckSliderValue()
	{
		int newValue 			    = (int)gemsSlider.value;
		if (newValue == lastValue)
		{
			return;
		}

		lastValue					= newValue;

		relicsCountText.text 		= newValue.ToString();

		currentCost					= relicsManager.GemsCostForRelics(newValue);
		gemsCountText.text 			= currentCost.ToString();
		
		if (CurrentPlayerGems() >= currentCost)
		{
			gemsCountText.color 	= Color.green;
		}
		else
		{
			gemsCountText.color 	= Color.grey;
		}
	}

	private void Confirm()
	{
		// currentCost is the cost last computed by CheckSliderValue for the current slider value.
		if (CurrentPlayerGems() < currentCost)
		{
			ShowShop();
			return;
		}

		ActivateRelics();
	}

    private void ActivateRelics()
    {
        int numToTrade = (int)gemsSlider.value;

        onConfirm(numToTrade);

        Hide();
    }

	private void AddPlusMinusClickEvents()
	{
		ButtonEvents.AddClickEvent(minusButton, () => { ChangeSliderValue(-1); });
		ButtonEvents.AddClickEvent(plusButton,  () => { ChangeSliderValue( 1); });
	}

	private void ShowShop()
	{
		navigation.ShowScreen("shop");
	}

	private int CurrentPlayerGems()
	{
		return (int)playerData.GetGems();
	}

}
