// Stand-in for DOTween: tweens and sequences run in the frame loop, driven from a hidden
// "[DOTween]" object (made on first use, made again if destroyed). A tween takes its start value
// when it starts (after its delay) and moves it to the end over its duration, calling OnPlay,
// OnUpdate and OnComplete; a sequence runs its tweens and callbacks at their places on its
// timeline, in order. Eases are linear; an AnimationCurve ease is followed.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
	public delegate void TweenCallback();
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);

	public enum Ease { Unset, Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, InQuint, OutQuint, InOutQuint, InBack, OutBack, InOutBack }
	public enum RotateMode { Fast }

	public abstract class Tween
	{
		internal float delay, duration, position;
		internal AnimationCurve easeCurve;
		internal bool isRelative, isSequenced, started;
		internal bool active = true;
		internal TweenCallback onPlay, onUpdate, onComplete;

		internal float FullLength { get { return delay + duration; } }

		// Moves the tween to the given time since it began (delay included). A finished tween is
		// done with: completing kills it, as DOTween's default auto-kill does.
		internal void Goto(float time) {
			if (!active) return;
			position = Math.Min(time, FullLength);
			if (position < delay) return;
			if (!started) {
				started = true;
				Startup();
				onPlay?.Invoke();
				if (!active) return;
			}
			if (!Render(position - delay)) return;
			onUpdate?.Invoke();
			if (active && position >= FullLength) {
				active = false;
				onComplete?.Invoke();
			}
		}

		internal virtual void Startup() { }
		// Sets the values for the elapsed time; false when the tween was killed meanwhile.
		internal abstract bool Render(float elapsed);

		public void Kill(bool complete = false) {
			if (complete && active) Goto(FullLength);
			active = false;
		}
	}

	public sealed class Tweener : Tween
	{
		internal UnityEngine.Object target;
		internal Action startup;
		internal Action<float> apply;

		internal override void Startup() { startup(); }

		internal override bool Render(float elapsed) {
			// A destroyed target ends its tweens quietly, as DOTween's safe mode does.
			if (!ReferenceEquals(target, null) && target == null) {
				active = false;
				return false;
			}
			float t = duration <= 0f ? 1f : elapsed / duration;
			apply(easeCurve != null && easeCurve.length > 0 ? easeCurve.Evaluate(t) : t);
			return active;
		}
	}

	public sealed class Sequence : Tween
	{
		class Item
		{
			public float at;
			public Tween tween;
			public TweenCallback callback;
			public bool called;
		}

		readonly List<Item> items = new List<Item>();
		float lastStart;

		Sequence Add(float at, Tween tween, TweenCallback callback) {
			if (tween != null) tween.isSequenced = true;
			items.Add(new Item { at = at, tween = tween, callback = callback });
			duration = Math.Max(duration, at + (tween == null ? 0f : tween.FullLength));
			lastStart = at;
			return this;
		}

		public Sequence Append(Tween tween) { return Add(duration, tween, null); }
		public Sequence Join(Tween tween) { return Add(lastStart, tween, null); }
		public Sequence Insert(float atPosition, Tween tween) { return Add(atPosition, tween, null); }
		public Sequence AppendCallback(TweenCallback callback) { return Add(duration, null, callback); }
		public Sequence InsertCallback(float atPosition, TweenCallback callback) { return Add(atPosition, null, callback); }
		public Sequence AppendInterval(float interval) {
			lastStart = duration;
			duration += interval;
			return this;
		}

		// Items run in timeline order; those at the same place in the order they were added.
		internal override bool Render(float elapsed) {
			foreach (var item in items.OrderBy(i => i.at).ToArray()) {
				if (!active) return false;
				if (elapsed < item.at) continue;
				if (item.tween != null) item.tween.Goto(elapsed - item.at);
				else if (!item.called) {
					item.called = true;
					item.callback?.Invoke();
				}
			}
			return active;
		}
	}

	public static class DOTween
	{
		public static Sequence Sequence() { return DOTweenComponent.Run(new Sequence()); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
			return Make(null, getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b);
		}
		public static Tweener To(DOGetter<int> getter, DOSetter<int> setter, int endValue, float duration) {
			return Make(null, getter, setter, endValue, duration, (a, b, t) => (int)Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
		}
		public static Tweener To(DOGetter<long> getter, DOSetter<long> setter, long endValue, float duration) {
			return Make(null, getter, setter, endValue, duration, (a, b, t) => (long)Math.Round(a + (b - a) * (double)t), (a, b) => a + b);
		}

		// A tween from the getter's value when it starts to endValue (start + endValue if relative).
		internal static Tweener Make<T>(UnityEngine.Object target, DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add) {
			var tween = new Tweener { target = target, duration = duration };
			T start = default(T), end = endValue;
			tween.startup = () => {
				start = getter();
				end = tween.isRelative ? add(start, endValue) : endValue;
			};
			tween.apply = t => setter(lerp(start, end, t));
			return DOTweenComponent.Run(tween);
		}
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween { t.easeCurve = null; return t; }
		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween { t.easeCurve = animCurve; return t; }
		public static T SetDelay<T>(this T t, float delay) where T : Tween { t.delay = delay; return t; }
		public static T SetRelative<T>(this T t, bool isRelative = true) where T : Tween { t.isRelative = isRelative; return t; }
		public static T OnPlay<T>(this T t, TweenCallback action) where T : Tween { t.onPlay = action; return t; }
		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween { t.onUpdate = action; return t; }
		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween { t.onComplete = action; return t; }
		// Tweens play as soon as they are made, so there is nothing to resume.
		public static T Play<T>(this T t) where T : Tween { return t; }
	}

	// The hidden driver: advances every tween that is not inside a sequence by the frame's time.
	internal class DOTweenComponent : MonoBehaviour
	{
		static DOTweenComponent instance;
		readonly List<Tween> tweens = new List<Tween>();

		internal static T Run<T>(T tween) where T : Tween {
			if (instance == null) {
				var holder = new GameObject("[DOTween]");
				DontDestroyOnLoad(holder);
				instance = holder.AddComponent<DOTweenComponent>();
			}
			instance.tweens.Add(tween);
			return tween;
		}

		void Update() {
			foreach (var tween in tweens.ToArray())
				if (!tween.isSequenced) tween.Goto(tween.position + Time.deltaTime);
			tweens.RemoveAll(tween => !tween.active || tween.isSequenced);
		}
	}
}
