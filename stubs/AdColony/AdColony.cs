// Stand-in for the AdColony video-ad SDK: a video is always available; showing one is logged and finishes
// (OnVideoFinished(true)) on the next frame.
public static class AdColony
{
    public delegate void VideoFinishedDelegate(bool adWasShown);

    public static VideoFinishedDelegate OnVideoFinished;

    public static void Configure(string appVersion, string appId, string[] zoneIds)
    {
        UnityEngine.Debug.Log("[AdColony] configured " + appId);
    }

    public static bool IsVideoAvailable(string zoneId) { return true; }

    public static bool ShowVideoAd(string zoneId)
    {
        UnityEngine.Debug.Log("[AdColony] showing video ad in zone " + zoneId);
        SdkNextFrame.Run(() => { if (OnVideoFinished != null) OnVideoFinished(true); });
        return true;
    }
}
