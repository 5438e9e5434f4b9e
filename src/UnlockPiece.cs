/*
 * A puzzle piece that a gacha box or the seasonal gift gives: the crop, where it goes in the
 * puzzle, and the card as it was before, so the box sequence can tell new pieces, duplicates and
 * level-ups apart.
 */
using System.Collections.Generic;

public class UnlockPiece {
    public string IngredientName;
    public CardLevel PreviousLevel;
    public int PreviousPlatinumLevel;
    public List<int> PreviouslyUnlocked;
    public int Position;
    public bool FromSeasonalGift;

    public Dictionary<string, string> asDictionary() {
        return new Dictionary<string, string> {
            { "Ingredient", IngredientName },
            { "Level", PreviousLevel.ToString() },
            { "PlatinumLevel", PreviousPlatinumLevel.ToString() },
            { "Position", Position.ToString() },
            { "Duplicate", PreviouslyUnlocked.Contains(Position).ToString() },
            { "SeasonalGift", FromSeasonalGift.ToString() }
        };
    }
}
