// Stand-in for DOTween's shortcut tweens (DOScale, DOFade, DOAnchorPos...): each is a DOTween.To
// on the target's property, ended quietly if the target is destroyed. Punch and shake swing
// around the start value and come back to it.
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener To(Object target, DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			return DOTween.Make(target, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}
		static Tweener To(Object target, DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
			return DOTween.Make(target, getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b);
		}
		static Tweener To(Object target, DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) {
			return DOTween.Make(target, getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b);
		}
		static Tweener To(Object target, DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
			return DOTween.Make(target, getter, setter, endValue, duration, Color.LerpUnclamped, (a, b) => a + b);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration) { return target.DOScale(new Vector3(endValue, endValue, endValue), duration); }
		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) {
			return To(target, () => target.localScale, v => target.localScale = v, endValue, duration);
		}
		public static Tweener DOScaleY(this Transform target, float endValue, float duration) {
			return To(target, () => target.localScale.y, y => target.localScale = new Vector3(target.localScale.x, y, target.localScale.z), endValue, duration);
		}

		// Swings vibrato half-times toward punch and back, shrinking to the start value at the end.
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f) {
			// The elasticity argument is ignored in this stub; in DOTween it sets how far the
			// punch goes beyond the start value when bouncing back.
			return DOTween.Make(target, () => target.localScale, v => target.localScale = v, punch, duration,
				(start, amount, t) => start + amount * (Mathf.Sin(t * Mathf.PI * vibrato) * (1f - t)), (start, amount) => amount);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
			// The mode argument is ignored in this stub, as in DOLocalRotate; DOTween uses
			// RotateMode to choose how the rotation path is taken, such as going beyond 360
			// degrees.
			return DOTween.Make(target, () => target.rotation, q => target.rotation = q, Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped, (a, b) => a * b);
		}
		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
			return DOTween.Make(target, () => target.localRotation, q => target.localRotation = q, Quaternion.Euler(endValue), duration, Quaternion.SlerpUnclamped, (a, b) => a * b);
		}

		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration) {
			return To(target, () => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration);
		}
		public static Tweener DOAnchorPosX(this RectTransform target, float endValue, float duration) {
			return To(target, () => target.anchoredPosition.x, x => target.anchoredPosition = new Vector2(x, target.anchoredPosition.y), endValue, duration);
		}
		public static Tweener DOAnchorPosY(this RectTransform target, float endValue, float duration) {
			return To(target, () => target.anchoredPosition.y, y => target.anchoredPosition = new Vector2(target.anchoredPosition.x, y), endValue, duration);
		}
		public static Tweener DOSizeDelta(this RectTransform target, Vector2 endValue, float duration) {
			return To(target, () => target.sizeDelta, v => target.sizeDelta = v, endValue, duration);
		}

		// Shakes around the start position, vibrato times, fading out to the start at the end.
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, float strength = 100f, int vibrato = 10, float randomness = 90f) {
			return target.DOShakeAnchorPos(duration, new Vector2(strength, strength), vibrato, randomness);
		}
		public static Tweener DOShakeAnchorPos(this RectTransform target, float duration, Vector2 strength, int vibrato = 10, float randomness = 90f) {
			// The randomness argument is ignored: this stub shakes on a fixed sine and cosine
			// path, while DOTween picks shake directions at random within that angle.
			return DOTween.Make(target, () => target.anchoredPosition, v => target.anchoredPosition = v, strength, duration,
				(start, amount, t) => start + new Vector2(amount.x * Mathf.Sin(t * Mathf.PI * 2f * vibrato), amount.y * Mathf.Cos(t * Mathf.PI * 2f * vibrato)) * (1f - t),
				(start, amount) => amount);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration) {
			return To(target, () => target.alpha, a => target.alpha = a, endValue, duration);
		}
		public static Tweener DOFade(this Graphic target, float endValue, float duration) {
			return To(target, () => target.color.a, a => { var c = target.color; c.a = a; target.color = c; }, endValue, duration);
		}
		public static Tweener DOColor(this Graphic target, Color endValue, float duration) {
			return To(target, () => target.color, c => target.color = c, endValue, duration);
		}

		public static Tweener DOValue(this Slider target, float endValue, float duration) {
			return To(target, () => target.value, v => target.value = v, endValue, duration);
		}
	}
}
