/*
 * Gives Unity Vector3 offsets: a launch offset chosen per damage index and one shared target
 * offset.
 */
using Dalvodor.Lockstep.Math;
using UnityEngine;

namespace Dalvodor.Siege.Game
{

    public interface IProjectileUnitVisualizer
    {
        Vector3 GetProjectileOffset(int damageIndex);
        Vector3 GetProjectileTargetOffset();
    }
}
