/*
 * Exercises special offers end to end, from the player's offer state through a carousel of
 * SpecialOfferUI entries to purchase results on the server, plus the on-disk image cache that
 * holds their art. CacheImage writes the offer image under its URL so a carousel can show it
 * without a download. Offer puts one CurrentOffer on a track for the client and, unless told
 * otherwise, the same object on the server; a purchase the server cannot find is refused. Carousel
 * builds one entry per track and returns the first. Loading, sliding and purchasing run over
 * frames, so the tests wait on carousel flags.
 */
using System;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Newtonsoft.Json;
using Siege.Tests.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Store
{
	public class SpecialOfferUITests
	{
		/// <summary>
		/// The same string serves as the offer's ImageURL and as the cache key, which is how the
		/// cached bytes are found.
		/// </summary>
		const string Image = "http://offers.example/starter.png";

		// The art of the offer, already in the device's image cache: a 1024x512 PNG header.
		static void CacheImage()
		{
			var png = new byte[32];
			new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 4, 0, 0, 0, 2, 0 }.CopyTo(png, 0);
			WebAPIRequest.SaveImageToCache(Image, png);
		}

		// An offer on a track, on the client and (unless bought elsewhere) on the server.
		static CurrentOffer Offer(GameRun run, CurrentOffer.OfferPurchaseType type, int quantity, bool onServer = true, string track = "shopa1")
		{
			// End is 2 hours, 1 minute and 30 seconds ahead, so the label reads 2h 1m with the
			// seconds dropped, even after some frames have passed.
			var offer = new CurrentOffer() { Offer = "starter", Track = track, Type = type, quantity = quantity, IAPSKU = "offer_starter", ImageURL = Image, ButtonText = "#Shop#store", Promo = CurrentOffer.PromoMode.Tab, TimerMode = CurrentOffer.OfferTimerMode.End, End = DateTime.UtcNow + new TimeSpan(2, 1, 30) };
			run.Pmc.player.OfferState.CurrentOffers[track] = offer;
			if (onServer)
			{
				// The server gets the same object rather than a copy, so later edits such as a new
				// ImageURL apply to both sides.
				run.Server.Players[run.Pmc.sessionToken].OfferState.CurrentOffers[track] = offer;
			}
			return offer;
		}

		// A strip with one offer for each track (shopa1 by default); the first is returned.
		static SpecialOfferUI Carousel(params string[] tracks)
		{
			var carousel = StoreScene.Screen<SpecialOfferCarouselUI>("Carousel");
			carousel.specialOffers = (tracks.Length > 0 ? tracks : new[] { "shopa1" }).Select(track => {
				var offerObject = new GameObject(track);
				offerObject.transform.SetParent(carousel.transform);
				var offer = offerObject.AddComponent<SpecialOfferUI>();
				// The trackId names the track whose offer this entry shows, matching the key Offer
				// stores under.
				offer.trackId = track;
				return offer;
			}).ToArray();
			return carousel.specialOffers[0];
		}

		[Fact]
		public void GemOfferShowsItsPriceTimerAndLinkAndBuyingItGivesItsRewards()
		{
			using (var run = StoreScene.LoggedIn())
			{
				CacheImage();
				Offer(run, CurrentOffer.OfferPurchaseType.Gem, 1);
				var ui = Carousel();
				Assert.True(run.RunUntil(() => ui.carousel.specialOfferShowing, 100));
				Assert.Equal("1", ui.specialOfferButtonLabel.text);
				Assert.True(ui.specialOfferGemIcon.gameObject.activeSelf);
				Assert.False(ui.specialOfferGoldIcon.gameObject.activeSelf);
				Assert.Equal("Offer ends in <color=#F2DC8BFF>2h 1m</color>", ui.specialOfferEndsLabel.text);
				// A width of 1024 shows the sprite was built from the cached bytes.
				Assert.Equal(1024, ui.specialOfferImage.sprite.texture.width);
				Assert.Equal("Shop", ui.specialOfferLinkButtonLabel.text);
				Assert.True(run.Pmc.mainMenu.shopTabOfferBadge.activeSelf);

				ui.OnLinkPress();
				Assert.Equal(MainMenuUI.MainMenuTiers.SHOP, run.Pmc.mainMenu.currentTierPage);

				int gold = run.Pmc.player.PlayerProgress.Gold;
				// Buying the 1-gem offer is awaited through a gold rise of at least 5000, after
				// which the offer is gone from the client's state.
				ui.OnSpecialOfferButtonPress();
				Assert.True(run.RunUntil(() => run.Pmc.player.PlayerProgress.Gold >= gold + 5000, 300));
				Assert.Null(run.Pmc.player.OfferState.GetCurrentOffer("shopa1"));
				// The header counts the 500 awarded gems up to what the player holds, the gem paid taken.
				var gemText = run.Pmc.mainMenu.headerStatAnimation.gemText;
				Assert.True(run.RunUntil(() => gemText.text == run.Pmc.player.PlayerProgress.Gems.ToString(), 100));
			}
		}

		[Fact]
		public void OfferAlreadyBoughtIsRefusedAndTheCarouselCloses()
		{
			using (var run = StoreScene.LoggedIn())
			{
				CacheImage();
				// A free offer that exists only on the client is one the server no longer has, so
				// the purchase is refused.
				Offer(run, CurrentOffer.OfferPurchaseType.Free, 0, onServer: false);
				var ui = Carousel();
				Assert.True(run.RunUntil(() => ui.carousel.specialOfferShowing, 100));
				Assert.Equal("Free", ui.specialOfferButtonLabel.text);
				ui.OnSpecialOfferButtonPress();
				// The refusal hides the whole offer container and shows the popup text.
				Assert.True(run.RunUntil(() => !ui.carousel.specialOfferContainer.activeSelf, 300));
				Assert.Equal("This offer is no longer available.", InfoPopupUI.instance.infoText.text);
			}
		}

		[Fact]
		public void StoreOfferShowsTheStoresPriceAndTheDeclinedPurchaseGivesNothing()
		{
			using (var run = StoreScene.LoggedIn())
			{
				// The price set for the offer's IAP SKU is what the button shows, formatted as
				// $4.99.
				UnityEngine.Purchasing.StoreStandIn.Prices["offer_starter"] = 4.99m;
				try
				{
					CacheImage();
					Offer(run, CurrentOffer.OfferPurchaseType.IAP, 0);
					var ui = Carousel();
					Assert.True(run.RunUntil(() => ui.carousel.specialOfferShowing, 100));
					Assert.Equal("$4.99", ui.specialOfferButtonLabel.text);
					var player = run.Pmc.player;
					ui.OnSpecialOfferButtonPress();
					// The press sets the pending flag at once, and the declined purchase clears it
					// a few frames later.
					Assert.True(ui.carousel.specialOfferPurchasePending);
					Assert.True(run.RunUntil(() => !ui.carousel.specialOfferPurchasePending, 100));
					// The same player object shows that no new player state was loaded, and the
					// server still holds the offer.
					Assert.Same(player, run.Pmc.player);
					Assert.NotNull(run.Server.Players[run.Pmc.sessionToken].OfferState.GetCurrentOffer("shopa1"));
				}
				finally
				{
					UnityEngine.Purchasing.StoreStandIn.Reset();
				}
			}
		}

		[Fact]
		public void OffersThatArriveWhileTheStripSlidesOutAllShowAfterIt()
		{
			using (var run = StoreScene.LoggedIn())
			{
				CacheImage();
				var carousel = Carousel("shopa1", "shopa2", "shopa3").carousel;
				// Nothing on offer yet: the strip slides out.
				run.RunFrames(1);
				Assert.True(carousel.specialOfferHiding);
				foreach (var offer in carousel.specialOffers)
				{
					// The three offers are added on the client only, after the strip has started
					// hiding.
					Offer(run, CurrentOffer.OfferPurchaseType.Free, 0, false, offer.trackId);
				}
				// A JSON round trip gives RefreshRemotePlayer a new Player object carrying the
				// three offers, as if the server had sent it.
				run.Pmc.RefreshRemotePlayer(JsonConvert.DeserializeObject<Player>(JsonConvert.SerializeObject(run.Pmc.player)));
				Assert.True(run.RunUntil(() => carousel.specialOfferShowing && carousel.specialOffers.All(offer => offer.gameObject.activeSelf), 200));
			}
		}

		[Fact]
		public void OfferWhoseImageCannotBeHadStaysHidden()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var offer = Offer(run, CurrentOffer.OfferPurchaseType.Gem, 1);
				// This image is not in the cache, so it must be fetched from the server's base
				// URL, and the fetch cannot succeed.
				offer.ImageURL = run.Server.BaseUrl + "missing.png";
				var ui = Carousel();
				bool loading = false;
				// loading latches true once the load has been seen pending, so the wait ends only
				// after a load has both started and finished.
				Assert.True(run.RunUntil(() => (loading |= ui.ImageLoadPending) && !ui.ImageLoadPending, 200));
				Assert.False(ui.gameObject.activeSelf);
				Assert.False(ui.carousel.specialOfferShowing);
			}
		}

		[Fact]
		public void ImageCacheDropsUnusedImagesThenTheLeastRecentlyUsedOverItsSize()
		{
			// The cache is pointed at a fresh temporary folder, which the finally block deletes
			// before restoring the old path.
			string folder = WebAPIRequest.ImageCacheFolder;
			WebAPIRequest.ImageCacheFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "h6a-cache-" + Guid.NewGuid());
			try
			{
				foreach (string url in new[] { "old", "used", "new" })
				{
					WebAPIRequest.SaveImageToCache(url, new byte[100]);
				}
				var files = System.IO.Directory.GetFiles(WebAPIRequest.ImageCacheFolder);
				// All three files are aged 30 days; saving new again renews it, and loading used
				// marks it as used even though its bytes hold no image.
				Array.ForEach(files, f => System.IO.File.SetLastWriteTimeUtc(f, DateTime.UtcNow.AddDays(-30)));
				WebAPIRequest.SaveImageToCache("new", new byte[100]);
				Assert.Null(WebAPIRequest.LoadImageFromCache("used")); // no image in those bytes, but it counts as used
				// Old files not used since are dropped, leaving used and new.
				WebAPIRequest.ClearOldImageRecords();
				Assert.Equal(2, System.IO.Directory.GetFiles(WebAPIRequest.ImageCacheFolder).Length);
				long max = WebAPIRequest.ImageCacheMaxBytes;
				// With a 150-byte limit and two 100-byte files, one must go; the first listed file
				// is aged one day, so it is the least recently used and only the other remains.
				WebAPIRequest.ImageCacheMaxBytes = 150;
				System.IO.File.SetLastWriteTimeUtc(System.IO.Directory.GetFiles(WebAPIRequest.ImageCacheFolder)[0], DateTime.UtcNow.AddDays(-1));
				string newest = System.IO.Directory.GetFiles(WebAPIRequest.ImageCacheFolder)[1];
				WebAPIRequest.ClearOversizedImageRecords();
				WebAPIRequest.ImageCacheMaxBytes = max;
				Assert.Equal(new[] { newest }, System.IO.Directory.GetFiles(WebAPIRequest.ImageCacheFolder));
			}
			finally
			{
				System.IO.Directory.Delete(WebAPIRequest.ImageCacheFolder, true);
				WebAPIRequest.ImageCacheFolder = folder;
			}
		}
	}
}
