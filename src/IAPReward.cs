/*
 * Parses and holds the reward an item grants: a reward type and an amount.
 */
using System;

public class IAPReward
{
    public IAPRewardType RewardType;
    public float RewardAmount;

    public IAPReward(IAPRewardType rewardType, float rewardAmount)
    {
        RewardType = rewardType;
        RewardAmount = rewardAmount;
    }

    public static IAPReward parseIAPReward(string raw)
    {
        // The text is split on the letter X. Part 0 is parsed as the enum name and part 1 as the
        // amount, and TSVExtracting error handlers cover missing parts.
        string[] parts = raw.Split("X".ToCharArray());
		IAPRewardType rewardType = TSVExtracting.asCustom(parts, 0, s => toRewardType(s), TSVExtracting.toError<IAPRewardType>(parts));
        float rewardAmount = TSVExtracting.asFloat(parts, 1, TSVExtracting.toError<float>(parts));

        return new IAPReward(rewardType, rewardAmount);
    }

    public static IAPRewardType toRewardType(string raw)
    {
        // Enum.Parse is case-sensitive and throws ArgumentException for a name that is not a
        // member.
        return (IAPRewardType)Enum.Parse(typeof(IAPRewardType), raw);
    }
}
