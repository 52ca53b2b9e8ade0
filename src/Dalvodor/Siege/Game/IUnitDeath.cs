/*
 * Single hook through which a unit's death is handled.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitDeath
    {
        void HandleDeath(Unit unit);
    }
}
