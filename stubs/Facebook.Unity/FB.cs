// Stand-in for the Facebook SDK for Unity: no Facebook here, so a payment answers cancelled
// (unpaid), a sign-in answers cancelled (not signed in), the friend list holds the friends a test
// sets for its signed-in account (none otherwise) and the app-link lookups answer that the app
// was not opened from a link. Also the SDK example scenes' MenuBase, whose IMGUI menu draws
// nothing: the host presses its buttons by label.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void FacebookDelegate<T>(T result) where T : IResult;

	public interface IResult
	{
		string Error { get; }
		bool Cancelled { get; }
		string RawResult { get; }
	}

	public interface IAppLinkResult : IResult { }

	public interface IPayResult : IResult { }

	public interface IGraphResult : IResult { }

	public enum HttpMethod { GET }

	public interface ILoginResult : IResult
	{
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public string UserId { get; set; }
	}

	internal class StandInResult : IAppLinkResult, IPayResult, ILoginResult, IGraphResult
	{
		public AccessToken AccessToken { get; set; }
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public string RawResult { get; set; }
	}

	public static class FB
	{
		// The account a sign-in grants: none, so it is cancelled; only a test's own call sets one.
		public static string SignInUserId;

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback) {
			bool signedIn = SignInUserId != null;
			callback(new StandInResult { Cancelled = !signedIn, AccessToken = signedIn ? new AccessToken { UserId = SignInUserId } : null, RawResult = signedIn ? "{}" : "{\"cancelled\":true}" });
		}

		// The friends (id, name) of the signed-in account; none unless a test's own call sets them.
		public static readonly Dictionary<string, string> SignInFriends = new Dictionary<string, string>();

		// The Graph API, asked here only for the friend list; without a sign-in it is refused.
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback) {
			if (SignInUserId == null) {
				callback(new StandInResult { Error = "An active access token must be used", RawResult = "{}" });
				return;
			}
			callback(new StandInResult { RawResult = JsonConvert.SerializeObject(new { data = SignInFriends.Select(friend => new { id = friend.Key, name = friend.Value }) }) });
		}

		public static void GetAppLink(FacebookDelegate<IAppLinkResult> callback) {
			callback(new StandInResult { RawResult = "{}" });
		}

		public static class Mobile
		{
			public static void FetchDeferredAppLinkData(FacebookDelegate<IAppLinkResult> callback) {
				callback(new StandInResult { RawResult = "{}" });
			}
		}

		public static class Canvas
		{
			public static void Pay(string product, string action = "purchaseitem", int quantity = 1, int? quantityMin = null, int? quantityMax = null,
				string requestId = null, string pricepointId = null, string testCurrency = null, FacebookDelegate<IPayResult> callback = null) {
				callback?.Invoke(new StandInResult { Cancelled = true, RawResult = "{\"cancelled\":true}" });
			}
		}
	}

	internal static class Constants
	{
		public static bool IsMobile { get { return Application.isMobilePlatform; } }
	}
}

namespace Facebook.Unity.Example
{
	public abstract class MenuBase : MonoBehaviour
	{
		// The button the host presses in the next GUI pass, and the text typed into labelled fields.
		public string pressedButton;
		public readonly Dictionary<string, string> typedText = new Dictionary<string, string>();
		public string LastResponse = "";

		protected abstract void GetGui();

		// Unity runs IMGUI once a frame; here that pass rides on Update.
		void Update() {
			GetGui();
			pressedButton = null;
		}

		protected bool Button(string label) { return label == pressedButton; }

		protected void LabelAndTextField(string label, ref string text) {
			string typed;
			if (typedText.TryGetValue(label, out typed)) text = typed;
		}

		protected void HandleResult(IResult result) {
			if (result == null) LastResponse = "Null Response";
			else if (!string.IsNullOrEmpty(result.Error)) LastResponse = "Error Response: " + result.Error;
			else if (result.Cancelled) LastResponse = "Cancelled Response: " + result.RawResult;
			else LastResponse = "Success Response: " + result.RawResult;
			Debug.Log(LastResponse);
		}
	}
}
