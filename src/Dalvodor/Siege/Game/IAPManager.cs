using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The store purchase flow. The app store lists the products the game registers, with their
	/// local prices (GameMaster.gemStorePrices). A purchase the store has paid goes to the server
	/// with its receipt and waits as pending until the server has checked it; then the store
	/// transaction is finished either way, and only the server's verdict gives anything.
	/// </summary>
	public class IAPManager : IStoreListener
	{
		/// <summary>
		/// The offer track of the store purchase in progress.
		/// </summary>
		public static string currentPurchaseTrack;

		public string pendingSku;
		/// <summary>
		/// The special offer being bought in the store, whose carousel waits for the purchase.
		/// </summary>
		public SpecialOfferUI pendingOfferSource;
		string pendingCategory;
		string pendingOfferId;
		// Paid in the store, waiting for the server's verdict.
		Product pendingProduct;

		IStoreController controller;
		bool initializing;
		readonly HashSet<string> skus = new HashSet<string>();
		readonly List<KeyValuePair<string, Action>> priceWaiters = new List<KeyValuePair<string, Action>>();

		/// <summary>
		/// Registers a product with the store; priceKnown runs once its local price is in
		/// GameMaster.gemStorePrices (never, when the store does not list it).
		/// </summary>
		public static void AddNewSKU(string sku, Action priceKnown)
		{
			GameMaster.instance.iapManager.AddSKU(sku, priceKnown);
		}

		void AddSKU(string sku, Action priceKnown)
		{
			if (GameMaster.instance.gemStorePrices.ContainsKey(sku))
			{
				priceKnown();
				return;
			}
			priceWaiters.Add(new KeyValuePair<string, Action>(sku, priceKnown));
			if (!skus.Add(sku))
			{
				return;
			}
			if (controller != null)
			{
				controller.FetchAdditionalProducts(new HashSet<ProductDefinition>() { new ProductDefinition(sku, ProductType.Consumable) }, ProductsListed, error => Debug.LogWarning("Store products not listed: " + error));
			}
			else if (!initializing)
			{
				Initialize();
			}
		}

		// The gem packages of the rules are listed with the first product registered.
		void Initialize()
		{
			initializing = true;
			skus.UnionWith(GameMaster.instance.MetaRuleset.StoreRules.GemIAPIDs);
			var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
			foreach (var sku in skus)
			{
				builder.AddProduct(sku, ProductType.Consumable);
			}
			UnityPurchasing.Initialize(this, builder);
		}

		public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
		{
			initializing = false;
			controller = storeController;
			ProductsListed();
		}

		/// <summary>
		/// Without a store nothing is listed; the next registered product asks again.
		/// </summary>
		public void OnInitializeFailed(InitializationFailureReason error)
		{
			initializing = false;
			skus.Clear();
			Debug.LogWarning("Store unavailable: " + error);
		}

		void ProductsListed()
		{
			foreach (var product in controller.products.all)
			{
				if (product.availableToPurchase)
				{
					GameMaster.instance.gemStorePrices[product.definition.id] = product.metadata.localizedPriceString;
				}
			}
			var known = priceWaiters.FindAll(waiter => GameMaster.instance.gemStorePrices.ContainsKey(waiter.Key));
			priceWaiters.RemoveAll(waiter => GameMaster.instance.gemStorePrices.ContainsKey(waiter.Key));
			foreach (var waiter in known)
			{
				waiter.Value();
			}
		}

		/// <summary>
		/// Asks the store to buy sku; category "OFFER" buys the special offer offerId on
		/// currentPurchaseTrack, anything else the product itself (a mega offer or a gem package).
		/// </summary>
		public void BeginPurchase(string sku, string category, string offerId)
		{
			pendingSku = sku;
			pendingCategory = category;
			pendingOfferId = offerId;
			if (controller == null)
			{
				OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
				return;
			}
			controller.InitiatePurchase(sku);
		}

		/// <summary>
		/// The store was paid: the receipt goes to the server, and the transaction stays pending
		/// until ConfirmPendingPurchase.
		/// </summary>
		public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
		{
			pendingProduct = e.purchasedProduct;
			string sku = pendingProduct.definition.id;
			if (pendingCategory == "OFFER")
			{
				new PurchaseOfferWebRequest().Send(currentPurchaseTrack, pendingOfferId, pendingProduct.receipt, pendingOfferSource, false);
			}
			else if (GameMaster.instance.MetaRuleset.StoreRules.GetMegaOfferRuleBySKU(sku) != null)
			{
				new PurchaseMegaOfferWebRequest().Send(pendingOfferId ?? sku, pendingProduct.receipt);
			}
			else
			{
				WebServiceAPI.instance.PurchaseGems(sku, pendingProduct.receipt);
			}
			return PurchaseProcessingResult.Pending;
		}

		public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
		{
			Debug.Log("Store purchase of " + pendingSku + " failed: " + reason);
			pendingSku = null;
			pendingProduct = null;
			if (pendingOfferSource != null)
			{
				pendingOfferSource.carousel.specialOfferPurchasePending = false;
				pendingOfferSource = null;
			}
		}

		public void ConfirmPendingPurchase(bool succeeded)
		{
			ConfirmPendingPurchase(succeeded, 0d);
		}

		/// <summary>
		/// The server's verdict on the pending purchase. A refused receipt is finished too, so the
		/// store does not hand it in again; the server gave nothing for it.
		/// </summary>
		public void ConfirmPendingPurchase(bool succeeded, double localPrice)
		{
			if (!succeeded)
			{
				Debug.LogWarning("The server refused the store purchase of " + pendingSku);
			}
			if (pendingProduct != null && controller != null)
			{
				controller.ConfirmPendingPurchase(pendingProduct);
			}
			pendingProduct = null;
			pendingSku = null;
			pendingOfferSource = null;
		}
	}
}
