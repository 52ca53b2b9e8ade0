/*
 * Holds a Valkyrie's settings for moving between flight and ground: take-off and landing windups
 * and durations, ground minimum time and cooldown, a ground search range and a minimum target
 * count for landing. It also holds damage-multiplier increases, their duration and four
 * applyBuffTo flags. All are read from the rule at the unit's level.
 */
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	public class ValkyrieStat : TitanStat
	{
		public readonly long flightTakeOffWindup;
		public readonly long flightTakeOffDuration;
		public readonly long flightLandWindup;
		public readonly long flightLandDuration;
		public readonly long groundMinDuration;
		public readonly long groundCooldownDuration;
		public readonly long groundUnitSearchRange;
		public readonly int minTargetsForLanding;
		public readonly int damageMultiplierIncrease;
		public readonly int titanDamageMultiplierIncrease;
		public readonly long damageMultiplierDuration;
		public readonly bool applyBuffToSelf;
		public readonly bool applyBuffToFlying;
		public readonly bool applyBuffToTroops;
		public readonly bool applyBuffToTitans;

		/// <summary>
		/// TitanStat's parameterless constructor runs implicitly before these reads, and neither
		/// rule nor stats is passed to the base.
		/// </summary>
		public ValkyrieStat(UnitRule rule, UnitStats stats)
		{
			// Each name must exist in rule.Stats with an entry at stats.level for the lookup to
			// succeed.
			flightTakeOffWindup = rule.Stats["flightTakeOffWindup"][stats.level];
			flightTakeOffDuration = rule.Stats["flightTakeOffDuration"][stats.level];
			flightLandWindup = rule.Stats["flightLandWindup"][stats.level];
			flightLandDuration = rule.Stats["flightLandDuration"][stats.level];
			groundMinDuration = rule.Stats["groundMinDuration"][stats.level];
			groundCooldownDuration = rule.Stats["groundCooldownDuration"][stats.level];
			groundUnitSearchRange = rule.Stats["groundUnitSearchRange"][stats.level];
			minTargetsForLanding = rule.Stats["minTargetsForLanding"][stats.level];
			damageMultiplierIncrease = rule.Stats["damageMultiplierIncrease"][stats.level];
			titanDamageMultiplierIncrease = rule.Stats["titanDamageMultiplierIncrease"][stats.level];
			damageMultiplierDuration = rule.Stats["damageMultiplierDuration"][stats.level];
			// Each flag is true for any non-zero table entry, so 0 turns that buff target off and
			// 1 turns it on.
			applyBuffToSelf = rule.Stats["applyBuffToSelf"][stats.level] != 0;
			applyBuffToFlying = rule.Stats["applyBuffToFlying"][stats.level] != 0;
			applyBuffToTroops = rule.Stats["applyBuffToTroops"][stats.level] != 0;
			applyBuffToTitans = rule.Stats["applyBuffToTitans"][stats.level] != 0;
		}
	}
}
