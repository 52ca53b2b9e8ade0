using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Gives some of the player's rune points to one of the clan's runes. Once the clan's new
	/// progress has come, the open rune screen flies the points from the pressed button into the rune.
	/// </summary>
	public class SpendRunePointsWebRequest : QueuedWebAPIRequest
	{
		public void Send(int runeId, int points)
		{
			errorBehavior = WebRequestErrorHandling.ClanChatRetry;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/spendrunepoints/{1}/{2}", GameMaster.instance.pmc.sessionToken, runeId, points), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			Player player = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<Player>(resp.DataAsText) : null;
			if (player == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			pmc.RefreshRemotePlayer(player);
			RuneSelectionUI runeUI = pmc.mainMenu.runeSelectionUI;
			pmc.RefreshClan(() => {
				if (runeUI.popupHandler.IsDisplayed)
				{
					runeUI.runeInfoPopup.ShowDonateRunePoints();
				}
			});
		}
	}
}
