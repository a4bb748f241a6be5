using UnityEngine;
using System;
using System.Collections;

/// <summary>
/// Page 8 controller.
/// Drag and hold on a cloud to produce rain that's poured
/// over an umbrella and make a puddle.
/// </summary>
public class Page8Controller : PageController {

	// Public

	/// <summary>
	/// The squeeze clip.
	/// </summary>
	public AudioClip squeezeClip;

	/// <summary>
	/// The umbrella clip.
	/// </summary>
	public AudioClip umbrellaClip;

	/// <summary>
	/// The smoke clip.
	/// </summary>
	public AudioClip smokeClip;

	/// <summary>
	/// The drop clip.
	/// </summary>
	public AudioClip dropClip;

	/// <summary>
	/// The gravity factor.
	/// </summary>
	private float gravityFactor = 1000f;

	/// <summary>
	/// The rain drop prefab.
	/// </summary>
	public RainDrop rainDropPrefab;

	/// <summary>
	/// The rain ripple prefab.
	/// </summary>
	public RainRipple rainRipplePrefab;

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
	private Rect rippleRect = new Rect(450, 450, 700, 150);

	/// <summary>
	/// The ripple rate.
	/// </summary>
	private float rippleRate = 0.05f;

	/// <summary>
	/// The SpiffySprites for each animation group.
	/// </summary>
	private SpiffySprite cloud1, cloud2, cloud3;

	/// <summary>
	/// The rain clouds to slow down the drop rate.
	/// </summary>
	private RainCloud rainCloud1, rainCloud2, rainCloud3;

	/// <summary>
	/// Whether or not it's current raining.
	/// </summary>
	private bool raining;

	/// <summary>
	/// The audio source.
	/// </summary>
	private AudioSource rainSource;
	public AudioClip rainClip;

	/// <summary>
	/// The num clouds squeezed.
	/// </summary>
	private int numCloudsSqueezed;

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

			// Cache the SpiffySprites to avoid recurring dictionary lookups
			cloud1 = spiffyAnimation.spiffySprites["cloud1"];
			cloud2 = spiffyAnimation.spiffySprites["cloud2"];
			cloud3 = spiffyAnimation.spiffySprites["cloud3"];

			// Cache cloud rain controllers
			rainCloud1 = cloud1.gameObject.AddComponent <RainCloud>();
			rainCloud2 = cloud2.gameObject.AddComponent <RainCloud>();
			rainCloud3 = cloud3.gameObject.AddComponent <RainCloud>();

			// Pass clouds their unique information
			rainCloud1.Init(rainDropPrefab, 150, 0.2f, true, false, pageCamera.GetComponent <Camera>());
			rainCloud2.Init(rainDropPrefab, 75, 0.4f, true, false, pageCamera.GetComponent <Camera>());
			rainCloud3.Init(rainDropPrefab, 75, 0.3f, true, false, pageCamera.GetComponent <Camera>());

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
		interactionsDictionary.Add("Number of Clouds Squeezed", numCloudsSqueezed.ToString());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset() {

		// Super
		base.Reset();

		// Reset count
		numCloudsSqueezed = 0;

		// Stop ripples
		StopCoroutine("PlayRipples");

		// Reset rain
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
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

		// Disallow interaction until done animating the dog to drip
		allowInteraction = false;

		// Animatei
		spiffyAnimation.StartSequence("Default");
	}

	/// <summary>
	/// Parses the input.
	/// </summary>
	override public void ParseInput () {

		// Super
		base.ParseInput();

		// Let each cloud check for input
			rainCloud1.ParseInput();
			rainCloud2.ParseInput();
			rainCloud3.ParseInput();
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
			rainCloud1.StartRaining();
			rainCloud2.StartRaining();
			rainCloud3.StartRaining();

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
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();
		rainCloud1.ResetDrops();
		rainCloud2.ResetDrops();
		rainCloud3.ResetDrops();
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
		rainCloud1.StopRaining();
		rainCloud2.StopRaining();
		rainCloud3.StopRaining();

		// Ripples
		StopCoroutine("PlayRipples");

		// Stop animating ripples
		foreach (RainRipple ripple in ripplePool) {
			ripple.Freeze();
		}
	}


	// INTERACTIONS

	/// <summary>
	/// Clouds the squeezed.
	/// </summary>
	public void CloudSqueezed () {

		// State
		interacted = true;

		// Count
		numCloudsSqueezed ++;

		// Play
		soundSource.PlayOneShot(squeezeClip);
	}

	/// <summary>
	/// Starts the interaction a callback of the drip animation.
	/// </summary>
	public void StartInteraction () {
		allowInteraction = true;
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
	/// Plaies the drop clip.
	/// </summary>
	public void PlayDropClip () {
		StartCoroutine("DelayDropClip");
	}

	/// <summary>
	/// Delayds the drop clip.
	/// </summary>
	/// <returns>The drop clip.</returns>
	public IEnumerator DelayDropClip () {


		// Delay
		yield return new WaitForSeconds(0.5f);

		// Play
		soundSource.PlayOneShot(dropClip);
	}

	/// <summary>
	/// Plaies the umbrella clip.
	/// </summary>
	public void PlayUmbrellaClip () {
		soundSource.PlayOneShot(umbrellaClip);
	}

	/// <summary>
	/// Plaies the smoke clip.
	/// </summary>
	public void PlaySmokeClip () {
		soundSource.PlayOneShot(smokeClip);
	}
}
