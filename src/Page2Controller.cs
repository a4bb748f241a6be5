/*
 * Runs the olive jar page as a small physics toy. After the intro sequence, StartSimulation hides
 * the animated olive and lid and puts physics objects in their place: a launched olive and a lid
 * on a stiff spring hinge. Taps inside the olives area then drop extra olives, and past 50 olives
 * the oldest fades out. While the page is activated, LateUpdate points gravity along the device
 * tilt and plays a sproing when the swinging lid settles. Reset destroys the spawned objects and
 * snaps the animation back to its closed pose.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;

public class Page2Controller : PageController {

	public GameObject lidPrefab;
	public AudioClip sproingClip;
	public AudioClip lidOpenClip;
	public AudioClip addOliveClip;
	public GameObject olivePrefab;

	/// <summary>
	/// Scale for gravity: StartSimulation uses it as a straight-down pull, and LateUpdate
	/// multiplies the accelerometer reading by it.
	/// </summary>
	private float gravityFactor = 1000;
	
	private Transform simulation;
	/// <summary>
	/// Every olive spawned as a physics object, oldest first; PossiblyRemoveOlive trims from the
	/// front and Reset destroys whatever remains.
	/// </summary>
	private List<GameObject> olivePool = new List<GameObject>();
	/// <summary>
	/// Tap area for new olives, assigned only in StartSimulation; its centre has z 0 to match the
	/// flattened touch points AddOlive tests.
	/// </summary>
	private Bounds olivesBounds;
	
	private DragRigidBody dragger;
	private GameObject lidInstance;
	private HingeJoint lidHinge;
	/// <summary>
	/// Armed once the lid swings past 20 degrees; LateUpdate fires the sproing when the lid falls
	/// back under 2 degrees, then disarms it.
	/// </summary>
	private bool couldSproing;
	/// <summary>
	/// Starts at the maximum so the first sproing always passes PlaySproing's one-second gap.
	/// </summary>
	private float timeSinceSproing = float.MaxValue;
	
	private int numOlivesAdded;
	private AudioSource soundSource;
	
	public override void Init(BookPage bookPage, BookController controller) {
		if (!initialized) {
			base.Init(bookPage, controller);
			
			simulation = spiffyAnimation.transform.Find("simulation");
			
			// The drag component stays disabled until StartSimulation has built the physics
			// objects.
			dragger = gameObject.GetComponent<DragRigidBody>();
			dragger.enabled = false;
			
			soundSource = gameObject.AddComponent<AudioSource>();
		} else {
			base.Init(bookPage, controller);
		}
	}
	
	protected override void ParseInteractions () {
		base.ParseInteractions();
		
		interactionsDictionary.Add("Number of Olives Added", numOlivesAdded.ToString());
	}
	
	public override void Reset() {
		base.Reset();
		
		numOlivesAdded = 0;
		
		dragger.enabled = false;
		
		DestroyOlives();
		
		SpiffySprite olive = spiffyAnimation.spiffySprites["olive"];
		olive.appearance.visible = 1;
		
		// Destroying the lid also destroys the hinge on its child, so Unity's null test on
		// lidHinge in LateUpdate stops the sproing checks.
		Destroy(lidInstance);
		
		spiffyAnimation.SnapToPose("Closed");
	}
	
	public override void PlayIntro() {
		base.PlayIntro();
		
		spiffyAnimation.StartSequence("Default");
	}
	
	public void StartSimulation () {
		// Physics.gravity is shared by the whole scene; it starts straight down here and
		// LateUpdate then follows the device tilt while activated.
		Physics.gravity = new Vector3(0, -gravityFactor, 0);
		
		spiffyAnimation.RenderSprites(false);
		
		SpiffySprite olive = spiffyAnimation.spiffySprites["olive"];
		
		// The animated olive is replaced by a physics copy at the same place and rotation,
		// launched up and to the right with a spin; the sprite is then hidden.
		GameObject instance = Instantiate(olivePrefab) as GameObject;
		instance.transform.parent = simulation;
		instance.layer = gameObject.layer;
		instance.transform.rotation = olive.transform.rotation;
		Vector3 pos = olive.transform.position;
		pos.z = -11;
		instance.transform.position = pos;
		instance.GetComponent<Rigidbody>().velocity = new Vector3(130, 400, 0);
		instance.GetComponent<Rigidbody>().angularVelocity = new Vector3(0, 0, 10);
		olivePool.Add(instance);
		
		olive.appearance.visible = 0;
		
		SpiffySprite lidbg = spiffyAnimation.spiffySprites["lidbg"];
		
		// The lid is rebuilt as a hinged rigid body at the lidbg sprite's local pose, and that
		// sprite and its collider are switched off.
		lidInstance = Instantiate(lidPrefab) as GameObject;
		lidInstance.name = "lidInstance";
		lidInstance.transform.parent = lidbg.transform.parent;
		lidInstance.transform.localPosition = lidbg.transform.localPosition;
		lidInstance.transform.localRotation = lidbg.transform.localRotation;
		lidbg.sprite.GetComponent<Collider>().enabled = false;
		
		lidbg.appearance.visible = 0;
		
		Transform lidSprite = lidInstance.transform.Find("Sprite");
		lidInstance.layer = gameObject.layer;
		lidSprite.gameObject.layer = gameObject.layer;
		Rigidbody lid = lidSprite.gameObject.AddComponent<Rigidbody>();
		// Without gravity the lid moves only when olives or drags push it; the very stiff,
		// undamped spring snaps it back toward rest within the ±50 degree limits.
		lid.useGravity = false;
		lid.mass = 4;
		lidHinge = lidSprite.gameObject.AddComponent<HingeJoint>();
		lidHinge.anchor = new Vector3(-150, 25, 0);
		lidHinge.axis = new Vector3(0, 0, 1);
		lidHinge.useSpring = true;
		lidHinge.useLimits = true;
		
		JointLimits limits = new JointLimits();
		limits.max = 50;
		limits.min = -50;
		
		JointSpring spring = new JointSpring();
		spring.damper = 0;
		spring.spring = 9000000;
		
		lidHinge.spring = spring;
		lidHinge.limits = limits;
		
		// Recentring the olives sprite's bounds on its world x and y with z 0 lets AddOlive test
		// touch points that it also flattens to z 0.
		SpiffySprite olives = spiffyAnimation.spiffySprites["olives"];
		Bounds oBnds = olives.sprite.GetBounds();
		Vector3 oBndsCenter = new Vector3(olives.sprite.transform.position.x, olives.sprite.transform.position.y, 0);
		oBnds.center = oBndsCenter;
		olivesBounds = oBnds;
		
		dragger.enabled = true;
	}
	
	public override void ParseInput () {
		base.ParseInput();
		
		dragger.ParseInput();
	}
	
	public void LateUpdate() {
		if (activated) {
			// For example, a device held upright reads about (0, -1, 0), giving gravity (0, -1000,
			// 0), the same as StartSimulation's starting value.
			Physics.gravity = new Vector3(Input.acceleration.x, Input.acceleration.y, 0) * gravityFactor;
		}
		
		/* Lid Open */
		if (lidHinge != null) {
			if (couldSproing && Mathf.Abs(lidHinge.angle) < 2) {
				couldSproing = false;
				PlaySproing();
			} else if (Mathf.Abs(lidHinge.angle) > 20) {
				couldSproing = true;
			}
		}
		
		timeSinceSproing += Time.deltaTime;
	}
	
	public override void StartInput (Vector3 position) {
		base.StartInput(position);
		
		AddOlive(position);
	}
	
	private void AddOlive (Vector3 position) {
		Vector3 pos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
		pos.z = 0;
		
		// Only taps inside the olives area add an olive; it drops from rest at the tap point, and
		// the count feeds ParseInteractions.
		if (olivesBounds.Contains(pos)) {
			GameObject instance = Instantiate(olivePrefab) as GameObject;
			instance.transform.parent = simulation;
			instance.layer = gameObject.layer;
			pos.z = -11;
			instance.transform.position = pos;
			olivePool.Add(instance);
			
			soundSource.PlayOneShot(addOliveClip);
			
			PossiblyRemoveOlive();
			
			interacted = true;
			
			++numOlivesAdded;
		}
	}
	
	private void PossiblyRemoveOlive() {
		// At 51 olives the oldest leaves the list at once, fades to clear over a quarter second
		// and is destroyed by DestroyOlive when the tween ends; being off the list already,
		// Reset's DestroyOlives never touches it.
		if (olivePool.Count > 50) {
			GameObject oliveObj = olivePool[0];
			olivePool.Remove(oliveObj);
			
			TweenParms removeOliveTween = new TweenParms().Ease(EaseType.EaseInOutQuad);
			removeOliveTween.Prop("color", new Color(0, 0, 0, 0));
			removeOliveTween.OnComplete(DestroyOlive, new object[] {oliveObj});
			HOTween.To(oliveObj.GetComponentInChildren<tk2dBaseSprite>(), 0.25f, removeOliveTween);
		}
	}
	
	private void DestroyOlive(TweenEvent data) {
		// The olive arrives through the parameter array that PossiblyRemoveOlive gave the tween.
		Destroy((data.parms as object[])[0] as GameObject);
	}
	
	private void DestroyOlives() {
		foreach (GameObject oliveObj in olivePool) {
			Destroy(oliveObj);
		}
		olivePool = new List<GameObject>();
	}
	
	public void PlaySproing() {
		// Any sproing within one second of the last is dropped.
		if (timeSinceSproing > 1) {
			timeSinceSproing = 0;
			soundSource.PlayOneShot(sproingClip);
		}
	}
	
	public void PlayLidOpen() {
		soundSource.PlayOneShot(lidOpenClip);
	}
}
