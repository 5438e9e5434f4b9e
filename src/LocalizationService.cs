/*
 * The game's texts in the player's language: Resources/Localization/<Language>.txt, one
 * key<TAB>text a line, "\n" in a text for a line break, string.Format placeholders for the
 * arguments. The language is the one the player chose (BaseData.Language), else the device's;
 * a key the language lacks is taken from English, and a key no language has is shown as itself.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using Zenject;

public class LocalizationService {
    const string FALLBACK_LANGUAGE = "English";

    [Inject]
    BaseData data;

    Dictionary<string, Dictionary<string, string>> languages = new Dictionary<string, Dictionary<string, string>>();
    string deviceLanguage;

    public string Text(string key, params object[] args) {
        string text;
        if (!texts(language()).TryGetValue(key, out text) && !texts(FALLBACK_LANGUAGE).TryGetValue(key, out text)) {
            text = key;
        }
        return args == null || args.Length == 0 ? text : string.Format(text, args);
    }

    string language() {
        if (!string.IsNullOrEmpty(data.Language)) {
            return data.Language;
        }
        if (deviceLanguage == null) {
            deviceLanguage = languageOfDevice();
        }
        return deviceLanguage;
    }

    // The English name of the device's language ("de_DE" → "German").
    static string languageOfDevice() {
        try {
            string locale = SysLocalePlugin.SysLocale.getSystemLocale();
            if (string.IsNullOrEmpty(locale)) {
                return FALLBACK_LANGUAGE;
            }
            var culture = new CultureInfo(locale.Replace('_', '-'));
            return culture.IsNeutralCulture ? culture.EnglishName : culture.Parent.EnglishName;
        } catch (Exception) {
            return FALLBACK_LANGUAGE;
        }
    }

    Dictionary<string, string> texts(string language) {
        Dictionary<string, string> result;
        if (!languages.TryGetValue(language, out result)) {
            result = parse(Resources.Load<TextAsset>("Localization/" + language));
            languages[language] = result;
        }
        return result;
    }

    static Dictionary<string, string> parse(TextAsset asset) {
        var result = new Dictionary<string, string>();
        if (asset == null || asset.text == null) {
            return result;
        }
        foreach (var line in asset.text.Split('\n')) {
            int tab = line.IndexOf('\t');
            if (tab > 0) {
                result[line.Substring(0, tab)] = line.Substring(tab + 1).TrimEnd('\r').Replace("\\n", "\n");
            }
        }
        return result;
    }
}
