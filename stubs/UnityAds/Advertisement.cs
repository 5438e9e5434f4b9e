// Stand-in for Unity Ads (UnityEngine.Advertisements): an ad is always ready; Show logs it and calls the
// ShowOptions.resultCallback with Finished on the next frame.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static void Initialize(string gameId, bool testMode = false)
        {
            Debug.Log("[UnityAds] initialized " + gameId);
        }

        public static bool IsReady(string placementId = null) { return true; }

        public static void Show(string placementId = null, ShowOptions showOptions = null)
        {
            Debug.Log("[UnityAds] showing ad " + (placementId ?? "(default placement)"));
            SdkNextFrame.Run(() => { if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Finished); });
        }
    }
}
