/*
 * The levels of a crop's collection puzzle, in order: a crop is Locked until its first puzzle is
 * done (the nine default crops start at Bronze), then Bronze, Silver, Gold and Platinum, which
 * repeats.
 */
using System.Collections.Generic;

public enum CardLevel {
    Locked,
    Bronze,
    Silver,
    Gold,
    Platinum
}

public static class CardLevelExt {
    public static IEnumerable<CardLevel> AllLevels = new[] {
        CardLevel.Locked, CardLevel.Bronze, CardLevel.Silver, CardLevel.Gold, CardLevel.Platinum
    };

    // The level after this one; Platinum stays Platinum.
    public static CardLevel Next(this CardLevel level) {
        return level == CardLevel.Platinum ? CardLevel.Platinum : level + 1;
    }
}
