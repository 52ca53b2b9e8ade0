/*
 * Emote-related events: an emote received, match start and end, and tower outcomes.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum EmoteEvent
    {
        EmoteReceived,
        MatchBegin,
        MatchEnd,
        LostOwnTower,
        DestroyedEnemyTower
    }
}
