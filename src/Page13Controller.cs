/*
 * Runs a page where the reader pulls an alligator's stretchy tongue under three raining clouds
 * while a looping burn sound fades in. PlayIntro starts the rain and the burn loop, and FlyIn
 * tweens targetPercent along the "Default" sequence while a separate sequence tweens burnVolume.
 * When the fly-in finishes, StartInteraction wraps the tongue and head in pivot holders once, and
 * from then on dragging scales and rotates the tongue holder and shifts the head. Releasing snaps
 * to a release pose and bounces the head home, after which StartWagging re-enables input.
 * SetVolume applies burnVolume to the loop.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;


public class Page13Controller : PageController 
{
	private float endPercent = .8f;
	private SpiffySprite tongueflap;
	private SpiffySprite tongue;
	private SpiffySprite alligatorHead;
	private GameObject tongueHolder;
	private GameObject tongueOffsetHolder;
	private GameObject alligatorHeadHolder;
	private GameObject alligatorHeadOffsetHolder;
	private bool dragging;
	private Vector3 originalHeadPosition;
	/// <summary>
	/// Offset added to the head at full stretch, scaled down for shorter pulls.
	/// </summary>
	private Vector3 headVector = new Vector3(-13, 24, 0);
	public AudioClip grabClip;
	public AudioClip flapClip;
	public AudioClip stretchClip;
	private bool playedStretch;
	private AudioSource stretchSource;
	
	private float _targetPercent;
	
	private SpiffySprite cloud1;
	private SpiffySprite cloud2;
	private SpiffySprite cloud3;
	
	private RainCloud rainCloud1;
	private RainCloud rainCloud2;
	private RainCloud rainCloud3;
	
	private bool raining;
	public RainDrop rainDropPrefab;
	
	/// <summary>
	/// Applied to the global Physics.gravity when rain starts, so it affects every rigidbody in the
	/// scene.
	/// </summary>
	private float gravityFactor = 1000;
	
	private Sequence burnSequence;
	public AudioClip burnClip;
	
	private float _burnVolume;
	
	private bool arranged;
	
	private int numTimesStretched;
	private AudioSource soundSource;
	
	/// <summary>
	/// Both properties are public so HOTween can tween them by name.
	/// </summary>
	public float targetPercent
	{
		get { return _targetPercent; }
		set { _targetPercent = value; }
	}
	
	public float burnVolume
	{
		get { return _burnVolume; }
		set { _burnVolume = value; }
	}

    public override void Init(BookPage bookPage, BookController controller)
    {
		if (!initialized)
		{
	        base.Init(bookPage, controller);
			tongueflap = spiffyAnimation.spiffySprites["tongueflap"];
			tongueflap.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
			tongue = spiffyAnimation.spiffySprites["stretchytongue"];
			// The holders are only created here; they receive their children later in
			// StartInteraction, after the fly-in has moved the sprites.
			tongueHolder = new GameObject();
			tongueHolder.name = "tongueHolder";
			tongueHolder.transform.parent = spiffyAnimation.transform;
			tongueHolder.transform.position = tongue.transform.position;
			tongueOffsetHolder = new GameObject();
			tongueOffsetHolder.name = "offsetHolder";
			
			alligatorHead = spiffyAnimation.spiffySprites["alligatorhead"];
			alligatorHeadHolder = new GameObject();
			alligatorHeadHolder.name = "alligatorHeadHolder";
			alligatorHeadHolder.transform.parent = spiffyAnimation.transform;
			alligatorHeadHolder.transform.position = alligatorHead.transform.position;
			alligatorHeadOffsetHolder = new GameObject();
			alligatorHeadOffsetHolder.name = "offsetHolder";
			
			soundSource = gameObject.AddComponent<AudioSource>();
			
			stretchSource = gameObject.AddComponent<AudioSource>();
    		stretchSource.clip = stretchClip;
			
			cloud1 = spiffyAnimation.spiffySprites["cloud1"];
			cloud2 = spiffyAnimation.spiffySprites["cloud2"];
			cloud3 = spiffyAnimation.spiffySprites["cloud3"];
			
			rainCloud1 = cloud1.gameObject.AddComponent<RainCloud>();
			rainCloud2 = cloud2.gameObject.AddComponent<RainCloud>();
			rainCloud3 = cloud3.gameObject.AddComponent<RainCloud>();
			// All three clouds share the same drop prefab and settings.
			rainCloud1.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud2.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud3.Init(rainDropPrefab, 10, .3f, false, false, pageCamera.GetComponent<Camera>());
		}
		else
		{
			base.Init(bookPage, controller);
		}
    }
	
	protected override void ParseInteractions()
	{
		base.ParseInteractions();
		interactionsDictionary.Add("Number of Times Stretched", numTimesStretched.ToString());
	}
	
	public override void Reset()
	{
		base.Reset();
		numTimesStretched = 0;
		
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
		
		raining = false;
		
		HOTween.Kill(this);
		soundSource.Stop();
		targetPercent = 0;
		
		burnVolume = 0;
	}
	
	public void StartRain()
	{
		if (!raining)
		{
			raining = true;
			// The raining flag keeps repeated calls from restarting the clouds.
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
	
	public override void PlayIntro ()
	{
		base.PlayIntro();
		allowInteraction = false;
		FlyIn();
		soundSource.clip = burnClip;
		soundSource.loop = true;
		soundSource.Play();
		StartRain();
	}
	
	private void FlyIn()
	{
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseOutBack);
        parms.Prop("targetPercent", endPercent);
        parms.OnUpdate(new TweenDelegate.TweenCallback(UpdateAnimation));
		parms.OnComplete(new TweenDelegate.TweenCallback(StartInteraction));
        // One second from 0 to endPercent, with EaseOutBack overshooting before it settles.
        HOTween.To(this, 1, parms);
		
		// The burn loop jumps to full volume in .125 s, then eases down to half over 2 s; the
		// values reach the speaker only through SetVolume.
		burnSequence = new Sequence();
		parms = new TweenParms();
		parms.Ease(EaseType.EaseInQuad);
		parms.Prop("burnVolume", 1f);
		burnSequence.Append(HOTween.To(this, .125f, parms));
		parms = new TweenParms();
		parms.Ease(EaseType.EaseInOutQuad);
		parms.Prop("burnVolume", .5f);
		burnSequence.Append(HOTween.To(this, 2f, parms));
		burnSequence.Play();
	}
	
	private void UpdateAnimation()
	{
		float time = spiffyAnimation.sequences["Default"].duration * _targetPercent;
		spiffyAnimation.SnapToSequenceTime("Default", time, false);
	}
	
	public void StartInteraction()
	{
		// Runs once: later calls only re-enable input and restart "Fly".
		if (!arranged)
		{
			tongueHolder.transform.position = tongue.transform.position;
			// Setting a parent keeps the world position, so the offset holder sits at the
			// animation origin under tongueHolder, and the tongue keeps its place on screen while
			// scaling or rotating tongueHolder pivots it about the point captured above.
			tongueOffsetHolder.transform.parent = spiffyAnimation.transform;
			tongueOffsetHolder.transform.localPosition = Vector3.zero;
			tongueOffsetHolder.transform.parent = tongueHolder.transform;
			tongue.transform.parent = tongueOffsetHolder.transform;
			
			alligatorHeadHolder.transform.localPosition = alligatorHead.transform.position;
			alligatorHeadOffsetHolder.transform.parent = spiffyAnimation.transform;
			alligatorHeadOffsetHolder.transform.localPosition = Vector3.zero;
			alligatorHeadOffsetHolder.transform.parent = alligatorHeadHolder.transform;
			alligatorHead.transform.parent = alligatorHeadOffsetHolder.transform;
			// Home position for the head; ContinueInput offsets from it and StopInput tweens back
			// to it.
			originalHeadPosition = alligatorHeadHolder.transform.localPosition;
			
			arranged = true;
		}
		allowInteraction = true;
		spiffyAnimation.StartSequence("Fly");
	}
	
	public override void StartInput (Vector3 position)
	{
		base.StartInput (position);
		Rect forHotspot = interactionBounds[0];
		Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		if (!dragging && forHotspot.Contains(inputPos))
		{
			interacted = true;
			numTimesStretched++;
			// Stops any head bounce still running from the previous release so the drag controls
			// the head directly.
			HOTween.Kill(alligatorHeadHolder);
			dragging = true;
			spiffyAnimation.PauseSequence();
			spiffyAnimation.SnapToPose("TonguePull");
			
			// Cleared so that the ContinueInput call below may start the stretch clip; it is then
			// marked played and the clip is restarted.
			playedStretch = false;
			
			soundSource.PlayOneShot(grabClip);
			
			// Sizes and aims the tongue immediately at the press point.
			ContinueInput(position);
			playedStretch = true;
			stretchSource.Play();
		}	
	}
	
	public override void ContinueInput (Vector3 position)
	{
		base.ContinueInput(position);
		if (dragging)
		{
			Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
			Vector3 deltaVector = inputPos - tongueHolder.transform.position;
			deltaVector.z = 0;
			// Tongue length follows the distance from its pivot: 250 units gives a scale of 2.
			float xScale = deltaVector.magnitude/100 * .8f;
			tongueHolder.transform.localScale = new Vector3(xScale, 1, 1);
			// The extra 180 degrees turns the holder so its negative x axis faces the input point,
			// less a 3 degree offset.
			float angle = (Mathf.Atan2(deltaVector.y, deltaVector.x) * Mathf.Rad2Deg) + 180 - 3f;
			tongueHolder.transform.rotation = Quaternion.Euler(new Vector3(0, 0, angle));
			Vector3 vector = originalHeadPosition;
			// The head moves linearly with distance up to 500 units: at 250 units it shifts by
			// half of headVector, (-6.5, 12).
			vector += headVector * Mathf.Clamp01(deltaVector.magnitude / 500f);
			alligatorHeadHolder.transform.localPosition = vector;
			
			// The stretch clip is re-armed below scale 1 (125 units) and plays again above scale 2
			// (250 units).
			if (xScale < 1) { playedStretch = false; }
			if (xScale > 2 && !playedStretch) { stretchSource.Play(); playedStretch = true; }
		}
		else
		{
			// When no drag is active, moves retry StartInput, so sliding into the hotspot starts a
			// pull.
			StartInput(position);
		}
	}

	public override void StopInput (Vector3 position)
	{
		base.StopInput (position);
		if (dragging)
		{
			dragging = false;
			// Input stays blocked until the head's bounce finishes and StartWagging re-enables it.
			allowInteraction = false;
			
			tongueflap.animatedSprite.SetFrame(0);
			spiffyAnimation.SnapToPose("TongueRelease");
			
			TweenParms parms = new TweenParms();
	        parms.Ease(EaseType.EaseOutBounce);
	        parms.Prop("localPosition", originalHeadPosition);
	        parms.OnComplete(new TweenDelegate.TweenCallback(StartWagging));
	        HOTween.To(alligatorHeadHolder.transform, 1.5f, parms);
			
			soundSource.PlayOneShot(flapClip);
			
			stretchSource.Stop();
		}
	}

	private void StartWagging()
	{
		allowInteraction = true;
		spiffyAnimation.StartSequence("Fly");
	}
	
	public override void SetVolume(float percent)
	{
		base.SetVolume(percent);
		// Overrides the source volume so the burn loop follows the tweened burnVolume, scaled by
		// the page volume.
		soundSource.volume = _burnVolume * percent;
	}
}
