using System.Collections.Generic;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Deals each player's hand from the active deck: its troop cards, then its spell cards, each
	/// with the stats it plays with now. A change of card levels (a rune, the boosted card) deals
	/// the hand again.
	/// </summary>
	public class DeckDealer
	{
		private GameSimulationContext gameSimulationContext;
		private List<CardStat>[] hands;

		public void Initialize(GameSimulationContext gameSimulationContext)
		{
			this.gameSimulationContext = gameSimulationContext;
			Deal();
		}

		public List<CardStat> GetHand(int playerIndex)
		{
			return hands[playerIndex];
		}

		public void CardLevelsChanged()
		{
			Deal();
		}

		private void Deal()
		{
			hands = new List<CardStat>[gameSimulationContext.playerProfiles.Length];
			for (int i = 0; i < hands.Length; i++) {
				PublicDeck deck = gameSimulationContext.playerProfiles[i].ActiveDeck;
				hands[i] = new List<CardStat>();
				foreach (PublicCard card in deck.TroopCards) {
					hands[i].Add(gameSimulationContext.cardFactory.GetCardStat(i, card.CardId));
				}
				foreach (PublicCard card in deck.SpellCards) {
					hands[i].Add(gameSimulationContext.cardFactory.GetCardStat(i, card.CardId));
				}
			}
		}
	}
}
