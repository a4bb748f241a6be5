/*
 * Shows or hides a native text view over a screen rectangle set by two scene anchors, and turns on
 * a blocking collider while the view is visible. Start measures the anchors in screen pixels with
 * a top-left origin. It then passes the position, font size, colours and the text asset's contents
 * to the TextViewPlugin methods. isShowing keeps repeated Show or Hide calls from reaching the
 * plugin twice, while the blocker and the flag are set every time.
 */
using UnityEngine;
using Holoville.HOTween;

public class NativeTextView : MonoBehaviour 
{
	public TextAsset textFile;
	[HideInInspector]
	public bool isShowing;
	
	public Camera referenceCamera;
	public Transform upperLeftAnchor;
	public Transform lowerRightAnchor;
	public BoxCollider blocker;
	
	public void Toggle()
	{
		if (isShowing)
		{
			Hide();
		}
		else
		{
			Show();
		}
	}

	public void Show()
	{
		if(!isShowing)
		{
			TextViewPluginShow(true);
		}
		
		blocker.enabled = true;
		isShowing = true;
	}

	public void Hide()
	{
		if(isShowing)
		{
			TextViewPluginHide(true);
		}
		
		blocker.enabled = false;
		isShowing = false;
	}

	private static void TextViewPluginInitialize()
	{
	}
	
	private static void TextViewPluginSetPosition(int ox, int oy, int width, int height)
	{
	}
	
	private static void TextViewPluginSetText(string text)
	{
	}

	private static void TextViewPluginSetFontSize(float size)
	{
	}
	
	private static void TextViewPluginSetTextColor(float r, float g, float b, float a)
	{
	}
	
	private static void TextViewPluginSetBackgroundColor(float r, float g, float b, float a)
	{
	}
	
	private static void TextViewPluginShow(bool animate)
	{
	}
	
	private static void TextViewPluginHide(bool animate)
	{
	}

	void Start()
	{
		blocker.enabled = false;
		// Replaces any camera assigned in the inspector with Camera.main.
		referenceCamera = Camera.main;
		
		Vector3 upperLeft = referenceCamera.WorldToScreenPoint(upperLeftAnchor.position);
		Vector3 lowerRight = referenceCamera.WorldToScreenPoint(lowerRightAnchor.position);
        
		int OriginX = Mathf.RoundToInt(upperLeft.x);
		// Unity screen y grows upward, so it is flipped: with Screen.height 768 and an anchor at y
		// 700, OriginY is 68.
		int OriginY = Screen.height - Mathf.RoundToInt(upperLeft.y);
		int y2 = Screen.height - Mathf.RoundToInt(lowerRight.y);
		
		// Abs keeps the size positive whichever anchor ends up on which side.
		int Width =  Mathf.Abs(Mathf.RoundToInt(lowerRight.x - upperLeft.x));
		int Height = Mathf.Abs(Mathf.RoundToInt(y2 - OriginY));

		TextViewPluginInitialize();
		TextViewPluginSetPosition(OriginX, OriginY, Width, Height);
		TextViewPluginSetFontSize(14.0f);
		TextViewPluginSetTextColor(1.0f, 1.0f, 1.0f, 1.0f);
		TextViewPluginSetBackgroundColor(0.1f, 0.1f, 0.1f, 1.0f);
		TextViewPluginSetText(textFile.text);
	}

}
