namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum ClanLocationType
    {
        /// <summary>
        /// International is 0, the default for an unset ClanLocationType.
        /// </summary>
        International,
        Continent,
        Country,
        All // Means all regions - this is different than the minimum region set as none which is empty and will return nothing in search
    }
}
