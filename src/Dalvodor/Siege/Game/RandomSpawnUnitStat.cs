/*
 * Extends the spawn stats with two values, maxDurationOffsetPerSpawn and minHealthPercentToSpawn,
 * read from the rule's stat tables at the unit's level once the base constructor has run.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class RandomSpawnUnitStat : SpawnUnitStat
	{
		public readonly long maxDurationOffsetPerSpawn;
		public readonly long minHealthPercentToSpawn;
		
		public RandomSpawnUnitStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			maxDurationOffsetPerSpawn = rule.Stats["maxDurationOffsetPerSpawn"][stats.level];
			minHealthPercentToSpawn = rule.Stats["minHealthPercentToSpawn"][stats.level];
		}
	}
}
