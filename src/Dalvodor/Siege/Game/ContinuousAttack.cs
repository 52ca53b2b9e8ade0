/*
 * Runs a per-frame state machine for a melee attack that, once in range, keeps dealing damage
 * ticks for as long as its target stays alive and within a break range. Attack takes the unit
 * through search, waiting, approach, a wind-up until the first damage, and then a repeating tick
 * phase. The approach phase checks the target against attackRange, but the tick phase checks it
 * against attackBreakRange, so the distance that starts an attack and the distance that ends it
 * can differ. Whenever the attack ends, both elapsed counters are zeroed together so the next
 * cycle starts clean.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Handles the attack functionality of a unit.
	public class ContinuousAttack : MeleeAttack
	{
		//elapsed milliseconds since the last damage tick
		private long currentTickElapsedMilliseconds;
		
		public ContinuousAttack()
		{
		}
		
		//Called each simulation frame.
		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			switch (currentAttackPhase)
			{
				case AttackPhase.StartTargetSearch:
					{
						// An immobilized unit stays in StartTargetSearch and retries on every
						// frame until it can move again.
						if (unit.unitMovement.MovementState == MovementState.Immobilized)
						{
							break;
						}
						
						// Search index 0 is used because this attack has a single target slot.
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
						currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
				case AttackPhase.WaitingForTarget:
					{
						break;
					}
				case AttackPhase.ApproachingTarget:
					{
						if (repositioning)
						{
							// Repositioning lasts 500 ms of accumulated frame time, after which
							// the approach toward the current target is issued again and tracking
							// restarts.
							currentApproachElapsedMilliseconds += elapsedMilliseconds;
							if (currentApproachElapsedMilliseconds >= 500)
							{
								repositioning = false;
								currentApproachElapsedMilliseconds = 0;

								if (currentTarget != null)
								{
									unit.unitMovement.ApproachTarget(unit, currentTarget);
									StartApproachTracking(unit);
								}
							}
						}
						
						// Until the first-attack delay has been used up, the rest of this phase is
						// skipped, including the alive and range checks; once
						// firstAttackDelayComplete is set, this block no longer runs.
						if ((int)((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).firstAttackDelayDuration > 0 && !firstAttackDelayComplete)
						{
							firstAttackElapsedMilliseconds += elapsedMilliseconds;
							if (firstAttackElapsedMilliseconds >= (int)((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).firstAttackDelayDuration)
							{
								firstAttackDelayComplete = true;
							}
							break;
						}
						
						if (currentTarget == null ||
							!currentTarget.Alive)
						{
							unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
							currentAttackPhase = AttackPhase.WaitingForTarget;
							break;
						}
						
						// Starting an attack needs the target within attackRange and passing the
						// search predicate.
						if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
						{
							// If Stop fails, the phase stays ApproachingTarget and the range check
							// runs again next frame.
							if (unit.unitMovement.Stop(unit))
							{
								AttackStarted(unit);
								// The counter is seeded with this frame's time so the frame that
								// starts the attack already counts toward the wind-up.
								currentAttackElapsedMilliseconds = elapsedMilliseconds;
								currentAttackPhase = AttackPhase.StartingAttack;
							}
						}
						else
						{
							CheckApproachTracking(unit, elapsedMilliseconds);
							
							// Only one optional search is scheduled at a time; the flag keeps
							// later frames from queueing more.
							if (!optionalTargetSearchScheduled)
							{
								optionalTargetSearchScheduled = true;
								unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
							}
						}
						break;
					}
				case AttackPhase.StartingAttack:
					{
						currentAttackElapsedMilliseconds += elapsedMilliseconds;
						if (currentAttackElapsedMilliseconds >= (int)((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage)
						{
							// The overshoot past the wind-up becomes the start of the tick
							// counter; with durationUntilDamage 300 and 320 ms elapsed, the first
							// tick lands and the counter starts at 20, so the next tick comes 20
							// ms early to keep the interval.
							currentTickElapsedMilliseconds = currentAttackElapsedMilliseconds - (int)((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage;
							AttackLaunched(unit);
							currentAttackPhase = AttackPhase.FinishingAttack;
						}
						break;
					}
				case AttackPhase.FinishingAttack:
					{
						// A dead or missing target ends the continuous attack and goes straight
						// back to waiting for a new search result.
						if (currentTarget == null ||
							!currentTarget.Alive)
						{
							AttackFinished(unit);
							unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
							
							currentAttackPhase = AttackPhase.WaitingForTarget;
							currentAttackElapsedMilliseconds = 0;
							currentTickElapsedMilliseconds = 0;
							break;
						}
						
						if (SpatialPartition.ValidObjectInRadius(unit.Position, ((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).attackBreakRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
						{
							if (unit.unitMovement.Stop(unit))
							{
								currentAttackElapsedMilliseconds += elapsedMilliseconds;
								currentTickElapsedMilliseconds += elapsedMilliseconds;
								
								DurationModifier attackTickTime = ((ContinuousAttackStatModifier)unit.unitStatsModifier.attackStat).attackDuration;
								// At most one tick fires per frame; with attackDuration 250, a
								// counter at 240 plus a 30 ms frame reaches 270, fires, and keeps
								// 20.
								if (currentTickElapsedMilliseconds >= (int)attackTickTime)
								{
									AttackLaunched(unit);
									currentTickElapsedMilliseconds -= (int)attackTickTime;
								}
							}
							else
							{
								// If the unit cannot be held still, the attack is dropped and a
								// full target search is scheduled.
								AttackFinished(unit);
								unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
								
								currentAttackPhase = AttackPhase.WaitingForTarget;
								currentAttackElapsedMilliseconds = 0;
								currentTickElapsedMilliseconds = 0;
							}
						}
						else
						{
							// The target has left the break range, so the attack ends and the unit
							// goes back to approaching the same target rather than searching anew.
							AttackFinished(unit);

							CheckApproachTracking(unit, elapsedMilliseconds);

							if (!optionalTargetSearchScheduled)
							{
								optionalTargetSearchScheduled = true;
								unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
							}
							
							currentAttackElapsedMilliseconds = 0;
							currentTickElapsedMilliseconds = 0;
							currentAttackPhase = AttackPhase.ApproachingTarget;
						}
						break;
					}
			}		
		}
	}
}
