/*
 * Runs one whole local battle, in which a single coordinator drives both kingdoms and each side
 * has its own gameplay UI. After login the test builds the battle scene and waits for loading,
 * with the gates shut and the simulation stopped. It waits for the simulation to start and the
 * gates to open, records every spawned unit while BattleScene.PlayToTheEnd finishes the match, and
 * checks result texts and rewards. Leaving through player 0's UI must then tear the coordinator
 * down and leave only the menu scene.
 */
using System.Collections.Generic;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Siege.Tests.Battle
{
	public class LocalBattleTests
	{
		[Fact]
		public void ALocalBattleLoadsTheKingdomsPlaysBothSidesCardsToItsEndAndLeavesToTheMenu()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var menu = run.Pmc.mainMenu;
				// The callback gives the coordinator the scene's camera controls; the second one
				// carries player 1's gameplay UI, so the test can read both players' screens.
				var coordinator = BattleScene.Create<LocalGameCoordinator>((battle, cameras) => battle.sceneCameraControls = cameras);
				var ui = new[] { run.Pmc.gameplayUI, coordinator.sceneCameraControls[1].gameplayUI };
				// Player 1's asset tracker appearing marks loading as finished.
				BattleScene.Until(() => coordinator.kingdomAssetTrackers[1] != null);
				var context = coordinator.gameSimulationContext;
				Assert.False(menu.gameObject.activeSelf);
				Assert.Equal(1, coordinator.kingdomAssetTrackers[1].playerIndex);
				Assert.Same(coordinator.kingdomAssetTrackers[0].groundBlendTexture, NoMansLandVisualizer.instance.redSideBlend);
				Assert.True(ui[0].gates.activeSelf && ui[1].gates.activeSelf);
				Assert.False(context.gameRunning);

				BattleScene.Until(() => context.gameRunning);
				Assert.False(ui[0].gates.activeSelf || ui[1].gates.activeSelf);
				var spawned = new List<Unit>();
				// Subscribed only once the game runs, so the list holds units spawned during play,
				// and both sides must appear in it.
				context.unitFactory.OnUnitSpawned += spawned.Add;
				BattleScene.PlayToTheEnd(coordinator);
				Assert.Contains(spawned, unit => unit.playerIndex == 0);
				Assert.Contains(spawned, unit => unit.playerIndex == 1);
				Assert.Equal(WinningPlayer.Player0, context.winner);
				Assert.Equal("Victory", ui[0].resultText.text);
				Assert.Equal("Defeat", ui[1].resultText.text);
				Assert.Equal(context.playerDestructionPoints[0].ToString(), menu.victoryRewardUI.destructionPointsText.text);

				ui[0].LeaveButtonClick();
				BattleScene.Until(() => GameCoordinator.instance == null);
				Assert.True(menu.gameObject.activeSelf);
				Assert.False(ui[0].gameObject.activeSelf);
				// A single scene left means the battle scene was unloaded, not just hidden.
				Assert.Equal(1, SceneManager.sceneCount);
			}
		}
	}
}
