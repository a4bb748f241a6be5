/*
 * Runs a pull-and-launch rocket page. Init groups the rocket parts under one holder and wraps the
 * glow and head in pivot holders. Drags that start inside the first interaction bound pull the
 * rocket back from its resting middlePoint toward startPoint. Releasing more than 300 units away
 * launches it to stopPoint, after which ResetHolder puts it at startPoint and FlyIn brings it
 * back; a shorter pull springs back. The tweened glowRotationSpeed and burnVolume drive the glow
 * spin in Update and the engine volume in SetVolume.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Page17Controller : PageController {
	private AudioSource stretchSource;
	private GameObject rocketHolder;
	private bool dragging = false;
	private Vector2 startDragPoint;
	private SpiffySprite glow;
	private GameObject glowHolder;
	/// <summary>
	/// Exposed as a property so HOTween can tween it by name in RevGlow; Update applies it as
	/// degrees per second around z.
	/// </summary>
	public float glowRotationSpeed {
		get{
			return _glowRotationSpeed;
		}
		set {
			_glowRotationSpeed = value;
		}
	}
	private float _glowRotationSpeed;
	private Sequence glowRevSequence;
	private Vector3 startGlowRotation;
	private SpiffySprite head;
	private GameObject headHolder;
	private Sequence burnSequence;
	/// <summary>
	/// Tweened by name in FlyIn; it reaches the audio only when SetVolume multiplies it by the page
	/// volume.
	/// </summary>
	public float burnVolume {
		get{
			return _burnVolume;
		}
		set {
			_burnVolume = value;
		}
	}
	private float _burnVolume;
	public AudioClip rocketClip;
	public AudioClip launchClip;
	public AudioClip stretchClip;
	private int numLaunches;
	private AudioSource soundSource;
	/// <summary>
	/// startPoint is where each fly-in begins, middlePoint is the resting spot the player pulls
	/// from, and stopPoint, three times middlePoint, is where a launch ends.
	/// </summary>
	private Vector3 startPoint = new Vector3(0f, 0f, 0.001f);
	private Vector3 middlePoint = new Vector3(950f, -600f, 0.001f);
	private Vector3 stopPoint = new Vector3(2850f, -1800f, 0.001f);
	private float glowRotationTargetSpeed = 20f;
	private float glowRotationTopSpeed = 130f;
	
	/// <summary>
	/// Head tilt is 90 degrees while flying out or starting a fly-in, eases to 0 at rest, and
	/// reaches -20 at a full pull.
	/// </summary>
	private Vector3 headMaxRotation = new Vector3(0f, 0f, 90f);
	private Vector3 headMinRotation = new Vector3(0f, 0f, -20f);
	
	public override void Init(BookPage bookPage, BookController controller) {
		if (!initialized) {
			// do not let Objects get destroyed in init
			base.Init(bookPage, controller);
			
			// set up move objects
			rocketHolder = new GameObject();
			// Rocket, head, alligator and flame share this holder, so moving it moves them all.
			rocketHolder.name = "rocketHolder";
			rocketHolder.transform.parent = spiffyAnimation.transform;
			rocketHolder.transform.localPosition = Vector3.zero;
			
			// head
			head = spiffyAnimation.spiffySprites["head"];
			head.transform.parent = rocketHolder.transform;
			
			spiffyAnimation.spiffySprites["alligator"].transform.parent = rocketHolder.transform;
			spiffyAnimation.spiffySprites["rocket"].transform.parent = rocketHolder.transform;
			spiffyAnimation.spiffySprites["flame"].transform.parent = rocketHolder.transform;
			
			// glow
			glow = spiffyAnimation.spiffySprites["glow"];
			glowHolder = new GameObject();
			glowHolder.name = "raysHolder";
			glowHolder.transform.parent = spiffyAnimation.transform;
			glowHolder.transform.position = glow.transform.position;
			
			// offsetHolder is zeroed first, then reparented under glowHolder with its world
			// position kept, so it holds the offset that leaves the glow where it was while
			// glowHolder spins it about its own position.
			GameObject offsetHolder = new GameObject();
			offsetHolder.name = "offsetHolder";
			offsetHolder.transform.parent = spiffyAnimation.transform;
			offsetHolder.transform.localPosition = Vector3.zero;
			
			offsetHolder.transform.parent = glowHolder.transform;
			glow.transform.parent = offsetHolder.transform;
			
			
			// head holder
			headHolder = new GameObject();
			headHolder.name = "headHolder";
			headHolder.transform.parent = rocketHolder.transform;
			// Same pivot pattern for the head: rotating headHolder turns the head about its
			// original local position.
			headHolder.transform.localPosition = head.transform.localPosition;
			
			offsetHolder = new GameObject();
			offsetHolder.name = "offsetHolder";
			offsetHolder.transform.parent = rocketHolder.transform;
			offsetHolder.transform.localPosition = Vector3.zero;
			
			offsetHolder.transform.parent = headHolder.transform;
			head.transform.parent = offsetHolder.transform;
			
			soundSource = gameObject.AddComponent<AudioSource>();
			
			stretchSource = gameObject.AddComponent<AudioSource>();
			stretchSource.clip = stretchClip;
		} else {
			base.Init(bookPage, controller);
		}
	}
	
	protected override void ParseInteractions() {
		base.ParseInteractions();
		interactionsDictionary.Add("Number of Rocket Launches", numLaunches.ToString());
	}
	
	public override void Reset() {
		base.Reset();
		numLaunches = 0;
		glowRotationSpeed = 0f;
		burnVolume = 0f;
		rocketHolder.transform.localPosition = startPoint;
		headHolder.transform.localRotation = Quaternion.Euler(headMaxRotation);
		dragging = false;
	}
	
	public override void PlayIntro() {
		base.PlayIntro();
		
		// Input stays off here; in this class only StartInteraction, run when a FlyIn tween
		// completes, turns it back on.
		allowInteraction = false;
		
		headHolder.transform.localRotation = Quaternion.Euler(headMaxRotation);
		
		spiffyAnimation.StartSequence("Default");
		
		soundSource.clip = rocketClip;
		soundSource.loop = true;
		soundSource.Play();
	}
	
	public override void Update() {
		base.Update();
		if(activated && spiffyAnimation != null) {
			glowHolder.transform.Rotate(new Vector3(0f, 0f, glowRotationSpeed * Time.deltaTime));
		}
	}
	
	public override void StartInput(Vector3 position) {
		base.StartInput(position);
		if(interactionBounds[0].Contains(pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position))) {
			dragging = true;
			interacted = true;
			startDragPoint = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
			
			stretchSource.Play();
			// The glow stops while held, and its angle is stored so ContinueInput twists it
			// relative to this start.
			glowRevSequence.Pause();
			glowRotationSpeed = 0f;
			startGlowRotation = glowHolder.transform.localRotation.eulerAngles; 
		}
	}
	
	public override void ContinueInput(Vector3 position) {
		base.ContinueInput(position);
		if(dragging) {
			Vector3 dragDelta = (Vector2)pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position) - startDragPoint;
			// Rightward movement is ignored, so the rocket can only be pulled back toward
			// startPoint.
			if(dragDelta.x > 0f) {
				dragDelta.x = 0f;
			}
			
			Vector3 maxDragDelta = (middlePoint-startPoint);
			
			// The x pull is mapped onto the start-to-middle line, whose x span is 950. Example:
			// pulling 475 left gives a factor of -0.5, an offset of (-475, 300, 0) and a position
			// of (475, -300). The pull has no limit, so the rocket can pass startPoint.
			maxDragDelta *= dragDelta.x / maxDragDelta.x;
			
			rocketHolder.transform.localPosition = (middlePoint + maxDragDelta);
			
			// find dist to middlepoint to determine rotation of glow
			Vector3 delta = middlePoint - rocketHolder.transform.localPosition;
			
			Vector3 glowRotation = startGlowRotation;
			// The glow turns back 30 degrees per 300 units pulled; the 475 pull above is about 562
			// units, so about 56 degrees.
			glowRotation.z = startGlowRotation.z - 30*(delta.magnitude/300f);
			glowHolder.transform.localRotation = Quaternion.Euler(glowRotation);
			
			// apply same to head
			Vector3 headRotation = headMinRotation * Mathf.Clamp01(delta.magnitude/300f);
			headHolder.transform.localRotation = Quaternion.Euler(headRotation);
		} else {
			// While no drag is active, a moving touch keeps retrying StartInput, so sliding into
			// the bound starts a drag.
			StartInput(position);
		}
	}
	
	public override void StopInput(Vector3 position) {
		base.StopInput(position);
		if(dragging) {
			dragging = false;
			stretchSource.Stop();
			
			// if dist to middle is > 300f, launch
			if((middlePoint - rocketHolder.transform.localPosition).magnitude > 300f) {
				numLaunches++;
				FlyOut();
			} else {
				FlyIn(0.33f);
			}
		}
	}
	
	public void FlyIn() {
		FlyIn(1f);
	}
	
	/// <summary>
	/// The rocket eases back to middlePoint in 0.5 s and only then re-enables input. The burn
	/// volume climbs to 1 in 0.125 s, then settles to 0.5 over 2 s.
	/// </summary>
	public void FlyIn(float revAmount) {
		allowInteraction = false;
		// move Rocket
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseOutBack);
		parms.Prop("localPosition", middlePoint);
		parms.OnComplete(StartInteraction);
		HOTween.To(rocketHolder.transform, 0.5f, parms);
		
		// move head
		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutBack);
		parms.Prop("localRotation", Vector3.zero);
		HOTween.To(headHolder.transform, 0.7f, parms);
		
		// play rev sequence
		RevGlow(revAmount);
		
		// set up burn sequence
		burnSequence = new Sequence();
		
		parms = new TweenParms();
		parms.Ease(EaseType.EaseInQuad);
		parms.Prop("burnVolume", 1f);
		burnSequence.Append(HOTween.To(this, 0.125f, parms));
		
		parms = new TweenParms();
		parms.Ease(EaseType.EaseInOutQuad);
		parms.Prop("burnVolume", 0.5f);
		burnSequence.Append(HOTween.To(this, 2f, parms));
		
		burnSequence.Play();
	}
	
	private void RevGlow(float revAmount) {
		RevGlow(revAmount, revAmount);
	}
	
	private void RevGlow(float revAmount, float revTimePercent) {
		// Linear climb to 130 times revAmount over 0.25 times revTimePercent seconds, then a 3 s
		// ease down to 20. With FlyIn(0.33) that peaks near 43 degrees per second after about 0.08
		// s.
		glowRevSequence = new Sequence();
		
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.Linear);
		parms.Prop("glowRotationSpeed", glowRotationTopSpeed*revAmount);
		glowRevSequence.Append(HOTween.To(this, 0.25f*revTimePercent, parms));
		
		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutQuad);
		parms.Prop("glowRotationSpeed", glowRotationTargetSpeed);
		glowRevSequence.Append(HOTween.To(this, 3f, parms));
		
		glowRevSequence.Play();
	}

	private void FlyOut() {
		allowInteraction = false;
		
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.EaseOutQuad);
		parms.Prop("localPosition", stopPoint);
		parms.OnComplete(ResetHolder);
		HOTween.To(rocketHolder.transform, 0.5f, parms);

		parms = new TweenParms();
		parms.Ease(EaseType.EaseOutQuad);
		parms.Prop("localRotation", headMaxRotation);
		HOTween.To(headHolder.transform, 0.25f, parms);
		
		soundSource.PlayOneShot(launchClip);
		
		// A zero time percent makes the climb instant, so the glow jumps straight to 130 degrees
		// per second on launch.
		RevGlow(1f, 0f);
	}
	
	private void ResetHolder() {
		rocketHolder.transform.localPosition = startPoint;
		headHolder.transform.localRotation = Quaternion.Euler(headMaxRotation);
		
		FlyIn();
	}
	
	private void StartInteraction() {
		allowInteraction = true;
	}
	
	public override void SetVolume(float percent) {
		base.SetVolume(percent);
		soundSource.volume = _burnVolume*percent;
	}
}
