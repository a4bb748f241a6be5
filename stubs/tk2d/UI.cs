// Stand-in for 2D Toolkit's tk2dButton and UI items (tk2dUIItem, tk2dUIScrollableArea); the library is not available here.
using System;
using UnityEngine;

// Pointer helpers shared by the buttons and UI items (mouse button 0 through Input).
internal static class tk2dPointer
{
    // The first camera that renders go's layer, else Camera.main.
    internal static Camera CameraFor(GameObject go)
    {
        foreach (Camera c in Camera.allCameras)
            if ((c.cullingMask & (1 << go.layer)) != 0) return c;
        return Camera.main;
    }

    // The nearest collider under the mouse among the layers cam renders.
    internal static Transform HitUnderMouse(Camera cam)
    {
        if (cam == null) return null;
        RaycastHit hit;
        if (!Physics.Raycast(cam.ScreenPointToRay(Input.mousePosition), out hit, Mathf.Infinity, cam.cullingMask)) return null;
        return hit.collider.transform;
    }

    internal static bool IsUnder(Transform t, Transform root)
    {
        for (; t != null; t = t.parent) if (t == root) return true;
        return false;
    }
}

public class tk2dButton : MonoBehaviour
{
    public Camera viewCamera;
    public string buttonDownSprite = "button_down";
    public string buttonUpSprite = "button_up";
    public string buttonPressedSprite = "button_up";
    public GameObject targetObject;
    public string messageName = "";

    int buttonDownSpriteId = -1, buttonUpSpriteId = -1, buttonPressedSpriteId = -1;
    bool pressed, showingPressed;

    tk2dBaseSprite Sprite { get { return GetComponent<tk2dBaseSprite>(); } }

    void Start()
    {
        tk2dBaseSprite sprite = Sprite;
        if (GetComponent<Collider>() == null && sprite != null)
        {
            // Like a collider added in the editor: fitted to the sprite.
            BoxCollider box = gameObject.AddComponent<BoxCollider>();
            Bounds b = sprite.GetBounds();
            box.center = b.center;
            box.size = new Vector3(b.size.x, b.size.y, 0.2f);
        }
        UpdateSpriteIds();
        Show(buttonUpSpriteId);
    }

    public void UpdateSpriteIds()
    {
        tk2dBaseSprite sprite = Sprite;
        tk2dSpriteCollectionData c = sprite != null ? sprite.Collection : null;
        buttonDownSpriteId = IdOf(c, buttonDownSprite);
        buttonUpSpriteId = IdOf(c, buttonUpSprite);
        buttonPressedSpriteId = IdOf(c, buttonPressedSprite);
    }

    static int IdOf(tk2dSpriteCollectionData c, string name)
    {
        return c != null && !string.IsNullOrEmpty(name) ? c.GetSpriteIdByName(name) : -1;
    }

    void Show(int id)
    {
        tk2dBaseSprite sprite = Sprite;
        if (id >= 0 && sprite != null && sprite.spriteId != id) sprite.SetSprite(id);
    }

    // Is the mouse inside this button's collider, as seen through its camera?
    bool MouseOver()
    {
        Collider col = GetComponent<Collider>();
        Camera cam = viewCamera != null ? viewCamera : tk2dPointer.CameraFor(gameObject);
        if (col == null || !col.enabled || cam == null) return false;
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        Vector3 p = ray.origin;
        Bounds b = col.bounds;
        RaycastHit hit;
        // Not when a nearer collider the camera sees (an input blocker) covers it.
        return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y
            && !Physics.Raycast(ray, out hit, b.min.z - p.z - 0.01f, cam.cullingMask);
    }

    void Update()
    {
        if (showingPressed)
        {
            showingPressed = false;
            Show(buttonUpSpriteId);
        }
        if (!pressed)
        {
            if (Input.GetMouseButtonDown(0) && MouseOver())
            {
                pressed = true;
                Show(buttonDownSpriteId);
            }
            return;
        }
        bool over = MouseOver();
        if (Input.GetMouseButton(0))
        {
            Show(over ? buttonDownSpriteId : buttonUpSpriteId);
            return;
        }
        pressed = false;
        if (!over)
        {
            Show(buttonUpSpriteId);
            return;
        }
        Show(buttonPressedSpriteId);
        showingPressed = true;
        if (targetObject != null && !string.IsNullOrEmpty(messageName)) targetObject.SendMessage(messageName);
    }

    void OnDisable()
    {
        pressed = false;
    }
}

public class tk2dUIItem : MonoBehaviour
{
    public event Action OnDown;
    public event Action OnClick;
    public event Action<tk2dUIItem> OnDownUIItem;
    public event Action<tk2dUIItem> OnClickUIItem;

    bool pressed;

    // The item owning the nearest collider under the mouse (the collider's object or a parent).
    static tk2dUIItem ItemUnderMouse(Camera cam)
    {
        for (Transform t = tk2dPointer.HitUnderMouse(cam); t != null; t = t.parent)
        {
            tk2dUIItem item = t.GetComponent<tk2dUIItem>();
            if (item != null && item.enabled) return item;
        }
        return null;
    }

    void Update()
    {
        // Only mouse button 0 read through Input is used in this stub; 2D Toolkit routes touches
        // and the mouse through its UI manager.
        if (Input.GetMouseButtonDown(0) && ItemUnderMouse(tk2dPointer.CameraFor(gameObject)) == this)
        {
            pressed = true;
            if (OnDown != null) OnDown();
            if (OnDownUIItem != null) OnDownUIItem(this);
        }
        else if (pressed && !Input.GetMouseButton(0))
        {
            pressed = false;
            if (ItemUnderMouse(tk2dPointer.CameraFor(gameObject)) != this) return;
            if (OnClick != null) OnClick();
            if (OnClickUIItem != null) OnClickUIItem(this);
        }
    }

    void OnDisable()
    {
        pressed = false;
    }
}

public class tk2dUIScrollbar : MonoBehaviour
{
    public float scrollBarLength;
}

// Vertical scrolling: the content container moves up by Value x (ContentLength - VisibleAreaLength);
// a mouse drag that starts on the area or its content scrolls it.
public class tk2dUIScrollableArea : MonoBehaviour
{
    public GameObject contentContainer;
    public tk2dUIScrollbar scrollBar;

    [SerializeField] float contentLength;
    [SerializeField] float visibleAreaLength;
    [SerializeField] float value;

    bool dragging;
    float dragStartY, dragStartValue;

    public float ContentLength
    {
        get { return contentLength; }
        set { contentLength = value; Apply(); }
    }

    public float VisibleAreaLength
    {
        get { return visibleAreaLength; }
        set { visibleAreaLength = value; Apply(); }
    }

    float Range { get { return Mathf.Max(0, contentLength - visibleAreaLength); } }

    public void SetScrollPercentWithoutEvent(float percent)
    {
        value = Mathf.Clamp01(percent);
        Apply();
    }

    void Apply()
    {
        if (contentContainer == null) return;
        Transform t = contentContainer.transform;
        Vector3 p = t.localPosition;
        // The scroll bar is never moved in this stub; 2D Toolkit's scrollable area keeps its
        // scroll bar in step with the value.
        t.localPosition = new Vector3(p.x, value * Range, p.z);
    }

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            dragging = tk2dPointer.IsUnder(tk2dPointer.HitUnderMouse(tk2dPointer.CameraFor(gameObject)), transform);
            dragStartY = Input.mousePosition.y;
            dragStartValue = value;
        }
        else if (dragging && !Input.GetMouseButton(0))
        {
            dragging = false;
        }
        else if (dragging && Range > 0)
        {
            SetScrollPercentWithoutEvent(dragStartValue + (Input.mousePosition.y - dragStartY) / Range);
        }
    }
}
