using System;
using Dalvodor.Lockstep.AvoidanceSystem;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Randomization;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.SpatialSystem;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Siege.Simulation;

namespace Dalvodor.Siege.Game
{
	/// <summary>
	/// The state of one battle's simulation. The coordinator sets the rules, the players, the log
	/// and the visualizer factories, then InitializeSimulationContext builds the rest: red (player
	/// 0) and blue (player 1) castles and towers, the per-match objects, and the lockstep core.
	/// </summary>
	public class GameSimulationContext
	{
		public BattleRuleset ruleset;
		public Dalvodor.Siege.SharedDataDefinitions.PlayerProfile[] playerProfiles = new Dalvodor.Siege.SharedDataDefinitions.PlayerProfile[2];
		public int boostedCard;
		public ILog log;
		public IUnitVisualizerFactory unitVisualizerFactory;
		public IProjectileVisualizerFactory projectileVisualizerFactory;
		public ISpellVisualizerFactory spellVisualizerFactory;
		public ICommandQueue commandQueue;
		public INetworkMessenger networkMessenger;

		public LockstepSimulation lockstepSimulation;
		public SimulationManager simulationManager;
		public SpatialPartition spatialPartition;
		public MersenneTwister randomSystem;
		public AvoidanceAgentParameters avoidanceAgentParameters;

		public UnitFactory unitFactory;
		public CardFactory cardFactory;
		public RuneFactory runeFactory;
		public DeckDealer deckDealer;
		public ManaManager manaManager;
		public KingdomBonusFrameHandler[] kingdomBonusFrameHandlers;
		public TargetSearchLimiter targetSearchLimiter;
		public ProjectileFactory projectileFactory;

		public Unit redCastleUnit;
		public Unit blueCastleUnit;
		public Unit redBackTowerUnit;
		public Unit redForeTowerUnit;
		public Unit blueBackTowerUnit;
		public Unit blueForeTowerUnit;
		public int redTowerCount;
		public int blueTowerCount;

		public bool gameRunning;
		public bool gameComplete;
		public WinningPlayer winner;
		public BattleCompletedReason completedReason;
		public int[] playerDestructionPoints;

		private IGameCardImplementation cardImplementation;
		private Action onCompleted;
		private Action<int, int> onEmote;

		/// <summary>
		/// Builds the battle from the seed; commands from the given number of players drive its
		/// turns (see SimulationManager). It starts stopped: set gameRunning when the gates open.
		/// </summary>
		public void InitializeSimulationContext(INetworkMessenger networkMessenger, int numberOfPlayers, int commandTurnDelay, uint gameSeed, Action onCompleted, Action<int, int> onEmote)
		{
			this.networkMessenger = networkMessenger;
			this.onCompleted = onCompleted;
			this.onEmote = onEmote;
			lockstepSimulation = new LockstepSimulation();
			randomSystem = new MersenneTwister(gameSeed);
			spatialPartition = new SpatialPartition();
			avoidanceAgentParameters = new AvoidanceAgentParameters();
			simulationManager = new SimulationManager(this, numberOfPlayers, commandTurnDelay);
			targetSearchLimiter = new TargetSearchLimiter(this);
			projectileFactory = new ProjectileFactory(this);
			manaManager = new ManaManager(this, numberOfPlayers);
			kingdomBonusFrameHandlers = new KingdomBonusFrameHandler[numberOfPlayers];
			for (int i = 0; i < numberOfPlayers; i++) {
				kingdomBonusFrameHandlers[i] = new KingdomBonusFrameHandler(this, i);
			}
			playerDestructionPoints = new int[numberOfPlayers];
			winner = WinningPlayer.Draw;

			unitFactory = new UnitFactory();
			unitFactory.Initialize(this);
			MatchRuleset match = ruleset.MatchRuleset;
			redCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, match.CastleUnit, GameConstants.redCastlePosition);
			blueCastleUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, match.CastleUnit, GameConstants.blueCastlePosition);
			redBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, match.TowerUnit, GameConstants.redBackTowerPosition);
			redForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(0, match.TowerUnit, GameConstants.redForeTowerPosition);
			blueBackTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, match.TowerUnit, -GameConstants.redBackTowerPosition);
			blueForeTowerUnit = unitFactory.SpawnUnitOnFieldUnrestricted(1, match.TowerUnit, -GameConstants.redForeTowerPosition);
			redTowerCount = blueTowerCount = 2;

			cardImplementation = new SiegeCardImplementation();
			cardFactory = new CardFactory();
			cardFactory.Initialize(this, cardImplementation);
			deckDealer = new DeckDealer();
			deckDealer.Initialize(this);
			runeFactory = new RuneFactory();
			runeFactory.Initialize(this, new SiegeRuneImplementation());
			unitFactory.LoadRequiredUnits();
		}

		/// <summary>
		/// Carries out one player action on its frame. A card the player cannot pay for is refused.
		/// </summary>
		public void ApplyGameAction(GameAction action)
		{
			switch (action.actionType) {
				case ActionType.PlayCard: {
					CardStat cardStat = cardFactory.GetCardStat(action.playerId, action.actionId);
					if (cardStat == null || !manaManager.SpendMana(action.playerId, cardStat.manaCost)) {
						return;
					}
					cardImplementation.PlayCard(this, action.playerId, action.actionId, new Vector2Fixed(action.actionPositionX, action.actionPositionY));
					break;
				}
				case ActionType.PlayRune:
					runeFactory.PlayRune(action.playerId);
					break;
				case ActionType.PlayEmote:
					ShowPlayerEmote(action.playerId, action.actionId);
					break;
				case ActionType.SetBoostedCard:
					boostedCard = action.actionId;
					for (int i = 0; i < playerProfiles.Length; i++) {
						cardFactory.GenerateTroopStats(i);
						cardFactory.GenerateSpellStats(i);
					}
					deckDealer.CardLevelsChanged();
					break;
			}
		}

		/// <summary>
		/// A fallen tower lowers its side's count and scores a point for the other player; a fallen
		/// castle scores itself and every tower still standing beside it. Units aiming at the dead
		/// unit are told.
		/// </summary>
		public void UnitDied(Unit unit)
		{
			int other = 1 - unit.playerIndex;
			if (unit == redBackTowerUnit || unit == redForeTowerUnit) {
				redTowerCount--;
				playerDestructionPoints[other]++;
			} else if (unit == blueBackTowerUnit || unit == blueForeTowerUnit) {
				blueTowerCount--;
				playerDestructionPoints[other]++;
			} else if (unit == redCastleUnit) {
				playerDestructionPoints[other] += 1 + redTowerCount;
			} else if (unit == blueCastleUnit) {
				playerDestructionPoints[other] += 1 + blueTowerCount;
			}
			lockstepSimulation.Process(simulant => {
				Unit attacker = simulant as Unit;
				if (attacker != null && attacker.unitAttack != null && attacker.unitAttack.currentTarget == unit) {
					attacker.unitAttack.UnitDied(attacker, unit);
				}
			});
		}

		/// <summary>
		/// After each frame: a fallen castle ends the battle (both at once is a draw); so does the
		/// match time running out, won by the player with more destruction points.
		/// </summary>
		public void FrameSimulated()
		{
			bool redFallen = !redCastleUnit.Alive, blueFallen = !blueCastleUnit.Alive;
			if (redFallen || blueFallen) {
				winner = redFallen && blueFallen ? WinningPlayer.Draw : (redFallen ? WinningPlayer.Player1 : WinningPlayer.Player0);
				EndGameSimulation(BattleCompletedReason.GameComplete);
			} else if (lockstepSimulation.SimulationFrame * LockstepSimulation.FrameMilliseconds >= ruleset.MatchRuleset.MatchDuration) {
				EndGameSimulation(BattleCompletedReason.GameComplete);
			}
		}

		/// <summary>
		/// Stops the battle. Unless a castle fell, the player with more destruction points wins.
		/// The winning side's units celebrate and the coordinator is told.
		/// </summary>
		public void EndGameSimulation(BattleCompletedReason reason)
		{
			if (gameComplete) {
				return;
			}
			if (redCastleUnit.Alive && blueCastleUnit.Alive) {
				int difference = playerDestructionPoints[0] - playerDestructionPoints[1];
				winner = difference > 0 ? WinningPlayer.Player0 : (difference < 0 ? WinningPlayer.Player1 : WinningPlayer.Draw);
			}
			gameRunning = false;
			gameComplete = true;
			completedReason = reason;
			lockstepSimulation.Process(simulant => {
				Unit unit = simulant as Unit;
				if (unit != null && unit.unitVisualizer != null) {
					unit.unitVisualizer.PlayCelebration((unit.playerIndex == 0 && winner == WinningPlayer.Player0) || (unit.playerIndex == 1 && winner == WinningPlayer.Player1));
				}
			});
			if (onCompleted != null) {
				onCompleted();
			}
		}

		public void ShowPlayerEmote(int playerIndex, int emoteIndex)
		{
			if (onEmote != null) {
				onEmote(playerIndex, emoteIndex);
			}
		}
	}
}
