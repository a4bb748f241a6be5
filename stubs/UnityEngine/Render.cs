// Stand-in for UnityEngine's Camera (tk2d one-pixel-one-unit orthographic mapping), Renderer and Material (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        internal static readonly List<Camera> all = new List<Camera>();
        internal override void OnAttach() => all.Add(this);
        public int cullingMask = -1;
        public static Camera[] allCameras => all.FindAll(c => !c.destroyed && c.enabled && c.go.live && c.go.activeInHierarchy).ToArray();

        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (var c in all)
                {
                    if (c.destroyed || !c.go.live) continue;
                    if (first == null) first = c;
                    if (c.enabled && c.go.activeInHierarchy && c.go.tag == "MainCamera") return c;
                }
                return first;
            }
        }
        /// <summary>
        /// Maps one screen pixel to one world unit offset by the camera position, ignoring
        /// projection, size and viewport, unlike Unity.
        /// </summary>
        public Vector3 ScreenToWorldPoint(Vector3 s) { var p = transform.position; return new Vector3(p.x + s.x, p.y + s.y, s.z); }
        public Vector3 WorldToScreenPoint(Vector3 w) { var p = transform.position; return new Vector3(w.x - p.x, w.y - p.y, w.z); }
        public Ray ScreenPointToRay(Vector3 s) { var p = transform.position; return new Ray(new Vector3(p.x + s.x, p.y + s.y, p.z), Vector3.forward); }
    }

    public class Renderer : Component
    {
        public bool enabled = true;
        public Material material { get; set; }
    }

    public class MeshRenderer : Renderer { }

    public sealed class Shader : Object
    {
        /// <summary>
        /// Never returns null here, whereas Unity gives null for an unknown shader name.
        /// </summary>
        public static Shader Find(string name) => new Shader { name = name };
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        public Color color = Color.white;
        public Material() { }
        public Material(Shader shader) { }
        public Material(Material source) { name = source.name; color = source.color; foreach (var kv in source.floats) floats[kv.Key] = kv.Value; }
        public void SetFloat(string propertyName, float value) => floats[propertyName] = value;
        internal override Object CloneAsset() => new Material(this) { name = name + "(Clone)" };
    }
}
