/*
 * Shows a two-mode leaderboard screen, either the global board paged 100 ranks at a time or the
 * player's friends board, with the player's own rank and season reward tier, and it also offers
 * brainCloud request helpers that other code calls directly. The screen's FrontendScreen drives it
 * through Showing, Shown and Clear. A global fetch runs GetData → GetLeaderboardData →
 * CurrentPlayerRank (the player's rank first) → GetLeaderboardDataWithPlayerRank →
 * GetLeaderboardPage → LeaderboardDataFromJSON, and returns through GotData. GotData then calls
 * ShowData, which fades the list and reloads the EnhancedScroller, and the scroller pulls rows
 * back through GetNumberOfCells and GetCellView. The fields showing, gettingData and the
 * rank-window fields are shared by every step; replies that arrive after the screen hides are
 * dropped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrainCloud;

/// <summary>
/// Acts as its own scroller delegate. listScroller, onlineClient and the UI references must be
/// assigned before Awake runs, because Awake wires the delegate right away.
/// </summary>
public class Leaderboard : MonoBehaviour, EnhancedUI.EnhancedScroller.IEnhancedScrollerDelegate
{
    /// <summary>
    /// Each member's name is put into the server leaderboard id by LeaderboardId through
    /// type.ToString(). Renaming a member therefore points the code at a different board.
    /// </summary>
    public enum LeaderboardType
    {
        Arena = 0,
        MissionLevel = 1,
    }

    public DataManager dataManager;
    public OnlineClient onlineClient;
    public HeroesManager heroesManager;
    public ItemsManager itemsManager;
    public PlayerData playerData;
    public Authentication facebookLink;
    public GameObject tabs;
    public Button pvpTab;
    public Button pveTab;
    public Button historyButton;
    public Button showFriendsButton;
    public GameObject pvpTabContainer;
    public GameObject pveTabContainer;
    public GameObject historyButtonContainer;
    public GameObject friendsButtonContainer;
    public Sprite cantUseFriendsSprite;
    public Sprite showingFriendsSprite;
    public Sprite notShowingFriendsSprite;
    public Button playerRankButton;
    public TMPro.TextMeshProUGUI currentRankText;
    public TMPro.TextMeshProUGUI currentRewardText;
    public GameObject currentRewardTextContainer;

    /// <summary>
    /// Screen-wide spinner. It is shown while a fetch is pending and hidden by ShowData once rows
    /// are reloaded, or by Clear.
    /// </summary>
    public GameObject busyIndicator;

    /// <summary>
    /// Prefab that the scroller creates every row from, whether an entry row or one of the two
    /// navigation rows.
    /// </summary>
    public LeaderboardCellView cellViewPrefab;
    /// <summary>
    /// Scrolling itself goes through this component. ResetScrollPosition instead moves
    /// listScrollerBasic, so both are expected to drive the same list.
    /// </summary>
    public EnhancedUI.EnhancedScroller.EnhancedScroller listScroller;
    public ScrollRect listScrollerBasic;
    /// <summary>
    /// ShowData fades the list out before reloading rows and back in afterwards, so the content
    /// change happens while it is hidden.
    /// </summary>
    public UIFader listFader;

    public GameObject rewardsButtonContainer;
    public Button showRewardsButton;
    /// <summary>
    /// A copy is made through Pooler each time rewards are opened, and is destroyed again through
    /// ClearRewards.
    /// </summary>
    public SeasonRewardsOverlay rewardsOverlayPrefab;

    public SimplePopup errorPopup;
    public SeasonHistory seasonHistory;

    /// <summary>
    /// Set only once Showing has set up the screen. Fetch replies and fade callbacks check it, so
    /// work that finishes after the screen is hidden does nothing.
    /// </summary>
    bool showing = false;
    /// <summary>
    /// Page size. Paging moves highestRankShowing by this amount, and a request asks for ranks
    /// firstRank to firstRank + 100.
    /// </summary>
    int numRanksToShowAtOnce = 100;
    /// <summary>
    /// Largest rank number known for the current board, taken from the server's board size. GotData
    /// raises it to at least the last rank received, and it marks the end for next-page navigation.
    /// </summary>
    int lowestRank = 0;
    /// <summary>
    /// Rank of the first entry on the current page, so the smallest rank number shown. It is also
    /// used as the start rank of the next request, and 0 or 1 both mean the top of the board.
    /// </summary>
    int highestRankShowing = 1;
    /// <summary>
    /// Rank of the last entry on the current page. While it is below lowestRank, the bottom row
    /// offers a next page.
    /// </summary>
    int lowestRankShowing = 0;
    /// <summary>
    /// The player's rank on the current board. A value of 0 or less is shown as unranked, or as
    /// "checking" before the first result arrives.
    /// </summary>
    int playerRank = -1;
    List<LeaderboardData> leaderboardData = new List<LeaderboardData>();
    /// <summary>
    /// Stays false until the first result arrives. Until then the scroller is told there are zero
    /// cells, so no rows are built.
    /// </summary>
    bool gotData = false;
    /// <summary>
    /// Lets only one fetch run at a time. It also drives the busy spinner on the navigation rows,
    /// and Clear resets it so a hidden screen cannot block the next show.
    /// </summary>
    bool gettingData = false;
    /// <summary>
    /// Asks the next ShowData to scroll to the top. Only jumping to the player's rank sets it.
    /// </summary>
    bool resetPosition = false;
    LeaderboardType currentType;
    SeasonRewardsOverlay rewardsOverlay;
    /// <summary>
    /// Reward tiers for each mode, filtered to one season. It is built lazily, and a mode with no
    /// tiers for that season has no key here.
    /// </summary>
    Dictionary<LeaderboardType, List<RewardTierData>> rewardTiers;
    /// <summary>
    /// Chooses between the friends board and the global board for the next fetch. It keeps its
    /// value across shows.
    /// </summary>
    bool showingFriends;
    SeasonData currentSeason;

    void Awake()
    {
        // The delegate must be set before any ReloadData, because the scroller asks this object
        // for cell counts and views.
        listScroller.Delegate = this;
        AddShowingCallback();
    }

    /// <summary>
    /// Hooks into a FrontendScreen on the same GameObject: Showing runs as the screen opens, Clear
    /// when it hides and Shown once it is open. Without that component the leaderboard never
    /// populates.
    /// </summary>
    public void AddShowingCallback()
    {
        FrontendScreen frontend = GetComponent<FrontendScreen>();
        if (frontend != null)
        {
            frontend.AddShowingCallback(Showing, true);
            frontend.AddHidingCallback(Clear);
            frontend.AddShownCallback(Shown, true);
        }
    }

    void Clear()
    {
        // Only a screen that finished setting up in Showing has handlers and overlays to remove,
        // so repeated hides are harmless.
        if (!showing)
        {
            return;
        }

        HideBusy();
        ButtonEvents.RemoveClickEvent(playerRankButton);
        DisableRewardsButton();
        ButtonEvents.RemoveClickEvent(showRewardsButton);
        ButtonEvents.RemoveClickEvent(pveTab);
        ButtonEvents.RemoveClickEvent(pvpTab);
        ButtonEvents.RemoveClickEvent(showFriendsButton);
        ButtonEvents.RemoveClickEvent(historyButton);

        heroesManager.ClearPortraits();
        itemsManager.ClearIcons();
        seasonHistory.Hide();
        ClearRewards();

        // A fetch still in flight when the screen hides will find showing false in GotData and
        // never clear this flag itself, so it is reset here.
        gettingData = false;
        showing = false;
    }

    /// <summary>
    /// Sets up the screen for its current online state and starts the first fetch. Online with no
    /// current season, or with the season ended, it stops before showing is set, so no buttons are
    /// wired and no fetch runs; Shown then opens the season rewards instead.
    /// </summary>
    void Showing()
    {
        if (showing)
        {
            return;
        }
        Clear();

        if (onlineClient.Online())
        {
            pvpTabContainer.SetActive(true);
            pveTabContainer.SetActive(true);

            // The season is cached here and used later for tier lookups and reward text.
            currentSeason = onlineClient.CurrentSeason();

            if (
                (currentSeason == null)
                || onlineClient.SeasonEnded()
              )
            {
                return;
            }

            rewardsButtonContainer.SetActive(true);
            currentRewardTextContainer.SetActive(true);
        }
        else
        {
            pvpTabContainer.SetActive(false);
            pveTabContainer.SetActive(false);
            rewardsButtonContainer.SetActive(false);
            currentRewardTextContainer.SetActive(false);
            // Offline, only the MissionLevel board can be shown, so the mode is forced and both
            // tabs are hidden.
            currentType = LeaderboardType.MissionLevel;
        }

        // The rank button jumps the list to the page that starts at the player's rank.
        ButtonEvents.AddClickEvent(playerRankButton, ShowPlayer);

        // The rewards button stays disabled until GotData has a result, so rewards cannot open
        // before the board size is known.
        DisableRewardsButton();

        // Must be set before GetData, or the reply would be dropped by the showing check in
        // GotData.
        showing = true;

        if (currentSeason != null)
        {
            // Tiers are rebuilt for this season on each show, replacing any earlier dictionary.
            GetRewardTiers(currentSeason.number);
        }

        // The argument true makes an unknown rank read "checking" instead of "unranked" while the
        // first fetch runs.
        SetPlayerRankAndRewards(true);
        ShowBusy();
        SetTabs();
        SetupFriendsButton();
        GetData();
    }

    /// <summary>
    /// Runs after the screen is on display. It repeats the season test from Showing and, when
    /// Showing stopped early, hands off to the season-rewards flow.
    /// </summary>
    void Shown()
    {
        if (onlineClient.Online())
        {
            if ((currentSeason == null) || onlineClient.SeasonEnded())
            {
                onlineClient.ShowSeasonRewards();
                return;
            }
        }
    }

    void GetRewardTiers(int seasonNumber)
    {
        rewardTiers = SetupRewardTiers(seasonNumber);
    }

    /// <summary>
    /// Builds a new dictionary that keeps only tiers whose season number matches. Modes left with
    /// no tiers get no key at all, and the lookups later return -1 or null for such modes.
    /// </summary>
    Dictionary<LeaderboardType, List<RewardTierData>> SetupRewardTiers(int seasonNumber)
    {
        Dictionary<LeaderboardType, List<RewardTierData>> newRewardTiers = new Dictionary<LeaderboardType, List<RewardTierData>>();
        foreach (KeyValuePair<LeaderboardType, List<RewardTierData>> kvp in onlineClient.GetRewardTiers())
        {
            List<RewardTierData> theRewards = kvp.Value;
            List<RewardTierData> newRewards = new List<RewardTierData>();
            foreach (RewardTierData rewardData in theRewards)
            {
                if (rewardData.season.number != seasonNumber)
                {
                    continue;
                }
                newRewards.Add(rewardData);

            }
            // Leaving out empty lists means a ContainsKey check is enough to tell whether a mode
            // has rewards.
            if (newRewards.Count > 0)
            {
                newRewardTiers[kvp.Key] = newRewards;
            }
        }
        return newRewardTiers;
    }

    /// <summary>
    /// First disables both tabs and removes their handlers. It then makes only the other mode's tab
    /// clickable, so the tab for the mode on show can never be clicked again. Any mode value other
    /// than the two known ones is set to Arena and handled by the single recursive call.
    /// </summary>
    void SetTabs()
    {
        if (pvpTab != null)
        {
            pvpTab.interactable = false;
            ButtonEvents.RemoveClickEvent(pvpTab);
        }
        if (pveTab != null)
        {
            pveTab.interactable = false;
            ButtonEvents.RemoveClickEvent(pveTab);
        }

        ButtonEvents.AddClickEvent(historyButton, ClickedHistory);

        if (currentType == LeaderboardType.Arena)
        {
            if (pvpTab != null)
            {
                pvpTab.interactable = false;
            }
            if (pveTab != null)
            {
                pveTab.interactable = true;
            }
            ButtonEvents.AddClickEvent(pveTab, ClickedPVETab);
        }
        else if (currentType == LeaderboardType.MissionLevel)
        {
            if (pveTab != null)
            {
                pveTab.interactable = false;
            }
            if (pvpTab != null)
            {
                pvpTab.interactable = true;
            }
            ButtonEvents.AddClickEvent(pvpTab, ClickedPVPTab);
        }
        else
        {
            currentType = LeaderboardType.Arena;
            SetTabs();
        }
    }

    /// <summary>
    /// Switching to the mode already shown does nothing. Otherwise the new mode is fetched from the
    /// top of its board.
    /// </summary>
    void SetTab(LeaderboardType newType)
    {
        if (currentType == newType)
        {
            return;
        }
        currentType = newType;
        // Start rank 0 is clamped to rank 1 in GetLeaderboardData, so the new mode opens at its
        // first page.
        highestRankShowing = 0;
        ShowBusy();
        SetTabs();
        SetupFriendsButton();
        GetData();
    }

    /// <summary>
    /// Sets the button's sprite to one of three states: no Facebook login, friends on, or friends
    /// off. The old handler is removed before adding, so one click runs ClickedFriends once.
    /// </summary>
    public void SetupFriendsButton()
    {
        if (showFriendsButton == null)
        {
            return;
        }
        if (PlayerData.GetUsingFacebook() == false)
        {
            AssetsManager.SetSprite(showFriendsButton.image, cantUseFriendsSprite);
        }
        else if (showingFriends)
        {
            AssetsManager.SetSprite(showFriendsButton.image, showingFriendsSprite);
        }
        else
        {
            AssetsManager.SetSprite(showFriendsButton.image, notShowingFriendsSprite);
        }
        ButtonEvents.RemoveClickEvent(showFriendsButton);
        ButtonEvents.AddClickEvent(showFriendsButton, ClickedFriends);
    }

    /// <summary>
    /// Without a Facebook login, it opens the link flow and runs itself again from the completion
    /// callback, which then toggles the board. With a login, it flips showingFriends and refetches
    /// the same mode.
    /// </summary>
    void ClickedFriends()
    {
        if (PlayerData.GetUsingFacebook() == false)
        {
            facebookLink.Show(null, (string username) => { ClickedFriends(); });
            return;
        }
        showingFriends = !showingFriends;
        LeaderboardType oldType = currentType;
        // Slightly dodgy force to ensure there's a change in tabs here
        if (currentType == LeaderboardType.MissionLevel)
        {
            currentType = LeaderboardType.Arena;
        }
        else
        {
            currentType = LeaderboardType.MissionLevel;
        }
        // SetTab now sees a different currentType, so it restores the old mode, resets paging to
        // the top and fetches with the new friends setting.
        SetTab(oldType);
    }

    public bool UsingSocial()
    {
        return showingFriends;
    }

    /// <summary>
    /// A call made while a fetch is pending is dropped rather than queued. The request starts from
    /// highestRankShowing, which callers set before calling this.
    /// </summary>
    void GetData()
    {
        if (gettingData)
        {
            return;
        }

        gettingData = true;

        GetLeaderboardData(currentType, showingFriends, highestRankShowing, numRanksToShowAtOnce, GotData, DataFailed);
    }

    /// <summary>
    /// Accepts a result only while showing. It stores the page and derives the rank window from the
    /// page's first and last entries. Example: board size 250 and entries ranked 101 to 200 give
    /// highestRankShowing 101, lowestRankShowing 200 and lowestRank 250.
    /// </summary>
    void GotData(int newLowestRank, int newPlayerRank, List<LeaderboardData> data)
    {
        if (!showing)
        {
            return;
        }

        leaderboardData = data;
        lowestRank = newLowestRank;
        playerRank = newPlayerRank;

        // An empty or null page gives a window of 0 to 0. Rank 0 at the top means there is no
        // previous page.
        highestRankShowing = 0;
        if(data != null && data.Count > 0)
        {
            highestRankShowing = data[0].playerRank;
        }

        lowestRankShowing = 0;
        if(data != null && data.Count > 0)
        {
            lowestRankShowing = data[data.Count - 1].playerRank;
        }
        // When the size is unknown (-1) or smaller than the page, the last rank received becomes
        // the end. Example: size -1 with entries ranked 1 to 40 gives lowestRank 40, so no next
        // page is offered.
        if(lowestRankShowing > lowestRank)
        {
            lowestRank = lowestRankShowing;
        }

        EnableRewardsButton();

        SetPlayerRankAndRewards(false);

        // Cleared before ShowData so the reloaded navigation rows hide their spinners and paging
        // clicks are accepted again.
        gettingData = false;
        gotData = true;
        ShowData();

        TestRewards();
    }

    /// <summary>
    /// Returns -1 instead of throwing when the index is outside the list, including an empty list.
    /// </summary>
    int GetRankFromLeaderboardData(List<LeaderboardData> data, int index)
    {
        if(index >= data.Count || index <= -1)
        {
            return -1;
        }
        return data[index].playerRank;
    }

    /// <summary>
    /// After the popup, an empty page with rank -1 goes through GotData so the busy state clears
    /// and the list reloads empty with unranked text.
    /// </summary>
    void DataFailed(string message)
    {
        if (!showing)
        {
            return;
        }

        errorPopup.Show(message, Localisation.LocString("BUTTON_GO_BACK"), errorPopup.Hide );
        GotData(-1, -1, new List<LeaderboardData>());
    }

    void ShowData()
    {
        if (!showing)
        {
            return;
        }

        // The rows are rebuilt only after the list has faded out. The showing checks inside the
        // callbacks cover a screen that hides partway through a fade.
        listFader.FadeOut(() =>
        {
            if (!showing)
            {
                return;
            }

            if (resetPosition)
            {
                resetPosition = false;
                ResetScrollPosition();
            }

            listScroller.ReloadData();

            // Repeats the label update once the reload finishes, so rank and tier text are set
            // again when the rows change.
            SetPlayerRankAndRewards(false);

            HideBusy();

            listFader.FadeIn(() =>
            {
                if (!showing)
                {
                    return;
                }
            });
        }
        );
    }

    /// <summary>
    /// Ignored during a fetch or when the page already starts at rank 1 or 0. Otherwise it moves
    /// the start back by one page size; ShowRank clamps a negative start to 0, which
    /// GetLeaderboardData turns into rank 1.
    /// </summary>
    void ShowPrevious()
    {
        if (gettingData)
        {
            return;
        }
        if (highestRankShowing <= 1)
        {
            return;
        }

        highestRankShowing -= numRanksToShowAtOnce;
        ShowRank(highestRankShowing, false);
    }

    /// <summary>
    /// Ignored during a fetch or when the last rank shown has reached the board's end. Example:
    /// start 1 becomes 101, and GetLeaderboardData then asks for ranks from 100.
    /// </summary>
    void ShowNext()
    {
        if (gettingData)
        {
            return;
        }
        if (lowestRankShowing >= lowestRank)
        {
            return;
        }

        highestRankShowing += numRanksToShowAtOnce;
        ShowRank(highestRankShowing, false);
    }

    /// <summary>
    /// Needs a known rank. When the page already starts at the player's rank, it only scrolls to
    /// the top; otherwise it fetches the page starting at that rank and asks for the scroll to be
    /// reset.
    /// </summary>
    void ShowPlayer()
    {
        if (gettingData)
        {
            return;
        }
        if (playerRank <= -1)
        {
            return;
        }
        if (highestRankShowing == playerRank)
        {
            ResetScrollPosition();
            return;
        }

        ShowRank(playerRank, true);
    }

    /// <summary>
    /// Sets an estimated window before the fetch, with the end capped at lowestRank. GotData later
    /// replaces both ends with the ranks actually received.
    /// </summary>
    void ShowRank(int rank, bool doResetPosition)
    {
        highestRankShowing = rank;
        if (highestRankShowing < 0)
        {
            highestRankShowing = 0;
        }
        lowestRankShowing = highestRankShowing + numRanksToShowAtOnce;
        if (lowestRankShowing > lowestRank)
        {
            lowestRankShowing = lowestRank;
        }

        resetPosition = doResetPosition;

        GetData();
    }

    /// <summary>
    /// Called from the navigation rows' click handlers just after the fetch starts, so the clicked
    /// row shows a spinner while gettingData is true.
    /// </summary>
    void ShowRowAsBusyIfShould(LeaderboardCellView cellView)
    {
        if (gettingData)
        {
            cellView.ShowBusy();
        }
        else
        {
            cellView.HideBusy();
        }
    }

    void ShowBusy()
    {
        busyIndicator.SetActive(true);
    }

    void HideBusy()
    {
        busyIndicator.SetActive(false);
    }

    void ResetScrollPosition()
    {
        // A vertical normalized position of 1 is the top of a Unity ScrollRect.
        listScrollerBasic.verticalNormalizedPosition = 1.0f;
    }

    void ClickedPVPTab()
    {
        SetTab(LeaderboardType.Arena);
    }

    void ClickedPVETab()
    {
        SetTab(LeaderboardType.MissionLevel);
    }

    /// <summary>
    /// With no rank (0 or less), both labels show the same "checking" or "unranked" text. With a
    /// rank, the number is shown and the tier text is worked out only when online; offline the
    /// reward label is left empty.
    /// </summary>
    void SetPlayerRankAndRewards(bool showChecking)
    {
        string rankString = string.Empty;
        string rewardString = string.Empty;
        if (playerRank <= 0)
        {
            if (showChecking)
            {
                rankString = Localisation.LocString("LEADERBOARD_CHECKING");
            }
            else
            {
                rankString = Localisation.LocString("LEADERBOARD_UNRANKED");
            }
            rewardString = rankString;
        }
        else
        {
            rankString = playerRank.ToString();
            if (onlineClient.Online())
            {
                rewardString = CalculateRewardTierString(currentType, playerRank);
            }
        }
        currentRankText.text = rankString;
        currentRewardText.text = rewardString;
    }

    /// <summary>
    /// Tiers are counted from zero but shown from one, so tier 0 reads as the tier label followed
    /// by "1". A negative tier is followed by the unranked text instead.
    /// </summary>
    public string GetRewardTierString(int rewardTier)
    {
        string rankString = string.Empty;
        if (rewardTier >= 0)
        {
            rankString = (rewardTier + 1).ToString();
        }
        else
        {
            rankString = Localisation.LocString("LEADERBOARD_UNRANKED");
        }
        string rewardString = Localisation.LocString("LEADERBOARD_TIER") + " " + rankString;
        return rewardString;
    }

    /// <summary>
    /// Without a cached season there is no tier table to use, so the text shows as unranked.
    /// </summary>
    public string CalculateRewardTierString(LeaderboardType type, int useRank)
    {
        int rewardTier = -1;
        if (currentSeason != null)
        {
            rewardTier = CalculateRewardTier(type, currentSeason.number, useRank );
        }
        return GetRewardTierString(rewardTier);
    }

    public void CalculateRewardTiers(LeaderboardType type, int seasonNumber)
    {
        CalculateRewardTier(type, seasonNumber, -1);
    }

    /// <summary>
    /// The board size is taken from lowestRank, as left by the latest fetch.
    /// </summary>
    public int CalculateRewardTier(LeaderboardType type, int seasonNumber, int useRank)
    {
        return CalculateRewardTier(type, seasonNumber, useRank, lowestRank);
    }

    /// <summary>
    /// Turns each tier's percentage breakpoint into a rank cut-off for a board of the given size,
    /// stores it in requiredRank, and returns the first tier whose cut-off is at or above useRank.
    /// Example: size 200 with breakpoints 1, 10, 50 and 100 gives cut-offs 2, 20, 100 and 200, and
    /// rank 15 falls in tier 1.
    /// </summary>
    public int CalculateRewardTier(LeaderboardType type, int seasonNumber, int useRank, int size)
    {
        // Ranks of 0 or less have no tier, and the cut-offs are not worked out for them.
        if (useRank <= 0)
        {
            return -1;
        }
        // Built lazily on first use. Once built, the seasonNumber argument no longer changes which
        // tiers are used.
        if (rewardTiers == null)
        {
            GetRewardTiers(seasonNumber);
        }
        if (!rewardTiers.ContainsKey(type))
        {
            return -1;
        }
        List<RewardTierData> theRewardTiers = rewardTiers[type];
        // Starts past the last tier. A rank beyond every cut-off returns Count, which
        // GetRewardTierData clamps to the last tier.
        int rewardTier = theRewardTiers.Count;
        float sizeFloat = size;
        int previousRank = 0;
        for (int i = 0; i < theRewardTiers.Count; ++i)
        {
            float percProgress = theRewardTiers[i].percentageBreakpoint;
            float percProgress100ths = percProgress / 100.0f;
            int theRank = Mathf.FloorToInt(percProgress100ths * sizeFloat);
            // Cut-offs are kept at least 1 and rise strictly from tier to tier. Example: size 0
            // makes every floor 0, and the cut-offs become 1, 2, 3 and 4.
            if (theRank < 1)
            {
                theRank = 1;
            }
            if (theRank <= previousRank)
            {
                theRank = previousRank + 1;
            }
            // The last tier always reaches the whole board when the size is known, so every ranked
            // player has a tier. When the size is 0 the last cut-off keeps its computed value.
            if ((i >= theRewardTiers.Count - 1) && size > 0)
            {
                theRank = size;
            }
            theRewardTiers[i].requiredRank = theRank;
            if (useRank > -1 && i < rewardTier)
            {
                if (useRank <= theRewardTiers[i].requiredRank)
                {
                    rewardTier = i;
                }
            }
            previousRank = theRank;
        }
        return rewardTier;
    }

    /// <summary>
    /// Returns null for a negative tier, or after logging when the mode has no tiers. A tier past
    /// the end is clamped to the last one; for example, tier 4 of 4 tiers returns index 3.
    /// </summary>
    public RewardTierData GetRewardTierData(LeaderboardType type, int seasonNumber, int rewardTier)
    {
        if (rewardTier <= -1)
        {
            return null;
        }

        if (rewardTiers == null)
        {
            GetRewardTiers(seasonNumber);
        }

        List<RewardTierData> theRewardTiers = null;
        if (rewardTiers != null)
        {
            if (rewardTiers.ContainsKey(type))
            {
                theRewardTiers = rewardTiers[type];
            }
        }

        if ((theRewardTiers == null) || (theRewardTiers.Count <= 0))
        {
            OurLog.LogError("Leaderboard GetRewardTierData " + type.ToString() + " " + seasonNumber.ToString() + " " + rewardTier.ToString() + " data not found");
            return null;
        }

        if (rewardTier >= theRewardTiers.Count)
        {
            rewardTier = theRewardTiers.Count - 1;
        }
        else if(rewardTier < 0)
        {
            rewardTier = 0;
        }

        return theRewardTiers[rewardTier];
    }

    /// <summary>
    /// Tears down the overlay and drops the reference, so calling it again, or with no overlay
    /// open, does nothing.
    /// </summary>
    void ClearRewards()
    {
        if (rewardsOverlay == null)
        {
            return;
        }
        rewardsOverlay.Clear();
        Pooler.DestroyUnpooled(rewardsOverlay.gameObject);
        rewardsOverlay = null;
    }

    /// <summary>
    /// Replaces any open overlay with a new one listing this mode's tiers. It logs and stops when
    /// the season has no tiers for the mode. The overlay's close callback destroys it through
    /// ClearRewards.
    /// </summary>
    void ShowRewards()
    {
        ClearRewards();
        if (!rewardTiers.ContainsKey(currentType))
        {
            OurLog.LogError("Leaderboard ShowRewards for type " + currentType.ToString() + " but no rewards found...");
            return;
        }
        // Refreshes the requiredRank values before the overlay reads the list.
        CalculateRewardTiers(currentType, onlineClient.CurrentSeason().number);
        List<RewardTierData> theRewardTiers = rewardTiers[currentType];
        GameObject overlayGameObject = Pooler.Instantiate(rewardsOverlayPrefab.gameObject);
        rewardsOverlay = overlayGameObject.GetComponent<SeasonRewardsOverlay>();
        // SetParent with one argument keeps the world position, so the scale, offsets and z are
        // reset below to match the prefab's layout under this screen.
        rewardsOverlay.transform.SetParent(transform);
        RectTransform useRect = rewardsOverlay.GetComponent<RectTransform>();
        if (useRect != null)
        {
            useRect.localScale = Vector3.one;
            RectTransform prefabRect = rewardsOverlayPrefab.GetComponent<RectTransform>();
            if (prefabRect != null)
            {
                useRect.offsetMin = prefabRect.offsetMin;
                useRect.offsetMax = prefabRect.offsetMax;
            }
            Vector3 newPos = useRect.anchoredPosition3D;
            newPos.z = 0.0f;
            useRect.anchoredPosition3D = newPos;
        }
        rewardsOverlay.Show(itemsManager, theRewardTiers, () => { ClearRewards(); });
    }

    /// <summary>
    /// Called on every GotData result, including the empty result after a failure.
    /// </summary>
    void EnableRewardsButton()
    {
        showRewardsButton.interactable = true;
        ButtonEvents.AddClickEvent(showRewardsButton, ShowRewards);
    }

    void DisableRewardsButton()
    {
        showRewardsButton.interactable = false;
        ButtonEvents.RemoveClickEvent(showRewardsButton);
    }

    /// <summary>
    /// Returns a localisation key, not translated text. The cell view receives the key.
    /// </summary>
    string GetUnrankedMessageForMode()
    {
        if (currentType == LeaderboardType.Arena)
        {
            return "LEADERBOARD_UNRANKED_ARENA";
        }
        else if (currentType == LeaderboardType.MissionLevel)
        {
            return "LEADERBOARD_UNRANKED_MISSION";
        }

        /* not one that ever will get shown */
        return "LEADERBOARD_UNRANKED";
    }

    // EnhancedScroller

    public int GetNumberOfCells(EnhancedUI.EnhancedScroller.EnhancedScroller scroller)
    {
        // Reports no rows until the first result arrives.
        if (!gotData)
        {
            return 0;
        }
        // Two extra rows wrap the entries: a top row for previous-page, jump-to-player or message,
        // and a bottom row for next-page or jump. For example, 100 entries make 102 cells.
        return leaderboardData.Count + 2;
    }

    public float GetCellViewSize(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex)
    {
        // Every row has the same fixed height.
        return 59.0f;
    }

    public EnhancedUI.EnhancedScroller.EnhancedScrollerCellView GetCellView(EnhancedUI.EnhancedScroller.EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        // EnhancedScroller may hand back a recycled view, so each branch below sets up the row for
        // its role.
        LeaderboardCellView cellView = scroller.GetCellView(cellViewPrefab) as LeaderboardCellView;
        // After this shift, -1 is the top row, 0 to Count-1 are entries and Count is the bottom
        // row.
        dataIndex--;
        if (dataIndex == -1)
        {
            // Example: window 1 to 100 on a 250-rank board with the player at 180. The top row
            // offers a jump because 180 is outside the window, and the bottom row offers the next
            // page because 100 is below 250.
            if (highestRankShowing > 1)
            {
                cellView.SetClickPrevious(() => { ShowPrevious(); ShowRowAsBusyIfShould(cellView); });
            }
            else
            {
                if (playerRank > 0)
                {
                    if (playerRank < highestRankShowing || playerRank > lowestRankShowing)
                    {
                        cellView.SetClickJump(() => { ShowPlayer(); ShowRowAsBusyIfShould(cellView); });
                    }
                    else
                    {
                        cellView.SetMessage(GetUnrankedMessageForMode());
                    }
                }
                else
                { 
                    cellView.SetMessage(GetUnrankedMessageForMode());
                }
            }
            ShowRowAsBusyIfShould(cellView);
        }
        else if (dataIndex >= leaderboardData.Count)
        {
            // When no further page exists, the bottom row offers a jump only if the player's rank
            // lies outside the window; otherwise it is hidden.
            if (lowestRankShowing < lowestRank)
            {
                cellView.SetClickNext(() => { ShowNext(); ShowRowAsBusyIfShould(cellView); });
            }
            else
            {
                if (playerRank > 0)
                {
                    if (playerRank < highestRankShowing || playerRank > lowestRankShowing)
                    {
                        cellView.SetClickJump(() => { ShowPlayer(); ShowRowAsBusyIfShould(cellView); });
                    }
                    else
                    {
                        cellView.Hide();
                    }
                }
                else
                {
                    cellView.Hide();
                }
            }
            ShowRowAsBusyIfShould(cellView);
        }
        else if (leaderboardData != null && dataIndex >= 0 && dataIndex < leaderboardData.Count)
        {
            // Entry rows receive the player's own profile id along with the entry, mode and the
            // managers needed for portraits and icons.
            cellView.SetData(leaderboardData[dataIndex], currentType, onlineClient.GetOnlineProfileId(), heroesManager, itemsManager);
        }
        else
        {
            cellView.Hide();
        }

        return cellView;
    }

    // Direct calls to receive data

    public void GetLeaderboardData(LeaderboardType type, bool useSocial, int startFromRank, int numRecordsToShow, Action<int, int, List<LeaderboardData>> onComplete, Action<string> onFailed)
    {
        // The requested start is moved back one rank and clamped to 1. Example: start 101 requests
        // from rank 100, and start 0 or 1 requests from rank 1.
        int firstRank = startFromRank - 1;
        if(firstRank < 1)
        {
            firstRank = 1;
        }
        int numRecords = numRecordsToShow;
        LeaderboardType leaderboardType = type;
        int theSeasonNumber = -1;
        // Offline the season stays -1, and LeaderboardId then builds an id without a season
        // prefix.
        if (onlineClient.Online())
        {
            theSeasonNumber = onlineClient.CurrentSeason().number;
        }

        Action<int, int, List<LeaderboardData>> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;

        // The friends board comes back in one request, and its entry count minus one is reported
        // as the lowest rank. The global board needs two requests: the player's rank first, then
        // the page.
        if (useSocial)
        {
            GetSocialLeaderboard(theSeasonNumber, leaderboardType, false, onlineClient.GetOnlineProfileId(), (List<LeaderboardData> leaderboardData, int playerRank, int playerScore, int leaderboardSize) => {
                if (completeFunc != null)
                {
                    completeFunc(leaderboardData.Count - 1, playerRank, leaderboardData);
                }
            }, failedFunc);
        }
        else
        {
            CurrentPlayerRank(theSeasonNumber, type, false, false,
                (int playerRank, int playerScore, int leaderboardSize) =>
                {
                    GetLeaderboardDataWithPlayerRank(leaderboardType, playerRank, leaderboardSize, firstRank, numRecords, completeFunc, failedFunc);
                },
                (string error) =>
                {
                    // A failed rank lookup is not reported. The page still loads, with rank -1 and
                    // size -1, so the player shows as unranked.
                    GetLeaderboardDataWithPlayerRank(leaderboardType, -1, -1, firstRank, numRecords, completeFunc, failedFunc);
                }
            );
        }
    }

    /// <summary>
    /// Requests ranks startFromRank to startFromRank + numRecordsToShow, for example 1 to 101. It
    /// passes the player's rank through unchanged. Any page error reaches the caller as the one
    /// localised load-failure message.
    /// </summary>
    void GetLeaderboardDataWithPlayerRank(LeaderboardType type, int playerRank, int leaderboardSize, int startFromRank, int numRecordsToShow, Action<int, int, List<LeaderboardData>> onComplete, Action<string> onFailed)
    {
        Action<int, int, List<LeaderboardData>> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        int ourRank = playerRank;
        int firstRank = startFromRank;
        int lastRank = firstRank + numRecordsToShow;

        int seasonNumber = -1;
        if (onlineClient.Online())
        {
            seasonNumber = onlineClient.CurrentSeason().number;
        }

        GetLeaderboardPage(seasonNumber, type, firstRank, lastRank, (List<LeaderboardData> leaderboardPage) =>
        {
            // The board's size is its lowest rank; without it, the page's last rank stands in.
            int lowestRank = leaderboardSize;
            if (leaderboardPage.Count > 0 && leaderboardPage[leaderboardPage.Count - 1].playerRank > lowestRank)
            {
                lowestRank = leaderboardPage[leaderboardPage.Count - 1].playerRank;
            }
            if (completeFunc != null)
            {
                completeFunc(lowestRank, ourRank, leaderboardPage);
            }
        },
        (string error) =>
        {
            if (failedFunc != null)
            {
                failedFunc(Localisation.LocString("ONLINE_LEADERBOARD_FAILED_TO_LOAD"));
            }
        }
    );
    }

    // cb: (rank, score, leaderboardSize)
    public void CurrentPlayerRank(int seasonNumber, LeaderboardType type, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        // Global board only. A missing entry for the player is treated as a failure, not as a
        // last-place result.
        CurrentPlayerRank(seasonNumber, type, false, false, onComplete, onFailed);
    }

    /// <summary>
    /// Friends lookups scan the friends board for the player's own profile id; global lookups read
    /// the player's view on the season's board.
    /// </summary>
    public void CurrentPlayerRank(int seasonNumber, LeaderboardType type, bool usingSocial, bool defaultLast, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        if (usingSocial)
        {
            CurrentPlayerRankSocial(seasonNumber, type, defaultLast, onComplete, onFailed);
        }
        else
        {
            string theLeaderboardId = this.LeaderboardId(type, seasonNumber);
            CurrentPlayerRank(theLeaderboardId, defaultLast, onComplete, onFailed);
        }
    }

    /// <summary>
    /// Asks brainCloud for the player's view with no entries before or after and with the board
    /// size included, so the first entry returned is the player's own. It reports (rank, score,
    /// size). When the player has no entry and defaultLast is set, it reports (size, -1, size),
    /// ranking the player last.
    /// </summary>
    public void CurrentPlayerRank(string leaderboardId, bool defaultLast, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        Action<int, int, int> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        string theLeaderboardId = leaderboardId;
        bool doLast = defaultLast;

        
            BrainCloudWrapper.GetBC().SocialLeaderboardService.GetGlobalLeaderboardView(theLeaderboardId, BrainCloudSocialLeaderboard.SortOrder.HIGH_TO_LOW, 0, 0, true,
                (string jsonResponse, object cbGlobalObject) =>
                {
                    JSONObject gotData = JsonIdleHelper.GetDataFromJSONResponse(jsonResponse);
                    if (gotData == null)
                    {
                        if (failedFunc != null)
                        {
                            failedFunc("Couldn't get data from GetGlobalLeaderboardView response");
                        }
                        return;
                    }

                int theLeaderboardSize = -1;
                    int indexLeaderboardSize = gotData.keys.IndexOf("leaderboardSize");
                    if (indexLeaderboardSize > -1)
                    {
                        string strLeaderboardSize = JsonIdleHelper.SanitiseString(gotData.list[indexLeaderboardSize].ToString());
                        // TryParse writes 0 on failure, so a size that will not parse becomes 0,
                        // while a missing size stays -1.
                        int.TryParse(strLeaderboardSize, out theLeaderboardSize);
                    }

                if (gotData.keys.Contains("leaderboard") == false)
                    {
                        // Special logic here when get a no results response

                        if (completeFunc != null && doLast)
                        {
                            completeFunc(theLeaderboardSize, -1, theLeaderboardSize);
                        }
                        else if (failedFunc != null)
                        {
                            failedFunc("Couldn't get leaderboard list from PlayerRank data");
                        }
                        return;
                    }

                    JSONObject theLeaderboardJSON = gotData["leaderboard"];
                    if (theLeaderboardJSON == null || theLeaderboardJSON.list == null || theLeaderboardJSON.list.Count <= 0)
                    {
                        // Special logic here when get a no results response

                        if (completeFunc != null && doLast)
                        {
                            completeFunc(theLeaderboardSize, -1, theLeaderboardSize);
                        }
                        else if (failedFunc != null)
                        {
                            failedFunc("Leaderboard list was empty");
                        }
                        return;
                    }

                    JSONObject first = theLeaderboardJSON.list[0];
                    int keyIndex = first.keys.IndexOf("rank");
                    // SanitiseString is used on the JSON value before it is parsed as a number.
                    string strRank = JsonIdleHelper.SanitiseString(first.list[keyIndex].ToString());
                    int rank = -1;
                    int.TryParse(strRank, out rank);

                    // Only negative ranks are rejected here. A value that fails to parse comes out
                    // of TryParse as 0.
                    if (rank <= -1)
                    {
                        if (failedFunc != null)
                        {
                            failedFunc("Rank from data was invalid");
                        }
                        return;
                    }

                int score = -1;
                    int indexScore = first.keys.IndexOf("score");
                    string strScore = JsonIdleHelper.SanitiseString(first.list[indexScore].ToString());
                    if(!int.TryParse(strScore, out score))
                    {
                        score = -1;
                    }

                    if (completeFunc != null)
                    {
                        completeFunc(rank, score, theLeaderboardSize);
                    }
                },
            (int statusCode, int reasonCode, string statusMessage, object cbObject) =>
            {
                string errorString = "PlayerRank failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
                OurLog.Log(errorString);

                // A board that does not exist yet counts as success with every value -1, so
                // callers show unranked instead of an error.
                if (statusCode == OnlineClient.Error_NoLeaderboard)
                {
                    if (completeFunc != null)
                    {
                        completeFunc(-1, -1, -1);
                    }
                }
                else
                {
                    string message = Localisation.LocString("ONLINE_RANKING_FAILED");
                    // When CheckExpired returns false, the error is reported here. Otherwise the
                    // retry and failure lambdas passed to it decide the outcome, and the retry
                    // repeats this same lookup with the same callbacks.
                    if (!onlineClient.CheckExpired(reasonCode, () => { CurrentPlayerRank(theLeaderboardId, doLast, completeFunc, failedFunc); }, () => { if (failedFunc != null) { failedFunc(message); } }))
                    {
                        if (failedFunc != null)
                        {
                            failedFunc(message);
                        }
                    }
                }
            }
            );
    }

    public void CurrentPlayerRankSocial(int seasonNumber, LeaderboardType type, bool defaultLast, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        PlayerRankSocial(onlineClient.GetOnlineProfileId(), seasonNumber, type, defaultLast, onComplete, onFailed);
    }

    /// <summary>
    /// Fetches the friends board. It finds the given profile's rank by scanning the raw JSON, then
    /// converts the entries. An empty board is reported as a failure, unlike an empty global page.
    /// </summary>
    public void GetSocialLeaderboard(int seasonNumber, LeaderboardType type, bool defaultLast, string profileIdForRank, Action<List<LeaderboardData>, int, int, int> onComplete, Action<string> onFailed)
    {
        Action<List<LeaderboardData>, int, int, int> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        int theSeason = seasonNumber;
        LeaderboardType theType = type;
        string theLeaderboardId = this.LeaderboardId(type, seasonNumber);
        bool doDefaultLast = defaultLast;
        string getRankForProfileId = profileIdForRank;

        BrainCloudWrapper.GetBC().SocialLeaderboardService.GetSocialLeaderboard(theLeaderboardId, false,
        (string jsonResponse, object cbGlobalObject) =>
        {
            JSONObject gotData = JsonIdleHelper.GetDataFromJSONResponse(jsonResponse);
            if (gotData == null)
            {
                if (failedFunc != null)
                {
                    failedFunc("Couldn't get data from GetSocialLeaderboard response");
                }
                return;
            }

            if (gotData.keys.Contains("social_leaderboard") == false)
            {
                if (failedFunc != null)
                {
                    failedFunc("Couldn't get leaderboard list from GetSocialLeaderboard data");
                }
                return;
            }

            JSONObject theLeaderboardJSON = gotData["social_leaderboard"];
            if (theLeaderboardJSON == null || theLeaderboardJSON.list == null || theLeaderboardJSON.list.Count <= 0)
            {
                if (failedFunc != null)
                {
                    failedFunc("Leaderboard list was empty");
                }
                return;
            }

            int playerRank = -1;
            int playerScore = -1;
            // With an empty profile id the rank lookup is skipped, and rank and score stay -1.
            if (getRankForProfileId != string.Empty)
            {
                GetPlayerDataInLeaderboardData(getRankForProfileId, doDefaultLast, theLeaderboardJSON.list, out playerRank, out playerScore);
            }

            List<LeaderboardData> theLeaderboardData = LeaderboardDataFromJSON(theLeaderboardJSON);

            if (completeFunc != null)
            {
                // The size reported is the number of entries that survived conversion, which can
                // be less than the raw list.
                completeFunc(theLeaderboardData, playerRank, playerScore, theLeaderboardData.Count);
            }
        },
        (int statusCode, int reasonCode, string statusMessage, object cbObject) =>
        {
            string errorString = "GetSocialLeaderboard failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
            OurLog.Log(errorString);

            if (statusCode == OnlineClient.Error_NoLeaderboard)
            {
                if (completeFunc != null)
                {
                    // A missing board completes with an empty list and -1 for rank, score and
                    // size, the same as for the global lookups.
                    completeFunc(new List<LeaderboardData>(), -1, -1, -1);
                }
            }
            else
            {
                string message = Localisation.LocString("ONLINE_RANKING_FAILED");
                if (!onlineClient.CheckExpired(reasonCode, () => { GetSocialLeaderboard(theSeason, theType, doDefaultLast, getRankForProfileId, completeFunc, failedFunc); }, () => { if (failedFunc != null) { failedFunc(message); } }))
                {
                    if (failedFunc != null)
                    {
                        failedFunc(message);
                    }
                }
            }
        }
        );
    }

    // cb: (rank, size)
    public void OtherPlayerRank(string profileId, int seasonNumber, LeaderboardType type, Action<int, int> onComplete, Action<string> onFailed)
    {
        // Asks the cloud script named GetPlayerRank for another profile's rank and board size on a
        // given season's board. Rank and size default to 0 when missing or unparseable.
        Action<int, int> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        string theProfileId = profileId;
        int theSeason = seasonNumber;
        LeaderboardType theType = type;
        string leaderboardId = this.LeaderboardId(type, seasonNumber);
        // The script's input is a JSON object holding the game version, the profile id and the
        // leaderboard id, built by string concatenation.
        string rankData = "{\"gameVersion\":\"" + dataManager.currentVersion + "\", \"profileId\":\"" + profileId + "\", \"leaderboardName\":\"" + leaderboardId + "\"}";

        BrainCloudWrapper.GetBC().GetScriptService().RunScript("GetPlayerRank", rankData,
            (string jsonResponse, object cbObject) =>
            {
                OurLog.Log("OtherPlayerRank response: " + jsonResponse);

                JSONObject gotData = JsonIdleHelper.GetDataFromJSONResponse(jsonResponse);
                if (gotData == null)
                {
                    if (failedFunc != null)
                    {
                        failedFunc("Couldn't get data from OtherPlayerRank response");
                    }
                    return;
                }

                Dictionary<string, string> theObject = JsonIdleHelper.DictionaryFromJSON(gotData);
                int rank = 0;
                if (theObject.ContainsKey("rank"))
                {
                    string rankString = JsonIdleHelper.SanitiseString(theObject["rank"]);
                    if (!int.TryParse(rankString, out rank))
                    {
                        rank = 0;
                    }
                }
                int size = 0;
                if (theObject.ContainsKey("size"))
                {
                    string sizeString = JsonIdleHelper.SanitiseString(theObject["size"]);
                    if (!int.TryParse(sizeString, out size))
                    {
                        size = 0;
                    }
                }

                if (completeFunc != null)
                {
                    completeFunc(rank, size);
                }
            },
            (int statusCode, int reasonCode, string statusMessage, object cbObject) =>
            {
                string errorString = "UpdatePlayer failed statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
                OurLog.Log(errorString);
                // Failures pass on the server's status message, not a localised one.
                string message = statusMessage;
                if (!onlineClient.CheckExpired(reasonCode, () => { OtherPlayerRank(theProfileId, theSeason, theType, completeFunc, failedFunc); }, () => { if (failedFunc != null) { failedFunc(message); } }))
                {
                    if (failedFunc != null)
                    {
                        failedFunc(message);
                    }
                }
            }
            );
    }

    // cb: (rank, score, total)
    public void PlayerRankSocial(string profileId, int seasonNumber, LeaderboardType type, bool defaultLast, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        // Drops the entry list from GetSocialLeaderboard and reports (rank, score, size).
        Action<int, int, int> completeFunc = onComplete;
        GetSocialLeaderboard(seasonNumber, type, defaultLast, profileId,
                    (List<LeaderboardData> leaderboard, int playerRank, int playerScore, int leaderboardSize) =>
                    {
                        if (completeFunc != null)
                        {
                            completeFunc(playerRank, playerScore, leaderboardSize);
                        }
                    },
                    onFailed
            );
    }

    /// <summary>
    /// Walks the raw entries from last to first and stops at the given profile. The first entry
    /// with a numeric score sets the rank to its position, and each later numeric-score entry
    /// lowers it by one. Example: five entries with the player at index 2 give 5, 4, then 3. If the
    /// profile is absent or the rank reaches 0, the rank is -1; with defaultLast it becomes the
    /// entry count with score 0.
    /// </summary>
    void GetPlayerDataInLeaderboardData(string profileId, bool defaultLast, List<JSONObject> leaderboardData, out int playerRank, out int playerScore)
    {
        int theRank = -1;
        playerRank = -1;
        int theScore = -1;
        playerScore = -1;
        bool found = false;
        for (int i = leaderboardData.Count - 1; i >= 0; --i)
        {
            JSONObject entry = leaderboardData[i];
            string foundProfileId = JsonIdleHelper.SanitiseStringExtents(entry["playerId"].ToString());

            int scoreInt = -1;
            if (int.TryParse(JsonIdleHelper.SanitiseStringExtents(entry["score"].ToString()), out scoreInt))
            {
                if (theRank == -1)
                {
                    theRank = i + 1;
                }
                else
                {
                    theRank--;
                }
            }

            if (foundProfileId == profileId)
            {
                // The current player
                found = true;
                // The score that goes with the rank is the player's entry's own parsed score, or 0
                // if it did not parse.
                theScore = scoreInt;
                break;
            }
        }

        if (!found)
        {
            // Player is not in the leaderboard
            theRank = -1;
        }
        if (theRank == 0)
        {
            theRank = -1;
        }
        if (theRank == -1 && defaultLast)
        {
            theRank = leaderboardData.Count;
            theScore = 0;
        }
        playerRank = theRank;
        playerScore = theScore;
    }

    /// <summary>
    /// Converts raw entries into LeaderboardData and skips any entry missing a usable rank, a data
    /// payload, a playerId, a non-negative score, or a name and at least one hero. When an entry
    /// has no rank key, its 1-based position in the raw list is used, which counts entries dropped
    /// before it.
    /// </summary>
    List<LeaderboardData> LeaderboardDataFromJSON(JSONObject leaderboard)
    {
        List<LeaderboardData> newData = new List<LeaderboardData>();
        // One entry object is reused across skipped entries and replaced only after it is added to
        // the list.
        LeaderboardData newEntry = new LeaderboardData();
        for (int i = 0; i < leaderboard.list.Count; ++i)
        {
            JSONObject entry = leaderboard.list[i];

            int rank = -1;
            int indexRank = entry.keys.IndexOf("rank");
            if (indexRank > -1)
            {
                string strRank = JsonIdleHelper.SanitiseString(entry.list[indexRank].ToString());
                int.TryParse(strRank, out rank);
                if (rank <= -1)
                {
                    continue;
                }
            }
            else
            {
                rank = i + 1;
            }

            JSONObject otherData = null;
            // The payload may sit under either key, with "data" checked first.
            int indexOtherData = entry.keys.IndexOf("data");
            if (indexOtherData <= -1)
            {
                indexOtherData = entry.keys.IndexOf("otherData");
            }
            if (indexOtherData > -1)
            {
                otherData = entry.list[indexOtherData];
            }
            if (JsonIdleHelper.IsNull(otherData))
            {
                continue;
            }

            int indexPlayerId = entry.keys.IndexOf("playerId");
            int indexScore = entry.keys.IndexOf("score");
            if (indexPlayerId <= -1 || indexScore <= -1)
            {
                continue;
            }

            string profileId = JsonIdleHelper.SanitiseString(entry.list[indexPlayerId].ToString());
            if (profileId == null || profileId.Length <= 0)
            {
                continue;
            }
            string strScore = JsonIdleHelper.SanitiseString(entry.list[indexScore].ToString());
            if (strScore == null || strScore.Length <= 0)
            {
                continue;
            }
            int score = -1;
            int.TryParse(strScore, out score);
            if (score <= -1)
            {
                continue;
            }

            int indexName = otherData.keys.IndexOf("name");
            int indexHeroes = otherData.keys.IndexOf("heroes");
            if (indexName <= -1 || indexHeroes <= -1)
            {
                continue;
            }

            string name = JsonIdleHelper.SanitiseString(otherData.list[indexName].ToString());
            if (name == null)
            {
                name = string.Empty;
            }

            JSONObject heroesJSON = otherData.list[indexHeroes];
            if (heroesJSON == null || heroesJSON.list == null || heroesJSON.list.Count <= 0)
            {
                continue;
            }

            newEntry.heroes.FromJSON(heroesJSON, heroesManager);
            if (newEntry.heroes.data.Count <= 0)
            {
                // The reused entry object may already hold heroes from this failed parse, so they
                // are cleared before the next entry uses it.
                newEntry.heroes.Clear();
                continue;
            }

            newEntry.playerRank = rank;
            newEntry.playerScore = score;
            newEntry.profileId = profileId;
            newEntry.playerName = name;

            newData.Add(newEntry);
            newEntry = new LeaderboardData();
        }

        return newData;
    }

    /// <summary>
    /// Takes 1-based ranks and asks brainCloud for the matching 0-based index range, for example
    /// ranks 100 to 200 become indices 99 to 199. A missing leaderboard key is an error, but an
    /// empty list completes with an empty page.
    /// </summary>
    public void GetLeaderboardPage(int seasonNumber, LeaderboardType type, int firstRank, int lastRank, Action<List<LeaderboardData>> onComplete, Action<string> onFailed)
    {
        Action<List<LeaderboardData>> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        int theSeason = seasonNumber;
        LeaderboardType theType = type;
        // The 1-based values are copied before the parameters are shifted below, so a retry after
        // expiry sends the same range and not one shifted again.
        int theFirst = firstRank;
        int theLast = lastRank;
        string leaderboardId = this.LeaderboardId(type, seasonNumber);

        firstRank--;
        if (firstRank < 0)
        {
            firstRank = 0;
        }
        lastRank--;
        // The end index is never below the start, so a reversed or equal range asks for a single
        // index.
        if (lastRank < firstRank)
        {
            lastRank = firstRank;
        }

        BrainCloudWrapper.GetBC().SocialLeaderboardService.GetGlobalLeaderboardPage(leaderboardId, BrainCloudSocialLeaderboard.SortOrder.HIGH_TO_LOW, firstRank, lastRank, true,
            (string jsonResponse, object cbGlobalObject) =>
            {
                JSONObject gotData = JsonIdleHelper.GetDataFromJSONResponse(jsonResponse);
                if (gotData == null)
                {
                    if (failedFunc != null)
                    {
                        failedFunc("Couldn't get data from GetLeaderboardPage response");
                    }
                    return;
                }

                if (gotData.keys.Contains("leaderboard") == false)
                {
                    if (failedFunc != null)
                    {
                        failedFunc("Couldn't get leaderboard list from GetLeaderboardPage data");
                    }
                    return;
                }

                List<LeaderboardData> newData = new List<LeaderboardData>();
                JSONObject leaderboard = gotData["leaderboard"];
                if (leaderboard == null || leaderboard.list == null || leaderboard.list.Count <= 0)
                {
                    if (completeFunc != null)
                    {
                        completeFunc(newData);
                    }
                    return;
                }
                newData = LeaderboardDataFromJSON(leaderboard);

                if (completeFunc != null)
                {
                    completeFunc(newData);
                }
            },
            (int statusCode, int reasonCode, string statusMessage, object cbObject) =>
            {
                string errorString = "GetLeaderboardPage failed, statusCode: " + statusCode + " reasonCode: " + reasonCode + " statusMessage: " + statusMessage;
                OurLog.Log(errorString);

                // A board that does not exist yet yields an empty page, not an error.
                if (statusCode == OnlineClient.Error_NoLeaderboard)
                {
                    if (completeFunc != null)
                    {
                        completeFunc(new List<LeaderboardData>());
                    }
                    return;
                }

                string message = Localisation.LocString("ONLINE_RANKING_FAILED");
                if (!onlineClient.CheckExpired(reasonCode, () => { GetLeaderboardPage(theSeason, theType, theFirst, theLast, completeFunc, failedFunc); }, () => { if (failedFunc != null) { failedFunc(message); } }))
                {
                    if (failedFunc != null)
                    {
                        failedFunc(message);
                    }
                }
            }
            );
    }

    // (playerRank, newRank, newScore)
    public void GetNewPlayerRank(int currentRank, bool social, Action<int, int, int> onComplete, Action<string> onFailed)
    {
        // Reads the player's rank on the Arena board, with defaultLast set so a missing entry
        // counts as last place. It reports the rank passed in alongside the new rank and score.
        // Season -1 is used when there is no current season.
        Action<int, int, int> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        int playerRank = currentRank;
        int theSeason = -1;
        SeasonData seasonData = onlineClient.CurrentSeason();
        if (seasonData != null)
        {
            theSeason = seasonData.number;
        }

        CurrentPlayerRank(theSeason, LeaderboardType.Arena, social, true,
                          (int newRank, int newScore, int newSize) =>
                          {
                              if (completeFunc != null)
                              {
                                  completeFunc(playerRank, newRank, newScore);
                              }
                          },
                          (string pveRankError) =>
                          {
                              if (failedFunc != null)
                              {
                                  failedFunc(pveRankError);
                              }
                          }
        );
    }

    // (newRank, newScore)
    public void PostLeaderboardScore(LeaderboardType type, int score, List<string> currentHeroes, System.Action<int, int> onComplete, Action<string> onFailed)
    {
        // Resolves the board through the current or previous season. The score's data payload
        // holds heroes JSON taken from the online or offline save, depending on connection state.
        string theLeaderboardId = LeaderboardId(type);
        // A shadow-banned player gets (-1, -1) at once and their score on this board is reset;
        // nothing is posted.
        if (AuthenticationManager.ShadowBanned)
        {
            if (onComplete != null)
            {
                onComplete(-1, -1);
            }
            BrainCloudWrapper.GetBC().SocialLeaderboardService.ResetLeaderboardScore(theLeaderboardId);
            return;
        }
        
        PlayerSaveData saveData = null;

        if (onlineClient.Online())
        {
            saveData = playerData.GetSaveData(PlayerData.DataMode.Online);
        }
        else
        {
            saveData = playerData.GetSaveData(PlayerData.DataMode.Offline);
        }

        string leaderboardData = LeaderboardDataFromSave(saveData, currentHeroes);

        System.Action<int, int> completeFunc = onComplete;
        Action<string> failedFunc = onFailed;
        LeaderboardType theType = type;
        int theScore = score;
        List<string> theHeroes = currentHeroes;

        // HIGH_VALUE with no rotation means the board keeps each player's best score for the whole
        // season board.
        BrainCloudWrapper.GetBC().SocialLeaderboardService.PostScoreToDynamicLeaderboard(theLeaderboardId,
            score,
            leaderboardData,
            BrainCloudSocialLeaderboard.SocialLeaderboardType.HIGH_VALUE,
            BrainCloudSocialLeaderboard.RotationType.NEVER,
            null,
        1,
            (string completeResponse, object completeObject) =>
            {
                // After a successful post, the rank is read back with defaultLast set, so a player
                // the board has not listed yet is reported as last.
                CurrentPlayerRank(theLeaderboardId, true,
             (int newRank, int newScore, int newSize) =>
                    {
                        if (completeFunc != null)
                        {
                            completeFunc(newRank, newScore);
                        }
                    },
             (string error) =>
             {
                 if (failedFunc != null)
                 {
                     failedFunc(error);
                 }
             }
         );
            },
            (int statusCode, int reasonCode, string statusMessage, object completeFailedObject) =>
            {
                string message = statusMessage;
                // On expiry, the retry posts again with the same mode, score and heroes.
                if (!onlineClient.CheckExpired(reasonCode, () => { PostLeaderboardScore(theType, theScore, theHeroes, completeFunc, failedFunc); }, () => { if (failedFunc != null) { failedFunc(message); } }))
                {
                    if (failedFunc != null)
                    {
                        failedFunc(message);
                    }
                }
            }
        );

        PostSteamScore(theType, theScore);
    }

    public void PostSteamScore(LeaderboardType type, int score)
    {
    }

    /// <summary>
    /// Builds an English display name from the season name, which falls back to the previous season
    /// when online, and the mode's tab label. Development builds get a suffix.
    /// </summary>
    public string SteamLeaderboardName(LeaderboardType type)
    {
        SeasonData seasonData = null;
        if (!onlineClient.Offline())
        {
            seasonData = onlineClient.CurrentSeason();
            if (seasonData == null)
            {
                seasonData = onlineClient.PreviousSeason();
            }
        }

        string theName = string.Empty;
        if (seasonData != null)
        {
            theName = Localisation.LocString(seasonData.name, "en") + " ";
        }
        if (type == LeaderboardType.Arena)
        {
            theName += Localisation.LocString("LEADERBOARD_TAB_PVP", "en");
        }
        else
        {
            theName += Localisation.LocString("LEADERBOARD_TAB_PVE", "en");
        }
        if (dataManager.development)
        {
            theName += " (Development)";
        }
        return theName;
    }

    /// <summary>
    /// Online, it uses the current season or falls back to the previous one, and returns an empty
    /// id when neither exists. Offline, the season is -1, which gives an id with no season part.
    /// </summary>
    public string LeaderboardId(LeaderboardType type)
    {
        int theSeason = -1;
        if (!onlineClient.Offline())
        {
            SeasonData seasonData = onlineClient.CurrentSeason();
            if (seasonData == null)
            {
                seasonData = onlineClient.PreviousSeason();
                if (seasonData == null)
                {
                    return string.Empty;
                }
            }
            theSeason = seasonData.number;
        }
        return LeaderboardId(type, theSeason);
    }

    /// <summary>
    /// Builds the id as prefix + season number + mode name, plus "_DEV" in development builds.
    /// Example: season 3 and Arena give the prefix followed by "3Arena"; season -1 gives just
    /// "Arena".
    /// </summary>
    public string LeaderboardId(LeaderboardType type, int seasonNumber)
    {
        string seasonNumberString = string.Empty;
        string prefix = string.Empty;
        string suffix = string.Empty;
        if (seasonNumber > -1)
        {
            seasonNumberString = seasonNumber.ToString();
            prefix = DataManager.StringConstants["C_PVPLeaderboardNamePrefix"];
        }
        string leaderboardId = prefix + seasonNumberString + type.ToString() + suffix;
        if (dataManager.development)
        {
            leaderboardId += "_DEV";
        }

        return leaderboardId;
    }

    public string LeaderboardDataFromSave(PlayerSaveData saveData, List<string> currentHeroes)
    {
        // The result is posted as the score's data payload by PostLeaderboardScore.
        return heroesManager.HeroesJSONFromSaveData(saveData, currentHeroes, true);
    }

    void ClickedHistory()
    {
        seasonHistory.Show();
    }

    /// <summary>
    /// Builds TextMeshPro rich text with the rank, then a space or newline, then a smaller,
    /// optionally bracketed score after the mode's sprite. Example: rank 5, score 1200, Arena, no
    /// newline, brackets on gives "5 &lt;size=20&gt;(&lt;sprite=0&gt; 1200)".
    /// </summary>
    public static string RankWithScoreString(int rank, int score, LeaderboardType type, bool newLine, bool brackets)
    {
        string resultString = rank.ToString();
        // Sprite index 0 is used for Arena and 1 for MissionLevel, picked from the text's sprite
        // asset.
        int modeIndex = 0;
        if (type == LeaderboardType.MissionLevel)
        {
            modeIndex = 1;
        }

        if (newLine)
        {
            resultString += "\n";
        }
        else
        {
            resultString += " ";
        }
        resultString += "<size=20>";
        if (brackets)
        {
            resultString += "(";
        }
        resultString += "<sprite=" + modeIndex.ToString() + "> " + score.ToString();
        if (brackets)
        {
            resultString += ")";
        }

        return resultString;
    }

    public void TestRewards()
    {
    }
}
