/*
 * Shows one group of achievements as a panel with a description, an icon, a row of stage markers,
 * a progress bar and either a claim button or a rewards button. Init sorts the group by
 * groupOrder, then PopulatePanel fills the visuals and picks claimIndex, and AddButtonEvents wires
 * the three buttons to closures over that same sorted list. A click on the claim button runs
 * ClaimReward, which applies the reward at claimIndex to player data and marks it claimed through
 * the stored manager. It then moves claimIndex to the next stage if that one is complete, or falls
 * back to the rewards button. claimIndex is the state shared between populating and later claim
 * clicks.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class AchievementPanel : MonoBehaviour
{
  public ClaimButton claimButton;
  public RewardButton rewardButton;

  public bool claimIsActive = false;

  public Color completeImageColor;
  public Color incompleteImageColor;
  public Color completeTextColor;
  public Color incompleteTextColor;

  public Image progressBar;
  public TextMeshProUGUI progressBarText;
  public Image icon;
  public TextMeshProUGUI iconText;
  public TextMeshProUGUI description;

  public Button buttonRewards;
  public Button buttonClaims;
  public Button buttonUpgrades;

  public List<GameObject> upgradeStages = new List<GameObject>();
  public List<GameObject> upgradeStagesText = new List<GameObject>();

  public ParticleSystem sparkleEffect;

  /// <summary>
  /// Index into the sorted group of the stage the claim button pays out; -1 means nothing is
  /// claimable and the rewards button is shown.
  /// </summary>
  private int claimIndex = -1;
  private AchievementsOverlay rewardsOverlay;
  private AudioSource claimSound;
  private AchievementsManager manager;

  /// <summary>
  /// newManager is kept for marking claims, while achievementsManager is handed to PopulatePanel
  /// and the claim closure for completion counts and player data; rewardsOverlay is only read
  /// later, when a button is clicked.
  /// </summary>
  public void Init(
    AchievementsManager newManager,
    List<AchievementData> achievements,
    AudioSource newClaimSound,
    AchievementsManager achievementsManager,
    AchievementsOverlay rewardsOverlay
  )
  {
    // Resetting to the rewards button first means a recycled panel only shows the claim button if
    // PopulatePanel finds a claimable stage again.
    Clear();

    manager = newManager;
    claimSound = newClaimSound;
    // The panel, its claim and its rewards all take the stages in groupOrder.
    achievements = achievements.OrderBy(x => x.groupOrder).ToList();

    PopulatePanel(
      achievements,
      achievementsManager
    );
    AddButtonEvents(
      achievements,
      achievementsManager
    );

    this.rewardsOverlay = rewardsOverlay;
  }

  private void Clear()
  {
    // Set to ActivateRewardButton, so that when the object gets recycled
    // we don't show an activated claim button for no reason.
    ActivateRewardButton();
  }

  private void PopulatePanel(
    List<AchievementData> achievementsInOrder,
    AchievementsManager achievementsManager
  )
  {
    // An empty group returns before any text, stage or button is touched, though Init still wires
    // the buttons afterwards.
    if(achievementsInOrder.Count <= 0)
    {
      return;
    }

    // Description and icon come from the first stage after sorting by groupOrder.
    description.text = achievementsInOrder[0].description;
    bool loaded = SetIcon(
      achievementsInOrder[0].icon
    );
    // The label is only updated when the sprite was found; otherwise the previous icon and label
    // stay as they were.
    if(loaded)
    {
      if(achievementsInOrder[0].type == "Kill")
      {
        iconText.text =
          Localisation.LocString("ACHIEVEMENTS_WANTED").ToUpper();
      }
      else
      {
        iconText.text = string.Empty;
      }
    }

    // First shown stage that is not complete, used for the progress bar; for stages complete,
    // complete, incomplete it ends as 2.
    int currentAchievement = -1;
    for(int i = 0; i < upgradeStages.Count; i++)
    {
      // Markers beyond the group's size are hidden, and stages beyond the marker count are never
      // shown.
      if(i < achievementsInOrder.Count)
      {
        upgradeStagesText[i].GetComponent<TextMeshProUGUI>()
          .text = achievementsInOrder[i].count.ToString();
        SetUpgradeStageStatus(
          i,
          achievementsInOrder[i].isComplete
        );
        upgradeStages[i].gameObject.SetActive(true);

        if(
          currentAchievement < 0 &&
          !achievementsInOrder[i].isComplete
        )
        {
          currentAchievement = i;
        }
      }
      else
      {
        upgradeStages[i].gameObject.SetActive(false);
      }
    }

    // With current completion 30 of a stage count of 50 the bar fills to 0.6 and reads "30 / 50";
    // when no shown stage is incomplete the bar is full with no text.
    if(currentAchievement >= 0)
    {
      int currentLevel = achievementsManager.GetCurrentCompletion(
        achievementsInOrder[currentAchievement]
      );
      SetProgressBar(
        currentLevel,
        achievementsInOrder[currentAchievement].count,
        true
      );
    }
    else
    {
      SetProgressBar(1, 1, false);
    }

    // Check for the first complete non-claimed achievement
    // If all achievements in the panel are complete then use the last one in the list
    for(int i = 0; i < achievementsInOrder.Count; i++)
    {
      // The claim search is limited to stages that have a visible marker.
      if(i >= upgradeStages.Count)
      {
        break;
      }

      // The first complete but unclaimed stage becomes claimIndex, and the claim button shows its
      // reward.
      if(
        achievementsInOrder[i].isClaimed == false &&
        achievementsInOrder[i].isComplete == true
      )
      {
        claimIndex = i;
        ActivateClaimedButton(achievementsInOrder[claimIndex]);
        break;
      }
    }

    if(claimIndex < 0)
    {
      ActivateRewardButton();
    }
  }

  private void AddButtonEvents(
    List<AchievementData> achievements,
    AchievementsManager achievementsManager
  )
  {
    // Every closure captures the list sorted in Init, so rewards and claims use the same indices
    // as the stage markers.
    ButtonEvents.AddClickEvent(
      buttonRewards,
      () => ShowRewards(achievements)
    );
    ButtonEvents.AddClickEvent(
      buttonClaims,
      () => ClaimReward(
        achievements,
        achievementsManager
      )
    );
    ButtonEvents.AddClickEvent(
      buttonUpgrades,
      () => ShowRewards(achievements)
    );
  }

  private void ShowRewards(List<AchievementData> achievements)
  {
    rewardsOverlay.gameObject.SetActive(true);

    // Still have to do this just in case the list is wrong
    for(int i = 0; i < achievements.Count &&
      i < rewardsOverlay.rewardIconText.Count; i++)
    {
      rewardsOverlay.rewardIconText[i].text =
        achievements[i].count.ToString();
      if(achievements[i].rewardType == "Gems")
      {
        rewardsOverlay.rewardText[i].text =
          achievements[i].rewardAmount.ToString() + " " +
          achievements[i].rewardDescription;
      }
      else
      {
        // Non-gem rewards are fractions shown as percentages, so 0.25 becomes "+25% " followed by
        // the description, with the fraction truncated to an int.
        rewardsOverlay.rewardText[i].text =
          "+" + ((int)(achievements[i].rewardAmount * 100)).ToString() +
          "% " + achievements[i].rewardDescription;
      }
    }
  }

  private void ClaimReward(
    List<AchievementData> achievements,
    AchievementsManager achievementsManager
  )
  {
    // A claim needs a valid index and a complete stage; otherwise the click does nothing.
    if(claimIndex < 0 ||
        claimIndex >= achievements.Count ||
        achievements[claimIndex].isComplete != true)
    {
      return;
    }

    switch (achievements[claimIndex].rewardType)
    {
      // An unknown reward type logs and returns before any effect, so the stage is not marked
      // claimed and claimIndex is unchanged.
      default:
		OurLog.LogError(
          "Achievements data file contains invalid Reward Type: " +
          achievements[claimIndex].rewardType
        );
        return;
      case "Gems":
        // The gem amount is truncated to an int before it is added.
        achievementsManager.playerData.AddGems(
          (int)achievements[claimIndex].rewardAmount
        );
        break;
      case "Gold":
        achievementsManager.playerData.AddToGoldMultiplier(
          achievements[claimIndex].rewardAmount
        );
        break;
      case "Experience":
        achievementsManager.playerData.AddToSPMultiplier(
          achievements[claimIndex].rewardAmount
        );
        break;
      case "Damage":
        SaveDamageMultiplier(
          achievements[claimIndex],
          achievementsManager
        );
        break;
    }

    if(sparkleEffect != null)
    {
      sparkleEffect.Play();
    }
    claimSound.Play();
    // The claim is recorded through the manager stored in Init, not through the
    // achievementsManager parameter.
    manager.SetAchievementAsClaimed(
      achievements[claimIndex]
    );

    // Activate the next upgrade and reward, if applicable

    if(
      claimIndex >= achievements.Count - 1 ||
      !achievements[claimIndex + 1].isComplete
    )
    {
      claimIndex = -1;
      ActivateRewardButton();
    }
    else
    {
      claimIndex++;
      ActivateClaimedButton(
        achievements[claimIndex]
      );
    }
  }

  /// <summary>
  /// Damage rewards go to enemy or mission multipliers depending on the achievement type; any other
  /// type applies nothing, but ClaimReward still marks the stage as claimed.
  /// </summary>
  private void SaveDamageMultiplier(
    AchievementData achievement,
    AchievementsManager achievementsManager
  )
  {
    switch (achievement.type)
    {
      case "Kill":
        achievementsManager.playerData.AddToEnemyDamageMultiplier(
          achievement.target,
          (float)achievement.rewardAmount
        );
        break;
      case "Missions":
        // Missions achievements turn their target into a mission mode, which keys the multiplier.
        MissionsManager.Modes theMode =
          achievement.ConvertTargetToMode();

        achievementsManager.playerData.AddToMissionDamageMultiplier(
          theMode,
          (float)achievement.rewardAmount
        );
        break;
    }
  }

  /// <summary>
  /// Gem rewards show the raw amount, centred with a gem icon; other rewards show a percentage, so
  /// 0.1 becomes "+10%", aligned left with no icon.
  /// </summary>
  private void ActivateClaimedButton(AchievementData achievement)
  {
    rewardButton.gameObject.SetActive(false);
    claimButton.gameObject.SetActive(true);

    if(achievement.rewardType == "Gems")
    {
      claimButton.SetClaimGemText(
        "" + achievement.rewardAmount
      );
      claimButton.AlignLeft(false);
      claimButton.ShowGemIcon(true);
    }
    else
    {
      int rewardPercent = (int)(achievement.rewardAmount * 100);
      claimButton.SetClaimGemText(
        "+" + rewardPercent + "%"
      );
      claimButton.AlignLeft(true);
      claimButton.ShowGemIcon(false);
    }
  }

  private void ActivateRewardButton()
  {
    rewardButton.gameObject.SetActive(true);
    claimButton.gameObject.SetActive(false);
  }

  /// <summary>
  /// Complete stages get the complete colours and a vertex gradient on their text, and incomplete
  /// ones get neither; each marker needs an Image component.
  /// </summary>
  private void SetUpgradeStageStatus(int index, bool isComplete)
  {
    if(isComplete)
    {
      upgradeStages[index].GetComponent<Image>().color =
        completeImageColor;

      TextMeshProUGUI text =
        upgradeStagesText[index].GetComponent<TextMeshProUGUI>();
      if(text != null)
      {
        text.enableVertexGradient = true;
        text.color = completeTextColor;
      }
    }
    else
    {
      upgradeStages[index].GetComponent<Image>().color =
        incompleteImageColor;

      TextMeshProUGUI text =
        upgradeStagesText[index].GetComponent<TextMeshProUGUI>();
      if(text != null)
      {
        text.enableVertexGradient = false;
        text.color = incompleteTextColor;
      }
    }
  }

  private string IconPath(string iconString)
  {
    return "Achievements/" + iconString;
  }

  private Sprite LoadIcon(string iconName)
  {
    Sprite theIcon = null;
    theIcon = AssetsManager.GetSprite(iconName);

    return theIcon;
  }

  /// <summary>
  /// Returns false and leaves the current sprite in place when no sprite is found under that name.
  /// </summary>
  private bool SetIcon(string iconString)
  {
    Sprite theIcon = LoadIcon(iconString);
    if(theIcon == null)
    {
      return false;
    }
    AssetsManager.SetSprite(icon, theIcon);
    return true;
  }

  private void SetProgressBar(
    int currentLevel, int maxLevel, bool showText
  )
  {
    // Float division, so 3 of 4 gives 0.75 rather than integer 0.
    float fillAmount = (float)currentLevel / (float)maxLevel;

    // Fill and text are only set when a bar is assigned; the text object is then assumed to be
    // assigned as well.
    if(progressBar != null)
    {
      progressBar.fillAmount = fillAmount;
      if(showText)
      {
        progressBarText.text = currentLevel + " / " + maxLevel;
      }
      else
      {
        progressBarText.text = string.Empty;
      }
    }
  }
}
