using Dalvodor.Lockstep.Simulation;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// Each player's mana in milli-mana: it starts at StartingMana, grows one per
	/// MillisecondsPerMana of battle time up to MaximumMana, and pays for cards and runes.
	/// </summary>
	public class ManaManager : ILockstepSimulant
	{
		private readonly long[] milliMana;

		public ManaManager(GameSimulationContext context, int players)
		{
			milliMana = new long[players];
			for (int i = 0; i < players; i++) {
				milliMana[i] = GameConstants.StartingMana * 1000L;
			}
			context.lockstepSimulation.AddSimulant(this);
		}

		public bool SimulationActive { get { return true; } }

		public long GetMilliMana(int playerIndex)
		{
			return milliMana[playerIndex];
		}

		/// <summary>
		/// Takes the cost in whole mana, or refuses and takes nothing when the player has less.
		/// </summary>
		public bool SpendMana(int playerIndex, int cost)
		{
			if (milliMana[playerIndex] < cost * 1000L) {
				return false;
			}
			milliMana[playerIndex] -= cost * 1000L;
			return true;
		}

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			for (int i = 0; i < milliMana.Length; i++) {
				milliMana[i] = System.Math.Min(GameConstants.MaximumMana * 1000L, milliMana[i] + elapsedMilliseconds * 1000 / GameConstants.MillisecondsPerMana);
			}
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			foreach (long mana in milliMana) {
				hashValue = Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(mana, hashValue);
			}
			return hashValue;
		}
	}

	/// <summary>
	/// A player's kingdom bonus time. Its behaviour comes with the card and rune work.
	/// </summary>
	public class KingdomBonusFrameHandler
	{
		public void ExtendKingdomBonus(int milliseconds)
		{
		}
	}
}
