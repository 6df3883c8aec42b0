/*
 * Shows the player's counters in the bar and plays their particle effects, and switches the
 * settings icon, back button and bottom menu row on or off. The three SetValue overloads all lead
 * to the IdleNumber one, which picks the text by data type and formats the value there. Each
 * ShowBackButton call removes the back button's handler before adding its own, and HideBackButton
 * removes it too.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using TMPro;

/// <summary>
/// The top bar over the menus: the player's heroes, stars, gold, gems and keys with their
/// effects, the settings icon, the back button and the bottom row of menu buttons.
/// </summary>
public class NavigationBar : MonoBehaviour
{
	public FrontendNavigation navigation;
	public TextMeshProUGUI heroesText;
	public TextMeshProUGUI starsText;
	public TextMeshProUGUI goldText;
	public TextMeshProUGUI gemsText;
	public TextMeshProUGUI keysText;
	public ParticleSystem starsEffect;
	public ParticleSystem goldEffect;
	public ParticleSystem gemsEffect;
	public ParticleSystem keysEffect;
	public GameObject settingsIcon;
	public GameObject bottomButtons;
	public List<TextMeshProUGUI> textToColorWhenOnline = new List<TextMeshProUGUI>();

	public FrontendButton backButton;
	public FrontendButton dailyButton;
	public FrontendButton heroesButton;
	public FrontendButton inventoryButton;
	public FrontendButton achievementsButton;
	public FrontendButton shopButton;

	public void SetValue(PlayerData.DataType type, int value)
	{
		// An int is cast to IdleNumber here, and a BeardyIdleNumber in the next overload, so every
		// counter is formatted by the same code.
		SetValue(type, (IdleNumber)value);
	}

	public void SetValue(PlayerData.DataType type, BeardyIdleNumber value)
	{
		SetValue(type, (IdleNumber)value);
	}

	public void SetValue(PlayerData.DataType type, IdleNumber value)
	{
		TextMeshProUGUI text = null;
		// A type other than these five leaves text null, so nothing is written. A value whose
		// range is 0 uses ToRoundedString even when scientific notation is on.
		switch (type)
		{
			case PlayerData.DataType.Heroes: text = heroesText; break;
			case PlayerData.DataType.Stars: text = starsText; break;
			case PlayerData.DataType.Gold: text = goldText; break;
			case PlayerData.DataType.Gems: text = gemsText; break;
			case PlayerData.DataType.Keys: text = keysText; break;
		}
		// The settings' scientific notation shows a big number's power of ten: "1.5e9" for 1.5B.
		if (text != null)
			text.text = DataManager.Instance.scientificNotation && value.range > 0 ? value.number.ToString("0.##", CultureInfo.InvariantCulture) + "e" + value.range * 3 : value.ToRoundedString();
	}

	/// <summary>
	/// None of the four effect methods checks its field for null, so each effect must be assigned.
	/// </summary>
	public void PlayStarsEffect()
	{
		starsEffect.Play();
	}

	public void PlayGoldEffect()
	{
		goldEffect.Play();
	}

	public void PlayGemsEffect()
	{
		gemsEffect.Play();
	}

	public void PlayKeysEffect()
	{
		keysEffect.Play();
	}

	public void DisplayIcons(bool showSettings)
	{
		settingsIcon.SetActive(showSettings);
	}

	/// <summary>
	/// This reads activeSelf, so it follows the last DisplayIcons call even while a parent object
	/// is hidden.
	/// </summary>
	public bool ShowingSettings()
	{
		return settingsIcon.activeSelf;
	}

	public void ShowBackButton(bool standalone, FrontendScreen screen)
	{
		// Backing out goes through navigation.GoBack.
		ShowBackButton(standalone, navigation.GoBack);
	}

	public void ShowBackButton(bool standalone, Action onClick)
	{
		// standalone is set on the FrontendButton before the button is shown.
		backButton.standalone = standalone;
		backButton.gameObject.SetActive(true);
		// The handler from an earlier call is removed before the new one is added.
		ButtonEvents.RemoveClickEvent(backButton.GetButton());
		ButtonEvents.AddClickEvent(backButton.GetButton(), onClick);
	}

	public void HideBackButton()
	{
		ButtonEvents.RemoveClickEvent(backButton.GetButton());
		backButton.gameObject.SetActive(false);
	}

	public void ShowBottomButtons()
	{
		bottomButtons.SetActive(true);
	}

	public void HideBottomButtons()
	{
		bottomButtons.SetActive(false);
	}
}
