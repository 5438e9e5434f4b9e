/*
 * Plays a randomly picked clip among those the injected audio service has already delivered; after
 * injection, Init requests each name in clips and stores each arriving clip under its name.
 */
using System.Linq;
using UniRx;
using Zenject;
using System.Collections.Generic;
using UnityEngine;

public class RandomClip: MonoBehaviour, Playable {
	[Inject]
	AudioService service;

	public string[] clips = {};

	Dictionary<string, AudioClip> loadedClips = new Dictionary<string, AudioClip>();

	public void Play() {
		int count = loadedClips.Count();
		if (count > 0) {
			int i = Random.Range(0, count);
			var entry = loadedClips.ElementAt(i);
			service.Play(entry.Value);
		}
	}

	[PostInject] void Init() {
		clips.ToList().ForEach(name => 
				service.Clip(name)
				.Subscribe(c => loadedClips[name] = c).AddTo(this)
		);
	}
}
