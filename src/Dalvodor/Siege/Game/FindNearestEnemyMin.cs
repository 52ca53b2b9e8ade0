/*
 * Finds a unit's target as the nearest object the spatial partition returns within the unit's
 * search radius that passes its verification predicate, also passing a minimum search radius.
 */
namespace Dalvodor.Siege.Game
{
	public class FindNearestEnemyMin : IFindTarget
	{
		public FindNearestEnemyMin()
		{
		}

		public void Initialize(Unit unit)
		{
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				(unit.unitStatsModifier.targetSearchStat as MinRangeSearchStatModifier).minimumSearchRadius
			) as Unit;
		}
	}
}
