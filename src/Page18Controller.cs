/*
 * Runs a page of strummable bows over a looping chew animation. Init replaces each bow's three
 * sprites with two prefab copies, an interactive one in bows and a collider-less one in bowbs, and
 * shows only the end text for the selected language. Update plays the Default sequence by hand
 * from animationTime, wrapping it and re-firing the chew and bite sounds each pass. A touch that
 * starts or moves over a bow strums it once: both copies bounce, the bow fades back in, its
 * colliders stay off until the fade ends, and its clip plays and is counted.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Page18Controller : PageController {
	public AudioClip chewClip;
	public AudioClip biteClip;
	public GameObject[] bowPrefabs;
	public AudioClip[] bowClips;
	private GameObject[] bows;
	private GameObject[] bowbs;
	
	// input vars
	private bool dragging;
	private Vector3 startDragPosition;
	private GameObject draggingHolder;
	private AudioClip draggingBowClip;
	
	private GameObject glowHolder;
	
	private int numChordsPlayed = 0;
	private AudioSource soundSource;
	
	public Transform theEnd;
	
	private bool playAnim = false;
	public float animationTime {
	  get {
	    return _animationTime;
	  }
	  set {
	    _animationTime = value;
	  }
	}
	public float _animationTime;
	private bool playedFirstChew = false;
	private bool playedBite = false;
	private bool playedSecondChew = false;
	
	public override void Init(BookPage bookPage, BookController controller) {
		if (!initialized) {
			// do not let Objects get destroyed in init
			base.Init(bookPage, controller);
			
			SystemLanguage language = LanguageMenu.selectedLanguage;
			theEnd.FindChild("English").gameObject.SetActive(language == SystemLanguage.English);
			theEnd.FindChild("Japanese").gameObject.SetActive(language == SystemLanguage.Japanese);
			theEnd.FindChild("Chinese").gameObject.SetActive(language == SystemLanguage.Chinese);
			

			// Half-alpha white, the starting color of the fade when a bow is strummed.
			transparent = new Color(1f, 1f, 1f, 0.5f);
			
			// set up bow/input stuff
			int numBows = bowPrefabs.Length;
			bows = new GameObject[numBows];
			bowbs = new GameObject[numBows];
			
			for(int i = 0; i < numBows; i++) {
				// Sprite names are 1-based, so prefab i matches bow(i+1)_a, _b and _c; bowClips
				// needs at least as many entries as bowPrefabs.
				SpiffySprite bow_a = spiffyAnimation.spiffySprites["bow"+(i+1)+"_a"];
				SpiffySprite bow_b = spiffyAnimation.spiffySprites["bow"+(i+1)+"_b"];
				SpiffySprite bow_c = spiffyAnimation.spiffySprites["bow"+(i+1)+"_c"];
				
				GameObject bowAInstance = Instantiate(bowPrefabs[i]) as GameObject;
				bowAInstance.name = "bow" + (i+1);
				bowAInstance.transform.parent = spiffyAnimation.transform;
				bowAInstance.transform.position = bow_a.transform.position;
				bows[i] = bowAInstance;
				
				GameObject bowBInstance = Instantiate(bowPrefabs[i])as GameObject;
				bowBInstance.name = "bowb" + (i+1);
				bowBInstance.transform.parent = spiffyAnimation.transform;
				bowBInstance.transform.position = bow_a.transform.position;
				bowbs[i] = bowBInstance;
				
				// Only the bows copy keeps working colliders, so the raycast can only find that
				// one.
				foreach(Collider c in bowBInstance.GetComponentsInChildren<Collider>()) {
					c.enabled = false;
				}
				
				bow_a.gameObject.SetActive(false);
				bow_b.gameObject.SetActive(false);
				bow_c.gameObject.SetActive(false);
			}
			
			soundSource = gameObject.AddComponent<AudioSource>();
			
			SpiffySprite glow = spiffyAnimation.spiffySprites["glow"];
			
			// Same pivot pattern as the rocket page: the holder takes the glow's position and
			// rotation, and the zeroed offsetHolder holds the glow, so the holder's tween spins it
			// in place.
			glowHolder = new GameObject();
			glowHolder.name = "glowHolder";
			glowHolder.transform.parent = spiffyAnimation.transform;
			glowHolder.transform.position = glow.transform.position;
			glowHolder.transform.localRotation = glow.transform.localRotation;
			
			GameObject offsetHolder = new GameObject();
			offsetHolder.name = "offsetHolder";
			offsetHolder.transform.parent = spiffyAnimation.transform;
			offsetHolder.transform.localPosition = Vector3.zero;
			
			offsetHolder.transform.parent = glowHolder.transform;
			glow.transform.parent = offsetHolder.transform;
		} else {
			base.Init(bookPage, controller);
		}
	}
	
	// override to trick for "end links" position of font
	protected override void AdjustForAspect() {
		base.AdjustForAspect();
		Vector3 pos = theEnd.localPosition;
		// Moves the end text up by a fifth of the extra height.
		pos.y += extraHeight * 0.2f;
		theEnd.localPosition = pos;
	}
	
	protected override void ParseInteractions() {
		base.ParseInteractions();
		interactionsDictionary.Add("Number of Chords Played", numChordsPlayed.ToString());
	}
	
	public override void Reset() {
		base.Reset();
		numChordsPlayed = 0;
		animationTime = 0f;
		playedFirstChew = false;
		playedBite = false;
		playedSecondChew = false;
		playAnim = false;
	}
	
	public override void PlayIntro() {
		base.PlayIntro();
		
		activated = true;
		playAnim = true;
		
		TweenParms parms = new TweenParms();
		parms.Ease(EaseType.Linear);
		parms.Prop("localRotation", new Vector3(0f, 0f, -180f));
		// Loops forever, covering -180 degrees every 20 s; Update kills it once the page is no
		// longer activated.
		parms.Loops(-1);
		HOTween.To(glowHolder.transform, 20f, parms);
	}
	
	/// <summary>
	/// Declared with new, so it hides rather than overrides the base Update; it still calls
	/// base.Update at the end.
	/// </summary>
	public new void Update() {
		if(playAnim && activated) {
			animationTime += Time.deltaTime;
	
			float duration = spiffyAnimation.sequences["Default"].duration;
			
			// loop my animation so that the chew/bite sounds loop too
			while(animationTime > duration) {
				playedFirstChew = false;
				playedBite = false;
				playedSecondChew = false;
				animationTime -= duration;
			}
			
			// Chew at 0.2 s, bite at 2.656 s, and chew again at 2.822 s of each pass.
			if(!playedFirstChew && animationTime > 0.200f) {
				PlayChew();
				playedFirstChew = true;
			}
			if(!playedBite && animationTime > 2.656f) {
				PlayBite();
				playedBite = true;
			}
			if(!playedSecondChew && animationTime > 2.822f) {
				PlayChew();
				playedSecondChew = true;
			}
			
			// The animation follows animationTime rather than its own clock, so the picture stays
			// in step with the sounds.
			spiffyAnimation.SnapToSequenceTime("Default", animationTime, true);
		} else if(playAnim && glowHolder != null) {
			HOTween.Kill(glowHolder.transform);
		}
		
		base.Update();
	}
	
	public override void StartInput(Vector3 position) {
		base.StartInput(position);
		AttemptStrum(position);
	}
	
	public override void ContinueInput(Vector3 position) {
		base.ContinueInput(position);
		AttemptStrum(position);
	}
	
	private void AttemptStrum(Vector3 position) {
		float duration = 0.5f;
		RaycastHit hit;
		Ray ray = pageCamera.GetComponent<Camera>().ScreenPointToRay(position);
		if (Physics.Raycast(ray, out hit)) {
			int numBows = bows.Length;
			for(int i = 0; i < numBows; i++) {
				// Colliders sit two levels below the bow root, so the hit's grandparent identifies
				// the bow; the loop stops at the first match.
				if(hit.transform.parent.parent.gameObject == bows[i] || hit.transform.parent.parent.gameObject == bowbs[i]) {
					GameObject bow = bows[i];
					// A bow still tweening from its last strum is skipped, and its colliders stay
					// off meanwhile, so a drag across it sounds it only once.
					if(!HOTween.IsTweening(bow.transform)) {
						// disable colliders
						foreach(Collider c in bow.GetComponentsInChildren<Collider>()) {
							c.enabled = false;
						}
						TweenParms parms = new TweenParms();
						parms.Ease(EaseType.EaseOutElastic);
						
						// animate bows
						GameObject bowb = bowbs[i];
						// The back copy grows to 105% and the front shrinks to 95%, then both
						// spring back to full size over 0.5 s with an elastic ease.
						bowb.transform.localScale = new Vector3(1.05f, 1.05f, 1f);
						parms.NewProp("localScale", Vector3.one);
						HOTween.Kill(bowb.transform);
						HOTween.To(bowb.transform, duration, parms);
						
						bow.transform.localScale = new Vector3(0.95f, 0.95f, 1f);
						parms.NewProp("localScale", Vector3.one);
						HOTween.Kill(bow.transform);
						HOTween.To(bow.transform, duration, parms);
						
						// animate bow color and re-enable colliders when done
						foreach(tk2dSprite sprite in bow.GetComponentsInChildren<tk2dSprite>()) {
							sprite.color = transparent;
							parms.NewProp("color", opaque);
							// The bow is passed as the callback argument, and EnableBow turns its
							// colliders back on when the fade ends.
							parms.OnComplete(EnableBow, bow);
							HOTween.Kill(sprite);
							HOTween.To(sprite, duration, parms);
						}
						
						// animate bow color
						foreach(tk2dSprite sprite in bow.GetComponentsInChildren<tk2dSprite>()) {
							sprite.color = transparent;
							parms.Ease(EaseType.EaseInOutQuad);
							parms.NewProp("color", opaque);
							HOTween.Kill(sprite);
							HOTween.To(sprite, duration, parms);
						}
						
						
						AudioClip clip = bowClips[i];
						soundSource.PlayOneShot(clip);
						interacted = true;
						numChordsPlayed++;
					}
					break;
				}
			}
		}
	}
	
	private void EnableBow(TweenEvent data) {
		// Reads the bow back from the argument list that was given to OnComplete.
		GameObject bow = (data.parms as object[])[0] as GameObject;
		foreach(Collider c in bow.GetComponentsInChildren<Collider>()) {
			c.enabled = true;
		}
	}
	
	public void PlayChew() {
		soundSource.PlayOneShot(chewClip);
	}
	
	public void PlayBite() {
		soundSource.PlayOneShot(biteClip);
	}
}
