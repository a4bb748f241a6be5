using UnityEngine;
using System;
using Holoville.HOTween;

/// <summary>
/// Page 7 controller.
/// 
/// Drag up and down to have the 
/// preditor chainsaw open the cheese.
/// </summary>
public class Page7Controller : PageController {

	/// <summary>
	/// The cheese chunk prefab.
	/// </summary>
	public GameObject cheeseChunkPrefab;

	/// <summary>
	/// The saw looping sfx.
	/// </summary>
	public AudioClip sawIdleClip;

	/// <summary>
	/// The active saw clip.
	/// </summary>
	public AudioClip sawClip;

	/// <summary>
	/// The hit chunk clip.
	/// </summary>
	public AudioClip hitClip;

	/// <summary>
	/// The size of the pool.
	/// </summary>
	private int chunkPoolSize = 100;

	/// <summary>
	/// Cheese progress.
	/// </summary>
	private float cheeseProgress = 0.7f;

	/// <summary>
	/// The chunk pool.
	/// </summary>
	private GameObject[] chunkPool;

	/// <summary>
	/// The chunk index.
	/// </summary>
	private int chunkIndex = 0;

	/// <summary>
	/// Cache the chainsaw sprite.
	/// </summary>
	private SpiffySprite chainsaw;

	/// <summary>
	/// The num cheese cuts.
	/// </summary>
	private int numCheeseCuts;

	/// <summary>
	/// The saw source.
	/// </summary>
	private AudioSource sawSource;

	/// <summary>
	/// Whether or not the hit clip should play.
	/// </summary>
	private bool playedHitClip;

	/// <summary>
	/// The percentage of drag completed.
	/// </summary>
	private float sawPercent;

	/// <summary>
	/// Whether ot not the chainsaw is active.
	/// </summary>
	private bool dragging;

	/// <summary>
	/// Whether or not the saw is animted the start group.
	/// </summary>
	private bool goingToStart;
	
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
			chainsaw = spiffyAnimation.spiffySprites["chainsaw"];

			// Load chunk pool
			chunkPool = new GameObject[chunkPoolSize];
			for (int i = 0, l = chunkPoolSize; i < l; i ++) {

				// Instantiate
				GameObject chunk = (GameObject) GameObject.Instantiate(cheeseChunkPrefab);
				chunk.transform.parent = spiffyAnimation.transform;
				chunk.transform.localPosition = new Vector3(-100, -100, 0);
				chunk.SetActive(false);
				chunkPool[i] = chunk;

			}

			// Audio
			sawSource = gameObject.AddComponent <AudioSource>();
			sawSource.loop = true;
		} else {
			base.Init (bookPage, controller);
		}
	}

	/// <summary>
	/// Parse the interactions.
	/// </summary>
	protected override void ParseInteractions() {

		// Super
		base.ParseInteractions();

		// Parse
		interactionsDictionary.Add("Number of Cheese Cuts", numCheeseCuts.ToString());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset() {

		// Super
		base.Reset();

		// Reset count
		numCheeseCuts = 0;

		// Reset flags
		dragging = false;
		goingToStart = false;

		// Stop audio
		if (sawSource) {
			sawSource.Stop();
		}
	}

	/// <summary>
	/// Plaies the intro.
	/// </summary>
	public override void PlayIntro () {

		// Super
		base.PlayIntro();

		// Audio
		sawSource.clip = sawIdleClip;
		sawSource.pitch = 1f;
		sawSource.Play();

		// Animate
		spiffyAnimation.StartSequence("Default");
	}

	/// <summary>
	/// Touches the began.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void StartInput(Vector3 position) {

		// Super
		base.StartInput(position);

		// Check if they clicked the inner "start" circle
		// when not doing so already
		if (!goingToStart && interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position))) {

			// Animate
			goingToStart = true;
			spiffyAnimation.StartSequence("StartChainsaw");

			// Play saw sound
			cheeseProgress = 0.7f;
			sawSource.clip = sawClip;
			sawSource.pitch = 1f;
			sawSource.Play();

			// State
			playedHitClip = false;
		}

	}

	/// <summary>
	/// Starts the dragging from a sequence callback.
	/// </summary>
	public void StartDragging () {
		goingToStart = false;
		sawPercent = 0;
		dragging = true;
		interacted = true;
	}

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void ContinueInput(Vector3 position) {

		// Super
		base.ContinueInput(position);

		// When dragging only
		if (dragging) {

			// Downward adjustment values
			Vector3 spritePos = pageCamera.GetComponent <Camera>().ScreenToWorldPoint(position);
			float percent = (interactionBounds[0].center.y - spritePos.y) / 200;
			percent = Mathf.Clamp01(percent);

			// Ease towards the target, slower when cutting deeper
				sawPercent += (percent - sawPercent) * 
					(percent > sawPercent && sawPercent > 0.7f ? 0.05f : 0.25f);

			// Clean
			sawPercent = Mathf.Clamp01(sawPercent);

			if (sawPercent > 0.7f) {

				// Count
				if (!playedHitClip) numCheeseCuts ++;

				// Play saw animation
				SprayChunk();
			} else {
				playedHitClip = false;
			}

			// Limit the progress through the cheese
			if (sawPercent > cheeseProgress) {
				cheeseProgress += 0.0025f;
				sawPercent = cheeseProgress;

				// Adjust the pitch as user reveals the chees
				sawSource.pitch = Mathf.Clamp(sawSource.pitch -= 0.01f, 0.6f, 1f);
			} else {

				// Recover speed of saw
				sawSource.pitch = Mathf.Clamp(sawSource.pitch += 0.01f, 0.6f, 1f);
			}

			float snapTime = spiffyAnimation.sequences["Sawing"].duration * sawPercent; 

			// Animate
			spiffyAnimation.SnapToSequenceTime("Sawing", snapTime, false);
		} else {

			// Try to start again when returning to over the clickable input area
			StartInput(position);
		}
	}

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void StopInput(Vector3 position) {
		base.StopInput(position);

		// Stop dragging
		dragging = false;
		goingToStart = false;

		// Animate
		spiffyAnimation.StartSequence("StopChainsaw");

		// Audio
		sawSource.clip = sawIdleClip;
		sawSource.pitch = 1f;
		sawSource.Play();
	}

	private void SprayChunk () {

		// Get a sprite from the pool
		GameObject chunk = chunkPool[chunkIndex];
		tk2dSprite sprite = chunk.GetComponent<tk2dSprite>();

		chunk.SetActive(true);

		// Fix
		chunk.layer = this.gameObject.layer;

		// Position
		Vector3 position = chainsaw.transform.position;
		position.x -= 20;
		position.y -= 80;
		position.z -= 0.02f;
		chunk.transform.position = position;
		chunk.transform.localScale = new Vector3(0.2f + 0.3f * UnityEngine.Random.value, 0.2f + 0.3f * UnityEngine.Random.value, 1f);
		chunk.transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, 360 * UnityEngine.Random.value));

		// Kill old animation
		HOTween.Kill(chunk.transform);
		HOTween.Kill(sprite);

		// Set start alpha
		sprite.color = opaque;

		// Move fwd.
		Quaternion toRot = Quaternion.Euler(new Vector3(0, 0, 360 * UnityEngine.Random.value));
		Vector3 toPos = chunk.transform.position;
		toPos.x += (50 + 300 * UnityEngine.Random.value);
		toPos.y += (50 + 300 * UnityEngine.Random.value);

		Vector3 toScale = chunk.transform.localScale;
		toScale.x = toScale.x * 1.25f;
		toScale.y = toScale.y * 1.25f;

		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseOutQuad);
		parms.Prop("localRotation", toRot);
		parms.Prop("position", toPos);
		parms.Prop("localScale", toScale);
		HOTween.To(chunk.transform, 0.75f, parms);

		// Fade out
		parms = new TweenParms();
		parms.Ease(EaseType.EaseInQuad);
		parms.Prop("color", transparent);
		parms.Delay( 0.75f * 0.5f );
		HOTween.To(sprite, 0.75f * 0.33333333f, parms);

		// Advance pool index
		chunkIndex ++;

		// Reset loop
		if (chunkIndex >= chunkPoolSize) {
			chunkIndex = 0;
		}

		// Play hit clip on the first one
		if (!playedHitClip) {
			sawSource.PlayOneShot(hitClip);
			playedHitClip = true;
		}
	}

}
