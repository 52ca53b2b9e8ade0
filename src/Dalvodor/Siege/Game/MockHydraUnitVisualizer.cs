/*
 * Hydra visualizer. It plays a freeze cone particle system for attack index 1 and a burn cone for
 * index 3, and stops that cone when the attack hits or is interrupted. It also shows each head's
 * dead sprite while that head is not alive.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MockHydraUnitVisualizer : MockUnitVisualizer, IHydraUnitVisualizer
    {
		public ParticleSystem freezeConeVisualizer;
		public ParticleSystem burnConeVisualizer;
		
		public SpriteRenderer freezeHeadDeadRenderer;
		public SpriteRenderer burnHeadDeadRenderer;
		
        public override void AttackStarted(int attackIndex, IUnitVisualizer otherUnit)
        {
			// Other indices do nothing, and base.AttackStarted is not called, so no sword swing is
			// shown for this unit.
			switch (attackIndex)
			{
				case 1:
					freezeConeVisualizer.Play();
					break;
				case 3:
					burnConeVisualizer.Play();
					break;
			}
        }
		
		public override void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit)
		{
			switch (attackIndex)
			{
				case 1:
					freezeConeVisualizer.Stop();
					break;
				case 3:
					burnConeVisualizer.Stop();
					break;
			}
		}
		
		/// <summary>
		/// Interruption stops the same cone as a hit, so a cone started above is stopped whichever
		/// way its attack ends.
		/// </summary>
		public override void AttackInterrupted(int attackIndex)
		{
			switch (attackIndex)
			{
				case 1:
					freezeConeVisualizer.Stop();
					break;
				case 3:
					burnConeVisualizer.Stop();
					break;
			}
		}
		
		public void UpdateHeadLivelyness(bool freezeHeadAlive, bool burnHeadAlive)
		{
			freezeHeadDeadRenderer.enabled = !freezeHeadAlive;
			burnHeadDeadRenderer.enabled = !burnHeadAlive;
		}
    }
}
