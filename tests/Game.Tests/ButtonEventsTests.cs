/*
 * Tests the static ButtonEvents handler table. A tutorial disables every button, brings back one
 * button's handlers by name, then restores them all. The second test checks that a plain add
 * replaces a button's handlers while a stacking add appends to them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ButtonEventsTests
{
	static Button NewButton(string name)
	{
		GameObject gameObject = new GameObject();
		gameObject.name = name;
		return gameObject.AddComponent<Button>();
	}

	[Fact]
	public void TutorialLocksEveryButtonButItsTargetAndRestoresThem()
	{
		Button heroes = NewButton("HeroesButton");
		Button shop = NewButton("ShopButton");
		List<string> ran = new List<string>();
		ButtonEvents.AddClickEvent(heroes, () => ran.Add("heroes"));
		ButtonEvents.AddClickEvent(shop, () => ran.Add("shop"));

		// As TutorialManager.SetupClicks does for a substep whose ClickToAdvance is "HeroesButton".
		ButtonEvents.DisableClickEvents();
		// A handler added while the buttons are disabled takes the place of shop's earlier one.
		// Only the new one runs after RestoreClickEvents.
		ButtonEvents.AddClickEvent(shop, () => ran.Add("shop again"));
		List<Button> buttons = new List<Button>();
		List<List<Action>> clickFuncLists = new List<List<Action>>();
		// Looks buttons up by name. The matching buttons and their saved handler lists come back
		// through the ref lists, in the same order.
		ButtonEvents.RestoreClickEvent("HeroesButton", ref buttons, ref clickFuncLists);
		Assert.Equal(new[] { heroes }, buttons);
		List<Action> clickFuncs = clickFuncLists[0];
		// The advancing handler removes itself, adds back the saved handlers by stacking, and runs
		// them once. One heroes tap therefore gives "heroes" and then "advance".
		ButtonEvents.AddClickEvent(heroes, () =>
		{
			ButtonEvents.RemoveClickEvent(heroes);
			foreach (Action func in clickFuncs)
				ButtonEvents.AddClickEvent(heroes, func, false);
			foreach (Action func in clickFuncs)
				func();
			ran.Add("advance");
		});
		// While disabled, only the heroes button is active.
		Assert.Equal(1, ButtonEvents.NumActiveClickEvents());

		// The shop tap runs nothing while the buttons are disabled.
		shop.onClick.Invoke();
		heroes.onClick.Invoke();
		Assert.Equal(new[] { "heroes", "advance" }, ran);

		ButtonEvents.RestoreClickEvents();
		ran.Clear();
		shop.onClick.Invoke();
		heroes.onClick.Invoke();
		// After RestoreClickEvents, heroes runs only its re-added "heroes" handler, and "advance"
		// is gone.
		Assert.Equal(new[] { "shop again", "heroes" }, ran);
	}

	[Fact]
	public void AddingReplacesUnlessToldToStackAndNeverRunsAHandlerTwice()
	{
		Button button = NewButton("CampaignButton");
		List<string> ran = new List<string>();
		Action navigate = () => ran.Add("navigate");

		// FrontendButton.GetButton stacks its handler on every call; MainMenu then sets its own.
		ButtonEvents.AddClickEvent(button, navigate, false);
		// The same action stacked twice still runs once: the first tap gives a single "navigate".
		ButtonEvents.AddClickEvent(button, navigate, false);
		button.onClick.Invoke();
		// A plain add drops "navigate". The stacking add after it appends "mode", so the second
		// tap gives "campaign" and then "mode".
		ButtonEvents.AddClickEvent(button, () => ran.Add("campaign"));
		ButtonEvents.AddClickEvent(button, () => ran.Add("mode"), false);
		button.onClick.Invoke();

		Assert.Equal(new[] { "navigate", "campaign", "mode" }, ran);
	}
}
