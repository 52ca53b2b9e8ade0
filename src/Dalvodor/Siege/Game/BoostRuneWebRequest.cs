using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Pays gems to halve a rune's cooldown. On success the open rune screen animates the
	/// countdown down to the boosted time.
	/// </summary>
	public class BoostRuneWebRequest : QueuedWebAPIRequest
	{
		public void Send(int runeId)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetry;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/boostrune/{1}", GameMaster.instance.pmc.sessionToken, runeId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			BoostRuneCooldownPayload payload = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<BoostRuneCooldownPayload>(resp.DataAsText) : null;
			if (payload == null || payload.Player == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			RuneSelectionUI runeUI = pmc.mainMenu == null ? null : pmc.mainMenu.runeSelectionUI;
			bool shown = runeUI != null && runeUI.popupHandler.IsDisplayed;
			if (shown && payload.Succeeded)
			{
				// The refresh below hands this to the info screen's Initialize.
				runeUI.runeInfoPopup.showCooldownBoost = true;
			}
			pmc.RefreshRemotePlayer(payload.Player);
			if (shown)
			{
				runeUI.RefreshRunes();
			}
		}
	}
}
