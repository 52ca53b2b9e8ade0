using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.Server;
using UnityEngine;

namespace Siege.Tests.Game
{
	/// <summary>
	/// The game started as the example starts it: the server and relay stand-ins on this machine,
	/// the menu scene's objects, the root object pointed at them, frames driven until a condition
	/// holds.
	/// </summary>
	public sealed class GameRun : IDisposable
	{
		public readonly GameServer Server;
		public readonly BattleRelay Relay;
		public GameMaster Game { get { return GameMaster.instance; } }
		public PlayerModelCoordinator Pmc { get { return GameMaster.instance.pmc; } }

		public GameRun(bool serverUp = true)
		{
			EngineLoop.Reset();
			// A new process starts with no queued requests; the last test's are dropped.
			foreach (var name in new[] { "queue", "kept" })
			{
				((System.Collections.Generic.Queue<QueuedWebAPIRequest>)typeof(QueuedWebAPIRequest).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null)).Clear();
			}
			Server = new GameServer(Path.Combine(AppContext.BaseDirectory, "data"));
			int port = FreePort();
			if (serverUp)
			{
				Server.Start(port);
			}
			Relay = new BattleRelay(Server);
			foreach (var type in new[] { typeof(AudioManager), typeof(SpriteManager), typeof(SocialManager), typeof(AssociateDeviceUI), typeof(InfoPopupUI), typeof(NotEnoughGemsPopup), typeof(PurchaseCoinsForGemsPopup), typeof(TutorialUI), typeof(LeaderboardUI) })
			{
				new GameObject(type.Name).AddComponent(type);
			}
			var root = new GameObject("GameMaster");
			root.SetActive(false);
			var api = root.AddComponent<WebServiceAPI>();
			api.useLocalServer = true;
			api.localServerPort = port;
			api.localRelayPort = Relay.Start();
			root.AddComponent<PlayerModelCoordinator>();
			root.AddComponent<GameMaster>();
			root.SetActive(true);
			// The loading screen's input blocker is an object of its own in the scene.
			Game.loadingUI.disablerObject = new GameObject("Disabler").AddComponent<CanvasGroup>();
		}

		/// <summary>
		/// The login chain has ended: its last call, the card of the day, is in too, so no call of
		/// the login is left going when a test takes the server down.
		/// </summary>
		public bool LoggedIn { get { return Pmc.player != null && Game.MetaRuleset != null && Game.CardOfTheDay >= 0; } }

		/// <summary>
		/// Drives frames, letting the server answer between them, until done holds: at least
		/// maxFrames frames and ten seconds, since a busy machine answers slower than frames run.
		/// </summary>
		public bool RunUntil(Func<bool> done, int maxFrames = 1500)
		{
			var clock = System.Diagnostics.Stopwatch.StartNew();
			for (int frame = 0; frame < maxFrames || clock.Elapsed.TotalSeconds < 10; frame++)
			{
				if (done())
				{
					return true;
				}
				RunFrames(1);
			}
			return done();
		}

		public void RunFrames(int frames)
		{
			for (int frame = 0; frame < frames; frame++)
			{
				EngineLoop.Run(1, 1f / 30f);
				Thread.Sleep(2);
			}
		}

		public void Login()
		{
			if (!RunUntil(() => LoggedIn))
			{
				throw new TimeoutException("not logged in");
			}
		}

		static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			Server.Stop();
			Relay.Stop();
			EngineLoop.Reset();
		}
	}
}
