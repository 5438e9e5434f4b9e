/*
 * Config texts kept across runs: what Cache stores stays in PlayerPrefs until Empty. A key never
 * cached gives the text shipped with the game (Resources, e.g. Config/ingredients). PlayerPrefs is
 * one store, so every instance sees the same texts.
 */
using System.Linq;
using UnityEngine;

public class StringCache {
    // PlayerPrefs key listing the cached keys, one a line; each text is stored under PREFIX + key.
    const string KEYS = "StringCache";
    const string PREFIX = "StringCache/";

    // PlayerPrefs loads itself on first use: nothing to prepare.
    public void Initialize() {
    }

    public string Get(string key) {
        if (PlayerPrefs.HasKey(PREFIX + key)) {
            return PlayerPrefs.GetString(PREFIX + key);
        }
        var asset = Resources.Load<TextAsset>(key);
        return asset == null ? null : asset.text;
    }

    public void Cache(string key, string value) {
        PlayerPrefs.SetString(PREFIX + key, value);
        var keys = cachedKeys();
        if (!keys.Contains(key)) {
            PlayerPrefs.SetString(KEYS, string.Join("\n", keys.Concat(new[] { key })));
        }
        PlayerPrefs.Save();
    }

    public void Empty() {
        foreach (var key in cachedKeys()) {
            PlayerPrefs.DeleteKey(PREFIX + key);
        }
        PlayerPrefs.DeleteKey(KEYS);
        PlayerPrefs.Save();
    }

    string[] cachedKeys() {
        string keys = PlayerPrefs.GetString(KEYS, "");
        return keys == "" ? new string[0] : keys.Split('\n');
    }
}
