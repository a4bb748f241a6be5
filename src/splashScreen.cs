/*
 * Waits delay seconds (2 by default), then fades this object's sprite to transparent over 1 s and
 * loads Main when the fade completes.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;

public class SplashScreen : MonoBehaviour
{
	public float delay = 2f;

	private void Start()
	{
		StartCoroutine(FadeOut());
	}

	private IEnumerator FadeOut()
	{
		yield return new WaitForSeconds(delay);
		
		tk2dSprite splash = gameObject.GetComponent<tk2dSprite>();

		TweenParms tp = new TweenParms();
		tp.OnComplete(LoadMain);

		tp.Ease(EaseType.EaseInOutQuad);
		tp.Prop("color", new Color(0, 0, 0, 0));
		
		HOTween.To(splash, 1f, tp);
	}
	
	private void LoadMain()
	{
		Application.LoadLevel ("Main");
	}
}
