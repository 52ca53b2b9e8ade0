using System;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Takes currentTime explicitly, so the check stays repeatable for a given time.
    /// </summary>
    public interface IGameTutorialProvider
    {
        // NOTE: Parameter currentTutorial does NOT get used in some instances like Third and Fourth Tutorial 
        bool TutorialStateIsValid(MetaRuleset rules, Player player, Tutorial currentTutorial, int currentStep, DateTime currentTime);        
    }
}
