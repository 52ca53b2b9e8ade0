using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The store page of the main menu: the player's daily deals, the gold, gem and chest items
	/// and the colours its prices use. Pressing an item buys it from the server (the gems from the
	/// app store); gold or gems short of a deal's price open the popup that makes up for them. The
	/// items' buttons call the On...Press handlers with the item's index, the deal tiles' buttons
	/// are hooked up here.
	/// </summary>
	public class ShopUI : MonoBehaviour
	{
		public static ShopUI instance;

		/// <summary>
		/// The last offer whose GoStore promotion jumped to the shop, so each offer does it once.
		/// </summary>
		public static string GoStoreLastOffer;

		public Color canAffordColor = Color.white;
		public Color cantAffordColor = Color.red;
		public Color normalDealColor = Color.white;
		public Color freeDealColor = Color.green;

		/// <summary>The shop page's vertical scroll, and where in it the daily deals sit.</summary>
		public ScrollRect shopScroll;
		public float dealsScrollPosition = 1f;

		/// <summary>A deal tile kept inactive; each daily deal gets a copy in dealContainer.</summary>
		public ShopCardUI dealTemplate;
		public Transform dealContainer;

		/// <summary>
		/// One entry per gold package, in GoldStoreItemId order starting at the first package.
		/// </summary>
		public ShopGoldItemUI[] goldUIItems = new ShopGoldItemUI[0];
		/// <summary>
		/// One entry per gem package, indexed by GemId.
		/// </summary>
		public ShopGemItemUI[] gemUIItems = new ShopGemItemUI[0];
		public ShopChestItemUI[] chestUIItems = new ShopChestItemUI[0];

		private readonly List<ShopCardUI> dealTiles = new List<ShopCardUI>();
		private Player shownPlayer;

		void Awake()
		{
			instance = this;
			dealTemplate.gameObject.SetActive(false);
		}

		/// <summary>
		/// While the page is the one shown, each new player from the server redraws it.
		/// </summary>
		void Update()
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			if (pmc.player == null || pmc.player == shownPlayer || pmc.mainMenu.currentTierPage != MainMenuUI.MainMenuTiers.SHOP)
			{
				return;
			}
			if (shownPlayer == null)
			{
				ShowItems();
			}
			shownPlayer = pmc.player;
			DailyDeal[] deals = shownPlayer.StoreContents.DailyDeals ?? new DailyDeal[0];
			for (int i = 0; i < deals.Length; i++)
			{
				if (i == dealTiles.Count)
				{
					ShopCardUI tile = Instantiate(dealTemplate, dealContainer);
					int slot = i;
					tile.button.onClick.AddListener(() => OnDealPress(slot));
					dealTiles.Add(tile);
				}
				dealTiles[i].gameObject.SetActive(true);
				dealTiles[i].Setup(deals[i]);
			}
			for (int i = deals.Length; i < dealTiles.Count; i++)
			{
				dealTiles[i].gameObject.SetActive(false);
			}
		}

		// The gem packages' prices come from the app store, the chests' names from the rules.
		private void ShowItems()
		{
			MetaRuleset rules = GameMaster.instance.MetaRuleset;
			for (int i = 0; i < gemUIItems.Length; i++)
			{
				ShopGemItemUI item = gemUIItems[i];
				string sku = rules.StoreRules.GemIAPIDs[i];
				IAPManager.AddNewSKU(sku, () => item.priceText.text = GameMaster.instance.gemStorePrices[sku]);
			}
			foreach (ShopChestItemUI item in chestUIItems)
			{
				item.nameText.text = ScriptLocalization.Get(rules.GetChestById((int)item.rarity).ChestName + "_Name");
			}
		}

		public void OnDealPress(int slot)
		{
			PlayerModelCoordinator pmc = GameMaster.instance.pmc;
			DailyDeal deal = pmc.player.StoreContents.DailyDeals[slot];
			bool canAfford = dealTiles[slot].CanAfford();
			if (!canAfford && deal.PurchaseType == PurchaseType.Gold)
			{
				int gems = GameMaster.instance.MetaRuleset.StoreRules.GemsRequiredForGoldBalance(deal.Price, pmc.player.PlayerProgress);
				PurchaseCoinsForGemsPopup.instance.ShowPopup(gems, () => WebServiceAPI.instance.PurchaseCard(pmc, (CardId)deal.CardId, deal.Quantity, slot, true), pmc);
			}
			else if (!canAfford && pmc.player.StoreContents.YellowSun == 0)
			{
				NotEnoughGemsPopup.instance.ShowPopup(pmc);
			}
			else
			{
				WebServiceAPI.instance.PurchaseCard(pmc, (CardId)deal.CardId, deal.Quantity, slot, false);
			}
		}

		public void OnGoldItemPress(int index)
		{
			WebServiceAPI.instance.PurchaseGold(GameMaster.instance.pmc, (GoldStoreItemId)(index + 1));
		}

		public void OnGemItemPress(int index)
		{
			GameMaster.instance.iapManager.BeginPurchase(GameMaster.instance.MetaRuleset.StoreRules.GemIAPIDs[index], "GEMS", null);
		}

		public void OnChestItemPress(int index)
		{
			WebServiceAPI.instance.PurchaseChest(GameMaster.instance.pmc, chestUIItems[index].rarity);
		}
	}

	public class ShopGoldItemUI : MonoBehaviour
	{
		public Image goldImage;
	}

	public class ShopGemItemUI : MonoBehaviour
	{
		public Image gemImage;
		public TextMeshProUGUI priceText;
	}

	/// <summary>A chest the shop sells, told by its rarity.</summary>
	public class ShopChestItemUI : MonoBehaviour
	{
		public ChestRarity rarity;
		public TextMeshProUGUI nameText;
	}
}
