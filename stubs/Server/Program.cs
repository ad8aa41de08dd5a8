// Stand-in for every outside server the app talks to (the backend, file storage, the 360 camera, Drive, Dropbox): one ASP.NET Core app on 127.0.0.1 that dispatches by Host and keeps its data in a folder.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

namespace StubServer;

public static class Srv
{
    public static string Data;
    public static readonly object Gate = new object();

    public static void Main(string[] args)
    {
        string Arg(string n) { int i = Array.IndexOf(args, n); return i >= 0 && i + 1 < args.Length ? args[i + 1] : null; }
        int port = int.Parse(Arg("--port") ?? Environment.GetEnvironmentVariable("STUB_SERVER_PORT") ?? "5080");
        Data = Path.GetFullPath(Arg("--data") ?? Environment.GetEnvironmentVariable("STUB_SERVER_DATA") ?? Path.Combine(Path.GetTempPath(), "stub-server"));
        Directory.CreateDirectory(Data);
        Users();
        var b = WebApplication.CreateSlimBuilder(new WebApplicationOptions { Args = Array.Empty<string>() });
        b.Logging.ClearProviders();
        b.WebHost.ConfigureKestrel(k => { k.Listen(IPAddress.Loopback, port); k.Limits.MaxRequestBodySize = null; });
        var app = b.Build();
        ((IApplicationBuilder)app).Run(Handle);
        app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"stub server listening on http://127.0.0.1:{port} (data {Data})"));
        app.Run();
    }

    static async Task Handle(HttpContext c)
    {
        var host = c.Request.Host.Host.ToLowerInvariant();
        try
        {
            if (IPAddress.TryParse(host.Trim('[', ']'), out _)) await Camera.Handle(c);
            else if (host == Backend.StorageHost) await Backend.Storage(c);
            else if (host is "www.googleapis.com" or "oauth2.googleapis.com" or "accounts.google.com") await Cloud.Drive(c, host);
            else if (host is "api.dropboxapi.com" or "content.dropboxapi.com" or "www.dropbox.com") await Cloud.Dropbox(c, host);
            else await Backend.Handle(c);
        }
        catch (Exception e)
        {
            Console.WriteLine(e);
            if (!c.Response.HasStarted) await Json(c, new JsonObject { ["status"] = "error", ["error"] = e.Message }, 500);
        }
        Console.WriteLine($"{c.Request.Method} {host}{c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
    }

    // ---- small helpers ----
    public static string P(params string[] parts) => Path.Combine(new[] { Data }.Concat(parts).ToArray());
    public static long NowMs() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    public static string NewId(int bytes = 16) => Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes));
    public static string Str(JsonNode o, string k) => (o as JsonObject)?[k]?.ToString();
    public static long Num(JsonNode o, string k) { var v = (o as JsonObject)?[k]; if (v == null) return 0; long l; return long.TryParse(v.ToString(), out l) ? l : (long)double.Parse(v.ToString(), System.Globalization.CultureInfo.InvariantCulture); }
    public static bool Eq(string a, string b) => a != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    public static JsonArray Arr(IEnumerable<string> xs) => new JsonArray(xs.Select(x => (JsonNode)x).ToArray());
    public static IEnumerable<string> Strs(JsonNode a) => (a as JsonArray)?.Select(x => x?.ToString()).Where(x => x != null) ?? Enumerable.Empty<string>();

    static readonly System.Text.Json.JsonSerializerOptions Plain = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    static readonly System.Text.Json.JsonSerializerOptions Indented = new System.Text.Json.JsonSerializerOptions(Plain) { WriteIndented = true };
    public static Task Json(HttpContext c, JsonNode n, int code = 200)
    {
        c.Response.StatusCode = code;
        c.Response.ContentType = "application/json; charset=utf-8";
        return c.Response.WriteAsync(n == null ? "null" : n.ToJsonString(Plain));
    }
    public static Task Html(HttpContext c, string title, string body, int code = 200)
    {
        c.Response.StatusCode = code;
        c.Response.ContentType = "text/html; charset=utf-8";
        return c.Response.WriteAsync($"<!doctype html><html><head><meta charset=\"utf-8\"><title>{WebUtility.HtmlEncode(title)}</title></head><body>{body}</body></html>");
    }
    public static async Task<byte[]> Body(HttpContext c) { var ms = new MemoryStream(); await c.Request.Body.CopyToAsync(ms); return ms.ToArray(); }
    public static async Task<Dictionary<string, string>> Form(HttpContext c)
    {
        var d = c.Request.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
        if (c.Request.Method != "GET") foreach (var kv in QueryHelpers.ParseQuery(Encoding.UTF8.GetString(await Body(c)))) d[kv.Key] = kv.Value.ToString();
        return d;
    }
    public static JsonNode Load(string path) { try { return File.Exists(path) ? JsonNode.Parse(File.ReadAllText(path)) : null; } catch (Exception e) { Console.WriteLine($"bad json {path}: {e.Message}"); return null; } }
    public static void Save(string path, JsonNode n)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        var tmp = path + ".tmp";
        File.WriteAllText(tmp, n.ToJsonString(Indented));
        File.Move(tmp, path, true);
    }
    public static string Bearer(HttpContext c)
    {
        string a = c.Request.Headers.Authorization.ToString();
        if (string.IsNullOrEmpty(a)) a = c.Request.Query["authorization"].ToString();
        if (a.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return a.Substring(7).Trim();
        var q = c.Request.Query["access_token"].ToString();
        return q.Length > 0 ? q : null;
    }

    // ---- accounts (users.json) ----
    public static JsonArray Users()
    {
        lock (Gate)
        {
            var f = P("users.json");
            if (!File.Exists(f))
                Save(f, new JsonArray(new JsonObject { ["userId"] = "demo@example.com", ["email"] = "demo@example.com", ["password"] = "demo", ["name"] = "Demo User", ["roles"] = new JsonArray("user_role_basic") }));
            return Load(f) as JsonArray ?? new JsonArray();
        }
    }
    public static string Uid(JsonObject u) => Str(u, "userId") ?? Str(u, "email");
    public static JsonObject FindUser(string idOrMail) => idOrMail == null ? null : Users().OfType<JsonObject>().FirstOrDefault(u => Eq(Uid(u), idOrMail) || Eq(Str(u, "email"), idOrMail));
    public static string Mail(JsonObject u) => Str(u, "email") ?? Uid(u);
    public static string Name(JsonObject u) => Str(u, "name") ?? Mail(u)?.Split('@')[0];
    public static List<string> Roles(JsonObject u) => Strs(u?["roles"]).ToList();

    // ---- sessions and tokens (sessions.json): id -> {kind, user, ...} ----
    static JsonObject sessions;
    static JsonObject Sessions() => sessions ??= Load(P("sessions.json")) as JsonObject ?? new JsonObject();
    public static string NewSession(string kind, string user, JsonObject extra = null)
    {
        lock (Gate)
        {
            var id = NewId();
            var s = extra ?? new JsonObject();
            s["kind"] = kind; s["user"] = user; s["created"] = NowMs();
            Sessions()[id] = s;
            Save(P("sessions.json"), Sessions());
            return id;
        }
    }
    public static JsonObject Session(string id, string kind)
    {
        if (string.IsNullOrEmpty(id)) return null;
        lock (Gate) return Sessions()[id] is JsonObject s && Str(s, "kind") == kind ? s : null;
    }
    public static void EndSession(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        lock (Gate) if (Sessions().Remove(id)) Save(P("sessions.json"), Sessions());
    }
}
