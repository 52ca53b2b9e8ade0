/*
 * Visual side of a unit effect: setup, removal, update with accumulated milliseconds, and tick.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitEffectVisualizer
    {
        void Init(Unit unit);
        void RemoveEffect();
        void UpdateEffect(Unit unit, long accumulatedMilliseconds);
        void TickEffect();
    }
}
