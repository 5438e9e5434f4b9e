// Stand-in for Unity's engine API: Application (paths, platform, URLs, quitting, level loading through EngineHost).
namespace UnityEngine
{
    public static class Application
    {
        static string dataDir;

        // A folder on this machine (default under the user's home); the host and tests set their own.
        public static string persistentDataPath
        {
            get
            {
                if (dataDir == null)
                    dataDir = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), "Game");
                System.IO.Directory.CreateDirectory(dataDir);
                return dataDir;
            }
            set { dataDir = value; }
        }

        // The player's data folder sits in the game's output folder.
        public static string dataPath { get { return System.AppContext.BaseDirectory.Replace('\\', '/').TrimEnd('/') + "/Data"; } }

        // The bundle version of the player settings (the project's TrackedBundleVersion.current).
        public static string version { get { return "1.2.8"; } }

        public static RuntimePlatform platform
        {
            get
            {
                if (System.OperatingSystem.IsWindows()) return RuntimePlatform.WindowsPlayer;
                if (System.OperatingSystem.IsMacOS()) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool genuineCheckAvailable { get { return false; } }
        public static bool genuine { get { return true; } }
        public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork; // tests may set NotReachable
        public static int targetFrameRate { get; set; } = -1;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;

        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        public static void Quit()
        {
            Debug.Log("Application.Quit");
            EngineHost.QuitRequested = true;
        }

        public static void LoadLevel(string name) { EngineHost.RequestLoad(name); }
        public static AsyncOperation LoadLevelAsync(string name) { return EngineHost.RequestLoadAsync(name); }
    }
}
