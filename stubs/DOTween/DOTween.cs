// Stand-in for DOTween (DG.Tweening), which is not served: a small working tween engine with the parts the app calls.
// Tweens advance on EngineHost.OnFrame by Time.deltaTime; a tween starts (takes its start value) on its first update,
// and a tween nested in a Sequence when the sequence reaches it. Tweens whose target was destroyed stop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    /// <summary>
    /// Only eleven of DOTween's eases are here; the library's enum also has quartic, quintic,
    /// exponential, circular, elastic, back, bounce and flash eases, among others.
    /// </summary>
    public enum Ease
    {
        Unset,
        Linear,
        InSine,
        OutSine,
        InOutSine,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic
    }

    public enum LoopType
    {
        Restart,
        Yoyo,
        Incremental
    }

    public enum RotateMode
    {
        Fast,
        FastBeyond360,
        WorldAxisAdd,
        LocalAxisAdd
    }

    public static class DOTween
    {
        private static readonly List<Tween> _active = new List<Tween>();

        public static Sequence Sequence()
        {
            return Add(new Sequence());
        }

        /// <summary>Kills the running tweens whose target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            // Only tweens whose target equals targetOrId are matched, unlike DOTween, which also
            // kills tweens whose id (set with SetId) equals it; tweens in this stub carry no id.
            var killed = _active.FindAll(t => t.target != null && t.target.Equals(targetOrId));
            foreach (Tween t in killed)
                t.Kill(complete);
            return killed.Count;
        }

        // EngineHost.Reset clears the tweens with the rest of the engine.
        private static void KillAll()
        {
            foreach (Tween t in _active.ToArray())
                t.Kill();
        }

        internal static T Add<T>(T tween) where T : Tween
        {
            _active.Add(tween);
            // Subscribed again each time, so a host that cleared the frame hooks still drives tweens.
            EngineHost.OnFrame -= Update;
            EngineHost.OnFrame += Update;
            EngineHost.OnReset -= KillAll;
            EngineHost.OnReset += KillAll;
            return tween;
        }

        internal static void Remove(Tween tween)
        {
            _active.Remove(tween);
        }

        private static void Update()
        {
            float dt = Time.deltaTime;
            // Tweens made during this update start on the next one.
            foreach (Tween t in _active.ToArray())
            {
                if (!t.active)
                    continue;
                try
                {
                    t.Advance(dt);
                }
                catch (Exception e)
                {
                    Debug.LogError(string.Format("DOTween: tween stopped by an exception: {0}", e));
                    t.Kill();
                }
            }
        }
    }

    /// <summary>
    /// Holds only duration, loop and ease settings, without DOTween's delay, id, callbacks such as
    /// OnComplete, or pause and play controls.
    /// </summary>
    public abstract class Tween
    {
        public object target;

        internal float duration;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease = Ease.OutQuad;
        internal bool active = true;
        internal bool nested;
        private bool _started;
        private float _elapsed;
        private int _cycle;

        // Duration of all loops; infinite loops never end.
        internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : duration * Math.Max(loops, 1); } }

        public void Kill(bool complete = false)
        {
            if (!active)
                return;
            if (complete && !float.IsInfinity(FullDuration))
                GotoElapsed(FullDuration);
            active = false;
            DOTween.Remove(this);
        }

        /// <summary>Takes the start values (tweeners) on the first update.</summary>
        internal virtual void Startup()
        {
        }

        /// <summary>Shows the state at position (0..duration) of loop number cycle.</summary>
        internal abstract void Render(float position, int cycle);

        internal bool TargetDestroyed
        {
            get { return target is UnityEngine.Object o && o == null; }
        }

        // A root tween's frame step.
        internal void Advance(float dt)
        {
            if (TargetDestroyed)
            {
                Kill();
                return;
            }
            _elapsed += dt;
            GotoElapsed(Math.Min(_elapsed, FullDuration));
            if (active && _elapsed >= FullDuration)
                Kill();
        }

        internal void GotoElapsed(float elapsed)
        {
            if (!_started)
            {
                _started = true;
                Startup();
            }
            if (duration <= 0f)
            {
                Render(0f, 0);
                return;
            }
            int cycle = (int)Math.Floor(elapsed / duration);
            float position = elapsed - cycle * duration;
            if (loops >= 0 && cycle >= Math.Max(loops, 1))
            {
                cycle = Math.Max(loops, 1) - 1;
                position = duration;
            }
            while (_cycle < cycle && active)
            {
                // Finish the loop that was running before the next one begins.
                Render(duration, _cycle);
                _cycle++;
                NewCycle();
            }
            if (active)
                Render(position, cycle);
        }

        internal virtual void NewCycle()
        {
        }

        internal static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - (float)Math.Cos(t * Math.PI / 2);
                case Ease.OutSine: return (float)Math.Sin(t * Math.PI / 2);
                case Ease.InOutSine: return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - (float)Math.Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (float)Math.Pow(-2f * t + 2f, 3) / 2f;
                default: return 1f - (1f - t) * (1f - t); // OutQuad, DOTween's default
            }
        }
    }

    /// <summary>A tween of one value from its value at start-up to an end value.</summary>
    public class Tweener : Tween
    {
        private readonly Func<Action<float>> _startup;
        private Action<float> _apply;

        internal Tweener(object target, float duration, Func<Action<float>> startup)
        {
            this.target = target;
            this.duration = duration;
            _startup = startup;
        }

        internal override void Startup()
        {
            _apply = _startup();
        }

        internal override void Render(float position, int cycle)
        {
            if (TargetDestroyed)
                return;
            float t = duration <= 0f ? 1f : position / duration;
            if (loopType == LoopType.Yoyo && cycle % 2 == 1)
                t = 1f - t;
            float factor = Evaluate(ease, t);
            if (loopType == LoopType.Incremental)
                factor += cycle;
            _apply(factor);
        }
    }

    public sealed class Sequence : Tween
    {
        private sealed class Item
        {
            public float time;
            public Tween tween;
            public Action callback;
            public bool done;
        }

        private readonly List<Item> _items = new List<Item>();

        internal Sequence()
        {
            ease = Ease.Linear;
        }

        public Sequence Append(Tween t)
        {
            DOTween.Remove(t);
            t.nested = true;
            _items.Add(new Item { time = duration, tween = t });
            duration += t.FullDuration;
            return this;
        }

        public Sequence AppendCallback(Action callback)
        {
            _items.Add(new Item { time = duration, callback = callback });
            return this;
        }

        public Sequence AppendInterval(float interval)
        {
            duration += interval;
            return this;
        }

        internal override void Render(float position, int cycle)
        {
            foreach (Item item in _items.ToArray())
            {
                if (!active)
                    return;
                if (item.done || position < item.time)
                    continue;
                if (item.callback != null)
                {
                    item.done = true;
                    item.callback();
                }
                else
                {
                    float local = Math.Min(position - item.time, item.tween.FullDuration);
                    item.tween.GotoElapsed(local);
                    item.done = local >= item.tween.FullDuration;
                }
            }
        }

        internal override void NewCycle()
        {
            foreach (Item item in _items)
                item.done = false;
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t.ease = ease == Ease.Unset ? Ease.OutQuad : ease;
            return t;
        }

        /// <summary>loops -1 = infinite.</summary>
        public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
        {
            t.loops = loops;
            t.loopType = loopType;
            return t;
        }
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.alpha;
                return f => target.alpha = from + (endValue - from) * f;
            }));
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.color.a;
                return f =>
                {
                    Color c = target.color;
                    c.a = from + (endValue - from) * f;
                    target.color = c;
                };
            }));
        }

        /// <summary>
        /// DOTween's DOAnchorPos also takes an optional snapping flag that rounds values to
        /// integers; this stub has no such parameter, and neither does DOLocalMoveX below.
        /// </summary>
        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Vector2 from = target.anchoredPosition;
                return f => target.anchoredPosition = from + (endValue - from) * f;
            }));
        }

        public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration)
        {
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                float from = target.localPosition.x;
                return f =>
                {
                    Vector3 p = target.localPosition;
                    p.x = from + (endValue - from) * f;
                    target.localPosition = p;
                };
            }));
        }

        /// <summary>Only RotateMode.LocalAxisAdd (the mode the app uses): turns by endValue's Euler angles in local space.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
        {
            // Any mode but LocalAxisAdd throws here, unlike DOTween, which also rotates with Fast,
            // FastBeyond360 and WorldAxisAdd, taking endValue as the target Euler angles for the
            // first two.
            if (mode != RotateMode.LocalAxisAdd)
                throw new NotSupportedException("The DOTween stand-in rotates only with RotateMode.LocalAxisAdd.");
            return DOTween.Add(new Tweener(target, duration, () =>
            {
                Quaternion from = target.localRotation;
                return f => target.localRotation = from * Quaternion.Euler(endValue * f);
            }));
        }
    }
}
