using System;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Lockstep.Simulation
{
	/// <summary>
	/// The lockstep simulation that commands are gathered for; stepped by the game coordinator.
	/// </summary>
	public interface ILockstepSimulation
	{
		/// <summary>
		/// Visits every live simulant once, in the order they were added.
		/// </summary>
		void Process(Action<ILockstepSimulant> action);
		/// <summary>
		/// Frames simulated so far; each frame is 50 ms of battle time.
		/// </summary>
		long SimulationFrame { get; }
		int SimulationFramesPerSecond { get; }
		void ApplyHashContribution(IHashContributor hashContributor);
	}

	/// <summary>
	/// Anything the lockstep simulation steps each frame (units).
	/// </summary>
	public interface ILockstepSimulant : IHashContributor
	{
		/// <summary>
		/// False once the simulant is finished; the simulation drops it after the frame.
		/// </summary>
		bool SimulationActive { get; }
		void SimulationUpdate(long elapsedMilliseconds);
	}

	/// <summary>
	/// Folds its own state into the simulation hash, so peers can compare their battles.
	/// </summary>
	public interface IHashContributor
	{
		ulong ContributeToHash(ulong hashValue);
	}

	/// <summary>
	/// Collects the local player's actions and hands them out once per lockstep frame.
	/// </summary>
	public interface ICommandQueue
	{
		void AddPlayerCommand(GameAction action);
		LockstepCommand GetCommandForFrame(ILockstepSimulation simulation);
	}

	/// <summary>
	/// Sends the lockstep turn messages to the other players.
	/// </summary>
	public interface INetworkMessenger
	{
		int localPlayerIndex { get; }
		void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command);
		void NotifyPlayersOfConfirmation(int lockStepTurnID);
		void SendGamePreparedMessage();
		void SendEmoteMessage(int lockStepTurnID, int emoteIndex);
	}

	public interface ILog
	{
		void Log(string message);
		void LogWarning(string warningMessage);
		void LogError(string errorMessage);
	}

	/// <summary>
	/// One player's command for one lockstep turn.
	/// </summary>
	public class LockstepCommand
	{
	}
}
