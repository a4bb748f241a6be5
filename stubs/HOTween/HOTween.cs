// Stand-in for the HOTween tween library (not available here); runs on TweenCore.cs.
using System;
using System.Collections.Generic;
using Holoville.HOTween.Core;
using TweenStandIn;

namespace Holoville.HOTween.Core
{
    public class TweenDelegate
    {
        public delegate void TweenCallback();
        public delegate void TweenCallbackWParms(TweenEvent p_callbackData);
    }
}

namespace Holoville.HOTween
{
    public enum EaseType
    {
        Linear, EaseInSine, EaseOutSine, EaseInOutSine, EaseInQuad, EaseOutQuad, EaseInOutQuad,
        EaseInCubic, EaseOutCubic, EaseInOutCubic, EaseInQuart, EaseOutQuart, EaseInOutQuart,
        EaseInQuint, EaseOutQuint, EaseInOutQuint, EaseInExpo, EaseOutExpo, EaseInOutExpo,
        EaseInCirc, EaseOutCirc, EaseInOutCirc, EaseInElastic, EaseOutElastic, EaseInOutElastic,
        EaseInBack, EaseOutBack, EaseInOutBack, EaseInBounce, EaseOutBounce, EaseInOutBounce
    }

    public enum LoopType { Restart, Yoyo }

    public class TweenEvent
    {
        public readonly object[] parms;
        internal TweenEvent(object[] parms) { this.parms = parms; }
    }

    /// <summary>
    /// HOTween's Tweener can also be played, paused, killed and queried through its own members;
    /// this stub's Tweener only wraps the runner's tween, so it must be controlled through HOTween
    /// or a Sequence.
    /// </summary>
    public class Tweener
    {
        internal readonly PropTween tw;
        internal Tweener(PropTween tw) { this.tw = tw; }
    }

    public class TweenParms
    {
        readonly List<(string name, object end)> props = new List<(string, object)>();
        EaseType ease = EaseType.EaseOutQuad;
        float overshoot = 1.70158f, delay;
        int loops = 1;
        LoopType loopType;
        Action onUpdate, onComplete;

        public TweenParms Prop(string p_propName, object p_endVal) { props.Add((p_propName, p_endVal)); return this; }
        public TweenParms NewProp(string p_propName, object p_endVal) { props.Clear(); return Prop(p_propName, p_endVal); }
        public TweenParms Ease(EaseType p_easeType) { ease = p_easeType; return this; }
        public TweenParms Ease(EaseType p_easeType, float p_overshoot) { overshoot = p_overshoot; return Ease(p_easeType); }
        public TweenParms Delay(float p_delay) { delay = p_delay; return this; }
        public TweenParms Loops(int p_loops) { loops = p_loops; return this; }
        public TweenParms Loops(int p_loops, LoopType p_loopType) { loopType = p_loopType; return Loops(p_loops); }
        public TweenParms OnUpdate(TweenDelegate.TweenCallback p_function) { onUpdate = () => p_function(); return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallback p_function) { onComplete = () => p_function(); return this; }
        public TweenParms OnComplete(TweenDelegate.TweenCallbackWParms p_function, params object[] p_funcParms)
        {
            var e = new TweenEvent(p_funcParms);
            onComplete = () => p_function(e);
            return this;
        }

        // The settings are copied, so one TweenParms can be changed and used again for the next tween.
        internal PropTween Make(object target, float duration)
        {
            var tw = new PropTween { target = target, duration = duration, ease = (int)ease, overshoot = overshoot, delay = delay,
                loops = loops, yoyo = loopType == LoopType.Yoyo, onUpdate = onUpdate, onComplete = onComplete };
            foreach (var (name, end) in props)
            {
                var p = TweenStandIn.Prop.Member(target, name, end);
                if (p != null) tw.props.Add(p);
            }
            return tw;
        }
    }

    public class SequenceParms
    {
        internal int loops = 1;
        internal LoopType loopType;
        internal Action onUpdate;

        public SequenceParms Loops(int p_loops) { loops = p_loops; return this; }
        public SequenceParms Loops(int p_loops, LoopType p_loopType) { loopType = p_loopType; return Loops(p_loops); }
        public SequenceParms OnUpdate(TweenDelegate.TweenCallback p_function) { onUpdate = () => p_function(); return this; }
    }

    // Created paused, like HOTween's sequences: Play starts it.
    public class Sequence
    {
        readonly Seq seq = new Seq { paused = true };

        public Sequence() : this(new SequenceParms()) { }
        public Sequence(SequenceParms p_parms)
        {
            seq.loops = p_parms.loops;
            seq.yoyo = p_parms.loopType == LoopType.Yoyo;
            seq.onUpdate = p_parms.onUpdate;
            TweenRunner.Add(seq);
        }

        public float duration => seq.duration;
        public bool isPaused => seq.paused;
        public bool autoKillOnComplete { get => seq.autoKill; set => seq.autoKill = value; }

        /// <summary>
        /// HOTween's Sequence can also insert, prepend and append intervals; this stub can only
        /// append a tween at the current end, so the duration grows tween by tween.
        /// </summary>
        public float Append(Tweener p_twMember) { seq.Insert(seq.duration, p_twMember.tw, null); return seq.duration; }
        public void Play() { seq.paused = false; }
        public void Pause() { seq.paused = true; }
        public void Rewind() { if (!seq.killed) seq.Rewind(); }
        public bool GoTo(float p_time) { if (!seq.killed) seq.Goto(p_time, true); return seq.complete; }
    }

    public class TweenVar
    {
        readonly float start, end, duration;
        readonly EaseType ease;

        public TweenVar(float p_startVal, float p_endVal, float p_duration, EaseType p_easeType)
        {
            start = p_startVal; end = p_endVal; duration = p_duration; ease = p_easeType;
        }

        public float Update(float p_elapsed)
        {
            float t = duration > 0f ? Math.Max(0f, Math.Min(1f, p_elapsed / duration)) : 1f;
            return start + (end - start) * Easing.Eval((int)ease, t, 1.70158f);
        }
    }

    public static class HOTween
    {
        public static Tweener To(object p_target, float p_duration, TweenParms p_parms) =>
            new Tweener(TweenRunner.Add(p_parms.Make(p_target, p_duration)));

        public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal) =>
            To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));

        public static int Kill(object p_target) => TweenRunner.Kill(p_target, true, false);
        public static bool IsTweening(object p_target) => TweenRunner.IsTweening(p_target, true, true);
    }
}
