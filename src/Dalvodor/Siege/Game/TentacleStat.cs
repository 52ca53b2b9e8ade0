/*
 * Reads chanceForRandDirection for the unit's level from the rule; TitanStat's parameterless
 * constructor runs implicitly first.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class TentacleStat : TitanStat
	{
		public int chanceForRandDirection;

		public TentacleStat(UnitRule rule, UnitStats stats)
		{
			chanceForRandDirection = rule.Stats["chanceForRandDirection"][stats.level];
		}
	}
}
