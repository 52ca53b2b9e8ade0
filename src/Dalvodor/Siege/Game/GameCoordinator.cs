using System.Collections;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Runs one battle: holds its simulation context and the ids of its two players, loads the
	/// kingdoms, and steps the simulation in real time once the gates are open. Each kind of battle
	/// sets up the context and says what its end shows.
	/// </summary>
	public class GameCoordinator : MonoBehaviour
	{
		public static GameCoordinator instance;

		// The battle scene's objects; the log and the factories are read through their components
		// (ILog, IUnitVisualizerFactory, IProjectileVisualizerFactory, ISpellVisualizerFactory).
		public GameObject logObject;
		public GameObject unitVisualizerFactory;
		public GameObject projectileVisualizerFactory;
		public GameObject spellVisualizerFactory;
		public KingdomLoader kingdomLoader;

		public GameSimulationContext gameSimulationContext;
		/// <summary>
		/// Each player's team look (material index), as seen from the local player's side.
		/// </summary>
		public int[] teamMaterialIndex;
		/// <summary>
		/// The battle screen: the main menu's gameplay UI, taken over while the kingdoms load.
		/// </summary>
		[System.NonSerialized]
		public GameplayUI gameUI;
		public KingdomAssetTracker[] kingdomAssetTrackers = new KingdomAssetTracker[2];
		public string[] playerIds = new string[2];

		// Battle time not simulated yet (ms), and the next turn the local command goes out for.
		float pendingMilliseconds;
		int nextCommandTurn;

		protected virtual void Awake()
		{
			instance = this;
		}

		/// <summary>
		/// Steps the simulation in real time: battle time runs at the match's GameSpeedMultiplier
		/// (per mille) in 50 ms frames. The local player's command goes out once a turn; a frame
		/// waits until every player's command for its turn is in.
		/// </summary>
		protected virtual void Update()
		{
			var context = gameSimulationContext;
			if (context == null || !context.gameRunning) {
				return;
			}
			pendingMilliseconds += Time.deltaTime * context.ruleset.MatchRuleset.GameSpeedMultiplier;
			while (context.gameRunning && pendingMilliseconds >= LockstepSimulation.FrameMilliseconds) {
				if (nextCommandTurn <= context.simulationManager.LockStepTurnID) {
					SendLocalCommand(nextCommandTurn++);
				}
				if (!context.simulationManager.AdvanceFrame()) {
					break;
				}
				pendingMilliseconds -= LockstepSimulation.FrameMilliseconds;
			}
		}

		/// <summary>
		/// The local player's actions gathered since the last turn go to the other players and into
		/// the local simulation as its command for the turn.
		/// </summary>
		protected virtual void SendLocalCommand(int turn)
		{
			var context = gameSimulationContext;
			var command = (ComboCommand)context.commandQueue.GetCommandForFrame(context.lockstepSimulation);
			command.simulationHashValue = context.simulationManager.SimulationHash;
			context.networkMessenger.AskPlayersToConfirmCommand(turn, command);
			context.simulationManager.OtherPlayerSentCommand(command, context.networkMessenger.localPlayerIndex, turn);
		}

		public void LoadKingdoms()
		{
			var pmc = GameMaster.instance.pmc;
			gameUI = pmc.gameplayUI;
			pmc.mainMenu.gameObject.SetActive(false);
			kingdomLoader.LoadKingdoms(gameSimulationContext);
		}

		public virtual void KingdomsLoaded()
		{
			// This side is ready for the gates.
			gameSimulationContext.networkMessenger.SendGamePreparedMessage();
		}

		/// <summary>
		/// The gates are open: the simulation runs from here on.
		/// </summary>
		public virtual void StartBattle()
		{
			if (gameSimulationContext != null) {
				gameSimulationContext.gameRunning = true;
			}
		}

		public virtual void OnBattleCompleted()
		{
		}

		public virtual void OnShowPlayerEmote(int playerIndex, int emoteIndex)
		{
		}

		/// <summary>
		/// Back to the main menu: the battle screen lets go of the battle, the kingdoms unload and
		/// the battle scene's objects go.
		/// </summary>
		public virtual void LeaveBattle()
		{
			if (gameSimulationContext != null) {
				gameSimulationContext.gameRunning = false;
			}
			if (gameUI != null) {
				gameUI.OnContextRemoved();
			}
			GameMaster.instance.pmc.mainMenu.gameObject.SetActive(true);
			StartCoroutine(CloseBattleScene());
		}

		IEnumerator CloseBattleScene()
		{
			yield return StartCoroutine(kingdomLoader.UnloadKingdoms());
			Destroy(gameObject);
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

	/// <summary>
	/// A battle against the trainer.
	/// </summary>
	public class TrainerGameCoordinator : GameCoordinator
	{
	}
}
