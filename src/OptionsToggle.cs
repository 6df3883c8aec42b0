/*
 * Wraps a ButtonToggle for an options row: callbacks are registered on it or removed from it, and
 * SetInitialState calls ToggleOn or ToggleOff to set its starting state.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsToggle : MonoBehaviour
{
    public ButtonToggle     button;

    public void OnToggled(Func<bool, bool> onToggled)
    {
        button.OnToggled(onToggled);
    }

    public void RemoveOnToggled()
    {
        button.RemoveOnToggled();
    }

    public void SetInitialState(bool isOn)
    {
        if (isOn)
        {
            button.ToggleOn();
        }
        else
        {
            button.ToggleOff();
        }
    }
}
