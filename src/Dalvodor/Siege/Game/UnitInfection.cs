/*
 * Tracks one unit's contagion infection. Initialize reads the spell's ContagionCardStat, may
 * spread the contagion around the unit at once, and sets the tick count. SimulationUpdate then
 * accumulates time, dealing damage and rolling for further spread each tick. When ticks run out or
 * the unit dies, the infection queues itself on the spell's infectionsToRemove list rather than
 * removing itself.
 */
using Dalvodor.Lockstep.Collections;
using Dalvodor.Lockstep.Logging;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.Persistence;
using Dalvodor.Siege.SharedDataDefinitions;

namespace Dalvodor.Siege.Game
{
    public class UnitInfection
    {
        GameSimulationContext gameSimulationContext;
        public ContagionCard spell;
        public long accumulatedTickMilliseconds;
        Unit infectedUnit;
        bool hasTriggeredInitalTick;           // Used to only trigger an initial tick when the unit collides with explosion (1 of the colliding explosions) not every explosion
        bool shouldTriggerInitalTick = true;    // used to ignite units already colliding when the spell lands
        public int ticksRemaining;
        ContagionCardStat contagionStats;
        public void Initialize(GameSimulationContext gameSimulationContext, Unit infectedUnit, bool shouldTriggerInitalTick, ContagionCard spell)
        {
            contagionStats = spell.cardStats as ContagionCardStat;
            this.gameSimulationContext = gameSimulationContext;
            this.infectedUnit = infectedUnit;
            this.spell = spell;
            ticksRemaining = contagionStats.numberOfTicks;
        
            if (shouldTriggerInitalTick && !hasTriggeredInitalTick && this.infectedUnit != null)
            {
                // The first roll gets a boosted chance: with spreadChance 200 the threshold is
                // (1000 - 200) / 8 + 200 = 300 out of 1000, using integer division.
                if (gameSimulationContext.randomSystem.genrand_intToN(1000) < ((1000 - contagionStats.spreadChance) / 8 + contagionStats.spreadChance))
                {
                    spell.SpreadContagion(infectedUnit.Position, infectedUnit.RadiusFixed + contagionStats.secondaryRadius, false);
                    hasTriggeredInitalTick = true;
                    shouldTriggerInitalTick = false;
                }
            }
            // Here shouldTriggerInitalTick is the parameter, not the field. So the stored flag
            // ends false only when the initial spread fired in this call, and true otherwise.
            if (!shouldTriggerInitalTick && !hasTriggeredInitalTick) {
                shouldTriggerInitalTick = true;
            }
            this.shouldTriggerInitalTick = shouldTriggerInitalTick;
            spell.visualization?.InitializeUnitEffect(infectedUnit);
        }

        public void SimulationUpdate(long elapsedMilliseconds)
        {
            accumulatedTickMilliseconds += elapsedMilliseconds;
            // Only one tick runs per update; the excess carries over. With tickDuration 500 and
            // 1200 accumulated, one tick leaves 700, so the next update ticks again.
            if (accumulatedTickMilliseconds >= contagionStats.tickDuration)
            {
                // Titan units take titanDamagePerTick instead of damagePerTick.
                if (infectedUnit.unitStatsModifier.lifeStat.isTitan) {
                    infectedUnit.unitLife.TakeDamage(infectedUnit, contagionStats.titanDamagePerTick);
                } else {
                    infectedUnit.unitLife.TakeDamage(infectedUnit, contagionStats.damagePerTick);
                }
                if (gameSimulationContext.randomSystem.genrand_intToN(1000) < contagionStats.spreadChance)
                {
                    spell.SpreadContagion(infectedUnit.Position, infectedUnit.RadiusFixed + contagionStats.secondaryRadius, shouldTriggerInitalTick);
                }
                ticksRemaining--;
                accumulatedTickMilliseconds -= contagionStats.tickDuration;
            }

            // Checked on every update, not only on ticks, so a unit killed by other damage ends
            // its infection on the next update.
            if (ticksRemaining <= 0 || infectedUnit.unitLife.currentLifeFraction <= 0)
            {
                spell.visualization?.RemoveUnitEffectNow(infectedUnit);
                spell.infectionsToRemove.Add(this);
            }
        }
    }
}
