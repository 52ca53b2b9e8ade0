/*
 * Assigns an IDamageEffect to a damage index and applies damage by index from one unit to another.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{

    public interface IUnitDamage
    {
        void Initialize(Unit unit);
        void SetDamageEffect(int damageIndex, IDamageEffect damageEffect);
        void ApplyDamage(int damageIndex, Unit unit, Unit toUnit);
    }
}
