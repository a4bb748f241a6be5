/*
 * Runs a page with a rubber duck that wobbles when tapped and a drag that sets a "Drag" sequence
 * position, triggering two splashes when it drops back. _sequencePercent holds that position:
 * dragging sets it directly, and StopDragging tweens it back to .125 before resuming the "Default"
 * sequence. UpdateAnimation arms a splash once the position passes .5 and fires it when it falls
 * below .175, so each drop after a high pull splashes once. Splash sprites come from two fixed
 * pools of five that are reused in turn. Three rain clouds and a water loop run alongside.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Page14Controller : PageController 
{
	public RainDrop rainDropPrefab;
	public AudioClip splashClip;
	public AudioClip dripClip;
	public AudioClip waterLoop;
	public AudioClip duckClip;
	public tk2dAnimatedSprite leftSplashPrefab;
	public tk2dAnimatedSprite rightSplashPrefab;
	private int leftSplashIndex;
	private int rightSplashIndex;
	/// <summary>
	/// Local positions where the left and right splash animations play.
	/// </summary>
	private Vector3 leftSplashPosition = new Vector3(444, -806, .09f);
	private Vector3 rightSplashPosition = new Vector3(1200, -634, .09f);
	/// <summary>
	/// Each pool holds five sprites, so up to five splashes per side can animate at once before the
	/// oldest is reused.
	/// </summary>
	private tk2dAnimatedSprite[] leftSplashPool = new tk2dAnimatedSprite[5];
	private tk2dAnimatedSprite[] rightSplashPool = new tk2dAnimatedSprite[5];
	
	private bool dragging;
	private SpiffySprite duck;
	private GameObject duckHolder;
	private float startDragY;
	
	private float _sequencePercent;
	
	private bool allowSplash;
	
	private SpiffySprite cloud1;
	private SpiffySprite cloud2;
	private SpiffySprite cloud3;
	
	private RainCloud rainCloud1;
	private RainCloud rainCloud2;
	private RainCloud rainCloud3;
	
	private bool raining;
	
	private float gravityFactor = 1000;
	
	private int numSplashes;
	private int numDuckTouches;
	private AudioSource waterSource;
	
	/// <summary>
	/// Public property so HOTween can tween it by name in StopDragging.
	/// </summary>
	public float sequencePercent
	{
		get { return _sequencePercent; }
		set { _sequencePercent = value; }
	}

    public override void Init(BookPage bookPage, BookController controller)
    {
		if (!initialized)
		{
	        base.Init(bookPage, controller);
	        int count = leftSplashPool.Length;
			for (int i=0; i<count; i++)
			{
				tk2dAnimatedSprite sprite = Instantiate(leftSplashPrefab) as tk2dAnimatedSprite;
				sprite.gameObject.layer = gameObject.layer;
				sprite.transform.parent = spiffyAnimation.transform;
				// Pooled sprites start at (-1000, -1000) and are moved into place only when used.
				sprite.transform.localPosition = new Vector3(-1000, -1000, 0);
				leftSplashPool[i] = sprite;
			}
        	count = rightSplashPool.Length;
			for (int i=0; i<count; i++)
			{
				tk2dAnimatedSprite sprite = Instantiate(rightSplashPrefab) as tk2dAnimatedSprite;
				sprite.gameObject.layer = gameObject.layer;
				sprite.transform.parent = spiffyAnimation.transform;
				sprite.transform.localPosition = new Vector3(-1000, -1000, 0);
				rightSplashPool[i] = sprite;
			}
			
	        duck = spiffyAnimation.spiffySprites["duck"];
			duckHolder = new GameObject();
			duckHolder.name = "duckHolder";
			duckHolder.transform.parent = spiffyAnimation.transform;
			duckHolder.transform.position = duck.transform.position;
			// The holder copies the duck's position and rotation, and the zeroed offset holder
			// keeps the duck in place on screen, so tweening the holder's scale and rotation
			// pivots the duck about its own position.
			duckHolder.transform.localRotation = duck.transform.localRotation;
			GameObject offsetHolder = new GameObject();
			offsetHolder.name = "offsetHolder";
			offsetHolder.transform.parent = spiffyAnimation.transform;
			offsetHolder.transform.localPosition = Vector3.zero;
			offsetHolder.transform.parent = duckHolder.transform;
			duck.transform.parent = offsetHolder.transform;
			
			waterSource = gameObject.AddComponent<AudioSource>();
			
			cloud1 = spiffyAnimation.spiffySprites["cloud1"];
			cloud2 = spiffyAnimation.spiffySprites["cloud2"];
			cloud3 = spiffyAnimation.spiffySprites["cloud3"];
			
			rainCloud1 = cloud1.gameObject.AddComponent<RainCloud>();
			rainCloud2 = cloud2.gameObject.AddComponent<RainCloud>();
			rainCloud3 = cloud3.gameObject.AddComponent<RainCloud>();
			rainCloud1.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud2.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud3.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
		}
		else
		{
			base.Init(bookPage, controller);
		}
    }
	
	public override void PlayIntro()
	{
		base.PlayIntro();
		// Starting at the top and forcing a release tweens back to .125 over .5 s; on the way down
		// the position passes .175, so the intro plays one splash.
		sequencePercent = 1;
		UpdateAnimation();
		dragging = true;
		StopDragging();
		
		waterSource.clip = waterLoop;
		waterSource.loop = true;
		waterSource.Play();
		StartRain();
	}
	
	protected override void ParseInteractions()
	{
		base.ParseInteractions();
		
		interactionsDictionary.Add("Number of Splashes", numSplashes.ToString());
		interactionsDictionary.Add("Number of Ducky Touches", numDuckTouches.ToString());
	}
	
	public override void Reset()
	{
		base.Reset();
		
		numSplashes = 0;
		numDuckTouches = 0;
		
		// Ends any drag in progress before the position is set back to the top.
		StopDragging();
		
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
		
		raining = false;
		
		sequencePercent = 1;
		// Since 1 is above .5, this also arms the next splash.
		UpdateAnimation();
	}
	
	public void StartRain()
	{
		if (!raining)
		{
			raining = true;
			Physics.gravity = new Vector3(0, -gravityFactor, 0);
			rainCloud1.StartRaining();
			rainCloud2.StartRaining();
			rainCloud3.StartRaining();
		}
	}
	
	public void StopRain()
	{
		raining = false;
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
	}
	
	protected override void FreezeRain()
	{
		raining = false;
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
	}
	
	public override void StartInput (Vector3 position)
	{
		base.StartInput (position);
        Rect forHotSpot = interactionBounds[1];
        Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
        if (forHotSpot.Contains(inputPos))
        {
			// A tap is ignored while the wobble is still running.
			if (!HOTween.IsTweening(duckHolder.transform))
			{
				TweenParms parms = new TweenParms();
				// Two yoyo loops at .25 s each grow the duck to 1.1 and tilt it 10 degrees either
				// way at random, then return it, for .5 s in all.
				parms.Loops(2, LoopType.Yoyo);
		        parms.Ease(EaseType.EaseInOutQuad);
		        parms.Prop("localScale", Vector3.one * 1.1f);
		        bool rightAngle = (Random.value > .5f);
				parms.Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, (rightAngle ? -10 : 10))));
		        HOTween.To(duckHolder.transform, .25f, parms);
				interacted = true;
				numDuckTouches++;
				
				waterSource.PlayOneShot(duckClip);
			}
        }
        else
        {
            // A press outside the duck hotspot tries to start a drag instead.
            AttemptDrag(position);
        }
	}

    private void AttemptDrag(Vector3 position)
    {
        Rect forHotSpot = interactionBounds[0];
        Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		if (forHotSpot.Contains(inputPos))
		{
			// Kills the return tween on this so the drag takes over the position.
			HOTween.Kill(this);
			dragging = true;
			interacted = true;
			startDragY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;
			waterSource.PlayOneShot(dripClip);
		}
    }

	public override void ContinueInput (Vector3 position)
	{
		base.ContinueInput (position);
		if (dragging)
		{
			float inputY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;
			float distance = inputY - startDragY;
			// Each drag starts from .125 at the press point and spans the remaining .875 over 360
			// units: dragging up 180 gives .5625, and dragging up 360 reaches 1. Dragging down
			// about 51 units reaches 0.
			sequencePercent = Mathf.Clamp01(.125f + (distance/360f) * .875f);
			UpdateAnimation();
		}
        else
        {
            // Only the drag hotspot is retried on move, so sliding onto the duck does not wobble
            // it.
            AttemptDrag(position);
        }
	}

	public override void StopInput (Vector3 position)
	{
		base.StopInput (position);
		StopDragging();
	}
	
	private void StopDragging()
	{
		if (dragging)
		{
			dragging = false;
			// At or below .125, no tween runs and "GotoDefault" plays directly.
			if (sequencePercent > .125f)
			{
		        TweenParms parms = new TweenParms();
		        parms.Ease(EaseType.EaseOutBack);
		        parms.Prop("sequencePercent", .125f);
		        parms.OnUpdate(new TweenDelegate.TweenCallback(UpdateAnimation));
				parms.OnComplete(new TweenDelegate.TweenCallback(ResumeDefault));
				// Time is proportional to the distance left: from 1 it takes .5 s, from .5625 .25
				// s.
				float time = .5f * Mathf.Abs(sequencePercent - .125f)/.875f;
		        HOTween.To(this, time, parms);
			}
			else
			{
				spiffyAnimation.StartSequence("GotoDefault");
			}
		}
	}
	
	private void UpdateAnimation()
	{
		// Clamped here because tweens can overshoot the 0 to 1 range.
		sequencePercent = Mathf.Clamp01(sequencePercent);	
		// A splash is armed only after the position passes halfway, and fires the first time it
		// then falls below .175; a short pull and release never splashes.
		if (sequencePercent > .5f )
		{
			allowSplash = true;
		}
		if (allowSplash && sequencePercent < .175f)
		{
			Splash();
		}
		float time = spiffyAnimation.sequences["Drag"].duration * sequencePercent;
		spiffyAnimation.SnapToSequenceTime("Drag", time);
		// Renders right after the snap so the new pose shows on the same frame.
		spiffyAnimation.RenderSprites();
	}
	
	private void ResumeDefault()
	{
		spiffyAnimation.StartSequence("Default");
	}
	
	private void Splash()
	{
		// Repeats the arming check so a splash fires once per arming, however it is called.
		if (allowSplash)
		{
			numSplashes++;
			allowSplash = false;
			tk2dAnimatedSprite leftSplash = leftSplashPool[leftSplashIndex];
			// Round-robin: the index wraps after the fifth sprite, so the sixth splash reuses the
			// first slot.
			leftSplashIndex++;
			if (leftSplashIndex >= leftSplashPool.Length)
			{
				leftSplashIndex = 0;
			}
			leftSplash.transform.localPosition = leftSplashPosition;
			// The completion callback hides the sprite again, ready for reuse.
			leftSplash.animationCompleteDelegate = new tk2dAnimatedSprite.AnimationCompleteDelegate(SplashComplete);
			leftSplash.gameObject.SetActive(true);
			leftSplash.PlayFromFrame(0);
			
			tk2dAnimatedSprite rightSplash = rightSplashPool[rightSplashIndex];
			rightSplashIndex++;
			if (rightSplashIndex >= rightSplashPool.Length)
			{
				rightSplashIndex = 0;
			}
			rightSplash.transform.localPosition = rightSplashPosition;
			rightSplash.animationCompleteDelegate = new tk2dAnimatedSprite.AnimationCompleteDelegate(SplashComplete);
			rightSplash.gameObject.SetActive(true);
			rightSplash.PlayFromFrame(0);
			
			waterSource.PlayOneShot(splashClip);
		}
	}
	
	private void SplashComplete(tk2dAnimatedSprite sprite, int clipId)
	{
		sprite.gameObject.SetActive(false);
	}
}
