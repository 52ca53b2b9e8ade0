/*
 * Checks buying from the store: a daily card deal for gold, deal refreshes for gems, gold for
 * gems, special offers for gems, and real-money products bought through IAPManager with the server
 * checking each receipt. A refused call brings no new player object. So Assert.Same against the
 * object taken before the call shows that nothing was sold.
 */
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.Purchasing;
using Xunit;

namespace Siege.Tests.ServerCalls
{
	public class StoreCallsTests
	{
		[Fact]
		public void ADailyCardDealIsBoughtOnceWithGold()
		{
			using (var run = Scene.LoggedIn())
			{
				// 1000 gold, enough to pay for the deal.
				run.Stored().PlayerProgress.Gold = 1000;
				var deal = run.Stored().StoreContents.DailyDeals[0];
				// Copies already received, or 0 if the card is not owned yet, so the later count
				// can be compared with it.
				int copies = run.Stored().HasCard(deal.CardId) ? run.Stored().GetCardById(deal.CardId, false).TotalReceived : 0;
				var before = run.Pmc.player;
				// Only the deal as offered is sold: another quantity is refused.
				WebServiceAPI.instance.PurchaseCard(run.Pmc, (CardId)deal.CardId, deal.Quantity + 1, 0, false);
				// ServerButtonsEnabled turns back on once the refused call has finished.
				run.Until(() => ButtonLimiter.ServerButtonsEnabled);
				Assert.Same(before, run.Pmc.player);
				WebServiceAPI.instance.PurchaseCard(run.Pmc, (CardId)deal.CardId, deal.Quantity, 0, false);
				run.UntilRefreshed(before);
				Assert.True(run.Pmc.player.StoreContents.DailyDeals[0].Purchased);
				// The deal's price is taken from the gold, and the deal's quantity is added to the
				// card.
				Assert.Equal(1000 - deal.Price, run.Pmc.player.PlayerProgress.Gold);
				Assert.Equal(copies + deal.Quantity, run.Pmc.player.GetCardById(deal.CardId, false).TotalReceived);

				before = run.Pmc.player;
				// The same deal again is refused, since it is now marked as purchased.
				WebServiceAPI.instance.PurchaseCard(run.Pmc, (CardId)deal.CardId, deal.Quantity, 0, false);
				run.Until(() => ButtonLimiter.ServerButtonsEnabled);
				Assert.Same(before, run.Pmc.player);

				// New deals for gems, once a day.
				int gems = run.Pmc.player.PlayerProgress.Gems;
				// The first refresh costs 20 gems and brings deals that are not yet purchased.
				new RefreshDealsWebRequest().Send();
				run.Until(() => !run.Pmc.player.StoreContents.DailyDeals[0].Purchased);
				Assert.Equal(gems - 20, run.Pmc.player.PlayerProgress.Gems);
				before = run.Pmc.player;
				// A second refresh on the same day is refused.
				new RefreshDealsWebRequest().Send();
				run.Until(() => ButtonLimiter.ServerButtonsEnabled);
				Assert.Same(before, run.Pmc.player);
			}
		}

		[Fact]
		public void TooFewGemsBuyNoGold()
		{
			using (var run = Scene.LoggedIn())
			{
				int gold = run.Pmc.player.PlayerProgress.Gold;
				run.Stored().PlayerProgress.Gems = 0;
				var before = run.Pmc.player;
				WebServiceAPI.instance.PurchaseGold(run.Pmc, GoldStoreItemId.GoldStoreItem3);
				// The refused purchase still brings a reply, which replaces the player.
				run.UntilRefreshed(before);
				Assert.Equal(gold, run.Pmc.player.PlayerProgress.Gold);
				// The header shows the server's gem count of 0.
				Assert.Equal("0", run.Pmc.mainMenu.gemText.text);
			}
		}

		[Fact]
		public void GemsAndOffersBoughtInTheStoreNeedItsPaymentAndTheServersCheckOfTheReceipt()
		{
			using (var run = Scene.LoggedIn())
			{
				// StoreStandIn's settings are static and outlive this test, so the finally block
				// resets them even when an assertion fails.
				try
				{
					var popup = run.Pmc.mainMenu.chestPopupUI;
					var source = new UnityEngine.GameObject("Offer").AddComponent<SpecialOfferUI>();
					// A gem offer on the "launch" track that costs 40 gems.
					var offer = new CurrentOffer() { Offer = "starter", Track = "launch", Type = CurrentOffer.OfferPurchaseType.Gem, quantity = 40 };
					run.Stored().OfferState.CurrentOffers["launch"] = run.Pmc.player.OfferState.CurrentOffers["launch"] = offer;
					int gems = run.Pmc.player.PlayerProgress.Gems;
					new PurchaseOfferWebRequest().Send("launch", "starter", "", source, false);
					// While the reward animates, the click block covers the screen.
					run.Until(() => source.carousel.specialOfferRewardAnimating && TutorialUI.instance.clickBlock.activeSelf);
					// After the header count, the offer's cards and then its chest.
					run.Until(() => popup.popupRoot.activeSelf);
					Assert.False(TutorialUI.instance.clickBlock.activeSelf);
					Assert.Equal("5", popup.cardCountText.text);
					// 40 gems paid and 500 given by the offer, a net gain of 460.
					Assert.Equal(gems - 40 + 500, run.Pmc.player.PlayerProgress.Gems);
					// Closing the card page brings up the offer's chest page in the same popup.
					popup.CloseUI();
					Assert.Equal("Gold Chest", popup.chestNameText.text);
					popup.CloseUI();
					Assert.False(popup.popupRoot.activeSelf);
					Assert.False(source.carousel.specialOfferRewardAnimating);

					// Too few gems: the server says why.
					run.Stored().OfferState.CurrentOffers["launch"] = run.Pmc.player.OfferState.CurrentOffers["launch"] = offer;
					run.Stored().PlayerProgress.Gems = 0;
					new PurchaseOfferWebRequest().Send("launch", "starter", "", null, false);
					run.Until(() => InfoPopupUI.instance.infoText.text == "The purchase could not be paid.");

					// No store here: a purchase fails at once.
					var iap = run.Game.iapManager;
					iap.BeginPurchase("gems_80", "GEMS", null);
					// The purchase failed before it began, so no SKU is left pending.
					Assert.Null(iap.pendingSku);
					// A store that lists the products and is paid: the server checks each receipt,
					// and the transaction is finished either way.
					StoreStandIn.Prices["gems_80"] = 0.99m;
					StoreStandIn.Prices["offer_starter"] = 4.99m;
					StoreStandIn.PaysPurchases = true;
					// Adding the SKU runs the callback, which starts a gems purchase. The server
					// rejects this first receipt, so no gems are added.
					IAPManager.AddNewSKU("gems_80", () => iap.BeginPurchase("gems_80", "GEMS", null));
					run.Until(() => InfoPopupUI.instance.infoText.text == "The store could not confirm this purchase.");
					// The price 0.99 is shown as the price string "$0.99".
					Assert.Equal("$0.99", run.Game.gemStorePrices["gems_80"]);
					Assert.Equal(0, run.Pmc.player.PlayerProgress.Gems);
					// From here on, the server accepts a receipt that contains its SKU.
					run.Server.VerifyReceipt = (sku, receipt) => receipt.Contains(sku);
					iap.BeginPurchase("gems_80", "GEMS", null);
					run.Until(() => HeaderStatAnimationUI.instance.gemText.text == "80" && run.Pmc.player.PlayerProgress.Gems == 80);
					// A mega offer is a store product too.
					int gold = run.Pmc.player.PlayerProgress.Gold;
					IAPManager.AddNewSKU("offer_starter", () => iap.BeginPurchase("offer_starter", "MEGAOFFER", "starter"));
					run.Until(() => run.Pmc.player.PlayerProgress.Gold > gold + 5000 && popup.popupRoot.activeSelf);
					// Three transactions: the rejected gems purchase, the accepted one, and the
					// offer.
					Assert.Equal(3, StoreStandIn.FinishedTransactions.Count);

					// The store declines: the special offer may be bought again.
					StoreStandIn.PaysPurchases = false;
					// The pending source and flag are set by hand, as a carousel purchase would
					// set them. The declined purchase then clears the flag.
					iap.pendingOfferSource = source;
					source.carousel.specialOfferPurchasePending = true;
					iap.BeginPurchase("offer_starter", "OFFER", "starter");
					run.Until(() => !source.carousel.specialOfferPurchasePending);
				}
				finally
				{
					StoreStandIn.Reset();
				}
			}
		}
	}
}
