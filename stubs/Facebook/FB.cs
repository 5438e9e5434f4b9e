// Stand-in for the Facebook Unity SDK (Facebook.Unity.FB). It logs in as the player described by the JSON
// file named by the environment variable FB_PLAYER_FILE (sample: stubs/Facebook/player.json):
//   {"id": "...", "first_name": "...", "friends": [{"id": "...", "first_name": "..."}, ...]}
// With no such file the login answers cancelled and the game stays logged out. A login is kept (the user id,
// in FacebookLogin.txt in the data folder) until LogOut, as the SDK keeps its token: Init restores it while
// that file still names the same player. Graph calls (/me, /<id>, /<id>/picture, /me/friends) are answered
// from that file; pictures are a blank PNG of the asked width and height on this machine (file:// URL); the
// friend selector (AppRequest) picks the file's friends not excluded; each app invite succeeds with its own
// callback_id. Every callback comes on the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Facebook.Unity
{
    public static class FB
    {
        static Dictionary<string, object> player;            // id, first_name (strings)
        static List<Dictionary<string, object>> friends;     // each id, first_name (strings)
        static int requests, invites;

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn { get { return player != null; } }

        public static string AppId { get { return "0"; } }

        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            Later(() =>
            {
                if (File.Exists(KeptLogin) && LoadPlayer(File.ReadAllText(KeptLogin)))
                    UnityEngine.Debug.Log("[Facebook] kept login of " + player["first_name"] + " (" + player["id"] + ")");
                if (onInitComplete != null) onInitComplete();
            });
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Later(() =>
            {
                if (!LoadPlayer())
                {
                    UnityEngine.Debug.Log("[Facebook] login cancelled (no player file in FB_PLAYER_FILE)");
                    Answer(callback, StandInResult.Cancel());
                    return;
                }
                UnityEngine.Debug.Log("[Facebook] logged in as " + player["first_name"] + " (" + player["id"] + ")");
                File.WriteAllText(KeptLogin, (string)player["id"]);
                Answer(callback, StandInResult.Ok(new Dictionary<string, object> { { "user_id", player["id"] } }));
            });
        }

        public static void LogOut()
        {
            player = null;
            friends = null;
            AccessToken.CurrentAccessToken = null;
            File.Delete(KeptLogin);
            UnityEngine.Debug.Log("[Facebook] logged out");
        }

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            Later(() => Answer(callback, Graph(query)));
        }

        public static void AppRequest(string message, IEnumerable<string> to = null, IEnumerable<object> filters = null,
            IEnumerable<string> excludeIds = null, int? maxRecipients = null, string objectId = null, string title = null,
            FacebookDelegate<IAppRequestResult> callback = null)
        {
            Later(() =>
            {
                if (!IsLoggedIn) { Answer(callback, StandInResult.Fail("Not logged in")); return; }
                var excluded = new HashSet<string>(excludeIds ?? Enumerable.Empty<string>());
                var chosen = to != null ? to.ToList() : friends.Select(f => (string)f["id"]).Where(id => !excluded.Contains(id)).ToList();
                if (maxRecipients > 0) chosen = chosen.Take(maxRecipients.Value).ToList();
                UnityEngine.Debug.Log("[Facebook] app request \"" + title + "\" to [" + string.Join(",", chosen) + "]");
                if (chosen.Count == 0) { Answer(callback, StandInResult.Cancel()); return; }
                requests++;
                Answer(callback, StandInResult.Ok(new Dictionary<string, object> { { "request", "standin-request-" + requests }, { "to", string.Join(",", chosen) } }));
            });
        }

        public static void ShareLink(Uri contentURL = null, string contentTitle = "", string contentDescription = "", Uri photoURL = null, FacebookDelegate<IShareResult> callback = null)
        {
            UnityEngine.Debug.Log("[Facebook] share " + contentURL);
            Later(() => Answer(callback, StandInResult.Ok(new Dictionary<string, object> { { "postId", "standin-post" } })));
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            UnityEngine.Debug.Log("[Facebook] app event " + logEvent + (valueToSum.HasValue ? " " + valueToSum.Value.ToString(CultureInfo.InvariantCulture) : "")
                + (parameters == null ? "" : " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}"));
        }

        public static class Mobile
        {
            public static ShareDialogMode ShareDialogMode { get; set; }

            public static void AppInvite(Uri appLinkUrl, Uri previewImageUrl = null, FacebookDelegate<IAppInviteResult> callback = null)
            {
                UnityEngine.Debug.Log("[Facebook] app invite " + appLinkUrl);
                invites++;
                var answer = new Dictionary<string, object> { { "didComplete", true }, { "callback_id", invites.ToString(CultureInfo.InvariantCulture) } };
                Later(() => Answer(callback, StandInResult.Ok(answer)));
            }
        }

        static void Later(Action a) { SdkNextFrame.Run(a); }

        static void Answer<T>(FacebookDelegate<T> callback, StandInResult result) where T : class, IResult
        {
            if (callback != null) callback(result as T);
        }

        static string KeptLogin { get { return Path.Combine(UnityEngine.Application.persistentDataPath, "FacebookLogin.txt"); } }

        // The player in FB_PLAYER_FILE, or null when it names no readable player.
        internal static Dictionary<string, object> PlayerFile()
        {
            var path = Environment.GetEnvironmentVariable("FB_PLAYER_FILE");
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return null;
            var file = global::MiniJSON.Json.Deserialize(File.ReadAllText(path)) as Dictionary<string, object>;
            return file != null && file.ContainsKey("id") ? file : null;
        }

        // Logs in as the player of FB_PLAYER_FILE (with keptId, only when it is that user); true when it did. Ids are kept as strings.
        static bool LoadPlayer(string keptId = null)
        {
            var file = PlayerFile();
            var who = file == null ? null : Person(file);
            if (who == null || (keptId != null && (string)who["id"] != keptId)) return false;
            player = who;
            friends = ((file.ContainsKey("friends") ? file["friends"] as List<object> : null) ?? new List<object>())
                .OfType<Dictionary<string, object>>().Select(Person).ToList();
            AccessToken.CurrentAccessToken = new AccessToken { UserId = (string)player["id"] };
            return true;
        }

        static Dictionary<string, object> Person(Dictionary<string, object> d)
        {
            object name;
            d.TryGetValue("first_name", out name);
            return new Dictionary<string, object> { { "id", Convert.ToString(d["id"], CultureInfo.InvariantCulture) }, { "first_name", name as string ?? "" } };
        }

        // Answers a Graph query ("/v2.4/me?fields=...", "/<id>?fields=...", "/<id>/picture?...", "/me/friends") from the player file.
        static StandInResult Graph(string query)
        {
            if (!IsLoggedIn) return StandInResult.Fail("Not logged in");
            var parts = query.Split('?')[0].Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (parts.Count > 0 && parts[0].Length > 1 && parts[0][0] == 'v' && char.IsDigit(parts[0][1])) parts.RemoveAt(0);
            var who = parts.Count == 0 ? null : parts[0] == "me" || parts[0] == (string)player["id"] ? player : friends.FirstOrDefault(f => (string)f["id"] == parts[0]);
            if (who == null) return StandInResult.Fail("Unknown object: " + query);
            if (parts.Count == 1)
            {
                var answer = new Dictionary<string, object>(who);
                if (who == player && query.Contains("friends")) answer["friends"] = FriendList();
                return StandInResult.Ok(answer);
            }
            if (parts.Count == 2 && parts[1] == "picture")
                return StandInResult.Ok(new Dictionary<string, object> { { "data", new Dictionary<string, object> { { "url", BlankPictureUrl(Size(query, "width"), Size(query, "height")) }, { "is_silhouette", true } } } });
            if (parts.Count == 2 && parts[1] == "friends" && who == player)
                return StandInResult.Ok(FriendList());
            return StandInResult.Fail("Unsupported Graph query: " + query);
        }

        static Dictionary<string, object> FriendList()
        {
            return new Dictionary<string, object> { { "data", friends.Cast<object>().ToList() } };
        }

        // A size the picture query asks ("width=120"); Graph's square picture (50) when it asks none.
        static int Size(string query, string name)
        {
            var asked = query.Split('?').Skip(1).SelectMany(q => q.Split('&')).FirstOrDefault(p => p.StartsWith(name + "="));
            int size;
            return asked != null && int.TryParse(asked.Substring(name.Length + 1), out size) && size > 0 ? size : 50;
        }

        // A blank PNG of that size written once to the temp folder; the game downloads it with WWW.
        static string BlankPictureUrl(int width, int height)
        {
            var path = Path.Combine(Path.GetTempPath(), "fb-standin-blank-picture-" + width + "x" + height + ".png");
            if (!File.Exists(path))
                File.WriteAllBytes(path, new UnityEngine.Texture2D(width, height).EncodeToPNG());
            return new Uri(path).AbsoluteUri;
        }
    }
}
