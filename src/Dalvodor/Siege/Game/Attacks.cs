/*
 * Unit attack state machines, stepped once per simulation update through Attack. BaseAttack moves
 * through one phase at a time: it schedules a target search, waits for the search limiter to
 * answer through TargetFound, approaches and stops in range, winds up, strikes, recovers, then
 * checks the same target again. Subclasses supply what happens at start, strike, finish and
 * interruption. MultipleRangedAttacks runs the same phases for each launcher in its own status
 * slot and also serves as a target filter. SapperAttack swaps the wind-up for a steered flight
 * that ends in the unit's death, and InterruptAttacks sends every machine back to
 * StartTargetSearch.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// WaitingForTarget is left only when TargetFound is called, and FinishingAttack leads back to
	/// ApproachingTarget, not to a new search.
	/// </summary>
	public enum AttackPhase
	{
		StartTargetSearch,
		WaitingForTarget,
		ApproachingTarget,
		StartingAttack,
		FinishingAttack
	}

	/// <summary>
	/// The attack cycle of a single-target unit: search, approach until in range, wind up
	/// (durationUntilDamage), strike, recover (attackDuration), then check the target again. A unit
	/// that stops gaining on its target steps aside for a moment.
	/// </summary>
	public abstract class BaseAttack : IUnitAttack
	{
		public AttackPhase currentAttackPhase { get; set; }
		public virtual Unit currentTarget { get; protected set; }
		public bool retreating { get; set; }
		/// <summary>
		/// Counts time since the attack began and is not reset at the strike, so recovery is
		/// measured from the start of the attack, not from the hit.
		/// </summary>
		public long currentAttackElapsedMilliseconds;

		/// <summary>
		/// Set while an optional search is outstanding, so approaching schedules at most one at a
		/// time. OptionalTargetFound clears it.
		/// </summary>
		protected bool optionalTargetSearchScheduled;
		/// <summary>
		/// True while the unit walks to the sidestep point chosen by CheckApproachTracking. During
		/// that time it neither re-approaches its target nor takes optional results.
		/// </summary>
		protected bool repositioning;
		/// <summary>
		/// Grows only while repositioning is set; it times the 500 ms sidestep.
		/// </summary>
		protected long currentApproachElapsedMilliseconds;
		protected bool firstAttackDelayComplete;
		protected long firstAttackElapsedMilliseconds;

		/// <summary>
		/// Time since the last progress check, and the distance to the target at that check.
		/// StartApproachTracking resets both.
		/// </summary>
		private long approachCheckElapsedMilliseconds;
		private long lastApproachDistance;

		public virtual void Initialize(Unit unit)
		{
		}

		public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// Only phases before an attack accept a result, so a search answer arriving mid-swing
			// cannot change the target being hit.
			if (currentAttackPhase == AttackPhase.StartTargetSearch || currentAttackPhase == AttackPhase.WaitingForTarget || currentAttackPhase == AttackPhase.ApproachingTarget) {
				bool newTarget = targetUnit != currentTarget;
				currentTarget = targetUnit;
				// Movement is re-aimed even at the same target, but tracking restarts only for a
				// new one, so a repeated answer does not reset the progress baseline.
				unit.unitMovement.ApproachTarget(unit, targetUnit);
				if (newTarget) {
					StartApproachTracking(unit);
				}
				currentAttackPhase = AttackPhase.ApproachingTarget;
			}
		}

		public virtual void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// Cleared even when the result is ignored, so the next approach update may schedule
			// another optional search.
			optionalTargetSearchScheduled = false;
			// While stepping aside, optional results are dropped so the sidestep is not undone at
			// once.
			if (!repositioning) {
				TargetFound(unit, targetIndex, targetUnit);
			}
		}

		public virtual void Attack(Unit unit, long elapsedMilliseconds)
		{
			// The cast throws unless the unit's attack stat is a SingleAttackStatModifier.
			SingleAttackStatModifier attackStat = (SingleAttackStatModifier)unit.unitStatsModifier.attackStat;
			switch (currentAttackPhase) {
				case AttackPhase.StartTargetSearch:
					// An immobilized unit stays in this phase and tries again on each update.
					if (unit.unitMovement.MovementState == MovementState.Immobilized) {
						break;
					}
					// Index 0 is the only target slot. The answer arrives later through
					// TargetFound, and until then WaitingForTarget does nothing.
					unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
					currentAttackPhase = AttackPhase.WaitingForTarget;
					break;
				case AttackPhase.WaitingForTarget:
					break;
				case AttackPhase.ApproachingTarget:
					// After 500 ms of stepping aside the unit turns back to its target with a
					// fresh progress baseline.
					if (repositioning) {
						currentApproachElapsedMilliseconds += elapsedMilliseconds;
						if (currentApproachElapsedMilliseconds >= 500) {
							repositioning = false;
							currentApproachElapsedMilliseconds = 0;
							if (currentTarget != null) {
								unit.unitMovement.ApproachTarget(unit, currentTarget);
								StartApproachTracking(unit);
							}
						}
					}
					// A missing or dead target sends the unit back to searching, with no
					// interruption callback.
					if (currentTarget == null || !currentTarget.Alive) {
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, 0);
						currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					}
					// In range means the target passes the unit's verification predicate within
					// attackRange of its position.
					if (SpatialPartition.ValidObjectInRadius(unit.Position, attackStat.attackRange, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
						// The attack starts only on an update where Stop succeeds; otherwise the
						// unit stays approaching and tries again.
						if (unit.unitMovement.Stop(unit)) {
							AttackStarted(unit);
							// Seeding the timer with this update's time counts the current frame.
							// Example: with 50 ms frames and durationUntilDamage 300, the timer
							// goes 50, 100, 150, 200, 250, 300, so the strike comes on the fifth
							// update after this one.
							currentAttackElapsedMilliseconds = elapsedMilliseconds;
							currentAttackPhase = AttackPhase.StartingAttack;
						}
					} else {
						// While stepping aside the unit keeps heading for its sidestep point
						// instead of the target.
						if (!repositioning) {
							unit.unitMovement.ApproachTarget(unit, currentTarget);
						}
						// Progress is measured only while the target is out of range.
						CheckApproachTracking(unit, elapsedMilliseconds);
						if (!optionalTargetSearchScheduled) {
							optionalTargetSearchScheduled = true;
							unit.gameSimulationContext.targetSearchLimiter.ScheduleOptionalTargetSearch(unit, 0);
						}
					}
					break;
				case AttackPhase.StartingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// Only one phase advances per update, even when a long frame has also passed
					// attackDuration.
					if (currentAttackElapsedMilliseconds >= attackStat.durationUntilDamage) {
						AttackLaunched(unit);
						currentAttackPhase = AttackPhase.FinishingAttack;
					}
					break;
				case AttackPhase.FinishingAttack:
					currentAttackElapsedMilliseconds += elapsedMilliseconds;
					// attackDuration counts from the attack start, so with durationUntilDamage 400
					// and attackDuration 1000 recovery lasts 600 ms, or less if a frame
					// overshoots.
					if (currentAttackElapsedMilliseconds >= attackStat.attackDuration) {
						AttackFinished(unit);
						currentAttackElapsedMilliseconds = 0;
						// The same target is checked again and struck again if it is still alive
						// and in range.
						currentAttackPhase = AttackPhase.ApproachingTarget;
					}
					break;
			}
		}

		public virtual void InterruptAttacks(Unit unit)
		{
			// Only an attack in wind-up or recovery is reported as interrupted; the reset below
			// applies in every phase.
			if (currentAttackPhase == AttackPhase.StartingAttack || currentAttackPhase == AttackPhase.FinishingAttack) {
				AttackInterrupted(unit);
			}
			currentAttackElapsedMilliseconds = 0;
			// currentTarget is kept, but the next update schedules a fresh search whose answer may
			// replace it.
			currentAttackPhase = AttackPhase.StartTargetSearch;
		}

		public virtual void KilledEnemy(Unit unit, Unit enemyUnit)
		{
		}

		public virtual void UnitDied(Unit unit, Unit deadUnit)
		{
		}

		public virtual void HandleHealthChange(Unit unit)
		{
		}

		/// <summary>
		/// Hooks called by Attack: AttackStarted when the unit stops in range, AttackLaunched once
		/// when the wind-up ends, AttackFinished when recovery ends, and AttackInterrupted from
		/// InterruptAttacks during either of those.
		/// </summary>
		protected abstract void AttackStarted(Unit unit);
		protected abstract void AttackLaunched(Unit unit);
		protected abstract void AttackFinished(Unit unit);
		protected abstract void AttackInterrupted(Unit unit);

		protected void StartApproachTracking(Unit unit)
		{
			approachCheckElapsedMilliseconds = 0;
			// With no target the baseline is 0.
			lastApproachDistance = currentTarget == null ? 0 : (currentTarget.Position - unit.Position).Length;
		}

		/// <summary>
		/// Every check interval: a unit that gained too little on its target (blocked by others)
		/// steps aside, to the side its id picks, for the next 500 ms.
		/// </summary>
		protected void CheckApproachTracking(Unit unit, long elapsedMilliseconds)
		{
			// The interval timer runs only during a real approach, not while stepping aside or
			// without a target.
			if (repositioning || currentTarget == null) {
				return;
			}
			approachCheckElapsedMilliseconds += elapsedMilliseconds;
			if (approachCheckElapsedMilliseconds < GameConstants.ApproachCheckMilliseconds) {
				return;
			}
			Vector2Fixed offset = currentTarget.Position - unit.Position;
			long distance = offset.Length;
			// Progress is the drop in distance since the last check, so a unit that moved away
			// counts as stuck too. Example: with MinimumApproachProgress at 200, distances of 5000
			// then 4900 start a sidestep.
			if (lastApproachDistance - distance < GameConstants.MinimumApproachProgress) {
				repositioning = true;
				currentApproachElapsedMilliseconds = 0;
				// (Y, -X) is perpendicular to the offset. Even ids take that side and odd ids the
				// opposite one, so neighbours with ids of different parity step apart.
				Vector2Fixed side = new Vector2Fixed(offset.Y, -offset.X).Normalized * (unit.id % 2 == 0 ? 1000 : -1000);
				// The sidestep point is the side vector scaled by three radii plus the target
				// direction scaled by one radius, so the unit moves mostly sideways and a little
				// forward.
				unit.unitMovement.ApproachPosition(unit, unit.Position + side * (unit.RadiusFixed * 3) + offset.Normalized * unit.RadiusFixed);
			}
			// The baseline moves at every check, stuck or not, so each check measures only its own
			// interval.
			lastApproachDistance = distance;
			approachCheckElapsedMilliseconds = 0;
		}

		protected static IUnitAttackVisualizer AttackVisualizer(Unit unit)
		{
			// Yields null when the unit has no visualizer or its visualizer does not show attacks;
			// every caller checks for that.
			return unit.unitVisualizer as IUnitAttackVisualizer;
		}

		protected static IUnitVisualizer VisualizerOf(Unit unit)
		{
			return unit == null ? null : unit.unitVisualizer;
		}
	}

	/// <summary>
	/// Strikes its target directly when the wind-up ends.
	/// </summary>
	public class MeleeAttack : BaseAttack
	{
		protected override void AttackStarted(Unit unit)
		{
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackStarted(0, VisualizerOf(currentTarget));
		}

		protected override void AttackLaunched(Unit unit)
		{
			// Damage goes to slot 0's target in the simulation before the visual hit is shown.
			unit.unitDamage.ApplyDamage(0, unit, currentTarget);
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackHitTarget(0, VisualizerOf(currentTarget));
		}

		protected override void AttackFinished(Unit unit)
		{
		}

		protected override void AttackInterrupted(Unit unit)
		{
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackInterrupted(0);
		}
	}

	/// <summary>
	/// Several launchers, each with its own target, firing projectiles (archers, towers). Only the
	/// first launcher moves the unit; the others take what is in range, preferring targets no other
	/// launcher has.
	/// </summary>
	public class MultipleRangedAttacks : IUnitAttack, ITargetVerification
	{
		public class AttackerStatus
		{
			public AttackPhase currentAttackPhase;
			public Unit currentAttackTarget;
			public long currentAttackElapsedMilliseconds;
		}

		/// <summary>
		/// One status per launcher. Slot 0 also drives the unit's movement and is what
		/// currentAttackPhase and currentTarget expose.
		/// </summary>
		public AttackerStatus[] attackerStatuses;

		public AttackPhase currentAttackPhase { get { return attackerStatuses[0].currentAttackPhase; } }
		public virtual Unit currentTarget {
			get { return attackerStatuses[0].currentAttackTarget; }
			set { attackerStatuses[0].currentAttackTarget = value; }
		}
		public bool retreating { get; set; }

		public virtual void Initialize(Unit unit)
		{
			// The array is built here from the stat, so Initialize must run before Attack,
			// TargetFound or VerifyTargetObject.
			int count = ((MultipleRangedAttackStatModifier)unit.unitStatsModifier.attackStat).numberOfAttacks;
			attackerStatuses = new AttackerStatus[count];
			for (int i = 0; i < count; i++) {
				attackerStatuses[i] = new AttackerStatus();
			}
		}

		public virtual void TargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			// targetIndex is the launcher index handed to the search limiter, so each launcher
			// receives its own answers.
			AttackerStatus status = attackerStatuses[targetIndex];
			if (status.currentAttackPhase == AttackPhase.StartTargetSearch || status.currentAttackPhase == AttackPhase.WaitingForTarget || status.currentAttackPhase == AttackPhase.ApproachingTarget) {
				status.currentAttackTarget = targetUnit;
				status.currentAttackPhase = AttackPhase.ApproachingTarget;
				if (targetIndex == 0) {
					unit.unitMovement.ApproachTarget(unit, targetUnit);
				}
			}
		}

		/// <summary>
		/// Optional answers are treated as regular ones; nothing in this class schedules optional
		/// searches.
		/// </summary>
		public void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit)
		{
			TargetFound(unit, targetIndex, targetUnit);
		}

		public virtual void Attack(Unit unit, long elapsedMilliseconds)
		{
			var attackStat = (MultipleRangedAttackStatModifier)unit.unitStatsModifier.attackStat;
			// Launchers are stepped in index order within the same update. WaitingForTarget has no
			// case, so a waiting launcher stays idle until TargetFound.
			for (int i = 0; i < attackerStatuses.Length; i++) {
				AttackerStatus status = attackerStatuses[i];
				switch (status.currentAttackPhase) {
					case AttackPhase.StartTargetSearch:
						if (unit.unitMovement.MovementState == MovementState.Immobilized) {
							break;
						}
						unit.gameSimulationContext.targetSearchLimiter.ScheduleTargetSearch(unit, i);
						status.currentAttackPhase = AttackPhase.WaitingForTarget;
						break;
					case AttackPhase.ApproachingTarget:
						// A lost target clears the slot; the new search is scheduled on the
						// launcher's next update, not this one.
						if (status.currentAttackTarget == null || !status.currentAttackTarget.Alive) {
							status.currentAttackTarget = null;
							status.currentAttackPhase = AttackPhase.StartTargetSearch;
						} else if (SpatialPartition.ValidObjectInRadius(unit.Position, attackStat.attackRange, status.currentAttackTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate)) {
							// Only launcher 0 must stop the unit, so the others fire on the move,
							// and the short-circuit keeps them from calling Stop.
							if (i != 0 || unit.unitMovement.Stop(unit)) {
								var visualizer = unit.unitVisualizer as IUnitAttackVisualizer;
								if (visualizer != null) visualizer.AttackStarted(i, status.currentAttackTarget.unitVisualizer);
								status.currentAttackElapsedMilliseconds = elapsedMilliseconds;
								status.currentAttackPhase = AttackPhase.StartingAttack;
							}
						} else if (i == 0) {
							unit.unitMovement.ApproachTarget(unit, status.currentAttackTarget);
						} else {
							status.currentAttackTarget = null;
							status.currentAttackPhase = AttackPhase.StartTargetSearch;
						}
						break;
					case AttackPhase.StartingAttack:
						status.currentAttackElapsedMilliseconds += elapsedMilliseconds;
						if (status.currentAttackElapsedMilliseconds >= attackStat.durationUntilDamage) {
							// A target that died during the wind-up gets no projectile, yet the
							// launcher still goes through recovery.
							if (status.currentAttackTarget != null && status.currentAttackTarget.Alive) {
								// The projectile leaves from the unit's position, tagged with the
								// launcher index.
								unit.gameSimulationContext.projectileFactory.SpawnProjectile(i, unit, status.currentAttackTarget, unit.unitStatsModifier.projectileStat.projectileVelocity, unit.Position);
								var visualizer = unit.unitVisualizer as IUnitAttackVisualizer;
								if (visualizer != null) visualizer.AttackHitTarget(i, status.currentAttackTarget.unitVisualizer);
							}
							status.currentAttackPhase = AttackPhase.FinishingAttack;
						}
						break;
					case AttackPhase.FinishingAttack:
						status.currentAttackElapsedMilliseconds += elapsedMilliseconds;
						// As in BaseAttack, recovery ends attackDuration after the attack began.
						if (status.currentAttackElapsedMilliseconds >= attackStat.attackDuration) {
							status.currentAttackElapsedMilliseconds = 0;
							status.currentAttackPhase = AttackPhase.ApproachingTarget;
						}
						break;
				}
			}
		}

		public virtual void InterruptAttacks(Unit unit)
		{
			for (int i = 0; i < attackerStatuses.Length; i++) {
				if (attackerStatuses[i].currentAttackPhase == AttackPhase.StartingAttack || attackerStatuses[i].currentAttackPhase == AttackPhase.FinishingAttack) {
					var visualizer = unit.unitVisualizer as IUnitAttackVisualizer;
					if (visualizer != null) visualizer.AttackInterrupted(i);
				}
				// Every launcher restarts its search, whatever phase it was in.
				attackerStatuses[i].currentAttackPhase = AttackPhase.StartTargetSearch;
				attackerStatuses[i].currentAttackElapsedMilliseconds = 0;
			}
		}

		/// <summary>
		/// A troop another launcher already aims at is left to it; buildings may be shared.
		/// </summary>
		public virtual bool VerifyTargetObject(ISpatialObject spatialObject)
		{
			Unit targetUnit = spatialObject as Unit;
			// Anything that is not a Unit is rejected, and buildings are always accepted, however
			// many launchers already aim at them.
			if (targetUnit == null || targetUnit.unitStatsModifier.lifeStat.isBuilding) {
				return targetUnit != null;
			}
			// All slots are checked, including the one being searched for, so a launcher is never
			// offered the troop it or any other launcher already holds.
			foreach (var status in attackerStatuses) {
				if (status.currentAttackTarget == targetUnit) {
					return false;
				}
			}
			return true;
		}

		public virtual void KilledEnemy(Unit unit, Unit enemyUnit)
		{
		}

		public virtual void UnitDied(Unit unit, Unit deadUnit)
		{
		}

		public virtual void HandleHealthChange(Unit unit)
		{
		}
	}

	/// <summary>
	/// Walks up to its target, and once within attack range takes off: it flies at the flying
	/// speed, homing at the base turn speed, and blows itself up (its death explosion) within the
	/// hit radius of the target or when the flight time is up. By chanceToGoWild (per-mille) a
	/// flight first goes wild for flyingWildDuration, turning at random speeds for random times,
	/// turned back at flyingWallX.
	/// </summary>
	public class SapperAttack : BaseAttack
	{
		public bool wildFlight;
		private SapperStat sapperStat;
		private bool flying;
		private long flightElapsed;
		private long wildRemaining;
		private long turnRemaining;
		private long turnSpeed;
		/// <summary>
		/// Heading is kept in thousandths of the angle Trig works with: the wrap is 360000, and
		/// Trig.Sin and Trig.Cos receive heading / 1000. turnSpeed is in the same units per second.
		/// </summary>
		private long heading;

		public override void Initialize(Unit unit)
		{
			// The cast throws unless the unit's titanStat is a SapperStat.
			sapperStat = (SapperStat)unit.unitStatsModifier.unitStats.titanStat;
		}

		public override void Attack(Unit unit, long elapsedMilliseconds)
		{
			// AttackStarted sets flying just before BaseAttack enters StartingAttack. From then on
			// the flight replaces the wind-up timer, and the base machine is not stepped until
			// flying is cleared.
			if (flying && currentAttackPhase == AttackPhase.StartingAttack) {
				Fly(unit, elapsedMilliseconds);
			} else {
				base.Attack(unit, elapsedMilliseconds);
			}
		}

		protected override void AttackStarted(Unit unit)
		{
			var random = unit.gameSimulationContext.randomSystem;
			flying = true;
			flightElapsed = 0;
			heading = unit.Rotation;
			// A draw is taken on every take-off, wild or not. A tame flight gets wildRemaining 0.
			wildFlight = random.genrand_intToN(1000) < sapperStat.chanceToGoWild;
			wildRemaining = wildFlight ? sapperStat.flyingWildDuration : 0;
			// A turnRemaining of 0 forces a fresh random turn on the first wild frame.
			turnRemaining = 0;
			// Flight changes avoidance priority and speed. AttackInterrupted restores both; a
			// finished flight ends in Die instead.
			unit.avoidancePriority = sapperStat.flyingAvoidancePriority;
			unit.unitMovement.SetCurrentSpeed(unit, sapperStat.flyingMoveSpeed);
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackStarted(0, VisualizerOf(currentTarget));
		}

		private void Fly(Unit unit, long elapsedMilliseconds)
		{
			var random = unit.gameSimulationContext.randomSystem;
			flightElapsed += elapsedMilliseconds;
			if (wildFlight) {
				wildRemaining -= elapsedMilliseconds;
				turnRemaining -= elapsedMilliseconds;
				if (turnRemaining <= 0) {
					// Each new turn has a random length between the minimum and maximum durations,
					// and a random speed between the minimum and maximum turn speeds, in a random
					// direction.
					turnRemaining = sapperStat.flyingMinTurnDuration + random.genrand_intToN(sapperStat.flyingMaxTurnDuration - sapperStat.flyingMinTurnDuration + 1);
					turnSpeed = (sapperStat.flyingMinTurnSpeed + random.genrand_intToN(sapperStat.flyingMaxTurnSpeed - sapperStat.flyingMinTurnSpeed + 1)) * (random.genrand_intToN(2) == 0 ? 1 : -1);
				}
				// Example: turnSpeed 90000 over a 50 ms frame adds 90000 * 50 / 1000 = 4500 to the
				// heading.
				heading += turnSpeed * elapsedMilliseconds / 1000;
				// Once the wild time runs out, homing starts on the next frame.
				wildFlight = wildRemaining > 0;
			} else if (currentTarget != null && currentTarget.Alive) {
				Vector2Fixed offset = currentTarget.Position - unit.Position;
				// Signed shortest turn, folded into -180000 to 179999. Example: bearing 10000 with
				// heading 350000 gives -340000 % 360000 = -340000, then +540000 = 200000, % 360000
				// = 200000, and -180000 = 20000.
				long turn = ((Trig.Heading(offset.X, offset.Y) - heading) % 360000 + 540000) % 360000 - 180000;
				// The turn is capped at flyingBaseTurnSpeed scaled to the frame length. A dead or
				// missing target leaves the heading unchanged.
				long maximumTurn = sapperStat.flyingBaseTurnSpeed * elapsedMilliseconds / 1000;
				heading += System.Math.Max(-maximumTurn, System.Math.Min(maximumTurn, turn));
			}
			// The double modulo keeps the heading in 0 to 359999 even when it is negative, since
			// C# % keeps the dividend's sign.
			heading = (heading % 360000 + 360000) % 360000;
			// Sine drives X and cosine drives Y, so heading 0 points along +Y.
			Vector2Fixed direction = new Vector2Fixed(Trig.Sin((int)(heading / 1000)), Trig.Cos((int)(heading / 1000)));
			// Meeting either wall while moving outward mirrors the heading across the Y axis and
			// flips X at once, so this frame already moves back.
			if ((unit.Position.X >= sapperStat.flyingWallX && direction.X > 0) || (unit.Position.X <= -sapperStat.flyingWallX && direction.X < 0)) {
				heading = 360000 - heading;
				direction.X = -direction.X;
			}
			// A point far ahead along the direction keeps movement steering that way.
			unit.unitMovement.ApproachPosition(unit, unit.Position + direction * 10000);
			bool onTarget = currentTarget != null && currentTarget.Alive
				&& SpatialPartition.ValidObjectInRadius(unit.Position, sapperStat.flyingHitRadius, currentTarget, unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate);
			// The limit counts from take-off and is flyingDuration plus flyingWildDuration,
			// whether or not this flight went wild.
			if (onTarget || flightElapsed >= sapperStat.flyingDuration + sapperStat.flyingWildDuration) {
				AttackLaunched(unit);
			}
		}

		protected override void AttackLaunched(Unit unit)
		{
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackHitTarget(0, VisualizerOf(currentTarget));
			// Cleared before Die, so any later call to Attack takes the base path.
			flying = false;
			unit.Die();
		}

		protected override void AttackFinished(Unit unit)
		{
		}

		protected override void AttackInterrupted(Unit unit)
		{
			// Speed and avoidance are restored only if the unit had taken off.
			if (flying) {
				flying = false;
				wildFlight = false;
				unit.avoidancePriority = unit.unitStatsModifier.unitStats.moveStat.avoidancePriority;
				unit.unitMovement.SetCurrentSpeed(unit, -1);
			}
			var visualizer = AttackVisualizer(unit);
			if (visualizer != null) visualizer.AttackInterrupted(0);
		}
	}
}
