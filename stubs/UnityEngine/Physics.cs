// Stand-in for UnityEngine's physics: colliders, raycasts, trigger enter/stay messages, Rigidbody integration, hinge joint settings (engine not available here).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        Vector3 dir;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
        public Vector3 direction => dir;
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider?.transform;
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();
        public bool enabled = true;
        public bool isTrigger;
        internal override void OnAttach() => all.Add(this);
        public Rigidbody attachedRigidbody
        {
            get { for (var t = transform; (object)t != null; t = t.parentT) { var r = t.go.GetComponent<Rigidbody>(); if (r != null) return r; } return null; }
        }
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);
        public Bounds bounds => WorldBounds();
        internal bool Usable => enabled && !destroyed && go.live && go.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        /// <summary>
        /// Unlike Unity, rotation neither tilts nor enlarges these bounds, and raycasts and trigger
        /// checks use them instead of the oriented box.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            return new Bounds(transform.TransformPoint(center), new Vector3(Math.Abs(s.x * size.x), Math.Abs(s.y * size.y), Math.Abs(s.z * size.z)));
        }
    }

    public class Collider2D : Behaviour { }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1, 1);
    }

    public class Rigidbody : Component
    {
        internal static readonly List<Rigidbody> all = new List<Rigidbody>();
        public Vector3 velocity, angularVelocity;
        public bool useGravity = true;
        public float mass = 1;
        internal const float angularDrag = 0.05f; // Unity's default
        internal override void OnAttach() => all.Add(this);
    }

    public struct JointSpring { public float spring, damper, targetPosition; }
    public struct JointLimits { public float min, max; }

    public class Joint : Component
    {
        public Vector3 anchor, axis = Vector3.right;
    }

    // Holds its settings only; no joint simulation here.
    public class HingeJoint : Joint
    {
        public bool useSpring, useLimits;
        public JointSpring spring;
        public JointLimits limits;
        /// <summary>
        /// Always 0 here, while Unity reports the current hinge angle.
        /// </summary>
        public float angle => 0f;
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        public static Vector3 gravity = new Vector3(0, -9.81f, 0);

        public static bool Raycast(Ray ray, out RaycastHit hit) => Raycast(ray, out hit, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hit, float maxDistance, int layerMask)
        {
            var hits = RaycastAll(ray, maxDistance, layerMask);
            hit = hits.Length > 0 ? hits[0] : default;
            return hits.Length > 0;
        }
        static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask)
        {
            var l = new List<RaycastHit>();
            foreach (var c in Collider.all)
            {
                if (!c.Usable || (layerMask & (1 << c.go.layer)) == 0) continue;
                var b = c.WorldBounds();
                if (Intersect(ray, b, out float d) && d <= maxDistance) l.Add(new RaycastHit { collider = c, distance = d });
            }
            l.Sort((a, b) => a.distance.CompareTo(b.distance));
            return l.ToArray();
        }
        static bool Intersect(Ray r, Bounds b, out float dist)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            Vector3 mn = b.min, mx = b.max;
            for (int i = 0; i < 3; i++)
            {
                float o = r.origin[i], d = r.direction[i];
                if (Math.Abs(d) < 1e-8f) { if (o < mn[i] || o > mx[i]) { dist = 0; return false; } continue; }
                float t1 = (mn[i] - o) / d, t2 = (mx[i] - o) / d;
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > tmin) tmin = t1;
                if (t2 < tmax) tmax = t2;
            }
            dist = tmin;
            return tmin <= tmax && tmin >= 0;
        }

        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>(), nowTouching = new HashSet<(Collider, Collider)>();
        static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();

        internal static void Reset() { touching.Clear(); gravity = new Vector3(0, -9.81f, 0); }
        internal static void Compact() { Collider.all.RemoveAll(c => c.destroyed); Rigidbody.all.RemoveAll(r => r.destroyed); }

        /// <summary>
        /// Bodies move by velocity alone and pass through colliders, and mass plays no part, unlike
        /// Unity, which resolves collisions.
        /// </summary>
        internal static void Simulate(float dt)
        {
            foreach (var rb in Rigidbody.all.ToArray())
            {
                if (rb.destroyed || !rb.go.live || !rb.go.activeInHierarchy) continue;
                if (rb.useGravity) rb.velocity += gravity * dt;
                rb.angularVelocity *= Mathf.Clamp01(1f - Rigidbody.angularDrag * dt);
                var t = rb.transform;
                t.position += rb.velocity * dt;
                float w = rb.angularVelocity.magnitude;
                if (w > 0) t.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, rb.angularVelocity) * t.rotation;
            }
            Triggers();
        }

        static void Triggers()
        {
            bool anyTrigger = false;
            foreach (var c in Collider.all) if (c.isTrigger && c.Usable) { anyTrigger = true; break; }
            if (!anyTrigger && touching.Count == 0) return;
            var active = new List<(Collider c, Bounds b, bool body)>();
            foreach (var c in Collider.all) if (c.Usable) active.Add((c, c.WorldBounds(), c.attachedRigidbody != null));
            nowTouching.Clear();
            foreach (var a in active)
            {
                if (!a.c.isTrigger) continue;
                foreach (var o in active)
                {
                    if ((object)o.c == a.c || (object)o.c.go == a.c.go || (!a.body && !o.body)) continue;
                    if (o.c.isTrigger && o.c.id < a.c.id) continue;
                    if (a.b.Intersects(o.b)) nowTouching.Add((a.c, o.c));
                }
            }
            // Pairs that stop overlapping are dropped silently, and no OnTriggerExit is sent,
            // unlike Unity.
            foreach (var p in nowTouching) Notify(p, touching.Contains(p) ? "OnTriggerStay" : "OnTriggerEnter");
            (touching, nowTouching) = (nowTouching, touching);
        }
        static void Notify((Collider a, Collider b) p, string msg) { Tell(p.a, p.b, msg); Tell(p.b, p.a, msg); }
        static void Tell(Collider self, Collider other, string msg)
        {
            if (!Object.Alive(self) || !Object.Alive(other)) return;
            foreach (var comp in self.go.components.ToArray())
            {
                if (!(comp is MonoBehaviour m) || m.destroyed || !m.enabled) continue;
                var key = (m.GetType(), msg);
                if (!handlers.TryGetValue(key, out var mi))
                {
                    mi = MonoBehaviour.FindMethod(m.GetType(), msg, false);
                    if (mi != null && mi.GetParameters().Length != 1) mi = null;
                    handlers[key] = mi;
                }
                if (mi != null) m.Run(mi, new object[] { other });
            }
        }
    }
}
