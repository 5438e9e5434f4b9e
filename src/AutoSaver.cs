/*
 * Saves player progress to "saveGame.idl" after gem, seed or cash upgrade, plot stack and card
 * changes, while grouping bursts of changes into fewer saves. The change streams are merged and
 * tagged with an "auto_" prefix, then reach allSaves by two paths. An event arriving more than
 * THROTTLE_TIME after player.LastSaved passes straight through. Otherwise a five-second buffer
 * re-armed after every save passes on the last event of each busy window. Every allSaves
 * notification triggers a save.
 */
using System;
using System.Linq;
using UnityEngine;
using Zenject;
using UniRx;
using Big;

public class AutoSaver : IInitializable
{
    [Inject]
    private PlayerData player;
    [Inject("Root")]
    private GameObject root;
    [Inject]
    private SaveLoad saveLoad;

    public static readonly TimeSpan THROTTLE_TIME = TimeSpan.FromSeconds (5);

    private long lastSaved()
    {
        return player.LastSaved;
    }

    public void Initialize ()
    {
        var allEvents = Observable.Merge (
            playerUpgrades (),
            plotUpgrades (),
            gachaChanges ()
        ).Select (r => "auto_" + r);

        // Both values are in ticks: if the last save was 3 s ago, the gap is 30,000,000 ticks, not
        // over 5 s, so the event is dropped here and left to the buffered path.
        var latest = allEvents.Where (e => new TimeSpan (UnbiasedTime.Instance.Now ().Ticks - player.LastSaved) > THROTTLE_TIME);
        // Never gives the property no upstream of its own, and SetValueAndForceNotify makes it
        // emit even when the same tag repeats.
        var allSaves = Observable.Never<string> ().ToReactiveProperty ();
        latest
            .Subscribe (r => allSaves.SetValueAndForceNotify(r))
            .AddTo (root);

        // Switch drops the previous buffer on each save, so every save restarts the five-second
        // window, and empty windows produce no save.
        allSaves
            .StartWith("initial_buffering_trigger") //always emit one latest to start subscription, then swith to the result of saving
                .Select (_ => allEvents.Buffer(THROTTLE_TIME).Where(bf => bf.Count > 0).Select(bf => bf.Last()))
            .Switch() //switch to latest, unsubscribing from the saving after X seconds
            .Subscribe (d => allSaves.SetValueAndForceNotify(d))
            .AddTo(root);

        allSaves
            .Subscribe (r => saveLoad.Save(player, r, "saveGame.idl"))
            .AddTo (root);
    }

    IObservable<string> playerUpgrades()
    {
        return Observable.Merge (
            player.Gems.Skip(1).Select(_ => "upgrades_gems"),
            player.CashUpgradeItems.ObserveAdd().Select(_ => "upgrades_cash"),
            player.SeedUpgradeItems.ObserveAdd().Select(_ => "upgrades_seed")
        );
    }

    IObservable<string> plotUpgrades()
    {
        // Skip(1) drops the value each property replays on subscribe; only plots already in
        // FarmState at Initialize are watched.
        return Observable.Merge (player.FarmState.Values.Select (fs => fs.ProductionAmount.Skip(1)))
            .Select(_ => "plot_stack");
    }

    IObservable<string> gachaChanges()
    {
        return Observable.Merge (
            player.CardDatas.Select (cd => {
                return Observable.Merge (
                    cd.CardLevels.Skip(1).Select(_ => "gacha_level"),
                    cd.PlatinumLevels.Skip(1).Select(_ => "gacha_platinum_level"),
                    cd.UnlockedPieces.ObserveAdd().Select(_ => "gacha_unlocked")
                );
            })
        );
    }
}
