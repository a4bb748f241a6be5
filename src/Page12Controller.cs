/*
 * Drives a lid that the reader drags shut and that springs back open, crossfading two looping
 * tracks as it moves. Everything hangs on _targetPercent, which runs from 0 (shut) to endPercent
 * (open). Input handlers and HOTween tweens set it, and UpdateAnimation turns it into a sequence
 * time and into the sad and happy volumes that SetVolume later applies. PlayIntro plays the intro
 * clip, then WaitForIntro and OpenLid spring the lid open and restart both loops. Releasing at
 * exactly 0 sets _closed, so the next press must land on the second hotspot to reopen the lid.
 */
using UnityEngine;
using System.Collections;
using Holoville.HOTween;
using Holoville.HOTween.Core;

public class Page12Controller : PageController
{
	/// <summary>
	/// Open position as a fraction of the "Drag" sequence; at this value the crossfade is
	/// happy-only.
	/// </summary>
	private float endPercent = .57f;
	public AudioClip introClip;
	public AudioClip sadClip;
	public AudioClip happyClip;
	public AudioClip openClip;
	public AudioClip boingClip;
	public AudioClip closeClip;
	
	private bool dragging;
	private float startDragY;
	
	private bool _closed;
	private float _targetPercent;
	
	/// <summary>
	/// Together with playedOpenClip, these latches let the close clip play once each time the lid
	/// reaches 0 and the open clip once as it rises past .025 again.
	/// </summary>
	private bool playedCloseClip = false;
	
	private AudioSource sadSource;
	private AudioSource happySource;
	
	private float sadVolume;
	private float happyVolume;
	
	private int numTimesOpened;
	
	private bool playedOpenClip = true;
	private AudioSource musicSource;
	
	/// <summary>
	/// Public property so HOTween can tween it by name in ReverseAnimation.
	/// </summary>
	public float targetPercent
	{
		get { return _targetPercent; }
		set { _targetPercent = value; }
	}
	
    public override void Init(BookPage bookPage, BookController controller)
    {
		// Only the first Init adds the three sources; later calls just rerun base.Init, so no
		// further sources are added.
		if (!initialized)
		{
	        base.Init(bookPage, controller);
			musicSource = gameObject.AddComponent<AudioSource>();
			sadSource = gameObject.AddComponent<AudioSource>();
			sadSource.clip = sadClip;
			sadSource.loop = true;
			happySource = gameObject.AddComponent<AudioSource>();
			happySource.clip = happyClip;
			happySource.loop = true;
			// With _targetPercent at 0 and dragging false, this snaps "DragRelease" to its start.
			UpdateAnimation();
		}
		else
		{
			base.Init(bookPage, controller);
		}
    }
	
	protected override void ParseInteractions()
	{
		base.ParseInteractions();
		interactionsDictionary.Add("Number of Times Opened", numTimesOpened.ToString());
	}
	
	public override void Reset()
	{
		base.Reset();
		
		numTimesOpened = 0;
		
		dragging = false;
		
		sadSource.time = 0;
		happySource.time = 0;
		
		sadSource.Stop();
		happySource.Stop();
		
		HOTween.Kill(this);
		targetPercent = 0;
		
		// Both coroutines are started by name, so they must also be stopped by name.
		StopCoroutine("WaitForIntro");
		StopCoroutine("OpenLid");
		_closed = false;
	}
	
	public override void PlayIntro ()
	{
		base.PlayIntro();
		allowInteraction = false;
		musicSource.PlayOneShot(introClip);
		StartCoroutine("WaitForIntro");
	}
	
	private IEnumerator WaitForIntro()
	{
		yield return new WaitForSeconds(1.75f);
		StartCoroutine("OpenLid");
	}
	
	private IEnumerator OpenLid()
	{
		sadSource.Stop();
		happySource.Stop();
		
		// Springs the lid open first; the loops restart from the beginning at happy-only volume
		// once the .75 second wait has passed.
		ReverseAnimation();
		
		yield return new WaitForSeconds(.75f);
		
		sadVolume = 0;
		happyVolume = 1;
		
		sadSource.time = 0;
		happySource.time = 0;
		
		sadSource.Play();
		happySource.Play();
	}
	
	// Running animation complete callback
    public void StartInteraction()
    {
        allowInteraction = true;
    }
	
	public override void SetVolume (float percent)
	{
		if (musicSource) { musicSource.volume = percent; }
		// GetComponentsInChildren also returns this object's own sources, so every one is set to
		// percent first and the sad and happy sources are then overwritten with crossfade-scaled
		// values.
		AudioSource[] otherSources = gameObject.GetComponentsInChildren<AudioSource>();
		foreach (AudioSource source in otherSources)
		{
			source.volume = percent;
		}
		sadSource.volume = sadVolume * percent;
		happySource.volume = happyVolume * percent;
		if (voSource) { voSource.volume = percent * 1/duckFactor; }
	}
	
	private void UpdateAnimation()
	{
		float time = spiffyAnimation.sequences["Drag"].duration * _targetPercent;
		if (dragging)
		{
			spiffyAnimation.SnapToSequenceTime("Drag", time);
		}
		else
		{
			spiffyAnimation.SnapToSequenceTime("DragRelease", time);
		}
		
		// Linear crossfade: at .285 both volumes are .5; at 0 sad is 1 and happy is 0.
		sadVolume = 1 - _targetPercent/endPercent;
		happyVolume = _targetPercent/endPercent;
	}
	
	public override void StartInput (Vector3 position)
	{
		base.StartInput (position);
		if (_closed)
		{
			// While closed, only the second hotspot reacts, and a tap reopens the lid without
			// starting a drag.
			Rect forHotspot = interactionBounds[1];
			Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
			if (forHotspot.Contains(inputPos))
			{		
				numTimesOpened++;
				interacted = true;
				_closed = false;
				StartCoroutine("OpenLid");
			}
		}
		else
		{
			Rect forHotspot = interactionBounds[0];
			Vector3 inputPos = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position);
			if (forHotspot.Contains(inputPos))
			{
				interacted = true;
				dragging = true;
				// A new drag starts from fully open and measures from this press point.
				_targetPercent = endPercent;
				startDragY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;
				UpdateAnimation();
			}
		}
	}
	
	public override void ContinueInput (Vector3 position)
	{
		base.ContinueInput (position);
		
		if (dragging)
		{
			float inputY = pageCamera.GetComponent<Camera>().ScreenToWorldPoint(position).y;
			float distance = inputY - startDragY;
			// Equivalent to endPercent * (1 + distance/600): dragging down 300 units gives .285,
			// and dragging down 600 or more reaches 0. Dragging up raises it, with Clamp01 capping
			// it at 1.
			float percent = endPercent - (distance/-600f) * endPercent;
			_targetPercent = Mathf.Clamp01(percent);
			
			UpdateAnimation();
			
			if (targetPercent == 0 && !playedCloseClip)
			{
				playedOpenClip = false;
				playedCloseClip = true;
				PlayCloseClip();
			}
			else if (targetPercent > .025f)
			{
				playedCloseClip = false;
				if (!playedOpenClip)
				{
					playedOpenClip = true;
					PlayOpenClip();
				}
			}
		}
		else
		{
			// When no drag is active, each move retries StartInput, so sliding onto a hotspot acts
			// like a press.
			StartInput(position);
		}
	}

	public override void StopInput (Vector3 position)
	{
		base.StopInput (position);
		
		dragging = false;
		
		// A release above 0 springs back open; a release at exactly 0 leaves the lid shut.
		if (targetPercent > 0)
		{
			ReverseAnimation();
		}
		else
		{
			_closed = true;
		}
	}
	
	private void ReverseAnimation()
	{
		// The open clip sounds here only when starting from nearly shut (below .025), and the
		// boing only from below .5.
		playedOpenClip = true;
		if (targetPercent < .025f)
		{
			PlayOpenClip();
		}
		if (targetPercent < .5f)
		{
			PlayBoingClip();
		}
		
		// Input stays blocked until the tween completes and StartInteraction re-enables it.
		allowInteraction = false;
        TweenParms parms = new TweenParms();
        parms.Ease(EaseType.EaseOutBack);
        parms.Prop("targetPercent", endPercent);
        parms.OnUpdate(new TweenDelegate.TweenCallback(UpdateAnimation));
		parms.OnComplete(new TweenDelegate.TweenCallback(StartInteraction));
		// Shorter tweens from more open positions: from 0 it takes .5 s, from .285 about .36 s.
		float time = .5f * (1 - targetPercent);
        HOTween.To(this, time, parms);
	}
	
	public void PlayOpenClip()
	{
		musicSource.PlayOneShot(openClip);
	}
	
	public void PlayBoingClip()
	{
		musicSource.PlayOneShot(boingClip);
	}
	
	public void PlayCloseClip()
	{
		musicSource.PlayOneShot(closeClip);
	}
}
