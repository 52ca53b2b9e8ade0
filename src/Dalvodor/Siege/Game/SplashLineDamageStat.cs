/*
 * Extends the damage stats with a line length and width, read at the unit's level from the rule's
 * stat tables after the base constructor runs.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SplashLineDamageStat : DamageStat
	{
		public readonly long lineLength;
		public readonly long lineWidth;
		
		public SplashLineDamageStat(UnitRule rule, UnitStats stats) : base(rule, stats)
		{
			lineLength = rule.Stats["lineLength"][stats.level];
			lineWidth = rule.Stats["lineWidth"][stats.level];
		}
	}
}
