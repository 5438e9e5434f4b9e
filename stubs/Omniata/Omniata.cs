// Stand-in for the Omniata SDK (analytics + remote config channels): events are written to the log.
// The config channel is fetched by the game from engagerUrl, which comes from the environment variable
// OMNIATA_ENGAGER_URL (a file:// path or an http://127.0.0.1 URL on this machine). Unset, engagerUrl points
// at a file that does not exist, so the fetch fails at once and the game goes on with its shipped tables.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace OmniataSDK
{
    public class Omniata
    {
        public enum LogLevel { LevelDebug, LevelError }

        public static readonly Omniata Instance = new Omniata();

        public static string engagerUrl;
        public static string analyzerUrl;

        public void appDidLaunch(string apiKey, string uid, string org, LogLevel logLevel)
        {
            var url = Environment.GetEnvironmentVariable("OMNIATA_ENGAGER_URL");
            if (string.IsNullOrEmpty(url))
                url = "file:///nonexistent/omniata-engager-url-not-set";
            // The game appends "api_key=...&channel_id=...&uid=..." to engagerUrl.
            if (!url.EndsWith("?") && !url.EndsWith("&"))
                url += url.Contains("?") ? "&" : "?";
            engagerUrl = url;
            analyzerUrl = "log:";
            UnityEngine.Debug.Log("[Omniata] launched for uid " + uid + ", engager " + engagerUrl);
        }

        public void TrackOm(string type, Dictionary<string, string> parameters)
        {
            UnityEngine.Debug.Log("[Omniata] " + type + " " + Text(parameters));
        }

        public void TrackOmRevenue(double total, string currencyCode, Dictionary<string, string> parameters)
        {
            UnityEngine.Debug.Log("[Omniata] revenue " + total.ToString(CultureInfo.InvariantCulture) + " " + currencyCode + " " + Text(parameters));
        }

        static string Text(Dictionary<string, string> parameters)
        {
            return "{" + (parameters == null ? "" : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value))) + "}";
        }
    }
}
