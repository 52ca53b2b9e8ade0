using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Collects an inbox message: the server pays its awards and removes it. The currency goes to
	/// the header, the cards and chests to the reward popup, as the store's reward requests do.
	/// </summary>
	public class RemoveInboxMessageRequest : QueuedWebAPIRequest
	{
		private Action onCollected;

		public void Send(string messageId, Action onCollected)
		{
			this.onCollected = onCollected;
			errorBehavior = WebRequestErrorHandling.ErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/removeinboxmessage/{1}", GameMaster.instance.pmc.sessionToken, messageId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			var payload = JsonConvert.DeserializeObject<RemoveInboxMessagePayload>(resp.DataAsText);
			var pmc = GameMaster.instance.pmc;
			if (payload.Succeeded)
			{
				pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, payload.DustAwarded, Vector3.zero, new Vector3(1.5f, -1f, 0f), Vector3.zero, new Vector3(1.5f, 1f, 0f), () => {
					pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, null);
				});
			}
			else
			{
				Debug.LogWarning("Inbox message not collected: " + payload.ErrorMessage);
			}
			pmc.RefreshRemotePlayer(payload.Player);
			if (payload.Succeeded) pmc.ReportAchievements(payload.AchievementPayloads);
			onCollected();
		}
	}
}
