/*
 * Builds the achievements screen each time it is shown: it refreshes completion, groups
 * achievements by groupName and puts groups with something to claim first. It then sizes the
 * scroll container and, after one second, spawns one pooled AchievementPanel per group, with each
 * spawn delayed 0.1 seconds more than the last. Each spawn coroutine carries a GUID, and hiding
 * clears the GUID list and stops the coroutines, so a panel that finishes after a hide is
 * destroyed by LoadedPanel instead of being shown. The showing flag keeps repeated show or hide
 * calls from running twice.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;

public class Achievements : MonoBehaviour
{
  public AchievementsManager achievementsManager;
  public BottomButtons bottomButtons;
  public AudioSource claimSound;

  public ScrollingList scrollingList;
  public RectTransform container;
  public GameObject panelPrefab;

  public int rowGap = 25;
  public float panelHeight = 125f;
  public float prefabRectAnchoredPositionY = -16f;
  public AchievementsOverlay rewardsOverlay;

  /// <summary>
  /// Order here sets each panel's index, and so its vertical position.
  /// </summary>
  private List<List<AchievementData>> groupedAchievements =
    new List<List<AchievementData>>();
  private List<AchievementPanel> panels = new List<AchievementPanel>();

  /// <summary>
  /// Running spawn coroutines and their GUIDs; a GUID missing from loadingGUIDs marks a spawn that
  /// should be discarded.
  /// </summary>
  private List<Coroutine> loading = new List<Coroutine>();
  private List<string> loadingGUIDs = new List<string>();
  private bool showing = false;

  private float panelHeightRowGap;
  private float containerHeight;

  private Coroutine loadingPanels = null;

  private void Awake()
  {
    AddShowingCallback();
  }
  private void AddShowingCallback()
  {
    FrontendScreen frontendScreen = GetComponent<FrontendScreen>();

    if(frontendScreen != null)
    {
      // Init runs when the screen shows and Clear when it hides; without a FrontendScreen on this
      // object neither is ever called.
      frontendScreen.AddShowingCallback(Init, true);
      frontendScreen.AddHidingCallback(Clear);
    }
  }

  private void Clear()
  {
    if(!showing)
    {
      return;
    }

    showing = false;

    RemovePanels();
    rewardsOverlay.gameObject.SetActive(false);
    bottomButtons.DisplayNoneSelected();
  }

  private void Init()
  {
    // If already showing do nothing
    if(showing)
    {
      return;
    }
    showing = true;

    // Resets the container's top offset to 0.
    container.offsetMax = new Vector2(
      container.offsetMax.x, 0
    );

    achievementsManager.SetCompletionForAll();
    PopulatePanels();

    rewardsOverlay.gameObject.SetActive(false);
    bottomButtons.DisplaySelectedBackground("achievements");
  }

  private List<List<AchievementData>> GroupAchievements()
  {
    List<List<AchievementData>> achievementFiltered =
      achievementsManager.achievements.GroupBy(x => x.groupName)
      .Select(group => group.ToList())
      .ToList();

    return achievementFiltered;
  }

  private void RemovePanels()
  {
    // GUIDs are cleared first, so any spawn already past its stop point is rejected in
    // LoadedPanel.
    loadingGUIDs.Clear();
    foreach(Coroutine coroutine in loading)
    {
      StopCoroutine(coroutine);
    }
    loading.Clear();
    foreach(AchievementPanel panel in panels)
    {
      // Listeners are removed before pooling, so a recycled panel does not keep closures over old
      // data next to the new ones Init adds.
      ButtonEvents.RemoveClickEvent(panel.buttonRewards);
      ButtonEvents.RemoveClickEvent(panel.buttonClaims);
      ButtonEvents.RemoveClickEvent(panel.buttonUpgrades);
      Pooler.Destroy(panel.gameObject);
    }
    panels.Clear();
    groupedAchievements.Clear();

    if(loadingPanels != null)
    {
      StopCoroutine(loadingPanels);
      loadingPanels = null;
    }
  }

  private void PopulatePanels()
  {
    RemovePanels();
    achievementsManager.SetCompletionForAll();

    // This is so that, when we destroy panels upon a new achievement completion,
    //  we don't have panels that don't currently exist
    groupedAchievements = GroupAchievements();

    List<List<AchievementData>> achievementsToBeClaimed =
      new List<List<AchievementData>>();
    List<List<AchievementData>> remainingAchievements =
      new List<List<AchievementData>>();

    // A group is ready if any stage is complete but unclaimed; the split keeps each part in
    // grouping order.
    foreach(List<AchievementData> group in groupedAchievements)
    {
      bool ready = false;
      foreach(AchievementData achievement in group)
      {
        if(
          achievement.isClaimed == false &&
          achievement.isComplete == true
        )
        {
          ready = true;
          break;
        }
      }

      if(ready)
      {
        achievementsToBeClaimed.Add(group);
      }
      else
      {
        remainingAchievements.Add(group);
      }
    }

    groupedAchievements.Clear();
    groupedAchievements.AddRange(achievementsToBeClaimed);
    groupedAchievements.AddRange(remainingAchievements);

    // With panelHeight 125, scrollingList.rowGap 25, 4 groups and an anchored y of -16, height is
    // 600 + 32 - 25 = 607 plus bottomCushion; the rowGap field on this class is not used.
    panelHeightRowGap = panelHeight + scrollingList.rowGap;
    float height = panelHeightRowGap * groupedAchievements.Count;
    height -= prefabRectAnchoredPositionY * 2f;
    height -= scrollingList.rowGap;
    height += scrollingList.bottomCushion;

    containerHeight = height;

    Vector2 containerSize = container.sizeDelta;
    containerSize.y = containerHeight;
    container.sizeDelta = containerSize;

    loadingPanels = StartCoroutine(LoadPanels());
  }

  private IEnumerator LoadPanels()
  {
    // Just giving a very slight delay before we load ANY of the panels
    yield return new WaitForSeconds(1.0f);

    DoLoadPanels();
    loadingPanels = null;
  }

  private void DoLoadPanels()
  {
    if(!showing)
    {
      return;
    }

    for(int i = 0; i < groupedAchievements.Count; i++)
    {
      List<AchievementData> achievementData = groupedAchievements[i];

      // A fresh GUID is drawn again while it collides with one still in use.
      string guid = System.Guid.NewGuid().ToString();
      while(loadingGUIDs.Contains(guid))
      {
        guid = System.Guid.NewGuid().ToString();
      }
      loadingGUIDs.Add(guid);

      Coroutine loadPanel = StartCoroutine(
        LoadPanel(i, guid, achievementData, LoadedPanel)
      );
      loading.Add(loadPanel);
    }
  }

  /// <summary>
  /// Creates the panel inactive so nothing appears until LoadedPanel accepts it, and returns null
  /// once the screen is hidden.
  /// </summary>
  private AchievementPanel LoadPanel(
    int index,
    List<AchievementData> achievementData
  )
  {
    if(!showing)
    {
      return null;
    }

    GameObject newPanelObj = Pooler.Instantiate(
      panelPrefab, Vector3.zero, Quaternion.identity
    );
    newPanelObj.SetActive(false);

    AchievementPanel newPanel =
      newPanelObj.GetComponent<AchievementPanel>();
    // Groups come from GroupBy, so each has at least one entry.
    newPanel.name = achievementData[0].groupName;

    newPanel.Init(
      achievementsManager, achievementData,
      claimSound, achievementsManager, rewardsOverlay
    );

    RectTransform newPanelRect = newPanel.GetComponent<RectTransform>();

    newPanel.transform.SetParent(container.transform);
    newPanelRect.localScale = Vector3.one;

    RectTransform prefabRect = panelPrefab.GetComponent<RectTransform>();
    Vector2 prefabPosition = prefabRect.anchoredPosition3D;
    // Each panel sits one row lower than the last, so index 2 with a row of 150 lands 300 below
    // the prefab's anchored position.
    prefabPosition.y += -(index * panelHeightRowGap);

    newPanelRect.anchoredPosition3D = prefabPosition;

    return newPanel;
  }

  private IEnumerator LoadPanel(
    int index, string guid,
    List<AchievementData> achievementData,
    System.Func<string, AchievementPanel, bool> onLoaded
  )
  {
    // Staggers the spawns: index 3 waits 0.3 seconds after the one-second delay.
    yield return new WaitForSeconds(index * 0.1f);

    AchievementPanel panel = LoadPanel(index, achievementData);
    onLoaded(guid, panel);

    yield return null;
  }

  private bool LoadedPanel(string guid, AchievementPanel panel)
  {
    // A hidden screen or an unknown GUID discards the panel; an empty GUID skips the membership
    // test.
    if(
      !showing ||
      (guid != string.Empty && !loadingGUIDs.Contains(guid))
    )
    {
      if(panel != null)
      {
        Pooler.Destroy(panel.gameObject);
        panel = null;
      }
      return false;
    }

    if(panel == null)
    {
      return false;
    }

    panel.gameObject.SetActive(true);
    panels.Add(panel);

    UIFader panelFader = panel.GetComponent<UIFader>();
    // Off before FadeIn makes each accepted panel start invisible and fade in.
    panelFader.Off();
    panelFader.FadeIn();

    return true;
  }
}
