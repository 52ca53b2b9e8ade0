using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Crafts, converts or salvages copies of a card on the server and hands the result to the open
	/// crafting screen. The player in the reply is applied first, since the salvage animation counts
	/// from the old dust total to the new one.
	/// </summary>
	public class AttemptCraftWebRequest : QueuedWebAPIRequest
	{
		public AttemptCraftWebRequest()
		{
		}

		public void Send(int cardId, CraftingType type, int count)
		{
			errorBehavior = WebRequestErrorHandling.TimeoutRetry;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/craft/{1}/{2}/{3}", GameMaster.instance.pmc.sessionToken, cardId, (int)type, count), HTTPMethods.Get, onRequestFinished);
			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			CraftingUI craftingUI = UnityEngine.Object.FindObjectOfType<CraftingUI>();
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			CraftingPayload payload = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<CraftingPayload>(resp.DataAsText) : null;
			if (payload != null && payload.Player != null)
			{
				pmc.RefreshRemotePlayer(payload.Player);
			}
			if (payload == null || !payload.Succeeded)
			{
				// The server's reason is a localization key.
				if (payload != null && !string.IsNullOrEmpty(payload.ErrorMessage) && pmc.mainMenu != null)
				{
					pmc.mainMenu.ShowFloatingText(ScriptLocalization.Get(payload.ErrorMessage));
				}
				if (craftingUI != null)
				{
					craftingUI.OnWebRequestFailed();
				}
				return;
			}
			if (craftingUI != null)
			{
				craftingUI.OnWebRequestSuccess(payload);
			}
		}
	}
}
