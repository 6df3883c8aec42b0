using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The sliding switch beside a ButtonToggle: its Slider at the maximum when on, the minimum when off.
/// </summary>
public class SliderToggle : MonoBehaviour
{
	public void ToggleOn()
	{
		Slider slider = GetComponent<Slider>();
		slider.value = slider.maxValue;
	}

	public void ToggleOff()
	{
		Slider slider = GetComponent<Slider>();
		slider.value = slider.minValue;
	}
}
