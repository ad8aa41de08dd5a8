// Stand-in for the Unity engine: download and upload handlers of UnityWebRequest.
using System;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        byte[] bytes;
        public bool isDone { get; private set; }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }
        public float progress { get { return GetProgress(); } }
        protected virtual byte[] GetData() { return bytes; }
        /// <summary>
        /// Text is always decoded as UTF-8, and the contentType passed to Receive is dropped. Unity
        /// instead takes the charset from the response's Content-Type header.
        /// </summary>
        protected virtual string GetText() { var d = GetData(); return d == null ? "" : Encoding.UTF8.GetString(d); }
        protected virtual float GetProgress() { return isDone ? 1 : 0; }
        internal virtual void Receive(byte[] body, string contentType) { bytes = body ?? new byte[0]; isDone = true; }
        internal virtual void Fail(bool aborted) { isDone = true; }
        public virtual void Dispose() { bytes = null; }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public static string GetContent(UnityWebRequest www) { return www.downloadHandler.text; }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string path;
        readonly bool append;
        public bool removeFileOnAbort { get; set; }
        public DownloadHandlerFile(string path) : this(path, false) { }
        public DownloadHandlerFile(string path, bool append) { this.path = path; this.append = append; }
        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
        internal override void Receive(byte[] body, string contentType)
        {
            var dir = Path.GetDirectoryName(Path.GetFullPath(path));
            Directory.CreateDirectory(dir);
            // The file is written in one go from the complete response body held in memory, so
            // nothing reaches disk until the request has finished. Unity instead writes to the
            // file as the data arrives.
            using (var f = new FileStream(path, append ? FileMode.Append : FileMode.Create)) f.Write(body, 0, body.Length);
            base.Receive(null, contentType);
        }
        internal override void Fail(bool aborted)
        {
            if (aborted && removeFileOnAbort && File.Exists(path)) File.Delete(path);
            base.Fail(aborted);
        }
    }

    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool readable;
        Texture2D tex;
        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { this.readable = readable; }
        public Texture2D texture
        {
            get
            {
                var d = GetData();
                if (tex == null && d != null && d.Length > 0)
                {
                    var t = new Texture2D(2, 2);
                    if (t.LoadImage(d, !readable)) tex = t;
                }
                return tex;
            }
        }
        public static Texture2D GetContent(UnityWebRequest www) { return ((DownloadHandlerTexture)www.downloadHandler).texture; }
    }

    public sealed class DownloadHandlerAudioClip : DownloadHandler
    {
        readonly string url;
        readonly AudioType type;
        AudioClip clip;
        bool tried;
        public DownloadHandlerAudioClip(string url, AudioType audioType) { this.url = url; type = audioType; }
        public DownloadHandlerAudioClip(Uri uri, AudioType audioType) : this(uri.AbsoluteUri, audioType) { }
        public bool streamAudio { get; set; }
        public AudioClip audioClip
        {
            get
            {
                if (!tried && isDone) { tried = true; clip = AudioData.Decode(GetData(), type, Path.GetFileNameWithoutExtension(url ?? ""), streamAudio); }
                return clip;
            }
        }
        public static AudioClip GetContent(UnityWebRequest www) { return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip; }
    }

    // Recognises the audio container by its signature; WAV headers give the real format, other codecs an estimate at 128 kbit/s.
    internal static class AudioData
    {
        static bool At(byte[] d, int i, string s) { if (d.Length < i + s.Length) return false; for (int k = 0; k < s.Length; k++) if (d[i + k] != s[k]) return false; return true; }

        public static AudioType Detect(byte[] d)
        {
            if (d == null || d.Length < 4) return AudioType.UNKNOWN;
            if (At(d, 0, "RIFF") && At(d, 8, "WAVE")) return AudioType.WAV;
            if (At(d, 0, "OggS")) return AudioType.OGGVORBIS;
            if (At(d, 0, "FORM") && (At(d, 8, "AIFF") || At(d, 8, "AIFC"))) return AudioType.AIFF;
            if (At(d, 0, "ID3") || (d[0] == 0xFF && (d[1] & 0xE0) == 0xE0)) return AudioType.MPEG;
            if (At(d, 0, "VAGp")) return AudioType.VAG;
            if (At(d, 0, "Extended Module:")) return AudioType.XM;
            if (At(d, 1080, "M.K.")) return AudioType.MOD;
            return AudioType.UNKNOWN;
        }

        public static AudioClip Decode(byte[] d, AudioType type, string name, bool stream)
        {
            var t = Detect(d);
            if (t == AudioType.UNKNOWN || (type != AudioType.UNKNOWN && type != t)) return null;
            int channels = 2, freq = 44100, bits = 16, samples = Math.Max(1, (int)(d.LongLength * freq / 16000));
            if (t == AudioType.WAV)
            {
                for (int i = 12; i + 8 <= d.Length;)
                {
                    int len = BitConverter.ToInt32(d, i + 4);
                    if (len < 0) break;
                    if (At(d, i, "fmt ") && i + 24 <= d.Length) { channels = BitConverter.ToInt16(d, i + 10); freq = BitConverter.ToInt32(d, i + 12); bits = BitConverter.ToInt16(d, i + 22); }
                    if (At(d, i, "data")) { samples = Math.Max(1, Math.Min(len, d.Length - i - 8) / Math.Max(1, channels * bits / 8)); break; }
                    i += 8 + len + (len & 1);
                }
            }
            // The clip gets only a name, a sample count, a channel count and a rate, and no
            // decoded samples are handed to it. In Unity, audioClip holds the audio that was
            // downloaded.
            return AudioClip.Create(name, samples, Math.Max(1, channels), Math.Max(1, freq), stream);
        }
    }

    public class UploadHandler : IDisposable
    {
        public byte[] data { get; protected set; }
        public string contentType { get; set; }
        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { this.data = data; }
    }
}
