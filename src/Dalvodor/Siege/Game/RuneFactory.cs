/*
 * Handles each player's single rune play in a lockstep match. Initialize sets up every player's
 * rune from their active deck and sizes the played flags. PlayRune then checks the flag, that a
 * rule exists, the match-time window and mana. On successful activation it raises RuneActivated
 * with an expiry frame. Initialize must run before PlayRune, which relies on the context and flags
 * set there.
 */
using System;
using Dalvodor.Siege.Game;
using Dalvodor.Siege.SharedDataDefinitions;
using Dalvodor.Lockstep.Simulation;

    namespace Dalvodor.Siege.Game
    {
        public class RuneFactory
        {
            /// <summary>
            /// Receives the player index and the simulation frame at which the rune's display ends.
            /// </summary>
            public Action<int, long> RuneActivated;
            private GameSimulationContext  gameSimulationContext;
            private IGameRuneImplementation runeImplementation;
            /// <summary>
            /// One flag per player, indexed like playerProfiles; once true, later PlayRune calls
            /// for that player return early.
            /// </summary>
            public bool[] runePlayed;

            public RuneFactory()
            {
            }

            public void Initialize(GameSimulationContext gameSimulationContext, IGameRuneImplementation runeImplementation)
            {
                this.gameSimulationContext = gameSimulationContext;
                this.runeImplementation = runeImplementation;

                // Sized from playerProfiles so playerIndex maps directly; an index outside that
                // range throws in PlayRune.
                runePlayed = new bool[gameSimulationContext.playerProfiles.Length];

                for (int i = 0; i < gameSimulationContext.playerProfiles.Length; i++)
                {
                    runeImplementation.InitializeForRune(gameSimulationContext, i, gameSimulationContext.playerProfiles[i].ActiveDeck.RuneId, gameSimulationContext.playerProfiles[i].ActiveDeck.RuneLevel);                 
                }
            }

            public void PlayRune(int playerIndex)
            {
                if (runePlayed[playerIndex])
                {
                    return;
                }

                int runeId = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.RuneId;
                int runeLevel = gameSimulationContext.playerProfiles[playerIndex].ActiveDeck.RuneLevel;
                RuneRule runeRule = gameSimulationContext.ruleset.GetRuneRule(runeId);

                if (runeRule == null)
                {
                    return;
                }

                // Elapsed match time in milliseconds, e.g. frame 300 with 50 ms frames gives
                // 15000.
                long matchDuration = gameSimulationContext.lockstepSimulation.SimulationFrame * LockstepSimulation.FrameMilliseconds;

                // Both bounds are inclusive, so plays exactly at the start or end time pass.
                if (matchDuration < gameSimulationContext.ruleset.MatchRuleset.StartRunePlayableTime
                    || matchDuration > gameSimulationContext.ruleset.MatchRuleset.EndRunePlayableTime)
                {
                    return;
                }

                // Mana is taken before activation, which is why a failed activation refunds it.
                if (!gameSimulationContext.manaManager.SpendMana(playerIndex, runeRule.ManaCost))
                {
                    return;
                }

                // Marked as played only if activation reports success; a false return gives the
                // mana back (on both sides alike, as the simulation does) and leaves the rune
                // playable again, with nothing shown as active.
                runePlayed[playerIndex] = runeImplementation.ActivateRune(gameSimulationContext, playerIndex, runeId, runeLevel);
                if (!runePlayed[playerIndex])
                {
                    // The refund goes through the milli-mana call, so ManaCost is scaled by 1000.
                    gameSimulationContext.manaManager.AddMilliMana(playerIndex, runeRule.ManaCost * 1000L);
                    return;
                }
                // The display duration for this level is converted to frames by integer division,
                // rounding down; e.g. 5000 ms at 50 ms frames adds 100 frames.
                long expirationFrame = gameSimulationContext.lockstepSimulation.SimulationFrame + runeRule.Stats["displayDuration"][runeLevel] / LockstepSimulation.FrameMilliseconds;

                if (RuneActivated != null)
                {
                    RuneActivated(playerIndex, expirationFrame);
                }
            }
        }
    }
