using System.Linq;
using Dalvodor.Siege.Game;
using Siege.Tests.Game;
using UnityEngine;

namespace Siege.Tests.Store
{
	/// <summary>
	/// The art the menu scene's SpriteManager holds for the store beside the logged-in game: card
	/// art, rarity colours, package sprites and one chest prefab per chest.
	/// </summary>
	static class StoreScene
	{
		public static GameRun LoggedIn()
		{
			var run = new GameRun();
			run.Login();
			var sprites = SpriteManager.instance;
			sprites.cardSprites = Enumerable.Range(0, 100).Select(i => new Sprite() { name = "card" + i }).ToArray();
			sprites.cardRarityColor = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
			sprites.goldPackageSprites = new[] { new Sprite() { name = "gold" } };
			sprites.gemPackageSprites = new[] { new Sprite(), new Sprite() { name = "gems" } };
			foreach (int chestId in new[] { 1, 2, 3, 30 })
			{
				var prefab = new GameObject("chest" + chestId).AddComponent<ChestUI>();
				prefab.chestId = chestId;
				prefab.gameObject.SetActive(false);
				sprites.chestPrefabs.Add(prefab);
			}
			return run;
		}

		public static T Screen<T>(string name) where T : Component
		{
			var screen = new GameObject(name);
			screen.transform.SetParent(GameMaster.instance.pmc.mainMenu.transform);
			return screen.AddComponent<T>();
		}
	}
}
