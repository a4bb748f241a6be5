using UnityEngine;

public class RainRipple : MonoBehaviour
{
	private tk2dAnimatedSprite rippleSprite;
	private Transform ripple;
	
	// Use this for initialization
	public void Start()
	{
		Init();
	}

	/// <summary>
	/// Init this instance.
	/// </summary>
	private void Init()
	{
		this.ripple = transform.Find("ripple");
		this.rippleSprite = this.ripple.GetComponent<tk2dAnimatedSprite>();
	}

	public void Freeze()
	{
		if (this.rippleSprite != null)
		{
			this.rippleSprite.Stop();
		}
	}

	/// <summary>
	/// Plays the ripple.
	/// </summary>
	public void PlayRipple()
	{
		Init();
		this.rippleSprite.PlayFromFrame(0);
	}
}
