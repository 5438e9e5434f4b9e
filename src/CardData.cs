/*
 * A crop's collection card: the puzzle level being collected, the pieces found for it, and how
 * often Platinum was completed. Reaching the next level starts an empty puzzle, also when
 * Platinum repeats (set again with SetValueAndForceNotify). AchievedLevel is the last level
 * completed, which the card's art and the crop's bonus follow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;

public class CardData {
    public string IngredientName;
    public ReactiveProperty<CardLevel> CardLevels = new ReactiveProperty<CardLevel>(CardLevel.Locked);
    public ReactiveProperty<int> PlatinumLevels = new ReactiveProperty<int>(0);
    public ReactiveCollection<int> UnlockedPieces = new ReactiveCollection<int>();
    public ReactiveProperty<CardLevel> AchievedLevel;

    public CardData() {
        CardLevels.Skip(1).Subscribe(_ => UnlockedPieces.Clear());
        AchievedLevel = CardLevels
            .CombineLatest(PlatinumLevels, (level, platinum) => achieved(level, platinum))
            .ToReactiveProperty();
    }

    static CardLevel achieved(CardLevel level, int platinum) {
        if (level == CardLevel.Platinum && platinum > 0) {
            return CardLevel.Platinum;
        }
        return level == CardLevel.Locked ? CardLevel.Locked : level - 1;
    }

    // One card per crop, at its starting level.
    public static IEnumerable<CardData> createDatas(PlotDatas plots) {
        return plots.NameToData.Keys.Select(name => create(plots, name)).ToList();
    }

    // The saved cards ([{ "Name", "Level", "PlatinumLevel", "Unlocked": [..] }]) of the crops there are;
    // crops the save does not have get a new card.
    public static IEnumerable<CardData> parseCurrent(PlotDatas plots, JSONObject j) {
        var saved = new Dictionary<string, JSONObject>();
        foreach (var c in j.list) {
            saved[c.asString("Name", () => "")] = c;
        }
        return plots.NameToData.Keys.Select(name => saved.ContainsKey(name) ? parse(name, saved[name]) : create(plots, name)).ToList();
    }

    static CardData create(PlotDatas plots, string name) {
        var card = new CardData { IngredientName = name };
        bool isDefault = Enumerable.Range(1, 9).Any(pos => plots.getDefaultPlotNameForPosition(pos) == name);
        card.CardLevels.Value = isDefault ? CardLevel.Bronze : CardLevel.Locked;
        return card;
    }

    static CardData parse(string name, JSONObject c) {
        var card = new CardData { IngredientName = name };
        card.CardLevels.Value = c.asCustom("Level", f => (CardLevel)Enum.Parse(typeof(CardLevel), f.str), () => CardLevel.Locked);
        card.PlatinumLevels.Value = c.asInt("PlatinumLevel", () => 0);
        foreach (var p in c.asJSONObject("Unlocked", JSONObject.Type.ARRAY).list) {
            card.UnlockedPieces.Add(int.Parse(p.ToString()));
        }
        return card;
    }
}
