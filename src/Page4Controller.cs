/*
 * Runs the cheese slicing page. The intro plays the default sequence, spins the rays, plays a clip
 * and starts the book's music 2.6 seconds later, with swiping held off until StartInteraction.
 * Each horizontal stroke near the cheese must come from the opposite side to the last one. It
 * pulls a slice sprite from that side's pool, places and sizes it from per-frame tables, flings it
 * outward and steps the cheese one frame thinner. On the last cheese frame, input stops, the
 * GrabMoreCheese sequence plays and the face frame is tweened out and back. The public arm and
 * clip methods only set sprite overrides or play sounds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Holoville.HOTween;

public class Page4Controller : PageController {
	
	public AudioClip introClip;
	public AudioClip sliceClip;
	public AudioClip rustleClip;
	public AudioClip whipClip;
	public AudioClip dropClip;
	public tk2dAnimatedSprite leftSlicePrefab;
	public tk2dAnimatedSprite rightSlicePrefab;

	/// <summary>
	/// Five reusable slice sprites per side; a sixth slice on one side takes back the oldest
	/// sprite, wherever it is.
	/// </summary>
	private tk2dAnimatedSprite[] leftSlicePool = new tk2dAnimatedSprite[5];
	private tk2dAnimatedSprite[] rightSlicePool = new tk2dAnimatedSprite[5];
	/// <summary>
	/// Where a slice appears and how large it is, indexed by cheeseFrame, so entry n matches the
	/// cheese after n slices.
	/// </summary>
	private Vector3[] leftSlicePositions = new Vector3[15];
	private Vector3[] rightSlicePositions = new Vector3[15];
	private float[] sliceScales = new float[15];

	private SpiffySprite cheese;
	private SpiffySprite face;
	private SpiffySprite fararmfg;
	private SpiffySprite fararm;
	private SpiffySprite fararmmorefg;
	private SpiffySprite fararmmore;
	
	private SpiffySprite[] rays = new SpiffySprite[4];
	
	private int leftSliceIndex = 0;
	private int rightSliceIndex = 0;
	
	private bool swiping;
	private Vector2 swipeVector = Vector2.zero;
	private Vector2 previousSwipePosition;
	/// <summary>
	/// Minimum stroke length for a slice; four times this value is the radius around the cheese
	/// centre inside which strokes count.
	/// </summary>
	private float swipeDistance = 100;
	/// <summary>
	/// Side of the last slice, so slices must alternate right and left; StopInput resets it.
	/// </summary>
	private string previousSwipe = "none";
	
	private int cheeseFrame;
	private bool rotateRays;
	
	/// <summary>
	/// A property so that HOTween can tween it by name in ContinueInput; UpdateFace pushes each new
	/// value to the face sprite.
	/// </summary>
	public int faceFrame {
		get { return _faceFrame; }
		set { _faceFrame = value; }
	}

	private int _faceFrame;
	
	public float grabMorePercent {
		get { return _grabMorePercent; }
		set { _grabMorePercent = value; }
	}
	
	private float _grabMorePercent;
	
	private int numCheeseSlices;
	
	private AudioSource soundSource;
	
	public override void Init(BookPage bookPage, BookController controller) {
		if (!initialized) {
			base.Init(bookPage, controller);
			
			soundSource = gameObject.AddComponent<AudioSource>();
			
			// The rays are put under override control so that Update can turn them directly.
			rays[0] = spiffyAnimation.spiffySprites["rays1"];
			rays[1] = spiffyAnimation.spiffySprites["rays2"];
			rays[2] = spiffyAnimation.spiffySprites["rays3"];
			rays[3] = spiffyAnimation.spiffySprites["rays4"];
			
			foreach (SpiffySprite ray in rays) {
				ray.overrideControl = true;
			}
			
			cheese = spiffyAnimation.spiffySprites["cheesereducing"];
			// The cheese is held to a single frame so ContinueInput can step it one frame per
			// slice.
			cheese.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
			
			face = spiffyAnimation.spiffySprites["face"];
			
			fararm = spiffyAnimation.spiffySprites["fararm"];
			fararmfg = spiffyAnimation.spiffySprites["fararmfg"];
			
			fararmmore = spiffyAnimation.spiffySprites["fararmmore"];
			fararmmorefg = spiffyAnimation.spiffySprites["fararmmorefg"];
			
			// Slices shrink with the cheese, from full size down to 0.7.
			sliceScales[0] = 1.0f;
			sliceScales[1] = 0.975f;
			sliceScales[2] = 0.95f;
			sliceScales[3] = 0.94f;
			sliceScales[4] = 0.93f;
			sliceScales[5] = 0.92f;
			sliceScales[6] = 0.91f;
			sliceScales[7] = 0.9f;
			sliceScales[8] = 0.89f;
			sliceScales[9] = 0.88f;
			sliceScales[10] = 0.85f;
			sliceScales[11] = 0.83f;
			sliceScales[12] = 0.8f;
			sliceScales[13] = 0.74f;
			sliceScales[14] = 0.7f;
			
			leftSlicePositions[0] = new Vector3(900, -634, 0);
			leftSlicePositions[1] = new Vector3(916, -651, 0);
			leftSlicePositions[2] = new Vector3(930, -666, 0);
			leftSlicePositions[3] = new Vector3(933, -685, 0);
			leftSlicePositions[4] = new Vector3(948, -689, 0);
			leftSlicePositions[5] = new Vector3(951, -698, 0);
			leftSlicePositions[6] = new Vector3(962, -710, 0);
			leftSlicePositions[7] = new Vector3(960, -723, 0);
			leftSlicePositions[8] = new Vector3(970, -731, 0);
			leftSlicePositions[9] = new Vector3(979, -746, 0);
			leftSlicePositions[10] = new Vector3(987, -764, 0);
			leftSlicePositions[11] = new Vector3(998, -772, 0);
			leftSlicePositions[12] = new Vector3(1009, -791, 0);
			leftSlicePositions[13] = new Vector3(1028, -812, 0);
			leftSlicePositions[14] = new Vector3(1037, -820, 0);
			
			rightSlicePositions[0] = new Vector3(1238, -663, 0);
			rightSlicePositions[1] = new Vector3(1244, -686, 0);
			rightSlicePositions[2] = new Vector3(1249, -695, 0);
			rightSlicePositions[3] = new Vector3(1259, -708, 0);
			rightSlicePositions[4] = new Vector3(1262, -713, 0);
			rightSlicePositions[5] = new Vector3(1268, -722, 0);
			rightSlicePositions[6] = new Vector3(1269, -748, 0);
			rightSlicePositions[7] = new Vector3(1278, -752, 0);
			rightSlicePositions[8] = new Vector3(1276, -763, 0);
			rightSlicePositions[9] = new Vector3(1283, -774, 0);
			rightSlicePositions[10] = new Vector3(1285, -789, 0);
			rightSlicePositions[11] = new Vector3(1285, -800, 0);
			rightSlicePositions[12] = new Vector3(1287, -822, 0);
			rightSlicePositions[13] = new Vector3(1289, -833, 0);
			rightSlicePositions[14] = new Vector3(1288, -836, 0);
			
			// Slice sprites wait far off at (-1000, -1000) in the animation's space until a swipe
			// places them.
			int s = leftSlicePool.Length;
			
			for (int i=0;i<s;++i) {
				tk2dAnimatedSprite sprite = Instantiate(leftSlicePrefab) as tk2dAnimatedSprite;
				sprite.gameObject.layer = gameObject.layer;
				sprite.transform.parent = spiffyAnimation.transform;
				sprite.transform.localPosition = new Vector3(-1000, -1000, 0);
				leftSlicePool[i] = sprite;
			}
			
			s = rightSlicePool.Length;
			
			for (int i=0;i<s;++i) {
				tk2dAnimatedSprite sprite = Instantiate(rightSlicePrefab) as tk2dAnimatedSprite;
				sprite.gameObject.layer = gameObject.layer;
				sprite.transform.parent = spiffyAnimation.transform;
				sprite.transform.localPosition = new Vector3(-1000, -1000, 0);
				rightSlicePool[i] = sprite;
			}
		} else {
			base.Init(bookPage, controller);
		}
	}
	
	/// <summary>
	/// Reset stops this coroutine if the page resets before the delay ends.
	/// </summary>
	private IEnumerator DelayMusic () {
		yield return new WaitForSeconds(2.6f);
		bookController.PlayMusic();
	}
	
	public override void PlayIntro() {
		base.PlayIntro();
		
		// Swipes stay off during the intro until StartInteraction turns them on.
		allowInteraction = false;
		
		spiffyAnimation.StartSequence("Default");
		
		rotateRays = true;
		
		soundSource.PlayOneShot(introClip);
		
		StartCoroutine("DelayMusic");
	}
	
	protected override void ParseInteractions () {
		base.ParseInteractions();
		
		interactionsDictionary.Add("Number of Cheese Slices", numCheeseSlices.ToString());
	}
	
	public override void Reset() {
		base.Reset();
		
		numCheeseSlices = 0;
		
		UnFreezeArm();
		
		// Unity's object test skips the face if Init has not found it yet.
		if (face) {
			face.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.None);
			face.animatedSprite.Stop();
		}
		
		swiping = false;
		swipeVector = Vector2.zero;
		previousSwipe = "none";
		
		StopCoroutine("DelayMusic");
	}
	
	public override void Update () {
		base.Update();
		
		if (activated && rotateRays) {
			foreach (SpiffySprite ray in rays) {
				// The rays turn 5 units per second and are drawn again each frame only while the
				// page is activated.
				ray.appearance.rotation += 5*Time.deltaTime;
			}
			
			spiffyAnimation.RenderSprites();
		}
	}
	
	public void StartInteraction() {
		allowInteraction = true;

		// Rewinds the cheese to its whole frame and pins the face to frame 74, the frame the
		// finishing tween later returns to.
		cheeseFrame = 0;

		cheese.animatedSprite.SetFrame(cheeseFrame);

		face.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
		faceFrame = 74;
		UpdateFace();
	}
	
	public override void StartInput (UnityEngine.Vector3 position) {
		base.StartInput(position);

		// Touch points are converted into the animation's local space, where the cheese centre
		// (1100, -750) and the slice tables are given.
		Vector2 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		pos = spiffyAnimation.transform.InverseTransformPoint(pos);

		swiping = true;
		swipeVector = Vector2.zero;
		previousSwipePosition = pos;
	}
	
	public override void ContinueInput (Vector3 position) {
		base.ContinueInput(position);

		Vector2 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		pos = spiffyAnimation.transform.InverseTransformPoint(pos);

		if (swiping) {
			// The stroke is measured from the last slice or touch start, not the last frame, so
			// slow strokes still add up.
			swipeVector = pos - previousSwipePosition;
			
			Vector2 cheeseCenterPos = new Vector2(1100, -750);
			Vector2 vec = pos-cheeseCenterPos;
			
			// Example: from (1000, -750) to (1120, -760) the point lies about 22 units from the
			// centre (under 400), and the stroke (120, -10) is mostly horizontal and longer than
			// 100, so it counts.
			if (vec.magnitude < swipeDistance*4 && Mathf.Abs(swipeVector.x) > Mathf.Abs(swipeVector.y)*0.25f && Mathf.Abs(swipeVector.magnitude) > swipeDistance) {
				tk2dAnimatedSprite slice = null;
				
				TweenParms tr = new TweenParms();
				tr.Ease(EaseType.EaseInQuad);
				
				float jitter = 500;
				
				// A right slice needs a rightward stroke that ends right of centre and a last
				// slice that was not on the right; the left case mirrors this.
				if (swipeVector.x > 0 && previousSwipe != "right" && pos.x > cheeseCenterPos.x) {
					slice = rightSlicePool[rightSliceIndex++];
					if (rightSliceIndex >= rightSlicePool.Length) {
						rightSliceIndex = 0;
					}
					slice.transform.localPosition = rightSlicePositions[cheeseFrame];
					previousSwipe = "right";
					// The slice flies up and outward by a random amount up to 500 on each axis.
					tr.Prop("localPosition", new Vector3(slice.transform.localPosition.x + Random.value*jitter, slice.transform.localPosition.y + Random.value*jitter, slice.transform.localPosition.z));
				} else if (swipeVector.x < 0 && previousSwipe != "left" && pos.x < cheeseCenterPos.x) {
					slice = leftSlicePool[leftSliceIndex++];
					if (leftSliceIndex >= leftSlicePool.Length) {
						leftSliceIndex = 0;
					}
					slice.transform.localPosition = leftSlicePositions[cheeseFrame];
					previousSwipe = "left";
					tr.Prop("localPosition", new Vector3(slice.transform.localPosition.x + Random.value*-jitter, slice.transform.localPosition.y + Random.value*jitter, slice.transform.localPosition.z));
				}
				
				if (slice != null) {
					interacted = true;
					
					++numCheeseSlices;
					
					slice.gameObject.SetActive(true);
					slice.transform.localScale = new Vector3(sliceScales[cheeseFrame], sliceScales[cheeseFrame], 1);
					slice.animationCompleteDelegate = SliceComplete;
					slice.PlayFromFrame(1);
	
					// Calling StartInput re-bases the stroke at this point, so the next slice
					// needs another 100 units of travel.
					this.StartInput(position);
					
					HOTween.To(slice.transform, 0.33f, tr);
					
					soundSource.PlayOneShot(sliceClip);
	
					cheeseFrame++;
					
					// Slicing ends when the frame reaches the clip's last frame: a 16-frame clip
					// allows 15 slices at frames 0 to 14, all that the 15-entry tables hold.
					if (cheeseFrame < cheese.animatedSprite.CurrentClip.frames.Length-1) {
						cheese.animatedSprite.SetFrame(cheeseFrame);
					} else {
						cheese.animatedSprite.SetFrame(cheeseFrame);
						// StopInput clears the swipe state so further moves of this touch do
						// nothing.
						this.StopInput(position);
						allowInteraction = false;

						spiffyAnimation.StartSequence("GrabMoreCheese");
						
						TweenParms tp = new TweenParms();
						tp.Ease(EaseType.EaseInOutQuad);
						// The face runs from its current frame to 28 and back in two Yoyo loops,
						// each leg taking half the GrabMoreCheese duration.
						tp.Prop("faceFrame", 28);
						tp.Loops(2, LoopType.Yoyo);
						tp.OnUpdate(UpdateFace);

						HOTween.To(this, spiffyAnimation.sequences["GrabMoreCheese"].duration*0.5f, tp);
					}
				}
			}
		}
	}
	
	public override void StopInput(UnityEngine.Vector3 position) {
		base.StopInput(position);
		
		swiping = false;
		swipeVector = Vector2.zero;
		previousSwipe = "none";
	}
	
	private void UpdateFace () {
		face.animatedSprite.SetFrame(faceFrame);
	}
	
	private void SliceComplete (tk2dAnimatedSprite sprite, int clipId) {
		// Hides a slice once its animation ends; the pool keeps it for reuse.
		sprite.gameObject.SetActive(false);
	}
	
	public void FreezeArm () {
		// Pins both arm layers on the last frame of their current clip; UnFreezeArm releases them,
		// and Reset calls it.
		fararm.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
		fararmfg.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
		
		fararm.animatedSprite.SetFrame(fararm.animatedSprite.CurrentClip.frames.Length-1);
		fararmfg.animatedSprite.SetFrame(fararmfg.animatedSprite.CurrentClip.frames.Length-1);
	}
	
	public void UnFreezeArm () {
		if (fararm) {
			fararm.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.None);	
		}
		if (fararmfg) {
			fararmfg.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.None);
		}
	}
	
	public void FreezeMoreArm () {
		fararmmore.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);
		fararmmorefg.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.SingleFrame);

		fararmmore.animatedSprite.SetFrame(fararmmore.animatedSprite.CurrentClip.frames.Length-1);
		fararmmorefg.animatedSprite.SetFrame(fararmmorefg.animatedSprite.CurrentClip.frames.Length-1);
	}
	
	public void UnFreezeMoreArm () {
		// Unlike UnFreezeArm, this releases the arms into a single play rather than clearing the
		// override.
		fararmmore.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
		fararmmorefg.OverrideAnimation(SpiffySpriteAppearance.AnimationMode.PlayOnce);
	}
	
	public void PlayRustleClip () {
		soundSource.PlayOneShot(rustleClip);
	}
	
	public void PlayWhipClip() {
		soundSource.PlayOneShot(whipClip);
	}
	
	public void PlayDropClip() {
		soundSource.PlayOneShot(dropClip);
	}

}
