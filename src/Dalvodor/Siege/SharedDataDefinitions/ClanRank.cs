namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// Ranks are serialized so we should be careful about
    /// re-ordering or adding to them (new ranks should be
    /// added in the middle at an appropriate spot for their
    /// rank.
    /// </summary>
    public enum ClanRank
    {
        /// <summary>
        /// Leader is 0, so a lower value means a higher rank.
        /// </summary>
        Leader,
        Moderator,
        Veteran,
        Member
    }
}
