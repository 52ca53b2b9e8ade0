/*
 * Tutorial stages, two match and two metagame, with None as 0.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum Tutorial
    {
        None,
        TutorialFirstMatch,
        TutorialSecondMatch,
        TutorialFirstMetagame,
        TutorialSecondMetagame
    }
}
