/*
 * Plays the logo splash as one DOTween sequence, then fades every tk2d sprite under this object
 * and destroys it. If playAnimation is off, Start only places the logo at its resting x offset,
 * and nothing else in this class runs. When the sequence completes, Continue calls
 * SplashCam.instance.Setup and sets isDone. The next Update clears the flag and starts FadeOut,
 * whose coroutine destroys this object and then calls SplashCam.instance.Continue. The static
 * instance is whichever object ran Awake last.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;

public class SplashAnimation : MonoBehaviour {

	public bool playAnimation = true;
	public Transform CuriousCenter;
	public Transform CuriousLeft;
	public tk2dSpriteAnimator CuriousLeftAnimation;
	public Transform CuriousRightTop;
	public Transform CuriousRightBottom;
	/// <summary>
	/// Set by the sequence's completion callback and read once by Update, so the fade starts from
	/// Update on a later frame rather than inside the tween callback.
	/// </summary>
	private bool isDone;
	/// <summary>
	/// Resting x position of the whole logo, used both when the animation is skipped and as the
	/// target of the logo's slide in the sequence.
	/// </summary>
	private float logoCenterOffset = -50f;
	private static SplashAnimation _instance = null;
	public static SplashAnimation instance { get { return _instance; } }

	void Awake () {
		_instance = this;
	}

	// Use this for initialization
	void Start () {
		if(!playAnimation){
			transform.localPosition = new Vector3(logoCenterOffset, transform.localPosition.y, transform.localPosition.z);
			return; // escape here
		}
		CuriousLeft.gameObject.SetActive (false);
		// Start poses: the centre piece is collapsed to zero height and the side pieces are pushed
		// 400 units aside, so the tweens below can bring them in.
		CuriousCenter.localScale = new Vector3 (1, 0, 1);
		CuriousLeft.localPosition = new Vector3 (400, CuriousLeft.localPosition.y, CuriousLeft.localPosition.z);
		CuriousRightTop.localPosition = new Vector3 (-400, CuriousRightTop.localPosition.y, CuriousRightTop.localPosition.z);
		CuriousRightBottom.localPosition = new Vector3 (-400, CuriousRightBottom.localPosition.y, CuriousRightBottom.localPosition.z);

		var seq = DOTween.Sequence ();
		seq.OnComplete (Continue);
		seq.Append (CuriousCenter.DOScaleY (1, 1).SetEase (Ease.OutCubic));
		seq.AppendCallback (PlayCuriousAnimation);
		seq.Join (transform.DOLocalMoveX (logoCenterOffset, 0.5f, false).SetEase (Ease.OutCubic));
		seq.Append (CuriousRightTop.DOLocalMoveX (50, 0.5f, false).SetEase (Ease.OutCubic).OnStart(
			()=>{
				PlaySound("Splash-3");
			}
		));
		// SetDelay starts the bottom piece a quarter second after the top one.
		seq.Join (CuriousRightBottom.DOLocalMoveX (50, 0.5f, false).SetEase (Ease.OutCubic).SetDelay (0.25f).OnStart(
			()=>{
				PlaySound("Splash-1");
			}
		));
		// Holds the finished logo for two seconds before OnComplete calls Continue.
		seq.AppendInterval (2);
		seq.Play ();
	}
	void PlayCuriousAnimation () {
		CuriousLeftAnimation.Play ();
	}

	void PlaySound (string sfxName) {
	}
	void Continue () {
		SplashCam.instance.Setup ();
		isDone = true;
	}
	void Update () {
		if (isDone) {
			isDone = false;
			FadeOut (0.5f, 0.5f);
		}
	}

	public void FadeOut (float animTime, float delay) {
		foreach (var sprite in GetComponentsInChildren<tk2dSprite>()) {
			DOTween.ToAlpha (() => sprite.color, a => sprite.color = a, 0, animTime).SetEase (Ease.OutCubic).SetDelay (delay);
		}
		// Waits for the delay plus the fade time, so the object is removed only after every sprite
		// reaches zero alpha.
		StartCoroutine (DelayDestroy (animTime + delay));
	}
	IEnumerator DelayDestroy (float delay) {
		yield return new WaitForSeconds (delay);
		Destroy (this.gameObject);
		// Destroy is carried out at the end of the frame, so this call still runs.
		SplashCam.instance.Continue ();
	}
}
