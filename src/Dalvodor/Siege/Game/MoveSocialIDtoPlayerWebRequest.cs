/*
 * Sends a social ID for the given platform to the server for the current session, then replaces
 * the local player with the one in the reply.
 */
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class MoveSocialIDToPlayerWebRequest : QueuedWebAPIRequest
    {
        private string sID;

        public MoveSocialIDToPlayerWebRequest()
        {
        }

        public void Send(string platform, string sID)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            // The platform goes in the path as a segment, while the ID goes in the form body.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/movesocialidtoplayer/{1}", GameMaster.instance.pmc.sessionToken, platform), HTTPMethods.Post, onRequestFinished);

            AddPostData(request, "socialID", sID);

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
			Player player = JsonConvert.DeserializeObject<Player>(resp.DataAsText);
			GameMaster.instance.pmc.RefreshRemotePlayer(player);

        }
    }
}
