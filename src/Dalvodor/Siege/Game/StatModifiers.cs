/*
 * Holds the changeable copy of one unit's stats for a battle. UnitStatsModifier is built from a
 * shared UnitStats and, for each stat group present, picks the modifier class that matches the
 * stat's runtime type; absent groups stay null. Each group wraps its changeable numbers in
 * LongModifier or DurationModifier, so effects can add and later remove per-mille multipliers
 * without touching the shared UnitStats. Fields that are not wrapped are copied or referenced as
 * they stand. Every read of a modifier recomputes from the base, so the multipliers applied are
 * always the current ones.
 */
using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A stat value in battle: its base times every multiplier added (per-mille, applied in the
	/// order added, 1000 = unchanged).
	/// </summary>
	public class LongModifier
	{
		/// <summary>
		/// Set once in the constructor; every read of Value starts again from it, so multipliers
		/// never compound across reads.
		/// </summary>
		protected long baseValue;
		/// <summary>
		/// Equal multipliers may sit here side by side, one for each effect that added it.
		/// </summary>
		protected readonly List<long> multipliers = new List<long>();

		public LongModifier(long baseValue)
		{
			this.baseValue = baseValue;
		}

		public virtual long Value {
			get {
				long value = baseValue;
				foreach (long multiplier in multipliers) {
					// Integer division truncates at each step, so order can change the result:
					// base 3 with 1500 then 500 gives 4 then 2, while 500 then 1500 gives 1 then
					// 1.
					value = value * multiplier / 1000;
				}
				return value;
			}
		}

		/// <summary>
		/// To undo the multiplier, the caller later passes the same value to RemoveMultiplier.
		/// </summary>
		public void AddMutiplier(long multiplier)
		{
			multipliers.Add(multiplier);
		}

		public void RemoveMultiplier(long multiplier)
		{
			// List.Remove drops only the first equal entry, so a duplicate added by another effect
			// stays; a value that is not present is ignored.
			multipliers.Remove(multiplier);
		}

		/// <summary>
		/// Lets a modifier be used where a long is expected; the modifier must not be null, because
		/// Value is read on it directly.
		/// </summary>
		public static implicit operator long(LongModifier modifier)
		{
			return modifier.Value;
		}
	}

	/// <summary>
	/// A duration that speed multipliers shorten: base divided by each multiplier.
	/// </summary>
	public class DurationModifier : LongModifier
	{
		public DurationModifier(long baseValue) : base(baseValue)
		{
		}

		public override long Value {
			get {
				long value = baseValue;
				foreach (long multiplier in multipliers) {
					// A multiplier of 1500 turns a base of 900 into 900 * 1000 / 1500 = 600, so
					// larger multipliers give shorter durations; Math.Max raises zero or negative
					// multipliers to 1, so this never divides by zero.
					value = value * 1000 / Math.Max(1, multiplier);
				}
				return value;
			}
		}
	}

	/// <summary>
	/// One unit's stats as they stand in battle: the shared UnitStats, with the values effects may
	/// change copied into modifiers.
	/// </summary>
	public class UnitStatsModifier
	{
		public UnitStats unitStats;
		public LifeStatModifier lifeStat;
		public TargetSearchStatModifier targetSearchStat;
		public MoveStatModifier moveStat;
		public AttackStatModifier attackStat;
		public ProjectileStatModifier projectileStat;
		public DamageStatModifier damageStat;
		public ExplosionDeathStatModifier deathStat;
		public SpawnUnitStatModifier spawnStat;

		/// <summary>
		/// unitStats and its lifeStat must not be null; every other group that is null in unitStats
		/// stays null here.
		/// </summary>
		public UnitStatsModifier(UnitStats unitStats)
		{
			this.unitStats = unitStats;
			lifeStat = new LifeStatModifier(unitStats.lifeStat);
			// A MinRangeSearchStat is also a TargetSearchStat, so it is tested first; the general
			// branch takes only the remaining non-null stats.
			if (unitStats.targetSearchStat is MinRangeSearchStat) {
				targetSearchStat = new MinRangeSearchStatModifier((MinRangeSearchStat)unitStats.targetSearchStat, unitStats.playerIndex);
			} else if (unitStats.targetSearchStat != null) {
				targetSearchStat = new TargetSearchStatModifier(unitStats.targetSearchStat, unitStats.playerIndex);
			}
			if (unitStats.moveStat != null) {
				moveStat = new MoveStatModifier(unitStats.moveStat);
			}
			// Create returns null for a null stat or for an attack type it does not match.
			attackStat = AttackStatModifier.Create(unitStats.attackStat);
			if (unitStats.projectileStat != null) {
				projectileStat = new ProjectileStatModifier(unitStats.projectileStat);
			}
			// The damage, death and spawn chains each test the specific types first and fall back
			// to the base modifier for any other non-null stat.
			if (unitStats.damageStat is ScalingDamageStat) {
				damageStat = new ScalingDamageStatModifier((ScalingDamageStat)unitStats.damageStat);
			} else if (unitStats.damageStat is SplashLineDamageStat) {
				damageStat = new SplashLineDamageStatModifier((SplashLineDamageStat)unitStats.damageStat);
			} else if (unitStats.damageStat != null) {
				damageStat = new DamageStatModifier(unitStats.damageStat);
			}
			if (unitStats.deathStat is TriggerDeathRadiusStat) {
				deathStat = new TriggerDeathRadiusStatModifier((TriggerDeathRadiusStat)unitStats.deathStat);
			} else if (unitStats.deathStat is StoneExplosionDeathStat) {
				deathStat = new StoneExplosionDeathStatModifier((StoneExplosionDeathStat)unitStats.deathStat);
			} else if (unitStats.deathStat != null) {
				deathStat = new ExplosionDeathStatModifier(unitStats.deathStat);
			}
			if (unitStats.spawnStat is RandomSpawnUnitStat) {
				spawnStat = new RandomSpawnUnitStatModifier((RandomSpawnUnitStat)unitStats.spawnStat);
			} else if (unitStats.spawnStat != null) {
				spawnStat = new SpawnUnitStatModifier(unitStats.spawnStat);
			}
		}
	}

	public class LifeStatModifier
	{
		public LongModifier maxHealth;
		/// <summary>
		/// Copied as plain flags, so effects cannot change them through this object.
		/// </summary>
		public bool isBuilding;
		public bool isTitan;

		public LifeStatModifier(LifeStat stat)
		{
			maxHealth = new LongModifier(stat.maxHealth);
			isBuilding = stat.isBuilding;
			isTitan = stat.isTitan;
		}
	}

	/// <summary>
	/// How far the unit looks for targets, and which spatial flags a target must carry: the other
	/// side, in the layers the unit can hit.
	/// </summary>
	public class TargetSearchStatModifier
	{
		public LongModifier targetSearchRadius;
		public int targetSearchFlags;
		public Predicate<int> targetVerificationPredicate;

		public TargetSearchStatModifier(TargetSearchStat stat, int playerIndex)
		{
			targetSearchRadius = new LongModifier(stat.targetSearchRadius);
			// Aims at the other side, 1 - playerIndex, so player 0 searches side 1 and player 1
			// searches side 0; the ground and air flags are added only for the layers the stat
			// targets.
			targetSearchFlags = GameConstants.SideFlag(1 - playerIndex)
				| (stat.targetsGround ? GameConstants.GroundFlag : 0)
				| (stat.targetsAir ? GameConstants.AirFlag : 0);
			// The lambda reads the targetSearchFlags field each time it runs, so a later change to
			// the field also changes what the predicate accepts.
			targetVerificationPredicate = flags => GameConstants.DoesTargetObjectMatchSearchFlags(flags, targetSearchFlags);
		}
	}

	public class MinRangeSearchStatModifier : TargetSearchStatModifier
	{
		public LongModifier minimumSearchRadius;

		public MinRangeSearchStatModifier(MinRangeSearchStat stat, int playerIndex) : base(stat, playerIndex)
		{
			minimumSearchRadius = new LongModifier(stat.minimumSearchRadius);
		}
	}

	public class MoveStatModifier
	{
		public LongModifier moveSpeed;

		public MoveStatModifier(MoveStat stat)
		{
			moveSpeed = new LongModifier(stat.moveSpeed);
		}
	}

	public abstract class AttackStatModifier
	{
		public static AttackStatModifier Create(AttackStat stat)
		{
			// Tested from most derived to least: a GyrocopterAttackStat is also a
			// MultipleRangedAttackStat and a SingleAttackStat, and a ContinuousAttackStat is also
			// a SingleAttackStat, so testing SingleAttackStat first would drop their extra fields.
			if (stat is GyrocopterAttackStat) return new GyrocopterAttackStatModifier((GyrocopterAttackStat)stat);
			if (stat is MultipleRangedAttackStat) return new MultipleRangedAttackStatModifier((MultipleRangedAttackStat)stat);
			if (stat is ContinuousAttackStat) return new ContinuousAttackStatModifier((ContinuousAttackStat)stat);
			if (stat is SingleAttackStat) return new SingleAttackStatModifier((SingleAttackStat)stat);
			return null;
		}
	}

	public class SingleAttackStatModifier : AttackStatModifier
	{
		public LongModifier attackRange;
		public DurationModifier durationUntilDamage;
		public DurationModifier attackDuration;

		public SingleAttackStatModifier(SingleAttackStat stat)
		{
			attackRange = new LongModifier(stat.attackRange);
			durationUntilDamage = new DurationModifier(stat.durationUntilDamage);
			attackDuration = new DurationModifier(stat.attackDuration);
		}
	}

	public class ContinuousAttackStatModifier : SingleAttackStatModifier
	{
		public LongModifier attackBreakRange;
		public DurationModifier firstAttackDelayDuration;

		public ContinuousAttackStatModifier(ContinuousAttackStat stat) : base(stat)
		{
			attackBreakRange = new LongModifier(stat.attackBreakRange);
			firstAttackDelayDuration = new DurationModifier(stat.firstAttackDelayDuration);
		}
	}

	public class MultipleRangedAttackStatModifier : SingleAttackStatModifier
	{
		/// <summary>
		/// Copied as a plain count, so multipliers do not apply to it.
		/// </summary>
		public int numberOfAttacks;

		public MultipleRangedAttackStatModifier(MultipleRangedAttackStat stat) : base(stat)
		{
			numberOfAttacks = stat.numberOfAttacks;
		}
	}

	public class GyrocopterAttackStatModifier : MultipleRangedAttackStatModifier
	{
		public DurationModifier missileLaunchDelay;
		public Vector2Fixed[] attackPositionOffsets;

		public GyrocopterAttackStatModifier(GyrocopterAttackStat stat) : base(stat)
		{
			missileLaunchDelay = new DurationModifier(stat.missileLaunchDelay);
			// Shares the stat's array rather than copying it, so changing an element here changes
			// it for every unit built from that stat.
			attackPositionOffsets = stat.attackPositionOffsets;
		}
	}

	public class ProjectileStatModifier
	{
		public LongModifier projectileVelocity;

		public ProjectileStatModifier(ProjectileStat stat)
		{
			projectileVelocity = new LongModifier(stat.projectileVelocity);
		}
	}

	public class DamageStatModifier
	{
		public LongModifier damage;
		public LongModifier damageVsBuilding;
		public LongModifier damageVsTitan;
		public LongModifier splashRadius;

		public DamageStatModifier(DamageStat stat)
		{
			damage = new LongModifier(stat.damage);
			damageVsBuilding = new LongModifier(stat.damageVsBuilding);
			damageVsTitan = new LongModifier(stat.damageVsTitan);
			splashRadius = new LongModifier(stat.splashRadius);
		}
	}

	public class ExplosionDeathStatModifier
	{
		public LongModifier explosionRadius;
		public LongModifier explosionDamage;
		public LongModifier explosionDamageVsBuilding;
		public LongModifier explosionTitanDamage;

		public ExplosionDeathStatModifier(ExplosionDeathStat stat)
		{
			explosionRadius = new LongModifier(stat.explosionRadius);
			explosionDamage = new LongModifier(stat.explosionDamage);
			explosionDamageVsBuilding = new LongModifier(stat.explosionDamageVsBuilding);
			explosionTitanDamage = new LongModifier(stat.explosionTitanDamage);
		}
	}

	public class StoneExplosionDeathStatModifier : ExplosionDeathStatModifier
	{
		public StoneExplosionDeathStatModifier(StoneExplosionDeathStat stat) : base(stat)
		{
		}
	}

	public class SpawnUnitStatModifier
	{
		/// <summary>
		/// Kept so that fields other than the interval are still read from the shared stat.
		/// </summary>
		public SpawnUnitStat stat;
		public DurationModifier spawnInterval;

		public SpawnUnitStatModifier(SpawnUnitStat stat)
		{
			this.stat = stat;
			// A DurationModifier, so speed multipliers shorten the time between spawns.
			spawnInterval = new DurationModifier(stat.spawnInterval);
		}
	}

	public class FireElementalStatModifier
	{
		public FireElementalStat stat;
		/// <summary>
		/// A plain LongModifier, so multipliers scale this lifetime up rather than shorten it.
		/// </summary>
		public LongModifier lavaSplashLifetime;

		public FireElementalStatModifier(FireElementalStat stat)
		{
			this.stat = stat;
			lavaSplashLifetime = new LongModifier(stat.lavaSplashLifetime);
		}
	}
}
