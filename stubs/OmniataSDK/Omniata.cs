// Stand-in for the Omniata analytics SDK: no analytics service here, so it keeps what it was told
// (launch settings, tracked events) in memory and sends nothing.
using System.Collections.Generic;

namespace OmniataSDK
{
	public class Omniata
	{
		public enum LogLevel { VERBOSE, DEBUG, INFO, WARN, ERROR }

		public static readonly Omniata Instance = new Omniata();

		public string ApiKey, UserId, Org;
		public readonly List<KeyValuePair<string, Dictionary<string, string>>> TrackedEvents = new List<KeyValuePair<string, Dictionary<string, string>>>();

		public void appDidLaunch(string apiKey, string userId, string org, LogLevel logLevel) {
			ApiKey = apiKey;
			UserId = userId;
			Org = org;
		}

		public void TrackOm(string eventType, Dictionary<string, string> parameters) {
			TrackedEvents.Add(new KeyValuePair<string, Dictionary<string, string>>(eventType, new Dictionary<string, string>(parameters)));
		}

		public void TrackOmRevenue(double total, string currencyCode, Dictionary<string, string> parameters) {
			var revenue = new Dictionary<string, string>(parameters);
			revenue["total"] = total.ToString();
			revenue["currency_code"] = currencyCode;
			TrackOm("om_revenue", revenue);
		}

		// No push service here.
		public void EnablePushNotificationsFromTokenBytes(byte[] token) { }

		public void AutoEnableOmPushNotifications(string senderId) { }
	}
}
