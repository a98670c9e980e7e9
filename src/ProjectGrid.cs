/*
 * Builds a vertically scrolling list of project cards in code inside a ScrollRect. The cards are
 * split into two category sections, each a fixed-column grid whose cell size follows the viewport
 * width. A rebuild runs as a coroutine when the project list reports a reload or the object is
 * re-enabled, and it does nothing until the web socket client says the list is fully loaded; then
 * it destroys and recreates every card. Each card takes its thumbnail from an in-memory cache, a
 * local image file or the server. Clicking a card toggles an overlay whose play/download and
 * delete buttons hand off to ProjectManager after a confirmation dialog. While the user is not
 * dragging, Update eases the scroll position toward the nearest row boundary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using TMPro;
using System.IO;
using System.Linq;
using UnityEngine.Localization.Settings;
using UnityEngine.EventSystems;

/// <summary>
/// The drag interfaces are implemented only to track whether the user is holding the list, so snap
/// scrolling can stand aside during a drag.
/// </summary>
public class ProjectGrid : MonoBehaviour, IBeginDragHandler, IEndDragHandler
{
    /// <summary>
    /// These three are looked up in Start, not Awake. A null _projectManager is what OnEnable uses
    /// to tell that Start has not run yet.
    /// </summary>
    private ProjectManager _projectManager;
    private UIController _uiController;
    private Network.NetworkController _networkController;
    
    /// <summary>
    /// UpdateGridLayout treats a column count below 1 as 1.
    /// </summary>
    [Header("Grid Settings")]
    [SerializeField] private int columns = 3;
    /// <summary>
    /// Serves both as the gap between cells and as every grid's padding (x left and right, y top
    /// and bottom); the padding is truncated to int.
    /// </summary>
    [SerializeField] private Vector2 spacing = new Vector2(15, 15);
    /// <summary>
    /// Inset applied on every side of the viewport, relative to this object's rect.
    /// </summary>
    [SerializeField] private float margin = 20f;

    /// <summary>
    /// When false, HandleSnapScrolling returns at once and the list scrolls freely.
    /// </summary>
    [SerializeField] private bool snapScrolling = true;
    /// <summary>
    /// snapLerpSpeed is multiplied by Time.deltaTime to form the Lerp factor; at 10 and 60 fps each
    /// frame covers about 16% of the remaining distance.
    /// </summary>
    [Header("Behavior Settings")]
    [SerializeField] private float snapLerpSpeed = 10f;
    
    [Header("UI References")]
    public Sprite defaultThumbnail;
    public Sprite defaultLoadedThumbnail;
    public Sprite projectSlot;
    public GameObject LoadingPanel;
    public Sprite PlayIcon;
    public Sprite DeleteIcon;
    public Sprite DownloadIcon;

    /// <summary>
    /// Alpha for the CanvasGroup on a card's content root. The overlay and hover frame sit outside
    /// that root, so they are never dimmed.
    /// </summary>
    [SerializeField] private float downloadedOpacity = 1.0f;
    [SerializeField] private float notDownloadedOpacity = 0.6f;
    
    /// <summary>
    /// Parent of the category sections; destroying its children is how a rebuild clears the grid.
    /// </summary>
    private GameObject _content;
    /// <summary>
    /// The one card overlay currently open, or null. It is reset on rebuild because its card is
    /// destroyed.
    /// </summary>
    private GameObject _activeControls;
    private ScrollRect _scrollRect;
    private RectTransform _viewportRT;
    
    /// <summary>
    /// Cell height is cell width divided by this value.
    /// </summary>
    public float aspectRatio = 1.333f; // Wider cards
    /// <summary>
    /// Inset of the title text on each side of a card.
    /// </summary>
    public float projectEntryPadding = 20f;
    
    /// <summary>
    /// Keyed by thumbnail source, not by project, and kept across rebuilds, so recreated cards
    /// reuse sprites without file or network access.
    /// </summary>
    private Dictionary<string, Sprite> _thumbnailCache = new Dictionary<string, Sprite>();
    private RectTransform _rectTransform;
    private bool _isDragging = false;
    /// <summary>
    /// Handle to the running rebuild so a new request can stop it; the coroutine sets it back to
    /// null when it finishes.
    /// </summary>
    private Coroutine _refreshCoroutine;

    /// <summary>
    /// When set, after the grid refreshes the project with this source will be scrolled into view.
    /// </summary>
    internal string ScrollToProjectSrc;

    /// <summary>Raised after the grid has finished rebuilding.</summary>
    public static event Action OnProjectGridRefreshed;

    private void Awake()
    {
        // Cached because UpdateGridLayout falls back to this object's width when the viewport has
        // none yet.
        _rectTransform = GetComponent<RectTransform>();
    }

    private void Start()
    {
        _projectManager = FindAnyObjectByType<ProjectManager>();
        _uiController = FindAnyObjectByType<UIController>();
        _networkController = FindAnyObjectByType<Network.NetworkController>();
        
        // Subscribed before the first refresh, because RefreshGrid quits early while the list is
        // not loaded; this event is what later fills the grid.
        ProjectList.OnProjectsReloaded += RefreshGrid;
        
        SetupUI();
        RefreshGrid();
    }
    
    private void OnDestroy() 
    {
        // The event is static, so without this a destroyed grid would stay subscribed and keep
        // receiving reloads.
        ProjectList.OnProjectsReloaded -= RefreshGrid;
    }
    
    void Update()
    {
        // Runs every frame; it does nothing while dragging or while the list moves fast.
        HandleSnapScrolling();
    }

    private void OnEnable()
    {
        // On first activation OnEnable runs before Start, while _projectManager is still null.
        // This guard leaves the first build to Start and refreshes only on later re-enables.
        if (_projectManager != null) 
        {
            RefreshGrid();
        }
    }
    
    private void OnDisable()
    {
        // Cancel any in-flight refresh coroutine when deactivated
        if (_refreshCoroutine != null)
        {
            // Clearing the handle keeps a later RefreshGrid from trying to stop a coroutine that
            // is already gone.
            StopCoroutine(_refreshCoroutine);
            _refreshCoroutine = null;
        }
    }

    /// <summary>
    /// Builds the ScrollRect → masked Viewport → Content chain in code. The null checks let it run
    /// again without creating duplicate children.
    /// </summary>
    private void SetupUI()
    {
        _scrollRect = GetComponent<ScrollRect>();
        if (_scrollRect == null)
        {
             _scrollRect = gameObject.AddComponent<ScrollRect>();
        }

        // Setup Viewport/Mask
        if (_viewportRT == null)
        {
            // The Image is required because Mask clips to its graphic. Its alpha is near zero and
            // showMaskGraphic is off, so it stays invisible.
            GameObject viewport = new GameObject("Viewport", typeof(RectTransform), typeof(Image), typeof(Mask));
            viewport.transform.SetParent(transform, false);
            _viewportRT = viewport.GetComponent<RectTransform>();
            _viewportRT.anchorMin = Vector2.zero;
            _viewportRT.anchorMax = Vector2.one;
            viewport.GetComponent<Image>().color = new Color(1,1,1,0.01f); // Transparent-ish
            viewport.GetComponent<Mask>().showMaskGraphic = false;
        }

        // Setup Content
        if (_content == null)
        {
            _content = new GameObject("Content", typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            _content.transform.SetParent(_viewportRT.transform, false);
            RectTransform contentRT = _content.GetComponent<RectTransform>();
            // Content is stretched across the top edge with its pivot at the top, so it grows
            // downward. anchoredPosition.y of 0 shows the top and larger values scroll down; the
            // snapping and ScrollToProject math rely on this.
            contentRT.anchorMin = new Vector2(0, 1);
            contentRT.anchorMax = new Vector2(1, 1);
            contentRT.pivot = new Vector2(0.5f, 1);
            contentRT.sizeDelta = new Vector2(0, 0);

            // Vertical Layout for categories (not grid)
            VerticalLayoutGroup vlg = _content.GetComponent<VerticalLayoutGroup>();
            vlg.childControlHeight = true;
            vlg.childControlWidth = true;
            vlg.childForceExpandHeight = false;
            vlg.childForceExpandWidth = true;
            vlg.spacing = 10;
            vlg.padding = new RectOffset(0,0,10,10);

            // Content Size Fitter for dynamic height
            ContentSizeFitter csf = _content.GetComponent<ContentSizeFitter>();
            // Height follows the sections' preferred heights, which gives the ScrollRect its
            // scrollable range.
            csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
        }

        // On the first call no grids exist yet, so this only applies the viewport margins and then
        // returns.
        UpdateGridLayout();

        _scrollRect.content = _content.GetComponent<RectTransform>();
        _scrollRect.viewport = _viewportRT;
        _scrollRect.horizontal = false;
        _scrollRect.vertical = true;
        _scrollRect.scrollSensitivity = 20f;
    }

    private void UpdateGridLayout()
    {
        // Computes one cell size from the viewport width and applies it, with spacing and column
        // count, to every GridLayoutGroup under content.
        if (_content == null || _viewportRT == null) return;

        // Apply margins
        _viewportRT.offsetMin = new Vector2(margin, margin);
        // Negative offsetMax insets the top-right corner by the same margin that offsetMin applies
        // at the bottom-left.
        _viewportRT.offsetMax = new Vector2(-margin, -margin);

        // Configure all GridLayoutGroups
        var groups = _content.GetComponentsInChildren<GridLayoutGroup>(true);
        // Returning here skips the canvas update while there are no grids to configure.
        if (groups.Length == 0) return;

        int currentColumns = Mathf.Max(1, columns);

        // Force layout update to ensure viewport width is accurate
        Canvas.ForceUpdateCanvases();
        float width = _viewportRT.rect.width;
        if (width <= 0)
        {
            // Fallback for when the viewport has not been laid out yet and reports zero width.
            width = _rectTransform.rect.width;
        }
        
        if (width <= 0) return;

        // Subtract the grid padding applied below
        float horizontalPadding = (spacing.x * 2);
        
        float totalSpacing = (currentColumns - 1) * spacing.x;
        // Example: width 1000, spacing.x 15 and 3 columns give padding 30 and gaps 30, so cell
        // width is (1000−30−30)/3 ≈ 313.3 and cell height ≈ 313.3/1.333 ≈ 235.1.
        float cellWidth = (width - horizontalPadding - totalSpacing) / currentColumns;
        
        // Ensure minimal width
        cellWidth = Mathf.Max(cellWidth, 10f);

        float cellHeight = cellWidth / aspectRatio;

        foreach (var g in groups)
        {
            g.cellSize = new Vector2(cellWidth, cellHeight);
            g.spacing = spacing;
            // The padding is applied per grid, which is why horizontalPadding was subtracted
            // above.
            g.padding = new RectOffset((int)spacing.x, (int)spacing.x, (int)spacing.y, (int)spacing.y);
            g.constraint = GridLayoutGroup.Constraint.FixedColumnCount;
            g.constraintCount = currentColumns;
        }
    }

    private void OnRectTransformDimensionsChange()
    {
        // Unity calls this when the rect resizes, so the column count stays fixed and the cards
        // scale with the new width.
        UpdateGridLayout();
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        _isDragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        _isDragging = false;
    }

    private void HandleSnapScrolling()
    {
        // Snaps to the nearest row by easing toward it, but only while not dragging and only once
        // the scroll velocity has dropped below 200.
        if (!snapScrolling) return;
        if (_isDragging) return;
        if (_scrollRect == null || _content == null) return;

        // Only snap if velocity is low
        if (Mathf.Abs(_scrollRect.velocity.y) < 200f)
        {
             // The row pitch is taken from the first grid found; UpdateGridLayout gives all grids
             // the same cell size and spacing.
             GridLayoutGroup firstGroup = _content.GetComponentInChildren<GridLayoutGroup>();
             if (firstGroup == null) return;

             float rowHeight = firstGroup.cellSize.y + firstGroup.spacing.y;
             if (rowHeight <= 0) return;

             RectTransform contentRT = _content.GetComponent<RectTransform>();
             float currentY = contentRT.anchoredPosition.y;

             // Snap to nearest row
             float rowIndex = Mathf.Round(currentY / rowHeight);
             // Example: cell height 235 plus spacing 15 gives a pitch of 250. A position of 620 is
             // 2.48 rows, which rounds to 2, so the target is 500.
             float targetY = rowIndex * rowHeight;
             
             // Clamp
             float maxScroll = Mathf.Max(0, contentRT.rect.height - _viewportRT.rect.height);
             // maxScroll is how far content can move before its bottom meets the viewport bottom;
             // it is 0 when the content is shorter than the viewport.
             targetY = Mathf.Clamp(targetY, 0, maxScroll);
             
             // While easing, velocity is damped by the same factor so the ScrollRect's inertia
             // does not fight the lerp.
             if (Mathf.Abs(currentY - targetY) > 0.5f) 
             {
                 Vector2 pos = contentRT.anchoredPosition;
                 pos.y = Mathf.Lerp(pos.y, targetY, Time.deltaTime * snapLerpSpeed);
                 contentRT.anchoredPosition = pos;
                 _scrollRect.velocity = Vector2.Lerp(_scrollRect.velocity, Vector2.zero, Time.deltaTime * snapLerpSpeed);
             }
             else if (Mathf.Abs(_scrollRect.velocity.y) > 0.1f)
             {
                 // Within half a unit, a list that is still moving is placed exactly on the row
                 // and stopped. A list already at rest gets no writes, so it stays still.
                 Vector2 pos = contentRT.anchoredPosition;
                 pos.y = targetY;
                 contentRT.anchoredPosition = pos;
                 _scrollRect.velocity = Vector2.zero;
             }
        }
    }

    private void RefreshGrid()
    {
        // A rebuild in progress is stopped so two rebuilds never interleave their destroy and
        // create steps.
        if (_refreshCoroutine != null)
        {
            StopCoroutine(_refreshCoroutine);
        }
        // A coroutine cannot start on an inactive object; OnEnable starts the rebuild when the
        // object is activated again.
        if (gameObject.activeInHierarchy)
        {
            _refreshCoroutine = StartCoroutine(RefreshGridCoroutine());
        }
    }

    private IEnumerator RefreshGridCoroutine()
    {
        // Rebuilds the whole card tree. The early exits leave the existing UI untouched and raise
        // no event.
        if (_projectManager == null || _content == null) yield break;

        // Safety check: if list not loaded yet, do not clear the UI.
        if (_projectManager.webSocketClient == null || !_projectManager.webSocketClient.projectListFullyLoaded)
        {
            // Data not ready yet. Wait for event to trigger refresh.
            yield break;
        }

        // The panel is shown during the rebuild and hidden again only when it reaches the end.
        if(LoadingPanel != null) LoadingPanel.SetActive(true);
        
        // Clear existing
        foreach (Transform child in _content.transform)
        {
            // Destroy takes effect at the end of the frame, so the old sections remain children
            // until after the one-frame wait below. Without that wait, UpdateGridLayout and
            // ScrollToProject's name search could still find the old cards.
            Destroy(child.gameObject);
        }
        _activeControls = null;

        // Wait a frame to ensure cleanup
        yield return null;

        if (_projectManager.webSocketClient != null && _projectManager.webSocketClient.projectListDatas != null)
        {
            // Sort Logic
            var sortedProjects = new List<ProjectListData>(_projectManager.webSocketClient.projectListDatas);
            // The copy is sorted once, case-insensitively by project name; the split below keeps
            // that order inside each section.
            sortedProjects.Sort((a, b) => string.Compare(a.projectData.projectName, b.projectData.projectName, StringComparison.OrdinalIgnoreCase));
            
            // Ownership is an exact, case-sensitive match of projectOwner against the stored
            // username. Every project that does not match goes to the shared section.
            string myName = PlayerPrefs.GetString("username");
            List<ProjectListData> myProjs = new List<ProjectListData>();
            List<ProjectListData> sharedProjs = new List<ProjectListData>();

            foreach (var p in sortedProjects)
            {
                if (p.projectData.projectOwner == myName)
                    myProjs.Add(p);
                else
                    sharedProjs.Add(p);
            }

            // Shared projects first, then own projects
            if (sharedProjs.Count > 0) CreateCategorySection("Geteilte Projekte", sharedProjs);
            // A category with no projects gets no section, so an empty list leaves content empty.
            if (myProjs.Count > 0) CreateCategorySection("Eigene Projekte", myProjs);
        }

        // This must run after the sections exist, because it configures only the GridLayoutGroups
        // it finds under content.
        UpdateGridLayout();

        // Scroll to a specific project after rebuild (e.g. after a selective update)
        if (!string.IsNullOrEmpty(ScrollToProjectSrc))
        {
            // Waits for the layout pass so card positions are final before measuring.
            yield return new WaitForEndOfFrame();
            ScrollToProject(ScrollToProjectSrc);
            // Cleared so later rebuilds do not scroll again.
            ScrollToProjectSrc = null;
        }

        if(LoadingPanel != null) LoadingPanel.SetActive(false);
        // Raised only when a rebuild runs to completion.
        _refreshCoroutine = null;
        // Notify listeners
        OnProjectGridRefreshed?.Invoke();
    }

    private void CreateCategorySection(string title, List<ProjectListData> projects)
    {
        // Adds one section under content: a header text above a grid. The grid gets its cell size,
        // spacing and column count later from UpdateGridLayout, not here.
        GameObject section = new GameObject("Section_" + title, typeof(RectTransform), typeof(VerticalLayoutGroup));
        section.transform.SetParent(_content.transform, false);
        
        VerticalLayoutGroup sectionVLG = section.GetComponent<VerticalLayoutGroup>();
        sectionVLG.childControlHeight = true;
        sectionVLG.childControlWidth = true;
        sectionVLG.childForceExpandHeight = false;
        sectionVLG.childForceExpandWidth = true;
        sectionVLG.spacing = 5;

        // Header
        GameObject headerObj = new GameObject("Header", typeof(RectTransform), typeof(TextMeshProUGUI));
        headerObj.transform.SetParent(section.transform, false);
        TextMeshProUGUI headerText = headerObj.GetComponent<TextMeshProUGUI>();
        headerText.text = title;
        headerText.fontSize = 46;
        headerText.color = Color.white;
        headerText.fontStyle = FontStyles.Bold;
        headerText.alignment = TextAlignmentOptions.Center;
        headerText.margin = Vector4.zero;
        
        // Grid
        GameObject gridObj = new GameObject("Grid", typeof(RectTransform), typeof(GridLayoutGroup), typeof(ContentSizeFitter));
        gridObj.transform.SetParent(section.transform, false);
        
        // Force ContentSizeFitter to work for grid height
        ContentSizeFitter csf = gridObj.GetComponent<ContentSizeFitter>();
        // Lets the grid report its height to the section's layout so the section grows with its
        // number of rows.
        csf.verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        csf.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;

        foreach (var p in projects)
        {
            CreateProjectUI(p, gridObj.transform);
        }
    }
    
    private void CreateProjectUI(ProjectListData project, Transform parent)
    {
        // ScrollToProject finds cards by this exact name, "Project_" plus projectSrc. The children
        // created below are sibling-ordered, and sibling order is draw order, so Controls, added
        // last, covers everything else.
        GameObject entry = new GameObject("Project_" + project.projectSrc, typeof(RectTransform), typeof(Image), typeof(Button));
        entry.transform.SetParent(parent, false);

        Image bgImg = entry.GetComponent<Image>();
        if (projectSlot != null)
        {
            bgImg.sprite = projectSlot;
            bgImg.type = Image.Type.Sliced;
        }
        else
        {
            bgImg.color = new Color(0,0,0,0.2f);
        }

        // 0. Content Root (Opacity applied here)
        GameObject contentRoot = new GameObject("Root", typeof(RectTransform), typeof(CanvasGroup));
        contentRoot.transform.SetParent(entry.transform, false);
        RectTransform contentRootRT = contentRoot.GetComponent<RectTransform>();
        contentRootRT.anchorMin = Vector2.zero;
        contentRootRT.anchorMax = Vector2.one;
        contentRootRT.sizeDelta = Vector2.zero;
        
        // The default (zero) enum value and BehindRemote both count as not downloaded; any other
        // state is treated as a current local copy. OnPlayPressed repeats the same test.
        bool isLatest = project.versionState != default(VersionState) && project.versionState != VersionState.BehindRemote;
        CanvasGroup contentRootCG = contentRoot.GetComponent<CanvasGroup>();
        // Only the content root is dimmed; the background slot keeps full opacity.
        contentRootCG.alpha = isLatest ? downloadedOpacity : notDownloadedOpacity;

        // 1. Thumbnail
        GameObject thumbMask = new GameObject("ThumbMask", typeof(RectTransform), typeof(RectMask2D));
        // The RectMask2D clips the thumbnail once its AspectRatioFitter enlarges it beyond the
        // card.
        thumbMask.transform.SetParent(contentRoot.transform, false);
        RectTransform thumbMaskRT = thumbMask.GetComponent<RectTransform>();
        thumbMaskRT.anchorMin = Vector2.zero;
        thumbMaskRT.anchorMax = Vector2.one;
        thumbMaskRT.sizeDelta = Vector2.zero;

        GameObject thumbObj = new GameObject("Thumbnail", typeof(RectTransform), typeof(Image));
        thumbObj.transform.SetParent(thumbMask.transform, false);
        RectTransform thumbRT = thumbObj.GetComponent<RectTransform>();
        thumbRT.anchorMin = Vector2.zero;
        thumbRT.anchorMax = Vector2.one;
        thumbRT.sizeDelta = Vector2.zero;

        Image thumbImg = thumbObj.GetComponent<Image>();
        // A placeholder until a thumbnail arrives; defaultThumbnail is used when the loaded
        // variant is not assigned.
        thumbImg.sprite = (isLatest && defaultLoadedThumbnail != null) ? defaultLoadedThumbnail : defaultThumbnail;
        thumbImg.type = Image.Type.Sliced;
        thumbImg.pixelsPerUnitMultiplier = 2f;
        thumbImg.preserveAspect = false;

        // 2. Title Obj
        GameObject titleObj = new GameObject("Title", typeof(RectTransform), typeof(TextMeshProUGUI));
        titleObj.transform.SetParent(contentRoot.transform, false);
        RectTransform titleRT = titleObj.GetComponent<RectTransform>();
        titleRT.anchorMin = Vector2.zero;
        titleRT.anchorMax = Vector2.one;
        // With stretch anchors, a negative sizeDelta shrinks the rect by the padding on every
        // side; padding 20 makes the title 40 units narrower and shorter than the card.
        titleRT.sizeDelta = new Vector2(-projectEntryPadding*2, -projectEntryPadding*2);
        
        TextMeshProUGUI titleText = titleObj.GetComponent<TextMeshProUGUI>();
        titleText.text = project.projectData.projectName;
        titleText.fontSize = 36;
        titleText.alignment = TextAlignmentOptions.Center; // Center text
        titleText.enableAutoSizing = false;
        titleText.overflowMode = TextOverflowModes.Ellipsis;
        titleText.color = Color.white;
        
        // Load Thumbnail Data
        StartCoroutine(LoadThumbnail(project, thumbImg, titleObj));

        // Hover frame (colored outline on hover) — behind Controls overlay so edges stay visible
        AddHoverFrame(entry.transform);

        // 3. Controls Overlay (Active on Click)
        GameObject controlsRoot = new GameObject("Controls", 
            typeof(RectTransform), 
            typeof(CanvasGroup), // For visibility toggling
            typeof(Image), 
            typeof(Button));
        // Controls is added after the hover frame, so when it is active it draws over the frame.
        controlsRoot.transform.SetParent(entry.transform, false);
        RectTransform controlsRT = controlsRoot.GetComponent<RectTransform>();
        controlsRT.anchorMin = Vector2.zero;
        controlsRT.anchorMax = Vector2.one;
        controlsRT.sizeDelta = Vector2.zero;
        Image controlsBg = controlsRoot.GetComponent<Image>();
        controlsBg.color = new Color(0,0,0,0.5f); // Semi-transparent overlay

        // Play Button
        GameObject playBtnObj = new GameObject("PlayButton", typeof(RectTransform), typeof(Image), typeof(Button));
        playBtnObj.transform.SetParent(controlsRoot.transform, false);
        RectTransform playRT = playBtnObj.GetComponent<RectTransform>();
        playRT.sizeDelta = new Vector2(120, 120);
        playRT.anchoredPosition = Vector2.zero; // Center
        Image playImg = playBtnObj.GetComponent<Image>();
        // Play is shown for downloaded projects and download otherwise. If no download icon is
        // assigned, play is used for both.
        playImg.sprite = ( isLatest || DownloadIcon == null ) ? PlayIcon : DownloadIcon;
        playImg.preserveAspect = true;
        
        // Highlight state color
        Button playBtn = playBtnObj.GetComponent<Button>();
        var playCb = playBtn.colors;
        playCb.highlightedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
        playBtn.colors = playCb;

        // The lambda captures this card's project, so each button acts on its own entry even
        // though all cards are built by the same loop.
        playBtn.onClick.AddListener(() => OnPlayPressed(project));

        // Delete Button
        if (isLatest)
        {
            // Delete is offered only for downloaded projects.
            GameObject delBtnObj = new GameObject("DeleteButton", typeof(RectTransform), typeof(Image), typeof(Button));
            delBtnObj.transform.SetParent(controlsRoot.transform, false);
            RectTransform delRT = delBtnObj.GetComponent<RectTransform>();
            delRT.anchorMin = new Vector2(1, 0);
            delRT.anchorMax = new Vector2(1, 0);
            delRT.pivot = new Vector2(1, 0);
            delRT.sizeDelta = new Vector2(60, 60);
            // Places the button in the bottom-right corner, 10 units in from each edge.
            delRT.anchoredPosition = new Vector2(-10, 10); // Offset
            Image delImg = delBtnObj.GetComponent<Image>();
            delImg.sprite = DeleteIcon;
            delImg.preserveAspect = true;

            Button delBtn = delBtnObj.GetComponent<Button>();
            var delCb = delBtn.colors;
            delCb.highlightedColor = new Color(0.7f, 0.7f, 0.7f, 1f);
            delBtn.colors = delCb;

            delBtn.onClick.AddListener(() => OnDeletePressed(project));
        }

        // The overlay starts hidden; OnProjectClicked toggles it.
        controlsRoot.SetActive(false);

        // Click on the overlay collapses the controls
        controlsRoot.GetComponent<Button>().onClick.AddListener(() => {
            OnProjectClicked(controlsRoot);
        });
        
        // Ensure entrance interaction
        var entryBtn = entry.GetComponent<Button>();
        // The card's own button opens the overlay. Once open, the overlay covers the card and
        // receives clicks itself, and its button closes it.
        entryBtn.onClick.AddListener(() => {
             OnProjectClicked(controlsRoot);
        });
    }
    
    // Creates a colored outline (frame) shown on hover — 4 edge bars
    private void AddHoverFrame(Transform parent)
    {
        // Frame root stretches over the whole card; it is shown and hidden by the hover handler
        // added at the end.
        GameObject frameRoot = new GameObject("HoverFrame", typeof(RectTransform));
        frameRoot.transform.SetParent(parent, false);
        RectTransform frameRT = frameRoot.GetComponent<RectTransform>();
        frameRT.anchorMin = Vector2.zero;
        frameRT.anchorMax = Vector2.one;
        frameRT.sizeDelta = Vector2.zero;

        // The accent color comes from player prefs, defaulting to UIColorTintManager's value. The
        // hard-coded color is used only when parsing fails, and alpha is forced opaque either way.
        string accentHex = PlayerPrefs.GetString("UIColorTint_Accent", UIColorTintManager.defaultAccentColor);
        Color frameColor = new Color(0.05f, 0.41f, 0.68f, 1f);
        if (ColorUtility.TryParseHtmlString(accentHex, out Color parsed)) { frameColor = parsed; frameColor.a = 1f; }

        float t = 8f; // bar thickness
        string[] names = { "Top", "Bottom", "Left", "Right" };
        // Each bar lies inside the card edge. Top stretches across the top, and offsetMin.y −8
        // makes it an 8-unit strip; Left spans the full height, and offsetMax.x 8 makes it 8 units
        // wide.
        Vector2[] anchorMins = { new Vector2(0,1), new Vector2(0,0), new Vector2(0,0), new Vector2(1,0) };
        Vector2[] anchorMaxs = { new Vector2(1,1), new Vector2(1,0), new Vector2(0,1), new Vector2(1,1) };
        Vector2[] offsetMins = { new Vector2(0,-t), new Vector2(0,0), new Vector2(0,0), new Vector2(-t,0) };
        Vector2[] offsetMaxs = { new Vector2(0,0), new Vector2(0,t), new Vector2(t,0), new Vector2(0,0) };

        for (int i = 0; i < 4; i++)
        {
            GameObject bar = new GameObject(names[i], typeof(RectTransform), typeof(Image));
            bar.transform.SetParent(frameRoot.transform, false);
            RectTransform barRT = bar.GetComponent<RectTransform>();
            barRT.anchorMin = anchorMins[i];
            barRT.anchorMax = anchorMaxs[i];
            barRT.offsetMin = offsetMins[i];
            barRT.offsetMax = offsetMaxs[i];
            bar.GetComponent<Image>().color = frameColor;
            // With raycasts off, the bars do not swallow clicks meant for the card or its buttons.
            bar.GetComponent<Image>().raycastTarget = false;
        }

        frameRoot.SetActive(false);

        // Each card gets its own handler, pointed at its own frame.
        var hoverHandler = parent.gameObject.AddComponent<ProjectGridHoverHandler>();
        hoverHandler.hoverFrame = frameRoot;
    }

    private IEnumerator LoadThumbnail(ProjectListData project, Image targetImg, GameObject titleObj)
    {
        // Tries three sources in order: the memory cache, a local file, then the server. The
        // coroutine runs on this component, synchronously up to its first yield, so cached and
        // local thumbnails are set before CreateProjectUI returns. Web loads finish later and may
        // outlive their card.
        string imageSrc = project.projectData.projectThumbnailSrc;
        if (string.IsNullOrEmpty(imageSrc))
        {
            // With no thumbnail source, the title stays visible as the card's label.
            titleObj.SetActive(true);
            yield break;
        }

        // Check Cache
        if (_thumbnailCache.TryGetValue(imageSrc, out Sprite cachedSprite))
        {
             SetThumbnailCover(targetImg, cachedSprite, titleObj);
             yield break;
        }

        // Try Local
        string localPath = AssetLoader.GetImageFileFromSrc(imageSrc);
        // An empty path from AssetLoader means no local copy, and the web request is tried.
        if (!string.IsNullOrEmpty(localPath))
        {
            byte[] bytes = File.ReadAllBytes(localPath);
            // The 2×2 size is only a starting size; LoadImage resizes the texture to the image. A
            // failed decode destroys the texture and falls through to the web.
            Texture2D tex = new Texture2D(2, 2);
            if (tex.LoadImage(bytes))
            {
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                _thumbnailCache[imageSrc] = s;
                SetThumbnailCover(targetImg, s, titleObj);
                yield break;
            }
            Destroy(tex);
        }

        // Try Web
        string userID = PlayerPrefs.GetString("userid", "");
        // imageSrc is escaped for the query; the form encodes its own fields.
        string mediaUrl = PlayerPrefs.GetString("serverRoot") + "/api/getmedia?src=" + Uri.EscapeDataString(imageSrc) + "&type=image";
        string authToken = PlayerPrefs.GetString("web_auth_token");

        // The form carries the user id, the project source, a thumb flag of "1" and the auth token
        // alongside the escaped query.
        WWWForm form = new WWWForm();
        form.AddField("userid", userID);
        form.AddField("projectSrc", project.projectSrc);
        form.AddField("thumb", "1");
        form.AddField("web_auth_token", authToken);

        using (UnityWebRequest www = UnityWebRequest.Post(mediaUrl, form))
        {
            // The readable texture is needed so SaveThumbnailLocally can call EncodeToPNG on its
            // pixels.
            DownloadHandlerTexture texHandler = new DownloadHandlerTexture(true);
            www.downloadHandler = texHandler;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                // Caching in memory and saving to disk lets the next rebuild or app start take the
                // first two branches.
                Texture2D tex = texHandler.texture;
                Sprite s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                _thumbnailCache[imageSrc] = s;
                // A rebuild while the request was out destroys this card, but the thumbnail is still kept.
                if (targetImg != null) SetThumbnailCover(targetImg, s, titleObj);
                
                // Save Local
                SaveThumbnailLocally(imageSrc, tex);
            }
            else if (titleObj != null)
            {
                 // Fail, show title
                 titleObj.SetActive(true);
            }
        }
    }
    
    private void SetThumbnailCover(Image img, Sprite sp, GameObject titleObj)
    {
        // Switches the card from the sliced placeholder to a plain sprite and hides the title.
        img.sprite = sp;
        img.type = Image.Type.Simple;
        img.pixelsPerUnitMultiplier = 1.0f;
        img.preserveAspect = false;
        titleObj.SetActive(false);
        
        // Cover the cell without distortion by enveloping the parent
        AspectRatioFitter arf = img.gameObject.GetComponent<AspectRatioFitter>();
        // An existing fitter is reused, so calling this again on the same image does not stack
        // components.
        if(arf == null) arf = img.gameObject.AddComponent<AspectRatioFitter>();
        arf.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
        // Example: an 800×600 texture gives 1.333. EnvelopeParent grows the image until both sides
        // cover the mask, and the RectMask2D clips the excess.
        arf.aspectRatio = (float)sp.texture.width / sp.texture.height;
    }

    private void SaveThumbnailLocally(string imageSrc, Texture2D texture)
    {
        try
        {
            // The PNG is written to a folder named after the source, as source plus ".png" inside
            // it. Any exception is swallowed, so a failed save leaves only the in-memory cache.
            string poolDir = SaveSystem.ProjectLoader.IMAGEPOOL_DIR_PATH;
            string dir = Path.Combine(poolDir, imageSrc);
            string filePath = Path.Combine(dir, imageSrc + ".png");
            // Refuses any path that resolves outside the image pool, for example a source
            // containing ".." segments.
            if (!IsInsideFolder(poolDir, dir) || !IsInsideFolder(poolDir, filePath)) return;
            if (!Directory.Exists(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(filePath, texture.EncodeToPNG());
        }
        catch (Exception) { }
    }

    private static bool IsInsideFolder(string baseDir, string path)
    {
        // The trailing separator stops sibling folders from matching. With root "/pool/", the path
        // "/pool2/x" fails while "/pool/x" passes. An empty baseDir resolves against the current
        // directory.
        string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir)
            .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        // The comparison is ordinal and case-sensitive.
        return full.StartsWith(root, StringComparison.Ordinal);
    }

    private void OnProjectClicked(GameObject controls)
    {
        // Close others
        if (_activeControls != null && _activeControls != controls)
        {
            // Only one overlay is open at a time; opening another closes the previous one.
            _activeControls.SetActive(false);
        }

        bool active = !controls.activeSelf;
        controls.SetActive(active);
        // Tracks the open overlay, so closing it clears the reference.
        _activeControls = active ? controls : null;
    }

    private void OnPlayPressed(ProjectListData project)
    {
        // Either hosts a downloaded project or asks before downloading it, checking disk space
        // first.
        bool isDownloaded = project.versionState != default(VersionState) && project.versionState != VersionState.BehindRemote;

        // Set before either action, so the next rebuild scrolls back to this card.
        ScrollToProjectSrc = project.projectSrc;

        if (isDownloaded)
        {
             // Host
             _projectManager.HostProject(project.projectSrc);
        }
        else
        {
             // Download
             long freeBytes = ProjectList.GetAvailableDiskSpaceBytes();
             // 1048576 bytes per MB; for example, 52428800 bytes shows as "50.00 MB".
             string sizeMB = (project.projectSize / 1048576f).ToString("#.00") + " MB";
             string msg;
             
             // Free space of zero or less is treated as unknown. Only a known amount that is too
             // small blocks the download, and it shows a plain info message instead of a
             // confirmation.
             if (freeBytes > 0 && project.projectSize > freeBytes)
             {
                 // 1073741824 bytes per GB.
                 string freeText = (freeBytes / 1073741824f).ToString("#.00");
                 msg = LocalizationSettings.StringDatabase.GetLocalizedString("SURE_TO_DOWNLOAD_DISKSPACE_NOT_ENOUGH", arguments: new object[] { project.projectData.projectName, sizeMB, freeText }).Replace("NEWLINE", System.Environment.NewLine);
                 _uiController.openGenericInfoField(msg);
                 return;
             }
             
             if (freeBytes > 0)
             {
                 string freeText = (freeBytes / 1073741824f).ToString("#.00");
                 msg = LocalizationSettings.StringDatabase.GetLocalizedString("SURE_TO_DOWNLOAD_DISKSPACE_KNOWN", arguments: new object[] { project.projectData.projectName, sizeMB, freeText }).Replace("NEWLINE", System.Environment.NewLine);
             }
             else
             {
                 msg = LocalizationSettings.StringDatabase.GetLocalizedString("SURE_TO_DOWNLOAD_DISKSPACE_UNKNOWN", arguments: new object[] { project.projectData.projectName, sizeMB }).Replace("NEWLINE", System.Environment.NewLine);
             }
             
             // The download starts only if the user confirms; the dialog answers through this
             // callback.
             _uiController.openGenericVerifyField((confirmed) => 
             {
                 if(confirmed) _projectManager.pullRemoteProject(project.projectSrc, project.projectData.projectName);
             }, msg);
        }
    }

    private void OnDeletePressed(ProjectListData project)
    {
        // Deletion happens only through the confirmation callback.
        string msg = LocalizationSettings.StringDatabase.GetLocalizedString("SURE_TO_DELETE");
        _uiController.openGenericVerifyField((confirmed) =>
        {
            if (confirmed)
            {
                _projectManager.DeleteProject(project.projectSrc);
            }
        }, msg);
        
        // The overlay is closed right away, before the user answers the dialog.
        if(_activeControls != null) { _activeControls.SetActive(false); _activeControls = null; }
    }
    
    // Scrolls to the grid entry that matches the given projectSrc (if present).
    private void ScrollToProject(string projectSrc)
    {
        // Moves content so the matching card's top edge sits at the top of the viewport.
        if (string.IsNullOrEmpty(projectSrc) || _content == null || _scrollRect == null) return;

        string entryName = "Project_" + projectSrc;
        RectTransform target = null;
        // Searches inactive children too, matching the name CreateProjectUI gives each card; the
        // first match wins.
        foreach (var rt in _content.GetComponentsInChildren<RectTransform>(true))
        {
            if (rt.name == entryName)
            {
                target = rt;
                break;
            }
        }
        if (target != null)
        {
            Canvas.ForceUpdateCanvases();
            // Content's pivot is at its top, so cards have negative local y, and negating it gives
            // the anchoredPosition that brings the card to the top. A card top at −750 becomes
            // 750, then is clamped to the range 0 to maxScroll.
            float targetRelativeY = GetRelativeYOffset(target, _content.GetComponent<RectTransform>());
            RectTransform contentRT = _content.GetComponent<RectTransform>();
            Vector2 pos = contentRT.anchoredPosition;
            pos.y = -targetRelativeY;
            
            // Clamp
            float maxScroll = Mathf.Max(0, contentRT.rect.height - _viewportRT.rect.height);
            pos.y = Mathf.Clamp(pos.y, 0, maxScroll);
            
            contentRT.anchoredPosition = pos;
            // Zeroing velocity keeps leftover inertia from carrying the list away from the card.
            _scrollRect.velocity = Vector2.zero;
        }
    }

    // Vertical offset of the target's top edge center in content's local space (for scroll position).
    private float GetRelativeYOffset(RectTransform target, RectTransform content)
    {
        Vector3[] corners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so corners 1 and 2
        // are the top edge, and their midpoint is its center.
        target.GetWorldCorners(corners);
        Vector3 worldCenter = (corners[1] + corners[2]) * 0.5f;
        return content.InverseTransformPoint(worldCenter).y;
    }
}
