/*
 * One watched ad: where it was shown and when (ticks of UnbiasedTime). The save keeps the last
 * day of them, enough for the daily caps and the cooldowns of FrequencyCaps.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public class AdHistory {
    public AdPlacement placement;
    public long time;

    public static long OldestThatCounts() {
        return UnbiasedTime.Instance.Now().AddDays(-1).Ticks;
    }

    // Reads the saved array [{ "Time": "<ticks>", "Placement": "<AdPlacement>" }, ...].
    public static IEnumerable<AdHistory> JSONToAdHistories(JSONObject j) {
        return j.list.Select(a => new AdHistory {
            placement = (AdPlacement)Enum.Parse(typeof(AdPlacement), a.asString("Placement", () => "none")),
            time = long.Parse(a.asString("Time", () => "0"))
        }).ToList();
    }
}
