/*
 * Turns a unit rule into stats and then into components. The CreateUnit*Stat methods read each
 * component name from the rule and fill the matching field of UnitStats. On a null name they leave
 * the field unset, and on a name they do not know they throw InvalidOperationException. The
 * component methods then build the Unit's parts, mostly from those stat fields, so for each unit
 * the stat methods must run first; attack and damage components are chosen again from the names.
 * Death, spawn and special parts may add intrinsic effects to the unit as well as entries in its
 * death list.
 */
using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Builds a unit's stats and components from its rule: UnitRule.UnitComponents names the part
	/// used for each of life, target, move, attack, damage, face, death, spawn and special (null
	/// for none), and the stats come from UnitRule.Stats[key][level].
	/// </summary>
	public static class UnitBuilder
	{
		private static UnitComponents Components(UnitRule rule)
		{
			// A rule without components gets a fresh UnitComponents, so every switch below reads
			// its defaults instead of failing on null.
			return rule.UnitComponents ?? new UnitComponents();
		}

		private static Exception Unknown(UnitRule rule, string part, string name)
		{
			// Returned rather than thrown, so callers can write throw Unknown(...) in a switch
			// default; the message names the unit id, the part and the name that was not known.
			return new InvalidOperationException(string.Format("Unit {0} names an unknown {1} component: {2}", rule.UnitId, part, name));
		}

		public static void CreateUnitLifeStat(UnitStats unitStats, UnitRule unitRule, int milliMana)
		{
			// milliMana goes only to the life stat; the spatial stat is built from the same rule
			// and stats.
			unitStats.lifeStat = new LifeStat(unitRule, unitStats, milliMana);
			unitStats.spatialStat = new SpatialStat(unitRule, unitStats);
		}

		public static void CreateUnitTargetStat(UnitStats unitStats, UnitRule unitRule)
		{
			// A null name means the unit does no target search, and targetSearchStat stays unset.
			switch (Components(unitRule).Target) {
				case null: break;
				case "FindNearestEnemy": unitStats.targetSearchStat = new TargetSearchStat(unitRule, unitStats); break;
				case "FindNearestEnemyMin": unitStats.targetSearchStat = new MinRangeSearchStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "target", Components(unitRule).Target);
			}
		}

		public static void CreateUnitMoveStat(UnitStats unitStats, UnitRule unitRule)
		{
			// Only this exact name creates a move stat; any other value, including an unknown one,
			// leaves moveStat unset without throwing.
			if (Components(unitRule).Move == "UnitMovement") {
				unitStats.moveStat = new MoveStat(unitRule, unitStats);
			}
		}

		public static void CreateUnitAttackStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch (Components(unitRule).Attack) {
				case null: break;
				// These seven attacks share one stat class; here only the component that
				// CreateUnitAttack picks for the same name tells them apart.
				case "MeleeAttack":
				case "GorgonAttack":
				case "FireElementalAttack":
				case "SapperAttack":
				case "ValkyrieAttack":
				case "TitanKillerAttack":
				case "TentacleAttack":
					unitStats.attackStat = new SingleAttackStat(unitRule, unitStats);
					break;
				case "ContinuousAttack": unitStats.attackStat = new ContinuousAttackStat(unitRule, unitStats); break;
				case "MultipleRangedAttacks": unitStats.attackStat = new MultipleRangedAttackStat(unitRule, unitStats); break;
				case "GyrocopterAttacks": unitStats.attackStat = new GyrocopterAttackStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "attack", Components(unitRule).Attack);
			}
			// The projectile stat depends only on the projectileVelocity key in Stats, not on the
			// attack name, so it is built even when Attack is null.
			if (unitRule.Stats.ContainsKey("projectileVelocity")) {
				unitStats.projectileStat = new ProjectileStat(unitRule, unitStats);
			}
		}

		public static void CreateUnitDamageStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch (Components(unitRule).Damage) {
				case null: break;
				case "SimpleDamage": unitStats.damageStat = new DamageStat(unitRule, unitStats); break;
				case "ScalingDamage": unitStats.damageStat = new ScalingDamageStat(unitRule, unitStats); break;
				case "SplashLineDamage": unitStats.damageStat = new SplashLineDamageStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "damage", Components(unitRule).Damage);
			}
			// Only the velocity key is tested; the duration is then read at the same unit level.
			if (unitRule.Stats.ContainsKey("knockbackVelocity")) {
				unitStats.knockbackStat = new KnockbackStat(UnitStats.Read(unitRule, "knockbackVelocity", unitStats.level), UnitStats.Read(unitRule, "knockbackDuration", unitStats.level));
			}
		}

		public static void CreateUnitFaceStat(UnitStats unitStats, UnitRule unitRule)
		{
			// As with movement, any other name leaves faceStat unset without an error.
			if (Components(unitRule).Face == "UnitFacing") {
				unitStats.faceStat = new FaceStat(unitRule, unitStats);
			}
		}

		public static void CreateUnitDeathStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch (Components(unitRule).Death) {
				case null: break;
				case "ExplosionDeath": unitStats.deathStat = new ExplosionDeathStat(unitRule, unitStats); break;
				case "StoneExplosionDeath": unitStats.deathStat = new StoneExplosionDeathStat(unitRule, unitStats); break;
				case "TriggerDeathRadius": unitStats.deathStat = new TriggerDeathRadiusStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "death", Components(unitRule).Death);
			}
		}

		public static void CreateUnitSpawnStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch (Components(unitRule).Spawn) {
				case null: break;
				case "SpawnUnit": unitStats.spawnStat = new SpawnUnitStat(unitRule, unitStats); break;
				case "RandomSpawnUnit": unitStats.spawnStat = new RandomSpawnUnitStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "spawn", Components(unitRule).Spawn);
			}
		}

		public static void CreateUnitSpecialStat(UnitStats unitStats, UnitRule unitRule)
		{
			switch (Components(unitRule).Special) {
				case null: break;
				case "Gorgon": unitStats.titanStat = new GorgonStat(unitRule, unitStats); break;
				case "FireElemental": unitStats.titanStat = new FireElementalStat(unitRule, unitStats); break;
				case "Sapper": unitStats.titanStat = new SapperStat(unitRule, unitStats); break;
				case "Tentacle": unitStats.titanStat = new TentacleStat(unitRule, unitStats); break;
				case "TitanKiller": unitStats.titanStat = new TitanKillerStat(unitRule, unitStats); break;
				case "Valkyrie": unitStats.titanStat = new ValkyrieStat(unitRule, unitStats); break;
				// Both names share SoulDrainStat; later, CreateUnitSpecial tells them apart by
				// name to choose the effect.
				case "SoulDrainRadius":
				case "HarbingerSpawnAndDie": unitStats.titanStat = new SoulDrainStat(unitRule, unitStats); break;
				default: throw Unknown(unitRule, "special", Components(unitRule).Special);
			}
		}

		public static void CreateUnitLife(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Every unit gets a life part, whatever its rule or stats.
			unit.unitLife = new UnitLife();
		}

		public static void CreateUnitTarget(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Uses the stat built by CreateUnitTargetStat and tests the derived MinRangeSearchStat
			// before the general case; with no stat, unitTarget stays unset.
			if (unitStats.targetSearchStat is MinRangeSearchStat) {
				unit.unitTarget = new FindNearestEnemyMin();
			} else if (unitStats.targetSearchStat != null) {
				unit.unitTarget = new FindNearestEnemy();
			}
		}

		public static void CreateUnitMove(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Every unit gets a movement part; the argument is true when the unit has no move
			// stat.
			unit.unitMovement = new UnitMovement(unitStats.moveStat == null);
		}

		public static void CreateUnitAttack(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Unlike the stat methods, this switch has no default, so a null or unknown name
			// leaves unitAttack unset instead of throwing.
			switch (Components(unitRule).Attack) {
				case "MeleeAttack": unit.unitAttack = new MeleeAttack(); break;
				case "ContinuousAttack": unit.unitAttack = new ContinuousAttack(); break;
				case "GorgonAttack": unit.unitAttack = new GorgonAttack(); break;
				case "FireElementalAttack": unit.unitAttack = new FireElementalAttack(); break;
				case "MultipleRangedAttacks": unit.unitAttack = new MultipleRangedAttacks(); break;
				case "GyrocopterAttacks": unit.unitAttack = new GyrocopterAttacks(); break;
				case "SapperAttack": unit.unitAttack = new SapperAttack(); break;
				case "ValkyrieAttack": unit.unitAttack = new ValkyrieAttack(); break;
				case "TitanKillerAttack": unit.unitAttack = new TitanKillerAttack(); break;
				case "TentacleAttack": unit.unitAttack = new TentacleAttack(); break;
			}
		}

		public static void CreateUnitDamage(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Uses the same names as CreateUnitDamageStat; a null name leaves unitDamage unset.
			switch (Components(unitRule).Damage) {
				case "SimpleDamage": unit.unitDamage = new SimpleDamage(); break;
				case "ScalingDamage": unit.unitDamage = new ScalingDamage(); break;
				case "SplashLineDamage": unit.unitDamage = new SplashLineDamage(); break;
			}
		}

		public static void CreateUnitFace(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			if (unitStats.faceStat != null) {
				unit.unitFacing = new UnitFacing();
			}
		}

		public static void CreateUnitDeath(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// Any death stat, including the trigger and stone kinds, adds the explosion death.
			if (unitStats.deathStat != null) {
				unit.unitDeaths.Add(new ExplosionDeath());
			}
			// A trigger radius death also gets an intrinsic effect on top of the death entry.
			if (unitStats.deathStat is TriggerDeathRadiusStat) {
				unit.AddIntrinsicEffect(new TriggerDeathRadius());
			}
		}

		public static void CreateUnitSpawn(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			if (unitStats.spawnStat != null) {
				// One spawner object is added both as a death and as an intrinsic effect, so both
				// uses act on the same instance and its state.
				var spawner = new UnitSpawner();
				unit.unitDeaths.Add(spawner);
				unit.AddIntrinsicEffect(spawner);
			}
		}

		/// <summary>
		/// The special stats are read by the unit's own attack, so nothing is added here but a soul
		/// gatherer's own effect.
		/// </summary>
		public static void CreateUnitSpecial(Unit unit, UnitRule unitRule, UnitStats unitStats)
		{
			// The as cast gives null for every other titan stat, so only the two soul drain names
			// reach the effect below.
			var soulDrainStat = unitStats.titanStat as SoulDrainStat;
			if (soulDrainStat != null) {
				// The name, not the stat type, picks the effect, because both names produce the
				// same SoulDrainStat.
				unit.AddIntrinsicEffect(Components(unitRule).Special == "HarbingerSpawnAndDie" ? new HarbingerSpawnAndDieEffect() { stat = soulDrainStat } : new SoulDrainRadiusEffect() { stat = soulDrainStat });
			}
		}
	}
}
