using System.Collections.Generic;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// All the actions a player made in one lockstep turn, with the simulation hash they were made on.
	/// </summary>
	public class ComboCommand : LockstepCommand
	{
		public List<GameAction> gameActions;
		public ulong simulationHashValue;

		public ComboCommand()
		{
			gameActions = new List<GameAction>();
		}
	}
}
