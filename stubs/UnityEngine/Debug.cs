// Stand-in for Unity's engine API: Debug (log lines go to standard output).
namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get { return true; } }

        public static void Log(object message) { System.Console.WriteLine(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Log("Warning: " + message); }
        public static void LogError(object message) { Log("Error: " + message); }

        // One line: the exception's type, message and innermost frame.
        public static void LogException(System.Exception exception)
        {
            string trace = exception.StackTrace ?? "";
            int nl = trace.IndexOf('\n');
            string top = (nl >= 0 ? trace.Substring(0, nl) : trace).Trim();
            Log("Exception: " + exception.GetType().FullName + ": " + exception.Message.Replace('\n', ' ') + (top.Length > 0 ? " " + top : ""));
        }
    }
}
