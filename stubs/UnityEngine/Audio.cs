// Stand-in for Unity's audio: AudioClip, AudioSource and AudioListener as plain state; nothing is heard.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        internal AudioClip() { }
    }

    public class AudioSource : Behaviour
    {
        float m_Volume = 1f;
        public AudioClip clip { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool mute { get; set; }
        public float pitch { get; set; } = 1f;
        public float volume { get { return m_Volume; } set { m_Volume = Mathf.Clamp01(value); } }
        // Playing from Play() until Stop() (clip lengths are not known here).
        public bool isPlaying { get; private set; }

        public void Play()
        {
            if (!isActiveAndEnabled) return;
            isPlaying = true;
        }
        public void Stop() { isPlaying = false; }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position) { }
    }

    public class AudioListener : Behaviour
    {
        public static bool pause { get; set; }
    }
}
