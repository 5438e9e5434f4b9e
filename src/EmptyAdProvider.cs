/*
 * A provider that is always ready and reports every Show as Finished at once; it identifies as
 * AdColony, so AdColony weights select it.
 */
using System;
using Zenject;
using UniRx;
using UnityEngine;

public class EmptyAdProvider : AdProvider {
    private ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(true);

    public ReactiveProperty<bool> AdsReady() {
        return this.adReady;
    }

    public AdNetwork GetId() {
        return AdNetwork.AdColony;
    }

    public IObservable<AdService.GARLEFENShowResult> Show() {
        return Observable.Return(AdService.GARLEFENShowResult.Finished);
    }

    public void Init() {

    }
}
