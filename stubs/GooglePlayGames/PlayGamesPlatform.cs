// Stand-in for Google Play Games' PlayGamesPlatform. Sign-in and achievements go through UnityEngine.Social
// (its local user authenticates, reported achievements are kept); Activate leaves Social.Active as it is.
namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        public static readonly PlayGamesPlatform Instance = new PlayGamesPlatform();

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Activate()
        {
            UnityEngine.Debug.Log("[PlayGames] activated");
            return Instance;
        }

        public void SignOut()
        {
            UnityEngine.Debug.Log("[PlayGames] signed out");
        }
    }
}
