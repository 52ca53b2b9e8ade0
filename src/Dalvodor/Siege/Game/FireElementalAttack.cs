/*
 * Drives a ranged unit with two attack kinds selected by currentAttackIndex: 0 spawns a projectile
 * at a randomly chosen valid unit in range, and 1 is an eruption that stacks stat multipliers on
 * the unit. Attack counts down the empowerment cooldown every frame. While approaching, it prefers
 * the eruption when the cooldown has expired and the step limit is not reached, and otherwise uses
 * the ranged shot. The chosen index then picks the timings used in StartingAttack and
 * FinishingAttack and the hit visual in AttackLaunched. Initialize has to run before Attack,
 * because it creates fireElementalStat, which every later phase reads.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	//Handles the single-target ranged attack of a unit.
	public class FireElementalAttack : IUnitAttack
	{
		//current unit attack target
		public Unit currentTarget { get; private set; }

		//whether the unit is retreating
		public bool retreating { get; set; }
		
		//current attack phase
		public AttackPhase currentAttackPhase { get; private set; }
		
		//elapsed milliseconds since last attack
		private long currentAttackElapsedMilliseconds;

		//whether an optional target search has been scheduled
		private bool optionalTargetSearchScheduled;

		//index of the attack that is currently happening
		private int currentAttackIndex;

		//modifier for the stats of FireElemental
		public FireElementalStatModifier fireElementalStat { get; private set; }

		//current level of empowerment
		private int currentEmpowerLevel;

		//thermal eruption cool down
		private long empowerCooldownRemaining;

		//helper shape to find units in attack range
		private OverlapCircle overlapCirle = new OverlapCircle();

		public FireElementalAttack()
		{
		}

		//Called when unit is created.
		public void Initialize(Unit unit)
		{
			// The unit's titanStat must be a FireElementalStat, or this cast throws.
			fireElementalStat = new FireElementalStatModifier((FireElementalStat)unit.unitStatsModifier.unitStats.titanStat);
			//reset cooldown
			empowerCooldownRemaining = fireElementalStat.stat.empowerCooldown;
		}

		//Called when a new target is found.
		public void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// New targets are accepted only outside an attack; a result that arrives during
			// StartingAttack or FinishingAttack is ignored.
			if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				currentTarget = targetUnit;
				unit.unitMovement.ApproachTarget(unit, currentTarget);
				currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		//Called when an optional target is found.
		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// The flag is cleared before the phase check, so a new optional search can be
			// scheduled even if this result is ignored.
			optionalTargetSearchScheduled = false;
			if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget)
			{
				currentTarget = targetUnit;
				unit.unitMovement.ApproachTarget(unit, currentTarget);
				currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}
		
		//Called each simulation frame.
		public void Attack(Unit unit, long elapsedMilliseconds)
		{
			//reduce cooldown
			empowerCooldownRemaining -= elapsedMilliseconds;
			// The cooldown above has already been reduced for this frame whatever the phase, so it
			// keeps running while the unit waits or attacks.
			switch (currentAttackPhase)
			{
			case AttackPhase.StartTargetSearch:
				{
					// The desired state is checked as well, so a unit about to become immobilized
					// does not start a search either.
					if (unit.unitMovement.MovementState == MovementState.Immobilized || 
					    unit.unitMovement.DesiredMovementState == MovementState.Immobilized)
					{
						break;
					}
					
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
					
					// A lost target sends the unit back to waiting on a fresh search before any
					// attack choice is made.
					if (currentTarget == null ||
					    !currentTarget.Alive)
					{
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
						currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
					
					//check if eruption should start
					if (currentEmpowerLevel < fireElementalStat.stat.maximumEmpowerSteps && empowerCooldownRemaining <= 0 && unit.unitMovement.Stop(unit))
					{
						//start thermal eruption
						currentAttackIndex = 1;
						// The empower level and multipliers are applied when the eruption starts,
						// not when it lands, so an interrupted eruption still counts as a step.
						EmpowerStats(unit);
						((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);
						currentAttackElapsedMilliseconds = elapsedMilliseconds;
						currentAttackPhase = AttackPhase.StartingAttack;
					}
					else if (SpatialPartition.ValidObjectInRadius(unit.Position, (int)((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
					{
						// If Stop failed in the eruption check, it is called again here for the
						// ranged shot; a second failure leaves the phase unchanged for this frame.
						if (unit.unitMovement.Stop(unit))
						{
							currentAttackIndex = 0;
							// This can replace currentTarget with another unit in range, and the
							// start visual then uses that unit.
							ChooseRandomTargetInRange(unit);
							((IUnitAttackVisualizer)unit.unitVisualizer).AttackStarted(currentAttackIndex, currentTarget.unitVisualizer);
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
						}
					}
					else if (!optionalTargetSearchScheduled)
					{
						optionalTargetSearchScheduled = true;
						unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
					}
					break;
				}
			case AttackPhase.StartingAttack:
				{
					// The counter is not reset between StartingAttack and FinishingAttack, so both
					// phase thresholds are measured from the start of the attack.
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					switch (currentAttackIndex)
					{
						case 0:
							{
								//check if lava has spawned
								if (currentAttackElapsedMilliseconds >= (int)((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).durationUntilDamage)
								{
									// The projectile is spawned at the unit's position with attack
									// index 0, and its placed particle lifetime takes the
									// empowered lava lifetime.
									Projectile projectile = unit.gameSimulationContext.projectileFactory.SpawnProjectile(currentAttackIndex, unit, currentTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
									//set lifetime for lava enablement
									projectile.placedParticleSystemDuration = fireElementalStat.lavaSplashLifetime;
									AttackLaunched(unit);
									currentAttackPhase = AttackPhase.FinishingAttack;
								}
							}
							break;
						case 1:
							{
								//check if eruption has spawned
								if(currentAttackElapsedMilliseconds >= fireElementalStat.stat.eruptTimeTillDamage)
								{
									// The eruption spawns nothing here and only plays the hit
									// visual for index 1.
									AttackLaunched(unit);
									currentAttackPhase = AttackPhase.FinishingAttack;
								}
							}
							break;
					}
					break;
				}
			case AttackPhase.FinishingAttack:
				{
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					switch (currentAttackIndex)
					{
						case 0:
							{
								// Because the counter runs on from the wind-up, with
								// durationUntilDamage 400 and attackDuration 1000 the shot ends
								// 600 ms after launch.
								if (currentAttackElapsedMilliseconds >= (int)((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackDuration)
								{
									currentAttackPhase = AttackPhase.ApproachingTarget;
									currentAttackElapsedMilliseconds = 0;
								}
							}
							break;
						case 1:
							{
								if(currentAttackElapsedMilliseconds >= fireElementalStat.stat.eruptAttackDuration)
								{
									// The cooldown restarts only once the eruption is fully
									// finished, so the wait for the next eruption is measured from
									// its end.
									empowerCooldownRemaining = fireElementalStat.stat.empowerCooldown;
									currentAttackPhase = AttackPhase.ApproachingTarget;
									currentAttackElapsedMilliseconds = 0;
								}
							}
							break;
					}
					break;
				}
			}		
		}
		
		//Interrupts all attacks.
		public void InterruptAttacks(Unit unit)
		{
			// The interrupt visual plays only if an attack was under way; the phase is reset in
			// every case, and the elapsed counter is re-seeded when the next attack starts.
			if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack)
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackInterrupted(currentAttackIndex);
			}
			
			currentAttackPhase = AttackPhase.StartTargetSearch;
		}

		//sets up the end of the attack cycle
		protected void AttackLaunched(Unit unit)
		{
			if (currentAttackIndex == 1)
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget(1, currentTarget.unitVisualizer);
			}
			else
			{
				((IUnitAttackVisualizer)unit.unitVisualizer).AttackHitTarget(0, currentTarget.unitVisualizer);
			}

		}

		//increases its stats and swells its size 
		private void EmpowerStats(Unit unit)
		{
			// Each call stacks one more multiplier on each listed stat, so after n eruptions every
			// one of them carries n multipliers.
			currentEmpowerLevel++;
			unit.unitStatsModifier.damageStat.damage.AddMutiplier(fireElementalStat.stat.empowerMultiplier);
			unit.unitStatsModifier.damageStat.damageVsBuilding.AddMutiplier(fireElementalStat.stat.empowerMultiplier);
			unit.unitStatsModifier.damageStat.damageVsTitan.AddMutiplier(fireElementalStat.stat.empowerMultiplier);
			unit.unitStatsModifier.damageStat.splashRadius.AddMutiplier(fireElementalStat.stat.empowerMultiplier);
			fireElementalStat.lavaSplashLifetime.AddMutiplier(fireElementalStat.stat.empowerMultiplier);
		}

		//picks a random unit to explode on
		private void ChooseRandomTargetInRange(Unit unit)
		{
			overlapCirle.centerPoint = unit.Position;
			overlapCirle.shapeRadius = (int)((SingleAttackStatModifier)unit.unitStatsModifier.attackStat).attackRange;
			int count = 0;
			// When the search finds no units, currentTarget keeps its previous value.
			foreach (Unit candidate in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCirle, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate))
			{
				count++;
				// The count-th candidate replaces the current pick when the draw plus one equals
				// count; if the draw is uniform over 0 to count-1, every candidate ends up equally
				// likely in a single pass.
				if (unit.gameSimulationContext.randomSystem.genrand_intToN(count) + 1 == count)
				{
					currentTarget = candidate;
				}
			}
		}

		public void KilledEnemy(Unit unit, Unit enemyUnit)
		{
		}
		
		//Called when a unit dies.
		public void UnitDied(Unit unit, Unit deadUnit)
		{
		}

		public void HandleHealthChange(Unit unit)
		{

		}
	}
}
