using System;
using System.Collections.Generic;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    /// <summary>
    /// One challenge event: entry rules, the chest that grows with each win (its tier is the win
    /// count) and the rewards given once at set win counts.
    /// </summary>
    public class ChallengeRule
    {
        public ChallengeRule() { }

        public string Id { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public bool isStandard { get; set; }
        public bool allowRune { get; set; }
        public bool allowCardOfTheDay { get; set; }
        public bool FirstEntryFree { get; set; }
        public int GemEntryFee { get; set; }
        public int MaxWins { get; set; }
        public int MaxLosses { get; set; }
        public ChestContentsRarityRule ChestContents { get; set; }
        public List<OneTimeChallengeRewardRule> OneTimeRewards { get; set; }

        /// <summary>
        /// Texts by lower-case language code; "en" stands in for a language not listed.
        /// </summary>
        public Dictionary<string, string> DisplayNames { get; set; }
        public Dictionary<string, string> Subtitles { get; set; }
        public Dictionary<string, string> Descriptions { get; set; }

        public string GetDisplayName(string languageCode)
        {
            return TextFor(DisplayNames, languageCode);
        }

        public string GetSubtitle(string languageCode)
        {
            return TextFor(Subtitles, languageCode);
        }

        public string GetDescription(string languageCode)
        {
            return TextFor(Descriptions, languageCode);
        }

        /// <summary>
        /// Gold in the chest at the most wins.
        /// </summary>
        public int MaxGoldAward()
        {
            return ChestContents.GoldMinBase + ChestContents.GoldPerTier * MaxWins;
        }

        public int MaxCardsAward()
        {
            return ChestContents.CardCountBase + ChestContents.CardCountPerTier * MaxWins;
        }

        private static string TextFor(Dictionary<string, string> texts, string languageCode)
        {
            string text;
            if (texts == null)
            {
                return string.Empty;
            }
            if (texts.TryGetValue(languageCode, out text) || texts.TryGetValue("en", out text))
            {
                return text;
            }
            return string.Empty;
        }
    }

    public class OneTimeChallengeRewardRule
    {
        public OneTimeChallengeRewardRule() { }

        public int WinsRequired { get; set; }
        public int GoldAward { get; set; }
        public int GemAward { get; set; }
        public int DustAward { get; set; }
        /// <summary>
        /// Card id to quantity.
        /// </summary>
        public Dictionary<int, int> CardAward { get; set; }
        public List<GenericChestAward> ChestAwards { get; set; }
    }
}
