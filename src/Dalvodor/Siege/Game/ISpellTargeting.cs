/*
 * Declares how a spell chooses its initial target units from the simulation context, a fixed-point
 * origin and the card's stats.
 */
using UnityEngine;
using Dalvodor.Lockstep.Math;
using Dalvodor.Siege.SharedDataDefinitions;
using System.Collections.Generic;

namespace Dalvodor.Siege.Game
{
    public interface ISpellTargeting
    {
        IEnumerable<Unit> GetInitialTargets(GameSimulationContext gameSimulationContext, Vector2Fixed origin, CardStat cardStats);    
    }
}
