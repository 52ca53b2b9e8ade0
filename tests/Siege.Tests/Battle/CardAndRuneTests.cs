/*
 * Tests single cards, spells and runes in a HeadlessBattle. Some go the normal way through Play or
 * PlayRune at a frame, followed by Run. Others build a card stat with chosen numbers and call
 * Initialize on a new card, which applies it at once for player 0. Units placed with Spawn are
 * often stunned so they stay where the test put them. Mana is compared in milli-mana, with player
 * 1, who plays nothing, as the unchanged reference.
 */
using System.Collections.Generic;
using System.Linq;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Siege.Tests.SharedDataDefinitions;
using Xunit;

namespace Siege.Tests.Battle
{
	public class CardAndRuneTests
	{
		static long Life(Unit unit) { return unit.unitLife.currentLife; }

		static long Full(Unit unit) { return unit.unitStatsModifier.lifeStat.maxHealth; }

		/// <summary>
		/// Converts milliseconds to 50 ms frames, truncating: 6000 gives 120, and 1049 gives 20.
		/// </summary>
		static int FrameOf(long milliseconds) { return (int)(milliseconds / 50); }

		[Fact]
		public void ATroopCardSpendsItsManaAndPutsItsUnitsAtItsSpawnPoints()
		{
			var battle = new HeadlessBattle();
			var spawned = new List<Vector2Fixed>();
			battle.Context.unitFactory.OnUnitSpawned += unit => spawned.Add(unit.Position);
			battle.Play(0, CardId.Swordsman, 0);
			battle.Run(1);
			var mana = battle.Context.manaManager;
			// The Swordsman card costs 3000 milli-mana. Its three units stand at the first three
			// offsets of spawnPointOffsets[2] from player 0's red castle, in that order.
			Assert.Equal(mana.GetMilliMana(1) - 3000, mana.GetMilliMana(0));
			Assert.Equal(GameConstants.spawnPointOffsets[2].Take(3).Select(offset => GameConstants.redCastlePosition + offset), spawned);
		}

		[Fact]
		public void ACardThePlayerCannotAffordIsRefused()
		{
			var battle = new HeadlessBattle();
			int spawned = 0;
			battle.Context.unitFactory.OnUnitSpawned += unit => spawned++;
			// Player 0 cannot pay for the Minotaur at the start, so nothing spawns and no mana is
			// taken.
			battle.Play(0, CardId.Minotaur, 0);
			battle.Run(1);
			Assert.Equal(0, spawned);
			Assert.Equal(battle.Context.manaManager.GetMilliMana(1), battle.Context.manaManager.GetMilliMana(0));
		}

		[Fact]
		public void ARadiusSpellHitsOnlyTheEnemiesInsideItsCircleThatSpellsMayTouch()
		{
			var battle = new HeadlessBattle();
			var inside = battle.Spawn(1, UnitId.Swordsman, 1000, 0);
			var immune = battle.Spawn(1, UnitId.Swordsman, -1000, 0);
			immune.AddEffect(new SpellImmunityEffect() { millisecondsTillEffectExpires = 60000 });
			var outside = battle.Spawn(1, UnitId.Swordsman, 0, 5000);
			var own = battle.Spawn(0, UnitId.Swordsman, 0, 1000);
			// Played without a position, the Fireball's circle must cover the unit at (1000, 0)
			// but not the one at (0, 5000). The spell-immune enemy and player 0's own unit keep
			// full health.
			battle.Play(0, CardId.Fireball, 0);
			battle.Run(1);
			// The expected damage comes from player 0's generated Fireball stat, so the check
			// follows whatever the rules set.
			long damage = ((FireballCardStat)battle.Context.cardFactory.GetCardStat(0, (int)CardId.Fireball)).damage;
			Assert.Equal(new[] { Full(inside) - damage, Full(immune), Full(outside), Full(own) }, new[] { Life(inside), Life(immune), Life(outside), Life(own) });
		}

		[Fact]
		public void ATimedBuffEndsWithItsDuration()
		{
			var battle = new HeadlessBattle();
			var swordsman = battle.Spawn(0, UnitId.Swordsman, 0, -20000);
			// Haste is played at the swordsman's spot (0, -20000). Its 6000 ms are 120 frames, so
			// the speed is 7500 after 119 frames and back to 5000 after 120.
			battle.Play(0, CardId.Haste, 0, 0, -20000);
			battle.Run(FrameOf(6000) - 1);
			Assert.Equal(7500, swordsman.unitStatsModifier.moveStat.moveSpeed.Value);
			battle.Run(1);
			Assert.Equal(5000, swordsman.unitStatsModifier.moveStat.moveSpeed.Value);
		}

		[Fact]
		public void EachRuneActivatesWithinItsPlayableTimeAndNotOutsideIt()
		{
			foreach (var rune in Rules.Battle().Runes) {
				var battle = new HeadlessBattle(7, rune.RuneId);
				var match = battle.Context.ruleset.MatchRuleset;
				// The window is cut to 1000 ms. Player 0 tries one frame before it opens and one
				// frame after it closes; player 1 tries at its opening frame. runePlayed, indexed
				// by player, must therefore read false, true.
				match.EndRunePlayableTime = match.StartRunePlayableTime + 1000;
				int start = FrameOf(match.StartRunePlayableTime), end = FrameOf(match.EndRunePlayableTime);
				battle.PlayRune(0, start - 1);
				battle.PlayRune(0, end + 1);
				battle.PlayRune(1, start);
				battle.Run(end + 2);
				Assert.Equal(new[] { false, true }, battle.Context.runeFactory.runePlayed);
			}
		}

		[Fact]
		public void ARuneThatDoesNotActivateGivesItsManaBackAndShowsNothing()
		{
			// A rune of the rules that this game has no effect for.
			var battle = new HeadlessBattle(7, 23);
			// Rune 23 gets a rule with a cost of 2 and a display duration, and
			// StartRunePlayableTime 0 opens the window at once. Only the missing game effect can
			// stop it.
			battle.Context.ruleset.Runes.Add(new RuneRule() { RuneId = 23, ManaCost = 2, Stats = new Dictionary<string, List<int>> { { "displayDuration", new List<int> { 3000 } } } });
			battle.Context.ruleset.MatchRuleset.StartRunePlayableTime = 0;
			var shown = new List<long>();
			battle.Context.runeFactory.RuneActivated += (player, frame) => shown.Add(frame);
			// Neither of the two attempts raises RuneActivated. Player 0 ends with the same mana
			// as player 1, so no cost is kept.
			battle.PlayRune(0, 1);
			battle.PlayRune(0, 2);
			battle.Run(3);
			Assert.Empty(shown);
			Assert.Equal(battle.Context.manaManager.GetMilliMana(1), battle.Context.manaManager.GetMilliMana(0));
		}

		[Fact]
		public void TheTroopRuneDealsTheTroopsALevelUpForItsDuration()
		{
			var battle = new HeadlessBattle(7, 2);
			int start = FrameOf(battle.Context.ruleset.MatchRuleset.StartRunePlayableTime);
			battle.PlayRune(1, start);
			battle.Run(start + 1);
			// One frame after player 1 plays rune 2 at the first allowed frame, the first four of
			// the twelve cards in its hand are at level 1. Its Swordsman stats are also at level
			// 1. After the rule's duration, every card is back to level 0.
			Assert.Equal(new[] { 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0 }, battle.Context.deckDealer.GetHand(1).Select(card => card.cardLevel));
			Assert.Equal(1, battle.Context.unitFactory.GetUnitStats((int)UnitId.Swordsman, 1).level);
			battle.Run(FrameOf(battle.Context.ruleset.GetRuneRule(2).Stats["duration"][0]));
			Assert.All(battle.Context.deckDealer.GetHand(1), card => Assert.Equal(0, card.cardLevel));
		}

		[Fact]
		public void TheKingdomBonusSpeedsManaAndTheReignRuneExtendsIt()
		{
			var battle = new HeadlessBattle(7, 1);
			var bonus = battle.Context.ruleset.GetKingdomRule(KingdomId.AncientRuins).Stats;
			battle.Context.ruleset.MatchRuleset.StartRunePlayableTime = 0;
			battle.Run(40);
			// The base gain is 25 milli-mana a frame, scaled by (1000 + manaRateIncrease) / 1000
			// in integer steps. For example, with an increase of 500, 40 frames take 5000 to 5000
			// + 40*25*1500/1000 = 6500.
			Assert.Equal(5000 + 40 * 25 * (1000 + bonus["manaRateIncrease"]) / 1000, battle.Context.manaManager.GetMilliMana(0));
			battle.PlayRune(0, 40);
			// Together with the first 40 frames, this runs up to FrameOf(bonusDuration), where the
			// kingdom bonus has ended.
			battle.Run(FrameOf(bonus["bonusDuration"]) - 40);
			// The kingdom's own bonus is over: only the rune's side still gets it.
			var mana = battle.Context.manaManager;
			var before = new long[2];
			for (int i = 0; i < 2; i++) {
				// Each player spends all of its whole mana. The gain in the next single frame then
				// shows the rate: boosted for player 0, who holds the rune, and the base 25 for
				// player 1.
				mana.SpendMana(i, (int)(mana.GetMilliMana(i) / 1000));
				before[i] = mana.GetMilliMana(i);
			}
			battle.Run(1);
			Assert.Equal(25 * (1000 + bonus["manaRateIncrease"]) / 1000, mana.GetMilliMana(0) - before[0]);
			Assert.Equal(25, mana.GetMilliMana(1) - before[1]);
		}

		[Fact]
		public void AGorgonWhosePetrifyIsBrokenOffStrikesItsNextTargetInMelee()
		{
			var battle = new HeadlessBattle();
			var gorgon = battle.Spawn(0, UnitId.Gorgon, 0, -20000);
			// The enemies stand on x = 0 in front of the gorgon: first at 4000, next at 7000 and
			// behind 2000 past next. All of them stay stunned for the whole test.
			var first = battle.Spawn(1, UnitId.Swordsman, 0, -16000);
			var next = battle.Spawn(1, UnitId.Gorgon, 0, -13000);
			var behind = battle.Spawn(1, UnitId.Swordsman, 0, -11000);
			foreach (var unit in new[] { first, next, behind }) {
				unit.AddIntrinsicEffect(new StunEffect() { millisecondsTillEffectExpires = 60000 });
			}
			var attack = (BaseAttack)gorgon.unitAttack;
			// Runs until the gorgon begins its attack on first, for at most 100 frames.
			for (int i = 0; i < 100 && attack.currentAttackPhase != AttackPhase.StartingAttack; i++) {
				battle.Run(1);
			}
			// A 100 ms stun (two frames) plus the death of first break the attack off while it is
			// starting.
			gorgon.AddIntrinsicEffect(new StunEffect() { millisecondsTillEffectExpires = 100 });
			first.unitLife.TakeDamage(first, Full(first));
			// Then waits, again for at most 100 frames, until the next target has been hurt.
			for (int i = 0; i < 100 && Life(next) == Full(next); i++) {
				battle.Run(1);
			}
			// The melee blow lands on its target alone: no cone reaches the troop behind it.
			Assert.True(Life(next) < Full(next));
			Assert.Equal(Full(behind), Life(behind));
		}

		[Fact]
		public void ContagionSpreadsFromTheInfectedToTroopsNearThemAndHurtsEachTick()
		{
			var battle = new HeadlessBattle();
			var first = battle.Spawn(1, UnitId.Swordsman, 0, 0);
			var near = battle.Spawn(1, UnitId.Swordsman, 3000, 0);
			var far = battle.Spawn(1, UnitId.Swordsman, 12000, 0);
			// A spreadChance of 1000 is used so that near is sure to be infected. Two 500 ms ticks
			// (10 frames each) of 10000 give 20000 within the 20 frames run. The 500 radius at the
			// origin reaches only first; near is infected through spreading, and far at 12000
			// never is.
			var stat = new ContagionCardStat() { playerIndex = 0, numberOfTicks = 2, spreadChance = 1000, secondaryRadius = 2000, tickDuration = 500, damagePerTick = 10000, titanDamagePerTick = 10000 };
			stat.effectArea.shapeRadius = 500;
			new ContagionCard().Initialize(battle.Context, 0, Vector2Fixed.Zero, stat);
			battle.Run(20);
			Assert.Equal(new[] { Full(first) - 20000, Full(near) - 20000, Full(far) }, new[] { Life(first), Life(near), Life(far) });
		}

		[Fact]
		public void ChainLightningJumpsToTheNearestEnemyNotStruckWithLessDamageEachTime()
		{
			var battle = new HeadlessBattle();
			var units = new[] { 0, 3000, 6000, 20000 }.Select(x => battle.Spawn(1, UnitId.Swordsman, x, 0)).ToArray();
			// Initialize strikes at once. The unit at 0 takes 100000. Each jump then goes to the
			// nearest unstruck enemy within 4000, at 500/1000 of the previous damage: 50000 at
			// 3000, then 25000 at 6000. The unit at 20000 is out of reach, so the third jump finds
			// nobody.
			var stat = new ChainLightningCardStat() { playerIndex = 0, damage = 100000, jumpCount = 3, jumpRadius = 4000, jumpDamageMultiplier = 500 };
			stat.effectArea.shapeRadius = 1000;
			new ChainLightningCard().Initialize(battle.Context, 0, Vector2Fixed.Zero, stat);
			Assert.Equal(new long[] { 100000, 50000, 25000, 0 }, units.Select(unit => Full(unit) - Life(unit)));
		}

		[Fact]
		public void WhileAPortalStandsCastleSpawnsComeOutOfIt()
		{
			var battle = new HeadlessBattle();
			var spawned = new List<Vector2Fixed>();
			battle.Context.unitFactory.OnUnitSpawned += unit => spawned.Add(unit.Position);
			var portal = new Vector2Fixed(0, -10000);
			// The portal lasts 2000 ms, which is 40 frames. The Archer card played at frame 0
			// comes out of it, and the one at frame 60 comes out at the castle. Each Archer card
			// gives two units, so four positions are expected.
			new PortalCard().Initialize(battle.Context, 0, portal, new PortalCardStat() { playerIndex = 0, duration = 2000 });
			battle.Play(0, CardId.Archer, 0);
			battle.Play(0, CardId.Archer, 60);
			battle.Run(61);
			var offsets = GameConstants.spawnPointOffsets[3].Take(2).ToArray();
			// Out of the portal they stand beside it, in the pattern's row; at the castle, in front of it.
			Assert.Equal(new[] { new Vector2Fixed(-3000, -10000), new Vector2Fixed(3000, -10000) }.Concat(offsets.Select(offset => GameConstants.redCastlePosition + offset)), spawned);
		}

		[Fact]
		public void UnsummonTakesOwnTroopsOffForTheirManaButLeavesTheCastle()
		{
			var battle = new HeadlessBattle();
			var spawned = new List<Unit>();
			battle.Context.unitFactory.OnUnitSpawned += spawned.Add;
			battle.Play(0, CardId.Swordsman, 0);
			battle.Run(1);
			long mana = battle.Context.manaManager.GetMilliMana(0);
			// A 6000 radius around (0, -42000) must cover the three swordsmen that came out at the
			// castle. Unsummoning them returns the card's 3000 milli-mana and removes them, while
			// the castle stays alive.
			var stat = new RadiusSpellCardStat() { playerIndex = 0 };
			stat.effectArea.shapeRadius = 6000;
			new UnsummonCard().Initialize(battle.Context, 0, new Vector2Fixed(0, -42000), stat);
			Assert.Equal(mana + 3000, battle.Context.manaManager.GetMilliMana(0));
			Assert.All(spawned, unit => Assert.False(unit.Alive));
			Assert.True(battle.Context.redCastleUnit.Alive);
		}

		[Fact]
		public void AFireStormBurnsGroundTroopsInsideEveryTickUntilItEnds()
		{
			var battle = new HeadlessBattle();
			var ground = battle.Spawn(1, UnitId.Swordsman, 0, 0);
			var air = battle.Spawn(1, UnitId.Gyrocopter, 1500, 0);
			ground.AddEffect(new StunEffect() { millisecondsTillEffectExpires = 60000 });
			// Two 500 ms ticks fit in 1000 ms, giving 20000 damage to the stunned ground
			// swordsman. The gyrocopter at 1500 is inside the 3000 radius but must take nothing.
			var stat = new FireStormCardStat() { playerIndex = 0, damage = 10000, duration = 1000, tickDuration = 500 };
			stat.effectArea.shapeRadius = 3000;
			new FireStormCard().Initialize(battle.Context, 0, Vector2Fixed.Zero, stat);
			battle.Run(40);
			Assert.Equal(new[] { Full(ground) - 20000, Full(air) }, new[] { Life(ground), Life(air) });
		}
	}
}
