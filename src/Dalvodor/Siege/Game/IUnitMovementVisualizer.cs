/*
 * Animation hooks for idle and running, plus a visual knockback.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;
namespace Dalvodor.Siege.Game
{
    public interface IUnitMovementVisualizer
    {
        void AnimateIdle();
        void AnimateRun();
        /// <summary>
        /// Takes duration before speed, the reverse of IUnitLife.TakeDamageAndKnockback.
        /// </summary>
        void ApplyVisualizerKnockback(Vector2Fixed direction, int knockbackDuration, int knockbackSpeed);
    }
}
