using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Fetches the battle rules of a given version, for a replay recorded on other rules. When the
	/// server has no rules of that version, the rules the game runs on are handed on, and the caller
	/// finds they still differ.
	/// </summary>
	public class LoadBattleRulesetWebRequest : QueuedWebAPIRequest
	{
		private Action<BattleRuleset> onLoaded;

		public void Send(string rulesetId, Action<BattleRuleset> onLoaded)
		{
			this.onLoaded = onLoaded;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "battleruleset/{0}", rulesetId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			onLoaded(resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<BattleRuleset>(resp.DataAsText) : GameMaster.instance.BattleRuleset);
		}
	}
}
