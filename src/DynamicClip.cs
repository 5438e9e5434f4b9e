/*
 * Holds the latest clip AudioService resolves for its name and plays it through the service;
 * before one arrives, the clip is null.
 */
using UniRx;
using UnityEngine;
using Zenject;

public class DynamicClip : MonoBehaviour, Playable
{
    [Inject]
    AudioService service;

    public string name;

    AudioClip clip;

    [PostInject]
    void Init()
    {
        service.Clip(name).Subscribe(c =>
        {
            clip = c;
        }).AddTo(this);
    }

    public void Play()
    {
        service.Play(clip);
    }
}
