/*
 * Resolves clips by name through the injected AudioLoader, and plays one-shot clips at the main
 * camera only when the clip is non-null and sounds are enabled.
 */
using System;
using UniRx;
using UnityEngine;
using Zenject;
public class AudioService
{
    [Inject]
    private BaseData player;
    [Inject]
    private AudioLoader loader;

    public void Play(AudioClip clip)
    {
        if (clip != null && player.SoundsOn.Value)
        {
            AudioSource.PlayClipAtPoint(clip, Camera.main.transform.position);
        }
    }

    public IObservable<AudioClip> Clip(string name)
    {
        return loader.Load(name);
    }

}
