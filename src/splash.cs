/*
 * Covers the screen with a white box sized to the camera's visible extents. Fade tweens the box to
 * transparent over 0.66 s, then destroys the whole splash object.
 */
using UnityEngine;

public class Splash : MonoBehaviour
{
	tk2dSlicedSprite whiteBox;
	tk2dCamera cam;
	
	public void Awake()
	{
		whiteBox = transform.Find("whiteBox").GetComponentInChildren<tk2dSlicedSprite>();
		cam = gameObject.GetComponentInChildren<tk2dCamera>();
	}
	
	public void Start()
	{
		Vector2 newDim = new Vector2(cam.ScreenExtents.width, cam.ScreenExtents.height);
		whiteBox.dimensions = newDim;
	}
	
	public void Fade()
	{
		Holoville.HOTween.Sequence sequence = new Holoville.HOTween.Sequence();
		Holoville.HOTween.TweenParms tp = new Holoville.HOTween.TweenParms();
		
		// RemoveSplash runs only once the fade has finished.
		tp.OnComplete(RemoveSplash);
		
		tp.Ease(Holoville.HOTween.EaseType.EaseInOutQuad);
		tp.NewProp("color", new Color(0, 0, 0, 0));

		sequence.Append(Holoville.HOTween.HOTween.To( whiteBox, 0.66f, tp));
		
		sequence.Play ();
	}
	
	private void RemoveSplash()
	{
		Destroy(gameObject);
	}
}
