// Stand-in for Unity's Android Java bridge. There is no Android Java here: the one call answered is
// java.util.Locale.getDefault().toString(), from this machine's LANG ("de_DE.UTF-8" gives "de_DE"; unset,
// C or POSIX give "en_US"); any other call throws.
namespace UnityEngine
{
    public class AndroidJavaException : System.Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly string className;
        readonly bool isClass;
        protected AndroidJavaObject(string className, bool isClass) { this.className = className; this.isClass = isClass; }

        protected System.Exception NotHere(string member)
        {
            return new AndroidJavaException("Android Java is not available here (" + className + "." + member + ")");
        }

        public T Call<T>(string methodName, params object[] args)
        {
            if (className == "java.util.Locale" && !isClass && methodName == "toString" && typeof(T) == typeof(string))
                return (T)(object)DefaultLocale();
            throw NotHere(methodName);
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            if (className == "java.util.Locale" && methodName == "getDefault" && typeof(T) == typeof(AndroidJavaObject))
                return (T)(object)new AndroidJavaObject(className, false);
            throw NotHere(methodName);
        }

        static string DefaultLocale()
        {
            string lang = (System.Environment.GetEnvironmentVariable("LANG") ?? "").Split('.', '@')[0];
            return lang == "" || lang == "C" || lang == "POSIX" ? "en_US" : lang;
        }

        public T GetStatic<T>(string fieldName) { throw NotHere(fieldName); }
        /// <summary>
        /// Releases nothing, unlike Unity, where Dispose frees the object's reference to its Java
        /// object.
        /// </summary>
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }

    public static class AndroidJNIHelper
    {
        /// <summary>
        /// Only stored here; in Unity, setting it turns on debug logging of JNI calls.
        /// </summary>
        public static bool debug { get; set; }
    }
}
