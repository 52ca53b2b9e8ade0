/*
 * Spell visuals: a field effect at a fixed-point origin, per-unit effects, immediate removal of
 * each, and a reticle radius as a float.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Siege.Game
{
    public interface ISpellVisualizer
    {
        void InitializeFieldEffect(CardStat cardStats, Vector2Fixed origin);
        void InitializeUnitEffect(Unit unit);
        void RemoveFieldEffectNow();
        void RemoveUnitEffectNow(Unit unit);
        float GetTargetReticleRadius();
    }
}
