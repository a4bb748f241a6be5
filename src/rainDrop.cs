/*
 * A pooled drop that grows and fades in when spawned, falls under gravity, and bursts into one of
 * three explosion animations when popped. An enabled collider marks a live drop: Spawn enables it,
 * while Pop and Reset disable it, so each spawn can pop only once.
 */
using UnityEngine;
using Holoville.HOTween;

public class RainDrop : MonoBehaviour
{
	private tk2dSprite dropSprite;
	private tk2dAnimatedSprite explosionSprite;
	
	private Vector3 targetScale;
	
	private Color opaque = new Color(1f, 1f, 1f, 1f);
	private Color transparent = new Color(1f, 1f, 1f, 0f);
	
	public void Awake()
	{
		this.dropSprite = this.transform.Find("rainDrop").GetComponent<tk2dSprite>();
		this.explosionSprite = this.transform.Find("explosion").GetComponent<tk2dAnimatedSprite>();
		this.GetComponent<Collider>().enabled = false; // Disables collider before going alive.
		this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		this.GetComponent<Rigidbody>().useGravity = false;
	}
	
	/// <summary>
	/// Spawns the rain drop.
	/// </summary>
	/// <param name='layer'>
	/// Layer.
	/// </param>
	/// <param name='point'>
	/// Point.
	/// </param>
	/// <param name='scale'>
	/// Scale.
	/// </param>
	public void Spawn(int layer, Vector3 point, float scale)
	{
		this.gameObject.SetActive(true);
		
		// The drop and both child sprites take the cloud's layer, and the trigger handlers compare
		// against that layer.
		this.gameObject.layer = layer;
		
		this.dropSprite.gameObject.layer = layer;
		this.explosionSprite.gameObject.layer = layer;

		// Begin to fade in and grow
		this.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
		this.transform.localPosition = point;
		this.targetScale = new Vector3(scale, scale, 1f);
		
		this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		this.GetComponent<Rigidbody>().useGravity = true;
		
		
		this.dropSprite.color = this.transparent;
		this.dropSprite.gameObject.SetActive(true);
		
		this.explosionSprite.gameObject.SetActive(false);
		
		HOTween.To(this.transform, 0.25f, "localScale", this.targetScale);
		HOTween.To(this.dropSprite, 0.25f, "color", this.opaque);
		this.GetComponent<Collider>().enabled = true;
	}
	
	public void Reset()
	{
		this.GetComponent<Collider>().enabled = false;
		this.GetComponent<Rigidbody>().velocity = Vector3.zero;
		this.GetComponent<Rigidbody>().useGravity = false;
		this.dropSprite.gameObject.SetActive(false);
		this.explosionSprite.gameObject.SetActive(false);
	}
	
	public bool Pop()
	{
		// Make sure collider is enabled
		if (this.GetComponent<Collider>().enabled && this.GetComponent<Rigidbody>() != null)
		{
			this.GetComponent<Collider>().enabled = false;
			this.GetComponent<Rigidbody>().velocity = Vector3.zero;
			this.GetComponent<Rigidbody>().useGravity = false;
			
			this.dropSprite.gameObject.SetActive(false);
			
			this.explosionSprite.gameObject.SetActive(true);
			this.explosionSprite.gameObject.layer = this.gameObject.layer;
			
			// Random.Range with int arguments leaves out the upper bound, so clipId is 0, 1 or 2.
			this.explosionSprite.clipId = Random.Range(0, 3);
			this.explosionSprite.Play();
			
			return true;
		}
		
		return false;
	}
	
	/// <summary>
	/// Pops on touching a non-trigger collider on the same layer. The Stay handler also covers a
	/// drop whose collider is enabled while it already overlaps one.
	/// </summary>
	public void OnTriggerStay(Collider other)
	{
		if (!other.isTrigger && other.gameObject.layer == this.gameObject.layer)
		{
			this.Pop();
		}
	}

		public void OnTriggerEnter(Collider other)
	{
		if (!other.isTrigger && other.gameObject.layer == this.gameObject.layer)
		{
			this.Pop();
		}
	}
}
