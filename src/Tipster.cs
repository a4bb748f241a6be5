/*
 * Runs a tip bubble that slides up from below and can widen to show a tip text. Show and Hide
 * tween percentVisible, and Update maps it each frame through an ease-out-back curve onto a
 * position between hiddenPosition and showingPosition. SetTip only stores text. ShowTip measures
 * that text, widens the hit area and bubble by its width and swaps the text in mid-animation,
 * while HideTip goes back to the default text captured at Start. Start must run before the other
 * members, since it creates the tween, audio source and stored sizes they use.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Tipster : MonoBehaviour {
	public tk2dSlicedSprite bubble;
	public tk2dSprite closeButton;
	public tk2dTextMesh tipText;
	public tk2dSlicedSprite hitButton;
	public AudioClip openClip;
	public AudioClip closeClip;
	public delegate void TipCallback();

	private string currentTipText = string.Empty;
	private string defaultTipText;
	private Vector2 initialBubbleDimensions;
	private bool tipShowing = false;
	/// <summary>
	/// Maps a 0 to 1 input to an eased output, so the bar overshoots slightly before it settles.
	/// </summary>
	private TweenVar visibleTween;
	private float _percentVisible = 0f;
	private Vector3 hiddenPosition = new Vector3(0f, -235f, -90f);
	private Vector3 showingPosition = new Vector3(0f, 0f, -90f);
	private Vector3 fullScale = new Vector3(1.0f, 1.0f, 1.0f);
	private Vector3 tipScale = new Vector3(1.0f, 1.0f, 1.0f);
	private float originalHitWidth;
	public bool isTallAspect = false;

	public float percentVisible {
		get { return _percentVisible; }
		set { _percentVisible = value; }
	}

	public TipCallback OnTip { get; set; }

	void Start() {
		defaultTipText = tipText.text;
		closeButton.color = new Color(1, 1, 1, 0);
		closeButton.GetComponent<Renderer>().enabled = false;
		initialBubbleDimensions = bubble.dimensions;
		gameObject.AddComponent<AudioSource>();
		visibleTween = new TweenVar(0f, 1f, 1f, EaseType.EaseOutBack);
		originalHitWidth = hitButton.dimensions.x;
	}

	public void Update() {
		Vector3 vector = showingPosition - hiddenPosition;	
		// At percentVisible 0 the tip sits at y -235 and at 1 it sits at y 0; values in between
		// follow the ease curve, not a straight line.
		transform.localPosition = hiddenPosition + vector * visibleTween.Update(percentVisible);
	}

	public void SetAspect(bool tall) {
		isTallAspect = tall;
		if(LanguageMenu.selectedLanguage == SystemLanguage.Japanese && isTallAspect) {
			// Narrower text applies only to Japanese in a tall aspect.
			tipScale = new Vector3(0.75f, 1f, 1f);
		}
	}

	public void SetTip(string tip) {
		currentTipText = tip;
	}

	public void ToggleTip() {
		if(tipShowing) {
			HideTip();
		} else {
			ShowTip();
		}
	}

	public void SetPercentVisible(float percent) {
		// Kills tweens running on this object so a pending Show or Hide tween cannot overwrite the
		// value set here.
		HOTween.Kill(this);
		percentVisible = percent;
	}

	public void Show() {
		Show(true);
	}

	public void Show(bool animated) {
		if(animated) {
			TweenParms parms = new TweenParms();
			parms.Ease(EaseType.Linear);
			parms.Prop("percentVisible", 1f);
			HOTween.To(this, 0.5f, parms);
		} else {
			percentVisible = 1;
		}
	}

	public void Hide() {
		Hide(true);
	}

	public void Hide(bool animated) {
		if(animated) {
			TweenParms parms = new TweenParms();
			parms.Ease(EaseType.Linear);
			parms.Prop("percentVisible", 0f);
			HOTween.To(this, 0.5f, parms);
		} else {
			percentVisible = 0;
		}
	}

	public void ShowTip() {
		// Acts only when the bar is fully shown and no tip is open; otherwise the call is ignored.
		if(percentVisible == 1f && !tipShowing) {
			// Figure out width of new tip
			tipText.scale = tipScale;
			// Measured at tipScale, the scale the tip will be drawn at; the scale is then restored
			// because the default text is still on screen.
			int width = (int)tipText.GetEstimatedMeshBoundsForString(currentTipText).size.x;
			tipText.scale = fullScale;
			
			// Adjust hit button
			Vector2 dimensionHit = hitButton.dimensions;
			dimensionHit.x = originalHitWidth + width;
			Vector3 scaleHit = Vector3.one;
			// The hit area grows by the text width: an original width of 100 and text 150 wide
			// give an x scale of 2.5.
			scaleHit.x = dimensionHit.x / originalHitWidth;
			hitButton.transform.localScale = scaleHit;

			// Animate text & background bubble
			SequenceParms parms = new SequenceParms();
			// Commits the text mesh on each sequence update so the tweened color shows.
			parms.OnUpdate(new TweenDelegate.TweenCallback(tipText.Commit));
			Sequence sequence = new Sequence(parms);
			TweenParms tp = new TweenParms().Ease(EaseType.EaseInOutQuad).Prop("color", new Color(tipText.color.r, tipText.color.g, tipText.color.b, 0));
			sequence.Append(HOTween.To(tipText, 0.125f, tp));
			// The text fades out first, then the bubble widens while RenderCurrentTip swaps in the
			// new text, then the text fades back in.
			tp = new TweenParms().OnComplete(RenderCurrentTip).NewProp("dimensions", new Vector2(bubble.dimensions.x + width, bubble.dimensions.y));
			sequence.Append(HOTween.To(bubble, 0.25f, tp));
			tp.NewProp("color", new Color(tipText.color.r, tipText.color.g, tipText.color.b, 1));
			sequence.Append(HOTween.To(tipText, 0.125f, tp));
			sequence.Play();
			
			tipShowing = true;
			GetComponent<AudioSource>().PlayOneShot(openClip);
			if(OnTip != null) {
				OnTip();
			}
		}
	}

	public void HideTip() {
		HideTip(true);
	}

	public void HideTip(bool animated) {
		// The else branch covers both an unanimated call and a call while no tip is showing, and
		// resets text, bubble size and alpha at once.
		if(tipShowing && animated) {
			// Animate text & background bubble
			SequenceParms parms = new SequenceParms();
			parms.OnUpdate(new TweenDelegate.TweenCallback(tipText.Commit));
			Sequence sequence = new Sequence(parms);
			TweenParms tp = new TweenParms().Ease(EaseType.EaseInOutQuad).OnComplete(RenderDefaultTip).NewProp("color", new Color(tipText.color.r, tipText.color.g, tipText.color.b, 0));
			sequence.Append(HOTween.To(tipText, 0.125f, tp));
			tp = new TweenParms().NewProp("dimensions", initialBubbleDimensions);
			sequence.Append(HOTween.To(bubble, 0.25f, tp));
			tp.NewProp("color", new Color(tipText.color.r, tipText.color.g, tipText.color.b, 1));
			sequence.Append(HOTween.To(tipText, 0.125f, tp));
			sequence.Play();

			tipShowing = false;
			GetComponent<AudioSource>().PlayOneShot(closeClip);
		} else {
			RenderDefaultTip();
			bubble.dimensions = initialBubbleDimensions;
			tipText.color = new Color(tipText.color.r, tipText.color.g, tipText.color.b, 1);
			tipShowing = false;
		}

		// Revert hit button
		hitButton.transform.localScale = Vector3.one;
	}

	void RenderCurrentTip() {
		tipText.scale = tipScale;
		tipText.text = currentTipText;
		tipText.Commit();
	}

	void RenderDefaultTip() {
		tipText.scale = fullScale;
		tipText.text = defaultTipText;
		tipText.Commit();
	}

	public void SetLayer(string layerName) {
		// Applies the layer to the whole hierarchy; GetComponentsInChildren includes the root
		// itself.
		int newLayer = LayerMask.NameToLayer(layerName);
		gameObject.layer = newLayer;
		Transform[] childTransforms = gameObject.GetComponentsInChildren<Transform>();
		foreach(Transform childTransform in childTransforms) {
			childTransform.gameObject.layer = newLayer;
		}
	}
}
