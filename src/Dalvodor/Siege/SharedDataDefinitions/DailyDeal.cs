/*
 * Describes one daily store deal: its purchase and deal type, card or chest ids, quantity, price
 * and SKU, and whether it is purchased or locked. ToString serializes it to JSON with Newtonsoft.
 */
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DailyDeal
    {
        public DailyDeal() { }

        public PurchaseType PurchaseType { get; set; }
        public DailyDealType DealType { get; set; }
        public int CardId { get; set; }
        public int Quantity { get; set; }
        public int DisplayUnlockLevel { get; set; }
        public int Price { get; set; }
        public string SKU { get; set; }     // If this is an IAP then what is the SKU?
        public int ChestId { get; set; }
        public int ChestPrestigeTier { get; set; }
        public bool Purchased { get; set; }
        public bool Locked { get; set; }

        /// <summary>
        /// True only for the five card deal types listed; any other DailyDealType falls to default
        /// and returns false. Newtonsoft includes public get-only properties when serializing, so
        /// this value also appears in ToString output.
        /// </summary>
        public bool GrantsCard
        {
            get
            {
                switch (DealType)
                {
                    case DailyDealType.UniversalCard:
                    case DailyDealType.MysteryCard:
                    case DailyDealType.CardOfTheDay:
                    case DailyDealType.RandomCard:
                    case DailyDealType.SpecificCard:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }

}
