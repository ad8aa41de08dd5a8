// Stand-in for Google Drive (OAuth that grants at once; Drive v2/v3 list, metadata, download) and Dropbox (OAuth; API v2 list_folder, get_metadata, download, account) over <data>/drive and <data>/dropbox.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.WebUtilities;
using static StubServer.Srv;

namespace StubServer;

static class Cloud
{
    const string Folder = "application/vnd.google-apps.folder";

    // ---- file trees ----
    static string Root(string kind) { var d = P(kind); Directory.CreateDirectory(d); return d; }
    static string B64(string s) => WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(s));
    static string UnB64(string s) { try { return Encoding.UTF8.GetString(WebEncoders.Base64UrlDecode(s)); } catch (Exception) { return null; } }
    // The existing file or folder at rel ('/'-separated, "" = the root), or null.
    static string Full(string root, string rel)
    {
        if (rel == null) return null;
        var f = Path.GetFullPath(Path.Combine(root, rel));
        return (f == root || f.StartsWith(root + Path.DirectorySeparatorChar)) && (File.Exists(f) || Directory.Exists(f)) ? f : null;
    }
    static string Rel(string root, string full) { var r = Path.GetRelativePath(root, full).Replace('\\', '/'); return r == "." ? "" : r; }
    static IEnumerable<string> Entries(string dir, bool recursive) =>
        Directory.EnumerateFileSystemEntries(dir, "*", recursive ? SearchOption.AllDirectories : SearchOption.TopDirectoryOnly)
            .Where(x => !Path.GetFileName(x).StartsWith(".")).OrderBy(x => !Directory.Exists(x)).ThenBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
    static string Iso(DateTime t) => t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
    static string Mime(string f) => Directory.Exists(f) ? Folder : Backend.Types.TryGetContentType(f, out var t) ? t : "application/octet-stream";
    static async Task SendFile(HttpContext c, string f, string type)
    {
        c.Response.ContentType = type;
        c.Response.ContentLength = new FileInfo(f).Length;
        await c.Response.SendFileAsync(f);
    }

    // ---- sign-in: grants at once, for the account named by login_hint or else the first account in users.json ----
    static string Account(string hint) => Uid(FindUser(hint) ?? Users().OfType<JsonObject>().FirstOrDefault());
    static string DropboxId(string user) => "dbid:" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(user ?? ""))).Substring(0, 24);
    static string DropboxUid(string user) => BitConverter.ToUInt32(MD5.HashData(Encoding.UTF8.GetBytes(user ?? "")), 0).ToString();

    static async Task Authorize(HttpContext c, string codeKind, string tokenKind, bool dropbox)
    {
        var q = c.Request.Query;
        string user = Account(q["login_hint"]), back = q["redirect_uri"], state = q["state"];
        string st = string.IsNullOrEmpty(state) ? "" : "&state=" + Uri.EscapeDataString(state);
        bool show = string.IsNullOrEmpty(back) || back.StartsWith("urn:ietf:wg:oauth:2.0:oob");
        if (dropbox && q["response_type"] == "token")
        {
            var token = NewSession(tokenKind, user);
            if (show) await Html(c, "Access granted", $"<h1>Access granted</h1><p>Token: <code id=\"token\">{token}</code></p>");
            else c.Response.Redirect($"{back}#access_token={token}&token_type=bearer&uid={DropboxUid(user)}&account_id={Uri.EscapeDataString(DropboxId(user))}{st}");
            return;
        }
        var code = NewSession(codeKind, user);
        if (show) await Html(c, "Success code=" + code, $"<h1>Access granted</h1><p>Code: <code id=\"code\">{code}</code></p>");
        else c.Response.Redirect(back + (back.Contains('?') ? "&" : "?") + "code=" + code + st);
    }

    static async Task Token(HttpContext c, string prefix, bool dropbox)
    {
        var f = await Form(c);
        // client_id, client_secret and redirect_uri are never checked, so any client gets tokens,
        // whereas Google and Dropbox reject an unknown client with invalid_client.
        string grant = f.GetValueOrDefault("grant_type"), user = null, refresh = null;
        if (grant == "authorization_code")
        {
            var code = f.GetValueOrDefault("code");
            user = Str(Session(code, prefix + "code"), "user");
            EndSession(code);
            // A refresh token is issued on every code exchange, whereas Google gives one only when
            // access_type=offline was asked for, and Dropbox only when token_access_type=offline
            // was.
            if (user != null) refresh = NewSession(prefix + "refresh", user);
        }
        else if (grant == "refresh_token") user = Str(Session(refresh = f.GetValueOrDefault("refresh_token"), prefix + "refresh"), "user");
        if (user == null) { await Json(c, new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "Bad Request" }, 400); return; }
        var o = new JsonObject
        {
            ["access_token"] = NewSession(prefix + "token", user), ["token_type"] = dropbox ? "bearer" : "Bearer", ["expires_in"] = 3600, ["refresh_token"] = refresh,
            ["scope"] = dropbox ? "account_info.read files.metadata.read files.content.read" : "https://www.googleapis.com/auth/drive",
        };
        if (dropbox) { o["account_id"] = DropboxId(user); o["uid"] = DropboxUid(user); }
        await Json(c, o);
    }

    // ---- Google Drive ----
    static string GId(string rel) => rel == "" ? "root" : "f" + B64(rel);
    static string GRel(string id) => id == "root" ? "" : id != null && id.StartsWith("f") ? UnB64(id.Substring(1)) : null;
    static JsonObject GErr(int code, string reason, string message) => new JsonObject
    {
        ["error"] = new JsonObject { ["code"] = code, ["message"] = message, ["errors"] = new JsonArray(new JsonObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message }) },
    };

    public static async Task Drive(HttpContext c, string host)
    {
        string p = c.Request.Path.Value ?? "";
        if (p is "/o/oauth2/auth" or "/o/oauth2/v2/auth") { await Authorize(c, "gcode", "gtoken", false); return; }
        if (p is "/token" or "/o/oauth2/token" or "/oauth2/v4/token" or "/oauth2/v3/token") { await Token(c, "g", false); return; }
        if (p is "/revoke" or "/o/oauth2/revoke") { EndSession((await Form(c)).GetValueOrDefault("token")); await Json(c, new JsonObject()); return; }
        var root = Root("drive");
        if (p.StartsWith("/oauth2/") && p.EndsWith("/tokeninfo"))
        {
            var t = (await Form(c)).GetValueOrDefault("access_token");
            var who = Str(Session(t, "gtoken"), "user");
            if (who == null) { await Json(c, new JsonObject { ["error"] = "invalid_token", ["error_description"] = "Invalid Value" }, 400); return; }
            await Json(c, new JsonObject { ["audience"] = "stub-client", ["issued_to"] = "stub-client", ["user_id"] = B64(who), ["scope"] = "https://www.googleapis.com/auth/drive", ["expires_in"] = 3600, ["email"] = Mail(FindUser(who)) ?? who, ["verified_email"] = true, ["access_type"] = "offline" });
            return;
        }
        var user = Str(Session(Bearer(c), "gtoken"), "user");
        if (user == null) { await Json(c, GErr(401, "authError", "Invalid Credentials"), 401); return; }
        var u = FindUser(user);
        if (p.StartsWith("/oauth2/") && p.EndsWith("/userinfo"))
        {
            await Json(c, new JsonObject { ["id"] = B64(user), ["sub"] = B64(user), ["email"] = Mail(u) ?? user, ["verified_email"] = true, ["email_verified"] = true, ["name"] = Name(u) ?? user });
            return;
        }
        var m = Regex.Match(p, "^/drive/v([23])/(files|about)(?:/([^/]+))?(/children)?$");
        if (!m.Success) { await Json(c, GErr(404, "notFound", "Not Found"), 404); return; }
        bool v2 = m.Groups[1].Value == "2";
        if (m.Groups[2].Value == "about")
        {
            var who = new JsonObject { ["kind"] = "drive#user", ["displayName"] = Name(u) ?? user, ["emailAddress"] = Mail(u) ?? user, ["me"] = true };
            var about = new JsonObject { ["kind"] = "drive#about", ["user"] = who };
            if (v2) { about["name"] = Name(u) ?? user; about["rootFolderId"] = "root"; }
            await Json(c, about); return;
        }
        if (!m.Groups[3].Success) { await Json(c, GList(c, root, v2)); return; }
        var full = Full(root, GRel(m.Groups[3].Value));
        if (full == null) { await Json(c, GErr(404, "notFound", "File not found: " + m.Groups[3].Value), 404); return; }
        if (m.Groups[4].Success)
        {
            var kids = Directory.Exists(full) ? Entries(full, false) : Enumerable.Empty<string>();
            await Json(c, new JsonObject
            {
                ["kind"] = "drive#childList",
                ["items"] = new JsonArray(kids.Select(k => (JsonNode)new JsonObject { ["kind"] = "drive#childReference", ["id"] = GId(Rel(root, k)), ["childLink"] = $"https://www.googleapis.com/drive/v2/files/{GId(Rel(root, k))}" }).ToArray()),
            });
            return;
        }
        if (c.Request.Query["alt"] == "media")
        {
            if (Directory.Exists(full)) await Json(c, GErr(403, "fileNotDownloadable", "Only files with binary content can be downloaded"), 403);
            else await SendFile(c, full, Mime(full));
            return;
        }
        // Every field is returned whatever the fields parameter asks for, whereas Drive v3 returns
        // only kind, id, name and mimeType unless fields names more.
        await Json(c, GMeta(root, full, v2));
    }

    static JsonObject GMeta(string root, string full, bool v2)
    {
        var rel = Rel(root, full);
        bool dir = Directory.Exists(full);
        string id = GId(rel), name = rel == "" ? "My Drive" : Path.GetFileName(full), mod = Iso(File.GetLastWriteTimeUtc(full));
        string parent = rel == "" ? null : rel.Contains('/') ? rel.Substring(0, rel.LastIndexOf('/')) : "";
        var o = new JsonObject { ["kind"] = "drive#file", ["id"] = id, ["mimeType"] = Mime(full) };
        o[v2 ? "title" : "name"] = name;
        o["parents"] = parent == null ? new JsonArray() : v2 ? new JsonArray(new JsonObject { ["kind"] = "drive#parentReference", ["id"] = GId(parent), ["isRoot"] = parent == "" }) : new JsonArray(GId(parent));
        o[v2 ? "modifiedDate" : "modifiedTime"] = mod;
        o[v2 ? "createdDate" : "createdTime"] = Iso(File.GetCreationTimeUtc(full));
        if (!dir)
        {
            o[v2 ? "fileSize" : "size"] = new FileInfo(full).Length.ToString();
            using (var s = File.OpenRead(full)) o["md5Checksum"] = Convert.ToHexString(MD5.HashData(s)).ToLowerInvariant();
            o["fileExtension"] = Path.GetExtension(full).TrimStart('.');
            o[v2 ? "downloadUrl" : "webContentLink"] = $"https://www.googleapis.com/drive/v{(v2 ? 2 : 3)}/files/{id}?alt=media";
        }
        return o;
    }

    // files.list: the q clauses "'<id>' in parents", "mimeType = / != '...'" and "name/title contains '...'" are honoured; paging by pageSize|maxResults and pageToken.
    static JsonObject GList(HttpContext c, string root, bool v2)
    {
        string q = c.Request.Query["q"];
        q ??= "";
        var pm = Regex.Match(q, @"'([^']*)'\s+in\s+parents");
        IEnumerable<string> items;
        if (pm.Success) { var dir = Full(root, GRel(pm.Groups[1].Value)); items = dir != null && Directory.Exists(dir) ? Entries(dir, false) : new List<string>(); }
        else items = Entries(root, true);
        // All honoured clauses are applied as if joined by and, whatever and/or/not the query
        // uses, and only the first name/title contains clause counts; other clauses are ignored
        // rather than rejected.
        foreach (Match mm in Regex.Matches(q, @"mimeType\s*(!=|=)\s*'([^']*)'"))
        {
            bool neg = mm.Groups[1].Value == "!="; string t = mm.Groups[2].Value;
            items = items.Where(f => (Mime(f) == t) != neg);
        }
        var nm = Regex.Match(q, @"(?:name|title)\s+contains\s+'([^']*)'");
        if (nm.Success) items = items.Where(f => Path.GetFileName(f).Contains(nm.Groups[1].Value, StringComparison.OrdinalIgnoreCase));
        var all = items.ToList();
        // There is no upper bound on the page size, whereas Drive v3 caps pageSize at 1000.
        int size = int.TryParse(c.Request.Query[v2 ? "maxResults" : "pageSize"], out var s) && s > 0 ? s : 100;
        int start = int.TryParse(c.Request.Query["pageToken"], out var t0) ? t0 : 0;
        var o = new JsonObject { ["kind"] = "drive#fileList", [v2 ? "items" : "files"] = new JsonArray(all.Skip(start).Take(size).Select(f => (JsonNode)GMeta(root, f, v2)).ToArray()) };
        if (start + size < all.Count) o["nextPageToken"] = (start + size).ToString();
        if (!v2) o["incompleteSearch"] = false;
        return o;
    }

    // ---- Dropbox ----
    static JsonObject DErr(string tag, string sub) => new JsonObject
    {
        ["error_summary"] = tag + "/" + (sub == null ? "" : sub + "/"),
        ["error"] = sub == null ? new JsonObject { [".tag"] = tag } : new JsonObject { [".tag"] = tag, [tag] = new JsonObject { [".tag"] = sub } },
    };
    // A Dropbox path ("", "/A/b.pdf" matched case-insensitively, or "id:...") to the existing file or folder, or null.
    static string DFind(string root, string path)
    {
        path ??= "";
        if (path.StartsWith("id:")) return Full(root, UnB64(path.Substring(3)));
        var cur = root;
        // A path of "/" splits into no parts and so resolves to the root like "", whereas Dropbox
        // rejects "/" and expects "" for the root folder.
        foreach (var part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            if (!Directory.Exists(cur)) return null;
            cur = Directory.EnumerateFileSystemEntries(cur).FirstOrDefault(e => string.Equals(Path.GetFileName(e), part, StringComparison.OrdinalIgnoreCase));
            if (cur == null) return null;
        }
        return cur;
    }
    static JsonObject DMeta(string root, string full)
    {
        var rel = Rel(root, full);
        bool dir = Directory.Exists(full);
        var o = new JsonObject { [".tag"] = dir ? "folder" : "file", ["name"] = Path.GetFileName(full), ["id"] = "id:" + B64(rel), ["path_lower"] = "/" + rel.ToLowerInvariant(), ["path_display"] = "/" + rel };
        if (!dir)
        {
            var fi = new FileInfo(full);
            o["client_modified"] = Iso(fi.LastWriteTimeUtc);
            o["server_modified"] = Iso(fi.LastWriteTimeUtc);
            o["rev"] = fi.LastWriteTimeUtc.Ticks.ToString("x");
            o["size"] = fi.Length;
            o["is_downloadable"] = true;
        }
        return o;
    }
    static JsonObject DList(string root, string rel, bool recursive, int offset, int limit)
    {
        var all = Entries(Full(root, rel), recursive);
        int next = Math.Min(all.Count(), offset + limit);
        var cursor = B64(new JsonObject { ["path"] = rel, ["recursive"] = recursive, ["offset"] = next, ["limit"] = limit }.ToJsonString());
        return new JsonObject
        {
            ["entries"] = new JsonArray(all.Skip(offset).Take(limit).Select(f => (JsonNode)DMeta(root, f)).ToArray()),
            ["cursor"] = cursor, ["has_more"] = next < all.Count(),
        };
    }

    public static async Task Dropbox(HttpContext c, string host)
    {
        string p = c.Request.Path.Value ?? "";
        if (p is "/oauth2/authorize" or "/1/oauth2/authorize") { await Authorize(c, "dbcode", "dbtoken", true); return; }
        if (p is "/oauth2/token" or "/1/oauth2/token") { await Token(c, "db", true); return; }
        string token = Bearer(c), user = Str(Session(token, "dbtoken"), "user");
        if (user == null) { await Json(c, DErr("invalid_access_token", null), 401); return; }
        JsonObject arg;
        try
        {
            var raw = host == "content.dropboxapi.com" ? (c.Request.Headers["Dropbox-API-Arg"].ToString() is var h && h != "" ? h : c.Request.Query["arg"].ToString()) : Encoding.UTF8.GetString(await Body(c));
            arg = raw.Trim() is "" or "null" ? new JsonObject() : JsonNode.Parse(raw) as JsonObject ?? new JsonObject();
        }
        catch (Exception) { await Json(c, DErr("invalid_argument", null), 400); return; }
        var root = Root("dropbox");
        var u = FindUser(user);
        switch (p)
        {
            case "/2/users/get_current_account":
                var name = Name(u) ?? user;
                await Json(c, new JsonObject
                {
                    ["account_id"] = DropboxId(user),
                    ["name"] = new JsonObject { ["given_name"] = name.Split(' ')[0], ["surname"] = name.Contains(' ') ? name.Substring(name.IndexOf(' ') + 1) : "", ["familiar_name"] = name.Split(' ')[0], ["display_name"] = name, ["abbreviated_name"] = string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => x[0])) },
                    ["email"] = Mail(u) ?? user, ["email_verified"] = true, ["disabled"] = false, ["country"] = "US", ["locale"] = "en", ["referral_link"] = "", ["is_paired"] = false,
                    ["account_type"] = new JsonObject { [".tag"] = "basic" },
                });
                return;
            case "/2/auth/token/revoke": EndSession(token); await Json(c, null); return;
            case "/2/files/list_folder":
                {
                    var dir = DFind(root, Str(arg, "path"));
                    if (dir == null || !Directory.Exists(dir)) { await Json(c, DErr("path", dir == null ? "not_found" : "not_folder"), 409); return; }
                    int limit = arg["limit"] != null ? (int)Num(arg, "limit") : 2000;
                    await Json(c, DList(root, Rel(root, dir), Str(arg, "recursive") == "true", 0, Math.Max(1, limit)));
                    return;
                }
            case "/2/files/list_folder/continue":
                {
                    var cur = JsonNode.Parse(UnB64(Str(arg, "cursor") ?? "") ?? "null") as JsonObject;
                    var rel = Str(cur, "path");
                    if (cur == null || Full(root, rel) == null) { await Json(c, DErr("path", "not_found"), 409); return; }
                    await Json(c, DList(root, rel, Str(cur, "recursive") == "true", (int)Num(cur, "offset"), (int)Num(cur, "limit")));
                    return;
                }
        }
        var f = DFind(root, Str(arg, "path"));
        if (p is "/2/files/get_metadata" or "/2/files/download" or "/2/files/get_temporary_link" && (f == null || f == root)) { await Json(c, DErr("path", "not_found"), 409); return; }
        switch (p)
        {
            case "/2/files/get_metadata": await Json(c, DMeta(root, f)); return;
            case "/2/files/download" or "/2/files/get_temporary_link" when Directory.Exists(f): await Json(c, DErr("path", "not_file"), 409); return;
            case "/2/files/download":
                c.Response.Headers["Dropbox-API-Result"] = DMeta(root, f).ToJsonString();
                await SendFile(c, f, "application/octet-stream");
                return;
            case "/2/files/get_temporary_link":
                var link = "https://content.dropboxapi.com/2/files/download?arg=" + Uri.EscapeDataString(new JsonObject { ["path"] = "id:" + B64(Rel(root, f)) }.ToJsonString()) + "&authorization=" + Uri.EscapeDataString("Bearer " + token);
                await Json(c, new JsonObject { ["metadata"] = DMeta(root, f), ["link"] = link });
                return;
        }
        await Json(c, DErr("not_found", null), 404);
    }
}
