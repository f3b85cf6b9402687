// Stand-in for DOTween (DG.Tweening): eased scale, punch and anchor tweens that the host's frames move on.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease
    {
        InOutSine,
        OutQuad,
        OutCubic
    }

    public enum LoopType
    {
        Restart,
        Yoyo
    }

    public abstract class Tween
    {
        public abstract void Kill();
    }

    public sealed class Tweener : Tween
    {
        private readonly float duration;
        private readonly Action<float> apply;
        private float elapsed;
        private Ease ease = Ease.OutQuad;
        private int loops = 1;
        private LoopType loopType;

        internal Tweener(float duration, Action<float> apply)
        {
            this.duration = duration;
            this.apply = apply;
            DOTween.Running.Add(this);
        }

        public Tweener SetEase(Ease value)
        {
            ease = value;
            return this;
        }

        public Tweener SetLoops(int value, LoopType type)
        {
            loops = value;
            loopType = type;
            return this;
        }

        public override void Kill()
        {
            DOTween.Running.Remove(this);
        }

        internal void Step(float deltaTime)
        {
            elapsed += deltaTime;
            int cycle = duration > 0f ? (int)(elapsed / duration) : int.MaxValue;
            bool isComplete = loops >= 0 && cycle >= loops;
            if (isComplete)
            {
                cycle = loops - 1;
            }

            float t = isComplete ? 1f : elapsed / duration - cycle;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1)
            {
                t = 1f - t;
            }

            apply(Evaluate(t));
            if (isComplete)
            {
                Kill();
            }
        }

        private float Evaluate(float t)
        {
            switch (ease)
            {
                case Ease.InOutSine:
                    return (1f - MathF.Cos(MathF.PI * t)) / 2f;
                case Ease.OutCubic:
                    return 1f - (1f - t) * (1f - t) * (1f - t);
                default:
                    return 1f - (1f - t) * (1f - t);
            }
        }
    }

    public sealed class Sequence : Tween
    {
        private readonly List<Tween> tweens = new List<Tween>();

        /// <summary>
        /// Join only records the tween for Kill, and the sequence never drives it. Each joined
        /// tween already runs on its own from creation, whereas in DOTween a joined tween is played
        /// by its sequence.
        /// </summary>
        public Sequence Join(Tween tween)
        {
            tweens.Add(tween);
            return this;
        }

        public override void Kill()
        {
            tweens.ForEach(tween => tween.Kill());
        }
    }

    public static class DOTween
    {
        internal static readonly List<Tweener> Running = new List<Tweener>();

        public static Sequence Sequence()
        {
            return new Sequence();
        }

        internal static void Step(float deltaTime)
        {
            foreach (Tweener tweener in Running.ToArray())
            {
                tweener.Step(deltaTime);
            }
        }

        internal static void Clear()
        {
            Running.Clear();
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            // The start value is read when the call is made, whereas DOTween reads it when the
            // tween starts.
            Vector3 start = target.localScale;
            Vector3 end = Vector3.one * endValue;
            return new Tweener(duration, t => target.localScale = Vector3.LerpUnclamped(start, end, t));
        }

        public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato, float elasticity)
        {
            Vector3 start = target.localScale;
            return new Tweener(duration, t =>
            {
                float swing = MathF.Sin(t * vibrato * MathF.PI) * (1f - t);
                target.localScale = start + punch * (swing < 0f ? swing * elasticity : swing);
            });
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            Vector2 start = target.anchoredPosition;
            return new Tweener(duration, t => target.anchoredPosition = Vector2.LerpUnclamped(start, endValue, t));
        }
    }
}
