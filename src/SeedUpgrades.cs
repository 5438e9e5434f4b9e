/*
 * Builds the price-ordered list of seed upgrades from two TSV resources and indexes it by id.
 * Global upgrades get "player_" ids, and plot upgrades are prefixed with the plot's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Big;


public class SeedUpgrades
{ 
	public List<UpgradeItem> levels;
	public Dictionary<string, UpgradeItem> IdToItem = new Dictionary<string, UpgradeItem> ();
	
	public SeedUpgrades (List<UpgradeItem> levels)
	{
		this.levels = levels;
		// On a duplicate id the later item wins in IdToItem, but both stay in levels.
		levels.ForEach (l => IdToItem[l.id] = l);
	}

	public List<UpgradeItem> JSONToSeedUpgrades (JSONObject obj)
	{
		List<UpgradeItem> list = new List<UpgradeItem> ();

		if (obj != null) {
			for (int i = 0; i < obj.Count; i++) {
				UpgradeItem item;
				// Unknown ids are skipped silently, and a null obj yields an empty list.
				if (IdToItem.TryGetValue (obj [i].str, out item)) {
					list.Add (item);
				}
			}
		}
		return list;
	}

	public static SeedUpgrades parse (PlotDatas PlotDatas)
	{
		List<UpgradeItem> all = parseGlobal ();
		all.AddRange (parsePlotSeeds (PlotDatas));
		all.Sort ((s1, s2) => s1.price.CompareTo (s2.price));
		return new SeedUpgrades (all);
	}

	public static List<UpgradeItem> parsePlotSeeds (PlotDatas PlotDatas){ 
		var allLines = TSVParser.parser.parseResource ("seedUpgrades");
		var names = allLines.First ().Skip (1).Where (n => n.Trim () != string.Empty).ToArray ();
		var lines = allLines.Skip (2);
		var list = new List<UpgradeItem> ();

		foreach (var entry in PlotDatas.NameToData) {
			// Each plot owns two columns after the id column: Economy.ID 1 reads columns 1 (price)
			// and 2 (booster), and ID 3 reads columns 5 and 6. Rows with an empty price cell are
			// skipped for that plot.
			var i = int.Parse (entry.Value.Economy.ID) - 1;
			var seeds = lines
				.Where(line => line [i * 2 + 1] != string.Empty)
				.Select (line => new UpgradeItem (entry.Key + "_" + line [0], 
						BigDouble.Parse(line [i * 2 + 1]),
						Booster.parseBooster(line[i * 2 + 2], BoosterCurrency.currencySeeds)));
			list.AddRange (seeds);
		}
		return list;
	}

	public static List<UpgradeItem> parseGlobal (){
		// The first two rows are headers; the columns are id, price and booster.
		var lines = TSVParser.parser.parseResource ("seedUpgrades2").Skip(2);
		return lines.Select (line => new UpgradeItem ("player_" + line[0], BigDouble.Parse(line[1]),
			Booster.parseBooster(line[2], BoosterCurrency.currencySeeds))).ToList();
	}
}
