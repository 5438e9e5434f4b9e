// Stand-in for Unity's Android Java bridge: it compiles; any call throws, since there is no Android Java here.
namespace UnityEngine
{
    public class AndroidJavaException : System.Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    public class AndroidJavaObject : System.IDisposable
    {
        protected readonly string className;
        protected AndroidJavaObject(string className, bool isClass) { this.className = className; }

        protected System.Exception NotHere(string member)
        {
            return new AndroidJavaException("Android Java is not available here (" + className + "." + member + ")");
        }

        public T Call<T>(string methodName, params object[] args) { throw NotHere(methodName); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NotHere(methodName); }
        public T GetStatic<T>(string fieldName) { throw NotHere(fieldName); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className, true) { }
    }

    public static class AndroidJNIHelper
    {
        public static bool debug { get; set; }
    }
}
