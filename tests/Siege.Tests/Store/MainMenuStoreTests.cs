using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Store
{
	public class MainMenuStoreTests
	{
		[Fact]
		public void TheShopPageShowsThePlayersDealsAndItsItemsAndBuysThem()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var shop = run.Pmc.mainMenu.Shop;
				var progress = run.Server.Players[run.Pmc.sessionToken].PlayerProgress;
				// The scene's deal tile, a gold and a gem package and the silver chest.
				shop.dealTemplate = ShopCardUITests.Tile();
				shop.goldUIItems = new[] { StoreScene.Screen<ShopGoldItemUI>("Gold") };
				shop.gemUIItems = new[] { StoreScene.Screen<ShopGemItemUI>("Gems") };
				shop.chestUIItems = new[] { StoreScene.Screen<ShopChestItemUI>("Chest") };
				shop.chestUIItems[0].rarity = ChestRarity.Silver;
				ShopCardUI[] Tiles() => shop.dealContainer.GetComponentsInChildren<ShopCardUI>();
				run.Pmc.mainMenu.ScrollToShopPage(false);
				Assert.True(run.RunUntil(() => Tiles().Length == run.Pmc.player.StoreContents.DailyDeals.Length, 100));
				Assert.True(Tiles()[1].chestDisplay.activeSelf);
				Assert.Equal("Silver Chest", shop.chestUIItems[0].nameText.text);

				// 100 gold for 10 gems, counted up in the header, then a silver chest for 30.
				shop.OnGoldItemPress(0);
				Assert.True(run.RunUntil(() => HeaderStatAnimationUI.instance.goldText.text == "200"));
				Assert.Equal(200, run.Pmc.player.PlayerProgress.Gold);
				shop.OnChestItemPress(0);
				// The first chest's achievement adds 50 gold on the server: it is in before the gold is set below.
				Assert.True(run.RunUntil(() => run.Pmc.mainMenu.chestPopupUI.popupRoot.activeSelf && run.Pmc.player.PlayerProgress.Gems == 10 && run.Pmc.mainMenu.floatingText.text == "Achievement complete: First Chest"));
				// Another silver chest is too dear: the server refuses it and the popup says so.
				shop.OnChestItemPress(0);
				Assert.True(run.RunUntil(() => NotEnoughGemsPopup.instance.popupRoot.activeSelf));
				NotEnoughGemsPopup.instance.ClosePopup();
				// The chest deal's 25 gems are too many.
				Tiles()[1].button.onClick.Invoke();
				Assert.True(NotEnoughGemsPopup.instance.popupRoot.activeSelf);
				// Gems make up the gold the card deal lacks.
				var deal = run.Pmc.player.StoreContents.DailyDeals[0];
				progress.Gold = run.Pmc.player.PlayerProgress.Gold = deal.Price - 5;
				Tiles()[0].button.onClick.Invoke();
				Assert.Equal("1", PurchaseCoinsForGemsPopup.instance.gemCostText.text);
				PurchaseCoinsForGemsPopup.instance.OnConfirmPress();
				Assert.True(run.RunUntil(() => Tiles()[0].purchasedText.gameObject.activeSelf));
				Assert.Equal(9, run.Pmc.player.PlayerProgress.Gems);
				// No app store here: the gems stay unpaid.
				shop.OnGemItemPress(0);
				Assert.Null(run.Game.iapManager.pendingSku);
			}
		}

		[Fact]
		public void ShopPageDealsScrollLocksAndHeaderStats()
		{
			using (var run = StoreScene.LoggedIn())
			{
				var menu = run.Pmc.mainMenu;
				menu.Shop.shopScroll.verticalNormalizedPosition = 0f;
				menu.ScrollToShopPage(false);
				menu.scrollToDeals = true;
				menu.SetScrollLock(true, -100);
				run.RunFrames(2);
				Assert.Equal(MainMenuUI.MainMenuTiers.SHOP, menu.currentTierPage);
				Assert.Equal(0f, menu.pageScroll.horizontalNormalizedPosition);
				Assert.Equal(menu.Shop.dealsScrollPosition, menu.Shop.shopScroll.verticalNormalizedPosition);
				Assert.False(menu.pageScroll.horizontal);

				bool done = false;
				menu.AddHeaderStats(100, 0, 0, 25, Vector3.zero, Vector3.zero, Vector3.zero, Vector3.zero, () => done = true);
				run.Pmc.player.PlayerProgress.Gold += 100;
				Assert.Equal("+25 dust", menu.floatingText.text);
				Assert.True(run.RunUntil(() => done, 100));
				Assert.Equal(run.Pmc.player.PlayerProgress.Gold.ToString(), menu.headerStatAnimation.goldText.text);
				menu.SetScrollLock(false, -100);
				run.RunFrames(1);
				Assert.True(menu.pageScroll.horizontal);
			}
		}
	}
}
