// Stand-in for UnityEngine.ParticleSystem: plays and stops, and keeps the module settings the
// code writes (start color, size, speed, lifetime, duration, emission rate, bursts); no particles
// are simulated or drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

	public sealed class ParticleSystem : Component
	{
		Settings settings = new Settings();
		[System.NonSerialized] bool playing;
		[System.NonSerialized] float playStartTime;

		// Unity's module structs are handles: writing to a copy writes to the system.
		[System.Serializable]
		internal sealed class Settings
		{
			public MinMaxGradient startColor = Color.white;
			public MinMaxCurve startSize = 1f, startSpeed = 5f, rateOverTime = 10f;
			public float startLifetime = 5f, duration = 5f;
			public bool loop = true, playOnAwake = true, emissionEnabled = true;
			public List<Burst> bursts = new List<Burst>();
		}

		public MainModule main { get { return new MainModule(settings); } }
		public EmissionModule emission { get { return new EmissionModule(settings); } }

		public bool isPlaying { get { return playing && (settings.loop || Time.time - playStartTime < settings.duration + settings.startLifetime); } }

		internal override void OnObjectActivated() { if (settings.playOnAwake) Play(false); }

		public void Play() { Play(true); }
		public void Play(bool withChildren) {
			foreach (var ps in Systems(withChildren)) { ps.playing = true; ps.playStartTime = Time.time; }
		}
		public void Stop() { Stop(true); }
		public void Stop(bool withChildren) { foreach (var ps in Systems(withChildren)) ps.playing = false; }
		public void Pause() { playing = false; }
		/// <summary>
		/// Does nothing here, while Unity's Clear removes the particles that are alive in the
		/// system and, by default, in its children.
		/// </summary>
		public void Clear() { }

		ParticleSystem[] Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }; }

		public struct MainModule
		{
			readonly Settings s;
			internal MainModule(Settings settings) { s = settings; }
			public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
			public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
			public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
			public float duration { get { return s.duration; } set { s.duration = value; } }
			/// <summary>
			/// Only the constant of the curve is kept, so a range or curve given for start lifetime
			/// comes back as a single constant, while Unity keeps the whole MinMaxCurve.
			/// </summary>
			public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value.constant; } }
			public bool loop { get { return s.loop; } set { s.loop = value; } }
			public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
		}

		public struct EmissionModule
		{
			readonly Settings s;
			internal EmissionModule(Settings settings) { s = settings; }
			public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
			public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
			public void SetBurst(int index, Burst burst) {
				while (s.bursts.Count <= index) s.bursts.Add(new Burst());
				s.bursts[index] = burst;
			}
		}

		public struct Burst
		{
			public float time;
			public int count;
			public Burst(float time, int count) { this.time = time; this.count = count; }
			/// <summary>
			/// Burst.count is an int here, so only the curve's constant survives, cut down to a
			/// whole number; in Unity count is a MinMaxCurve.
			/// </summary>
			public Burst(float time, MinMaxCurve count) { this.time = time; this.count = (int)count.constant; }
		}

		public struct MinMaxCurve
		{
			public ParticleSystemCurveMode mode { get; set; }
			float constantMin, constantMax;
			public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
			public float curveMultiplier { get; set; }
			public AnimationCurve curve { get { return curveMax; } set { curveMax = value; } }
			public AnimationCurve curveMin { get; set; }
			public AnimationCurve curveMax { get; set; }

			public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; }
			public MinMaxCurve(float min, float max) : this() { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; }

			// time picks the point on the curves, lerp the blend between min and max.
			public float Evaluate(float time, float lerp) {
				switch (mode) {
					case ParticleSystemCurveMode.Constant: return constantMax;
					case ParticleSystemCurveMode.TwoConstants: return Mathf.Lerp(constantMin, constantMax, lerp);
					case ParticleSystemCurveMode.Curve: return (curveMax?.Evaluate(time) ?? 0f) * curveMultiplier;
					default: return Mathf.Lerp(curveMin?.Evaluate(time) ?? 0f, curveMax?.Evaluate(time) ?? 0f, lerp) * curveMultiplier;
				}
			}
			public float Evaluate(float time) { return Evaluate(time, 1f); }

			public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
		}

		public struct MinMaxGradient
		{
			Color colorMin, colorMax;
			bool twoColors;
			public Color color { get { return colorMax; } set { colorMin = colorMax = value; twoColors = false; } }

			public MinMaxGradient(Color color) : this() { colorMin = colorMax = color; }
			public MinMaxGradient(Color min, Color max) : this() { colorMin = min; colorMax = max; twoColors = true; }

			public Color Evaluate(float lerp) { return twoColors ? Color.Lerp(colorMin, colorMax, lerp) : colorMax; }

			public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
		}
	}
}
