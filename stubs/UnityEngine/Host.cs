// Stand-in host side of the engine: what the player and tests use to build scenes, step frames and feed input (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Host
    {
        public static string PrefsPath, AssetsRoot, MoreAppsRoot;
        public static SystemLanguage SystemLanguage = SystemLanguage.English;
        public static RuntimePlatform Platform = RuntimePlatform.LinuxPlayer;
        public static readonly List<string> Lines = new List<string>();
        public static readonly List<string> Errors = new List<string>();
        public static event Action OnReset;
        public static int Frame => Engine.frame;

        public static void Reset()
        {
            Engine.Reset();
            OnReset?.Invoke();
            Time.time = Time.deltaTime = 0;
            Input.Clear();
            PlayerPrefs.Forget();
            Resources.Forget();
            Physics.gravity = new Vector3(0, -9.81f, 0);
            // The generator is seeded with 0, so every reset replays the same sequence. Unity
            // seeds its random generator differently at each startup.
            Random.rng = new System.Random(0);
            Application.targetFrameRate = -1;
            QualitySettings.level = QualitySettings.DefaultLevel;
            GUI.matrix = Matrix4x4.identity;
            SystemLanguage = SystemLanguage.English;
            Platform = RuntimePlatform.LinuxPlayer;
            Lines.Clear(); Errors.Clear();
        }
        public static void RegisterScene(string name, Action build) => Engine.scenes[name] = build;
        public static void LoadScene(string name) => Engine.LoadLevel(name, false);
        public static void Step(float dt) => Engine.Step(dt);
        public static void SetScreen(int w, int h) { Screen.width = w; Screen.height = h; }
        public static void SetMouse(float x, float y, bool down) { Input.mouse = new Vector3(x, y, 0); Input.mouseHeld = down; }
        public static void SetKey(KeyCode k, bool down) { if (down) Input.keysHeld.Add(k); else Input.keysHeld.Remove(k); }
        public static void SetAcceleration(Vector3 a) => Input.acceleration = a;
        public static void SetTouches(Touch[] t) => Input.touches = t ?? new Touch[0];
        public static void Print(string tag, string text)
        {
            string line = "[" + tag + "] " + text;
            Console.Out.WriteLine(line);
            Lines.Add(line);
        }
        // Marks a hierarchy as a prefab: never live; Instantiate gives live clones.
        public static void MarkPrefab(GameObject go)
        {
            go.prefab = true;
            foreach (var t in go.transform.children) MarkPrefab(t.gameObject);
        }
    }
}
