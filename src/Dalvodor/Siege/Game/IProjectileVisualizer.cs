/*
 * Declares three visual callbacks for a projectile: launch, hit effect and destruction.
 */
namespace Dalvodor.Siege.Game
{
    public interface IProjectileVisualizer
    {
        void ProjectileLaunched();
        void ApplyHitEffect();
        void DestroyVisualizer();
    }
}
