using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// What a hit does to each unit it hurts, besides the damage.
	/// </summary>
	public interface IDamageEffect
	{
		void ApplyEffect(Unit fromUnit, Unit toUnit);
	}

	/// <summary>
	/// A hit from the unit's damage stat: on the target alone, or on every unit the attacker may
	/// target within the splash radius of it. Buildings take damageVsBuilding, titans damageVsTitan.
	/// A hit carries the effect set for its index, else the unit's knockback, if any.
	/// </summary>
	public class SimpleDamage : IUnitDamage
	{
		private readonly Dictionary<int, IDamageEffect> damageEffects = new Dictionary<int, IDamageEffect>();
		private readonly OverlapCircle splashCircle = new OverlapCircle();

		public virtual void Initialize(Unit unit)
		{
		}

		public void SetDamageEffect(int damageIndex, IDamageEffect damageEffect)
		{
			damageEffects[damageIndex] = damageEffect;
		}

		public void ApplyDamage(int damageIndex, Unit unit, Unit toUnit)
		{
			if (toUnit == null) {
				return;
			}
			DamageStatModifier damageStat = unit.unitStatsModifier.damageStat;
			IDamageEffect damageEffect;
			damageEffects.TryGetValue(damageIndex, out damageEffect);
			KnockbackStat knockbackStat = unit.unitStatsModifier.unitStats.knockbackStat;
			foreach (Unit victim in Victims(unit, toUnit)) {
				bool wasAlive = victim.Alive;
				long damage = unit.AdjustDamageDealt(DamageAgainst(unit, victim, damageStat));
				damage = ProtectionUnitEffect.ReduceDamage(unit, victim, damage);
				if (damageEffect == null && knockbackStat != null) {
					victim.unitLife.TakeDamageAndKnockback(victim, damage, victim.Position - unit.Position, knockbackStat.knockbackVelocity, knockbackStat.knockbackDuration);
				} else {
					victim.unitLife.TakeDamage(victim, damage);
				}
				if (damageEffect != null && victim.Alive) {
					damageEffect.ApplyEffect(unit, victim);
				}
				if (wasAlive && !victim.Alive) {
					if (unit.unitAttack != null) unit.unitAttack.KilledEnemy(unit, victim);
					var visualizer = unit.unitVisualizer as IUnitAttackVisualizer;
					if (visualizer != null) visualizer.AttackKilledEnemy(victim.unitVisualizer);
				}
			}
		}

		protected virtual IEnumerable<Unit> Victims(Unit unit, Unit toUnit)
		{
			long splashRadius = unit.unitStatsModifier.damageStat.splashRadius;
			if (splashRadius <= 0) {
				return new[] { toUnit };
			}
			splashCircle.centerPoint = toUnit.Position;
			splashCircle.shapeRadius = splashRadius;
			var victims = new List<Unit>();
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(splashCircle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
				if (spatialObject is Unit) victims.Add((Unit)spatialObject);
			}
			return victims;
		}

		protected virtual long DamageAgainst(Unit unit, Unit victim, DamageStatModifier damageStat)
		{
			if (victim.unitStatsModifier.lifeStat.isBuilding) return damageStat.damageVsBuilding;
			if (victim.unitStatsModifier.lifeStat.isTitan) return damageStat.damageVsTitan;
			return damageStat.damage;
		}
	}

	/// <summary>
	/// Damage that grows with each hit on the same target by damageMultiplierPerTick (per-mille),
	/// up to the maximum for the target's kind; a new target starts again from the base.
	/// </summary>
	public class ScalingDamage : SimpleDamage
	{
		private Unit lastTarget;
		private long multiplier = 1000;

		protected override long DamageAgainst(Unit unit, Unit victim, DamageStatModifier damageStat)
		{
			var scaling = (ScalingDamageStatModifier)damageStat;
			if (victim == lastTarget) {
				multiplier = multiplier * scaling.damageMultiplierPerTick / 1000;
			} else {
				lastTarget = victim;
				multiplier = 1000;
			}
			long maximum = victim.unitStatsModifier.lifeStat.isBuilding ? scaling.maxDamageVsBuilding
				: victim.unitStatsModifier.lifeStat.isTitan ? scaling.maxDamageVsTitan : scaling.maxDamage;
			return System.Math.Min(maximum, base.DamageAgainst(unit, victim, damageStat) * multiplier / 1000);
		}
	}

	/// <summary>
	/// Hits every targetable unit in a strip lineLength long and lineWidth wide from the attacker
	/// through its target.
	/// </summary>
	public class SplashLineDamage : SimpleDamage
	{
		private readonly OverlapCircle reach = new OverlapCircle();

		protected override IEnumerable<Unit> Victims(Unit unit, Unit toUnit)
		{
			var lineStat = (SplashLineDamageStatModifier)unit.unitStatsModifier.damageStat;
			long length = lineStat.lineLength, halfWidth = lineStat.lineWidth / 2;
			Vector2Fixed direction = (toUnit.Position - unit.Position).Normalized;
			reach.centerPoint = unit.Position;
			reach.shapeRadius = length;
			var victims = new List<Unit>();
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(reach, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
				Unit victim = spatialObject as Unit;
				if (victim == null) {
					continue;
				}
				Vector2Fixed offset = victim.Position - unit.Position;
				long along = (offset.X * direction.X + offset.Y * direction.Y) / 1000;
				long across = System.Math.Abs(offset.X * direction.Y - offset.Y * direction.X) / 1000;
				if (along >= -victim.spRadius && along <= length + victim.spRadius && across <= halfWidth + victim.spRadius) {
					victims.Add(victim);
				}
			}
			return victims;
		}
	}

	/// <summary>
	/// Several effects carried by one hit.
	/// </summary>
	public class MultipleEffect : IDamageEffect
	{
		public List<IDamageEffect> unitEffects = new List<IDamageEffect>();

		public void ApplyEffect(Unit fromUnit, Unit toUnit)
		{
			foreach (var unitEffect in unitEffects) {
				unitEffect.ApplyEffect(fromUnit, toUnit);
			}
		}
	}

	/// <summary>
	/// Throws the hit unit toward knockbackTarget with the attacker's knockback stat.
	/// </summary>
	public class KnockbackTowardsUnitDamage : IDamageEffect
	{
		public Unit knockbackTarget;

		public void ApplyEffect(Unit fromUnit, Unit toUnit)
		{
			KnockbackStat knockbackStat = fromUnit.unitStatsModifier.unitStats.knockbackStat;
			Vector2Fixed direction = (knockbackTarget.Position - toUnit.Position).Normalized;
			toUnit.unitMovement.ForceMovement(toUnit, knockbackStat.knockbackDuration, direction * knockbackStat.knockbackVelocity);
			var movementVisualizer = toUnit.unitVisualizer as IUnitMovementVisualizer;
			if (movementVisualizer != null) {
				movementVisualizer.ApplyVisualizerKnockback(direction, knockbackStat.knockbackDuration, knockbackStat.knockbackVelocity);
			}
		}
	}

	/// <summary>
	/// On death, damages every unit the dead unit could target within the explosion radius.
	/// </summary>
	public class ExplosionDeath : IUnitDeath
	{
		private readonly OverlapCircle explosion = new OverlapCircle();

		public void HandleDeath(Unit unit)
		{
			ExplosionDeathStatModifier deathStat = unit.unitStatsModifier.deathStat;
			if (deathStat == null || deathStat.explosionRadius <= 0) {
				return;
			}
			explosion.centerPoint = unit.Position;
			explosion.shapeRadius = deathStat.explosionRadius;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(explosion, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
				Unit victim = spatialObject as Unit;
				if (victim == null) {
					continue;
				}
				long damage = victim.unitStatsModifier.lifeStat.isBuilding ? deathStat.explosionDamageVsBuilding
					: victim.unitStatsModifier.lifeStat.isTitan ? deathStat.explosionTitanDamage : deathStat.explosionDamage;
				victim.unitLife.TakeDamage(victim, unit.AdjustDamageDealt(damage));
			}
		}
	}

	/// <summary>
	/// Spawns the unit's spawnCount units beside it: on its death when the spawn interval is 0,
	/// else every interval while it lives. A random spawn adds up to maxDurationOffsetPerSpawn to
	/// each interval and spawns only while the unit has at least minHealthPercentToSpawn health.
	/// </summary>
	public class UnitSpawner : IUnitDeath, IUnitEffect
	{
		private long elapsed;
		private long nextSpawn = -1;

		public void HandleDeath(Unit unit)
		{
			if (unit.unitStatsModifier.spawnStat.stat.spawnInterval == 0) {
				Spawn(unit);
			}
		}

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			SpawnUnitStatModifier spawnStat = unit.unitStatsModifier.spawnStat;
			if (spawnStat.stat.spawnInterval <= 0) {
				return true;
			}
			var randomSpawn = spawnStat as RandomSpawnUnitStatModifier;
			if (nextSpawn < 0) {
				nextSpawn = spawnStat.spawnInterval + (randomSpawn == null ? 0 : unit.gameSimulationContext.randomSystem.genrand_intToN((int)randomSpawn.maxDurationOffsetPerSpawn + 1));
			}
			elapsed += elapsedMilliseconds;
			if (elapsed >= nextSpawn) {
				elapsed -= nextSpawn;
				nextSpawn = -1;
				if (randomSpawn == null || unit.unitLife.currentLifeFraction >= randomSpawn.minHealthPercentToSpawn * 10) {
					Spawn(unit);
				}
			}
			return true;
		}

		private void Spawn(Unit unit)
		{
			SpawnUnitStat stat = unit.unitStatsModifier.spawnStat.stat;
			for (int i = 0; i < stat.spawnCount; i++) {
				long side = (i + 1) / 2 * (i % 2 == 0 ? 1 : -1) * unit.RadiusFixed * 2;
				unit.gameSimulationContext.unitFactory.SpawnUnitOnFieldUnrestricted(unit.playerIndex, stat.spawnedUnitStats, unit.Position + new Vector2Fixed(side, 0));
			}
		}

		public void EffectAdded(Unit unit)
		{
		}

		public void EffectRemoved(Unit unit)
		{
		}
	}

	/// <summary>
	/// A mine: armed after triggerTimerDuration, it looks every triggerTickDuration for an enemy
	/// within triggerRadius (ground troops, and flyers or buildings when its flags say), then dies
	/// (its death explosion) after a random countdown between the minimum and maximum.
	/// </summary>
	public class TriggerDeathRadius : IUnitEffect
	{
		private long armed;
		private long tickElapsed;
		private long countdown = -1;
		private readonly OverlapCircle triggerArea = new OverlapCircle();

		public bool UpdateEffect(Unit unit, long elapsedMilliseconds)
		{
			var stat = (TriggerDeathRadiusStatModifier)unit.unitStatsModifier.deathStat;
			var flagsStat = (TriggerDeathRadiusStat)unit.unitStatsModifier.unitStats.deathStat;
			if (armed < stat.triggerTimerDuration) {
				armed += elapsedMilliseconds;
				return true;
			}
			if (countdown >= 0) {
				countdown -= elapsedMilliseconds;
				if (countdown <= 0) {
					unit.Die();
				}
				return true;
			}
			tickElapsed += elapsedMilliseconds;
			if (tickElapsed < stat.triggerTickDuration) {
				return true;
			}
			tickElapsed -= stat.triggerTickDuration;
			int searchFlags = GameConstants.SideFlag(1 - unit.playerIndex) | GameConstants.GroundFlag | (flagsStat.triggeredByFlying ? GameConstants.AirFlag : 0);
			triggerArea.centerPoint = unit.Position;
			triggerArea.shapeRadius = stat.triggerRadius;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(triggerArea, flags => GameConstants.DoesTargetObjectMatchSearchFlags(flags, searchFlags))) {
				Unit intruder = spatialObject as Unit;
				if (intruder != null && (flagsStat.triggeredByBuildings || !intruder.unitStatsModifier.lifeStat.isBuilding)) {
					long minimum = stat.triggerCountdownMin, maximum = stat.triggerCountdownMax;
					countdown = minimum + unit.gameSimulationContext.randomSystem.genrand_intToN((int)(maximum - minimum + 1));
					// Its look shows it triggered (any mode does).
					if (unit.unitVisualizer != null) unit.unitVisualizer.SetAnimationMode(1);
					break;
				}
			}
			return true;
		}

		public void EffectAdded(Unit unit)
		{
		}

		public void EffectRemoved(Unit unit)
		{
		}
	}
}
