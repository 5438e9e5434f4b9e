// Stand-in for Unity's smaller components, curves and enums: ParticleSystem, Renderer, SpriteRenderer, TextMesh, CanvasGroup, AnimationCurve.
namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        /// <summary>
        /// Emit creates no particles here, unlike Unity, which emits count of them at once.
        /// </summary>
        public void Emit(int count) { }
    }

    public class Renderer : Component
    {
        public Material material { get; set; }
    }

    public class ParticleSystemRenderer : Renderer { }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class TextMesh : Component
    {
        public string text { get; set; } = "";
    }

    public class CanvasGroup : Behaviour
    {
        public bool interactable { get; set; } = true;
    }

    [System.Serializable]
    public struct Keyframe
    {
    }

    [System.Serializable]
    public class AnimationCurve
    {
        /// <summary>
        /// The keys are dropped here; Unity's curve keeps them.
        /// </summary>
        public AnimationCurve(params Keyframe[] keys) { }
    }

    public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }

    public enum RuntimePlatform
    {
        OSXPlayer = 1, WindowsPlayer = 2,
        LinuxPlayer = 13
    }

    public enum ThreadPriority { Low = 0, Normal = 2 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public enum TouchPhase { Began, Moved }

    public enum KeyCode { Escape = 27 }
}
