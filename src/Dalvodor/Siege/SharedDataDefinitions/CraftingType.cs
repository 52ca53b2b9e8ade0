/*
 * Crafting kinds: dust, universal card or salvage.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum CraftingType
    {
        Dust,
        UniversalCard,
        Salvage
    }
}
