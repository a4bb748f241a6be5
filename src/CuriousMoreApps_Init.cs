/*
 * Open spawns a copy of the prefab, and Close only raises OnCloseCallback, doing nothing when no
 * handler is subscribed; the static instance is whichever object woke last.
 */
using System;
using UnityEngine;

public class CuriousMoreApps_Init : MonoBehaviour {

	public static CuriousMoreApps_Init instance;
	public static event Action OnCloseCallback;

	public CuriousMoreApps moreAppsPrefab;
	public float ColliderDepth;
	public string CurrentGameName;

	void Awake () {
		instance = this;
	}

	public void Open () {
		Instantiate (moreAppsPrefab);
	}

	public void Close () {
		if (OnCloseCallback != null) {
			OnCloseCallback ();
		}
	}
}
