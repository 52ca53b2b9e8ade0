/*
 * Kinds of player action: playing a card, emote or rune, or setting the boosted card.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum ActionType
    {
        PlayCard,
        PlayEmote,
        PlayRune,
        SetBoostedCard
    }
}
