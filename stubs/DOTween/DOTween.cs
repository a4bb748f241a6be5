// Stand-in for the DOTween tween library (not available here); runs on ../HOTween/TweenCore.cs.
using System;
using DG.Tweening.Core;
using TweenStandIn;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core
{
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening
{
    /// <summary>
    /// The library's Ease also has Flash, InFlash, OutFlash, InOutFlash and internal members, which
    /// this stub lacks.
    /// </summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack,
        InBounce, OutBounce, InOutBounce
    }

    public delegate void TweenCallback();

    public abstract class Tween
    {
        internal Tw tw;
    }

    public class Tweener : Tween
    {
        internal Tweener(object target, Type type, Func<object> get, Action<object> set, object end, float duration)
        {
            var p = new PropTween { target = target, duration = duration, ease = (int)Ease.OutQuad - 1 };
            p.props.Add(new Prop { type = type, get = get, set = set, end = end });
            tw = TweenRunner.Add(p);
        }
    }

    public sealed class Sequence : Tween
    {
        internal Seq seq => (Seq)tw;
        internal Sequence() { tw = TweenRunner.Add(new Seq()); }
    }

    public static class DOTween
    {
        public static Sequence Sequence() => new Sequence();

        public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration) =>
            new Tweener(null, typeof(float), () => getter().a, v => { var c = getter(); c.a = (float)v; setter(c); }, endValue, duration);

        public static int Kill(object targetOrId, bool complete = false) => TweenRunner.Kill(targetOrId, false, complete);
        public static bool IsTweening(object targetOrId, bool alsoCheckIfIsPlaying = false) => TweenRunner.IsTweening(targetOrId, false, alsoCheckIfIsPlaying);
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.tw.ease = ease == Ease.Unset ? (int)Ease.OutQuad - 1 : (int)ease - 1; return t; }
        public static T SetDelay<T>(this T t, float delay) where T : Tween { t.tw.delay = delay; return t; }
        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween { t.tw.onStart = () => action(); return t; }
        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.tw.onComplete = () => action(); return t; }

        public static Sequence Append(this Sequence s, Tween t) { s.seq.Insert(s.seq.duration, t.tw, null); return s; }
        public static Sequence Join(this Sequence s, Tween t) { s.seq.Insert(s.seq.lastAt, t.tw, null); return s; }
        public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { s.seq.Insert(s.seq.duration, null, () => callback()); return s; }
        public static Sequence AppendInterval(this Sequence s, float interval) { s.seq.lastAt = s.seq.duration; s.seq.duration += interval; return s; }
    }

    public static class TweenExtensions
    {
        public static T Play<T>(this T t) where T : Tween { t.tw.paused = false; return t; }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            new Tweener(target, typeof(Vector3), () => target.localScale, v => target.localScale = (Vector3)v, endValue, duration);

        public static Tweener DOScaleY(this Transform target, float endValue, float duration) =>
            new Tweener(target, typeof(float), () => target.localScale.y, v => { var s = target.localScale; s.y = (float)v; target.localScale = s; }, endValue, duration);

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false) =>
            new Tweener(target, typeof(float), () => target.localPosition.x,
                v => { var p = target.localPosition; p.x = snapping ? (float)Math.Round((float)v) : (float)v; target.localPosition = p; }, endValue, duration);
    }

    // The UI shortcuts live in a class of their own, as in the library's UI module.
    public static class ShortcutExtensions46
    {
        public static Tweener DOColor(this Image target, Color endValue, float duration) =>
            new Tweener(target, typeof(Color), () => target.color, v => target.color = (Color)v, endValue, duration);
    }
}
