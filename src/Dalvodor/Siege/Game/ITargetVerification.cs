using Dalvodor.Lockstep.GameObject;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Provide a mechanism to verify objects as valid targets
    /// </summary>
    public interface ITargetVerification
    {
        /// <summary>
        /// Returns false to exclude the spatial object from target selection.
        /// </summary>
        bool VerifyTargetObject(ISpatialObject spatialObject);
    }
}
