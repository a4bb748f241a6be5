/*
 * Animates a page turn from one value, percent, which runs from 0 to 1. TurnPage, TurnBackPage,
 * Curl and CurlBack tween percent, and while dragging the pointer sets it instead. Every frame
 * Update turns percent into the positions and rotations of page B and the page C mask, the shadow
 * alpha and the pitch of a looping sound. Awake finds the three page cameras. Update does nothing
 * until Start has found the transforms and sprites it moves. Each completion callback is held in a
 * field, so a new call replaces one still pending.
 */
using UnityEngine;
using System;
using Holoville.HOTween;
using RectangleExtensions;

public class PageTurn : MonoBehaviour
{
	/// <summary>
	/// All three cameras move to this x for ShowTOC, and to hideX for HideTOC.
	/// </summary>
	private const int showX = -310;
	private const int hideX = 0;

	// Page Turn
	public AudioClip turnClip;
	public Material maskMaterial;
	public tk2dBaseSprite[] masks;
	
	public bool dragging;
	
	public bool turning;
	
	public float previousPercent = 1f;
	/// <summary>
	/// Clamped to 0..1 every frame. HOTween tweens it by the name "percent", so renaming the field
	/// stops the four animation methods from moving the page.
	/// </summary>
	public float percent = 1f;
	public float curlPercent = 0.95f;
		
	public Camera pageACamera;
	public Camera pageBCamera;
	public Camera pageCCamera;
	
	public tk2dCamera pageACamera2D;
	public tk2dCamera pageBCamera2D;
	public tk2dCamera pageCCamera2D;
	
	private Transform pageBHolder;
	private Transform pageBInnerHolder;
	private Transform pageB;
	private tk2dSlicedSprite pageBMaskMain;
	private tk2dSlicedSprite pageBMaskBottom;
	private tk2dSlicedSprite pageBMaskLeft;
	private tk2dSlicedSprite pageBBack;
	private tk2dSlicedSprite pageBBorder;
	private tk2dSlicedSprite pageBShadow;
	private Color pageBShadowColor;
	
	private Transform pageCMaskHolder;
	private tk2dSlicedSprite pageCMaskMain;
	private tk2dSlicedSprite pageCShadow;
	private Color pageCShadowColor;
	
	private Action curlCallback;
	private Action curlBackCallback;
	private Action<int> turnPageCallback;
	
	private int turnToPageIndex = 0;
	
	private bool started = false;
	
	void Awake () 
	{
		pageACamera = transform.Find("A").GetComponentInChildren<Camera>();
		pageBCamera = transform.Find("B").GetComponentInChildren<Camera>();
		pageCCamera = transform.Find("C").GetComponentInChildren<Camera>();
		
		pageACamera2D = pageACamera.GetComponent<tk2dCamera>();
		pageBCamera2D = pageBCamera.GetComponent<tk2dCamera>();
		pageCCamera2D = pageCCamera.GetComponent<tk2dCamera>();
	}
	
	public void Start() 
	{
		foreach (tk2dBaseSprite mask in masks)
		{
			mask.GetComponent<Renderer>().material = maskMaterial;
		}
		
		pageBHolder = transform.Find("B").Find("pageBHolder");
		pageBInnerHolder = pageBHolder.Find("pageBInnerHolder");
		pageB = pageBInnerHolder.Find("pageB");
		
		// Shadow
		pageBShadow = pageBHolder.Find("shadow").GetComponent<tk2dSlicedSprite>();
		// The original shadow colors are kept so that Update scales alpha from them each frame,
		// instead of scaling an already scaled value.
		pageBShadowColor = pageBShadow.color;
		
		// Masks
		pageBMaskMain = pageBHolder.Find("pageBMaskMain").GetComponent<tk2dSlicedSprite>();
		pageBMaskBottom = pageB.Find("pageBMaskBottom").GetComponent<tk2dSlicedSprite>();
		pageBMaskLeft = pageB.Find("pageBMaskLeft").GetComponent<tk2dSlicedSprite>();
		pageBBack = pageB.Find("pageBack").GetComponent<tk2dSlicedSprite>();
		pageBBorder = pageB.Find("pageBorder").GetComponent<tk2dSlicedSprite>();
		
		pageCMaskHolder = transform.Find("C").Find("pageCMaskHolder");
		pageCMaskMain = pageCMaskHolder.Find("pageCMaskMain").GetComponent<tk2dSlicedSprite>();
		pageCShadow = pageCMaskHolder.Find("shadow").GetComponent<tk2dSlicedSprite>();
		pageCShadowColor = pageCShadow.color;
		
		// Set up sound
		gameObject.AddComponent<AudioSource>();
		GetComponent<AudioSource>().clip = turnClip;
		GetComponent<AudioSource>().loop = true;
		GetComponent<AudioSource>().Play();
		GetComponent<AudioSource>().pitch = 0f;
		GetComponent<AudioSource>().volume = 0.28f;
		
		AdjustForAspect();
		
		started = true;
	}
	
	/// <summary>
	/// Fits the masks, back, border and shadow widths to the visible extents of the page B camera,
	/// and moves the offset masks by whole screen sizes. With 1024 by 768 extents, the bottom and
	/// left masks sit at (-1024, -768) and the page C mask at (-3072, -768).
	/// </summary>
	private void AdjustForAspect()
	{
		Vector2 newDim = new Vector2(pageBCamera2D.ScreenExtents.width, pageBCamera2D.ScreenExtents.height);
		
		pageBMaskMain.dimensions = newDim;
		
		pageBMaskBottom.dimensions = newDim;
		Vector3 bottomMaskPos = pageBMaskBottom.transform.localPosition;
		bottomMaskPos.x = -newDim.x;
		bottomMaskPos.y = -newDim.y;
		
		pageBMaskBottom.transform.localPosition = bottomMaskPos;
		
		pageBMaskLeft.dimensions = newDim;
		
		bottomMaskPos = pageBMaskLeft.transform.localPosition;
		bottomMaskPos.x = -newDim.x;
		bottomMaskPos.y = -newDim.y;
		pageBMaskLeft.transform.localPosition = bottomMaskPos;
		
		pageBBack.dimensions = newDim;
		
		pageBBorder.dimensions = newDim;
		
		pageBShadow.dimensions = new Vector2(newDim.x, pageBShadow.dimensions.y);
		
		pageCMaskMain.dimensions = newDim;

		Vector3 pos = pageCMaskMain.transform.localPosition;
		pos.x = -newDim.x * 3f;
		pos.y = -newDim.y;
		
		pageCMaskMain.transform.localPosition = pos;
		
		pageCShadow.dimensions = new Vector2(newDim.x, pageCShadow.dimensions.y);
	}

	public void ShowTOC(bool animate)
	{
		MoveCamerasToX(showX, animate);
	}
	
	public void HideTOC(bool animate)
	{
		MoveCamerasToX(hideX, animate);
	}
	
	/// <summary>
	/// Moves all three cameras to the same point (x, 0, -200), either over 0.5 s with exponential
	/// easing or at once, so the page layers move together.
	/// </summary>
	private void MoveCamerasToX(int moveToX, bool animate)
	{
		Vector3 targetPos = new Vector3(moveToX, 0f, -200f);
		
		if (animate)
		{
			HOTween.To (pageACamera.transform, 0.5f,
					new TweenParms().Prop("localPosition", targetPos).Ease(EaseType.EaseInOutExpo));
			HOTween.To (pageBCamera.transform, 0.5f,
					new TweenParms().Prop("localPosition", targetPos).Ease(EaseType.EaseInOutExpo));
			HOTween.To (pageCCamera.transform, 0.5f,
					new TweenParms().Prop("localPosition", targetPos).Ease(EaseType.EaseInOutExpo));
		}
		else
		{
			pageACamera.transform.localPosition = targetPos;
			pageBCamera.transform.localPosition = targetPos;
			pageCCamera.transform.localPosition = targetPos;
		}
	}
	
	/// <summary>
	/// Tweens percent down to 0, then TurnPageHandler passes index to callback. The tween lasts as
	/// many seconds as percent currently holds: 1 s from 1, or 0.4 s after a drag released at 0.4.
	/// Clearing dragging stops Update from writing the pointer position over the tween.
	/// </summary>
	public void TurnPage(Action<int> callback, int index) 
	{
		turning = true;
		dragging = false;
		
		turnPageCallback = callback;
		turnToPageIndex = index;
		
		TweenParms tp = new TweenParms().Ease(EaseType.EaseOutQuad).NewProp("percent", 0f);
		tp.OnComplete(TurnPageHandler);
		HOTween.To(this, percent, tp);
	}
	
	/// <summary>
	/// Turns the back page backwards - usually used for going back to the previous page
	/// </summary>
	/// <param name='callback'>
	/// Callback.
	/// </param>
	public void TurnBackPage(Action<int> callback, int index) 
	{
		// Works like TurnPage, except that percent goes up to 1 and the tween always lasts 1 s.
		turning = true;
		dragging = false;
		
		turnPageCallback = callback;
		turnToPageIndex = index;
		
		TweenParms tp = new TweenParms().Ease(EaseType.EaseOutQuad).NewProp("percent", 1f);
		tp.OnComplete(TurnPageHandler);
		HOTween.To(this, 1f, tp);
	}
		
	/// <summary>
	/// Both turns end here. turning is cleared only after the callback has run, so the callback
	/// still sees it as true.
	/// </summary>
	private void TurnPageHandler()
	{
		if (turnPageCallback != null)
			turnPageCallback(turnToPageIndex);
			
		turning = false;
	}
	
	public void Curl(Action callback)
	{
		curlCallback = callback;
		
		TweenParms tp = new TweenParms().Ease(EaseType.EaseOutQuad).NewProp("percent", curlPercent);
		tp.OnComplete(CurlHandler);
		HOTween.To(this, 0.5f, tp);
	}
	
	public void CurlBack(Action callback)
	{
		curlBackCallback = callback;
		
		TweenParms tp = new TweenParms().Ease(EaseType.EaseOutQuad).NewProp("percent", 0f);
		tp.OnComplete(CurlBackHandler);
		HOTween.To(this, 0.5f, tp);
	}
	
	private void CurlBackHandler()
	{
		if (curlBackCallback != null)
			curlBackCallback();
	}
	
	private void CurlHandler()
	{
		turning = false;
		if (curlCallback != null)
			curlCallback();
	}
	
	public void Update() 
	{
		if (started)
		{
			// While the page rests at 0, the looping clip is rewound, so the next movement starts
			// at the beginning of the clip.
			if (percent == 0f && GetComponent<AudioSource>())
				GetComponent<AudioSource>().time = 0f;
			
			// While dragging, the pointer's horizontal screen position sets percent: the left edge
			// gives 0 and the right edge gives 1.
			if (dragging)
				percent = (Input.mousePosition.x / Screen.width);
			
			percent = Mathf.Clamp01(percent);
			
			// Rotate pages around the spine progressively as the percentage increases
			
			pageB.localPosition = new Vector3((-(1536f * (1f - percent))), pageB.localPosition.y, pageB.localPosition.z);
			
			// The holder slides right by percent of 1536 while page B slides back by the
			// remainder. Both holders rotate by -45 degrees times percent, which is -90 degrees in
			// total for page B. At 0.5 the holder sits at x 768, page B sits at -768 inside it,
			// and each holder is turned -22.5 degrees.
			pageBHolder.localPosition = new Vector3(1536f * percent, pageBHolder.localPosition.y, pageBHolder.localPosition.z);
			pageBHolder.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, -45f * percent));
			pageBInnerHolder.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, -45f * percent));
			
			pageCMaskHolder.localPosition = new Vector3(1536f * percent, pageCMaskHolder.localPosition.y, pageCMaskHolder.localPosition.z);
			pageCMaskHolder.localRotation = Quaternion.Euler (new Vector3 (0f, 0f, -45f * percent));
			
			// Shadow alpha rises from 0 at percent 0 to its stored value at 0.075 and stays there;
			// at 0.03 it is 40 percent of the stored value.
			float shadowScale = Mathf.Clamp01(percent / 0.075f);
			Color newPageBShadowColor = pageBShadowColor;
			newPageBShadowColor.a *= shadowScale;
			pageBShadow.color = newPageBShadowColor;
			
			Color newPageCShadowColor = pageCShadowColor;
			newPageCShadowColor.a *= shadowScale;
			pageCShadow.color = newPageCShadowColor;
			
			// Pitch is the change in percent per frame, measured against the clip length. With a 1
			// s clip and a 0.0167 s frame, a change of 0.02 gives a pitch of about 1.2. No change
			// gives 0, and so does a change of exactly 1.
			float percentDelta = percent - previousPercent;
			float timeDelta = Time.deltaTime / turnClip.length;
			float audibleSpeed;
			if (percentDelta < 1f)
				audibleSpeed = percentDelta / timeDelta;
			else
				audibleSpeed = 0f;
			
			if (GetComponent<AudioSource>())
				GetComponent<AudioSource>().pitch = audibleSpeed;
			
			previousPercent = percent;
		}
	}
}
