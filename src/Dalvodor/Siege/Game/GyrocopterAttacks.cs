/*
 * Coordinates several ranged sub-attacks that share one phase cycle: slot 0 of attackerStatuses
 * decides the phase, movement, range checks and restarts, and the other slots follow its lead.
 * Each slot receives its own target from the search index equal to its position, and
 * VerifyTargetObject keeps two slots from holding the same non-building unit. Once slot 0 is in
 * range and stopped, every slot winds up together and then fires its missile on a stagger, the
 * highest slot first. After slot 0's full attack duration, every slot returns to searching, so
 * each cycle picks its targets again.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Handles the attack functionality of a unit that can use multiple attacks.
	public class GyrocopterAttacks : MultipleRangedAttacks
	{
		public GyrocopterAttacks()
			: base()
		{
		}
		
		//The unit's current attack target of the first attack.
		public override Unit currentTarget
		{
			get
			{
				// The single-target property maps onto slot 0, which is the slot movement follows.
				return attackerStatuses[0].currentAttackTarget;
			}
			set
			{
				attackerStatuses[0].currentAttackTarget = value;
			}
		}

		//Called each simulation frame.
		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			GyrocopterAttackStatModifier gyrocopterAttackStat = (GyrocopterAttackStatModifier)unit.unitStatsModifier.attackStat;
			// Only slot 0's phase is switched on; the other slots' phases are set alongside it but
			// never drive the flow.
			switch (attackerStatuses[0].currentAttackPhase)
			{
				case AttackPhase.StartTargetSearch:
					{
						if (unit.unitMovement.MovementState == MovementState.Immobilized || 
						    unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
						{
							break;
						}
						
						// Targets are cleared before the new searches so the duplicate check does
						// not reject units chosen in the previous cycle.
						ClearAttackTargets(gyrocopterAttackStat);
						for(int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
						{
							unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
							attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
						}						
						break;
					}
				case AttackPhase.WaitingForTarget:
					{
						break;
					}
				case AttackPhase.ApproachingTarget:
					{
						// Losing slot 0's target restarts the search for every slot, even those
						// whose targets are still valid.
						if (attackerStatuses[0].currentAttackTarget == null ||
						    !attackerStatuses[0].currentAttackTarget.Alive)
						{
							ClearAttackTargets(gyrocopterAttackStat);
							for(int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
							{
								unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
								attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;
							}
						}
						else if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)gyrocopterAttackStat.attackRange, attackerStatuses[0].currentAttackTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
						{
							// If Stop fails, nothing changes and the range check repeats next
							// frame.
							if (unit.unitMovement.Stop(unit))
							{
								for(int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
								{
									// A slot with no target still enters StartingAttack but gets
									// no start visual, and it will not fire.
									if (attackerStatuses[i].currentAttackTarget != null)
									{
										((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted(i, attackerStatuses[i].currentAttackTarget.unitVisualizer);
									}

									attackerStatuses[i].currentAttackPhase = AttackPhase.StartingAttack;
									attackerStatuses[i].currentAttackElapsedMilliseconds = elapsedMilliseconds;
								}
							}
						}
						else
						{
							// With slot 0's target out of range, every slot searches again; moving
							// toward a target is handled by TargetFound.
							ClearAttackTargets(gyrocopterAttackStat);
							for(int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
							{
								unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
								attackerStatuses[i].currentAttackPhase = AttackPhase.WaitingForTarget;		
							}
						}
						break;
					}
				case AttackPhase.StartingAttack:
					{						
						for (int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
						{
							attackerStatuses[i].currentAttackElapsedMilliseconds += elapsedMilliseconds;
							
							// Slot i fires after durationUntilDamage plus (numberOfAttacks - 1 -
							// i) launch delays; with 3 slots, 500 and 100, slot 2 fires at 500,
							// slot 1 at 600 and slot 0 at 700. The phase check makes each slot
							// fire once, and the group leaves this phase only when slot 0 fires
							// last.
							if (attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack 
							    && attackerStatuses[i].currentAttackElapsedMilliseconds >= 
							    (int)gyrocopterAttackStat.durationUntilDamage 
							    + (gyrocopterAttackStat.numberOfAttacks - 1 - i) * (int)gyrocopterAttackStat.missileLaunchDelay)
							{
								// Fire off the projectile from the unit's location and send it to the target
								if(attackerStatuses[i].currentAttackTarget != null && 
								   SpatialPartition.ValidObjectInRadius(unit.Position, (int)gyrocopterAttackStat.attackRange, attackerStatuses[i].currentAttackTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
								{
									int angle = (int)(unit.Rotation / 1000);
									// Each slot launches from the unit's position plus its own
									// offset, with X scaled by the sine and Y by the cosine of the
									// facing angle.
									unit.gameSimulationContext.projectileFactory.SpawnProjectile(i, unit, attackerStatuses[i].currentAttackTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position + new Vector2Fixed(Trig.Sin(angle) * gyrocopterAttackStat.attackPositionOffsets[i].X / 1000, Trig.Cos(angle) * gyrocopterAttackStat.attackPositionOffsets[i].Y / 1000));
								}
								
								attackerStatuses[i].currentAttackPhase = AttackPhase.FinishingAttack;
							}
						}

						break;
					}
				case AttackPhase.FinishingAttack:
					{
						attackerStatuses[0].currentAttackElapsedMilliseconds += elapsedMilliseconds;
						// Slot 0's counter has been running since the wind-up, so attackDuration
						// is measured from the start of the attack.
						if (attackerStatuses[0].currentAttackElapsedMilliseconds >= (int)gyrocopterAttackStat.attackDuration)
						{
							for(int i = 0; i < gyrocopterAttackStat.numberOfAttacks; i++)
							{
								attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
								attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
							}
						}
						break;
					}
			}
		}
		
		private void ClearAttackTargets(GyrocopterAttackStatModifier modifier)
		{
			// Only the first numberOfAttacks slots are cleared.
			for(int i = 0; i < modifier.numberOfAttacks; i++)
			{
				attackerStatuses[i].currentAttackTarget = null;
			}
		}
		
		//Called when a new target is found.
		//@param targetIndex which attack this new target is for
		public override void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// A slot accepts a result only outside an attack; results arriving mid-attack are
			// dropped.
			if (attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.StartTargetSearch
			    || attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.WaitingForTarget
			    || attackerStatuses[targetIndex].currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				attackerStatuses[targetIndex].currentAttackTarget = targetUnit;
				attackerStatuses[targetIndex].currentAttackPhase = AttackPhase.ApproachingTarget;
				
				// Only slot 0 moves the unit, and only when its new target is not already in
				// range.
				if (targetIndex == 0
				    && !SpatialPartition.ValidObjectInRadius(unit.Position, (int)((GyrocopterAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, attackerStatuses[0].currentAttackTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
				{
					unit.unitMovement.ApproachTarget(unit, currentTarget);
				}
			}
		}
		
		//Validates that the spatial object is a valid target given the current search state.
		//@param spatialObject object we are validating as a possible target
		public override bool VerifyTargetObject(ISpatialObject spatialObject)
		{
			Unit targetUnit = (Unit)spatialObject;
			// Buildings may be shared by any number of slots.
			if (targetUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				return true;
			}
			
			// A unit already held by any slot is rejected, so each slot normally gets a different
			// unit.
			for (int i = 0; i < attackerStatuses.Length; i++)
			{
				if (attackerStatuses[i].currentAttackTarget == targetUnit)
				{
					return false;
				}
			}
			
			return true;
		}
		
		//Validate target after all other attacks have searched for targets. Performs second pass validation
		public bool VerifyTargetObjectSecondPass(ISpatialObject spatialObject)
		{
			Unit targetUnit = (Unit)spatialObject;
			if (targetUnit.unitStatsModifier.lifeStat.isBuilding)
			{
				return true;
			}
			
			for (int i = 0; i < attackerStatuses.Length; i++)
			{
				// This pass also allows titans to be shared between slots, while other units held
				// by any slot are still rejected.
				if (attackerStatuses[i].currentAttackTarget == targetUnit
				    && !targetUnit.unitStatsModifier.lifeStat.isTitan)
				{
					return false;
				}
			}
			
			return true;
		}
	}
}
