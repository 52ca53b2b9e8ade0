using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Unlocks or levels up one of the player's runes with rune points. On success the open rune
	/// screen flies the spent points into the rune, then plays the level-up.
	/// </summary>
	public class UpgradeRuneWebRequest : QueuedWebAPIRequest
	{
		public void Send(int runeId)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetry;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/upgraderune/{1}", GameMaster.instance.pmc.sessionToken, runeId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
			SendRequest();
		}

		void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			UpgradeRunePayload payload = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<UpgradeRunePayload>(resp.DataAsText) : null;
			if (payload == null || payload.Player == null)
			{
				return;
			}
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			RuneSelectionUI runeUI = pmc.mainMenu == null ? null : pmc.mainMenu.runeSelectionUI;
			bool shown = runeUI != null && runeUI.popupHandler.IsDisplayed;
			pmc.RefreshRemotePlayer(payload.Player);
			if (shown && payload.Succeeded && runeUI.runeInfoPopup.gameObject.activeSelf)
			{
				// The next Initialize of the info screen plays the level-up instead of a refresh;
				// the last landing point calls it, or the refresh below when none fly.
				runeUI.runeInfoPopup.pendingUpgradeAnimation = true;
				runeUI.runeInfoPopup.ShowUpgradeRunePoints();
			}
			if (shown)
			{
				runeUI.RefreshRunes();
			}
		}
	}
}
