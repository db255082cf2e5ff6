// Stand-in for DOTween (DG.Tweening): entry points (DOTween, DOVirtual), callback type, Ease
// enum and the namespaces the project's scripts import. Own minimal code, not DOTween's sources.
using System;
using System.Collections.Generic;

namespace DG { internal static class NamespaceMarker { } }
namespace DG.Tweening.Core { internal static class NamespaceMarker { } }
namespace DG.Tweening.Plugins { internal static class NamespaceMarker { } }
namespace DG.Tweening.Plugins.Options { internal static class NamespaceMarker { } }

namespace DG.Tweening
{
    public delegate void TweenCallback();

    // Stored on tweens but every ease is played as linear.
    public enum Ease
    {
        Unset, Linear,
        InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad,
        InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart,
        InQuint, OutQuint, InOutQuint, InExpo, OutExpo, InOutExpo,
        InCirc, OutCirc, InOutCirc, InElastic, OutElastic, InOutElastic,
        InBack, OutBack, InOutBack, InBounce, OutBounce, InOutBounce,
        Flash, InFlash, OutFlash, InOutFlash,
    }

    public static class DOTween
    {
        // Top-level tweens that advance on their own (tweens inside a Sequence are not here).
        static readonly List<Tween> active = new List<Tween>();

        public static Sequence Sequence() => new Sequence();

        internal static void Add(Tween t) => active.Add(t);
        internal static void Remove(Tween t) => active.Remove(t);

        // Called by the engine once per frame. Tweens created during this call start next tick.
        internal static void Tick(float deltaTime)
        {
            foreach (var t in active.ToArray())
            {
                if (t.done || t.owner != null) continue;
                t.GoTo(t.position + deltaTime);
            }
            active.RemoveAll(t => t.done || t.owner != null);
        }

        // Drops every tween (engine reset); tweens still referenced elsewhere stay dead.
        internal static void Clear()
        {
            foreach (var t in active) t.done = true;
            active.Clear();
        }

        internal static void Warn(Exception e)
        {
            UnityEngine.Debug.LogWarning("DOTween safe mode: a tween callback/setter threw, tween killed: " + e);
        }
    }

    public static class DOVirtual
    {
        // Calls callback once after delay seconds of ticks (timescale is not modelled).
        public static Tween DelayedCall(float delay, TweenCallback callback, bool ignoreTimeScale = true)
        {
            return new DelayedCallTween(delay, callback);
        }
    }
}
