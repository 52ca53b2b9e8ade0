/*
 * Keeps each player's card stats by card id, in two dictionaries indexed by player. Initialize
 * stores the context and the card implementation, then passes every troop and spell card of each
 * profile's active deck to the implementation, along with its rule and effective level. Stats
 * enter the store through SetCardStat and are read with GetCardStat.
 */
using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Each player's card stats by card id, built by the card implementation from the deck's cards
	/// at their levels (the boosted card two levels up).
	/// </summary>
	public class CardFactory
	{
		private GameSimulationContext gameSimulationContext;
		private IGameCardImplementation cardImplementation;
		/// <summary>
		/// One map per player index, and there are exactly two.
		/// </summary>
		private readonly Dictionary<int, CardStat>[] cardStats = { new Dictionary<int, CardStat>(), new Dictionary<int, CardStat>() };

		public void Initialize(GameSimulationContext gameSimulationContext, IGameCardImplementation cardImplementation)
		{
			this.gameSimulationContext = gameSimulationContext;
			this.cardImplementation = cardImplementation;
			// Troops are generated before spells for each player, one player after the other.
			for (int i = 0; i < gameSimulationContext.playerProfiles.Length; i++) {
				GenerateTroopStats(i);
				GenerateSpellStats(i);
			}
		}

		public void SetCardStat(int playerIndex, CardId cardId, CardStat cardStat)
		{
			// Replaces any stat already stored for that card and player.
			cardStats[playerIndex][(int)cardId] = cardStat;
		}

		public CardStat GetCardStat(int playerIndex, int cardId)
		{
			CardStat cardStat;
			// A card with no stored stat yields null rather than an exception.
			cardStats[playerIndex].TryGetValue(cardId, out cardStat);
			return cardStat;
		}

		public void GenerateTroopStats(int playerIndex)
		{
			Generate(playerIndex, gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.TroopCards);
		}

		public void GenerateSpellStats(int playerIndex)
		{
			Generate(playerIndex, gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.SpellCards);
		}

		private void Generate(int playerIndex, PublicCard[] cards)
		{
			foreach (var card in cards) {
				CardRule cardRule = gameSimulationContext.ruleset.GetCardRule(card.CardId);
				// Example: a level 5 card that is the match's boosted card is built at level 7.
				int level = card.Level + (gameSimulationContext.boostedCard == card.CardId ? 2 : 0);
				cardImplementation.InitializeForCard(gameSimulationContext, playerIndex, cardRule, level);
			}
		}
	}
}
