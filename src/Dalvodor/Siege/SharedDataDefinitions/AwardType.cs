namespace Dalvodor.Siege.SharedDataDefinitions
{
    //If type is added need to update following files
    //AwardType
    //SimpleQuestConfig
    //DailyQuestConfig
    //TutorialQuestConfig
    //QuestGenerator
    public enum AwardType
    {
        Gold,
        Gems,
        Dust,
        Card,
        Chest,
        Experience,
        VictoryPoints,
        /// <summary>
        /// Append new types after RunePoints so existing numeric values stay the same.
        /// </summary>
        RunePoints
    }
}
