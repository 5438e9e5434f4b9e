// Stand-in for the FBAppStatus plugin: the Facebook app is never installed on this machine.
namespace FBAppStatusPlugin
{
    public static class FBAppStatus
    {
        public static bool isFBAppInstalled() { return false; }
    }
}
