using System.Linq;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Tests.Rewards
{
	/// <summary>
	/// The art the menu scene's SpriteManager holds for the reward screens: card art and rarity
	/// colours.
	/// </summary>
	static class RewardScene
	{
		public static void Build()
		{
			var sprites = SpriteManager.instance;
			sprites.cardSprites = Enumerable.Range(0, 100).Select(i => new Sprite() { name = "card" + i }).ToArray();
			sprites.cardRarityColor = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
		}
	}
}
