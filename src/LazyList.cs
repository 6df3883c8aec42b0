/*
 * Lays out item panels in a vertically scrolling grid split into ordered sections with optional
 * headings. Callers register items per section and callbacks through Init, then call Populate,
 * which sizes the container, places the headings, builds the first panels at once and schedules
 * the rest with a delay and a stagger. A panel's column comes from a slot transform and its row
 * from the section layout. Scroll events are debounced through Update, and each check then
 * switches panels on or off by visibility. Clearing or repopulating stops pending loads and
 * returns panels to the pool.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class LazyList : MonoBehaviour
{
    // references
    public TutorialManager tutorialManager;

    // controls
    public ScrollRect scroller;
    public RectTransform container;

    /// <summary>
    /// One transform per column. The count is the number of columns, and each panel takes its
    /// horizontal position from the slot for its column.
    /// </summary>
    public List<RectTransform> slots = new List<RectTransform>();

    /// <summary>
    /// Parallel to sectionHeadings: the heading for sectionOrder[i] is sectionHeadings[i]. Sections
    /// are laid out in this order.
    /// </summary>
    public List<string> sectionOrder = new List<string>();
    public List<RectTransform> sectionHeadings = new List<RectTransform>();

    /// <summary>
    /// Row height. Added to rowGap it gives the vertical step between rows, and the visibility test
    /// uses it as the panel height.
    /// </summary>
    public float panelHeight = 125f;

    /// <summary>
    /// Populate subtracts this twice from the container height, so -16 adds 32.
    /// </summary>
    public float prefabRectAnchoredPositionY = -16f;

    public float rowGap;
    public float bottomCushion;
    /// <summary>
    /// Margin above the viewport: a panel counts as visible until its bottom is more than this far
    /// above the scroll top.
    /// </summary>
    public float topBuffer;

    public GameObject itemPanelPrefab;

    // data
    List<GameObject> panels = new List<GameObject>();
    Dictionary<string, List<GameObject>> allItems = new Dictionary<string, List<GameObject>>();
    Dictionary<string, RectTransform> allHeadings = new Dictionary<string, RectTransform>();

    /// <summary>
    /// Set in Populate to panelHeight plus rowGap; 125 plus 10 gives 135.
    /// </summary>
    float panelHeightRowGap;
    float scrollerHeight;
    float containerHeight;

    float checkScrolledTimer;

    /// <summary>
    /// The pending delayed-load coroutine. OnEnable checks it to decide whether to restart loading.
    /// </summary>
    Coroutine loadingItems = null;
    /// <summary>
    /// Number of panels built at once when no initial-count callback is given.
    /// </summary>
    public int loadInitialItems = 2;
    /// <summary>
    /// Number of panels created before delayed loading starts. Delayed loading starts at this index
    /// and staggers relative to it.
    /// </summary>
    int loadedInitialItems = 2;

    List<GameObject> allItemsList = new List<GameObject>();

    List<Coroutine> loading = new List<Coroutine>();
    /// <summary>
    /// GUIDs of pending per-panel loads. A load whose GUID is no longer listed discards its panel.
    /// </summary>
    List<string> loadingGUIDs = new List<string>();

    float checkScrolledDelaySeconds = 0.06f;
    float initialLoadDelaySeconds = 0.5f;

    // callbacks
    Action<List<GameObject>> removeFunc = null;
    /// <summary>
    /// Given a copy of all items, returns how many panels to build at once.
    /// </summary>
    Func<List<GameObject>, int> loadInitialFunc = null;
    /// <summary>
    /// Returns the prefab for an item index; without it itemPanelPrefab is used.
    /// </summary>
    Func<int, GameObject> prefabFunc = null;
    Action<GameObject, GameObject> setupPanelFunc = null;
    Action<GameObject, GameObject> itemClickFunc = null;

    /// <summary>
    /// A check runs only when the timer crosses zero, so a burst of scroll events gives one
    /// visibility pass.
    /// </summary>
    void Update()
    {
        if (checkScrolledTimer > 0)
        {
            checkScrolledTimer -= Time.deltaTime;

            if (checkScrolledTimer <= 0) CheckScrolled();
        }
    }

    // public methods

    public void Clear(bool clearItems)
    {
        // With clearItems false the registered items and sections are kept, so Populate can
        // rebuild the same list.
        RemovePanels();

        if (clearItems)
        {
            RemoveItems();
            allItemsList.Clear();
            foreach (var kv in allItems) kv.Value.Clear();
        }

        StopAllCoroutines();
        loadingItems = null;
    }

    public void Init(Action<List<GameObject>> onRemove, Func<List<GameObject>, int> onLoadInitial, Func<int, GameObject> getPrefab, Action<GameObject, GameObject> onSetupPanel, Action<GameObject, GameObject> addPanelClickEvent)
    {
        // Clear runs before the callbacks are replaced, so the existing panels go to the previous
        // removal callback.
        Clear(false);

        removeFunc = onRemove;
        loadInitialFunc = onLoadInitial;
        prefabFunc = getPrefab;
        setupPanelFunc = onSetupPanel;
        itemClickFunc = addPanelClickEvent;

        SetupSections();
    }

    /// <summary>
    /// sectionHeadings must have at least as many entries as sectionOrder. An empty order gets a
    /// single default section, which matches AddItem without a section. Existing section lists are
    /// emptied here, so items have to be added after this call.
    /// </summary>
    public void SetupSections()
    {
        if (sectionOrder.Count <= 0) sectionOrder.Add("default");

        for (int i = 0; i < sectionOrder.Count; i++)
        {
            string key = sectionOrder[i];

            if (!allItems.ContainsKey(key)) allItems[key] = new List<GameObject>();
            else allItems[key].Clear();

            allHeadings[key] = sectionHeadings[i];
        }
    }

    void RemoveItems()
    {
        foreach (var kv in allItems) kv.Value.Clear();
        allItems.Clear();
    }

    void RemovePanels()
    {
        scroller.onValueChanged.RemoveAllListeners();

        // With the GUIDs cleared, any panel load that still completes discards its panel.
        loadingGUIDs.Clear();

        foreach (Coroutine coroutine in loading) StopCoroutine(coroutine);
        loading.Clear();

        // The removal callback gets a copy, because panels is cleared right after.
        if (removeFunc != null) removeFunc(new List<GameObject>(panels));

        foreach (GameObject panel in panels) Pooler.Destroy(panel);
        panels.Clear();

        if (loadingItems != null)
        {
            StopCoroutine(loadingItems);
            loadingItems = null;
        }
    }

    int NumRows()
    {
        int numRows = 0;

        foreach (string key in sectionOrder)
        {
            if (!allItems.ContainsKey(key)) continue;

            List<GameObject> list = allItems[key];

            numRows += NumRows(list);
        }

        return numRows;
    }

    /// <summary>
    /// Rows for one section, rounded up: 4 items over 3 slots give 2 rows, and 0 items give 0.
    /// </summary>
    int NumRows(List<GameObject> itemsList)
    {        
        float rows = itemsList.Count / (float)slots.Count;
        int numRows = Mathf.CeilToInt(rows);

        return numRows;
    }

    /// <summary>
    /// The index is a position in allItemsList. The rows and item counts of each non-empty section
    /// before list are skipped, then the remaining index is divided by the column count. With 3
    /// slots and a 4-item section before list, index 5 skips 2 rows and leaves 1, which is row 0,
    /// so the result is row 2.
    /// </summary>
    int RowForIndex(int index, List<GameObject> list)
    {
        int numRows = 0;

        foreach (string key in sectionOrder)
        {
            List<GameObject> currentList = new List<GameObject>();

            if (allItems.ContainsKey(key)) currentList = allItems[key];

            if (currentList == list) break;

            if (currentList.Count <= 0) continue;

            numRows += NumRows(currentList);

            index -= currentList.Count;
        }

        int row = Mathf.FloorToInt(index / slots.Count);
        return numRows + row;
    }

    /// <summary>
    /// Walks the sections like RowForIndex, reducing index to a position within list. The remainder
    /// over the column count is the column, so a remaining 1 with 3 slots is column 1.
    /// </summary>
    int ColumnForIndex(int index, List<GameObject> list)
    {
        foreach (string key in sectionOrder)
        {
            List<GameObject> currentList = new List<GameObject>();
            if (allItems.ContainsKey(key)) currentList = allItems[key];

            if (currentList == list) break;

            index -= currentList.Count;
        }

        int col = Mathf.FloorToInt(index % (float)slots.Count);
        return col;
    }

    public void AddItem(GameObject item)
    {
        AddItem(item, "default");
    }

    public void AddItem(GameObject item, string section)
    {
        if (!allItems.ContainsKey(section)) allItems[section] = new List<GameObject>();
        allItems[section].Add(item);
    }

    public int SectionCount(string key)
    {
        // Returns -1 for an unknown section, which keeps it apart from an empty section's 0.
        if (!allItems.ContainsKey(key)) return -1;

        return allItems[key].Count;
    }

    public void HideHeadings()
    {
        foreach (var kv in allHeadings)
        {
            if (kv.Value != null) kv.Value.gameObject.SetActive(false);
        }
    }

    public void RemoveHeading(string section)
    {
        // A null heading takes no space in Populate or LoadPanel. ShowHeading restores the one
        // from sectionHeadings.
        allHeadings[section] = null;
    }

    public void ShowHeading(string section)
    {
        for (int i = 0; i < sectionOrder.Count; i++)
        {
            string key = sectionOrder[i];

            if (key != section) continue;

            RectTransform heading = sectionHeadings[i];

            allHeadings[key] = heading;
            break;
        }
    }

    public void Populate()
    {
        // Flattens the sections in display order; positions in this list drive row, column and
        // load order.
        allItemsList.Clear();
        foreach (string key in sectionOrder)
        {
            if (allItems.ContainsKey(key)) allItemsList.AddRange(allItems[key]);
        }

        panelHeightRowGap = panelHeight + rowGap;
        // With rowGap 10 and 3 rows, 135 times 3 gives 405. Subtracting -16 twice gives 437, and
        // subtracting the trailing gap gives 427, before heading heights and bottomCushion are
        // added.
        float containerHeightNew = panelHeightRowGap * NumRows();
        containerHeightNew -= prefabRectAnchoredPositionY * 2f;
        containerHeightNew -= rowGap;

        int numRows = 0;
        float headingsHeight = 0f;

        for (int i = 0; i < sectionOrder.Count; i++)
        {
            string key = sectionOrder[i];

            List<GameObject> list = new List<GameObject>();
            RectTransform headingForKey = null;

            if (allItems.ContainsKey(key)) list = allItems[key];
            if (allHeadings.ContainsKey(key)) headingForKey = allHeadings[key];

            // Empty sections hide their heading and take no space.
            if (list.Count <= 0)
            {
                if (headingForKey != null) headingForKey.gameObject.SetActive(false);
                continue;
            }

            int rowForSection = NumRows(list);

            if (headingForKey != null)
            {
                Vector3 newHeadingPosition = headingForKey.anchoredPosition3D;
                // A heading sits below the rows and headings of all earlier non-empty sections.
                newHeadingPosition.y = (-numRows * panelHeightRowGap) - headingsHeight;
                headingForKey.anchoredPosition3D = newHeadingPosition;
                headingForKey.gameObject.SetActive(true);

                float sectionHeadingHeight = headingForKey.rect.height;
                headingsHeight += sectionHeadingHeight;
            }

            numRows += rowForSection;
        }
        containerHeightNew += headingsHeight;

        containerHeightNew += bottomCushion;
        containerHeight = containerHeightNew;

        Vector2 rectSizeDelta = container.sizeDelta;
        rectSizeDelta.y = containerHeight;
        container.sizeDelta = rectSizeDelta;

        RectTransform rect = scroller.GetComponent<RectTransform>();
        scrollerHeight = rect.rect.height;

        // Scrolls to the top before the first panels test their visibility.
        scroller.verticalNormalizedPosition = 1f;

        // RemovePanels removes this listener again.
        scroller.onValueChanged.AddListener(delegate { Scrolled(); });
        LoadFirstItems();
        LoadDelayedItems();        
    }

    void LoadDelayedItems()
    {
        loadingItems = StartCoroutine(LoadItems());
    }

    public int TotalItems()
    {
        int total = 0;
        foreach (var kv in allItems)
        {
            total += kv.Value.Count;
        }
        return total;
    }

    /// <summary>
    /// Unity stops coroutines on disable. A delayed load still pending (loadingItems set) is
    /// restarted here, and it clears loadingItems only after it has run. Per-panel loads that had
    /// not finished are restarted from the first item without a panel.
    /// </summary>
    void OnEnable()
    {
        if (loadingItems == null)
        {
            if (loading.Count > 0 && panels.Count < allItemsList.Count)
            {
                loading.Clear();
                loadingGUIDs.Clear();
                loadedInitialItems = panels.Count;
                DoLoadItems();
            }
            return;
        }

        LoadDelayedItems();
    }

    // IEnumerators ----------------------------------------------

    IEnumerator LoadItems()
    {
        yield return new WaitForSeconds(initialLoadDelaySeconds);

        DoLoadItems();

        loadingItems = null;
    }

    /// <summary>
    /// The callback's count is capped at the item count. These panels use an empty GUID, which
    /// skips the pending-load check, and they always receive the click callback.
    /// </summary>
    void LoadFirstItems()
    {
        int maxLoaded = loadInitialItems;
        if (loadInitialFunc != null) maxLoaded = loadInitialFunc(new List<GameObject>(allItemsList));

        if (maxLoaded > allItemsList.Count) maxLoaded = allItemsList.Count;

        loadedInitialItems = maxLoaded;

        for (int i = 0; i < maxLoaded; i++)
        {
            GameObject item = allItemsList[i];
            GameObject prefabTemp = itemPanelPrefab;
            if (prefabFunc != null) prefabTemp = prefabFunc(i);

            GameObject panel = LoadPanel(i, prefabTemp, item);

            LoadedPanel(string.Empty, panel, item, true);
        }
    }

    /// <summary>
    /// Starts one coroutine per remaining item, and each one registers a fresh GUID that is not
    /// already pending.
    /// </summary>
    void DoLoadItems()
    {
        for (int i = loadedInitialItems; i < allItemsList.Count; i++)
        {
            GameObject item = allItemsList[i];

            GameObject prefabTemp = itemPanelPrefab;
            if (prefabFunc != null) prefabTemp = prefabFunc(i);

            string guid = Guid.NewGuid().ToString();
            while (loadingGUIDs.Contains(guid))
            {
                guid = Guid.NewGuid().ToString();
            }
            loadingGUIDs.Add(guid);

            Coroutine newCoroutine = StartCoroutine(LoadPanel(i, guid, prefabTemp, item, LoadedPanel));
            loading.Add(newCoroutine);
        }
    }

    /// <summary>
    /// Builds the panel inactive so it stays hidden until a visibility check. It is first parented
    /// to its column slot with local values so that y is set in slot space. Then it moves under the
    /// scroll content keeping its world position, which carries over the column's horizontal
    /// position.
    /// </summary>
    GameObject LoadPanel(int index, GameObject panelPrefab, GameObject item)
    {
        GameObject panel = Pooler.Instantiate(panelPrefab, Vector3.zero, Quaternion.identity);
        panel.SetActive(false);

        if (setupPanelFunc != null) setupPanelFunc(panel, item);

        panel.transform.SetParent(container.transform);
        RectTransform panelRect = panel.GetComponent<RectTransform>();
        panelRect.localScale = Vector3.one;

        List<GameObject> list = new List<GameObject>();
        foreach (string key in sectionOrder)
        {
            if (allItems.ContainsKey(key) && allItems[key].Contains(item)) list = allItems[key];
        }

        int itemRow = RowForIndex(index, list);
        int itemCol = ColumnForIndex(index, list);
        
        // A column outside the slot range is logged and clamped into it.
        if (itemCol < 0)
        {
            itemCol = 0;
            OurLog.LogError("Miscalculated item panel column! Apparently it's " + itemCol + " for index " + index);
        }
        else if (itemCol >= slots.Count)
        {
            OurLog.LogError("Miscalculated item panel column! Apparently it's " + itemCol + " for index " + index);
            itemCol = slots.Count - 1;
        }

        RectTransform panelSlot = slots[itemCol];

        panelRect.SetParent(panelSlot, false);

        RectTransform prefabRect = panelPrefab.GetComponent<RectTransform>();

        Vector2 anchorPos = panelRect.anchoredPosition3D;
        Vector2 prefabAnchorPos = prefabRect.anchoredPosition3D;

        // A prefab y of -16, row 2 and a step of 135 give -286, before heading heights are
        // subtracted.
        anchorPos.y = prefabAnchorPos.y - (itemRow * panelHeightRowGap);

        // Subtracts the height of each shown heading of a non-empty section, up to and including
        // the item's own section.
        foreach (string key in sectionOrder)
        {
            List<GameObject> listForKey = new List<GameObject>();
            if (allItems.ContainsKey(key)) listForKey = allItems[key];

            if (listForKey.Count <= 0) continue;

            RectTransform heading = null;
            if (allHeadings.ContainsKey(key)) heading = allHeadings[key];

            if (heading != null)
            {
                anchorPos.y -= heading.rect.height;
            }

            if (list == listForKey) break;
        }

        anchorPos.x = 0;

        panelRect.anchoredPosition3D = anchorPos;
        panelRect.SetParent(scroller.content, true);
        return panel;
    }

    IEnumerator LoadPanel(int index, string guid, GameObject panelPrefab, GameObject item, Func<string, GameObject, GameObject, bool> onLoaded)
    {
        // Stagger after the initial delay: the first delayed panel waits 0 seconds, the next 0.1
        // seconds, and so on.
        yield return new WaitForSeconds((index-loadedInitialItems) * 0.1f);

        var panel = LoadPanel(index, panelPrefab, item);
        onLoaded(guid, panel, item);
        yield return null;
    }

    bool LoadedPanel(string guid, GameObject panel, GameObject item)
    {
        return LoadedPanel(guid, panel, item, false);
    }

    /// <summary>
    /// Returns false and pools the panel when its GUID is no longer pending. The click callback
    /// runs when a tutorial manager exists and is not showing, or when forceClick is set. With no
    /// tutorial manager and no forceClick it does not run.
    /// </summary>
    bool LoadedPanel(string guid, GameObject panel, GameObject item, bool forceClick)
    {
        if (guid != string.Empty && !loadingGUIDs.Contains(guid))
        {
            if (panel != null)
            {
                Pooler.Destroy(panel.gameObject);
                panel = null;
            }
            return false;
        }

        if (panel == null)
        {            
            return false;
        }

        if ((tutorialManager != null && !tutorialManager.Showing()) || forceClick) if (itemClickFunc != null) itemClickFunc(panel, item);

        panels.Add(panel);

        // Only panels in view are activated now; the rest wait for a scroll check.
        if (PanelIsVisible(panel)) panel.gameObject.SetActive(true);

        UIFader panelFader = panel.GetComponent<UIFader>();
        if (panelFader != null)
        {
            panelFader.Off();
            panelFader.FadeIn();
        }

        return true;
    }

    float ScrollTop()
    {
        // Distance from the content top to the viewport top. It is 0 at a normalized position of
        // 1, and 300 at 0.5 with a 1000 container and a 400 viewport.
        float scroll = ((1f - scroller.verticalNormalizedPosition) * (containerHeight - scrollerHeight));
        return scroll;        
    }

    void Scrolled()
    {
        // The timer starts only when idle, so scroll events during the wait do not push the check
        // back.
        if (checkScrolledTimer <= 0f) checkScrolledTimer = checkScrolledDelaySeconds;        
    }

    void CheckScrolled()
    {
        float scrollTop = ScrollTop();
        float scrollBottom = scrollTop + scrollerHeight;

        foreach (GameObject panel in panels)
        {
            UIFader panelFader = panel.GetComponent<UIFader>();

            if (PanelIsVisible(panel, scrollTop, scrollBottom))
            {
                panel.gameObject.SetActive(true);
                if (panelFader != null) panelFader.On();
            }
            else
            {
                if (panelFader != null) panelFader.Off();
                panel.gameObject.SetActive(false);
            }
        }
    }

    bool PanelIsVisible(GameObject panel)
    {
        RectTransform rect = scroller.GetComponent<RectTransform>();
        // Reads the viewport height again, since it may differ from the value stored in Populate.
        scrollerHeight = rect.rect.height;

        float scrollTop = ScrollTop();
        float scrollBottom = scrollTop + scrollerHeight;        

        return PanelIsVisible(panel, scrollTop, scrollBottom);
    }

    bool PanelIsVisible(GameObject panel, float scrollTop, float scrollBottom)
    {
        RectTransform panelRect = panel.GetComponent<RectTransform>();

        // Panels sit at negative y, so negating gives the distance down from the content top.
        float top = -panelRect.anchoredPosition3D.y;

        if (top + panelHeight + topBuffer < scrollTop) return false;
        if (top > scrollBottom) return false;

        return true;
    }

    /// <summary>
    /// Removes the item from every section but leaves any panel built for it; Repopulate rebuilds
    /// the panels.
    /// </summary>
    public void RemoveItem(GameObject item)
    {
        foreach (var kv in allItems)
        {

            if (kv.Value.Contains(item))
            {
                kv.Value.Remove(item);
            }
        }
    }

    public void Repopulate()
    {
        RemovePanels();
        Populate();
    }

    public void RecentreItems()
    {
        // Starts only when active, because Unity cannot run a coroutine on an inactive object.
        if (gameObject.activeInHierarchy) StartCoroutine(RecentreItemsEOF());
    }

    /// <summary>
    /// Runs after the frame ends. Each panel is briefly parented to its column slot keeping its
    /// world position, its x is set to the slot's, and it goes back to its previous parent with y
    /// unchanged.
    /// </summary>
    public IEnumerator RecentreItemsEOF()
    {
        yield return new WaitForEndOfFrame();

        for (int i = 0; i < panels.Count; i++)
        {
            GameObject panel = panels[i];
            GameObject item = allItemsList[i];

            List<GameObject> panelList = new List<GameObject>();
            foreach (string key in sectionOrder)
            {
                if (allItems.ContainsKey(key) && allItems[key].Contains(item)) panelList = allItems[key];
            }

            int column = ColumnForIndex(i, panelList);

            if (column < 0)
            {
                column = 0;
                OurLog.LogError("Miscalculated item panel column! Apparently it's " + column + " for index " + i);
            }
            else if (column >= slots.Count)
            {
                OurLog.LogError("Miscalculated item panel column! Apparently it's " + column + " for index " + i);
                column = slots.Count - 1;
            }

            RectTransform slot = slots[column];

            Transform parent = panel.transform.parent;
            panel.transform.SetParent(slot, true);

            RectTransform panelRect = panel.GetComponent<RectTransform>();
            panelRect.anchoredPosition = new Vector2(0f, panelRect.anchoredPosition.y);

            panel.transform.SetParent(parent, true);            
        }
    }
}
