/*
 * Runs the hero profile screen. When its FrontendScreen shows it, Init reads the current hero from
 * PlayerData (level, rarity, fragments, evolution stars, equipped items) and lays out the panels,
 * and Shown spawns the pooled battle model after a delay through Invoke. The item tab copies the
 * hero's items into filteredItems, which are cut into rows for an EnhancedScroller that this class
 * feeds as its delegate. Equipping and unequipping keep equippedItems, the slot icons, the model's
 * equipment and the saved hero items in step. Switching hero, hiding or buying runs Clear before
 * Init, so per-hero state is rebuilt rather than patched. Update spins the model from swipes and
 * plays an idle attack, and hatchable heroes get a feed button whose fragments eventually hatch
 * them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EnhancedUI.EnhancedScroller;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Serves as the delegate of itemsListScroller, supplying the row count, row height and cell views
/// from listData.
/// </summary>
public class HeroProfile : MonoBehaviour, IEnhancedScrollerDelegate
{
    public PlayerData playerData = null;
    public ItemsManager itemsManager = null;
    public HeroesManager heroesManager;
    public SkillsManager skillsManager = null;
    public DataManager dataManager = null;
    public UISkills uiSkills = null;
    public Inventory inventory = null;
    public TutorialManager tutorialManager = null;
    public ShopManager shopManager;
    public FrontendNavigation navigation;
    public AudioSource levelUpSound;
    public AudioSource heroSelectSound;

    public GameObject frontendScene;
    public GameObject heroSpawnPoint;

    public HeroProfileButtons heroButtons = null;

    public GameObject bottomButtonsPanel;

    public Sprite upgradeAvailableSprite;
    public Sprite upgradeUnavailableSprite;
    public Sprite upgradeSpecialSprite;

    public TextMeshProUGUI levelText;

    public Animation evolutionFlash;
    public Sprite unlockedStar;
    public Sprite lockedStar;

    public ProfilePotion feed;
    public PotionSelector potionPopup;
    public GameObject potionButtons;

    /// <summary>
    /// Runs in parallel with slotButtons: entry i is the item in slot i, or null when that slot is
    /// empty. InitEquippedItems pads the list with nulls up to slotButtons.Count before the equip
    /// code indexes it.
    /// </summary>
    public List<Item> equippedItems = null;
    public GameObject equippedPrefab;
    public Sprite selectedItemSprite;
    public Sprite deselectedItemSprite;
    public ItemComparison itemComparison;
    public GameObject itemsContent;
    public ScrollingList skillsContent = null;
    public HeroStats statsContent = null;
    public HeroProfileEvolutionPanel evolutionContent = null;
    public GameObject rewardsOverlay;
    public SkillUpgradesPanel rewardsPanel;
    public TextMeshProUGUI rewardsHeading;
    public TextMeshProUGUI inventoryCount;
    public HoldButton heroModelButton;
    public Button itemOverlayCloseButton;

    /// <summary>
    /// Number of idle seconds after which Update plays the next attack animation. AttackAnimation
    /// resets the timer, so with 5 the model attacks roughly every five seconds while nobody taps
    /// it.
    /// </summary>
    public const float secondsToAttackAnim = 5f;

    /// <summary>
    /// Multiplied into rotationVelocity every frame by UpdateCharacter. At 1.0 a spin faster than
    /// stopRotatingThreshold keeps its speed. At 0.9 a velocity of 10 decays to 9, then 8.1, and so
    /// on.
    /// </summary>
    public float deccelerationFactor = 1.0f;
    /// <summary>
    /// Scales each swipe velocity that RotateHero adds, so a swipe of 0.5 adds 5 degrees per frame
    /// at the default of 10.
    /// </summary>
    public float accelerationFactor = 10.0f;
    public float stopRotatingThreshold = 0.1f;
    /// <summary>
    /// A hold on the hero model longer than this many seconds is treated as a swipe or hold, and
    /// releasing it plays no attack.
    /// </summary>
    public float attackAnimationThreshold = 0.3f;

	/// <summary>
	/// The value -1 means no level has been read for this hero yet, so the first SetPlayerLevel
	/// call never counts as a level-up. Clear resets it to -1.
	/// </summary>
	int lastPlayerLevel = -1;
	/// <summary>
	/// Delay before the model spawns: longer when the screen first shows, shorter
	/// (showHeroOnSwitchDelaySeconds) when switching to another hero.
	/// </summary>
	float showHeroOnLoadDelaySeconds = 1.0f;
	float showHeroOnSwitchDelaySeconds = 0.1f;
	
    /// <summary>
    /// The order of this list defines the slot indexes used by equippedItems, inventory.slotTypes
    /// and evolutionContent.equipment.
    /// </summary>
    public List<HeroProfileSlot> slotButtons = new List<HeroProfileSlot>();
    public List<ProfilePotion> potions = new List<ProfilePotion>();

    public List<UnityEngine.UI.Image> stars = new List<UnityEngine.UI.Image>();

    public List<Button> tabButtons = new List<Button>();
    public List<Button> tabCloseButtons = new List<Button>();

    /// <summary>
    /// Positions in both tabButtons and tabCloseButtons, which ClickedTabButton maps to the items,
    /// skills, stats and evolution panels.
    /// </summary>
    static int TabIndexItems = 0;
    static int TabIndexSkills = 1;
    static int TabIndexStats = 2;
    static int TabIndexEvolution = 3;

    public List<Item> allItems = new List<Item>();
    public List<BattleSkill> skills = new List<BattleSkill>();
    public List<HeroSkillPanel> skillListIcons = new List<HeroSkillPanel>();

    static public float equipAnimationLength = 0.25f;

    public GameObject overlay;
    public GameObject overlayContentContainer;

    public HeroRotator heroSwipe;
    public GameObject unlockedPanel;
    public TextMeshProUGUI unlockedText;

    public GameObject buyPanel;
    public GameObject saleRibbon;
    public Button buyButton;
    public TextMeshProUGUI buyCostText;

    public TextMeshProUGUI heroNameText;
    public TextMeshProUGUI mainStatText;
    public TextMeshProUGUI rarityCurrentText;
    public TextMeshProUGUI rarityNextText;
    public Button rarityNextButton;
    public UIBar tokensBar;
    public TextMeshProUGUI tokensBarText;
    public GameObject levelContainer;
    public GameObject mainStatContainer;
    public Button flavourButton;
    public GameObject rarityPanel;
    public GameObject flavourPanel;
    public TextMeshProUGUI flavourText;
    public Button rarityLock;
    public TextMeshProUGUI locationUnlockText;
    public GameObject locationUnlockTextContainer;

    public InventoryCellView cellViewPrefab;
    public EnhancedScroller itemsListScroller;
    /// <summary>
    /// Rows of up to cellsPerRow items built from filteredItems. The scroller's cell count and the
    /// data of each cell come from here.
    /// </summary>
    public List<InventoryRow> listData = new List<InventoryRow>();
    /// <summary>
    /// The items currently listed: either all of the hero's items or only those the opened slot
    /// accepts. Equipping removes an item from this list and unequipping puts it back.
    /// </summary>
    public List<Item> filteredItems = new List<Item>();

    int cellsPerRow = 3;

    /// <summary>
    /// The item chosen for comparison. SelectItemForInfo ignores a click on the item that is
    /// already current.
    /// </summary>
    public Item currentItem = null;

    public HeroData heroData = null;
    public BattleCharacter battleCharacter = null;
    /// <summary>
    /// Fragments of the hatch-into hero added by each feed in ClickedFeed.
    /// </summary>
    static int NumFragmentsPerFeed = 1;
    /// <summary>
    /// Time to wait after a feed before the potions come back or the hatch trigger fires.
    /// </summary>
    static float FeedingAnimationLengthSeconds = 4.5f;
    static float HatchingAnimationLengthSeconds = 3.0f;

    /// <summary>
    /// animIndex cycles through the attack animations, animTime measures the current hold, and
    /// animTimer counts the idle time since the last attack.
    /// </summary>
    int animIndex = 0;
    float animTime = 0.0f;
    bool animMouseDown = false;
    float animTimer = 0.0f;
    bool shouldDanceOnLoad = false;

    public float rotationVelocity = 0.0f;
    public float rotationAngle = 0.0f;
    public HeroProfileSlot currentSlot = null;

    public GameObject purchasePanel;
    public TextMeshProUGUI purchaseHeading;
    public TextMeshProUGUI purchaseText;
    public GameObject spinner;

    public GameObject SpotlightWarm;
    public GameObject SpotlightFill;
    public GameObject SpotlightCold;
    public GameObject HeroParticles;

    /// <summary>
    /// Set by Showing and cleared by Hiding. It stops repeated Init calls, and it makes a delayed
    /// DoShowHero do nothing once the screen has hidden.
    /// </summary>
    bool shown = false;
    /// <summary>
    /// Stays true until a rarity upgrade is bought during this showing. InitRarity applies
    /// tokensCheat only while it is true.
    /// </summary>
    bool firstRarityUpgrade = true;
    /// <summary>
    /// Records which of the rarity and flavour panels is visible, so ClickedFlavour can toggle
    /// between them.
    /// </summary>
    bool showingRarity = false;

    /// <summary>
    /// Fixed height returned for every scroller row, whatever the row holds.
    /// </summary>
    const int cellViewSize = 120;
    #region Unity methods

    void Awake()
    {
        // The delegate has to be set before Init, because the scroller asks it for cell counts and
        // views.
        itemsListScroller.Delegate = this;
        itemsListScroller.Init();

        AddShowingHidingCallbacks();
    }

    /// <summary>
    /// Model rotation and potion updates run first. Then the hold timer grows only while the model
    /// is pressed, and the idle timer grows every frame.
    /// </summary>
    void Update()
    {
        UpdateCharacter(Time.deltaTime);

        if (animMouseDown) {
            animTime += Time.deltaTime;
        }

        animTimer += Time.deltaTime;
        // AttackAnimation(0) always passes the hold threshold and resets animTimer, so an idle
        // model attacks once per secondsToAttackAnim.
        if (animTimer > secondsToAttackAnim) {
            AttackAnimation(0.0f);
        }
    }

    #endregion

    #region Show/hide

    void AddShowingHidingCallbacks()
    {
        // Registers only when a FrontendScreen sits on the same GameObject. Without one, these
        // handlers run only when called directly, as BuyNow does.
        var screen = GetComponent<FrontendScreen>();

        if (screen != null)
        {
            screen.AddShowingCallback(Showing, true);
            screen.AddShownCallback(Shown, true);
            screen.AddHidingCallback(Hiding);
        }
    }

    /// <summary>
    /// Returns early when already shown, so a second showing callback doesn't rebuild the hero or
    /// add button listeners twice.
    /// </summary>
    public void Showing()
    {
        if (shown)
        {
            return;
        }
        
        Init();
        ReloadBottomButtons();

        shown = true;
    }

	/// <summary>
	/// Runs on every shown callback, even when Showing skipped Init. DoShowHero returns if a model
	/// already exists, so a repeat does not spawn a second model.
	/// </summary>
	public void Shown()
	{
		bottomButtonsPanel.gameObject.SetActive(true);
		ShowHero(showHeroOnLoadDelaySeconds);
	}

    /// <summary>
    /// Clears the manager's portraits and prefabs and all per-hero state. Resetting shown lets the
    /// next Showing run Init again and makes any pending DoShowHero invoke return.
    /// </summary>
    public void Hiding()
    {
        heroesManager.ClearPortraits();
        heroesManager.ClearPrefabs();
        Clear();

        shown = false;
    }

    #endregion

    #region Init/clear

    /// <summary>
    /// InitHero must come first because it picks heroData and loads equippedItems, and every later
    /// step reads them. Items are built only for unlocked heroes, because GetItems marks slots for
    /// equipment the player can use.
    /// </summary>
    void Init()
    {
        firstRarityUpgrade = true;
        ClearPotions();

        heroButtons.Init();
        InitTabButtons();
        InitAnimButton();

        InitHero();
        InitFlavour();
        AddSwipeGesture();
        if (heroData.unlocked)
        {
            InitItems();
        }
        InitPlayerData();
        // Passing false draws the fragment bar without animation; ClickedRarityUpgrade passes
        // true.
        InitRarity(false);

        ClearPotions();

        HideTabs();
        HideSpinner();

        itemOverlayCloseButton.interactable = true;

        animIndex = 0;
        animTime = 0.0f;
        animMouseDown = false;
        animTimer = 0.0f;

        // Runs last so the hatchable layout (hidden slots, disabled tabs, flavour panel) overrides
        // what SetupLocked or SetupUnlocked arranged inside InitHero.
        if (IsHatchable())
        {
            SetupHatchable();
        }
    }

    /// <summary>
    /// Undoes Init. It removes listeners and the model, empties the item and skill lists, hides the
    /// scene and popups, and stops this component's coroutines, which cancels a feed or hatch still
    /// waiting. heroData becomes null until the next InitHero.
    /// </summary>
    void Clear()
    {
        lastPlayerLevel = -1;
        heroData = null;
        RemoveButtonsClickEvents();
        RemoveHero();
        RemoveSwipeGesture();
        ResetAnimations();
        RemoveItems();
        ClearListItems();
        ClearListSkills();
        ClearSkills();
        ClearRarity();
        ClearStats();
        HideScene();

        itemsManager.ClearIcons();
        heroButtons.Clear();
        ClearPotions();
        TurnLightsOn();
        HidePopup();

        StopAllCoroutines();
    }

    /// <summary>
    /// Called after a level-up or an evolution to rebuild the bottom hero buttons and reset the
    /// stats panel.
    /// </summary>
    void RefreshGeneratedHeroData()
    {
        RefreshHeroButtons();
        RefreshStats();
    }

    void RefreshHeroButtons()
    {
        heroButtons.Clear();
        heroButtons.Init();
    }

    void RefreshStats()
    {
        statsContent.Reset();
    }

    /// <summary>
    /// InitSkills returns early while skills is non-empty, so the list is emptied first to force a
    /// rebuild from the new evolution or levels.
    /// </summary>
    void RefreshSkills()
    {
        ClearSkills();
        InitSkills();
    }

    #endregion

    #region Clicked buttons

    /// <summary>
    /// Clicking the hero already shown does nothing. Any other hero gets a full Clear and Init, and
    /// its model spawns after the short switch delay.
    /// </summary>
    public void ClickedHero(HeroData hero)
    {
        if (heroData == hero)
        {
            return;
        }

        Clear();

        // Clear has just nulled heroData; InitHero reads the hero back from heroesManager, so the
        // manager must be set first.
        heroesManager.SetCurrentHero(hero);
        heroData = hero;
        allItems.Clear();

        Init();

        ShowHero(showHeroOnSwitchDelaySeconds);
    }

    /// <summary>
    /// Re-reads level, evolution and equipped items from PlayerData and pushes them into the UI.
    /// XPChanged and DoEvolve call it as well as Init.
    /// </summary>
    void InitPlayerData()
    {
        SetPlayerLevel();

        int evolution = playerData.HeroEvolution(heroData.id);
        SetSkillsAvailability(evolution);
        SetStars(evolution);

        List<Item> items = new List<Item>();
        if (heroData.unlocked)
        {
            items = playerData.GetHeroItems(heroData.id, itemsManager);
        }

        // Pads with nulls so that EquipItems visits every slot and empties the ones without an
        // item. With 4 slots and 2 saved items, 2 nulls are added.
        while (items.Count < slotButtons.Count)
        {
            items.Add(null);
        }

        EquipItems(items);
    }

    void SetPlayerLevel()
    {
        // If the level rose since the last read of this hero, it plays the sound and rebuilds the
        // hero buttons and stats.
        int level = playerData.HeroLevel(heroData.id);

        // check if we've leveled up recently, to play an effect.
        if (lastPlayerLevel != -1)
        {
            if (level > lastPlayerLevel)
            {
                // play level up sound
                levelUpSound.Play();
                RefreshGeneratedHeroData();
            }
        }

        lastPlayerLevel = level;

        levelText.text = Localisation.LocString("LEVEL_ABBREVIATION") + " " + level;
    }

    /// <summary>
    /// Hides the potion popup and every potion button, and resets the feed button to
    /// PotionType.Invalid. It runs before feed animations, so nothing can be clicked during them.
    /// </summary>
    public void ClearPotions()
    {
        potionPopup.Hide();

        foreach (var potion in potions)
        {
            potion.Clear();
            potion.gameObject.SetActive(false);
        }

        feed.type = ItemsManager.PotionType.Invalid;
        feed.Clear();
        feed.gameObject.SetActive(false);
    }

    /// <summary>
    /// For a hatchable hero only the feed button is shown, typed to heroData.hatchFeedType. Other
    /// heroes get their potion buttons re-initialised and shown.
    /// </summary>
    public void InitPotions()
    {
        battleCharacter.InitPotions();
        potionPopup.Hide();

        bool shouldShowFeedOnly = false;

        if (IsHatchable() && heroData != null) 
        {
            feed.type = heroData.hatchFeedType;
            feed.Init(ClickedFeed, ClickedFeedEmpty);
            shouldShowFeedOnly = true;
        }

        foreach (var potion in potions)
        {
            if (!shouldShowFeedOnly)
            {
                potion.Init();
                potion.gameObject.SetActive(true);
            }
            else
            {
                potion.gameObject.SetActive(false);
            }
        }
        
        feed.gameObject.SetActive(shouldShowFeedOnly);
    }

    void ClearRarity()
    {
        ButtonEvents.RemoveClickEvent(rarityNextButton);
    }

    /// <summary>
    /// Draws the current rarity, the next rarity and the fragment progress toward it. The upgrade
    /// button is wired to spend tokenCost fragments.
    /// </summary>
    void InitRarity(bool animate)
    {
        ClearRarity();

        MelneroPlayerHeroData playerHeroDataRarity = playerData.Hero(heroData.id);

        rarityCurrentText.text = Localisation.LocString("RARITY_" + playerHeroDataRarity.rarity.ToString().ToUpper());
        rarityCurrentText.color = itemsManager.ColorFromRarity(playerHeroDataRarity.rarity);

        int tokenCost = 0;

        int nextRarity = (int)playerHeroDataRarity.rarity + 1;
        ItemsManager.Rarity rarityNext = (ItemsManager.Rarity)nextRarity;

        // The next rarity is offered only while its index is below the enum's name count minus 2.
        // With 7 names the button hides once the next index would be 5, so the bar shows full (1
        // of 1) and tokenCost stays 0.
        if (nextRarity >= (System.Enum.GetNames(typeof(ItemsManager.Rarity)).Length - 2))
        {
            rarityNextButton.gameObject.SetActive(false);
            tokensBar.SetSize(1, 1, true);
        }
        else
        {
            rarityNextButton.gameObject.SetActive(true);

            rarityNextText.text = Localisation.LocString("RARITY_" + rarityNext.ToString().ToUpper());
            rarityNextText.color = itemsManager.ColorFromRarity(rarityNext);

            tokenCost = heroesManager.TokensRequiredForRarityUpgrade(rarityNext);

            // On the first draw while dataManager.tokensCheat is set, a hero short of fragments is
            // given tokenCost + 2. The data is then re-read so that the checks below see the new
            // count.
            if (firstRarityUpgrade && ((bool)dataManager.tokensCheat) && (playerHeroDataRarity.fragments < tokenCost))
            {
                playerData.SetHeroFragments(playerHeroDataRarity, tokenCost + 2);
                playerHeroDataRarity = playerData.Hero(heroData.id);
            }

            // The button works only with enough fragments. The lambda captures the tokenCost of
            // this draw, and ClickedRarityUpgrade later subtracts that value.
            if (playerHeroDataRarity.fragments >= tokenCost)
            {
                rarityNextButton.interactable = true;
                ButtonEvents.AddClickEvent(rarityNextButton, 
                    () => { ClickedRarityUpgrade(tokenCost); } 
                );
            }
            else
            {
                rarityNextButton.interactable = false;
            }

            // The bar is capped at the cost while the text keeps the real count. With 15 fragments
            // and a cost of 10, the bar shows 10 of 10 and the text reads "15 / 10".
            var showTokens = (int)playerHeroDataRarity.fragments;
            if (showTokens > tokenCost)
            {
                showTokens = tokenCost;
            }

            // The third argument is the negation of animate.
            tokensBar.SetSize(showTokens, tokenCost, !animate);
        }

        string text = Localisation.LocString("FRAGMENTS") + " " + playerHeroDataRarity.fragments.ToString();
        // With no next rarity only the fragment count shows, in white. Otherwise the text reads
        // "count / cost", in red while the count is short.
        if (tokenCost > 0)
        {
            text += " / " + tokenCost.ToString();

            if (playerHeroDataRarity.fragments >= tokenCost)
            {
                tokensBarText.color = Color.white;
            }
            else
            {
                tokensBarText.color = Color.red;
            }
        }
        else
        {
            tokensBarText.color = Color.white;
        }
        tokensBarText.text = text;

        // When the rarity-upgrade feature is unavailable, a lock covers the panel and sends the
        // player to the upgrades screen.
        if (playerData.FeatureAvailable("UpgradeHeroesRarity"))
        {
            rarityLock.gameObject.SetActive(false);
            ButtonEvents.RemoveClickEvent(rarityLock);
        }
        else
        {
            rarityLock.gameObject.SetActive(true);
            ButtonEvents.AddClickEvent(rarityLock, 
                ClickedRarityLock
            );
        }
    }

    /// <summary>
    /// Raises the rarity first and then subtracts the captured cost from the re-read fragments: 12
    /// fragments at a cost of 10 leave 2. Clearing firstRarityUpgrade keeps the cheat from
    /// refilling fragments when InitRarity redraws.
    /// </summary>
    void ClickedRarityUpgrade(int tokenCost)
    {
        firstRarityUpgrade = false;
        var playerHeroDataRarity = playerData.Hero(heroData.id);

        playerData.IncreaseHeroRarity(playerHeroDataRarity);
        
        playerData.SetHeroFragments(playerHeroDataRarity, playerHeroDataRarity.fragments - tokenCost);

        InitRarity(true);

        VictoryDance();

        heroButtons.Init();
        ReloadBottomButtons();
    }
    
    void ClickedRarityLock()
    {
        navigation.ShowScreen("upgrades");
    }
    
    void ReloadBottomButtons()
    {
        heroButtons.buttonsScroller.ReloadData();
    }

    /// <summary>
    /// Fills the profile's own star images; the evolution panel passes its own list to the
    /// overload.
    /// </summary>
    void SetStars(int numStars)
    {
        SetStars(stars, numStars);
    }

    /// <summary>
    /// Star index i is unlocked when i &lt; numStars. With 5 images and numStars 2, images 0 and 1
    /// show unlockedStar and the other three show lockedStar.
    /// </summary>
    void SetStars(List<Image> starsList, int numStars)
    {
        for (int index = 0; index < starsList.Count; index++)
        {
            Image img = starsList[index];
            if (index < numStars)
            {
                AssetsManager.SetSprite(img, unlockedStar);
            }
            else
            {
                AssetsManager.SetSprite(img, lockedStar);
            }
        }
    }

    /// <summary>
    /// A delay of zero or less spawns at once, as DoEvolve needs. Otherwise DoShowHero is scheduled
    /// by name with Invoke.
    /// </summary>
    private void ShowHero(float delaySeconds)
    {
        if (delaySeconds <= 0.0f)
        {
            DoShowHero();
        }
        else
        {
            Invoke("DoShowHero", delaySeconds);
        }
    }

    /// <summary>
    /// Despawns and then returns the model to the pool, and nulls the reference so that DoShowHero
    /// can spawn a new one.
    /// </summary>
    void RemoveHero()
    {
        if (battleCharacter != null)
        {
            battleCharacter.Despawn();
            Pooler.Destroy(battleCharacter.gameObject);
            battleCharacter = null;
        }
    }

    /// <summary>
    /// Picks the hero and loads its equipment, then fills the name and main-stat texts and chooses
    /// the locked or unlocked layout. It removes any previous model and hides the swipe area until
    /// DoShowHero brings them back.
    /// </summary>
    void InitHero()
    {
        RemoveHero();
        heroSwipe.gameObject.SetActive(false);

        if (heroesManager.GetCurrentHero() == null)
        {
            // Opened before a hero was chosen: the first one in the hero bar.
            heroesManager.SetCurrentHero(heroesManager.ListSortedByLevel()[0]);
        }
        heroData = heroesManager.GetCurrentHero();
        // Replaces equippedItems with the saved list for this hero. The slot icons are set later
        // by InitPlayerData.
        equippedItems = playerData.GetHeroItems(heroData.id, itemsManager);

        heroNameText.text = heroData.heroName;
        mainStatText.text = Localisation.LocString("STAT_" + heroData.characterData.primaryStat.ToUpper().ToString());

        // justUnlocked is one-shot: clearing it means the unlock panel and the victory dance on
        // spawn happen only on the first visit after unlocking.
        if (heroData.justUnlocked)
        {
            heroData.justUnlocked = false;
            ShowHeroUnlocked(heroData);
            shouldDanceOnLoad = true;
        }
        else
        {
            HideHeroUnlocked();
            shouldDanceOnLoad = false;
        }

        if (heroData.unlocked)
        {
            SetupUnlocked();
        }
        else
        {
            SetupLocked(heroData);
        }
    }

    /// <summary>
    /// Does nothing if the screen has hidden since the Invoke was scheduled, or if a model already
    /// exists. The prefab loaded depends on the hero's evolution.
    /// </summary>
    private void DoShowHero()
    {
        if (!shown)
        {
            return;
        }

        if (battleCharacter != null)
        {
            return;
        }

        var playerHeroData = playerData.Hero(heroData.id);
        GameObject battleObject = heroData.LoadBattlePrefab(PlayerData.HeroEvolution(playerHeroData));
        GameObject instantiated = Pooler.Instantiate(Pooler.PoolType.BattleOnly, battleObject, heroSpawnPoint.transform.position, heroSpawnPoint.transform.rotation);
        
        battleCharacter = instantiated.GetComponent<BattleCharacter>();
        // Adds a BattleCharacter when the prefab lacks one, so the code below can treat every
        // model alike.
        if (battleCharacter == null)
        {
            battleCharacter = instantiated.AddComponent<BattleCharacter>();
        }
        battleCharacter.enabled = true;
        // The shader coroutine runs on dataManager, so the StopAllCoroutines call in Clear does
        // not cancel it.
        dataManager.StartCoroutine(HeroesManager.FixCharacterShaders(instantiated));

        var playerLevel = playerData.HeroLevel(playerHeroData);

        battleCharacter.level = playerLevel;
        battleCharacter.Init(heroData.characterData, null, null, playerData, true, equippedItems, false);
        battleCharacter.SetRarity(PlayerData.HeroRarity(playerHeroData));
        battleCharacter.transform.SetParent(heroSpawnPoint.transform, false);

        // The scale goes on the spawn point, so the local offset set next is scaled too. With
        // scaling 2 and yPosition 0.5 the model sits 1 unit higher in the spawn point's parent
        // space.
        var heroScale = Vector3.one;
        heroScale *= heroData.scaling;
        heroSpawnPoint.transform.localScale = heroScale;
        
        var position = Vector3.zero;
        position.y += heroData.yPosition;
        battleCharacter.transform.localPosition = position;

        var rotation = Vector3.zero;
        rotation.y += heroData.rotation;
        battleCharacter.transform.localEulerAngles = rotation;

        battleCharacter.SetLevel(playerLevel);

        // A freshly unlocked hero plays Victory 1.5 seconds after spawning; other heroes start in
        // Wait.
        if (shouldDanceOnLoad)
        {
            shouldDanceOnLoad = false;
			const float seconds = 1.5f;
			Invoke("VictoryDance", seconds);
        }
        else
        {
            battleCharacter.PlayAnim("Wait");
        }

        ShowScene();

        // Locked heroes are shown dark. Unlocked and hatchable heroes are lit and get their
        // potions or feed button, which need battleCharacter to exist.
        if (heroData.unlocked || IsHatchable())
        {
            TurnLightsOn();
            DeactivateCharacterShadow(battleCharacter);

            InitPotions();
        }
        else
        {
            TurnLightsOff();
            DeactivateCharacterShadow(battleCharacter);
        }

        // Resets the swipe area's fader to off before fading it in, so it fades in again on every
        // spawn.
        UIFader fader = heroSwipe.GetComponent<UIFader>();
        fader.Off();
        fader.FadeIn();

        heroSwipe.gameObject.SetActive(true);
    }

	/// <summary>
	/// The profile opens on the rarity panel. The flavour button, hidden for hatchable heroes by
	/// SetupHatchable, toggles to the flavour text.
	/// </summary>
	void InitFlavour()
    {
        ShowRarity();

        flavourText.text = heroData.flavourText;
        flavourButton.gameObject.SetActive(true);
        ButtonEvents.AddClickEvent(flavourButton, ClickedFlavour);
    }

    void ShowRarity()
    {
        showingRarity = true;
        flavourPanel.SetActive(false);
        rarityPanel.SetActive(true);
    }

    void ShowFlavour()
    {
        showingRarity = false;
        rarityPanel.SetActive(false);
        flavourPanel.SetActive(true);
    }

    void ClickedFlavour()
    {
        if (showingRarity)
        {
            ShowFlavour();
        }
        else
        {
            ShowRarity();
        }
    }

    void ShowScene()
    {
        frontendScene.SetActive(true);
    }

    void HideScene()
    {
        frontendScene.SetActive(false);
    }

    /// <summary>
    /// Closes every tab panel and the overlay; Init calls it so the screen opens with no tab
    /// showing.
    /// </summary>
    void HideTabs()
    {
        HideItems();
        HideSkills();
        HideStats();
        HideEvolution();
        HideOverlay();
    }

    void ShowOverlay()
    {
        overlay.SetActive(true);
        overlayContentContainer.SetActive(true);
    }

    /// <summary>
    /// The evolution tab uses only the overlay backdrop, without the shared content container.
    /// </summary>
    void ShowOverlayEvo()
    {
        overlay.SetActive(true);
    }

    /// <summary>
    /// For unlocked heroes this re-runs GetItems, so the "new" labels drop items that
    /// FilterItemsForSlot recorded as viewed while the list was open.
    /// </summary>
    void HideOverlay()
    {
        overlay.SetActive(false);
        overlayContentContainer.SetActive(false);
        if ((bool)heroData.unlocked)
        {
            GetItems();
        }
    }

    /// <summary>
    /// Open button i and close button i control the same tab index.
    /// </summary>
    void InitTabButtons()
    {
        for (int i = 0; i < tabButtons.Count; ++i)
        {
            Button button = tabButtons[i];
            AddTabButtonClickEvent(button, i, true);
        }

        for (int i = 0; i < tabCloseButtons.Count; ++i)
        {
            Button button = tabCloseButtons[i];
            AddTabButtonClickEvent(button, i, false);
        }
    }

    /// <summary>
    /// Copies the index and flag into locals so each listener keeps its own values.
    /// </summary>
    void AddTabButtonClickEvent(Button button, int index, bool open)
    {
        int tabIndex = index;
        bool shouldOpen = open;
        button.interactable = true;
        button.enabled = true;
        ButtonEvents.AddClickEvent(button, delegate ()
        {
            ClickedTabButton(tabIndex, shouldOpen);
        });
    }

    /// <summary>
    /// Removes the slot, tab and model-button listeners. Init adds them again, so without this step
    /// they would stack up on each hero switch.
    /// </summary>
    void RemoveButtonsClickEvents()
    {
        if (slotButtons != null)
        {
            foreach (HeroProfileSlot slot in slotButtons)
            {
                if (slot != null)
                {
                    ButtonEvents.RemoveClickEvent(slot.button);
                }
            }
        }

        if (tabButtons != null)
        {
            foreach (Button button in tabButtons)
            {
                ButtonEvents.RemoveClickEvent(button);
            }
        }

        if (tabCloseButtons != null)
        {
            foreach (Button button in tabCloseButtons)
            {
                ButtonEvents.RemoveClickEvent(button);
            }
        }

        ButtonEvents.RemoveClickEvent(heroModelButton);
    }

    /// <summary>
    /// Indexes that match no tab constant are ignored.
    /// </summary>
    void ClickedTabButton(int index, bool open)
    {
        if (index == TabIndexItems)
        {
            if (open)
            {
                ShowItems();
            }
            else
            {
                HideItems();
            }
        }
        else if (index == TabIndexSkills)
        {
            if (open)
            {
                ShowSkills();
            }
            else
            {
                HideSkills();
            }
        }
        else if (index == TabIndexStats)
        {
            if (open)
            {
                ShowStats();
            }
            else
            {
                HideStats();
            }
        }
        else if (index == TabIndexEvolution)
        {
            if (open)
            {
                ShowEvolution();
            }
            else
            {
                HideEvolution();
            }
        }
    }

    void ShowItems()
    {
        ShowItems(null);
    }

    /// <summary>
    /// A null slot lists all of the hero's items; a slot lists only the items it accepts. The save
    /// keeps the viewed-item records that filtering writes.
    /// </summary>
    void ShowItems(HeroProfileSlot slot)
    {
        HideSkills();
        HideStats();
        HideEvolution();
        ClearListItems();
        PopulateItems(slot);
        ShowOverlay();
        itemsContent.gameObject.SetActive(true);
        dataManager.Save();
    }

    void HideItems()
    {
        HideOverlay();
        ClearListItems();
        itemsContent.gameObject.SetActive(false);
    }

    /// <summary>
    /// InitSkills and PopulateSkills each return early when their lists already exist, so reopening
    /// the tab reuses the built panels.
    /// </summary>
    void ShowSkills()
    {
        HideItems();
        HideStats();
        HideEvolution();
        InitSkills();
        PopulateSkills();
        ShowOverlay();

        skillsContent.gameObject.SetActive(true);
    }

    void HideSkills()
    {
        HideOverlay();

        skillsContent.gameObject.SetActive(false);
    }

    /// <summary>
    /// The stats panel reads from battleCharacter, so it reflects the spawned model's level and
    /// equipment.
    /// </summary>
    void ShowStats()
    {
        HideItems();
        HideSkills();
        HideEvolution();
        statsContent.Show(battleCharacter);
        ShowOverlay();

        statsContent.gameObject.SetActive(true);
    }

    void HideStats()
    {
        HideOverlay();

        statsContent.gameObject.SetActive(false);
    }

    /// <summary>
    /// InitSkills is needed here because PopulateEvolution reads skills.Count and
    /// skills[currentEvolution].
    /// </summary>
    void ShowEvolution()
    {
        HideItems();
        HideSkills();
        HideStats();
        InitSkills();
        PopulateEvolution();

        ShowOverlayEvo();
        evolutionContent.gameObject.SetActive(true);
    }

    void HideEvolution()
    {
        HideOverlay();

        evolutionContent.gameObject.SetActive(false);
    }

    /// <summary>
    /// Hides every slot's item icon and wires each slot to open the item list filtered for it.
    /// InitPlayerData then shows the equipped icons.
    /// </summary>
    void InitItems()
    {
        GetItems();

        foreach (var slot in slotButtons)
        {
            ResetSlot(slot);
            AddSlotButtonClickEvent(slot);
        }
    }

    /// <summary>
    /// Reloads the hero's items, then marks a slot "new" when any unviewed item fits it and beats
    /// what it holds. A slot holding a level 3 item with an unviewed fitting level 5 item gets the
    /// label, and an empty slot gets it for any unviewed fitting item.
    /// </summary>
    void GetItems()
    {
        allItems = itemsManager.GetItemsForHero(heroData);

        // look for new items, considering skills
        for (int i = 0; i < slotButtons.Count; ++i)
        {
            var slot = slotButtons[i];
            // Relies on equippedItems having an entry for each slot index.
            var itemInSlot = equippedItems[i];
            var shouldShowNextLabel = false;

            foreach (var item in allItems)
            {
                // if we have already viewed this item with this hero, skip it
                if (ViewedItemWithHero(item))
                {
                }
                else
                {
                    if (!ItemCanBeEquippedInSlot(item, slot))
                    {
                        continue;
                    }

                    if (ItemIsBetterThanItem(item, itemInSlot))
                    {
                        shouldShowNextLabel = true;
                        break;
                    }
                }
            }

            if (shouldShowNextLabel)
            {
                slot.newText.gameObject.SetActive(true);
            }
            else
            {
                slot.newText.gameObject.SetActive(false);
            }
        }
    }

    void RemoveItems()
    {
        allItems.Clear();
        equippedItems.Clear();
    }

    bool ViewedItemWithHero(Item item)
    {
        if (playerData.HeroViewedItem(heroData.id, item.itemId))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// A null existing item makes any new item better, even a null one, because that check comes
    /// first. Otherwise only a strictly higher level wins: level 4 over level 4 is not better.
    /// </summary>
    bool ItemIsBetterThanItem(Item newItem, Item existingItem)
    {
        // if no item in slot, new item is better
        if (existingItem == null)
        {
            return true;
        }

        // if no item, current is better
        if (newItem == null)
        {
            return false;
        }

        // if new item.level is higher, new is better
        if (newItem.level > existingItem.level)
        {
            return true;
        }

        // new item is not beter
        return false;
    }

    /// <summary>
    /// Drops the selection and its highlight before the list is rebuilt or hidden.
    /// </summary>
    void ClearListItems()
    {
        DeselectCurrentItem();

        filteredItems.Clear();
    }

    void ResetSlot(HeroProfileSlot slot)
    {
        slot.item.gameObject.SetActive(false);
    }

    /// <summary>
    /// Captures the slot in a local so that each listener opens its own slot.
    /// </summary>
    void AddSlotButtonClickEvent(HeroProfileSlot slot)
    {
        var clickedSlot = slot;
        ButtonEvents.AddClickEvent(slot.button, delegate ()
        {
            ClickedSlot(clickedSlot);
        });
    }

    void ClickedSlot(HeroProfileSlot slot)
    {
        ShowItems(slot);
    }

    /// <summary>
    /// Stores the slot in currentSlot for ClickedItem and UnequipItemInSlot, then fills the list.
    /// It copies allItems so that later equip and unequip edits never change allItems itself.
    /// </summary>
    void PopulateItems(HeroProfileSlot slot)
    {
        currentSlot = slot;

        InitComparison(slot);

        itemsListScroller.gameObject.SetActive(true);
        itemComparison.gameObject.SetActive(true);

        UpdateInventoryCount();
        ClearListItems();
        filteredItems = new List<Item>(allItems);
        if (slot != null)
        {
            if (filteredItems.Count > 0)
            {
                filteredItems = FilterItemsForSlot(filteredItems, slot);
            }
        }
        SetListDataFromItems();
        NudgeScroller();
    }

    /// <summary>
    /// Cuts filteredItems into rows of cellsPerRow. With 7 items and 3 per row this gives rows of
    /// 3, 3 and 1, numbered 0, 1 and 2. The row being filled is pushed when full or at the last
    /// item, so no empty row is added, and an empty list leaves listData empty.
    /// </summary>
    void SetListDataFromItems()
    {
        listData.Clear();
        
        int cellsPerRowCounter = 0;
        int index = 0;

        var newRow = new InventoryRow();
        newRow.index = index;

        for (int i = 0; i < filteredItems.Count; i++)
        {
            Item item = filteredItems[i];

            // Legacy items are displayed at the spawned model's level while listed.
            if (item.data.IsLegacy())
            {
                item.SetLevel(battleCharacter.level);
            }

            newRow.cells.Add(item);

            cellsPerRowCounter++;
            if ((cellsPerRowCounter >= cellsPerRow) ||
                ((i >= filteredItems.Count - 1)))
            {
                cellsPerRowCounter = 0;
                listData.Add(newRow);
                index++;

                newRow = new InventoryRow();
                newRow.index = index;
            }
        }

        ForceReloadData(false);
    }

    /// <summary>
    /// Returns the row index holding this exact item instance, or -1 if no row holds it.
    /// </summary>
    int GetIndexInDataOfItem(Item item)
    {
        for (int index = 0; index < listData.Count; index++)
        {
            InventoryRow row = listData[index];

            foreach (Item cellItem in row.cells)
            {
                if (cellItem == item)
                {
                    return index;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Resets the comparison box to the slot's current item, with nothing chosen to compare against
    /// it.
    /// </summary>
    void InitComparison(HeroProfileSlot slot)
    {
        var itemInSlot = ItemInSlot(slot);        

        itemComparison.SetSlot(slot);
        itemComparison.SetCurrentItem(itemInSlot);
        itemComparison.SetNextItem(null);
    }

    void DeselectCurrentItem()
    {
        currentItem = null;
        DeselectIcons();
    }

    void CompareItem(Item item, HeroProfileSlot slot)
    {
        SelectItemForInfo(item, itemComparison, slot);
    }

    /// <summary>
    /// The current side of the box is swapped only when it is empty or shows a different slot type
    /// from the clicked item. Clicking through items of one type keeps the equipped item fixed.
    /// </summary>
    void SelectItemForInfo(Item item, ItemComparison infoBox, HeroProfileSlot slot)
    {
        if (item == currentItem)
        {
            return;
        }

        DeselectCurrentItem();
        currentItem = item;

        if (infoBox.current != null)
        {
            if ((infoBox.current.item == null) || (infoBox.current.item.data.slot != item.data.slot))
            {
                infoBox.SetSlot(slot);

                var itemInSlot = ItemInSlot(slot);
                infoBox.SetCurrentItem(itemInSlot);
            }
        }

        infoBox.SetNextItem(item);
    }

    /// <summary>
    /// Records every item that passes as viewed by this hero. This side effect is what later clears
    /// the slot's "new" label.
    /// </summary>
    List<Item> FilterItemsForSlot(List<Item> filterItems, HeroProfileSlot slot)
    {
        List<Item> theseItems = new List<Item>();

        foreach (Item item in filterItems)
        {
            if (ItemCanBeEquippedInSlot(item, slot))
            {
                theseItems.Add(item);
                playerData.RecordHeroViewedItem(heroData.id, item.itemId);
            }
        }

        return theseItems;
    }

    /// <summary>
    /// The slot's type is looked up in inventory.slotTypes by the slot's index. The hero's weapon
    /// and offhand types are ';'-separated lists that are split before the shared Inventory check.
    /// Returns false with no hero.
    /// </summary>
    bool ItemCanBeEquippedInSlot(Item item, HeroProfileSlot slot)
    {
        if (heroData == null)
        {
            return false;
        }

        int slotIndex = slotButtons.IndexOf(slot);
        string typeSlot = inventory.slotTypes[slotIndex];
        return Inventory.ItemCanBeEquippedInSlot(item, typeSlot, heroData.characterData.weaponType.Shave().Split(';'), heroData.characterData.offhandType.Shave().Split(';'));
    }

    /// <summary>
    /// Icons without a Button component are skipped.
    /// </summary>
    void AddItemClickEventForSlot(FramedIcon icon, Item item, HeroProfileSlot slot)
    {
        Button button = icon.GetComponent<Button>();
        if (button == null)
        {
            return;
        }

        Item clickedItem = item;
        HeroProfileSlot clickedSlot = slot;
        ButtonEvents.AddClickEvent(button, delegate ()
        {
            CompareItem(clickedItem, clickedSlot);
        });
    }

    /// <summary>
    /// When the list was opened from the tab with no slot, the slot is found from the item's own
    /// slot type.
    /// </summary>
    void ClickedItem(FramedIcon icon, Item item, bool canSelect)
    {
        HeroProfileSlot slot = currentSlot;
        if (slot == null)
        {
            slot = SlotFromTypeSlot(item.data.slot);    
        }

        CompareItem(item, slot);
        Inventory.SetFramedIconBackground(icon, selectedItemSprite);
    }

    public void UpdateItemInSlot(Item item, HeroProfileSlot slot)
    {
        Inventory.SetIconFromItem(slot.item, item);
    }

    /// <summary>
    /// Creates or pads the list so every slot index is valid: 2 saved items with 4 slots gain 2
    /// nulls.
    /// </summary>
    void InitEquippedItems()
    {
        if (equippedItems == null)
        {
            equippedItems = new List<Item>(slotButtons.Count);
        }

        if (equippedItems.Count < slotButtons.Count)
        {
            var numberToAdd = slotButtons.Count - equippedItems.Count;
            for (int index = 0; index < numberToAdd; index++)
            {
                equippedItems.Add(null);
            }
        }
    }

    /// <summary>
    /// Returns the slot's item to the list, if the shown slot takes it, at insertAtIndex, or at the
    /// end when that index is out of range. It then empties the slot and saves the hero's items. An empty slot does nothing.
    /// </summary>
    void UnequipItemInSlot(HeroProfileSlot slot, int insertAtIndex)
    {
        var index = slotButtons.IndexOf(slot);

        if ((index <= -1) || (index >= slotButtons.Count))
        {
            OurLog.LogError("UnequipItemInSlot slot invalid!");
            return;
        }

        InitEquippedItems();
        
        var item = equippedItems[index];

        if (item == null)
        {
            return;
        }

        // The item goes into the shown list only if the shown slot takes it.
        var listed = (currentSlot == null) || ItemCanBeEquippedInSlot(item, currentSlot);
        if (listed && (insertAtIndex > -1) && (insertAtIndex < filteredItems.Count))
        {
            filteredItems.Insert(insertAtIndex, item);
        }
        else if (listed)
        {
            filteredItems.Add(item);
        }

        // Legacy items go back to itemsManager.specialLevel once unequipped. If the item is
        // listed, SetListDataFromItems then shows it at the model's level again.
        if (item.data.IsLegacy())
        {
            item.SetLevel(itemsManager.specialLevel);
        }

        itemsManager.MakeItemUnused(item);

        // Empties the slot, icon and model equipment, then saves the hero's item list.
        DoEquipItemInSlot(null, slot);
        playerData.SetHeroItems(heroData.id, equippedItems);
        SetListDataFromItems();
    }

    /// <summary>
    /// With checkOther true (a player's equip), the replaced item returns to the list and the
    /// Weapon/OH partner slot is settled. The recursive call for a two-hander passes false and only
    /// fills the partner slot.
    /// </summary>
    public void EquipItemInSlot(FramedIcon icon, Item item, HeroProfileSlot slot, bool checkOther)
    {
        var index = slotButtons.IndexOf(slot);

        if ((index <= -1) || (index >= slotButtons.Count))
        {
            OurLog.LogError("EquipItemInSlot slot invalid!");
            return;
        }

        InitEquippedItems();

        var itemIndex = filteredItems.IndexOf(item);

        Item currentItem = null;
        if (checkOther)
        {
            currentItem = equippedItems[index];
            if (currentItem != null)
            {
                // The replaced item is inserted right after the chosen one, so it takes the chosen
                // item's place once that item is removed. [A,B,C] with B equipped over X becomes
                // [A,B,X,C] and then [A,X,C].
                filteredItems.Insert(itemIndex + 1, currentItem);
            }

            DeselectCurrentItem();
            itemComparison.SetNextItem(null);
            itemComparison.SetCurrentItem(item);

            itemsManager.MakeItemUnused(currentItem);
            itemsManager.MakeItemUsed(item);
        }

        RemoveItemFromList(item);

        DoEquipItemInSlot(item, slot);
        playerData.SetHeroItems(heroData.id, equippedItems);
        
        var saveDelayed = true;

        if (checkOther)
        {
            var shouldEquipOtherSlot = false;
            // Decides from the new and replaced items whether the partner slot must be emptied,
            // and sets shouldEquipOtherSlot through the ref argument when the new item must fill
            // it as well.
            var unequipOtherSlot = Inventory.ShouldUnequipCorrespondingItem(item, currentItem, ref shouldEquipOtherSlot);

            string otherSlot = null;

            // Only Weapon and OH pair with each other; other slot types have no partner, so onSlot
            // stays null and nothing more happens.
            if (slot.type == "Weapon")
            {
                otherSlot = "OH";
            }
            else if (slot.type == "OH")
            {
                otherSlot = "Weapon";
            }

            HeroProfileSlot onSlot = null;

            if (otherSlot != null) 
            {
                onSlot = SlotFromType(otherSlot);
            }

            if (shouldEquipOtherSlot)
            {
                if (onSlot != null)
                {
                    // The partner's own item (a shield beside the new two-hander) goes back to the
                    // list first; the replaced item, if it was two-handed too, is back already.
                    if (ItemInSlot(onSlot) != currentItem)
                    {
                        UnequipItemInSlot(onSlot, itemIndex);
                    }
                    EquipItemInSlot(icon, item, onSlot, false);
                    // The inner call with checkOther false saves itself, so the outer call skips
                    // its own save to avoid saving twice.
                    saveDelayed = false;
                }

            }
            else if (unequipOtherSlot)
            {
                if (onSlot != null)
                {
                    // The partner slot's item returns to the list at the position where the
                    // equipped item was; the replaced two-hander there is back already, so its
                    // slot is only emptied.
                    if (ItemInSlot(onSlot) != currentItem)
                    {
                        UnequipItemInSlot(onSlot, itemIndex);
                    }
                    else
                    {
                        DoEquipItemInSlot(null, onSlot);
                        playerData.SetHeroItems(heroData.id, equippedItems);
                    }
                }
            }
        }

        // Whatever path ran, the stats panel is reset at the end so it shows the new equipment.
        if (saveDelayed)
        {
            dataManager.Save();
        }
        
        RefreshStats();
    }

    public void DisableEquipOverlayCloseButton()
    {
        itemOverlayCloseButton.interactable = false;
    }

    public void EnableEquipOverlayCloseButton()
    {
        itemOverlayCloseButton.interactable = true;
    }

    /// <summary>
    /// "Hand2" must be tested before the broader Contains("Hand"), which would also match it.
    /// "Hand2" maps to OH, another Hand type such as "2Hand" maps to Weapon, and any other type
    /// names a slot directly.
    /// </summary>
    HeroProfileSlot SlotFromTypeSlot(string typeSlot)
    {
        var type = string.Empty;

        if (typeSlot == "Hand2")
        {
            type = "OH";
        }
        else if (typeSlot.Contains("Hand"))
        {
            type = "Weapon";
        }
        else
        {
            type = typeSlot;
        }

        return SlotFromType(type);
    }

    /// <summary>
    /// Returns the first slot whose type matches, or null if none does.
    /// </summary>
    HeroProfileSlot SlotFromType(string type)
    {
        foreach (var slot in slotButtons)
        {
            if (slot.type == type)
            {
                return slot;
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null for a slot that is not in slotButtons or lies beyond the equipped list.
    /// </summary>
    Item ItemInSlot(HeroProfileSlot slot)
    {
        int index = slotButtons.IndexOf(slot);

        if ((index <= -1) || (index >= equippedItems.Count))
        {
            return null;
        }

        return equippedItems[index];
    }

    /// <summary>
    /// Puts items[i] into slot i, with nulls emptying slots; it neither saves nor touches
    /// filteredItems.
    /// </summary>
    void EquipItems(List<Item> items)
    {
        for (int i = 0; i < items.Count; ++i)
        {
            HeroProfileSlot slot = slotButtons[i];
            Item item = items[i];

            DoEquipItemInSlot(item, slot);
        }
    }

    /// <summary>
    /// Writes the slot entry, pushes the whole list to the model if one exists, and shows or hides
    /// the slot icon. Callers that need persistence call SetHeroItems themselves.
    /// </summary>
    void DoEquipItemInSlot(Item item, HeroProfileSlot slot)
    {
        int slotIndex = slotButtons.IndexOf(slot);
        equippedItems[slotIndex] = item;

        if (battleCharacter != null)
        {
            battleCharacter.SetEquipment(equippedItems);
        }

        if (item == null)
        {
            slot.item.gameObject.SetActive(false);
        }
        else
        {
            slot.item.gameObject.SetActive(true);
            Inventory.SetIconFromItem(slot.item, item);
        }
    }

    #endregion

    #region Skills

    /// <summary>
    /// Needs the spawned model, because each skill's saved level is written into
    /// battleCharacter.skillLevels at the template's index before the BattleSkill is built. Before
    /// the model spawns it does nothing.
    /// </summary>
    void InitSkills()
    {
        if (battleCharacter == null)
        {
            return;
        }

        if (skills.Count > 0)
        {
            // already got 'em
            return;
        }

        var skillsForHero = heroData.characterData.skills;

        for (int skillIndex = 0; skillIndex < skillsForHero.Count; ++skillIndex)
        {
            var skillTemplate = skillsForHero[skillIndex];
            battleCharacter.skillLevels[skillIndex] = playerData.SkillLevel(heroData.id, skillTemplate.id, skillIndex);

            var skill = new BattleSkill(skillTemplate, battleCharacter, true, skillsManager);
            skills.Add(skill);
        }

        // Old panels belong to the previous skill objects, so they are removed and PopulateSkills
        // builds fresh ones.
        ClearListSkills();
    }

    void ClearSkills()
    {
        skills.Clear();
    }

    /// <summary>
    /// Panels without content or a UISkill are skipped rather than destroyed, but the list is still
    /// emptied.
    /// </summary>
    void ClearListSkills()
    {
        if (skillListIcons.Count > 0)
        {
            foreach (var skill in skillListIcons)
            {
                if (skill == null)
                {
                    continue;
                }

                GameObject content = skill.content;
                if (content == null)
                {
                    continue;
                }

                UISkill uiSkill = content.GetComponent<UISkill>();
                if (uiSkill == null)
                {
                    continue;
                }

                uiSkill.RemoveUpgradedCallback();

                Pooler.Destroy(skill.gameObject);
            }
        }

        skillListIcons.Clear();
    }

    /// <summary>
    /// Builds one panel per skill through skillsContent.Populate. It stops if the returned count
    /// differs from the skill count, because panels are paired with skills by index.
    /// </summary>
    void PopulateSkills()
    {
        if (skillsContent == null)
        {
            return;
        }

        if (skills.Count <= 0)
        {
            // no skills
            return;
        }

        if (skillListIcons.Count > 0)
        {
            // already there
            return;
        }

        ClearListSkills();
        skillListIcons.Clear();

        var skillIcon = skillsContent.Populate(skills.Count);

        if (skillIcon.Count != skills.Count)
        {
            OurLog.Log("== icons from list, count doesn't match skills list!");
            return;
        }

        for (int skillIndex = 0; skillIndex < skills.Count; ++skillIndex)
        {
            BattleSkill skill = skills[skillIndex];

            GameObject skillContent = skillIcon[skillIndex];
            HeroSkillPanel skillPanel = skillContent.GetComponent<HeroSkillPanel>();

            if (skillPanel == null)
            {
                continue;
            }

            skillPanel.skillName.text = skill.template.skillName;
            skillPanel.skillDescription.text = skill.template.description;

            GameObject content = skillPanel.content;

            UISkill uiSkill = content.GetComponent<UISkill>();
            if (uiSkill == null)
            {
                uiSkill = content.AddComponent<UISkill>();
            }
            uiSkill.enabled = true;

            uiSkill.upgradeButton = skillPanel.upgrade;
            uiSkill.buttonImage = skillPanel.upgrade.image;
            uiSkill.upgradeString = skillPanel.upgradeCost;
            uiSkill.levelString = skillPanel.level;
            uiSkill.upgradeText = skillPanel.upgradeText;
            uiSkill.upgradeParticlePrefab = skillPanel.upgradeParticlePrefab;
            uiSkill.bigUpgradeParticlePrefab = skillPanel.bigUpgradeParticlePrefab;
            // Init comes before SetSkill so the panel's references are wired before the skill data
            // fills them.
            uiSkill.Init(uiSkills, null);
            uiSkill.SetSkill(null, heroData.id, skill, skillIndex, false, tutorialManager);
            skillListIcons.Add(skillPanel);

            SetSkillUpgrades(skillPanel, uiSkill);
            AddSkillUpgradesClickEvent(skillPanel.upgradesButton, uiSkill);
        }

        // Availability and the upgrade buttons are set after all panels exist, because both loop
        // over skillListIcons.
        var evolution = playerData.HeroEvolution(heroData.id);
        SetSkillsAvailability(evolution);
        SetSkillsCanUpgrade();
    }

    /// <summary>
    /// Shows the upgrade tiers reached by this skill, using skillsManager's highest upgrade.
    /// </summary>
    void SetSkillUpgrades(HeroSkillPanel skillIcon, UISkill uiSkill)
    {
        var currentHighest = skillsManager.HighestUpgrade(uiSkill.battleSkill);
        skillIcon.upgrades.SetSkill(uiSkill.battleSkill.template, currentHighest, false);
    }

    void AddSkillUpgradesClickEvent(Button button, UISkill uiSkill)
    {
        UISkill theUISkill = uiSkill;

        ButtonEvents.AddClickEvent(button, delegate ()
        {
            ClickedUpgrades(theUISkill);
        });
    }

    /// <summary>
    /// Opens the rewards overlay with the skill's upgrade tiers and a heading made of the skill
    /// name and the localised "UPGRADES" text.
    /// </summary>
    void ClickedUpgrades(UISkill uiSkill)
    {
        var upgradeLevelShowing = skillsManager.HighestUpgrade(uiSkill.battleSkill);
        rewardsPanel.SetSkill(uiSkill.battleSkill.template, upgradeLevelShowing, true);

        rewardsHeading.text = uiSkill.battleSkill.template.skillName + " " + Localisation.LocString("UPGRADES");
        rewardsOverlay.gameObject.SetActive(true);
    }
    #endregion

    #region Updates

    /// <summary>
    /// Re-reads level, evolution and equipment after an XP change and always returns true.
    /// </summary>
    public bool XPChanged(IdleNumber[] xpData)
    {
        InitPlayerData();

        return(true);
    }

    /// <summary>
    /// Skill i is available when i &lt; evolution: evolution 2 makes skills 0 and 1 available. The
    /// loop stops at the shorter of skills and skillListIcons, so it does nothing before the skills
    /// tab has been built.
    /// </summary>
    public void SetSkillsAvailability(int evolution)
    {
        if (skillListIcons == null)
        {
            return;
        }

        for (int skillIndex = 0; skillIndex < skills.Count; skillIndex++)
        {
            if (skillIndex >= skillListIcons.Count)
            {
                break;
            }

            BattleSkill skill = skills[skillIndex];

            if (skillIndex < evolution)
            {
                skill.available = true;
            }
            else
            {
                skill.available = false;
            }

            HeroSkillPanel skillIcon = skillListIcons[skillIndex];

            AssetsManager.SetSprite(skillIcon.icon, skill.template.LoadIcon(skill.available));

            GameObject content = skillIcon.content;
            UISkill uiSkill = content.GetComponent<UISkill>();
            uiSkill.SetAvailability();
        }
    }

    /// <summary>
    /// Reads SP once for all panels. After any upgrade the callback re-reads the level, refreshes
    /// every panel's button with the new SP, and redraws the upgraded skill's tiers.
    /// </summary>
    void SetSkillsCanUpgrade()
    {
        if (skillListIcons == null)
        {
            return;
        }

        var pointsSP = playerData.GetHeroSP(heroData.id);

        for (int skillIndex = 0; skillIndex < skillListIcons.Count; skillIndex++)
        {
            HeroSkillPanel skillIcon = skillListIcons[skillIndex];
            GameObject content = skillIcon.content;
            UISkill uiSkill = content.GetComponent<UISkill>();
            uiSkill.ShowUpgradeButtonIfCanAfford(pointsSP);
            uiSkill.SetUpgradedCallback(delegate ()
            {
                SetPlayerLevel();
                SetSkillsCanUpgrade();
                SetSkillUpgrades(skillIcon, uiSkill);
            });
        }
    }
    #endregion

    #region Evolution

    /// <summary>
    /// The maximum is reached when the evolution count reaches the number of skills. Otherwise the
    /// gem cost comes from IntConstants under "G_Evo" + (evolution + 1) + "Purchase", so evolution
    /// 1 reads "G_Evo2Purchase". A missing key leaves the cost at 0.
    /// </summary>
    void PopulateEvolution()
    {
        int currentEvolution = playerData.HeroEvolution(heroData.id);

        SetStars(evolutionContent.stars, currentEvolution);

        bool maxEvolutionReached = false;
        if (currentEvolution >= skills.Count)
        {
            maxEvolutionReached = true;
        }

        var evolveCost = 0;
        if (!maxEvolutionReached)
        {
            var key = "G_Evo" + (currentEvolution + 1) + "Purchase";

            if (DataManager.IntConstants.ContainsKey(key))
            {
                evolveCost = DataManager.IntConstants[key];
            }
        }

        if (maxEvolutionReached)
        {
            evolutionContent.skillIcon.gameObject.SetActive(false);
            evolutionContent.skillText.text = "Max Evolution";
            evolutionContent.equipmentRarityText.gameObject.SetActive(false);
            evolutionContent.currentLevelText.gameObject.SetActive(false);
            evolutionContent.levelRequiredText.text = "/";
            evolutionContent.currentStarsText.gameObject.SetActive(false);
            evolutionContent.starsRequiredText.text = "/";
            evolutionContent.evolveNowCostText.color = Color.grey;

            SetEvolutionCostText(evolveCost);

            evolutionContent.evolveResetButton.interactable = false;
            evolutionContent.evolveNowButton.interactable = false;
        }
        else
        {
            evolutionContent.skillIcon.gameObject.SetActive(true);
            evolutionContent.equipmentRarityText.gameObject.SetActive(true);
            evolutionContent.currentLevelText.gameObject.SetActive(true);
            evolutionContent.currentStarsText.gameObject.SetActive(true);

            var nextSkill = skills[currentEvolution];
            AssetsManager.SetSprite(evolutionContent.skillIcon.icon, nextSkill.template.LoadIcon(true));
            evolutionContent.skillText.text = nextSkill.template.skillName;

            // currentEvolution - 1 serves both as the index into requiredLevelToEvolve and
            // requiredStarsToEvolve and as the rarity value that gear must reach: evolution 2 uses
            // index 1 and Rarity value 1.
            var nextEvolution = currentEvolution - 1;
            
            var rarity = (ItemsManager.Rarity)nextEvolution;
            var color = itemsManager.ColorFromRarity(rarity);
            evolutionContent.equipmentRarityText.text = Localisation.LocString("RARITY_" + rarity.ToString().ToUpper());
            evolutionContent.equipmentRarityText.color = color;

            var playerHasLevel = true;

            int currentLevel = playerData.HeroLevel(heroData.id);
            int requiredLevel = playerData.requiredLevelToEvolve[nextEvolution];

            if (currentLevel >= requiredLevel)
            {
                evolutionContent.currentLevelText.color = Color.green;
            }
            else
            {
                playerHasLevel = false;
                evolutionContent.currentLevelText.color = Color.red;
            }
            evolutionContent.currentLevelText.text = currentLevel.ToString();
            evolutionContent.levelRequiredText.text = "/ " + requiredLevel.ToString();

            var playerHasStars = true;
            int currentStars = playerData.GetStars();
            int requiredStars = playerData.requiredStarsToEvolve[nextEvolution];

            if (currentStars >= requiredStars)
            {
                evolutionContent.currentStarsText.color = Color.green;
            }
            else
            {
                playerHasStars = false;
                evolutionContent.currentStarsText.color = Color.red;
            }
            evolutionContent.currentStarsText.text = currentStars.ToString();
            evolutionContent.starsRequiredText.text = "/ " + requiredStars.ToString();

            // A two-handed item in slot i also stands in for slot i + Count/2: with 4 equipment
            // icons, a 2Hand in slot 0 is judged again in slot 2. An empty slot or gear below the
            // rarity sets playerHasLevel false, so gear blocks evolving just as a low level does.
            int whichIndex = -1;
            Item previousItem = null;

            for (int index = 0; index < evolutionContent.equipment.Count; index++)
            {
                FramedIcon equipIcon = evolutionContent.equipment[index];
                Item equippedItem = equippedItems[index];
                UnityEngine.UI.Image tickCross = evolutionContent.ticksAndCrosses[index];

                if (whichIndex == index)
                {
                    equippedItem = previousItem;
                }

                if (equippedItem != null)
                {
                    equipIcon.icon.gameObject.SetActive(true);
                    Inventory.SetIconFromItem(equipIcon, equippedItem);
                    if (equippedItem.rarity < rarity)
                    {
                        AssetsManager.SetSprite(tickCross, evolutionContent.wrongGearIcon);
                        playerHasLevel = false;
                    }
                    else
                    {
                        AssetsManager.SetSprite(tickCross, evolutionContent.correctGearIcon);
                    }
                
                    if (equippedItem.data.slot == "2Hand")
                    {
                        previousItem = equippedItem;
                        whichIndex = index + evolutionContent.equipment.Count/2;
                    }

                }
                else if (whichIndex != index)
                {
                    AssetsManager.SetSprite(tickCross, evolutionContent.wrongGearIcon);
                    if (equipIcon.equipmentFrame != null)
                    {
                        equipIcon.equipmentFrame.color = Color.red;
                    }
                    equipIcon.icon.gameObject.SetActive(false);

                    playerHasLevel = false;
                }
            }

            // Reset needs the requirements met and a cost above 0. Evolve Now needs the
            // requirements and enough gems. Requirements met without enough gems turns Evolve Now
            // into a link to the shop.
            var showEvolveReset = false;
            var showEvolveNow = false;
            var playerCanAfford = false;

            if (playerHasLevel)
            {
                showEvolveReset = true;
            }

            var playerGems = (int)playerData.GetGems();

            if (playerGems >= evolveCost)
            {
                playerCanAfford = true;

                evolutionContent.evolveNowCostText.color = Color.green;

                if (playerHasLevel)
                {
                    showEvolveNow = true;
                }
            }
            else
            {
                evolutionContent.evolveNowCostText.color = Color.grey;
            }

            // A cost of 0 reads "FREE" and disables the reset path.
            if (evolveCost <= 0)
            {
                evolutionContent.evolveNowCostText.text = Localisation.LocString("FREE");
                showEvolveReset = false;
            }
            else
            {
                SetEvolutionCostText(evolveCost);
            }

            if (showEvolveReset)
            {
                evolutionContent.evolveResetButton.interactable = true;
                ButtonEvents.AddClickEvent(evolutionContent.evolveResetButton, EvolveReset);
            }
            else
            {
                evolutionContent.evolveResetButton.interactable = false;
                ButtonEvents.RemoveClickEvent(evolutionContent.evolveResetButton);
            }

            if (showEvolveNow)
            {
                evolutionContent.evolveNowButton.interactable = true;
                var gemCost = evolveCost;
                ButtonEvents.AddClickEvent(evolutionContent.evolveNowButton, 
                    () => { EvolveNow(gemCost); });
            }
            else if (playerHasLevel && !playerCanAfford)
            {
                evolutionContent.evolveNowButton.interactable = true;
                ButtonEvents.AddClickEvent(evolutionContent.evolveNowButton, 
                    ShowShop);
            }
            else
            {
                evolutionContent.evolveNowButton.interactable = false;
                ButtonEvents.RemoveClickEvent(evolutionContent.evolveNowButton);
            }
        }
    }

    /// <summary>
    /// Shows a warning first; only the confirm button evolves with reset.
    /// </summary>
    void EvolveReset()
    {
        evolutionContent.resetWarningPanel.SetActive(true);
        ButtonEvents.AddClickEvent(evolutionContent.confirmResetButton, ConfirmEvolveReset);
    }

    void ConfirmEvolveReset()
    {
        evolutionContent.resetWarningPanel.SetActive(false);
        DoEvolve(true);
    }

    void EvolveNow(int gemCost)
    {
        // Gems are removed after DoEvolve has run, and only when the hero evolved.
        int evolution = playerData.HeroEvolution(heroData.id);
        DoEvolve(false);
        if (playerData.HeroEvolution(heroData.id) == evolution)
        {
            return;
        }
        if (heroData != null)
        {
            playerData.RemoveGems(gemCost, "Evolve " + heroData.heroName);
        }
        else
        {
            playerData.RemoveGems(gemCost, "Evolve hero");
        }
    }

    /// <summary>
    /// evolvingTo is the evolution before evolving, and the stars spent come from index evolvingTo
    /// - 1, the value PopulateEvolution displayed. After a success the model is rebuilt at once,
    /// with ShowHero(0), so the new evolution's prefab appears, and reset evolutions destroy the
    /// equipped items and re-equip the returned list.
    /// </summary>
    void DoEvolve(bool doReset)
    {
        if (!playerData.CanEvolveHero(heroData.id))
        {
            return;
        }

        var evolvingTo = playerData.HeroEvolution(heroData.id);
        var starsToUse = playerData.requiredStarsToEvolve[evolvingTo - 1];

        if (playerData.EvolveHero(heroData.id, starsToUse, doReset))
        {
            if (doReset)
            {
                equippedItems = itemsManager.DestroyItems(equippedItems);
                EquipItems(equippedItems);
            }

            HideEvolution();
            InitHero();
            ShowHero(0.0f);
            InitPlayerData();
            heroButtons.Init();
            VictoryDance();
            AnimateFlash(evolvingTo);

            // check if we need to give them grimace sp
            if ((evolvingTo == 1) && (!(bool)playerData.GetTutorialFlag("EvolveSP")))
            {
                SkillTemplate skill = null;
                if (heroData.characterData.skills.Count > 1)
                {
                    skill = heroData.characterData.skills[1];
                }
                if (skill != null)
                {
                    IdleNumber cost = skill.UpgradeCost(1);
                    IdleNumber currentSP = playerData.GetHeroSP(heroData.id);
                    if (currentSP < cost)
                    {
                        cost -= currentSP;
                    }
                    playerData.AddSP(heroData.id, cost);
                }
            }

            // Saves, then refreshes the item labels, hero buttons, stats and skills for the new
            // evolution.
            dataManager.Save();
            GetItems();
            RefreshGeneratedHeroData();
            RefreshSkills();
        }
    }

    /// <summary>
    /// Moves the flash onto the star image at index evolution and plays it. It returns when there
    /// are fewer stars than that.
    /// </summary>
    void AnimateFlash(int evolution)
    {
        if (stars.Count < evolution)
        {
            return;
        }

        var flashRect = evolutionFlash.GetComponent<RectTransform>();
        var starRect = stars[evolution].GetComponent<RectTransform>();
        flashRect.position = starRect.position;

        evolutionFlash.gameObject.SetActive(true);
        evolutionFlash.Play();
    }

    void VictoryDance()
    {
        if (battleCharacter != null)
        {
            battleCharacter.PlayAnim("Victory");
        }
    }
    #endregion

    #region Character

    /// <summary>
    /// The press starts timing the hold, and the release passes the held time to AttackAnimation,
    /// so only short taps attack.
    /// </summary>
    void InitAnimButton()
    {
        if (heroModelButton != null)
        {
            ButtonEvents.AddHoldEvents(heroModelButton, HeroMouseDown, delegate ()
            {
                AttackAnimation(animTime);
            });
        }
    }

    void HeroMouseDown()
    {
        animTime = 0.0f;
        animMouseDown = true;
    }

    /// <summary>
    /// Resets both timers, then plays one attack only for a short hold on an idling model.
    /// animIndex wraps after 6, so the index after 5 is 0.
    /// </summary>
    void AttackAnimation(float mouseDownTime)
    {
        animMouseDown = false;
        animTimer = 0.0f;

        if (mouseDownTime > attackAnimationThreshold)
        {
            return;
        }

        if ((battleCharacter == null) || (!battleCharacter.IsIdling()))
        {
            return;
        }

        const int NumberOfAnimations = 6;
        var animName = battleCharacter.AttackAnimName(animIndex);

        if (battleCharacter != null)
        {
            battleCharacter.PlayAnim(animName);
        }

        animIndex = (animIndex + 1) % NumberOfAnimations;
    }
    #endregion

    #region Upgrade
    public void UpgradeItem(Item item)
    {
        itemsManager.UpgradeItem(item);
    }

    /// <summary>
    /// An index past the end steps back one, so with 3 items index 3 compares item 2. It compares
    /// only if that item belongs to the given slot, and returns whether it did.
    /// </summary>
    bool CompareNextItemFromIndex(int index, HeroProfileSlot slot)
    {
        if ((index <= -1))
        {
            return false;
        }

        if (index >= filteredItems.Count)
        {
            index--;
        }

        if (index <= -1)
        {
            return false;
        }

        var nextItem = filteredItems[index];
        var nextItemSlot = SlotFromTypeSlot(nextItem.data.slot);
        if (nextItemSlot != slot)
        {
            return false;
        }

        CompareItem(nextItem, slot);
        return true;
    }

    /// <summary>
    /// Removes the item and rebuilds the rows, so the scroller reloads without it.
    /// </summary>
    void RemoveItemFromList(Item item)
    {
        filteredItems.Remove(item);

        SetListDataFromItems();
    }
    #endregion

    #region Utilities
    void UpdateInventoryCount()
    {
        if (inventoryCount == null)
        {
            return;
        }

        string text = itemsManager.InventoryCountDisplay();
        inventoryCount.text = text;
    }
    #endregion

    #region Camera movement
    /// <summary>
    /// Swipe velocities add up, so quick repeated swipes spin faster; UpdateCharacter then decays
    /// the total.
    /// </summary>
    public void RotateHero(float velocity)
    {
        rotationVelocity += (velocity * accelerationFactor);
    }

    /// <summary>
    /// Hatchable heroes get no swipe callback, so they can't be spun.
    /// </summary>
    void AddSwipeGesture()
    {
        if (IsHatchable())
        {
            return;
        }

        if (heroSwipe != null)
        {
            heroSwipe.AddCallback(RotateHero);
        }
    }

    void RemoveSwipeGesture()
    {
        if (heroSwipe != null)
        {
            heroSwipe.RemoveCallback(RotateHero);
        }
    }

    void ResetAnimations()
    {
        evolutionFlash.gameObject.SetActive(false);
    }

    /// <summary>
    /// Potions are updated every frame while a model exists, even when it isn't spinning. With
    /// factor 0.9 and threshold 0.1, a velocity of 0.12 becomes 0.108 and keeps turning, then
    /// 0.0972 and stops.
    /// </summary>
    void UpdateCharacter(float deltaTime)
    {
        if (battleCharacter == null)
        {
            return;
        }
        
        battleCharacter.UpdatePotions(deltaTime);

        if (rotationVelocity == 0.0f)
        {
            return;
        }

        var magnitude = deccelerationFactor;

        if (rotationVelocity < 0.0f)
        {
            rotationVelocity *= magnitude;

            if (rotationVelocity > -stopRotatingThreshold)
            {
                rotationVelocity = 0.0f;
            }
        }
        else
        {
            rotationVelocity *= magnitude;

            if (rotationVelocity < stopRotatingThreshold)
            {
                rotationVelocity = 0.0f;
            }
        }

        var rotation = rotationVelocity;

        rotationAngle += rotation;

        while (rotationAngle > 360.0f)
        {
            rotationAngle -= 360.0f;
        }

        // Rotates the model about its own position around world up by this frame's velocity in
        // degrees.
        battleCharacter.transform.RotateAround(battleCharacter.transform.position, Vector3.up, rotation);
    }
    #endregion
    #region Scroller stuff

    /// <summary>
    /// With no rows the scroller is hidden instead of reloaded.
    /// </summary>
    void ForceReloadData(bool keepCurrent)
    {
        if (listData.Count <= 0)
        {
            itemsListScroller.gameObject.SetActive(false);
            return;
        }

        itemsListScroller.ReloadData();
        itemsListScroller.gameObject.SetActive(true);
    }

    /// <summary>
    /// Reports at least one cell even with no data; GetCellView then returns an unfilled view.
    /// </summary>
    public int GetNumberOfCells(EnhancedScroller scroller)
    {
        int numInData = listData.Count;
        
        if (numInData < 1)
        {
            numInData = 1;
        }
        return numInData;
    }

    public float GetCellViewSize(EnhancedScroller scroller, int dataIndex)
    {
        return cellViewSize;
    }

    /// <summary>
    /// Hands the row to the cell together with currentItem and two callbacks: selecting clears all
    /// highlights, compares the item and plays the select sound, and deselecting restores the plain
    /// background.
    /// </summary>
    public EnhancedScrollerCellView GetCellView(EnhancedScroller scroller, int dataIndex, int cellIndex)
    {
        InventoryCellView cellView = scroller.GetCellView(cellViewPrefab) as InventoryCellView;
        if (listData.Count < 1)
        {
            return cellView;
        }

        cellView.SetData(listData[dataIndex], currentItem,
            (FramedIcon icon, Item item, bool canDeselect) =>
        {
            DeselectIcons();
            ClickedItem(icon, item, canDeselect);
            heroSelectSound.Play();
        },
            (FramedIcon icon) =>
        {
            Inventory.SetFramedIconBackground(icon, deselectedItemSprite);
        }
        );

        return cellView;
    }

    void DeselectIcons()
    {
        // Passes true so inactive recycled icons are reset as well.
        var icons = itemsListScroller.GetComponentsInChildren<FramedIcon>(true);
        foreach (var icon in icons)
        {
            Inventory.SetFramedIconBackground(icon, deselectedItemSprite);
        }
    }
    #endregion

    /// <summary>
    /// A small negative velocity makes the freshly loaded list move slightly.
    /// </summary>
    void NudgeScroller()
    {
        itemsListScroller.LinearVelocity = -5.0f;
    }

    void HideHeroUnlocked()
    {
        unlockedPanel.SetActive(false);
    }

    /// <summary>
    /// Shows the unlock message with the flavour text and refreshes the slots' "new" labels.
    /// </summary>
    void ShowHeroUnlocked(HeroData hero)
    {
        string unlockedString = hero.heroName + " " + Localisation.LocString("HERO_AVAILABLE");
        unlockedString += "\n\n" + hero.flavourText;

        unlockedText.text = unlockedString;

        unlockedPanel.SetActive(true);

        GetItems();
    }

    void ShowShop()
    {
        navigation.ShowScreen("shop");
    }

    /// <summary>
    /// A locked hero shows where its fragments drop. Slots stay visible but can't be clicked, and a
    /// buy panel appears when the shop still sells the hero.
    /// </summary>
    void SetupLocked(HeroData hero)
    {
        potionButtons.SetActive(false);
        bool unlocaliseString = true;

        var locationString = heroData.locationString;

        // The elite-campaign location becomes a numbered string with %VAL replaced by the campaign
        // index when the missions data knows the boss. Otherwise the location key is localised
        // directly.
        if (heroData.locationString == "HERO_FRAGMENT_LOCATION_ELITECAMPAIGN")
        {
            int campaign = DataManager.Instance.missions.CampaignForBoss(heroData.id);
            if (campaign > -1)
            {
                unlocaliseString = false;

                var baseString = Localisation.LocString("HERO_FRAGMENT_LOCATION_ELITECAMPAIGN_NUMBER");
                locationString = baseString.Replace("%VAL", campaign.ToString());
            }
        }

        if (unlocaliseString)
        {
            locationString = Localisation.LocString(locationString);
        }

        if (hero.giftable)
        {
            locationString = locationString + " - " + Localisation.LocString("HERO_GIFTABLE");
        }

        locationUnlockTextContainer.SetActive(true);
        locationUnlockText.text = locationString;

        levelContainer.SetActive(true);
        mainStatContainer.SetActive(true);

        tabButtons[TabIndexItems].interactable = false;

        foreach (HeroProfileSlot slot in slotButtons)
        {
            slot.newText.gameObject.SetActive(false);
            slot.gameObject.SetActive(true);
            slot.button.interactable = false;
        }

        // check if we can still buy this hero
        saleRibbon.SetActive(false);
        string costString = string.Empty;
        bool isOnSale = false;
        if (shopManager.CanBuyHero(hero.id, out isOnSale, out costString))
        {
            buyCostText.text = costString;
            ButtonEvents.AddClickEvent(buyButton, BuyNow);
            buyPanel.SetActive(true);

            if (isOnSale)
            {
                saleRibbon.SetActive(true);
            }
        }
        else
        {
            HideBuyPanel();
        }
    }

    void HideBuyPanel()
    {
        buyPanel.SetActive(false);
        ButtonEvents.RemoveClickEvent(buyButton);
    }

    /// <summary>
    /// Re-enables the item tab and slot buttons and hides the location text and buy panel left by a
    /// locked hero.
    /// </summary>
    void SetupUnlocked()
    {
        potionButtons.SetActive(true);
        locationUnlockTextContainer.SetActive(false);
        levelContainer.SetActive(true);
        mainStatContainer.SetActive(true);

        tabButtons[TabIndexItems].interactable = true;
        
        foreach (HeroProfileSlot slot in slotButtons)
        {
            slot.gameObject.SetActive(true);
            slot.button.interactable = true;
        }

        HideBuyPanel();
    }

    /// <summary>
    /// Starts from the locked layout and then strips it further: no buy panel, level, main stat,
    /// slots or first three tabs. The flavour text is fixed on screen, and lights and the feed
    /// buttons stay on.
    /// </summary>
    void SetupHatchable()
    {
        SetupLocked(heroData);
        HideBuyPanel();

        levelContainer.SetActive(false);
        mainStatContainer.SetActive(false);
        
        tabButtons[TabIndexItems].interactable = false;
        tabButtons[TabIndexSkills].interactable = false;
        tabButtons[TabIndexStats].interactable = false;

        locationUnlockTextContainer.SetActive(false);
        foreach (HeroProfileSlot slot in slotButtons)
        {
            slot.gameObject.SetActive(false);
        }

        flavourButton.gameObject.SetActive(false);
        ShowFlavour();

        potionButtons.SetActive(true);

        TurnLightsOn();
    }

    void TurnLightsOff()
    {
        SpotlightCold.SetActive(false);
        SpotlightFill.SetActive(false);
        SpotlightWarm.SetActive(false);

        // Zero ambient light together with the "Locked" particle trigger gives locked heroes their
        // dark silhouette.
        RenderSettings.ambientIntensity = 0.0f;
        HeroParticles.GetComponent<Animator>().SetTrigger("Locked");
    }

    void TurnLightsOn()
    {
        SpotlightCold.SetActive(true);
        SpotlightFill.SetActive(true);
        SpotlightWarm.SetActive(true);

        RenderSettings.ambientIntensity = 1.0f;
        HeroParticles.GetComponent<Animator>().SetTrigger("Unlocked");
    }

    /// <summary>
    /// Hides a child named "Character Shadow" if the model has one; both lighting paths in
    /// DoShowHero call it.
    /// </summary>
    void DeactivateCharacterShadow(BattleCharacter battleCharacter)
    {
        Transform shadow = battleCharacter.transform.FindChild("Character Shadow");
        if (shadow != null)
        {
            shadow.gameObject.SetActive(false);
        }
    }

    void ClearStats()
    {
        statsContent.Reset();
    }

    /// <summary>
    /// Builds TextMeshPro rich text with two size tags from IntConstants around gem sprite 0: a
    /// cost of 50 reads "&lt;size=A&gt;&lt;sprite=0&gt;&lt;size=B&gt; 50".
    /// </summary>
    void SetEvolutionCostText(int cost)
    {
        var baseSpacingSize = DataManager.IntConstants["C_GemIconFontSize"];
        var baseTextSize = DataManager.IntConstants["C_GemIconTextSize"];
        var iconString = "<size=" + baseSpacingSize + ">" + "<sprite=0>" + "<size=" + baseTextSize + ">" + " " + cost.ToString();
        evolutionContent.evolveNowCostText.text = iconString;
    }

    /// <summary>
    /// The spinner disables all click events until the purchase callback restores them. On success
    /// the hero is unlocked and Hiding, Showing and Shown rebuild the screen, because Hiding clears
    /// the shown flag that would otherwise block Init.
    /// </summary>
    void BuyNow()
    {
        ShowSpinner();
        shopManager.AttemptPurchase(heroData.id.ToLower(), 
            delegate (ShopManager.PurchaseCompletionState success)
            {
                ButtonEvents.RestoreClickEvents();
                if (success == ShopManager.PurchaseCompletionState.Succeeded)
                {
                    heroesManager.UnlockAndSetHero(heroData);
                    Hiding();
                    Showing();
                    Shown();
                }
                else if (success == ShopManager.PurchaseCompletionState.Deferred)
                {
                    ShowPopup(Localisation.LocString("PURCHASE_DEFERRED"), Localisation.LocString("PURCHASE_DEFERRED_MESSAGE"));
                }
                else
                {
                    ShowPopup(Localisation.LocString("PURCHASE_FAILED"), Localisation.LocString("PURCHASE_FAILED_MESSAGE"));
                }
                HideSpinner();
            });
    }

    void HidePopup()
    {
        purchasePanel.SetActive(false);
    }

    void ShowPopup(string heading, string text)
    {
        purchaseHeading.text = heading;
        purchaseText.text = text;
        purchasePanel.SetActive(true);
    }

    void ShowSpinner()
    {
        spinner.SetActive(true);
        ButtonEvents.DisableClickEvents();
    }

    void HideSpinner()
    {
        spinner.SetActive(false);
    }

    /// <summary>
    /// A hero is hatchable only when it names a non-empty hatchesIntoHeroId.
    /// </summary>
    public bool IsHatchable()
    {
        if (heroData == null)
        {
            return false;
        }

        if (string.IsNullOrEmpty(heroData.hatchesIntoHeroId))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Consumes the potion, plays Feed, and adds NumFragmentsPerFeed to the hero it hatches into.
    /// Once that hero has enough fragments it hatches; otherwise the potions return after the
    /// feeding animation.
    /// </summary>
    void ClickedFeed(Item potion)
    {
        itemsManager.UsePotion(heroData.id, potion);
        battleCharacter.SetAnimationTrigger("Feed", true);

        HeroData newHero = heroesManager.HeroFromId(heroData.hatchesIntoHeroId);
        if (newHero != null)
        {
            heroesManager.AddHeroFragment(newHero.id, NumFragmentsPerFeed);
        }

        ClearPotions();

        if ((newHero != null) && (newHero.fragmentCount >= newHero.fragmentsRequired))
        {
            Hatch();
        }
        else
        {
            StartCoroutine(InitPotionsDelayed());
        }
    }
    
    IEnumerator InitPotionsDelayed()
    {
        yield return new WaitForSeconds(HeroProfile.FeedingAnimationLengthSeconds);
        InitPotions();
    }

    void ClickedFeedEmpty()
    {
    }

    void Hatch()
    {
        // Disables the feed button so that no further feed can start while the hatch sequence
        // runs.
        feed.button.interactable = false;

        StartCoroutine(DoHatch());
    }

    /// <summary>
    /// Waits for the feed animation and then the hatch animation (7.5 seconds in total), then
    /// unlocks the hatched hero and switches the profile to it.
    /// </summary>
    IEnumerator DoHatch()
    {
        yield return new WaitForSeconds(FeedingAnimationLengthSeconds);

        battleCharacter.SetAnimationTrigger("Hatch", true);

        yield return new WaitForSeconds(HatchingAnimationLengthSeconds);

        HeroData hatchedHero = heroesManager.HeroFromId(heroData.hatchesIntoHeroId);
        if (hatchedHero != null)
        {
            heroesManager.UnlockAndSetHero(hatchedHero);
            ClickedHero(hatchedHero);
        }
    }
}
