/*
 * Checks how a ShopCardUI tile shows each kind of daily deal. A specific card shows its rarity,
 * count, icon and price; a chest deal puts its own art in place of the tile's chest view; a
 * mystery card hides the card behind its rarity. Tile builds a bare tile with the Button that the
 * tile disables once the deal is bought. Setup takes the deal and RefreshUI redraws it after it
 * changes, with the price colour chosen from the shop's afford colours by comparing the price with
 * what the player holds.
 */
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine.UI;
using Xunit;

namespace Siege.Tests.Store
{
	public class ShopCardUITests
	{
		internal static ShopCardUI Tile()
		{
			var tile = new UnityEngine.GameObject("Deal");
			tile.AddComponent<Button>();
			return tile.AddComponent<ShopCardUI>();
		}

		[Fact]
		public void CardDealShowsTheCardItsPriceAndThenThatItWasBought()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var shop = run.Pmc.mainMenu.Shop;
				var tile = Tile();
				// The price is one more than the player's gold, so the tile must use the
				// cannot-afford colour.
				var deal = new DailyDeal() { DealType = DailyDealType.SpecificCard, CardId = 4, Quantity = 3, PurchaseType = PurchaseType.Gold, Price = run.Pmc.player.PlayerProgress.Gold + 1 };
				tile.Setup(deal);
				Assert.True(tile.cardContainer.activeSelf);
				Assert.Equal("Rare", tile.rarityText.text);
				Assert.Equal("x3", tile.cardQuantityText.text);
				Assert.Equal("card4", tile.cardUI.icon.sprite.name);
				Assert.StartsWith(deal.Price.ToString("N0") + "<size=80%><sprite=\"Coin\"", tile.goldCostText.text);
				Assert.Equal(shop.cantAffordColor, tile.goldCostText.color);
				Assert.True(tile.costSection.activeSelf);

				// Only the deal's Purchased flag changes; RefreshUI reads it again, disables the
				// button and hides the cost section.
				deal.Purchased = true;
				tile.RefreshUI();
				Assert.Equal("Purchased", tile.purchasedText.text);
				Assert.False(tile.GetComponent<Button>().interactable);
				Assert.False(tile.costSection.activeSelf);
			}
		}

		[Fact]
		public void ChestDealSwapsInTheChestsArtAndAFreeDealIsClaimedGreen()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var tile = Tile();
				// The tile's original chest view is kept so the test can check that the chest view
				// Setup puts in sits under the same parent.
				var placeholder = tile.chestUI;
				tile.Setup(new DailyDeal() { DealType = DailyDealType.Chest, ChestId = 30, PurchaseType = PurchaseType.Free });
				Assert.True(tile.chestDisplay.activeSelf);
				Assert.Equal(30, tile.chestUI.chestId);
				Assert.Same(placeholder.transform.parent, tile.chestUI.transform.parent);
				Assert.Equal("Tier " + run.Pmc.player.DisplayTier(), tile.chestTier.text);
				Assert.True(tile.draftChestBadge.activeSelf);
				Assert.True(tile.freeText.activeSelf);
				Assert.Equal(run.Pmc.mainMenu.Shop.freeDealColor, tile.bgImage.color);
			}
		}

		[Fact]
		public void UnboughtMysteryCardShowsOnlyItsRarity()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var tile = Tile();
				// Card 11 shows only as Titan rarity, and its 1-gem price is within the player's
				// means, so the can-afford colour is used.
				tile.Setup(new DailyDeal() { DealType = DailyDealType.MysteryCard, CardId = 11, Quantity = 1, PurchaseType = PurchaseType.Gems, Price = 1 });
				Assert.True(tile.mysteryCardBG.gameObject.activeSelf);
				Assert.False(tile.cardContainer.activeSelf);
				Assert.Equal("Titan", tile.mysteryCardRarityText.text);
				Assert.Equal("Mystery Deal", tile.dealName.text);
				Assert.Equal(run.Pmc.mainMenu.Shop.canAffordColor, tile.goldCostText.color);
			}
		}
	}
}
