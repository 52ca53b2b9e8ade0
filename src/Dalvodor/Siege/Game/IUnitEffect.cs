namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Interface for custom unit effects
    /// </summary>
    public interface IUnitEffect
    {
        bool UpdateEffect(Unit unit, long elapsedMilliseconds);
        /// <summary>
        /// EffectAdded and EffectRemoved bracket the effect's time on the unit.
        /// </summary>
        void EffectAdded(Unit unit);
        void EffectRemoved(Unit unit);
    }
}
