/*
 * Sends the player's draft picks to the server for the current session. When the reply carries a
 * player payload, that player is passed to the coordinator so the local model matches the server.
 */
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class ApplyDraftChoices : QueuedWebAPIRequest
    {
        public ApplyDraftChoices()
        {

        }

        public void Send(List<List<int>> choiceIndexes)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            // The session token is formatted into the path, so GameMaster.instance.pmc must hold a
            // session before Send is called.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/draftselection", GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished);
                                       
            // The nested list goes as one JSON form field, e.g. [[0,2],[1]] is sent as that text.
            AddPostData(request, "draftChoices", JsonConvert.SerializeObject(choiceIndexes));
                    
            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            APIPlayerPayload newPlayerPayload = resp.IsSuccess ? JsonConvert.DeserializeObject<APIPlayerPayload>(resp.DataAsText) : null;
            // A failure status, or a reply that deserializes to null, leaves the local player
            // untouched.
            if (newPlayerPayload != null)
            {
                PlayerModelCoordinator pmc = GameMaster.instance.pmc;
                pmc.RefreshRemotePlayer(newPlayerPayload.Player);   
            }
        }
    }
}
