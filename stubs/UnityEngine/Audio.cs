// Stand-in for UnityEngine's AudioSource: plays clips for their length and prints what it plays (engine not available here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        internal static readonly List<AudioSource> all = new List<AudioSource>();
        public AudioClip clip;
        public float volume = 1f, pitch = 1f;
        public bool loop, playOnAwake = true;
        [NonSerialized] bool playing, paused;
        [NonSerialized] float position;
        [NonSerialized] readonly List<float> shots = new List<float>();

        internal override void OnAttach() => all.Add(this);
        internal override void EngineEnable() { if (playOnAwake && clip != null) Play(); }
        internal override void EngineDisable() { if (playing) paused = true; shots.Clear(); }

        public bool isPlaying => (playing && !paused) || shots.Count > 0;
        public float time
        {
            get => playing ? position : 0f;
            set => position = clip == null ? 0 : Mathf.Clamp(value, 0, clip.length);
        }
        public void Play()
        {
            if (clip == null) return;
            if (!paused) position = 0;
            playing = true; paused = false;
            Host.Print("audio", "play " + clip.name);
        }
        public void PlayOneShot(AudioClip clip)
        {
            if (clip == null) return;
            shots.Add(clip.length);
            Host.Print("audio", "play " + clip.name);
        }
        public void Stop() { playing = paused = false; position = 0; shots.Clear(); }
        public void Pause() { if (playing) paused = true; }

        internal static void Advance(float dt)
        {
            foreach (var s in all)
            {
                if (s.destroyed) continue;
                // Pitch only sets how fast position and one-shots run down, and volume is never
                // read, whereas Unity applies both to the sound it plays.
                float step = dt * Math.Abs(s.pitch);
                for (int i = s.shots.Count - 1; i >= 0; i--) if ((s.shots[i] -= step) <= 0) s.shots.RemoveAt(i);
                if (!s.playing || s.paused) continue;
                float len = s.clip == null ? 0 : s.clip.length;
                s.position += step;
                if (s.position >= len)
                {
                    if (s.loop && len > 0) s.position %= len;
                    else { s.playing = false; s.position = 0; }
                }
            }
        }
    }
}
