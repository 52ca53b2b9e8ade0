/*
 * Attack behaviour for a unit: exposes attack phase, current target and a settable retreating
 * flag, and takes callbacks for setup, targets found by index, timed attack ticks, interruption,
 * kills, deaths and health changes. Every method receives the acting Unit first.
 */
using Dalvodor.Lockstep.GameObject;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{

    public interface IUnitAttack
    {
        AttackPhase currentAttackPhase { get; }
        Unit currentTarget { get; }
        bool retreating {get; set;}

        void Initialize(Unit unit);
        void TargetFound(Unit unit, int targetIndex, Unit targetUnit);
        void OptionalTargetFound(Unit unit, int targetIndex, Unit targetUnit);
        void Attack(Unit unit, long elapsedMilliseconds);
        void InterruptAttacks(Unit unit);
        void KilledEnemy(Unit unit, Unit enemyUnit);
        void UnitDied(Unit unit, Unit deadUnit);
        void HandleHealthChange(Unit unit);
    }
}
