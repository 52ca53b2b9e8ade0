/*
 * Creates unit visualizers per unit identifier and player index, effect visualizers per
 * UnitEffectId, and loads resources by unit identifier.
 */
namespace Dalvodor.Siege.Game
{
    public interface IUnitVisualizerFactory
    {
        IUnitVisualizer CreateVisualizer(int unitIdentifier, Unit unit, int playerIndex);
        IUnitEffectVisualizer CreateEffectVisualizer(GameConstants.UnitEffectId effectIdentifier, Unit unit);
        void LoadUnitResources(int unitIdentifier);
    }
}
