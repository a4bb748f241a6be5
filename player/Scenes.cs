// The scenes Unity would load from files (Splash, SplashScreen, Main, ParentGate, Debugger), built as
// the scene and prefab files would set them: objects named as the scripts look them up, fields wired.
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using static PageKit;

/// <summary>
/// Builds the non-page scenes. Register maps each name to a builder that Host.LoadScene runs.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Handed to the more-apps init component as CurrentGameName.
    /// </summary>
    public const string GameName = "Picture Book";

    public static void Register()
    {
        Host.RegisterScene("Splash", Splash);
        Host.RegisterScene("SplashScreen", SplashScreenScene);
        Host.RegisterScene("Main", MainScene);
        Host.RegisterScene("ParentGate", ParentGateScene);
        Host.RegisterScene("Debugger", Debugger);
        RegisterPages();
    }

    /// <summary>
    /// Screen size as set by Host.SetScreen, unlike the fixed W x H page size. The splash, TOC and
    /// more-apps layouts use these.
    /// </summary>
    static float SW { get { return Screen.width; } }
    static float SH { get { return Screen.height; } }

    // A tk2d camera; with layers given it renders (and tk2d input sees through it) only those layers.
    public static Camera Cam(string name, Transform parent, float x = 0, float y = 0, float z = -200, params string[] layers)
    {
        var go = Go(name, parent, x, y, z);
        var c = go.AddComponent<Camera>();
        // Clearing the mask first means only the listed layers render. With no layers the camera
        // keeps its default mask.
        if (layers.Length > 0) c.cullingMask = 0;
        foreach (var l in layers) c.cullingMask |= 1 << LayerMask.NameToLayer(l);
        var tk = go.AddComponent<tk2dCamera>();
        tk.nativeResolutionWidth = (int)W;
        tk.nativeResolutionHeight = (int)H;
        return c;
    }

    /// <summary>
    /// Reads a file under the assets root into a TextAsset when the scene is built.
    /// </summary>
    static TextAsset Asset(string relative)
    {
        return new TextAsset(File.ReadAllText(Path.Combine(Host.AssetsRoot, relative)));
    }

    // ---- Splash: the logo sequence, then Main ----
    static void Splash()
    {
        var cam = Cam("SplashCam", null, 0, 0, -10);
        cam.gameObject.AddComponent<SplashCam>();
        // The logo's x is tweened to -50 around the screen centre.
        var root = Go("SplashAnimation", Go("Center", null, SW / 2, SH / 2).transform);
        var sa = root.AddComponent<SplashAnimation>();
        sa.CuriousCenter = Sprite("CuriousCenter", root.transform, 0, 0, 300, 300).transform;
        sa.CuriousLeft = Sprite("CuriousLeft", root.transform, -250, 0, 200, 300).transform;
        sa.CuriousRightTop = Sprite("CuriousRightTop", root.transform, 250, 80, 200, 140).transform;
        sa.CuriousRightBottom = Sprite("CuriousRightBottom", root.transform, 250, -80, 200, 140).transform;
        // The animated left piece: CuriousLeft itself is hidden by Start, its animation plays beside it.
        var left = Animated("CuriousLeftAnimation", root.transform, -250, 0, 12, 1, 200, 300);
        // The animator plays left.anim, whose one clip has 12 frames.
        var animator = left.gameObject.AddComponent<tk2dSpriteAnimator>();
        animator.Library = left.anim;
        animator.DefaultClipId = 0;
        sa.CuriousLeftAnimation = animator;
    }

    // ---- SplashScreen: one sprite that fades after its delay, then Main ----
    static void SplashScreenScene()
    {
        Cam("Camera", null, 0, 0, -10);
        var s = Sprite("SplashScreen", null, SW / 2, SH / 2, SW, SH);
        s.gameObject.AddComponent<SplashScreen>();
    }

    // ---- Main: the book ----
    static void MainScene()
    {
        var book = new GameObject("BookController").AddComponent<BookController>();
        // Config.xml is read into the book's configXML when the scene is built.
        book.configXML = Asset("Config.xml");

        // Page turn: cameras A (current page), B (the turning leaf), C (the page under it).
        var pt = Go("PageTurn", null).AddComponent<PageTurn>();
        var t = pt.transform;
        var a = Go("A", t); var b = Go("B", t); var c = Go("C", t);
        // Only camera A carries the MainCamera tag, so Camera.main resolves to the current-page
        // camera.
        pt.pageACamera = Cam("Camera", a.transform, 0, 0, -200, "PageA"); pt.pageACamera.gameObject.tag = "MainCamera";
        pt.pageBCamera = Cam("Camera", b.transform, 0, 0, -200, "PageB");
        pt.pageCCamera = Cam("Camera", c.transform, 0, 0, -200, "PageC");
        pt.pageACamera2D = pt.pageACamera.GetComponent<tk2dCamera>();
        pt.pageBCamera2D = pt.pageBCamera.GetComponent<tk2dCamera>();
        pt.pageCCamera2D = pt.pageCCamera.GetComponent<tk2dCamera>();
        // Nesting is pageBHolder > pageBInnerHolder > pageB. The shadow and main mask sit on the
        // holder, and the bottom and left masks, back and border sit on pageB.
        var bHolder = Go("pageBHolder", b.transform);
        var inner = Go("pageBInnerHolder", bHolder.transform);
        var pageB = Go("pageB", inner.transform);
        // A 60 tall, half-transparent black strip.
        Sliced("shadow", bHolder.transform, W, 60).color = new Color(0, 0, 0, 0.5f);
        var m1 = Sliced("pageBMaskMain", bHolder.transform, W, H);
        var m2 = Sliced("pageBMaskBottom", pageB.transform, W, H);
        var m3 = Sliced("pageBMaskLeft", pageB.transform, W, H);
        Sliced("pageBack", pageB.transform, W, H);
        Sliced("pageBorder", pageB.transform, W, H);
        var cHolder = Go("pageCMaskHolder", c.transform);
        var m4 = Sliced("pageCMaskMain", cHolder.transform, W, H);
        Sliced("shadow", cHolder.transform, W, 60).color = new Color(0, 0, 0, 0.5f);
        // Mask order is holder main, pageB bottom, pageB left, then C's main.
        pt.masks = new tk2dBaseSprite[] { m1, m2, m3, m4 };
        pt.maskMaterial = new Material(Shader.Find("Mask"));
        pt.turnClip = Clip("turnClip", 1f);
        // Runs after all their children exist, since SetLayer only covers the transforms present
        // at call time.
        SetLayer(b, "PageB"); SetLayer(c, "PageC");

        // The three page holders BookController parents the loaded pages to.
        book.previousPageHolder = Go("PreviousPageHolder", null).transform;
        book.currentPageHolder = Go("CurrentPageHolder", null).transform;
        book.nextPageHolder = Go("NextPageHolder", null).transform;
        book.pageTurn = pt;

        book.tableOfContents = TableOfContentsUI(book);
        book.tipster = TipsterUI(pt.pageACamera);
        // Back at 168 and TOC at 318 below the screen top, 150 apart.
        book.backButton = BackButtonUI("BackButton", SH - 168, "back_button");
        book.tocButton = BackButtonUI("TOCButton", SH - 318, "toc_button");

        // The white splash that fades once the title page has loaded.
        var splash = Go("Splash", null);
        Cam("Camera", splash.transform, 0, 0, -200, "Splash");
        // The white box at z -150 sits 50 in front of this camera's z -200 position.
        var box = Go("whiteBox", splash.transform, 0, 0, -150);
        var white = Sliced("white", box.transform, W, H);
        white.transform.localPosition = Vector3.zero;
        white.color = Color.white;
        SetLayer(splash, "Splash");
        splash.AddComponent<Splash>();
        book.splash = splash;

        // Analytics, kept across scenes, with its service prefab.
        var gaPrefab = Go("GAv3", null).AddComponent<GoogleAnalyticsV3>();
        // Marked as a template before the manager gets it as its prefab reference.
        Host.MarkPrefab(gaPrefab.gameObject);
        Go("AnalyticsManager", null).AddComponent<AnalyticsManager>().googleAnalyticsPrefab = gaPrefab;

        var init = Go("CuriousMoreApps_Init", null).AddComponent<CuriousMoreApps_Init>();
        init.CurrentGameName = GameName;
        // A fixed z depth of -500 for the more-apps init's colliders.
        init.ColliderDepth = -500;
        init.moreAppsPrefab = MoreAppsPanel();
    }

    public static void SetLayer(GameObject go, string layer)
    {
        // Covers go itself and every descendant that exists now.
        int l = LayerMask.NameToLayer(layer);
        foreach (var tr in go.GetComponentsInChildren<Transform>()) tr.gameObject.layer = l;
    }

    static TableOfContents TableOfContentsUI(BookController book)
    {
        // Its own camera: the TOC slides in from the left while the page cameras move aside.
        Cam("TOCCamera", null, 0, 0, -200, "TOC");
        var toc = Go("TableOfContents", null).AddComponent<TableOfContents>();
        toc.bookController = book;
        // Item 0 centred 185 below the top of the 310 wide panel; scrolling moves Content up.
        var area = Go("ScrollArea", toc.transform, -155, SH - 185, -10);
        toc.scrollArea = area.AddComponent<tk2dUIScrollableArea>();
        var content = Go("Content", area.transform);
        toc.scrollArea.contentContainer = content;
        toc.contentHolder = content.transform;
        // Area y SH-185 plus 185-SH/2 puts the scrollbar at SH/2, the screen's vertical middle,
        // 145 right of the panel centre.
        toc.scrollArea.scrollBar = Go("ScrollBar", area.transform, 145, 185 - SH / 2).AddComponent<tk2dUIScrollbar>();

        var item = Go("toc_item", null);
        var ti = item.AddComponent<TableOfContentsItem>();
        // Twenty thumbnail sprite names, toc_thumb_0..toc_thumb_19, at 233 x 309 each.
        var names = new string[20];
        for (int i = 0; i < 20; i++) names[i] = "toc_thumb_" + i;
        var thumbGo = Go("thumb", item.transform);
        ti.thumb = tk2dBaseSprite.AddComponent<tk2dSprite>(thumbGo, Collection(names, 233, 309), 0);
        // The border is 253 x 329, 10 larger than the thumb on every side.
        ti.border = Sliced("border", item.transform, 253, 329);
        ti.border.transform.localPosition = Vector3.zero;
        ti.loadingIndicator = Sliced("loading", item.transform, 233, 69);
        // Placed 120 below the item centre and one unit in front of it.
        ti.loadingIndicator.transform.localPosition = new Vector3(0, -120, -1);
        foreach (var lang in new[] { "English", "Japanese", "Chinese" })
            Text(lang, ti.loadingIndicator.transform, 0, 0, lang == "English" ? "Loading" : lang == "Japanese" ? "よみこみちゅう" : "載入中");
        item.AddComponent<tk2dUIItem>();
        // The tap area of 280 x 360 is larger than the 253 x 329 border.
        Box(item, 280, 360);
        SetLayer(item, "TOC");
        // Marked after SetLayer, so clones carry the TOC layer.
        Host.MarkPrefab(item);
        toc.itemPrefab = ti;

        // Taps on the page beside the open TOC close it.
        var blocker = Go("Blocker", toc.transform, W / 2, SH / 2, 0);
        Box(blocker, W, SH);
        toc.blockerButton = blocker.AddComponent<tk2dUIItem>();
        // Runs last so ScrollArea, Content, ScrollBar and Blocker all move to the TOC layer.
        SetLayer(toc.gameObject, "TOC");
        return toc;
    }

    static Tipster TipsterUI(Camera cam)
    {
        var tip = Go("Tipster", null, 0, -235, -90).AddComponent<Tipster>();
        var tr = tip.transform;
        tip.bubble = Sliced("bubble", tr, 220, 160);
        // Offset (110, 80) from the Tipster origin, one unit behind it.
        tip.bubble.transform.localPosition = new Vector3(110, 80, 1);
        tip.closeButton = Sprite("closeButton", tr, 40, 120, 60, 60);
        tip.tipText = Text("tipText", tr, 160, 80, "?");
        tip.hitButton = Sliced("hitButton", tr, 160, 160);
        tip.hitButton.transform.localPosition = Vector3.zero;
        // The hit area spans 0..160 from the Tipster origin and grows to the right with the tip.
        var hb = tip.hitButton.gameObject;
        Box(hb, 160, 160).center = new Vector3(80, 80, 0);
        // A tap sends ToggleTip to the Tipster through the current-page camera passed in.
        var btn = hb.AddComponent<tk2dButton>();
        btn.targetObject = tip.gameObject;
        btn.messageName = "ToggleTip";
        btn.viewCamera = cam;
        tip.openClip = Clip("openClip");
        tip.closeClip = Clip("closeClip");
        return tip;
    }

    static BackButton BackButtonUI(string name, float y, string sprite)
    {
        // The root is at x -200 and the sprite 110 right of it. Its centre is at x -90, so the 110
        // wide art spans -145..-35.
        var go = Go(name, null, -200, y, -100);
        Sprite(sprite, go.transform, 110, 0, 110, 160);
        return go.AddComponent<BackButton>();
    }

    // ---- the more-apps panel prefab (a screen-space UI; one UI unit is one screen pixel) ----
    static RectTransform Rt(string name, Transform parent, float x, float y, float w, float h)
    {
        // SetParent with worldPositionStays false keeps the local size and position values given
        // here.
        var go = new GameObject(name);
        var rt = go.AddComponent<RectTransform>();
        if (parent != null) rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(w, h);
        // A new RectTransform anchors at its parent's centre, so x, y are offsets from that
        // centre.
        rt.anchoredPosition = new Vector2(x, y);
        return rt;
    }

    static Image Img(string name, Transform parent, float x, float y, float w, float h, Color col)
    {
        var img = Rt(name, parent, x, y, w, h).gameObject.AddComponent<Image>();
        img.color = col;
        return img;
    }

    static CuriousMoreApps MoreAppsPanel()
    {
        // Screen-sized and centred at (SW/2, SH/2). With no parent, that is its position.
        var root = Rt("CuriousMoreApps", null, SW / 2, SH / 2, SW, SH);
        var m = root.gameObject.AddComponent<CuriousMoreApps>();
        m.BG = Img("BG", root, 0, 0, SW, SH, Color.white);
        // Centred SH/4 below the middle and SH/2 tall, so it covers the lower half of the screen.
        m.FG = Img("FG", root, 0, -SH / 4, SW, SH / 2, Color.white);
        // Content hangs from the top centre (SetupCards places it 825 or 925 below it).
        m.Content = Rt("Content", Rt("Top", root, 0, SH / 2, SW, 0), 0, -825, SW, 800);
        m.Loader = Img("Loader", root, 0, 0, 200, 200, Color.white);
        var card = Img("Card", null, 0, 0, 1024, 768, Color.white);
        card.material = new Material(Shader.Find("UI/Default"));
        card.gameObject.AddComponent<Button>();
        Img("Overlay", card.transform, 0, 0, 1024, 768, new Color(0, 0, 0, 0));
        Host.MarkPrefab(card.gameObject);
        m.CardPrefab = card.gameObject;
        m.Buttons = new System.Collections.Generic.List<Button>();
        var names = new[] { "CloseButton", "FacebookButton", "TwitterButton", "InstagramButton", "WebsiteButton", "AllAppsButton", "SubscribeButton" };
        // Two empty full-screen rows, one per social-row layout.
        m.HotSwap = new GameObject[2];
        for (int k = 0; k < 2; k++)
        {
            // Two layouts of the social row: regular and slim screens.
            var row = Rt(k == 0 ? "Regular" : "Slim", root, 0, 0, SW, SH);
            m.HotSwap[k] = row.gameObject;
        }
        // Centred 100 in from the right and top edges.
        m.Buttons.Add(Img("CloseButton", root, SW / 2 - 100, SH / 2 - 100, 160, 160, Color.white).gameObject.AddComponent<Button>());
        // Centres step 256 from 128 in from the left, 350 above the bottom. On a 1536 screen,
        // button i=6 centres 1408 from the left.
        for (int i = 1; i < names.Length; i++)
            m.Buttons.Add(Img(names[i], root, -SW / 2 + 128 + (i - 1) * 256, -SH / 2 + 350, 200, 200, Color.white).gameObject.AddComponent<Button>());
        // Marked last, after every child and button exists.
        Host.MarkPrefab(root.gameObject);
        return m;
    }

    // ---- ParentGate (for --scene): four knobs spelling a birth year ----
    static void ParentGateScene()
    {
        var cam = Cam("Camera", null, 0, 0, -10);
        var gate = Go("ParentGate", null).AddComponent<ParentGate>();
        var langs = new[] { "english", "japanese", "chinese" };
        // Appends each language to the prefix. For example, "parent_ask_" gives parent_ask_english
        // first, which is the sprite shown.
        Func<string, string[]> all = p => Array.ConvertAll(langs, l => p + l);
        gate.ask = tk2dBaseSprite.AddComponent<tk2dSprite>(Go("ask", gate.transform, W / 2, 1700), Collection(all("parent_ask_"), 1000, 150), 0);
        gate.instruct = tk2dBaseSprite.AddComponent<tk2dSprite>(Go("instruct", gate.transform, W / 2, 1450), Collection(all("parent_instruct_"), 1000, 150), 0);
        gate.knobs = new Knob[4];
        for (int i = 0; i < 4; i++)
        {
            // Knobs sit at x 468, 668, 868 and 1068. Their midpoint is 768, which is W/2.
            var k = Go("Knob" + i, gate.transform, 468 + 200 * i, 1024).AddComponent<Knob>();
            k.cam = cam;
            k.knob = Sprite("knob", k.transform, 0, 0, 160, 160).transform;
            // Each knob starts out showing the digit "5".
            k.text = Text("digit", k.transform, 0, 0, "5");
            gate.knobs[i] = k;
        }
        var cta = Go("CallToAction", gate.transform, W / 2, 500);
        gate.buy = tk2dBaseSprite.AddComponent<tk2dSprite>(Go("buy", cta.transform, 0, 0), Collection(all("parent_buy_"), 600, 200), 0);
        gate.priceText = Text("price", cta.transform, 0, -150, "$0.99");
        // Status reports this object's activeInHierarchy as buy=shown or hidden.
        gate.callToAction = cta;
    }

    // ---- Debugger (for --scene): page 1's character (it has groups) with the animation debugger attached ----
    static void Debugger()
    {
        Cam("Camera", null, 0, 0, -10);
        // Loads Page1.xml and places the character at (0, H) with no parent.
        var character = Character(1, null);
        // Added after the SpiffyAnimation, so it finds that component on the same GameObject.
        character.gameObject.AddComponent<SpiffyAnimationDebugger>();
    }
}
