/*
 * Gold store item ids, with None as 0 so the items themselves start at 1.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum GoldStoreItemId
    {
        None,
        GoldStoreItem1,
        GoldStoreItem2,
        GoldStoreItem3
    }
}
