/*
 * Builds and sends three server requests through the WebAPIRequest base types: a device event,
 * leaving a challenge, and a battle-performance report. Each Send stores a new request in the
 * inherited request field, attaches any JSON body with AddPostData, and calls SendRequest. The
 * base then invokes the class's onRequestFinished callback. The player-specific endpoints put the
 * current session token in the path, and BattleExperience is the plain struct serialized for the
 * report.
 */
using BestHTTP;
using Newtonsoft.Json;
using Dalvodor.Siege.SharedDataDefinitions;
using DalvodorLogging;
using DalvodorNetworking;
using UnityEngine;
using UnityEngine.Networking;
using Dalvodor.Siege.Game;

namespace Dalvodor.Siege.Game
{
    public class SendDeviceEvent: WebAPIRequest
    {
        private bool sentDeviceDetail = false;

        public void Send(string eventName, UserData userData)
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "recorddeviceevent"), HTTPMethods.Post, onRequestFinished, 5, 20);
            DeviceEvent newEvent = new DeviceEvent();

            newEvent.DeviceIDHash = GameMaster.DeviceIdentifier();
            newEvent.EventName = eventName;
            newEvent.RunNumber = GameMaster.GetAppRunNumber();
            // Seconds since app start, which is reset only when the app restarts.
            newEvent.Seconds = Time.realtimeSinceStartup;
            newEvent.Build = "1.15.193";
            newEvent.UserData = userData;

            // Seconds is sent as null rather than a time when session timing is marked invalid.
            if (GameMaster.sessionTimingInvalid) {
                newEvent.Seconds = null;
            }

            // Once set, the flag stays true for later Sends from this instance.
            if (userData != null && userData.Device != null) {
                sentDeviceDetail = true;
            }

            AddPostData(request, "deviceEvent", JsonConvert.SerializeObject(newEvent) );

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // The PlayerPrefs flag is written only when a send that carried device details got a
            // successful response.
            if (sentDeviceDetail && resp != null && resp.IsSuccess) {
                PlayerPrefs.SetInt("SentDeviceDetailMetric", 1);
            }
        }
    }

    public class LeaveChallengeWebRequest: QueuedWebAPIRequest
    {
        public void Send()
        {
            errorBehavior = WebRequestErrorHandling.TimeoutRetry;

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/leavechallenge", GameMaster.instance.pmc.sessionToken), HTTPMethods.Get, onRequestFinished, 5, 20);

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            // With no response or a failure status there is nothing to parse and the local
            // player is left unchanged.
            if (resp == null || !resp.IsSuccess) {
                return;
            }
            // The player is refreshed only when the body parses and reports success; a null
            // payload or Succeeded set to false leaves it untouched.
            LeaveChallengePayload leaveChallengeResponse = JsonConvert.DeserializeObject<LeaveChallengePayload>(resp.DataAsText);
            if (leaveChallengeResponse != null && leaveChallengeResponse.Succeeded) {
                GameMaster.instance.pmc.RefreshRemotePlayer(leaveChallengeResponse.Player);
            }
        }
    }

    public class ReportBattleExperience: WebAPIRequest
    {
        public void Send(BattleExperience battleExperience)
        {
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/battleexperience", GameMaster.instance.pmc.sessionToken), HTTPMethods.Post, onRequestFinished, 5, 20);
            AddPostData(request, "experience", JsonConvert.SerializeObject(battleExperience) );

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            
        }
    }
}

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Holds the metrics of one battle; Newtonsoft writes each public field under its own name in
    /// the JSON sent as the "experience" post data.
    /// </summary>
    public struct BattleExperience
    {
        public string matchGUID;
        public float battleLoadDuration;
        public float battleDuration;
        public float frameDurationMean;
        public float frameDurationDeviation;
        public float blockedDuration;
        public int frameCommandCount;
        public int disconnectCount;
        public int slowerFrames;
        public int fasterFrames;
        public int blockedFrames;
        public int networkIssueFrames;
        public int networkIssueInstances;
        public int udpCommandCount;
        public int tcpCommandCount;
        public int udpCommandsUsed;
        public int tcpCommandsUsed;
        public int udpExceptions;
        public int focusLostCount;
    }
}
