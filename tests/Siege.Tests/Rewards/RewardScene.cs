using System.Linq;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using UnityEngine;

namespace Siege.Tests.Rewards
{
	/// <summary>
	/// What the menu scene holds beside the reward screens: card art and rarity colours, the sound
	/// player and the social manager.
	/// </summary>
	static class RewardScene
	{
		public static void Build()
		{
			var sprites = new GameObject("SpriteManager").AddComponent<SpriteManager>();
			sprites.cardSprites = Enumerable.Range(0, 100).Select(i => new Sprite() { name = "card" + i }).ToArray();
			sprites.cardRarityColor = new[] { Color.white, Color.green, Color.blue, Color.magenta, Color.yellow };
			new GameObject("AudioManager").AddComponent<AudioManager>();
			new GameObject("SocialManager").AddComponent<SocialManager>();
		}
	}
}
