using Dalvodor.Lockstep.AvoidanceSystem;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Walks the unit where its attack sends it, pushed out of other bodies by avoidance priority
	/// (the lower gives way, equals share) and out of blockers. Forced movement (knockback, freeze)
	/// and immobilising override the orders; a stationary unit (a building) never moves.
	/// </summary>
	public class UnitMovement : IUnitMovement
	{
		private readonly bool stationary;
		private MovementState state = MovementState.Idle;
		private bool following;
		private Unit seekTarget;
		private Vector2Fixed seekPosition;
		private int immobilized;
		private long forcedRemaining;
		private Vector2Fixed forcedVelocity;
		private long speedOverride = -1;
		private readonly OverlapCircle overlapCircle = new OverlapCircle();

		public UnitMovement(bool stationary)
		{
			this.stationary = stationary;
		}

		public MovementState MovementState { get { return state; } }

		public MovementState DesiredMovementState {
			get {
				if (immobilized > 0) return MovementState.Immobilized;
				return following ? MovementState.FollowingAttackOrders : MovementState.Idle;
			}
		}

		public bool unitSelfControlled { get { return state == MovementState.Idle || state == MovementState.FollowingAttackOrders; } }
		public bool unitMoving { get; private set; }
		public bool overrideDeceleration { get; set; }
		public bool forceFaceTarget { get; set; }
		public bool forceFaceSeekPoint { get; set; }
		public bool forceNoFacing { get; set; }

		public void Initialize(Unit unit)
		{
		}

		public void ApplyDesiredMovement(Unit unit)
		{
			if (state == MovementState.ForcedMovement && forcedRemaining > 0) {
				return;
			}
			state = DesiredMovementState;
		}

		public void Move(Unit unit, long elapsedMilliseconds)
		{
			unit.Velocity = Vector2Fixed.Zero;
			unit.seekBehavior = GameUnit.SeekBehaviors.None;
			if (stationary) {
				forcedRemaining -= elapsedMilliseconds;
				unitMoving = false;
				return;
			}
			if (state == MovementState.ForcedMovement) {
				unit.Velocity = forcedVelocity;
				unit.seekBehavior = GameUnit.SeekBehaviors.Forced;
				forcedRemaining -= elapsedMilliseconds;
			} else if (state == MovementState.FollowingAttackOrders) {
				if (seekTarget != null) {
					unit.seekBehavior = GameUnit.SeekBehaviors.SeekTarget;
					unit.Steer(seekTarget.Position, Speed(unit), unit.RadiusFixed + seekTarget.spRadius);
				} else {
					unit.seekBehavior = GameUnit.SeekBehaviors.SeekPosition;
					unit.Steer(seekPosition, Speed(unit), 0);
				}
			}
			unit.Integrate(elapsedMilliseconds);
			bool wasMoving = unitMoving;
			unitMoving = unit.Velocity != Vector2Fixed.Zero;
			// The look runs while the unit walks and idles when it stops.
			IUnitMovementVisualizer movementVisualizer = unit.unitVisualizer as IUnitMovementVisualizer;
			if (movementVisualizer != null && unitMoving != wasMoving) {
				if (unitMoving) movementVisualizer.AnimateRun(); else movementVisualizer.AnimateIdle();
			}
			Separate(unit, elapsedMilliseconds);
			unit.Position = new Vector2Fixed(
				System.Math.Max(-GameConstants.FieldHalfWidth, System.Math.Min(GameConstants.FieldHalfWidth, unit.Position.X)),
				System.Math.Max(-GameConstants.FieldHalfLength, System.Math.Min(GameConstants.FieldHalfLength, unit.Position.Y)));
		}

		private long Speed(Unit unit)
		{
			return speedOverride >= 0 ? speedOverride : unit.unitStatsModifier.moveStat.moveSpeed;
		}

		private void Separate(Unit unit, long elapsedMilliseconds)
		{
			int layer = unit.SpatialFlags & (GameConstants.GroundFlag | GameConstants.AirFlag);
			overlapCircle.centerPoint = unit.Position;
			overlapCircle.shapeRadius = unit.RadiusFixed;
			foreach (var spatialObject in unit.gameSimulationContext.spatialPartition.ListOverlappedObjects(overlapCircle, flags => (flags & layer) != 0)) {
				Unit other = spatialObject as Unit;
				if (other == unit) {
					continue;
				}
				if (other == null) {
					if (layer == GameConstants.GroundFlag) {
						unit.PushApart(spatialObject.SpatialPosition, spatialObject.SpatialRadius, 1000, elapsedMilliseconds, true);
					}
					continue;
				}
				int mine = unit.GetAvoidancePriority(), theirs = other.GetAvoidancePriority();
				long share = mine < theirs ? 1000 : (mine > theirs ? 0 : 500);
				unit.PushApart(other.Position, other.spRadius, share, elapsedMilliseconds, theirs == int.MaxValue);
			}
		}

		public bool ApproachTarget(Unit self, Unit target)
		{
			following = target != null;
			seekTarget = target;
			return following;
		}

		public bool ApproachPosition(Unit self, Vector2Fixed position)
		{
			following = true;
			seekTarget = null;
			seekPosition = position;
			return true;
		}

		/// <summary>
		/// True once the unit stands still under its own control; false while forced or held.
		/// </summary>
		public bool Stop(Unit self)
		{
			following = false;
			seekTarget = null;
			if (immobilized > 0 || state == MovementState.ForcedMovement || state == MovementState.Immobilized) {
				return false;
			}
			state = MovementState.Idle;
			self.Velocity = Vector2Fixed.Zero;
			return true;
		}

		/// <summary>
		/// Moves the unit at movementVector (milli-units per second) for the duration, whatever
		/// its orders; a zero vector holds it in place. It loses the attack it was making.
		/// </summary>
		public void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector)
		{
			if (movementDuration <= 0 || (stationary && movementVector != Vector2Fixed.Zero)) {
				return;
			}
			state = MovementState.ForcedMovement;
			forcedRemaining = movementDuration;
			forcedVelocity = movementVector;
			if (unit.unitAttack != null) {
				unit.unitAttack.InterruptAttacks(unit);
			}
			if (unit.unitVisualizer != null) {
				unit.unitVisualizer.HandleForcedMovement(movementDuration);
			}
		}

		/// <summary>
		/// Replaces the unit's move speed; a negative speed returns to the stat.
		/// </summary>
		public void SetCurrentSpeed(Unit unit, int speed)
		{
			speedOverride = speed;
		}

		public void SetImmobilized(Unit unit)
		{
			immobilized++;
		}

		public void CancelImmobilized(Unit unit)
		{
			if (immobilized > 0) {
				immobilized--;
			}
		}
	}

	/// <summary>
	/// Turns the unit toward where it goes, or toward its target while it stands and fights, at the
	/// face stat's turn speed.
	/// </summary>
	public class UnitFacing : IUnitFacing
	{
		public void Initialize(Unit unit)
		{
		}

		public void DoFacing(Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior, Vector2Fixed velocity)
		{
			if (unit.unitMovement.forceNoFacing || seekBehavior == GameUnit.SeekBehaviors.Forced) {
				return;
			}
			Vector2Fixed direction = velocity;
			Unit target = unit.unitAttack != null ? unit.unitAttack.currentTarget : null;
			if ((velocity == Vector2Fixed.Zero || unit.unitMovement.forceFaceTarget) && target != null) {
				direction = target.Position - unit.Position;
			}
			if (direction == Vector2Fixed.Zero) {
				return;
			}
			long wanted = Trig.Heading(direction.X, direction.Y);
			long turnSpeed = unit.unitStatsModifier.unitStats.faceStat != null ? unit.unitStatsModifier.unitStats.faceStat.turnSpeed : 0;
			long turn = ((wanted - unit.Rotation) % 360000 + 540000) % 360000 - 180000;
			long maximumTurn = turnSpeed * elapsedMilliseconds / 1000;
			if (turnSpeed > 0 && System.Math.Abs(turn) > maximumTurn) {
				turn = turn > 0 ? maximumTurn : -maximumTurn;
			}
			unit.Rotation = ((unit.Rotation + turn) % 360000 + 360000) % 360000;
		}
	}
}
