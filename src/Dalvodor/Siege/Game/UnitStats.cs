using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// One unit kind's stats for one player at one level, read from UnitRule.Stats[key][level] by
	/// UnitBuilder; each part is null when the unit's rule names no component for it.
	/// </summary>
	public class UnitStats
	{
		public int unitId;
		public int playerIndex;
		public int level;
		public LifeStat lifeStat;
		public SpatialStat spatialStat;
		public TargetSearchStat targetSearchStat;
		public MoveStat moveStat;
		public AttackStat attackStat;
		public ProjectileStat projectileStat;
		public DamageStat damageStat;
		public FaceStat faceStat;
		public ExplosionDeathStat deathStat;
		public SpawnUnitStat spawnStat;
		public TitanStat titanStat;
		public KnockbackStat knockbackStat;

		public static int Read(UnitRule rule, string key, int level)
		{
			return rule.Stats[key][level];
		}

		/// <summary>
		/// For keys most units leave out.
		/// </summary>
		public static int ReadOptional(UnitRule rule, string key, int level, int defaultValue)
		{
			return rule.Stats.ContainsKey(key) ? rule.Stats[key][level] : defaultValue;
		}
	}

	public class LifeStat
	{
		public long maxHealth;
		public readonly bool isBuilding;
		public readonly bool isCastle;
		public readonly bool isTower;
		public readonly bool isTitan;
		public readonly bool isFlying;
		// Time a newly cast unit waits, untargetable, before it acts.
		public readonly long deployDuration;
		// The mana the unit is worth: its card's cost shared among the units it spawns.
		public readonly long milliManaValue;

		public LifeStat(UnitRule rule, UnitStats stats, int milliManaValue)
		{
			maxHealth = UnitStats.Read(rule, "maxHealth", stats.level);
			isBuilding = UnitStats.ReadOptional(rule, "isBuilding", stats.level, 0) != 0;
			isCastle = UnitStats.ReadOptional(rule, "isCastle", stats.level, 0) != 0;
			isTower = UnitStats.ReadOptional(rule, "isTower", stats.level, 0) != 0;
			isTitan = UnitStats.ReadOptional(rule, "isTitan", stats.level, 0) != 0;
			isFlying = UnitStats.ReadOptional(rule, "isFlying", stats.level, 0) != 0;
			deployDuration = UnitStats.ReadOptional(rule, "deployDuration", stats.level, 0);
			this.milliManaValue = milliManaValue;
		}
	}

	public class SpatialStat
	{
		public readonly long unitRadius;

		public SpatialStat(UnitRule rule, UnitStats stats)
		{
			unitRadius = UnitStats.Read(rule, "unitRadius", stats.level);
		}
	}

	public class TargetSearchStat
	{
		public readonly long targetSearchRadius;
		public readonly bool targetsGround;
		public readonly bool targetsAir;

		public TargetSearchStat(UnitRule rule, UnitStats stats)
		{
			targetSearchRadius = UnitStats.Read(rule, "targetSearchRadius", stats.level);
			targetsGround = UnitStats.ReadOptional(rule, "targetsGround", stats.level, 1) != 0;
			targetsAir = UnitStats.ReadOptional(rule, "targetsAir", stats.level, 0) != 0;
		}
	}

	/// <summary>
	/// A search that skips targets nearer than a minimum radius (a unit that cannot fire close by).
	/// </summary>
	public class MinRangeSearchStat : TargetSearchStat
	{
		public readonly long minimumSearchRadius;

		public MinRangeSearchStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			minimumSearchRadius = UnitStats.Read(rule, "minimumSearchRadius", stats.level);
		}
	}

	public class MoveStat
	{
		public readonly long moveSpeed;
		public readonly int avoidancePriority;

		public MoveStat(UnitRule rule, UnitStats stats)
		{
			moveSpeed = UnitStats.Read(rule, "moveSpeed", stats.level);
			avoidancePriority = UnitStats.ReadOptional(rule, "avoidancePriority", stats.level, 0);
		}
	}

	public class FaceStat
	{
		// Milli-degrees per second; 0 turns at once.
		public readonly long turnSpeed;

		public FaceStat(UnitRule rule, UnitStats stats)
		{
			turnSpeed = UnitStats.ReadOptional(rule, "turnSpeed", stats.level, 0);
		}
	}

	public abstract class AttackStat
	{
	}

	public class SingleAttackStat : AttackStat
	{
		public readonly long attackRange;
		public readonly long durationUntilDamage;
		public readonly long attackDuration;

		public SingleAttackStat(UnitRule rule, UnitStats stats)
		{
			attackRange = UnitStats.Read(rule, "attackRange", stats.level);
			durationUntilDamage = UnitStats.Read(rule, "durationUntilDamage", stats.level);
			attackDuration = UnitStats.Read(rule, "attackDuration", stats.level);
		}
	}

	public class ContinuousAttackStat : SingleAttackStat
	{
		public readonly long attackBreakRange;
		public readonly long firstAttackDelayDuration;

		public ContinuousAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			attackBreakRange = UnitStats.Read(rule, "attackBreakRange", stats.level);
			firstAttackDelayDuration = UnitStats.ReadOptional(rule, "firstAttackDelayDuration", stats.level, 0);
		}
	}

	public class MultipleRangedAttackStat : SingleAttackStat
	{
		public readonly int numberOfAttacks;

		public MultipleRangedAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			numberOfAttacks = UnitStats.ReadOptional(rule, "numberOfAttacks", stats.level, 1);
		}
	}

	public class GyrocopterAttackStat : MultipleRangedAttackStat
	{
		public readonly long missileLaunchDelay;
		public readonly Vector2Fixed[] attackPositionOffsets;

		/// <summary>
		/// The launch offsets are listed per attack, not per level: attackPositionOffsetsX[i] and
		/// attackPositionOffsetsY[i] for attack i.
		/// </summary>
		public GyrocopterAttackStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			missileLaunchDelay = UnitStats.Read(rule, "missileLaunchDelay", stats.level);
			attackPositionOffsets = new Vector2Fixed[numberOfAttacks];
			for (int i = 0; i < numberOfAttacks; i++) {
				attackPositionOffsets[i] = new Vector2Fixed(rule.Stats["attackPositionOffsetsX"][i], rule.Stats["attackPositionOffsetsY"][i]);
			}
		}
	}

	public class ProjectileStat
	{
		// Milli-units per second; 0 hits at once.
		public readonly long projectileVelocity;

		public ProjectileStat(UnitRule rule, UnitStats stats)
		{
			projectileVelocity = UnitStats.Read(rule, "projectileVelocity", stats.level);
		}
	}

	/// <summary>
	/// Damage of one hit: against troops, buildings and titans, and the splash radius around the
	/// target (0 for a single target).
	/// </summary>
	public class DamageStat
	{
		public readonly long damage;
		public readonly long damageVsBuilding;
		public readonly long damageVsTitan;
		public readonly int splashRadius;

		public DamageStat(UnitRule rule, UnitStats stats)
		{
			damage = UnitStats.Read(rule, "damage", stats.level);
			damageVsBuilding = UnitStats.ReadOptional(rule, "damageVsBuilding", stats.level, (int)damage);
			damageVsTitan = UnitStats.ReadOptional(rule, "damageVsTitan", stats.level, (int)damage);
			splashRadius = UnitStats.ReadOptional(rule, "splashRadius", stats.level, 0);
		}

		public DamageStat(long damage, long damageVsBuilding, long damageVsTitan, int splashRadius)
		{
			this.damage = damage;
			this.damageVsBuilding = damageVsBuilding;
			this.damageVsTitan = damageVsTitan;
			this.splashRadius = splashRadius;
		}
	}

	/// <summary>
	/// Knockback a hit gives: milli-units per second for a time in ms.
	/// </summary>
	public class KnockbackStat
	{
		public readonly int knockbackVelocity;
		public readonly int knockbackDuration;

		public KnockbackStat(int knockbackVelocity, int knockbackDuration)
		{
			this.knockbackVelocity = knockbackVelocity;
			this.knockbackDuration = knockbackDuration;
		}
	}

	/// <summary>
	/// Damage dealt around the unit when it dies.
	/// </summary>
	public class ExplosionDeathStat
	{
		public readonly long explosionRadius;
		public readonly long explosionDamage;
		public readonly long explosionDamageVsBuilding;
		public readonly long explosionTitanDamage;

		public ExplosionDeathStat(UnitRule rule, UnitStats stats)
		{
			explosionRadius = UnitStats.Read(rule, "explosionRadius", stats.level);
			explosionDamage = UnitStats.Read(rule, "explosionDamage", stats.level);
			explosionDamageVsBuilding = UnitStats.Read(rule, "explosionDamageVsBuilding", stats.level);
			explosionTitanDamage = UnitStats.Read(rule, "explosionTitanDamage", stats.level);
		}
	}

	/// <summary>
	/// The gorgon's stone gaze damage, kept with the death explosion values.
	/// </summary>
	public class StoneExplosionDeathStat : ExplosionDeathStat
	{
		public StoneExplosionDeathStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
		}
	}

	/// <summary>
	/// Units this unit spawns, spawnCount at a time: on its death when spawnInterval is 0, else
	/// every spawnInterval ms.
	/// </summary>
	public class SpawnUnitStat
	{
		public readonly int spawnUnitId;
		public readonly int spawnedUnitLevel;
		public readonly int spawnMilliManaPerUnit;
		public readonly int spawnCount;
		public readonly long spawnInterval;
		public UnitStats spawnedUnitStats;

		public SpawnUnitStat(UnitRule rule, UnitStats stats)
		{
			spawnUnitId = rule.SpawnsUnit;
			spawnedUnitLevel = UnitStats.ReadOptional(rule, "spawnedUnitLevel", stats.level, stats.level);
			spawnMilliManaPerUnit = UnitStats.ReadOptional(rule, "spawnMilliManaPerUnit", stats.level, 0);
			spawnCount = UnitStats.Read(rule, "spawnCount", stats.level);
			spawnInterval = UnitStats.ReadOptional(rule, "spawnInterval", stats.level, 0);
		}
	}

	/// <summary>
	/// Base of the stats a special unit's own behaviour reads.
	/// </summary>
	public class TitanStat
	{
	}

	public class GorgonStat : TitanStat
	{
		public readonly bool canTargetAir;
		public readonly bool canTargetBuildings;
		public readonly bool canTargetTitans;
		public readonly long stoneRange;
		public readonly int stoneConeMinAngle;
		public readonly int stoneConeMaxAngle;
		public readonly long stoneCooldownDuration;
		public readonly long stoneEffectDuration;

		public GorgonStat(UnitRule rule, UnitStats stats)
		{
			canTargetAir = UnitStats.Read(rule, "canTargetAir", stats.level) != 0;
			canTargetBuildings = UnitStats.Read(rule, "canTargetBuildings", stats.level) != 0;
			canTargetTitans = UnitStats.Read(rule, "canTargetTitans", stats.level) != 0;
			stoneRange = UnitStats.Read(rule, "stoneRange", stats.level);
			stoneConeMinAngle = UnitStats.Read(rule, "stoneConeMinAngle", stats.level);
			stoneConeMaxAngle = UnitStats.Read(rule, "stoneConeMaxAngle", stats.level);
			stoneCooldownDuration = UnitStats.Read(rule, "stoneCooldownDuration", stats.level);
			stoneEffectDuration = UnitStats.Read(rule, "stoneEffectDuration", stats.level);
		}
	}

	public class FireElementalStat : TitanStat
	{
		public readonly long empowerCooldown;
		public readonly long empowerMultiplier;
		public readonly long eruptAttackDuration;
		public readonly long eruptTimeTillDamage;
		public readonly int maximumEmpowerSteps;
		public readonly long lavaSplashLifetime;

		public FireElementalStat(UnitRule rule, UnitStats stats)
		{
			empowerCooldown = UnitStats.Read(rule, "empowerCooldown", stats.level);
			empowerMultiplier = UnitStats.Read(rule, "empowerMultiplier", stats.level);
			eruptAttackDuration = UnitStats.Read(rule, "eruptAttackDuration", stats.level);
			eruptTimeTillDamage = UnitStats.Read(rule, "eruptTimeTillDamage", stats.level);
			maximumEmpowerSteps = UnitStats.Read(rule, "maximumEmpowerSteps", stats.level);
			lavaSplashLifetime = UnitStats.Read(rule, "lavaSplashLifetime", stats.level);
		}
	}

	/// <summary>
	/// Whom the corruption aura may hurt: living units that are not buildings.
	/// </summary>
	public class CorruptedDamageStat
	{
		public static bool IsTargetCorruptionUnitValid(Unit unit)
		{
			return unit.Alive && !unit.unitStatsModifier.lifeStat.isBuilding;
		}
	}
}
