namespace Dalvodor.Siege.SharedDataDefinitions
{
    //If type is added need to update following files
    //DailyDealType
    //DailyDealGenerator
    //DailyDealGeneratorConfig
    public enum DailyDealType
    {
        RandomCard,
        SpecificCard,
        Dust,
        Gems,
        Gold,
        Chest,
        UniversalCard,
        MysteryCard,
        /// <summary>
        /// Append new deal types here so earlier numeric values stay unchanged.
        /// </summary>
        CardOfTheDay,
        Runes
    }
}
