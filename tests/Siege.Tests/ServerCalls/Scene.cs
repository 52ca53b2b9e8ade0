using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	/// <summary>
	/// The host's part of the main menu scene beside the logged-in game: the card art and the
	/// shop's gold and gem packages that purchases count up from.
	/// </summary>
	static class Scene
	{
		public static GameRun LoggedIn()
		{
			var run = new GameRun();
			run.Login();
			var sprites = SpriteManager.instance;
			sprites.cardSprites = new Sprite[100];
			sprites.cardRarityColor = new Color[5];
			var shop = run.Pmc.mainMenu.Shop;
			shop.goldUIItems = Enumerable.Range(0, 3).Select(i => new GameObject("gold" + i).AddComponent<ShopGoldItemUI>()).ToArray();
			shop.gemUIItems = Enumerable.Range(0, 6).Select(i => new GameObject("gems" + i).AddComponent<ShopGemItemUI>()).ToArray();
			return run;
		}

		/// <summary>
		/// The server's copy of the logged-in player.
		/// </summary>
		public static Player Stored(this GameRun run)
		{
			return run.Server.Players[run.Pmc.sessionToken];
		}

		public static void Until(this GameRun run, Func<bool> done)
		{
			Assert.True(run.RunUntil(done), "the awaited state never came");
		}

		/// <summary>
		/// Drives frames until the player model holds a newer copy of the player than before.
		/// </summary>
		public static void UntilRefreshed(this GameRun run, Player before)
		{
			run.Until(() => run.Pmc.player != before);
		}

		/// <summary>
		/// The request slots WebServiceAPI holds: a call's slot is freed once the call is done.
		/// </summary>
		public static int HeldRequests(this GameRun run)
		{
			var slots = (BestHTTP.HTTPRequest[])typeof(WebServiceAPI).GetField("wwwRequests", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(WebServiceAPI.instance);
			return slots.Count(slot => slot != null);
		}

		/// <summary>
		/// The last native alert, as the restart offers show.
		/// </summary>
		public static string Alert
		{
			get { return DravaRio.DravaRioSDK.Instance.AlertMessage; }
			set { DravaRio.DravaRioSDK.Instance.AlertMessage = value; }
		}
	}
}
