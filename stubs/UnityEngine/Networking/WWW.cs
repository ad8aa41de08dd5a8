// Stand-in for the Unity engine: the legacy WWW request (over UnityWebRequest) and WWWForm.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest req;
        public string url { get; private set; }

        public WWW(string url) : this(url, null, null) { }
        public WWW(string url, byte[] postData) : this(url, postData, null) { }
        public WWW(string url, WWWForm form) : this(url, form.data, form.headers) { }
        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            this.url = url;
            // Here an empty postData array, including the data of an empty WWWForm, gives a GET,
            // while Unity's WWW uses GET only when postData is null and sends a POST otherwise.
            bool post = postData != null && postData.Length > 0;
            req = new UnityWebRequest(url, post ? "POST" : "GET", new DownloadHandlerBuffer(),
                post ? new UploadHandlerRaw(postData) { contentType = "application/x-www-form-urlencoded" } : null);
            if (headers != null) foreach (var h in headers) req.SetRequestHeader(h.Key, h.Value);
            req.SendWebRequest();
        }

        public override bool keepWaiting { get { return !isDone; } }
        public bool isDone { get { return req.isDone; } }
        public float progress { get { return req.downloadProgress; } }
        public float uploadProgress { get { return req.uploadProgress; } }
        public int bytesDownloaded { get { return (int)req.downloadedBytes; } }

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (req.isNetworkError) return req.error;
                return req.responseCode >= 400 ? req.responseCode + " " + req.reasonPhrase : null;
            }
        }

        public byte[] bytes { get { return isDone && req.downloadHandler.data != null ? req.downloadHandler.data : new byte[0]; } }
        public string text { get { return isDone ? req.downloadHandler.text : ""; } }

        public Dictionary<string, string> responseHeaders
        {
            get
            {
                var d = new Dictionary<string, string>();
                var raw = isDone ? req.responseHeadersRaw : null;
                if (raw == null) return d;
                if (req.responseCode > 0) d["STATUS"] = "HTTP/1.1 " + req.responseCode + " " + req.reasonPhrase;
                foreach (var h in raw) d[h.Key.ToUpperInvariant()] = h.Value;
                return d;
            }
        }

        public Texture2D texture { get { return MakeTexture(false); } }
        public Texture2D textureNonReadable { get { return MakeTexture(true); } }
        Texture2D MakeTexture(bool nonReadable) { var t = new Texture2D(2, 2); t.LoadImage(bytes, nonReadable); return t; }
        public void LoadImageIntoTexture(Texture2D tex) { tex.LoadImage(bytes); }

        public AudioClip GetAudioClip(bool threeD, bool stream, AudioType audioType = AudioType.UNKNOWN)
        {
            return isDone && error == null ? AudioData.Decode(bytes, audioType, Path.GetFileNameWithoutExtension(url), stream) : null;
        }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }
        public void Dispose() { req.Abort(); req.Dispose(); }
    }

    public class WWWForm
    {
        readonly List<Part> parts = new List<Part>();
        readonly string boundary = Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N").Substring(0, 8);
        bool binary;

        struct Part { public string name, fileName, mime; public byte[] value; }

        public void AddField(string fieldName, string value) { AddField(fieldName, value, Encoding.UTF8); }
        public void AddField(string fieldName, string value, Encoding e) { parts.Add(new Part { name = fieldName, value = e.GetBytes(value ?? "") }); }
        public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            binary = true;
            parts.Add(new Part { name = fieldName, value = contents, fileName = fileName ?? "file.dat", mime = mimeType ?? "application/octet-stream" });
        }

        public Dictionary<string, string> headers
        {
            get
            {
                return new Dictionary<string, string> { { "Content-Type", binary ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded" } };
            }
        }

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                Action<string> w = s => { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); };
                for (int i = 0; i < parts.Count; i++)
                {
                    var p = parts[i];
                    if (!binary) { w((i > 0 ? "&" : "") + WWW.EscapeURL(p.name) + "=" + WWW.EscapeURL(Encoding.UTF8.GetString(p.value))); continue; }
                    w("--" + boundary + "\r\n");
                    if (p.fileName == null) w("Content-Type: text/plain; charset=\"utf-8\"\r\nContent-Disposition: form-data; name=\"" + p.name + "\"\r\n\r\n");
                    else w("Content-Type: " + p.mime + "\r\nContent-Disposition: form-data; name=\"" + p.name + "\"; filename=\"" + p.fileName + "\"\r\n\r\n");
                    ms.Write(p.value, 0, p.value.Length);
                    w("\r\n");
                }
                if (binary) w("--" + boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }
}
