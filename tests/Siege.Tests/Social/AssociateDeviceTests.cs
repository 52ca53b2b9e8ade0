/*
 * Exercises linking a player to a Facebook account or to a device link code. Each test drives a
 * GameRun through login, restarts and frame loops, then checks both the client's player and the
 * server's stored player. SecondDeviceAsksWhichPlayer links a Facebook id to a first player,
 * switches to a fresh device identifier and restarts, so that signing in to the same id from the
 * new player opens the account-choice screen. The first two tests branch from that state.
 * FB.SignInUserId and FB.SignInFriends are static, so every test that sets them resets them in a
 * finally block to keep later tests unaffected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Facebook.Unity;
using Siege.Tests.Game;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Social
{
	public class AssociateDeviceTests
	{
		/// <summary>
		/// Creates two components of type T, each on its own new GameObject, to fill the two-slot
		/// arrays of the choice screen; the asserts below read slot 1, which ends up showing the
		/// first device's player.
		/// </summary>
		static T[] Two<T>() where T : Component
		{
			return new[] { new GameObject().AddComponent<T>(), new GameObject().AddComponent<T>() };
		}

		/// <summary>
		/// The player of the first device links a Facebook account; a second device's new player
		/// signs in to the same account and is asked which player to keep.
		/// </summary>
		static AssociateDeviceUI SecondDeviceAsksWhichPlayer(GameRun run, SocialManager social, out string firstPlayer)
		{
			// Every display array on the screen gets two fresh entries before it opens, so both
			// player columns have something to write to.
			var ui = AssociateDeviceUI.instance;
			ui.Name = Two<ui.EmojiText>();
			ui.TierImage = Two<Image>();
			ui.Arrow = Two<Image>();
			ui.CharBackground = Two<Image>();
			ui.LevelText = Two<TMPro.TextMeshProUGUI>();
			ui.SelectButton = new[] { new GameObject(), new GameObject() };
			ui.BGColors = new[] { Color.green, Color.gray };
			// Ten empty sprites give the tier-icon lookup an entry for each index from 0 to 9.
			SpriteManager.instance.tierIcons = Enumerable.Range(0, 10).Select(i => new Sprite()).ToArray();

			// No Facebook here: the sign-in is cancelled and nothing is linked.
			social.FacebookLogin();
			// The frames let the cancelled sign-in finish before the check that the server still
			// stores no Facebook hash for this player.
			run.RunFrames(20);
			Assert.Null(run.Server.Players[run.Pmc.sessionToken].Identities.FacebookHash);

			// From here sign-in succeeds with fb-1, and the server is expected to record this id
			// as the player's FacebookHash.
			FB.SignInUserId = "fb-1";
			firstPlayer = run.Pmc.player.PublicProfileID;
			// The server-side display name is set before linking, so seeing it in slot 1 later
			// proves the screen loaded the first player.
			run.Server.Players[run.Pmc.sessionToken].DisplayName = "Ayla";
			social.FacebookLogin();
			Assert.True(run.RunUntil(() => run.Server.Players[run.Pmc.sessionToken].Identities.FacebookHash == "fb-1"));

			// A new device identifier followed by a restart makes the server hand out a different
			// player, which the wait confirms by comparing profile ids.
			SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
			run.Game.TryARestart();
			// The out parameter is copied to a local because C# lambdas cannot capture out
			// parameters.
			string first = firstPlayer;
			Assert.True(run.RunUntil(() => run.LoggedIn && run.Pmc.player.PublicProfileID != first));
			// Signing in again with fb-1, now linked to the first player, is what raises the
			// choice screen.
			social.FacebookLogin();
			Assert.True(run.RunUntil(() => ui.disabler.IsDisplayed));
			Assert.Equal("Ayla", ui.Name[1].text);
			Assert.Equal("1", ui.LevelText[1].text);
			return ui;
		}

		[Fact]
		public void TakingTheOtherPlayerRestartsThisDeviceIntoIt()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var social = SocialManager.instance;
				try
				{
					string firstPlayer;
					var ui = SecondDeviceAsksWhichPlayer(run, social, out firstPlayer);
					// OtherCharButtonClick only selects the other player and reveals the confirm
					// button; the switch itself happens on ConfirmButtonClick, which closes the
					// screen at once before the restart completes.
					ui.OtherCharButtonClick();
					Assert.True(ui.ConfirmButton.activeSelf);
					ui.ConfirmButtonClick();
					Assert.False(ui.disabler.IsDisplayed);
					Assert.True(run.RunUntil(() => run.LoggedIn && run.Pmc.player.PublicProfileID == firstPlayer));
				}
				finally
				{
					FB.SignInUserId = null;
				}
			}
		}

		[Fact]
		public void KeepingThisPlayerMovesTheAccountToIt()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var social = SocialManager.instance;
				try
				{
					string firstPlayer;
					var ui = SecondDeviceAsksWhichPlayer(run, social, out firstPlayer);
					// Backing out keeps the player of this device.
					ui.BackButton();
					// The second device's server record is fetched once, before waiting, because
					// keeping this player leaves the session token unchanged.
					var stored = run.Server.Players[run.Pmc.sessionToken];
					Assert.True(run.RunUntil(() => stored.Identities.FacebookHash == "fb-1"));
					Assert.NotEqual(firstPlayer, run.Pmc.player.PublicProfileID);
					// The account is moved rather than shared: the first player's record no longer
					// carries any Facebook hash.
					Assert.Null(run.Server.Players.Values.Single(p => p.PublicProfileID == firstPlayer).Identities.FacebookHash);
				}
				finally
				{
					FB.SignInUserId = null;
				}
			}
		}

		[Fact]
		public void TheTutorialsEndSignsInToFacebookWhoseFriendsWhoPlayFillTheFriendLeaderboard()
		{
			using (var run = new GameRun())
			{
				run.Login();
				try
				{
					// A friend plays on another device, signed in to Facebook there.
					using (var http = new HttpClient())
					{
						// The friend is created straight through the server's authenticate
						// endpoint with its own deviceID, which adds exactly one more session
						// token, so the single token other than this device's belongs to the
						// friend.
						http.PostAsync(run.Server.ApiUrl + "authenticate", new FormUrlEncodedContent(new Dictionary<string, string>() { ["deviceID"] = "friend" })).Result.EnsureSuccessStatusCode();
						string token = run.Server.Players.Keys.Single(t => t != run.Pmc.sessionToken);
						// The friend's player is linked to fb-2 through the associatesocialid
						// route, so an fb-2 entry in a friends list can be matched to a player.
						http.GetStringAsync(run.Server.ApiUrl + "player/" + token + "/associatesocialid/Facebook/fb-2").Wait();
					}
					FB.SignInUserId = "fb-1";
					// fb-2 is reported as a friend when fb-1 signs in.
					FB.SignInFriends["fb-2"] = "Bo";
					// The end of the tutorial signs in.
					WebServiceAPI.instance.SaveTutorialState(Tutorial.None, 0);
					// Waits for both the fb-1 link on the server and a friends list holding
					// exactly one entry.
					Assert.True(run.RunUntil(() => run.Server.Players[run.Pmc.sessionToken].Identities.FacebookHash == "fb-1" && SocialManager.instance.friends.Count == 1));
					WebServiceAPI.instance.QueryFriendLeaderboard(run.Pmc.player);
					Assert.True(run.RunUntil(() => LeaderboardUI.instance.showingFriends));
					// With one friend, the friend board holds two entries.
					Assert.Equal(2, LeaderboardUI.instance.entries.Count);
				}
				finally
				{
					FB.SignInUserId = null;
					FB.SignInFriends.Clear();
				}
			}
		}

		[Fact]
		public void TheDeviceLinkCodeTakesAnotherDeviceToThisPlayerAndAWrongCodeIsReported()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var popup = InfoPopupUI.instance;
				string firstPlayer = run.Pmc.player.PublicProfileID;
				// GenerateDeviceLink fills Pmc.deviceLinkString asynchronously, so the code is
				// read only after the wait.
				WebServiceAPI.instance.GenerateDeviceLink(run.Pmc);
				Assert.True(run.RunUntil(() => !string.IsNullOrEmpty(run.Pmc.deviceLinkString)));
				string code = run.Pmc.deviceLinkString;

				// The same new-identifier restart as in the Facebook tests puts this device on a
				// fresh player.
				SystemInfo.deviceUniqueIdentifier = Guid.NewGuid().ToString("N");
				run.Game.TryARestart();
				Assert.True(run.RunUntil(() => run.LoggedIn && run.Pmc.player.PublicProfileID != firstPlayer));
				// A wrong or an empty code is refused as such, with no restart offered.
				var sdk = DravaRio.DravaRioSDK.Instance;
				foreach (string wrong in new[] { "000", "" }) {
					// The popup text and the SDK's alert message are both cleared before each
					// attempt, so each assertion sees only what that attempt wrote.
					popup.infoText.text = sdk.AlertMessage = "";
					WebServiceAPI.instance.LinkDeviceToPlayer(wrong);
					Assert.True(run.RunUntil(() => popup.infoText.text == "This device could not be linked."));
					Assert.Equal("", sdk.AlertMessage);
				}

				// The real code moves this device to the first player, which shows as a restart
				// that logs in under the first player's profile id.
				WebServiceAPI.instance.LinkDeviceToPlayer(code);
				Assert.True(run.RunUntil(() => run.LoggedIn && run.Pmc.player.PublicProfileID == firstPlayer));
			}
		}
	}
}
