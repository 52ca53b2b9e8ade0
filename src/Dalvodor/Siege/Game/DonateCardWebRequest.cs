using System;
using BestHTTP;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Gives one card to a clan member's donation request. The server answers with the player and
    /// the donation it processed (none when the request is full or the card can't be given).
    /// </summary>
    public class DonateCardWebRequest : QueuedWebAPIRequest
    {
        Action<ProcessActionQueuePayload> answered;

        public void Send(string donationRequestId, Action<ProcessActionQueuePayload> onAnswer)
        {
            answered = onAnswer;
            errorBehavior = WebRequestErrorHandling.ClanChatRetry;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/donatecard/{1}", GameMaster.instance.pmc.sessionToken, donationRequestId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ProcessActionQueuePayload payload = resp != null && resp.IsSuccess ? JsonConvert.DeserializeObject<ProcessActionQueuePayload>(resp.DataAsText) : null;
            if (payload != null && payload.Player != null)
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            }
            answered(payload);
        }
    }
}
