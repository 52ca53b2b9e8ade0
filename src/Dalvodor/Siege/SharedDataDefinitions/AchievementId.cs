/*
 * Achievement ids in five families, each with A, B and C steps: wins, tier, upgrades, chests and
 * level.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum AchievementId
    {
        WinA,
        WinB,
        WinC,
        TierA,
        TierB,
        TierC,
        UpgradeA,
        UpgradeB,
        UpgradeC,
        ChestsA,
        ChestsB,
        ChestsC,
        LevelA,
        LevelB,
        LevelC,
    }
}
