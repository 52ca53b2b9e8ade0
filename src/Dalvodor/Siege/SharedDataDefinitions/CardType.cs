/*
 * Card kinds, with Any and Unplayable alongside troop, spell and universal.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum CardType
    {
        Troop,
        Spell,
        Universal,
        Any,
        Unplayable
    }
}
