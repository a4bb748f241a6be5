using UnityEngine;
using System;
using Holoville.HOTween;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Page 5 controller.
/// 
/// Hold and drag on the strings in an up
/// motion to play a chord.
/// </summary>
public class Page5Controller : PageController {

	// Public

	/// <summary>
	/// Chord audio clips.
	/// </summary>
	public AudioClip[] chords;

	/// <summary>
	/// Notes prefabs.
	/// </summary>
	public GameObject[] notePrefabs;

	// Arrays

	/// <summary>
	/// Accumulated musical notes.
	/// </summary>
	private List<GameObject> notes = new List<GameObject>();

	// Chord values

	/// <summary>
	/// The hand position factor per chord.
	/// </summary>
	private float[] chordValues = new float[9];

	/// <summary>
	/// The chord volumes.
	/// </summary>
	private float[] chordVolumes = new float[9];

	/// <summary>
	/// The hand movement per chord fret.
	/// </summary>
	private Vector3 chordVector = new Vector3(-80, -40, 0);

	// Accounting

	/// <summary>
	/// The index of the previous chord played.
	/// </summary>
	private int previousChordIndex;

	/// <summary>
	/// The index of the chord currently being played.
	/// </summary>
	private int chordIndex;

	/// <summary>
	/// The SpiffySprites for each animation group.
	/// </summary>
	private SpiffySprite strings, foot, wing;

	/// <summary>
	/// Whether or not to allow dragging the wing.
	/// </summary>
	private bool allowDragging;

	/// <summary>
	/// Whether or not the wing is being dragged.
	/// </summary>
	private bool dragging;

	/// <summary>
	/// The wing maximum movement delta.
	/// </summary>
	private Vector3 wingMaxDelta = new Vector2(-50, 100);

	/// <summary>
	/// The last input position.
	/// </summary>
	private Vector2 lastInputPoint;

	/// <summary>
	/// The percent the wing has moved based on the dragging offset.
	/// </summary>
	private float wingPercent;

	/// <summary>
	/// The initial wing position.
	/// </summary>
	private Vector3 wingOriginalPosition;

	/// <summary>
	/// Whether or not a strum is allowed because the wing has completed 
	/// dragging to the peak.
	/// </summary>
	private bool allowStrum;

	/// <summary>
	/// The holder enables moving both hands as a single set.
	/// </summary>
	private GameObject holder;

	/// <summary>
	/// The initial position of the hand container.
	/// </summary>
	private Vector3 startChordPosition = Vector3.zero;

	/// <summary>
	/// Audio sources to store one per chord audio clip.
	/// </summary>
	private AudioSource[] audioSources;

	/// <summary>
	/// The number chords played.
	/// </summary>
	private int numChordsPlayed;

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

			// Create one audio souce per chord audio clip
			// and set its starting volume to 0
			audioSources = new AudioSource[9];

			for (int i = 0, l = audioSources.Length; i < l; i++) {

				// Get the chord audio clip
				AudioClip clip = chords[i];

				// Crate the audio source
				AudioSource source = gameObject.AddComponent<AudioSource>();
				source.playOnAwake = false;

				// Apply the audio clip and mute
				source.clip = clip;
				source.volume = 0;

				// Cache source
				audioSources[i] = source;
			}

			// Cache the SpiffySprites to avoid recurring dictionary lookups
			strings = spiffyAnimation.spiffySprites["strings"];
			foot = spiffyAnimation.spiffySprites["foot"];
			wing = spiffyAnimation.spiffySprites["wing"];

			// Get the strings clip 
			strings.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);

			// Make parent container for both hands
			holder = new GameObject();
			holder.name = "holder";
			holder.transform.parent = spiffyAnimation.transform;
			holder.transform.localPosition = Vector3.zero;
			spiffyAnimation.spiffySprites["bottomhand"].transform.parent = holder.transform;
			spiffyAnimation.spiffySprites["tophand"].transform.parent = holder.transform;

			// Pre-calc each value
			chordValues[0] = 0f;
			chordValues[1] = -0.2f;
			chordValues[2] = 0.2f;
			chordValues[3] = 0.4f;
			chordValues[4] = 0.8f;
			chordValues[5] = 0.6f;
			chordValues[6] = 1f;
			chordValues[7] = 0.8f;
			chordValues[8] = 1f;

			// We start with no volume
			chordVolumes[0] = 0;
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
		interactionsDictionary.Add("Number of Chords Played", numChordsPlayed.ToString());
	}

	/// <summary>
	/// Reset this instance.
	/// </summary>
	public override void Reset() {

		// Super
		base.Reset();

		// Reset flags
		numChordsPlayed = 0;
		dragging = false;
	}

	/// <summary>
	/// Plaies the intro.
	/// </summary>
	public override void PlayIntro () {

		// Super
		base.PlayIntro();

		// Animate
		spiffyAnimation.StartSequence("Default");
	}

	/// <summary>
	/// Allows the draging.
	/// </summary>
	public void AllowDraging () {
		allowDragging = true;

		// Save wing state for dragging
		wingOriginalPosition = wing.transform.position;
		wingPercent = 0f;
	}


	// INPUT

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void StartInput(Vector3 position) {

		// Super
		base.StartInput(position);

		// When not dragging try to trigger
		if (!dragging && allowDragging) {

			// Get world position 
			Vector2 worldPoint = pageCamera.GetComponent <Camera>().ScreenToWorldPoint(position);

			// Verify the wing was touched
			Bounds wingBounds = wing.sprite.GetBounds();
			wingBounds.Expand(100f);

			// Contains works in local space
			if (wingBounds.Contains(wing.sprite.transform.InverseTransformPoint(worldPoint))) {
				dragging = true;
				lastInputPoint = worldPoint;
				wingPercent = 0f;
			}
		}
	}

	/// <summary>
	/// Raises the input event.
	/// </summary>
	/// <param name="position">Position.</param>
	public override void ContinueInput(Vector3 position) {

		// Super
		base.ContinueInput(position);

		// Try to trigger in case the user dragged from outside the dragging volume
		StartInput(position);

		// Get world position 
		Vector2 worldPoint = pageCamera.GetComponent <Camera>().ScreenToWorldPoint(position);

		// Allow strumming when the cursor is halfway through the wing percent
		if (dragging) {

			// Compare last and current vectors
			Vector2 delta = worldPoint - lastInputPoint;

			// Apply halfway percent
			wingPercent += delta.y / wingMaxDelta.y;

			// Clamp
			wingPercent = Mathf.Clamp01(wingPercent);

			// Move the wing
			wing.transform.position = wingOriginalPosition;
			wing.transform.Translate(wingMaxDelta * wingPercent);

			// Update
			lastInputPoint = worldPoint;

			// Strumming
			if (wingPercent > 0.5f) {
				allowStrum = true;
			} else {

				// Strum a chord when the percent has dropped
				if (allowStrum) {
					allowStrum = false;
					interacted = true;

					// Count
					numChordsPlayed ++;

					// Strum 
					PlayChordAnimation();
				}
			}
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
	}


	// ATTRIBUTES

	/// <summary>
	/// Sets the volume.
	/// </summary>
	/// <param name="percent">Percent.</param>
	public override void SetVolume(float percent) {

		// Update audio sources
		for (int i = 0, l = audioSources.Length; i < l; i++) {

			AudioSource source = audioSources[i];

			// Only one source should play and its volume match that of the book audio
			if (i == previousChordIndex) {
				source.volume = percent;
			}
		}

		// VO
		if (voSource) {
			voSource.volume = percent * (1f / duckFactor);
		}
	}

	/// <summary>
	/// Plaies the chord.
	/// </summary>
	public void PlayChord () {

		// Fade all sources to 0 except the active chord playing and matching the current book volume
		TweenParms fadeParms = new TweenParms();
		fadeParms.Ease(EaseType.EaseInOutQuad);
		fadeParms.Prop("volume", 0f);

		// Loop
		for (int i = 0, l = audioSources.Length; i < l; i++) {

			AudioSource source = audioSources[i];

			// Play matched with proper volume
			if (i == chordIndex) {

				// Kill
				HOTween.Kill(source);

				// Play
				source.volume = 1f;
				source.time = 0f;
				source.Play();
			}  else {

				// Fade remained
				HOTween.To (source, 1f * 0.125f, fadeParms);
			}
		}

		// Register index for anitamtions
		previousChordIndex = chordIndex;

		// Advance
		chordIndex ++;

		// Reset
		if (chordIndex >= chords.Length) {
			chordIndex = 0;
		}

		// Position hand
		TweenParms handParms = new TweenParms();
		handParms.Ease(EaseType.EaseInOutQuad);
		handParms.Prop("localPosition", startChordPosition + (chordVector * chordValues[chordIndex]));
		HOTween.To(holder.transform, 1f * 0.125f, handParms);
	}

	/// <summary>
	/// Plaies the chord animation.
	/// </summary>
	private void PlayChordAnimation () {

		// Animate strings
		strings.animatedSprite.CurrentClip.wrapMode = tk2dSpriteAnimationClip.WrapMode.Once;
		strings.animatedSprite.Resume();
		strings.animatedSprite.Play();

		// Tap foot
		TapFoot();

		// Strum
		StartCoroutine(GenerateNotes());

		// Play chord
		PlayChord();
	}

	/// <summary>
	/// Taps the foot.
	/// </summary>
	private void TapFoot () {
		Sequence seq = new Sequence();
		seq.autoKillOnComplete = true;

		TweenParms tapUpParms = new TweenParms();
		tapUpParms.Ease(EaseType.EaseInOutQuad);
		tapUpParms.Prop("localRotation", Quaternion.Euler(new Vector3(0f ,0f, 0)));
		seq.Append(HOTween.To (foot.transform, 1f * 0.125f, tapUpParms));

		TweenParms tapDownParms = new TweenParms();
		tapDownParms.Ease(EaseType.EaseInOutQuad);
		tapDownParms.Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, -45)));
		seq.Append(HOTween.To (foot.transform, 1f * 0.125f, tapDownParms));

		// Animate
		seq.Play();
	}

	/// <summary>
	/// Generates the music notes.
	/// </summary>
	private IEnumerator GenerateNotes () {

		int numNotes = 3;
		for (int i = 0; i < numNotes; i ++) {

			// Pull random note
			GameObject notePrefab = notePrefabs[UnityEngine.Random.Range(0, notePrefabs.Length)];

			// Instantiate
			GameObject note = (GameObject) GameObject.Instantiate(notePrefab);

			// Setup
			note.layer = this.gameObject.layer;
			note.transform.parent = spiffyAnimation.transform;
			note.transform.localPosition = new Vector3(900f + 160f + ( UnityEngine.Random.value * 20f - 10f ), -490f + ( UnityEngine.Random.value * 20f - 10f ), 0);
			note.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.value * 30f - 15f));

			// Color
			note.GetComponent <tk2dBaseSprite>().color = new Color(1, 1, 1, 1);

			// Animate
			TweenParms fadeParms = new TweenParms();
			fadeParms.Ease(EaseType.EaseInOutQuad);
			fadeParms.Prop("color", new Color(1f, 1f, 1f, 0));
			HOTween.To(note.GetComponent<tk2dBaseSprite>(), 0.5f, fadeParms);

			TweenParms moveParms = new TweenParms();
			moveParms.Ease(EaseType.EaseOutQuad);
			moveParms.OnComplete(RemoveOldNotes);
			moveParms.Prop("localPosition", new Vector3(1160f + ( UnityEngine.Random.value * 80f - 40f ), -400f + ( UnityEngine.Random.value * 80f - 40f ), 0));
			moveParms.Prop("localRotation", Quaternion.Euler(new Vector3(0, 0, UnityEngine.Random.value * 30f - 15f)));
			HOTween.To(note.transform, 0.6f, moveParms);

			// Keep track for removal
			notes.Add(note);

			// Delay
			yield return new WaitForSeconds(0.125f);
		}
	}

	/// <summary>
	/// Removes the notes that have finished animating.
	/// </summary>
	private void RemoveOldNotes () {
		List<GameObject> removeNotes = new List<GameObject>();

		foreach (GameObject note in notes) {
			if (!HOTween.IsTweening(note.transform)) {
				removeNotes.Add(note);
			}
		}

		// Remove dead notes
		foreach (GameObject note in removeNotes) {
			notes.Remove(note);
			Destroy(note);
		}
	}
}
