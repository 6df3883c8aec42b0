/*
 * Lets the player allocate relics to one effect with hold buttons for minus and plus. Pressing a
 * button applies one step at once, and holding it repeats the step on a timer that shortens as
 * steps accumulate. The onChanged callback is asked about each step and can refuse it. Releasing
 * the button, or reaching zero or the cap from owner.MaxNewRelicAllocation, stops the repeat and
 * saves the allocations through the owner.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class RelicAllocation : MonoBehaviour
{
	public Relics							owner;
    public RelicsManager.RelicEffect        type;
    public HoldButton						minusButton;
    public HoldButton						plusButton;
    public TextMeshProUGUI					descriptionText;
    public TextMeshProUGUI					countText;

    private int                             amount;
    private int                             maxAmount;

    private bool                            doIncrement;
    private int                             incrementAmount;
    private float                           incrementTimer;
    private float                           defaultIncrementTimeSeconds	= 0.25f;
    private float                           minIncrementTimeSeconds 	= 0.01f;
    private int                             numIncrements;
    /// <summary>
    /// Sets how fast the repeat delay shrinks; see the formula in Increment.
    /// </summary>
    private int                             incrementThreshold 			= 5;

    private Func<int, bool>                 onChanged;

    public void Init(int newAmount, Func<int, bool> newChanged)
    {
        Clear();

        SetDescriptionText();

        onChanged                           = newChanged;

        AddHoldEvent(minusButton, -1);
        AddHoldEvent(plusButton,   1);

        SetAmount(newAmount);
    }

    public void Clear()
    {
        onChanged                           = null;
        amount                              = 0;
        maxAmount                           = 0;

        SetAmount(amount);

        ButtonEvents.RemoveHoldEvents(minusButton);
        ButtonEvents.RemoveHoldEvents(plusButton);
    }

    private void Update()
    {
        if (!doIncrement)
        {
            return;
        }

        incrementTimer                      -= Time.deltaTime;
        if (incrementTimer <= 0f)
        {
            Increment();
        }
    }

    private void AddHoldEvent(HoldButton button, int changeAmount)
    {
        int amountChange						= changeAmount;
        ButtonEvents.AddHoldEvents(button, () => { StartHold(amountChange); }, () => { EndHold(); });
    }

    /// <summary>
    /// Ignored while a hold is already repeating. The cap is read once, from the amount at the
    /// start of the hold.
    /// </summary>
    private void StartHold(int changeAmount)
    {
        if (doIncrement)
        {
            return;
        }

        maxAmount                               = owner.MaxNewRelicAllocation(amount);

        incrementAmount                         = changeAmount;
        AddAmount(incrementAmount);

        incrementTimer                          = defaultIncrementTimeSeconds;
        numIncrements                           = 0;
        doIncrement                             = true;
    }

    private void EndHold()
    {
        if (!doIncrement)
        {
            return;
        }

        doIncrement = false;

        owner.SaveAllocations();
    }

    private void Increment()
    {
        AddAmount(incrementAmount);
        // Reaching either bound ends the hold, which also saves.
        if (amount <= 0 || amount >= maxAmount)
        {
            EndHold();
            return;
        }

        numIncrements                           += 1;
        // Integer division makes the delay drop in steps. With a threshold of 5, increments 1 to 4
        // give a divisor of 1 and 0.25 s, 5 to 9 give 2 and 0.125 s, and 10 to 14 give 3 and about
        // 0.083 s. At increment 120, 125/5 = 25 gives the 0.01 s floor, and the delay stays there.
        float timeScale                         = defaultIncrementTimeSeconds / ((numIncrements + incrementThreshold) / incrementThreshold);
        if (timeScale < minIncrementTimeSeconds)
        {
            timeScale                           = minIncrementTimeSeconds;
        }
        incrementTimer                          = timeScale;
    }

    /// <summary>
    /// A decrease at zero is dropped before the callback is asked. The callback receives the
    /// change, not the new total, and a false result leaves the amount as it was.
    /// </summary>
    private void AddAmount(int changeAmount)
    {
        if (changeAmount < 0 && amount <= 0)
        {
            return;
        }

        if (!onChanged(changeAmount))
        {
            return;
        }

        amount                                  += changeAmount;
        if (amount < 0)
        {
            amount                              = 0;
        }
        else
        {
	        SetAmount(amount);
        }
    }

    /// <summary>
    /// Sets the value without asking onChanged, so Init and Clear can show a starting value.
    /// </summary>
    public void SetAmount(int newAmount)
    {
        amount                                  = newAmount;
        countText.text                          = amount.ToString();
    }

    private void SetDescriptionText()
    {
	    // Example: a multiplier of 0.157 becomes 15.7 and is shown as (15%) because the cast
	    // truncates. The localisation key is the effect name in upper case followed by _RELICS.
	    float effectMultiplier    				= owner.relicsManager.ActiveRelicsEffectMultiplier(type) * 100f;
	    string effectString         			= Localisation.LocString(type.ToString().ToUpper() + "_RELICS") + " (" + (int)effectMultiplier + "%)";
        descriptionText.text                    = effectString;
    }
}
