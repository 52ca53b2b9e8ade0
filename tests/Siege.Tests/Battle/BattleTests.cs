/*
 * Runs whole and partial battles without a view. A test schedules card plays with Play(player,
 * card, frame) or places units with Spawn, then advances the lockstep simulation with Run(frames).
 * Afterwards it reads the shared battle.Context for towers, winner, destruction points, simulation
 * hash and unit life. Frames are 50 ms apart: a 1000 ms match or effect lasts 20 frames.
 */
using System.Collections.Generic;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Battle
{
	public class BattleTests
	{
		/// <summary>
		/// Builds one fixed battle with constructor argument 11. Player 0 plays a Swordsman every
		/// 60 frames from 0 to 1440, which is 25 plays. Player 1 plays a Swordsman at frame 200 and
		/// an Archer at archerFrame. Only archerFrame varies, so a single action can be shifted by
		/// one frame.
		/// </summary>
		static HeadlessBattle Scripted(int archerFrame)
		{
			var battle = new HeadlessBattle(11);
			for (int frame = 0; frame < 1500; frame += 60) {
				battle.Play(0, CardId.Swordsman, frame);
			}
			battle.Play(1, CardId.Swordsman, 200);
			battle.Play(1, CardId.Archer, archerFrame);
			return battle;
		}

		[Fact]
		public void CardsForBothSidesFightUntilATowerAndThenTheCastleFall()
		{
			var battle = Scripted(400);
			var spawned = new List<Unit>();
			// Subscribing after Scripted still sees every unit, because the plays are only
			// scheduled and units appear during Run.
			battle.Context.unitFactory.OnUnitSpawned += spawned.Add;
			long towerFellAt = -1;
			while (!battle.Context.gameComplete) {
				battle.Run(1);
				// Records the first frame at which the blue side has fewer than two towers. The
				// range check then requires that frame to come after frame 0 and before the frame
				// that ends the game.
				if (towerFellAt < 0 && battle.Context.blueTowerCount < 2) {
					towerFellAt = battle.Context.lockstepSimulation.SimulationFrame;
				}
			}
			Assert.InRange(towerFellAt, 1, battle.Context.lockstepSimulation.SimulationFrame - 1);
			Assert.False(battle.Context.blueCastleUnit.Alive);
			Assert.True(battle.Completed);
			Assert.Equal(WinningPlayer.Player0, battle.Context.winner);
			Assert.Equal(new[] { 3, 0 }, battle.Context.playerDestructionPoints);
			Assert.Contains(spawned, unit => unit.playerIndex == 1 && !unit.Alive);
			Assert.Contains(spawned, unit => unit.playerIndex == 0 && !unit.Alive);
		}

		[Fact]
		public void TheSameSeedAndActionsGiveTheSameBattleAndAMovedActionAnother()
		{
			// The three battles have identical scripts except the Archer frame, and each runs 3600
			// frames. Equal hashes show that the run is repeatable; the differing hash shows that
			// moving one action by one frame changes the outcome.
			var first = Scripted(400);
			var again = Scripted(400);
			var moved = Scripted(401);
			foreach (var battle in new[] { first, again, moved }) {
				battle.Run(3600);
			}
			Assert.Equal(first.Context.simulationManager.SimulationHash, again.Context.simulationManager.SimulationHash);
			Assert.Equal(first.Context.winner, again.Context.winner);
			Assert.NotEqual(first.Context.simulationManager.SimulationHash, moved.Context.simulationManager.SimulationHash);
		}

		[Fact]
		public void WhenTimeRunsOutTheMostDestructionPointsWin()
		{
			var battle = new HeadlessBattle();
			// MatchDuration is in milliseconds: 1000 ms ends the match at frame 20. The assertion
			// below expects the simulation to stop there even though Run asks for 100 frames.
			battle.Context.ruleset.MatchRuleset.MatchDuration = 1000;
			var tower = battle.Context.redBackTowerUnit;
			// Destroying the red back tower before the first frame leaves red one tower, so player
			// 1 must win when time runs out.
			tower.unitLife.TakeDamage(tower, tower.unitLife.currentLife);
			battle.Run(100);
			Assert.Equal(20, battle.Context.lockstepSimulation.SimulationFrame);
			Assert.Equal(1, battle.Context.redTowerCount);
			Assert.Equal(WinningPlayer.Player1, battle.Context.winner);
		}

		[Fact]
		public void AUnitStrikesOnlyWhatIsInItsRange()
		{
			var battle = new HeadlessBattle();
			var tower = battle.Context.redBackTowerUnit;
			// Only the search radius is widened, so the tower can pick the swordsman as its target
			// while its striking range stays as it was.
			tower.unitStatsModifier.targetSearchStat.targetSearchRadius = new LongModifier(40000);
			// Just past the tower's range (14000 to the target's edge), held in place.
			var swordsman = battle.Spawn(1, UnitId.Swordsman, tower.Position.X, tower.Position.Y + 15000);
			// The stun keeps the swordsman from walking into range on its own during the 100
			// frames.
			swordsman.AddEffect(new StunEffect() { millisecondsTillEffectExpires = 60000 });
			battle.Run(100);
			Assert.Same(swordsman, tower.unitAttack.currentTarget);
			Assert.Equal(swordsman.unitStatsModifier.lifeStat.maxHealth.Value, swordsman.unitLife.currentLife);
			// Moved to 11000 from the tower, inside its range, the swordsman must be hurt within
			// 40 frames.
			swordsman.Position = tower.Position + new Vector2Fixed(0, 11000);
			battle.Run(40);
			Assert.True(swordsman.unitLife.currentLife < swordsman.unitStatsModifier.lifeStat.maxHealth.Value);
		}

		[Fact]
		public void SplashHitsOnlyTheOtherSideWithinItsRadius()
		{
			var battle = new HeadlessBattle();
			var minotaur = battle.Spawn(0, UnitId.Minotaur, 0, -10000);
			var target = battle.Spawn(1, UnitId.KingdomTower, 0, 0);
			var near = battle.Spawn(1, UnitId.KingdomTower, 4000, 0);
			var far = battle.Spawn(1, UnitId.KingdomTower, 9000, 0);
			var own = battle.Spawn(0, UnitId.KingdomTower, -4000, 0);
			// Damage is applied directly, without running a frame. The tower at 4000 lies inside
			// the splash, the one at 9000 lies outside it, and player 0's own tower at -4000 is
			// spared. Each tower that is hit loses exactly damageVsBuilding.
			minotaur.unitDamage.ApplyDamage(0, minotaur, target);
			long full = target.unitStatsModifier.lifeStat.maxHealth.Value;
			long hit = full - minotaur.unitStatsModifier.damageStat.damageVsBuilding.Value;
			Assert.Equal(new[] { hit, hit, full, full }, new[] { target.unitLife.currentLife, near.unitLife.currentLife, far.unitLife.currentLife, own.unitLife.currentLife });
		}

		[Fact]
		public void AnEffectEndsWhenItsTimeRunsOut()
		{
			var battle = new HeadlessBattle();
			var swordsman = battle.Spawn(0, UnitId.Swordsman, 0, -20000);
			// Multipliers are per mille: 500 on top of the base 1000 gives 1500, and move speed
			// 5000 becomes 7500. 1000 ms is 20 frames, so the effect still holds after 19 frames
			// and is gone after the 20th, with both values back to base.
			swordsman.AddEffect(new BerserkUnitEffect() { millisecondsTillEffectExpires = 1000, damageMultiplierIncrease = 500, moveSpeedMultiplierIncrease = 500 });
			battle.Run(19);
			Assert.Equal(1500, swordsman.unitLife.currentDamageMultiplier);
			Assert.Equal(7500, swordsman.unitStatsModifier.moveStat.moveSpeed.Value);
			battle.Run(1);
			Assert.Empty(swordsman.GetUnitEffects<BerserkUnitEffect>());
			Assert.Equal(1000, swordsman.unitLife.currentDamageMultiplier);
			Assert.Equal(5000, swordsman.unitStatsModifier.moveStat.moveSpeed.Value);
		}
	}
}
