// Stand-in for the UnityHTTP pieces that src/HTTP lacks (Request, Response, Cookie, CookieJar, the synchronous UnityHTTPRequest) and its JSON encoder; requests go over HttpClient.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using UnityEngine;

namespace HTTP
{
    public class Response
    {
        public int status;
        public string message;
        public byte[] bytes = new byte[0];
        public Dictionary<string, List<string>> headers = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        public string Text { get { return Encoding.UTF8.GetString(bytes); } }
    }

    // One asynchronous request; the callback runs on the main thread. With STUB_SERVER set it goes there, Host header kept.
    public class Request
    {
        static readonly HttpClient s_client = new HttpClient(new SocketsHttpHandler { UseCookies = false }) { Timeout = Timeout.InfiniteTimeSpan };
        public string method;
        public Uri uri;
        public byte[] bytes;
        public Dictionary<string, string> headers = new Dictionary<string, string>();
        public Response response;
        public Exception exception;
        public bool isDone;

        public Request(string method, string uri) { this.method = method; this.uri = new Uri(uri); }

        public string Text { set { bytes = value == null ? null : Encoding.UTF8.GetBytes(value); } }

        public void Send(Action<Request> onDone = null, int timeoutMs = 100000)
        {
            Run(timeoutMs).ContinueWith(t => UnityStub.Engine.RunOnMainThread(() => { isDone = true; if (onDone != null) onDone(this); }));
        }

        internal async System.Threading.Tasks.Task Run(int timeoutMs)
        {
            try
            {
                var srv = Environment.GetEnvironmentVariable("STUB_SERVER");
                System.Net.IPAddress ip;
                // Without STUB_SERVER, a host written as a literal IP address that is not loopback
                // fails with HttpRequestException, while named hosts and loopback go out directly;
                // UnityHTTP reads no such variable.
                if (string.IsNullOrEmpty(srv) && System.Net.IPAddress.TryParse(uri.Host.Trim('[', ']'), out ip) && !System.Net.IPAddress.IsLoopback(ip))
                    throw new HttpRequestException("no request to " + uri.Host + " without STUB_SERVER");
                var msg = new HttpRequestMessage(new HttpMethod(method), string.IsNullOrEmpty(srv) ? uri : new Uri(srv.TrimEnd('/') + uri.PathAndQuery));
                if (!string.IsNullOrEmpty(srv)) msg.Headers.Host = uri.IsDefaultPort ? uri.Host : uri.Authority;
                var cookies = CookieJar.Instance.GetCookies(uri);
                if (cookies.Length > 0) msg.Headers.TryAddWithoutValidation("Cookie", cookies);
                if (bytes != null) msg.Content = new ByteArrayContent(bytes);
                foreach (var h in headers)
                    if (!msg.Headers.TryAddWithoutValidation(h.Key, h.Value) && msg.Content != null) msg.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
                var resp = await s_client.SendAsync(msg, new CancellationTokenSource(timeoutMs).Token).ConfigureAwait(false);
                var r = new Response { status = (int)resp.StatusCode, message = resp.ReasonPhrase, bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false) };
                foreach (var h in resp.Headers.Concat(resp.Content.Headers)) r.headers[h.Key] = h.Value.ToList();
                List<string> set;
                if (r.headers.TryGetValue("Set-Cookie", out set))
                    foreach (var c in set) { var ck = new Cookie(c); if (ck.domain == null) ck.domain = uri.Host; CookieJar.Instance.SetCookie(ck, true); }
                response = r;
            }
            catch (Exception e) { exception = e; }
        }
    }

    public enum Method { GET, POST, PUT, DELETE }

    public static class UnityHTTPRequest
    {
        // Blocks until the answer is there; null when the request failed.
        public static Response sendRequestSyncronous(string url, Method method)
        {
            var r = new Request(method.ToString(), url);
            r.Run(100000).Wait();
            r.isDone = true;
            return r.response;
        }
    }

    // Parsed from a Set-Cookie style string: "name=value; path=/; domain=host; expires=...".
    public class Cookie
    {
        public string name, value, domain, path = "/";
        public DateTime? expirationDate;

        public Cookie(string cookieString)
        {
            var parts = cookieString.Split(';');
            int eq = parts[0].IndexOf('=');
            name = (eq < 0 ? parts[0] : parts[0].Substring(0, eq)).Trim();
            value = eq < 0 ? "" : parts[0].Substring(eq + 1).Trim();
            foreach (var p in parts.Skip(1))
            {
                int i = p.IndexOf('=');
                string k = (i < 0 ? p : p.Substring(0, i)).Trim().ToLowerInvariant(), v = i < 0 ? "" : p.Substring(i + 1).Trim();
                DateTime d;
                if (k == "domain") domain = v.TrimStart('.');
                else if (k == "path") path = v;
                else if (k == "expires" && DateTime.TryParse(v, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal, out d)) expirationDate = d;
                else if (k == "max-age" && int.TryParse(v, out i)) expirationDate = DateTime.UtcNow.AddSeconds(i);
            }
        }

        internal bool Expired { get { return expirationDate.HasValue && expirationDate.Value < DateTime.UtcNow; } }

        internal bool Matches(Uri uri)
        {
            var h = uri.Host;
            return !Expired && (domain == null || h == domain || h.EndsWith("." + domain)) && uri.AbsolutePath.StartsWith(path ?? "/");
        }

        public override string ToString()
        {
            return name + "=" + value + "; path=" + path + (domain != null ? "; domain=" + domain : "") + (expirationDate.HasValue ? "; expires=" + expirationDate.Value.ToString("R") : "");
        }
    }

    // The app's cookies; saved ones are kept in PlayerPrefs across runs.
    public class CookieJar
    {
        const string PrefsKey = "HTTP.CookieJar";
        static CookieJar s_instance;
        static string s_path;
        readonly List<Cookie> cookies = new List<Cookie>();

        // Kept in PlayerPrefs, so a new data folder (STUB_DATA_PATH) gives its own jar.
        public static CookieJar Instance
        {
            get
            {
                if (s_instance == null || s_path != Application.persistentDataPath)
                {
                    s_path = Application.persistentDataPath;
                    var jar = new CookieJar();
                    foreach (var line in PlayerPrefs.GetString(PrefsKey, "").Split('\n'))
                        if (line.Length > 0) jar.cookies.Add(new Cookie(line));
                    s_instance = jar;
                }
                return s_instance;
            }
        }

        // Replaces a cookie of the same name, domain and path; save keeps the jar in PlayerPrefs.
        public bool SetCookie(Cookie cookie, bool save)
        {
            lock (cookies)
            {
                cookies.RemoveAll(c => c.name == cookie.name && c.domain == cookie.domain && c.path == cookie.path);
                if (!cookie.Expired) cookies.Add(cookie);
                if (save) { if (UnityStub.Engine.IsMainThread) Save(); else UnityStub.Engine.RunOnMainThread(Save); }
            }
            return !cookie.Expired;
        }

        public bool HasCookie(string name) { lock (cookies) return cookies.Any(c => c.name == name && !c.Expired); }

        public string GetCookies(Uri uri) { lock (cookies) return string.Join("; ", cookies.Where(c => c.Matches(uri)).Select(c => c.name + "=" + c.value)); }

        void Save()
        {
            lock (cookies) PlayerPrefs.SetString(PrefsKey, string.Join("\n", cookies.Where(c => !c.Expired)));
            PlayerPrefs.Save();
        }
    }
}

namespace UnityHttp.lib
{
    public static class JSON
    {
        public static string JsonEncode(object json) { return Newtonsoft.Json.JsonConvert.SerializeObject(json); }
    }
}
