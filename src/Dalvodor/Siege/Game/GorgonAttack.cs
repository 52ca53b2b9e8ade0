/*
 * Adds a periodic petrify to a base melee attack: when the stone cooldown has run out and the unit
 * is approaching a target within stone range, it starts a petrify that damages every matching unit
 * in a cone and stuns the eligible ones. activeAttackType tells the overridden start, launch and
 * interrupt hooks which visuals and effects to use, and it returns to Melee when a petrify lands
 * or is interrupted. All other phase handling is passed to base.Attack. Initialize must run first
 * to set the stat, the search flags and the cone.
 */
using System;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Handles the attack functionality of a unit.
	public class GorgonAttack : BaseAttack
	{
		private enum ActiveAttackType
		{
			Melee,
			Petrify
		}

		private GorgonStat gorgonStat;
		private ActiveAttackType activeAttackType;
		/// <summary>
		/// Starts at 0, so the first petrify is available as soon as the unit is approaching a
		/// target.
		/// </summary>
		private long stoneCooldownRemaining;
		/// <summary>
		/// Selects cone victims by object flags only, using stoneTargetSearchFlags.
		/// </summary>
		private Predicate<int> stoneTargetVerificationPredicate;
		private int stoneTargetSearchFlags;
		private ConeSearch coneSearch;

		public GorgonAttack()
			: base()
		{
		}

		public override void Initialize(Unit unit)
		{
			gorgonStat = (GorgonStat)unit.unitStatsModifier.unitStats.titanStat;
			activeAttackType = ActiveAttackType.Melee;
			stoneTargetVerificationPredicate = IsTargetFlagStateValid;
			// Selects the opposing side's flag from the player index, plus the ground flag. The air
			// flag is added only for units that can target air.
			stoneTargetSearchFlags = (unit.unitStatsModifier.unitStats.playerIndex == 0 ? GameConstants.Player1Flag : GameConstants.Player0Flag) | GameConstants.GroundFlag;
			if (gorgonStat.canTargetAir)
			{
				stoneTargetSearchFlags = stoneTargetSearchFlags | GameConstants.AirFlag;
			}
			
			coneSearch = new ConeSearch();
		}

		//Called each simulation frame.
		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			// Reduced on every frame whatever the phase, so the cooldown can run out during melee
			// attacks and go negative.
			stoneCooldownRemaining -= elapsedMilliseconds;
			
			// The petrify is only chosen from ApproachingTarget; once it starts, later phases fail
			// this check and go through base.Attack.
			if (stoneCooldownRemaining <= 0
			    && currentAttackPhase == AttackPhase.ApproachingTarget)
			{				
				// The target is checked for null and life before TargetIsValidForStoneEffect,
				// which would otherwise dereference a missing target.
				if (currentTarget == null ||
				    !currentTarget.Alive)
				{
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					currentAttackPhase = AttackPhase.WaitingForTarget;
					return;
				}

				// The conditions are evaluated in order, so Stop is only called once the target is
				// eligible and within stoneRange.
				if (TargetIsValidForStoneEffect(currentTarget)
				    && SpatialPartition.ValidObjectInRadius(unit.Position, gorgonStat.stoneRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)
				    && unit.unitMovement.Stop(unit))
				{
					activeAttackType = ActiveAttackType.Petrify;
						
					AttackStarted(unit);
					currentAttackElapsedMilliseconds = elapsedMilliseconds;
					currentAttackPhase = AttackPhase.StartingAttack;
					// Returning here skips base.Attack for this frame, so the melee logic cannot
					// also start an attack.
					return;
				}
			}
			
			base.Attack(unit, elapsedMilliseconds);
		}

		//Called when an attack starts.
		protected override void AttackStarted(Unit unit)
		{
			if (activeAttackType == ActiveAttackType.Petrify)
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted(1, currentTarget.unitVisualizer);
			}
			else
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted(0, currentTarget.unitVisualizer);
			}
		}

		//Called when an attack have hit their targets.
		protected override void AttackLaunched(Unit unit)
		{
			if (activeAttackType == ActiveAttackType.Petrify)
			{
				PetrifyUnitsInCone(unit);
				if (unit != null && unit.unitVisualizer != null)
				{
					((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
				}
				
				// The cooldown restarts when the petrify lands, not when it starts.
				stoneCooldownRemaining = gorgonStat.stoneCooldownDuration;
				activeAttackType = GorgonAttack.ActiveAttackType.Melee;
			}
			else
			{
				// A melee hit applies damage through slot 0 to the single current target.
				unit.unitDamage.ApplyDamage(0, unit, currentTarget);
				if (unit != null && unit.unitVisualizer != null)
				{
					((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
				}
			}
		}

		//Called when all the attack animations have ended.
		protected override void AttackFinished(Unit unit)
		{
		}

		//Called when all the attack animations have been interrupted.
		protected override void AttackInterrupted(Unit unit)
		{
			if (activeAttackType == ActiveAttackType.Petrify)
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted(1);
				// A petrify broken off before it lands leaves the next attack a melee one.
				activeAttackType = ActiveAttackType.Melee;
			}
			else
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted(0);
			}
		}

		//Called when a target is killed by the unit.
		public override void KilledEnemy(Unit unit, Unit enemyUnit)
		{
		}
		
		//Called when a unit dies.
		public override void UnitDied(Unit unit, Unit deadUnit)
		{
		}
		
		public override void HandleHealthChange(Unit unit)
		{
		}

		private void PetrifyUnitsInCone(Unit unit)
		{
			// The cone is placed at the unit's position, with stoneRange as its reach, facing the
			// unit's current rotation and limited by the stone cone's minimum and maximum angles.
			coneSearch.SetParameters(unit.Position, gorgonStat.stoneRange, (int)unit.Rotation, gorgonStat.stoneConeMinAngle, gorgonStat.stoneConeMaxAngle);
			
			StoneExplosionDeathStatModifier stoneStat = (StoneExplosionDeathStatModifier)unit.unitStatsModifier.deathStat;
			
			foreach (Unit victim in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(coneSearch, stoneTargetVerificationPredicate))
			{
				// The base damage is raised to the building or titan value where those are higher;
				// with 100 base and 300 against buildings, a building takes 300, and a target that
				// is both takes the highest of the three.
				long damage = stoneStat.explosionDamage;
				
				// Apply explosion damage to the targets hit
				if (victim.unitStatsModifier.lifeStat.isBuilding)
				{
					damage = Math.Max(damage, stoneStat.explosionDamageVsBuilding);
				}
				
				if (victim.unitStatsModifier.lifeStat.isTitan)
				{
					damage = Math.Max(damage, stoneStat.explosionTitanDamage);
				}
				
				// The damage taken is the adjusted damage from AdjustDamageDealt, and it goes to
				// every unit matching the flags, even those that will not be stunned.
				victim.unitLife.TakeDamage(victim, unit.AdjustDamageDealt(damage));
				// This check runs after the damage, so a victim killed by the explosion is not
				// stunned.
				if (TargetIsValidForStoneEffect(victim))
				{
					ApplyPetrifyEffect(unit, victim);
				}
			}
		}

		private bool TargetIsValidForStoneEffect(Unit targetUnit)
		{
			if (!targetUnit.Alive)
			{
				return false;
			}

			// Buildings and titans are excluded unless the stat allows them.
			if (!gorgonStat.canTargetBuildings && targetUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				return false;
			}

			if (!gorgonStat.canTargetTitans && targetUnit.unitStatsModifier.lifeStat.isTitan)
			{
				return false;
			}

			// Any target that has a GorgonStat is never petrified; other special units can be.
			GorgonStat targetGorgonStat = targetUnit.unitStatsModifier.unitStats.titanStat as GorgonStat;
			if (targetGorgonStat != null)
			{
				return false;
			}
			return true;
		}

		public void ApplyPetrifyEffect(Unit fromUnit, Unit toUnit)
		{
			StunEffect existingPetrify = null;

			// If several stun effects carry the petrify id, the last one found is the one
			// refreshed.
			foreach (var unitEffect in toUnit.GetUnitEffects<StunEffect>())
			{
				if (unitEffect.effectId == GameConstants.UnitEffectId.Petrify)
				{
					existingPetrify = unitEffect;
				}
			}

			if (existingPetrify == null)
			{
				StunEffect stunEffect = new StunEffect();
				stunEffect.millisecondsTillEffectExpires = gorgonStat.stoneEffectDuration;
				stunEffect.effectId = GameConstants.UnitEffectId.Petrify;
				toUnit.AddEffect(stunEffect);
			}
			else
			{
				// A unit already petrified has its timer reset to the full duration rather than
				// getting a second effect.
				existingPetrify.millisecondsTillEffectExpires = gorgonStat.stoneEffectDuration;
			}

			// This runs for both new and refreshed petrifies, each time with the full stone
			// duration.
			toUnit.unitVisualizer.HandleForcedMovement(gorgonStat.stoneEffectDuration);
		}

		private bool IsTargetFlagStateValid(int targetObjectFlags)
		{
			return GameConstants.DoesTargetObjectMatchSearchFlags(targetObjectFlags, stoneTargetSearchFlags);
		}
	}
}
