/*
 * Shows one leaderboard row in a scroller cell, in one of two modes. SetData fills the player row
 * and hides the control button. The control setters instead hide the row and reuse one button and
 * label for previous, next, jump or a plain message. Each control setter and Hide first drop the
 * button's old click handler, so a cell shown again never keeps a handler from its last use.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One row of the leaderboard list: a player's rank, score, name and heroes, or one of the
/// control rows (previous page, next page, jump to the player) or a message.
/// </summary>
public class LeaderboardCellView : EnhancedUI.EnhancedScroller.EnhancedScrollerCellView
{
	public GameObject playerRow;
	public TextMeshProUGUI rankText;
	public TextMeshProUGUI nameText;
	public List<HeroIcon> heroIcons = new List<HeroIcon>();
	public Image background;
	public Color playerColor = Color.yellow;
	public Color otherColor = Color.white;
	public Button controlButton;
	public TextMeshProUGUI messageText;
	public GameObject busyIndicator;

	public void SetData(LeaderboardData data, Leaderboard.LeaderboardType type, string playerProfileId, HeroesManager heroesManager, ItemsManager itemsManager)
	{
		ShowRow(true);
		rankText.text = Leaderboard.RankWithScoreString(data.playerRank, data.playerScore, type, false, true);
		nameText.text = data.playerName;
		// The player's own row is told apart by comparing profile ids and gets playerColor.
		background.color = data.profileId == playerProfileId ? playerColor : otherColor;

		// Icons past the row's hero count, or for an unknown hero id (null in data), are hidden;
		// levels, evolution and rarity are read at the same index because they run parallel to
		// data.
		for (int i = 0; i < heroIcons.Count; ++i)
		{
			HeroIcon icon = heroIcons[i];
			icon.Clear();
			HeroData hero = i < data.heroes.data.Count ? data.heroes.data[i] : null;
			icon.gameObject.SetActive(hero != null);
			if (hero != null)
				icon.Init(hero, false, data.heroes.levels[i], data.heroes.evolution[i], data.heroes.rarity[i], itemsManager, false);
		}
	}

	public void SetClickPrevious(Action onClick)
	{
		SetControl(Localisation.LocString("LEADERBOARD_PREVIOUS"), onClick);
	}

	public void SetClickNext(Action onClick)
	{
		SetControl(Localisation.LocString("LEADERBOARD_NEXT"), onClick);
	}

	public void SetClickJump(Action onClick)
	{
		SetControl(Localisation.LocString("LEADERBOARD_JUMP"), onClick);
	}

	public void SetMessage(string message)
	{
		// A message row passes a null action, so its button gets no click handler.
		SetControl(Localisation.LocString(message), null);
	}

	public void Hide()
	{
		ShowRow(false);
		controlButton.gameObject.SetActive(false);
		ButtonEvents.RemoveClickEvent(controlButton);
	}

	public void ShowBusy()
	{
		busyIndicator.SetActive(true);
	}

	public void HideBusy()
	{
		busyIndicator.SetActive(false);
	}

	void SetControl(string text, Action onClick)
	{
		ShowRow(false);
		controlButton.gameObject.SetActive(true);
		messageText.text = text;
		ButtonEvents.RemoveClickEvent(controlButton);
		if (onClick != null)
			ButtonEvents.AddClickEvent(controlButton, onClick);
	}

	void ShowRow(bool show)
	{
		playerRow.SetActive(show);
		if (show)
			controlButton.gameObject.SetActive(false);
	}
}
