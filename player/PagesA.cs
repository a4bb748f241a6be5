// Scene builders for the title page and pages 1..9 (what each scene and its prefabs would set).
using UnityEngine;

public static partial class PageKit
{
    /// <summary>
    /// Order matters: index 0 (english) becomes the sprite's own name and the one shown first, and
    /// indices 1 and 2 are only added to its collection.
    /// </summary>
    static readonly string[] Langs = { "english", "japanese", "chinese" };

    /// <summary>
    /// Builds one name per language in Langs order. For example, "read" gives read_english,
    /// read_japanese and read_chinese. The fixed length 3 must match Langs.
    /// </summary>
    static string[] LangNames(string stem)
    {
        var a = new string[3];
        for (int i = 0; i < 3; i++) a[i] = stem + "_" + Langs[i];
        return a;
    }

    /// <summary>
    /// The GameObject and the shown sprite take the english name. The other two names go into the
    /// same placeholder collection, so SetSprite can switch to them later without a new collection.
    /// </summary>
    static tk2dSprite LangSprite(string stem, Transform parent, float x, float y, float w, float h)
    {
        var n = LangNames(stem);
        return Sprite(n[0], parent, x, y, w, h, n[1], n[2]);
    }

    /// <summary>
    /// Same as LangSprite but as a tk2dButton. Button sets the up, down and pressed sprite names
    /// all to the english one.
    /// </summary>
    static tk2dButton LangButton(string stem, Transform parent, float x, float y, float w, float h, GameObject target, string message, Camera cam)
    {
        var n = LangNames(stem);
        return Button(n[0], parent, x, y, w, h, target, message, cam, n[1], n[2]);
    }

    // Title: layout (title sprites, read-to-me, read, written-by, music-by buttons, language menu)
    // moved to mid screen by the controller; InfoMenu and the privacy text view beside pageElements.
    static void Page0()
    {
        // Every later step hangs objects under the controller's root or its pageCamera, so Page
        // must run first.
        var c = Page<Page0Controller>(0);
        var root = c.gameObject;
        // The page's own camera. Every button on this page is hit-tested through it.
        var cam = c.pageCamera.GetComponent<Camera>();
        // Layout sits at page centre (768, 1024), so child offsets are relative to it. For
        // example, read_to_me at y -300 lands at page y 724.
        var layout = Go("layout", root.transform, W / 2, H / 2).transform;
        c.langGirlRobot = LangSprite("the_girl_robot", layout, 0, 700, 900, 150);
        c.langJubitron = LangSprite("jubitron", layout, 0, 520, 900, 150);
        c.langLittlePicnic = LangSprite("lovely_picnic", layout, 0, 340, 900, 150);
        c.langReadToButton = LangButton("read_to_me", layout, 0, -300, 600, 150, root, "StartReadingTo", cam);
        c.langReadButton = LangButton("read", layout, 0, -500, 600, 150, root, "StartReading", cam);
        c.langWrittenByButton = LangButton("written_by", layout, -400, -850, 500, 100, root, "HandleRandyButton", cam);
        c.langMusicByButton = LangButton("music_by", layout, 400, -850, 500, 100, root, "HandleDaddyButton", cam);
        // Button builds its tk2dButton on the GameObject that Sprite created, so GetComponent
        // returns that same sprite for the controller to swap languages on.
        c.langReadTo = c.langReadToButton.GetComponent<tk2dSprite>();
        c.langRead = c.langReadButton.GetComponent<tk2dSprite>();
        c.langWrittenBy = c.langWrittenByButton.GetComponent<tk2dSprite>();
        c.langMusicBy = c.langMusicByButton.GetComponent<tk2dSprite>();

        // Flags step 110 right and 130 up from the english flag at the menu origin (600, 560 in
        // layout space).
        var menuGo = Go("languageMenu", layout, 600, 560);
        var menu = menuGo.AddComponent<LanguageMenu>();
        // Each flag targets the menu's own GameObject, so the tap message reaches LanguageMenu's
        // handler.
        menu.englishButton = Button("flag_english", menuGo.transform, 0, 0, 100, 100, menuGo, "HandleEnglishButton", cam);
        menu.japaneseButton = Button("flag_japanese", menuGo.transform, 110, 130, 100, 100, menuGo, "HandleJapaneseButton", cam);
        menu.chineseButton = Button("flag_chinese", menuGo.transform, 110, 260, 100, 100, menuGo, "HandleChineseButton", cam);
        c.languageMenu = menu;
        // These 2 s clips are set before Finish. FillClips only fills empty fields, so it keeps
        // them.
        c.randyClip = Clip("randyClip", 2f);
        c.daddyClip = Clip("daddyClip", 2f);

        var infoGo = Go("infoMenu", root.transform);
        var info = infoGo.AddComponent<InfoMenu>();
        // A full-page W x H collider centred on the page at z -5, 10 deep as Box defaults.
        var blocker = Go("blocker", infoGo.transform, W / 2, H / 2, -5);
        info.blocker = Box(blocker, W, H);
        info.moreAppsButton = Button("more_apps", infoGo.transform, 120, 100, 200, 120, infoGo, "HandleMoreAppsButton", cam).gameObject;
        // Near the top left corner, 240 below the page top. The "i" label is a child, so it moves
        // with the sprite.
        var infoButton = Sprite("info", infoGo.transform, 80, H - 240, 80, 80);
        Text("label", infoButton.transform, -10, 20, "i");
        info.infoButton = infoButton.transform;

        var privGo = Go("privacy", root.transform);
        var priv = privGo.AddComponent<NativeTextView>();
        priv.textFile = new TextAsset("Privacy: this placeholder book collects no personal data.");
        priv.referenceCamera = cam;
        // Anchors in page space, 100 in from the left and right edges and 300 from the top and
        // bottom.
        priv.upperLeftAnchor = Go("upperLeft", privGo.transform, 100, H - 300).transform;
        priv.lowerRightAnchor = Go("lowerRight", privGo.transform, W - 100, 300).transform;
        // A second full-page collider at z -6, one unit in front of the info blocker.
        priv.blocker = Box(Go("blocker", privGo.transform, W / 2, H / 2, -6), W, H);
        // In front of its own blocker (z -11..-1), so it still hides the view.
        Button("privacy_button", privGo.transform, 360, 100, 200, 120, privGo, "Toggle", cam).transform.Translate(0, 0, -12);
        info.privacyTextView = priv;
        // Replaces any AudioClip field still empty with a placeholder clip named after the field,
        // and any empty public clip array with three clips.
        Finish(c);
    }

    // Page 1: drag in a circle over the ground.
    static void Page1()
    {
        var c = Page<Page1Controller>(1);
        // Pad 100 grows the ground's rect by 100 on every side. At scale 1 the 100 x 100
        // placeholder becomes 300 x 300 around its pose position.
        c.interactionBounds = new[] { Over(1, "ground", 100) };
        Finish(c);
    }

    // Page 2: olive jar; olives fall in the simulation, the lid hinges open.
    static void Page2()
    {
        var c = Page<Page2Controller>(2);
        // An empty child named "simulation" under the character, so it moves with the character.
        Go("simulation", c.spiffyAnimation.transform);
        // Must come after Page has added the SpiffyAnimation, so the CharacterColliders Awake
        // finds lidbg among its sprites.
        Colliders(c.spiffyAnimation, "lidbg");
        c.gameObject.AddComponent<DragRigidBody>();
        // A null parent keeps the template at scene root. The 60 x 60 body box matches the 60 x 60
        // sprite.
        var olive = Sprite("olivePrefab", null, 0, 0, 60, 60);
        olive.gameObject.AddComponent<Rigidbody>();
        Box(olive.gameObject, 60, 60);
        olive.gameObject.AddComponent<Olive>();
        c.olivePrefab = Prefab(olive.gameObject);
        // An empty root with one 500 x 80 child sprite named "Sprite".
        var lid = Go("lidPrefab", null);
        Sprite("Sprite", lid.transform, 0, 0, 500, 80);
        c.lidPrefab = Prefab(lid);
        Finish(c);
    }

    // Page 3: three cake layers, hot spots top, middle, bottom.
    static void Page3()
    {
        var c = Page<Page3Controller>(3);
        c.starPrefab = Prefab(Sprite("star", null, 0, 0, 80, 80).gameObject);
        // Index order is top, middle, bottom, so index 0 is the top layer's hot spot.
        c.interactionBounds = new[] { Over(3, "caketop"), Over(3, "cakemiddle"), Over(3, "cakebottom") };
        Finish(c);
    }

    // Page 4: cheese cut by swipes; slices fly off left and right.
    static void Page4()
    {
        var c = Page<Page4Controller>(4);
        // One clip of four 120 x 60 frames, named leftSlice_c0_f0..leftSlice_c0_f3. Prefab<T>
        // marks the GameObject and returns the animated sprite.
        c.leftSlicePrefab = Prefab(Animated("leftSlice", null, 0, 0, 4, 1, 120, 60));
        c.rightSlicePrefab = Prefab(Animated("rightSlice", null, 0, 0, 4, 1, 120, 60));
        c.interactionBounds = new[] { Over(4, "cheesereducing") };
        Finish(c);
    }

    // Page 5: drag the wing up and down to strum; notes float up.
    static void Page5()
    {
        var c = Page<Page5Controller>(5);
        // Nine 0.5 s clips named chord0..chord8. They are set before Finish, so they are not
        // replaced.
        c.chords = Clips("chord", 9);
        c.notePrefabs = new GameObject[3];
        // Three separate 50 x 70 templates, note0..note2.
        for (int i = 0; i < 3; i++) c.notePrefabs[i] = Prefab(Sprite("note" + i, null, 0, 0, 50, 70).gameObject);
        c.interactionBounds = new[] { Over(5, "wing", 50) };
        Finish(c);
    }

    // Page 6: drag the plant up and down.
    static void Page6()
    {
        var c = Page<Page6Controller>(6);
        c.interactionBounds = new[] { Over(6, "plant") };
        Finish(c);
    }

    // Page 7: the start circle on the chainsaw, cheese chunks spray.
    static void Page7()
    {
        var c = Page<Page7Controller>(7);
        c.cheeseChunkPrefab = Prefab(Sprite("cheeseChunk", null, 0, 0, 60, 60).gameObject);
        c.interactionBounds = new[] { Over(7, "startcircle") };
        Finish(c);
    }

    /// <summary>
    /// Each call builds a fresh template, so every page that uses it gets its own. The explosion
    /// has 3 clips of 4 frames, which makes 12 sprites from explosion_c0_f0 to explosion_c2_f3.
    /// </summary>
    static RainDrop RainDropPrefab()
    {
        var go = Go("rainDropPrefab", null);
        Sprite("rainDrop", go.transform, 0, 0, 30, 40);
        Animated("explosion", go.transform, 0, 0, 4, 3, 60, 60);
        var rb = go.AddComponent<Rigidbody>();
        // With gravity off, the Rigidbody does not pull the drop down on its own.
        rb.useGravity = false;
        var b = Box(go, 30, 40);
        // As a trigger, the box reports overlaps as trigger events instead of colliding
        // physically.
        b.isTrigger = true;
        return Prefab(go.AddComponent<RainDrop>());
    }

    static RainRipple RainRipplePrefab()
    {
        var go = Go("rainRipplePrefab", null);
        // One clip of five 120 x 40 frames.
        Animated("ripple", go.transform, 0, 0, 5, 1, 120, 40);
        return Prefab(go.AddComponent<RainRipple>());
    }

    // Page 8: three squeezable rain clouds over the umbrella and puddle.
    static void Page8()
    {
        var c = Page<Page8Controller>(8);
        c.rainDropPrefab = RainDropPrefab();
        c.rainRipplePrefab = RainRipplePrefab();
        // Cloud rects in order cloud1, cloud2, cloud3, giving indices 0..2.
        c.interactionBounds = new[] { Over(8, "cloud1"), Over(8, "cloud2"), Over(8, "cloud3") };
        Finish(c);
    }

    // Page 9: one cloud whose falling drops pop when tapped.
    static void Page9()
    {
        var c = Page<Page9Controller>(9);
        c.rainDropPrefab = RainDropPrefab();
        c.rainRipplePrefab = RainRipplePrefab();
        c.interactionBounds = new[] { Over(9, "cloud") };
        Finish(c);
    }
}
