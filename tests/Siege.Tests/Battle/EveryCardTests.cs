/*
 * Plays every playable card of the rules in a HeadlessBattle, and checks some titans' special
 * behaviour, each against its own rule or stat values. Units are held with a ten-minute intrinsic
 * stun, so only the card or titan under test changes them. State turns a unit into one string, so
 * any change of life, place, armour, multipliers, speed, maximum health or effect count shows up
 * as a different string.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Battle
{
	public class EveryCardTests
	{
		static void Stun(Unit unit) { unit.AddIntrinsicEffect(new StunEffect() { millisecondsTillEffectExpires = 600000 }); }

		static string State(Unit unit)
		{
			// The values are joined with spaces; two snapshots are equal only if none of these
			// values changed.
			return string.Join(" ", unit.Alive, unit.unitLife.currentLife, unit.Position.X, unit.Position.Y, unit.unitLife.currentArmor, unit.unitLife.currentDamageMultiplier,
				unit.unitStatsModifier.moveStat.moveSpeed.Value, unit.unitStatsModifier.lifeStat.maxHealth.Value, unit.GetUnitEffects<IUnitEffect>().Count);
		}

		/// <summary>
		/// Each card of the rules, played by a player who holds them all, beside a hurt own troop and
		/// an enemy one: a unit card puts a unit of its unit id on the field, a spell changes one of
		/// them (health, armour, damage, speed, position, effects) or where castle troops come out.
		/// </summary>
		[Fact]
		public void EveryCardOfTheRulesPlaysAsItsStatsSay()
		{
			var meta = Siege.Tests.SharedDataDefinitions.Rules.Meta();
			// Only cards that meta marks playable are tried. The same list also becomes player 0's
			// deck, so every card gets a generated stat.
			var cards = Siege.Tests.SharedDataDefinitions.Rules.Battle().Cards.Where(card => meta.IsCardPlayable((int)card.CardId)).ToList();
			foreach (var rule in cards) {
				var battle = new HeadlessBattle();
				var context = battle.Context;
				context.playerProfiles[0].ActiveDeck.SpellCards = cards.Select(card => new PublicCard() { CardId = (int)card.CardId }).ToArray();
				// Rebuilds player 0's card stats from the deck just set, before anything is
				// played.
				context.cardFactory.GenerateSpellStats(0);
				var spawned = new List<Unit>();
				var landed = new List<long>();
				// landed holds each spawn's distance from the play point (0, -20000). The handler
				// is attached before own and enemy are spawned, so their two entries come first
				// and are skipped below.
				context.unitFactory.OnUnitSpawned += unit => { spawned.Add(unit); landed.Add((unit.Position - new Vector2Fixed(0, -20000)).Length); };
				var own = battle.Spawn(0, UnitId.Swordsman, -1200, -20000);
				var enemy = battle.Spawn(1, UnitId.Swordsman, 1200, -20000);
				// Hurting the own swordsman by 100000 lets a heal show as a change; the 10000
				// milli-mana added below pays for the card.
				own.unitLife.TakeDamage(own, 100000);
				Stun(own);
				Stun(enemy);
				// The snapshot also holds the Y of player 0's next spawn position, so a card that
				// only moves where castle troops appear still counts as a change.
				string before = State(own) + State(enemy) + context.unitFactory.GetNextUnitSpawnPosition(0, 2).Y;
				context.manaManager.AddMilliMana(0, 10000);
				battle.Play(0, rule.CardId, 0, 0, -20000);
				battle.Run(60);
				// SpawnsUnit 0 marks a spell. Any other value requires a player 0 unit with that
				// id, and a multi-unit drop must land every unit within spellRadius of the play
				// point.
				if (rule.SpawnsUnit != 0) {
					Assert.True(spawned.Any(unit => unit.playerIndex == 0 && unit.unitStatsModifier.unitStats.unitId == rule.SpawnsUnit), rule.CardId + " puts no unit " + rule.SpawnsUnit + " on the field");
					if (context.cardFactory.GetCardStat(0, (int)rule.CardId) is SpawnMultiUnitsCardStat drop) {
						Assert.True(landed.Skip(2).All(distance => distance <= drop.spellRadius), rule.CardId + " lands units outside its radius");
					}
				} else {
					Assert.True(before != State(own) + State(enemy) + context.unitFactory.GetNextUnitSpawnPosition(0, 2).Y, rule.CardId + " changes nothing");
				}
			}
		}

		[Fact]
		public void TheValkyrieLandsAmongEnoughEnemiesBuffingItsOwnAndTakesOffWhenTheyAreGone()
		{
			var battle = new HeadlessBattle();
			var valkyrie = battle.Spawn(0, UnitId.Valkyrie, 0, 0);
			var own = battle.Spawn(0, UnitId.Swordsman, 2000, 0);
			var stat = (ValkyrieStat)valkyrie.unitStatsModifier.unitStats.titanStat;
			var enemies = new List<Unit>();
			// Enemies are added one at a time. Before the last one is added, the valkyrie must
			// still be flying after 40 frames, with one fewer than minTargetsForLanding present.
			// The enemies are damage-immune and stunned, so their number stays fixed.
			for (int i = 0; i < stat.minTargetsForLanding; i++) {
				if (i == stat.minTargetsForLanding - 1) {
					battle.Run(40);
					Assert.True(valkyrie.isFlying);
				}
				enemies.Add(battle.Spawn(1, UnitId.Swordsman, -2000 - 1000 * i, 0));
				enemies[i].unitLife.SetDamageImmune();
				Stun(enemies[i]);
			}
			Stun(own);
			// Waits 21 frames plus the landing windup and duration in frames. Once down, the
			// valkyrie raises its own and the nearby swordsman's damage multiplier to 1000 +
			// damageMultiplierIncrease.
			battle.Run(21 + (int)(stat.flightLandWindup + stat.flightLandDuration) / 50);
			Assert.False(valkyrie.isFlying);
			Assert.Equal(new long[] { 1000 + stat.damageMultiplierIncrease, 1000 + stat.damageMultiplierIncrease }, new[] { valkyrie.unitLife.currentDamageMultiplier, own.unitLife.currentDamageMultiplier });
			enemies.ForEach(enemy => enemy.Unspawn());
			// After the enemies are unspawned, it must fly again after groundMinDuration plus the
			// take-off windup, in frames, plus one.
			battle.Run((int)(stat.groundMinDuration + stat.flightTakeOffWindup) / 50 + 1);
			Assert.True(valkyrie.isFlying);
		}

		[Fact]
		public void TheTitanKillerThrowsItsAxeAfterEachCooldownAndStabsWhileItGrowsBack()
		{
			var battle = new HeadlessBattle();
			var killer = battle.Spawn(0, UnitId.TitanKiller, 0, 0);
			var titan = battle.Spawn(1, UnitId.Minotaur, 0, 3000);
			Stun(titan);
			var attack = (TitanKillerAttack)killer.unitAttack;
			var stat = (TitanKillerStat)killer.unitStatsModifier.unitStats.titanStat;
			var throws = new List<int>();
			var returns = new List<int>();
			var life = new List<long>();
			// Each frame compares hasAxe before and after. True to false is a throw and false to
			// true is a return; other frames go to a throwaway list. The titan's life is logged
			// after every frame.
			for (int frame = 0; frame < 180; frame++) {
				bool had = attack.hasAxe;
				battle.Run(1);
				(had && !attack.hasAxe ? throws : (!had && attack.hasAxe ? returns : new List<int>())).Add(frame);
				life.Add(titan.unitLife.currentLife);
			}
			// The axe must return (weaponRegenDuration + weaponAppearDuration) / 50 frames after
			// the throw. The next throw comes one cooldown later, with up to 1000 ms of slack.
			// Between throws the titan still loses life.
			Assert.Equal((int)(stat.weaponRegenDuration + stat.weaponAppearDuration) / 50, returns[0] - throws[0]);
			Assert.InRange(throws[1] - throws[0], stat.weaponCooldownDuration / 50, (stat.weaponCooldownDuration + 1000) / 50);
			Assert.True(life[throws[0] + 20] < life[throws[0] + 1], "the knife hurts while the axe is away");
		}

		[Fact]
		public void TheTentacleStraysOffItsWayOnlyByItsChanceAndGetsAwayWhereItTurns()
		{
			long radius = 0;
			// Walks a tentacle for 100 frames toward a stunned enemy straight ahead at (0, 10000),
			// with the given chanceForRandDirection. radius keeps its size for the check below.
			List<Vector2Fixed> Walk(int chance)
			{
				var battle = new HeadlessBattle();
				var tentacle = battle.Spawn(0, UnitId.Tentacle, 0, -10000);
				((TentacleStat)tentacle.unitStatsModifier.unitStats.titanStat).chanceForRandDirection = chance;
				Stun(battle.Spawn(1, UnitId.Swordsman, 0, 10000));
				radius = tentacle.RadiusFixed;
				var path = new List<Vector2Fixed>();
				for (int frame = 0; frame < 100; frame++) {
					battle.Run(1);
					path.Add(tentacle.Position);
				}
				return path;
			}
			var straight = Walk(0);
			var stray = Walk(1000);
			Assert.All(straight, position => Assert.Equal(0, position.X));
			// The first frame where the straying walk leaves the straight one is the turn. First
			// throws if the two paths never differ.
			int turned = Enumerable.Range(0, 99).First(frame => stray[frame + 1] != straight[frame + 1]);
			// Its turn lasts 500 ms (10 frames); it heads off past its own size.
			Assert.True((stray[turned + 10] - stray[turned]).Length > radius, "turns in place");
		}

		[Fact]
		public void TheReinforceRuneLessensTheDamageItsBuildingsTake()
		{
			// Rune 6 is played by player 0 at frame 0. Afterwards, damage from a player 1
			// swordsman to the red fore tower is cut by the rule's decrease: 1000 becomes 1000 -
			// decrease.
			var battle = new HeadlessBattle(7, 6);
			battle.Context.ruleset.MatchRuleset.StartRunePlayableTime = 0;
			battle.PlayRune(0, 0);
			battle.Run(1);
			var swordsman = battle.Spawn(1, UnitId.Swordsman, 0, 0);
			long decrease = battle.Context.ruleset.GetRuneRule(6).Stats["damageTakenMultiplierDecrease"][0];
			Assert.Equal(1000 - decrease, ProtectionUnitEffect.ReduceDamage(swordsman, battle.Context.redForeTowerUnit, 1000));
		}

		[Fact]
		public void TheWholeKingdomBonusArrives()
		{
			// The third argument selects Necropolis. The loop runs for ceil(bonusDuration / 50)
			// frames, sums each frame's gain and spends the whole mana after it. The sum must
			// equal bonusDuration scaled by (1000 + manaRateIncrease) / 1000 and divided by
			// MillisecondsPerMana, so the bonus lasts its full duration.
			var battle = new HeadlessBattle(7, 0, (int)KingdomId.Necropolis);
			var bonus = battle.Context.ruleset.GetKingdomRule(KingdomId.Necropolis).Stats;
			var mana = battle.Context.manaManager;
			long gained = 0;
			for (int frame = 0; frame * 50 < bonus["bonusDuration"]; frame++) {
				long before = mana.GetMilliMana(0);
				battle.Run(1);
				gained += mana.GetMilliMana(0) - before;
				mana.SpendMana(0, (int)(mana.GetMilliMana(0) / 1000));
			}
			Assert.Equal(bonus["bonusDuration"] * (1000L + bonus["manaRateIncrease"]) / GameConstants.MillisecondsPerMana, gained);
		}
	}
}
