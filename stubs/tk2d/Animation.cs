// Stand-in for 2D Toolkit's sprite animation (clips, animated sprite, animator); the library is not available here.
using System;
using UnityEngine;

[Serializable]
public class tk2dSpriteAnimationFrame
{
    public tk2dSpriteCollectionData spriteCollection;
    public int spriteId;
}

[Serializable]
public class tk2dSpriteAnimationClip
{
    /// <summary>
    /// Only Loop and Once exist in this stub; 2D Toolkit's clip also has other wrap modes such as
    /// PingPong and LoopSection.
    /// </summary>
    public enum WrapMode { Loop, Once }

    public string name;
    public float fps = 30f;
    public tk2dSpriteAnimationFrame[] frames;
    public WrapMode wrapMode = WrapMode.Loop;
}

public class tk2dSpriteAnimation : MonoBehaviour
{
    public tk2dSpriteAnimationClip[] clips;
}

// Shared clip playback: time counts frames and grows by deltaTime times the clip's fps, read each
// Update. Loop wraps; Once stops on the last frame and reports the clip id. Pause is a separate flag
// that Play and Stop leave alone. Each shown frame sets the sprite to that frame's sprite.
internal sealed class tk2dClipPlayer
{
    internal readonly Component owner;
    readonly Func<tk2dBaseSprite> sprite;
    readonly Action<int> onComplete;
    internal tk2dSpriteAnimationClip clip;
    internal int clipId;
    internal bool playing, paused;
    internal int frame = -1;
    float time;

    internal tk2dClipPlayer(Component owner, Func<tk2dBaseSprite> sprite, Action<int> onComplete)
    {
        this.owner = owner;
        this.sprite = sprite;
        this.onComplete = onComplete;
    }

    static int Count(tk2dSpriteAnimationClip c) { return c == null || c.frames == null ? 0 : c.frames.Length; }

    internal void Play(tk2dSpriteAnimationClip c, int id, int startFrame)
    {
        clip = c;
        clipId = id;
        playing = Count(c) > 0;
        if (playing) SetFrame(startFrame);
    }

    internal void SetFrame(int f)
    {
        int n = Count(clip);
        if (n == 0) return;
        f = ((f % n) + n) % n;
        time = f;
        Show(f);
    }

    internal void Update(float dt)
    {
        int n = Count(clip);
        if (!playing || paused || n == 0) return;
        time += dt * clip.fps;
        if (clip.wrapMode == tk2dSpriteAnimationClip.WrapMode.Once)
        {
            if (time < 0) time = 0;
            if (time >= n)
            {
                time = n - 1;
                if (frame != n - 1) Show(n - 1);
                playing = false;
                onComplete(clipId);
                return;
            }
        }
        else
        {
            time %= n;
            if (time < 0) time += n;
        }
        int f = Math.Min((int)time, n - 1);
        if (f != frame) Show(f);
    }

    void Show(int f)
    {
        frame = f;
        tk2dSpriteAnimationFrame fr = clip.frames[f];
        tk2dBaseSprite s = sprite();
        if (fr != null && s != null) s.SetSprite(fr.spriteCollection, fr.spriteId);
    }
}

public class tk2dAnimatedSprite : tk2dSprite
{
    public delegate void AnimationCompleteDelegate(tk2dAnimatedSprite sprite, int clipId);

    public tk2dSpriteAnimation anim;
    public int clipId;
    public AnimationCompleteDelegate animationCompleteDelegate;

    [NonSerialized] tk2dClipPlayer player;

    tk2dClipPlayer Player
    {
        get
        {
            if (player == null || player.owner != this)
                player = new tk2dClipPlayer(this, () => this, id => { if (animationCompleteDelegate != null) animationCompleteDelegate(this, id); });
            return player;
        }
    }

    tk2dSpriteAnimationClip DefaultClip
    {
        get { return anim != null && anim.clips != null && clipId >= 0 && clipId < anim.clips.Length ? anim.clips[clipId] : null; }
    }

    public tk2dSpriteAnimationClip CurrentClip { get { return Player.clip ?? DefaultClip; } }
    public bool Playing { get { return Player.playing; } }
    public bool Paused { get { return Player.paused; } }

    public void Play() { Play(DefaultClip); }

    public void Play(tk2dSpriteAnimationClip clip) { Play(clip, 0); }

    void Play(tk2dSpriteAnimationClip clip, int startFrame)
    {
        int id = anim != null && anim.clips != null ? Array.IndexOf(anim.clips, clip) : -1;
        if (id >= 0) clipId = id;
        Player.Play(clip, clipId, startFrame);
    }

    public void PlayFromFrame(int frame) { Play(CurrentClip, frame); }

    public void Stop() { Player.playing = false; }
    public void Pause() { Player.paused = true; }
    public void Resume() { Player.paused = false; }

    // Shows frame (wrapped into the clip) without changing the playing state.
    public void SetFrame(int currFrame)
    {
        if (Player.clip == null) Player.clip = DefaultClip;
        Player.SetFrame(currFrame);
    }

    protected void Update()
    {
        Player.Update(Time.deltaTime);
    }
}

public class tk2dSpriteAnimator : MonoBehaviour
{
    public tk2dSpriteAnimation Library;
    public int DefaultClipId;

    [NonSerialized] tk2dClipPlayer player;

    tk2dClipPlayer Player
    {
        get
        {
            if (player == null || player.owner != this)
                player = new tk2dClipPlayer(this, () => GetComponent<tk2dBaseSprite>(), id => { });
            return player;
        }
    }

    // Plays the current clip, or the default clip when none has played yet, from its first frame.
    public void Play()
    {
        tk2dSpriteAnimationClip clip = Player.clip;
        int id = Player.clipId;
        if (clip == null && Library != null && Library.clips != null && DefaultClipId >= 0 && DefaultClipId < Library.clips.Length)
        {
            clip = Library.clips[DefaultClipId];
            id = DefaultClipId;
        }
        Player.Play(clip, id, 0);
    }

    void Update()
    {
        Player.Update(Time.deltaTime);
    }
}
