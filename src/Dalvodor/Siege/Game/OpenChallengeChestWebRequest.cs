/*
 * Opens the challenge chest for the current session. Send first readies the chest popup with the
 * draft or normal challenge chest ID, then requests the opening. The reply decides whether the
 * popup shows the reward or closes. Any returned player refreshes the local model, and
 * achievements are reported.
 */
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class OpenChallengeChestWebRequest : QueuedWebAPIRequest
    {
        public OpenChallengeChestWebRequest()
        {
        }

        public void Send(bool isDraft)
        {
            errorBehavior = WebRequestErrorHandling.ErrorRestart;

            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            MetaRuleset meta = GameMaster.instance.MetaRuleset;
            // The popup is set up before the request goes out, so it is ready when the reward
            // arrives.
            pmc.mainMenu.chestPopupUI.Initialize(isDraft ? meta.GetChestIDByName("ChallengeDraft") : meta.GetChestIDByName("Challenge"));

            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "player/{0}/openchallengechest", pmc.sessionToken), HTTPMethods.Get, onRequestFinished);

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            ChestOpenPayload payload = JsonConvert.DeserializeObject<ChestOpenPayload>(resp.DataAsText);
            if (payload != null)
            {
                if (payload.Reward != null)
                {
                    OpenChestTracking("ChallengeChest", payload.ChestId, payload.Tier, payload.Reward);
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.ReceiveChestReward(payload.Reward, payload.Player);
                    GameMaster.instance.pmc.mainMenu.challengeUI.ShowChallengeSelectionScreen();
                }
                else
                {
                    // With no reward the popup closes, but the player and achievements below are
                    // still applied.
                    GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
                }
                if (payload.Player != null)
                {
                    GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
                }
                GameMaster.instance.pmc.ReportAchievements(payload.achievementPayloads);
            }
            else
            {
                // A null payload only closes the popup; the player and achievements are left
                // alone.
                GameMaster.instance.pmc.mainMenu.chestPopupUI.CloseUI();
            }
        }
    }
}
