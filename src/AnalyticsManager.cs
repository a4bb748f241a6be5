/*
 * Keeps one persistent object that owns a Google Analytics instance and forwards session, screen
 * and event reports to it through static methods. The first AnalyticsManager to wake survives
 * scene loads, creates the analytics object from the prefab as its child and starts a session. Any
 * later copy destroys itself. Every static call is ignored while no instance exists.
 */
using UnityEngine;

/// <summary>
/// Analytics manager.
/// </summary>
public class AnalyticsManager : MonoBehaviour {

	private GoogleAnalyticsV3 googleAnalytics;
	public GoogleAnalyticsV3 googleAnalyticsPrefab;

	private static AnalyticsManager _instance;

	private void Awake() {
		if (_instance == null) {
			_instance = this;
			DontDestroyOnLoad(gameObject);
			// instantiate google analytics manager.
			googleAnalytics = Instantiate (googleAnalyticsPrefab);
			// Parenting makes DontDestroyOnLoad keep the analytics object across scenes along with
			// this one.
			googleAnalytics.transform.SetParent (transform);
			StartSession ();
		} else {
			// A duplicate destroys itself before creating its own analytics object, so only one
			// session is ever started this way.
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Reports start session to analytics reporting
	/// services.
	/// </summary>
	public static void StartSession() {
		if (_instance != null) {
			_instance.googleAnalytics.StartSession ();
		}
	}

	/// <summary>
	/// Reports stop session to analytics reporting
	/// services.
	/// </summary>
	public static void StopSession() {
		if (_instance != null) {
			_instance.googleAnalytics.StopSession ();
		}
	}

	/// <summary>
	/// Reports current screen to analytics reporting
	///  services.
	/// </summary>
	/// <param name="title">Title.</param>
	public static void LogScreen(string title) {
		if (_instance != null) {
			_instance.googleAnalytics.LogScreen(title);
		}
	}

	/// <summary>
	/// Reports a custom event to analytics reporting
	/// services.
	/// </summary>
	public static void LogEvent(string eventCategory = "", string eventAction = "", string eventLabel = "", long value = 0) {
		// All four arguments have defaults, so an event can be sent with only a category.
		if (_instance != null) {
			_instance.googleAnalytics.LogEvent(eventCategory, eventAction, eventLabel, value);
		}
	}

}
