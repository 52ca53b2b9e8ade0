/*
 * Health and armor for a unit, each exposed as a whole value and a separate fraction, plus the
 * current damage multiplier. Damage can be plain, unresistable or paired with a knockback; healing
 * is flat, a capped percentage, or a full restore.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{

    public interface IUnitLife
    {
        // milli life damage
        long currentLife { get; }
        long currentLifeFraction { get; }
        long currentArmor { get; }
        long currentArmorFraction { get; }
        long currentDamageMultiplier { get; }

        void Initialize(Unit unit);
        void TakeDamage(Unit unit, long damage);
        void TakeUnresistableDamage(Unit unit, long damage);
        void TakeDamageAndKnockback(Unit unit, long damage, Vector2Fixed knockbackDirection, int knockbackSpeed, int knockbackDuration);
        void HealDamage(Unit unit, long millihealthHealed);
        /// <summary>
        /// Heals by a milli-scaled multiplier, with the healed amount limited by
        /// maxMillidamageHealed.
        /// </summary>
        void HealDamagePercent(Unit unit, long millimultiplierHealed, long maxMillidamageHealed);
        void HealToMaxHealth(Unit unit);

        /// <summary>
        /// Multipliers and divisors change through matched add and subtract calls taking long
        /// values; the reverse multiplier pair below takes int instead.
        /// </summary>
        void AddDamageMutiplier(long multiplier);
        void SubtractDamageMultiplier(long multiplier);
        void AddDamageDivisor(long divisor);
        void SubtractDamageDivisor(long divisor);

        void SetDamageImmune();
        void RemoveDamageImmune();

        void IncreaseReverseDamageMultiplier(int damageMultiplier);
        void DecreaseReverseDamageMultiplier(int damageMultiplier);

        void AddArmor(long armorPoints);
        void AddArmorPercent(long armorPercent);
        void RemoveArmor(long armorPoints);
    }
}
