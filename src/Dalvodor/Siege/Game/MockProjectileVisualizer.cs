/*
 * Keeps a placeholder object at its projectile's simulated position every frame and destroys it on
 * request; launch and hit events are ignored.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class MockProjectileVisualizer : MonoBehaviour, IProjectileVisualizer
    {
        public Projectile projectile;

		public void ProjectileLaunched()
		{
			// Projectile was just shot off of the attack unit
		}

		void Update()
		{
			// projectile must be set before the first Update; the factory assigns it right after
			// instantiating.
			transform.position = projectile.Position.ToVector3();
		}

		public void ApplyHitEffect()
		{
			// Projectile hit the Defender, and is about to be removed
		}

		public void DestroyVisualizer()
		{
			Destroy(gameObject);
		}
    }
}
