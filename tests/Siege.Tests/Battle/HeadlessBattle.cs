using System.Collections.Generic;
using System.Linq;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.SharedDataDefinitions;
using UnityEngine;

namespace Siege.Tests.Battle
{
	/// <summary>
	/// A battle run without a coordinator: two players from the starting hand, the game's own unit
	/// visualizers, and each turn's commands handed to the simulation manager as the coordinator
	/// hands them: each player's command for the turn, with that player's actions.
	/// </summary>
	public sealed class HeadlessBattle
	{
		public readonly GameSimulationContext Context = new GameSimulationContext();
		public bool Completed;
		readonly List<GameAction> actions = new List<GameAction>();

		public HeadlessBattle(uint seed = 7, int runeId = 0, int kingdom = 0)
		{
			EngineLoop.Reset();
			var battle = Rules.Battle();
			battle.FillOutRuleStats();
			var hand = Rules.Meta().StartingHand;
			Context.ruleset = battle;
			for (int i = 0; i < 2; i++) {
				Context.playerProfiles[i] = new PlayerProfile() {
					CurrentKingdom = kingdom,
					ActiveDeck = new PublicDeck() {
						TroopCards = hand.TroopCards.Select(id => new PublicCard() { CardId = id }).ToArray(),
						SpellCards = hand.SpellCards.Select(id => new PublicCard() { CardId = id }).ToArray(),
						RuneId = runeId
					}
				};
			}
			Context.unitVisualizerFactory = new GameObject("Units").AddComponent<UnitVisualizerFactory>();
			Context.InitializeSimulationContext(new SideBySideNetworkMessenger(), 2, 0, seed, () => Completed = true, null);
			Context.gameRunning = true;
		}

		public void Play(int player, CardId card, int frame, long x = 0, long y = 0)
		{
			actions.Add(new GameAction() { playerId = player, actionId = (int)card, actionType = ActionType.PlayCard, targetSimulationFrame = frame, actionPositionX = x, actionPositionY = y, actionNumber = actions.Count });
		}

		public void PlayRune(int player, int frame)
		{
			actions.Add(new GameAction() { playerId = player, actionType = ActionType.PlayRune, targetSimulationFrame = frame, actionNumber = actions.Count });
		}

		public Unit Spawn(int player, UnitId unit, long x, long y)
		{
			Context.unitFactory.AddUnitStat((int)unit, player, 0, 0);
			return Context.unitFactory.SpawnUnitOnFieldUnrestricted(player, (int)unit, new Dalvodor.Lockstep.Math.Vector2Fixed(x, y));
		}

		/// <summary>
		/// Runs up to the given number of frames, stopping early when the battle ends.
		/// </summary>
		public void Run(int frames)
		{
			for (int i = 0; i < frames && !Context.gameComplete; i++) {
				int turn = Context.simulationManager.LockStepTurnID;
				for (int player = 0; player < 2; player++) {
					var command = new ComboCommand();
					command.gameActions.AddRange(actions.Where(action => action.playerId == player && action.targetSimulationFrame == turn));
					Context.simulationManager.OtherPlayerSentCommand(command, player, turn);
				}
				Context.simulationManager.AdvanceFrame();
			}
		}

	}
}
