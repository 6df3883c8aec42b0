/*
 * Runs the PVP screen, which has two modes: Battle, where the player picks one matchmade opponent
 * to attack, and History, where past battles are listed and can be deleted. The screen's
 * FrontendScreen calls Showing, Clear and Shown; the showing flag makes Showing and Clear run only
 * once per open and close, and switching modes is just Clear followed by Showing with a new
 * currentMode. In Battle mode, opponents come from the cached matchMakingOpponents list, or else
 * from a leaderboard rank lookup and a chain of matchmaking requests, and gettingData blocks a
 * second fetch while one is running. History panels are built one by one by staggered coroutines
 * tagged with GUIDs, and a throttled scroll check turns them on or off by hand. Starting an attack
 * checks a daily battle limit, which gems can reset.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class PVPChallenges : MonoBehaviour {

    public PlayerData playerData;
    public HeroesManager heroesManager;
    public ItemsManager itemsManager;
    public FrontendNavigation navigation;
    public OnlineClient onlineClient;
    public Matchmaking matchmaking;
    public BattleMenu popovers;
    public Leaderboard leaderboard;

    public GameObject warningPanel;
    public Button warningButton;
    public TMPro.TextMeshProUGUI warningText;

    public GameObject resetPanel;
    public Button resetCancelButton;
    public Button resetConfirmButton;
    public TMPro.TextMeshProUGUI resetCostText;

    public HeroSelectionSlots heroSlots;

    public Button refreshButton;
    public TMPro.TextMeshProUGUI refreshCostText;
    public GameObject refreshPanel;

    public TMPro.TextMeshProUGUI battlesNumberText;
    public TMPro.TextMeshProUGUI battlesTotalText;

    public ScrollingList scrollingList;
    public ScrollRect scroller;
    public RectTransform container;
    public GameObject opponentPanelPrefab;
    public TMPro.TextMeshProUGUI headingText;
    public GameObject busySpinner;

    public Button startButton;
    public TMPro.TextMeshProUGUI startButtonText;

    public Button attackButton;
    public Button defendButton;
    public NotificationIcon defendCountNotification;

    public GameObject noOpponentsText;

    /// <summary>
    /// Battle lists opponents to attack; History lists past battles.
    /// </summary>
    public enum DisplayMode
    {
        Battle,
        History
    };
    /// <summary>
    /// True between a completed Showing and the next Clear. Both methods return at once if it
    /// already has the value they would set, and late callbacks check it to drop work after the
    /// screen has closed.
    /// </summary>
    public bool showing = false;
    private int refreshCost;
    /// <summary>
    /// Set while opponents or history are being fetched, so GetOpponents ignores repeat calls.
    /// GotOpponents, LoadHistoricalBattles and Clear reset it.
    /// </summary>
    private bool gettingData = false;
    /// <summary>
    /// Clear does not reset this, so the screen reopens in the mode it was last left in.
    /// </summary>
    private DisplayMode currentMode = DisplayMode.Battle;
    /// <summary>
    /// rowGap, panelHeight and prefabRectAnchoredPositionY set the layout of History panels, which
    /// are placed by hand instead of through scrollingList.
    /// </summary>
    public float rowGap = 20;
    public float panelHeight = 125;
    public float prefabRectAnchoredPositionY = -16;
    /// <summary>
    /// Worked out in LoadHistoricalBattles before any panel coroutine starts; LoadPanel uses it to
    /// space panels by index.
    /// </summary>
    private float panelHeightRowGap;
    private List<OpponentPanel> opponentPanels = new List<OpponentPanel>();

    private float scrollerHeight;
    private float containerHeight;
    /// <summary>
    /// Counts down in Update; when it reaches zero, CheckScrolled runs once.
    /// </summary>
    private float checkScrolledTimer;

    /// <summary>
    /// Holds at most one panel, because SelectOpponent deselects all others first.
    /// </summary>
    private List<OpponentPanel> selected = new List<OpponentPanel>();
    /// <summary>
    /// Opponents shown in Battle mode right now. Index i matches the i-th object returned by
    /// scrollingList.Populate.
    /// </summary>
    private List<OnlineOpponent> opponentsData = new List<OnlineOpponent>();
    /// <summary>
    /// Every opponent shown since the screen opened. It is passed to each matchmaking request and
    /// emptied by Clear.
    /// </summary>
    private List<OnlineOpponent> opponentsDataThisSession = new List<OnlineOpponent>();
    /// <summary>
    /// Last matchmaking result. It survives Clear, so reopening the screen shows the same opponents
    /// without a new request. Refresh removes the shown entries, and starting an attack empties it.
    /// </summary>
    private List<OnlineOpponent> matchMakingOpponents = new List<OnlineOpponent>();

    private List<HeroData> heroes = new List<HeroData>();

    /// <summary>
    /// Extra space below the scrolling list. The smaller value is used in History mode, where the
    /// refresh panel is hidden.
    /// </summary>
    private int DefenseModeListBottomCushion = 10;
    private int AttackModeListBottomCushion = 160;

    private void Awake()
    {
        AddShowingHidingCallbacks();
    }
    
    /// <summary>
    /// The callbacks are added only when a FrontendScreen sits on the same GameObject; without one,
    /// nothing drives this screen.
    /// </summary>
    private void AddShowingHidingCallbacks()
    {
        FrontendScreen frontendScreen = GetComponent<FrontendScreen>();
        if (frontendScreen != null)
        {
            frontendScreen.AddShowingCallback(this.Showing, true);
            frontendScreen.AddHidingCallback(this.Clear);
            frontendScreen.AddShownCallback(this.Shown, true);
        }
    }

    /// <summary>
    /// Leaves showing false when there is no current season or it has ended, so Clear stays a
    /// no-op. Shown handles that case by opening season rewards.
    /// </summary>
    public void Showing()
    {
        if (showing)
            return;

        SeasonData currentSeason = onlineClient.CurrentSeason();
        if (currentSeason == null || onlineClient.SeasonEnded())
        {
            return;
        }
        
        // Save time entering PVP battle, as we need to limit the number of times a day they can fight.
        playerData.saveManager.SaveRemoteData();

        // SetupRefresh runs while opponentsData is still empty, so the refresh button starts
        // disabled. It is enabled once FillPanelWithData's DeselectOpponent calls
        // SetupRefreshTextAvailability with data present.
        HideNoOpponents();
        SetupRefresh();
        SetupBattlesText();
        // Kept so ShowBattle can hand this lineup to heroesManager when an attack starts.
        heroes = heroSlots.PopulateWithOnlineHeroes();
        SetupStartButton();

        showing = true;

        UpdateNotificationCount();

        // Tab handlers depend on currentMode and must be added after it is final. Clear removes
        // them again, so each mode switch leaves one handler per button.
        AddTabButtonClickEvents();

        switch (currentMode)
        {
            case DisplayMode.History:
                ShowHistoricalBattles();
                break;
            default:
                ShowOpponents();
                break;
        }
    }
    /// <summary>
    /// Used both when the screen hides and inside ClickedMode. Opponents shown this session are
    /// forgotten, but matchMakingOpponents stays cached.
    /// </summary>
    public void Clear()
    {
        if (!showing)
            return;

        HideSpinner();

        DisableStartButton();
        ClearOpponents();
        ClearSavedOpponents();
        heroes.Clear();
        heroSlots.Clear();

        ButtonEvents.RemoveClickEvent(warningButton);
        HideWarning();

        RemoveTabButtonClickEvents();
        HideNoOpponents();
        HideMaxBattlesPopup();
        // Stops a pending delayed LoadHistoricalBattles from ShowHistoricalBattles so it cannot
        // build panels after the screen closes.
        CancelInvoke("LoadHistoricalBattles");
        gettingData = false;

        showing = false;
    }
    /// <summary>
    /// Does nothing offline. With no season or an ended season, it opens the season rewards instead
    /// of the list that Showing skipped.
    /// </summary>
    private void Shown()
    {
        if (onlineClient.Online() == false)
        {
            return;
        }

        SeasonData currentSeason = onlineClient.CurrentSeason();
        if (currentSeason == null || onlineClient.SeasonEnded())
        {
            onlineClient.ShowSeasonRewards();
            return;
        }
    }
    private IEnumerator ShowSeasonRewards()
    {
        yield return 0;
        onlineClient.ShowSeasonRewards();
        yield return 1;
    }

    /// <summary>
    /// The tab for the current mode is disabled. The History tab is enabled only when at least one
    /// past battle is recorded.
    /// </summary>
    private void AddTabButtonClickEvents()
    {
        switch (currentMode)
        {
            case DisplayMode.Battle:
                attackButton.interactable = false;
                if (matchmaking.HistoricalBattlesCount() > 0)
                {
                    defendButton.interactable = true;
                    ButtonEvents.AddClickEvent(defendButton, ClickedHistory);
                }
                else
                {
                    defendButton.interactable = false;
                }
                break;

            case DisplayMode.History:
                defendButton.interactable = false;
                attackButton.interactable = true;
                ButtonEvents.AddClickEvent(attackButton, ClickedAttack);
                break;
        }
    }
    private void RemoveTabButtonClickEvents()
    {
        ButtonEvents.RemoveClickEvent(attackButton);
        ButtonEvents.RemoveClickEvent(defendButton);
    }
    private void UpdateNotificationCount()
    {
        string attackText = HistoricalBattlesNotificationText();
        defendCountNotification.ShowText(attackText);
    }
    public string HistoricalBattlesNotificationText()
    {
        bool showNotification = false;
        return HistoricalBattlesNotificationText(ref showNotification);
    }
    /// <summary>
    /// Caps the badge text at one less than C_NumDefendedBattlesToGet. With that constant at 11, 12
    /// battles give "10+" and 3 give "3". With none, it returns an empty string and leaves
    /// showNotification as the caller passed it, because the flag is only ever set to true.
    /// </summary>
    public string HistoricalBattlesNotificationText(ref bool showNotification)
    {
        string bonusString = string.Empty;

        int numAvailable = NumberOfBattlesAvailable();
        if (numAvailable > 0)
        {
            showNotification = true;
            int numBattlesToShow = DataManager.IntConstants["C_NumDefendedBattlesToGet"] - 1;
            if (numAvailable >= numBattlesToShow)
                bonusString = numBattlesToShow.ToString() + "+";
            else
                bonusString = numAvailable.ToString();
        }
        return bonusString;

    }

    private void RemoveOpponents()
    {
        // Removes the scroll listener added by LoadHistoricalBattles. Emptying the GUID list also
        // makes LoadedPanel throw away any panel from an older load.
        scroller.onValueChanged.RemoveAllListeners();
       
        loadingHistoricalGUIDs.Clear();
        foreach (Coroutine coroutine in loadingHistorical)
        {
            StopCoroutine(coroutine);
        }
        loadingHistorical.Clear();
        
        ClearPanels();
    }
    private void ClearOpponents()
    {
        RemoveOpponents();
        selected.Clear();
        opponentsData.Clear();
    }
    private void ClearPanels()
    {
        foreach (OpponentPanel panel in opponentPanels)
        {
            Pooler.Destroy(panel.gameObject);
        }
        opponentPanels.Clear();
    }
    private void ClearSavedOpponents()
    {
        opponentsDataThisSession.Clear();
    }
    /// <summary>
    /// -1 means the player's rank is unknown, so GetOpponents asks the leaderboard first.
    /// ShowBattle sets it back to -1 so the next search reads a fresh rank.
    /// </summary>
    private int currentRank = -1;
    /// <summary>
    /// Works on a copy of opponentPanels, since the loop removes panels from that list. Each shown
    /// opponent is also taken out of the cache and the current list, so GetOpponents falls through
    /// to a new request once the cache is empty. The refresh button is reset while opponentsData is
    /// empty, which disables it until new results arrive.
    /// </summary>
    private void RefreshOpponents()
    {
        selected.Clear();
        selected.AddRange(opponentPanels);
        foreach (OpponentPanel panel in selected)
        {
            matchMakingOpponents.Remove(panel.data);
            opponentsData.Remove(panel.data);
            opponentPanels.Remove(panel);
            Pooler.Destroy(panel.gameObject);
        }
        selected.Clear();

        SetupRefreshTextAvailability();

        GetOpponents();
    }
    /// <summary>
    /// The handler added here is taken off in Clear.
    /// </summary>
    private void ShowWarning(string message, System.Action clickFunc )
    {
        warningText.text = message;
        ButtonEvents.AddClickEvent(warningButton, clickFunc);
        warningPanel.SetActive(true);
    }
    private void HideWarning()
    {
        warningPanel.SetActive(false);
    }
    private void ShowTooManySelectedMessage()
    {
        ShowWarning(Localisation.LocString("ONLINE_TOO_MANY_OPPONENTS"), HideWarning);
    }
    private void ClickedBack()
    {
        navigation.GoBack();
    }

    private void ShowOpponents()
    {
        currentMode = DisplayMode.Battle;
        headingText.text = Localisation.LocString("SELECT_OPPONENT");
        scrollingList.bottomCushion = AttackModeListBottomCushion;
        refreshPanel.SetActive(true);
        
        GetOpponents();
    }

    /// <summary>
    /// Uses the cached matchmaking result when there is one. Otherwise it uses the known rank, or
    /// asks the leaderboard for the arena rank, stores it and searches with it. If the rank lookup
    /// fails, it searches with rank -1.
    /// </summary>
    private void GetOpponents()
    {
        if (gettingData)
            return;

        ShowSpinner();

        gettingData = true;

        if (matchMakingOpponents.Count > 0)
        {
            opponentsData.Clear();
            opponentsData.AddRange(matchMakingOpponents);

            GotOpponents(true);
        }
        else
        {
            if (currentRank > -1)
            {
                GetOpponentsWithRank(currentRank);
            }
            else
            {   
                string leaderboardId = leaderboard.LeaderboardId(Leaderboard.LeaderboardType.Arena);
                leaderboard.CurrentPlayerRank(leaderboardId, true,
                    (int newRank, int newScore, int newSize) =>
                    {
                        playerData.SetPvpRank(newRank);
                        GetOpponentsWithRank(newRank);
                    },
                    (string message) =>
                    {
                        GetOpponentsWithRank(-1);
                    });
            }
        }
    }
    private void GetOpponentsWithRank(int ourRank)
    {
        currentRank = ourRank;
        GetOpponentsWithRankIterate(ourRank, 0);
    }
    /// <summary>
    /// Each round asks matchmaking for opponent ids and then fills in their data. A round whose
    /// data comes back empty or fails starts the next round, while an empty id list or failed id
    /// request ends the search. With C_MatchmakingMaxMetaSearchIterations at 3, rounds 0, 1 and 2
    /// run and round 3 shows "no opponents".
    /// </summary>
    private void GetOpponentsWithRankIterate(int ourRank, int iterationNumber)
    {
        int maxMetaSearchIterations = DataManager.IntConstants["C_MatchmakingMaxMetaSearchIterations"];
        if (iterationNumber >= maxMetaSearchIterations)
        {
            NoOpponents();
            return;
        }

        // Copies held by the lambdas, so each retry passes the same rank and a raised round count.
        int theRank = ourRank;
        int iteration = iterationNumber;
        matchmaking.GetPVPOpponentIds(
            opponentsDataThisSession,
            (List<OnlineOpponent> newOpponents) =>
            {
                // In development builds, an entry with the player's own profile id is added so the
                // list is never empty.
                if (DataManager.Instance.development)
                {
                    OnlineOpponent fakeOpponent = new OnlineOpponent();
                    fakeOpponent.profileId = onlineClient.GetOnlineProfileId();
                    fakeOpponent.playerName = "Fake Opponent";
                    fakeOpponent.playerRating = 0;
                    newOpponents.Add(fakeOpponent);
                }

                if (newOpponents.Count <= 0)
                {
                    NoOpponents();
                    return;
                }

                matchmaking.FillOpponentsData(currentRank, newOpponents,
                (List<OnlineOpponent> gotOpponents) =>
                {
                    if (gotOpponents.Count <= 0)
                    {
                        iteration++;
                        GetOpponentsWithRankIterate(theRank, iteration);
                    }
                    else
                    {
                        // Sets the filtered result as the shown list and caches it for later opens
                        // of the screen.
                        opponentsData = matchmaking.FilterOpponentsList(gotOpponents);

                        matchMakingOpponents.Clear();
                        matchMakingOpponents.AddRange(opponentsData);

                        GotOpponents(true);
                    }
                },
                (string message) =>
                {
                    OurLog.LogWarning("Couldn't get opponent data! " + message);
                    iteration++;
                    GetOpponentsWithRankIterate(theRank, iteration);
                });
            },
            (string message) =>
            {
                OurLog.LogWarning("Couldn't get opponents! " + message);
                NoOpponents();
            });
    }
    /// <summary>
    /// Hides the spinner directly, because PopulateOpponents, which normally hides it, is never
    /// reached.
    /// </summary>
    private void NoOpponents()
    {
        busySpinner.SetActive(false);
        noOpponentsText.SetActive(true);
    }
    private void HideNoOpponents()
    {
        noOpponentsText.SetActive(false);
    }
    /// <summary>
    /// Only attack lists are recorded as seen this session. The cached path also comes through
    /// here, so cached opponents are recorded again.
    /// </summary>
    private List<OpponentPanel> GotOpponents(bool attacking)
    {
        if (attacking)
        {
            foreach (OnlineOpponent opponent in opponentsData) {
                opponentsDataThisSession.Add(opponent);
            }
        }
        gettingData = false;
        return PopulateOpponents(attacking);
    }

    /// <summary>
    /// Checks the gem balance again at click time, since it may have changed after the button was
    /// set up.
    /// </summary>
    private void ClickedRefresh()
    {
        int refreshCost = RefreshCost();
        int currentGems = (int)playerData.GetGems();
        if (refreshCost > currentGems)
            return;

        playerData.RemoveGems(refreshCost, "Refresh opponents");
        RefreshOpponents();
    }
    private void SetupRefresh()
    {
        refreshCost = DataManager.IntConstants["G_PVPRefresh"];
        SetupRefreshTextAvailability();
    }
    private int RefreshCost()
    {
        return refreshCost;
    }
    /// <summary>
    /// Removes the old handler first so repeated calls never stack handlers. The cost turns red
    /// when the player cannot afford it. The button works only while opponents are listed, and when
    /// gems are short it opens the shop instead of refreshing.
    /// </summary>
    private void SetupRefreshTextAvailability()
    {
        ButtonEvents.RemoveClickEvent(refreshButton);

        int cost = RefreshCost();
        refreshCostText.text = cost.ToString();

        int currentGems = (int)playerData.GetGems();
        refreshButton.interactable = false;

        if (currentGems >= refreshCost)
        {
            refreshCostText.color = Color.white;
        }
        else
        {
            refreshCostText.color = Color.red;
        }

        if (opponentsData.Count > 0)
        {
            refreshButton.interactable = true;
            if (currentGems >= refreshCost)
            {
                ButtonEvents.AddClickEvent(refreshButton, ClickedRefresh);
            }
            else
            {
                ButtonEvents.AddClickEvent(refreshButton, ShowShop);
            }
        }
    }
    /// <summary>
    /// The counter is the number of entries in GetLastBattles against C_FreePVPBattlesPerDay. At 5
    /// of 5 both texts turn red, the same limit MaxBattlesExceeded uses.
    /// </summary>
    private void SetupBattlesText()
    {
        List<System.DateTime> lastBattles = playerData.GetLastBattles();
        int numBattles = lastBattles.Count;
        int maxBattles = DataManager.IntConstants["C_FreePVPBattlesPerDay"];
        battlesNumberText.text = numBattles.ToString();
        battlesTotalText.text = "/ " + maxBattles.ToString();
        if (numBattles >= maxBattles)
        {
            battlesNumberText.color = Color.red;
            battlesTotalText.color = Color.red;
        }
        else
        {
            battlesNumberText.color = Color.white;
            battlesTotalText.color = Color.white;
        }
    }
    private bool MaxBattlesExceeded()
    {
        List<System.DateTime> lastBattles = playerData.GetLastBattles();
        int numBattles = lastBattles.Count;
        int maxBattles = DataManager.IntConstants["C_FreePVPBattlesPerDay"];
        if (numBattles >= maxBattles)
        {
            return true;
        }
        return false;
    }
    /// <summary>
    /// Removes the popup's handlers so each ShowMaxBattlesPopup starts with one handler per button.
    /// </summary>
    private void HideMaxBattlesPopup()
    {
        ButtonEvents.RemoveClickEvent(resetConfirmButton);
        ButtonEvents.RemoveClickEvent(resetCancelButton);
        resetPanel.SetActive(false);
    }
    /// <summary>
    /// When the reset costs more gems than the player has, confirming opens the shop instead of
    /// resetting.
    /// </summary>
    private void ShowMaxBattlesPopup()
    {
        int resetCost = DataManager.IntConstants["G_PVPReset"];
        int currentGems = (int)playerData.GetGems();

        if (resetCost > currentGems)
        {
            resetCostText.color = Color.red;
            ButtonEvents.AddClickEvent(resetConfirmButton, ShowShop);
        }
        else
        {
            resetCostText.color = Color.white;
            ButtonEvents.AddClickEvent(resetConfirmButton, ResetAndStart);
        }
        ButtonEvents.AddClickEvent(resetCancelButton, HideMaxBattlesPopup);
        resetCostText.text = resetCost.ToString();
        resetPanel.SetActive(true);
    }
    /// <summary>
    /// Charges gems, empties the battle list and saves it before calling ClickedStart, so the limit
    /// check there now passes and the selected attack begins.
    /// </summary>
    private void ResetAndStart()
    {
        int resetCost = DataManager.IntConstants["G_PVPReset"];
        playerData.RemoveGems(resetCost, "Reset PVP battles");
        playerData.ClearLastBattles();
        playerData.saveManager.SaveRemoteData();
        HideMaxBattlesPopup();
        SetupBattlesText();
        ClickedStart(); // Just start the battle for them..
    }
    private void ShowSpinner()
    {
        busySpinner.SetActive(true);
    }
    private void HideSpinner()
    {
        busySpinner.SetActive(false);
    }

    /// <summary>
    /// Returns null without building anything if the mode changed to History while the request was
    /// running, or if the list object returned by scrollingList.Populate does not match the data
    /// count. In those cases the spinner stays visible. A null opponent, object or OpponentPanel
    /// skips only that row, so the returned list can be shorter than opponentsData.
    /// </summary>
    private List<OpponentPanel> PopulateOpponents(bool attacking)
    {
        if (currentMode != DisplayMode.Battle)
            return null;

        if (scrollingList == null)
            return null;

        ClearPanels();

        selected.Clear();
        if (opponentsData == null)
        {
            OurLog.Log("PopulateOpponents opponentsData is null!");
            return null;
        }
        List<GameObject> icons = scrollingList.Populate(opponentsData.Count);
        if (icons == null || icons.Count != opponentsData.Count)
        {
            OurLog.Log("PopulateOpponents icons from list, count doesn't match opponents data!");
            return null;
        }

        for (int i = 0; i < opponentsData.Count; ++i)
        {
            OnlineOpponent opponent = opponentsData[i];
            if (opponent == null)
            {
                OurLog.Log("PopulateOpponents opponent is null!");
                continue;
            }

            GameObject newIcon = icons[i];
            if (newIcon == null)
            {
                OurLog.Log("PopulateOpponents newIcon is null!");
                continue;
            }

            OpponentPanel panel = newIcon.GetComponent<OpponentPanel>();
            if (panel == null)
            {
                OurLog.Log("PopulateOpponents panel is null!");
                continue;
            }

            panel.data = opponent;
            opponentPanels.Add(panel);

            FillPanelWithData(panel, opponent);

            UIFader uiFader = panel.GetComponent<UIFader>();
            if (uiFader != null)
            {
                uiFader.Off();
                uiFader.FadeIn();
            }
        }

        HideSpinner();

        return opponentPanels;
    }
    /// <summary>
    /// A rank above zero is shown as a number; otherwise the unranked text is shown. In Battle mode
    /// a second line with the score gain is added, so rank 42 and gain 15 give
    /// "42\n(+&lt;sprite=0&gt;15)", where the tag draws TextMeshPro inline sprite 0.
    /// </summary>
    private string CalculatePlayerRankString(OnlineOpponent opponent)
    {
        string rankString = string.Empty;
        if (opponent.playerRank > 0)
        {
            rankString = opponent.playerRank.ToString();
        }
        else
        {
            string unranked = Localisation.LocString("LEADERBOARD_UNRANKED");
            rankString = unranked;
        }

        if (currentMode == DisplayMode.Battle)
        {
            rankString += "\n(";

            rankString += "+<sprite=0>" + opponent.scoreGain.ToString();

            rankString += ")";
        }
        return rankString;
    }
    private void FillPanelWithData(OpponentPanel panel, OnlineOpponent opponent)
    {
        panel.name = "Opponent " + opponent.playerName;

        string rankString = CalculatePlayerRankString(opponent);
        panel.playerRankText.text = rankString;
        
        panel.data = opponent;

        string nameString = string.Empty;

        // History rows show the player's role and whether they won. They are black when the player
        // attacked and red when the player defended, followed by the attacker's name and the
        // battle's date and time. A record with another mode shows only the name and time, and a
        // row with no result shows the plain name.
        if (currentMode == DisplayMode.History)
        {            
            if (opponent.result != null)
            {   
                if (opponent.result.mode == OnlineManager.BattleMode.Attacker)
                {
                    panel.SetDefaultColor(Color.black);

                    nameString = "(" + Localisation.LocString("ATTACK") + " - ";
                    if (opponent.result.winner == OnlineManager.BattleWinner.Attacker)
                    {
                        nameString += Localisation.LocString("WON");
                    }
                    else
                    {
                        nameString += Localisation.LocString("LOST");
                    }
                    nameString += ") ";
                }
                else
                if (opponent.result.mode == OnlineManager.BattleMode.Defender)
                {
                    panel.SetDefaultColor(Color.red);

                    nameString = "(" + Localisation.LocString("DEFEND") + " - ";
                    if (opponent.result.winner == OnlineManager.BattleWinner.Defender)
                    {
                        nameString += Localisation.LocString("WON");
                    }
                    else
                    {
                        nameString += Localisation.LocString("LOST");
                    }
                    nameString += ") ";
                }
                nameString += opponent.result.attackerName + " " + opponent.result.time.ToShortDateString() + " " + opponent.result.time.ToShortTimeString();
            }
            else
            {
                nameString = opponent.playerName;
            }

        }
        else 
        {
            nameString = opponent.playerName;
            // An empty name is replaced with the localised PLAYER text before the label is added.
            if (nameString == string.Empty)
            {
                nameString = Localisation.LocString("PLAYER");
            }

            nameString = Localisation.LocString("LEADERBOARD_NAME") + ": " + nameString;
        }

        panel.playerNameText.text = nameString;

        panel.Init(itemsManager, heroesManager);

        panel.SetHeroSlotsWithDataLists(
            opponent.playerHeroIds,
            opponent.playerHeroLevels,
            opponent.playerHeroEvolutions,
            opponent.playerHeroRarities
        );

        // Resets the panel's selection state, since pooled panels may come back still selected. In
        // Battle mode this also turns on the start button once a panel exists, even though nothing
        // is selected yet.
        DeselectOpponent(panel);

        AddPanelClickEvent(panel);
    }
    private void MakePanelBusy(OpponentPanel panel)
    {
        panel.ShowBusy();
    }

    List<Coroutine> loadingHistorical = new List<Coroutine>();
    List<string> loadingHistoricalGUIDs = new List<string>();
    /// <summary>
    /// Runs 0.5 s after ShowHistoricalBattles and does nothing if the screen has closed since. At
    /// most C_NumDefendedBattlesToShow battles are shown.
    /// </summary>
    private void LoadHistoricalBattles()
    {
        if (!showing)
            return;

        gettingData = false;
        HideSpinner();

        int numberOfBattles = matchmaking.HistoricalBattlesCount();

        int numBattlesToShow = DataManager.IntConstants["C_NumDefendedBattlesToShow"];
        if (numberOfBattles > numBattlesToShow)
            numberOfBattles = numBattlesToShow;
        
        // setup the panel height and such to avoid the recycle list
        panelHeightRowGap = panelHeight + rowGap;
        // With panelHeight 125, rowGap 20 and four battles: 145 × 4 = 580. Subtracting twice the
        // -16 prefab offset adds 32, giving 612, and removing the trailing gap gives 592.
        float totalPanelHeight = panelHeightRowGap * numberOfBattles;
        totalPanelHeight -= (prefabRectAnchoredPositionY * 2);
        totalPanelHeight -= rowGap;
        containerHeight = totalPanelHeight;
        
        Vector2 containerSize = container.sizeDelta;
        containerSize.y = containerHeight;
        container.sizeDelta = containerSize;

        RectTransform scrollerRect = scroller.GetComponent<RectTransform>();
        scrollerHeight = scrollerRect.rect.height;

        scroller.onValueChanged.AddListener(
            (Vector2 newValue) =>
            {
                Scrolled();
            });

        loadingHistorical.Clear();
        loadingHistoricalGUIDs.Clear();

        // Each panel gets a GUID that is unique in this load. LoadedPanel accepts only GUIDs still
        // in the list, so panels from a cleared or replaced load are thrown away.
        for (int i = 0; i < numberOfBattles; ++i)
        {
            GameObject panelPrefab = opponentPanelPrefab;
            string newGUID = System.Guid.NewGuid().ToString();
            while (loadingHistoricalGUIDs.Contains(newGUID))
            {
                newGUID = System.Guid.NewGuid().ToString();
            }
            loadingHistoricalGUIDs.Add(newGUID);

            Coroutine co = StartCoroutine(LoadPanel(i, newGUID, panelPrefab, this.LoadedPanel));
            loadingHistorical.Add(co);
            
        }
    }
    /// <summary>
    /// The panel is created inactive and only shown once LoadedPanel finds it inside the viewport.
    /// Scale is reset to one after SetParent, since reparenting can change it. Each index is placed
    /// one row step below the prefab's anchor, so index 2 sits at -16 - 290 = -306.
    /// </summary>
    private OpponentPanel LoadPanel(int index, GameObject panelPrefab)
    {
        GameObject newOpponentGO = Pooler.Instantiate(panelPrefab, Vector3.zero, Quaternion.identity);
        newOpponentGO.SetActive(false);

        OnlineOpponent opponent = matchmaking.GetHistoricalBattle(index);

        OpponentPanel panel = newOpponentGO.GetComponent<OpponentPanel>();

        FillPanelWithData(panel, opponent);

        panel.transform.SetParent(container.transform);
        RectTransform panelRect = panel.GetComponent<RectTransform>();
        panelRect.localScale = Vector3.one;

        RectTransform prefabRect = panelPrefab.GetComponent<RectTransform>();
        Vector3 anchor = prefabRect.anchoredPosition3D;
        anchor.y += -(index * panelHeightRowGap);

        panelRect.anchoredPosition3D = anchor;

        return panel;
    }
    /// <summary>
    /// Delays each panel by 0.2 s per index, so index 5 appears after 1 s. Panels appear one after
    /// another instead of all in one frame.
    /// </summary>
    private IEnumerator LoadPanel(int index, string guid, GameObject panelPrefab, System.Func<string, OpponentPanel, bool> onLoaded)
    {
        // Add a staggered thing
        yield return new WaitForSeconds((float)index * 0.2f);

        OpponentPanel panel = LoadPanel(index, panelPrefab);
                
        onLoaded(guid, panel);

        yield return null;
    }
    /// <summary>
    /// Returns false and destroys the panel when the screen has closed or its GUID is no longer
    /// listed. An empty GUID skips the GUID check.
    /// </summary>
    private bool LoadedPanel(string guid, OpponentPanel panel)
    {
        if (!showing || (guid != string.Empty && !loadingHistoricalGUIDs.Contains(guid)))
        {
            Pooler.Destroy(panel.gameObject);
            panel = null;
            return false;
        }


        opponentPanels.Add(panel);

        // Then show/hide it
        if (PanelIsVisible(panel))
        {
            panel.gameObject.SetActive(true);
        }

        UIFader uiFader = panel.GetComponent<UIFader>();
        uiFader.Off();
        uiFader.FadeIn();

        // In History mode the start button clears all records, so it is enabled as soon as any
        // panel has loaded.
        if (currentMode == DisplayMode.History)
        {
            EnableStartButton();
        }

        return true;
    }


    /// <summary>
    /// Delay that merges a burst of scroll events into a single visibility check.
    /// </summary>
    private float checkScrolledDelaySeconds = 0.06f;
    /// <summary>
    /// verticalNormalizedPosition is 1 at the top, so this gives the pixels scrolled down from the
    /// top. With containerHeight 592 and scrollerHeight 400, a position of 0.5 gives 96.
    /// </summary>
    private float ScrollTop()
    {
        float scrollTop = (1 - scroller.verticalNormalizedPosition) * (containerHeight - scrollerHeight);
        return scrollTop;
    }
    /// <summary>
    /// Starts the timer only when it is not already running, so the check fires 0.06 s after the
    /// first event of a burst and is not pushed back by later ones.
    /// </summary>
    private void Scrolled()
    {
        if (checkScrolledTimer <= 0)
        {
            checkScrolledTimer = checkScrolledDelaySeconds;
        }
    }
    private void Update()
    {
        if (checkScrolledTimer > 0)
        {
            checkScrolledTimer -= Time.deltaTime;
            if (checkScrolledTimer <= 0)
            {
                CheckScrolled();
            }
        }
    }
    /// <summary>
    /// Only the History list uses this, since the scroll listener is added only in
    /// LoadHistoricalBattles. Panels outside the viewport are turned off, and those inside it are
    /// turned back on.
    /// </summary>
    private void CheckScrolled()
    {
        float scrollTop = ScrollTop();        
        float scrollBottom = scrollTop + scrollerHeight;

        foreach (OpponentPanel child in opponentPanels)
        {
            if (PanelIsVisible(child, scrollTop, scrollBottom))
            {
                child.gameObject.SetActive(true);
            }
            else
            {
                child.gameObject.SetActive(false);
            }
        }
    }
    private bool PanelIsVisible(OpponentPanel panel)
    {
        float scrollTop = ScrollTop();
        float scrollBottom = scrollTop + scrollerHeight;
        return PanelIsVisible(panel, scrollTop, scrollBottom);
    }
    /// <summary>
    /// panelY is the panel's distance down from the top of the container. A panel is hidden only
    /// when its bottom is above scrollTop or its top is below scrollBottom. With scrollTop 96 and
    /// scrollBottom 496, the panel at -306 (panelY 306) is visible, and so is the one at -16,
    /// because 16 + 125 = 141 is not above 96.
    /// </summary>
    private bool PanelIsVisible(OpponentPanel panel, float scrollTop, float scrollBottom)
    {
        RectTransform panelRect = panel.GetComponent<RectTransform>();
        float panelY = -panelRect.anchoredPosition3D.y;

        if (panelY + panelHeight < scrollTop)
        {
            return false;
        }
        if (panelY > scrollBottom)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// Deselects others from a copy of selected, because the loop removes items from that list.
    /// PanelSelectionChanged runs before panel.Selected, so in History mode the click deletes the
    /// record and rebuilds the screen.
    /// </summary>
    private void SelectOpponent(OpponentPanel panel)
    {
        List<OpponentPanel> previouslySelected = new List<OpponentPanel>();
        previouslySelected.AddRange(selected);
        foreach (OpponentPanel previousPanel in previouslySelected)
        {
            selected.Remove(previousPanel);
            previousPanel.Deselected();
        }

        selected.Add(panel);
        PanelSelectionChanged(panel);
        panel.Selected();

        SetupRefreshTextAvailability();
    }
    private void DeselectOpponent(OpponentPanel panel)
    {
        selected.Remove(panel);
        PanelSelectionChanged(null);
        panel.Deselected();

        SetupRefreshTextAvailability();
    }

    /// <summary>
    /// In History mode, picking a row deletes that battle record and reloads the history.
    /// Deselecting passes null, so it deletes nothing.
    /// </summary>
    private void PanelSelectionChanged(OpponentPanel panel)
    {
        switch (currentMode)
        {
            case DisplayMode.Battle:
                SetupRefreshTextAvailability();
                EnableStartButtonAfterChangingSelectionIfShould();
                break;
            default:
                if (panel != null && 
                    panel.data != null && 
                    panel.data.result != null)
                {
                    matchmaking.DeleteHistoricalBattleRecord(panel.data.result);
                    ClickedHistory();
                }
                break;
        }
    }
    /// <summary>
    /// Removes any handler left on a pooled panel's button before adding this panel's handler. The
    /// lambda captures the panel, not the loop variable.
    /// </summary>
    private void AddPanelClickEvent(OpponentPanel panel)
    {
        Button button = panel.button;
        OpponentPanel thePanel = panel;
        ButtonEvents.RemoveClickEvent(button);
        ButtonEvents.AddClickEvent(button, () =>
        {
            ClickedPanel(thePanel);
        });
    }
    private void ClickedPanel(OpponentPanel panel)
    {
        if (selected.Contains(panel))
        {
            DeselectOpponent(panel);
        }
        else
        {
            SelectOpponent(panel);
        }
    }

    private void EnableStartButton()
    {
        startButton.interactable = true;
        ButtonEvents.AddClickEvent(startButton, ClickedStart);
    }
    private void DisableStartButton()
    {
        startButton.interactable = false;
        ButtonEvents.RemoveClickEvent(startButton);
    }

    private void SetupStartButton()
    {
        DisableStartButton();
        switch (currentMode)
        {
            case DisplayMode.Battle:
                SetStartButtonText("START");
                break;
            default:
                SetStartButtonText("CLEAR_ALL");
                break;
        }
    }
    private void SetStartButtonText(string textId)
    {
        startButtonText.text = Localisation.LocString(textId);
    }
    /// <summary>
    /// The start button is disabled only in Battle mode with no panels listed. One selection,
    /// History mode, or any listed panel enables it.
    /// </summary>
    private void EnableStartButtonAfterChangingSelectionIfShould()
    {
        if (selected.Count == 1)
        {
            EnableStartButton();                
        }
        else                
        if (currentMode == DisplayMode.History || opponentPanels.Count > 0)
        {
            EnableStartButton();
        }
        else
        {
            DisableStartButton();
        }
    }

    /// <summary>
    /// More than one selection shows a warning. In Battle mode the daily limit is checked before
    /// the selection, so an empty selection can still open the reset popup. In History mode the
    /// button deletes every record.
    /// </summary>
    private void ClickedStart()
    {
        if (selected.Count > 1)
        {
            ShowTooManySelectedMessage();
            return;
        }
        switch (currentMode)
        {
            case DisplayMode.Battle:
                if (MaxBattlesExceeded())
                {
                    ShowMaxBattlesPopup();
                    return;
                }
                if (selected.Count == 0)
                    return;
                OpponentPanel panel = selected[0];
                OnlineOpponent opponent = panel.data;

                StartCoroutine(StartAttack(opponent));
                break;
            default:
                DeleteAllHistoricalBattles();
                break;
        }
    }

    /// <summary>
    /// The short wait gives the loading popover time to show before the request starts. A success
    /// after the screen has closed is ignored. Otherwise the cache is emptied so the next visit
    /// searches again.
    /// </summary>
    private IEnumerator StartAttack(OnlineOpponent opponent)
    {
        popovers.ShowLoading();
        yield return new WaitForSeconds(0.1f);

        matchmaking.GetPlayerDataAndCommenceBattle(
            opponent,
            (OnlineManager.BattleResult result, PlayerSaveData attackerData, PlayerSaveData defenderData) =>
            {
                if (!showing)
                {
                    return;
                }

                matchMakingOpponents.Clear();

                ShowBattle(opponent, result, true, attackerData, defenderData, BattleStartError);
            },
            (int error) =>
            {
                popovers.HideLoading();
                BattleStartError(error);
            });
    }
    private void BattleStartError(string message)
    {
        HideSpinner();

        ShowWarning(message, HideWarning);
    }
    /// <summary>
    /// An error code of 7 is shown as "Error code: 7".
    /// </summary>
    private void BattleStartError(int errorCode)
    {
        BattleStartError("Error code: " + errorCode.ToString());
    }

    /// <summary>
    /// The lineup read from the hero slots in Showing becomes the current heroes for the battle.
    /// </summary>
    private void ShowBattle(OnlineOpponent opponent, OnlineManager.BattleResult result, bool isAttacker, PlayerSaveData attackerData, PlayerSaveData defenderData, System.Action<string> onFailed)
    {
        heroesManager.SetCurrentHeroes(heroes);

        currentRank = -1;

        matchmaking.ShowBattle(opponent, result, isAttacker, attackerData, defenderData, onFailed);
    }

    public int NumberOfBattlesAvailable()
    {
        return matchmaking.HistoricalBattlesCount();
    }
    /// <summary>
    /// Loading is delayed 0.5 s by method name; Clear cancels the delay by the same name.
    /// </summary>
    private void ShowHistoricalBattles()
    {
        currentMode = DisplayMode.History;
        headingText.text = Localisation.LocString("HISTORY");
        scrollingList.bottomCushion = DefenseModeListBottomCushion;
        refreshPanel.SetActive(false);

        ShowSpinner();

        gettingData = true;

        Invoke("LoadHistoricalBattles", 0.5f);
    }

    private void ClickedAttack()
    {
        ClickedMode(DisplayMode.Battle);
    }
    private void ClickedHistory()
    {
        ClickedMode(DisplayMode.History);
    }
    /// <summary>
    /// Clear must run while showing is still true, or it would do nothing; Showing then rebuilds
    /// the screen for the new mode.
    /// </summary>
    private void ClickedMode(DisplayMode newMode)
    {
        Clear();
        currentMode = newMode;
        Showing();
    }
    private void ShowShop()
    {
        navigation.ShowScreen("shop");
    }
    /// <summary>
    /// Deletes the records of panels listed in opponentPanels. That list holds only panels whose
    /// staggered coroutine has finished, up to the display cap.
    /// </summary>
    private void DeleteAllHistoricalBattles()
    {
        if (currentMode != DisplayMode.History)
            return;

        foreach (OpponentPanel panel in opponentPanels)
        {
            if (panel == null ||
                panel.data == null ||
                panel.data.result == null)
            {
                continue;
            }
            matchmaking.DeleteHistoricalBattleRecord(panel.data.result);
        }
        ClickedHistory();
    }
    
}
