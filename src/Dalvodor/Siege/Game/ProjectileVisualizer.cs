using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A projectile's look: follows the projectile, plays launchEffect when it is shot and leaves
	/// hitEffect where it lands, for the projectile's placedParticleSystemDuration when it has one,
	/// else for the effect's own duration.
	/// </summary>
	public class ProjectileVisualizer : MonoBehaviour, IProjectileVisualizer
	{
		public Projectile projectile;
		public ParticleSystem launchEffect;
		public ParticleSystem hitEffect;

		public void ProjectileLaunched()
		{
			launchEffect.Play();
		}

		void Update()
		{
			transform.position = projectile.Position.ToVector3();
		}

		public void ApplyHitEffect()
		{
			transform.position = projectile.Position.ToVector3();
			hitEffect.transform.SetParent(null, true);
			hitEffect.Play();
			float seconds = projectile.placedParticleSystemDuration > 0 ? projectile.placedParticleSystemDuration / 1000f : hitEffect.main.duration;
			Destroy(hitEffect.gameObject, seconds);
		}

		public void DestroyVisualizer()
		{
			Destroy(gameObject);
		}
	}

	/// <summary>
	/// Gives each projectile a copy of the visualizer the scene sets for the unit that shot it
	/// (projectileVisualizers, by unit id); null for a unit it sets none for.
	/// </summary>
	public class ProjectileVisualizerFactory : MonoBehaviour, IProjectileVisualizerFactory
	{
		public ProjectileVisualizer[] projectileVisualizers;

		public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
		{
			if (unitIdentifier >= projectileVisualizers.Length || projectileVisualizers[unitIdentifier] == null) {
				return null;
			}
			var visualizer = Instantiate(projectileVisualizers[unitIdentifier], projectile.Position.ToVector3(), Quaternion.identity);
			visualizer.projectile = projectile;
			return visualizer;
		}
	}
}
