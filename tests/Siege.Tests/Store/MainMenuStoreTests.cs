using Dalvodor.Siege.Game;
using UnityEngine;
using Xunit;

namespace Siege.Tests.Store
{
	public class MainMenuStoreTests
	{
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
