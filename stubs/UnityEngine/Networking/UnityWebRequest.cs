// Stand-in for the Unity engine: UnityWebRequest, run on HttpClient in the background and finished on the frame loop.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbHEAD = "HEAD", kHttpVerbPOST = "POST", kHttpVerbPUT = "PUT", kHttpVerbCREATE = "CREATE", kHttpVerbDELETE = "DELETE";
        public enum Result { InProgress, Success, ConnectionError, ProtocolError, DataProcessingError }

        readonly Dictionary<string, string> reqHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> respHeaders;
        UnityWebRequestAsyncOperation op;
        CancellationTokenSource cts;
        volatile WebResult ready;
        volatile bool published;
        long received, expected = -1;
        int pollFrame = -1;
        DateTime pollStart;

        public string url { get; set; }
        public Uri uri { get { return WebTransport.Parse(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        public bool chunkedTransfer { get; set; }
        /// <summary>
        /// The send path never reads this value, so it has no effect on the request here. In Unity
        /// it controls whether an Expect: 100-continue header is sent.
        /// </summary>
        public bool useHttpContinue { get; set; } = true;
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public long responseCode { get; private set; }
        public string error { get; private set; }
        public Result result { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public ulong downloadedBytes { get { return (ulong)Interlocked.Read(ref received); } }
        public ulong uploadedBytes { get { return published && uploadHandler != null && uploadHandler.data != null ? (ulong)uploadHandler.data.Length : 0; } }
        /// <summary>
        /// Upload progress here is only ever 0 or 1. It becomes 1 once any response byte has been
        /// counted or the request is published. Unity instead reports the fraction of the request
        /// body already sent.
        /// </summary>
        public float uploadProgress { get { return op == null ? 0 : published || Interlocked.Read(ref received) > 0 ? 1 : 0; } }
        public float downloadProgress
        {
            get
            {
                if (published) return 1;
                long e = Interlocked.Read(ref expected);
                return e > 0 ? Math.Min(0.99f, Interlocked.Read(ref received) / (float)e) : 0;
            }
        }

        // Completion is published at a frame boundary; a caller that spins on isDone within one frame gets it after 0.3 s (Unity's isDone also moves on without frames).
        public bool isDone
        {
            get
            {
                if (!published && ready != null && UnityStub.Engine.IsMainThread)
                {
                    int f = Time.frameCount;
                    if (f != pollFrame) { pollFrame = f; pollStart = DateTime.UtcNow; }
                    else if ((DateTime.UtcNow - pollStart).TotalMilliseconds > 300) Publish();
                }
                return published;
            }
        }

        public UnityWebRequest() { }
        public UnityWebRequest(string url) { this.url = url; }
        public UnityWebRequest(Uri uri) { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Put(string uri, byte[] bodyData) { return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData)); }
        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, System.Text.Encoding.UTF8.GetBytes(bodyData)); }

        // As in Unity, a string body is URL-encoded and sent as a form.
        public static UnityWebRequest Post(string uri, string postData)
        {
            return Post(uri, System.Text.Encoding.UTF8.GetBytes(EscapeURL(postData ?? "")), "application/x-www-form-urlencoded");
        }
        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            string ct;
            formData.headers.TryGetValue("Content-Type", out ct);
            return Post(uri, formData.data, ct);
        }
        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var f = new WWWForm();
            foreach (var kv in formFields) f.AddField(kv.Key, kv.Value);
            return Post(uri, f);
        }
        static UnityWebRequest Post(string uri, byte[] body, string contentType)
        {
            var up = new UploadHandlerRaw(body) { contentType = contentType };
            return new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), up);
        }

        public static string EscapeURL(string s) { return s == null ? null : WebUtility.UrlEncode(s); }
        public static string UnEscapeURL(string s) { return s == null ? null : WebUtility.UrlDecode(s); }

        public void SetRequestHeader(string name, string value)
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent and its request headers cannot be altered");
            reqHeaders[name] = value;
        }
        public string GetRequestHeader(string name) { string v; return reqHeaders.TryGetValue(name, out v) ? v : ""; }
        public string GetResponseHeader(string name) { string v; return respHeaders != null && respHeaders.TryGetValue(name, out v) ? v : null; }
        public Dictionary<string, string> GetResponseHeaders() { return respHeaders == null ? null : new Dictionary<string, string>(respHeaders, StringComparer.OrdinalIgnoreCase); }
        internal Dictionary<string, string> responseHeadersRaw { get { return respHeaders; } }
        internal string reasonPhrase { get; private set; }

        public UnityWebRequestAsyncOperation Send() { return SendWebRequest(); }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (op != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            op = new UnityWebRequestAsyncOperation(this);
            cts = new CancellationTokenSource();
            var token = cts.Token;
            var headers = new Dictionary<string, string>(reqHeaders);
            byte[] body = uploadHandler == null ? null : uploadHandler.data;
            string ctype = uploadHandler == null ? null : uploadHandler.contentType;
            string m = method, u = url;
            int redirects = redirectLimit, secs = timeout;
            Task.Run(async () =>
            {
                var r = await WebTransport.Run(m, u, headers, body, ctype, redirects, secs, token,
                    (n, total) => { Interlocked.Exchange(ref expected, total); Interlocked.Exchange(ref received, n); });
                ready = r;
                UnityStub.Engine.RunOnMainThread(Publish);
            });
            return op;
        }

        void Publish()
        {
            lock (reqHeaders)
            {
                var r = ready;
                if (published || r == null) return;
                responseCode = r.code;
                reasonPhrase = r.reason ?? (r.code > 0 ? new HttpResponseMessage((HttpStatusCode)r.code).ReasonPhrase : null);
                respHeaders = r.error != null ? null : r.headers;
                if (r.error != null) { error = r.error; result = Result.ConnectionError; }
                else if (r.code >= 400) { error = "HTTP/1.1 " + r.code + " " + reasonPhrase; result = Result.ProtocolError; }
                else result = Result.Success;
                Interlocked.Exchange(ref received, r.body == null ? 0 : r.body.Length);
                if (downloadHandler != null)
                {
                    try
                    {
                        string ct;
                        r.headers.TryGetValue("Content-Type", out ct);
                        if (r.error == null) downloadHandler.Receive(r.body, ct);
                        else downloadHandler.Fail(r.error == "Request aborted");
                    }
                    catch (Exception e) { error = e.Message; result = Result.DataProcessingError; }
                }
                published = true;
            }
            op.Complete();
        }

        public void Abort()
        {
            if (op == null || published) return;
            cts.Cancel();
            ready = new WebResult { error = "Request aborted" };
            Publish();
        }

        public void Dispose()
        {
            if (op != null && !published) cts.Cancel();
            if (disposeDownloadHandlerOnDispose && downloadHandler != null) downloadHandler.Dispose();
            if (disposeUploadHandlerOnDispose && uploadHandler != null) uploadHandler.Dispose();
        }
    }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; private set; }
        internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
        internal override float Progress() { return webRequest.downloadProgress; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null); }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAudioClip(uri, audioType), null); }
    }
}
