// Stand-in for DOTween (DG.Tweening): tweens advanced over the engine's frames by one hidden runner, eased, with their callbacks.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    /// <summary>Eases; those without a formula here run linear.</summary>
    public enum Ease
    {
        Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic,
        InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo, InCirc, OutCirc, InOutCirc,
        InElastic, OutElastic, InOutElastic, InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce
    }

    public abstract class Tween
    {
        internal object target;
        internal float duration;
        internal float delay;
        internal float position;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true;
        internal bool playing = true;
        internal bool backwards;
        internal bool started;
        internal TweenCallback onStart;
        internal TweenCallback onUpdate;
        internal TweenCallback onComplete;

        /// <summary>Reads the start value (when the tween starts, after its delay).</summary>
        internal abstract void Begin();

        /// <summary>Sets the value at the eased fraction.</summary>
        internal abstract void Apply(float eased);

        internal bool TargetGone
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        /// <summary>One frame of the tween; deactivates it when complete.</summary>
        internal void Step(float deltaTime)
        {
            if (!active || !playing)
            {
                return;
            }
            if (TargetGone)
            {
                active = false;
                return;
            }
            if (delay > 0f && !backwards)
            {
                delay -= deltaTime;
                if (delay > 0f)
                {
                    return;
                }
                deltaTime = -delay;
                delay = 0f;
            }
            if (!started)
            {
                started = true;
                Begin();
                onStart?.Invoke();
            }
            position += backwards ? -deltaTime : deltaTime;
            if (!backwards && position >= duration)
            {
                position = duration;
                Apply(1f);
                onUpdate?.Invoke();
                Finish();
                return;
            }
            if (backwards && position <= 0f)
            {
                position = 0f;
                playing = false;
            }
            Apply(duration > 0f ? Evaluate(ease, position / duration) : 1f);
            onUpdate?.Invoke();
        }

        internal void Finish()
        {
            if (!active)
            {
                return;
            }
            if (!started)
            {
                started = true;
                Begin();
                onStart?.Invoke();
            }
            position = duration;
            Apply(1f);
            active = false;
            onComplete?.Invoke();
        }

        internal static float Evaluate(Ease ease, float t)
        {
            const float c1 = 1.70158f;
            const float c2 = c1 * 1.525f;
            const float c3 = c1 + 1f;
            float hp = Mathf.PI / 2f;
            switch (ease)
            {
                case Ease.InSine: return 1f - Mathf.Cos(t * hp);
                case Ease.OutSine: return Mathf.Sin(t * hp);
                case Ease.InOutSine: return -(Mathf.Cos(Mathf.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.Unset:
                case Ease.OutQuad: return 1f - (1f - t) * (1f - t);
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (-2f * t + 2f) * (-2f * t + 2f) * (-2f * t + 2f) / 2f;
                case Ease.InExpo: return t <= 0f ? 0f : Mathf.Pow(2f, 10f * t - 10f);
                case Ease.OutExpo: return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
                case Ease.InBack: return c3 * t * t * t - c1 * t * t;
                case Ease.OutBack: return 1f + c3 * (t - 1f) * (t - 1f) * (t - 1f) + c1 * (t - 1f) * (t - 1f);
                case Ease.InOutBack:
                    return t < 0.5f
                        ? (2f * t) * (2f * t) * ((c2 + 1f) * 2f * t - c2) / 2f
                        : ((2f * t - 2f) * (2f * t - 2f) * ((c2 + 1f) * (t * 2f - 2f) + c2) + 2f) / 2f;
                // InOutExpo, the Quart, Quint and Circ eases, and the Elastic and Bounce eases all
                // land here and run linear, whereas DOTween gives each its own curve.
                default: return t;
            }
        }
    }

    /// <summary>A tween of one value, from its value at the start to an end value.</summary>
    public class Tweener : Tween
    {
        private readonly Action m_begin;
        private readonly Action<float> m_apply;

        internal Tweener(object target, float duration, Action begin, Action<float> apply)
        {
            this.target = target;
            this.duration = Mathf.Max(0f, duration);
            m_begin = begin;
            m_apply = apply;
        }

        internal override void Begin()
        {
            m_begin();
        }

        internal override void Apply(float eased)
        {
            m_apply(eased);
        }

        internal static Tweener Create<T>(object target, Func<T> getter, Action<T> setter, T end, float duration, Func<T, T, float, T> lerp)
        {
            T start = default(T);
            var tweener = new Tweener(target, duration, () => start = getter(), f => setter(lerp(start, end, f)));
            TweenRunner.Add(tweener);
            return tweener;
        }
    }

    /// <summary>The hidden object whose Update runs every live tween.</summary>
    internal sealed class TweenRunner : MonoBehaviour
    {
        private static readonly List<Tween> s_tweens = new List<Tween>();
        private static TweenRunner s_instance;

        static TweenRunner()
        {
            EngineLoop.Resetting += () =>
            {
                s_tweens.Clear();
                s_instance = null;
            };
        }

        internal static IEnumerable<Tween> Live
        {
            get { return s_tweens.ToArray(); }
        }

        internal static void Add(Tween tween)
        {
            s_tweens.Add(tween);
            if (s_instance == null)
            {
                var go = new GameObject("[DOTween]");
                DontDestroyOnLoad(go);
                s_instance = go.AddComponent<TweenRunner>();
            }
        }

        private void Update()
        {
            float deltaTime = Time.deltaTime;
            foreach (Tween tween in s_tweens.ToArray())
            {
                tween.Step(deltaTime);
            }
            s_tweens.RemoveAll(t => !t.active);
        }
    }

    public static class DOTween
    {
        /// <summary>Kills the tweens of this target (completing them first if asked); returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            int count = 0;
            foreach (Tween tween in TweenRunner.Live)
            {
                if (tween.active && Equals(tween.target, targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }
    }

    /// <summary>Settings chained on a tween (they return the same tween).</summary>
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T OnStart<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onStart = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t.onComplete = action;
            return t;
        }
    }

    /// <summary>Control of a running tween.</summary>
    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false)
        {
            if (t == null || !t.active)
            {
                return;
            }
            if (complete)
            {
                t.Finish();
            }
            t.active = false;
        }

        public static bool IsPlaying(this Tween t)
        {
            return t.active && t.playing;
        }

        public static void PlayBackwards(this Tween t)
        {
            t.backwards = true;
            t.playing = true;
        }
    }
}
