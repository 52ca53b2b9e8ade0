/*
 * Sets up and updates a unit's facing from elapsed milliseconds, its seek behaviour and its
 * fixed-point velocity.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{
    public interface IUnitFacing
    {
        void Initialize(Unit unit);
        void DoFacing(Unit unit, long elapsedMilliseconds, GameUnit.SeekBehaviors seekBehavior, Vector2Fixed velocity);
    }
}
