// Stand-in for UnityEngine's Time, Screen, Input, Debug, Application, PlayerPrefs, Resources, QualitySettings, LayerMask (engine not available here).
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public static class Screen
    {
        /// <summary>
        /// Reports this fixed portrait size unless set internally, whereas Unity reports the real
        /// screen size.
        /// </summary>
        public static int width { get; internal set; } = 1536;
        public static int height { get; internal set; } = 2048;
    }

    public enum KeyCode { None = 0, Escape = 27 }
    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public static class Input
    {
        internal static Vector3 mouse;
        internal static bool mouseHeld, mouseWas, mouseDown, mouseUp;
        internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>(), keysWas = new HashSet<KeyCode>(), keysDown = new HashSet<KeyCode>();
        public static Vector3 mousePosition => mouse;
        /// <summary>
        /// Stays at this resting value unless set internally, while Unity reads the device
        /// accelerometer.
        /// </summary>
        public static Vector3 acceleration { get; internal set; } = new Vector3(0, -1, 0);
        public static Touch[] touches { get; internal set; } = new Touch[0];
        public static int touchCount => touches.Length;
        /// <summary>
        /// Only button 0 ever reports as pressed here, while Unity also tracks the right and middle
        /// buttons.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && mouseHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && mouseDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && mouseUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        internal static void BeginFrame()
        {
            mouseDown = mouseHeld && !mouseWas;
            mouseUp = !mouseHeld && mouseWas;
            mouseWas = mouseHeld;
            keysDown.Clear();
            foreach (var k in keysHeld) if (!keysWas.Contains(k)) keysDown.Add(k);
            keysWas.Clear(); keysWas.UnionWith(keysHeld);
        }
        internal static void Clear()
        {
            mouse = Vector3.zero; mouseHeld = mouseWas = mouseDown = mouseUp = false;
            keysHeld.Clear(); keysWas.Clear(); keysDown.Clear();
            acceleration = new Vector3(0, -1, 0);
            touches = new Touch[0];
        }
    }

    public static class Debug
    {
        public static void Log(object message) => Host.Print("log", message == null ? "Null" : message.ToString());
        public static void LogError(object message) => Engine.Error(message == null ? "Null" : message.ToString());
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish,
        French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian,
        Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian,
        Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public class AsyncOperation : YieldInstruction, IWaitable
    {
        public bool isDone { get; private set; }
        bool IWaitable.keepWaiting => !isDone;
        internal void Done() => isDone = true;
    }

    public static class Application
    {
        public static RuntimePlatform platform => Host.Platform;
        public static SystemLanguage systemLanguage => Host.SystemLanguage;
        public static int targetFrameRate { get; set; } = -1;
        public static void LoadLevel(string name) => Engine.LoadLevel(name, false);
        public static AsyncOperation LoadLevelAdditiveAsync(string name)
        {
            var op = new AsyncOperation();
            Engine.asyncLoads.Add((name, op));
            return op;
        }
        /// <summary>
        /// Prints the address through the host instead of opening it as Unity does.
        /// </summary>
        public static void OpenURL(string url) => Host.Print("url", url);
    }

    public static class QualitySettings
    {
        internal const int DefaultLevel = 3;
        internal static int level = DefaultLevel;
        public static int GetQualityLevel() => level;
        /// <summary>
        /// The applyExpensiveChanges flag is ignored here; only the level number drops.
        /// </summary>
        public static void DecreaseLevel(bool applyExpensiveChanges) { if (level > 0) level--; }
    }

    public struct LayerMask
    {
        static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        { ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5 };
        public int value;
        public static implicit operator int(LayerMask m) => m.value;
        public static implicit operator LayerMask(int v) => new LayerMask { value = v };
        /// <summary>
        /// An unknown name gets a fresh layer from 8 upward, up to 31, instead of the -1 that Unity
        /// returns.
        /// </summary>
        public static int NameToLayer(string name)
        {
            if (layers.TryGetValue(name, out int l)) return l;
            int next = 8;
            foreach (var v in layers.Values) if (v >= next) next = v + 1;
            return next < 32 ? layers[name] = next : -1;
        }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, string> values;
        internal static void Forget() => values = null;
        static Dictionary<string, string> Values()
        {
            if (values != null) return values;
            values = new Dictionary<string, string>();
            if (Host.PrefsPath != null && File.Exists(Host.PrefsPath))
                foreach (var line in File.ReadAllLines(Host.PrefsPath))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) values[Unescape(line.Substring(0, i))] = Unescape(line.Substring(i + 1));
                }
            return values;
        }
        static string Escape(string s) => s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("=", "\\e");
        static string Unescape(string s) => s.Replace("\\e", "=").Replace("\\n", "\n").Replace("\\\\", "\\");
        public static string GetString(string key, string defaultValue) => Values().TryGetValue(key, out var v) ? v : defaultValue;
        public static void SetString(string key, string value)
        {
            Values()[key] = value;
            if (Host.PrefsPath == null) return;
            var lines = new List<string>();
            foreach (var kv in values) lines.Add(Escape(kv.Key) + "=" + Escape(kv.Value));
            File.WriteAllLines(Host.PrefsPath, lines);
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
        internal static void Forget() => loaded.Clear();
        /// <summary>
        /// Only WAV audio clips load here; any other asset path gives null, unlike Unity.
        /// </summary>
        public static Object Load(string path)
        {
            if (loaded.TryGetValue(path, out var o) && Object.Alive(o)) return o;
            string baseName = Path.Combine(Host.AssetsRoot ?? "assets", "Resources", path);
            string name = Path.GetFileName(path);
            o = File.Exists(baseName + ".wav") ? AudioClip.FromWav(name, File.ReadAllBytes(baseName + ".wav")) : null;
            if (o != null) loaded[path] = o;
            return o;
        }
        public static void UnloadAsset(Object asset)
        {
            string key = null;
            foreach (var kv in loaded) if ((object)kv.Value == asset) key = kv.Key;
            if (key != null) loaded.Remove(key);
        }
        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            Engine.nextFrameOps.Add(op);
            return op;
        }
    }
}
