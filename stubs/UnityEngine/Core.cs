// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour, coroutines (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        internal int id = ++nextId;
        [NonSerialized] internal bool destroyed;
        string objName = "";
        public virtual string name { get => objName; set => objName = value; }

        internal static bool Alive(Object o) => (object)o != null && !o.destroyed;
        public static implicit operator bool(Object o) => Alive(o);
        public static bool operator ==(Object a, Object b)
        {
            if ((object)a == (object)b) return true;
            if ((object)b == null) return !Alive(a);
            if ((object)a == null) return !Alive(b);
            return false;
        }
        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object o) => o is Object ob ? this == ob : o == null && !Alive(this);
        public override int GetHashCode() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t) { if (Alive(obj)) Engine.QueueDestroy(obj, t); }
        public static void DontDestroyOnLoad(Object obj)
        {
            GameObject go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (Alive(go)) go.transform.root.gameObject.dontDestroy = true;
        }
        public static Object Instantiate(Object original) => Engine.Clone(original);
        public static T Instantiate<T>(T original) where T : Object => (T)Engine.Clone(original);
        // The array's runtime type is type[] as in Unity, so callers may cast it.
        public static Object[] FindObjectsOfType(Type type)
        {
            var l = Engine.FindAll(type);
            var a = (Object[])Array.CreateInstance(type, l.Count);
            l.CopyTo(a);
            return a;
        }
        public static T[] FindObjectsOfType<T>() where T : Object => Engine.FindAll(typeof(T)).ConvertAll(o => (T)o).ToArray();
        internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); o.id = ++nextId; o.name = name + "(Clone)"; return o; }
    }

    public sealed class GameObject : Object
    {
        internal Transform tr;
        internal readonly List<Component> components = new List<Component>();
        internal bool activeFlag = true, dontDestroy, prefab;
        /// <summary>
        /// This is a plain field, so any string is kept, whereas Unity rejects a tag that is not
        /// defined in the project.
        /// </summary>
        public string tag = "Untagged";
        /// <summary>
        /// Any int is kept here, while Unity limits a layer to the range 0 to 31.
        /// </summary>
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        internal GameObject(string name, bool makeTransform)
        {
            this.name = name;
            if (makeTransform) { tr = new Transform(); tr.go = this; components.Add(tr); }
            Engine.objects.Add(this);
        }
        public Transform transform => tr;
        public GameObject gameObject => this;
        public bool activeInHierarchy
        {
            get { for (var t = tr; (object)t != null; t = t.parentT) if (!t.go.activeFlag) return false; return true; }
        }
        internal bool live => !destroyed && !prefab;
        public void SetActive(bool value)
        {
            if (value == activeFlag) return;
            bool was = activeInHierarchy;
            activeFlag = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, !was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Engine.AddComponent(this, type);
        public T GetComponent<T>() { foreach (var c in components) if (c is T t && !c.destroyed) return t; return default; }
        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) return default;
            var found = GetComponent<T>();
            if (found != null) return found;
            foreach (var ch in tr.children) { found = ch.go.GetComponentInChildren<T>(includeInactive); if (found != null) return found; }
            return default;
        }
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) { var l = new List<T>(); Collect(l, includeInactive); return l.ToArray(); }
        void Collect<T>(List<T> l, bool inactive)
        {
            if (!inactive && !activeInHierarchy) return;
            foreach (var c in components) if (c is T t && !c.destroyed) l.Add(t);
            foreach (var ch in tr.children) ch.go.Collect(l, inactive);
        }

        public void SendMessage(string methodName)
        {
            if (!Engine.Send(this, methodName)) Engine.Error("SendMessage " + methodName + " has no receiver!");
        }
        public void SendMessageUpwards(string methodName)
        {
            bool any = false;
            for (var t = tr; (object)t != null; t = t.parentT) any |= Engine.Send(t.go, methodName);
            if (!any) Engine.Error("SendMessage " + methodName + " has no receiver!");
        }
    }

    public class Component : Object
    {
        internal GameObject go;
        public GameObject gameObject => go;
        public Transform transform => go?.tr;
        public override string name { get => go != null ? go.name : base.name; set { if (go != null) go.name = value; else base.name = value; } }
        public T GetComponent<T>() => go.GetComponent<T>();
        public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>(false);
        public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
        public void SendMessage(string methodName) => go.SendMessage(methodName);
        public void SendMessageUpwards(string methodName) => go.SendMessageUpwards(methodName);
        // Registration hooks for engine-side component lists (cameras, colliders, bodies, sources).
        internal virtual void OnAttach() { }
        internal virtual void CopyEngineState(Component from) { }
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool awoken;
        bool enabledFlag = true;
        public bool enabled
        {
            get => enabledFlag;
            set
            {
                if (value == enabledFlag) return;
                enabledFlag = value;
                if (awoken && !destroyed && go != null && go.live && go.activeInHierarchy) { if (value) Engine.Call(() => EngineEnable()); else Engine.Call(() => EngineDisable()); }
            }
        }
        internal virtual void EngineAwake() { }
        internal virtual void EngineEnable() { }
        internal virtual void EngineDisable() { }
        internal override void CopyEngineState(Component from) { enabledFlag = ((Behaviour)from).enabledFlag; }
    }

    public class MonoBehaviour : Behaviour
    {
        internal sealed class Info
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable;
            public readonly Dictionary<string, MethodInfo> byName = new Dictionary<string, MethodInfo>();
        }
        static readonly Dictionary<Type, Info> infos = new Dictionary<Type, Info>();
        internal static Info InfoOf(Type t)
        {
            if (infos.TryGetValue(t, out var i)) return i;
            i = new Info
            {
                Awake = FindMethod(t, "Awake", true), OnEnable = FindMethod(t, "OnEnable", true), Start = FindMethod(t, "Start", true),
                Update = FindMethod(t, "Update", true), LateUpdate = FindMethod(t, "LateUpdate", true),
                OnGUI = FindMethod(t, "OnGUI", true), OnDisable = FindMethod(t, "OnDisable", true)
            };
            return infos[t] = i;
        }
        internal static MethodInfo FindMethod(Type t, string name, bool noArgs)
        {
            const BindingFlags F = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var m in t.GetMethods(F))
                    if (m.Name == name && (noArgs ? m.GetParameters().Length == 0 : m.GetParameters().Length <= 1) && !m.IsGenericMethodDefinition) return m;
            return null;
        }

        [NonSerialized] internal Info info;
        [NonSerialized] internal bool started;
        [NonSerialized] internal Action update, lateUpdate, onGUI;
        [NonSerialized] internal readonly List<Coroutine> routines = new List<Coroutine>();

        internal void Bind()
        {
            info = InfoOf(GetType());
            if (info.Update != null) update = (Action)info.Update.CreateDelegate(typeof(Action), this);
            if (info.LateUpdate != null) lateUpdate = (Action)info.LateUpdate.CreateDelegate(typeof(Action), this);
            if (info.OnGUI != null) onGUI = (Action)info.OnGUI.CreateDelegate(typeof(Action), this);
        }
        internal object Run(MethodInfo m, object[] args = null)
        {
            if (m == null) return null;
            object r = null;
            Engine.Call(() => r = m.Invoke(this, args));
            if (r is IEnumerator e) StartCoroutine(e);
            return r;
        }
        internal override void EngineAwake() => Run(info.Awake);
        internal override void EngineEnable() => Run(info.OnEnable);
        internal override void EngineDisable() => Run(info.OnDisable);

        public static void print(object message) => Debug.Log(message);

        public Coroutine StartCoroutine(IEnumerator routine) => StartRoutine(routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value)
        {
            if (!info.byName.TryGetValue(methodName, out var m)) info.byName[methodName] = m = FindMethod(GetType(), methodName, false);
            if (m == null) { Engine.Error("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object r = null;
            Engine.Call(() => r = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null));
            return r is IEnumerator e ? StartRoutine(e, methodName) : null;
        }
        Coroutine StartRoutine(IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (destroyed || go == null || !go.activeInHierarchy)
            {
                // The quoted name is the coroutine's method name, and null for one started from an
                // IEnumerator, where Unity quotes the game object's name.
                Engine.Error("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine, name);
            routines.Add(c);
            Engine.routines.Add(c);
            c.Step();
            return c;
        }
        public void StopCoroutine(string methodName) { foreach (var c in routines) if (c.name == methodName) c.done = true; }
        public void StopAllCoroutines() { foreach (var c in routines) c.done = true; }
        internal void PruneRoutines() => routines.RemoveAll(c => c.done);
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    internal interface IWaitable { bool keepWaiting { get; } }

    public sealed class Coroutine : YieldInstruction, IWaitable
    {
        readonly MonoBehaviour owner;
        readonly List<IEnumerator> stack = new List<IEnumerator>();
        internal readonly string name;
        internal bool done;
        int frame = -1;
        float until = float.NegativeInfinity;
        IWaitable waitOn;
        internal Coroutine(MonoBehaviour owner, IEnumerator e, string name) { this.owner = owner; this.name = name; stack.Add(e); }
        bool IWaitable.keepWaiting => !done;
        internal bool Ready => frame < Engine.frame && Time.time >= until && (waitOn == null || !waitOn.keepWaiting);
        internal void Step()
        {
            frame = Engine.frame;
            waitOn = null; until = float.NegativeInfinity;
            while (!done)
            {
                if (!Object.Alive(owner)) { done = true; return; }
                var top = stack[stack.Count - 1];
                bool more = false;
                Engine.Call(() => more = top.MoveNext());
                if (done) return;
                if (!more) { stack.RemoveAt(stack.Count - 1); if (stack.Count == 0) done = true; continue; }
                object y = top.Current;
                if (y is IEnumerator nested) { stack.Add(nested); continue; }
                if (y is WaitForSeconds w) until = Time.time + w.seconds;
                else if (y is IWaitable wt) waitOn = wt;
                return;
            }
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Class)] public sealed class ExecuteInEditMode : Attribute { }
}
