using System;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;

namespace Dalvodor.Lockstep.Simulation
{
	/// <summary>
	/// The simulants of one battle, stepped together in fixed 50 ms frames in the order they were
	/// added, and the hash of their state.
	/// </summary>
	public class LockstepSimulation : ILockstepSimulation
	{
		public const int FrameMilliseconds = 50;

		private readonly List<ILockstepSimulant> simulants = new List<ILockstepSimulant>();
		private readonly List<IHashContributor> hashContributors = new List<IHashContributor>();

		public long SimulationFrame { get; private set; }

		public int SimulationFramesPerSecond { get { return 1000 / FrameMilliseconds; } }

		public void AddSimulant(ILockstepSimulant simulant)
		{
			simulants.Add(simulant);
		}

		public void Process(Action<ILockstepSimulant> action)
		{
			// Simulants added while processing wait for the next pass.
			int count = simulants.Count;
			for (int i = 0; i < count; i++) {
				if (simulants[i].SimulationActive) {
					action(simulants[i]);
				}
			}
		}

		public void ApplyHashContribution(IHashContributor hashContributor)
		{
			hashContributors.Add(hashContributor);
		}

		public void SimulateFrame()
		{
			Process(simulant => simulant.SimulationUpdate(FrameMilliseconds));
			simulants.RemoveAll(simulant => !simulant.SimulationActive);
			SimulationFrame++;
		}

		public ulong CalculateHash()
		{
			ulong hash = FNVIncrementalHash.CalculateIncrementalHash(SimulationFrame, FNVIncrementalHash.OffsetBasis);
			Process(simulant => hash = simulant.ContributeToHash(hash));
			foreach (var contributor in hashContributors) {
				hash = contributor.ContributeToHash(hash);
			}
			return hash;
		}
	}
}
