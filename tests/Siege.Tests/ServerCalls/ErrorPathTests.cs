using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.Game;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class ErrorPathTests
	{
		/// <summary>
		/// Takes the server's place on its port and hangs up on every call before it is answered, as
		/// a server that does not answer, counting the calls.
		/// </summary>
		sealed class NoAnswer : IDisposable
		{
			readonly TcpListener listener;
			public int Calls;

			public NoAnswer(GameRun run)
			{
				int port = new Uri(run.Server.BaseUrl).Port;
				run.Server.Stop();
				listener = new TcpListener(IPAddress.Loopback, port);
				listener.Start();
				HangUp();
			}

			async void HangUp()
			{
				try
				{
					while (true)
					{
						var client = await listener.AcceptTcpClientAsync();
						var stream = client.GetStream();
						if (await stream.ReadAsync(new byte[4096], 0, 4096) > 0)
						{
							Interlocked.Increment(ref Calls);
							// The answer breaks off after its first line, so the caller does not
							// send the call again on its own.
							await stream.WriteAsync(System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\n"));
						}
						client.Close();
					}
				}
				catch (Exception)
				{
					// Stopped.
				}
			}

			public void Dispose()
			{
				listener.Stop();
			}
		}

		const string Unavailable = "The server can't be reached right now. Please try again later.";

		[Fact]
		public void UnansweredQueuedRequestsHandOnRetryOrOfferARestartByTheirBehaviour()
		{
			using (var run = Scene.LoggedIn())
			using (var server = new NoAnswer(run))
			{
				Scene.Alert = null;
				// FireAndForget: one call, the failure is handed on.
				new ReportBattleExperience().Send(new BattleExperience());
				run.Until(() => server.Calls == 1 && NetworkIssueDisplay.instance.issueDisplay.activeSelf);
				// TimeoutRetry: three more tries, then the empty answer is handed on and the queue goes on.
				new LeaveChallengeWebRequest().Send();
				// TimeoutRetryErrorRestart: three more tries, then a restart is offered.
				new CheckNewOffersRequest().Send();
				run.Until(() => Scene.Alert != null);
				Assert.Equal(9, server.Calls);
				Assert.Equal(Unavailable, Scene.Alert);
			}
		}

		[Fact]
		public void UnansweredServiceCallsRetryUntilTheServerIsBackOrOfferARestart()
		{
			using (var run = Scene.LoggedIn())
			{
				run.Stored().PlayerProgress.AddCard(31);
				var server = new NoAnswer(run);
				Scene.Alert = null;
				WebServiceAPI.instance.SwitchDeck(run.Pmc, 1);
				run.Until(() => Scene.Alert == Unavailable);
				Assert.Equal(1, server.Calls);
				// ErrorRestart.
				Scene.Alert = null;
				new ClearPersonalInformationWebRequest().Send("", "", "", "", 0);
				run.Until(() => Scene.Alert == Unavailable);
				Assert.Equal(2, server.Calls);

				WebServiceAPI.instance.SwapSpellCard(run.Pmc, 0, CardId.Fireball, (CardId)31);
				run.Until(() => server.Calls > 5);
				Assert.False(ButtonLimiter.ServerButtonsEnabled);
				server.Dispose();
				run.Server.Start(new Uri(run.Server.BaseUrl).Port);
				run.Until(() => Array.IndexOf(run.Pmc.player.Decks[0].SpellCards, 31) >= 0);
				Assert.False(NetworkIssueDisplay.instance.issueDisplay.activeSelf);
				Assert.True(ButtonLimiter.ServerButtonsEnabled);
			}
		}

		[Fact]
		public void RefusedAndUnansweredCallsKeepThePlayerAndFreeTheirSlots()
		{
			using (var run = Scene.LoggedIn())
			{
				var api = WebServiceAPI.instance;
				var player = run.Pmc.player;
				// The server forgets the session: every player call is refused (404).
				api.ClearSessionToken();
				run.Until(() => run.Server.Players.Count == 0);
				Scene.Alert = null;
				api.SwapSpellCard(run.Pmc, 0, CardId.Fireball, (CardId)31);
				run.Until(() => Scene.Alert == Unavailable);
				run.RunFrames(2);
				Assert.Same(player, run.Pmc.player);
				var server = new NoAnswer(run);
				api.SwitchDeck(run.Pmc, 1);
				api.ServerPing(run.Pmc);
				run.Until(() => server.Calls == 2);
				run.RunFrames(5);
				Assert.Equal(0, run.HeldRequests());
				server.Dispose();
			}
		}

		[Fact]
		public void AStartWithoutTheStatusFileLogsInAndHoldsNoRequest()
		{
			using (var run = new GameRun())
			{
				run.Server.Status = null;
				run.Login();
				Assert.Equal(0, run.HeldRequests());
			}
		}

		[Fact]
		public void ARestartLogsInAgainThenSendsTheKeptRequestsInOrder()
		{
			using (var run = Scene.LoggedIn())
			{
				var stored = run.Stored();
				stored.Identities.FacebookHash = "fb1";
				int gems = stored.PlayerProgress.Gems;
				var server = new NoAnswer(run);
				Scene.Alert = null;
				// The refreshed deals count into the header, which needs the logged-in player.
				new RefreshDealsWebRequest().Send();
				new ClearPersonalInformationWebRequest().Send("", "", "", "", 0);
				new MoveSocialIDToPlayerWebRequest().Send("GameCenter", "gc1");
				run.Until(() => Scene.Alert == Unavailable);
				server.Dispose();
				run.Server.Start(new Uri(run.Server.BaseUrl).Port);
				DravaRio.DravaRioSDK.Instance.AlertButtonPressed();
				run.Login();
				run.Until(() => stored.Identities.GameCenterHash == "gc1");
				Assert.Null(stored.Identities.FacebookHash);
				Assert.Equal(gems - 20, run.Pmc.player.PlayerProgress.Gems);
			}
		}
	}
}
