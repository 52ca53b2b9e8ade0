using System.Collections;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// A battle of two players on one device. Both players come from the demo player models; each
	/// plays through the gameplay UI of its own camera (player i through camera i, the local player
	/// 0 through the main menu's), and both sides' cards go into one merged command queue. No
	/// messages are sent, so the coordinator itself lets both players' commands through each turn.
	/// </summary>
	public class LocalGameCoordinator : GameCoordinator
	{
		public SiegeCameraControl[] sceneCameraControls;
		public DemoPlayerModelProvider playerModelProvider;
		/// <summary>
		/// Real seconds the opening gates stay, as long as their animation.
		/// </summary>
		public float gatesSeconds = 4.8f;
		/// <summary>
		/// The seed of the battle's random outcomes, picked when it starts.
		/// </summary>
		public uint gameSeed;

		void Start()
		{
			StartBattle();
		}

		public override void StartBattle()
		{
			var messenger = new SideBySideNetworkMessenger();
			int localPlayerIndex = messenger.localPlayerIndex;
			// As the replay does: the material indices are swapped for player 0's view.
			teamMaterialIndex = localPlayerIndex == 0 ? new int[] { 1, 0 } : new int[] { 0, 1 };
			gameSeed = (uint)Random.Range(int.MinValue, int.MaxValue);

			var gameMaster = GameMaster.instance;
			gameSimulationContext = new GameSimulationContext();
			messenger.gameSimulationContext = gameSimulationContext;
			gameSimulationContext.log = logObject.GetComponent<ILog>();
			gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
			gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
			gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
			gameSimulationContext.ruleset = gameMaster.BattleRuleset;
			for (int i = 0; i < 2; i++) {
				gameSimulationContext.playerProfiles[i] = playerModelProvider.GetPlayerModel(i).GetPlayerProfile(gameMaster.MetaRuleset);
			}
			gameSimulationContext.InitializeSimulationContext(messenger, 2, 0, gameSeed, OnBattleCompleted, OnShowPlayerEmote);
			gameSimulationContext.commandQueue = new MergedCommandQueue();

			var pmc = gameMaster.pmc;
			for (int i = 0; i < sceneCameraControls.Length; i++) {
				var cameraControl = sceneCameraControls[i];
				var gameplayUI = i == localPlayerIndex ? pmc.gameplayUI : cameraControl.gameplayUI;
				cameraControl.AssignPlayerIndex(i);
				gameplayUI.InitializeGameUI(new CommandForwarder(gameSimulationContext, i), cameraControl.theCamera, gameSimulationContext);
				cameraControl.RegisterGameplayUI(gameplayUI);
				if (i == localPlayerIndex) {
					pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
					gameplayUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
				}
			}
			LoadKingdoms();
		}

		/// <summary>
		/// The merged command carries both sides' actions; the other player's turn is confirmed with
		/// an empty command beside it.
		/// </summary>
		protected override void SendLocalCommand(int turn)
		{
			base.SendLocalCommand(turn);
			gameSimulationContext.simulationManager.OtherPlayerSentCommand(new ComboCommand(), 1, turn);
		}

		public override void KingdomsLoaded()
		{
			base.KingdomsLoaded();
			StartCoroutine(RunGates());
		}

		IEnumerator RunGates()
		{
			foreach (var cameraControl in sceneCameraControls) {
				cameraControl.gameplayUI.StartGameGates();
			}
			yield return new WaitForSecondsRealtime(gatesSeconds);
			foreach (var cameraControl in sceneCameraControls) {
				cameraControl.gameplayUI.RemoveGameGates();
			}
			base.StartBattle();
		}

		public override void OnBattleCompleted()
		{
			base.OnBattleCompleted();
			var context = gameSimulationContext;
			float seconds = context.lockstepSimulation.SimulationFrame / (float)context.lockstepSimulation.SimulationFramesPerSecond;
			for (int i = 0; i < sceneCameraControls.Length; i++) {
				bool won = context.winner == (i == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1);
				sceneCameraControls[i].gameplayUI.EndGame(context, won, seconds, new PlayerBattleRewardPayload() { DestructionPoints = context.playerDestructionPoints[i] });
			}
		}

		public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
		{
			base.OnShowPlayerEmote(playerIndex, emoteIndex);
			for (int i = 0; i < sceneCameraControls.Length; i++) {
				sceneCameraControls[i].gameplayUI.ShowEmote(playerIndex == i, emoteIndex);
			}
		}
	}
}
