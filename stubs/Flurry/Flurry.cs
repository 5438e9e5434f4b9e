// Stand-in for the Flurry analytics plugin (namespace Analytics): the session and every event go to the log.
using System.Collections.Generic;
using System.Linq;

namespace Analytics
{
    public class Flurry
    {
        public static readonly Flurry Instance = new Flurry();

        public void LogUserID(string userId) { UnityEngine.Debug.Log("[Flurry] user " + userId); }

        public void LogAppVersion(string version) { UnityEngine.Debug.Log("[Flurry] app version " + version); }

        public void StartSession(string iosApiKey, string androidApiKey) { UnityEngine.Debug.Log("[Flurry] session started"); }

        public void LogEvent(string eventName, Dictionary<string, string> parameters)
        {
            UnityEngine.Debug.Log("[Flurry] " + eventName + " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}");
        }
    }
}
