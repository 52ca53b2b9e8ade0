/*
 * Buys a special offer on a given track and applies the result. Send stores the track, offer ID
 * and originating UI so the reply handler can use them. The handler clears the carousel's pending
 * flag and confirms any IAP purchase. On success it animates the awarded currency, then queues
 * card and chest rewards; otherwise it shows the server's error. Either way the returned player
 * replaces the local one and achievements are reported.
 */
using System;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine.UI;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
    public class PurchaseOfferWebRequest : QueuedWebAPIRequest
    {
        private string track;
        private string offerId;
        private SpecialOfferUI offerSource;

        public PurchaseOfferWebRequest()
        {
        }

        public void Send(string theTrack, string offer, string verificationData, SpecialOfferUI offerSource, bool spendGems)
        {
            track = theTrack;
            offerId = offer;
            errorBehavior = WebRequestErrorHandling.ErrorRestart;
            this.offerSource = offerSource;

            // spendGems is formatted into the path as True or False.
            request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchaseoffer/{0}/{1}/{2}/{3}", GameMaster.instance.pmc.sessionToken, theTrack, offer, spendGems), HTTPMethods.Post, onRequestFinished);

            AddPostData(request, "verificationData", verificationData);

            SendRequest();
        }

        void onRequestFinished(HTTPRequest req, HTTPResponse resp)
        {
            PurchaseOfferPayload payload = JsonConvert.DeserializeObject<PurchaseOfferPayload>(resp.DataAsText);
            PlayerModelCoordinator pmc = GameMaster.instance.pmc;
            Player player = pmc.player;

            if (offerSource != null)
            {
                offerSource.carousel.specialOfferPurchasePending = false;
            }
            // The offer type is read from the local player before RefreshRemotePlayer runs at the
            // end, so it reflects the offer as it was when bought.
            CurrentOffer currentOffer = player.OfferState.GetCurrentOffer(track);
            if (currentOffer.Type == CurrentOffer.OfferPurchaseType.IAP)
            {
                GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);
            }

            UnityEngine.Debug.Log("track: " + track);
            if (payload.Succeeded)
            {
                // Clicks and scrolling are blocked while the header-stat animation plays. The
                // callback lifts both and only then queues card and chest rewards, so the popup
                // follows the animation.
                TutorialUI.instance.clickBlock.SetActive(true);
                pmc.mainMenu.SetScrollLock(true, -100);
                if (offerSource != null)
                {
                    offerSource.carousel.specialOfferRewardAnimating = true;
                }

                pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, payload.DustAwarded, UnityEngine.Vector3.zero, new UnityEngine.Vector3(1.5f, -1f, 0f), UnityEngine.Vector3.zero, new UnityEngine.Vector3(1.5f, 1f, 0f), delegate 
                {
                    TutorialUI.instance.clickBlock.SetActive(false);
                    pmc.mainMenu.SetScrollLock(false, -100);
                    pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, offerSource);
                });

                // Purchase tracking is sent only when gems or gold were spent; a purchase spending
                // neither is not logged here.
                if (payload.GemsSpent > 0 || payload.GoldSpent > 0)
                {
                    PurchaseTracking(offerId, "Offer", 0, payload.GemsSpent, payload.GoldSpent);
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(payload.ErrorMessage))
                {
                    InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"));
                }
            }

            GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
            GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
        }
    }
}
