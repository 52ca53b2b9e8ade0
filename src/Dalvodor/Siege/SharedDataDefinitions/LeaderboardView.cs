namespace Dalvodor.Siege.SharedDataDefinitions
{
    //Additional views need to update LeaderboardDefinition
    public enum LeaderboardView
    {
        Player,
        Clans,
        Friends,
        /// <summary>
        /// Append new views after LastSeason so earlier values keep their numbers.
        /// </summary>
        LastSeason
    }
}
