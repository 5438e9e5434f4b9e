// Stand-in for Unity's engine API: Camera (orthographic projection), Screen, Input (no touches; a key the host presses is down for one frame) and SystemInfo.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;

        // The first enabled camera of an active object tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Component c in EngineHost.components)
                {
                    Camera cam = c as Camera;
                    if (cam != null && !cam.destroyed && cam.enabled && cam.go.tag == "MainCamera" && cam.go.IsLive && cam.go.activeInHierarchy) return cam;
                }
                return null;
            }
        }

        float Aspect { get { return (float)Screen.width / Screen.height; } }

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            // Ignores the camera's rotation and always projects orthographically; Unity uses the
            // full view and projection matrices, so a rotated or perspective camera gives other
            // results.
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2f * orthographicSize * Aspect) + 0.5f, (p.y - c.y) / (2f * orthographicSize) + 0.5f, p.z - c.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 v)
        {
            Vector3 c = transform.position;
            return new Vector3(c.x + (v.x - 0.5f) * 2f * orthographicSize * Aspect, c.y + (v.y - 0.5f) * 2f * orthographicSize, c.z + v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            return ViewportToWorldPoint(new Vector3(s.x / Screen.width, s.y / Screen.height, s.z));
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at a 720×1280 portrait screen; Unity reports the real window or display size.
        /// </summary>
        public static int width { get { return 720; } }
        public static int height { get { return 1280; } }
        public static int sleepTimeout { get; set; }
    }

    public struct Touch
    {
        public TouchPhase phase { get; set; }
        public Vector2 position { get; set; }
    }

    public static class Input
    {
        public static int touchCount { get { return 0; } }
        internal static KeyCode? down;
        public static bool GetKeyDown(KeyCode key) { return down == key; }
        public static Touch GetTouch(int index) { throw new System.ArgumentException("Index out of bounds: there are no touches here."); }
    }

    public static class SystemInfo
    {
        /// <summary>
        /// This is the machine's network name, where Unity reports the hardware model.
        /// </summary>
        public static string deviceModel { get { return System.Environment.MachineName; } }
        public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
    }
}
