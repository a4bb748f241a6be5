// Stand-in for the engine's internals: frame loop, scene loading, component creation, Instantiate, Destroy (engine not available here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<MonoBehaviour> startQueue = new List<MonoBehaviour>();
        internal static readonly List<Behaviour> pendingAwake = new List<Behaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(Object obj, float time)> destroyQueue = new List<(Object, float)>();
        internal static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        internal static readonly List<(string name, AsyncOperation op)> asyncLoads = new List<(string, AsyncOperation)>();
        internal static readonly List<AsyncOperation> nextFrameOps = new List<AsyncOperation>();
        internal static int frame, building;
        internal static bool dirty;
        internal static string loadedLevel = "";

        internal static void Reset()
        {
            foreach (var g in objects.ToArray()) if (!g.destroyed && (object)g.tr.parentT == null) Kill(g, false);
            objects.Clear(); behaviours.Clear(); startQueue.Clear(); pendingAwake.Clear(); routines.Clear();
            destroyQueue.Clear(); scenes.Clear(); asyncLoads.Clear(); nextFrameOps.Clear();
            frame = 0; building = 0; dirty = false; loadedLevel = "";
            Camera.all.Clear(); Collider.all.Clear(); Rigidbody.all.Clear(); AudioSource.all.Clear();
            Physics.Reset();
        }

        internal static void Error(string msg) { Console.Error.WriteLine("[error] " + msg); Host.Errors.Add(msg); }
        internal static void Call(Action a)
        {
            try { a(); }
            catch (Exception e)
            {
                while (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
                Error(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
            }
        }

        // ---- components ----
        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Error("AddComponent: bad type " + type); return null; }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == go.tr.GetType()) return go.tr;
                var t = (Transform)Activator.CreateInstance(type, true);
                var old = go.tr;
                t.go = go; t.CopyFrom(old); t.parentT = old.parentT;
                if (old.parentT != null) old.parentT.children[old.parentT.children.IndexOf(old)] = t;
                foreach (var c in old.children) { c.parentT = t; t.children.Add(c); }
                go.components[go.components.IndexOf(old)] = t;
                go.tr = t; old.destroyed = true;
                return t;
            }
            var comp = (Component)Activator.CreateInstance(type, true);
            comp.go = go;
            go.components.Add(comp);
            Register(comp);
            if (comp is Behaviour b && go.live)
            {
                if (building > 0) pendingAwake.Add(b);
                else if (go.activeInHierarchy) AwakeAndEnable(b);
            }
            return comp;
        }

        static void Register(Component c)
        {
            c.OnAttach();
            if (c is Behaviour b)
            {
                behaviours.Add(b);
                if (b is MonoBehaviour m) { m.Bind(); startQueue.Add(m); }
            }
        }

        internal static void AwakeAndEnable(Behaviour b)
        {
            if (b.awoken || b.destroyed) return;
            b.awoken = true;
            b.EngineAwake();
            if (b.enabled && !b.destroyed && b.go.activeInHierarchy) b.EngineEnable();
        }

        static void FlushPending()
        {
            for (int i = 0; i < pendingAwake.Count; i++)
            {
                var b = pendingAwake[i];
                if (!b.destroyed && b.go.live && b.go.activeInHierarchy) AwakeAndEnable(b);
            }
            pendingAwake.Clear();
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (!go.live) return;
            Walk(go, active);
        }
        static void Walk(GameObject g, bool active)
        {
            if (!g.activeFlag) return;
            foreach (var c in g.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed) continue;
                if (active)
                {
                    if (!b.awoken) { if (building == 0) AwakeAndEnable(b); else pendingAwake.Add(b); }
                    else if (b.enabled) b.EngineEnable();
                }
                else
                {
                    if (b.awoken && b.enabled) b.EngineDisable();
                    if (b is MonoBehaviour m) m.StopAllCoroutines();
                }
            }
            foreach (var ch in g.tr.children.ToArray()) Walk(ch.go, active);
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string), MethodInfo> messageCache = new Dictionary<(Type, string), MethodInfo>();
        internal static bool Send(GameObject go, string method)
        {
            if (!go.live || !go.activeInHierarchy) return false;
            bool any = false;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour m) || m.destroyed) continue;
                var key = (m.GetType(), method);
                if (!messageCache.TryGetValue(key, out var mi)) messageCache[key] = mi = MonoBehaviour.FindMethod(m.GetType(), method, false);
                if (mi == null) continue;
                any = true;
                m.Run(mi, mi.GetParameters().Length == 1 ? new object[] { null } : null);
            }
            return any;
        }

        // ---- find ----
        internal static List<Object> FindAll(Type type)
        {
            var l = new List<Object>();
            bool wantGo = type == typeof(GameObject) || type == typeof(Object);
            foreach (var g in objects)
            {
                if (!g.live || !g.activeInHierarchy) continue;
                if (wantGo) l.Add(g);
                foreach (var c in g.components) if (!c.destroyed && type.IsInstanceOfType(c)) l.Add(c);
            }
            return l;
        }

        // ---- destroy ----
        internal static void QueueDestroy(Object o, float delay) => destroyQueue.Add((o, Time.time + delay));
        internal static void DestroyNow(Object o)
        {
            if (o.destroyed) return;
            if (o is GameObject g) Kill(g, true);
            else if (o is Transform) Error("Destroying the transform component is not allowed.");
            else if (o is Component c)
            {
                if (c is Behaviour b) EndBehaviour(b);
                c.destroyed = true;
                c.go.components.Remove(c);
                dirty = true;
            }
            else o.destroyed = true;
        }
        static void EndBehaviour(Behaviour b)
        {
            if (b.awoken && b.go.live && b.enabled && b.go.activeInHierarchy) b.EngineDisable();
            if (b is MonoBehaviour m) m.StopAllCoroutines();
        }
        static void Kill(GameObject g, bool callbacks)
        {
            if (g.destroyed) return;
            if (callbacks) foreach (var c in g.components.ToArray()) if (c is Behaviour b && !b.destroyed) EndBehaviour(b);
            foreach (var ch in g.tr.children.ToArray()) Kill(ch.go, callbacks);
            foreach (var c in g.components) c.destroyed = true;
            g.destroyed = true;
            g.tr.parentT?.children.Remove(g.tr);
            g.tr.parentT = null;
            dirty = true;
        }

        // ---- scenes ----
        internal static void LoadLevel(string name, bool additive)
        {
            if (!scenes.TryGetValue(name, out var build)) { Error("Level '" + name + "' couldn't be loaded because it has not been added to the build settings."); return; }
            if (!additive)
                foreach (var g in objects.ToArray())
                    if (g.live && (object)g.tr.parentT == null && !g.dontDestroy) Kill(g, true);
            Host.Print("scene", (additive ? "add " : "load ") + name);
            loadedLevel = name;
            building++;
            // The scene's build action runs at once, inside this call, so its objects exist as
            // soon as it returns. A Unity scene load started with LoadScene completes only on the
            // next frame.
            try { Call(build); } finally { building--; }
            if (building == 0) FlushPending();
        }

        // ---- instantiate ----
        internal static Object Clone(Object original)
        {
            if (!Object.Alive(original)) { Error("The Object you want to instantiate is null."); return null; }
            GameObject src = original as GameObject ?? (original as Component)?.gameObject;
            if (src == null)
            {
                return original.CloneAsset();
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var made = new List<(Component src, Component dst)>();
            var root = CloneTree(src, null, map, made);
            root.name = src.name + "(Clone)";
            foreach (var (s, d) in made) { d.CopyEngineState(s); Cloner.CopyFields(s, d, map); }
            root.tr.lp = src.tr.position;
            root.tr.lr = src.tr.rotation;
            foreach (var (s, d) in made) Register(d);
            var all = new List<Behaviour>();
            foreach (var (s, d) in made) if (d is Behaviour b) all.Add(b);
            if (building > 0) pendingAwake.AddRange(all);
            else foreach (var b in all) if (!b.destroyed && b.go.activeInHierarchy) AwakeAndEnable(b);
            return (Object)map[original];
        }
        static GameObject CloneTree(GameObject s, Transform parent, Dictionary<object, object> map, List<(Component, Component)> made)
        {
            var g = new GameObject(s.name, false) { tag = s.tag, layer = s.layer, activeFlag = s.activeFlag };
            var t = (Transform)Activator.CreateInstance(s.tr.GetType(), true);
            t.go = g; g.tr = t; g.components.Add(t); t.CopyFrom(s.tr);
            if (parent != null) { t.parentT = parent; parent.children.Add(t); }
            map[s] = g; map[s.tr] = t;
            foreach (var c in s.components)
            {
                if (c is Transform || c.destroyed) continue;
                var d = (Component)Activator.CreateInstance(c.GetType(), true);
                d.go = g; g.components.Add(d); map[c] = d; made.Add((c, d));
            }
            foreach (var ch in s.tr.children) CloneTree(ch.go, t, map, made);
            return g;
        }

        // ---- frame ----
        internal static void Step(float dt)
        {
            frame++;
            Time.deltaTime = dt;
            Time.time += dt;
            Input.BeginFrame();
            foreach (var op in nextFrameOps) op.Done();
            nextFrameOps.Clear();
            if (asyncLoads.Count > 0)
            {
                var loads = asyncLoads.ToArray();
                asyncLoads.Clear();
                foreach (var (ln, op) in loads) { LoadLevel(ln, true); op.Done(); }
            }
            for (int i = 0; i < startQueue.Count; i++)
            {
                var m = startQueue[i];
                if (m.destroyed || m.started) continue;
                if (m.awoken && m.enabled && m.go.activeInHierarchy) { m.started = true; m.Run(m.info.Start); }
            }
            startQueue.RemoveAll(m => m.started || m.destroyed);
            AudioSource.Advance(dt);
            // Physics advances once per Step by the frame's own dt. Unity steps physics in fixed
            // increments, zero or more times a frame.
            Physics.Simulate(dt);
            int n = behaviours.Count;
            for (int i = 0; i < n; i++) if (behaviours[i] is MonoBehaviour m && m.update != null && Runnable(m)) Call(m.update);
            n = routines.Count;
            for (int i = 0; i < n; i++)
            {
                var c = routines[i];
                if (!c.done && c.Ready) c.Step();
            }
            routines.RemoveAll(c => c.done);
            n = behaviours.Count;
            for (int i = 0; i < n; i++) if (behaviours[i] is MonoBehaviour m && m.lateUpdate != null && Runnable(m)) Call(m.lateUpdate);
            n = behaviours.Count;
            // Each OnGUI handler runs once per Step here. Unity calls OnGUI several times a frame,
            // at least once for layout and once for repaint, plus once for each input event.
            for (int i = 0; i < n; i++) if (behaviours[i] is MonoBehaviour m && m.onGUI != null && Runnable(m)) { GUI.BeginFrame(); Call(m.onGUI); }
            for (int i = 0; i < destroyQueue.Count; i++)
            {
                var (o, t) = destroyQueue[i];
                if (t <= Time.time + 1e-5f) { destroyQueue.RemoveAt(i--); if (!o.destroyed) DestroyNow(o); }
            }
            Compact();
        }
        static bool Runnable(MonoBehaviour m) => m.started && !m.destroyed && m.enabled && m.go.live && m.go.activeInHierarchy;

        internal static void Compact()
        {
            if (!dirty) return;
            dirty = false;
            objects.RemoveAll(g => g.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            foreach (var b in behaviours) if (b is MonoBehaviour m && m.routines.Count > 0) m.PruneRoutines();
            Camera.all.RemoveAll(c => c.destroyed); AudioSource.all.RemoveAll(a => a.destroyed);
            Physics.Compact();
        }
    }

    // Copies component fields as Unity's serializer would: values copied, arrays/lists copied, [Serializable] classes deep-copied,
    // references into the cloned hierarchy remapped; delegates, events and other collections keep their initial values.
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();
        static FieldInfo[] Fields(Type t)
        {
            if (fieldCache.TryGetValue(t, out var f)) return f;
            var l = new List<FieldInfo>();
            for (var x = t; x != null && x != typeof(object) && x != typeof(Object) && x != typeof(Component) && x != typeof(Behaviour) && x != typeof(MonoBehaviour); x = x.BaseType)
                foreach (var fi in x.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!fi.IsDefined(typeof(NonSerializedAttribute), false) && !fi.IsInitOnly && !Skip(fi.FieldType)) l.Add(fi);
            return fieldCache[t] = l.ToArray();
        }
        static bool Skip(Type t) =>
            typeof(Delegate).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t) ||
            (t.IsGenericType && t.GetGenericTypeDefinition() != typeof(List<>) && typeof(IEnumerable).IsAssignableFrom(t));
        static bool DeepCopied(Type t) => t.IsClass && !typeof(Object).IsAssignableFrom(t) && t != typeof(string) && !t.IsArray &&
            t.IsDefined(typeof(SerializableAttribute), false) && (t.Namespace == null || !t.Namespace.StartsWith("System"));

        internal static void CopyFields(object src, object dst, Dictionary<object, object> map, int depth = 0)
        {
            foreach (var f in Fields(src.GetType())) f.SetValue(dst, Copy(f.GetValue(src), map, depth));
        }
        static object Copy(object v, Dictionary<object, object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object) return map.TryGetValue(v, out var m) ? m : v;
            var t = v.GetType();
            if (t.IsValueType || v is string) return v;
            if (v is Array a && a.Rank == 1)
            {
                var et = t.GetElementType();
                var r = Array.CreateInstance(et, a.Length);
                if (et.IsValueType) Array.Copy(a, r, a.Length);
                else for (int i = 0; i < a.Length; i++) r.SetValue(Copy(a.GetValue(i), map, depth), i);
                return r;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var src = (IList)v;
                var r = (IList)Activator.CreateInstance(t, src.Count);
                foreach (var e in src) r.Add(Copy(e, map, depth));
                return r;
            }
            // Nested [Serializable] classes are deep-copied only while depth is below seven.
            // Unity's serializer goes down to ten levels.
            if (depth < 7 && DeepCopied(t))
            {
                // One source instance reached from several fields maps to one shared copy, and
                // cycles close on themselves. Unity's default serializer keeps no shared
                // references to plain classes and gives each field its own copy.
                if (map.TryGetValue(v, out var done)) return done;
                var r = Activator.CreateInstance(t, true);
                map[v] = r;
                CopyFields(v, r, map, depth + 1);
                return r;
            }
            // A class instance that is not deep-copied, past the depth limit or of a type without
            // [Serializable], ends up shared by source and clone. In Unity, a field that is not
            // serialized keeps the clone's own initial value.
            return v;
        }
    }
}
