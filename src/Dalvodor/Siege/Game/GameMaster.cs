using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The game's root object. It owns the rules, the player model coordinator and the store, keeps
	/// the clock in step with the server and runs the start: server status, news, version check,
	/// rules, then the login chain (login, challenge rules, battle rules).
	/// </summary>
	public class GameMaster : MonoBehaviour
	{
		public static GameMaster instance;

		/// <summary>
		/// Set when the app's running time cannot be trusted, so device events send no seconds.
		/// </summary>
		public static bool sessionTimingInvalid;

		public string GameVersion = "1.15.193";
		public string versionPasscode = "release";

		// The scene's objects the start uses; the scene stand-in gives each a blank object.
		public PlayerModelCoordinator pmc;
		public MockRulesetProvider rulesetProvider;
		public NetworkIssueDisplay networkIssueDisplay;
		public SplashLoadingUI splashLoadingUI;
		public NotificationManager notificationManager;
		public LoadingUI loadingUI;

		public MetaRuleset MetaRuleset;
		public BattleRuleset BattleRuleset;
		public Ruleset Ruleset { get; set; }
		public CurrentChallengesPayload CurrentChallenges;
		/// <summary>
		/// Today's card of the day as the server told it at the start of the session; -1 until then.
		/// </summary>
		public int CardOfTheDay = -1;
		// A battle played here without the relay: the player sees both sides' hidden units.
		public bool offlineMode;

		public IAPManager iapManager;
		// Health bars over the battle's units stay hidden while this is set (a replay shows them).
		public bool hideHealthBars;
		/// <summary>
		/// The store's localized price text of each product (SKU) it has priced.
		/// </summary>
		public Dictionary<string, string> gemStorePrices = new Dictionary<string, string>();

		public VersionCeckStatus versionStatus { get; private set; }
		public bool serverAvailable { get; private set; }

		WebServiceAPI webServiceAPI;
		TimeSpan serverClockOffset = TimeSpan.Zero;
		bool versionChecked;

		void Awake()
		{
			instance = this;
			PlayerPrefs.SetInt("AppRunNumber", GetAppRunNumber() + 1);
			webServiceAPI = GetComponent<WebServiceAPI>();
			iapManager = new IAPManager();
		}

		void Start()
		{
			// From here on, leaving the app schedules the player's notifications.
			notificationManager.Initialize();
			StartCoroutine(StartGame());
		}

		IEnumerator StartGame()
		{
			splashLoadingUI.ShowInitialLoad(0.05f, "checking server status");
			serverAvailable = true;
			yield return StartCoroutine(webServiceAPI.GetServerStatus());
			if (!serverAvailable)
			{
				yield break;
			}
			yield return StartCoroutine(webServiceAPI.GetNews());

			splashLoadingUI.ShowInitialLoad(0.1f, "checking version");
			versionChecked = false;
			webServiceAPI.DoVersionCheck(versionPasscode);
			yield return new WaitUntil(() => versionChecked);
			if (versionStatus == VersionCeckStatus.MUST_UPDATE || versionStatus == VersionCeckStatus.PASSCODE_FAIL)
			{
				yield break;
			}

			splashLoadingUI.ShowInitialLoad(0.2f, "loading rules");
			webServiceAPI.LoadRuleset(rulesetProvider);
			yield return new WaitUntil(() => rulesetProvider.GetRules() != null);
			Ruleset = rulesetProvider.GetRules();

			splashLoadingUI.ShowInitialLoad(0.25f, "logging in");
			webServiceAPI.Login(pmc);
			yield return new WaitUntil(() => pmc.player != null);
			QueuedWebAPIRequest.SendKeptRequests();
		}

		/// <summary>
		/// Goes to the place in the game that an in-app link (an offer's button) names.
		/// </summary>
		public void DoAppNavigation(string link)
		{
			switch (link)
			{
				case "store":
					pmc.mainMenu.ScrollToShopPage();
					break;
				default:
					Debug.LogWarning("No app navigation for " + link);
					break;
			}
		}

		/// <summary>
		/// Starts the game over from the server status check, as the restart button of the server
		/// alerts asks. Queued requests are kept until the restarted game has its player.
		/// </summary>
		public void TryARestart()
		{
			StopAllCoroutines();
			QueuedWebAPIRequest.RestartQueue();
			pmc.player = null;
			StartCoroutine(StartGame());
		}

		/// <summary>
		/// The status file says whether the server is up: {"status": "up"} or another word with a
		/// "message" for the player.
		/// </summary>
		public void HandleServerStatusJson(string json)
		{
			JObject status = JObject.Parse(json);
			var state = (string)status["status"];
			if (state != null && state != "up")
			{
				serverAvailable = false;
				DravaRio.DravaRioSDK.Instance.ShowNativeAlert(I2.Loc.ScriptLocalization.Get("ServerStatus"), (string)status["message"] ?? I2.Loc.ScriptLocalization.Get("DefaultServerUnavailable"), I2.Loc.ScriptLocalization.Get("ServerStatusButton"), TryARestart);
			}
		}

		public void HandleNewsJson(string json)
		{
			Debug.Log("News: " + json);
		}

		/// <summary>
		/// The server answers the version check with a VersionCeckStatus by name.
		/// </summary>
		public void HandleVersionResponse(string response)
		{
			var status = (VersionCeckStatus)Enum.Parse(typeof(VersionCeckStatus), response);
			versionStatus = status;
			versionChecked = true;
			if (status == VersionCeckStatus.MUST_UPDATE || status == VersionCeckStatus.PASSCODE_FAIL)
			{
				DravaRio.DravaRioSDK.Instance.ShowNativeAlert(I2.Loc.ScriptLocalization.Get("ServerStatus"), I2.Loc.ScriptLocalization.Get("MustUpdate"), I2.Loc.ScriptLocalization.Get("ServerStatusButton"), TryARestart);
			}
		}

		public void GotServerPing(ServerPingPayload ping)
		{
			serverClockOffset = ping.ServerTimeUTC - DateTime.UtcNow;
		}

		public void GotCurrentChallengeRules(CurrentChallengesPayload challenges)
		{
			CurrentChallenges = challenges;
		}

		/// <summary>
		/// The time on the server's clock, which every server DateTime is compared with.
		/// </summary>
		public DateTime ClientTimeUTC()
		{
			return DateTime.UtcNow + serverClockOffset;
		}

		/// <summary>
		/// A hash of the device id, so device events do not carry the id itself.
		/// </summary>
		public static string DeviceIdentifier()
		{
			using (var sha = SHA256.Create())
			{
				var hash = sha.ComputeHash(Encoding.UTF8.GetBytes(SystemInfo.deviceUniqueIdentifier));
				return BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		public static int GetAppRunNumber()
		{
			return PlayerPrefs.GetInt("AppRunNumber", 0);
		}
	}
}
