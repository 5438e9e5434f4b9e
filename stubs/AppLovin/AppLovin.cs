// Stand-in for the AppLovin Unity plugin (rewarded video): a video is always ready. Events go, as in the
// plugin, to the method onAppLovinEventReceived(string) of the listener GameObject named with
// SetUnityAdListener: LoadRewardedInterstitial → "LOADEDREWARDED"; ShowRewardedInterstitial → on the next
// frame "REWARDAPPROVEDINFO", then "HIDDENREWARDED" (the video was watched to the end and closed).
using System.Reflection;
using UnityEngine;

public static class AppLovin
{
    static string listener;

    public static void SetSdkKey(string sdkKey) { }

    public static void InitializeSdk() { Debug.Log("[AppLovin] initialized"); }

    public static void SetUnityAdListener(string gameObjectName) { listener = gameObjectName; }

    public static void LoadRewardedInterstitial() { SdkNextFrame.Run(() => Send("LOADEDREWARDED")); }

    public static bool IsIncentInterstitialReady() { return true; }

    public static void ShowRewardedInterstitial()
    {
        Debug.Log("[AppLovin] showing rewarded video");
        SdkNextFrame.Run(() => { Send("REWARDAPPROVEDINFO"); Send("HIDDENREWARDED"); });
    }

    static void Send(string ev)
    {
        var go = listener == null ? null : GameObject.Find(listener);
        if (go == null) return;
        foreach (var c in go.GetComponents<MonoBehaviour>())
        {
            var m = c.GetType().GetMethod("onAppLovinEventReceived", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
            if (m != null) m.Invoke(c, new object[] { ev });
        }
    }
}
