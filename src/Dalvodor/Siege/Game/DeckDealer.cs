namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Deals each player's hand from the deck. Its behaviour comes with the card work.
	/// </summary>
	public class DeckDealer
	{
		public void Initialize(GameSimulationContext gameSimulationContext)
		{
		}

		public void CardLevelsChanged()
		{
		}
	}
}
