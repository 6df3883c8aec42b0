using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// The upgrades screen: a panel for each upgrade not yet active, the static ones first, with its text and cost.
/// Tapping an available one activates it for its cost; the screen is then rebuilt.
/// </summary>
public class Upgrades : MonoBehaviour
{
	public UpgradesManager upgradesManager;
	public ScrollingList list;

	List<GameObject> panels = new List<GameObject>();

	void Awake()
	{
		FrontendScreen screen = GetComponent<FrontendScreen>();
		screen.AddShowingCallback(Init, true);
		screen.AddHidingCallback(Clear);
	}

	void Init()
	{
		Clear();
		List<UpgradeData> upgrades = upgradesManager.GetUpgrades(true, false, true);
		upgrades.AddRange(upgradesManager.GetUpgrades(false, false, false));
		panels = list.Populate(upgrades.Count);
		for (int i = 0; i < panels.Count; i++)
		{
			UpgradeData upgrade = upgrades[i];
			GameObject panel = panels[i];
			panel.name = upgrade.id;
			panel.GetComponentInChildren<TextMeshProUGUI>().text = Localisation.LocString(upgrade.upgradeText) + "\n"
				+ Localisation.LocString(upgrade.costText) + " " + (int)upgrade.requirement;
			Button button = panel.GetComponent<Button>();
			button.interactable = upgradesManager.UpgradeAvailable(upgrade);
			ButtonEvents.AddClickEvent(button, () =>
			{
				upgradesManager.ActivateUpgrade(upgrade);
				Init();
			});
		}
	}

	void Clear()
	{
		foreach (GameObject panel in panels)
		{
			ButtonEvents.RemoveClickEvent(panel.GetComponent<Button>());
			Pooler.Destroy(panel);
		}
		panels.Clear();
	}
}
