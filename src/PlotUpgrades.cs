/*
 * Builds each plot's upgrade levels from the upgrades sheet, where every plot owns two adjacent
 * columns, cost then booster, picked by its economy ID.
 */
using System.Collections.Generic;
using System.Linq;

public class PlotUpgrades {
    
    public static Dictionary<string, List<UpgradeItem>> parse( PlotDatas PlotDatas ) {

        var rows = TSVParser.parser.parseResource("upgrades");
        string[] anchorNames = rows.First().Skip(1).Where(n => n.Trim() != string.Empty).ToArray();

        var tsv = rows.Skip(2);
        var els = new Dictionary<string, List<UpgradeItem>>();

        foreach (var entry in PlotDatas.NameToData) {

			// For ID 3 the filter reads column 6, and toUpgradeItem, given 2, reads cost from
			// column 5 and booster from column 6. Rows with an empty booster cell are not levels
			// of that plot.
			int column = int.Parse(entry.Value.Economy.ID);
            var levels = tsv
                .Where(line => line[column * 2] != string.Empty)
                .Select(line => toUpgradeItem(entry.Key, line, column - 1))
                .ToList();

            els.Add(entry.Key, levels);
        }
        return els;
    }

	static UpgradeItem toUpgradeItem(string name, string[] line, int i) {
		return new UpgradeItem(name + "_" + line[0], Big.BigDouble.Parse(line[i * 2 + 1]), Booster.parseBooster(line[i * 2 + 2], BoosterCurrency.currencyCash));
	}

    public static List<UpgradeItem> parseAll(PlotDatas PlotDatas) {
        return parse(PlotDatas).Values.SelectMany(levels => levels).ToList();
    }
}
