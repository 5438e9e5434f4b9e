/*
 * The game's interfaces: an ad network behind AdService, where sound clips come from, and
 * something that plays a sound.
 */
using System;
using UniRx;
using UnityEngine;

public interface AdProvider {
    ReactiveProperty<bool> AdsReady();
    AdNetwork GetId();
    void Init();
    IObservable<AdService.GARLEFENShowResult> Show();
}

public interface AudioLoader {
    IObservable<AudioClip> Load(string name);
}

public interface Playable {
    void Play();
}
