/*
 * Registers itself as the shared instance, fixes the frame rate at 60, and loads the Main scene on
 * request.
 */
using UnityEngine;
using System.Collections;

public class SplashCam : MonoBehaviour
{
	private tk2dCamera cam;
	public static SplashCam instance;

	private void Awake()
	{
		instance = this;
		cam = GetComponent<tk2dCamera>();
		Application.targetFrameRate = 60;
	}

	public void Setup()
	{
		LanguageMenu.InitLanguage();
		
		Debug.Log ("Original Quality Level: " + QualitySettings.GetQualityLevel());

		// adjust quality settings for Retina 4
		if (cam.TargetResolution.x <= cam.nativeResolutionWidth * 0.5f) {
			// Runs when the target width is at most half the native width, for example 1024
			// against 2048; passing true applies expensive changes at once.
			QualitySettings.DecreaseLevel(true);
		}
		
		Debug.Log ("Adjusted Quality Level: " + QualitySettings.GetQualityLevel());
	}

	public void Continue()
	{
		Application.LoadLevel ("Main");
	}

	private IEnumerator LoadMain()
	{
		yield return new WaitForSeconds (1f);
		Application.LoadLevel("Main");
	}
}
