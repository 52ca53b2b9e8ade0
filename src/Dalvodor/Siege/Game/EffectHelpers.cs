using System.Collections.Generic;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One attack effect of a unit (a windup, a shot): its particle systems play together and its
	/// lines reach to the target.
	/// </summary>
	public class EffectPlayer : MonoBehaviour
	{
		public void Play(Transform target)
		{
			foreach (var line in GetComponentsInChildren<TargetedLineRenderer>(true)) {
				line.Play(target);
			}
			foreach (var particles in GetComponentsInChildren<ParticleSystem>(true)) {
				particles.Play(false);
			}
		}

		public void Stop()
		{
			foreach (var line in GetComponentsInChildren<TargetedLineRenderer>(true)) {
				line.Stop(false);
			}
			foreach (var particles in GetComponentsInChildren<ParticleSystem>(true)) {
				particles.Stop(false);
			}
		}
	}

	/// <summary>
	/// A line (a beam) from its object to a target, redrawn each frame while it plays: its end
	/// points and width (lineWidth when overrideLineWidth is set, else its own width). Stopped, it
	/// narrows away over fadeDuration, or goes at once.
	/// </summary>
	public class TargetedLineRenderer : MonoBehaviour
	{
		public float width = 1f;
		public float fadeDuration = 0.2f;
		[System.NonSerialized] public bool overrideLineWidth;
		[System.NonSerialized] public float lineWidth;

		public Transform target { get; private set; }
		public Vector3 lineStart { get; private set; }
		public Vector3 lineEnd { get; private set; }
		public float currentWidth { get; private set; }

		public void Play(Transform target)
		{
			this.target = target;
		}

		public void Stop(bool immediate)
		{
			target = null;
			if (immediate) {
				currentWidth = 0f;
			}
		}

		void LateUpdate()
		{
			if (target != null) {
				lineStart = transform.position;
				lineEnd = target.position;
				currentWidth = overrideLineWidth ? lineWidth : width;
			} else if (currentWidth > 0f) {
				currentWidth = Mathf.Max(0f, currentWidth - width * Time.deltaTime / fadeDuration);
			}
		}
	}

	/// <summary>
	/// Sets one setting of the particle system it sits on (with children, of those below it too),
	/// either as given or relative to each system's own value from the scene.
	/// </summary>
	public abstract class ParticleModifier : MonoBehaviour
	{
		private readonly Dictionary<ParticleSystem, float> sceneValues = new Dictionary<ParticleSystem, float>();

		protected void Set(float value, bool relative, bool withChildren)
		{
			foreach (var particles in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : GetComponents<ParticleSystem>()) {
				float sceneValue;
				if (!sceneValues.TryGetValue(particles, out sceneValue)) {
					sceneValues[particles] = sceneValue = Read(particles);
				}
				Write(particles, relative ? sceneValue * value : value);
			}
		}

		protected abstract float Read(ParticleSystem particles);
		protected abstract void Write(ParticleSystem particles, float value);
	}

	public class ParticleEmissionModifier : ParticleModifier
	{
		public void SetParticleEmissionRateRelative(float relative, bool withChildren)
		{
			Set(relative, true, withChildren);
		}

		protected override float Read(ParticleSystem particles) { return particles.emission.rateOverTime.constant; }
		protected override void Write(ParticleSystem particles, float value) { var emission = particles.emission; emission.rateOverTime = value; }
	}

	public class ParticleStartSizeModifier : ParticleModifier
	{
		public void SetParticleStartSizeRelative(float relative, bool withChildren)
		{
			Set(relative, true, withChildren);
		}

		protected override float Read(ParticleSystem particles) { return particles.main.startSize.constant; }
		protected override void Write(ParticleSystem particles, float value) { var main = particles.main; main.startSize = value; }
	}

	public class ParticleLifetimeModifier : ParticleModifier
	{
		public void SetParticleLifetime(float seconds, bool withChildren)
		{
			Set(seconds, false, withChildren);
		}

		protected override float Read(ParticleSystem particles) { return particles.main.startLifetime.constant; }
		protected override void Write(ParticleSystem particles, float value) { var main = particles.main; main.startLifetime = value; }
	}

	public class ParticleDurationModifier : ParticleModifier
	{
		public void SetParticleDuration(float seconds, bool withChildren)
		{
			Set(seconds, false, withChildren);
		}

		protected override float Read(ParticleSystem particles) { return particles.main.duration; }
		protected override void Write(ParticleSystem particles, float value) { var main = particles.main; main.duration = value; }
	}

	/// <summary>
	/// Turns its object about the vertical axis, rotationSpeed degrees a second, while enabled.
	/// </summary>
	public class RotateObject : MonoBehaviour
	{
		public float rotationSpeed;

		void Update()
		{
			transform.Rotate(0f, rotationSpeed * Time.deltaTime, 0f);
		}
	}
}
