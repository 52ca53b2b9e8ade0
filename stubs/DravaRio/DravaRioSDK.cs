// Stand-in for the DravaRio native/analytics SDK: no device services here, so it keeps the player
// profile, tracked events, the last alert and local notifications in memory. Tracked events go on to the
// game's analytics tracker once it is launched, which it is when the game names its player.
// Device registration never completes (no back end to register with).
using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;

namespace DravaRio
{
	public class DravaRioSDK
	{
		public enum IapTrackingMode { Success, SuccessWithAutoDetermineTestMode, VerificationFailed, Test }
		public enum IapStoreActions { Open, Close }
		public enum CSEventNames { Open, Close, Submit }
		public enum ConnectedNetworks { Facebook, GooglePlay, GameCenter }

		public class Config
		{
			public string OmniataApiKey = "";
			public string OmOrg = "";
			public string GCMSenderId = "";
			public bool SendOmniataOmAlias;
			public bool SendOmniataSessionStart = true;
		}

		// The SDK starts with the app, so it is always there.
		public static readonly DravaRioSDK Instance = new DravaRioSDK();

		// Until the tracker records a launch, this is the first one.
		public static bool IsFirstLaunch { get { return PlayerPrefs.GetInt("tp.omniata.firstlaunch", 1) == 1; } }

		public static event Action<RegistrationResponse> OnDeviceRegistrationComplete;

		// Nothing here reads the player metadata back.
		public static void AddPlayerMetadata(Dictionary<string, string> metadata) { }

		public bool SandboxMode = true;
		public bool IsTestDevice = true;
		public string Tpdid = SystemInfo.deviceUniqueIdentifier;
		public byte[] IosPushToken;
		public string GcmRegistrationId;
		public readonly IAnalyticsTracker Tracker = new OmniataTracker();
		string playerID;

		public string PlayerID {
			get { return playerID; }
			set {
				playerID = value;
				if (!Tracker.TrackerStarted) Tracker.AppDidLaunch(value);
			}
		}
		public readonly Config AppConfig = new Config();
		readonly PlayerProfile Profile = new PlayerProfile();
		public readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

		// The alert shown last: its message, and its button, which runs what the game asked for
		// when the player (here a test) presses it.
		public string AlertMessage;
		public Action AlertButtonPressed;

		public void SetPlayerProfileProperty(PlayerProfile.Properties property, string value) {
			if (property == PlayerProfile.Properties.Country) Profile.Country = value;
			else Profile.PlayerName = value;
		}

		// Custom properties outlive the session, as PlayerProfile.ReadPersistedCustomProfileProps reads them.
		public void SetCustomPlayerProfileProperty(string key, string value) {
			Profile.ReadPersistedCustomProfileProps();
			Profile.CustomProperties[key] = value;
			PlayerPrefs.SetString(PlayerProfile.CustomPropertiesKey, JsonConvert.SerializeObject(Profile.CustomProperties));
		}

		public void TrackCustomEvent(string eventName, Dictionary<string, string> data) {
			TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventName, new Dictionary<string, string>(data)));
			// A tracker not launched yet has no session to send to.
			if (Tracker.TrackerStarted) Tracker.TrackCustomEvent(eventName, new Dictionary<string, string>(data));
		}

		public void ShowNativeAlert(string title, string message, string button, Action onClose) {
			AlertMessage = message;
			AlertButtonPressed = onClose;
			Debug.Log("[Alert] " + title + ": " + message + " [" + button + "]");
		}

		public void ClearAllLocalNotifications() { Notifications.NativeUtils.ScheduledNotifications.Clear(); }
		public void CancelAllLocalNotifications() { Notifications.NativeUtils.ScheduledNotifications.Clear(); }
	}

	public class RegistrationResponse
	{
		public float duration;
	}

	// The analytics profile of the player, saved with JsonUtility; the custom properties are kept
	// under a key of their own.
	[Serializable]
	public class PlayerProfile
	{
		public enum eGender { None, Male, Female }
		public enum Properties { Country, InGameName }

		internal const string CustomPropertiesKey = "tp.playerprofile.customprops";

		public string PlayerName, Dob, Country, City, FirstName, LastName, Email, GoogleplayId, FbId, MaxLevelReached;
		public int Age = -1;
		public eGender Gender;
		public Dictionary<string, string> CustomProperties = new Dictionary<string, string>();

		public void ReadPersistedCustomProfileProps() {
			string saved = PlayerPrefs.GetString(CustomPropertiesKey, string.Empty);
			CustomProperties = string.IsNullOrEmpty(saved) ? new Dictionary<string, string>() : JsonConvert.DeserializeObject<Dictionary<string, string>>(saved);
		}

		// The set properties only, under the SDK's metadata names.
		public Dictionary<string, string> ToDictionary() {
			var values = new Dictionary<string, string>();
			void Add(string key, string value) { if (!string.IsNullOrEmpty(value)) values[key] = value; }
			Add("ingame_name", PlayerName);
			Add("dob", Dob);
			Add("country", Country);
			Add("city", City);
			Add("first_name", FirstName);
			Add("last_name", LastName);
			Add("email", Email);
			Add("googleplay_id", GoogleplayId);
			Add("fb_id", FbId);
			Add("max_level_reached", MaxLevelReached);
			if (Age != -1) values["age"] = Age.ToString();
			if (Gender != eGender.None) values["gender"] = Gender.ToString();
			return values;
		}
	}

	// No Android device: the advertising and Android ids are empty and the rest describes this machine.
	public static class TPDeviceInfo
	{
		public class NativeInfo
		{
			public string deviceFamily = Environment.OSVersion.Platform.ToString();
			public string osVersionRelease = Environment.OSVersion.Version.ToString();
		}

		public static string Gaid = "";
		public static string AndroidId = "";
		public static string GameVersion = Application.version;
		public static string GameBuildNumber = "0";
		public static string BundleId = "";
		public static readonly NativeInfo AndroidNativeInfo = new NativeInfo();
	}

	public static class TPSDKVersion
	{
		public static string version = "stand-in";
	}

	public static class TPLogger
	{
		public static void Log(string message, bool isInfo) { Debug.Log(message); }
	}

	public static class TPUtils
	{
		public static long GetCurrentEpocTime() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
	}

	public static class LanguageHelper
	{
		public static string Get2LetterISOCodeFromSystemLanguage() {
			string code = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
			return code == "iv" ? "en" : code;
		}
	}
}

namespace DravaRio.Notifications
{
	// No device notifications: scheduled ones are listed with their delay.
	public static class NativeUtils
	{
		public class LocalNotification
		{
			public string title, text;
			public int seconds;
		}

		public static readonly List<LocalNotification> ScheduledNotifications = new List<LocalNotification>();
		public static string iconResource;

		public static void SetCustomPushNotificationIconResource(string resource) { iconResource = resource; }

		public static void ScheduleLocalNotification(string title, string text, int seconds) {
			ScheduledNotifications.Add(new LocalNotification { title = title, text = text, seconds = seconds });
		}
	}
}

namespace DravaRio.Social
{
	// Imported only; the social SDK's types are not used.
	internal static class Placeholder { }
}
