/*
 * Builds, for each player, the stat object each card needs and decides what happens when that card
 * is played. InitializeForCard runs first for a player and card. It marks any spawned unit as
 * required, chooses a stat class by the card's group, and stores the stat in the context's card
 * factory under that player and card. Unit cards also register a unit stat whose cost is the mana
 * cost times 1000, split across the spawn count for castle spawns. PlayCard later fetches the
 * stored stat, casts it back to the class chosen at setup, and either spawns units through the
 * unit factory or passes the card to PlaySpell, which builds and initializes a spell object. The
 * class has no fields, so all shared state lives in the GameSimulationContext passed to each call.
 */
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    /// <summary>
    /// Implements IGameCardImplementation with no per-instance state. The case lists in the four
    /// switches below are keyed by CardId and must agree, because the stat class a card gets during
    /// setup is the class its play branch casts to.
    /// </summary>
    public class SiegeCardImplementation : IGameCardImplementation
    {
        public SiegeCardImplementation() { }

        /// <summary>
        /// Sets up one card for one player at the given level; this must run before PlayCard for
        /// the same player and card, because PlayCard only reads back what this method stores in
        /// the card factory.
        /// </summary>
        public void InitializeForCard(GameSimulationContext context, int playerIndex, CardRule cardRule, int cardLevel)
        {
            // Mark unit as required if required by card.
            if (cardRule.SpawnsUnit != 0)
            {
                // This runs before the type switch, so every card with a nonzero SpawnsUnit gets
                // its unit marked, spell-path cards included, whatever stat class the switch later
                // picks.
                context.unitFactory.MarkUnitRequired(cardRule.SpawnsUnit);
            }

            // Sorts the card into one of three groups: units deployed from the castle, units
            // placed where the card is played, and everything else, which goes to the spell path;
            // a card that is in neither unit list reaches AddSpellCardStat even if it spawns a
            // unit, and that method's default case then decides.
            switch (cardRule.CardId)
            {
                // Castle-deployed units: these get a SpawnUnitAtCastleCardStat, which is the type
                // PlayCard casts to for this same list before calling SpawnUnitsAtCastle.
                case CardId.Swordsman:
                case CardId.Dragonling:
                case CardId.Boar:
                case CardId.Ninja:
                case CardId.Werewolf:
                case CardId.Sorcerer:
                case CardId.Archer:
                case CardId.Huntress:
                case CardId.Ballista:
                case CardId.Bombard:
                case CardId.Minotaur:
                case CardId.Gorgon:
                case CardId.ShieldKnight:
                case CardId.Gyrocopter:
                case CardId.Banshee:
                case CardId.Armadillo:
                case CardId.Corrupted:
                case CardId.OrcBerserker:
                case CardId.Sniper:
                case CardId.Healer:
                case CardId.WitchDoctor:
                case CardId.Sapper:
                case CardId.Mortar:
                case CardId.Valkyrie:
                case CardId.ManaCannon:
                    this.AddSpawnUnitAtCastleCardStat(context, cardRule, playerIndex, cardLevel);
                    break;
                // Field-placed units: these get a SpawnUnitCardStat; PlayCard later splits this
                // group, sending TitanKiller, CorruptedPool and Tentacle to SpawnUnitOnFullField
                // and the rest to SpawnUnitOnField.
                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.MonkeyKing:
                case CardId.Tentacle:
                case CardId.BoarTower:
                case CardId.AntiAirBuilding:
                    this.AddSpawnUnitCardStat(context, cardRule, playerIndex, cardLevel);
                    break;
                default:
                    // Any card not in the two unit lists is treated as a spell here, and
                    // AddSpellCardStat throws if it has no case for the card and the card spawns
                    // no unit.
                    this.AddSpellCardStat(context, cardRule, playerIndex, cardLevel);
                    break;
            }
        }

        /// <summary>
        /// Registers a field-placed unit card: a card stat keyed by player and card, plus one unit
        /// stat for the spawned unit, costed at the full mana cost scaled by 1000.
        /// </summary>
        private void AddSpawnUnitCardStat(GameSimulationContext context, CardRule cardRule, int playerIndex, int cardLevel)
        {
            SpawnUnitCardStat cardStat = new SpawnUnitCardStat();
            // Initialize has to run before unitId is read below, since the unit stat is registered
            // from the value held on this freshly initialized stat.
            cardStat.Initialize(cardRule, playerIndex, cardLevel);
            // The stat is stored per player, so two players holding the same card at different
            // levels each keep a separate stat.
            context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);

            // One unit comes from one card, so the whole card cost goes to that unit: a ManaCost
            // of 4 is passed as 4 * 1000 = 4000.
            context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000);
        }

        /// <summary>
        /// Registers a castle-deployed unit card, whose play spawns spawnCount copies of one unit,
        /// so the unit's registered cost is a share of the card's cost.
        /// </summary>
        private void AddSpawnUnitAtCastleCardStat(GameSimulationContext context, CardRule cardRule, int playerIndex, int cardLevel)
        {
            SpawnUnitAtCastleCardStat cardStat = new SpawnUnitAtCastleCardStat();
            // unitId and spawnCount are both read from this stat below, so Initialize must have
            // run on it first.
            cardStat.Initialize(cardRule, playerIndex, cardLevel);
            context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);

            // The card cost is spread over every unit it spawns: a ManaCost of 6 with a spawnCount
            // of 3 gives 6 * 1000 / 3 = 2000 per unit. spawnCount is a divisor here, so it must
            // not be zero.
            context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000 / cardStat.spawnCount);
        }

        /// <summary>
        /// Picks the stat subclass for a spell-path card. Each case builds the stat, initializes it
        /// from the rule, player and level, and stores it under the player and card, so PlaySpell
        /// can later cast it to the same subclass. Unlike the unit helpers, the named spell cases
        /// register no unit stat.
        /// </summary>
        private void AddSpellCardStat(GameSimulationContext context, CardRule cardRule, int playerIndex, int cardLevel)
        {
            switch (cardRule.CardId)
            {
                // Fireball gets its own stat class; PlaySpell casts to FireballCardStat for
                // FireballCard, so the two classes must stay matched.
                case CardId.Fireball:
                {
                    FireballCardStat cardStat = new FireballCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Coldsnap:
                {
                    ColdsnapCardStat cardStat = new ColdsnapCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Haste:
                {
                    HasteCardStat cardStat = new HasteCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.ArcaneAegis:
                {
                    ArcaneAegisCardStat cardStat = new ArcaneAegisCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.TidalWave:
                {
                    TidalWaveCardStat cardStat = new TidalWaveCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.MonkeyKing:
                case CardId.Tentacle:
                case CardId.BoarTower:
                {
                    CardStat cardStat = new CardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // ChainLightningCardStat is what ChainLightningCard receives in PlaySpell; a
                // different class stored here would make that cast yield null.
                case CardId.ChainLightning:
                {
                    ChainLightningCardStat cardStat = new ChainLightningCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // HealingRay pairs with HealingRaySpell in PlaySpell, not with a class named like
                // the other card classes; the stat class is still HealingRayCardStat.
                case CardId.HealingRay:
                {
                    HealingRayCardStat cardStat = new HealingRayCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Sludge:
                {
                    SludgeCardStat cardStat = new SludgeCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.HoldTheLine:
                {
                    HoldTheLineCardStat cardStat = new HoldTheLineCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Reinforce:
                {
                    ReinforceCardStat cardStat = new ReinforceCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.ShieldBreak:
                {
                    ShieldBreakCardStat cardStat = new ShieldBreakCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Enrage:
                {
                    EnrageCardStat cardStat = new EnrageCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Grow:
                {
                    GrowCardStat cardStat = new GrowCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // The Retreat card uses the Recall stat class, and PlaySpell pairs it with
                // RecallCard, so the names differ from the identifier on purpose of the mapping
                // only.
                case CardId.Retreat:
                {
                    RecallCardStat cardStat = new RecallCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Contagion:
                {
                    ContagionCardStat cardStat = new ContagionCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.ArrowStorm:
                {
                    ArrowStormCardStat cardStat = new ArrowStormCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.GravityWell:
                {
                    GravityWellCardStat cardStat = new GravityWellCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Wisp:
                {
                    WispCardStat cardStat = new WispCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // Ninjutsu, BramblePatch, Landmines and Gorgonzola all share
                // SpawnMultiUnitsCardStat, and PlaySpell plays all four through
                // SpawnMultiUnitsCard; what each one spawns comes from its own card rule via
                // Initialize.
                case CardId.Ninjutsu:
                {
                    SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // Wall's stat is stored unchanged; its play position is clamped later in
                // PlaySpell, not here.
                case CardId.Wall:
                {
                    WallCardStat cardStat = new WallCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.FireStorm:
                {
                    FireStormCardStat cardStat = new FireStormCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.BramblePatch:
                {
                    SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Portal:
                {
                    PortalCardStat cardStat = new PortalCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Blizzard:
                {
                    BlizzardCardStat cardStat = new BlizzardCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Protection:
                {
                    ProtectionCardStat cardStat = new ProtectionCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Landmines:
                {
                    SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.HealingCircle:
                {
                    HealingCircleCardStat cardStat = new HealingCircleCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Boulder:
                {
                    BoulderCardStat cardStat = new BoulderCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                case CardId.Gorgonzola:
                {
                    SpawnMultiUnitsCardStat cardStat = new SpawnMultiUnitsCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // Unsummon uses the general RadiusSpellCardStat rather than a class of its own,
                // and PlaySpell casts to that same class for UnsummonCard.
                case CardId.Unsummon:
                {
                    RadiusSpellCardStat cardStat = new RadiusSpellCardStat();
                    cardStat.Initialize(cardRule, playerIndex, cardLevel);
                    context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                    break;
                }
                // Fallback for any card id without a named case: unit-spawning cards are set up
                // like the unit helpers, and anything else fails here during setup.
                default:
                {
                    if (cardRule.SpawnsUnit != 0)
                    {
                        // A "spawnPattern" entry in the rule's stats is what selects castle
                        // deployment over field placement for a card that has no named case.
                        if (cardRule.Stats.ContainsKey("spawnPattern"))
                        {
                            SpawnUnitAtCastleCardStat cardStat = new SpawnUnitAtCastleCardStat();
                            cardStat.Initialize(cardRule, playerIndex, cardLevel);
                            context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                            // Same cost split as AddSpawnUnitAtCastleCardStat: the card cost times
                            // 1000, shared over spawnCount units.
                            context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000 / cardStat.spawnCount);
                        }
                        else
                        {
                            SpawnUnitCardStat cardStat = new SpawnUnitCardStat();
                            cardStat.Initialize(cardRule, playerIndex, cardLevel);
                            context.cardFactory.SetCardStat(playerIndex, cardRule.CardId, cardStat);
                            // Same as AddSpawnUnitCardStat: the single spawned unit carries the
                            // full card cost times 1000.
                            context.unitFactory.AddUnitStat(cardStat.unitId, playerIndex, cardLevel, cardRule.ManaCost * 1000);
                        }
                    }
                    else
                    {
                        // A card that spawns no unit and has no case above throws
                        // NotImplementedException, naming the card id.
                        throw new System.NotImplementedException("No card stat for unknown spell card: " + cardRule.CardId);
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Plays a card for a player at a board position. It fetches the stat stored by
        /// InitializeForCard and branches on the card id. Castle units spawn at the castle, field
        /// units spawn at the position, and spells go through PlaySpell.
        /// </summary>
        public void PlayCard(GameSimulationContext context, int playerIndex, int cardId, Vector2Fixed position)
        {
            // Reads the stat stored for this player and card; each branch below casts it with as,
            // so a stat of another class would give null and the member access after it would
            // throw.
            CardStat cardStat = context.cardFactory.GetCardStat(playerIndex, cardId);
            // cardId arrives as an int and is cast to CardId to pick the branch; a value with no
            // case ends in the default throw.
            switch ((CardId)cardId)
            {
                case CardId.Swordsman:
                case CardId.Dragonling:
                case CardId.Boar:
                case CardId.Ninja:
                case CardId.Werewolf:
                case CardId.Sorcerer:
                case CardId.Archer:
                case CardId.Huntress:
                case CardId.Ballista:
                case CardId.Bombard:
                case CardId.Minotaur:
                case CardId.Gorgon:
                case CardId.ShieldKnight:
                case CardId.Gyrocopter:
                case CardId.Banshee:
                case CardId.Armadillo:
                case CardId.Corrupted:
                case CardId.OrcBerserker:
                case CardId.Sniper:
                case CardId.Healer:
                case CardId.WitchDoctor:
                case CardId.Sapper:
                case CardId.Mortar:
                case CardId.Valkyrie:
                case CardId.ManaCannon:
                    {
                        // This list matches the castle group in InitializeForCard, so the stored
                        // stat is a SpawnUnitAtCastleCardStat.
                        SpawnUnitAtCastleCardStat spawnUnitAtCastleCardStat = cardStat as SpawnUnitAtCastleCardStat;
                        // position is not used in this branch: the player's unit stat, registered
                        // at setup with the split cost, is looked up by unitId, and spawnCount
                        // copies are deployed at the castle following spawnPattern.
                        context.unitFactory.SpawnUnitsAtCastle(playerIndex, context.unitFactory.GetUnitStats(spawnUnitAtCastleCardStat.unitId, playerIndex), spawnUnitAtCastleCardStat.spawnCount, spawnUnitAtCastleCardStat.spawnPattern);
                        break;
                    }
                case CardId.SiegeGolem:
                case CardId.Hydra:
                case CardId.ManaTower:
                case CardId.SwordsmanTower:
                case CardId.WindElemental:
                case CardId.OrcThrasher:
                case CardId.AttackTower:
                case CardId.Martyr:
                case CardId.FireElemental:
                case CardId.Phantom:
                case CardId.ManaTroll:
                case CardId.Trebuchet:
                case CardId.MonkeyKing:
                case CardId.BoarTower:
                case CardId.AntiAirBuilding:
                    {
                        // These cards got a SpawnUnitCardStat at setup, so the cast matches and
                        // unitId names the unit to place.
                        SpawnUnitCardStat spawnUnitCardStat = cardStat as SpawnUnitCardStat;
                        // A single unit is placed at the played position; this branch passes the
                        // unit id, not a unit stat object as the castle branch does.
                        context.unitFactory.SpawnUnitOnField(playerIndex, spawnUnitCardStat.unitId, position);
                        break;
                    }
                case CardId.TitanKiller:
                case CardId.CorruptedPool:
                case CardId.Tentacle:
                    {
                        // Same stat class as the branch above, but these three cards spawn through
                        // SpawnUnitOnFullField instead of SpawnUnitOnField.
                        SpawnUnitCardStat spawnUnitCardStat = cardStat as SpawnUnitCardStat;
                        context.unitFactory.SpawnUnitOnFullField(playerIndex, spawnUnitCardStat.unitId, position);
                        break;
                    }
                // Every spell case that AddSpellCardStat names is listed here, so each one reaches
                // PlaySpell with the stat subclass stored for it.
                case CardId.Fireball:
                case CardId.ArcaneAegis:
                case CardId.TidalWave:
                case CardId.Haste:
                case CardId.Grow:
                case CardId.HoldTheLine:
                case CardId.Reinforce:
                case CardId.Retreat:
                case CardId.Sludge:
                case CardId.ShieldBreak:
                case CardId.HealingRay:
                case CardId.Enrage:
                case CardId.Contagion:
                case CardId.Coldsnap:
                case CardId.ChainLightning:
                case CardId.ArrowStorm:
                case CardId.GravityWell:
                case CardId.Wisp:
                case CardId.Ninjutsu:
                case CardId.Wall:
                case CardId.FireStorm:
                case CardId.BramblePatch:
                case CardId.Portal:
                case CardId.Blizzard:
                case CardId.Protection:
                case CardId.Landmines:
                case CardId.HealingCircle:
                case CardId.Boulder:
                case CardId.Gorgonzola:
                case CardId.Unsummon:
                    // The uncast stat is passed on as is, and PlaySpell casts it per card.
                    this.PlaySpell(context, cardId, cardStat, playerIndex, position);
                    break;
                default:
                    // Any other id throws NotImplementedException here, before any spawn or spell
                    // runs.
                    throw new System.NotImplementedException("Unknown card identifier: " + cardId + " cannot play card");
            }
        }

        /// <summary>
        /// Builds the spell object for one spell card and initializes it with the context, player,
        /// target position and the card's stat, cast to the class AddSpellCardStat stored. The
        /// object is not kept by this method; it is only handed the context in its Initialize call.
        /// </summary>
        private void PlaySpell(GameSimulationContext context, int cardId, CardStat cardStat, int playerIndex, Vector2Fixed position)
        {
            switch ((CardId)cardId)
            {
                case CardId.HealingRay:
                {
                    // HealingRay is the only case whose play object is named a spell rather than a
                    // card; it still takes the HealingRayCardStat stored at setup.
                    HealingRaySpell spell = new HealingRaySpell();
                    HealingRayCardStat thisCardStat = cardStat as HealingRayCardStat;
                    spell.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Fireball:
                {
                    FireballCard card = new FireballCard();
                    FireballCardStat thisCardStat = cardStat as FireballCardStat;
                    // Initialize gets the same context the whole game uses, along with the raw
                    // position as played.
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Haste:
                {
                    HasteCard card = new HasteCard();
                    HasteCardStat thisCardStat = cardStat as HasteCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Coldsnap:
                {
                    ColdsnapCard card = new ColdsnapCard();
                    ColdsnapCardStat thisCardStat = cardStat as ColdsnapCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.ArcaneAegis:
                {
                    ArcaneAegisCard card = new ArcaneAegisCard();
                    ArcaneAegisCardStat thisCardStat = cardStat as ArcaneAegisCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.ChainLightning:
                {
                    ChainLightningCard card = new ChainLightningCard();
                    ChainLightningCardStat thisCardStat = cardStat as ChainLightningCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.TidalWave:
                {
                    TidalWaveCard card = new TidalWaveCard();
                    TidalWaveCardStat thisCardStat = cardStat as TidalWaveCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Sludge:
                {
                    SludgeCard card = new SludgeCard();
                    SludgeCardStat thisCardStat = cardStat as SludgeCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.ShieldBreak:
                {
                    ShieldBreakCard card = new ShieldBreakCard();
                    ShieldBreakCardStat thisCardStat = cardStat as ShieldBreakCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.HoldTheLine:
                {
                    HoldTheLineCard card = new HoldTheLineCard();
                    HoldTheLineCardStat thisCardStat = cardStat as HoldTheLineCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Reinforce:
                {
                    ReinforceCard card = new ReinforceCard();
                    ReinforceCardStat thisCardStat = cardStat as ReinforceCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Enrage:
                {
                    EnrageCard card = new EnrageCard();
                    EnrageCardStat thisCardStat = cardStat as EnrageCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Grow:
                {
                    GrowCard card = new GrowCard();
                    GrowCardStat thisCardStat = cardStat as GrowCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Retreat:
                {
                    // Retreat plays through RecallCard with RecallCardStat, matching the pairing
                    // made in AddSpellCardStat.
                    RecallCard card = new RecallCard();
                    RecallCardStat thisCardStat = cardStat as RecallCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Contagion:
                {
                    ContagionCard card = new ContagionCard();
                    ContagionCardStat thisCardStat = cardStat as ContagionCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.ArrowStorm:
                {
                    ArrowStormCard card = new ArrowStormCard();
                    ArrowStormCardStat thisCardStat = cardStat as ArrowStormCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.GravityWell:
                {
                    GravityWellCard card = new GravityWellCard();
                    GravityWellCardStat thisCardStat = cardStat as GravityWellCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Wisp:
                {
                    WispCard card = new WispCard();
                    WispCardStat thisCardStat = cardStat as WispCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Ninjutsu:
                {
                    // One SpawnMultiUnitsCard class serves Ninjutsu, BramblePatch, Landmines and
                    // Gorgonzola; the differences between them come from each card's stored stat.
                    SpawnMultiUnitsCard card = new SpawnMultiUnitsCard();
                    SpawnMultiUnitsCardStat thisCardStat = cardStat as SpawnMultiUnitsCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Wall:
                {
                    WallCard card = new WallCard();
                    WallCardStat thisCardStat = cardStat as WallCardStat;
                    // Wall is the only spell whose position is changed before use: the unit
                    // factory restricts it for this player before the wall card is initialized, so
                    // the card sees the adjusted point.
                    position = context.unitFactory.RestrictSpawnPosition(playerIndex, position, 0L);
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.FireStorm:
                {
                    FireStormCard card = new FireStormCard();
                    FireStormCardStat thisCardStat = cardStat as FireStormCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.BramblePatch:
                {
                    SpawnMultiUnitsCard card = new SpawnMultiUnitsCard();
                    SpawnMultiUnitsCardStat thisCardStat = cardStat as SpawnMultiUnitsCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Portal:
                {
                    PortalCard card = new PortalCard();
                    PortalCardStat thisCardStat = cardStat as PortalCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Blizzard:
                {
                    BlizzardCard card = new BlizzardCard();
                    BlizzardCardStat thisCardStat = cardStat as BlizzardCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Protection:
                {
                    ProtectionCard card = new ProtectionCard();
                    ProtectionCardStat thisCardStat = cardStat as ProtectionCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Landmines:
                {
                    SpawnMultiUnitsCard card = new SpawnMultiUnitsCard();
                    SpawnMultiUnitsCardStat thisCardStat = cardStat as SpawnMultiUnitsCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.HealingCircle:
                {
                    HealingCircleCard card = new HealingCircleCard();
                    HealingCircleCardStat thisCardStat = cardStat as HealingCircleCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Boulder:
                {
                    BoulderCard card = new BoulderCard();
                    BoulderCardStat thisCardStat = cardStat as BoulderCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Gorgonzola:
                {
                    SpawnMultiUnitsCard card = new SpawnMultiUnitsCard();
                    SpawnMultiUnitsCardStat thisCardStat = cardStat as SpawnMultiUnitsCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                case CardId.Unsummon:
                {
                    UnsummonCard card = new UnsummonCard();
                    // UnsummonCard takes the general RadiusSpellCardStat that AddSpellCardStat
                    // stored for Unsummon.
                    RadiusSpellCardStat thisCardStat = cardStat as RadiusSpellCardStat;
                    card.Initialize(context, playerIndex, position, thisCardStat);
                    break;
                }
                default:
                    // An id that passed PlayCard's spell list but has no case here throws
                    // NotImplementedException; the two lists hold the same cards and need to stay
                    // that way.
                    throw new System.NotImplementedException("Unknown card identifier " + cardId + " cannot play spell");
            }
        }
    }
}
