/*
 * Wraps each of the two random-spawn values of a RandomSpawnUnitStat in its own LongModifier, next
 * to the modifiers the spawn base class builds.
 */
namespace Dalvodor.Siege.Game
{
	public class RandomSpawnUnitStatModifier : SpawnUnitStatModifier
	{
		public LongModifier maxDurationOffsetPerSpawn;
		public LongModifier minHealthPercentToSpawn;
		
		public RandomSpawnUnitStatModifier(RandomSpawnUnitStat stat) : base(stat)
		{
			maxDurationOffsetPerSpawn = new LongModifier(stat.maxDurationOffsetPerSpawn);
			minHealthPercentToSpawn = new LongModifier(stat.minHealthPercentToSpawn);
		}
	}
}
