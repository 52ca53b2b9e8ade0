using System.Linq;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// What others see of a player and what a battle needs of each side: name, level, kingdom and
    /// the active deck with each card's level.
    /// </summary>
    public class PlayerProfile
    {
        public PlayerProfile() { }

        public PlayerProfile(MetaRuleset metaRules, Player player)
        {
            DisplayName = player.DisplayName;
            Level = player.PlayerProgress.Level;
            CurrentKingdom = (int)player.CurrentKingdom;
            var deck = player.Decks[player.CurrentDeck];
            ActiveDeck = new PublicDeck()
            {
                TroopCards = deck.TroopCards.Select(cardId => PublicCardFor(player, cardId)).ToArray(),
                SpellCards = deck.SpellCards.Select(cardId => PublicCardFor(player, cardId)).ToArray()
            };
        }

        public string DisplayName { get; set; }
        public int Level { get; set; }
        /// <summary>
        /// A KingdomId value; the battle picks the kingdom's scene by number.
        /// </summary>
        public int CurrentKingdom { get; set; }
        public PublicDeck ActiveDeck { get; set; }

        private static PublicCard PublicCardFor(Player player, int cardId)
        {
            var card = player.GetCardById(cardId, false);
            return new PublicCard() { CardId = cardId, Level = card == null ? 0 : card.Level };
        }
    }

    /// <summary>
    /// A deck as a battle plays it: the cards with their levels and the rune taken along. The
    /// Boosted flags mark a rune's temporary level raise of the troops or spells.
    /// </summary>
    public class PublicDeck
    {
        public PublicDeck() { }

        public PublicCard[] TroopCards { get; set; }
        public PublicCard[] SpellCards { get; set; }
        public int RuneId { get; set; }
        public int RuneLevel { get; set; }
        public bool TroopsBoosted { get; set; }
        public bool SpellsBoosted { get; set; }
    }

    public class PublicCard
    {
        public PublicCard() { }

        public int CardId { get; set; }
        public int Level { get; set; }
    }
}
