/*
 * Adds four values to the base damage stats: maxDamage, its titan and building variants, and
 * damageMultiplierPerTick. They are read from the rule's stat tables at the unit's level after the
 * base constructor runs.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class ScalingDamageStat : DamageStat
	{
		public readonly long maxDamage;
		public readonly long maxDamageVsTitan;
		public readonly long maxDamageVsBuilding;
		public readonly long damageMultiplierPerTick;

		public ScalingDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			maxDamage = rule.Stats["maxDamage"][stats.level];
			maxDamageVsTitan = rule.Stats["maxDamageVsTitan"][stats.level];
			maxDamageVsBuilding = rule.Stats["maxDamageVsBuilding"][stats.level];
			damageMultiplierPerTick = rule.Stats["damageMultiplierPerTick"][stats.level];
		}
	}
}
