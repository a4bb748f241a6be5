// Page scene building helpers shared by PagesA (Page0..9) and PagesB (Page10..19).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml;
using UnityEngine;

public static partial class PageKit
{
    public const float W = 1536, H = 2048;
    public const float SpriteSize = 100;
    public const float CameraZ = -100;

    public static void RegisterPages()
    {
        Action[] b = { Page0, Page1, Page2, Page3, Page4, Page5, Page6, Page7, Page8, Page9,
            Page10, Page11, Page12, Page13, Page14, Page15, Page16, Page17, Page18, Page19 };
        for (int i = 0; i < b.Length; i++) Host.RegisterScene("Page" + i, b[i]);
    }

    // The page root "PageN" with its controller, pageElements (pageCamera, pageBackground, pageBorder),
    // the text layout parts and, for pages 1..18, the SpiffyAnimation of assets/Characters/PageN.xml.
    public static T Page<T>(int n) where T : PageController
    {
        var root = new GameObject("Page" + n);
        var c = root.AddComponent<T>();
        var elements = Go("pageElements", root.transform);
        c.pageElements = elements.transform;
        var camGo = Go("pageCamera", elements.transform, 0, 0, CameraZ);
        camGo.AddComponent<Camera>();
        var tk = camGo.AddComponent<tk2dCamera>();
        tk.nativeResolutionWidth = (int)W;
        tk.nativeResolutionHeight = (int)H;
        c.pageCamera = tk;
        Sliced("pageBackground", elements.transform, W, H);
        Sliced("pageBorder", elements.transform, W, H);
        Go("pageText", elements.transform, 80, H - 60, -1);
        c.wordPrefab = WordPrefab();
        if (n >= 1 && n <= 18) c.spiffyAnimation = Character(n, elements.transform);
        c.voClip = Clip("voClip", 6f); // longer than the last word timing of any page (5.2 s)
        c.interactionBounds = new Rect[0];
        return c;
    }

    // The word template LayoutText clones: a tk2dTextMesh with its WordButton.
    public static WordButton WordPrefab()
    {
        var go = new GameObject("word");
        go.AddComponent<tk2dTextMesh>();
        var w = go.AddComponent<WordButton>();
        w.normalColor = new Color(0, 0, 0, 1);
        w.highlightColor = new Color(0.2f, 0.5f, 1f, 1);
        w.missingColor = new Color(1, 0, 0, 1);
        return Prefab(w);
    }

    // Gives the named character sprites a BoxCollider the size of their art, as a collection whose
    // definitions carry box colliders would (added after the SpiffyAnimation, so it awakes after it).
    public static void Colliders(SpiffyAnimation sa, params string[] sprites)
    {
        sa.gameObject.AddComponent<CharacterColliders>().sprites = sprites;
    }

    // Call at the end of a page builder: placeholder clips for every AudioClip field still empty.
    public static void Finish(MonoBehaviour c, int arrayLength = 3) { FillClips(c, arrayLength); }

    public static GameObject Go(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.parent = parent;
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    // Placeholder collection: one blank w x h rectangle per name.
    public static tk2dSpriteCollectionData Collection(string[] names, float w = SpriteSize, float h = SpriteSize)
    {
        return tk2dSpriteCollectionData.Create(names.Length > 0 ? names[0] : "collection", names, w, h);
    }

    // A tk2dSprite showing `name` (other names may be set later with SetSprite).
    public static tk2dSprite Sprite(string name, Transform parent, float x, float y, float w = SpriteSize, float h = SpriteSize, params string[] more)
    {
        var go = Go(name, parent, x, y);
        var names = new List<string> { name };
        names.AddRange(more);
        return tk2dBaseSprite.AddComponent<tk2dSprite>(go, Collection(names.ToArray(), w, h), 0);
    }

    public static tk2dSlicedSprite Sliced(string name, Transform parent, float w, float h)
    {
        var go = Go(name, parent, 0, 0, 1);
        var s = tk2dBaseSprite.AddComponent<tk2dSlicedSprite>(go, Collection(new[] { name }), 0);
        s.dimensions = new Vector2(w, h);
        return s;
    }

    // An animated sprite with `clips` clips of `frames` frames each (named name_cK_fI).
    public static tk2dAnimatedSprite Animated(string name, Transform parent, float x, float y, int frames, int clips = 1, float w = SpriteSize, float h = SpriteSize)
    {
        var go = Go(name, parent, x, y);
        var names = new List<string>();
        for (int k = 0; k < clips; k++) for (int i = 0; i < frames; i++) names.Add(name + "_c" + k + "_f" + i);
        var coll = Collection(names.ToArray(), w, h);
        var anim = go.AddComponent<tk2dSpriteAnimation>();
        anim.clips = new tk2dSpriteAnimationClip[clips];
        for (int k = 0; k < clips; k++)
        {
            var clip = new tk2dSpriteAnimationClip { name = name + k, fps = 30, wrapMode = tk2dSpriteAnimationClip.WrapMode.Once };
            clip.frames = new tk2dSpriteAnimationFrame[frames];
            for (int i = 0; i < frames; i++)
                clip.frames[i] = new tk2dSpriteAnimationFrame { spriteCollection = coll, spriteId = k * frames + i };
            anim.clips[k] = clip;
        }
        var s = tk2dBaseSprite.AddComponent<tk2dAnimatedSprite>(go, coll, 0);
        s.anim = anim;
        s.clipId = 0;
        return s;
    }

    public static BoxCollider Box(GameObject go, float w, float h, float d = 10)
    {
        var b = go.AddComponent<BoxCollider>();
        b.size = new Vector3(w, h, d);
        return b;
    }

    public static T Prefab<T>(T c) where T : Component { Host.MarkPrefab(c.gameObject); return c; }
    public static GameObject Prefab(GameObject go) { Host.MarkPrefab(go); return go; }

    public static AudioClip Clip(string name, float seconds = 0.5f)
    {
        return AudioClip.Create(name, (int)(44100 * seconds), 1, 44100, false);
    }

    public static AudioClip[] Clips(string name, int n, float seconds = 0.5f)
    {
        var a = new AudioClip[n];
        for (int i = 0; i < n; i++) a[i] = Clip(name + i, seconds);
        return a;
    }

    // Fills every empty AudioClip field (and empty AudioClip[] field, with arrayLength clips) with
    // placeholder clips named after the field.
    public static void FillClips(object c, int arrayLength = 3)
    {
        for (var t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
            {
                if (f.FieldType == typeof(AudioClip) && (f.GetValue(c) as AudioClip) == null && (f.IsPublic || f.IsDefined(typeof(SerializeField))))
                    f.SetValue(c, Clip(f.Name));
                else if (f.FieldType == typeof(AudioClip[]) && f.IsPublic && (f.GetValue(c) == null || ((AudioClip[])f.GetValue(c)).Length == 0))
                    f.SetValue(c, Clips(f.Name, arrayLength));
            }
    }

    public static tk2dTextMesh Text(string name, Transform parent, float x, float y, string text = "")
    {
        var go = Go(name, parent, x, y);
        var t = go.AddComponent<tk2dTextMesh>();
        t.text = text;
        return t;
    }

    // A tk2dButton sending `message` to `target` when tapped through `cam`.
    public static tk2dButton Button(string name, Transform parent, float x, float y, float w, float h, GameObject target, string message, Camera cam, params string[] sprites)
    {
        var s = Sprite(name, parent, x, y, w, h, sprites);
        Box(s.gameObject, w, h);
        var b = s.gameObject.AddComponent<tk2dButton>();
        b.targetObject = target;
        b.messageName = message;
        b.viewCamera = cam;
        b.buttonUpSprite = b.buttonDownSprite = b.buttonPressedSprite = name;
        return b;
    }

    public static Rect R(float x, float y, float w, float h) { return new Rect(x, y, w, h); }

    // ---- characters ----
    public static string CharacterPath(int n)
    {
        return Path.Combine(Host.AssetsRoot, "Characters", "Page" + n + ".xml");
    }

    public static XmlDocument CharacterDoc(int n)
    {
        var doc = new XmlDocument();
        doc.Load(CharacterPath(n));
        return doc;
    }

    // Every sprite name the character's library uses (static items and animation frames).
    public static string[] CharacterSpriteNames(XmlDocument doc)
    {
        var names = new List<string>();
        foreach (XmlNode item in doc.GetElementsByTagName("library")[0].ChildNodes)
        {
            if (item.NodeType != XmlNodeType.Element) continue;
            if (item.HasChildNodes) { foreach (XmlNode f in item.ChildNodes) if (f.NodeType == XmlNodeType.Element) names.Add(f.Attributes["name"].Value); }
            else names.Add(item.Attributes["name"].Value);
        }
        return names.ToArray();
    }

    // The SpiffyAnimation "character" placed at the page's top left (the XML's y grows downwards).
    public static SpiffyAnimation Character(int n, Transform parent)
    {
        var doc = CharacterDoc(n);
        var go = Go("character", parent, 0, H, 0);
        var sa = go.AddComponent<SpiffyAnimation>();
        sa.characterXML = new TextAsset(File.ReadAllText(CharacterPath(n)));
        sa.spriteCollectionData = Collection(CharacterSpriteNames(doc));
        sa.spriteCollectionDataObjects = new tk2dSpriteCollectionData[0];
        return sa;
    }

    // World rect (page space) of a character sprite in its Default pose: the placeholder rectangle
    // around x, y (scaled by scaleX/scaleY), grown by pad.
    public static Rect Over(int n, string sprite, float pad = 0)
    {
        var doc = CharacterDoc(n);
        var pose = doc.GetElementsByTagName("poses")[0].FirstChild;
        while (pose.NodeType != XmlNodeType.Element) pose = pose.NextSibling;
        foreach (XmlNode s in pose.ChildNodes)
        {
            if (s.NodeType != XmlNodeType.Element || s.Attributes["name"].Value != sprite) continue;
            float x = F(s, "x", 0), y = H - F(s, "y", 0);
            float w = SpriteSize * Math.Abs(F(s, "scaleX", 1)) + 2 * pad, h = SpriteSize * Math.Abs(F(s, "scaleY", 1)) + 2 * pad;
            return new Rect(x - w / 2, y - h / 2, w, h);
        }
        throw new ArgumentException("no sprite " + sprite + " in Page" + n + ".xml");
    }

    static float F(XmlNode n, string a, float d)
    {
        var at = n.Attributes[a];
        return at == null ? d : float.Parse(at.Value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

public class CharacterColliders : MonoBehaviour
{
    public string[] sprites;

    void Awake()
    {
        var sa = GetComponent<SpiffyAnimation>();
        foreach (var n in sprites)
        {
            var s = sa.spiffySprites[n];
            tk2dBaseSprite art = s.sprite != null ? (tk2dBaseSprite)s.sprite : s.animatedSprite;
            var b = art.gameObject.AddComponent<BoxCollider>();
            var bounds = art.GetBounds();
            b.center = bounds.center;
            b.size = new Vector3(bounds.size.x, bounds.size.y, 10);
        }
    }
}
