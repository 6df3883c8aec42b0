/*
 * Shows the "while you were away" screen after the game resumes and lets the player collect
 * offline gold and SP. Show loads the costs, grants looted items at once and opens a summary panel
 * (the normal or the lost-progress variant). Its continue button leads to the claim panel, where
 * the totals are split evenly across the claim buttons and each button pays out one share. The
 * free button, and the VIP button for VIP players, are pressed automatically on a timer in Update.
 * Button handlers are removed on each Show and Clear so they do not pile up across showings.
 */
using UnityEngine;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using System;

/// <summary>
/// Summary and claim screen for offline progress, driven by the EncounterDiffs passed to Show.
/// </summary>
public class BattleReturned : MonoBehaviour
{
    // The maximum amount of time we wait for the ad to complete. 4s in seconds.
    private const float adTimeout = 4f;

	/// <summary>
	/// Zone id passed to adManager.WatchAd when an "ad" claim button is used in ad mode.
	/// </summary>
	public string adZoneId = "RETURN_TO_BATTLE";
	public Battle battle;
	public BattleMenu menu;
	public MissionRewards rewards;
	public PlayerData playerData;
	public ShopManager shopManager;
	public AdManager adManager;
	public AnalyticsManager analytics;
    public Shop shopScreen;
	public BattleReturnedLoot lootPanel;
	public BattleReturnedLoot lootLostPanel;
	public GameObject spGoldPanel;
	public GameObject keysBalance;
	public TextMeshProUGUI keysOwnedText;
	public Image keyImage;
	public TextMeshProUGUI keyButtonText;
	public TextMeshProUGUI gemsOwnedText;
	public List<ReturnedButton> buttons = new List<ReturnedButton>();
	public TextMeshProUGUI statGold;
	public TextMeshProUGUI statSP;
	public GameObject continueClaimsButtonContainer;
	public Button continueClaimsButton;
	public GameObject doubleClaimsButtonContainer;
	public Button continueClaimsDoubleButton;
	public Button exitClaimsButton;
	/// <summary>
	/// The three costs are reloaded from DataManager constants on every Show, so these inspector
	/// values only hold until the first showing.
	/// </summary>
	public BeardyInt gemsCost = 0;
	public BeardyInt gemsCostB = 0;
	public BeardyInt keyCost = 0;
	BeardyIdleNumber totalGold = 0;
	BeardyIdleNumber totalSP = 0;
	BeardyIdleNumber splitGold = 0;
	BeardyIdleNumber splitSP = 0;
	BeardyIdleNumber goldClaimed = 0;
	BeardyIdleNumber spClaimed = 0;
	/// <summary>
	/// One share of SP per hero, built in SetAmounts from diffs.heroXPAwarded. ClaimSplitAmount
	/// reads it by the same index as diffs.heroIds.
	/// </summary>
	List<BeardyIdleNumber> splitHeroSP = new List<BeardyIdleNumber>();
	List<BeardyIdleNumber> claimedHeroSP = new List<BeardyIdleNumber>();
	public UIBar guage;

	public bool showing = false;

    public GameObject loadingScreen;

    /// <summary>
    /// Countdown for the pending ad. ClickWatchAd sets it to adTimeout, Reset sets it to zero, and
    /// Update only counts it down while viewingAd is true.
    /// </summary>
    float adTimer = BattleReturned.adTimeout;
    public TimeManager.EncounterDiffs haltedData = null;
    public TimeManager.EncounterDiffs diffs = null;
    public bool showingHalted = false;

	/// <summary>
	/// Callbacks stored by Show. Close runs onComplete, and ExitToMainMenu runs Close and then
	/// onExit, so an exit fires both.
	/// </summary>
	private Action onComplete;
    private Action onExit;
    BeardyBool isVip = false;
    bool viewingAd = false;
    bool freeClicked = false;
    public float autoClickWaitSeconds = 0.8f;
    /// <summary>
    /// Positive while an auto-click is pending. Update fires the click when it reaches zero or
    /// below.
    /// </summary>
    float autoClickTimer = 0f;

    public AudioSource continueButtonSound;
    public AudioSource claimButtonSound;

    /// <summary>
    /// Returns false without changing anything if the screen is already showing, newDiffs is null,
    /// the "Offline" feature is locked, or under one second passed. Reset has to run before isVip
    /// is set, because Reset sets isVip back to false. newHaltedData is read in
    /// ShowAccruedWhileSuspendedPanel without a null check, so it must be non-null.
    /// </summary>
    public bool Show(Snapshot newSnapshot, TimeManager.EncounterDiffs newDiffs, TimeManager.EncounterDiffs newHaltedData, bool progressHalted, Action completeFunc, Action exitFunc)
	{
		if (showing || newDiffs == null) {
			return false;
		}

		if (!playerData.FeatureAvailable("Offline")) {
			return false;
		}

		if (newDiffs.timeTaken < 1) {
			return false;
		}

		gemsCost = DataManager.IntConstants["G_OfflineReturnedA"];
		gemsCostB = DataManager.IntConstants["G_OfflineReturnedB"];
		keyCost = DataManager.IntConstants["C_OfflineReturnedKeys"];
		UpdateGemsOwnedText();
		UpdateKeysOwnedText();

		this.onComplete = completeFunc;
        this.onExit = exitFunc;

		Reset();

		showing = true;
		diffs = newDiffs;
        this.haltedData = newHaltedData;
        this.showingHalted = progressHalted;
        
        // Removes listeners left from an earlier showing before the panels add new ones.
        RemoveContinueButtonClickEvents();
        // Loot is granted here, before any button is pressed, so it is kept even if the player
        // exits.
        ClaimLoot();

		spGoldPanel.SetActive(false);

		ShowAccruedWhileSuspendedPanel();

        isVip = CanVIP();
        RecordMissionCompletedIfShould();
        gameObject.SetActive(true);

		return true;
	}

	/// <summary>
	/// Zeroes the per-showing totals and flags. Used both when opening and when clearing the
	/// screen.
	/// </summary>
	void Reset()
	{
		totalGold = 0;
		totalSP = 0;
		splitGold = 0;
		splitSP = 0;
		goldClaimed = 0;
		spClaimed = 0;

		splitHeroSP.Clear();
		claimedHeroSP.Clear();
        isVip = false;
        viewingAd = false;
        freeClicked = false;
        autoClickTimer = 0f;
        adTimer = 0f;
    }

	/// <summary>
	/// Does nothing unless the screen is showing, so calling it twice is harmless.
	/// </summary>
	public void Clear()
	{
        if (!showing) {
            return;
        }
		showing = false;
        RemoveContinueButtonClickEvents();
        RemoveButtonClickEvents();
		gameObject.SetActive(false);

		Reset();
	}

	/// <summary>
	/// Runs two timers. The ad timer calls AdClosed if the ad has not finished within adTimeout.
	/// The auto-click timer presses "free" first, then, for VIP players only, restarts and presses
	/// "vip" autoClickWaitSeconds later. When the last auto-click is done, all claim buttons get
	/// their input back.
	/// </summary>
	void Update()
	{
        if (viewingAd && adTimer > 0) {
            adTimer -= Time.deltaTime;
            if (adTimer <= 0) {
                AdClosed();
            }
        }

        if (autoClickTimer > 0)
        {
            autoClickTimer -= Time.deltaTime;

            if (autoClickTimer <= 0)
            {
                if (!freeClicked)
                {
                    AutoClickClaimButton("free", true);
                    freeClicked = true;
                    if (isVip)
                    {
                        autoClickTimer = autoClickWaitSeconds;
                    }
                    else
                    {
                        MakeClaimButtonsInteractable();
                    }
                }
                else if (isVip)
                {
                    AutoClickClaimButton("vip", true);
                    MakeClaimButtonsInteractable();
                }
            }
        }
    }

	/// <summary>
	/// Picks lootLostPanel when haltedData.lootFound is positive, otherwise lootPanel. Negative
	/// loot counts are shown as 0. The optional lost-gold, lost-SP and upgrade-prompt texts are
	/// only filled when the panel has them.
	/// </summary>
	void ShowAccruedWhileSuspendedPanel()
	{
		lootPanel.gameObject.SetActive(false);
		lootLostPanel.gameObject.SetActive (false);

		BattleReturnedLoot panel = lootPanel;

		if (haltedData.lootFound > 0) {
			panel = lootLostPanel;
		}

		int lootFound = diffs.lootFound;
		if (lootFound < 0) {
			lootFound = 0;
		}

		panel.timeAwayText.text = TimeManager.TimeStringFromSeconds (diffs.timeTaken);
		panel.lootFoundText.text = ((IdleNumber)lootFound).ToString ();

		if (panel.lootLostText != null) {
			int lostLootFound = haltedData.lootFound;
			if (lostLootFound < 0) {
				lostLootFound = 0;
			}
			panel.lootLostText.text = ((IdleNumber)lostLootFound).ToString ();
		}

        if (panel.spLostText != null)
        {
            panel.spLostText.text = haltedData.xpAwarded.ToRoundedString();
        }
        if (panel.goldLostText != null)
        {
            panel.goldLostText.text = haltedData.goldAwarded.RoundDownSmallNumber().ToString();
        }

        if (panel.upgradePrompt != null)
        {
            if (playerData.InventoryIsFullyUpgraded())
            {
                panel.upgradePrompt.gameObject.SetActive(false);
            }
            else
            {
                panel.upgradePrompt.gameObject.SetActive(true);
            }
        }

        AddAccruedPanelClickEvents(panel);
		panel.gameObject.SetActive(true);

        RunTutorialIfShould(panel);
	}

	/// <summary>
	/// Only checks that a tutorial manager exists. The panel argument is not used.
	/// </summary>
	void RunTutorialIfShould(BattleReturnedLoot panel)
	{
        if (battle.tutorialManager == null)
        {
            return;
        }
		battle.tutorialManager.StartTutorial("FirstOfflineReward");
	}

	/// <summary>
	/// True when either diffs.goldAwarded or diffs.xpAwarded is non-zero. Per-hero SP alone does
	/// not count.
	/// </summary>
	bool HaveAnythingToClaim()
	{
		if (diffs.goldAwarded == 0 && diffs.xpAwarded == 0) {
			return false;
		}

		return true;
	}

	/// <summary>
	/// Records only mission statistics. Gold and SP reach the player solely through claimed
	/// buttons, so any unclaimed shares are not granted on continue or exit.
	/// </summary>
	void ClickedContinueFromClaimPanel()
	{
        continueButtonSound.Play();
        ClaimAllBankedStuff();
        Close();
	}

	void ClickedExitFromClaimPanel()
	{
        continueButtonSound.Play();
		ClaimAllBankedStuff();
		ExitToMainMenu();
	}

	/// <summary>
	/// Skips the claim panel and closes right away when there is no gold or SP to split.
	/// </summary>
	void ClickedContinueFromAccruedPanel()
	{
        continueButtonSound.Play();
		lootPanel.gameObject.SetActive(false);
		lootLostPanel.gameObject.SetActive (false);

		if (!HaveAnythingToClaim()) {
			Close();
			return;
		}

		ShowClaimPanel();
	}

	void ClickedExitFromAccruedPanel()
	{
        continueButtonSound.Play();
        ExitToMainMenu();
	}

	/// <summary>
	/// SetAmounts makes the claim buttons interactable and adds their handlers. The following call
	/// then turns off the Button components, which blocks player input until Update's auto-click
	/// re-enables them.
	/// </summary>
	void ShowClaimPanel()
	{
		SetAmounts();
		spGoldPanel.SetActive(true);

        if (battle.tutorialManager != null)
        {
            battle.tutorialManager.StartTutorial("FirstOfflineReward2");
        }

        autoClickTimer = autoClickWaitSeconds;
        DisableClaimButtons();
        if (doubleClaimsButtonContainer != null)
        {
            doubleClaimsButtonContainer.gameObject.SetActive(true);
        }
        else if (continueClaimsButtonContainer != null)
        {
            continueClaimsButtonContainer.gameObject.SetActive(true);
        }
    }

	void Close()
	{
        menu.HideReturned();
        if (onComplete != null)
        {
            onComplete();
        }
    }

	void ClaimAllBankedStuff()
	{
		battle.Mission.RecordDamage (diffs.damageDealt);
		battle.Mission.RecordEnemyKilled (diffs.enemyCategory, diffs.enemiesKilled, true);
		battle.Mission.RecordBossesKilled (diffs.bossesKilled);
        battle.Mission.RecordMissionsCompleted(diffs.numTimesCompleted, diffs.missionMode);
        battle.Mission.RecordHealing(diffs.healingDealt);
        battle.Mission.RecordKnockdown(diffs.knockdowns);
        battle.UpdateCharactersAfterSPChange();
    }

	/// <summary>
	/// Uses the two-button layout (continue and exit) only when the panel has an exit button and
	/// nothing is to be claimed. Otherwise a single continue button leads on to the claim panel.
	/// </summary>
	void AddAccruedPanelClickEvents (BattleReturnedLoot panel)
	{
		if(panel.exitButton != null && !HaveAnythingToClaim()){
			panel.continueButtonContainer.SetActive (false);
			panel.doubleButtonContainer.SetActive (true);
			ButtonEvents.AddClickEvent(panel.continueDoubleButton, ClickedContinueFromAccruedPanel);
			ButtonEvents.AddClickEvent (panel.exitButton, ClickedExitFromAccruedPanel);
		} else {
			panel.doubleButtonContainer.SetActive (false);
			panel.continueButtonContainer.SetActive (true);
			ButtonEvents.AddClickEvent (panel.continueButton, ClickedContinueFromAccruedPanel);
		}
	}

	/// <summary>
	/// Prefers the continue-and-exit pair when both buttons are assigned, and falls back to the
	/// single continue button. Called after every claim and when there is nothing to split.
	/// </summary>
	void AddClaimPanelButtonClickEvents()
	{
		if (continueClaimsDoubleButton != null && exitClaimsButton != null) {
			continueClaimsDoubleButton.interactable = true;
			exitClaimsButton.interactable = true;
			ButtonEvents.AddClickEvent (continueClaimsDoubleButton, ClickedContinueFromClaimPanel);
			ButtonEvents.AddClickEvent (exitClaimsButton, ClickedExitFromClaimPanel);
		} else {
			if (continueClaimsButton != null) {
				continueClaimsButton.interactable = true;
				ButtonEvents.AddClickEvent (continueClaimsButton, ClickedContinueFromClaimPanel);
			}
		}
	}

	/// <summary>
	/// Hides every continue and exit container and removes their listeners on the claim panel and
	/// on both loot panels.
	/// </summary>
	private void RemoveContinueButtonClickEvents()
	{
		if (continueClaimsButtonContainer != null) {
			continueClaimsButtonContainer.gameObject.SetActive(false);
		}

		if (continueClaimsButton != null) {
			continueClaimsButton.interactable = false;
			ButtonEvents.RemoveClickEvent(continueClaimsButton);
		}

		if (doubleClaimsButtonContainer != null) {
			doubleClaimsButtonContainer.gameObject.SetActive(false);
		}

		if (continueClaimsDoubleButton != null) {
			continueClaimsDoubleButton.interactable = false;
			ButtonEvents.RemoveClickEvent(continueClaimsDoubleButton);
		}

		if (exitClaimsButton != null) {
			exitClaimsButton.interactable = false;
			ButtonEvents.RemoveClickEvent(exitClaimsButton);
		}

		if (lootPanel.continueButtonContainer != null) {
			lootPanel.continueButtonContainer.SetActive (false);
		}

		if (lootPanel.continueButton != null) {
			ButtonEvents.RemoveClickEvent (lootPanel.continueButton);
		}

		if (lootPanel.doubleButtonContainer != null) {
			lootPanel.doubleButtonContainer.SetActive (false);
		}

		if (lootPanel.continueDoubleButton != null) {
			ButtonEvents.RemoveClickEvent (lootPanel.continueDoubleButton);
		}

		if (lootPanel.exitButton != null) {
			ButtonEvents.RemoveClickEvent (lootPanel.exitButton);
		}

		if (lootLostPanel.continueButtonContainer != null) {
			lootLostPanel.continueButtonContainer.SetActive (false);
		}

		if (lootLostPanel.continueButton != null) {
			ButtonEvents.RemoveClickEvent (lootLostPanel.continueButton);
		}

		if (lootLostPanel.doubleButtonContainer != null) {
			lootLostPanel.doubleButtonContainer.SetActive (false);
		}

		if (lootLostPanel.continueDoubleButton != null) {
			ButtonEvents.RemoveClickEvent (lootLostPanel.continueDoubleButton);
		}

		if (lootLostPanel.exitButton != null) {
			ButtonEvents.RemoveClickEvent (lootLostPanel.exitButton);
		}

	}

	public void Hide()
	{
		Clear();
	}

	/// <summary>
	/// Calls ClaimLoopedReward once per looted item. It makes no calls when lootFound is zero or
	/// negative.
	/// </summary>
	void ClaimLoot()
	{
		for (int i = 0; i < diffs.lootFound; i++) {
			battle.ClaimLoopedReward(false, false);
		}
	}

	/// <summary>
	/// Each button is worth total / buttons.Count. For example, 1000 gold and 4 buttons give 250
	/// gold per button, and claiming 3 of them pays 750. If both shares round to zero, every button
	/// is marked unclaimable and the continue buttons are enabled at once.
	/// </summary>
	void SetAmounts()
	{
		totalGold = diffs.goldAwarded;
		totalSP = diffs.xpAwarded;

		statGold.text = goldClaimed.RoundDownSmallNumber().ToString();
		statSP.text = spClaimed.ToRoundedString();

		splitGold = totalGold / buttons.Count;
		splitSP = totalSP / buttons.Count;

		bool shouldDisable = false;
		if (splitGold == 0 && splitSP == 0) {
			shouldDisable = true;
			AddClaimPanelButtonClickEvents ();
		}

		guage.SetSize (0f, totalGold, true);

		for (int i = 0; i < diffs.heroXPAwarded.Count; i++) {
			IdleNumber hero = diffs.heroXPAwarded[i];
			splitHeroSP.Add(hero / buttons.Count);
			claimedHeroSP.Add(0);
		}

		foreach(ReturnedButton returnedButton in buttons)
		{
			returnedButton.claimed.SetActive(false);

			returnedButton.gold.text = splitGold.ToRoundedString();
			returnedButton.sp.text = splitSP.ToRoundedString();

			bool canClaim = true;

			// A button the player cannot afford stays clickable, but its handler opens the shop
			// instead of claiming.
			if (shouldDisable) {
				canClaim = false;
			} else if (returnedButton.type == "gems") {
				returnedButton.buttonText.text = gemsCost.ToString();
				if (playerData.GetGems() < (IdleNumber)gemsCost) {
					canClaim = false;
				}
			} else if (returnedButton.type == "vip") {
				if (!CanVIP()) {
					canClaim = false;
				}
			} else if (returnedButton.type == "unknown") {
				returnedButton.buttonText.text = gemsCostB.ToString();
				if (playerData.GetGems() < (IdleNumber)gemsCostB) {
					canClaim = false;
				}
			} else if (returnedButton.type == "ad") {
				// In key mode the "ad" button costs keys and shows the key icon. The text offset
				// is moved to make room for it.
				if (DataManager.Instance.UseKeysNotAds()){
					returnedButton.buttonText.text = keyCost.ToString();
					keyImage.gameObject.SetActive(true);
					keyButtonText.rectTransform.offsetMin = new Vector2(56, keyButtonText.rectTransform.offsetMin.y);
					if (playerData.GetKeys() < keyCost){
						canClaim = false;
					}
				} else {
					keyImage.gameObject.SetActive(false);
				}
			}

			returnedButton.gold.color = Color.white;
			returnedButton.sp.color = Color.white;

			if (canClaim) {
                returnedButton.claimButton.interactable = true;
                ReturnedButton theButton = returnedButton;
				ButtonEvents.AddClickEvent(returnedButton.claimButton, () => { ClickedButton(theButton);});
			}
			else if (!canClaim) {
                returnedButton.claimButton.interactable = true;
				ReturnedButton theButton = returnedButton;
				// Hides the battle menu while the shop is open. The shop-closed callback checks
				// the cost again and claims only if the player can now afford it. A VIP button
				// also opens the VIP explanation.
				ButtonEvents.AddClickEvent(returnedButton.claimButton, () => {
					battle.menu.gameObject.SetActive(false);
					shopScreen.ShowBattle(() => {
						battle.menu.gameObject.SetActive(true);
						bool canNowClaim = false;
						if (theButton.type == "vip"){
							if (ShopManager.IsVIP()) {
								canNowClaim = true;
							}
						} else if (theButton.type == "gems") {
							int numGems = (int)playerData.GetGems();
							if (numGems >= gemsCost){
								canNowClaim = true;
							}
						} else if (theButton.type == "unknown") {
							int numGems = (int)playerData.GetGems();
							if (numGems >= gemsCostB){
								canNowClaim = true;
							}
						} else if (theButton.type == "ad") {
							if (DataManager.Instance.UseKeysNotAds()){
								int numKeys = playerData.GetKeys();
								if (numKeys >= keyCost){
									canNowClaim = true;
								}
							}
						}
                        if (canNowClaim) {
                            ClickedButton(theButton);
                        }
					});
					if (theButton.type == "vip") {
						shopScreen.ShowVIPExplanation();
					}
				});
			}
		}
	}

	bool CanVIP()
    {
        if (ShopManager.IsVIP())
        {
            return true;
        } else
        {
            return false;
        }
    }

	void RemoveButtonClickEvents()
	{
		foreach (ReturnedButton button in buttons) {
			RemoveButtonClickEvent(button);
		}
	}

	void RemoveButtonClickEvent(ReturnedButton button)
	{
		ButtonEvents.RemoveClickEvent(button.claimButton);
	}

	void ClickedButton(ReturnedButton button)
	{
		// In ad mode, "ad" buttons keep their handler until the ad succeeds, so a failed ad can be
		// retried. Other buttons lose their handler first, so one button pays out only once.
		if (button.type == "ad" && !DataManager.Instance.UseKeysNotAds()) {
            continueButtonSound.Play();
            ReturnedButton theButton = button;
			if (adManager != null) {
				ClickWatchAd(theButton);
			}
		} else {
			RemoveButtonClickEvent(button);
            DoClickedButton(button);
        }
	}

	/// <summary>
	/// Shows the claimed marker, disables the button and charges the matching cost. Free, VIP and
	/// ad-mode buttons charge nothing.
	/// </summary>
	void DoClickedButton(ReturnedButton button)
	{
		button.claimed.SetActive(true);
		button.claimButton.interactable = false;
		if (button.type == "gems") {
			SpendGems(gemsCost, "Return From Offline A");
		} else if (button.type == "unknown") {
			SpendGems(gemsCostB, "Return From Offline B");
		} else if (button.type == "ad" && DataManager.Instance.UseKeysNotAds()) {
			SpendKeys(keyCost);
		}
		ClaimSplitAmount();
	}

	/// <summary>
	/// Adds one share of gold, SP and each hero's SP. Heroes with a null or empty id are skipped,
	/// but their index still lines up with splitHeroSP. The gauge fills by claimed gold against
	/// total gold.
	/// </summary>
	void ClaimSplitAmount()
	{
        claimButtonSound.Play();

        goldClaimed += splitGold;
		spClaimed += splitSP;

		statGold.text = goldClaimed.RoundDownSmallNumber().ToString();
		statSP.text = spClaimed.ToRoundedString();

		for (int i = 0; i < diffs.heroIds.Count; i++) {
			string heroId = diffs.heroIds[i];
			if (heroId == null || heroId.Length <= 0) {
				continue;
			}

			IdleNumber xp = splitHeroSP[i];

			claimedHeroSP[i] += xp;

			playerData.AddSP(heroId, xp);
		}

		playerData.AddGold(splitGold, true);
		battle.Mission.RecordGoldGain(splitGold);
		battle.Mission.RecordXPGain(splitSP);

        battle.SetGold ();
		guage.SetSize (goldClaimed, totalGold, false);

		AddClaimPanelButtonClickEvents();
	}

	/// <summary>
	/// If adManager reports that no ad should be shown, the reward is granted at once. Otherwise
	/// the success callback grants it and AdClosed handles a close or a timeout.
	/// </summary>
	void ClickWatchAd(ReturnedButton button)
	{
        viewingAd = true;
        adTimer = adTimeout;
        loadingScreen.gameObject.SetActive(true);
        bool shouldShowAd = adManager.ShouldShowAd();
		if (!shouldShowAd) {
            viewingAd = false;
            AdViewedSuccessfully(button);
        } else {
            ReturnedButton theButton = button;
		    adManager.WatchAd (adZoneId, () => AdViewedSuccessfully(theButton), AdClosed);
        }
    }

	/// <summary>
	/// Hides the loading screen before granting, so a later AdClosed or timeout finds it inactive
	/// and shows no error.
	/// </summary>
	void AdViewedSuccessfully(ReturnedButton theButton)
	{
        RemoveButtonClickEvent(theButton);
        loadingScreen.gameObject.SetActive(false);
        DoClickedButton(theButton);
        viewingAd = false;
        analytics.LogEvent(false, "Watched Ad", "Suspend Mode");
    }

	/// <summary>
	/// Shows the network error only while the loading screen is still up, meaning the ad closed or
	/// timed out before succeeding.
	/// </summary>
	void AdClosed()
	{
        if (loadingScreen.gameObject.activeSelf) {
            adManager.ShowNetworkError();
            loadingScreen.gameObject.SetActive(false);
            viewingAd = false;
        }
    }

    /// <summary>
    /// Runs the button's onClick listeners directly, so it works even while DisableClaimButtons has
    /// turned off the Button component.
    /// </summary>
    void AutoClickClaimButton(string type, bool allowInputAfterClick){
        ReturnedButton button = buttons.Find(x => x.type == type);
        button.claimButton.onClick.Invoke();
        button.claimButton.enabled = true;
    }

    /// <summary>
    /// Only turns off buttons that are currently interactable.
    /// </summary>
    void DisableClaimButtons(){
        foreach (ReturnedButton button in buttons){
            if (button.claimButton.IsInteractable()) {
                button.claimButton.enabled = false;
            }
        }
    }

    void MakeClaimButtonsInteractable( ){
        foreach (ReturnedButton button in buttons) {
            button.claimButton.enabled = true;
        }
    }

    void SpendGems(int numGems, string spentOn)
	{
		playerData.RemoveGems(numGems, spentOn);
		UpdateGemsOwnedText();
	}

	void SpendKeys(int numKeys)
	{
		playerData.RemoveKeys(numKeys);
		UpdateKeysOwnedText();
	}

	void UpdateGemsOwnedText()
	{
		// Gems are cast to int before display, so any fractional part is dropped.
		IdleNumber gemsAmount = (int)playerData.GetGems();
		gemsOwnedText.text = gemsAmount.ToString();
	}

	/// <summary>
	/// The key balance is shown only in key mode.
	/// </summary>
	void UpdateKeysOwnedText()
	{
		if (DataManager.Instance.UseKeysNotAds()){
			IdleNumber keysAmount = playerData.GetKeys ();
			keysOwnedText.text = keysAmount.ToString();
			keysBalance.SetActive(true);
		} else {
			keysBalance.SetActive(false);
		}
	}


	void RecordMissionCompletedIfShould(){
        // The mission needs to be completed.
        if (diffs.numTimesCompleted < 1)
        {
            return;
        }

        battle.SetMissionCompleted(true);
   	}

	void ExitToMainMenu()
	{
		Close();
        if (onExit != null) {
            onExit();
        }
    }
}
