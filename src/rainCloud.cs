/*
 * Spawns pooled rain drops below a cloud sprite at a timed rate, and lets the player pop drops and
 * squeeze the cloud. Init must run first: it builds the pool and finds the sprite and camera used
 * for spawning, popping and squeezing. ParseInput passes pointer positions to AttemptPop and to
 * the squeeze methods. A squeeze briefly lowers rateFactor, so drops spawn much faster for a
 * moment.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class RainCloud : MonoBehaviour 
{
	private RainDrop dropPrefab;
	private RainDrop[] dropPool;
	private int dropIndex;
	private tk2dSprite cloudSprite;
	private bool raining;
	private float counter;
	private float rate = 0.5f;
	private float _rateFactor = 1f;
	private float maxRateFactor = 0.01f;
	private float normalRateFactor = 1f;
	private float rainScale = 1f;
	private int popThreshold = 150;
	private Camera pageCamera;
	private bool squeezable = false;
	private bool squeezing;
	private float startSqueezeDistance;
	private bool poppable = false;
	private bool squeezed = false;

	/// <summary>
	/// ContinueSqueezing tweens this property by name. Update multiplies rate by it to get the
	/// spawn interval.
	/// </summary>
	public float rateFactor
	{
		get
		{
			return this._rateFactor;
		}

		set
		{
			this._rateFactor = value;
		}
	}

	public void Init(RainDrop rainDropPrefab, int poolSize, float rainRate, bool allowSqueezing, bool AllowPopping, Camera interactionCamera)
	{
		Init(rainDropPrefab, poolSize, rainRate, 1f, allowSqueezing, AllowPopping, interactionCamera);
	}

	/// <summary>
	/// Each drop is created inactive under the cloud's parent rather than under the cloud, so the
	/// cloud's squeeze scale does not reach drops that are falling.
	/// </summary>
	public void Init(RainDrop rainDropPrefab, int poolSize, float rainRate, float scale, bool allowSqueezing, bool AllowPopping, Camera interactionCamera)
	{
		this.dropPrefab = rainDropPrefab;
		this.rate = rainRate;
		this.rainScale = scale;
		this.squeezable = allowSqueezing;
		this.poppable = AllowPopping;
		this.dropPool = new RainDrop[poolSize];

		for (int i = 0; i < poolSize; i++)
		{
			RainDrop rainDrop = Object.Instantiate(this.dropPrefab) as RainDrop;
			rainDrop.transform.parent = base.transform.parent;
			rainDrop.transform.localRotation = base.transform.localRotation;			
			rainDrop.gameObject.SetActive(false);			
			this.dropPool[i] = rainDrop;
		}
		
		this.cloudSprite = base.gameObject.GetComponentInChildren<tk2dSprite>();
		this.pageCamera = interactionCamera;
	}

	public void ParseInput()
	{
		Vector2 point;

		// Check if Touch input
		if (Input.touchCount > 0)
		{
			// Pop from HotSpot, always return
			if (poppable)
			{
				Touch[] touches = Input.touches;
				
				for (int i = 0; i < touches.Length; i++)
				{
					Touch t = touches[i];
					Vector2 touchPoint = pageCamera.ScreenToWorldPoint(t.position);
					AttemptPop (touchPoint);
				}
			}
			
			// two-finger squeeze check
			if (Input.touchCount == 2) 
			{
				if (cloudSprite != null) 
				{
					Touch t1 = Input.touches[0];
					Touch t2 = Input.touches[1];
					
					Vector2 ta = cloudSprite.transform.InverseTransformPoint(pageCamera.ScreenToWorldPoint(t1.position));
					Vector2 tb = cloudSprite.transform.InverseTransformPoint(pageCamera.ScreenToWorldPoint(t2.position));
										
					// The squeeze ends when either finger lifts, or when the touch count is
					// anything other than two.
					if (t1.phase == TouchPhase.Ended || t1.phase == TouchPhase.Canceled || t2.phase == TouchPhase.Ended || t2.phase == TouchPhase.Canceled)
					{
						StopSqueezing();
					} else {
						ContinueSqueezing (ta, tb);
					}
				}
			} else {
				StopSqueezing ();
			}
		}
		else if (cloudSprite != null)
		{
			// A mouse has one pointer, so it is mirrored across the cloud's local x of 0 to act as
			// two fingers; the gap is then twice the pointer's distance from that axis.
			point = cloudSprite.transform.InverseTransformPoint(this.pageCamera.ScreenToWorldPoint(Input.mousePosition));
			Vector2 mirroredPoint = point;
			mirroredPoint.x *= -1f;

			if (Input.GetMouseButton(0))
			{
				if (poppable)
					AttemptPop(this.pageCamera.ScreenToWorldPoint(Input.mousePosition));
				
				ContinueSqueezing(point, mirroredPoint);
			}
			else
			{
				StopSqueezing();
			}
		}
	}

	public void Update()
	{
		if (cloudSprite == null)
		{
			cloudSprite = base.gameObject.GetComponentInChildren<tk2dSprite>();
		}

		// The interval is capped at rate. With rate 0.5 and rateFactor 0.01 it is 0.005 s, so a
		// 0.0167 s frame spawns 3 drops and carries 0.0017 s over to the next frame.
		float interval = Mathf.Clamp(this.rate * this._rateFactor, 0.001f, this.rate);

		if (this.raining)
		{
			this.counter += Time.deltaTime;

			while (this.counter >= interval)
			{
				this.SpawnDrop();
				this.counter -= interval;					
			}
		}
	}

	/// <summary>
	/// A squeeze starts only if both points lie inside the sprite bounds grown by 1000 in width and
	/// 150 in height. The starting horizontal gap becomes the reference gap, and squeezed is
	/// cleared so this squeeze can notify again.
	/// </summary>
	private void StartSqueezing(Vector2 pointA, Vector2 pointB)
	{
		if (!squeezable || cloudSprite == null) return;
		
		Bounds bounds = cloudSprite.GetBounds();
		bounds.Expand(new Vector3(1000f, 150f, 0));
		
		if (bounds.Contains(pointA) && bounds.Contains(pointB))
		{			
			this.startSqueezeDistance = Mathf.Abs(pointA.x - pointB.x);
			squeezing = true;
			squeezed = false;
		}
	}
	
	/// <summary>
	/// Until a squeeze has started, each call only tries to start one. Horizontal scale is 0.3 plus
	/// 0.7 times the gap ratio, so a gap closing from 400 to 200 gives 0.65.
	/// </summary>
	private void ContinueSqueezing(Vector2 pointA, Vector2 pointB)
	{
		if (squeezing)
		{
			float squeezeDistance = Mathf.Abs(pointA.x - pointB.x);
	
			Vector3 localScale = base.transform.localScale;
			
			localScale.x = 0.3f + (squeezeDistance / this.startSqueezeDistance) * 0.7f; // squeeze horizontally only!
			base.transform.localScale = localScale;
			
			if (!squeezed)
			{
				// Fires once per squeeze, when the gap ratio drops below about 0.71. It notifies
				// the parents, then tweens rateFactor to 0.01 over 0.1 s and back to 1 over 2 s.
				if (localScale.x < 0.8f)
				{
					squeezed = true;
					// Let parent know it's been squeezed
					base.SendMessageUpwards("CloudSqueezed");
					
					Sequence squeeze = new Sequence();
					
					TweenParms raining = new TweenParms().Ease(EaseType.EaseInOutQuad).Prop("rateFactor", maxRateFactor);					
					squeeze.Append(HOTween.To(this, 0.1f, raining));
					
					raining = new TweenParms().Ease(EaseType.EaseInOutQuad).Prop("rateFactor", normalRateFactor);
					squeeze.Append(HOTween.To(this, 2f, raining));
					
					squeeze.Play ();
				}
			}
		} else {
			StartSqueezing(pointA, pointB);
		}
	}
	
	private void StopSqueezing()
	{
		if (squeezing)
		{
			squeezing = false;
			
			TweenParms tp = new TweenParms().Ease(EaseType.EaseOutBack).Prop("localScale", Vector3.one);
			HOTween.To(base.transform, 0.25f, tp);
			
			this._rateFactor = normalRateFactor;
		}
	}

	/// <summary>
	/// Spawns a drop.
	/// </summary>
	private void SpawnDrop()
	{
		if (cloudSprite != null)
		{
			RainDrop drop = this.dropPool[this.dropIndex];
			Bounds bounds = cloudSprite.GetBounds();
			// With extents of 200 by 100 and a sprite y of 50, a drop gets an x between -200 and
			// 200 and a y of -25.
			float x = (bounds.extents.x * 2f) * Random.value - bounds.extents.x;
			float y = (cloudSprite.transform.localPosition.y - bounds.extents.y) + (bounds.extents.y * 0.25f);
			Vector3 point = new Vector3(x, y, 0f);

			float scale = (0.25f + (0.75f * Random.value)) * this.rainScale;

			// Spawn sets the local position while the drop is under the cloud. Reparenting
			// afterwards keeps its world position, so the drop starts at the cloud and then falls
			// on its own.
			drop.transform.parent = base.transform;

			drop.Spawn(base.gameObject.layer, point, scale);
			drop.transform.parent = base.transform.parent;

			this.dropIndex++;

			if (this.dropIndex >= this.dropPool.Length)
			{
				this.dropIndex = 0;
			}
		}
	}

	/// <summary>
	/// Resets the drops.
	/// </summary>
	public void ResetDrops()
	{
		foreach (RainDrop drop in this.dropPool)
		{
			drop.Reset();
		}
	}

	/// <summary>
	/// Attempts to pop a drop.
	/// </summary>
	/// <param name="point">
	/// Point where we are trying to pop.
	/// </param>
	private void AttemptPop(Vector2 point)
	{
		foreach (RainDrop drop in this.dropPool)
		{
			// Distance is measured in the drop's local space, so the reach of 150 scales with the
			// drop: at scale 0.5 under unscaled parents it is 75 world units.
			if (((Vector2) drop.transform.InverseTransformPoint(point)).magnitude < this.popThreshold)
			{
				// Pop returns false for a drop that is not live, so the pop clip is requested once
				// for each drop popped.
				if (drop.Pop())
				{
					base.SendMessageUpwards("PlayPopClip");
				}
			}
		}
	}

	/// <summary>
	/// Starts the raining.
	/// </summary>
	public void StartRaining()
	{
		this.raining = true;
		this.counter = 0f;
	}

	/// <summary>
	/// Stops the raining.
	/// </summary>
	public void StopRaining()
	{
		this.raining = false;
		this.counter = 0f;
	}
}
