using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Simulation
{
	/// <summary>
	/// Turns the players' commands into frames. Turn N is simulation frame N: it runs only once a
	/// command for it has come from every player (an empty one for a quiet turn). Each action waits
	/// for its targetSimulationFrame (run at once when that frame is past); actions of one frame run
	/// by actionNumber, then player.
	/// </summary>
	public class SimulationManager
	{
		private readonly GameSimulationContext context;
		private readonly int numberOfPlayers;
		private readonly SortedDictionary<int, List<KeyValuePair<int, ComboCommand>>> receivedCommands = new SortedDictionary<int, List<KeyValuePair<int, ComboCommand>>>();
		private readonly List<GameAction> pendingActions = new List<GameAction>();

		// Turns between making a command and the turn it is sent for, so it reaches the other
		// player in time.
		public readonly int commandTurnDelay;

		public SimulationManager(GameSimulationContext context, int numberOfPlayers, int commandTurnDelay)
		{
			this.context = context;
			this.numberOfPlayers = numberOfPlayers;
			this.commandTurnDelay = commandTurnDelay;
		}

		/// <summary>
		/// The turn the simulation waits on next.
		/// </summary>
		public int LockStepTurnID { get; private set; }

		/// <summary>
		/// The hash of the simulation after the last frame run.
		/// </summary>
		public ulong SimulationHash { get; private set; }

		public void OtherPlayerSentCommand(ComboCommand command, int playerIndex, int lockStepTurnID)
		{
			if (lockStepTurnID < LockStepTurnID) {
				return;
			}
			List<KeyValuePair<int, ComboCommand>> commands;
			if (!receivedCommands.TryGetValue(lockStepTurnID, out commands)) {
				receivedCommands[lockStepTurnID] = commands = new List<KeyValuePair<int, ComboCommand>>();
			}
			commands.Add(new KeyValuePair<int, ComboCommand>(playerIndex, command));
		}

		/// <summary>
		/// Runs the next frame if the battle is running and its turn's commands are all in; the
		/// coordinator calls this every 50 ms of battle time.
		/// </summary>
		public bool AdvanceFrame()
		{
			List<KeyValuePair<int, ComboCommand>> commands;
			if (!context.gameRunning || !receivedCommands.TryGetValue(LockStepTurnID, out commands) || commands.Count < numberOfPlayers) {
				return false;
			}
			receivedCommands.Remove(LockStepTurnID);
			foreach (var command in commands.OrderBy(pair => pair.Key)) {
				pendingActions.AddRange(command.Value.gameActions);
			}
			long frame = context.lockstepSimulation.SimulationFrame;
			var due = pendingActions.Where(action => action.targetSimulationFrame <= frame)
				.OrderBy(action => action.targetSimulationFrame).ThenBy(action => action.actionNumber).ThenBy(action => action.playerId).ToList();
			pendingActions.RemoveAll(action => action.targetSimulationFrame <= frame);
			foreach (var action in due) {
				context.ApplyGameAction(action);
			}
			context.lockstepSimulation.SimulateFrame();
			LockStepTurnID++;
			SimulationHash = context.lockstepSimulation.CalculateHash();
			context.FrameSimulated();
			return true;
		}
	}
}
