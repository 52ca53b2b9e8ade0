/*
 * Sends a mega offer purchase to the server and applies the server's answer on the client. Send
 * stores the offer, posts the session token, the offer and the verification data, and then queues
 * the request. The callback parses a MegaOfferPayload and finds the offer's rule. For SKU offers
 * it then settles the pending store purchase. On success it animates header awards, then queues
 * card and chest rewards, and tracks spending; on failure it shows any error text. In both cases
 * the player and achievements are then refreshed.
 */
using System.Collections;
using System.Collections.Generic;
using BestHTTP;
using BestHTTP.Extensions;
using Newtonsoft.Json;
using UnityEngine;
using Newtonsoft.Json.Serialization;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public class PurchaseMegaOfferWebRequest : QueuedWebAPIRequest
	{
		/// <summary>
		/// The callback receives only the request and response, so the rule lookup and tracking
		/// read the offer from here.
		/// </summary>
		private string offerId;

		public PurchaseMegaOfferWebRequest() : base()
		{
		}

		public void Send(string offer, string verificationData)
		{
			offerId = offer;
			errorBehavior = WebRequestErrorHandling.ErrorRestart;

			request = CreateNewRequest(string.Format(serverPaths.APIUrl + "purchasemegaoffer/{0}/{1}", GameMaster.instance.pmc.sessionToken, offer),
					BestHTTP.HTTPMethods.Post, onRequestFinished);

			AddPostData(request, "verificationData", verificationData);

			SendRequest();
		}

		private void onRequestFinished(HTTPRequest req, HTTPResponse resp)
		{
			MegaOfferPayload payload = JsonConvert.DeserializeObject<MegaOfferPayload>(resp.DataAsText);

			// When the first lookup returns null, the same string is tried as a SKU.
			MegaOfferRule rule = GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRule(offerId) ?? GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRuleBySKU(offerId);

			// Only SKU offers reach the store confirmation, and they reach it on failure too, with
			// the payload's Succeeded flag deciding the outcome.
			if (rule.PurchaseType == OfferPurchaseType.SKU)
			{
				GameMaster.instance.iapManager.ConfirmPendingPurchase(payload.Succeeded, payload.LocalPrice);
			}

			if (payload.Succeeded)
			{
				PlayerModelCoordinator pmc = GameMaster.instance.pmc;

				// Clicks and scrolling stay blocked until the header animation's callback releases
				// them, so the card and chest popups queue only after it ends.
				TutorialUI.instance.clickBlock.SetActive(true);
				pmc.mainMenu.SetScrollLock(true, -100);

				// Award header stat chests
				pmc.mainMenu.AddHeaderStats(payload.GoldAwarded, payload.GemsAwarded, 0, payload.DustAwarded, Vector3.zero, new Vector3(1.5f, -1, 0), Vector3.zero, new Vector3(1.5f, 1, 0), () =>
				   {
					   TutorialUI.instance.clickBlock.SetActive(false);
					   pmc.mainMenu.SetScrollLock(false, -100);

					   // Queue the Card/Chest Rewards into the MainMenu
					   pmc.mainMenu.chestPopupUI.QueueRewards(payload.CardPayloads, payload.ChestPayloads, payload.Player, null);
				   });

				// An offer with GemsSpent 0 and GoldSpent 0 is not tracked here.
				if (payload.GemsSpent > 0 || payload.GoldSpent > 0)
				{
					PurchaseTracking(offerId, "MegaOffer", 0, payload.GemsSpent, payload.GoldSpent, 0, 1);
				}

				// Enact player object changes
				pmc.RefreshRemotePlayer(payload.Player);
			}
			else
			{
				if (!string.IsNullOrEmpty(payload.ErrorMessage))
				{
					InfoPopupUI.instance.ShowInfo(payload.ErrorMessage, ScriptLocalization.Get("IAPErrorTitle"));
				}
			}

			// This runs after both branches, so the returned player state is applied even when the
			// purchase failed.
			GameMaster.instance.pmc.RefreshRemotePlayer(payload.Player);
			GameMaster.instance.pmc.ReportAchievements(payload.AchievementPayloads);
		}

	}
}
