// Stand-in for 2D Toolkit's tk2dCamera (the library is not available here): one pixel is one world unit.
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
    public int nativeResolutionWidth = 1536;
    public int nativeResolutionHeight = 2048;

    public Rect ScreenExtents { get { return new Rect(0, 0, Screen.width, Screen.height); } }

    public Vector2 TargetResolution { get { return new Vector2(Screen.width, Screen.height); } }
}
