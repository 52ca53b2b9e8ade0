/*
 * Freezes a unit by forcing zero-velocity movement for the effect's remaining time, and attaches a
 * frozen visual that is removed when the effect ends.
 */
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public class FrozenUnitEffect : TimeLimitedEffect
    {
        public IUnitEffectVisualizer visualizer;

        public override void EffectAdded(Unit unit)
        {
            unit.unitMovement.ForceMovement(unit, millisecondsTillEffectExpires, Vector2Fixed.Zero);
            visualizer = unit.gameSimulationContext.unitVisualizerFactory.CreateEffectVisualizer(GameConstants.UnitEffectId.Frozen, unit);
        }

        public override void EffectRemoved(Unit unit)
        {
            // The visualizer is only set by EffectAdded, so removal before that does nothing.
            if (visualizer != null) {
                visualizer.RemoveEffect();
            }
        }
    }
}
