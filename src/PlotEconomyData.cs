/*
 * Holds one crop's economy values from the "ingredients" table and forwards milestone queries to
 * its Milestones object. The production amount decides which milestone multiplier applies. parse
 * reads every row after the header, loads the milestone tables once, and joins each row to its
 * milestones by the row's first column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;

public class PlotEconomyData {
    public string ID;
    public BigDouble IngredientUnlockPrice;
    public BigDouble IngredientInitialPrice;
    public float IngredientPriceMultiplier;
    public BigDouble IngredientInitialProfit;

    public Milestones Milestones;

    public int CollectExperiencePoints;

    const string INGREDIENTS = "ingredients";

    public float IngredientInitialTime;

    public PlotEconomyData(String id, BigDouble ingredientUnlockPrice, BigDouble initialPrice, float ingredientPriceMultiplier, BigDouble initialProfit, float initialTime, Milestones milestones) {
        ID = id;
        IngredientUnlockPrice = ingredientUnlockPrice;
        IngredientInitialPrice = initialPrice;
        IngredientPriceMultiplier = ingredientPriceMultiplier;
        IngredientInitialProfit = initialProfit;
        IngredientInitialTime = initialTime;
        Milestones = milestones;

        // Always set to 1 and not read from the table.
        CollectExperiencePoints = 1;
    }

    public float CurrentMilestoneProfitMultiplier(float productionAmount) {
        return Milestones.CurrentMilestoneProfitMultiplier(productionAmount);
    }

    public float MilestonedProductionTime(float productionAmount) {
        // The base time is scaled by the current milestone's time multiplier. For example, an
        // initial time of 3 with a multiplier of 0.5 gives 1.5.
        return Milestones.CurrentMilestoneTimeMultiplier(productionAmount) * IngredientInitialTime;
    }

    public float NextMilestone(float productionAmount) {
        return Milestones.NextMilestone(productionAmount);
    }

    public float PreviousMilestone(float productionAmount) {
        return Milestones.PreviousMilestone(productionAmount);
    }

    public static List<PlotEconomyData> parse() {
        var rows = TSVParser.parser
                .parseResource(INGREDIENTS)
                .Skip(1);
        // The global:: qualifier reaches the Milestones type, because inside this class the name
        // also refers to the Milestones field.
        var milestones = global::Milestones.parse();
        return rows
                .Select(ingredient => toPlotData(ingredient, milestones))
                .ToList();
    }

    private static PlotEconomyData toPlotData(string[] ingredient, Dictionary<string, Milestones> milestones) {
        // The milestone lookup uses the raw first column, so a row whose ID has no milestone entry
        // throws KeyNotFoundException. The lambdas that follow supply fallback values of 1 for the
        // ID, prices, multiplier, profit and time.
        var plotMilestones = milestones[ingredient[0]];
        return new PlotEconomyData(
            ingredient.asString(0, _ => "1"),
            ingredient.asBigDouble(1, _ => 1L),
            ingredient.asBigDouble(2, _ => 1L),
            ingredient.asFloat(3, _ => 1f),
            ingredient.asBigDouble(4, _ => 1L),
            ingredient.asFloat(5, _ => 1f),
            plotMilestones
        );
    }
}
