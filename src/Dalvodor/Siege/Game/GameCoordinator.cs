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
		protected float pendingMilliseconds;
		protected int nextCommandTurn;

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
		/// Back to the main menu: the battle screen lets go of the battle, the menu takes input and
		/// its battle button shows again, the kingdoms unload and the battle scene's objects go.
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
			LoadingUI.instance.CloseUI();
			GameMaster.instance.pmc.mainMenu.battleScreen.battleButtonIcon.SetActive(true);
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
	/// A battle played through the relay server against another player. Matchmaking joins a battle
	/// at the game server (widening the search at the interval the server gives while no opponent
	/// has come), then the relay client connects with the battle token; the relay's calls set the
	/// battle up, open the gates and bring the opponent's commands, and at the end the server's
	/// rewards show on the end screen.
	/// </summary>
	public class BattleRelayGameCoordinator : GameCoordinator, IRelayConnectionEventHandler, INetworkMessenger
	{
		// The bracket the battle's rewards are asked under: the ladder's, or the challenge's.
		string matchBracket = "ladder";

		public SiegeCameraControl cameraControl;
		/// <summary>
		/// Real seconds the opening gates stay, as long as their animation.
		/// </summary>
		public float gatesSeconds = 4.8f;
		public string battleToken;
		public PlayerBattleRewardPayload battleRewards;
		[System.NonSerialized]
		public BattleRelayClient relayClient;

		INetworkMessenger networkMessenger;
		bool opponentFound;
		int increaseRangeInterval;
		int increaseCount;
		float waitStartTime;
		// When the relay last sent something, and whether the opponent counts as gone since.
		float messageReceivedTime;
		bool opponentSilent;

		void Start()
		{
			StartBattle();
		}

		/// <summary>
		/// Joins a battle at the game server (the running one, when the login takes it up again), the
		/// challenge's with the chosen rune while the player is in an unfinished challenge; the relay
		/// takes over once its token comes.
		/// </summary>
		public override void StartBattle()
		{
			StartCoroutine(JoinBattle());
		}

		// The login that takes a running battle up again calls StartBattle before its player is in.
		IEnumerator JoinBattle()
		{
			yield return new WaitUntil(() => GameMaster.instance.pmc.player != null);
			var pmc = GameMaster.instance.pmc;
			if (!string.IsNullOrEmpty(pmc.player.ChallengeState.id) && !pmc.player.ChallengeState.Complete) {
				matchBracket = "challenge";
				new JoinChallengeBattleWebRequest().Send(GotRelayServerToken, pmc.selectedRuneId);
			} else {
				WebServiceAPI.instance.JoinBattle(GotRelayServerToken);
			}
		}

		void GotRelayServerToken(BattleTokenPayload payload)
		{
			increaseRangeInterval = payload.increaseRangeRequestInterval;
			ConnectToRelay(payload.battleToken);
		}

		void ConnectToRelay(string token)
		{
			if (relayClient != null) {
				relayClient.Close();
			}
			battleToken = token;
			relayClient = new BattleRelayClient(this);
			relayClient.Connect(WebServiceAPI.instance.relayAddress, token, GameMaster.instance.pmc.player.PublicProfileID);
		}

		protected override void Update()
		{
			if (relayClient != null) {
				relayClient.Update();
				// While no opponent has come, the search widens each interval the server gave (seconds).
				if (!opponentFound && increaseRangeInterval > 0 && Time.realtimeSinceStartup >= waitStartTime + increaseRangeInterval * (increaseCount + 1)) {
					WebServiceAPI.instance.IncreaseMatchMaking(this, battleToken, ++increaseCount);
				}
				// Nothing came for the silence limit, though the relay keeps a waiting line alive.
				if (!opponentSilent && gameSimulationContext != null && gameSimulationContext.gameRunning && Time.realtimeSinceStartup - messageReceivedTime > BattleRelayClient.SilenceSeconds) {
					opponentSilent = true;
					NotifyOpponentLeftGame();
				}
			}
			base.Update();
		}

		/// <summary>
		/// The rewards the server gave for the finished battle, shown when the battle ends.
		/// </summary>
		public void BattleResultsFromServer(PlayerBattleRewardPayload payload)
		{
			battleRewards = payload;
			if (gameSimulationContext != null && gameSimulationContext.gameComplete) {
				ShowEnd(payload);
			}
		}

		/// <summary>
		/// A widened matchmaking search answers with a new token to wait on.
		/// </summary>
		public void HandleIncreaseMatchMakingResponse(bool succeeded, BattleTokenPayload payload)
		{
			if (succeeded && payload != null)
			{
				increaseRangeInterval = payload.increaseRangeRequestInterval;
				if (payload.battleToken != battleToken && !opponentFound) {
					ConnectToRelay(payload.battleToken);
				}
			}
		}

		public override void OnBattleCompleted()
		{
			base.OnBattleCompleted();
			var context = gameSimulationContext;
			relayClient.SendBattleEnd(context.simulationManager.LockStepTurnID, context.simulationManager.SimulationHash, new NetworkMessage.CompletionInfo() {
				completedReason = context.completedReason,
				winner = context.winner,
				playerDestructionPoints = context.playerDestructionPoints,
				playerUsedRune = context.runeFactory.runePlayed
			});
			// The battle's own result shows at once; the server's rewards follow.
			ShowEnd(new PlayerBattleRewardPayload() { DestructionPoints = context.playerDestructionPoints[localPlayerIndex] });
		}

		void ShowEnd(PlayerBattleRewardPayload payload)
		{
			var context = gameSimulationContext;
			bool won = context.winner == (localPlayerIndex == 0 ? WinningPlayer.Player0 : WinningPlayer.Player1);
			float seconds = context.lockstepSimulation.SimulationFrame / (float)context.lockstepSimulation.SimulationFramesPerSecond;
			gameUI.EndGame(context, won, seconds, payload);
		}

		public override void OnShowPlayerEmote(int playerIndex, int emoteIndex)
		{
			base.OnShowPlayerEmote(playerIndex, emoteIndex);
			gameUI.ShowEmote(playerIndex == localPlayerIndex, emoteIndex);
		}

		/// <summary>
		/// Leaving before an opponent came gives the battle back to the server first.
		/// </summary>
		public override void LeaveBattle()
		{
			if (relayClient != null) {
				relayClient.Close();
			}
			if (!opponentFound && !string.IsNullOrEmpty(battleToken)) {
				WebServiceAPI.instance.CancelBattle(battleToken, () => base.LeaveBattle());
			} else {
				base.LeaveBattle();
			}
		}

		protected override void OnDestroy()
		{
			if (relayClient != null) {
				relayClient.Close();
			}
			base.OnDestroy();
		}

		#region IRelayConnectionEventHandler

		public ILog log {
			get { return logObject.GetComponent<ILog>(); }
		}

		public void SetPlayerIds(string[] playerIds)
		{
			this.playerIds = playerIds;
		}

		/// <summary>
		/// Back to the menu before the battle; during it, a restart is offered, whose login takes the
		/// battle up again, or leaves it to the menu when the battle ended meanwhile.
		/// </summary>
		public void RelayConnectionFailed()
		{
			log.LogWarning("Battle relay connection lost");
			if (gameSimulationContext == null) {
				LeaveBattle();
			} else if (!gameSimulationContext.gameComplete) {
				DravaRio.DravaRioSDK.Instance.ShowNativeAlert(I2.Loc.ScriptLocalization.Get("ServerStatus"), I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"), I2.Loc.ScriptLocalization.Get("ServerStatusButton"), GameMaster.instance.TryARestart);
			}
		}

		/// <summary>
		/// Sets the battle up from the seed with both players' battle profiles, then loads the
		/// kingdoms; the relay hears that this side is ready once they are loaded. Taken back into
		/// the battle, this side plays it again from its start (CatchUpToLockstepTurn) in the loaded
		/// kingdoms, without the units of the run it left.
		/// </summary>
		public void InitializeGame(INetworkMessenger networkMessenger, uint gameSeed, int boostedCard)
		{
			bool takenBack = kingdomAssetTrackers[1] != null;
			if (takenBack) {
				gameSimulationContext.lockstepSimulation.Process(simulant => {
					var unit = simulant as Unit;
					if (unit != null && unit.unitVisualizer != null) {
						unit.unitVisualizer.HandleUnspawn();
					}
				});
			}
			this.networkMessenger = networkMessenger;
			// As the replay does: the material indices are swapped for player 0's view.
			teamMaterialIndex = localPlayerIndex == 0 ? new int[] { 1, 0 } : new int[] { 0, 1 };
			gameSimulationContext = new GameSimulationContext();
			gameSimulationContext.log = log;
			gameSimulationContext.unitVisualizerFactory = unitVisualizerFactory.GetComponent<IUnitVisualizerFactory>();
			gameSimulationContext.projectileVisualizerFactory = projectileVisualizerFactory.GetComponent<IProjectileVisualizerFactory>();
			gameSimulationContext.spellVisualizerFactory = spellVisualizerFactory.GetComponent<ISpellVisualizerFactory>();
			gameSimulationContext.ruleset = GameMaster.instance.BattleRuleset;
			gameSimulationContext.boostedCard = boostedCard;
			StartCoroutine(InitializeWithProfiles(gameSeed, takenBack));
		}

		IEnumerator InitializeWithProfiles(uint gameSeed, bool takenBack)
		{
			yield return StartCoroutine(WebServiceAPI.instance.StartFetchBattlePlayerProfiles());
			var context = gameSimulationContext;
			context.InitializeSimulationContext(this, 2, 0, gameSeed, OnBattleCompleted, OnShowPlayerEmote);
			context.commandQueue = new MergedCommandQueue();
			var pmc = GameMaster.instance.pmc;
			cameraControl.AssignPlayerIndex(localPlayerIndex);
			pmc.gameplayUI.InitializeGameUI(new CommandForwarder(context, localPlayerIndex), cameraControl.theCamera, context);
			cameraControl.RegisterGameplayUI(pmc.gameplayUI);
			pmc.mainMenu.victoryRewardUI.Initialize(pmc.player);
			pmc.gameplayUI.victoryRewardUI = pmc.mainMenu.victoryRewardUI;
			if (takenBack) {
				KingdomsLoaded();
			} else {
				LoadKingdoms();
			}
		}

		public void StartOpeningGates()
		{
			StartCoroutine(RunGates());
		}

		IEnumerator RunGates()
		{
			gameUI.StartGameGates();
			yield return new WaitForSecondsRealtime(gatesSeconds);
			relayClient.SendGatesOpened();
		}

		public void ReallyStartBattle()
		{
			gameUI.RemoveGameGates();
			base.StartBattle();
		}

		/// <summary>
		/// The opponent has this side's command for the turn. The lockstep already waits on the
		/// opponent's own command each turn, so nothing more is needed.
		/// </summary>
		public void NotifyConfirmCommand(int playerIndex, int lockStepTurnID)
		{
		}

		/// <summary>
		/// The relay is at a later turn: the frames up to it run now instead of in real time, on the
		/// commands the relay sent, and this side's own commands go out from that turn on.
		/// </summary>
		public void CatchUpToLockstepTurn(int lockStepTurnID)
		{
			if (gameSimulationContext != null) {
				pendingMilliseconds = Mathf.Max(pendingMilliseconds, (lockStepTurnID - gameSimulationContext.simulationManager.LockStepTurnID) * LockstepSimulation.FrameMilliseconds);
				nextCommandTurn = lockStepTurnID;
			}
		}

		public void MarkWaitForBattleStartTime()
		{
			waitStartTime = Time.realtimeSinceStartup;
		}

		/// <summary>
		/// Update watches this time: a battle that hears nothing for the silence limit shows the
		/// opponent as gone.
		/// </summary>
		public void MarkMessageReceivedTime()
		{
			messageReceivedTime = Time.realtimeSinceStartup;
			opponentSilent = false;
		}

		public void NotifyOpponentLeftGame()
		{
			if (PlayerConnectNotificationUI.instance != null) {
				PlayerConnectNotificationUI.instance.OnOpponentDisconnect();
			}
		}

		/// <summary>
		/// The opponent is found: matchmaking is over and the battle can no longer be cancelled. Found
		/// again, the opponent is back in the battle.
		/// </summary>
		public void NotifyOpponentJoinedGame()
		{
			if (opponentFound && PlayerConnectNotificationUI.instance != null) {
				PlayerConnectNotificationUI.instance.OnOpponentReconnect();
			}
			opponentFound = true;
		}

		public void CommandReceived(ComboCommand command, int playerIndex, int lockStepTurnID, bool udp)
		{
			gameSimulationContext.simulationManager.OtherPlayerSentCommand(command, playerIndex, lockStepTurnID);
			networkMessenger.NotifyPlayersOfConfirmation(lockStepTurnID);
		}

		public void EmoteReceived(int playerIndex, int lockStepTurnID, int emoteIndex)
		{
			gameSimulationContext.ShowPlayerEmote(playerIndex, emoteIndex);
		}

		/// <summary>
		/// The relay client speaks TCP only, so this is never called; it is logged should it be.
		/// </summary>
		public void UdpException()
		{
			log.LogWarning("Battle relay UDP failed");
		}

		/// <summary>
		/// The relay has handed the battle's result to the server: its rewards are fetched
		/// (BattleResultsFromServer).
		/// </summary>
		public void AwardsAvailable()
		{
			WebServiceAPI.instance.RequestMatchResults(GameMaster.instance.pmc, matchBracket, battleToken);
		}

		public void InvalidMatch()
		{
			log.LogWarning("The battle relay refused the battle token");
			LeaveBattle();
		}

		#endregion

		#region INetworkMessenger

		/// <summary>
		/// The battle talks to the relay through the messenger the relay client gave.
		/// </summary>
		public int localPlayerIndex {
			get { return networkMessenger.localPlayerIndex; }
		}

		public void AskPlayersToConfirmCommand(int lockstepTurnID, LockstepCommand command)
		{
			networkMessenger.AskPlayersToConfirmCommand(lockstepTurnID, command);
		}

		public void NotifyPlayersOfConfirmation(int lockStepTurnID)
		{
			networkMessenger.NotifyPlayersOfConfirmation(lockStepTurnID);
		}

		public void SendGamePreparedMessage()
		{
			networkMessenger.SendGamePreparedMessage();
		}

		public void SendEmoteMessage(int lockStepTurnID, int emoteIndex)
		{
			networkMessenger.SendEmoteMessage(lockStepTurnID, emoteIndex);
		}

		#endregion
	}

	/// <summary>
	/// A battle against the trainer.
	/// </summary>
	public class TrainerGameCoordinator : GameCoordinator
	{
	}
}
