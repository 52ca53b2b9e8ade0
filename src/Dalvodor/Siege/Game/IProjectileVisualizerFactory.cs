/*
 * Builds an IProjectileVisualizer for a given unit identifier and Projectile instance.
 */
using UnityEngine;

namespace Dalvodor.Siege.Game
{
    public interface IProjectileVisualizerFactory
    {
        IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile);
    }
}
