using System.Collections.Generic;
using System.Linq;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Deals each player's hand from the deck. Its behaviour comes with the card work.
	/// </summary>
	public class DeckDealer
	{
		// The cards each player holds, by card id: the deck's troops and spells.
		private List<int>[] hands;

		public void Initialize(GameSimulationContext gameSimulationContext)
		{
			hands = gameSimulationContext.playerProfiles.Select(profile => profile.ActiveDeck.TroopCards.Concat(profile.ActiveDeck.SpellCards).Select(card => card.CardId).ToList()).ToArray();
		}

		public List<int> GetHand(int playerIndex)
		{
			return hands[playerIndex];
		}

		public void CardLevelsChanged()
		{
		}
	}
}
