/*
 * Runs one book page: it fits art and text to the screen, builds a word object for each word of
 * the copy, and plays narration that highlights words in time. Init must come first, because later
 * calls read the BookPage and BookController it stores. PlayIntro starts narration, and Reset or
 * Freeze stop it. Nothing here polls input on its own, since Update is empty, so a caller must
 * call ParseInput, which routes to the virtual StartInput, ContinueInput and StopInput hooks.
 * While narration plays, the duck factor that SetVolume reads is lowered.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class PageController : MonoBehaviour {

	public Transform pageElements;
	public tk2dCamera pageCamera;
	public SpiffyAnimation spiffyAnimation;
	/// <summary>
	/// Rewritten in place by AdjustForAspect, so after Init these rects are already scaled and
	/// moved with the art.
	/// </summary>
	public Rect[] interactionBounds;
	public AudioClip voClip;
	// Template word (tk2dTextMesh + WordButton) cloned once a word.
	public WordButton wordPrefab;

	[HideInInspector]
	public int pageIndex;

	/// <summary>
	/// Reads 1 normally and 0.25 between Duck and UnDuck.
	/// </summary>
	public float duckFactor { get { return _duckFactor; } }

	protected AudioSource voSource;
	protected BookController bookController;
	protected BookPage pageConfig;
	/// <summary>
	/// Limits the audio source, child lookups and aspect fitting to the first Init; later calls
	/// only store the new page and controller, and may redo the text layout.
	/// </summary>
	protected bool initialized;
	protected bool activated;
	protected bool interacted;
	protected bool allowInteraction;
	protected Color opaque = new Color(1f, 1f, 1f, 1f);
	protected Color transparent = new Color(1f, 1f, 1f, 0f);
	protected Dictionary<string, string> interactionsDictionary;
	protected Transform pageBackground;
	protected Transform pageBorder;
	/// <summary>
	/// Screen height beyond the camera's native height; for example, extents 1152 high against a
	/// native 1024 give 128.
	/// </summary>
	protected float extraHeight;

	private float _duckFactor = 1f;
	private float duckedFactor = 0.25f;
	private Transform pageText;
	/// <summary>
	/// The BookPage whose words now exist, compared by reference against each new Init argument.
	/// </summary>
	private BookPage laidOutPage;
	/// <summary>
	/// Kept in reading order, since PlayVO pairs entry i with voTiming[i].
	/// </summary>
	private List<WordButton> words = new List<WordButton>();

	public virtual void Init (BookPage bookPage, BookController controller) {
		bookController = controller;
		pageConfig = bookPage;
		if (!initialized) {
			voSource = gameObject.AddComponent<AudioSource>();
			voSource.playOnAwake = false;
			voSource.clip = voClip;

			pageBackground = pageElements.FindChild("pageBackground");
			pageBorder = pageElements.FindChild("pageBorder");
			pageText = pageElements.FindChild("pageText");
			// This has to follow the pageConfig assignment, because it reads tallScaleFactor and
			// tallPositionFactor.
			AdjustForAspect();

			initialized = true;
		}
		// Only a different BookPage object rebuilds the words; passing the same one again keeps
		// them.
		if (laidOutPage != bookPage) {
			LayoutText();
		}
	}

	protected virtual void AdjustForAspect () {
		Rect extents = pageCamera.ScreenExtents;
		extraHeight = extents.height - pageCamera.nativeResolutionHeight;

		Vector2 screen = new Vector2(extents.width, extents.height);
		if (pageBackground) pageBackground.GetComponent<tk2dSlicedSprite>().dimensions = screen;
		if (pageBorder) pageBorder.GetComponent<tk2dSlicedSprite>().dimensions = screen;

		if (pageText) {
			Vector3 textPos = pageText.localPosition;
			// The text block moves up by the extra height, so it keeps its place against the top
			// of a taller screen.
			textPos.y += extraHeight;
			pageText.localPosition = textPos;
		}

		if (spiffyAnimation != null) {
			// 0 on a 4:3 screen, 1 on a 16:9 one
			float tallness = Mathf.Clamp01((extents.height / extents.width - 1.333f) / 0.444f);
			// Blends from 1 toward tallScaleFactor: a factor of 1.2 with tallness 0.5 gives 1.1,
			// and a ratio of 1.6 gives a tallness of about 0.6.
			float scale = 1f + (pageConfig.tallScaleFactor - 1f) * tallness;
			Vector3 from = spiffyAnimation.transform.localPosition;
			Vector3 to = from;
			// For example, a native width of 1024 at scale 1.1 shifts the animation 51.2 units
			// left.
			to.x -= pageCamera.nativeResolutionWidth * (scale - 1f) * 0.5f;
			to.y += extraHeight * pageConfig.tallPositionFactor;
			spiffyAnimation.transform.localPosition = to;
			spiffyAnimation.transform.localScale = spiffyAnimation.transform.localScale * scale;

			// hot spots follow the art they lie over
			if (interactionBounds != null) {
				for (int i = 0; i < interactionBounds.Length; i++) {
					Rect r = interactionBounds[i];
					// Each rect keeps its offset from the animation's old position, scaled and
					// placed from the new one.
					interactionBounds[i] = new Rect(to.x + (r.x - from.x) * scale, to.y + (r.y - from.y) * scale, r.width * scale, r.height * scale);
				}
			}
		}
	}

	private void LayoutText () {
		// This is set before the early returns, so a page without text isn't retried on each Init.
		laidOutPage = pageConfig;
		foreach (WordButton old in words) {
			Destroy(old.gameObject);
		}
		words.Clear();
		if (pageText == null || wordPrefab == null) return;

		Rect extents = pageCamera.ScreenExtents;
		// Large copy is used when the controller says tall or the screen is at least 1.5 times as
		// high as wide, and the page falls back to pageCopy when it has none.
		bool tall = bookController.isTallAspect || extents.height >= extents.width * 1.5f;
		string[] lines = (tall && pageConfig.pageLargeCopy != null) ? pageConfig.pageLargeCopy : pageConfig.pageCopy;
		if (lines == null) return;

		tk2dTextMesh measure = wordPrefab.GetComponent<tk2dTextMesh>();
		// Subtracting the width of "aa" from that of "a a" leaves one space's width; the next line
		// gets a line height the same way.
		float spaceWidth = measure.GetEstimatedMeshBoundsForString("a a").size.x - measure.GetEstimatedMeshBoundsForString("aa").size.x;
		float lineHeight = measure.GetEstimatedMeshBoundsForString("A\nA").size.y - measure.GetEstimatedMeshBoundsForString("A").size.y;

		for (int l = 0; l < lines.Length; l++) {
			float x = 0f;
			foreach (string text in lines[l].Split(' ')) {
				// Split(' ') gives empty strings for double or edge spaces, and these are skipped.
				if (text.Length == 0) continue;
				WordButton word = Instantiate(wordPrefab) as WordButton;
				word.name = "word" + words.Count;
				word.gameObject.layer = gameObject.layer;
				word.transform.parent = pageText;
				// Lines are never wrapped here: each entry is one row, x starts at 0 and each row
				// sits lineHeight lower.
				word.transform.localPosition = new Vector3(x, -l * lineHeight, 0f);
				word.transform.localRotation = Quaternion.identity;
				word.transform.localScale = Vector3.one;

				tk2dTextMesh textMesh = word.GetComponent<tk2dTextMesh>();
				textMesh.text = text;
				textMesh.Commit();
				x += textMesh.GetEstimatedMeshBoundsForString(text).size.x + spaceWidth;

				// With nonWordChars ".,!", the word "Hello!" gets "Hello".
				word.trimmedWord = TrimWord(text);
				word.LoadClip();
				words.Add(word);
			}
		}
	}

	private string TrimWord (string text) {
		string trimmed = "";
		foreach (char c in text) {
			if (pageConfig.nonWordChars.IndexOf(c) < 0) trimmed += c;
		}
		return trimmed;
	}

	/// <summary>
	/// Maps the screen point into each word's local space and returns the first word whose
	/// estimated bounds hold it, or null.
	/// </summary>
	private WordButton WordAt (Vector3 screenPosition) {
		if (words.Count == 0) return null;
		Vector3 worldPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(screenPosition);
		foreach (WordButton word in words) {
			tk2dTextMesh textMesh = word.GetComponent<tk2dTextMesh>();
			Bounds bounds = textMesh.GetEstimatedMeshBoundsForString(textMesh.text);
			Vector3 local = word.transform.InverseTransformPoint(worldPos);
			// Setting depth to the bounds centre means only x and y decide a hit.
			local.z = bounds.center.z;
			if (bounds.Contains(local)) return word;
		}
		return null;
	}

	public virtual void PlayIntro () {
		activated = true;
		allowInteraction = true;
		if (bookController.readTo && voSource) {
			// Started by name so that StopCoroutine("PlayVO") in Reset and Freeze can end it;
			// Unity's string form only stops coroutines started by string.
			StartCoroutine("PlayVO");
		}
	}

	private IEnumerator PlayVO () {
		yield return new WaitForSeconds(pageConfig.voDelay);
		Duck();
		voSource.clip = voClip;
		voSource.Play();
		float start = Time.time;

		WordButton current = null;
		float[] timing = pageConfig.voTiming;
		// Extra timings or extra words beyond the shorter list are ignored.
		int count = timing == null ? 0 : Mathf.Min(timing.Length, words.Count);
		for (int i = 0; i < count; i++) {
			// Times count from the start of the clip, not from the last word, so delays don't add
			// up: a timing of 1.2 with 0.9 s gone waits 0.3, and one already passed highlights at
			// once.
			float wait = timing[i] - (Time.time - start);
			if (wait > 0f) yield return new WaitForSeconds(wait);
			if (current) current.UnHighlight();
			current = words[i];
			current.Highlight();
		}

		// Waits out the rest of the clip before clearing the last highlight and restoring the duck
		// factor.
		float rest = (voClip ? voClip.length : 0f) - (Time.time - start);
		if (rest > 0f) yield return new WaitForSeconds(rest);
		if (current) current.UnHighlight();
		UnDuck();
	}

	protected void Duck () {
		_duckFactor = duckedFactor;
	}

	protected void UnDuck () {
		_duckFactor = 1f;
	}

	/// <summary>
	/// The child search also finds voSource, whose volume is then set again below.
	/// </summary>
	public virtual void SetVolume (float percent) {
		foreach (AudioSource source in GetComponentsInChildren<AudioSource>()) {
			source.volume = percent;
		}
		if (voSource) {
			// Dividing by 0.25 while ducked makes the voice louder: 0.2 becomes 0.8, and Unity
			// clamps anything above 1. Duck only changes the factor, so the volume follows on the
			// next SetVolume call.
			voSource.volume = percent / duckFactor;
		}
	}

	public virtual void ParseInput () {
		if (!activated || !allowInteraction) return;

		if (Input.touchCount > 0) {
			Touch touch = Input.touches[0];
			switch (touch.phase) {
				case TouchPhase.Began:
					StartInput(touch.position);
					break;
				case TouchPhase.Moved:
				case TouchPhase.Stationary:
					ContinueInput(touch.position);
					break;
				default:
					// Touch phases Ended and Canceled both land here.
					StopInput(touch.position);
					break;
			}
		} else if (Input.GetMouseButtonDown(0)) {
			StartInput(Input.mousePosition);
		} else if (Input.GetMouseButton(0)) {
			ContinueInput(Input.mousePosition);
		} else if (Input.GetMouseButtonUp(0)) {
			StopInput(Input.mousePosition);
		}
	}

	public virtual void StartInput (Vector3 position) {
		WordButton word = WordAt(position);
		if (word && word.clip) {
			// A one-shot overlaps any narration still playing instead of replacing the source's
			// clip.
			voSource.PlayOneShot(word.clip);
			word.HighlightForTime(word.clip.length);
		}
	}

	public virtual void ContinueInput (Vector3 position) {
	}

	public virtual void StopInput (Vector3 position) {
	}

	public virtual void Update () {
	}

	/// <summary>
	/// Unlike Freeze, this clears highlights, interacted and the duck factor, but it leaves the
	/// animation alone and doesn't touch allowInteraction.
	/// </summary>
	public virtual void Reset () {
		StopCoroutine("PlayVO");
		if (voSource) voSource.Stop();
		foreach (WordButton word in words) {
			word.UnHighlight();
		}
		activated = false;
		interacted = false;
		UnDuck();
	}

	/// <summary>
	/// The duck factor and highlights stay as they were; only Reset clears them.
	/// </summary>
	public virtual void Freeze () {
		StopCoroutine("PlayVO");
		if (voSource) voSource.Stop();
		activated = false;
		if (spiffyAnimation != null) spiffyAnimation.PauseSequence();
		FreezeRain();
	}

	protected virtual void FreezeRain () {
	}

	protected virtual void ParseInteractions () {
		interactionsDictionary = new Dictionary<string, string>();
		// Subclasses that add entries must not reuse "Interacted", since Dictionary.Add throws on
		// a duplicate key.
		interactionsDictionary.Add("Interacted", interacted.ToString());
	}

	/// <summary>
	/// Rebuilds the table on each call through the virtual ParseInteractions and sends one event
	/// per entry under "Page " plus the index.
	/// </summary>
	public void LogInteractions () {
		ParseInteractions();
		foreach (KeyValuePair<string, string> entry in interactionsDictionary) {
			AnalyticsManager.LogEvent("Page " + pageIndex, entry.Key, entry.Value);
		}
	}

	public void SetLayer (string layerName) {
		int layer = LayerMask.NameToLayer(layerName);
		gameObject.layer = layer;
		// By default this skips inactive children, which keep their old layer.
		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>()) {
			t.gameObject.layer = layer;
		}
	}

	public void ConclusionBought () {
	}
}
