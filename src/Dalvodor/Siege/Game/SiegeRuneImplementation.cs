/*
 * Applies rune abilities inside a lockstep match and builds their on-screen text.
 * InitializeForRune marks the unit ids that some runes spawn. ActivateRune later reads the rune's
 * per-level stat tables, keyed by stat name and indexed by rune level. It either changes the
 * simulation at once or hooks spawn events and card stats, and ApplyActionAfterDuration callbacks
 * undo the timed changes using values captured at activation. Damage stats grow with player level
 * through CalculateLevelDamageMultiplier, a fixed-point factor where 1000 means 1.0.
 * GetRuneDescription and GetRuneUpgradeStat read the same tables from the battle ruleset, dividing
 * millisecond values by 1000 and multiplier values by 10 for display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Newtonsoft.Json;
using Dalvodor.Lockstep.CommandSystem;
using Dalvodor.Lockstep.Serialization;
using Dalvodor.Lockstep.DataDefinitions;
using Dalvodor.Lockstep.DataStructures;
using Dalvodor.Lockstep.Simulation;
using Dalvodor.Lockstep.Math;
using Dalvodor.Lockstep.Randomization;
using Dalvodor.Siege;
using Dalvodor.Siege.Simulation;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Utility;


namespace Dalvodor.Siege.Game {

	/// <summary>
	/// Dispatches every rune by integer id through switch statements; the class holds no fields, so
	/// all per-activation data lives in locals captured by lambdas.
	/// </summary>
	public class SiegeRuneImplementation : IGameRuneImplementation {
		
		public SiegeRuneImplementation() {
			
		}

		/// <summary>
		/// Marks the unit ids that ActivateRune spawns directly for runes 7, 10 and 12; all other
		/// ids, including unknown ones, fall through with no effect, and playerIndex and runeLevel
		/// are not used.
		/// </summary>
		public void InitializeForRune( GameSimulationContext context, int playerIndex, int runeId, int runeLevel ) {
			switch ( runeId ) {
				case 1: {
					break;
				}
				case 2: {
					break;
				}
				case 3: {
					break;
				}
				case 4: {
					break;
				}
				case 5: {
					break;
				}
				case 6: {
					break;
				}
				case 7: {
					// Unit 35 is the unitId placed in the card stat that rune 7 builds in
					// ActivateRune.
					context.unitFactory.MarkUnitRequired( 35 );
					break;
				}
				case 8: {
					break;
				}
				case 9: {
					break;
				}
				case 10: {
					// Unit 28 is the unit rune 10 spawns twice in ActivateRune; unit 5 is marked
					// alongside it.
					context.unitFactory.MarkUnitRequired( 28 );
					context.unitFactory.MarkUnitRequired( 5 );
					break;
				}
				case 11: {
					break;
				}
				case 12: {
					// Unit 42 is the unit rune 12 spawns repeatedly over its duration.
					context.unitFactory.MarkUnitRequired( 42 );
					break;
				}
				case 13: {
					break;
				}
				case 14: {
					break;
				}
				case 15: {
					break;
				}
				case 16: {
					break;
				}
				case 17: {
					break;
				}
				case 18: {
					break;
				}
				case 19: {
					break;
				}
				case 20: {
					break;
				}
				case 21: {
					break;
				}
				case 22: {
					break;
				}
			}
		}

		/// <summary>
		/// Returns true for every id from 1 to 22, including those whose case does nothing (9, 14,
		/// 18, 19 and 21), and false for any other id. Stat tables are indexed with runeLevel as
		/// given, so the caller must pass a level inside every table the rune reads; nothing here
		/// clamps it.
		/// </summary>
		public bool ActivateRune( GameSimulationContext context, int playerIndex, int runeId, int runeLevel ) {
			// Fetched before the switch, so even an unknown id is looked up in the ruleset before
			// false is returned.
			RuneRule runeRule = context.ruleset.GetRuneRule( runeId );
			switch ( runeId ) {
				case 1 : {
					// Rune 1 only lengthens the player's kingdom bonus; the frame handler array is
					// indexed by player, so playerIndex must be a valid player slot.
					context.kingdomBonusFrameHandlers[playerIndex].ExtendKingdomBonus( runeRule.Stats["duration"][runeLevel] );
					break;
				}
				case 2 : {
					PlayerProfile playerProfile = context.playerProfiles[playerIndex];
					// Raises every troop card by one level; the boosted flag is set inside the
					// loop, so an empty troop list leaves it untouched.
					for ( int i = 0 ; i < playerProfile.ActiveDeck.TroopCards.Length ; i++ ) {
						playerProfile.ActiveDeck.TroopCards[i].Level = playerProfile.ActiveDeck.TroopCards[i].Level + 1;
						playerProfile.ActiveDeck.TroopsBoosted = true;
					}
					// Regenerates the player's troop stats from the new levels and then notifies
					// the dealer; the same pair runs again after the revert.
					context.cardFactory.GenerateTroopStats( playerIndex );
					context.deckDealer.CardLevelsChanged();
					// The revert subtracts one level rather than restoring saved values, so a
					// level change made by other code during the window survives; a card at level
					// 4 goes to 5 and back to 4.
					ApplyActionAfterDuration.ScheduleAction( context, runeRule.Stats["duration"][runeLevel], () => {
						for ( int i = 0 ; i < playerProfile.ActiveDeck.TroopCards.Length ; i++ ) {
							playerProfile.ActiveDeck.TroopCards[i].Level = playerProfile.ActiveDeck.TroopCards[i].Level - 1;
							playerProfile.ActiveDeck.TroopsBoosted = false;
						}
						context.cardFactory.GenerateTroopStats( playerIndex );
						context.deckDealer.CardLevelsChanged();
					} );
					break;
				}
				case 3 : {
					PlayerProfile playerProfile = context.playerProfiles[playerIndex];
					// Same boost-and-revert pattern as rune 2, applied to spell cards, spell stats
					// and the spells-boosted flag.
					for ( int i = 0 ; i < playerProfile.ActiveDeck.SpellCards.Length ; i++ ) {
						playerProfile.ActiveDeck.SpellCards[i].Level = playerProfile.ActiveDeck.SpellCards[i].Level + 1;
						playerProfile.ActiveDeck.SpellsBoosted = true;
					}
					context.cardFactory.GenerateSpellStats( playerIndex );
					context.deckDealer.CardLevelsChanged();
					ApplyActionAfterDuration.ScheduleAction( context, runeRule.Stats["duration"][runeLevel], () => {
						for ( int i = 0 ; i < playerProfile.ActiveDeck.SpellCards.Length ; i++ ) {
							playerProfile.ActiveDeck.SpellCards[i].Level = playerProfile.ActiveDeck.SpellCards[i].Level - 1;
							playerProfile.ActiveDeck.SpellsBoosted = false;
						}
						context.cardFactory.GenerateSpellStats( playerIndex );
						context.deckDealer.CardLevelsChanged();
					} );
					break;
				}
				case 4 : {
					// Stats are read once at activation and captured by the handler, so every unit
					// spawned in the window gets the same values.
					int damageMultiplierIncrease = runeRule.Stats["damageMultiplierIncrease"][runeLevel];
					int moveSpeedMultiplierIncrease = runeRule.Stats["moveSpeedMultiplierIncrease"][runeLevel];
					int effectDuration = runeRule.Stats["effectDuration"][runeLevel];
					// Runs for every spawned unit of either side and ignores those not owned by
					// the activating player; units already on the field get nothing.
					Action<Unit> addBerserkBuff = ( Unit unit ) => {
						if ( unit.playerIndex != playerIndex ) {
							return;
						}
						BerserkUnitEffect berserkUnitEffect = new BerserkUnitEffect();
						berserkUnitEffect.damageMultiplierIncrease = damageMultiplierIncrease;
						berserkUnitEffect.moveSpeedMultiplierIncrease = moveSpeedMultiplierIncrease;
						berserkUnitEffect.millisecondsTillEffectExpires = effectDuration;
						unit.AddIntrinsicEffect( berserkUnitEffect );
						// Besides adding berserk, clears the new unit's damage immunity.
						unit.unitLife.RemoveDamageImmune();
					};
					// The handler lives only between this subscription and the scheduled
					// unsubscribe; removal works because the same delegate instance is passed to
					// -=. After the duration later spawns are no longer buffed, while effects
					// already added run out on their own effectDuration.
					context.unitFactory.OnUnitSpawned += addBerserkBuff;
					ApplyActionAfterDuration.ScheduleAction( context, runeRule.Stats["duration"][runeLevel], () => {
						context.unitFactory.OnUnitSpawned -= addBerserkBuff;
					} );
					break;
				}
				case 5 : {
					// Tick damage scales with player level: at level 2 the multiplier is 1210, so
					// a base of 20000 becomes 20000 * 1210 / 1000 = 24200. Multiplying before
					// dividing keeps the fraction that dividing first would lose.
					long damageMultiplier = CalculateLevelDamageMultiplier( context.playerProfiles[playerIndex].Level );
					long damagePerTick = runeRule.Stats["baseDamagePerTick"][runeLevel] * damageMultiplier / 1000;
					int radius = runeRule.Stats["radius"][runeLevel];
					// Same spawn-window pattern as rune 4: each of the player's units spawned
					// while subscribed carries a corrupt aura ticking every 500 milliseconds.
					Action<Unit> addCorruptRadiusBuff = ( Unit unit ) => {
						if ( unit.playerIndex != playerIndex ) {
							return;
						}
						CorruptRadiusEffect corruptRadiusEffect = new CorruptRadiusEffect();
						corruptRadiusEffect.tickDuration = 500;
						corruptRadiusEffect.damagePerTick = damagePerTick;
						corruptRadiusEffect.effectRadius = radius;
						corruptRadiusEffect.effectId = GameConstants.UnitEffectId.CorruptRadius;
						// The aura reuses the spawned unit's own target search predicate to decide
						// which targets count, while the unit check comes from
						// CorruptedDamageStat.
						corruptRadiusEffect.FlagValidityCheck = unit.unitStatsModifier.targetSearchStat.targetVerificationPredicate;
						corruptRadiusEffect.UnitValidityCheck = CorruptedDamageStat.IsTargetCorruptionUnitValid;
						unit.AddIntrinsicEffect( corruptRadiusEffect );
					};
					context.unitFactory.OnUnitSpawned += addCorruptRadiusBuff;
					ApplyActionAfterDuration.ScheduleAction( context, runeRule.Stats["duration"][runeLevel], () => {
						context.unitFactory.OnUnitSpawned -= addCorruptRadiusBuff;
					} );
					break;
				}
				case 6 : {
					// One pass over all current simulants; only living castle and tower units of
					// the player are protected, and the effect ends through its own expiry time
					// with nothing scheduled here.
					context.lockstepSimulation.Process( ( simulant ) => {
						Unit unit = simulant as Unit;
						if ( unit != null && unit.playerIndex == playerIndex ) {
							if ( unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit
								|| unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.TowerUnit ) {
								if ( unit.Alive ) {
									ProtectionUnitEffect protectionEffect = new ProtectionUnitEffect();
									protectionEffect.millisecondsTillEffectExpires = runeRule.Stats["effectDuration"][runeLevel];
									protectionEffect.damageTakenByBuildingsMultiplierDecrease = runeRule.Stats["damageTakenMultiplierDecrease"][runeLevel];
									// Only the buildings-related decrease comes from the rune
									// table; the titan and general decreases are set to zero.
									protectionEffect.damageTakenByTitansMultiplierDecrease = 0;
									protectionEffect.damageTakenMultiplierDecrease = 0;
									protectionEffect.effectId = GameConstants.UnitEffectId.Protection;
									unit.AddIntrinsicEffect( protectionEffect );
								}
							}
						}
					} );
					break;
				}
				case 7 : {
					// The spawned level gets +2 when the match's boosted card is 51, the same id
					// used as spellId below, while cardLevel stays at the plain player level.
					int unitLevel = context.playerProfiles[playerIndex].Level + ( context.boostedCard == 51 ? 2 : 0 );
					SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat() {
						playerIndex = playerIndex,
						cardLevel = context.playerProfiles[playerIndex].Level,
						manaCost = 0,
						unitId = 35,
						spellId = 51,
						spawnInMilliseconds = 0,
						noAvoidanceForMilliseconds = 250,
						unitsPerSpawn = runeRule.Stats["brambleCount"][runeLevel],
						spellRadius = 10000,
						spawnPattern = 7,
						spawnPositionOffset = 750,
						spawnedUnitLevel = unitLevel,
						effectDisplayDuration = 3000,
						spawnRandomRotation = true
					};
					SpawnMultiUnitsCard spellCard = new SpawnMultiUnitsCard();
					// The spell lands at a fixed point mirrored by side: player 0 at y = 50000,
					// any other player at y = -50000, with x = 0.
					spellCard.Initialize( context, playerIndex, playerIndex == 0 ? new Vector2Fixed( 0, 50000 ) : new Vector2Fixed( 0, -50000 ), cardStat );
					break;
				}
				case 8 : {
					// Each troop card's stat is scaled in place and restored later, so the change
					// reaches every spawn from that card in between. With spawnCount 3 and a
					// multiplier of 500, 3 * 1500 / 1000 = 4 after integer truncation.
					for ( int i = 0 ; i < context.playerProfiles[playerIndex].ActiveDeck.TroopCards.Length ; i++ ) {
						int cardId = context.playerProfiles[playerIndex].ActiveDeck.TroopCards[i].CardId;
						SpawnUnitAtCastleCardStat cardStat = context.cardFactory.GetCardStat( playerIndex, cardId ) as SpawnUnitAtCastleCardStat;
						int oldTroopCount = cardStat.spawnCount;
						cardStat.spawnCount = oldTroopCount * ( 1000 + runeRule.Stats["spawnCountMultiplier"][runeLevel] ) / 1000;
						// One restore is scheduled per card, each with its own captured stat and
						// count; the restore writes the saved count back outright, replacing
						// whatever value the stat holds then.
						ApplyActionAfterDuration.ScheduleAction( context, runeRule.Stats["duration"][runeLevel], () => {
							cardStat.spawnCount = oldTroopCount;
						} );
					}
					break;
				}
				case 9 : {
					break;
				}
				case 10 : {
					// The spawned level gets +2 when the boosted card is 25.
					int unitLevel = context.playerProfiles[playerIndex].Level + ( context.boostedCard == 25 ? 2 : 0 );
					int healthMultiplier = runeRule.Stats["currentHealthMultiplier"][runeLevel];
					// The spawn stats are fetched once and shared by both units.
					UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn( 28, playerIndex, unitLevel, 0 );
					long originalMaxHealth = unitStats.lifeStat.maxHealth;
					// Max health is scaled temporarily so spawning works from the multiplied
					// value; with a multiplier of 500 and a max of 4000 the units are spawned from
					// 2000.
					unitStats.lifeStat.maxHealth = unitStats.lifeStat.maxHealth * healthMultiplier / 1000;
					long yFlipper = ( playerIndex == 0 ? -1 : 1 );
					// yFlipper puts player 0's pair at y = -15000 and the other player's at y =
					// 15000, 4000 either side of x = 0.
					Unit spawnedUnit = context.unitFactory.SpawnUnitOnField( playerIndex, unitStats, new Vector2Fixed( 4000, yFlipper * 15000 ) );
					Unit spawnedUnit2 = context.unitFactory.SpawnUnitOnField( playerIndex, unitStats, new Vector2Fixed( -4000, yFlipper * 15000 ) );
					// After spawning, each unit's max health modifier is set back to the original
					// value, so the multiplier stays only in what spawning derived from the scaled
					// stats.
					spawnedUnit.unitStatsModifier.lifeStat.maxHealth = new LongModifier( originalMaxHealth );
					spawnedUnit2.unitStatsModifier.lifeStat.maxHealth = new LongModifier( originalMaxHealth );
					// Puts the stats object back as it was fetched, after both spawns have read
					// the scaled value.
					unitStats.lifeStat.maxHealth = originalMaxHealth;
					break;
				}
				case 11 : {
					// Adds armor to each living non-building unit the player has right now; no
					// duration is set here and later spawns are not affected.
					context.lockstepSimulation.Process( ( simulant ) => {
						Unit unit = simulant as Unit;
						if ( unit != null && unit.playerIndex == playerIndex && unit.Alive && unit.unitStatsModifier.lifeStat.isBuilding == false ) {
							ArmorEffect armorEffect = new ArmorEffect();
							armorEffect.armorAddPercent = runeRule.Stats["armorPercentAdd"][runeLevel];
							unit.AddIntrinsicEffect( armorEffect );
						}
					} );
					break;
				}
				case 12 : {
					int unitLevel = context.playerProfiles[playerIndex].Level + ( context.boostedCard == 58 ? 2 : 0 );
					UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn( 42, playerIndex, unitLevel, 0 );
					int duration = runeRule.Stats["duration"][runeLevel];
					// Spawn ranges come from the ruleset's maximum x; the y range is that width
					// subtracted from 58000.
					int yRange = 58000 - context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int xRange = context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int summonCount = runeRule.Stats["spawnCount"][runeLevel];
					// Each call draws fresh x and y from the context's random system, so every
					// spawn, immediate or scheduled, consumes draws in the order it runs.
					// Subtracting each range from its draw spreads positions around zero.
					Action spawnCorruptedDemon = () => {
						long xPos = ( context.randomSystem.genrand_intToN( xRange * 2 ) ) - xRange;
						long yPos = ( context.randomSystem.genrand_intToN( yRange * 2 ) ) - yRange;
						context.unitFactory.SpawnUnitOnField( playerIndex, unitStats, new Vector2Fixed( xPos, yPos ) );
					};
					spawnCorruptedDemon();
					// One unit spawns now and summonCount - 1 more are spread evenly up to the
					// duration: a duration of 10000 with 5 spawns gives a frequency of 2500 and
					// spawns at 0, 2500, 5000, 7500 and 10000 milliseconds.
					int frequency = duration / ( summonCount - 1 );
					for ( int i = 1 ; i < summonCount ; i++ ) {
						ApplyActionAfterDuration.ScheduleAction( context, frequency * i, spawnCorruptedDemon );
					}
					break;
				}
				case 13 : {
					int effectDuration = runeRule.Stats["effectDuration"][runeLevel];
					// For each living unit of the player, first strips every current spell effect
					// and then adds spell immunity lasting effectDuration.
					context.lockstepSimulation.Process( ( simulant ) => {
						Unit unit = simulant as Unit;
						if ( unit != null && unit.playerIndex == playerIndex && unit.Alive ) {
							List<IUnitSpellEffect> spellEffects = unit.GetUnitEffects<IUnitSpellEffect>();
							// ConvertAll copies the list into a List<IUnitEffect> because
							// RemoveEffects takes that type and List<T> is not covariant.
							List<IUnitEffect> unitEffects = spellEffects.ConvertAll<IUnitEffect>( x => x );
							unit.RemoveEffects( unitEffects );
							SpellImmunityEffect spellImmunityEffect = new SpellImmunityEffect();
							spellImmunityEffect.millisecondsTillEffectExpires = effectDuration;
							unit.AddIntrinsicEffect( spellImmunityEffect );
						}
					} );
					break;
				}
				case 14 : {
					break;
				}
				case 15 : {
					// Targets the other side: every living non-building unit not owned by the
					// player gets confusion for effectDuration.
					context.lockstepSimulation.Process( ( simulant ) => {
						Unit unit = simulant as Unit;
						if ( unit != null && unit.playerIndex != playerIndex && unit.unitStatsModifier.unitStats.lifeStat.isBuilding == false && unit.Alive ) {
							ConfusionUnitEffect confusionUnitEffect = new ConfusionUnitEffect();
							confusionUnitEffect.millisecondsTillEffectExpires = runeRule.Stats["effectDuration"][runeLevel];
							unit.AddIntrinsicEffect( confusionUnitEffect );
						}
					} );
					break;
				}
				case 16 : {
					// Boulder level is the player level, +2 when the boosted card is 69, the card
					// rule used for the boulders.
					int cardLevel = context.playerProfiles[playerIndex].Level + ( context.boostedCard == 69 ? 2 : 0 );
					int duration = runeRule.Stats["duration"][runeLevel];
					int xRange = context.ruleset.MatchRuleset.FieldSpawnMaximumX;
					int axisFlipper = playerIndex == 0 ? -1 : 1;
					int summonCount = runeRule.Stats["boulderCount"][runeLevel];
					CardRule boulderCardRule = context.ruleset.GetCardRule( 69 );
					// One card stat is built up front and shared by every boulder, including the
					// ones dropped later.
					BoulderCardStat boulderCardStat = new BoulderCardStat();
					boulderCardStat.Initialize( boulderCardRule, playerIndex, cardLevel );
					Action createBoulder = () => {
						long xPos = ( context.randomSystem.genrand_intToN( xRange * 2 ) ) - xRange;
						BoulderCard boulderCard = new BoulderCard();
						// Each boulder gets a random x within the spawn width and a fixed y
						// mirrored by side: -50000 for player 0 and 50000 otherwise.
						boulderCard.Initialize( context, playerIndex, new Vector2Fixed( xPos, 50000 * axisFlipper ), boulderCardStat );
					};
					createBoulder();
					// Same even spacing as rune 12: 3 boulders over 6000 milliseconds fall at 0,
					// 3000 and 6000.
					int frequency = duration / ( summonCount - 1 );
					for ( int i = 1 ; i < summonCount ; i++ ) {
						ApplyActionAfterDuration.ScheduleAction( context, frequency * i, createBoulder );
					}
					break;
				}
				case 17 : {
					int effectDuration = runeRule.Stats["effectDuration"][runeLevel];
					// Same castle-and-tower filter as rune 6, but adds a reverse damage effect
					// lasting effectDuration with the rune's multiplier.
					context.lockstepSimulation.Process( ( simulant ) => {
						Unit unit = simulant as Unit;
						if ( unit != null && unit.playerIndex == playerIndex && unit.Alive ) {
							if ( unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.CastleUnit || unit.unitStatsModifier.unitStats.unitId == context.ruleset.MatchRuleset.TowerUnit ) {
								if ( unit.Alive ) {
									ReverseDamageEffect reverseDamageEffect = new ReverseDamageEffect();
									reverseDamageEffect.millisecondsTillEffectExpires = effectDuration;
									reverseDamageEffect.reverseDamageMultiplier = runeRule.Stats["reverseDamageMultiplier"][runeLevel];
									reverseDamageEffect.unitEffectId = GameConstants.UnitEffectId.ReverseDamage;
									unit.AddIntrinsicEffect( reverseDamageEffect );
								}
							}
						}
					} );
					break;
				}
				case 18 : {
					break;
				}
				case 19 : {
					break;
				}
				case 20 : {
					// Spawns each troop card's units at the castle once, with no revert. Stats and
					// the card's spawnCount and spawnPattern tables use player level +
					// levelAdjustment, +2 for the boosted card. At level 5 with an adjustment of
					// -2 and no boost this is 3, which must be a valid index into those tables.
					for ( int i = 0 ; i < context.playerProfiles[playerIndex].ActiveDeck.TroopCards.Length ; i++ ) {
						int cardId = context.playerProfiles[playerIndex].ActiveDeck.TroopCards[i].CardId;
						CardRule cardRule = context.ruleset.GetCardRule( cardId );
						int playerCardLevel = context.playerProfiles[playerIndex].Level + runeRule.Stats["levelAdjustment"][runeLevel] + ( context.boostedCard == (int)cardRule.CardId ? 2 : 0 );
						UnitStats unitStats = context.unitFactory.GetUnitStatForSpawn( cardRule.SpawnsUnit, playerIndex, playerCardLevel, 0 );
						context.unitFactory.SpawnUnitsAtCastle( playerIndex, unitStats, cardRule.Stats["spawnCount"][playerCardLevel], cardRule.Stats["spawnPattern"][playerCardLevel] );
					}
					break;
				}
				case 21 : {
					break;
				}
				case 22 : {
					// All three direct damage values and the three damage-over-time values use the
					// same level multiplier, each multiplied before dividing by 1000.
					long damageMultiplier = CalculateLevelDamageMultiplier( context.playerProfiles[playerIndex].Level );
					long damage = runeRule.Stats["damage"][runeLevel] * damageMultiplier / 1000;
					long damageVsBuilding = runeRule.Stats["damageVsBuilding"][runeLevel] * damageMultiplier / 1000;
					long damageVsTitan = runeRule.Stats["damageVsTitan"][runeLevel] * damageMultiplier / 1000;
					int splashRadius = runeRule.Stats["splashRadius"][runeLevel];
					int knockbackVelocity = runeRule.Stats["knockbackVelocity"][runeLevel];
					int knockbackDuration = runeRule.Stats["knockbackDuration"][runeLevel];
					DamageStat damageStat = new DamageStat( damage, damageVsBuilding, damageVsTitan, splashRadius );

					// Player 0 fires from the red castle at the blue one, any other player from
					// blue at red.
					Unit castle = ( playerIndex == 0 ? context.redCastleUnit : context.blueCastleUnit );
					Unit enemyCastle = ( playerIndex == 0 ? context.blueCastleUnit : context.redCastleUnit );
					IUnitAttackVisualizer castleAttackVisualizer = castle.unitVisualizer as IUnitAttackVisualizer;

					// The visualizer is told an attack started only when it implements
					// IUnitAttackVisualizer.
					if ( castleAttackVisualizer != null ) {
						castleAttackVisualizer.AttackStarted( 4, null );
					}

					// Captures the castle's damage handler, knockback stat and damage stat so all
					// three can be put back after the one-off attack below.
					IUnitDamage oldUnitDamage = castle.unitDamage;
					KnockbackStat oldKnockbackStat = castle.unitStatsModifier.unitStats.knockbackStat;
					DamageStatModifier oldDamageStat = castle.unitStatsModifier.damageStat;
					castle.unitStatsModifier.unitStats.knockbackStat = new KnockbackStat( knockbackVelocity, knockbackDuration );
					castle.unitStatsModifier.damageStat = new DamageStatModifier( damageStat );
					SimpleDamage baseDamageEffect = new SimpleDamage();
					MultipleEffect multipleEffect = new MultipleEffect();
					// The blast is a composite effect: knockback toward the enemy castle plus
					// damage over time that lasts as long as the knockback.
					multipleEffect.unitEffects.Add( new KnockbackTowardsUnitDamage {
						knockbackTarget = enemyCastle
					} );
					multipleEffect.unitEffects.Add( new DamageOverTimeEffect {
						tickDuration = runeRule.Stats["tickDuration"][runeLevel],
						millisecondsTillEffectExpires = knockbackDuration,
						damagePerTick = runeRule.Stats["damagePerTick"][runeLevel] * damageMultiplier / 1000,
						damagePerTickVsTitan = runeRule.Stats["damagePerTickVsTitan"][runeLevel] * damageMultiplier / 1000,
						damagePerTickVsBuilding = runeRule.Stats["damagePerTickVsBuilding"][runeLevel] * damageMultiplier / 1000
					} );
					// Installs the composite as effect 0 of a simple damage handler and makes it
					// the castle's handler for this single call.
					baseDamageEffect.SetDamageEffect( 0, multipleEffect );
					castle.unitDamage = baseDamageEffect;
					// The castle is immune only around this ApplyDamage call, which passes the
					// castle in both unit arguments; immunity is removed right after.
					castle.unitLife.SetDamageImmune();
					castle.unitDamage.ApplyDamage( 0, castle, castle );
					castle.unitLife.RemoveDamageImmune();
					// Restores the three captured values, leaving the castle's damage setup as it
					// was before activation.
					castle.unitStatsModifier.unitStats.knockbackStat = oldKnockbackStat;
					castle.unitStatsModifier.damageStat = oldDamageStat;
					castle.unitDamage = oldUnitDamage;
					break;
				}
				default : {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Compounds a 10 percent rise per level in thousandths, truncating each step: 0 gives
		/// 1000, 1 gives 1100, 2 gives 1210, 3 gives 1331, 4 gives 1464. Zero or negative levels
		/// skip the loop and return 1000.
		/// </summary>
		public static long CalculateLevelDamageMultiplier( int level ) {
			long multiplier = 1000;
			for ( int i = 0 ; i < level ; i++ ) {
				multiplier = multiplier * 1100 / 1000;	// %10 increase per level
			}
			return multiplier;
		}

		/// <summary>
		/// Formats the localized description text for the id with values from the rune table.
		/// Negative levels are raised to 0, and most lookups cap the level at the table's last
		/// entry, so a level past the table shows the top value.
		/// </summary>
		public string GetRuneDescription( int playerDisplayLevel, int runeLevel, int runeId ) {
			runeLevel = Math.Max( 0, runeLevel );
			string runeDescription = I2.Loc.ScriptLocalization.Get( string.Format( "RuneDescription_{0}", runeId ) );
			RuneRule runeRule = GameMaster.instance.BattleRuleset.GetRuneRule( runeId );

			switch ( runeId ) {
				case 1 : {
					// Durations are shown in whole seconds: 15500 milliseconds shows as 15.
					return string.Format( runeDescription, runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 2 : {
					return string.Format( runeDescription, runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 3 : {
					return string.Format( runeDescription, runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 4 : {
					// Multiplier stats are divided by 10 for display, so 250 shows as 25, and the
					// duration is shown in seconds.
					return string.Format(
						runeDescription,
						runeRule.Stats["damageMultiplierIncrease"][Math.Min( runeRule.Stats["damageMultiplierIncrease"].Count - 1, runeLevel )] / 10,
						runeRule.Stats["moveSpeedMultiplierIncrease"][Math.Min( runeRule.Stats["moveSpeedMultiplierIncrease"].Count - 1, runeLevel )] / 10,
						runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 5 : {
					// Indexes with runeLevel unclamped, so the level must lie within each table.
					// Tick damage is divided by 1000 before scaling: with a base of 20000 and
					// display level 3, 20000 / 1000 * 1210 / 1000 = 24.
					return string.Format(
						runeDescription,
						runeRule.Stats["radius"][runeLevel] / 1000,
						runeRule.Stats["baseDamagePerTick"][runeLevel] / 1000 * CalculateLevelDamageMultiplier( playerDisplayLevel - 1 ) / 1000,
						runeRule.Stats["duration"][runeLevel] / 1000
					);
				}
				case 6 : {
					return string.Format(
						runeDescription,
						runeRule.Stats["damageTakenMultiplierDecrease"][Math.Min( runeRule.Stats["damageTakenMultiplierDecrease"].Count - 1, runeLevel )] / 10,
						runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 7 : {
					return string.Format( runeDescription, runeRule.Stats["brambleCount"][Math.Min( runeRule.Stats["brambleCount"].Count - 1, runeLevel )] );
				}
				case 8 : {
					return string.Format(
						runeDescription,
						runeRule.Stats["spawnCountMultiplier"][Math.Min( runeRule.Stats["spawnCountMultiplier"].Count - 1, runeLevel )] / 10,
						runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 10 : {
					// The player's display level is the first format value, ahead of the health
					// multiplier.
					return string.Format( runeDescription, playerDisplayLevel, runeRule.Stats["currentHealthMultiplier"][Math.Min( runeRule.Stats["currentHealthMultiplier"].Count - 1, runeLevel )] / 10 );
				}
				case 11 : {
					return string.Format( runeDescription, runeRule.Stats["armorPercentAdd"][Math.Min( runeRule.Stats["armorPercentAdd"].Count - 1, runeLevel )] / 10 );
				}
				case 12 : {
					return string.Format(
						runeDescription,
						runeRule.Stats["spawnCount"][Math.Min( runeRule.Stats["spawnCount"].Count - 1, runeLevel )],
						runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 13 : {
					return string.Format( runeDescription, runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000 );
				}
				case 15 : {
					return string.Format( runeDescription, runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000 );
				}
				case 16 : {
					return string.Format(
						runeDescription,
						runeRule.Stats["boulderCount"][Math.Min( runeRule.Stats["boulderCount"].Count - 1, runeLevel )],
						playerDisplayLevel,
						runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 17 : {
					return string.Format(
						runeDescription,
						runeRule.Stats["reverseDamageMultiplier"][Math.Min( runeRule.Stats["reverseDamageMultiplier"].Count - 1, runeLevel )] / 10,
						runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000
					);
				}
				case 20 : {
					int levelAdjustment = runeRule.Stats["levelAdjustment"][Math.Min( runeRule.Stats["levelAdjustment"].Count - 1, runeLevel )];
					// The sign is written out with a space: an adjustment of -2 shows as "- 2",
					// and 0 or more as "+ " followed by the number in the current culture's N0
					// format.
					string levelIndicator = ( levelAdjustment < 0 ? "- " : "+ ") + ( Math.Abs( levelAdjustment ).ToString( "N0" ) );
					return string.Format( runeDescription, levelIndicator );
				}
				case 22 : {
					// Damage values use the multiplier for display level minus one; display level
					// 1 gives level 0, or 1000, and display level 0 gives -1, which also returns
					// 1000. The last value is knockback duration times velocity over a million:
					// 500 and 8000 give 4.
					return string.Format(
						runeDescription,
						( runeRule.Stats["damage"][Math.Min( runeRule.Stats["damage"].Count - 1, runeLevel )] / 1000 * CalculateLevelDamageMultiplier( playerDisplayLevel - 1 ) / 1000 ).ToString( "N0" ),
						( runeRule.Stats["damageVsTitan"][Math.Min( runeRule.Stats["damageVsTitan"].Count - 1, runeLevel )] / 1000 * CalculateLevelDamageMultiplier( playerDisplayLevel - 1 ) / 1000 ).ToString( "N0" ),
						( runeRule.Stats["knockbackDuration"][Math.Min( runeRule.Stats["knockbackDuration"].Count - 1, runeLevel )] * runeRule.Stats["knockbackVelocity"][Math.Min( runeRule.Stats["knockbackVelocity"].Count - 1, runeLevel )] ) / 1000 / 1000
					);
				}
				default : {
					// Returns an empty string for any id without a case, including 9, 14, 18, 19
					// and 21.
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns the single value shown per rune upgrade, formatted into a named localized
		/// template such as a seconds or count string. Levels below 0 become 0, and most lookups
		/// cap at the table's last entry.
		/// </summary>
		public string GetRuneUpgradeStat( int runeId, int runeLevel, int playerDisplayLevel ) {
			runeLevel = Math.Max( 0, runeLevel );
			RuneRule runeRule = GameMaster.instance.BattleRuleset.GetRuneRule( runeId );
			
			switch ( runeId ) {
				case 1 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 2 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 3 : {
					// Runes 3 and 5 index the duration table with runeLevel unclamped, so the
					// level must lie within the table.
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["duration"][runeLevel] / 1000 );
				}
				case 4 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "BonusDamageCount" ), runeRule.Stats["damageMultiplierIncrease"][Math.Min( runeRule.Stats["damageMultiplierIncrease"].Count - 1, runeLevel )] / 10 );
				}
				case 5 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["duration"][runeLevel] / 1000 );
				}
				case 6 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "DamageReductionCount" ), runeRule.Stats["damageTakenMultiplierDecrease"][Math.Min( runeRule.Stats["damageTakenMultiplierDecrease"].Count - 1, runeLevel )] / 10 );
				}
				case 7 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "BramblesCount" ), runeRule.Stats["brambleCount"][Math.Min( runeRule.Stats["brambleCount"].Count - 1, runeLevel )] );
				}
				case 8 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "WarriorsCount" ), runeRule.Stats["spawnCountMultiplier"][Math.Min( runeRule.Stats["spawnCountMultiplier"].Count - 1, runeLevel )] / 10 );
				}
				case 9 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["duration"][Math.Min( runeRule.Stats["duration"].Count - 1, runeLevel )] / 1000 );
				}
				case 10 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "HealthCount" ), runeRule.Stats["currentHealthMultiplier"][Math.Min( runeRule.Stats["currentHealthMultiplier"].Count - 1, runeLevel )] / 10 );
				}
				case 11 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "BonusHealthCount" ), runeRule.Stats["armorPercentAdd"][Math.Min( runeRule.Stats["armorPercentAdd"].Count - 1, runeLevel )] / 10 );
				}
				case 12 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "TentaclesCount" ), runeRule.Stats["spawnCount"][Math.Min( runeRule.Stats["spawnCount"].Count - 1, runeLevel )] );
				}
				case 13 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000 );
				}
				case 15 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "SecondsCount" ), runeRule.Stats["effectDuration"][Math.Min( runeRule.Stats["effectDuration"].Count - 1, runeLevel )] / 1000 );
				}
				case 16 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "BouldersCount" ), runeRule.Stats["boulderCount"][Math.Min( runeRule.Stats["boulderCount"].Count - 1, runeLevel )] );
				}
				case 17 : {
					return string.Format( I2.Loc.ScriptLocalization.Get( "HealCount" ), runeRule.Stats["reverseDamageMultiplier"][Math.Min( runeRule.Stats["reverseDamageMultiplier"].Count - 1, runeLevel )] / 10 );
				}
				case 20 : {
					int levelAdjustment = runeRule.Stats["levelAdjustment"][Math.Min( runeRule.Stats["levelAdjustment"].Count - 1, runeLevel )];
					// Same signed level text as the description for rune 20.
					string levelIndicator = ( levelAdjustment < 0 ? "- " : "+ ") + ( Math.Abs( levelAdjustment ).ToString( "N0" ) );
					return string.Format( I2.Loc.ScriptLocalization.Get( "LevelCount" ), levelIndicator );
				}
				case 22 : {
					// Same knockback distance as the description: duration times velocity divided
					// by 1000 twice.
					return string.Format( I2.Loc.ScriptLocalization.Get( "KnockbackCount" ), ( runeRule.Stats["knockbackDuration"][Math.Min( runeRule.Stats["knockbackDuration"].Count - 1, runeLevel )] * runeRule.Stats["knockbackVelocity"][Math.Min( runeRule.Stats["knockbackVelocity"].Count - 1, runeLevel )] ) / 1000 / 1000 );
				}
				default : {
					// Ids with no case here, including 14, 18, 19 and 21, get an empty string.
					return string.Empty;
				}
			}
		}
	}
}
