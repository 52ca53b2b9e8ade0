using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class StoreRule
    {
        public StoreRule() { }

        /// <summary>
        /// How much gold one gem buys when gems make up for missing gold.
        /// </summary>
        public int GoldPerGem { get; set; }
        /// <summary>
        /// The store product id of each gem package, in GemId order.
        /// </summary>
        public List<string> GemIAPIDs { get; set; }
        public List<MegaOfferRule> MegaOffers { get; set; }

        /// <summary>
        /// Gems that pay for the gold the player lacks to spend <paramref name="gold"/>, rounded up;
        /// 0 when the player has enough.
        /// </summary>
        public int GemsRequiredForGoldBalance(int gold, PlayerProgress progress)
        {
            int missingGold = gold - progress.Gold;
            if (missingGold <= 0)
            {
                return 0;
            }
            return (int)Math.Ceiling(missingGold / (double)GoldPerGem);
        }

        public GemId GemIDForStoreIAPID(string iapId)
        {
            return (GemId)GemIAPIDs.IndexOf(iapId);
        }

        public MegaOfferRule GetMegaOfferRule(string offerCode)
        {
            return MegaOffers.Find(offer => offer.OfferCode == offerCode);
        }

        public MegaOfferRule GetMegaOfferRuleBySKU(string sku)
        {
            return MegaOffers.Find(offer => offer.StoreId == sku || offer.StoreId_CN == sku);
        }
    }

    /// <summary>
    /// What the store holds for one player today.
    /// </summary>
    public class StoreContents
    {
        public StoreContents() { }

        public DailyDeal[] DailyDeals { get; set; }
        /// <summary>
        /// While not 0, a purchase the player lacks gems for is still sent to the server to judge.
        /// </summary>
        public int YellowSun { get; set; }
        public int ChestDiscount { get; set; }
        public int GoldDiscount { get; set; }
    }
}
