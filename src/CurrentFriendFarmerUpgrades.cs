/*
 * Exposes a plot's profit bonus as a reactive value: one plus the booster multipliers of its
 * friend farmers.
 */
using UnityEngine;
using UniRx;
using System.Linq;

public class CurrentFriendFarmerUpgrades {

    GameService game;
    public ReactiveCollection<string> ffs;
    public ReactiveProperty<float> currentProfitBonusMultiplier;

    public CurrentFriendFarmerUpgrades(GameService g, ReactiveCollection<string> friendFarmers, string plotName) {
        ffs = friendFarmers;
        game = g;
        currentProfitBonusMultiplier = additiveMultiplier();
    }

    ReactiveProperty<float> additiveMultiplier() {

        // Recomputed only when the count changes. Passing true emits the current count at once, so
        // the property has a value immediately. IDs missing from the player's FriendFarmers are
        // skipped, so multipliers 0.5 and 0.25 give 1.75.
        return ffs.ObserveCountChanged(true).Select(
            l => ffs
            .Where(item => game.Player.FriendFarmers.ContainsKey(item))
            .Select(item => game.Player.FriendFarmers[item].Booster.Multiplier)
            .Aggregate(1f, (a, b) => a + b)
        ).ToReactiveProperty();
    }
}
