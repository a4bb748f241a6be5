/*
 * Drives a page where a megaphone shakes and sends out sound waves while the reader scrubs a
 * talking clip by dragging across interaction bounds[0], with rain falling on a slant behind it.
 * Init builds the audio sources, three rain clouds and a pool of wave objects once. PlayIntro
 * starts the rocket loop and the rain. StartInteraction must run before any input, because
 * StartInput, ContinueInput, Update and ReleaseWave use the holder, megaphone and vibration
 * sequence it creates. The drag handlers set the talking source's pitch from finger speed and play
 * or pause the shake, and Update emits a pooled wave every interval while the shake runs and
 * pauses it once talking ends.
 */
using UnityEngine;
using Holoville.HOTween;

public class Page15Controller : PageController
{
	public GameObject soundWavePrefab;
	public RainDrop rainDropPrefab;
	
	public AudioClip feedbackClip;
	public AudioClip talkingClip;
	public AudioClip wooshClip;
	public AudioClip rocketClip;
	
	private AudioSource rocketSource;
	private AudioSource feedbackSource;
	private AudioSource talkingSource;
	
	/// <summary>
	/// Wave objects reused round-robin; waveIndex is the slot ReleaseWave hands out next and wraps
	/// to 0 at wavePoolSize.
	/// </summary>
	private GameObject[] wavePool;
	private int waveIndex;
	
	private int		   wavePoolSize				= 10;
	private float	   waveInterval				= 0.2f;
	
	/// <summary>
	/// Seconds accumulated toward the next wave; it only advances while the vibration sequence is
	/// playing.
	/// </summary>
	private float	   waveTime;
	
	private GameObject holder;
	private bool	   dragging;
	private GameObject jubitronbgHolder;
	private Vector3 	startDragPosition;
	private Vector3 	startHolderPosition;
	
	private Tweener backTween;
	
	private SpiffySprite cloud1;
	private SpiffySprite cloud2;
	private SpiffySprite cloud3;
	private RainCloud    rainCloud1;
	private RainCloud	 rainCloud2;
	private RainCloud    rainCloud3;
	
	private float		 rocketVolume				= 0.33f;
	
	private float		 gravityFactor				= 1000.0f;
	
	private bool		 raining;
	
	private int			 numDrags;
	
	private SpiffySprite megaphone;
	
	
	private Sequence	vibrationSequence;
	
	/// <summary>
	/// Horizontal drag position from the previous input event, as a 0..1 fraction of bounds[0]'s
	/// width, used to measure how far the finger moved in one frame.
	/// </summary>
	private float		previousPercent;
	
	public override void Init (BookPage bookPage, BookController controller)
	{
		// Components and pooled waves are created only on the first call; later calls just rerun
		// the base setup, so repeated visits do not add more AudioSources or RainClouds.
		if (!initialized)
		{
			base.Init(bookPage, controller);
			
			rocketSource = gameObject.AddComponent<AudioSource>();
			rocketSource.clip = rocketClip;
			rocketSource.loop = true;
			
			feedbackSource = gameObject.AddComponent<AudioSource>();
			feedbackSource.clip = feedbackClip;
			
			talkingSource = gameObject.AddComponent<AudioSource>();
			talkingSource.clip = talkingClip;
			
			cloud1 = spiffyAnimation.spiffySprites["cloud1"];
			cloud2 = spiffyAnimation.spiffySprites["cloud2"];
			cloud3 = spiffyAnimation.spiffySprites["cloud3"];
			
			rainCloud1 = cloud1.gameObject.AddComponent<RainCloud>();
			rainCloud2 = cloud2.gameObject.AddComponent<RainCloud>();
			rainCloud3 = cloud3.gameObject.AddComponent<RainCloud>();
			
			rainCloud1.Init(rainDropPrefab, 10, 0.3f, 0.5f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud2.Init(rainDropPrefab, 10, 0.3f, false, false, pageCamera.GetComponent<Camera>());
			rainCloud3.Init(rainDropPrefab, 10, 0.3f, false, false, pageCamera.GetComponent<Camera>());
			
			wavePool = new GameObject[wavePoolSize];
			for (int i = 0; i < wavePoolSize; i++)
			{
				GameObject wave = Instantiate(soundWavePrefab) as GameObject;
				wave.transform.parent = spiffyAnimation.transform;
				// Parked off to the side and inactive until ReleaseWave places and enables it.
				wave.transform.localPosition = new Vector3(-500.0f, -500.0f, 0.0f);
				wave.SetActive(false);
				
				wavePool[i] = wave;
			}
		}
		else
		{
			base.Init(bookPage, controller);
		}
	}
	
	protected override void ParseInteractions ()
	{
		base.ParseInteractions ();
		
		interactionsDictionary.Add("Number of Times Dragged", numDrags.ToString());
	}
	
	public override void Reset ()
	{
		base.Reset ();
		
		numDrags = 0;
		dragging = false;
		waveTime = 0f;

		// Rewinding before stopping makes the next Play start from the beginning of the clip.
		talkingSource.time = 0.0f;
		feedbackSource.time = 0.0f;
		
		rocketSource.Stop();
		talkingSource.Stop();
		feedbackSource.Stop();
		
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
		
		// Interaction stays off until StartInteraction turns it back on.
		allowInteraction = false;
		
		spiffyAnimation.StartSequence("Default");
		
		rocketSource.Play();
		
		StartRain();
	}
	
	public void StartRain()
	{
		// The raining flag keeps repeated calls from restarting clouds that are already raining.
		if (!raining)
		{
			raining = true;
			
			// A downward gravity of 1000 rotated 13 degrees about z gives roughly (225, -974, 0),
			// so drops fall on a slant; Physics.gravity is global and keeps this value until
			// something else sets it.
			Vector3 gravity = new Vector3(0.0f, -gravityFactor, 0.0f);
			gravity = Quaternion.Euler(0.0f, 0.0f, 13.0f) * gravity;
			
			Physics.gravity = gravity;
		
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
	
	/// <summary>
	/// Stops new drops without calling ResetDrops, unlike StopRain.
	/// </summary>
	protected override void FreezeRain ()
	{
		raining = false;
		
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
	}
	
	public void StartInteraction()
	{
		megaphone = spiffyAnimation.spiffySprites["megaphonefg"];
		
		// The megaphone ends up nested as holder, then offsetHolder, then megaphone, with holder
		// placed at the megaphone's position, so scaling and rotating holder pivots around that
		// point while the megaphone keeps its world position.
		holder = new GameObject();
		holder.name = "holder";
		holder.transform.parent = spiffyAnimation.transform;
		holder.transform.position = megaphone.transform.position;
		
		GameObject offsetHolder = new GameObject();
		offsetHolder.name = "offsetHolder";
		offsetHolder.transform.parent = spiffyAnimation.transform;
		offsetHolder.transform.localPosition = Vector3.zero;
		offsetHolder.transform.parent = holder.transform;
		
		megaphone.transform.parent = offsetHolder.transform;
		
		allowInteraction = true;
		
		SetupVibration();
	}
	
	private void SetupVibration()
	{
		SequenceParms vibrationParms = new SequenceParms();
		// A loop count of -1 repeats forever; the five 0.02 s steps make one 0.1 s shake cycle
		// between scales 0.8 and 1.0 and tilts of plus and minus one degree.
		vibrationParms.Loops(-1);
		
		vibrationSequence = new Sequence(vibrationParms);
		
		TweenParms smallParms = new TweenParms();
		smallParms.Ease(EaseType.EaseInOutQuad);
		smallParms.NewProp("localScale", Vector3.one * 0.8f);
		smallParms.NewProp("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, 1f)));
		vibrationSequence.Append(HOTween.To(holder.transform, 0.02f, smallParms));
		
		TweenParms bigParms = new TweenParms();
		bigParms.Ease(EaseType.EaseInOutQuad);
		bigParms.NewProp("localScale", Vector3.one * 1.0f);
		bigParms.NewProp("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, -1f)));
		vibrationSequence.Append(HOTween.To(holder.transform, 0.02f, bigParms));
		
		smallParms = new TweenParms();
		smallParms.Ease(EaseType.EaseInOutQuad);
		smallParms.NewProp("localScale", Vector3.one * 0.8f);
		smallParms.NewProp("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, -1f)));
		vibrationSequence.Append(HOTween.To(holder.transform, 0.02f, smallParms));
		
		smallParms = new TweenParms();
		smallParms.Ease(EaseType.EaseInOutQuad);
		smallParms.NewProp("localScale", Vector3.one * 0.9f);
		smallParms.NewProp("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, 1f)));
		vibrationSequence.Append(HOTween.To(holder.transform, 0.02f, smallParms));
		
		smallParms = new TweenParms();
		smallParms.Ease(EaseType.EaseInOutQuad);
		smallParms.NewProp("localScale", Vector3.one * 1.0f);
		smallParms.NewProp("localRotation", Quaternion.Euler(new Vector3(0.0f, 0.0f, 1f)));
		vibrationSequence.Append(HOTween.To(holder.transform, 0.02f, smallParms));
	}
	
	public override void Update ()
	{
		base.Update ();
		
		if (vibrationSequence != null && !vibrationSequence.isPaused)
		{
			// Subtracting rather than zeroing keeps the remainder: with waveInterval 0.2, a
			// waveTime of 0.19 plus a 0.03 frame gives 0.22, releases one wave and carries 0.02
			// over. At most one wave is released per frame.
			waveTime += Time.deltaTime;
		
			if (waveTime > waveInterval)
			{
				waveTime -= waveInterval;
				ReleaseWave();
			}
		}
		
		// pause vibration if talking over
		if (vibrationSequence != null)
		{
			// Runs after the wave check, so the shake and wave emission stop once the talking clip
			// ends or the page is no longer activated.
			if (!talkingSource.isPlaying || !activated)
			{
				vibrationSequence.Pause();
			}
		}
	}
	
	public override void StartInput (Vector3 position)
	{
		base.StartInput(position);
		
		if (interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position)) )
		{
			feedbackSource.Play();
			
			vibrationSequence.Rewind();
			vibrationSequence.Play();
			
			dragging = true;
			
			waveTime = 0f;
			
			float inputX = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).x;
			
			// Fraction of the bounds' width at the touch point; with bounds x 100, width 400 and a
			// touch at x 300 this is 0.5.
			previousPercent = Mathf.Clamp01( (inputX - interactionBounds[0].x) / interactionBounds[0].width);
			
			talkingSource.Play();
			talkingSource.loop = true;
			// Playback starts at the same fraction of the clip, and pitch 0 holds it still until
			// the finger moves.
			talkingSource.time = previousPercent * talkingSource.clip.length;
			talkingSource.pitch = 0.0f;
			
			numDrags++;
		}
	}
	
	public override void ContinueInput (Vector3 position)
	{
		base.ContinueInput (position);
		
		if (dragging)
		{
			float inputX = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).x;
			
			float percent = Mathf.Clamp01( (inputX - interactionBounds[0].x) / interactionBounds[0].width);
			
			float delta = percent - previousPercent;
			// samples divided by length is the clip's sample rate, so sampleDelta reduces to
			// deltaTime / length, the fraction of the clip that normal-speed playback covers this
			// frame.
			float samples = talkingSource.clip.samples / talkingSource.clip.length;
			float sampleDelta = Time.deltaTime * samples / talkingSource.clip.samples;
			
			// Pitch is finger movement divided by that fraction; for a 4 s clip at deltaTime 0.02,
			// sampleDelta is 0.005, so moving 0.01 of the width gives pitch 2, moving left gives a
			// negative pitch and holding still gives 0.
			float newSampleOffset = delta / sampleDelta;
			
			talkingSource.pitch = newSampleOffset;
			
			// The shake runs only while the finger is moving and not pinned at either edge, where
			// the clamp stops percent from changing.
			if (newSampleOffset != 0.0f && percent > 0.0f && percent < 1.0f)
			{
				vibrationSequence.Play();
			}
			else
			{
				vibrationSequence.Pause();
			}
			
			previousPercent = percent;
		}
	}
	
	public override void StopInput (Vector3 position)
	{
		base.StopInput (position);
		
		if (dragging)
		{
			dragging = false;
			// Restores normal speed and turns looping off so the clip plays out to its end, after
			// which Update pauses the shake.
			talkingSource.pitch = 1.0f;
			talkingSource.loop = false;
			
			vibrationSequence.Play();
		}
	}
	
	public override void SetVolume(float percent)
	{
		base.SetVolume(percent);
		
		// The rocket plays at rocketVolume (0.33) times the page volume.
		rocketSource.volume	= rocketVolume * percent;
	}
	
	public void PlayWoosh()
	{
		feedbackSource.PlayOneShot(wooshClip);
	}
	
	/// <summary>
	/// The 0.75 s move and the fade finish before a slot comes round again, since each wave is
	/// reused 10 × 0.2 = 2 s after its release.
	/// </summary>
	private void ReleaseWave()
	{
		// get next wave
		GameObject wave = wavePool[waveIndex];
		tk2dSprite sprite = wave.GetComponent<tk2dSprite>();
		
		// start on mouth position
		wave.SetActive(true);
		wave.layer = gameObject.layer;
		
		Vector3 position = megaphone.transform.position;
		// Offsets the wave from the megaphone's position, and the z step of -0.02 pulls it in
		// front.
		position.x += 360f;
		position.y += 220f;
		position.z -= 0.02f;
		wave.transform.position = position;
		wave.transform.localScale = new Vector3(0.8f, 0.8f, 1.0f);
		wave.transform.localRotation = Quaternion.Euler(new Vector3(0.0f, 0.0f, 10.0f));
		
		// kill any existing tween
		HOTween.Kill(wave.transform);
		HOTween.Kill(sprite);
		
		// set alpha on opaque (may have been killed before fade finished)
		sprite.color = opaque;
		
		// handle move and scale out
		Vector3 endPos = wave.transform.position;
		endPos.x += 100f;
		endPos.y += 50f;
		Vector3 endScale = Vector3.one;
	
		TweenParms wavePosParms = new TweenParms();
		wavePosParms.Ease(EaseType.EaseOutQuad);
		wavePosParms.Prop("position", endPos);
		wavePosParms.Prop("localScale", endScale);
		HOTween.To(wave.transform, 0.75f, wavePosParms);
		
		// handle fade out
		wavePosParms = new TweenParms();
		wavePosParms.Ease(EaseType.EaseInQuad);
		wavePosParms.Prop("color", transparent);
		// The fade starts halfway through the 0.75 s move and lasts 0.25 s, so the wave is fully
		// transparent at 0.625 s, before it stops moving.
		wavePosParms.Delay(0.75f/2f);
		HOTween.To(sprite, 0.25f, wavePosParms);
		
		// iterate through wavepool for next wave release
		waveIndex++;
		if (waveIndex >= wavePoolSize)
		{
			waveIndex = 0;
		}
	}
}
