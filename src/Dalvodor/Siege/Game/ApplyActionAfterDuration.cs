/*
 * Runs a callback after a stretch of simulated battle time. ScheduleAction registers a one-shot
 * simulant with the lockstep simulation. Each update subtracts the elapsed time, and once the
 * remainder reaches zero or below the action runs and the simulant reports itself inactive.
 */
using System;
using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Runs an action inside the simulation once that much battle time has passed.
	/// </summary>
	public class ApplyActionAfterDuration : ILockstepSimulant
	{
		/// <summary>
		/// Counts down from the scheduled delay and may end below zero when a frame overshoots.
		/// </summary>
		private long remainingMilliseconds;
		private Action action;

		public static void ScheduleAction(GameSimulationContext context, int milliseconds, Action action)
		{
			context.lockstepSimulation.AddSimulant(new ApplyActionAfterDuration { remainingMilliseconds = milliseconds, action = action });
		}

		public bool SimulationActive { get { return action != null; } }

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			remainingMilliseconds -= elapsedMilliseconds;
			if (remainingMilliseconds <= 0) {
				// The action is cleared before it runs, so SimulationActive is already false and
				// no later update can run it a second time.
				Action due = action;
				action = null;
				due();
			}
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			return Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(remainingMilliseconds, hashValue);
		}
	}
}
