// Stand-in for DOTween's tween core (Tween, Tweener, Ease, callbacks, settings, hidden updater): runs tweens over engine frames.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public delegate void TweenCallback();
    public delegate void TweenCallback<in T>(T value);

    /// <summary>
    /// Only five of DOTween's many ease types exist here; OutQuad, which is the default in the ease
    /// field as in DOTween, is computed by the default branch of Evaluate.
    /// </summary>
    public enum Ease
    {
        Linear,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic
    }

    /// <summary>
    /// DOTween's WorldAxisAdd and LocalAxisAdd modes are absent, so only these two rotation modes
    /// can be chosen.
    /// </summary>
    public enum RotateMode
    {
        Fast,
        FastBeyond360
    }

    public class Tween
    {
        static readonly List<Tween> all = new List<Tween>();
        static DOTweenComponent updater;

        internal UnityEngine.Object target;
        internal float duration, delay, elapsed;
        internal bool unscaled, started, killed;
        internal Ease ease = Ease.OutQuad;
        internal TweenCallback onStart, onComplete;
        int createdFrame;
        Func<Action<float>> setup;
        Action<float> apply;

        internal Tween()
        {
        }

        // setup runs when the delay ends: it reads the start value and returns the setter for an eased 0..1 position.
        internal static Tweener Create(UnityEngine.Object target, float duration, Func<Action<float>> setup)
        {
            if (!updater)
            {
                all.Clear();
                var go = new GameObject("[DOTween]");
                UnityEngine.Object.DontDestroyOnLoad(go);
                updater = go.AddComponent<DOTweenComponent>();
            }
            var t = new Tweener { target = target, duration = duration, setup = setup, createdFrame = Time.frameCount };
            all.Add(t);
            return t;
        }

        internal static void UpdateAll()
        {
            int n = all.Count;
            for (int i = 0; i < n; i++)
            {
                var t = all[i];
                if (!t.killed && t.createdFrame != Time.frameCount)
                    t.Run(() => t.Step(t.unscaled ? Time.unscaledDeltaTime : Time.deltaTime));
            }
            all.RemoveAll(t => t.killed);
        }

        internal static int Kill(object target, bool complete)
        {
            int n = 0;
            foreach (var t in all.ToArray())
            {
                if (t.killed || !ReferenceEquals(t.target, target))
                    continue;
                if (complete)
                    t.Run(() => t.Goto(t.duration, true));
                t.killed = true;
                n++;
            }
            return n;
        }

        void Run(Action a)
        {
            try
            {
                if ((object)target != null && target == null)
                    killed = true;
                else
                    a();
            }
            catch (Exception e)
            {
                killed = true;
                Debug.LogException(e);
            }
        }

        void Step(float dt)
        {
            if (!started)
            {
                delay -= dt;
                if (delay > 0)
                    return;
                dt = -delay;
            }
            Goto(elapsed + dt, false);
        }

        void Goto(float time, bool toEnd)
        {
            if (!started)
            {
                started = true;
                apply = setup?.Invoke();
                onStart?.Invoke();
                if (killed)
                    return;
            }
            elapsed = time;
            float p = toEnd || duration <= 0 ? 1 : Math.Min(1, time / duration);
            apply?.Invoke(Evaluate(p));
            if (p >= 1 && !killed)
            {
                killed = true;
                onComplete?.Invoke();
            }
        }

        float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InOutQuad: return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t);
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1 - (1 - t) * (1 - t) * (1 - t);
                default: return t * (2 - t);
            }
        }
    }

    public class Tweener : Tween
    {
        internal Tweener()
        {
        }
    }

    /// <summary>
    /// Only the delay, the ease and the start and complete callbacks can be set here, while DOTween
    /// also offers SetLoops, SetUpdate, OnUpdate and more.
    /// </summary>
    public static class TweenSettingsExtensions
    {
        public static T SetDelay<T>(this T t, float delay) where T : Tween
        {
            t.delay = delay;
            return t;
        }

        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease;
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

    // The hidden "[DOTween]" object's component: advances every tween once per frame.
    internal class DOTweenComponent : MonoBehaviour
    {
        void Update()
        {
            Tween.UpdateAll();
        }
    }
}
