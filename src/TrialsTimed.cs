/*
 * Runs a screen of trial or timed mission panels plus one gem-costed "use" button. On showing,
 * panels whose mission feature the player has unlocked are shown and initialised, and the rest are
 * hidden. With exactly one unlocked panel it is opened straight away; with more, each panel's
 * button toggles it open and closes the others. The use button is recomputed whenever an unlocked
 * panel's availability changes and after every purchase. Clear detaches all click and availability
 * callbacks so that Showing can rebuild them cleanly.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

public class TrialsTimed: MonoBehaviour
{
    public PlayerData playerData;
    public DataManager dataManager;
    public MissionsManager missions;
    public MissionsManager.Modes gameMode = MissionsManager.Modes.Trials;
    public FrontendNavigation navigation;
    public FrontendScreen screen;
    public List<TrialPanel> panels = new List<TrialPanel>();
    public TMPro.TextMeshProUGUI useCostText;
    public UnityEngine.UI.Button useButton;
    public string useInterval;
    /// <summary>
    /// Guards Showing against running twice without a Clear in between; Clear sets it back to
    /// false.
    /// </summary>
    private bool shown = false;

    private void Awake()
    {
        this.AddShowingHidingCallbacks();
    }

    private void AddShowingHidingCallbacks()
    {
        // This local hides the screen field; callbacks go to the FrontendScreen on this object,
        // while the field is what InitPanels passes to each panel.
        FrontendScreen screen = this.GetComponent<FrontendScreen>();
        if (screen != null)
        {
            screen.AddShowingCallback(this.Showing, true);
            screen.AddHidingCallback(this.Clear);
        }
    }

    public void Showing()
    {
        if (this.shown)
        {
            return;
        }
        // Clearing first removes handlers and open state left from an earlier showing, so
        // callbacks are not registered twice.
        this.Clear();
        this.shown = true;
        this.InitPanels();
        this.SetupButton();
        this.AddButtonClickEvents();
    }

    public void Clear()
    {
        this.ResetPanels();
        this.RemoveButtonClickEvents();
        this.RemoveAvailabilityCallbacks();
        this.shown = false;
    }

    /// <summary>
    /// Counts the panels available to the player (PanelAvailable) whose mission is open (IsAvailable).
    /// </summary>
    public int NumberAvailable()
    {
        int available = 0;
        for (int tabIndex = 0; tabIndex < this.panels.Count; tabIndex++)
        {
            var panel = this.panels[tabIndex];
            if (this.PanelAvailable(panel) && panel.IsAvailable())
            {
                available++;
            }
        }
        return available;
    }

    private bool PanelAvailable(TrialPanel panel)
    {
        if (this.playerData.FeatureAvailable(panel.missionId))
        {
            return true;
        }
        return false;
    }

    private void InitPanels()
    {
        int panelsAvailable = 0;
        // tabIndex is the position in the full list, hidden panels included, so indices can skip:
        // with only panels 0 and 2 unlocked, Init gets 0 and 2.
        for (int tabIndex = 0; tabIndex < this.panels.Count; tabIndex++)
        {
            var panel = this.panels[tabIndex];
            if (!this.PanelAvailable(panel))
            {
                panel.gameObject.SetActive(false);
                continue;
            }

            panel.gameObject.SetActive(true);
            panel.Init(tabIndex, this.screen);
            panelsAvailable += 1;
        }
        // Hooks SetupButton to every unlocked panel, so the use button's state follows
        // availability changes.
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            panel.SetAvailabilityChangedCallback(this.SetupButton);
        }
        // A lone unlocked panel is opened directly; AddButtonClickEvents then gives it no toggle
        // handler.
        if (panelsAvailable == 1)
        {
            // Find returns the first unlocked panel, which is the only one in this branch.
            var panel = this.panels.Find(this.PanelAvailable);
            this.SetPanelOpened(panel);
        }
    }

    private void RemoveAvailabilityCallbacks()
    {
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            panel.RemoveAvailabilityChangedCallback(this.SetupButton);
        }
    }

    private void ResetPanels()
    {
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            this.SetPanelClosed(panel);
            panel.Clear();
        }
    }

    private void SetPanelClosed(TrialPanel panel)
    {
        panel.SetClosed();
    }

    private void SetPanelOpened(TrialPanel panel)
    {
        panel.SetOpened();
    }

    private void OpenPanel(TrialPanel panel)
    {
        // The opened panel's list index is passed to every other unlocked panel's Close;
        // ClosePanel passes -1 because no panel is opening.
        int index = this.panels.IndexOf(panel);
        foreach (var each in this.panels)
        {
            if (!this.PanelAvailable(each))
            {
                continue;
            }
            if (each == panel)
            {
                each.Open();
            }
            else
            {
                each.Close(index);
            }
        }
    }

    private void ClosePanel()
    {
        // Closes every panel in the list, locked ones included.
        foreach (var panel in this.panels)
        {
            panel.Close(-1);
        }
    }

    private void AddButtonClickEvents()
    {
        int panelsAvailable = 0;
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            panelsAvailable += 1;
        }

        // With zero or one unlocked panel there is nothing to toggle between, so no handlers are
        // attached.
        if (panelsAvailable <= 1)
        {
            return;
        }
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            var thePanel = panel;
            ButtonEvents.AddClickEvent(panel.buttonComponent, () =>
            {
                this.ClickedPanel(thePanel);
            });
        }
    }

    private void RemoveButtonClickEvents()
    {
        foreach (var panel in this.panels)
        {
            // Runs over all panels, not just unlocked ones, so every panel button's handler is
            // removed.
            ButtonEvents.RemoveClickEvent(panel.buttonComponent);
        }
    }

    private void ClickedPanel(TrialPanel panel)
    {
        // Clicks are ignored while any unlocked panel is mid-transition, so open and close
        // animations cannot overlap.
        if (this.PanelsTransitioning())
        {
            return;
        }
        if (panel.opened)
        {
            this.ClosePanel();
        }
        else
        {
            this.OpenPanel(panel);
        }
    }

    private bool PanelsTransitioning()
    {
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            if (panel.Transitioning())
            {
                return true;
            }
        }
        return false;
    }

    private int UseGemsCost(MissionsManager.Modes mode)
    {
        // Each mode reads its own cost from the integer constants; any other mode costs 0.
        if (mode == MissionsManager.Modes.Trials)
        {
            return DataManager.IntConstants["G_TrialsRefreshNow"];
        }
        else if (mode == MissionsManager.Modes.Timed)
        {
            return DataManager.IntConstants["G_TimedMissionsOpenNow"];
        }
        return 0;
    }

    /// <summary>
    /// Example: cost 50 and 30 gems gives grey text and an enabled button that opens the shop; cost
    /// 50 and 80 gems with every unlocked panel returning true from Available gives green text and
    /// a disabled button with its handler removed.
    /// </summary>
    private void SetupButton()
    {
        int useGemsCost = this.UseGemsCost(this.gameMode);
        this.useCostText.text = useGemsCost.ToString();
        int playerGems = (int)this.playerData.GetGems();
        bool notEnoughGems = false;
        if (playerGems >= useGemsCost)
        {
            this.useCostText.color = Color.green;
        }
        else
        {
            notEnoughGems = true;
            this.useCostText.color = Color.grey;
        }

        bool anyPanelUnplayed = false;
        foreach (var panel in this.panels)
        {
            if (!this.PanelAvailable(panel))
            {
                continue;
            }
            // A single unlocked panel whose Available returns false is enough to make the button
            // usable.
            if (!panel.Available())
            {
                anyPanelUnplayed = true;
                break;
            }
        }
        // When gems are short the button stays enabled, but it leads to the shop instead of
        // spending.
        if (anyPanelUnplayed || notEnoughGems)
        {
            this.useButton.interactable = true;
            if (notEnoughGems)
            {
                ButtonEvents.AddClickEvent(this.useButton, this.ShowShop);
            }
            else
            {
                ButtonEvents.AddClickEvent(this.useButton, this.ClickedButton);
            }
        }
        else
        {
            this.useButton.interactable = false;
            ButtonEvents.RemoveClickEvent(this.useButton);
        }
    }

    private void ClickedButton()
    {
        // Gems are deducted first, labelled "Refresh " plus the mode name.
        this.playerData.RemoveGems(this.UseGemsCost(this.gameMode), "Refresh " + this.gameMode.ToString());
        foreach (var panel in this.panels)
        {
            // Trials clears each panel's played record; Timed records each mission as opened. This
            // applies to every panel, locked or not, before that panel refreshes.
            if (this.gameMode == MissionsManager.Modes.Trials)
            {
                this.playerData.RemoveRecordedMissionPlayed(panel.missionId);
            }
            else if (this.gameMode == MissionsManager.Modes.Timed)
            {
                this.playerData.RecordMissionOpened(panel.missionId);
            }
            panel.Refresh();
        }
        // Saving happens once after all changes; SetupButton then recomputes colour and handlers
        // with the reduced gem count.
        this.dataManager.Save();
        this.SetupButton();
    }

    private void ShowShop()
    {
        this.navigation.ShowScreen("shop");
    }
}
