/*
 * Describes one daily deal offer: its price, purchase SKUs, selection weight, active dates and the
 * inclusive player level range in which it may be offered. Its ordering puts regular deals before
 * special ones, and higher weights first. DailyDealSlotRule reads the same Weight and level bounds
 * when it randomly picks a deal for a player.
 */
using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DailyDealRule : IComparable<DailyDealRule>
    {
        public DailyDealRule()
        {

        }

        public DailyDealType Type
        {
            get;
            set;
        }
        
        public Rarity DealCardRarity
        {
            get;
            set;
        }
       
        public int SpecificCardId
        {
            get;
            set;
        }

        public int ChestId
        {
            get;
            set;
        }

        public int Quantity
        {
            get;
            set;
        }

        public PurchaseType PurchaseType
        {
            get;
            set;
        }

        public string SKU
        {
            get;
            set;
        }
        
        public string SKU_CN
        {
            get;
            set;
        }

        public int Price
        {
            get;
            set;
        }

        /// <summary>
        /// Relative chance of this rule in the weighted pick, and also the secondary sort key.
        /// </summary>
        public int Weight
        {
            get;
            set;
        }

        public bool SpecialDeal
        {
            get;
            set;
        }

        public DateTime StartDate
        {
            get;
            set;
        }

        public DateTime EndDate
        {
            get;
            set;
        }

        public string UniqueID
        {
            get;
            set;
        }

        /// <summary>
        /// Both level bounds are inclusive, so a level equal to MinLevel or MaxLevel qualifies.
        /// </summary>
        public int MinLevel
        {
            get;
            set;
        }

        public int MaxLevel
        {
            get;
            set;
        }

        #region IComparable<DailyDealRule> Members

        public int CompareTo(DailyDealRule compare)
        {
            if (compare == null)
            {
                // A null argument sorts before any rule.
                return 1;
            }

            // Special deals sort after every other rule; among themselves, by weight.
            if (this.SpecialDeal != compare.SpecialDeal)
            {
                return this.SpecialDeal ? 1 : -1;
            }

            // Negated so that higher weights sort first; for example, weight 70 comes before
            // weight 30.
            return -this.Weight.CompareTo(compare.Weight);
        }

        #endregion
    }
}
