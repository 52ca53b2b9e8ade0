/*
 * Attack visual hooks keyed by attack index for start, hit and interruption; the kill hook takes
 * no index, only the other unit's visualizer.
 */
using Dalvodor.Lockstep.Unit;

namespace Dalvodor.Siege.Game
{

    public interface IUnitAttackVisualizer
    {
        void AttackStarted(int attackIndex, IUnitVisualizer otherUnit);
        void AttackHitTarget(int attackIndex, IUnitVisualizer otherUnit);
        void AttackKilledEnemy(IUnitVisualizer otherUnit);
        void AttackInterrupted(int attackIndex);
    }
}
