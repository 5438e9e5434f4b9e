// Stand-in for Unity's engine API: WWW (http(s) through HttpClient, file:// from disk; runs in the background until isDone).
namespace UnityEngine
{
    public class WWW
    {
        static readonly System.Net.Http.HttpClient client = new System.Net.Http.HttpClient { Timeout = System.TimeSpan.FromSeconds(30) };

        volatile bool done;
        byte[] data = new byte[0];
        string failure;
        Texture2D tex;

        public WWW(string url)
        {
            this.url = url;
            System.Threading.Tasks.Task.Run(() => Fetch());
        }

        void Fetch()
        {
            try
            {
                if (url.StartsWith("file://"))
                    data = System.IO.File.ReadAllBytes(new System.Uri(url).LocalPath);
                else
                {
                    using (System.Net.Http.HttpResponseMessage response = client.GetAsync(url).GetAwaiter().GetResult())
                    {
                        data = response.Content.ReadAsByteArrayAsync().GetAwaiter().GetResult();
                        if (!response.IsSuccessStatusCode) failure = (int)response.StatusCode + " " + response.ReasonPhrase;
                    }
                }
            }
            catch (System.Exception e)
            {
                failure = e.InnerException != null ? e.InnerException.Message : e.Message;
            }
            done = true;
        }

        public string url { get; private set; }
        public bool isDone { get { return done; } }
        public string error { get { return done ? failure : null; } }

        public string text
        {
            get
            {
                if (!done) return "";
                string s = System.Text.Encoding.UTF8.GetString(data);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public Texture2D texture
        {
            get
            {
                if (tex == null && done) { tex = new Texture2D(2, 2); tex.LoadImage(data); }
                return tex;
            }
        }

        // The clip's samples are not decoded here; the clip stands for the downloaded file.
        public AudioClip audioClip
        {
            get { AudioClip clip = (AudioClip)System.Activator.CreateInstance(typeof(AudioClip), true); clip.name = url; return clip; }
        }
    }
}
