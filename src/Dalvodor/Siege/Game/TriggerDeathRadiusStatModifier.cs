/*
 * Wraps the five numeric trigger values of a TriggerDeathRadiusStat in LongModifiers, on top of
 * the explosion-death modifiers the base builds.
 */
namespace Dalvodor.Siege.Game
{
	public class TriggerDeathRadiusStatModifier : ExplosionDeathStatModifier
	{
		public LongModifier triggerTimerDuration;
		public LongModifier triggerTickDuration;
		public LongModifier triggerCountdownMin;
		public LongModifier triggerCountdownMax;
		public LongModifier triggerRadius;
		
		/// <summary>
		/// The triggeredByFlying and triggeredByBuildings flags are not wrapped here, so this
		/// modifier holds no copy of them.
		/// </summary>
		public TriggerDeathRadiusStatModifier(TriggerDeathRadiusStat stat) : base(stat)
		{
			triggerTimerDuration = new LongModifier(stat.triggerTimerDuration);
			triggerTickDuration = new LongModifier(stat.triggerTickDuration);
			triggerCountdownMin = new LongModifier(stat.triggerCountdownMin);
			triggerCountdownMax = new LongModifier(stat.triggerCountdownMax);
			triggerRadius = new LongModifier(stat.triggerRadius);
		}
	}
}
