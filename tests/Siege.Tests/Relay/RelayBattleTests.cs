/*
 * Runs relay battles between the game's BattleRelayGameCoordinator and a RelayOpponent that plays
 * the other side with its own simulation context. Until is the one wait loop: it steps the engine
 * in 0.25 s frames and pumps the opponent between them, so both sides advance together. Paired
 * logs in, builds the scene, waits for the relay client, then joins the opponent and waits until
 * the simulation runs. Tests compare both sides' winner, turn and simulation hash, and check the
 * server's records for wins, challenge runes, disconnects, reconnection and cancelled battles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Battle;
using Siege.Tests.Game;
using Siege.Tests.Runes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Siege.Tests.Relay
{
	public class RelayBattleTests
	{
		// Drives frames, the opponent's side between them, until done holds.
		static void Until(Func<bool> done, RelayOpponent opponent = null, int maxFrames = 20000)
		{
			// Stops after maxFrames even if not done, then fails with the message; with a null
			// opponent only the game's side advances.
			for (int frame = 0; frame < maxFrames && !done(); frame++) {
				// Quarter-second frames let waits on seconds-long timeouts pass in few frames: 400
				// frames are 100 s.
				EngineLoop.Run(1, 0.25f);
				if (opponent != null) {
					opponent.Pump();
				}
			}
			Assert.True(done(), "the awaited state never came");
		}

		// The game's player joins first (player 0), the opponent second; both load and open their
		// gates through the relay.
		static BattleRelayGameCoordinator Paired(GameRun run, out RelayOpponent opponent)
		{
			run.Login();
			var coordinator = BattleScene.Create<BattleRelayGameCoordinator>((battle, cameras) => battle.cameraControl = cameras[0]);
			// The opponent is created only after the coordinator has its relay client, which keeps
			// that join order.
			Until(() => coordinator.relayClient != null);
			var joined = opponent = new RelayOpponent(run);
			// Passing the opponent lets it load and open its gates along with the game.
			Until(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.gameRunning, joined);
			return coordinator;
		}

		[Fact]
		public void TwoPlayersPairedThroughTheRelayPlayToTheSameEndAndTheServerPaysTheWinner()
		{
			using (var run = new GameRun())
			{
				var coordinator = Paired(run, out var opponent);
				var context = coordinator.gameSimulationContext;
				var ui = run.Pmc.gameplayUI;
				// Player ids follow the join order.
				Assert.Equal(new[] { run.Pmc.player.PublicProfileID, opponent.Player.PublicProfileID }, coordinator.playerIds);
				ui.opponentEmotes = new[] { new GameObject("Emote 0"), new GameObject("Emote 1") };
				// Emote 1 must show the second emote object and not the first.
				opponent.Client.SendEmoteMessage(0, 1);

				var spawned = new List<Unit>();
				context.unitFactory.OnUnitSpawned += spawned.Add;
				// Each round plays a Swordsman and waits until the lockstep turn passes 10 *
				// round, or the game ends; at round 20 the opponent plays an Archer, so player 1
				// units spawn.
				for (int round = 0; !context.gameComplete && round < 1000; round++) {
					BattleScene.Play(ui, CardId.Swordsman);
					if (round == 20) {
						opponent.Play(CardId.Archer);
					}
					Until(() => context.gameComplete || context.simulationManager.LockStepTurnID > 10 * round, opponent);
				}
				// Waits for the opponent to reach the end too and for the server's rewards to
				// arrive.
				Until(() => opponent.Context.gameComplete && coordinator.battleRewards != null, opponent);
				Assert.True(ui.opponentEmotes[1].activeSelf && !ui.opponentEmotes[0].activeSelf);
				Assert.Contains(spawned, unit => unit.playerIndex == 1);
				Assert.Equal(WinningPlayer.Player0, context.winner);
				Assert.Equal(context.winner, opponent.Context.winner);
				Assert.Equal(context.simulationManager.LockStepTurnID, opponent.Context.simulationManager.LockStepTurnID);
				// The same final turn and simulation hash show that both sides simulated alike.
				Assert.Equal(context.simulationManager.SimulationHash, opponent.Context.simulationManager.SimulationHash);

				// The server's stored player has the win, and its victory points match the menu's
				// reward text.
				var winner = run.Server.Players[run.Pmc.sessionToken];
				Assert.Equal(1, winner.Stats.Wins);
				Assert.Equal("Victory", ui.resultText.text);
				Assert.Equal(context.playerDestructionPoints[0].ToString(), ui.destructionPointsText.text);
				Assert.Equal(winner.PlayerProgress.VictoryPoints.ToString(), run.Pmc.mainMenu.victoryRewardUI.victoryPointsText.text);
			}
		}

		[Fact]
		public void TheRuneChosenOnTheBattlePageGoesIntoTheChallengeBattleIsPlayedThereAndCoolsDownAfterIt()
		{
			// Rune 2 raises the troops a level for its duration; the player has it at its first level.
			using (var run = RuneScene.LoggedIn(0, (2, 0, 999)))
			{
				// Server and client both put the player in the weekend1 challenge.
				RuneScene.Stored(run).ChallengeState.id = run.Pmc.player.ChallengeState.id = "weekend1";
				BattleRelayGameCoordinator coordinator = null;
				// Loading the battle scene index runs this callback, which builds the coordinator
				// and keeps it for the test.
				SceneManager.RegisterScene(run.Pmc.mainMenu.battleScreen.battleSceneIndex, () => coordinator = BattleScene.Create<BattleRelayGameCoordinator>((battle, cameras) => battle.cameraControl = cameras[0]));
				// Opens the battle page, selects rune 2 in its popup and closes the rune screen,
				// which starts the battle.
				run.Pmc.mainMenu.battleScreen.OnBattlePress();
				RuneScene.Entry(run, 2).OnRuneProgressPress();
				RuneScene.Screen(run).runeInfoPopup.OnSelectionPress();
				RuneScene.Screen(run).HideWithCallback();
				Until(() => coordinator != null && coordinator.relayClient != null);
				// The opponent joins the same challenge and its battle.
				var opponent = new RelayOpponent(run, "joinchallenge/weekend1", "joinchallengebattle/0");
				Until(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.gameRunning, opponent);

				var context = coordinator.gameSimulationContext;
				var ui = run.Pmc.gameplayUI;
				var deck = context.playerProfiles[0].ActiveDeck;
				Assert.Equal(2, deck.RuneId);
				Assert.True(ui.runeButton.activeSelf);
				// Simulation frames are 50 ms apart, so this waits until match time reaches the
				// rune's playable time: frame 200 is 10000 ms.
				Until(() => context.lockstepSimulation.SimulationFrame * 50 >= context.ruleset.MatchRuleset.StartRunePlayableTime, opponent);
				ui.RuneButtonClick();
				// Once the rune is active its button hides, and both sides' copies of player 0's
				// deck have boosted troops until the active marker goes.
				Until(() => ui.runeActive.activeSelf, opponent);
				Assert.False(ui.runeButton.activeSelf);
				Assert.True(deck.TroopsBoosted && opponent.Context.playerProfiles[0].ActiveDeck.TroopsBoosted);
				Until(() => !ui.runeActive.activeSelf, opponent);
				Assert.False(deck.TroopsBoosted);

				// Closing the opponent's client ends the battle; the server records one challenge
				// result, and the rune is then not ready.
				opponent.Client.Close();
				Until(() => coordinator.battleRewards != null);
				var stored = RuneScene.Stored(run);
				Assert.Equal(1, stored.ChallengeState.Wins + stored.ChallengeState.Losses);
				Assert.False(stored.IsRuneReady(run.Game.MetaRuleset.GetRuneRule(2), 2, DateTime.UtcNow));
			}
		}

		/// <summary>
		/// The rune chosen for the battle stays out of it, and no card is boosted.
		/// </summary>
		[Fact]
		public void AChallengeWhoseRuleAllowsNeitherRuneNorCardOfTheDayTakesNoRuneAndBoostsNoCard()
		{
			using (var run = RuneScene.LoggedIn(0, (2, 0, 999)))
			{
				var rule = run.Server.Challenges.FindChallenge("weekend1");
				// The server's challenge rule forbids runes and the card of the day, even though
				// rune 2 is selected below.
				rule.allowRune = rule.allowCardOfTheDay = false;
				RuneScene.Stored(run).ChallengeState.id = run.Pmc.player.ChallengeState.id = "weekend1";
				run.Pmc.selectedRuneId = 2;
				var coordinator = BattleScene.Create<BattleRelayGameCoordinator>((battle, cameras) => battle.cameraControl = cameras[0]);
				Until(() => coordinator.relayClient != null);
				var opponent = new RelayOpponent(run, "joinchallenge/weekend1", "joinchallengebattle/0");
				Until(() => coordinator.gameSimulationContext != null && coordinator.gameSimulationContext.gameRunning, opponent);
				Assert.Equal(0, coordinator.gameSimulationContext.playerProfiles[0].ActiveDeck.RuneId);
				Assert.Equal((int)CardId.None, coordinator.gameSimulationContext.boostedCard);
			}
		}

		[Fact]
		public void AnOpponentWhoGoesSilentOrDropsShowsTheDisconnectNotice()
		{
			using (var run = new GameRun())
			{
				var notice = new GameObject("Battle notices").AddComponent<PlayerConnectNotificationUI>();
				Paired(run, out var opponent);
				// Still connected but sending nothing: the battle hears nothing for the silence limit.
				Until(() => notice.notificationText.text == "Your opponent has disconnected.", null, 400);
				// Cleared so the notice from the closed client is seen anew.
				notice.ClearText();
				opponent.Client.Close();
				Until(() => notice.notificationText.text == "Your opponent has disconnected.");
			}
		}

		[Fact]
		public void ABattleBothSidesLeftEndsAtTheServerAndBothJoinANewOne()
		{
			using (var run = new GameRun())
			{
				var left = Paired(run, out var opponent);
				string token = left.battleToken;
				// The game leaves and the opponent closes; the server then ends the battle, and
				// its players lookup returns null.
				left.LeaveBattle();
				opponent.Client.Close();
				Until(() => GameCoordinator.instance == null && run.Server.BattlePlayers(token, out _) == null);
				List<BattleHeader> headers = null;
				WebServiceAPI.instance.GetPlayerBattleHeaders(run.Pmc.player.PublicProfileID, list => headers = list);
				Until(() => headers != null);
				// The server records the battle as ended by a lost connection.
				Assert.Equal(BattleCompletedReason.LostConnection, headers.Single().completionReason);
				// Pairing again must give a new battle token.
				Assert.NotEqual(token, Paired(run, out opponent).battleToken);
			}
		}

		/// <summary>
		/// The game stalls until the relay drops it; the restart its lost connection offers logs in
		/// again, and the login's running battle takes it back into the battle at the opponent's turn.
		/// </summary>
		[Fact]
		public void APlayerWhoseConnectionDropsComesBackIntoTheBattleAndBothSidesEndAlike()
		{
			using (var run = new GameRun())
			{
				// A 3 s silence limit lets the relay drop the stalled game quickly.
				run.Relay.SilenceSeconds = 3;
				var coordinator = Paired(run, out var opponent);
				var ui = run.Pmc.gameplayUI;
				BattleScene.Play(ui, CardId.Swordsman);
				opponent.Play(CardId.Archer);
				Until(() => coordinator.gameSimulationContext.simulationManager.LockStepTurnID > 40, opponent);
				// Only the opponent is pumped, with no engine frames, so the game stalls; the loop
				// ends once the opponent is twenty turns past the game, or after 20 s of real
				// time.
				int turn = coordinator.gameSimulationContext.simulationManager.LockStepTurnID + 20;
				var stall = System.Diagnostics.Stopwatch.StartNew();
				while (opponent.Context.simulationManager.LockStepTurnID < turn && stall.Elapsed.TotalSeconds < 20) {
					opponent.Pump();
				}
				var sdk = DravaRio.DravaRioSDK.Instance;
				sdk.AlertMessage = null;
				Until(() => sdk.AlertMessage == "The server can't be reached right now. Please try again later.");
				sdk.AlertButtonPressed();
				// The opponent only answers the relay meanwhile, so it waits at its turn.
				Until(() => {
					opponent.Client.Update();
					// Back in the battle, the game must be running again at or past the opponent's
					// waiting turn.
					return coordinator.gameSimulationContext.gameRunning && coordinator.gameSimulationContext.simulationManager.LockStepTurnID >= turn;
				});

				var context = coordinator.gameSimulationContext;
				// Rounds as before, counted from the turn the game came back at.
				for (int round = 0; !context.gameComplete && round < 1000; round++) {
					BattleScene.Play(ui, CardId.Swordsman);
					Until(() => context.gameComplete || context.simulationManager.LockStepTurnID > turn + 10 * round, opponent);
				}
				Until(() => opponent.Context.gameComplete && coordinator.battleRewards != null, opponent);
				Assert.Equal(context.winner, opponent.Context.winner);
				Assert.Equal(context.simulationManager.LockStepTurnID, opponent.Context.simulationManager.LockStepTurnID);
				Assert.Equal(context.simulationManager.SimulationHash, opponent.Context.simulationManager.SimulationHash);
			}
		}

		/// <summary>
		/// Both sides gone, the server closes the battle while the dropped player is away: the
		/// restart's login names no battle, and the player is back at the menu.
		/// </summary>
		[Fact]
		public void APlayerWhoseConnectionDropsWhileTheBattleEndsIsBackAtTheMenuAfterTheRestart()
		{
			using (var run = new GameRun())
			{
				run.Relay.SilenceSeconds = 3;
				var coordinator = Paired(run, out var opponent);
				string token = coordinator.battleToken;
				// The game stalls until the relay drops it and plays its turns empty; then the opponent
				// leaves too, and the server closes the battle.
				int turn = coordinator.gameSimulationContext.simulationManager.LockStepTurnID + 20;
				var stall = System.Diagnostics.Stopwatch.StartNew();
				while (opponent.Context.simulationManager.LockStepTurnID < turn && stall.Elapsed.TotalSeconds < 20) {
					opponent.Pump();
				}
				opponent.Client.Close();
				var sdk = DravaRio.DravaRioSDK.Instance;
				sdk.AlertMessage = null;
				// Waits for both the alert and the server closing the battle, so the restart's
				// login finds no running battle.
				Until(() => sdk.AlertMessage == "The server can't be reached right now. Please try again later." && run.Server.BattlePlayers(token, out _) == null);
				sdk.AlertButtonPressed();
				Until(() => GameCoordinator.instance == null);
				Assert.True(run.Pmc.mainMenu.gameObject.activeSelf);
				Assert.False(run.Pmc.gameplayUI.gameObject.activeSelf);
			}
		}

		/// <summary>
		/// Without an opponent, the battle is given back to the server's matchmaking on the way
		/// back to the menu: the next player to join gets a battle of their own.
		/// </summary>
		[Fact]
		public void ARelayThatCannotBeReachedTakesThePlayerBackToTheMenuAndCancelsTheBattle()
		{
			using (var run = new GameRun())
			{
				// With the relay stopped, the coordinator gets a battle token from the server but
				// cannot connect.
				run.Relay.Stop();
				run.Login();
				var coordinator = BattleScene.Create<BattleRelayGameCoordinator>((battle, cameras) => battle.cameraControl = cameras[0]);
				Until(() => coordinator.battleToken != null);
				// Kept before the coordinator gives up and leaves for the menu.
				string token = coordinator.battleToken;
				Until(() => GameCoordinator.instance == null);
				Assert.True(run.Pmc.mainMenu.gameObject.activeSelf);
				// A new player joining gets a different token, not the abandoned battle.
				Assert.NotEqual(token, new RelayOpponent(run).BattleToken);
			}
		}
	}
}
