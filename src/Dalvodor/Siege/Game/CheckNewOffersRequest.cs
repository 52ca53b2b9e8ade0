/*
 * Polls the server for new offers for the current session and, if the reply has a body, refreshes
 * the local player from it.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    public class CheckNewOffersRequest : QueuedWebAPIRequest
    {
        public CheckNewOffersRequest()
        {

        }

        public static bool OfferInRoute { get; set; }

        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/checknewoffers", GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished);

            // OfferInRoute is static, so all instances share it; this class only ever sets it
            // true, just before sending.
            OfferInRoute = true;
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp == null)
            {
                UnityEngine.Debug.Log("checknewoffers response was null!");
				return;
            }

			// An empty body means the server sent no player, so the local model is left as it is.
			if (String.IsNullOrEmpty(resp.DataAsText))
				return;
                
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			Dalvodor.Siege.SharedDataDefinitions.Player remotePlayer = JsonConvert.DeserializeObject<Dalvodor.Siege.SharedDataDefinitions.Player>(resp.DataAsText);
			pmc.RefreshRemotePlayer(remotePlayer);

        }
    }
}
