using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Page 9 controller.
/// 
/// Tap to pop the bobble of water off the flowers.
/// Drag from the top right corner to push water off the screen.
/// </summary>
public class Page9Controller : PageController {

	/// <summary>
	/// The rain drop prefab.
	/// </summary>
	public RainDrop rainDropPrefab;

	/// <summary>
	/// The rain ripple prefab.
	/// </summary>
	public RainRipple rainRipplePrefab;

	/// <summary>
	/// The raise clip.
	/// </summary>
	public AudioClip raiseClip;

	/// <summary>
	/// The pop clips.
	/// </summary>
	public AudioClip[] popClips;

	/// <summary>
	/// The gravity factor.
	/// </summary>
	private float gravityFactor = 1000f;

	/// <summary>
	/// The ripple pool.
	/// </summary>
	private RainRipple[] ripplePool = new RainRipple[40];

	/// <summary>
	/// The ripple index.
	/// </summary>
	private int rippleIndex;

	/// <summary>
	/// The ripple rect.
	/// </summary>
	private Rect rippleRect = new Rect(550, 550, 600, 120);

	/// <summary>
	/// The ripple rate.
	/// </summary>
	private float rippleRate = 0.05f;

	/// <summary>
	/// The SpiffySprites for each animation group.
	/// </summary>
	private SpiffySprite cloud;

	/// <summary>
	/// The rain cloud used to make drops.
	/// </summary>
	private RainCloud rainCloud;

	/// <summary>
	/// Whether or not it's current raining.
	/// </summary>
	private bool raining;

	/// <summary>
	/// The audio source.
	/// </summary>
	private AudioSource rainSource;

	/// <summary>
	/// The rain clip
	/// </summary>
	public AudioClip rainClip;

	/// <summary>
	/// The num drops popped.
	/// </summary>
	private int numDropsPopped = 0;

	/// <summary>
	/// The sound source.
	/// </summary>
	private AudioSource soundSource;

	/// <summary>
	/// Init the specified bookPage and controller.
	/// </summary>
	/// <param name="bookPage">Book page.</param>
	/// <param name="controller">Controller.</param>
	public override void Init (BookPage bookPage, BookController controller) {

		// Init vars
		if (!initialized) {

			// Super
			base.Init (bookPage, controller);

			// Cache
			cloud = spiffyAnimation.spiffySprites["cloud"];
			rainCloud = cloud.gameObject.AddComponent <RainCloud>();
			rainCloud.Init(rainDropPrefab, 100, 0.1f, false, true, pageCamera.GetComponent <Camera>());

			// Cache ripple pool
			for (int i = 0, l = ripplePool.Length; i < l; i ++) {

				// Instantiate
				RainRipple ripple = (RainRipple) GameObject.Instantiate(rainRipplePrefab);
				ripple.gameObject.layer = this.gameObject.layer;
				ripple.transform.parent = this.transform;
				ripple.transform.position = new Vector3(-500, -500, 0);

				ripplePool[i] = ripple;
			}

			// Sound
			soundSource = gameObject.AddComponent <AudioSource>();

			// Sound
			rainSource = gameObject.AddComponent <AudioSource>();

		} else {
			base.Init (bookPage, controller);
		}
	}

	/// <summary>
	/// Adjusts values depending on screen aspect.
	/// </summary>
	protected override void AdjustForAspect() {

		// Super
		base.AdjustForAspect();

		// Adjust geometry
		if (spiffyAnimation != null) {
			rippleRect.y += spiffyAnimation.transform.localPosition.y;
			rippleRect.y -= pageCamera.nativeResolutionHeight;
		}
	}

	/// <summary>
	/// Parse the interactions.
	/// </summary>
	protected override void ParseInteractions() {

		// Super
		base.ParseInteractions();

		// Parse
		interactionsDictionary.Add("Number of Rain Drops Popped", numDropsPopped.ToString());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset() {

		// Super
		base.Reset();

		// Reset count
		numDropsPopped = 0;

		// Stop ripples
		StopCoroutine("PlayRipples");

		// Reset rain
		rainCloud.StopRaining();
		rainCloud.ResetDrops();
		rainSource.Stop();

		// Flags
		raining = false;
	}

	/// <summary>
	/// Plaies the intro.
	/// </summary>
	public override void PlayIntro () {

		// Super
		base.PlayIntro();

		// Animatei
		spiffyAnimation.StartSequence("Default");

		// Start rain
		StartRain();
	}

	/// <summary>
	/// Parses the input.
	/// </summary>
	override public void ParseInput () {

		// Super
		base.ParseInput();

		// Only check the cloud once activated
		if (activated) {
			rainCloud.ParseInput();
		}
	}

	/// <summary>
	/// Starts the rain.
	/// </summary>
	public void StartRain () {

		// Do once
		if (!raining) {
			raining = true;

			// Apply gravity
			Physics.gravity = new Vector3 (0f, -gravityFactor, 0);

			// Clouds
			rainCloud.StartRaining();

			// Ripples
			StartCoroutine("PlayRipples");

			// Audio
			rainSource.clip = rainClip;
			rainSource.loop = true;
			rainSource.Play();
		}
	}

	/// <summary>
	/// Stops the rain.
	/// </summary>
	public void StopRain () {
		raining = false;

		// Clouds
		rainCloud.StopRaining();
		rainCloud.ResetDrops();
		rainSource.Stop();

		// Ripples
		StopCoroutine("PlayRipples");
	}

	/// <summary>
	/// Freezes the rain.
	/// </summary>
	override protected void FreezeRain () {
		raining = false;

		// Clouds
		rainCloud.StopRaining();

		// Ripples
		StopCoroutine("PlayRipples");

		// Stop animating ripples
		foreach (RainRipple ripple in ripplePool) {
			ripple.Freeze();
		}
	}

	/// <summary>
	/// Plaies the ripples.
	/// </summary>
	public IEnumerator PlayRipples () {

		// Play until canceled
		while (raining) {

			// Rate
			yield return new WaitForSeconds(rippleRate);

			// Position a reusable sprite ripple
			RainRipple ripple = ripplePool[rippleIndex];
			ripple.transform.localPosition = new Vector3(rippleRect.x + rippleRect.width * UnityEngine.Random.value, rippleRect.y + rippleRect.height * UnityEngine.Random.value, 0);

			// Play ripple
			ripple.PlayRipple();

			// Advance
			rippleIndex ++;
			if (rippleIndex >= ripplePool.Length) {
				rippleIndex = 0;
			}
		}
	}

	/// <summary>
	/// Plaies the pop clip.
	/// </summary>
	public void PlayPopClip () {

		// State
		interacted = true;

		// Count
		numDropsPopped ++;

		// Play
		AudioClip clip = popClips[ UnityEngine.Random.Range(0, popClips.Length) ];
		soundSource.PlayOneShot(clip);
	}

	/// <summary>
	/// Plaies the raise clip.
	/// </summary>
	public void PlayRaiseClip () {
		soundSource.PlayOneShot(raiseClip);
	}
}
