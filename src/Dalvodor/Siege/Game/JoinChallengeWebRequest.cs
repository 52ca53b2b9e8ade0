/*
 * Joins a challenge by id under the current session token and reacts to the server's
 * JoinChallengePayload. On success the local player is refreshed from the returned player data.
 * Otherwise the code either offers the gem purchase popup or shows the server's error as a
 * localized info message.
 */
using BestHTTP;
using Framework;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class JoinChallengeWebRequest : QueuedWebAPIRequest
    {        
        public JoinChallengeWebRequest()
        {
        }

        public void Send(string challengeId)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/joinchallenge/{1}", GameMaster.instance.pmc.sessionToken, challengeId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
            SendRequest();
        }
                
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            JoinChallengePayload payload = JsonConvert.DeserializeObject<JoinChallengePayload>(resp.DataAsText);
            if(payload.Succeeded)
            {
                GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            }
            else if(payload.ErrorMessage == "NotEnoughGems" && GameMaster.instance.pmc.player.StoreContents.YellowSun == 0)
            {
                NotEnoughGemsPopup.instance.ShowPopup(GameMaster.instance.pmc);
            }
            else
            {
                // ErrorMessage is used directly as a localization term, so each server error code
                // needs a matching entry.
                InfoPopupUI.instance.ShowInfo(ScriptLocalization.Get(payload.ErrorMessage), ScriptLocalization.Get("GenericProblemHeader"));
            }
        }
    }
}
