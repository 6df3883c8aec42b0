/*
 * A two-state button that swaps its image between on and off sprites, copies its state to an
 * optional SliderToggle and reports clicks through one registered callback.
 */
using UnityEngine;

public class ButtonToggle : MonoBehaviour
{
  public Sprite on;
  public Sprite off;
  public bool initiallyOn;
  public SliderToggle slider;
  public bool isOn = false;
  public UnityEngine.UI.Button ourButton;

  private System.Func<bool, bool> onToggled;
  private bool beenSet = false;

  private void Start()
  {
    // Without an earlier ToggleOn or ToggleOff, isOn starts opposite initiallyOn so Toggle lands
    // on it and fires the callback; otherwise the set state is reapplied silently.
    if(!beenSet)
    {
      isOn = !initiallyOn;
      Toggle();
    }
    else if(isOn)
    {
      ToggleOn();
    }
    else
    {
      ToggleOff();
    }

    ButtonEvents.AddClickEvent(ourButton, Clicked);
  }

  private void Clicked()
  {
    Toggle();
  }

  public void Toggle()
  {
    if(isOn)
    {
      ToggleOff();
    }
    else
    {
      ToggleOn();
    }

    // Only Toggle, and so a click, notifies; direct ToggleOn and ToggleOff calls do not, and the
    // callback's result is ignored.
    if(onToggled != null)
    {
      onToggled(isOn);
    }
  }

  public void ToggleOff()
  {
    beenSet = true;
    AssetsManager.SetSprite(ourButton.image, off);
    isOn = false;

    if(slider != null)
    {
      slider.ToggleOff();
    }
  }

  public void ToggleOn()
  {
    beenSet = true;
    AssetsManager.SetSprite(ourButton.image, on);
    isOn = true;

    if(slider != null)
    {
      slider.ToggleOn();
    }
  }

  public void OnToggled(System.Func<bool, bool> newOnToggled)
  {
    onToggled = newOnToggled;
  }
  public void RemoveOnToggled()
  {
    onToggled = null;
  }
}
