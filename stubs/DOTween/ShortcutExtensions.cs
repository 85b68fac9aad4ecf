// Stand-in for DOTween's shortcut extensions (DOScale, DOLocalRotate, DOFade, DOColor, DOAnchorPos, DOKill) and DOVirtual.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tween.Create(target, duration, () =>
            {
                var s = target.localScale;
                return p => target.localScale = s * (1 - p) + endValue * p;
            });
        }

        // Fast: each Euler angle takes the shortest way; FastBeyond360: the plain numbers, so full turns happen.
        public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            return Tween.Create(target, duration, () =>
            {
                var s = target.localEulerAngles;
                var d = endValue - s;
                if (mode == RotateMode.Fast)
                    d = new Vector3(Shortest(d.x), Shortest(d.y), Shortest(d.z));
                return p => target.localEulerAngles = s + d * p;
            });
        }

        static float Shortest(float a)
        {
            a %= 360;
            return a > 180 ? a - 360 : a < -180 ? a + 360 : a;
        }

        public static Tweener DOFade(this Text target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOFade(this SpriteRenderer target, float endValue, float duration)
        {
            return Fade(target, () => target.color, c => target.color = c, endValue, duration);
        }

        static Tweener Fade(UnityEngine.Object target, Func<Color> get, Action<Color> set, float endValue, float duration)
        {
            return Tween.Create(target, duration, () =>
            {
                float a = get().a;
                return p =>
                {
                    var c = get();
                    c.a = a * (1 - p) + endValue * p;
                    set(c);
                };
            });
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            return ColorTo(target, () => target.color, c => target.color = c, endValue, duration);
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            return ColorTo(target, () => target.color, c => target.color = c, endValue, duration);
        }

        static Tweener ColorTo(UnityEngine.Object target, Func<Color> get, Action<Color> set, Color endValue, float duration)
        {
            return Tween.Create(target, duration, () =>
            {
                var s = get();
                return p => set(s * (1 - p) + endValue * p);
            });
        }

        /// <summary>
        /// There is no snapping parameter here, unlike DOTween's DOAnchorPos, which takes an
        /// optional one that rounds the position to whole numbers.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return Tween.Create(target, duration, () =>
            {
                var s = target.anchoredPosition;
                return p => target.anchoredPosition = s * (1 - p) + endValue * p;
            });
        }

        // Kills every tween on this target; complete = true first jumps it to the end and fires OnComplete.
        public static int DOKill(this Component target, bool complete = false)
        {
            return Tween.Kill(target, complete);
        }
    }

    public static class DOVirtual
    {
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            return Tween.Create(null, duration, () => p => onVirtualUpdate(from * (1 - p) + to * p));
        }

        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            var t = Tween.Create(null, 0, null);
            t.delay = delay;
            t.unscaled = ignoreTimeScale;
            t.onComplete = callback;
            return t;
        }
    }
}
