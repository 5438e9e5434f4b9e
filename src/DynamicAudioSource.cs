/*
 * Wraps an AudioSource whose clip comes by name from AudioService and whose mute follows the
 * player's music or sound setting, chosen by isMusic. Both subscriptions live as long as the
 * source's GameObject.
 */
using UniRx;
using UnityEngine;
using Zenject;
using System;
using System.Linq;

public class DynamicAudioSource : MonoBehaviour
{
    [Inject]
    AudioService service;

    [Inject]
    PlayerData player;

    public bool isMusic;

    public string name;

    public AudioSource source;

    [PostInject]
    public void Init()
    {

        if (source == null)
        {
            source = gameObject.AddComponent<AudioSource>();
            source.playOnAwake = false;
        }

        service.Clip(name).Subscribe(c =>
        {
            source.clip = c;
            // A source added in code has playOnAwake off, so autoplay happens only for a source
            // set up that way beforehand.
            if (source.playOnAwake && !source.isPlaying)
            {
                this.Play();
            }

        }).AddTo(source.gameObject);

        var audioOn = isMusic ? player.MusicOn : player.SoundsOn;
        audioOn.Subscribe(isOn =>
        {
            source.mute = !isOn;
        }).AddTo(source.gameObject);
    }

    public void Play()
    {
        if (source.isActiveAndEnabled)
            source.Play();
    }

    public void Stop()
    {
        source.Stop();
    }

    public void fadeTo(float volume, TimeSpan duration)
    {
        var startingVolume = source.volume;
        var volumeDiff = volume - startingVolume;
        var secs = (float)duration.TotalSeconds;

        // Each frame adds deltaTime × diff / seconds, so fading from 1 to 0 over 2 s lowers the
        // volume by 0.008 per 0.016 s frame. The final Concat sets the exact target once the
        // duration ends.
        Observable.EveryUpdate()
        .Select(_ => Time.deltaTime * volumeDiff / secs)
        .Select(vd => source.volume + vd)
        .TakeUntil(Observable.Return(true).Delay(duration))
        .Concat(Observable.Return(volume))
        .Subscribe(newVolume => source.volume = newVolume)
        .AddTo(this);
    }
    
}
