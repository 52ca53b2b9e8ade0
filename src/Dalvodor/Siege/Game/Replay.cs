/*
 * Plays back a recorded battle through the lockstep simulation, feeding logged frame actions in
 * place of live input. SetupReplay stores the log and viewpoint in statics before the scene
 * starts. Start loads the log's ruleset if it differs from the current one, InitializeGame builds
 * the simulation context from the log's seed, and once kingdoms load the entry gates run and
 * base.StartBattle begins play. Each Update injects the logged command, connection events and
 * emotes for the next lockstep turn, and ends the game once the log's last frame is passed.
 */
using System.Collections;
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	public class ReplayGameCoordinator : GameCoordinator, INetworkMessenger, IHashContributor {
		public SiegeCameraControl[] sceneCameraControls;

		/// <summary>
		/// Static so SetupReplay can set it before this component exists; every instance reads the
		/// same log.
		/// </summary>
		static private BattleLog battleLog;
		static private int viewpointPlayerIndex;
		
		/// <summary>
		/// The next lockstep turn still waiting for its command; it advances by one each time a
		/// turn is injected.
		/// </summary>
		int currentCommandLockstepTurnId;
		/// <summary>
		/// Each of these cursors moves forward only while its entry's frame equals the current
		/// turn. The lists are therefore consumed in order, and an entry whose frame has already
		/// passed is never reached.
		/// </summary>
		int lockstepFrameActionIndex;
		int playerEventFrameActionIndex;
		int playerEmoteIndex;
		NullCommandForwarder playerCommandForwarder;
		BattleRuleset replayRuleset;
		int currentViewpointPlayerIndex;
		
		public static PlayerProfile[] playerProfiles{
			get {
				// Null until a replay has been set up.
				return battleLog == null ? null : battleLog.header.players;
			}
		}
		
		public string MatchGUID {
			get {
				return battleLog.header.matchGUID;
			}
		}
		public static void SetupReplay(BattleLog battleLog, int playerViewpoint) {
			ReplayGameCoordinator.battleLog = battleLog;
			ReplayGameCoordinator.viewpointPlayerIndex = playerViewpoint;
		}

		/// <summary>
		/// Waits one frame before reading the statics and GameMaster. If the log's ruleset version
		/// differs from the loaded one, it fetches that version and continues in
		/// StartAfterRulesLoaded; otherwise it starts at once.
		/// </summary>
		IEnumerator Start() {
			yield return null;

			currentViewpointPlayerIndex = viewpointPlayerIndex;
			replayRuleset = GameMaster.instance.BattleRuleset;
			if (battleLog.rulesetId != replayRuleset.RulesetVersion) {
				new LoadBattleRulesetWebRequest().Send(battleLog.rulesetId, StartAfterRulesLoaded );
			} else {
				StartBattle();
			}
		}

		void StartAfterRulesLoaded(BattleRuleset ruleset) {
			ruleset.FillOutRuleStats();
			replayRuleset = ruleset;
			// The version is checked again after loading. If the fetched ruleset still does not
			// match, the replay is abandoned with a message rather than played under different
			// rules.
			if (battleLog.rulesetId != replayRuleset.RulesetVersion) {
				if(GameMaster.instance != null && GameMaster.instance.pmc != null && GameMaster.instance.pmc.mainMenu != null) GameMaster.instance.pmc.mainMenu.ShowFloatingText(I2.Loc.ScriptLocalization.Get("ReplayUnavailable"),Color.white);
				LeaveBattle();
			} else {
				StartBattle();
			}
		}
		
		public void InitializeGame() {
			p0DisconnectedAtLeastOnce = false;
			p1DisconnectedAtLeastOnce = false;
			player0IsDisconnected = false;
			player1IsDisconnected = false;
			// The team material order flips with the local index: viewpoint 0 gets {1,0} and
			// viewpoint 1 gets {0,1}.
			if(localPlayerIndex == 0) {
				teamMaterialIndex = new int[] {
					1,0
				};
			} else {
				teamMaterialIndex = new int[] {
					0,1
				};
			}

			gameSimulationContext = new GameSimulationContext();
			gameSimulationContext.log = logObject.GetComponent<ILog>();
			gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
			gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
			gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
			gameSimulationContext.ruleset = replayRuleset;
			gameSimulationContext.boostedCard = battleLog.header.boostedCard;
			gameSimulationContext.playerProfiles = battleLog.header.players;


			// Two players and the log's seed, so the simulation can reproduce the recorded match
			// from the same commands.
			gameSimulationContext.InitializeSimulationContext(this, 2, 0, battleLog.gameSeed, OnBattleCompleted, OnShowPlayerEmote);
			// Registers this coordinator so ContributeToHash mixes the match bracket and GUID into
			// the simulation hash.
			this.gameSimulationContext.lockstepSimulation.ApplyHashContribution(this);
			gameSimulationContext.commandQueue = new MergedCommandQueue();
			playerCommandForwarder = new NullCommandForwarder(gameSimulationContext,localPlayerIndex);
			// Every camera gets the viewpoint index, but only active cameras are wired to the
			// shared gameplay UI and victory reward UI.
			for(int i = 0; i<sceneCameraControls.Length;++i) {			
				sceneCameraControls[i].AssignPlayerIndex(localPlayerIndex);
				if(sceneCameraControls[i].gameObject.activeSelf) {
					var pmc = GameMaster.instance.pmc;
					var gameplayUI = pmc.gameplayUI;
					gameplayUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
					sceneCameraControls[i].RegisterGameplayUI(gameplayUI);
					pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
					gameplayUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
				}
			}
			LoadKingdoms();
			GameMaster.instance.hideHealthBars = false;
		}
		
		protected override void Update() {
			bool gameWasAlreadyComplete = gameSimulationContext != null ? (gameSimulationContext.gameComplete) : false;
			base.Update ();
			if(gameSimulationContext != null && gameSimulationContext.gameRunning) {
				// Injects at most one turn per Update, and only when the simulation has reached
				// the turn waiting for input. A turn with no logged actions still gets an empty
				// ComboCommand, so every turn receives a command.
				if(currentCommandLockstepTurnId == gameSimulationContext.simulationManager.LockStepTurnID) {
					// For example, if the next logged entry is for turn 12 and the current turn is
					// 10, turns 10 and 11 get empty commands and turn 12 gets the logged actions.
					if(lockstepFrameActionIndex < battleLog.lockstepFrameActions.Count && battleLog.lockstepFrameActions[lockstepFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId) {
						var combo = new ComboCommand();
						combo.gameActions = battleLog.lockstepFrameActions[lockstepFrameActionIndex].frameActions;
						// All logged actions are delivered as player 0's command for this turn.
						gameSimulationContext.simulationManager.OtherPlayerSentCommand(combo,0,currentCommandLockstepTurnId);
						lockstepFrameActionIndex++;
					} else {
						var combo = new ComboCommand();
						gameSimulationContext.simulationManager.OtherPlayerSentCommand(combo,0,currentCommandLockstepTurnId);
					}

					// Perform any player events for the current lockstep frame (connect/disconnect for now)
					if(battleLog.playerConnectionEvents != null) {
						// A disconnect marks the player as disconnected and as having dropped at
						// least once. The banner shows only when that player is the viewpoint's
						// opponent, and a reconnect banner shows only if that player had
						// disconnected earlier in the replay.
						while(playerEventFrameActionIndex < battleLog.playerConnectionEvents.Count &&
						      battleLog.playerConnectionEvents[playerEventFrameActionIndex].lockstepFrameNumber == currentCommandLockstepTurnId) {
							Debug.Log(string.Format("Player event: player index {0}, disconnected {1}",battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex,battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect));
							var playerConnectUI = PlayerConnectNotificationUI.instance;
							if(battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 &&
						           battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect) {
								p0DisconnectedAtLeastOnce = true;
								player0IsDisconnected = true;
								if(playerConnectUI != null && currentViewpointPlayerIndex == 1) {
									playerConnectUI.OnOpponentDisconnect();
								}
							} else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 &&
							           battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect) {
								p1DisconnectedAtLeastOnce = true;
								player1IsDisconnected = true;
								if(playerConnectUI != null && currentViewpointPlayerIndex == 0) {
									playerConnectUI.OnOpponentDisconnect();
								}
							} else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 0 &&
							           !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect) {
								player0IsDisconnected = false;
								if(playerConnectUI != null && currentViewpointPlayerIndex == 1 && p0DisconnectedAtLeastOnce) {
									playerConnectUI.OnOpponentReconnect();
								}
							} else if (battleLog.playerConnectionEvents[playerEventFrameActionIndex].playerIndex == 1 &&
							           !battleLog.playerConnectionEvents[playerEventFrameActionIndex].disconnect) {
								player1IsDisconnected = false;
								if(playerConnectUI != null && currentViewpointPlayerIndex == 0 && p1DisconnectedAtLeastOnce) {
									playerConnectUI.OnOpponentReconnect();
								}
							}
							playerEventFrameActionIndex++;
						}
					}

					if(battleLog.playerEmoteEvents != null) {
						while(playerEmoteIndex < battleLog.playerEmoteEvents.Count &&
						      battleLog.playerEmoteEvents[playerEmoteIndex].lockstepFrameNumber == currentCommandLockstepTurnId) {
							gameSimulationContext.ShowPlayerEmote(battleLog.playerEmoteEvents[playerEmoteIndex].playerIndex,battleLog.playerEmoteEvents[playerEmoteIndex].emoteIndex);
							playerEmoteIndex++;
						}
					}
					currentCommandLockstepTurnId++;
				}
				// Ends with the logged completion reason once the simulation passes the last
				// recorded frame; with a last frame of 3600, it ends at frame 3601.
				if(gameSimulationContext.lockstepSimulation.SimulationFrame > battleLog.lastSimulationFrame) {
					gameSimulationContext.EndGameSimulation(battleLog.header.completionReason);
				}
				
			}
		}
		
		public override void StartBattle() {
			InitializeGame();
		}
		
		public override void LeaveBattle() {
			GameMaster.instance.hideHealthBars = true;
			ReplayControlUI.instance.DisableReplayControls();
			base.LeaveBattle();
		}
		
		public override void OnBattleCompleted() {
			base.OnBattleCompleted ();
			PlayerBattleRewardPayload rewardPayload = new PlayerBattleRewardPayload();
			// Uses the destruction points of the current viewpoint player, which may differ from
			// the one the replay started with.
			rewardPayload.DestructionPoints = gameSimulationContext.playerDestructionPoints[currentViewpointPlayerIndex];
			DisplayBattleCompleted(gameSimulationContext, rewardPayload);
		}
		
		public void DisplayBattleCompleted(GameSimulationContext context, PlayerBattleRewardPayload rewardPayload) {
			bool playerWon;
			// A win requires the viewpoint player to match context.winner, and a draw counts as
			// not won. The duration passed on is frames over frames per second, so 5400 frames at
			// 30 fps gives 180 seconds.
			if(currentViewpointPlayerIndex == 0 && context.winner == WinningPlayer.Player0 || currentViewpointPlayerIndex == 1 && context.winner == WinningPlayer.Player1) {
				playerWon = true;
			} else {
				playerWon = false;
			}
			sceneCameraControls[viewpointPlayerIndex].gameplayUI.EndGame(context,context.winner != WinningPlayer.Draw && playerWon,context.lockstepSimulation.SimulationFrame / (float)context.lockstepSimulation.SimulationFramesPerSecond,rewardPayload);
			
		}
		public override void KingdomsLoaded () {
			base.KingdomsLoaded ();
			// Gates run after kingdoms load; the battle itself starts only when RunGates finishes.
			StartCoroutine(RunGates());
			ReplayControlUI.instance.ActivateReplayControls();
		}
		
		/// <summary>
		/// Shows the start gates and mana, waits 4.8 real-time seconds, then removes the gates. The
		/// battle starts through base.StartBattle, bypassing this class's override, which would run
		/// InitializeGame again.
		/// </summary>
		IEnumerator RunGates() {
			GameplayUI gameplayUI = gameUI as GameplayUI;
			if(gameplayUI != null) {
				gameplayUI.StartGameGates();
				gameplayUI.UpdateManaUI();
			}

			yield return new WaitForSecondsRealtime(4.8f);//For whatever reason, WaitforSecondsRealtime actually matches the gates indicators perfectly. The unchanging timescale seems like a likely suspect.
			gameplayUI.RemoveGameGates();
			base.StartBattle();
		}
		
		/// <summary>
		/// Flips the viewpoint between 0 and 1. It hands the current UI to the other camera,
		/// switches the forwarder, rebinds every active camera, and redraws the disconnect banner
		/// for the new opponent.
		/// </summary>
		public void ChangeViewpointPlayer() {
			sceneCameraControls[1-currentViewpointPlayerIndex].RegisterGameplayUI(sceneCameraControls[currentViewpointPlayerIndex].gameplayUI);
			currentViewpointPlayerIndex = 1 - currentViewpointPlayerIndex;
			playerCommandForwarder.ChangePlayerIndex(currentViewpointPlayerIndex);
			for(int i = 0;i <sceneCameraControls.Length;++i) {
				sceneCameraControls[i].AssignPlayerIndex(currentViewpointPlayerIndex);
				if(sceneCameraControls[i].gameObject.activeSelf) {
					var pmc = GameMaster.instance.pmc;
					var gameplayUI = pmc.gameplayUI;
					gameplayUI.OnContextRemoved();
					gameplayUI.InitializeGameUI(playerCommandForwarder, sceneCameraControls[i].theCamera, gameSimulationContext);
					sceneCameraControls[i].RegisterGameplayUI(gameplayUI);
					pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
					gameplayUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
				}
			}
			var notifUI = PlayerConnectNotificationUI.instance;
			if(notifUI != null) {
				notifUI.ClearText();
				if (ViewpointOpponentIsDisconnected()) {
					notifUI.OnOpponentDisconnect();
				}
			}
		}
		
		bool p0DisconnectedAtLeastOnce = false;
		bool p1DisconnectedAtLeastOnce = false;
		bool player0IsDisconnected = false;
		bool player1IsDisconnected = false;
		/// <summary>
		/// The opponent of viewpoint 0 is player 1, and the opponent of viewpoint 1 is player 0. An
		/// opponent counts as disconnected only while its latest event is a disconnect.
		/// </summary>
		private bool ViewpointOpponentIsDisconnected() {
			bool opponent0Disconnected = p1DisconnectedAtLeastOnce && player1IsDisconnected;
			bool opponent1Disconnected = p0DisconnectedAtLeastOnce && player0IsDisconnected;
			if(currentViewpointPlayerIndex == 0 && opponent0Disconnected ||
			   currentViewpointPlayerIndex == 1 && opponent1Disconnected) {
				return true;
			}
			return false;
		}
		
		public override void OnShowPlayerEmote (int playerIndex, int emoteIndex)
		{
			base.OnShowPlayerEmote(playerIndex,emoteIndex);
			// The first argument is true when the emote came from the current viewpoint player.
			sceneCameraControls[currentViewpointPlayerIndex].gameplayUI.ShowEmote(playerIndex == currentViewpointPlayerIndex, emoteIndex);
		}

		#region IHashContributor implementation
		
		/// <summary>
		/// Feeds the UTF-8 bytes of matchBracket, then matchGUID, into the FNV incremental hash one
		/// byte per call. Order matters, because each step builds on the previous value.
		/// </summary>
		public ulong ContributeToHash (ulong hashValue)
		{
			foreach(byte b in System.Text.Encoding.UTF8.GetBytes(battleLog.header.matchBracket)) {
				hashValue = Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(b,hashValue);
			}
			foreach(byte b in System.Text.Encoding.UTF8.GetBytes(battleLog.header.matchGUID)) {
				hashValue = Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(b,hashValue);
			}
			return hashValue;
		}
		
		#endregion
		
		#region GameCoordinator implementation
		
		/// <summary>
		/// Returns the starting viewpoint from SetupReplay, not currentViewpointPlayerIndex, so it
		/// stays fixed after ChangeViewpointPlayer.
		/// </summary>
		public int localPlayerIndex {
			get {
				return viewpointPlayerIndex;
			}
		}
		
		/// <summary>
		/// Outgoing lockstep messages are dropped; all input comes from the battle log in Update.
		/// </summary>
		public void SendGamePreparedMessage() {

		}
		
		public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command) {

		}
		
		public void NotifyPlayersOfConfirmation(int lockStepTurnID) {
			
		}

		public void SendEmoteMessage(int lockStepTurnID, int emoteIndex) {

		}
		
		#endregion
	}
}

public class Replay : MonoBehaviour {
}
