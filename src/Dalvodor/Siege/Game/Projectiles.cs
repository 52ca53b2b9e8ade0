using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
	public class ProjectileFactory
	{
		private readonly GameSimulationContext gameSimulationContext;

		public ProjectileFactory(GameSimulationContext gameSimulationContext)
		{
			this.gameSimulationContext = gameSimulationContext;
		}

		/// <summary>
		/// Launches a projectile of the attack with that index from origin at the target, flying at
		/// velocity (milli-units per second; 0 arrives at once).
		/// </summary>
		public Projectile SpawnProjectile(int attackIndex, Unit fromUnit, Unit toUnit, long velocity, Vector2Fixed origin)
		{
			var projectile = new Projectile(attackIndex, fromUnit, toUnit, velocity, origin);
			gameSimulationContext.lockstepSimulation.AddSimulant(projectile);
			if (gameSimulationContext.projectileVisualizerFactory != null) {
				projectile.visualizer = gameSimulationContext.projectileVisualizerFactory.CreateVisualizer(fromUnit.unitStatsModifier.unitStats.unitId, projectile);
				if (projectile.visualizer != null) {
					projectile.visualizer.ProjectileLaunched();
				}
			}
			return projectile;
		}
	}

	/// <summary>
	/// Follows its target and, on reaching it, deals the attacker's damage for its attack index.
	/// A projectile whose target is gone falls harmlessly.
	/// </summary>
	public class Projectile : ILockstepSimulant
	{
		public Vector2Fixed Position;
		// How long what the projectile leaves on the ground stays visible (ms).
		public long placedParticleSystemDuration;
		public IProjectileVisualizer visualizer;
		private readonly int attackIndex;
		private readonly Unit fromUnit;
		private readonly Unit toUnit;
		private readonly long velocity;
		private bool active = true;

		public Projectile(int attackIndex, Unit fromUnit, Unit toUnit, long velocity, Vector2Fixed origin)
		{
			this.attackIndex = attackIndex;
			this.fromUnit = fromUnit;
			this.toUnit = toUnit;
			this.velocity = velocity;
			Position = origin;
		}

		public bool SimulationActive { get { return active; } }

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			if (!toUnit.Alive) {
				Finish();
				return;
			}
			Vector2Fixed offset = toUnit.Position - Position;
			long step = velocity * elapsedMilliseconds / 1000;
			if (velocity <= 0 || offset.Length <= step) {
				Position = toUnit.Position;
				fromUnit.unitDamage.ApplyDamage(attackIndex, fromUnit, toUnit);
				if (visualizer != null) {
					visualizer.ApplyHitEffect();
				}
				Finish();
				return;
			}
			Position += offset.Normalized * step;
		}

		private void Finish()
		{
			active = false;
			if (visualizer != null) {
				visualizer.DestroyVisualizer();
			}
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			hashValue = FNVIncrementalHash.CalculateIncrementalHash(Position.X, hashValue);
			return FNVIncrementalHash.CalculateIncrementalHash(Position.Y, hashValue);
		}
	}
}
