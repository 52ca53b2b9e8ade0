/*
 * Unit movement contract: a current and a desired MovementState, flags overriding deceleration and
 * facing, and calls to approach, stop, force movement, set speed and immobilize.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// States a unit's movement can be in; IUnitMovement reports both the current and the desired
    /// value.
    /// </summary>
    public enum MovementState
    {
        Idle,
        FollowingAttackOrders,
        ForcedMovement,
        Immobilized        
    }
    
    
    public interface IUnitMovement
    {
        MovementState MovementState { get; }
        MovementState DesiredMovementState { get; }

        bool unitSelfControlled { get; }
        bool unitMoving { get; }
        bool overrideDeceleration { get; set; }
        bool forceFaceTarget { get; set; }
        bool forceFaceSeekPoint { get; set; }

        bool forceNoFacing { get; set; }
     

        void Initialize(Unit unit);
        void ApplyDesiredMovement(Unit unit);
        void Move(Unit unit, long elapsedMilliseconds);
                
        bool ApproachTarget(Unit self, Unit target);
        bool ApproachPosition(Unit self, Vector2Fixed position);
        bool Stop(Unit self);
        /// <summary>
        /// Forced movement takes a duration and a fixed-point movement vector rather than a target
        /// unit or position.
        /// </summary>
        void ForceMovement(Unit unit, long movementDuration, Vector2Fixed movementVector);
        void SetCurrentSpeed(Unit unit, int speed);

        void SetImmobilized(Unit unit);
        void CancelImmobilized(Unit unit);
    }
}
