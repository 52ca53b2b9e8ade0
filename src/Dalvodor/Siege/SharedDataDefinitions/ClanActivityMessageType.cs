namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// These are custom messages that you cannot get from a
    /// player's clan member data, so it sucks.  There are two
    /// broad categories of these messages:  those that are
    /// sent by (targeting) a specific player and those that 
    /// are generic.  With the ones that are sent by a specific
    /// player, the message will only be sent to one device.  The
    /// ones that are generic will be broadcast to the entire
    /// clan.  You decide whether or not to display them or when
    /// or where, but it doesn't make much architectural sense
    /// to push them to all devices individually if they are
    /// clan-wide events visible to more-or-less the whole clan.
    /// </summary>
    public enum ClanActivityMessageType
    {
        /// <summary>
        /// Generic
        /// </summary>
        Join,
        /// <summary>
        /// Generic
        /// </summary>
        Leave,
        /// <summary>
        /// Generic
        /// </summary>
        Kick,
        /// <summary>
        /// Generic
        /// </summary>
        Promote,
        /// <summary>
        /// Generic
        /// </summary>
        Demote
    }
}
