/*
 * Asks the server to refresh the player's deals with a GET carrying the session token. On success
 * it animates any awarded gold in the header and applies the returned player; a failed payload
 * changes nothing.
 */
using BestHTTP;
using BestHTTP.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Serialization;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public class RefreshDealsWebRequest : QueuedWebAPIRequest
	{
		public RefreshDealsWebRequest() : base()
		{

		}

		public void Send()
		{
			errorBehavior = WebRequestErrorHandling.ErrorRestart;
			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "refreshdeals/{0}", GameMaster.instance.pmc.sessionToken),
					BestHTTP.HTTPMethods.Get, onRequestFinished);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			RefreshDealsPayload payload = JsonConvert.DeserializeObject<RefreshDealsPayload>(resp.DataAsText);

			if (payload.Succeeded)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;

				// Without a main menu the gold animation is skipped, but the player is still
				// refreshed.
				if (pmc.mainMenu != null)
				{
					pmc.mainMenu.AddHeaderStats(payload.GoldAward, 0, 0, 0, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, null);
				}

				// Enact player object changes
				pmc.RefreshRemotePlayer(payload.Player);
			}
		}
	}
}
