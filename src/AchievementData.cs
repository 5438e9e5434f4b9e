/*
 * What unlocks an achievement: a kind of progress and the amount it must reach. The achievements
 * table writes it as <AchievementType>X<amount>, e.g. playerLevelX10 or farmEarningsX1.00E+12.
 */
using System;
using Big;

public class AchievementData {
    public AchievementType AchiType;
    public BigDouble Criteria;

    public static AchievementData parseAchievement(string raw) {
        var parts = raw.Split('X');
        return new AchievementData {
            AchiType = parts.asCustom(0, s => (AchievementType)Enum.Parse(typeof(AchievementType), s), TSVExtracting.toError<AchievementType>(parts)),
            Criteria = parts.asBigDouble(1, TSVExtracting.toError<BigDouble>(parts))
        };
    }
}
