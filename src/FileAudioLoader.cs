/*
 * Lets sound files in an OverrideAudio folder beside the game's data folder replace Inspector
 * clips. After injection it loads every name known to the default loader and caches the results
 * once all of them finish. Load calls made before then read the files directly.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using UniRx;
using Zenject;
using System;

public class FileAudioLoader : AudioLoader
{
    [Inject]
    public DefaultAudioLoader defaultLoader;
    Dictionary<string, AudioClip> _clips =  new Dictionary<string, AudioClip>();

    public IObservable<AudioClip> Load(string name)
    {
      if (!_clips.ContainsKey(name))
      {
        return this.LoadFromFile(name).Select(nc => nc.clip);
      }
      return Observable.Return(_clips[name]);
    }

    public IObservable<NamedClip> LoadFromFile(string name)
    {
      string filePrefix = "file://" + Application.dataPath.Substring(0,Application.dataPath.LastIndexOf("/")) + "/OverrideAudio/" + name;
      string oggUrl = (filePrefix + ".ogg");
      string wavUrl = filePrefix + ".wav";
      return UniRx.ObservableWWW.GetWWW(oggUrl)
        .Catch(_ => UniRx.ObservableWWW.GetWWW(wavUrl))
        .Do((UnityEngine.WWW www) => {this.debug("Loaded: "+www.url);})
        .Select(www => www.audioClip)
        .Catch(e => defaultLoader.Load(name))
        .Select(c => new NamedClip{name=name, clip=c});
    }

    [PostInject]
    void Init()
    {
        defaultLoader.Clips.Select(nc => this.LoadFromFile(nc.name))
          .WhenAll()
          .Do(c => this.debug("All Audio loaded"))
          .Subscribe(ncs => 
          {
            ncs.ToList().ForEach(nc => _clips[nc.name] = nc.clip);
          });
    }
}
