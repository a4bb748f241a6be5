/*
 * Runs a paged picture book in Unity. It parses a config XML into one page list per language and
 * keeps up to three page scenes (previous, current, next) loaded additively and parented to holder
 * transforms. Touch or mouse input on corner hit areas becomes page-curl drags. GotoPage clamps
 * the index and starts LoadPages, which frees unused assets, loads any missing neighbour scene
 * "Page"+index with its music, re-matches controllers by object name and then runs LoadComplete to
 * play the intro and re-enable turning. The allowPageTurn flag gates all input: it is cleared when
 * a turn starts and set again by CurlHandler or LoadComplete. Awake must call ParseXML before
 * sizing musicClips, because numPages reads the parsed lists.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Globalization;

using DG.Tweening;
using Holoville.HOTween;

public class BookController : MonoBehaviour
{
    public bool isAmazonAppStore;
    public bool isGoogleAppStore;
    public bool isNookAppStore;

    /// <summary>
    /// Read by ParseXML, which needs a languages element with nonWordChars, a reviewPrompt element
    /// with appID, title and message, and page elements; ParseXML replaces any page lists assigned
    /// in the inspector.
    /// </summary>
    public TextAsset configXML;

    /// <summary>
    /// Rebuilt in ParseXML with one entry per page element in document order, so after parsing all
    /// three lists have the same count.
    /// </summary>
    public List<BookPage> englishPages;
    public List<BookPage> japanesePages;
    public List<BookPage> chinesePages;

    /// <summary>
    /// Tweened from 1 to 0 by SkipToPage through HOTween's lookup of the member name
    /// "skipFadeVolume", so renaming it breaks the fade; Update uses it as the volume while
    /// skipping is true.
    /// </summary>
    [HideInInspector]
    public float skipFadeVolume;
    [HideInInspector]
    public bool skipping;

    /// <summary>
    /// Picks the list by LanguageMenu.selectedLanguage, and any other language falls back to
    /// English; chinesePages is matched here by SystemLanguage.Chinese but is filled in ParseXML
    /// from the ChineseTraditional copy nodes.
    /// </summary>
    public List<BookPage> currentLanguagePages {
        get { 
            switch (LanguageMenu.selectedLanguage) {
                case SystemLanguage.English: {
                    return englishPages;
                }
                case SystemLanguage.Japanese: {
                    return japanesePages;
                }
                case SystemLanguage.Chinese: {
                    return chinesePages;
                }
                default: {
                    return englishPages;
                }
            }
        }
    }
    public int numPages { get { return currentLanguagePages.Count; } }

    public PageTurn pageTurn;
    public TableOfContents tableOfContents;
    public Tipster tipster;

    public BackButton backButton;
    public BackButton tocButton;

	public AudioSource music;

	public bool readTo;

    public Transform previousPageHolder;
    public Transform currentPageHolder;
    public Transform nextPageHolder;

    public GameObject splash;

    /// <summary>
    /// Written only by GotoPage, which clamps it to 0..numPages-1.
    /// </summary>
    private int _currentPageIndex;
    public int currentPageIndex { get { return _currentPageIndex; } }
    private BookPage currentPage;

    public PageController previousPageController;
    public PageController currentPageController;
    public PageController nextPageController;

    /// <summary>
    /// Indexed by music index rather than page index (see LoadPages); sized to numPages in Awake,
    /// and AdjustMusicClips unloads every slot outside the current three.
    /// </summary>
    private AudioClip[] musicClips;
    private AudioClip previousMusicClip;
    private AudioClip currentMusicClip;
    private AudioClip nextMusicClip;

    /// <summary>
    /// Hit areas in the world space of pageTurn.pageACamera, compared against converted touch
    /// points; AdjustForAspect recomputes both button rects.
    /// </summary>
    public Rect backButtonRect;
    public Rect tocButtonRect;
    /// <summary>
    /// Corner area that starts a forward drag; AdjustForAspect enlarges it on tall screens.
    /// </summary>
    public Rect pageCurlRect = new Rect(1436.0f, 0.0f, 100.0f, 100.0f);
    /// <summary>
    /// Seconds LoadComplete waits before playing the automatic curl on a newly shown page.
    /// </summary>
    private float pageCurlDelay = 1.0f;

    /// <summary>
    /// Gates every input path; the possible*Tap flags below record which hit area the current touch
    /// began in and are cleared once the pointer leaves that area.
    /// </summary>
    private bool allowPageTurn;
    private bool loading;
    private bool possibleTocTap;
    private bool possiblePrevTap;
    private bool possibleNextTap;
    /// <summary>
    /// True during a backward drag or turn; it reverses the volume ramp and button fades in Update
    /// and is reset by GotoPage and CurlBackHandler.
    /// </summary>
    private bool turningBack;

    private string currentPageEventName;

    private string reviewPromptAppID = "";
    private string reviewPromptTitle = "";
    private string reviewPromptMessage = "";
    private int reviewPromptLaunchCount = 2;
    private int reviewPromptHoursBetweenPrompts = 12;
    private int reviewPromptHoursBeforeFirstPrompt = 1;

    public bool isTallAspect;
    public float aspectRatio = 1.333f;
    /// <summary>
    /// Release thresholds on pageTurn.percent used by StopPageTurn: going forward, a release above
    /// 0.85 curls the page back to rest and anything lower completes the turn (released at 0.5, the
    /// page turns).
    /// </summary>
    private float pageTurnForwardPercentOfNoReturn = 0.85f;
    private float pageTurnBackwardPercentOfNoReturn = 0.15f;

    /// <summary>
    /// -1 means no skip; when 0 or more it replaces the next index wherever one is computed, and
    /// LoadPages then does not start LoadComplete.
    /// </summary>
    private int skipIndex = -1;

    private string nonWordChars = "";

    /// <summary>
    /// Order matters: ParseXML fills the lists that numPages counts, so musicClips can only be
    /// sized after it, and the table of contents is set up and hidden without animation before
    /// Start loads page 0.
    /// </summary>
    void Awake () {
        AnalyticsManager.StartSession();
        DontDestroyOnLoad(gameObject);
        SetupMusic();
        ParseXML();
        musicClips = new AudioClip[numPages];
        tableOfContents.Setup(20);
        HideTOC(false);
    }

    /// <summary>
    /// GotoPage(0) starts the LoadPages coroutine, and AdjustForAspect then places buttons from the
    /// camera extents.
    /// </summary>
    public void Start () {
        GotoPage(0);
        AdjustForAspect();

        if (splash != null) splash.SetActive(true);
    }

    /// <summary>
    /// The ratio is height over width, so 1.5 or more marks a tall screen: height 1152 over width
    /// 768 gives 1.5 (tall), 1536 over 2048 gives 0.75. The back and TOC buttons sit 168 and 318
    /// units below the top, each with a 110 by 160 hit rect spanning 80 units above and below the
    /// button.
    /// </summary>
    void AdjustForAspect () {
        aspectRatio = pageTurn.pageACamera2D.ScreenExtents.height / pageTurn.pageACamera2D.ScreenExtents.width;
        isTallAspect = aspectRatio >= 1.5;
        
        tableOfContents.AdjustForAspect(pageTurn.pageACamera2D.ScreenExtents.height);

        Vector3 ppos = backButton.transform.localPosition;
        ppos.y = pageTurn.pageACamera2D.ScreenExtents.height - 168.0f;
        backButton.transform.localPosition = ppos;
        backButtonRect = new Rect(0.0f, ppos.y - 80.0f, 110.0f, 160.0f);
        ppos = tocButton.transform.localPosition;
        ppos.y = pageTurn.pageACamera2D.ScreenExtents.height - 318.0f;
        tocButton.transform.localPosition = ppos;
        tocButtonRect = new Rect(0.0f, ppos.y - 80.0f, 110.0f, 160.0f);
        
        // With the default rect this grows the curl area to 150 by 150 and moves x left by the
        // added 50, from 1436 to 1386, so the right edge stays at 1536.
        if (isTallAspect) {
            float oldWidth = pageCurlRect.width;
            pageCurlRect.width *= 1.5f;
            pageCurlRect.x -= (pageCurlRect.width - oldWidth);
            pageCurlRect.height *= 1.5f;
            pageTurn.curlPercent = 0.92f;
        } else {
            tipster.transform.localScale *= 0.66f;
        }
        
        tipster.SetAspect(isTallAspect);
    }

    /// <summary>
    /// Input is read only while allowPageTurn is set: exactly one touch is routed by phase, zero
    /// touches falls back to the mouse, and two or more touches release any drag through
    /// StopPageTurn.
    /// </summary>
    public void Update () {
        if (allowPageTurn) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                HandleDeviceBackButton();
                return;
            }

            if (Input.touchCount == 1 && !tableOfContents.isOpen) {
                Touch touch = Input.touches[0];
                switch (touch.phase) {
                    case TouchPhase.Began: {
                        StartTouch(touch.position);
                        break;
                    }
                    case TouchPhase.Moved:
                    case TouchPhase.Stationary: {
                        ContinueTouch(touch.position);
                        break;
                    }
                    case TouchPhase.Ended:
                    case TouchPhase.Canceled: {
                        StopTouch(touch.position);
                        break;
                    }
                    default: {
                        break;
                    }
                }
            } else if (Input.touchCount == 0) { //for testing in the editor with mouse
                if (!tableOfContents.isOpen) {
                    if (Input.GetMouseButtonDown(0)) {
                        StartTouch(Input.mousePosition);
                    } else if (Input.GetMouseButton(0)) {
                        ContinueTouch(Input.mousePosition);
                    } else if (!Input.GetMouseButton(0)) {
                        StopTouch(Input.mousePosition);
                    }
                } else {
                    StopPageTurn();
                }
            } else {
                StopPageTurn();
            }
        }

        // The page gets input only when no drag is in progress and the TOC is closed, so a drag
        // and a page tap cannot both act.
        if (!pageTurn.dragging && currentPageController && !tableOfContents.isOpen) {
            currentPageController.ParseInput();
        }

        // Volume follows the turn: going forward from a middle page it equals pageTurn.percent
        // (dragged to 0.6 gives 0.6), and going back it is 1 minus percent. Page 0, the last page
        // going forward, page 1 going back and any load in progress keep full volume.
        float volume = 1.0f;
        if (_currentPageIndex > 0 && (_currentPageIndex != 1 || !turningBack)) {
            if (_currentPageIndex != numPages - 1 || turningBack) {
                if (!loading) {
                    volume = turningBack ? 1.0f - pageTurn.percent : pageTurn.percent;
                }
            }
        }

        // A skip fade overrides the turn-based value, and the page's duckFactor then scales
        // whichever value applies, for both the page audio and the music.
        if (skipping) volume = skipFadeVolume;

        if (currentPageController) {
            volume *= currentPageController.duckFactor;
            currentPageController.SetVolume(volume);
        }
        music.volume = volume;

        // Buttons and the tip fade only through the middle of the turn: t is percent minus 0.5,
        // clamped to 0..0.4 and divided by 0.4, so percent 0.7 gives 0.5 and anything at or below
        // 0.5 gives 0.
        if (_currentPageIndex > 0) {
            if (pageTurn.dragging || pageTurn.turning) {
                float t = Mathf.Clamp(pageTurn.percent - 0.5f, 0.0f, 0.4f)/0.4f;
                if (!skipping) {
                    if (turningBack) {
                        if (_currentPageIndex != numPages - 1 && PageIsUnlocked(_currentPageIndex)) tipster.SetPercentVisible(1.0f - t);
                        backButton.SetPercentVisible(1.0f - t);
                        tocButton.SetPercentVisible(1.0f - t);
                    } else {
                        if (_currentPageIndex != numPages - 1 && PageIsUnlocked(_currentPageIndex)) tipster.SetPercentVisible(t);
                        backButton.SetPercentVisible(t);
                        tocButton.SetPercentVisible(t);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Keeps the contents panel and the page-turn view in step; while the panel is open, Update
    /// stops routing touches.
    /// </summary>
    public void ShowTOC (bool animate) {
        tableOfContents.Show(animate);
        pageTurn.ShowTOC(animate);
    }

    public void HideTOC (bool animate) {
        tableOfContents.Hide(animate);
        pageTurn.HideTOC(animate);
    }

    /// <summary>
    /// Checks the hit areas in priority order back, TOC, curl. A back or curl touch starts a drag
    /// at once and arranges the page stack for that direction, while a TOC touch only waits for the
    /// release.
    /// </summary>
    private void StartTouch (Vector3 position) {
        if (allowPageTurn) {
            Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
            if (backButtonRect.Contains(worldPos)) {
                ArrangePageControllersBackward();
                possiblePrevTap = true;
                pageTurn.dragging = true;
                turningBack = true;
                tipster.HideTip();
            } else if(tocButtonRect.Contains(worldPos)) {
                possibleTocTap = true;
            } else if (PageIsUnlocked(_currentPageIndex) && pageCurlRect.Contains(worldPos)) {
                ArrangePageControllersForward();
                possibleNextTap = true;
                pageTurn.dragging = true;
                tipster.HideTip();
            }
        }
    }
    /// <summary>
    /// Does not move the page itself; it only drops the pending tap once the pointer leaves the
    /// area where the touch began.
    /// </summary>
    private void ContinueTouch (Vector3 position) {
        if (allowPageTurn) {
            if (possiblePrevTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (!backButtonRect.Contains(worldPos)) {
                    possiblePrevTap = false;
                }
            } else if(possibleTocTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (!tocButtonRect.Contains(worldPos)) {
                    possibleTocTap = false;
                }
            } else if (possibleNextTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (!pageCurlRect.Contains(worldPos)) {
                    possibleNextTap = false;
                }
            }
        } else {
            StopPageTurn();
        }
    }
    /// <summary>
    /// Releasing inside the starting back or curl area counts as a tap and completes the turn. A
    /// release elsewhere goes to StopPageTurn, which decides by how far the page was dragged.
    /// </summary>
    private void StopTouch (Vector3 position) {
        if (allowPageTurn) {
            if (possiblePrevTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (backButtonRect.Contains(worldPos)) {
                    possiblePrevTap = false;
                    TurnBackPage();
                } else {
                    StopPageTurn();
                }
            } else if (possibleTocTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (tocButtonRect.Contains(worldPos)) {
                    possibleTocTap = false;
                    ShowTOC(true);
                }
            } else if (possibleNextTap) {
                Vector3 worldPos = pageTurn.pageACamera.ScreenToWorldPoint(position);
                if (pageCurlRect.Contains(worldPos)) {
                    possibleNextTap = false;
                    TurnPage();
                } else {
                    StopPageTurn();
                }
            } else {
                StopPageTurn();
            }
        } else {
            StopPageTurn();
        }
    }

    /// <summary>
    /// Acts only during a drag and blocks input until a curl handler or the next page load sets
    /// allowPageTurn again.
    /// </summary>
    private void StopPageTurn () {
        if (pageTurn.dragging) {
            allowPageTurn = false;

            pageTurn.dragging = false;
            if (turningBack) {
                // Going backward, a release below 0.15 (for example at 0.1) curls the page back
                // and hands off to CurlBackHandler; otherwise the back turn completes.
                if (pageTurn.percent < pageTurnBackwardPercentOfNoReturn) {
                    pageTurn.turning = true;
                    pageTurn.CurlBack(CurlBackHandler);
                } else {
                    TurnBackPage();
                }
            } else {
                if (pageTurn.percent > pageTurnForwardPercentOfNoReturn) {
                    pageTurn.turning = true;
                    if (PageIsUnlocked(_currentPageIndex)) pageTurn.Curl(CurlHandler);
                } else {
                    TurnPage();
                }
            }
        }
    }

    public void CurlHandler () {
        allowPageTurn = true;
    }
    /// <summary>
    /// Runs after a cancelled backward drag. StartTouch arranged the stack backward, so it is put
    /// back forward before the resting curl, and when the curl is not played the handler is called
    /// directly so input comes back.
    /// </summary>
    public void CurlBackHandler () {
        turningBack = false;
        ArrangePageControllersForward();
        pageTurn.turning = true;
        if (PageIsUnlocked(_currentPageIndex)) pageTurn.Curl(CurlHandler);
        else CurlHandler();
    }

    /// <summary>
    /// Wraps from the last page to page 0.
    /// </summary>
    public void TurnPage () {
        int pageIndex = _currentPageIndex + 1;
        if (pageIndex >= numPages) pageIndex = 0;
        TurnToPage(pageIndex);
    }

    /// <summary>
    /// Does not wrap; from page 0 the -1 is clamped to 0 by GotoPage.
    /// </summary>
    public void TurnBackPage () {
        TurnBackToPage(_currentPageIndex - 1);
    }


    /// <summary>
    /// Hands GotoPage to pageTurn as the callback, together with the target index.
    /// </summary>
    public void TurnToPage (int index, bool skip=false) {
        allowPageTurn = false;
        if (skip) {
        } else {
            pageTurn.TurnPage(GotoPage, index);
        }
    }

    public void TurnBackToPage (int index) {
        turningBack = true;
        pageTurn.TurnBackPage(GotoPage, index);
        allowPageTurn = false;
    }

    public void GotoNextPage () {
        int pageIndex = _currentPageIndex + 1;
        if (pageIndex >= numPages) pageIndex = 0;
        GotoPage(pageIndex);
    }

    public void GotoPreviousPage () {
        GotoPage(_currentPageIndex - 1);
    }

    /// <summary>
    /// Clamps out-of-range indices instead of wrapping: -1 becomes 0 and numPages becomes
    /// numPages-1. The outgoing current controller logs its interactions before LoadPages reassigns
    /// the slots.
    /// </summary>
    public void GotoPage (int pageIndex) {
        turningBack = false;
        skipping = false;
        if (pageIndex > numPages - 1) pageIndex = numPages - 1;
        if (pageIndex < 0) pageIndex = 0;

        _currentPageIndex = pageIndex;
        currentPage = currentLanguagePages[_currentPageIndex];

        tableOfContents.SelectPage(_currentPageIndex);

        if (currentPageController) currentPageController.LogInteractions();

        StartCoroutine(LoadPages());
    }

    /// <summary>
    /// Coroutine: fades skipFadeVolume to 0 over 0.55 s, freezes the current page, then loads with
    /// skipIndex as the next slot. Because LoadPages skips LoadComplete while skipIndex is set,
    /// this routine clears the index and stops the music afterwards.
    /// </summary>
    public IEnumerator SkipToPage (int index) {
        skipIndex = index;
        skipFadeVolume = 1.0f;
        HOTween.To(this, 0.55f, new TweenParms().Prop("skipFadeVolume", 0.0f).Ease(EaseType.EaseInOutQuad));
        yield return new WaitForSeconds(0.55f);
        currentPageController.Freeze();
        yield return StartCoroutine(LoadPages());
        skipIndex = -1;
        StopMusic();
        yield return new WaitForSeconds(0.1f);
    }

    /// <summary>
    /// Notifies each existing controller, then runs the same backward turn as the back button.
    /// </summary>
    public void ConclusionBought () {
        if (previousPageController != null) previousPageController.ConclusionBought();
        if (currentPageController != null) currentPageController.ConclusionBought();
        if (nextPageController != null) nextPageController.ConclusionBought();
        ArrangePageControllersBackward();
        pageTurn.dragging = true;
        turningBack = true;
        tipster.HideTip();
        TurnBackPage();
    }

    /// <summary>
    /// Matches every loaded PageController to a slot by its object name "Page"+index; any
    /// controller not named for the previous, current or next index is destroyed, which drops
    /// scenes that fall out of range. While a skip is pending, the skip target takes the next slot.
    /// </summary>
    void AdjustPageControllers () {
        previousPageController = null;
        currentPageController = null;
        nextPageController = null;

        PageController[] pageControllers = (PageController[])GameObject.FindObjectsOfType(typeof(PageController));
        int nextIndex = _currentPageIndex + 1;
        if (nextIndex >= numPages) nextIndex = 0;
        if (skipIndex >= 0) nextIndex = skipIndex;
        for (int i=0, il=pageControllers.Length; i<il; i++) {
            PageController pageController = pageControllers[i];
            if (pageController.gameObject.name == "Page"+(_currentPageIndex-1)) {
                previousPageController = pageController;
            } else if (pageController.gameObject.name == "Page"+(_currentPageIndex)) {
                currentPageController = pageController;
            } else if (pageController.gameObject.name == "Page"+(nextIndex)) {
                nextPageController = pageController;
            }
            else {
                Destroy(pageController.gameObject);
            }
        }
        print (previousPageController+" : "+currentPageController+" : "+nextPageController);
    }

    /// <summary>
    /// Puts the previous, current and next pages under their matching holders on the PreviousPage,
    /// PageA and PageC layers, moves the overlays onto PageA, and sets percent to 1 with an
    /// immediate pageTurn update so the view matches before a forward drag.
    /// </summary>
    void ArrangePageControllersForward () {
        int nextIndex = _currentPageIndex + 1;
        if (nextIndex >= numPages) nextIndex = 0;
        if (skipIndex >= 0) nextIndex = skipIndex;

        if (previousPageController) {
            previousPageController.pageIndex = _currentPageIndex - 1;
            previousPageController.Init(currentLanguagePages[_currentPageIndex-1], this);
            previousPageController.SetLayer("PreviousPage");
            previousPageController.transform.parent = previousPageHolder;
            previousPageController.transform.localPosition = Vector3.zero;
        }
        if (currentPageController) {
            currentPageController.pageIndex = _currentPageIndex;
            currentPageController.Init(currentPage, this);
            currentPageController.SetLayer("PageA");
            currentPageController.transform.parent = currentPageHolder;
            currentPageController.transform.localPosition = Vector3.zero;
        }
        if (nextPageController) {
            nextPageController.pageIndex = nextIndex;
            nextPageController.Init(currentLanguagePages[nextIndex], this);
            nextPageController.SetLayer("PageC");
            nextPageController.transform.parent = nextPageHolder;
            nextPageController.transform.localPosition = Vector3.zero;
        }
        
        tipster.SetLayer("PageA");
        backButton.SetLayer("PageA");
        tocButton.SetLayer("PageA");

        pageTurn.percent = 1.0f;
        pageTurn.Update();
    }

    /// <summary>
    /// Mirrors the forward arrangement: the previous page moves to the front (PageA under
    /// currentPageHolder), the current page moves behind (PageC under nextPageHolder), the overlays
    /// follow onto PageC, and percent starts at 0.
    /// </summary>
    void ArrangePageControllersBackward () {
        int nextIndex = _currentPageIndex + 1;
        if (nextIndex >= numPages) nextIndex = 0;
        if (skipIndex >= 0) nextIndex = skipIndex;

        if (previousPageController) {
            previousPageController.pageIndex = _currentPageIndex - 1;
            previousPageController.Init(currentLanguagePages[_currentPageIndex-1], this);
            previousPageController.SetLayer("PageA");
            previousPageController.transform.parent = currentPageHolder;
            previousPageController.transform.localPosition = Vector3.zero;
        }
        if (currentPageController) {
            currentPageController.pageIndex = _currentPageIndex;
            currentPageController.Init(currentPage, this);
            currentPageController.SetLayer("PageC");
            currentPageController.transform.parent = nextPageHolder;
            currentPageController.transform.localPosition = Vector3.zero;
        }
        if (nextPageController) {
            nextPageController.pageIndex = nextIndex;
            nextPageController.Init(currentLanguagePages[nextIndex], this);
            nextPageController.SetLayer("PreviousPage");
            nextPageController.transform.parent = currentPageHolder;
            nextPageController.transform.localPosition = Vector3.zero;
        }
        
        tipster.SetLayer("PageC");
        backButton.SetLayer("PageC");
        tocButton.SetLayer("PageC");

        pageTurn.percent = 0.0f;
        pageTurn.Update();
    }

    /// <summary>
    /// Re-initializes the next slot in place, using the same wrap and skip rule for its index.
    /// </summary>
    public void InitNextPage () {
        int nextIndex = _currentPageIndex + 1;
        if (nextIndex >= numPages) nextIndex = 0;
        if (skipIndex >= 0) nextIndex = skipIndex;

        if (nextPageController) {
            nextPageController.pageIndex = nextIndex;
            nextPageController.Init(currentLanguagePages[nextIndex], this);
            nextPageController.SetLayer("PageC");
        }
    }

    /// <summary>
    /// The first pass matches and destroys controllers and drops clips outside the new window
    /// before UnloadUnusedAssets, so their memory can be freed before new scenes load. The second
    /// pass after loading picks up the newly loaded controllers.
    /// </summary>
    IEnumerator LoadPages () {
        loading = true;

        AdjustPageControllers();
        AdjustMusicClips();
        ChangeMusic();

        AsyncOperation unloadingOperation = Resources.UnloadUnusedAssets();
        yield return unloadingOperation;

        // Music indices send the first and last page to clip 1: with 20 pages, pages 0, 1 and 19
        // all use page_1_music. A pending skip sets the next music index to the skip target
        // without this mapping.
        int prevMusicIndex = _currentPageIndex - 1;
        int currentMusicIndex = _currentPageIndex;
        int nextMusicIndex = _currentPageIndex + 1;
        if (nextMusicIndex >= numPages) nextMusicIndex = 0;
        if (prevMusicIndex==0 || prevMusicIndex==numPages-1) prevMusicIndex = 1;
        if (currentMusicIndex==0 || currentMusicIndex==numPages-1) currentMusicIndex = 1;
        if (nextMusicIndex==0 || nextMusicIndex==numPages-1) nextMusicIndex = 1;
        if (skipIndex >= 0) nextMusicIndex = skipIndex;

        // Each missing slot's scene is loaded additively one after another; the previous scene
        // only exists past page 0, and the next one wraps to page 0 after the last page.
        if (!previousPageController && _currentPageIndex > 0) {
            AsyncOperation loadingOperation = Application.LoadLevelAdditiveAsync("Page"+(_currentPageIndex-1));
            yield return loadingOperation;
            previousMusicClip = Resources.Load("Audio/Music/page_"+prevMusicIndex+"_music") as AudioClip;
            musicClips[prevMusicIndex] = previousMusicClip;
        }
        if (!currentPageController) {
            AsyncOperation loadingOperation = Application.LoadLevelAdditiveAsync("Page"+(_currentPageIndex));
            yield return loadingOperation;
            currentMusicClip = Resources.Load("Audio/Music/page_"+currentMusicIndex+"_music") as AudioClip;
            musicClips[currentMusicIndex] = currentMusicClip;
        }
        if (!nextPageController) {
            int nextIndex = _currentPageIndex + 1;
            if (nextIndex >= numPages) nextIndex = 0;
            if (skipIndex >= 0) nextIndex = skipIndex;
            string nextPageName = "Page"+nextIndex;

            AsyncOperation loadingOperation = Application.LoadLevelAdditiveAsync(nextPageName);
            yield return loadingOperation;
            nextMusicClip = Resources.Load("Audio/Music/page_"+nextMusicIndex+"_music") as AudioClip;
            musicClips[nextMusicIndex] = nextMusicClip;
        }

        AdjustPageControllers();
        AdjustMusicClips();
        ChangeMusic();

        ArrangePageControllersForward();

        // During a skip, SkipToPage continues from here instead of LoadComplete.
        if (skipIndex < 0) StartCoroutine(LoadComplete());
    }

    /// <summary>
    /// Fades the splash once, resets the neighbour pages, starts the intro after 0.125 s, curls the
    /// page after pageCurlDelay on pages past the first, then shows the overlays and re-enables
    /// turning after a further 0.5 s. It never sets allowPageTurn on page 0.
    /// </summary>
    IEnumerator LoadComplete () {
        loading = false;

        if (splash != null && splash.activeInHierarchy) splash.SendMessage("Fade");

        pageTurn.percent = 1.0f;
        if (previousPageController) previousPageController.Reset();
        if (nextPageController) nextPageController.Reset();
        yield return new WaitForSeconds(0.125f);
        
        if (currentPageController) {
            currentPageController.pageIndex = _currentPageIndex;
            currentPageController.PlayIntro();
        }

        // The first page requests the prompt without force, the last page with force.
        if (_currentPageIndex == 0) {
            ShowReviewPrompt(false);
        } else if (_currentPageIndex == numPages - 1) {
            ShowReviewPrompt(true);
        }

        if (_currentPageIndex > 0 && PageIsUnlocked(_currentPageIndex)) {
            yield return new WaitForSeconds(pageCurlDelay);
            pageTurn.Curl(CurlHandler);
        }

        backButton.Hide(false);
        tocButton.Hide(false);
        tipster.Hide(false);
        tipster.HideTip(false);
        tipster.SetTip(currentPage.tipCopy);
        if (_currentPageIndex > 0) {
            if (_currentPageIndex != numPages - 1 && PageIsUnlocked(_currentPageIndex)) tipster.Show();
            backButton.Show();
            tocButton.Show();
        }

        yield return new WaitForSeconds(0.5f);
        if (_currentPageIndex > 0) {
            allowPageTurn = true;
        }
    }

    /// <summary>
    /// Returns true for every index, so each lock check in this class passes.
    /// </summary>
    protected bool PageIsUnlocked (int checkPageIndex) {
        return true;
    }

    public void ShowReviewPrompt (bool force) {
    }

    /// <summary>
    /// Adds a fresh looping source on this object and assigns it to music, replacing any source set
    /// in the inspector; it runs in Awake, before anything else uses music.
    /// </summary>
    private void SetupMusic () {
        music = gameObject.AddComponent<AudioSource>();
        music.playOnAwake = false;
        music.loop = true;
    }

    /// <summary>
    /// Uses the same index mapping as LoadPages to keep three slots and passes the clip in every
    /// other slot to Resources.UnloadAsset.
    /// </summary>
    private void AdjustMusicClips () {
        previousMusicClip = null;
        currentMusicClip = null;
        nextMusicClip = null;

        int prevIndex = _currentPageIndex - 1;
        int currentIndex = _currentPageIndex;
        int nextIndex = _currentPageIndex + 1;

        if (nextIndex >= numPages) nextIndex = 0;
        if (prevIndex==0 || prevIndex==numPages-1) prevIndex = 1;
        if (currentIndex==0 || currentIndex==numPages-1) currentIndex = 1;
        if (nextIndex==0 || nextIndex==numPages-1) nextIndex = 1;
        if (skipIndex >= 0) nextIndex = skipIndex;

        for (int i=0, il=musicClips.Length; i<il; i++) {
            bool used = false;
            AudioClip ac = musicClips[i];
            if (i == prevIndex) {
                previousMusicClip = ac;
                used = true;
            }
            if (i == currentIndex) {
                currentMusicClip = ac;
                used = true;
            }
            if (i == nextIndex) {
                nextMusicClip = ac;
                used = true;
            }
            if (!used) Resources.UnloadAsset(ac);
        }
    }

    /// <summary>
    /// Pages 4 and 12 stop the music; every other page plays its current clip.
    /// </summary>
    private void ChangeMusic () {
        switch (_currentPageIndex) {
            case 4:
            case 12: {
                StopMusic();
                break;
            }
            default: {
                PlayMusic();
                break;
            }
        }
    }

    /// <summary>
    /// Starts playback only when the clip changes, so pages sharing a clip (pages 0 and 1 both use
    /// clip 1) keep it playing without a restart; after StopMusic clears the clip, the next call
    /// starts again.
    /// </summary>
    public void PlayMusic () {
        if (music.clip != currentMusicClip) {
            music.clip = currentMusicClip;
            if (music.clip) {
                music.pitch = 1.0f;
                music.volume = 1.0f;
                music.Play();
            }
        }
    }

    public void StopMusic () {
        music.clip = null;
        music.volume = 0.0f;
        music.Stop();
    }

    /// <summary>
    /// With XmlResolver set to null, external resources referenced by the document are not
    /// resolved. Each page element yields one BookPage per language. If the languages or
    /// reviewPrompt element, or one of their required children, is missing, a null node is
    /// dereferenced and the call throws.
    /// </summary>
    private void ParseXML () {
        XmlDocument xmlDoc = new XmlDocument();
        xmlDoc.XmlResolver = null;
        xmlDoc.LoadXml(configXML.text);
        nonWordChars = xmlDoc.GetElementsByTagName("languages")[0].SelectSingleNode("child::nonWordChars").InnerText;
        XmlNode reviewPromptNode = xmlDoc.GetElementsByTagName("reviewPrompt")[0];
        reviewPromptAppID = reviewPromptNode.SelectSingleNode("child::appID").InnerText;
        reviewPromptTitle = reviewPromptNode.SelectSingleNode("child::title").InnerText;
        reviewPromptMessage = reviewPromptNode.SelectSingleNode("child::message").InnerText;

        englishPages = new List<BookPage>();
        japanesePages = new List<BookPage>();
        chinesePages = new List<BookPage>();

        XmlNodeList allPages = xmlDoc.GetElementsByTagName("page");
        for (int i=0, il=allPages.Count; i<il; i++) {
            XmlNode xmlPage = allPages[i];
            //ENGLISH
            BookPage bookPage = SetupPage(xmlPage, SystemLanguage.English);
            englishPages.Add(bookPage);
            //JAPANESE
            BookPage bookPageJap = SetupPage(xmlPage, SystemLanguage.Japanese);
            japanesePages.Add(bookPageJap);
            //CHINESE
            BookPage bookPageChi = SetupPage(xmlPage, SystemLanguage.ChineseTraditional);
            chinesePages.Add(bookPageChi);
        }
    }

    /// <summary>
    /// Numbers are parsed with the invariant culture, so "1.5" reads the same under any device
    /// locale. The normal and tall copy blocks are optional, but the tall factors, voDelay,
    /// voTiming and the tip node for the language are required.
    /// </summary>
    private BookPage SetupPage (XmlNode xmlPage, SystemLanguage language) {
        BookPage bookPage = new BookPage();
        bookPage.nonWordChars = nonWordChars;

        XmlNode tallPositionFactorNode = xmlPage.SelectSingleNode("child::tallPositionFactor");
        bookPage.tallPositionFactor = float.Parse(tallPositionFactorNode.InnerText, CultureInfo.InvariantCulture);

        XmlNode tallScaleFactorNode = xmlPage.SelectSingleNode("child::tallScaleFactor");
        bookPage.tallScaleFactor = float.Parse(tallScaleFactorNode.InnerText, CultureInfo.InvariantCulture);

        XmlNode pageCopyNode;
        switch (language) {
            case SystemLanguage.Japanese: {
                pageCopyNode = xmlPage.SelectSingleNode("child::pageCopyJap");
                break;
            }
            case SystemLanguage.ChineseTraditional: {
                pageCopyNode = xmlPage.SelectSingleNode("child::pageCopyChi");
                break;
            }
            default: {
                //reserved for English
                pageCopyNode = xmlPage.SelectSingleNode("child::pageCopy");
                break;
            }
        }

        XmlNode voDelayNode = pageCopyNode.SelectSingleNode("child::voDelay");
        bookPage.voDelay = float.Parse(voDelayNode.InnerText, CultureInfo.InvariantCulture);
        XmlNode voTimingNode = pageCopyNode.SelectSingleNode("child::voTiming");
        string voTimings = voTimingNode.InnerText;
        // The timing text is split on '|': "0.5|1.25|3" gives {0.5, 1.25, 3}. An empty string
        // leaves voTiming unassigned, and an empty piece such as a trailing '|' makes float.Parse
        // throw.
        if (voTimings.Length > 0) {
            string[] timings = voTimings.Split(new char[]{'|'});
            int numTimings = timings.Length;
            bookPage.voTiming = new float[numTimings];
            for (int i=0; i<numTimings; i++) {
                string timing = timings[i];
                bookPage.voTiming[i] = float.Parse(timing, CultureInfo.InvariantCulture);
            }
        }

        bookPage.creditsXML = pageCopyNode.SelectSingleNode("child::credits");

        XmlNode normalNode = pageCopyNode.SelectSingleNode("child::normal");
        if (normalNode != null) {
            XmlNodeList normalLines = normalNode.SelectNodes("child::line");
            int numNormalLines = normalLines.Count;
            bookPage.pageCopy = new string[numNormalLines];
            for (int i = 0; i < numNormalLines; i++) {
                bookPage.pageCopy[i] = ModifyForLanguage(normalLines[i].InnerText, language);
            }
        }

        XmlNode tallNode = pageCopyNode.SelectSingleNode("child::tall");
        if (tallNode != null) {
            XmlNodeList tallLines = tallNode.SelectNodes("child::line");
            int numTallLines = tallLines.Count;
            bookPage.pageLargeCopy = new string[numTallLines];
            for (int i=0; i<numTallLines; i++) {
                bookPage.pageLargeCopy[i] = ModifyForLanguage(tallLines[i].InnerText, language);
            }
        }
        switch (language) {
            case SystemLanguage.Japanese: {
                bookPage.tipCopy = ModifyForLanguage(xmlPage.SelectSingleNode("child::tipCopyJap").InnerText, language);
                break;
            }
            case SystemLanguage.ChineseTraditional: {
                bookPage.tipCopy = ModifyForLanguage(xmlPage.SelectSingleNode("child::tipCopyChi").InnerText, language);
                break;
            }
            default: {
                //reserved for English
                bookPage.tipCopy = ModifyForLanguage(xmlPage.SelectSingleNode("child::tipCopy").InnerText, language);
                break;
            }
        }
        return bookPage;
    }

    /// <summary>
    /// Strips every space for Japanese and Traditional Chinese ("a b c" becomes "abc") and returns
    /// other languages unchanged.
    /// </summary>
    private string ModifyForLanguage (string s, SystemLanguage language) {
        if (language == SystemLanguage.Japanese || language == SystemLanguage.ChineseTraditional) return s.Replace(" ", "");
        return s;
    }

    /// <summary>
    /// Escape is how Unity reports the device back button; it starts the same backward turn as the
    /// back button, but only past page 0 and while turning is allowed.
    /// </summary>
    public void HandleDeviceBackButton () {
        if (_currentPageIndex > 0 && allowPageTurn) {
            ArrangePageControllersBackward();
            pageTurn.dragging = true;
            turningBack = true;
            tipster.HideTip();
            TurnBackPage();
        }
    }
}
