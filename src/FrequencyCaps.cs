/*
 * Decides for each ad placement whether an ad may be shown now, using cap tables read from a
 * tab-separated resource. Each row gives a starting minute of play time and, for each placement, a
 * cooldown and a daily count limit. The active row is the last one whose start has been reached.
 * Init parses the table and builds the shared streams: RangeChanges emits the play minute whenever
 * a new row comes into force, and a stream of today's watched placements refreshes on each ad
 * watch and at each midnight. placementEnabledByCapping joins both with the cooldown since that
 * placement's last watch, so Init must run before it is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class FrequencyCaps {
    [Inject]
    GameService game;
    [Inject]
    PlayerData playerData;
    [Inject ("Root")]
    GameObject root;
    [Inject]
    AdService Ads;

    const string FILE = "Ads/frequencies";

    public IObservable<long> RangeChanges;
    IObservable<bool> todaysAdsChanges;
    IObservable<IEnumerable<AdPlacement>> placementsForCapping;

    /// <summary>
    /// Every list has the same starting minutes, since all are built from the same rows and column
    /// 0; frequencyTriggers and CurrentCap rely on them being in ascending order.
    /// </summary>
    Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>> capData;

    IEnumerable<long> capStartMinutes;

    [PostInject]
    void Init() {
        capData = parse();
        // Any one placement will do because column 0 is shared; First throws if the file names no
        // known placement.
        capStartMinutes = capData.First().Value.Select(c => c.startingMinute);

        // Each session number rebuilds the timers from the current play time, and Switch drops the
        // timers left from the previous session.
        RangeChanges = playerData.SessionNumber
            .Select(_ => playerData.MinutesInGame)
            .Select(minutes => frequencyTriggers(minutes))
            .Switch();

        todaysAdsChanges = adWatchedChangesAndDailyResets();

        placementsForCapping = todaysAdsChanges
            .Select(_ => watchedAdsToday());
    }

    public static Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>> parse() {
        var data = TSVParser.parser.parseResource(FILE);

        var dict = new Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>>();

        // Headers that don't name an AdPlacement are dropped; a kept header's column holds the
        // cooldown in minutes and the next column holds the count limit.
        var placements = data.First().Select((name, i) => new { index = i, placement = parsePlacement(name)}).Where(p => p.placement != AdPlacement.none).ToList();

        // Skips the header row and the row after it.
        data = data.Skip(2);

        placements.ForEach(p => {
            // The second arguments give the fallbacks: starting minute 0, zero cooldown and a
            // limit of 100.
            var capStartMinuteList = data.Select(row => new
                FrequencyCapOfStartingMinute(
                    row.asLong(0, _ => 0),
                    new FrequencyCap(
                        row.asCustom(p.index, v => TimeSpan.FromMinutes(long.Parse(v)), _ => TimeSpan.FromSeconds(0)),
                        row.asLong(p.index + 1, _ => 100)))
            ).ToList();

            dict[p.placement] = capStartMinuteList;
        });

        return dict;
    }

    static AdPlacement parsePlacement(string placement) {
        try {
            return (AdPlacement)Enum.Parse(typeof(AdPlacement), placement);
        }
        catch (Exception) {
            return AdPlacement.none;
        }
    }

    IObservable<long> frequencyTriggers(long startingMinutes) {

        // Example: starts 0, 30 and 60 with startingMinutes 40 give deltas -40, -10 and 20; the
        // first two are skipped, so 40 is emitted now and 60 after 20 minutes.
        var triggers = capStartMinutes.Select(minutes => minutes - startingMinutes).SkipWhile(m => m <= 0).Select(delayMinutes => TimeSpan.FromMinutes(delayMinutes))
            .Select(span => Observable.Return(startingMinutes + (long)span.TotalMinutes).Delay(span));

        return Observable.Return(startingMinutes)
            .Concat(Observable.Merge(triggers));
    }

    public IObservable<bool> adWatchedChangesAndDailyResets() {
        var now = UnbiasedTime.Instance.Now();
        // Computed once per call, so the first reset lands at the next midnight by UnbiasedTime
        // and later ones every 24 hours after that.
        var tillTomorrow = now.Date.Add(TimeSpan.FromDays(1)).Subtract(now);

        // Passing true makes this emit at once as well.
        var adWatches = playerData.AdsWatched.ObserveCountChanged(true).Select(_ => true);
        var newDay = Observable.Return(0L).Concat(Observable.Return(tillTomorrow.Ticks).Delay(tillTomorrow)).Concat(Observable.Interval(TimeSpan.FromDays(1)));

        return newDay.Select(_ => true).Merge(adWatches);
    }

    IEnumerable<AdPlacement> watchedAdsToday() {
        var startOfToday = UnbiasedTime.Instance.Now().Date.Ticks;
        // The query is lazy, so it is evaluated against the ad list only when counted downstream.
        return playerData.AdsWatched.Where(h => h.time >= startOfToday).Select(h => h.placement);
    }

    public IObservable<bool> placementEnabledByCapping(AdPlacement placement) {

        var filteredPlacementsTriggered = placementsForCapping
            .Select(l => l.Where(p => p == placement));

        var countOfWatchedPlacements = filteredPlacementsTriggered.Select(watched => watched.Count());

        var maxFreqencyAdLoads = RangeChanges
            .Select(t => CurrentCap(t, placement));

        // Example: a limit of 3 with 3 watches today gives false until the next midnight, or until
        // a new row raises the limit.
        var amountWithinCurrentCaps = countOfWatchedPlacements
            .CombineLatest(maxFreqencyAdLoads, (amount, cap) => amount < cap.capSize)
            .StartWith(true);

        var watchedPlacement = playerData.AdsWatched.ObserveCountChanged(true)
            .Select(_ => playerData.AdsWatched.Where(h => h.placement == placement).Select(h => new DateTime(h.time)).LastOrDefault())

            .Where(t => true);

        // Example: 10-minute cooldown, last watch at 12:00, now 12:04: emits false, then true
        // after 6 minutes; Switch cancels that pending true if a new watch or cap arrives first.
        var currentCoolDown = maxFreqencyAdLoads.CombineLatest(watchedPlacement, (caps, watched) => {

            var coolDownEnd = watched.Add(caps.coolDown);

            var tillCoolDownEnd = coolDownEnd.Subtract(UnbiasedTime.Instance.Now());
            var overNow = Observable.Return(tillCoolDownEnd.TotalSeconds <= 0);

            if (tillCoolDownEnd.TotalSeconds <= 0) {
                return overNow;
            }

            return overNow.Concat(Observable.Return(true).Delay(tillCoolDownEnd));

        }).Switch().StartWith(true);

        return amountWithinCurrentCaps.CombineLatest(currentCoolDown, (l, r) => l && r).DistinctUntilChanged();
    }

    public FrequencyCap CurrentCap(long minutesPlayed, AdPlacement placement) {
        // Example: starts 0, 30 and 60 at minute 45 select the row starting at 30; throws if the
        // first row starts after minutesPlayed or the placement has no column.
        return capData[placement].TakeWhile(p => p.startingMinute <= minutesPlayed).Last().frequencyCap;
    }
}
