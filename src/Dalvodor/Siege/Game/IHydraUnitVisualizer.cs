/*
 * Declares a single callback taking two booleans that report which of two heads are still alive.
 */
namespace Dalvodor.Siege.Game
{
    public interface IHydraUnitVisualizer
    {
        void UpdateHeadLivelyness(bool freezeHeadAlive, bool burnHeadAlive);
    }
    
}
