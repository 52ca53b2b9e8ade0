using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The last step of the login chain: fetches the current rules as the battle and meta rulesets,
	/// then finishes the login with the held login payload.
	/// </summary>
	public class CurrentBattleRulesetWebRequest : QueuedWebAPIRequest
	{
		private LoginPayload pendingLoginPayload;

		public CurrentBattleRulesetWebRequest(LoginPayload payload)
		{
			pendingLoginPayload = payload;
		}

		public void Send()
		{
			SplashLoadingUI.instance.ShowInitialLoad(0.5f, "sending battle rules request");
			errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
			request = CreateNewRequest(serverPaths.APIUrl + "currentbattlerules", HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			var gameMaster = GameMaster.instance;
			gameMaster.BattleRuleset = JsonConvert.DeserializeObject<BattleRuleset>(resp.DataAsText);
			// The battle reads every stat per level, so single values are spread over the levels.
			gameMaster.BattleRuleset.FillOutRuleStats();
			gameMaster.MetaRuleset = JsonConvert.DeserializeObject<MetaRuleset>(resp.DataAsText);

			var pmc = gameMaster.pmc;
			pmc.playerClan = pendingLoginPayload.playerClan;
			pmc.RefreshRemotePlayer(pendingLoginPayload.Player);
			SplashLoadingUI.instance.ShowInitialLoad(1f, "logged in");
			// The session starts with the card of the day and the vote for tomorrow's.
			new CardOfTheDayWebRequest().Send();
		}
	}
}
