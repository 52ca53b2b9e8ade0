using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

namespace Siege.Tests.Battle
{
	/// <summary>
	/// The host's part of a battle: the no man's land and kingdom scenes by build index, and the
	/// battle scene (the coordinator with its log, unit visualizer factory and a camera per side).
	/// </summary>
	static class BattleScene
	{
		public static T Create<T>(Action<T, SiegeCameraControl[]> setup) where T : GameCoordinator
		{
			SceneManager.RegisterScene(5, () => new GameObject("No man's land").AddComponent<NoMansLandVisualizer>());
			for (int kingdom = 0; kingdom < (int)KingdomId.MAX; kingdom++) {
				SceneManager.RegisterScene(6 + kingdom, () => new GameObject("Kingdom").AddComponent<KingdomAssetTracker>());
			}
			var root = new GameObject("Battle");
			root.SetActive(false);
			var coordinator = root.AddComponent<T>();
			coordinator.logObject.AddComponent<SiegeLog>();
			coordinator.unitVisualizerFactory.AddComponent<UnitVisualizerFactory>();
			var cameras = Enumerable.Range(0, 2).Select(i => new GameObject("Camera " + i).AddComponent<SiegeCameraControl>()).ToArray();
			foreach (var camera in cameras) {
				camera.transform.SetParent(root.transform);
			}
			setup(coordinator, cameras);
			root.SetActive(true);
			return coordinator;
		}

		/// <summary>
		/// Drives half-second frames until done holds.
		/// </summary>
		public static void Until(Func<bool> done, int maxFrames = 1000)
		{
			for (int frame = 0; frame < maxFrames && !done(); frame++) {
				EngineLoop.Run(1, 0.5f);
			}
			Assert.True(done(), "the awaited state never came");
		}

		/// <summary>
		/// Player 0 sends swordsmen as its mana allows and player 1 one archer, each through its
		/// side's gameplay UI, until the battle ends.
		/// </summary>
		public static void PlayToTheEnd(LocalGameCoordinator battle)
		{
			var context = battle.gameSimulationContext;
			for (int frame = 0; !context.gameComplete && frame < 500; frame++) {
				Play(GameMaster.instance.pmc.gameplayUI, CardId.Swordsman);
				if (frame == 20) {
					Play(battle.sceneCameraControls[1].gameplayUI, CardId.Archer);
				}
				EngineLoop.Run(1, 0.5f);
			}
			Assert.True(context.gameComplete);
		}

		/// <summary>
		/// Drags the card from the hand and drops it at a point of the screen (0..1 up it).
		/// </summary>
		public static void Play(GameplayUI ui, CardId card, float screenHeight = 0.3f)
		{
			var handCard = ui.hand.GetComponentsInChildren<HandCardUI>().First(held => held.cardId == (int)card);
			handCard.OnEndDrag(new PointerEventData(null) { position = new Vector2(Screen.width / 2f, Screen.height * screenHeight) });
		}
	}
}
