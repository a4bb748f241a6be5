// Stand-in for UnityEngine's immediate-mode GUI, UnityEngine.UI (Image, Button) and UnityEngine.Events (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class GUI
    {
        public static Matrix4x4 matrix = Matrix4x4.identity;
        static readonly Stack<Vector2> groups = new Stack<Vector2>();
        static Vector2 offset;
        internal static void BeginFrame() { matrix = Matrix4x4.identity; groups.Clear(); offset = Vector2.zero; }
        // Mouse in GUI space: top-left origin, y down, through the inverse matrix, relative to the open groups.
        static Vector2 Mouse()
        {
            var m = Input.mousePosition;
            return matrix.InverseMultiply2D(new Vector2(m.x, Screen.height - m.y)) - offset;
        }
        /// <summary>
        /// Box and Label draw nothing in this stub, unlike Unity's GUI, which draws them. Button
        /// only tests the mouse and draws nothing either.
        /// </summary>
        public static void Box(Rect position, string text) { }
        public static void Label(Rect position, string text) { }
        public static bool Button(Rect position, string text) => Input.GetMouseButtonUp(0) && position.Contains(Mouse());
        public static void BeginGroup(Rect position) { groups.Push(offset); offset += position.position; }
        public static void EndGroup() { if (groups.Count > 0) offset = groups.Pop(); }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public abstract class UnityEventBase { }

    public class UnityEvent : UnityEventBase
    {
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void RemoveAllListeners() => listeners.Clear();
        public void Invoke() { foreach (var l in listeners.ToArray()) l(); }
    }
}

namespace UnityEngine.UI
{
    using UnityEngine.Events;

    public class Image : MonoBehaviour
    {
        static Material defaultMaterial;
        Material mat;
        public Color color = Color.white;
        public Sprite sprite;
        public Material material
        {
            get => mat ?? (defaultMaterial ??= new Material { name = "Default UI Material" });
            set => mat = value;
        }
    }

    // Clicked when the mouse is pressed and released inside its RectTransform (screen pixels, as an overlay canvas).
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
        [NonSerialized] bool pressed;

        bool Inside() => transform is RectTransform r && r.WorldRect().Contains(Input.mousePosition);
        void Update()
        {
            if (Input.GetMouseButtonDown(0)) pressed = Inside();
            else if (Input.GetMouseButtonUp(0))
            {
                bool click = pressed && Inside();
                pressed = false;
                if (click) onClick.Invoke();
            }
        }
    }
}
