using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The "onlinesetup" screen, shown when the player can't play the season yet: they pick at least
/// C_MinimumOnlineHeroes of their unlocked heroes and enter the season with them.
/// </summary>
public class OnlineSetup : MonoBehaviour
{
	public OnlineClient onlineClient;
	public HeroesManager heroesManager;
	public GameObject heroButtonPrefab;
	public Transform heroesContainer;
	public Button startButton;

	private List<HeroData> chosen = new List<HeroData>();

	private void Awake()
	{
		GetComponent<FrontendScreen>().AddShowingCallback(Showing, true);
	}

	private void Showing()
	{
		chosen.Clear();
		for (int i = heroesContainer.childCount - 1; i >= 0; i--)
			Pooler.Destroy(heroesContainer.GetChild(i).gameObject);
		foreach (HeroData hero in heroesManager.ListSortedByLevel(true, false))
		{
			HeroData thisHero = hero;
			GameObject button = Pooler.Instantiate(heroButtonPrefab);
			button.transform.SetParent(heroesContainer, false);
			button.name = hero.id;
			ButtonEvents.AddClickEvent(button.GetComponent<Button>(), () => ClickedHero(thisHero));
		}
		startButton.interactable = false;
		ButtonEvents.AddClickEvent(startButton, ClickedStart);
	}

	private void ClickedHero(HeroData hero)
	{
		if (!chosen.Remove(hero))
			chosen.Add(hero);
		startButton.interactable = chosen.Count >= DataManager.IntConstants["C_MinimumOnlineHeroes"];
	}

	private void ClickedStart()
	{
		startButton.interactable = false;
		onlineClient.EnterOnlineSeason(chosen, onlineClient.ShowMainMenu, null);
	}
}
