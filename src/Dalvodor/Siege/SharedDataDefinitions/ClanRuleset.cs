using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ClanRuleset
    {
        public ClanRuleset() { }

        public int maxMembers { get; set; }

        /// <summary>
        /// Gold a member earns for donating one card of each rarity.
        /// </summary>
        public int commonCardDonationGoldReward { get; set; }
        public int uncommonCardDonationGoldReward { get; set; }
        public int rareCardDonationGoldReward { get; set; }
        public int heroicCardDonationGoldReward { get; set; }
        public int titanCardDonationGoldReward { get; set; }

        /// <summary>
        /// Most donation gold a member may earn a day, indexed by the member's 0-based tier.
        /// </summary>
        public List<int> donationLimitByTier { get; set; }

        /// <summary>
        /// Shields the clan needs for each chest level, lowest level first.
        /// </summary>
        public List<int> clanChestShieldsByLevel { get; set; }

        /// <summary>
        /// The highest level whose shields are reached, or -1 below the first level.
        /// </summary>
        public int GetClanChestLevel(int shields)
        {
            int level = -1;
            for (int i = 0; i < clanChestShieldsByLevel.Count; i++)
            {
                if (shields >= clanChestShieldsByLevel[i])
                {
                    level = i;
                }
            }
            return level;
        }

        /// <summary>
        /// Shields of a full chest: those of the top level.
        /// </summary>
        public int GetMaxShields()
        {
            return clanChestShieldsByLevel[clanChestShieldsByLevel.Count - 1];
        }
    }

    /// <summary>
    /// A clan's settings as sent with an options update message.
    /// </summary>
    public class ClanOptions
    {
        public ClanOptions() { }
    }
}
