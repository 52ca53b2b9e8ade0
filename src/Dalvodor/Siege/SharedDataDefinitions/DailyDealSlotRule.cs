/*
 * Chooses a deal for one daily deal slot. GetDailyDeal makes a weighted random choice among the
 * possible deals whose level range contains the player's level. GetCardOfTheDayDeal returns the
 * first card-of-the-day deal matching a given rarity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class DailyDealSlotRule
    {
        public DailyDealSlotRule()
        {

        }

        public int SlotUnlockLevel
        {
            get;
            set;
        }

        public List<DailyDealRule> PossibleDailyDeals
        {
            get;
            set;
        }

        public DailyDealRule GetDailyDeal(Player player)
        {
            Random random = ThreadSafeRandom.GetRandom();

            // Iteration runs in list order over a copy.
            List<DailyDealRule> possibleDeals = new List<DailyDealRule>(this.PossibleDailyDeals);

            // Only rules eligible at the player's level are summed, so the roll falls within their
            // combined weight.
            int sum = possibleDeals.Where(x => player.PlayerProgress.Level >= x.MinLevel).Where(x => player.PlayerProgress.Level <= x.MaxLevel).Sum(x => x.Weight);

            // With no eligible rule, or only zero weights, sum is 0 and roll is 0, so nothing is
            // chosen and null is returned.
            int roll = random.Next(0, sum);
            DailyDealRule deal = null;

            foreach (DailyDealRule rule in possibleDeals)
            {
                // This check must match the filter used for sum, otherwise the roll no longer
                // lines up with the weights being walked.
                if (player.PlayerProgress.Level < rule.MinLevel || player.PlayerProgress.Level > rule.MaxLevel)
                {
                    continue;
                }

                // Weighted pick: with weights 30 and 70 and roll 45, the first is skipped (roll
                // becomes 15) and the second is chosen.
                if (roll < rule.Weight)
                {
                    deal = rule;
                    break;
                }
                else
                {
                    roll -= rule.Weight;
                }
            }
            return deal;
        }

        public DailyDealRule GetCardOfTheDayDeal(MetaCardRule cardOfTheDayRule)
        {
            foreach (DailyDealRule deal in this.PossibleDailyDeals)
            {
                if ((deal.Type == DailyDealType.CardOfTheDay) && deal.DealCardRarity == cardOfTheDayRule.Rarity)
                {
                    return deal;
                }
            }
            return null;
        }
    }
}
