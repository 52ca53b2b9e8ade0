/*
 * How a purchase is paid: gold, gems, a store SKU or free.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum PurchaseType
    {
        Gold,
        Gems,
        SKU,
        Free
    }
}
