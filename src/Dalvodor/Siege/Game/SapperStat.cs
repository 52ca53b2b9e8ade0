/*
 * Holds a Sapper unit's flying settings (durations, a wall x position, avoidance priority, move
 * speed, hit radius, turn-duration and turn-speed ranges, base turn speed and chanceToGoWild).
 * Each is read once at construction from the rule's named stat tables at the unit's level.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class SapperStat : TitanStat
	{
		public readonly long flyingDuration;
		public readonly long flyingWildDuration;
		public readonly long flyingWallX;
		public readonly int flyingAvoidancePriority;
		public readonly int flyingMoveSpeed;
		public readonly int flyingHitRadius;
		public readonly int flyingMinTurnDuration;
		public readonly int flyingMaxTurnDuration;
		public readonly int flyingMinTurnSpeed;
		public readonly int flyingMaxTurnSpeed;
		public readonly int flyingBaseTurnSpeed;
		public readonly int chanceToGoWild;

		/// <summary>
		/// Unlike the stat classes here that pass rule and stats to their base, this constructor
		/// implicitly runs TitanStat's parameterless constructor.
		/// </summary>
		public SapperStat(UnitRule rule, UnitStats stats)
		{
			// Each key must exist in rule.Stats with a table that has an entry at stats.level for
			// these lookups to succeed.
			flyingDuration = rule.Stats["flyingDuration"][stats.level];
			flyingWildDuration = rule.Stats["flyingWildDuration"][stats.level];
			flyingWallX = rule.Stats["flyingWallX"][stats.level];
			flyingAvoidancePriority = rule.Stats["flyingAvoidancePriority"][stats.level];
			flyingMoveSpeed = rule.Stats["flyingMoveSpeed"][stats.level];
			flyingHitRadius = rule.Stats["flyingHitRadius"][stats.level];
			flyingMinTurnDuration = rule.Stats["flyingMinTurnDuration"][stats.level];
			flyingMaxTurnDuration = rule.Stats["flyingMaxTurnDuration"][stats.level];
			flyingMinTurnSpeed = rule.Stats["flyingMinTurnSpeed"][stats.level];
			flyingMaxTurnSpeed = rule.Stats["flyingMaxTurnSpeed"][stats.level];
			flyingBaseTurnSpeed = rule.Stats["flyingBaseTurnSpeed"][stats.level];
			chanceToGoWild = rule.Stats["chanceToGoWild"][stats.level];
		}
	}
}
