// Stand-in for the DOTween tweening library (namespace DG.Tweening): DOTween.To and Sequence, the
// list of running tweens advanced on scaled time from the frame loop, and the shortcut extension
// methods on engine objects that the game calls.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening {
    public static class DOTween {
        private static readonly List<Tween> tweens = new List<Tween>();
        private static bool hooked;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return To(getter, setter, endValue, duration, null);
        }

        /// <summary>Int values are rounded to the nearest whole number.</summary>
        public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
            int start = 0;
            return Add(new Tweener(duration, () => start = getter(),
                f => setter((int)Math.Round(start + (endValue - start) * f)), null));
        }

        public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
            return To(getter, setter, endValue, duration, null);
        }

        public static Sequence Sequence() {
            return Add(new Sequence());
        }

        internal static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration, UnityEngine.Object target) {
            float start = 0f;
            return Add(new Tweener(duration, () => start = getter(), f => setter(start + (endValue - start) * f), target));
        }

        internal static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration, UnityEngine.Object target) {
            Color s = default;
            return Add(new Tweener(duration, () => s = getter(), f => setter(new Color(s.r + (endValue.r - s.r) * f,
                s.g + (endValue.g - s.g) * f, s.b + (endValue.b - s.b) * f, s.a + (endValue.a - s.a) * f)), target));
        }

        internal static T Add<T>(T tween) where T : Tween {
            if (!hooked) {
                hooked = true;
                EngineLoop.PackagesUpdate += Update;
                EngineLoop.Resetting += Clear;
            }
            tweens.Add(tween);
            return tween;
        }

        /// <summary>One frame: every running tween that is not nested in a sequence moves on by
        /// the frame's scaled time; one that throws is logged as the engine logs a script's error
        /// and killed. Tweens made during the frame start moving in the next.</summary>
        private static void Update() {
            foreach (Tween tween in tweens.ToArray()) {
                if (!tween.active || tween.nested) {
                    continue;
                }
                bool ran = false;
                EngineLoop.Guard(() => {
                    tween.elapsed += Time.deltaTime;
                    tween.Render(tween.elapsed);
                    ran = true;
                });
                if (!ran || tween.completed) {
                    tween.active = false;
                }
            }
            tweens.RemoveAll(t => !t.active || t.nested);
        }

        private static void Clear() {
            foreach (Tween tween in tweens) {
                tween.active = false;
            }
            tweens.Clear();
            EngineLoop.PackagesUpdate -= Update;
            EngineLoop.Resetting -= Clear;
            hooked = false;
        }
    }

    public static class ShortcutExtensions {
        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
            Vector3 start = default;
            return DOTween.Add(new Tweener(duration, () => start = target.localScale,
                f => target.localScale = start + (endValue - start) * f, target));
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration) {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns each axis the shorter way from the current local angles.</summary>
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration) {
            Vector3 start = default, change = default;
            return DOTween.Add(new Tweener(duration, () => {
                start = target.localRotation.eulerAngles;
                change = new Vector3(Shorter(endValue.x - start.x), Shorter(endValue.y - start.y), Shorter(endValue.z - start.z));
            }, f => target.localRotation = Quaternion.Euler(start + change * f), target));
        }

        private static float Shorter(float angle) {
            angle %= 360f;
            return angle > 180f ? angle - 360f : angle < -180f ? angle + 360f : angle;
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) {
            Vector2 start = default;
            return DOTween.Add(new Tweener(duration, () => start = target.anchoredPosition,
                f => target.anchoredPosition = start + (endValue - start) * f, target));
        }

        public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) {
            return DOTween.To(() => target.anchoredPosition.x,
                x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration, target);
        }

        /// <summary>Fades a Text's or an Image's colour alpha.</summary>
        public static Tweener DOFade(this Graphic target, float endValue, float duration) {
            return DOTween.To(() => target.color.a, a => {
                Color c = target.color;
                c.a = a;
                target.color = c;
            }, endValue, duration, target);
        }

        public static Tweener DOFillAmount(this Image target, float endValue, float duration) {
            return DOTween.To(() => target.fillAmount, x => target.fillAmount = x, endValue, duration, target);
        }

        /// <summary>Moves the camera's local position through about vibrato points a second in
        /// turning directions (each off the opposite one by up to randomness degrees), shrinking
        /// if fadeOut, then puts it back where it was.</summary>
        public static Tweener DOShakePosition(this Camera target, float duration, float strength, int vibrato, float randomness, bool fadeOut) {
            Transform t = target.transform;
            Vector3 origin = default;
            Vector3[] points = null;
            System.Random random = new System.Random(vibrato);
            return DOTween.Add(new Tweener(duration, () => {
                origin = t.localPosition;
                points = new Vector3[Math.Max(2, (int)(vibrato * duration))];
                double angle = random.NextDouble() * 360.0;
                for (int i = 0; i < points.Length - 1; i++) {
                    float size = strength * (fadeOut ? 1f - (float)i / points.Length : 1f);
                    angle += 180.0 + (random.NextDouble() * 2.0 - 1.0) * randomness;
                    double rad = angle * Math.PI / 180.0;
                    points[i] = new Vector3((float)Math.Cos(rad) * size, (float)Math.Sin(rad) * size, 0f);
                }
                points[points.Length - 1] = Vector3.zero;
            }, f => {
                float p = f * points.Length;
                int i = Math.Min((int)p, points.Length - 1);
                Vector3 from = i == 0 ? Vector3.zero : points[i - 1];
                t.localPosition = origin + from + (points[i] - from) * (p - i);
            }, target).SetEase(Ease.Linear));
        }
    }
}
