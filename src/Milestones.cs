/*
 * Loads named milestone sets from the "milestones" TSV resource and answers questions about a
 * production amount against them. parse reads the header row for set names and then each data row
 * as a level threshold plus one optional booster cell per set, producing a Milestones per name.
 * The multiplier methods multiply the boosters of every level already reached. The next and
 * previous lookups walk Levels in list order, which is the row order of the file, so they assume
 * thresholds rise down the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class Milestones
{
    /// <summary>
    /// Resource name handed to TSVParser.parser.parseResource.
    /// </summary>
    private const string MILESTONES = "milestones";

    public string Name;
    public List<MilestoneLevel> Levels;

    public Milestones(string name, List<MilestoneLevel> levels)
    {
        Name = name;
        Levels = levels;
    }

    /// <summary>
    /// Multiplies the multipliers of profit boosters whose Level is at or below productionAmount,
    /// starting from 1, so no reached level gives 1. Example: levels 10 profitX2 and 25 profitX3
    /// with production 30 give 2*3 = 6; production 12 gives 2.
    /// </summary>
    public float CurrentMilestoneProfitMultiplier(float productionAmount)
    {
        return Levels
            .Where(l => l.Booster.BoosterType == BoosterType.profit && l.Level <= productionAmount)
			.Select(l => l.Booster.Multiplier)
			.Aggregate(1f, (accu, multiplier) => accu * multiplier);
	}
    /// <summary>
    /// Same product as the profit version, but only cutTime boosters are counted; with no reached
    /// cutTime level the result is 1.
    /// </summary>
    public float CurrentMilestoneTimeMultiplier(float productionAmount)
    {
        return Levels
            .Where(l => l.Booster.BoosterType == BoosterType.cutTime && l.Level <= productionAmount)
			.Select(l => l.Booster.Multiplier)
			.Aggregate(1f, (accu, multiplier) => accu * multiplier);
	}

    public float NextMilestone(float productionAmount)
    {
        return NextMilestoneLevel(productionAmount).Level;
    }

    /// <summary>
    /// Returns the first level, in list order, whose threshold is strictly above productionAmount.
    /// Once every level is passed it falls back to Levels[0]. An empty Levels list throws on that
    /// index.
    /// </summary>
    public MilestoneLevel NextMilestoneLevel(float productionAmount)
    {
        var lvl = Levels.Find(delegate(MilestoneLevel milestone) { return milestone.Level > productionAmount; });
        return lvl != null ? lvl : Levels[0];
    }

    /// <summary>
    /// TakeWhile stops at the first level above productionAmount, and the last level kept is the
    /// previous threshold. Example: levels 10, 25, 50 with production 30 give 25. Production 5
    /// keeps nothing, and LastOrDefault returns 0.
    /// </summary>
    public float PreviousMilestone(float productionAmount)
    {
        return Levels
            .TakeWhile(milestone => milestone.Level <= productionAmount)
            .Select(milestone => milestone.Level)
            .LastOrDefault();
    }

    /// <summary>
    /// Builds a dictionary keyed by set name. Dictionary.Add throws on a duplicate header name.
    /// </summary>
    public static Dictionary<string, Milestones> parse()
    {
        var TSV = TSVParser.parser.parseResource(MILESTONES);

        // Get the names for the sets
        var names = TSV
            .First()
            .Skip(1)
            .Select(n => n.Trim())
            .Where(n => n != string.Empty)
            .ToArray();

        // Produce sets
        var levelsPerSet = names
            .Select(_ => new List<MilestoneLevel>())
            .ToArray();

        // Each data row adds one MilestoneLevel to a set for every non-blank cell, so the sets can
        // have different numbers of levels.
        TSV.Skip(1).ToList().ForEach(row =>
        {

            // Column 0 holds the threshold that is shared by every set booster on this row.
            var lvl = row.asInt(0, TSVExtracting.toError<int>(row));
            for (int i = 1; i < row.Length; i++)
            {
                var data = row[i];
                if (data.Trim() != string.Empty)
                {
                    var boost = Booster.parseBooster(data);
                    // Column i belongs to the set named in header column i, stored at
                    // levelsPerSet[i-1] because column 0 is the level.
                    levelsPerSet[i-1].Add(new MilestoneLevel(lvl, boost));
                }
            }
        });

        var retVal = new Dictionary<string, Milestones>();

        for (int i = 0; i < names.Length; i++)
        {
            retVal.Add(names[i], new Milestones(names[i], levelsPerSet[i]));
        }
        
        return retVal;
    }
}

/// <summary>
/// A multiplier of a given type, with a currency that defaults to cash when none is passed.
/// </summary>
public class Booster
{
    public BoosterType BoosterType;
    public float Multiplier;
    public BoosterCurrency Currency;


    public Booster(BoosterType boosterType, float multiplier, BoosterCurrency currency = BoosterCurrency.currencyCash)
    {
        BoosterType = boosterType;
        Multiplier = multiplier;
        Currency = currency;
    }

    /// <summary>
    /// Splits the cell on 'X': the part before is the BoosterType name and the part after is the
    /// multiplier. Example: "profitX2" becomes profit with multiplier 2.
    /// </summary>
    public static Booster parseBooster(string raw, BoosterCurrency currency = BoosterCurrency.currencyCash)
    {
        var parts = raw.Split("X".ToCharArray());
        BoosterType bt = parts.asCustom<BoosterType>(0, s => toBoosterType(s), TSVExtracting.toError<BoosterType>(parts));
        float multiplier = parts.asFloat(1, TSVExtracting.toError<float>(parts));

        return new Booster(bt, multiplier, currency);
    }

    public static BoosterCurrency toBoosterCurrency(string raw)
    {
        // Enum.Parse is case-sensitive here and throws on a name that is not in BoosterType or
        // BoosterCurrency; the same holds for toBoosterType.
        return (BoosterCurrency)Enum.Parse(typeof(BoosterCurrency), raw);
    }

    public static BoosterType toBoosterType(string raw)
    {
        return (BoosterType)Enum.Parse(typeof(BoosterType), raw);
    }
}

/// <summary>
/// Pairs a production threshold with the booster that applies once the threshold is reached.
/// </summary>
public class MilestoneLevel
{
    public int Level;
    public Booster Booster;


    public MilestoneLevel(int level, Booster booster)
    {
        Level = level;
        Booster = booster;
    }
}
