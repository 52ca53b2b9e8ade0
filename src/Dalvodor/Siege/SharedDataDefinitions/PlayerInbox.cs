using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class PlayerInbox
    {
        public PlayerInbox()
        {
            Entries = new List<PlayerInboxEntry>();
        }

        public List<PlayerInboxEntry> Entries { get; set; }

        /// <summary>
        /// The daily login bonus dated on now's UTC day, the latest if there are several; null
        /// until the server has put today's entry in.
        /// </summary>
        public PlayerInboxEntry GetLoginEntryToday(DateTime now)
        {
            PlayerInboxEntry today = null;
            foreach (var entry in Entries)
            {
                if (entry.Type == InboxEntryType.DailyLoginBonus && entry.Date.Date == now.Date)
                {
                    today = entry;
                }
            }
            return today;
        }
    }

    /// <summary>
    /// One inbox message with the awards it carries (the chest and card arrays of
    /// ChestAndCardAwards). DayAward is the 0-based day of the login streak.
    /// </summary>
    public class PlayerInboxEntry : ChestAndCardAwards
    {
        public PlayerInboxEntry() { }

        public string id { get; set; }
        public InboxEntryType Type { get; set; }
        public DateTime Date { get; set; }
        public int DayAward { get; set; }
        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        public int RuneAward { get; set; }
    }
}
