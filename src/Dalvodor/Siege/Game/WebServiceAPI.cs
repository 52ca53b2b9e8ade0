/*
 * Wraps the game server's HTTP API for the client as one MonoBehaviour. Awake picks production or
 * local addresses and builds a table of URL templates, and most public methods start a coroutine
 * that formats a template, runs it through one of the two DoWebRequest overloads and hands the
 * parsed reply to a coordinator, a UI singleton or a callback. Requests live in a fixed array of
 * 100 slots: a caller takes a free index from GetNextRequestIndex, DoWebRequest stores the request
 * there, and the caller reads the response from that slot, checks it with RequestFailed or
 * IsSuccess, and sets the slot back to null. DoWebRequest owns the shared failure handling, such
 * as disabling server buttons, showing the network issue banner, retrying or raising a restart
 * alert. Login has to come first, because it sets the session token that fills the first
 * placeholder of most player routes.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using DG.Tweening;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// ExecuteInEditMode makes Unity run Awake and OnDestroy in the editor as well, so the
	/// singleton and its URL table also exist outside play mode. Only the first component to reach
	/// Awake becomes the instance and gets a filled URL table.
	/// </summary>
	[ExecuteInEditMode]
	public class WebServiceAPI : MonoBehaviour
	{
		/// <summary>
		/// Set by the first Awake to run and cleared in OnDestroy only by that same component. A
		/// second component keeps an empty urlDictionary, so any request it makes fails on the
		/// dictionary lookup.
		/// </summary>
		public static WebServiceAPI instance;

		/// <summary>
		/// Read only inside Awake. Changing it later has no effect, because the URL templates are
		/// concatenated from serverPaths at that point.
		/// </summary>
		public bool useLocalServer;
		/// <summary>
		/// The port of the server on this machine that useLocalServer points the game at.
		/// </summary>
		public int localServerPort = 5080;
		/// <summary>
		/// The battle relay ("host:port") relay battles connect to; useLocalServer points it at the
		/// relay on this machine at localRelayPort.
		/// </summary>
		public string relayAddress = "relay.game-server.example:5081";
		/// <summary>
		/// Used only when useLocalServer is set at Awake. It then replaces relayAddress, so the
		/// inspector value of relayAddress is ignored in that case.
		/// </summary>
		public int localRelayPort = 5081;

		public float webRequestTimeTolerance = 2000f;

		/// <summary>
		/// Written only by StartLogin, from the LoginResult string in the login payload. ServerPing
		/// sends nothing unless this is LoggedIn.
		/// </summary>
		public LoginState loginState { get; private set; }
		/// <summary>
		/// Updated only on a Banned login result. Other results leave the previous value in place.
		/// </summary>
		public int banDays { get; private set; }

		/// <summary>
		/// Set only when a login comes back as plain LoggedIn. Most templates take it as {0}.
		/// Before that it is null, and string.Format writes an empty string for a null argument, so
		/// a route like "player/{0}/ping" is sent with an empty segment.
		/// </summary>
		string _sessionToken;

		/// <summary>
		/// One entry per in-flight request, found by index. A null entry is free. The fixed size of
		/// 100 is the hard limit on requests that can be outstanding at once.
		/// </summary>
		private HTTPRequest[] wwwRequests = new HTTPRequest[100];

		/// <summary>
		/// Assigned once in Awake. The URL templates copy its strings at that moment, so replacing
		/// it afterwards does not redirect requests.
		/// </summary>
		ServerPaths serverPaths;
		public ServerPaths ServerPaths { get { return serverPaths; } }

		/// <summary>
		/// Hand-off field between FetchPlayerBattleProfile and StartFetchBattlePlayerProfiles. Each
		/// fetch overwrites it, with null on a failure status, so the reader must copy it before
		/// the next fetch starts.
		/// </summary>
		Dalvodor.Siege.SharedDataDefinitions.PlayerProfile lastPlayerProfile;

		/// <summary>
		/// Keys into urlDictionary. Awake registers a template for only some members, and only
		/// registered members can be looked up.
		/// </summary>
		enum urlTypes
		{
			Login,
			PlayerProfile,
			Deck_SwapSpell,
			Deck_SwapTroop,
			DEBUG_AddAllCards,
			SetPlayerName,
			LoadRuleset,
			RequestMatchResults,
			StartOpenChest,
			OpenChest,
			Ping,
			JoinBattle,
			LevelCard,
			DEBUG_AwardChest,
			SetKingdom,
			ServerVersionCheck,
			DEBUG_BattleBot,
			FetchStoreContents,
			PurchaseCard,
			PurchaseGold,
			DEBUG_PurchaseGems,
			PurchaseChest,
			OpenFreeChest,
			RequestIncreasedMatchmaking,
			GetBattleProfile,
			ClearSessionToken,
			GenerateDeviceLink,
			LinkDeviceToPlayer,
			DEBUG_ResetPlayer,
			SwitchDeck,
			GlobalPlayersLB,
			RegionalPlayersLB,
			CountryPlayersLB,
			PublicProfile,
			AssociateSocialId,
			FriendLB,
			DEBUG_LaunchBotFight,
			GetPlayerBattleHeaders,
			GetBattleLog,
			LoadReplayRuleset,
			PurchaseGems,
			AwardTutorialOneChest,
			AwardTutorialTwoChest,
			DoWebTraceMessage,
			DEBUG_ResetPlayerTutorial,
			UpdateTutorial,
			AwardTutorialGems,
			OpenChampionChest,
			AddAchievementProgress,
			CancelMatchmaking,
			DEBUG_TierUp,
			DEBUG_TierDown,
			ServerStatus,
			LinkDeviceToPlayerSocial,
			DEBUG_UpgradeChampionChest,
			News
		}

		/// <summary>
		/// Unity's per-device identifier. It is sent as the "deviceID" form field by the login post
		/// and by both device-link posts.
		/// </summary>
		private string DeviceId
		{
			get
			{
				return SystemInfo.deviceUniqueIdentifier;
			}
		}

		#region MONO_BEHAVIOURS

		/// <summary>
		/// Filled once in Awake. Each value is a composite format string whose {0}, {1}…
		/// placeholders are filled by string.Format in the request coroutines, in the order of the
		/// arguments passed there.
		/// </summary>
		Dictionary<urlTypes, string> urlDictionary = new Dictionary<urlTypes, string>();

		/// <summary>
		/// Setup order matters: the server paths are chosen first, then the instance is claimed,
		/// then every template is built by string concatenation. A component that finds an instance
		/// already set returns before any of this, so it has no paths and no templates.
		/// </summary>
		void Awake()
		{
			if (instance != null)
			{
				return;
			}

			serverPaths = new ServerPaths()
			{
				APIUrl = "https://api.game-server.example/api/",
				statusUrl = "https://cdn.game-server.example/game-chest/status.json",
				newsUrl = "https://cdn.game-server.example/game-chest/news.json"
			};
			if (useLocalServer)
			{
				var localUrl = "http://127.0.0.1:" + localServerPort + "/";
				serverPaths = new ServerPaths() { APIUrl = localUrl + "api/", statusUrl = localUrl + "status.json", newsUrl = localUrl + "news.json" };
				relayAddress = "127.0.0.1:" + localRelayPort;
			}

			instance = this;

			// Dictionary.Add throws on a duplicate key, so each urlTypes member may be added only
			// once in this method.
			urlDictionary.Add(urlTypes.Login, serverPaths.APIUrl + "authenticate");
			urlDictionary.Add(urlTypes.PlayerProfile, serverPaths.APIUrl + "playerprofile/{0}");
			// Worked example: a session token "abc", deck 1, old card 5 and new card 7 give
			// ".../api/player/abc/swapspell/1/5/7".
			urlDictionary.Add(urlTypes.Deck_SwapSpell, serverPaths.APIUrl + "player/{0}/swapspell/{1}/{2}/{3}");
			urlDictionary.Add(urlTypes.Deck_SwapTroop, serverPaths.APIUrl + "player/{0}/swaptroop/{1}/{2}/{3}");
			urlDictionary.Add(urlTypes.SetPlayerName, serverPaths.APIUrl + "player/{0}/setname/{1}");
			urlDictionary.Add(urlTypes.LoadRuleset, serverPaths.APIUrl + "currentrules");
			urlDictionary.Add(urlTypes.RequestMatchResults, serverPaths.APIUrl + "player/{0}/getmatchreward/{1}/{2}");
			urlDictionary.Add(urlTypes.StartOpenChest, serverPaths.APIUrl + "player/{0}/startopenchest/{1}");
			urlDictionary.Add(urlTypes.OpenChest, serverPaths.APIUrl + "player/{0}/openchest/{1}/{2}");
			urlDictionary.Add(urlTypes.Ping, serverPaths.APIUrl + "player/{0}/ping");
			urlDictionary.Add(urlTypes.JoinBattle, serverPaths.APIUrl + "player/{0}/joinbattle");
			urlDictionary.Add(urlTypes.LevelCard, serverPaths.APIUrl + "player/{0}/levelupcard/{1}/{2}");
			urlDictionary.Add(urlTypes.SetKingdom, serverPaths.APIUrl + "player/{0}/setkingdom/{1}");
			// Version, platform name and passcode go straight into the path in that order.
			// GetPlatform supplies the second value.
			urlDictionary.Add(urlTypes.ServerVersionCheck, serverPaths.APIUrl + "versioncheck/{0}/{1}/{2}");
			urlDictionary.Add(urlTypes.FetchStoreContents, serverPaths.APIUrl + "fetchstorecontents/{0}");
			// Five placeholders: token, numeric card, quantity, slot, and the gem flag.
			// string.Format writes a bool as "True" or "False".
			urlDictionary.Add(urlTypes.PurchaseCard, serverPaths.APIUrl + "purchasecard/{0}/{1}/{2}/{3}/{4}");
			urlDictionary.Add(urlTypes.PurchaseGems, serverPaths.APIUrl + "purchasegems/{0}/{1}");
			urlDictionary.Add(urlTypes.PurchaseGold, serverPaths.APIUrl + "purchasegold/{0}/{1}");
			urlDictionary.Add(urlTypes.PurchaseChest, serverPaths.APIUrl + "purchasechest/{0}/{1}");
			urlDictionary.Add(urlTypes.OpenFreeChest, serverPaths.APIUrl + "player/{0}/openfreechest");
			urlDictionary.Add(urlTypes.RequestIncreasedMatchmaking, serverPaths.APIUrl + "player/{0}/increasematchmaking/{1}/{2}");
			urlDictionary.Add(urlTypes.GetBattleProfile, serverPaths.APIUrl + "getbattleprofile/{0}");
			urlDictionary.Add(urlTypes.ClearSessionToken, serverPaths.APIUrl + "clearsessiontoken/{0}");

			urlDictionary.Add(urlTypes.GenerateDeviceLink, serverPaths.APIUrl + "player/{0}/generatedevicelink");
			urlDictionary.Add(urlTypes.LinkDeviceToPlayer, serverPaths.APIUrl + "player/{0}/linkdevicetoplayer/{1}");
			urlDictionary.Add(urlTypes.LinkDeviceToPlayerSocial, serverPaths.APIUrl + "player/{0}/linkdevicetoplayersocial/{1}/{2}");

			urlDictionary.Add(urlTypes.SwitchDeck, serverPaths.APIUrl + "player/{0}/switchdeck/{1}");

			urlDictionary.Add(urlTypes.GlobalPlayersLB, serverPaths.APIUrl + "leaderboard/global");
			// The regional and country leaderboard routes differ only in the case of the letter
			// before the code: regional uses an upper-case "C" and takes the continent code, while
			// country uses a lower-case "c" and takes the country code.
			urlDictionary.Add(urlTypes.RegionalPlayersLB, serverPaths.APIUrl + "leaderboard/C{0}");
			urlDictionary.Add(urlTypes.CountryPlayersLB, serverPaths.APIUrl + "leaderboard/c{0}");
			urlDictionary.Add(urlTypes.FriendLB, serverPaths.APIUrl + "leaderboard/friends/{0}");
			urlDictionary.Add(urlTypes.PublicProfile, serverPaths.APIUrl + "playerpublicprofile/{0}");
			urlDictionary.Add(urlTypes.AssociateSocialId, serverPaths.APIUrl + "player/{0}/associatesocialid/{1}/{2}");

			urlDictionary.Add(urlTypes.GetPlayerBattleHeaders, serverPaths.APIUrl + "getplayerbattleheaders/{0}");
			urlDictionary.Add(urlTypes.GetBattleLog, serverPaths.APIUrl + "getbattlelog/{0}");

			urlDictionary.Add(urlTypes.LoadReplayRuleset, serverPaths.APIUrl + "Ruleset/{0}"); //added so we can load the ruleset linked to a replay version

			// These three award routes end in a slash after their fixed segment, unlike the other
			// player routes.
			urlDictionary.Add(urlTypes.AwardTutorialOneChest, serverPaths.APIUrl + "player/{0}/tutorialonechest/");
			urlDictionary.Add(urlTypes.AwardTutorialTwoChest, serverPaths.APIUrl + "player/{0}/tutorialtwochest/");

			urlDictionary.Add(urlTypes.DoWebTraceMessage, serverPaths.APIUrl + "maintenance/trace/{0}/{1}");

			urlDictionary.Add(urlTypes.UpdateTutorial, serverPaths.APIUrl + "player/{0}/settutorial/{1}/{2}");
			urlDictionary.Add(urlTypes.AwardTutorialGems, serverPaths.APIUrl + "player/{0}/awardtutorialgems/");
			urlDictionary.Add(urlTypes.OpenChampionChest, serverPaths.APIUrl + "player/{0}/openchampionchest");

			urlDictionary.Add(urlTypes.AddAchievementProgress, serverPaths.APIUrl + "player/{0}/addachprogress/{1}/{2}");
			// {1} is the battle token being cancelled. It is passed by CancelBattle together with
			// the session token.
			urlDictionary.Add(urlTypes.CancelMatchmaking, serverPaths.APIUrl + "player/{0}/cancelbattle/{1}");

			// Status and news are whole URLs with no placeholders and no session token, so
			// GetServerStatus and GetNews can run before any login.
			urlDictionary.Add(urlTypes.ServerStatus, serverPaths.statusUrl);
			urlDictionary.Add(urlTypes.News, serverPaths.newsUrl);
		}

		#endregion

		#region START_UP

		/// <summary>
		/// Linear scan that returns the first null slot. It does not reserve the slot itself. The
		/// slot only becomes taken when DoWebRequest stores its request, which every caller here
		/// starts with no yield in between, so two coroutines cannot receive the same index. When
		/// all 100 slots are taken it logs an error and returns -1.
		/// </summary>
		private int GetNextRequestIndex()
		{
			for (int i = 0; i < wwwRequests.Length; i++)
			{
				if (wwwRequests[i] == null)
				{
					return i;
				}
			}

			Debug.LogError("No open web requests...somehow we have more than 100 outstanding requests.  This is BAD.");

			return -1;
		}

		/// <summary>
		/// Whether DoWebRequest gave up on the slot's request: no answer, or a failure status, whose
		/// body is no reply to read. A failed request's slot is freed here.
		/// </summary>
		private bool RequestFailed(int requestIndex)
		{
			// A null Response means the request never got an answer, for example the timeout path
			// of DoWebRequest when retry is false.
			var response = wwwRequests[requestIndex].Response;
			if (response != null && response.IsSuccess)
			{
				return false;
			}
			// The slot is freed here on failure, so a caller that gets true must stop without
			// touching wwwRequests[requestIndex] again.
			wwwRequests[requestIndex] = null;
			return true;
		}

		/// <summary>
		/// Fire-and-forget GET. It takes no slot, starts no timer, leaves the server buttons alone,
		/// shows no banner, and ignores the answer.
		/// </summary>
		public void DoWebRequestNoResponse(string url)
		{
			var request = new HTTPRequest(new System.Uri(url));
			request.Send();
		}

		/// <summary>
		/// Maps a slot index to the Time.time at which its request was sent. The entry is removed
		/// as soon as the request completes. Add throws if the index already has an entry, so an
		/// index must never be in two DoWebRequest calls at once.
		/// </summary>
		Dictionary<int, float> requestTimers = new Dictionary<int, float>();

		/// <summary>
		/// GET driver shared by most calls. It leaves the finished request in
		/// wwwRequests[requestIndex] for the caller to read. With retry set, every timeout starts a
		/// nested attempt on the same slot, and attempts continue until some response arrives.
		/// restartOn404 false lets a 404 end quietly; only GetServerStatus and GetNews pass false.
		/// </summary>
		IEnumerator DoWebRequest(string url, int requestIndex, bool retry, bool restartOn404 = true)
		{
			// Server buttons stay disabled until this request path re-enables them. That happens
			// only on success or on the quiet 404.
			ButtonLimiter.DisableServerButtons();

			requestTimers.Add(requestIndex, Time.time);

			var www = new HTTPRequest(new System.Uri(url));
			// The request is stored before Send and before the first yield. This is what makes the
			// index from GetNextRequestIndex taken before any other coroutine can scan.
			wwwRequests[requestIndex] = www;

			www.Send();

			// BestHTTP's HTTPRequest is itself an enumerator, so running it as a coroutine
			// suspends this one until the request finishes.
			yield return StartCoroutine(www);

			// The timer entry is removed before any retry, so the nested attempt can add the same
			// index again without a duplicate-key exception.
			requestTimers.Remove(requestIndex);

			// No Response object at all means the server never answered. A status error arrives as
			// a Response with IsSuccess false and takes the branch below.
			if (www.Response == null)
			{
				NetworkIssueDisplay.instance.ShowIssueDisplay();

				Debug.LogWarning("Request Timed Out!  Web server not responsive: " + url);

				// The banner stays shown during the retry and is hidden only when a nested attempt
				// succeeds and reaches the end of its own run.
				if (retry)
				{
					yield return StartCoroutine(DoWebRequest(url, requestIndex, true, restartOn404));
				}
				else
				{
					// tell them to try later
					DravaRio.DravaRioSDK.Instance.ShowNativeAlert(
						I2.Loc.ScriptLocalization.Get("ServerStatus"),
						I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"),
						I2.Loc.ScriptLocalization.Get("ServerStatusButton"),
						GameMaster.instance.TryARestart);
					// The slot still holds the request, with a null Response. The caller's
					// RequestFailed check sees that and frees the slot.
					yield break;
				}
			}
			else if (!www.Response.IsSuccess)
			{
				if (www.Response.Message != null)
				{
                    Debug.LogError("(" + www.Response.StatusCode + ") " + www.Response.Message + " : " + www.CurrentUri);
				}

				// Quiet 404: the buttons come back and no alert is shown. The caller still sees a
				// failed response and frees the slot through RequestFailed.
				if (!restartOn404 && www.Response.StatusCode == 404)
                {
					ButtonLimiter.EnableServerButtons();
					yield break;
                }

                // tell them to try later
                DravaRio.DravaRioSDK.Instance.ShowNativeAlert(
					I2.Loc.ScriptLocalization.Get("ServerStatus"),
						I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"),
						I2.Loc.ScriptLocalization.Get("ServerStatusButton"),
						GameMaster.instance.TryARestart);
				yield break;
			}

			// The issue banner hides and the buttons come back only on success (the buttons also on
			// a quiet 404). Every other failure path leaves server buttons disabled and offers a
			// restart through the alert instead.
			NetworkIssueDisplay.instance.HideIssueDisplay();

			ButtonLimiter.EnableServerButtons();
		}

		/// <summary>
		/// POST counterpart of the GET driver, carrying each postdata pair as a form field. It has
		/// no quiet-404 option: every failure status raises the restart alert. A retry resends the
		/// same postdata dictionary.
		/// </summary>
		IEnumerator DoWebRequest(string url, int requestIndex, Dictionary<string, string> postdata, bool retry)
		{
			ButtonLimiter.DisableServerButtons();

			requestTimers.Add(requestIndex, Time.time);

			var www = new HTTPRequest(new System.Uri(url), HTTPMethods.Post);

			// An empty dictionary sends a POST with no fields. A null one throws here, before the
			// request is stored in its slot.
			foreach (var kvp in postdata)
			{
				www.AddField(kvp.Key, kvp.Value);
			}

			wwwRequests[requestIndex] = www;

			www.Send();

			yield return StartCoroutine(www);

			requestTimers.Remove(requestIndex);

			if (www.Response == null)
			{
				NetworkIssueDisplay.instance.ShowIssueDisplay();
				Debug.LogWarning("Request Timed Out!  Web server not responsive: " + url);

				if (retry)
				{
					yield return StartCoroutine(DoWebRequest(url, requestIndex, postdata, true));
				}
				else
				{
					// tell them to try later
					DravaRio.DravaRioSDK.Instance.ShowNativeAlert(
						I2.Loc.ScriptLocalization.Get("ServerStatus"),
						I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"),
						I2.Loc.ScriptLocalization.Get("ServerStatusButton"),
						GameMaster.instance.TryARestart);
					yield break;
				}
			}
			else if (!www.Response.IsSuccess)
			{
				if (www.Response.Message != null)
				{
					// Unlike the GET driver, this logs only the message, without the status code
					// or URI.
					Debug.LogError(www.Response.Message);
				}

				// tell them to try later
				DravaRio.DravaRioSDK.Instance.ShowNativeAlert(I2.Loc.ScriptLocalization.Get("ServerStatus"), I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"), I2.Loc.ScriptLocalization.Get("ServerStatusButton"), GameMaster.instance.TryARestart);
				yield break;
			}

			NetworkIssueDisplay.instance.HideIssueDisplay();

			ButtonLimiter.EnableServerButtons();
		}

		/// <summary>
		/// Asks the server to drop the session and does not wait for the answer. It does nothing
		/// before a token exists, and it does not clear _sessionToken or the saved
		/// lastKnownSessionToken.
		/// </summary>
		public void ClearSessionToken()
		{
			if (!string.IsNullOrEmpty(_sessionToken))
			{
                DoWebRequestNoResponse(string.Format(urlDictionary[urlTypes.ClearSessionToken], _sessionToken));
			}
		}

		public void Login(PlayerModelCoordinator coordinator)
		{
			StartCoroutine(StartLogin(coordinator));
		}

		/// <summary>
		/// Login posts the device id, platform, build version and the last session token saved on
		/// this device, which is an empty string when none was saved. Because retry is true, an
		/// unresponsive server is retried until it answers. The player from the payload is handed
		/// to the coordinator whatever the login result.
		/// </summary>
		public IEnumerator StartLogin(PlayerModelCoordinator coordinator)
		{
			int requestIndex = GetNextRequestIndex();

			Dictionary<string, string> dict = new Dictionary<string, string>();
			dict["deviceID"] = DeviceId;
			dict["platform"] = GetPlatform();
			dict["build"] = GameMaster.instance.GameVersion;
			// PlayerPrefs holds the token across app runs, so the server receives the previous
			// session's token at the next login.
			var lastSessionToken = PlayerPrefs.GetString("lastKnownSessionToken", string.Empty);
			dict["lastKnownSessionToken"] = lastSessionToken;

			yield return StartCoroutine(DoWebRequest(urlDictionary[urlTypes.Login], requestIndex, dict, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.LoginPayload>(www.Response.DataAsText);

			// Saved for every result, including AlreadyLoggedIn and Banned. Only the LoggedIn
			// branch also puts the token in _sessionToken for later requests.
			PlayerPrefs.SetString("lastKnownSessionToken", payload.sessionToken);

			var player = payload.Player;

			// Exact, case-sensitive string matches. Any other LoginResult value, including null,
			// is treated as a normal login.
			if (payload.LoginResult == "AlreadyLoggedIn")
			{
				loginState = LoginState.LoggedInDifferentDevice;
			}
			else if (payload.LoginResult == "Banned")
			{
				loginState = LoginState.Banned;
				banDays = payload.banDays;
			}
			else
			{
				loginState = LoginState.LoggedIn;
				_sessionToken = payload.sessionToken;

				// The analytics SDK gets the public profile id as the player id. The country is
				// sent only when present; the display name and the victory points, as text, are
				// always sent.
				var tp = DravaRio.DravaRioSDK.Instance;

				tp.PlayerID = player.PublicProfileID;

				#region AD_DATA_COLLECTION

				if (player.Info.CountryCode != null)
				{
					tp.SetPlayerProfileProperty(DravaRio.PlayerProfile.Properties.Country, player.Info.CountryCode);
				}

				tp.SetPlayerProfileProperty(DravaRio.PlayerProfile.Properties.InGameName, player.DisplayName);

				tp.SetCustomPlayerProfileProperty("player_ranking_global", player.PlayerProgress.VictoryPoints.ToString());

				#endregion
			}

			// Called after loginState has been set, so the coordinator can already read the
			// outcome of this login.
			coordinator.GotRemotePlayer(player);

			// A non-empty activeBattleToken means the server still has a battle for this player.
			// That battle is resumed only if a GameCoordinator exists.
			if (!string.IsNullOrEmpty(payload.activeBattleToken) && null != GameCoordinator.instance)
			{
				GameCoordinator.instance.StartBattle();
			}
			// A relay battle the restarted login no longer names ended while the player was away
			// (its connection dropped): it is left to the menu.
			else if (GameCoordinator.instance is BattleRelayGameCoordinator && GameCoordinator.instance.gameSimulationContext != null)
			{
				GameCoordinator.instance.LeaveBattle();
			}

			// The slot is freed only here. A failed request was already freed by RequestFailed.
			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region VERSION

		public void DoVersionCheck(string passcode)
		{
			StartCoroutine(StartDoVersionCheck(passcode));
		}

		/// <summary>
		/// Public enumerator: callers have to run it as a coroutine. It retries timeouts and treats
		/// a 404 quietly, in which case RequestFailed frees the slot and the status JSON handler is
		/// never called. The raw body text goes to GameMaster unparsed.
		/// </summary>
		public IEnumerator GetServerStatus()
		{
			int requestIndex = GetNextRequestIndex();
			string url = urlDictionary[urlTypes.ServerStatus];
			yield return StartCoroutine(DoWebRequest(url, requestIndex, true, false));
			if (RequestFailed(requestIndex))
				yield break;
			var www = wwwRequests[requestIndex];
			GameMaster.instance.HandleServerStatusJson(www.Response.DataAsText);
			wwwRequests[requestIndex] = null;
		}

		/// <summary>
		/// Same flow as GetServerStatus, against the news URL. A 404 means no news and produces no
		/// alert.
		/// </summary>
		public IEnumerator GetNews()
		{
			int requestIndex = GetNextRequestIndex();
			string url = urlDictionary[urlTypes.News];
			yield return StartCoroutine(DoWebRequest(url, requestIndex, true, false));
			if (RequestFailed(requestIndex))
				yield break;
			var www = wwwRequests[requestIndex];
			GameMaster.instance.HandleNewsJson(www.Response.DataAsText);
			wwwRequests[requestIndex] = null;
		}

		/// <summary>
		/// Sends the game version, the normalized platform name and the passcode. GameMaster
		/// receives the raw response text.
		/// </summary>
		IEnumerator StartDoVersionCheck(string passcode)
		{
			//Android, iOS, Windows, Mac
			var platform = GetPlatform();

			int requestIndex = GetNextRequestIndex();

			string url = string.Format(urlDictionary[urlTypes.ServerVersionCheck], GameMaster.instance.GameVersion, platform, passcode);
			yield return StartCoroutine(DoWebRequest(url, requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			GameMaster.instance.HandleVersionResponse(www.Response.DataAsText);

			wwwRequests[requestIndex] = null;
		}

		/// <summary>
		/// Normalizes Unity's RuntimePlatform name. Names that start with "Windows" (player or
		/// editor) become "Windows", names that start with "OSX" become "Mac", and names that start
		/// with "IPhone" become "iOS". Any other name, such as "Android", is returned unchanged.
		/// </summary>
		private static string GetPlatform()
		{
			var platform = Application.platform.ToString();

			if (platform.StartsWith("Windows")) // windows of all flavors
			{
				platform = "Windows";
			}
			else if (platform.StartsWith("OSX")) // OSX
			{
				platform = "Mac";
			}
			else if (platform.StartsWith("IPhone")) // IPhone
			{
				platform = "iOS";
			}

			return platform;
		}

		#endregion

		#region RULESETS

		public void LoadRuleset(IRulesetProvider rulesetProvider)
		{
			StartCoroutine(StartLoadRuleset(rulesetProvider));
		}

		/// <summary>
		/// Fetches the current ruleset, deserializes it into the shared Ruleset type and hands it
		/// to the provider. A failure status stops the coroutine without calling the provider.
		/// </summary>
		IEnumerator StartLoadRuleset(IRulesetProvider rulesetProvider)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(urlDictionary[urlTypes.LoadRuleset], requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var ruleset = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Ruleset>(www.Response.DataAsText);

			rulesetProvider.GotServerRules(ruleset);
			wwwRequests[requestIndex] = null;
		}

		/// <summary>
		/// Called when fetching the rules of a past match from a replay
		/// </summary>
		public void LoadReplayRuleset(string rulesetVersion, System.Action<Dalvodor.Siege.SharedDataDefinitions.Ruleset> loadCompleted)
		{
			StartCoroutine(FetchReplayRuleset(rulesetVersion, loadCompleted));
		}

		/// <summary>
		/// Does not call RequestFailed. Because retry is true, DoWebRequest only returns once a
		/// response exists, so Response is non-null here. A failure status gives the callback null,
		/// and the callback runs before the slot is freed.
		/// </summary>
		IEnumerator FetchReplayRuleset(string rulesetVersion, System.Action<Dalvodor.Siege.SharedDataDefinitions.Ruleset> loadCompleted)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.LoadReplayRuleset], rulesetVersion), requestIndex, true));

			var www = wwwRequests[requestIndex];

			var ruleset = www.Response.IsSuccess ? JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Ruleset>(www.Response.DataAsText) : null;

			loadCompleted.Invoke(ruleset);
			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region PLAYER_PROFILES

		public void GetPublicPlayerProfile(string playerProfileId, System.Action<Dalvodor.Siege.SharedDataDefinitions.PlayerProfile> finishAction)
		{
			StartCoroutine(FetchPlayerProfile(playerProfileId, finishAction));
		}

		/// <summary>
		/// Same shape as FetchReplayRuleset: the callback always runs, with null when the status
		/// failed, and the slot is freed afterwards.
		/// </summary>
		IEnumerator FetchPlayerProfile(string playerProfileId, System.Action<Dalvodor.Siege.SharedDataDefinitions.PlayerProfile> finishAction)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.PublicProfile], playerProfileId), requestIndex, true));

			var www = wwwRequests[requestIndex];

			var profile = www.Response.IsSuccess ? JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PlayerProfile>(www.Response.DataAsText) : null;

			finishAction(profile);
			wwwRequests[requestIndex] = null;
		}

		/// <summary>
		/// Stores its result in lastPlayerProfile instead of taking a callback. The result is null
		/// on a failure status.
		/// </summary>
		IEnumerator FetchPlayerBattleProfile(string playerBattleId)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.GetBattleProfile], playerBattleId), requestIndex, true));

			var www = wwwRequests[requestIndex];

			lastPlayerProfile = www.Response.IsSuccess ? JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PlayerProfile>(www.Response.DataAsText) : null;
			wwwRequests[requestIndex] = null;
		}

		public void FetchBattlePlayerProfiles()
		{
			StartCoroutine(StartFetchBattlePlayerProfiles());
		}

		/// <summary>
		/// Fetches both battle profiles one after the other, never in parallel, because both use
		/// the single lastPlayerProfile field. It expects GameCoordinator.instance to have at least
		/// two playerIds and a gameSimulationContext.
		/// </summary>
		public IEnumerator StartFetchBattlePlayerProfiles()
		{
			yield return StartCoroutine(FetchPlayerBattleProfile(GameCoordinator.instance.playerIds[0]));
			// Copied right away, before the second fetch overwrites lastPlayerProfile.
			GameCoordinator.instance.gameSimulationContext.playerProfiles[0] = lastPlayerProfile;

			yield return StartCoroutine(FetchPlayerBattleProfile(GameCoordinator.instance.playerIds[1]));

			GameCoordinator.instance.gameSimulationContext.playerProfiles[1] = lastPlayerProfile;
		}

		public void GetPlayerBattleHeaders(string playerProfileId, System.Action<List<Dalvodor.Siege.SharedDataDefinitions.BattleHeader>> finishAction)
		{
			StartCoroutine(FetchPlayerBattleHeaders(playerProfileId, finishAction));
		}

		/// <summary>
		/// Returns the player's battle list, or null on a failure status. The callback is called in
		/// both cases.
		/// </summary>
		IEnumerator FetchPlayerBattleHeaders(string playerProfileId, System.Action<List<Dalvodor.Siege.SharedDataDefinitions.BattleHeader>> finishAction)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.GetPlayerBattleHeaders], playerProfileId), requestIndex, true));

			var www = wwwRequests[requestIndex];

			var battleHeaders = www.Response.IsSuccess ? JsonConvert.DeserializeObject<List<Dalvodor.Siege.SharedDataDefinitions.BattleHeader>>(www.Response.DataAsText) : null;

			finishAction(battleHeaders);
			wwwRequests[requestIndex] = null;
		}

		public void GetBattleLog(string matchGUID, System.Action<Dalvodor.Siege.SharedDataDefinitions.BattleLog> finishAction)
		{
			StartCoroutine(FetchBattleLog(matchGUID, finishAction));
		}

		/// <summary>
		/// Fetches one battle log by its match id. The callback gets null when the status failed.
		/// </summary>
		IEnumerator FetchBattleLog(string matchGUID, System.Action<Dalvodor.Siege.SharedDataDefinitions.BattleLog> finishAction)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.GetBattleLog], matchGUID), requestIndex, true));

			var www = wwwRequests[requestIndex];

			var battleLog = www.Response.IsSuccess ? JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.BattleLog>(www.Response.DataAsText) : null;

			finishAction(battleLog);
			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region SWAPS

		public void SwapSpellCard(PlayerModelCoordinator pmc, int deckIndex, Dalvodor.Siege.SharedDataDefinitions.CardId oldCardId, Dalvodor.Siege.SharedDataDefinitions.CardId newCardId)
		{
			StartCoroutine(StartSwapSpellCard(pmc, deckIndex, oldCardId, newCardId));
		}

		/// <summary>
		/// Enum card ids are cast to int so the URL carries their numbers rather than their names.
		/// The server answers with the whole updated Player.
		/// </summary>
		IEnumerator StartSwapSpellCard(PlayerModelCoordinator pmc, int deckIndex, Dalvodor.Siege.SharedDataDefinitions.CardId oldCardId, Dalvodor.Siege.SharedDataDefinitions.CardId newCardId)
		{
			int requestIndex = GetNextRequestIndex();
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.Deck_SwapSpell], _sessionToken, deckIndex, (int)oldCardId, (int)newCardId), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;

			// Fires after the slot has been freed. The same card-swap event is sent to both
			// metagame tutorials, and each tutorial decides whether it applies.
			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.CardSwapped);
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.CardSwapped);
			}
		}

		public void SwapTroopCard(PlayerModelCoordinator pmc, int deckIndex, Dalvodor.Siege.SharedDataDefinitions.CardId cardId, int troopIndex)
		{
			StartCoroutine(StartSwapTroopCard(pmc, deckIndex, cardId, troopIndex));
		}

		/// <summary>
		/// The troop index is sent as given. This swap fires no tutorial events.
		/// </summary>
		IEnumerator StartSwapTroopCard(PlayerModelCoordinator pmc, int deckIndex, Dalvodor.Siege.SharedDataDefinitions.CardId cardId, int troopIndex)
		{
			int requestIndex = GetNextRequestIndex();
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.Deck_SwapTroop], _sessionToken, deckIndex, (int)cardId, troopIndex), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;
		}

		public void SwitchDeck(PlayerModelCoordinator pmc, int newDeckIndex)
		{
			StartCoroutine(StartSwitchDeck(pmc, newDeckIndex));
		}

		/// <summary>
		/// With retry false, a timeout raises the restart alert instead of retrying the deck
		/// switch.
		/// </summary>
		IEnumerator StartSwitchDeck(PlayerModelCoordinator pmc, int newDeckIndex)
		{
			int requestIndex = GetNextRequestIndex();
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.SwitchDeck], _sessionToken, newDeckIndex), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region CARD_LEVEL

		public void LevelUpCard(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.CardId cardId, bool useGems)
		{
			StartCoroutine(StartLevelUpCard(pmc, cardId, useGems));
		}

		/// <summary>
		/// Marks the upgrade as pending for the main menu while the request runs, then shows the
		/// result, reports analytics and the achievements the server counted. A failed or null
		/// payload changes nothing beyond clearing the pending flag and freeing the slot.
		/// </summary>
		IEnumerator StartLevelUpCard(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.CardId cardId, bool useGems)
		{
			if (pmc.mainMenu != null)
			{
				pmc.mainMenu.cardLevelUpPending = true;
			}

			int requestIndex = GetNextRequestIndex();
			// string.Format writes useGems as "True" or "False". For example, token "abc", card 12
			// and gems gives ".../player/abc/levelupcard/12/True".
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.LevelCard], _sessionToken, (int)cardId, useGems), requestIndex, false));

			var www = wwwRequests[requestIndex];

			// The pending flag is cleared before the failure check, so a failed upgrade does not
			// leave the main menu waiting.
			if (pmc != null && pmc.mainMenu != null)
			{
				pmc.mainMenu.cardLevelUpPending = false;
			}
			if (RequestFailed(requestIndex))
				yield break;

			var upgradePayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.UpgradeCardPayload>(www.Response.DataAsText);

			if (upgradePayload != null && upgradePayload.Succeeded)
			{
				if (pmc.mainMenu != null)
				{
					pmc.mainMenu.infoPanel.ShowUpgrade();
					if (upgradePayload.PlayerLeveledUp)
						pmc.mainMenu.levelUpPending = true;

					// Taken before RefreshRemotePlayer hands pmc the server's player further down.
					pmc.mainMenu.prevXP = pmc.player.PlayerProgress.Experience;
				}

				var cardRule = GameMaster.instance.MetaRuleset.GetCardRule((int)cardId);

				#region CUSTOM_REWARD_DATA

				// card_type maps a Troop card to "Warrior", a non-troop card of Titan rarity to
				// "Titan", and anything else to "Spell". card_level is read from pmc.player, which
				// has not yet been refreshed with the server's player at this point.
				var customRewardData = new Dictionary<string, string>()
				{
					{ "card_name", I2.Loc.ScriptLocalization.Get(cardId.ToString() + "_Name") },
					{ "card_id", ((int)cardId).ToString() },
					{ "card_type", (cardRule.CardType == Dalvodor.Siege.SharedDataDefinitions.CardType.Troop ? "Warrior" : (cardRule.Rarity == Dalvodor.Siege.SharedDataDefinitions.Rarity.Titan ? "Titan" : "Spell")) },
					{ "card_level", pmc.player.GetCardById((int)cardId, false).DisplayLevel().ToString() },
					{ "hc_spend", upgradePayload.gemsSpent.ToString() },
					{ "sc_spend", upgradePayload.goldSpent.ToString() }
				};

				DravaRio.DravaRioSDK.Instance.TrackCustomEvent("card_upgrade", customRewardData);

				#endregion

				// Called with false. The gold and gem displays are refreshed explicitly just
				// after.
				pmc.RefreshRemotePlayer(upgradePayload.Player, false);

				if (pmc.mainMenu != null)
				{
					pmc.mainMenu.RefreshGold();
					pmc.mainMenu.RefreshGems();
				}

				pmc.ReportAchievements(upgradePayload.achievementPayloads);
			}

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region PLAYER_NAME

		public void SetPlayerName(PlayerModelCoordinator pmc, string newName)
		{
			StartCoroutine(StartSetPlayerName(pmc, newName));
		}

		/// <summary>
		/// The new name is percent-escaped so that spaces and slashes cannot break the path: "Sir
		/// Bob" becomes "Sir%20Bob". The unescaped name is what goes to PlayerNameUpdated.
		/// </summary>
		IEnumerator StartSetPlayerName(PlayerModelCoordinator pmc, string newName)
		{
			int requestIndex = GetNextRequestIndex();
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.SetPlayerName], _sessionToken, System.Uri.EscapeDataString(newName)), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.SetNamePayload>(www.Response.DataAsText);

			if (payload.Succeeded)
			{
				pmc.PlayerNameUpdated(payload.Player, newName);
			}
			else
			{
				pmc.PlayerNameRejected(payload.errorCode);
			}

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region MATCH

		public void RequestMatchResults(PlayerModelCoordinator pmc, string matchBracket, string matchGUID)
		{
			StartCoroutine(StartRequestMatchResults(pmc, matchBracket, matchGUID));
		}

		/// <summary>
		/// Claims the reward for one match. The order matters: the previous tier is read from
		/// pmc.player before RefreshRemotePlayer takes the new player, and the tier and streak
		/// achievement checks read the player after the refresh.
		/// </summary>
		IEnumerator StartRequestMatchResults(PlayerModelCoordinator pmc, string matchBracket, string matchGUID)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.RequestMatchResults], _sessionToken, matchBracket, matchGUID), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var playerPayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PlayerBattleRewardPayload>(www.Response.DataAsText);

			// Only a relay coordinator is told the results. Any other coordinator type, or none,
			// is skipped.
			var coordinator = GameCoordinator.instance as BattleRelayGameCoordinator;

			if (coordinator != null)
			{
				coordinator.BattleResultsFromServer(playerPayload);
			}

			if (playerPayload.TierChanged)
			{
				// Static flags that TierUI reads later to animate the change from the tier saved
				// here.
				TierUI.DoTierChangeAnimation = true;
				TierUI.PreviousTier = pmc.player.PlayerProgress.Tier;
			}

			pmc.RefreshRemotePlayer(playerPayload.Player, true);

			if (playerPayload.TierChanged)
			{
				// Progress is added only when the new display tier equals exactly 3, 6 or 9. A
				// jump past one of these values does not count it.
				if (pmc.player.DisplayTier() == 3)
					pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.TierA);
				if (pmc.player.DisplayTier() == 6)
					pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.TierB);
				if (pmc.player.DisplayTier() == 9)
					pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.TierC);
			}

			// Exact streak matches. A streak of 3 adds to WinB only, and a streak of 5 or more
			// adds nothing here.
			if (pmc.player.Stats.CurrentWinStreak == 2)
				pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.WinA);
			if (pmc.player.Stats.CurrentWinStreak == 3)
				pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.WinB);
			if (pmc.player.Stats.CurrentWinStreak == 4)
				pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.WinC);

			wwwRequests[requestIndex] = null;
		}

		public void RequestStartOpenChest(PlayerModelCoordinator pmc, int chestSlotIndex)
		{
			StartCoroutine(StartRequestStartOpenChest(pmc, chestSlotIndex));
		}

		/// <summary>
		/// Starts the unlock timer of the chest in the given slot. The server answers with the
		/// updated Player, and then both metagame tutorials get the chest-unlocking event.
		/// </summary>
		IEnumerator StartRequestStartOpenChest(PlayerModelCoordinator pmc, int chestSlotIndex)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.StartOpenChest], _sessionToken, chestSlotIndex), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];
			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;

			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestUnlocking);
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestUnlocking);
			}
		}

		public void RequestOpenChest(PlayerModelCoordinator pmc, int chestSlotIndex, bool spendGems)
		{
			StartCoroutine(StartOpenChest(pmc, chestSlotIndex, spendGems));
		}

		IEnumerator StartOpenChest(PlayerModelCoordinator pmc, int chestSlotIndex, bool spendGems)
		{
			int requestIndex = GetNextRequestIndex();

			// spendGems is written as "True" or "False" in the last path segment.
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.OpenChest], _sessionToken, chestSlotIndex, spendGems), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var rewardPayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload>(www.Response.DataAsText);

			// A refused open has no reward: a speed-up the player can't pay takes the path of the
			// other gem buttons.
			if (rewardPayload.Reward == null)
			{
				// The popup is shown only for a gem speed-up. The returned player is still applied
				// and the slot freed before stopping.
				if (spendGems)
					NotEnoughGemsPopup.instance.ShowPopup(pmc);
				pmc.RefreshRemotePlayer(rewardPayload.Player, true);
				wwwRequests[requestIndex] = null;
				yield break;
			}

			#region SPEEDUP_TRACK

			var chestReward = rewardPayload.Reward;
			var chestRarity = rewardPayload.Rarity;

			// Tracking also adds progress to the three chest achievements, and it reads Reward,
			// which the check above guarantees is set.
			OpenChestTracking("Victory", rewardPayload);

			// A purchase event is recorded only when gems were actually spent. Its item name is
			// the rarity's name followed by "Chest".
			if (spendGems && rewardPayload.gemsSpent > 0)
			{
				PurchaseTracking((rewardPayload.Rarity + "Chest"), "Speedup", (int)rewardPayload.Rarity, rewardPayload.gemsSpent, 0, 0);
			}

			// The popup is given the reward before the player is refreshed. Notifications are
			// rescheduled last, from the refreshed player.
			pmc.mainMenu.chestPopupUI.Initialize(chestReward, chestRarity, rewardPayload.Player, pmc);
			pmc.RefreshRemotePlayer(rewardPayload.Player, true);

			#endregion

			wwwRequests[requestIndex] = null;

			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ChestOpened);
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ChestOpened);
			}

			NotificationManager.instance.SchedulePlayerNotifications(pmc.player);
		}

		/// <summary>
		/// Does nothing unless the last login result was LoggedIn, so banned or displaced sessions
		/// never ping.
		/// </summary>
		public void ServerPing(PlayerModelCoordinator pmc)
		{
			if (loginState != LoginState.LoggedIn)
			{
				return;
			}

			StartCoroutine(StartServerPing(pmc));
		}

		IEnumerator StartServerPing(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();
			// With retry false, a timed-out ping raises the restart alert instead of retrying.
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.Ping], _sessionToken), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			// An empty body is a valid ping with nothing to report. The slot is still freed.
			if (www != null && !string.IsNullOrEmpty(www.Response.DataAsText))
			{
				var ping = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.ServerPingPayload>(www.Response.DataAsText);

				if (GameMaster.instance != null)
				{
					GameMaster.instance.GotServerPing(ping);
				}

				if (ping.Player != null)
				{
					pmc.RefreshRemotePlayer(ping.Player, true);
				}
			}

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region BATTLE

		public void JoinBattle(System.Action<Dalvodor.Siege.SharedDataDefinitions.BattleTokenPayload> GotRelayServerToken)
		{
			StartCoroutine(StartJoinBattle(GotRelayServerToken));
		}

		/// <summary>
		/// No RequestFailed check here. Because retry is true, DoWebRequest returns only once a
		/// response exists. The relay callback runs only on success, and the slot is freed either
		/// way.
		/// </summary>
		IEnumerator StartJoinBattle(System.Action<Dalvodor.Siege.SharedDataDefinitions.BattleTokenPayload> GotRelayServerToken)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.JoinBattle], _sessionToken), requestIndex, true));

			var www = wwwRequests[requestIndex];

			if (www.Response.IsSuccess)
			{
				var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.BattleTokenPayload>(www.Response.DataAsText);

				// tell the relay client to connect to this server.
				GotRelayServerToken(payload);
			}

			wwwRequests[requestIndex] = null;
		}

		public void CancelBattle(string battleToken, System.Action CancelCompleted)
		{
			StartCoroutine(StartCancelBattle(battleToken, CancelCompleted));
		}

		/// <summary>
		/// The completion callback runs whatever the outcome, including after a failure status.
		/// </summary>
		IEnumerator StartCancelBattle(string battleToken, System.Action CancelCompleted)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.CancelMatchmaking], _sessionToken, battleToken), requestIndex, true));

			CancelCompleted();

			wwwRequests[requestIndex] = null;
		}


		public void IncreaseMatchMaking(BattleRelayGameCoordinator coordinator, string battleToken, int increaseCount)
		{
			StartCoroutine(StartIncreaseMatchMaking(coordinator, battleToken, increaseCount));
		}

		/// <summary>
		/// Uses the server's answer to a request to widen matchmaking for the given battle token.
		/// The coordinator gets the success flag and the parsed payload, which is null on failure.
		/// </summary>
		IEnumerator StartIncreaseMatchMaking(BattleRelayGameCoordinator coordinator, string battleToken, int increaseCount)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.RequestIncreasedMatchmaking], _sessionToken, battleToken, increaseCount), requestIndex, true));

			var www = wwwRequests[requestIndex];

			// Unity's Object truth test is false for a null or destroyed coordinator, so a
			// coordinator torn down while waiting is skipped.
			if (coordinator)
			{
				Dalvodor.Siege.SharedDataDefinitions.BattleTokenPayload payload = www.Response.IsSuccess ? JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.BattleTokenPayload>(www.Response.DataAsText) : null;
				coordinator.HandleIncreaseMatchMakingResponse(www.Response.IsSuccess, payload);
			}

			wwwRequests[requestIndex] = null;
		}
		#endregion

		#region KINGDOMS
		public void SetKingdom(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.KingdomId kingdomID)
		{
			StartCoroutine(StartSetKingdom(pmc, kingdomID));
		}

		IEnumerator StartSetKingdom(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.KingdomId kingdomID)
		{
			int requestIndex = GetNextRequestIndex();

			// The kingdom enum goes into the URL as its number. The server answers with the
			// updated Player.
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.SetKingdom], _sessionToken, (int)kingdomID), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];
			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;
		}
		#endregion

		#region STORE

		public void PurchaseCard(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.CardId theCard, int quantity, int slot, bool useGems)
		{
			StartCoroutine(StartPurchaseCard(pmc, theCard, quantity, slot, useGems));
		}

		IEnumerator StartPurchaseCard(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.CardId theCard, int quantity, int slot, bool useGems)
		{
			int requestIndex = GetNextRequestIndex();

			// Casting the enum to float and rounding back gives its numeric value, for example
			// card 7 becomes 7.0f and then 7.
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.PurchaseCard], _sessionToken, Mathf.RoundToInt((float)theCard), quantity, slot, useGems), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var purchasePayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PurchaseCardPayload>(www.Response.DataAsText);
			if (purchasePayload.Succeeded)
			{
				pmc.RefreshRemotePlayer(purchasePayload.Player, true);

				// Gems go in as hc and gold as sc, with the purchased quantity as the amount.
				PurchaseTracking((theCard).ToString(), "Card", (int)theCard, purchasePayload.gemsSpent, purchasePayload.goldSpent, 0, quantity);
			}

			wwwRequests[requestIndex] = null;
		}

		public void PurchaseGold(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.GoldStoreItemId item)
		{
			StartCoroutine(StartPurchaseGold(pmc, item));
		}

		IEnumerator StartPurchaseGold(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.GoldStoreItemId item)
		{
			int requestIndex = GetNextRequestIndex();

			// With retry false, a timeout or a failure status raises the restart alert and the
			// purchase is not retried.
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.PurchaseGold], _sessionToken, Mathf.RoundToInt((float)item)), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var purchasePayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PurchaseGoldPayload>(www.Response.DataAsText);

			if (purchasePayload.Succeeded && ShopUI.instance != null)
			{
				HeaderStatAnimationUI.instance.playerGoldAmount = purchasePayload.GoldAmount;
				HeaderStatAnimationUI.instance.playerOldGoldTotal = pmc.player.PlayerProgress.Gold;
				// Gold items are numbered from 1, while the shop's UI list starts at 0: item 1
				// animates from goldUIItems[0].
				HeaderStatAnimationUI.instance.goldButtonOrigin = ShopUI.instance.goldUIItems[(int)item - 1].goldImage.rectTransform.position;
				HeaderStatAnimationUI.instance.AnimateGoldAmount(purchasePayload.GoldAmount, pmc.player.PlayerProgress.Gold, ShopUI.instance.goldUIItems[(int)item - 1].goldImage.rectTransform.position);

				PurchaseTracking(item.ToString(), "Gold", (int)item, purchasePayload.gemsSpent, 0, purchasePayload.GoldAmount);
			}

			// Applied whether or not the purchase succeeded or the shop is open. Gems are
			// refreshed explicitly afterwards because the refresh flag is false.
			pmc.RefreshRemotePlayer(purchasePayload.Player, false);

			if (pmc.mainMenu != null)
			{
				pmc.mainMenu.RefreshGems();
			}

			wwwRequests[requestIndex] = null;
		}

		public void PurchaseChest(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.ChestRarity item)
		{
			StartCoroutine(StartPurchaseChest(pmc, item));
		}

		/// <summary>
		/// Buys a chest with gems. On success it shows the popup, records purchase and chest-open
		/// events, and applies the returned player.
		/// </summary>
		IEnumerator StartPurchaseChest(PlayerModelCoordinator pmc, Dalvodor.Siege.SharedDataDefinitions.ChestRarity item)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.PurchaseChest], _sessionToken, Mathf.RoundToInt((float)item)), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var rewardPayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload>(www.Response.DataAsText);

			if (rewardPayload.Succeeded)
			{
				var chestReward = rewardPayload.Reward;
				var chestRarity = rewardPayload.Rarity;

				pmc.mainMenu.chestPopupUI.Initialize(chestReward, chestRarity, rewardPayload.Player, pmc);

				// The item name is the rarity's name followed by "Chest", and gems are the only
				// spend.
				PurchaseTracking((item + "Chest"), "Chest", (int)item, rewardPayload.gemsSpent, 0, 0);

				OpenChestTracking("Purchase", rewardPayload);

				pmc.RefreshRemotePlayer(rewardPayload.Player, true);
			}
			else
			{
				// The server refuses a chest the player's gems can't pay for.
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
			}

			wwwRequests[requestIndex] = null;
		}

		public void OpenFreeChest(PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartOpenFreeChest(pmc));
		}

		/// <summary>
		/// The reward and the player are checked separately: a payload with a player but no reward
		/// still updates the player without showing a popup.
		/// </summary>
		IEnumerator StartOpenFreeChest(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.OpenFreeChest], _sessionToken), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var rewardPayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload>(www.Response.DataAsText);

			if (rewardPayload.Reward != null)
			{

				OpenChestTracking("FreeChest", rewardPayload);

				var chestReward = rewardPayload.Reward;
				var chestRarity = rewardPayload.Rarity;

				pmc.mainMenu.chestPopupUI.Initialize(chestReward, chestRarity, rewardPayload.Player, pmc);
			}
			if (rewardPayload.Player != null)
			{
				pmc.RefreshRemotePlayer(rewardPayload.Player, true);
			}

			wwwRequests[requestIndex] = null;
		}

		public void OpenChampionChest(PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartOpenChampionChest(pmc));
		}


		/// <summary>
		/// Same flow as the free chest, recorded under the "ChampionChest" source.
		/// </summary>
		IEnumerator StartOpenChampionChest(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.OpenChampionChest], _sessionToken), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var rewardPayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload>(www.Response.DataAsText);

			if (rewardPayload.Reward != null)
			{

				OpenChestTracking("ChampionChest", rewardPayload);

				var chestReward = rewardPayload.Reward;
				var chestRarity = rewardPayload.Rarity;

				pmc.mainMenu.chestPopupUI.Initialize(chestReward, chestRarity, rewardPayload.Player, pmc);
			}
			if (rewardPayload.Player != null)
			{
				pmc.RefreshRemotePlayer(rewardPayload.Player, true);
			}

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region IDENTITY

		public void GenerateDeviceLink(PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartGenerateDeviceLink(pmc));
		}

		/// <summary>
		/// The body is used as raw text: the link string goes to pmc unparsed.
		/// </summary>
		IEnumerator StartGenerateDeviceLink(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.GenerateDeviceLink], _sessionToken), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var deviceLink = www.Response.DataAsText;

			pmc.GotDeviceLinkString(deviceLink);

			wwwRequests[requestIndex] = null;
		}

		public void LinkDeviceToPlayer(string deviceLink)
		{
			StartCoroutine(StartLinkDeviceToPlayer(deviceLink));
		}

		/// <summary>
		/// Posts this device's id together with a link string to attach this device to another
		/// player.
		/// </summary>
		IEnumerator StartLinkDeviceToPlayer(string deviceLink)
		{
			int requestIndex = GetNextRequestIndex();

			var data = new Dictionary<string, string>();
			data["deviceID"] = DeviceId;

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.LinkDeviceToPlayer], _sessionToken, deviceLink), requestIndex, data, false));

			var www = wwwRequests[requestIndex];

			// Only the exact body "OK" counts as linked, and the game then restarts to load the
			// linked player. Any other body, or no answer, reports a link error.
			if (www.Response != null && www.Response.DataAsText == "OK")
			{
				GameMaster.instance.TryARestart();
				yield break;
			}

			// Also reached on a failure status or a timeout, after DoWebRequest has already raised
			// its alert.
			GameMaster.instance.pmc.GotDeviceLinkError();

			wwwRequests[requestIndex] = null;
		}

		public void LinkDeviceToPlayerSocial(string platform, string socialId)
		{
			StartCoroutine(StartLinkDeviceToPlayerSocial(platform, socialId));
		}

		/// <summary>
		/// The social id fills {1} and the platform {2}. Anything other than "OK" ends quietly
		/// here, with no error callback.
		/// </summary>
		IEnumerator StartLinkDeviceToPlayerSocial(string platform, string socialId)
		{
			int requestIndex = GetNextRequestIndex();

			var data = new Dictionary<string, string>();
			data["deviceID"] = DeviceId;

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.LinkDeviceToPlayerSocial], _sessionToken, socialId, platform), requestIndex, data, false));

			var www = wwwRequests[requestIndex];

			if (www.Response != null && www.Response.DataAsText == "OK")
			{
				GameMaster.instance.TryARestart();
				yield break;
			}

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region LEADERBOARDS

		public void QueryPlayerLeaderboard(Dalvodor.Siege.SharedDataDefinitions.LeaderboardFilter filter, Dalvodor.Siege.SharedDataDefinitions.Player p)
		{
			StartCoroutine(StartQueryPlayerLeaderboard(filter, p));
		}

		/// <summary>
		/// Picks the route by filter: Global uses a fixed URL, Regional passes the player's
		/// continent code and Country passes the country code. JArray.Parse expects the body to be
		/// a JSON array.
		/// </summary>
		IEnumerator StartQueryPlayerLeaderboard(Dalvodor.Siege.SharedDataDefinitions.LeaderboardFilter filter, Dalvodor.Siege.SharedDataDefinitions.Player p)
		{
			int requestIndex = GetNextRequestIndex();

			switch (filter)
			{
				case Dalvodor.Siege.SharedDataDefinitions.LeaderboardFilter.Global:
					yield return StartCoroutine(DoWebRequest(urlDictionary[urlTypes.GlobalPlayersLB], requestIndex, false));
					break;
				case Dalvodor.Siege.SharedDataDefinitions.LeaderboardFilter.Regional:
					yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.RegionalPlayersLB], p.Info.ContinentCode), requestIndex, false));
					break;
				case Dalvodor.Siege.SharedDataDefinitions.LeaderboardFilter.Country:
					yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.CountryPlayersLB], p.Info.CountryCode), requestIndex, false));
					break;
			}
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];
			var leaderboard = JArray.Parse(www.Response.DataAsText);

			LeaderboardUI.instance.GotLeaderboardData(leaderboard);

			wwwRequests[requestIndex] = null;
		}

		public void QueryFriendLeaderboard(Dalvodor.Siege.SharedDataDefinitions.Player p)
		{
			StartCoroutine(StartQueryFriendLeaderboard(p));
		}

		/// <summary>
		/// The friend id list is serialized to one JSON string and posted as the single "friends"
		/// field.
		/// </summary>
		IEnumerator StartQueryFriendLeaderboard(Dalvodor.Siege.SharedDataDefinitions.Player p)
		{
			int requestIndex = GetNextRequestIndex();

			var data = new Dictionary<string, string>();
			data["friends"] = JsonConvert.SerializeObject(SocialManager.instance.GetFriendIDs());


			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.FriendLB], _sessionToken), requestIndex, data, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];
			var leaderboard = JArray.Parse(www.Response.DataAsText);

			LeaderboardUI.instance.GotFriendLeaderboardData(leaderboard);

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region SOCIAL

		public void AsscoiateSocialID(string sID, string platform)
		{
			StartCoroutine(StartAsscoiateSocialID(sID, platform));
		}

		/// <summary>
		/// Here the platform fills {1} and the social id {2}. The raw body goes to SocialManager as
		/// the return code.
		/// </summary>
		IEnumerator StartAsscoiateSocialID(string sID, string platform)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.AssociateSocialId], _sessionToken, platform, sID), requestIndex, false));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];
			var returnCode = www.Response.DataAsText;
			SocialManager.instance.SocialAssociationComplete(platform, returnCode);

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region DEBUG

		public void LaunchBotFight()
		{
			StartCoroutine(StartLaunchBotFight());
		}

		IEnumerator StartLaunchBotFight()
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(urlDictionary[urlTypes.DEBUG_LaunchBotFight], requestIndex, false));

			var www = wwwRequests[requestIndex];
			var returnCode = www.Response.DataAsText;

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region IAP_PAYMENT

		public void PurchaseGems(string itemID, string verificationData)
		{
			StartCoroutine(StartPurchaseGems(GameMaster.instance.pmc, itemID, verificationData));
		}

		/// <summary>
		/// Verifies an in-app purchase by posting the store's verification data together with the
		/// store item id. The pending purchase is confirmed or rejected with the server's Succeeded
		/// flag before any UI runs.
		/// </summary>
		IEnumerator StartPurchaseGems(PlayerModelCoordinator pmc, string itemID, string verificationData)
		{
			int requestIndex = GetNextRequestIndex();

			var data = new Dictionary<string, string>();
			data["verificationData"] = verificationData;

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.PurchaseGems], _sessionToken, itemID), requestIndex, data, false));

			var www = wwwRequests[requestIndex];

			var purchasePayload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.PurchaseGemsPayload>(www.Response.DataAsText);

			GameMaster.instance.iapManager.ConfirmPendingPurchase(purchasePayload.Succeeded);

			if (purchasePayload.Succeeded && ShopUI.instance != null)
			{

				// The store rules map the store item id to the gem item whose number indexes
				// gemUIItems, the starting point of the gem animation.
				var gemId = GameMaster.instance.Ruleset.StoreRules.GemIDForStoreIAPID(itemID);

				HeaderStatAnimationUI.instance.playerGemAmount = purchasePayload.GemAmount;
				HeaderStatAnimationUI.instance.playerOldGemTotal = pmc.player.PlayerProgress.Gems;
				HeaderStatAnimationUI.instance.gemButtonOrigin = ShopUI.instance.gemUIItems[(int)gemId].gemImage.rectTransform.position;
				HeaderStatAnimationUI.instance.AnimateGemAmount(purchasePayload.GemAmount, pmc.player.PlayerProgress.Gems, ShopUI.instance.gemUIItems[(int)gemId].gemImage.rectTransform.position);
			}
			else if (!string.IsNullOrEmpty(purchasePayload.ErrorMessage))
			{
				InfoPopupUI.instance.ShowInfo(purchasePayload.ErrorMessage, I2.Loc.ScriptLocalization.Get("IAPErrorTitle"));
			}
			pmc.RefreshRemotePlayer(purchasePayload.Player, false);

			wwwRequests[requestIndex] = null;
		}

		#endregion

		#region TUTORIAL

		public void SaveTutorialState(Dalvodor.Siege.SharedDataDefinitions.Tutorial currentTutorial, int completedActions)
		{
			StartCoroutine(StartUpdateTutorial(currentTutorial, completedActions));
		}

		/// <summary>
		/// Saves tutorial progress as the tutorial's number and a count of completed actions.
		/// </summary>
		IEnumerator StartUpdateTutorial(Dalvodor.Siege.SharedDataDefinitions.Tutorial currentTutorial, int completedActions)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.UpdateTutorial], _sessionToken, (int)currentTutorial, completedActions), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.TutorialUpdatePayload>(www.Response.DataAsText);

			GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
			wwwRequests[requestIndex] = null;

			// Tutorial None with zero actions is the state that marks the tutorials as finished,
			// and only then is SocialManager told.
			if (currentTutorial == Dalvodor.Siege.SharedDataDefinitions.Tutorial.None && completedActions == 0)
			{
				SocialManager.instance.TutorialFinished();
			}
		}

		public void AwardTutorialGems()
		{
			StartCoroutine(StartAwardTutorialGems());
		}

		/// <summary>
		/// Asks the server for the tutorial gem reward. On success with the tutorial UI present, it
		/// fires the tutorial event and, when the shop is open, animates the gain from the first
		/// gem item.
		/// </summary>
		IEnumerator StartAwardTutorialGems()
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.AwardTutorialGems], _sessionToken), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.TutorialGemsPayload>(www.Response.DataAsText);

			if (payload.Succeeded && TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceivedTutorialGems);

				if (ShopUI.instance != null)
				{
					HeaderStatAnimationUI.instance.playerGemAmount = payload.GemsAmount;
					HeaderStatAnimationUI.instance.playerOldGemTotal = GameMaster.instance.pmc.player.PlayerProgress.Gems;
					HeaderStatAnimationUI.instance.gemButtonOrigin = ShopUI.instance.gemUIItems[0].gemImage.rectTransform.position;
					HeaderStatAnimationUI.instance.AnimateGemAmount(payload.GemsAmount, GameMaster.instance.pmc.player.PlayerProgress.Gems, ShopUI.instance.gemUIItems[0].gemImage.rectTransform.position);
				}
			}
			GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player, false);
			wwwRequests[requestIndex] = null;
		}

		public void AwardTutorialOneChest(PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartAwardTutorialOneChest(pmc));
		}

		/// <summary>
		/// Grants the first tutorial chest, applies the returned Player and then fires the tutorial
		/// event.
		/// </summary>
		IEnumerator StartAwardTutorialOneChest(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.AwardTutorialOneChest], _sessionToken), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;

			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialFirstMetagame, TutorialUI.TutorialAction.ReceiveFirstTutorialChest);
			}
		}

		public void AwardTutorialTwoChest(PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartAwardTutorialTwoChest(pmc));
		}

		/// <summary>
		/// Grants the second tutorial chest. Its event goes to the second metagame tutorial only.
		/// </summary>
		IEnumerator StartAwardTutorialTwoChest(PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.AwardTutorialTwoChest], _sessionToken), requestIndex, true));
			if (RequestFailed(requestIndex))
				yield break;

			var www = wwwRequests[requestIndex];

			var player = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(www.Response.DataAsText);

			pmc.RefreshRemotePlayer(player, true);
			wwwRequests[requestIndex] = null;

			if (TutorialUI.instance != null)
			{
				TutorialUI.instance.TriggerTutorialEvent(Dalvodor.Siege.SharedDataDefinitions.Tutorial.TutorialSecondMetagame, TutorialUI.TutorialAction.ReceiveSecondTutorialChest);
			}
		}

		#endregion

		public void DoWebTraceMessage(string header, string message)
		{
			StartCoroutine(StartDoWebTraceMessage(header, message));
		}

		/// <summary>
		/// Sends a trace message with the header in the URL and the message as a posted field. The
		/// answer is never read, and the slot is freed on every path, since the coroutine always
		/// continues after DoWebRequest.
		/// </summary>
		IEnumerator StartDoWebTraceMessage(string header, string message)
		{
			var data = new Dictionary<string, string>();
			data["message"] = message;

			var requestIndex = GetNextRequestIndex();

			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.DoWebTraceMessage], _sessionToken, header), requestIndex, data, false));

			wwwRequests[requestIndex] = null;
		}

		public void AddProgToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId id, int increment, PlayerModelCoordinator pmc)
		{
			StartCoroutine(StartAddProgToAchievement(id, increment, pmc));
		}

		IEnumerator StartAddProgToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId id, int increment, PlayerModelCoordinator pmc)
		{
			int requestIndex = GetNextRequestIndex();

			// Unlike other enums in this class, the achievement id is not cast to int, so
			// string.Format writes its name, for example "ChestsA".
			yield return StartCoroutine(DoWebRequest(string.Format(urlDictionary[urlTypes.AddAchievementProgress], _sessionToken, id, increment), requestIndex, false));

			var www = wwwRequests[requestIndex];
			// A request that got no response or a failure status is dropped without reporting
			// progress.
			if (RequestFailed(requestIndex))
			{
				yield break;
			}

			var payload = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.AchievementReportPayload>(www.Response.DataAsText);

			if (payload.Succeeded)
			{
				pmc.AchievementProgressUpdated(payload);
			}

			wwwRequests[requestIndex] = null;
		}


		#region AD_DATA_COLLECTION

		/// <summary>
		/// Each opened chest adds one step to the three chest achievements and records an
		/// "open_chest" analytics event. It reads Reward.Gems and Reward.Gold, and every caller
		/// here calls it only inside a branch that checked Reward or Succeeded.
		/// </summary>
		public void OpenChestTracking(string source, Dalvodor.Siege.SharedDataDefinitions.ChestOpenPayload rewardPayload)
		{
			#region ACHIEVEMENT
			if (GameMaster.instance != null && GameMaster.instance.pmc != null)
			{
				GameMaster.instance.pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.ChestsA);
				GameMaster.instance.pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.ChestsB);
				GameMaster.instance.pmc.AddProgressToAchievement(Dalvodor.Siege.SharedDataDefinitions.AchievementId.ChestsC);
			}
			#endregion

			var tp = DravaRio.DravaRioSDK.Instance;

			// Only the analytics event depends on the SDK instance. The achievement progress above
			// is added even without it.
			if (tp != null)
			{
				var customRewardData = new Dictionary<string, string>()
				{
					{ "chest_source", source },
					{ "chest_type", rewardPayload.Rarity.ToString() },
					{ "chest_tier", rewardPayload.Tier.ToString() },
					{ "hc_gained", rewardPayload.Reward.Gems.ToString() },
					{ "sc_gained", rewardPayload.Reward.Gold.ToString() }
				};

				tp.TrackCustomEvent("open_chest", customRewardData);
			}
		}

		/// <summary>
		/// Records one in-game currency purchase event. Callers pass gems as the hc amounts and
		/// gold as the sc amounts. quantity defaults to 1.
		/// </summary>
		public void PurchaseTracking(string itemName, string itemCategory, int itemId, int hcCost, int scCost, int scGain, int quantity = 1)
		{
			var customRewardData = new Dictionary<string, string>()
			{
				{ "item_name", itemName },
				{ "item_id", itemId.ToString() },
				{ "item_category", itemCategory },
				{ "hc_spend", hcCost.ToString() },
				{ "sc_spend", scCost.ToString() },
				{ "item_amount", quantity.ToString() },
				{ "sc_gained", scGain.ToString() }
			};

			DravaRio.DravaRioSDK.Instance.TrackCustomEvent("IGC_item_purchase", customRewardData);
		}

		#endregion

		/// <summary>
		/// Only the registered instance stops its request coroutines and clears the static. Stopped
		/// requests stay in their slots, and a later component can become the instance in its own
		/// Awake.
		/// </summary>
		void OnDestroy()
		{
			if (instance == this)
			{
				StopAllCoroutines();
				instance = null;
			}
		}
	}//end class
}//end namespace
