// Stand-in for the FBAppStatus plugin: the Facebook app counts as installed when the Facebook stand-in has a
// player (FB_PLAYER_FILE names a readable player file).
namespace FBAppStatusPlugin
{
    public static class FBAppStatus
    {
        public static bool isFBAppInstalled() { return Facebook.Unity.FB.PlayerFile() != null; }
    }
}
