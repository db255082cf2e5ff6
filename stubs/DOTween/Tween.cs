// Stand-in for DOTween (DG.Tweening): Tween, Tweener and Sequence, a tiny time-driven tween model.
// Own minimal code, not DOTween's sources.
using System;
using System.Collections.Generic;

namespace DG.Tweening
{
    public abstract class Tween
    {
        internal float duration;
        internal float position;   // local time reached so far
        internal Ease ease = Ease.Unset;
        internal TweenCallback onComplete;
        internal Sequence owner;   // set when a Sequence drives this tween
        internal UnityEngine.GameObject link;   // killed when this object is destroyed (SetLink)
        internal bool started, done;

        internal Tween(float duration)
        {
            this.duration = duration;
            DOTween.Add(this);
        }

        // Called once, when the tween first reaches a time (captures start values).
        internal virtual void Begin() { }

        // Applies the state at local time; end is true when time >= duration.
        internal abstract void Update(float time, bool end);

        internal virtual bool TargetDestroyed => false;

        // Moves the tween to a local time; completes it at the end. Never throws.
        internal void GoTo(float time)
        {
            if (done) return;
            if (TargetDestroyed || (link is object && link == null)) { done = true; return; }
            try
            {
                if (!started) { started = true; Begin(); }
                position = time;
                bool end = time >= duration;
                Update(time, end);
                if (end)
                {
                    done = true;
                    onComplete?.Invoke();
                }
            }
            catch (Exception e)
            {
                done = true;
                DOTween.Warn(e);
            }
        }
    }

    // A tween of one value on a target: begin captures the start value, apply sets the value at
    // fraction 0..1 (linear; the ease is ignored).
    public class Tweener : Tween
    {
        readonly UnityEngine.Object target;
        readonly Action begin;
        readonly Action<float> apply;

        internal Tweener(UnityEngine.Object target, float duration, Action begin, Action<float> apply)
            : base(duration)
        {
            this.target = target;
            this.begin = begin;
            this.apply = apply;
        }

        internal override bool TargetDestroyed => target == null;
        internal override void Begin() => begin();
        internal override void Update(float time, bool end) => apply(end ? 1f : time / duration);
    }

    internal sealed class DelayedCallTween : Tween
    {
        readonly TweenCallback callback;

        internal DelayedCallTween(float delay, TweenCallback callback) : base(delay)
        {
            this.callback = callback;
        }

        internal override void Update(float time, bool end)
        {
            if (end) callback?.Invoke();
        }
    }

    // A timeline of child tweens, each starting at a fixed time inside the sequence.
    public sealed class Sequence : Tween
    {
        readonly List<Tween> children = new List<Tween>();
        readonly List<float> starts = new List<float>();
        float lastStart;

        internal Sequence() : base(0f) { }

        public Sequence Append(Tween t)
        {
            lastStart = duration;
            return Insert(duration, t);
        }

        public Sequence Join(Tween t) => Insert(lastStart, t);

        public Sequence AppendInterval(float interval)
        {
            duration += Math.Max(0f, interval);
            return this;
        }

        Sequence Insert(float at, Tween t)
        {
            if (t == null || t == this || t.owner != null) return this;
            t.owner = this;
            DOTween.Remove(t);
            children.Add(t);
            starts.Add(at);
            duration = Math.Max(duration, at + Math.Max(0f, t.duration));
            return this;
        }

        internal override void Update(float time, bool end)
        {
            for (int i = 0; i < children.Count; i++)
            {
                Tween c = children[i];
                if (end) c.GoTo(Math.Max(c.duration, 0f));   // finish every child
                else if (time >= starts[i]) c.GoTo(time - starts[i]);
            }
        }
    }
}
