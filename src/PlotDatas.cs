/*
 * Wraps the name-to-plot dictionary built from both tables and answers which crops belong to a
 * farm position.
 */
using System;
using System.Collections.Generic;

public class PlotDatas {
    /// <summary>
    /// The constructor always replaces this initial empty dictionary.
    /// </summary>
    public Dictionary<string, PlotData> NameToData = new Dictionary<string, PlotData>();

    public PlotDatas(Dictionary<string, PlotData> data) {
        NameToData = data;
    }

    public static PlotDatas parse() {
        Dictionary<string, PlotData> data = PlotData.Parse(PlotEconomyData.parse());
        return new PlotDatas(data);
    }

    /// <summary>
    /// A linear scan over every plot. Results follow dictionary enumeration order, and a position
    /// with no plots gives an empty list.
    /// </summary>
    public List<String> getPlotNamesForPosition(int pos) {
        var plots = new List<string>();
        foreach (var pair in NameToData) {
            if (pair.Value.FarmPosition == pos) {
                plots.Add(pair.Value.Name);
            }
        }
        return plots;
    }
    
    /// <summary>
    /// Positions 1 to 9 map to fixed names that are not checked against NameToData. Any other
    /// value, including 0, falls back to Carrots.
    /// </summary>
    public String getDefaultPlotNameForPosition(int pos) {
      switch (pos) {
         case 1:
            return "Carrots";
         case 2:
            return "Cows";
         case 3:
            return "Pigs";
         case 4:
            return "Strawberries";
         case 5:
            return "Blueberries";
         case 6:
            return "Corn";
         case 7:
            return "Potatoes";
         case 8:
            return "Chicken";
         case 9:
            return "Raspberries";
         default:
            return "Carrots";
      }
   }
}
