// Stand-in for DOTween (DG.Tweening): the DO... shortcuts the code calls on Unity components and materials.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
    public static class ShortcutExtensions
    {
        private static float Lerp(float a, float b, float f)
        {
            return a + (b - a) * f;
        }

        private static Vector3 Lerp(Vector3 a, Vector3 b, float f)
        {
            return Vector3.LerpUnclamped(a, b, f);
        }

        private static Color Lerp(Color a, Color b, float f)
        {
            return Color.LerpUnclamped(a, b, f);
        }

        private static Color WithAlpha(Color c, float alpha)
        {
            c.a = alpha;
            return c;
        }

        // Transform

        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            // Here, as in DOLocalMove and DOAnchorPos, the snapping argument is ignored, whereas
            // DOTween with snapping true rounds the tweened values to whole numbers.
            return Tweener.Create(target, () => target.position, v => target.position = v, endValue, duration, Lerp);
        }

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
        {
            return Tweener.Create(target, () => target.localPosition, v => target.localPosition = v, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
        {
            return Tweener.Create(target, () => target.localScale, v => target.localScale = v, endValue, duration, Lerp);
        }

        public static Tweener DOScale(this Transform target, float endValue, float duration)
        {
            return target.DOScale(new Vector3(endValue, endValue, endValue), duration);
        }

        /// <summary>Turns the shortest way to the given euler angles.</summary>
        public static Tweener DORotate(this Transform target, Vector3 endValue, float duration)
        {
            Quaternion end = Quaternion.Euler(endValue);
            return Tweener.Create(target, () => target.rotation, q => target.rotation = q, end, duration, Quaternion.SlerpUnclamped);
        }

        public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
        {
            return Tweener.Create(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration,
                (a, b, f) => new Vector2(Lerp(a.x, b.x, f), Lerp(a.y, b.y, f)));
        }

        // Material

        public static Tweener DOFloat(this Material target, float endValue, string property, float duration)
        {
            return Tweener.Create(target, () => target.GetFloat(property), v => target.SetFloat(property, v), endValue, duration, Lerp);
        }

        public static Tweener DOFade(this Material target, float endValue, string property, float duration)
        {
            return Tweener.Create(target, () => target.GetColor(property).a, a => target.SetColor(property, WithAlpha(target.GetColor(property), a)),
                endValue, duration, Lerp);
        }

        // Audio, light

        public static Tweener DOFade(this AudioSource target, float endValue, float duration)
        {
            return Tweener.Create(target, () => target.volume, v => target.volume = v, endValue, duration, Lerp);
        }

        public static Tweener DOIntensity(this Light target, float endValue, float duration)
        {
            return Tweener.Create(target, () => target.intensity, v => target.intensity = v, endValue, duration, Lerp);
        }

        // UI graphics (Image, Text, TextMesh Pro texts)

        public static Tweener DOColor(this Graphic target, Color endValue, float duration)
        {
            return Tweener.Create(target, () => target.color, c => target.color = c, endValue, duration, Lerp);
        }

        public static Tweener DOFade(this Graphic target, float endValue, float duration)
        {
            return Tweener.Create(target, () => target.color.a, a => target.color = WithAlpha(target.color, a), endValue, duration, Lerp);
        }
    }
}
