// Stand-in for the Unity engine: the HTTP transport under UnityWebRequest and WWW (HttpClient, STUB_SERVER routing, file:// reads).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    internal sealed class WebResult
    {
        public long code;
        public string reason, error;
        public Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] body;
    }

    internal static class WebTransport
    {
        public const string ConnectError = "Cannot connect to destination host";
        // No cookie store (the app sends its own Cookie headers); redirects are followed here so each hop goes through STUB_SERVER too.
        static readonly HttpClient client = new HttpClient(new SocketsHttpHandler { UseCookies = false, AllowAutoRedirect = false }) { Timeout = Timeout.InfiniteTimeSpan };

        static string Server { get { var s = Environment.GetEnvironmentVariable("STUB_SERVER"); return string.IsNullOrEmpty(s) ? null : s.TrimEnd('/'); } }

        public static Uri Parse(string url)
        {
            Uri u;
            if (url == null) return null;
            if (Uri.TryCreate(url, UriKind.Absolute, out u)) return u;
            return Uri.TryCreate("http://" + url, UriKind.Absolute, out u) ? u : null;
        }

        public static async Task<WebResult> Run(string method, string url, Dictionary<string, string> headers, byte[] body, string contentType,
            int redirectLimit, int timeoutSec, CancellationToken abort, Action<long, long> onData)
        {
            var r = new WebResult();
            var cts = CancellationTokenSource.CreateLinkedTokenSource(abort);
            if (timeoutSec > 0) cts.CancelAfter(timeoutSec * 1000);
            try
            {
                var u = Parse(url);
                if (u == null) { r.error = "Cannot resolve destination host"; return r; }
                if (u.IsFile) return ReadFile(u, r);
                for (int hops = 0; ; hops++)
                {
                    if (u.Scheme != "http" && u.Scheme != "https") { r.error = "Unsupported Protocol"; return r; }
                    var srv = Server;
                    // Without STUB_SERVER no request goes to an IP address that the code names (the camera's, say), only to this machine.
                    System.Net.IPAddress ip;
                    if (srv == null && System.Net.IPAddress.TryParse(u.Host.Trim('[', ']'), out ip) && !System.Net.IPAddress.IsLoopback(ip)) { r.error = ConnectError; return r; }
                    var req = new HttpRequestMessage(new HttpMethod(method), srv == null ? u : new Uri(srv + u.PathAndQuery));
                    if (srv != null) { req.Headers.Host = u.IsDefaultPort ? u.Host : u.Authority; req.Headers.TryAddWithoutValidation("X-Forwarded-Proto", u.Scheme); }
                    if (body != null) req.Content = new ByteArrayContent(body);
                    string ct = contentType ?? "application/octet-stream";
                    foreach (var h in headers)
                    {
                        if (h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) ct = h.Value;
                        else if (h.Key.StartsWith("Content-", StringComparison.OrdinalIgnoreCase)) { if (req.Content != null) req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value); }
                        else req.Headers.TryAddWithoutValidation(h.Key, h.Value);
                    }
                    if (req.Content != null) req.Content.Headers.TryAddWithoutValidation("Content-Type", ct);
                    using (var resp = await client.SendAsync(req, HttpCompletionOption.ResponseHeadersRead, cts.Token))
                    {
                        int code = (int)resp.StatusCode;
                        var loc = resp.Headers.Location;
                        if (code >= 300 && code < 400 && code != 304 && loc != null && redirectLimit > 0)
                        {
                            if (hops >= redirectLimit) { r.error = "Redirect limit exceeded"; return r; }
                            var next = new Uri(u, loc);
                            if (next.Scheme == "http" || next.Scheme == "https")
                            {
                                if (code == 303 || (code < 303 && method != "GET" && method != "HEAD")) { method = "GET"; body = null; }
                                u = next;
                                continue;
                            }
                        }
                        r.code = code;
                        r.reason = resp.ReasonPhrase;
                        foreach (var h in resp.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                        foreach (var h in resp.Content.Headers) r.headers[h.Key] = string.Join(", ", h.Value);
                        long total = resp.Content.Headers.ContentLength ?? -1;
                        var ms = new MemoryStream();
                        using (var s = await resp.Content.ReadAsStreamAsync(cts.Token))
                        {
                            var buf = new byte[65536];
                            int n;
                            while ((n = await s.ReadAsync(buf, 0, buf.Length, cts.Token)) > 0) { ms.Write(buf, 0, n); onData(ms.Length, total); }
                        }
                        r.body = ms.ToArray();
                        return r;
                    }
                }
            }
            catch (OperationCanceledException) { return Fail(r, abort.IsCancellationRequested ? "Request aborted" : "Request timeout"); }
            catch (HttpRequestException e) when (e.InnerException is SocketException && ((SocketException)e.InnerException).SocketErrorCode == SocketError.HostNotFound) { return Fail(r, "Cannot resolve destination host"); }
            catch (Exception) { return Fail(r, ConnectError); }
            finally { cts.Dispose(); }
        }

        static WebResult Fail(WebResult r, string error) { r.code = 0; r.body = null; r.headers.Clear(); r.error = error; return r; }

        static WebResult ReadFile(Uri u, WebResult r)
        {
            var path = u.LocalPath;
            if (!File.Exists(path)) r.error = ConnectError;
            else r.body = File.ReadAllBytes(path);
            return r;
        }
    }
}
