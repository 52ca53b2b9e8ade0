/*
 * Asks the server to join a challenge battle for a rune id, using the player's session token in
 * the URL. The resulting battle token is passed to the callback given to Send.
 */
using System;
using BestHTTP;
using Framework;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;

namespace Dalvodor.Siege.Game
{
    public class JoinChallengeBattleWebRequest : QueuedWebAPIRequest
    {
        /// <summary>
        /// Assigned by Send and invoked from onRequestFinished, once for a success and once for a
        /// failure.
        /// </summary>
        System.Action<BattleTokenPayload> responseAction;

        public JoinChallengeBattleWebRequest()
        {
        }

        public void Send(System.Action<BattleTokenPayload> GotRelayServerToken, int runeId)
        {
            responseAction = GotRelayServerToken;
            errorBehavior = WebRequestErrorHandling.TimeoutRetryErrorRestart;
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/joinchallengebattle/{1}", GameMaster.instance.pmc.sessionToken, runeId), HTTPMethods.Get, onRequestFinished, 5d, 20d);
            SendRequest();
        }

        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            if (resp.IsSuccess)
            {
                BattleTokenPayload payload = JsonConvert.DeserializeObject<BattleTokenPayload>(resp.DataAsText);
                responseAction(payload);
            }
            else
            {
                // On failure the callback still runs, with an empty token marked cancelable.
                responseAction(new BattleTokenPayload() { battleToken = string.Empty, isCancelable = true });
            }
        }
    }
}
