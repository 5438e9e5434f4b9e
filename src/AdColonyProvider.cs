/*
 * Plays AdColony videos as one AdProvider. Init configures the SDK and polls video availability
 * into adReady. Show pauses game time and audio while the ad plays, then restores them and emits
 * one result when AdColony reports that the video has finished.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;

public class AdColonyProvider : AdProvider {
    const string IOS_ADCOLONY_ZONE_ID     = "YOUR_IOS_ADCOLONY_ZONE_ID";
    const string GOOGLE_ADCOLONY_ZONE_ID  = "YOUR_ADCOLONY_ZONE_ID";

    const string zoneID = "YOUR_ADCOLONY_ZONE_ID";
    const string appId = "YOUR_ADCOLONY_APP_ID";
    const string appVersion = "version:1.0,store:google";

    private ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(false);

    [Inject("Root")]
    GameObject root;

    public ReactiveProperty<bool> AdsReady() {
        return this.adReady;
    }

    public AdNetwork GetId() {
        return AdNetwork.AdColony;
    }

    public void Init() {
        AdColony.Configure(appVersion, appId, new string[] { GOOGLE_ADCOLONY_ZONE_ID });

        // Checks every half second; DistinctUntilChanged pushes only changes, so the readiness
        // AdService combines updates only when availability flips.
        Observable.Interval(TimeSpan.FromSeconds(0.5))
            .Select(_ => AdColony.IsVideoAvailable(zoneID))
            .DistinctUntilChanged()
            .Subscribe(ready => adReady.Value = ready)
            .AddTo(root);
    }

    public IObservable<AdService.GARLEFENShowResult> Show() {
        // Availability is checked when Show is called, but the ad itself starts only when the
        // returned observable is subscribed.
        if (AdColony.IsVideoAvailable(zoneID)) {
            return
                Observable
                    .Create<AdService.GARLEFENShowResult>(subscriber => {
                        // OnVideoFinished is a single static callback, so each subscription
                        // replaces the one before; a false didFinish maps to Failed.
                        AdColony.OnVideoFinished = didFinish => {
                            Time.timeScale = 1f;
                            AudioListener.pause = false;

                            AdService.GARLEFENShowResult result = didFinish ? AdService.GARLEFENShowResult.Finished : AdService.GARLEFENShowResult.Failed;
                            subscriber.OnNext(result);
                            subscriber.OnCompleted();
                        };

                        Time.timeScale = 0f;
                        AudioListener.pause = true;
                        AdColony.ShowVideoAd(zoneID);
                        // Disposing this neither stops the ad nor detaches the callback.
                        return new BooleanDisposable();
                    });
        } else {
            return Observable.Return(AdService.GARLEFENShowResult.Failed);
        }
    }
}
