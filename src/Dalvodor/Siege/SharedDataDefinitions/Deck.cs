/*
 * Holds a deck's spell and troop card ids and answers membership, replacement and average mana
 * cost questions. Each swap runs its matching check first: a new card already in that array is
 * refused, and the index must be below the array's length; only then is the slot overwritten.
 * AverageMana looks up every id in the battle ruleset and averages the costs it finds.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public class Deck
	{
		public Deck() { }

		public int[] SpellCards { get; set; }
		public int[] TroopCards { get; set; }
		
		/// <summary>
		/// Any type other than Spell or Troop returns false without looking at either array.
		/// </summary>
		public bool ContainsCard(int card, CardType type)
		{
			if (type == CardType.Spell)
			{
				for (int i = 0; i < SpellCards.Length; i++)
				{
					if (SpellCards[i] == card)
						return true;
				}
			}
			else if (type == CardType.Troop)
			{
				for (int i = 0; i < TroopCards.Length; i++)
				{
					if (TroopCards[i] == card)
						return true;
				}
			}

			return false;
		}

		public bool CanSwapCardForCard(int newCard, int cardIndex)
		{
			for (int i = 0; i < SpellCards.Length; i++)
			{
				if (SpellCards[i] == newCard)
					return false;
			}

			return (cardIndex < SpellCards.Length);
		}

		public bool SwapCardForCard(int newCard, int cardIndex)
		{
			if (!this.CanSwapCardForCard(newCard, cardIndex))
			{
				return false;
			}

			this.SpellCards[cardIndex] = newCard;
			return true;
		}

		public bool CanSwapTroop(int troopCard, int troopIndex)
		{
			for (int i = 0; i < TroopCards.Length; i++)
			{
				if (TroopCards[i] == troopCard)
					return false;
			}

			return (troopIndex < TroopCards.Length);
		}

		public bool SwapTroop(int troopCard, int troopIndex)
		{
			if (!this.CanSwapTroop(troopCard,troopIndex))
			{
				return false;
			}

			this.TroopCards[troopIndex] = troopCard;
			return true;
		}

        public float AverageMana(BattleRuleset rules)
        {
            float mana = 0;
            int count = 0;

            foreach(int cardId in TroopCards)
            {
                CardRule rule = rules.GetCardRule(cardId);
                if (rule != null)
                {
                    mana += rule.ManaCost;
                    ++count;
                }
            }

            foreach(int cardId in SpellCards)
            {
                CardRule rule = rules.GetCardRule(cardId);
                if (rule != null)
                {
                    mana += rule.ManaCost;
                    ++count;
                }
            }

            // Ids with no rule are left out of both sum and count, so costs 3 and 5 plus one
            // unknown id give 8 / 2 = 4; if no rule is found, 0f / 0 yields NaN.
            return mana / count;
        }
	}
}
