using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Collects the award for completing a rune rank: gold and gems count into the header, cards
	/// and chests open in the chest popup, and the rune screen marks the award collected.
	/// </summary>
	public class CollectRuneRankAwardWebRequest : QueuedWebAPIRequest
	{
		public void Send(RuneRank rank)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetry;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/collectrunerankaward/{1}", GameMaster.instance.pmc.sessionToken, (int)rank), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			GenericRewardPayload payload = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<GenericRewardPayload>(resp.DataAsText) : null;
			if (payload == null || payload.Player == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			MainMenuUI mainMenu = pmc.mainMenu;
			if (mainMenu != null)
			{
				// Counted from the old totals, so before the reply's player replaces them.
				mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, payload.DustAwarded, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, delegate
				{
					mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, null);
				});
			}
			pmc.RefreshRemotePlayer(payload.Player);
			pmc.ReportAchievements(payload.AchievementPayloads);
			if (mainMenu != null && mainMenu.runeSelectionUI.popupHandler.IsDisplayed)
			{
				mainMenu.runeSelectionUI.RefreshRunes();
			}
		}
	}
}
