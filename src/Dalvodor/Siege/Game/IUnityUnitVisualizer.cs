/*
 * Unity-facing view of a unit visual: transforms for effects, shaking and the root, team renderer,
 * GameObject, radius, milli mana cost and titan flag, plus effect add/remove notices and
 * hide/unhide.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public interface IUnityUnitVisualizer
    {
        Transform effectParentTransform { get; }
        Transform shakeTransform { get; }
        Transform transform { get; }
        Renderer unitTeamRenderer { get; }
        float unitRadius { get; }
        float unitMilliManaCost { get; }
        bool isTitan { get; }
        GameObject gameObject { get; }

        void OnEffectVisualizerAdded(UnitEffectVisualizer visualizer);
        void OnEffectVisualizerRemoved(UnitEffectVisualizer visualizer);

        void HideUnit();
        void UnhideUnit();

    }
}
