// Stand-in for DOTween (DG.Tweening): settings, control and shortcut extension methods.
// Own minimal code, not DOTween's sources.
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            if (t != null) t.ease = ease;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            if (t != null) t.onComplete = action;
            return t;
        }

        public static T SetLink<T>(this T t, GameObject gameObject) where T : Tween
        {
            if (t != null) t.link = gameObject;
            return t;
        }
    }

    public static class TweenExtensions
    {
        // Tweens autoplay and cannot be paused here, so there is nothing to do.
        public static T Play<T>(this T t) where T : Tween => t;
    }

    public static class ShortcutExtensions
    {
        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            Vector3 from = default, to = Vector3.one * endValue;
            return new Tweener(target, duration, () => from = target.localScale,
                f => target.localScale = Vector3.LerpUnclamped(from, to, f));
        }

        public static Tweener DOColor(this Material target, Color endValue, float duration)
        {
            Color from = default;
            return new Tweener(target, duration, () => from = target.color,
                f => target.color = Color.LerpUnclamped(from, endValue, f));
        }

        public static Tweener DOColor(this SpriteRenderer target, Color endValue, float duration)
        {
            Color from = default;
            return new Tweener(target, duration, () => from = target.color,
                f => target.color = Color.LerpUnclamped(from, endValue, f));
        }

        public static Tweener DOColor(this UnityEngine.UI.Graphic target, Color endValue, float duration)
        {
            Color from = default;
            return new Tweener(target, duration, () => from = target.color,
                f => target.color = Color.LerpUnclamped(from, endValue, f));
        }
    }
}
