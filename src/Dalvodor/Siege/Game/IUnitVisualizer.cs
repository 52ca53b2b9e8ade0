/*
 * Visual callbacks for a unit: set up from the Unit, then death, unspawn, damage, health, forced
 * movement, attack speed, celebration and an integer animation mode.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public interface IUnitVisualizer
    {
        void Init(Unit unit);     
        void HandleDeath();
        void HandleUnspawn();
        void HandleDamage();
        void HandleHealthChange();
        void HandleForcedMovement(long duration);
        void HandleAttackSpeedChange(long multiplier);
        void PlayCelebration(bool winner);
        void SetAnimationMode(int mode);
    }
}
