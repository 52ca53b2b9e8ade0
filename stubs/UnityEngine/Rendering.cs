// Stand-in for Unity's cameras, renderers, animators and the curves/gradients they use: plain,
// they record what was asked and draw nothing; AnimationCurve and Gradient evaluate for real.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		// As in Unity: the first enabled camera tagged "MainCamera".
		public static Camera main {
			get {
				foreach (var o in EngineLoop.AllObjectsOfType(typeof(Camera), false))
					if (((Camera)o).isActiveAndEnabled && ((Camera)o).CompareTag("MainCamera")) return (Camera)o;
				return null;
			}
		}

		// The viewport is the screen scaled to 0..1.
		public Vector3 ScreenToViewportPoint(Vector3 position) { return new Vector3(position.x / Screen.width, position.y / Screen.height, position.z); }
	}

	public class Renderer : Component
	{
		Material sharedMaterialValue;
		[NonSerialized] Material instanceMaterial;
		public bool enabled { get; set; } = true;

		public Material sharedMaterial { get { return sharedMaterialValue; } set { sharedMaterialValue = value; instanceMaterial = null; } }

		// As in Unity, reading material gives this renderer its own copy of the shared one.
		public Material material {
			get {
				if (instanceMaterial == null) {
					instanceMaterial = sharedMaterialValue == null ? new Material() : new Material(sharedMaterialValue) { name = sharedMaterialValue.name + " (Instance)" };
					sharedMaterialValue = instanceMaterial;
				}
				return instanceMaterial;
			}
			set { sharedMaterialValue = value; instanceMaterial = value; }
		}
		/// <summary>
		/// This renderer has only one material slot: the getter gives a one-element array, the
		/// setter keeps only the first element, and an empty array sets the material to null.
		/// </summary>
		public Material[] materials { get { return new[] { material }; } set { material = value.Length > 0 ? value[0] : null; } }
	}

	public class MeshRenderer : Renderer { }

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public class TrailRenderer : Renderer
	{
		public Gradient colorGradient { get; set; } = new Gradient();
		public float startWidth { get; set; } = 1f;
		public float endWidth { get; set; } = 1f;
		public float time { get; set; } = 5f;
		public bool autodestruct { get; set; }
		public void Clear() { }
	}

	public class TextMesh : Component
	{
		public string text { get; set; } = "";
		public Color color { get; set; } = Color.white;
		public int fontSize { get; set; }
	}

	public static class StaticBatchingUtility
	{
		// Nothing is drawn, so there is nothing to batch.
		public static void Combine(GameObject staticBatchRoot) { }
	}

	public class Animator : Behaviour
	{
		static readonly Dictionary<string, int> hashes = new Dictionary<string, int>();
		readonly Dictionary<int, float> floats = new Dictionary<int, float>();
		readonly List<int> triggers = new List<int>();
		public float speed { get; set; } = 1f;

		/// <summary>
		/// Ids are handed out in order of first use (1, 2, 3 and so on), so they depend on call
		/// order and differ from Unity's, which are a fixed hash of the name.
		/// </summary>
		public static int StringToHash(string name) {
			if (!hashes.TryGetValue(name, out int id)) hashes[name] = id = hashes.Count + 1;
			return id;
		}

		public void SetTrigger(string name) { SetTrigger(StringToHash(name)); }
		public void SetTrigger(int id) { triggers.Add(id); }
		public void SetFloat(string name, float value) { SetFloat(StringToHash(name), value); }
		public void SetFloat(int id, float value) { floats[id] = value; }
		public float GetFloat(string name) { return GetFloat(StringToHash(name)); }
		public float GetFloat(int id) { return floats.TryGetValue(id, out var v) ? v : 0f; }
		/// <summary>
		/// There is no state machine here, so the animator never changes state, and triggers set
		/// above are only stored and never consumed.
		/// </summary>
		public void Play(string stateName) { }
	}

	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	// Keys joined by cubic Hermite segments with their tangents, clamped outside the keys.
	[Serializable]
	public class AnimationCurve
	{
		/// <summary>
		/// This is a public array field, so changing one of its elements changes the curve, while
		/// Unity's keys property returns a copy. The constructor also sorts the caller's array in
		/// place.
		/// </summary>
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; Array.Sort(this.keys, (a, b) => a.time.CompareTo(b.time)); }
		public AnimationCurve() : this(new Keyframe[0]) { }

		public int length { get { return keys.Length; } }

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd) {
			float slope = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, slope), new Keyframe(timeEnd, valueEnd, slope, 0f));
		}
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) {
			return new AnimationCurve(new Keyframe(timeStart, value), new Keyframe(timeEnd, value));
		}

		public float Evaluate(float time) {
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			var last = keys[keys.Length - 1];
			if (time >= last.time) return last.value;
			int i = 1;
			while (keys[i].time < time) i++;
			var a = keys[i - 1];
			var b = keys[i];
			float dt = b.time - a.time;
			if (dt <= 0f) return b.value;
			float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
		}
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	// Colors and alphas blended linearly between their keys; a new gradient is white, opaque.
	[Serializable]
	public class Gradient
	{
		GradientColorKey[] colorKeyValues = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] alphaKeyValues = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientColorKey[] colorKeys { get { return (GradientColorKey[])colorKeyValues.Clone(); } set { colorKeyValues = (GradientColorKey[])value.Clone(); } }
		public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])alphaKeyValues.Clone(); } set { alphaKeyValues = (GradientAlphaKey[])value.Clone(); } }

		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) {
			this.colorKeys = colorKeys;
			this.alphaKeys = alphaKeys;
		}

		public Color Evaluate(float time) {
			var c = Blend(colorKeyValues, time, k => k.time, (a, b, t) => Color.Lerp(a.color, b.color, t), k => k.color, Color.white);
			c.a = Blend(alphaKeyValues, time, k => k.time, (a, b, t) => Mathf.Lerp(a.alpha, b.alpha, t), k => k.alpha, 1f);
			return c;
		}

		static R Blend<K, R>(K[] keys, float time, Func<K, float> timeOf, Func<K, K, float, R> lerp, Func<K, R> valueOf, R empty) {
			if (keys.Length == 0) return empty;
			if (time <= timeOf(keys[0])) return valueOf(keys[0]);
			for (int i = 1; i < keys.Length; i++)
				if (time <= timeOf(keys[i])) return lerp(keys[i - 1], keys[i], Mathf.InverseLerp(timeOf(keys[i - 1]), timeOf(keys[i]), time));
			return valueOf(keys[keys.Length - 1]);
		}
	}
}
