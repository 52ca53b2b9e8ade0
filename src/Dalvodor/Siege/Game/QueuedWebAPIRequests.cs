using UnityEngine;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using UnityEngine.Networking;
using DG.Tweening;
using BestHTTP;
using UnityEngine.SocialPlatforms;
using BestHTTP.Cookies;



namespace Dalvodor.Siege.Game

{
    public class FBAgeRange
    {
        public int min;
        public int max;
    }

    /// <summary>
    /// This web request clears personal information from a player's profile so when the player switches 
    /// sessions with another account, their email and name is no longer there.
    /// 
    /// The player already needs to be logged in to do this.
    /// 
    /// </summary>
    public class ClearPersonalInformationWebRequest : QueuedWebAPIRequest
    {

        public ClearPersonalInformationWebRequest()
        {
        }
        /// <summary>
        /// Error behaviour is set before the request is created so a failed clear restarts this
        /// request instead of dropping the queue.
        /// </summary>
        public void Send(string email, string firstname, string lastname, string gender, int age)
        {
            //we don't want to clear the queue if this fails.
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            // The session token is the only player-specific part of the request, so the server
            // identifies whose details to clear from the URL path; the method parameters are not
            // sent.
            this.request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/clearpersonalinfo/", GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);
            SendRequest();
        }


        /// <summary>
        /// Callback function from BestHttp Request, this contains the response from the server.
        /// </summary>
        /// <param name="req">The HTTPRequest object.</param>
        /// <param name="resp">The HTTPResponse object.</param>
        private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // Logs the raw response body only; no status or failure handling happens here.
            Debug.Log("Cleared Personal Info: " + resp.DataAsText);


        }

    }

  
}
