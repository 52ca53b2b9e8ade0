/*
 * Holds three weapon timings (cooldown, appear and regen durations) read from the rule at the
 * unit's level; the base TitanStat is built by its parameterless constructor.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class TitanKillerStat : TitanStat
	{
		public readonly long weaponCooldownDuration;
		public readonly long weaponAppearDuration;
		public readonly long weaponRegenDuration;

		public TitanKillerStat(UnitRule rule, UnitStats stats)
		{
			weaponCooldownDuration = rule.Stats["weaponCooldownDuration"][stats.level];
			weaponAppearDuration = rule.Stats["weaponAppearDuration"][stats.level];
			weaponRegenDuration = rule.Stats["weaponRegenDuration"][stats.level];
		}
	}
}
