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

		/// <summary>
		/// Mana given back or gained besides the growth with time, up to the maximum.
		/// </summary>
		public void AddMilliMana(int playerIndex, long amount)
		{
			milliMana[playerIndex] = System.Math.Min(GameConstants.MaximumMana * 1000L, milliMana[playerIndex] + amount);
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
	/// A player's kingdom bonus: from the start of the battle, for the "bonusDuration" of the
	/// player's kingdom rule, mana grows faster by its "manaRateIncrease" (per-mille). A kingdom
	/// whose rule names neither gives no bonus.
	/// </summary>
	public class KingdomBonusFrameHandler : ILockstepSimulant
	{
		private readonly GameSimulationContext context;
		private readonly int playerIndex;
		private readonly long manaRateIncrease;
		private long bonusRemaining;
		// The part of a milli-mana not yet given, kept so the whole bonus arrives.
		private long bonusRemainder;

		public KingdomBonusFrameHandler(GameSimulationContext context, int playerIndex)
		{
			this.context = context;
			this.playerIndex = playerIndex;
			var stats = context.ruleset.GetKingdomRule((Dalvodor.Siege.SharedDataDefinitions.KingdomId)context.playerProfiles[playerIndex].CurrentKingdom).Stats;
			int value;
			bonusRemaining = stats.TryGetValue("bonusDuration", out value) ? value : 0;
			manaRateIncrease = stats.TryGetValue("manaRateIncrease", out value) ? value : 0;
			context.lockstepSimulation.AddSimulant(this);
		}

		public bool SimulationActive { get { return true; } }

		public void ExtendKingdomBonus(int milliseconds)
		{
			bonusRemaining += milliseconds;
		}

		public void SimulationUpdate(long elapsedMilliseconds)
		{
			if (bonusRemaining <= 0) {
				return;
			}
			bonusRemaining -= elapsedMilliseconds;
			bonusRemainder += elapsedMilliseconds * manaRateIncrease;
			context.manaManager.AddMilliMana(playerIndex, bonusRemainder / GameConstants.MillisecondsPerMana);
			bonusRemainder %= GameConstants.MillisecondsPerMana;
		}

		public ulong ContributeToHash(ulong hashValue)
		{
			return Dalvodor.Lockstep.Math.FNVIncrementalHash.CalculateIncrementalHash(bonusRemaining, hashValue);
		}
	}
}
