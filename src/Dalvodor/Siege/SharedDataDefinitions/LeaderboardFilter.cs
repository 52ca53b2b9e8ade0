namespace Dalvodor.Siege.SharedDataDefinitions
{
    //Additional filters need to update LeaderboardDefinition
    public enum LeaderboardFilter
    {
        /// <summary>
        /// Global is 0, the default for an unset filter.
        /// </summary>
        Global,
        Regional,
        Country
    }
}
