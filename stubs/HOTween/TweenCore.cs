// Stand-in core shared by the HOTween and DOTween stand-ins (libraries not available here): eases,
// tweened values, sequences and the hidden per-frame updater object.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace TweenStandIn
{
    // Order: Linear, then In/Out/InOut of Sine, Quad, Cubic, Quart, Quint, Expo, Circ, Elastic, Back, Bounce.
    internal static class Easing
    {
        public static float Eval(int ease, float t, float s)
        {
            if (ease <= 0) return t;
            int family = (ease - 1) / 3, mode = (ease - 1) % 3;
            if (mode == 0) return In(family, t, s, 0.3);
            if (mode == 1) return 1f - In(family, 1f - t, s, 0.3);
            return t < 0.5f ? In(family, t * 2f, s * 1.525f, 0.45) * 0.5f : 1f - In(family, 2f - t * 2f, s * 1.525f, 0.45) * 0.5f;
        }

        static float In(int family, float t, float s, double period)
        {
            switch (family)
            {
                case 0: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case 1: case 2: case 3: case 4: return (float)Math.Pow(t, family + 1);
                case 5: return t <= 0f ? 0f : (float)Math.Pow(2, 10 * (t - 1));
                case 6: return 1f - (float)Math.Sqrt(Math.Max(0f, 1f - t * t));
                case 7:
                    if (t <= 0f || t >= 1f) return t <= 0f ? 0f : 1f;
                    return -(float)(Math.Pow(2, 10 * (t - 1)) * Math.Sin((t - 1 - period / 4) * 2 * Math.PI / period));
                case 8: return t * t * ((s + 1f) * t - s);
                default: return 1f - OutBounce(1f - t);
            }
        }

        static float OutBounce(float t)
        {
            if (t < 1 / 2.75f) return 7.5625f * t * t;
            if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
            if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
            t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
        }
    }

    // One tweened value: read and written through delegates, interpolated component by component.
    internal sealed class Prop
    {
        static readonly Dictionary<(Type, string), MemberInfo> members = new Dictionary<(Type, string), MemberInfo>();
        static readonly Type[] kinds = { typeof(float), typeof(int), typeof(Vector2), typeof(Vector3), typeof(Quaternion), typeof(Color) };
        public Func<object> get; public Action<object> set; public Type type; public object end;
        float[] from, change;

        public static Prop Member(object target, string name, object end)
        {
            var key = (target.GetType(), name);
            if (!members.TryGetValue(key, out var m))
                members[key] = m = (MemberInfo)target.GetType().GetProperty(name) ?? target.GetType().GetField(name);
            var p = new Prop { end = end };
            if (m is PropertyInfo pi) { p.type = pi.PropertyType; p.get = () => pi.GetValue(target); p.set = v => pi.SetValue(target, v); }
            else if (m is FieldInfo fi) { p.type = fi.FieldType; p.get = () => fi.GetValue(target); p.set = v => fi.SetValue(target, v); }
            // Only these six member types are tweened here, and any other member is dropped with a
            // log line, whereas HOTween's plugins also tween types such as Rect, Vector4 and
            // string.
            if (p.type != null && Array.IndexOf(kinds, p.type) >= 0) return p;
            Debug.Log("HOTween : " + name + " is not a tweenable field or property of " + target.GetType().Name);
            return null;
        }

        public void Start()
        {
            from = Arr(get());
            float[] to = Arr(end);
            change = new float[from.Length];
            for (int i = 0; i < from.Length; i++)
            {
                change[i] = to[i] - from[i];
                if (type == typeof(Quaternion) && Math.Abs(change[i]) > 180f) change[i] -= 360f * Math.Sign(change[i]);
            }
        }

        public void Set(float k)
        {
            var r = new float[from.Length];
            for (int i = 0; i < r.Length; i++) r[i] = from[i] + change[i] * k;
            if (type == typeof(float)) set(r[0]);
            else if (type == typeof(int)) set((int)Math.Round(r[0]));
            else if (type == typeof(Vector2)) set(new Vector2(r[0], r[1]));
            else if (type == typeof(Vector3)) set(new Vector3(r[0], r[1], r[2]));
            else if (type == typeof(Quaternion)) set(Quaternion.Euler(r[0], r[1], r[2]));
            else set(new Color(r[0], r[1], r[2], r[3]));
        }

        static float[] Arr(object o)
        {
            switch (o)
            {
                case Vector2 v: return new[] { v.x, v.y };
                case Vector3 v: return new[] { v.x, v.y, v.z };
                case Quaternion q: var e = q.eulerAngles; return new[] { e.x, e.y, e.z };
                case Color c: return new[] { c.r, c.g, c.b, c.a };
                default: return new[] { Convert.ToSingle(o) };
            }
        }
    }

    // A tween or sequence: delay, loops (Restart or Yoyo), callbacks; position pos runs over [0, loops * duration].
    internal abstract class Tw
    {
        public object target;
        public float delay, duration, overshoot = 1.70158f, pos, waited;
        public int loops = 1, ease, loop = -1;
        public bool yoyo, paused, killed, started, complete, autoKill = true, startFired;
        public Action onStart, onUpdate, onComplete;

        public float Full => loops < 0 ? float.PositiveInfinity : duration * loops;
        public virtual bool Gone => target is UnityEngine.Object o && o == null;
        public virtual bool Has(object t, bool deep) => target != null && ReferenceEquals(target, t);
        protected abstract void Startup();
        protected abstract void Apply(float local, bool fire);

        public void Step(float dt)
        {
            if (waited < delay) { waited += dt; if (waited < delay) return; dt = waited - delay; }
            if (!startFired) { startFired = true; Begin(); onStart?.Invoke(); }
            Goto(pos + dt, true);
        }

        void Begin() { if (!started) { started = true; Startup(); } }

        // Moves to position p (after the delay), applies the value, fires OnUpdate and, at the very end, OnComplete.
        public void Goto(float p, bool fire)
        {
            Begin();
            pos = Math.Max(0f, Math.Min(p, Full));
            int l = duration > 0f ? (int)(pos / duration) : 0;
            float local = pos - l * duration;
            if (loops >= 0 && l >= loops) { l = loops - 1; local = duration; }
            if (loop >= 0 && l != loop)
            {
                bool back = yoyo && loop % 2 == 1, fwd = l > loop;
                Apply(fwd != back ? duration : 0f, fire && fwd);
                if (!yoyo) Apply(fwd ? 0f : duration, false);
            }
            loop = l;
            Apply(yoyo && l % 2 == 1 ? duration - local : local, fire);
            if (fire) onUpdate?.Invoke();
            if (loops >= 0 && pos >= Full && !complete)
            {
                complete = true;
                if (autoKill) killed = true;
                if (fire) onComplete?.Invoke();
            }
        }

        // Seek used when nested in a sequence: t counts from the item's start, delay included.
        public void Seek(float t, bool fire)
        {
            if (fire && !startFired && t >= delay) { startFired = true; onStart?.Invoke(); }
            if (t < delay) startFired = false;
            if (t < delay + Full) complete = false;
            Goto(t - delay, fire && t >= delay);
        }

        public void Rewind() { complete = false; Goto(0f, false); paused = true; }
    }

    internal sealed class PropTween : Tw
    {
        public List<Prop> props = new List<Prop>();
        protected override void Startup() { foreach (var p in props) p.Start(); }
        protected override void Apply(float local, bool fire)
        {
            if (Gone) return;
            float k = Easing.Eval(ease, duration > 0f ? local / duration : 1f, overshoot);
            foreach (var p in props) p.Set(k);
        }
    }

    internal sealed class Seq : Tw
    {
        public readonly List<(float at, Tw tw, Action call)> items = new List<(float, Tw, Action)>();
        public float lastAt;
        float cur = -1f;

        public override bool Gone => items.Exists(i => i.tw != null) && items.TrueForAll(i => i.tw == null || i.tw.Gone);
        public override bool Has(object t, bool deep) => base.Has(t, deep) || deep && items.Exists(i => i.tw != null && i.tw.Has(t, deep));

        public void Insert(float at, Tw tw, Action call)
        {
            if (tw != null) { TweenRunner.tweens.Remove(tw); tw.autoKill = false; }
            items.Add((at, tw, call));
            lastAt = at;
            duration = Math.Max(duration, at + (tw != null ? tw.delay + tw.Full : 0f));
        }

        // Each item reads its start value after the ones before it ended, so chained tweens of one member follow on.
        protected override void Startup()
        {
            foreach (var i in items) if (i.tw != null) i.tw.Goto(i.tw.Full, false);
            for (int n = items.Count - 1; n >= 0; n--) if (items[n].tw != null) items[n].tw.Goto(0f, false);
        }

        protected override void Apply(float t, bool fire)
        {
            float p = cur;
            cur = t;
            if (t >= p)
            {
                foreach (var i in items.ToArray())
                {
                    float end = i.at + (i.tw != null ? i.tw.delay + i.tw.Full : 0f);
                    if (i.call != null) { if (fire && p < i.at && i.at <= t) i.call(); }
                    else if (i.at <= t && end > p) i.tw.Seek(t - i.at, fire);
                }
            }
            else
                for (int n = items.Count - 1; n >= 0; n--)
                {
                    var i = items[n];
                    if (i.tw != null && i.at <= p && i.at + i.tw.delay + i.tw.Full >= t) i.tw.Seek(Math.Max(0f, t - i.at), false);
                }
        }
    }

    // The running top-level tweens, advanced by the hidden updater each frame.
    internal static class TweenRunner
    {
        public static readonly List<Tw> tweens = new List<Tw>();
        static TweenUpdater updater;

        static TweenRunner() { Host.OnReset += () => { tweens.Clear(); updater = null; }; }

        public static T Add<T>(T tw) where T : Tw
        {
            if (updater == null)
            {
                var go = new GameObject("[Tweens]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<TweenUpdater>();
            }
            tweens.Add(tw);
            return tw;
        }

        public static void Step(float dt)
        {
            Exception error = null;
            foreach (var tw in tweens.ToArray())
            {
                if (tw.killed) continue;
                if (tw.Gone) tw.killed = true;
                else if (!tw.paused)
                    try { tw.Step(dt); } catch (Exception e) { tw.killed = true; error ??= e; }
            }
            tweens.RemoveAll(t => t.killed);
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        public static int Kill(object target, bool deep, bool completeFirst)
        {
            int n = 0;
            foreach (var tw in tweens.ToArray())
                if (!tw.killed && tw.Has(target, deep))
                {
                    if (completeFirst && !float.IsInfinity(tw.Full)) tw.Goto(tw.Full, true);
                    tw.killed = true;
                    n++;
                }
            tweens.RemoveAll(t => t.killed);
            return n;
        }

        public static bool IsTweening(object target, bool deep, bool playingOnly) =>
            tweens.Exists(t => !t.killed && !(playingOnly && (t.paused || t.complete)) && t.Has(target, deep));
    }

    internal sealed class TweenUpdater : MonoBehaviour
    {
        void Update() { TweenRunner.Step(Time.deltaTime); }
    }
}
