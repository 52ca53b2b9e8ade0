/*
 * Creates an ISpellVisualizer for a card id and its Spell.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public interface ISpellVisualizerFactory
    {
        ISpellVisualizer CreateVisualizer(int cardId, Spell spell);
    }
}
