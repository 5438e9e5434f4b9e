/*
 * Serves clips set in the Inspector by name, building a lookup from the Clips array on the first
 * Load call. Names must be unique, because ToDictionary throws on duplicates.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System;
using UniRx;

[System.Serializable]
public class DefaultAudioLoader : AudioLoader
{
    // these are read from the Inspector
    public NamedClip[] Clips = new NamedClip[]{};
    Dictionary<string, AudioClip> _clips;

    public IObservable<AudioClip> Load(string name)
    {
      if (_clips == null)
      {
        _clips = Clips.ToDictionary(nc => nc.name, nc => nc.clip);
      }
      if (!_clips.ContainsKey(name))
      {
        this.debug("Audioclip not defined for key: " + name);
        return Observable.Return<AudioClip>(null);
      }

      return Observable.Return(_clips[name]);
    }
}
