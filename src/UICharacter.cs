/*
 * Represents one hero slot in the party UI and links it to the hero fighting in the battle scene.
 * Init reads the hero's saved level, evolution, rarity, health and items from playerData, sets up
 * the frame and portrait, and then spawns a pooled BattleHero at the spawn point. Most later
 * battle calls are forwarded to that hero and ignored when it is missing. Level text, the SP
 * wallet and an optional UIBar are refreshed from playerData's XP data; a detected level change
 * turns the bar update into full-bar overflow cycles. In simulation mode, Init skips portrait,
 * frame colouring and click handling, and UpdateXPandSP does nothing.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UICharacter : MonoBehaviour
{
    public List<BattleSkill> battleSkills = new List<BattleSkill>();
    public PlayerData playerData;
    public ItemsManager itemsManager;
    /// <summary>
    /// Enemies killed since the last BankKills; reset both by Init and by banking.
    /// </summary>
    public BeardyInt kills = 0;
    public Battle battle;
    public UIParty party;
    public HeroPortrait3D modelPortrait;
    public HeroData heroData;
    public GameObject battlePrefab;
    public UIXP spWallet;
    public TextMeshProUGUI levelText;
    public HeroIconStars stars;
    public Image background;
    /// <summary>
    /// Stops Die from running twice, and decides whether HealAndRevive resumes skills.
    /// </summary>
    public bool dead = false;
    public Image border;
    public Button button;
    public Image portrait;
    public RawImage portrait3d;
    public GameObject mask;

    public BattleHero battleHero;

    bool simulation;
    /// <summary>
    /// Fraction of the way the frame colour is blended toward black when dimmed.
    /// </summary>
    float dimPercentage = 0.5f;
    UIBar levelBar = null;
    /// <summary>
    /// Set by SetLevelText when the shown level text changes; it makes the next SetXP play overflow
    /// fills.
    /// </summary>
    bool levelChanged;
    /// <summary>
    /// Levels gained at the last rise, used as the number of overflow fills; only updated when the
    /// level went up.
    /// </summary>
    int numLevelsGained;
    /// <summary>
    /// Frame colour from before dimming, restored by UndimFrame.
    /// </summary>
    Color originalFrameColor;
    bool dimmed = false;

    public void Init(HeroData newData, SpawnPoints.SpawnPoint newSpawnPoint, Snapshot snapshot, SnapshotCharacter characterSnapshot, bool newSimulation)
    {
        heroData = newData;
        simulation = newSimulation;
        kills = 0;

        int level = playerData.initialHeroLevel;
        int evolution = playerData.initialHeroEvolution;
        ItemsManager.Rarity rarity = ItemsManager.Rarity.Common;
        // Starting values only; GetPlayerData overwrites every one of them.
        IdleNumber health = -1;
        List<Item> equippedItems = new List<Item>();
        GetPlayerData(ref level, ref evolution, ref rarity, ref health, ref equippedItems);

        dead = false;

        if (!simulation)
        {
            SetPortraitColor(Color.white);
            SetPortraitBackground(heroData.backgroundColor);
            border.color = itemsManager.ColorFromRarity(rarity);
            // Cleared so that DimFrame below captures the new rarity colour as the original
            // instead of skipping.
            dimmed = false;
        }

        if (!simulation)
        {
            ButtonEvents.AddClickEvent(button, Clicked);
        }

        DimFrame();

        InstantiateBattleHero(newSpawnPoint, equippedItems, snapshot, characterSnapshot, level, evolution, health, rarity);
    }

    public bool UpdateTime(float deltaTime)
    {
        if (battleHero == null)
        {
            return false;
        }

        return battleHero.UpdateTime(deltaTime);
    }

    public void DelayTime(float newShortTime, BattleSkill ignoreSkill)
    {
        if (battleHero == null)
        {
            return;
        }

        battleHero.DelayTime(newShortTime, ignoreSkill);
    }

    private void RemoveBattleHero()
    {
        if (battleHero != null)
        {
            battleHero.Despawn();
            Pooler.Destroy(battleHero.gameObject);
            battleHero = null;
        }
    }

    private void InstantiateBattleHero(SpawnPoints.SpawnPoint spawnPoint, List<Item> equippedItems, Snapshot snapshot, SnapshotCharacter characterSnapshot, int level, int evolutionLevel, IdleNumber health, ItemsManager.Rarity rarity)
    {
        // Re-initialising a slot first despawns any previous hero.
        RemoveBattleHero();

        GameObject battlePrefab = heroData.LoadBattlePrefab(evolutionLevel);

        if (battlePrefab == null)
        {
            // With no prefab for this evolution, battleHero stays null and the null-checked
            // forwarding methods do nothing.
            return;
        }

        if (!simulation)
        {
            FlipPortrait();

            // The 3D portrait is hidden at once and faded in over one second when the model
            // portrait's callback runs.
            portrait3d.CrossFadeAlpha(0, 0, true);
            modelPortrait.Instantiate(battlePrefab, heroData, () =>
            {
                portrait3d.CrossFadeAlpha(1, 1, true);
            });
        }
        GameObject heroGO = Pooler.Instantiate(Pooler.PoolType.BattleOnly, battlePrefab, spawnPoint.transform.position, spawnPoint.transform.rotation);
        heroGO.SetActive(true);

        // The shader coroutine runs on playerData, not on this component.
        playerData.StartCoroutine(HeroesManager.FixCharacterShaders(heroGO));

        battleHero = heroGO.GetComponent<BattleHero>();
        if (battleHero == null)
        {
            // Prefabs without a BattleHero component get one added, so the rest of the class can
            // rely on it.
            battleHero = heroGO.AddComponent<BattleHero>();
        }
        battleHero.enabled = true;

        battleHero.Init(heroData, playerData, spawnPoint, characterSnapshot, simulation, battle, equippedItems, this);
        // Init wires up the references before Begin starts the hero with its snapshot and stats.
        battleHero.Begin(snapshot, characterSnapshot, simulation, level, evolutionLevel, rarity, health);
    }

    public List<BattleSkill> GetSkills()
    {
        if (battleHero == null)
        {
            return new List<BattleSkill>();
        }

        return battleHero.GetSkills();
    }

    private void Clicked()
    {
        if (party == null)
        {
            return;
        }

        party.ClickedCharacter(this);
    }

    public void PauseSkills()
    {
        if (battleHero != null)
        {
            battleHero.PauseSkills();
        }
    }

    public void ResumeSkills()
    {
        if (battleHero != null)
        {
            battleHero.ResumeSkills();
        }
    }

    public void ResetSkills()
    {
        if (battleHero != null)
        {
            battleHero.ResetSkills();
        }
    }

    public void Recalculate(Snapshot snapshot)
    {
        if (battleHero != null)
        {
            battleHero.Recalculate(snapshot);
        }
    }

    public void Die()
    {
        if (dead)
        {
            return;
        }

        // Set before pausing, so a repeated call returns early.
        dead = true;

        PauseSkills();

        if (!simulation)
        {
            SetPortraitColor(Color.red);
            modelPortrait.Pause();
        }
    }

    public void HealAndRevive(bool resume, bool showEffect)
    {
        if (battle.Mission != null)
        {
            // In mission modes that disallow healing, a dead hero stays dead; living heroes are
            // still healed.
            if (MissionsManager.CanHealInMode(battle.Mission.mode) == false && dead)
            {
                return;
            }
        }

        // Captured before the reset, because only a hero whose skills were paused by death needs
        // ResumeSkills.
        bool wasDead = dead;

        dead = false;

        if (battleHero != null)
        {
            battleHero.HealAndRevive(resume, showEffect);
        }

        if (!simulation)
        {
            SetPortraitColor(Color.white);
            modelPortrait.Resume();
        }

        if (wasDead && resume)
        {
            ResumeSkills();
        }
    }

    private void SetPortraitColor(Color newColor)
    {
        if (portrait3d != null)
        {
            portrait3d.color = newColor;
        }
    }

    private void SetPortraitBackground(Color bgColor)
    {
        background.color = bgColor;
    }

    public void Despawn()
    {
        RemoveBattleHero();
        ButtonEvents.RemoveClickEvent(button);

        heroData = null;
        dead = false;
    }

    void GetPlayerData(ref int level, ref int evolution, ref ItemsManager.Rarity rarity, ref IdleNumber health, ref List<Item> equippedItems)
    {
        // Fills every ref argument from the saved hero record and, as a side effect, refreshes the
        // level text and stars; that SetLevelText call also updates levelChanged.
        MelneroPlayerHeroData data = playerData.Hero(heroData.id);
        level = data.level;
        evolution = data.evolution;
        rarity = data.rarity;
        health = data.health;
        equippedItems = playerData.GetHeroItems(data, itemsManager);

        SetLevelText(level);
        SetEvolutionStars(evolution);
    }

    public void SetEngagement(Engagement engagement)
    {
        if (battleHero != null)
        {
            battleHero.SetEngagement(engagement);
        }
    }

    public void SetLevelBar(UIBar newLevelBar)
    {
        levelBar = newLevelBar;

        // Without a hero the bar is only stored; otherwise it is filled at once, with no
        // animation.
        if (heroData == null) { return; }
        UpdateXPandSP(false);
    }

    public void SetSP()
    {
        IdleNumber[] xpData = playerData.XPData(heroData.id);
        SetSP(xpData);
    }

    public void SetSP(IdleNumber[] xpData)
    {
        if (spWallet != null)
        {
            // xpData[0] is the value handed to the SP wallet.
            spWallet.SetSP(xpData[0]);
        }
    }

    public void SetXP(bool animate)
    {
        IdleNumber[] xpData = playerData.XPData(heroData.id);

        SetXP(xpData, animate);
    }

    public void SetXP(IdleNumber[] xpData, bool animate)
    {
        if (levelBar != null)
        {

            if (levelChanged)
            {
                // The bar shows xpData[1] - xpData[2] out of xpData[3] - xpData[2]; e.g. 150, 100
                // and 200 give 50 of 100, so the bar is half full. On a level change it first
                // plays numLevelsGained full-bar cycles. animate is inverted into UIBar's
                // immediate flag.
                levelBar.SetSizeWithOverflow(xpData[1] - xpData[2], xpData[3] - xpData[2], !animate, true, numLevelsGained);
            }
            else
            {
                levelBar.SetSize(xpData[1] - xpData[2], xpData[3] - xpData[2], !animate, true);
            }
        }
    }

    public void UpdateXPandSP()
    {
        UpdateXPandSP(true);
    }

    public void UpdateXPandSP(bool animate)
    {
        if (simulation) { return; }
        IdleNumber[] xpData = playerData.XPData(heroData.id);

        // Level text goes first because it sets levelChanged, which SetXP reads.
        SetLevelText();
        SetSP(xpData);
        SetXP(xpData, animate);
    }

    public void RemoveLevelBar()
    {
        if (levelBar != null)
        {
            // Particles are cleared while the reference is still held.
            levelBar.RemoveParticles();
        }

        levelBar = null;
    }

    private void SetLevelText()
    {
        int level = playerData.HeroLevel(heroData.id);

        SetLevelText(level);
    }

    void SetLevelText(int level)
    {
        string oldLevel = levelText.text;
        string newLevel = level.ToString();
        
        // Compared as text against the label on screen. For example, a label of "3" and a level of
        // 5 give levelChanged true and numLevelsGained 2. A lower level or a non-numeric label
        // leaves numLevelsGained as it was.
        levelChanged = oldLevel != newLevel;

        if (levelChanged)
        {
            if (int.TryParse(levelText.text, out int parsedOldLevel))
            {
                if (parsedOldLevel < level)
                {
                    numLevelsGained = level - parsedOldLevel;
                }
            }
        }
        levelText.text = level.ToString();
    }

    private void SetEvolutionStars(int evolution)
    {
        stars.SetNumberStars(evolution);
    }

    public void SetSelected()
    {
        Vector3 position = border.rectTransform.anchoredPosition3D;
        // A selected slot's border is raised by 5 units and shown at full colour; SetDeselected
        // undoes both.
        position.y = 5;
        border.rectTransform.anchoredPosition3D = position;
        UndimFrame();
    }

    public void SetDeselected()
    {
        Vector3 position = border.rectTransform.anchoredPosition3D;
        position.y = 0;
        border.rectTransform.anchoredPosition3D = position;
        DimFrame();
    }

    public void StartWalking()
    {
        if (battleHero != null)
        {
            battleHero.StartWalking();
        }
    }

    public void StopWalking()
    {
        if (battleHero != null)
        {
            battleHero.StopWalking();
        }
    }

    private void DimFrame()
    {
        // The flag stops repeated calls from darkening the frame further or storing an already
        // dimmed colour. With dimPercentage 0.5, white becomes mid grey (0.5, 0.5, 0.5).
        if (dimmed == false)
        {
            originalFrameColor = border.color;
            Color newFrameColor = Color.Lerp(originalFrameColor, Color.black, dimPercentage);

            border.color = newFrameColor;
            dimmed = true;
        }
    }

    private void UndimFrame()
    {
        if (dimmed)
        {
            border.color = originalFrameColor;
            dimmed = false;
        }
    }

    private void SetKills(int newKills)
    {
        kills = newKills;
    }

    public void HealFully()
    {
        battleHero.HealFully();
    }

    public void SkillAffordChanged(List<UISkill> uiSkillsList)
    {
        if (battleHero == null)
        {
            OurLog.LogError("UICharacter SkillAffordChanged battleHero is null!");
            return;
        }

        // SP is read through party.playerData, so party must be set here.
        IdleNumber sp = party.playerData.GetHeroSP(this.heroData.id);
        bool canUpgrade = false;
        for (int i = 0; i < battleHero.battleSkills.Count; i++)
        {
            BattleSkill skill = battleHero.battleSkills[i];
            bool showSkill = false;
            // A skill counts as affordable when it is available and its upgrade cost is no more
            // than the hero's SP.
            if (skill.available && skill.UpgradeCost(true) <= sp)
            {
                canUpgrade = true;
                showSkill = true;
            }

            if (uiSkillsList != null)
            {
                // uiSkillsList is indexed in step with battleHero.battleSkills and needs at least
                // as many entries.
                UISkill uiSkill = uiSkillsList[i];

                if (showSkill)
                {
                    uiSkill.ShowUpgradeButton();
                }
                else
                {
                    uiSkill.HideUpgradeButton();
                }
            }
        }

        // The wallet is flagged if any skill is affordable.
        spWallet.SetCanUpgrade(canUpgrade);
    }

    private void FlipPortrait()
    {
        Vector2 scale = portrait3d.transform.localScale;
        // Negating the current x scale toggles the mirroring, so a later spawn may flip the
        // portrait back.
        if (RandomHelper.Range(0, 2) == 1)
        {
            scale.x = -scale.x;
            portrait3d.transform.localScale = scale;
        }
    }

    public void EnemyKilled()
    {
        kills++;
    }

    public void BankKills()
    {
        // Nothing is banked when there are no kills.
        if (kills <= 0)
        {
            return;
        }

        List<Item> equippedItems = battleHero.battleCharacter.equippedItems;

        foreach (Item item in equippedItems)
        {
            if (item == null)
            {
                continue;
            }

            // Only legacy items collect kills; each one is looked up again by id through
            // itemsManager and, if found, gets the full kill count.
            if (item.data.IsLegacy() == false)
            {
                continue;
            }

            Item itemToAdd = itemsManager.GetItemFromId(item.itemId);

            if (itemToAdd != null)
            {
                itemToAdd.AddKills(kills);
            }
        }

        // Cleared after banking so the same kills are not added twice.
        kills = 0;
    }

    public void ClearStatusEffects()
    {
        if (battleHero != null)
        {
            battleHero.ClearStatusEffects();
        }
    }

    public void SetActive(bool value)
    {
        // The mask, XP display and button follow value, and the frame is undimmed when active and
        // dimmed when not.
        mask.SetActive(value);
        spWallet.xp.gameObject.SetActive(value);
        button.interactable = value;

        if (value)
        {
            UndimFrame();
        }
        else
        {
            DimFrame();
        }
    }
}
