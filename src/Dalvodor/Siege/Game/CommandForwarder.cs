using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Turns what one player does on the battle screen into game actions in the context's command
	/// queue, aimed at the turn the simulation waits on next.
	/// </summary>
	public class CommandForwarder
	{
		protected readonly GameSimulationContext gameSimulationContext;
		int actionNumber;

		public CommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex)
		{
			this.gameSimulationContext = gameSimulationContext;
			this.playerIndex = playerIndex;
		}

		public int playerIndex { get; private set; }

		/// <summary>
		/// The player acted for from now on (a replay's viewpoint switch).
		/// </summary>
		public void ChangePlayerIndex(int playerIndex)
		{
			this.playerIndex = playerIndex;
		}

		public void PlayCard(int cardId, Vector2Fixed position)
		{
			var simulationManager = gameSimulationContext.simulationManager;
			ForwardAction(new GameAction() {
				playerId = playerIndex,
				actionType = ActionType.PlayCard,
				actionId = cardId,
				actionPositionX = position.X,
				actionPositionY = position.Y,
				targetSimulationFrame = simulationManager.LockStepTurnID + simulationManager.commandTurnDelay,
				actionNumber = actionNumber++
			});
		}

		public void PlayRune()
		{
			var simulationManager = gameSimulationContext.simulationManager;
			ForwardAction(new GameAction() {
				playerId = playerIndex,
				actionType = ActionType.PlayRune,
				targetSimulationFrame = simulationManager.LockStepTurnID + simulationManager.commandTurnDelay,
				actionNumber = actionNumber++
			});
		}

		protected virtual void ForwardAction(GameAction action)
		{
			gameSimulationContext.commandQueue.AddPlayerCommand(action);
		}
	}

	/// <summary>
	/// A replay's forwarder: the viewer's plays go nowhere.
	/// </summary>
	public class NullCommandForwarder : CommandForwarder
	{
		public NullCommandForwarder(GameSimulationContext gameSimulationContext, int playerIndex) : base(gameSimulationContext, playerIndex)
		{
		}

		protected override void ForwardAction(GameAction action)
		{
		}
	}
}
