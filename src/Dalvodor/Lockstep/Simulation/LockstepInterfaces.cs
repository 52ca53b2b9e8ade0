using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Lockstep.Simulation
{
	/// <summary>
	/// The lockstep simulation that commands are gathered for; stepped by the game coordinator.
	/// </summary>
	public interface ILockstepSimulation
	{
	}

	/// <summary>
	/// Anything the lockstep simulation steps each frame (units).
	/// </summary>
	public interface ILockstepSimulant
	{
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
