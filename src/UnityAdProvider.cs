/*
 * Wraps the Unity Ads rewarded-video placement as an AdProvider. Init starts the SDK and checks
 * every half second whether the placement is ready, publishing each change through AdsReady until
 * the injected root object is destroyed. Show pauses game time and audio, plays the video and
 * emits one converted result, or emits Failed at once when nothing is ready.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;
using UnityEngine.Advertisements;

public class UnityAdProvider : AdProvider {
    const string gameId = "YOUR_UNITY_ADS_GAME_ID";
    const string placementId = "rewardedVideo";

    private ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(false);

    [Inject("Root")]
    GameObject root;

    public ReactiveProperty<bool> AdsReady() {
        return this.adReady;
    }

    public AdNetwork GetId() {
        return AdNetwork.UnityAds;
    }

    public void Init() {
        Advertisement.Initialize(gameId);

        // DistinctUntilChanged stops the half-second check from pushing the same value again, so
        // subscribers hear only changes.
        Observable.Interval(TimeSpan.FromSeconds(0.5))
            .Select(_ => Advertisement.IsReady(placementId))
            .DistinctUntilChanged()
            .Subscribe(ready => adReady.Value = ready)
            .AddTo(root);
    }

    public IObservable<AdService.GARLEFENShowResult> Show() {
        if (Advertisement.IsReady(placementId)) {
            return
                Observable
                    .Create<AdService.GARLEFENShowResult>(subscriber => {
                        var options = new ShowOptions {
                            resultCallback = showResult => {
                                // Undoes the pause set before the video on every outcome, skipped
                                // or failed included, before the result is emitted.
                                Time.timeScale = 1f;
                                AudioListener.pause = false;

                                // GARLEFENShowResult has ShowResult's members and values.
                                subscriber.OnNext((AdService.GARLEFENShowResult)showResult);
                                subscriber.OnCompleted();
                            }
                        };

                        Time.timeScale = 0f;
                        AudioListener.pause = true;
                        Advertisement.Show(placementId, options);
                        return new BooleanDisposable();
                    });
        } else {
            return Observable.Return(AdService.GARLEFENShowResult.Failed);
        }
    }
}
