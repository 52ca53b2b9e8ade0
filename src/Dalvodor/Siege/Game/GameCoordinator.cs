using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Runs one battle: holds its simulation context and the ids of its two players. The battle
	/// classes fill in how it starts and steps the simulation.
	/// </summary>
	public class GameCoordinator : MonoBehaviour
	{
		public static GameCoordinator instance;

		public GameSimulationContext gameSimulationContext;
		public string[] playerIds = new string[2];
		public int[] teamMaterialIndex;
		public GameObject unitVisualizerFactory;

		protected virtual void Awake()
		{
			instance = this;
		}

		public virtual void StartBattle()
		{
			gameSimulationContext = new GameSimulationContext();
		}

		protected virtual void OnDestroy()
		{
			if (instance == this)
			{
				instance = null;
			}
		}
	}

	/// <summary>
	/// A battle played through the relay server against another player.
	/// </summary>
	public class BattleRelayGameCoordinator : GameCoordinator
	{
		public string battleToken;
		public PlayerBattleRewardPayload battleRewards;

		/// <summary>
		/// The rewards the server gave for the finished battle, shown when the battle ends.
		/// </summary>
		public void BattleResultsFromServer(PlayerBattleRewardPayload payload)
		{
			battleRewards = payload;
		}

		/// <summary>
		/// A widened matchmaking search answers with a new token to wait on.
		/// </summary>
		public void HandleIncreaseMatchMakingResponse(bool succeeded, BattleTokenPayload payload)
		{
			if (succeeded && payload != null)
			{
				battleToken = payload.battleToken;
			}
		}
	}
}
