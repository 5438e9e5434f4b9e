/*
 * Holds every upgrade, global and per-plot, sorted by ascending price, together with an id-to-item
 * map. The map lets a JSON array of ids be turned back into item references. parse builds the
 * global items from a TSV resource and adds the plot upgrades made from the parsed plot data.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System;

public class CashUpgrades 
{
	public List<UpgradeItem> levels;
	public Dictionary<string,UpgradeItem> IdToItem  = new Dictionary<string, UpgradeItem>();
	
	public CashUpgrades (List<UpgradeItem> levels)
	{
		this.levels = levels;
		// If two items share an id, the later one in the list overwrites the earlier one in the
		// map.
		levels.ToList().ForEach( l => IdToItem[l.id] = l);
	}
	
	public List<UpgradeItem> JSONToCashUpgrades (JSONObject obj)
	{
		List<UpgradeItem> upgrades = new List<UpgradeItem>();
		for (int i =0; i < obj.Count; i++)
		{
			try
			{
				// An unknown id throws and is logged by the catch below. That entry is skipped and
				// the others are still returned.
				UpgradeItem cui = IdToItem[obj[i].str];
				upgrades.Add( cui);
			}
			catch(Exception e)
			{
				Debuggable.debug( this, "Tried to get CashUpgradeItem for "+ obj[i] +": " + e);
			}
		}
		return upgrades;
	}

	public static CashUpgrades parse (PlotDatas PlotDatas)
	{
		List<UpgradeItem> global = parseGlobal();
		global.AddRange( PlotUpgrades.parseAll( PlotDatas));
		// Items are ordered cheapest first across global and plot upgrades together.
		global.Sort( (s1,s2) => s1.price.CompareTo( s2.price));
		return new CashUpgrades( global);
	}

	public static List<UpgradeItem> parseGlobal() 
	{	
		// The first two rows are skipped. In each remaining row, column 0 is the id (given a
		// "player__" prefix), column 1 the price, and column 2 the booster, parsed as cash-priced.
		IEnumerable<string[]> itemLines = TSVParser.parser.parseResource("cash_upgrades").Skip(2);
		return itemLines.Select( line => new UpgradeItem(
				"player__"+line[0], 
				Big.BigDouble.Parse(line[1]), 
				Booster.parseBooster( line[2], BoosterCurrency.currencyCash))).ToList();
	}
}
