/*
 * Chooses and shows ads across providers by weight levels. Each level lists networks with weights;
 * the current level moves on once per ad shown and goes back to the first when the session number
 * changes. Only providers weighted in some level are initialised, and AdReady is true when any
 * positively weighted provider in the current level has an ad ready. Results go out through
 * AdResults and are split into AdsWatched and AdsFailed, and each ad start saves player data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UniRx;
using UnityEngine;

public class AdResult {
    public AdService.GARLEFENShowResult result;
    public AdNetwork network;
}

public class AdService  {
    /// <summary>
    /// Providers emit these values; Finished counts as watched, while Failed and Skipped both count
    /// as failed.
    /// </summary>
    public enum GARLEFENShowResult {
        Failed  = 0,
        Skipped = 1,
        Finished = 2
    }

    [Inject]
    private SaveLoad saveLoad;

    [Inject("Root")]
    private GameObject root;

    [Inject]
    private List<AdProvider> providers;

    [Inject]
    private PlayerData playerData;

    public ReactiveProperty<bool> AdReady;
    /// <summary>
    /// Starts with no value, so the save subscription in Init runs only when an ad actually starts.
    /// </summary>
    public ReactiveProperty<AdWatched> AdStarted = Observable.Never<AdWatched>().ToReactiveProperty();
    public ReactiveProperty<AdWatched> AdResults = Observable.Never<AdWatched>().ToReactiveProperty();

    private WeightState<AdProvider> networkWeights;

    public IObservable<AdWatched> AdsWatched;
    public IObservable<AdWatched> AdsFailed;

    [PostInject]
    private void Init() {
        // Must run first, because the next three steps read networkWeights.
        bindNetworkWeights();
        bindSessionStartRestartsNetworkWeights();
        initializeEnabledProviders();
        bindAdReady();

        // Hacky but the emit types need to be the same but we need to know if it was a success or not...
        AdsWatched = AdResults.Where(r => r.result == GARLEFENShowResult.Finished);
        AdsFailed  = AdResults.Where(r => r.result == GARLEFENShowResult.Failed || r.result == GARLEFENShowResult.Skipped);

        AdStarted.Subscribe(s => {
            saveLoad.Save(playerData, "ads");
        });
    }

    private void initializeEnabledProviders() {
        // Collects the network ids that have a positive weight in any level; a provider listed
        // only with weight 0 is never initialised.
        var enabledIds =
            networkWeights.weights
                .SelectMany(l => l.Where(w => w.weight > 0))
                .Select(l => l.value.GetId())
                .Distinct();

        providers
            .Where(p => enabledIds.Contains(p.GetId()))
            .ToList()
            .ForEach(p => p.Init());
    }

    private void bindSessionStartRestartsNetworkWeights() {
        // Each new session number returns to the first weight level.
        playerData.SessionNumber.Subscribe(_ => {
            networkWeights.currentIndex.Value = 0;
        }).AddTo(root);
    }

    private void bindNetworkWeights() {
        var providersDict = providers.ToDictionary(p => p.GetId());
        var networkWeightsData = NetworkWeights.parseLevels();

        // Converts each level of network-id weights into provider weights; ids with no injected
        // provider are dropped, so a level may come out shorter or empty.
        var weightedProviders = networkWeightsData
            .Select(cur => cur
                .Select(weighted => {
                    return new WeightedObject<AdProvider>() {
                        weight = weighted.weight,
                        value = providersDict.ContainsKey(weighted.value)
                            ? providersDict[weighted.value]
                            : null
                    };
                })
                .Where(w => w.value != null)
                .ToList()
            )
            .ToArray()
        ;

        networkWeights = new WeightState<AdProvider>() { weights = weightedProviders };
    }

    private void bindAdReady() {
        // For each level index, combines the readiness of that level's positively weighted
        // providers with a logical OR; Switch drops the previous level's subscriptions, so only
        // the current level counts.
        AdReady = networkWeights
            .currentIndex
            .Select(i => networkWeights.CurrentWeights()
                .Where(w => w.weight > 0)
                .Select(w => w.value))
            .Select(activeProviders => activeProviders
                .Select(p => p.AdsReady().AsObservable())
                .CombineLatest()
                .Select(readies => readies.Aggregate(false, L.or))
            )
            .Switch()
            .DistinctUntilChanged()
            .ToReactiveProperty();
    }

    public IObservable<AdResult> TryToShow(AdPlacement placement) {
        // Filters the current level for positive weight and an ad ready at call time. If none is
        // ready, it returns Failed with AdNetwork.None and the level does not move on.
        var readyProviders = networkWeights.CurrentWeights().Where(w => w.weight > 0 && w.value.AdsReady().Value);

        if (readyProviders.Count() == 0) {
            return Observable.Return(new AdResult() {
                network = AdNetwork.None,
                result = GARLEFENShowResult.Failed
            });
        }

        AdProvider provider = WeightedObject<string>.AllotObject(readyProviders);

        // The level moves on before the ad plays, whatever the result.
        networkWeights.AdWatched();

        AdStarted.Value = new AdWatched() { network = provider.GetId(), placement = placement };
        return provider.Show().Select(result => new AdResult() { network = provider.GetId(), result = result });
    }

    public void ShowAd(AdPlacement placement) {
        // Each result is published on AdResults with its placement attached.
        TryToShow(placement).Subscribe(result => {
            AdResults.Value = new AdWatched() { network = result.network, placement = placement, result = result.result };
        }).AddTo(root);
    }
}
