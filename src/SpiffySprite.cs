/*
 * Builds and drives one displayed sprite. Init creates a child "sprite" GameObject holding one of
 * two things: an animated skew sprite, whose single clip is assembled from the library item's
 * frame names, or a static skew sprite. It then renders the starting appearance. The public
 * appearance object is the shared state that callers change; RenderAppearance pushes it onto the
 * transform, colour, renderer, collider, scale and skew. PlayAnimation picks the animation mode,
 * preferring any override set through OverrideAnimation. Init must run before the render, skew and
 * animation methods, since they rely on the library item and the components it creates.
 */
using System;
using UnityEngine;
using DG.Tweening;

public class SpiffySprite : MonoBehaviour {

	// Def
	public bool overrideControl = false;

	// State
	public SpiffySpriteAppearance appearance;

	// Getters
	[SerializeField]
	SpiffyLibraryItem _libraryItem;
	public tk2dAnimatedSkewSprite animatedSprite {
		get {
			return _animatedSprite;
		}
	}
	public tk2dSkewSprite sprite {
		get {
			return _sprite;
		}
	}
	public SpiffyLibraryItem libraryItem {
		get {
			return _libraryItem;
		}
	}

	// Internal
	SpiffySpriteAppearance initialAppearance;
	/// <summary>
	/// None means no override is active, so PlayAnimation falls back to appearance.animationMode.
	/// </summary>
	SpiffySpriteAppearance.AnimationMode animationOverrideMode = SpiffySpriteAppearance.AnimationMode.None;
	tk2dSpriteCollectionData sourceSpriteCollectionData;
	tk2dSkewSprite _sprite;
	tk2dAnimatedSkewSprite _animatedSprite;
	tk2dSpriteAnimationClip _spriteAnimationClip;
	/// <summary>
	/// Alpha must be strictly above this for a renderer to be enabled, so with 0 an alpha of
	/// exactly 0 hides the sprite.
	/// </summary>
	float visibleAlphaThreshold = 0f;
	public float skewProgress = 0f;

	public void Init(SpiffyLibraryItem libraryItem, tk2dSpriteCollectionData spriteCollectionData, SpiffySpriteAppearance spriteAppearance) {
		_libraryItem = libraryItem;
		// Copied so later edits to the caller's object do not reach this sprite. appearance is
		// then set to this same copy, so changes made through appearance also change
		// initialAppearance until appearance is reassigned.
		initialAppearance = spriteAppearance.GetCopy();
		sourceSpriteCollectionData = spriteCollectionData.inst;

		// Store a local reference to the appearance that should always be updated
		// The initial appearance is based off of the def
		// The active appearance is based off of the timeline
		appearance = initialAppearance;

		GameObject spriteObject = new GameObject ();
		spriteObject.name = "sprite";
		spriteObject.transform.parent = this.transform;
		// Starts at the library offsets; RenderAppearance later replaces this with the offsets
		// multiplied by the current scale.
		spriteObject.transform.localPosition = new Vector3(_libraryItem.xOffset, _libraryItem.yOffset, 0);

		// Check if we have an animation
		if (_libraryItem.frames != null) {
			// Reached when frames is non-null, even if the list is empty. Otherwise a static
			// sprite is made, looked up by the library item's own name.
			_spriteAnimationClip = new tk2dSpriteAnimationClip ();
			_spriteAnimationClip.name = _libraryItem.name;
			// Fixed at 30 frames per second; GotoAnimationTime converts seconds to frames with
			// this same rate.
			_spriteAnimationClip.fps = 30;

			int frameLength = _libraryItem.frames.Count;
			_spriteAnimationClip.frames = new tk2dSpriteAnimationFrame[frameLength];

			for (int i = 0; i < frameLength; i++) {
				tk2dSpriteAnimationFrame frame = new tk2dSpriteAnimationFrame();
				string frameName = _libraryItem.frames [i];
				frame.spriteCollection = sourceSpriteCollectionData;
				// Every frame name is resolved in the one collection passed to Init.
				frame.spriteId = sourceSpriteCollectionData.GetSpriteIdByName (frameName);
				_spriteAnimationClip.frames [i] = frame;
			}

			tk2dSpriteAnimation spriteAnimation = spriteObject.AddComponent<tk2dSpriteAnimation> ();
			spriteAnimation.clips = new tk2dSpriteAnimationClip[1];
			spriteAnimation.clips[0] = _spriteAnimationClip;

			_animatedSprite = spriteObject.AddComponent<tk2dAnimatedSkewSprite> ();
			_animatedSprite.anim = spriteAnimation;
			// Play then Stop leaves the clip selected on the animator without running it;
			// PlayAnimation starts it when the mode asks.
			_animatedSprite.Play (_spriteAnimationClip);
			_animatedSprite.Stop ();
		} else {
			// Otherwise treat it as a static sprite
			_sprite = tk2dSkewSprite.AddComponent(spriteObject, sourceSpriteCollectionData, sourceSpriteCollectionData.GetSpriteIdByName(_libraryItem.name));
		}

		// Lastly match the sprite to the initial appearance
		RenderAppearance ();
	}


	/// <summary>
	/// Returns the .inst of the first collection in which the name resolves to an id of 0 or more,
	/// or null if none does, including for an empty array.
	/// </summary>
	tk2dSpriteCollectionData GetSpriteCollectionBySpriteName(string name, tk2dSpriteCollectionData[] spriteCollections) {
		for (int i = 0, l = spriteCollections.Length; i < l; i++) {
			tk2dSpriteCollectionData spriteCollection = spriteCollections [i];
			int spriteId = spriteCollection.inst.GetSpriteIdByName (name);
			if (spriteId >= 0) {
				return spriteCollection.inst;
			}
		}
		return null;
	}

	/// <summary>
	/// Stores the mode and applies it at once; passing None removes the override so the
	/// appearance's own mode is used again.
	/// </summary>
	public void OverrideAnimation(SpiffySpriteAppearance.AnimationMode overrideMode) {
		this.animationOverrideMode = overrideMode;
		PlayAnimation ();
	}

	public void PlayAnimation() {
		// Does nothing for static sprites, or unless visible is exactly 1, so a hidden sprite's
		// animator is not touched here.
		if (_animatedSprite != null && appearance.visible == 1) {
			SpiffySpriteAppearance.AnimationMode animationMode = this.animationOverrideMode;
			if (animationMode == SpiffySpriteAppearance.AnimationMode.None) {
				animationMode = appearance.animationMode;
			}
			// Continue and None have no case here, so they leave the animator as it is.
			switch (animationMode) {
			case SpiffySpriteAppearance.AnimationMode.SingleFrame:
				_animatedSprite.Stop ();
				break;
			case SpiffySpriteAppearance.AnimationMode.PlayOnce:
				_spriteAnimationClip.wrapMode = tk2dSpriteAnimationClip.WrapMode.Once;
				// A clip already playing and not paused is left running rather than restarted, so
				// repeated calls do not jump back to frame 0.
				if (_animatedSprite.Playing == true) {
					// It could be the end of playback or just paused
					// If the animation was paused then resume it
					if (_animatedSprite.Paused) {
						_animatedSprite.Resume ();
					}
				} else {
					// The animation was not playing
					// Resume it and replay
					_animatedSprite.Resume ();
					// Resume clears any pause before the clip is replayed from its first frame.
					_animatedSprite.PlayFromFrame (0);
				}
				break;
			case SpiffySpriteAppearance.AnimationMode.Loop:
				_spriteAnimationClip.wrapMode = tk2dSpriteAnimationClip.WrapMode.Loop;
				// Resume clears a pause; Play then starts the clip only when it is not already
				// running, so a looping clip is not restarted.
				_animatedSprite.Resume ();
				if (_animatedSprite.Playing == false) {
					_animatedSprite.Play ();
				}
				break;
			}
		}
	}

	public void GotoAnimationTime(float time) {
		if (_animatedSprite != null) {
			// Seconds become a frame index by dividing by the frame length and rounding down. For
			// example, 0.55 s at 30 fps gives about 16.5 and frame 16.
			int frame = Mathf.FloorToInt (time / (1f / _spriteAnimationClip.fps));
			_animatedSprite.SetFrame (frame);
		}
	}

	/// <summary>
	/// Forwards to whichever skew component Init created; Init sets only one of the two.
	/// </summary>
	public void SetTargetSkewPositions(SpiffySpriteAppearance targetAppearance) {
		if (_sprite != null) {
			_sprite.SetTargetSkewPositions (targetAppearance);
		}
		if (_animatedSprite != null) {
			_animatedSprite.SetTargetSkewPositions (targetAppearance);
		}
	}

	public void SetCurrentSkewPositions(SpiffySpriteAppearance currentAppearance) {
		if (_sprite != null) {
			_sprite.SetCurrentSkewPositions (currentAppearance);
		}
		if (_animatedSprite != null) {
			_animatedSprite.SetCurrentSkewPositions (currentAppearance);
		}
	}

	public void RenderAppearance() {
		RenderAppearance (false);
	}

	/// <summary>
	/// With false, every property group is written and the mesh is rebuilt. With true, a group runs
	/// only if one of its names is in the library item's tweenedProperties, and scale and skew are
	/// written only when they differ from the current values.
	/// </summary>
	public void RenderAppearance(bool onlyTweenedProperties) {

		bool needsVerticeReset = false;

		if (this._libraryItem.tweenedProperties.Contains("rotation") || onlyTweenedProperties == false) {
			transform.localRotation = Quaternion.Euler(new Vector3(0, 0, appearance.rotation));
		}

		if (this._libraryItem.tweenedProperties.Contains("x") || this._libraryItem.tweenedProperties.Contains("y") || this._libraryItem.tweenedProperties.Contains("z") || onlyTweenedProperties == false) {
			transform.localPosition = new Vector3(appearance.x, appearance.y, appearance.z);
		}

		// Tints white with the appearance alpha; when only this group runs, the renderer state
		// depends on alpha alone.
		if (this._libraryItem.tweenedProperties.Contains("alpha") || onlyTweenedProperties == false) {
			if (_sprite != null) {
				_sprite.color = new Color (1, 1, 1, appearance.alpha);
				_sprite.GetComponent<Renderer> ().enabled = appearance.alpha > visibleAlphaThreshold;
			}
			if (_animatedSprite != null) {
				_animatedSprite.color = new Color (1, 1, 1, appearance.alpha);
				_animatedSprite.GetComponent<Renderer> ().enabled = appearance.alpha > visibleAlphaThreshold;
			}
		}

		// Runs after the alpha block, so when both run the renderer needs visible non-zero and
		// alpha above the threshold; for example, visible 0 with alpha 1 stays hidden.
		if (this._libraryItem.tweenedProperties.Contains("visible") || onlyTweenedProperties == false) {
			if (_sprite != null) {
				_sprite.GetComponent<Renderer> ().enabled = appearance.visible != 0 && appearance.alpha > visibleAlphaThreshold;
			}
			if (_animatedSprite != null) {
				_animatedSprite.GetComponent<Renderer>().enabled = appearance.visible != 0 && appearance.alpha > visibleAlphaThreshold;
			}
		}

		if (this._libraryItem.tweenedProperties.Contains("scaleX") || this._libraryItem.tweenedProperties.Contains("scaleY") || onlyTweenedProperties == false) {
			if (_sprite != null) {
				// The child offset is scaled with the sprite: xOffset 10 at scaleX 2 places the
				// child at x 20. The scale itself goes to the sprite's scale field, not the
				// transform.
				Vector3 spritePosition = new Vector3(_libraryItem.xOffset * appearance.scaleX, _libraryItem.yOffset * appearance.scaleY, 0);
				Vector3 spriteScale = new Vector3(appearance.scaleX, appearance.scaleY, 1);
				// Comparing against the current values avoids a mesh rebuild when a tweened update
				// leaves scale unchanged.
				if (onlyTweenedProperties == false || _sprite.transform.localPosition != spritePosition || _sprite.scale != spriteScale) {
					_sprite.transform.localPosition = spritePosition;
					_sprite.scale = spriteScale;
					needsVerticeReset = true;
				}
			}
			if (_animatedSprite != null) {
				Vector3 spritePosition = new Vector3(_libraryItem.xOffset * appearance.scaleX, _libraryItem.yOffset * appearance.scaleY, 0);
				Vector3 spriteScale = new Vector3(appearance.scaleX, appearance.scaleY, 1);
				if (onlyTweenedProperties == false || _animatedSprite.transform.localPosition != spritePosition || _animatedSprite.scale != spriteScale) {
					_animatedSprite.transform.localPosition = spritePosition;
					_animatedSprite.scale = spriteScale;
					needsVerticeReset = true;
				}
			}
		}

		if (this._libraryItem.tweenedProperties.Contains("skewX") || this._libraryItem.tweenedProperties.Contains("skewY") || onlyTweenedProperties == false) {
			float skewX = appearance.skewX;
			float skewY = appearance.skewY;
			if (_sprite != null) {
				// Exact float comparison; a change in either axis marks the mesh for rebuild.
				if (onlyTweenedProperties == false || _sprite.skewX != skewX || _sprite.skewY != skewY) {
					_sprite.skewX = skewX;
					_sprite.skewY = skewY;
					needsVerticeReset = true;
				}
			}
			if (_animatedSprite != null) {
				if (onlyTweenedProperties == false || _animatedSprite.skewX != skewX || _animatedSprite.skewY != skewY) {
					_animatedSprite.skewX = skewX;
					_animatedSprite.skewY = skewY;
					needsVerticeReset = true;
				}
			}
		}
			
		// Colliders follow the final renderer state, so a hidden or fully transparent sprite has
		// its collider disabled; the implicit Unity object check skips sprites without a collider.
		if (_sprite != null && _sprite.GetComponent<Collider>()) {
			_sprite.GetComponent<Collider>().enabled = _sprite.GetComponent<Renderer>().enabled;
		}
		if (_animatedSprite != null && _animatedSprite.GetComponent<Collider>()) {
			_animatedSprite.GetComponent<Collider>().enabled = _animatedSprite.GetComponent<Renderer>().enabled;
		}

		// The mesh is rebuilt once after all changes. In tweened-only mode this happens only while
		// visible is non-zero, so hidden sprites skip the rebuild.
		if (needsVerticeReset == true) {
			if (onlyTweenedProperties == false || appearance.visible != 0) {
				if (_sprite != null) {
					// Skew progress and offsets are pushed to the component before RebuildMesh so
					// the new mesh uses them.
					_sprite.skewProgress = appearance.skewProgress;
					_sprite.offsetX = _libraryItem.xOffset;
					_sprite.offsetY = _libraryItem.yOffset;
					_sprite.RebuildMesh ();
				}
				if (_animatedSprite != null) {
					_animatedSprite.skewProgress = appearance.skewProgress;
					_animatedSprite.offsetX = _libraryItem.xOffset;
					_animatedSprite.offsetY = _libraryItem.yOffset;
					_animatedSprite.RebuildMesh ();
				}
			}

		}

	}

}
