/*
 * Spawns a MockProjectileVisualizer from the inspector prefab at the projectile's current position
 * and links it to that projectile; unitIdentifier is ignored, so every projectile looks alike.
 */
using UnityEngine;

using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class MockProjectileVisualizerFactory : MonoBehaviour, IProjectileVisualizerFactory
    {
        public MockProjectileVisualizer projectilePrefab;//Assigned in Inspector

        public IProjectileVisualizer CreateVisualizer(int unitIdentifier, Projectile projectile)
        {
            MockProjectileVisualizer visualizer = Instantiate(projectilePrefab, projectile.Position.ToVector3(), Quaternion.identity) as MockProjectileVisualizer;
            // Assigned at once so the visualizer's Update can follow the projectile.
            visualizer.projectile = projectile;
            return visualizer;
        }
    }
}
