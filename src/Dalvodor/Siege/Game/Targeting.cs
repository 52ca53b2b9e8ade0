using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.SpatialSystem;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// How a unit picks a target for one of its attacks.
	/// </summary>
	public interface IFindTarget
	{
		void Initialize(Unit unit);
		Unit Find(Unit unit, int targetIndex);
	}

	/// <summary>
	/// The nearest enemy within the search radius that the unit's attack accepts.
	/// </summary>
	public class FindNearestEnemy : IFindTarget
	{
		public void Initialize(Unit unit)
		{
		}

		public Unit Find(Unit unit, int targetIndex)
		{
			var verification = unit.unitAttack as ITargetVerification;
			return unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(
				unit.Position,
				unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
				unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate,
				0,
				verification == null ? (System.Predicate<ISpatialObject>)null : verification.VerifyTargetObject) as Unit;
		}
	}

	/// <summary>
	/// Runs the target searches units ask for, a few per frame in the order asked, and hands the
	/// result to the unit's attack. A unit's search for an attack is queued once; one that finds
	/// nothing is tried again on a later frame.
	/// </summary>
	public class TargetSearchLimiter : Dalvodor.Lockstep.Simulation.ILockstepSimulant
	{
		private class Request
		{
			public Unit unit;
			public int targetIndex;
			public bool optional;
		}

		private readonly List<Request> requests = new List<Request>();

		public TargetSearchLimiter(GameSimulationContext context)
		{
			context.lockstepSimulation.AddSimulant(this);
		}

		public bool SimulationActive { get { return true; } }

		public void ScheduleTargetSearch(Unit unit, int targetIndex)
		{
			Schedule(unit, targetIndex, false);
		}

		public void ScheduleOptionalTargetSearch(Unit unit, int targetIndex)
		{
			Schedule(unit, targetIndex, true);
		}

		private void Schedule(Unit unit, int targetIndex, bool optional)
		{
			foreach (var request in requests) {
				if (request.unit == unit && request.targetIndex == targetIndex) {
					// A required search outranks an optional one already waiting.
					request.optional &= optional;
					return;
				}
			}
			requests.Add(new Request { unit = unit, targetIndex = targetIndex, optional = optional });
		}

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			int count = System.Math.Min(requests.Count, GameConstants.TargetSearchesPerFrame);
			var batch = requests.GetRange(0, count);
			requests.RemoveRange(0, count);
			foreach (var request in batch) {
				Unit unit = request.unit;
				if (!unit.Alive || unit.unitTarget == null || unit.unitAttack == null) {
					continue;
				}
				Unit target = unit.unitTarget.Find(unit, request.targetIndex);
				var gyrocopter = unit.unitAttack as GyrocopterAttacks;
				if (target == null && gyrocopter != null) {
					target = unit.gameSimulationContext.spatialPartition.GetNearestObjectInRadius(unit.Position,
						unit.unitStatsModifier.targetSearchStat.targetSearchRadius,
						unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate, 0, gyrocopter.VerifyTargetObjectSecondPass) as Unit;
				}
				if (request.optional) {
					// Nothing better in reach: the unit keeps the target it has.
					unit.unitAttack.OptionalTargetFound(unit, request.targetIndex, target ?? unit.unitAttack.currentTarget);
				} else if (target != null) {
					unit.unitAttack.TargetFound(unit, request.targetIndex, target);
				} else if (request.targetIndex == 0) {
					Schedule(unit, 0, false);
				}
			}
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			return Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(requests.Count, hashValue);
		}
	}
}
