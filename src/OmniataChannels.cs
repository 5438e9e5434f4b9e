/*
 * Starts the Omniata SDK with a key and log level matched to the build type, and fetches engager
 * channel content for the current player.
 */
using Zenject;
using System;
using UniRx;
using UnityEngine;
using OmniataSDK;

public class OmniataChannels : IInitializable {
    public const int CHANNEL_CONFIG_ID = 4;

    [Inject] BaseData Data;
    [Inject] GameSettings settings;

    protected IObservable<WWW> omniataChannel(int id) {
        // The URL carries the API key, the channel id and the player id as query parameters.
        var url = OmniataSDK.Omniata.engagerUrl + "api_key=" + getOmniataAPIKey() + "&channel_id=" + id + "&uid=" + Data.playerId;
        return ObservableWWW.GetWWW(url);
    }

    public IObservable<WWW> configChannel() { return omniataChannel(CHANNEL_CONFIG_ID); }

    public void Initialize() {
        // The launch call runs only while analyzerUrl is still null.
        if (OmniataSDK.Omniata.analyzerUrl == null) {
            OmniataSDK.Omniata.LogLevel logLevel = settings.DebugBuild ? OmniataSDK.Omniata.LogLevel.LevelDebug : OmniataSDK.Omniata.LogLevel.LevelError;
            OmniataSDK.Omniata.Instance.appDidLaunch(getOmniataAPIKey(), Data.playerId, settings.Omniata.Org, logLevel);
        }
    }

    public string getOmniataAPIKey() {
        // Debug builds use the Android dev key, and all other builds use the live key.
        if (settings.DebugBuild)
            return settings.Omniata.ApiKeyAndroidDev;
        else
            return settings.Omniata.ApiKeyAndroidLive;
    }
}
