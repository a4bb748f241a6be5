/*
 * Runs the three-tier cake page. Taps inside one of three interaction bounds count a hit on that
 * tier and start one of two hit sequences, switching between them on each hit. Each hit also plays
 * the tier's sound and sends a star burst out from near the tier. Stars come from a fixed pool
 * built once in Init and reused in turn, and each one's motion and fade run as HOTween tweens.
 */
using UnityEngine;
using Holoville.HOTween;

public class Page3Controller : PageController {
	
	public GameObject starPrefab;
	
	/// <summary>
	/// Stars are built once in Init and reused in turn; starIndex wraps back to 0 after the last.
	/// </summary>
	private int starPoolSize = 20;
	private GameObject[] starPool;
	private int starIndex = 0;
	
	public AudioClip topClip;
	public AudioClip middleClip;
	public AudioClip bottomClip;
	
	private SpiffySprite cakeTop;
	private SpiffySprite cakeMiddle;
	private SpiffySprite cakeBottom;
	
	/// <summary>
	/// Tier positions are taken once in Init with z set to 0, so later moves of the tier sprites do
	/// not change where stars appear.
	/// </summary>
	private Vector3 topPoint;
	private Vector3 middlePoint;
	private Vector3 bottomPoint;
	
	private int topHits;
	private int middleHits;
	private int bottomHits;
	
	private AudioSource soundSource;
	
	public override void Init(BookPage bookPage, BookController controller) {
		if (!initialized) {
			base.Init(bookPage, controller);
			
			cakeTop = spiffyAnimation.spiffySprites["caketop"];
			cakeMiddle = spiffyAnimation.spiffySprites["cakemiddle"];
			cakeBottom = spiffyAnimation.spiffySprites["cakebottom"];
			
			topPoint = cakeTop.transform.position;
			middlePoint = cakeMiddle.transform.position;
			bottomPoint = cakeBottom.transform.position;
			
			topPoint.z = 0;
			middlePoint.z = 0;
			bottomPoint.z = 0;
			
			starPool = new GameObject[starPoolSize];
			for (int i=0; i<starPoolSize; ++i) {
				GameObject star = Instantiate(starPrefab) as GameObject;
				star.transform.parent = spiffyAnimation.transform;
				star.transform.localPosition = new Vector3(-100, -100, 0);
				star.SetActive(false);
				starPool[i] = star;
			}
			
			soundSource = gameObject.AddComponent<AudioSource>();
		} else {
			base.Init(bookPage, controller);
		}
	}
	
	protected override void ParseInteractions () {
		base.ParseInteractions();
		
		interactionsDictionary.Add("Number of Top Hits", topHits.ToString());
		interactionsDictionary.Add("Number of Middle Hits", middleHits.ToString());
		interactionsDictionary.Add("Number of Bottom Hits", bottomHits.ToString());
	}
	
	public override void Reset() {
		base.Reset();
		
		// Clearing the counts also returns each tier to its first hit sequence; starIndex and the
		// pool are kept.
		topHits = 0;
		middleHits = 0;
		bottomHits = 0;
	}
	
	public override void PlayIntro() {
		base.PlayIntro();
		
		spiffyAnimation.StartSequence("Bounce");
	}
	
	public override void StartInput (Vector3 position) {
		base.StartInput(position);
		
		Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		pos.z = 0;
		
		// Bounds 0, 1 and 2 are the top, middle and bottom targets, checked in that order, so a
		// point inside two counts only for the first. Hits 0, 2, 4 play Hit1 and hits 1, 3 play
		// Hit2.
		if (interactionBounds[0].Contains(pos)) {
			interacted = true;
			if (topHits%2 == 0) {
				spiffyAnimation.StartSequence("TopHit1");
			} else {
				spiffyAnimation.StartSequence("TopHit2");
			}
			++topHits;
			PlayTopClip();
		} else if(interactionBounds[1].Contains(pos)) {
			interacted = true;
			if (middleHits%2 == 0) {
				spiffyAnimation.StartSequence("MiddleHit1");
			} else {
				spiffyAnimation.StartSequence("MiddleHit2");
			}
			++middleHits;
			PlayMiddleClip();
		} else if(interactionBounds[2].Contains(pos)) {
			interacted = true;
			if (bottomHits%2 == 0) {
				spiffyAnimation.StartSequence("BottomHit1");
			} else {
				spiffyAnimation.StartSequence("BottomHit2");
			}
			++bottomHits;
			PlayBottomClip();
		}
	}
	
	private void SpawnStar (Vector3 position) {
		GameObject star = starPool[starIndex];
		tk2dSprite starSprite = star.GetComponent<tk2dSprite>();
		star.SetActive(true);
		star.layer = gameObject.layer;
		star.transform.position = position;
		// Each axis gets its own random scale between 0.2 and 0.5, so stars can come out
		// stretched; the tween then grows them by half again.
		star.transform.localScale = new Vector3(0.2f + 0.3f*Random.value, 0.2f + 0.3f*Random.value, 1);
		star.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 360*Random.value));
		
		// Killing old tweens first lets a star still fading from an earlier spawn restart cleanly
		// when the pool comes back to it.
		HOTween.Kill(star.transform);
		HOTween.Kill(starSprite);
		
		starSprite.color = opaque;
		Quaternion endRot = Quaternion.Euler(new Vector3(0, 0, 360*Random.value));
		Vector3 endPos = star.transform.position;
		// 40 - 80 * Random.value moves the end point up to 40 units either way; a value of 0.25
		// moves it 20 units.
		endPos.x += 40 - 80*Random.value;
		endPos.y += 40 - 80*Random.value;
		Vector3 endScale = star.transform.localScale;
		endScale.x *= 1.5f;
		endScale.y *= 1.5f;

		TweenParms tr = new TweenParms();
		tr.Prop("localRotation", endRot);
		tr.Prop("position", endPos);
		tr.Prop("localScale", endScale);
		tr.Ease(EaseType.EaseOutQuad);

		HOTween.To(star.transform, .25f, tr);

		tr = new TweenParms();
		tr.Prop("color", transparent);
		tr.Ease(EaseType.EaseInQuad);
		
		// The fade runs alongside the motion tween; afterwards the star stays active but
		// transparent until it is reused.
		HOTween.To(starSprite, 0.25f, tr);
		
		++starIndex;
		if (starIndex >= starPoolSize) {
			starIndex = 0;
		}
	}
	
	/// <summary>
	/// Each clip method plays its sound and sparks a star to the right of its tier, farther out for
	/// lower tiers: 70, 80 and 110 units.
	/// </summary>
	public void PlayTopClip () {
		soundSource.PlayOneShot(topClip);
		Vector3 pos = topPoint;
		pos.x += 70;
		pos.z = 0;
		SpawnStar(pos);
	}
	
	public void PlayMiddleClip() {
		soundSource.PlayOneShot(middleClip);
		Vector3 pos = middlePoint;
		pos.x += 80;
		pos.z = 0;
		SpawnStar(pos);
	}
	
	public void PlayBottomClip() {
		soundSource.PlayOneShot(bottomClip);
		Vector3 pos = bottomPoint;
		pos.x += 110;
		pos.z = 0;
		SpawnStar(pos);
	}
	
}
