// Stand-in for UnityEngine's asset types (AudioClip, Texture2D, Sprite, TextAsset) and WWW (engine not available here).
using System;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public int samples { get; private set; }
        public int frequency { get; private set; }
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        /// <summary>
        /// The channels and stream arguments are ignored, so the clip keeps no channel count,
        /// unlike Unity's AudioClip, which reports it through its channels property.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, frequency = frequency };
        // Reads the RIFF/WAVE header: channels and rate from "fmt ", sample frames from the "data" size.
        internal static AudioClip FromWav(string name, byte[] d)
        {
            int ch = 1, rate = 44100, bits = 16, frames = 0;
            for (int i = 12; i + 8 <= d.Length;)
            {
                string id = Encoding.ASCII.GetString(d, i, 4);
                int size = BitConverter.ToInt32(d, i + 4);
                if (id == "fmt ") { ch = BitConverter.ToInt16(d, i + 10); rate = BitConverter.ToInt32(d, i + 12); bits = BitConverter.ToInt16(d, i + 22); }
                else if (id == "data") { size = Math.Min(size, d.Length - i - 8); frames = size / Math.Max(1, ch * bits / 8); break; }
                i += 8 + size + (size & 1);
            }
            return Create(name, frames, ch, rate, false);
        }
    }

    public class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
        // Takes the size from a PNG header.
        public bool LoadImage(byte[] data)
        {
            // Only the PNG header is read and no pixels are decoded, so JPG data gives false here,
            // while Unity's LoadImage also decodes JPG and fills the texture.
            if (data == null || data.Length < 24 || data[1] != 'P' || data[2] != 'N' || data[3] != 'G') return false;
            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        /// <summary>
        /// The rect and pivot arguments are ignored, unlike Unity, whose sprite keeps them as its
        /// rect and pivot.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, name = texture?.name ?? "" };
    }

    public class TextAsset : Object
    {
        public TextAsset(string text) { this.text = text; }
        public string text { get; }
    }

    public sealed class WWW : IWaitable
    {
        const string MoreAppsHost = "https://moreapps.example/";
        static readonly HttpClient http = new HttpClient();
        readonly Task<byte[]> task;
        byte[] data;
        string err;
        bool reported;
        Texture2D tex;
        readonly string url;

        public WWW(string url)
        {
            this.url = url;
            string target = url;
            // URLs under this fixed host are sent to Host.MoreAppsRoot instead, used as a base URL
            // when it holds "://" and otherwise as a local folder, whereas Unity's WWW fetches the
            // URL as given.
            if (url.StartsWith(MoreAppsHost) && Host.MoreAppsRoot != null)
                target = Host.MoreAppsRoot.Contains("://") ? Host.MoreAppsRoot.TrimEnd('/') + "/" + url.Substring(MoreAppsHost.Length) : "file://" + Path.GetFullPath(Path.Combine(Host.MoreAppsRoot, url.Substring(MoreAppsHost.Length)));
            if (target.StartsWith("file://"))
            {
                string path = Uri.UnescapeDataString(target.Substring(7));
                if (File.Exists(path)) data = File.ReadAllBytes(path); else err = "Couldn't open file " + path;
            }
            else if (target.StartsWith("http://") || target.StartsWith("https://")) task = Fetch(target);
            else err = "unsupported URL";
        }
        async Task<byte[]> Fetch(string u)
        {
            try
            {
                using var r = await http.GetAsync(u).ConfigureAwait(false);
                if (!r.IsSuccessStatusCode) { err = (int)r.StatusCode + " " + r.ReasonPhrase; return null; }
                return await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
            }
            catch (Exception e) { err = e.Message; return null; }
        }
        bool IWaitable.keepWaiting => task != null && !task.IsCompleted;
        byte[] Data
        {
            get
            {
                if (data == null && task != null && task.IsCompleted) data = task.Result;
                if (err != null && !reported) { Engine.Error("WWW " + url + ": " + err); reported = true; }
                return data;
            }
        }
        public string error => err;
        public string text => Data == null ? "" : Encoding.UTF8.GetString(Data);
        public Texture2D texture
        {
            get
            {
                if (tex == null) { tex = new Texture2D(8, 8) { name = Path.GetFileNameWithoutExtension(url) }; if (Data != null) tex.LoadImage(Data); }
                return tex;
            }
        }
    }
}
