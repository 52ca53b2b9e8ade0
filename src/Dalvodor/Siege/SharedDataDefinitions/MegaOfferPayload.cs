/*
 * Data shapes for mega offers: the purchase result the server returns, a chest award type, an
 * offer rule with costs and awards, and the payment kind. The purchase callback reads Succeeded
 * and LocalPrice to settle store purchases, and GemsSpent and GoldSpent to decide tracking.
 */
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class MegaOfferPayload : GenericRewardPayload
	{
		public MegaOfferPayload()
		{
		}

		public bool Succeeded { get; set; }
		public string ErrorMessage { get; set; }

		public double LocalPrice { get; set; }
		public int GemsSpent { get; set; }
		public int GoldSpent { get; set; }
	}

	public class MegaOfferChest : GenericChestAward
	{
		public MegaOfferChest()
		{
		}
	}

	public class MegaOfferRule
	{
		public MegaOfferRule()
		{
		}

		public string OfferCode { get; set; }

		/// <summary>
		/// Only SKU makes the purchase callback settle a pending store purchase.
		/// </summary>
		public OfferPurchaseType PurchaseType { get; set; }
		public int GoldCost { get; set; }
		public int GemCost { get; set; }
		public GemId GemIcon { get; set; }
		public GoldStoreItemId GoldIcon { get; set; }
		public string StoreId { get; set; }
		public string StoreId_CN { get; set; }
		public float ApproxUSD { get; set; }

		public int GoldAward { get; set; }
		public int GemAward { get; set; }
		public int DustAward { get; set; }

		public List<MegaOfferChest> ChestAwards { get; set; }
		public Dictionary<CardId, int> CardAward { get; set; }
	}

	public enum OfferPurchaseType
	{
		Gold,
		Gems,
		SKU
	}

}
