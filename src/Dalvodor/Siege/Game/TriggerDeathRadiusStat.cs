/*
 * Extends the explosion-on-death stats with trigger settings read at the unit's level: timer and
 * tick durations, countdown min and max, a trigger radius, and the flags triggeredByFlying and
 * triggeredByBuildings.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class TriggerDeathRadiusStat : ExplosionDeathStat
	{
		public readonly long triggerTimerDuration;
		public readonly long triggerTickDuration;
		public readonly long triggerCountdownMin;
		public readonly long triggerCountdownMax;
		public readonly long triggerRadius;
		public readonly bool triggeredByFlying;
		public readonly bool triggeredByBuildings;
		
		public TriggerDeathRadiusStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			triggerTimerDuration = rule.Stats["triggerTimerDuration"][stats.level];
			triggerTickDuration = rule.Stats["triggerTickDuration"][stats.level];
			triggerCountdownMin = rule.Stats["triggerCountdownMin"][stats.level];
			triggerCountdownMax = rule.Stats["triggerCountdownMax"][stats.level];
			triggerRadius = rule.Stats["triggerRadius"][stats.level];
			// Flags are stored as numbers in the tables: any non-zero entry, such as 1 or -1,
			// gives true, and only 0 gives false.
			triggeredByFlying = rule.Stats["triggeredByFlying"][stats.level] != 0;
			triggeredByBuildings = rule.Stats["triggeredByBuildings"][stats.level] != 0;
		}
	}
}
