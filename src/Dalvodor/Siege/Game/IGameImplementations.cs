using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// What the game's cards do: set up each deck card's stats, and play one at a point.
	/// </summary>
	public interface IGameCardImplementation
	{
		void InitializeForCard(GameSimulationContext context, int playerIndex, CardRule cardRule, int cardLevel);
		void PlayCard(GameSimulationContext context, int playerIndex, int cardId, Vector2Fixed position);
	}

	/// <summary>
	/// What the game's runes do: prepare a player's rune, and fire it.
	/// </summary>
	public interface IGameRuneImplementation
	{
		void InitializeForRune(GameSimulationContext context, int playerIndex, int runeId, int runeLevel);
		bool ActivateRune(GameSimulationContext context, int playerIndex, int runeId, int runeLevel);
	}
}
