/*
 * Animates a skew sprite by moving a fractional frame counter forward each Update and swapping the
 * sprite only when the whole frame number changes. Play restarts the current clip, or the one at
 * clipId when none is set. Pause freezes the counter until Resume, and Stop ends playback. Once
 * clips stop on their last frame, and other clips loop.
 */
using UnityEngine;

public class tk2dAnimatedSkewSprite : tk2dSkewSprite
{
	public tk2dSpriteAnimation anim;
	public int clipId = 0;

	private tk2dSpriteAnimationClip currentClip;
	// in frames, so a change of fps while playing keeps the current frame
	private float clipTime;
	/// <summary>
	/// Play resets this to -1, so SetFrame(0) redraws even if frame 0 of the previous clip is
	/// showing.
	/// </summary>
	private int currentFrame = -1;
	private bool playing;
	private bool paused;

	public tk2dSpriteAnimationClip CurrentClip { get { return currentClip; } }
	public bool Playing { get { return playing; } }
	public bool Paused { get { return paused; } }

	public void Play()
	{
		Play(currentClip != null ? currentClip : anim.clips[clipId]);
	}

	public void Play(tk2dSpriteAnimationClip clip)
	{
		currentClip = clip;
		currentFrame = -1;
		playing = true;
		SetFrame(0);
	}

	public void PlayFromFrame(int frame)
	{
		playing = true;
		SetFrame(frame);
	}

	public void Stop()
	{
		playing = false;
	}

	public void Pause()
	{
		paused = true;
	}

	public void Resume()
	{
		paused = false;
	}

	public void SetFrame(int frame)
	{
		if (currentClip == null) currentClip = anim.clips[clipId];
		int numFrames = currentClip.frames.Length;
		if (numFrames == 0) return;
		// Wraps any index into range: with 4 frames, -1 gives 3 and 9 gives 1.
		frame = ((frame % numFrames) + numFrames) % numFrames;
		clipTime = frame;
		ShowFrame(frame);
	}

	private void ShowFrame(int frame)
	{
		if (frame == currentFrame) return;
		currentFrame = frame;
		tk2dSpriteAnimationFrame f = currentClip.frames[frame];
		SetSprite(f.spriteCollection, f.spriteId);
	}

	void Update()
	{
		if (!playing || paused || currentClip == null || currentClip.frames.Length == 0) return;

		int numFrames = currentClip.frames.Length;
		// At 12 fps, a 0.05 s frame adds 0.6 frames.
		clipTime += Time.deltaTime * currentClip.fps;
		if (currentClip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
		{
			if (clipTime >= numFrames)
			{
				// A Once clip holds its last frame and stops playing.
				clipTime = numFrames - 1;
				playing = false;
			}
		}
		else
		{
			// With 4 frames, 4.3 wraps to 0.3 and shows frame 0.
			clipTime %= numFrames;
		}
		ShowFrame((int)clipTime);
	}
}
