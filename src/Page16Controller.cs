/*
 * Drives a page with a duck and a row of stretchy teeth under straight-down rain.
 * interactionBounds[0] is the duck, and each later entry i is tooth i, paired with
 * teethHolders[i-1] and teethClips[i-1]. Init wraps each tooth and the duck in holder objects
 * once. A press on the duck plays a wobble, while a press or a drag onto a tooth starts a pull:
 * ContinueInput turns the pull into vertical stretch, and StopInput springs the tooth back and
 * plays its clip if the pull went far enough.
 */
using UnityEngine;
using Holoville.HOTween;

public class Page16Controller : PageController
{	
	public RainDrop rainDropPrefab;
	
	public AudioClip		stretchClip;
	public AudioClip		duckClip;
	public AudioClip[]		teethClips;
	
	private AudioSource		stretchSource;
	
	
	private GameObject[]	teethHolders;
	private bool			dragging;
	private Vector3			startDragPosition;
	
	private GameObject		draggingHolder;
	private AudioClip 		draggingToothClip;
	
	private SpiffySprite	duck;
	private GameObject		duckHolder;
	
	private bool			pulledFarEnough;
	
	private SpiffySprite cloud1;
	private SpiffySprite cloud2;
	private SpiffySprite cloud3;
	private RainCloud    rainCloud1;
	private RainCloud	 rainCloud2;
	private RainCloud    rainCloud3;
	
	private float		gravityFactor = 1000.0f;
	
	private bool		raining;
	
	private int			numTeethPulled;
	private int			numDuckTouches;
	
	private AudioSource soundSource;
	
	public override void Init (BookPage bookPage, BookController controller)
	{
		if (!initialized)
		{
			base.Init(bookPage, controller);
			
			int numTeethAndDuck		= interactionBounds.Length;
			// One holder per tooth: the bounds count minus the duck's slot.
			teethHolders			= new GameObject[numTeethAndDuck - 1];
			
			for (int i = 1; i < numTeethAndDuck; i++)
			{
				SpiffySprite tooth = spiffyAnimation.spiffySprites["tooth" + i];
				
				GameObject toothHolder = new GameObject();
				toothHolder.name = "toothHolder" + i;
				toothHolder.transform.parent = spiffyAnimation.transform;
				// The holder copies the tooth's position and rotation, so scaling its y axis
				// stretches along the tooth's own axis, pivoting at the tooth's position.
				toothHolder.transform.position = tooth.transform.position;
				toothHolder.transform.localRotation = tooth.transform.localRotation;
				
				GameObject offsetHolder = new GameObject();
				offsetHolder.name = "offsetHolder";
				offsetHolder.transform.parent = spiffyAnimation.transform;
				offsetHolder.transform.localPosition = Vector3.zero;
				offsetHolder.transform.parent = toothHolder.transform;
				
				tooth.transform.parent = offsetHolder.transform;
				
				teethHolders[i-1] = toothHolder;
			}
			
			duck					= spiffyAnimation.spiffySprites["duck"];
			
			duckHolder				= new GameObject();
			duckHolder.name			= "duckHolder";
			duckHolder.transform.parent = spiffyAnimation.transform;
			duckHolder.transform.position = duck.transform.position;
			duckHolder.transform.localRotation = duck.transform.localRotation;
			
			GameObject duckOffsetHolder = new GameObject();
			duckOffsetHolder.name = "offsetHolder";
			duckOffsetHolder.transform.parent = spiffyAnimation.transform;
			duckOffsetHolder.transform.localPosition = Vector3.zero;
			duckOffsetHolder.transform.parent = duckHolder.transform;
			
			duck.transform.parent = duckOffsetHolder.transform;
			
			soundSource				= gameObject.AddComponent<AudioSource>();
			
			stretchSource			= gameObject.AddComponent<AudioSource>();
			stretchSource.clip		= stretchClip;
			
			cloud1 					= spiffyAnimation.spiffySprites["cloud1"];
			cloud2 					= spiffyAnimation.spiffySprites["cloud2"];
			cloud3 					= spiffyAnimation.spiffySprites["cloud3"];
			rainCloud1 				= cloud1.gameObject.AddComponent<RainCloud>();
			rainCloud2 				= cloud2.gameObject.AddComponent<RainCloud>();
			rainCloud3 				= cloud3.gameObject.AddComponent<RainCloud>();
			
			rainCloud1.Init(rainDropPrefab, 10, 0.3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud2.Init(rainDropPrefab, 10, 0.3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud3.Init(rainDropPrefab, 10, 0.3f, false, false, pageCamera.GetComponent<Camera>());
		}
		else
		{
			base.Init(bookPage, controller);
		}
	}
	
	protected override void ParseInteractions ()
	{
		base.ParseInteractions ();
		
		interactionsDictionary.Add("Number of Teeth Pulled", numTeethPulled.ToString());
		interactionsDictionary.Add("Number of Ducky Touches", numDuckTouches.ToString());
	}
	
	public override void Reset ()
	{
		base.Reset ();

		numTeethPulled = 0;
		numDuckTouches = 0;
		
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
		
		raining = false;
	}
	
	public override void PlayIntro ()
	{
		base.PlayIntro ();
		
		spiffyAnimation.StartSequence("Default");
		
		StartRain();
	}
	
	public void StartRain()
	{
		if (!raining)
		{
			raining = true;
			
			// Sets global gravity straight down, replacing any slanted gravity left by another
			// page.
			Physics.gravity = new Vector3(0.0f, -gravityFactor, 0.0f);
		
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
	
	protected override void FreezeRain ()
	{
		raining = false;
		
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
	}
	
	public override void StartInput (Vector3 position)
	{
		base.StartInput(position);
		
		if (interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)) )
		{
			// A touch during a running wobble is ignored and not counted.
			if (!HOTween.IsTweening(duckHolder.transform))
			{
				TweenParms duckParms = new TweenParms();
				// Yoyo with two loops goes out to scale 1.1 and a random tilt of plus or minus 10
				// degrees, then back again, taking 0.25 s each way.
				duckParms.Loops(2,LoopType.Yoyo);
				duckParms.Ease(EaseType.EaseInOutQuad);
				duckParms.Prop("localScale", Vector3.one * 1.1f);
				duckParms.Prop("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, Random.value > 0.5f ? -10.0f : 10.0f)));
				HOTween.To(duckHolder.transform, 0.25f, duckParms);
				
				interacted = true;
				numDuckTouches++;
				
				soundSource.PlayOneShot(duckClip);
			}
		}
		else
		{
			CheckToStartDrag(position);
		}
		
	}
	
	private void CheckToStartDrag(Vector3 position)
	{
		int numTeethAndDuck		= interactionBounds.Length;
		
		// There is no break, so if bounds overlap, the last matching tooth becomes the dragged
		// one.
		for (int i = 1; i < numTeethAndDuck; i++)
		{
			Rect clickBounds = interactionBounds[i];
			
			if (clickBounds.Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)) )
			{
				dragging = true;
				
				startDragPosition = position;
				
				draggingHolder = teethHolders[i-1];
				// Stops any spring-back tween still running on this tooth so it does not fight the
				// new drag.
				HOTween.Kill(draggingHolder.transform);
				
				draggingToothClip = teethClips[i-1];
				
				pulledFarEnough = false;
			}
		}
	}
	
	public override void ContinueInput (Vector3 position)
	{
		base.ContinueInput (position);
		
		if (dragging == true)
		{
			if (draggingHolder)
			{
				Vector3 deltaTranslation = position - startDragPosition;
				
				// Measured from where the drag began; a y change of -40 maps to full stretch, so
				// -20 gives percent 0.5 and a y scale of 1.3, and upward movement clamps to 0.
				float percent = Mathf.Clamp01(deltaTranslation.y / -40f);
				
				Vector3 scale = draggingHolder.transform.localScale;
				scale.y = 1.0f + (percent * 0.6f);
				draggingHolder.transform.localScale = scale;
				
				// Counts a pull once the stretch passes 0.1; the isPlaying check stops recounting
				// while the stretch sound plays, but a pull that is still held counts again after
				// the sound ends.
				if (percent > 0.1f && !stretchSource.isPlaying)
				{
					pulledFarEnough = true;
					numTeethPulled++;
					interacted = true;
					stretchSource.Play();
				}
			}
		}
		else
		{
			// A drag that starts elsewhere and slides onto a tooth still begins a pull, measured
			// from the point where it entered.
			CheckToStartDrag(position);
		}
	}
	
	public override void StopInput (Vector3 position)
	{
		base.StopInput (position);
		
		if (dragging == true)
		{
			TweenParms parms = new TweenParms();
			parms.Ease(EaseType.EaseOutBack);
			parms.Prop("localScale", Vector3.one);
			// EaseOutBack overshoots slightly past scale 1 before settling.
			HOTween.To(draggingHolder.transform, 0.125f, parms);
			
			if (pulledFarEnough)
			{
				// The tooth's clip plays only if the pull passed the 0.1 threshold during this
				// drag.
				soundSource.PlayOneShot(draggingToothClip);
				pulledFarEnough = false;
			}
			
			dragging = false;
			draggingHolder = null;
			draggingToothClip = null;
			
			stretchSource.Stop();
		}
	}
}
