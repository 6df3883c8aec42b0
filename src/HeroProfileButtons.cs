using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using EnhancedUI.EnhancedScroller;

/// <summary>
/// The hero bar at the bottom of the hero profile: one cell a hero, tapping it switches the
/// profile to that hero.
/// </summary>
public class HeroProfileButtons : MonoBehaviour, IEnhancedScrollerDelegate
{
	public EnhancedScroller buttonsScroller;
	public HeroButtonCellView cellViewPrefab;
	public HeroProfile heroProfile;
	public HeroesManager heroesManager;
	public ItemsManager itemsManager;
	public PlayerData playerData;
	public float cellSize = 100.0f;

	private List<HeroData> heroes = new List<HeroData>();

	public void Init()
	{
		buttonsScroller.Delegate = this;
		heroes = heroesManager.ListSortedByLevel();
		buttonsScroller.ReloadData();
	}

	public void Clear()
	{
		heroes.Clear();
		buttonsScroller.Init();
	}

	public int GetNumberOfCells(EnhancedScroller scroller)
	{
		return heroes.Count;
	}

	public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
	{
		return cellSize;
	}

	public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
	{
		HeroButtonCellView cell = scroller.GetCellView(cellViewPrefab) as HeroButtonCellView;
		HeroData hero = heroes[dataIndex];
		MelneroPlayerHeroData heroSave = playerData.Hero(hero.id);

		// Reused cells keep their old handler, so it is removed before SetData adds this hero's.
		ButtonEvents.RemoveClickEvent(cell.icon.GetComponent<Button>());
		cell.SetData(hero, heroSave.level, heroSave.evolution, itemsManager.ColorFromRarity(heroSave.rarity), heroProfile.ClickedHero);
		return cell;
	}
}
