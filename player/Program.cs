// The start: the host's part of the engine (loads the first scene, runs frames, feeds input lines).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// Drives the engine from text input. Main reads lines, each Run turns one line into mouse, key or
/// tilt settings plus a number of Host.Step frames, and then prints Status.
/// </summary>
public static class Player
{
    /// <summary>
    /// One 60 fps step. Wait, Tap, Drag, key and tilt all count their time in these steps.
    /// </summary>
    public const float Frame = 1f / 60f;
    public static string Root;
    /// <summary>
    /// Simulated time since Start, advanced only by Frames. Status prints it as t=.
    /// </summary>
    public static double Seconds;
    const string Takes = "the player takes: wait S | tap X Y | drag X1 Y1 X2 Y2 [S] | key escape | tilt X Y | # comment";

    /// <summary>
    /// Exit code 2 means a bad option. Otherwise lines run until standard input ends, then 0 is
    /// returned.
    /// </summary>
    public static int Main(string[] args)
    {
        if (!Boot(args)) return 2;
        string line;
        while ((line = Console.ReadLine()) != null) Run(line);
        return 0;
    }

    // Parses the command line options and starts the first scene; false on a bad option.
    public static bool Boot(string[] args)
    {
        string scene = "Splash", prefs = null; int w = 1536, h = 2048;
        for (int i = 0; i < args.Length; i++)
        {
            // v is the option's value, or null when the option is the last argument. A consumed
            // value is skipped with i++.
            string a = args[i], v = i + 1 < args.Length ? args[i + 1] : null;
            if (a == "--scene" && v != null) { scene = v; i++; }
            else if (a == "--prefs" && v != null) { prefs = v; i++; }
            else if (a == "--screen" && v != null && v.Split('x') is var p && p.Length == 2 && int.TryParse(p[0], out w) && int.TryParse(p[1], out h)) i++;
            else { Console.WriteLine("usage: player [--scene NAME] [--screen WxH] [--prefs FILE]"); return false; }
        }
        Start(scene, w, h, prefs);
        return true;
    }

    // Resets the engine, sets the host settings, registers every scene, loads the first and runs a few frames.
    public static void Start(string scene = "Splash", int width = 1536, int height = 2048, string prefs = null)
    {
        Host.Reset();
        Root = FindRoot();
        Host.AssetsRoot = Path.Combine(Root, "assets");
        Host.MoreAppsRoot = Path.Combine(Root, "stubs", "moreapps");
        // Without --prefs, the settings file lives in the user's home folder.
        Host.PrefsPath = prefs ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".picturebook-prefs");
        Host.SetScreen(width, height);
        // Down along -y is the resting tilt. The tilt command replaces it.
        Host.SetAcceleration(new Vector3(0, -1, 0));
        Host.SetMouse(0, 0, false);
        Seconds = 0;
        // Reset comes first and Register after it, so LoadScene can find every scene name.
        Scenes.Register();
        Host.LoadScene(scene);
        // Three frames run before the first input line is read.
        Frames(3);
    }

    public static string FindRoot([CallerFilePath] string source = "")
    {
        // Searches from the executable's folder, then the current folder, then the source file's
        // folder as the compiler fills it in. Each one is walked up to its root, and the first
        // directory holding assets/Config.xml wins.
        foreach (string start in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory(), Path.GetDirectoryName(source) })
            for (var d = new DirectoryInfo(start); d != null; d = d.Parent)
                if (File.Exists(Path.Combine(d.FullName, "assets", "Config.xml"))) return d.FullName;
        throw new DirectoryNotFoundException("no assets/Config.xml above " + AppContext.BaseDirectory);
    }

    public static void Frames(int n)
    {
        for (int i = 0; i < n; i++) { Host.Step(Frame); Seconds += Frame; }
    }

    /// <summary>
    /// Seconds are rounded to frames with at least one: 0.5 gives 30 frames and 0.001 gives 1.
    /// </summary>
    public static void Wait(float s) { Frames(Mathf.Max(1, Mathf.RoundToInt(s * 60f))); }

    /// <summary>
    /// Invariant culture, so "1.5" parses the same under any locale. Bad numbers throw the
    /// FormatException that Run catches.
    /// </summary>
    static float F(string s) { return float.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture); }

    // Runs one input line as a user types it; returns the status line it printed (null for blanks and comments).
    public static string Run(string line)
    {
        // A null separator array splits on any whitespace, and RemoveEmptyEntries drops runs of
        // spaces.
        string[] w = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return null;
        try
        {
            switch (w[0])
            {
                // The when guards send a wrong argument count to default, which prints the usage
                // line instead of throwing.
                case "wait" when w.Length == 2: Wait(F(w[1])); break;
                case "tap" when w.Length == 3: Tap(F(w[1]), F(w[2])); break;
                case "drag" when w.Length == 5 || w.Length == 6:
                    Drag(F(w[1]), F(w[2]), F(w[3]), F(w[4]), w.Length == 6 ? F(w[5]) : 0.5f); break;
                case "key" when w.Length == 2 && w[1] == "escape":
                    // Escape is held for exactly one frame, then released, and two more frames let
                    // handlers run.
                    Host.SetKey(KeyCode.Escape, true); Frames(1); Host.SetKey(KeyCode.Escape, false); Frames(2); break;
                case "tilt" when w.Length == 3: Host.SetAcceleration(new Vector3(F(w[1]), F(w[2]), 0)); Frames(2); break;
                default: Console.WriteLine(Takes); return Takes;
            }
        }
        catch (FormatException) { Console.WriteLine(Takes); return Takes; }
        // Only a successful command reaches here. Usage lines return early without a status.
        string s = Status();
        Console.WriteLine(s);
        return s;
    }

    public static void Tap(float x, float y)
    {
        // Press for one frame, then release and run three frames so release handlers complete.
        Host.SetMouse(x, y, true); Frames(1);
        Host.SetMouse(x, y, false); Frames(3);
    }

    public static void Drag(float x1, float y1, float x2, float y2, float s)
    {
        Host.SetMouse(x1, y1, true); Frames(1);
        // The number of steps equals the drag's seconds in frames. For example, "drag 0 0 300 0
        // 0.5" gives n=30 and moves 10 units a frame, with step 30 landing on (300, 0) while still
        // pressed.
        int n = Mathf.Max(1, Mathf.RoundToInt(s * 60f));
        for (int i = 1; i <= n; i++) { Host.SetMouse(x1 + (x2 - x1) * i / n, y1 + (y2 - y1) * i / n, true); Frames(1); }
        Host.SetMouse(x2, y2, false); Frames(3);
    }

    public static BookController Book
    {
        // The first BookController found, or null in a --scene run without a book.
        get { var all = UnityEngine.Object.FindObjectsOfType(typeof(BookController)); return all.Length > 0 ? (BookController)all[0] : null; }
    }

    public static string Status()
    {
        var b = Book;
        // Reported as closed when there is no book or no table of contents.
        bool toc = b != null && b.tableOfContents != null && b.tableOfContents.isOpen;
        return string.Format(CultureInfo.InvariantCulture, "t={0:0.00} page={1} lang={2} toc={3}",
            Seconds, b != null ? b.currentPageIndex.ToString() : "-", LanguageMenu.selectedLanguage, toc ? "open" : "closed") + (b != null ? "" : Panels());
    }

    // The state of the panels shown with --scene (no book): the parent gate and the animation debugger.
    static string Panels()
    {
        string s = "";
        foreach (ParentGate g in UnityEngine.Object.FindObjectsOfType(typeof(ParentGate)))
        {
            s += " year=";
            // The knobs' num values are concatenated in knob order. For example, knobs 1, 9, 8, 5
            // print year=1985.
            foreach (var k in g.knobs) s += k.num;
            s += " buy=" + (g.callToAction.activeInHierarchy ? "shown" : "hidden");
        }
        foreach (SpiffyAnimationDebugger d in UnityEngine.Object.FindObjectsOfType(typeof(SpiffyAnimationDebugger)))
        {
            var a = d.GetComponent<SpiffyAnimation>();
            int hidden = 0;
            // Counts character sprites whose GameObject is inactive in the hierarchy.
            if (a.spiffySprites != null) foreach (var sp in a.spiffySprites.Values) if (!sp.gameObject.activeInHierarchy) hidden++;
            s += string.Format(CultureInfo.InvariantCulture, " sequence={0} scale={1:0.##} hidden={2}",
                a.currentSequence != null ? a.currentSequence.name : "-", a.transform.localScale.x, hidden);
        }
        return s;
    }
}
