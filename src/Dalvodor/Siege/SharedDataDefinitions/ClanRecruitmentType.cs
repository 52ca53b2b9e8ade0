namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// These enums are serialized into bytes when being sent
    /// so it's important that we never arbitrarily reorder
    /// any of these.
    /// </summary>
    public enum ClanRecruitmentType
    {
        Public,
        /// <summary>
        /// Private and Closed are ordered opposite to ClanRecruitmentSearch; map by name, not
        /// number.
        /// </summary>
        Private,
        Closed,
        MAX
    }
}
