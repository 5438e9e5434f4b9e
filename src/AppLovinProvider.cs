/*
 * Plays AppLovin rewarded videos as an AdProvider. Init adds a listener GameObject under the
 * injected root, sets up the plugin, loads the first video and polls readiness every half second
 * into AdsReady. Show plays a ready video with game time and audio paused, and turns the plugin's
 * events into one result: Finished if a reward approval came before the video was hidden, else
 * Skipped. It gives Failed at once when no video is ready. Init has to run first, since Show uses
 * its listener.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;

public class AppLovinProvider : AdProvider {
    const string sdkKey = "YOUR_APPLOVIN_SDK_KEY";
    const string listenerName = "AppLovinListener";

    private ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(false);

    private AppLovinListener listener;

    [Inject("Root")]
    GameObject root;

    public ReactiveProperty<bool> AdsReady() {
        return this.adReady;
    }

    public AdNetwork GetId() {
        return AdNetwork.AppLovin;
    }

    public void Init() {
        // The plugin sends its events by name to a GameObject of the scene.
        var listenerObject = new GameObject(listenerName);
        listenerObject.transform.SetParent(root.transform, false);
        listener = listenerObject.AddComponent<AppLovinListener>();

        AppLovin.SetSdkKey(sdkKey);
        AppLovin.InitializeSdk();
        AppLovin.SetUnityAdListener(listenerName);
        AppLovin.LoadRewardedInterstitial();

        // DistinctUntilChanged writes AdsReady only when readiness flips, and AddTo(root) ends the
        // polling when root is destroyed.
        Observable.Interval(TimeSpan.FromSeconds(0.5))
            .Select(_ => AppLovin.IsIncentInterstitialReady())
            .DistinctUntilChanged()
            .Subscribe(ready => adReady.Value = ready)
            .AddTo(root);
    }

    public IObservable<AdService.GARLEFENShowResult> Show() {
        if (AppLovin.IsIncentInterstitialReady()) {
            return
                Observable
                    .Create<AdService.GARLEFENShowResult>(subscriber => {
                        bool rewarded = false;
                        Action<string> received = null;
                        // The handler is declared before it is assigned so it can remove itself on
                        // HIDDENREWARDED; if that comes without REWARDAPPROVEDINFO first, the
                        // result is Skipped.
                        received = ev => {
                            if (ev == "REWARDAPPROVEDINFO") {
                                rewarded = true;
                            } else if (ev == "HIDDENREWARDED") {
                                listener.Received -= received;
                                Time.timeScale = 1f;
                                AudioListener.pause = false;

                                subscriber.OnNext(rewarded ? AdService.GARLEFENShowResult.Finished : AdService.GARLEFENShowResult.Skipped);
                                subscriber.OnCompleted();
                                // the next video
                                AppLovin.LoadRewardedInterstitial();
                            }
                        };
                        listener.Received += received;

                        // This code runs on each subscription, so every subscriber plays a video;
                        // time and audio resume only on HIDDENREWARDED.
                        Time.timeScale = 0f;
                        AudioListener.pause = true;
                        AppLovin.ShowRewardedInterstitial();
                        return new BooleanDisposable();
                    });
        } else {
            return Observable.Return(AdService.GARLEFENShowResult.Failed);
        }
    }
}

// Receives the AppLovin plugin's events (sent to onAppLovinEventReceived by GameObject name).
public class AppLovinListener : MonoBehaviour {
    public event Action<string> Received;

    void onAppLovinEventReceived(string ev) {
        // Received is null when no Show is waiting, so the event is dropped.
        if (Received != null) {
            Received(ev);
        }
    }
}
