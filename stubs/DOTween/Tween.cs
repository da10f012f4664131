// Stand-in for the DOTween tweening library (namespace DG.Tweening): tweens, sequences, eases,
// loops and callbacks. Tweens are advanced by DOTween (see DOTween.cs) from the frame loop.
using System;
using System.Collections.Generic;

namespace DG.Tweening {
    /// <summary>
    /// Only four of DOTween's eases are here; the library's Ease enum has many more, such as
    /// InSine, OutElastic and InOutBack.
    /// </summary>
    public enum Ease { Linear, OutQuad, InOutCubic, OutBounce }

    /// <summary>
    /// DOTween's LoopType also has Incremental, which this stub lacks.
    /// </summary>
    public enum LoopType { Restart, Yoyo }

    public delegate void TweenCallback();
    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T pNewValue);

    public abstract class Tween {
        internal float delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onUpdate, onComplete;
        internal bool active = true, started, completed, nested;
        private int currentLoop;

        /// <summary>Length of one loop, without the delay.</summary>
        internal abstract float Duration { get; }
        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + Duration * loops;

        /// <summary>
        /// Unlike DOTween's Kill(bool complete = false), this takes no complete argument and never
        /// jumps the tween to its end. The tween is only flagged inactive, and DOTween.Update drops
        /// it from the list on the next frame.
        /// </summary>
        public void Kill() {
            active = false;
        }

        public bool IsActive() {
            return active;
        }

        public bool IsPlaying() {
            return active && !completed;
        }

        protected virtual void Startup() { }
        protected abstract void Apply(float easedFraction);
        protected virtual void OnNewLoop() { }
        protected virtual bool TargetGone => false;

        /// <summary>Puts the tween at this time from its beginning (delay included).</summary>
        internal void Render(float time) {
            if (!active || completed || time < delay) {
                return;
            }
            if (TargetGone) {
                active = false;
                return;
            }
            if (!started) {
                started = true;
                Startup();
            }
            float length = Duration, position = time - delay;
            bool done = loops >= 0 && position >= length * loops;
            int loop = done ? Math.Max(loops - 1, 0) : (length > 0f ? (int)(position / length) : 0);
            float fraction = done || length <= 0f ? 1f : position / length - loop;
            if (loop > currentLoop) {
                OnNewLoop();
                currentLoop = loop;
            }
            if (loopType == LoopType.Yoyo && loop % 2 == 1) {
                fraction = 1f - fraction;
            }
            Apply(Evaluate(ease, fraction));
            onUpdate?.Invoke();
            if (done) {
                completed = true;
                onComplete?.Invoke();
            }
        }

        /// <summary>Back to the start, for a sequence beginning a new loop.</summary>
        internal virtual void Rewind() {
            completed = false;
            currentLoop = 0;
        }

        internal static float Evaluate(Ease ease, float x) {
            switch (ease) {
                case Ease.Linear:
                    return x;
                case Ease.InOutCubic:
                    return x < 0.5f ? 4f * x * x * x : 1f - (float)Math.Pow(-2f * x + 2f, 3) / 2f;
                case Ease.OutBounce:
                    const float n = 7.5625f, d = 2.75f;
                    if (x < 1f / d) return n * x * x;
                    if (x < 2f / d) { x -= 1.5f / d; return n * x * x + 0.75f; }
                    if (x < 2.5f / d) { x -= 2.25f / d; return n * x * x + 0.9375f; }
                    x -= 2.625f / d;
                    return n * x * x + 0.984375f;
                default:
                    return -x * (x - 2f);
            }
        }
    }

    /// <summary>A tween of one value: captures its start when it starts, then sets the value at
    /// each eased fraction.</summary>
    public class Tweener : Tween {
        private readonly float duration;
        private readonly Action startup;
        private readonly Action<float> setAt;
        private readonly UnityEngine.Object target;

        internal Tweener(float duration, Action startup, Action<float> setAt, UnityEngine.Object target) {
            this.duration = duration;
            this.startup = startup;
            this.setAt = setAt;
            this.target = target;
        }

        internal override float Duration => duration;
        protected override bool TargetGone => (object)target != null && target == null;
        protected override void Startup() => startup();
        protected override void Apply(float easedFraction) => setAt(easedFraction);

        internal override void Rewind() {
            base.Rewind();
            if (started && active && !TargetGone) {
                setAt(0f);
            }
        }
    }

    /// <summary>Tweens placed on a timeline: Append after the others, Join with the last one.
    /// A nested tween's delay and loops count in its place.</summary>
    public sealed class Sequence : Tween {
        private readonly List<(Tween tween, float at)> items = new List<(Tween tween, float at)>();
        private float duration, lastStart;

        internal Sequence() {
            ease = Ease.Linear;
        }

        internal override float Duration => duration;

        /// <summary>
        /// Only Append and Join place tweens here. DOTween's Sequence also offers Insert, Prepend,
        /// AppendInterval and AppendCallback.
        /// </summary>
        public Sequence Append(Tween t) {
            return Nest(t, duration);
        }

        public Sequence Join(Tween t) {
            return Nest(t, lastStart);
        }

        private Sequence Nest(Tween t, float at) {
            t.nested = true;
            lastStart = at;
            items.Add((t, at));
            duration = Math.Max(duration, at + t.FullDuration);
            return this;
        }

        protected override void Apply(float easedFraction) {
            RenderItems(easedFraction * duration);
        }

        private void RenderItems(float time) {
            foreach (var (tween, at) in items) {
                if (time >= at) {
                    tween.Render(time - at);
                }
            }
        }

        protected override void OnNewLoop() {
            RenderItems(duration);
            for (int i = items.Count - 1; i >= 0; i--) {
                items[i].tween.Rewind();
            }
        }

        internal override void Rewind() {
            base.Rewind();
            for (int i = items.Count - 1; i >= 0; i--) {
                items[i].tween.Rewind();
            }
        }
    }

    /// <summary>Settings that return the tween itself, so calls chain on Tweener and Sequence.</summary>
    public static class TweenSettingsExtensions {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween {
            t.ease = ease;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
            t.loops = loops == 0 ? 1 : loops;
            t.loopType = loopType;
            return t;
        }

        public static T SetDelay<T>(this T t, float delay) where T : Tween {
            t.delay = delay;
            return t;
        }

        public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween {
            t.onUpdate = action;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween {
            t.onComplete = action;
            return t;
        }
    }
}
