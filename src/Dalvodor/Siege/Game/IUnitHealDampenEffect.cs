/*
 * A unit effect that also reports, as a long, what percent of healing it reduces.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitHealDampenEffect: IUnitEffect
    {
        long GetPercentHealingReduced();
    }
}
