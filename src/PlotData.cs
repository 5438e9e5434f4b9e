/*
 * Describes one crop plot by name, economy row, farm position and rarity. Plots are built from the
 * "crops" table and keyed by name.
 */
using System.Linq;
using System.Collections.Generic;
using System;
using Big;

public class PlotData {
    public string Name;
    public PlotEconomyData Economy;
    public int FarmPosition;
    public PlotRarity Rarity;

    public PlotData(String name, PlotEconomyData economy, int position, PlotRarity rarity) {
        Name = name;
        Economy = economy;
        FarmPosition = position;
       
        Rarity = rarity;
    }
    
    public static String NameKey(string plot) {
        return "Plots." + plot;        
    }

    public String NameKey() {
        return NameKey(Name);        
    }

    public static Dictionary<String, PlotData> Parse(List<PlotEconomyData> pData) {
        return TSVParser.parser
            .parseResource("crops")
            .Skip(1)
            .Select(line => new PlotData(line[0], pData[int.Parse(line[1]) - 1], int.Parse(line[2]), parsePlotRarity(line[3])))
            .ToList()
            .ToDictionary(t => t.Name, t => t);
    }

    private static PlotRarity parsePlotRarity(String r) {
        // Enum.Parse is case-sensitive here and throws ArgumentException for a name PlotRarity
        // does not define.
        return (PlotRarity) Enum.Parse(typeof(PlotRarity), r);
    }
}
