// Stand-in for the app's backend (accounts, sessions, projects with versions, gallery, share page) and its file storage (signed-URL uploads).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.StaticFiles;
using static StubServer.Srv;

namespace StubServer;

static class Backend
{
    public const string StorageHost = "storage.googleapis.com", Bucket = "holo-files";
    // The plan roles that may keep projects unlisted / private (the same lists the app's HoloUser has).
    static readonly string[] Unlisted = { "user_role_trial", "user_role_real_estate", "user_role_construction", "user_role_pro", "user_role_business", "user_role_business_plus", "user_role_feat_fm", "user_role_fm", "user_role_fm_trial" };
    static readonly string[] Private = { "user_role_trial", "user_role_construction", "user_role_business", "user_role_business_plus", "user_role_feat_fm", "user_role_fm", "user_role_fm_trial" };
    static readonly string[] Collab = { "user_role_feat_fm", "user_role_fm", "user_role_fm_trial" };
    // Device-side fields of a posted project (and fields the server computes) that are not stored.
    static readonly string[] NotStored = { "status", "savedAssets", "onItemInListReached", "projectFileName", "_jwSlideContainer", "owner", "currentUserRights", "creatorRoles", "featureRoles", "projectType" };
    public static readonly FileExtensionContentTypeProvider Types = new FileExtensionContentTypeProvider();

    static JsonObject Err(string e) => new JsonObject { ["status"] = "error", ["error"] = e, ["error_v2"] = e, ["data"] = null };
    static JsonObject Ok(JsonNode data) => new JsonObject { ["status"] = "success", ["data"] = data };
    // Every JSESSIONID the client sends (it may hold one per cookie domain); the first live session wins.
    static IEnumerable<string> SessionIds(HttpContext c) => c.Request.Headers.Cookie.SelectMany(h => h.Split(';')).Select(x => x.Trim())
        .Where(x => x.StartsWith("JSESSIONID=")).Select(x => x.Substring(11));
    static string Me(HttpContext c) => SessionIds(c).Select(id => Str(Session(id, "backend"), "user")).FirstOrDefault(u => FindUser(u) != null);
    static string Enc(object s) => WebUtility.HtmlEncode(s?.ToString() ?? "");

    public static async Task Handle(HttpContext c)
    {
        string p = c.Request.Path.Value ?? "/", m = c.Request.Method, me = Me(c);
        var seg = p.Trim('/').Split('/');
        switch (p)
        {
            case "/": await Html(c, "Backend", "<h1>Backend stand-in</h1>"); return;
            case "/usermodule/login.html": case "/login": await LoginPage(c); return;
            case "/explore": await SharePage(c, me); return;
            case "/v1/file/serve": await Serve(c, c.Request.Query["blob-key"]); return;
            case "/v1/auth/basicLogin" when m == "POST":
                {
                    var f = await Form(c);
                    var u = CheckPassword(f.GetValueOrDefault("userId"), f.GetValueOrDefault("password"));
                    if (u == null) { await Json(c, Err("wrong_credentials"), 401); return; }
                    SetCookie(c, NewSession("backend", Uid(u)));
                    await Json(c, Ok(UserJson(Uid(u)))); return;
                }
            case "/v1/users/logout":
                foreach (var id in SessionIds(c).ToList()) EndSession(id);
                c.Response.Headers.Append("Set-Cookie", "JSESSIONID=; Path=/; Max-Age=0");
                await Json(c, Ok(null)); return;
        }
        bool open = p == "/v2/projects/gallery" || p.StartsWith("/v2/projects/player/");
        if (me == null && !open) { await Json(c, Err("not_logged_in"), 401); return; }
        switch (p)
        {
            case "/v1/users/getLoggedInUser": await Json(c, Ok(UserJson(me))); return;
            case "/v2/payments/applyTrial":
                var billed = Err("trial_not_available"); billed["data"] = UserJson(me);
                await Json(c, billed); return;
            case "/v1/file/signedUrl": await Json(c, SignedUrl(c.Request.Query["contentType"])); return;
            case "/v2/projects" when m == "POST": await SaveProject(c, me); return;
            case "/v2/projects":
                await Json(c, ListResp(Records().Where(r => !Deleted(r) && !Archived(r) && Eq(Str(r, "owner"), me)), me)); return;
            case "/v2/projects/shared":
                await Json(c, ListResp(Records().Where(r => !Deleted(r) && !Archived(r) && !Eq(Str(r, "owner"), me) && SharedWith(r, me) != null), me)); return;
            case "/v2/projects/archived":
                await Json(c, ListResp(Records().Where(r => !Deleted(r) && Archived(r) && (Eq(Str(r, "owner"), me) || SharedWith(r, me) != null)), me)); return;
            case "/v2/projects/gallery":
                {
                    var q = c.Request.Query;
                    int begin = int.TryParse(q["begin"], out var b) ? b : 0, step = int.TryParse(q["step"], out var s) ? s : 6;
                    long minViews = long.TryParse(q["minviews"], out var mv) ? mv : 0;
                    var pub = Records().Where(r => !Deleted(r) && !Archived(r) && (Str(r["project"], "accessLevel") ?? "public") == "public" && Num(r["project"], "views") >= minViews);
                    // order 1: most viewed first; any other order: newest first
                    pub = q["order"] == "1" ? pub.OrderByDescending(r => Num(r["project"], "views")) : pub.OrderByDescending(r => Num(r["project"], "modifiedAt"));
                    var page = new JsonArray(pub.Skip(begin).Take(step).Select(r => (JsonNode)Out(r, me)).ToArray());
                    await Json(c, Ok(new JsonObject { ["data"] = page, ["status"] = "success" })); return;
                }
        }
        if (seg.Length == 4 && seg[0] == "v2" && seg[1] == "projects")
        {
            var (code, body) = seg[2] == "player" ? Player(seg[3], me) : ProjectOp(seg[2], seg[3], m, me, c.Request.Query["timestamp"]);
            await Json(c, body, code); return;
        }
        await Json(c, Err("not_found"), 404);
    }

    // ---- accounts ----
    static JsonObject CheckPassword(string id, string pw) { var u = FindUser(id); return u != null && pw != null && Str(u, "password") == pw ? u : null; }
    static void SetCookie(HttpContext c, string sid) => c.Response.Headers.Append("Set-Cookie", $"JSESSIONID={sid}; Path=/; HttpOnly");

    // The HoloUser the app reads: any field of the users.json record, plus roles and the counters computed from the stored projects.
    static JsonObject UserJson(string uid)
    {
        var u = FindUser(uid);
        var o = (JsonObject)u.DeepClone();
        foreach (var k in new[] { "password", "roles", "email" }) o.Remove(k);
        var roles = Roles(u);
        var mine = Records().Where(r => !Deleted(r) && Eq(Str(r, "owner"), Uid(u))).ToList();
        o["userId"] = Uid(u);
        o["mailAddress"] ??= Mail(u);
        o["name"] ??= Name(u);
        o["providerId"] ??= "basic";
        o["subscrRoles"] ??= Arr(roles);
        o["activeRoles"] ??= Arr(roles);
        o["inactiveRoles"] ??= new JsonArray();
        o["activated"] = new JsonArray();
        long used = mine.Sum(r => Num(r["project"], "sqrftUse")), total = Num(u, "sqrftTotal");
        o["sqrftUsed"] = used; o["sqrftTotal"] = total; o["sqrftLeft"] = Math.Max(0, total - used);
        o["defaultProjectCount"] = mine.Count;
        o["userPaidProjectCount"] = mine.Count(r => Str(r["project"], "paid") == "true");
        return o;
    }

    static async Task LoginPage(HttpContext c)
    {
        string err = "";
        if (c.Request.Method == "POST")
        {
            var f = await Form(c);
            var u = CheckPassword(f.GetValueOrDefault("userId"), f.GetValueOrDefault("password"));
            if (u != null)
            {
                var sid = NewSession("backend", Uid(u));
                SetCookie(c, sid);
                string back = c.Request.Query["redirectUrl"];
                if (!string.IsNullOrEmpty(back)) { c.Response.Redirect(back + (back.Contains('?') ? "&" : "?") + "jsession=" + sid); return; }
                await Html(c, "Logged in", $"<h1>Logged in as {Enc(Mail(u))}</h1><p>Login code: <code id=\"code\">{sid}</code></p><p>QR text: https://{Enc(c.Request.Host.Host)}/l/{sid}</p>");
                return;
            }
            err = "<p id=\"error\">Wrong email or password.</p>";
        }
        await Html(c, "Login", $"<h1>Log in</h1>{err}<form method=\"post\" action=\"{Enc(c.Request.Path + c.Request.QueryString)}\">" +
            "<p><label>Email <input name=\"userId\"></label></p><p><label>Password <input name=\"password\" type=\"password\"></label></p>" +
            "<p><button type=\"submit\">Log in</button></p></form>", err == "" ? 200 : 401);
    }

    // ---- projects: <data>/projects/<id>.json = {owner, sharedWith:{userId:[permissions]}, deleted, lastEditor, project:{...}, history:[BaseHistory]} ----
    static string RecPath(string id) => P("projects", id + ".json");
    static JsonObject Read(string f)
    {
        if (Load(f) is not JsonObject r) return null;
        if (r["project"] is not JsonObject) r["project"] = new JsonObject();
        r["project"]["id"] = Path.GetFileNameWithoutExtension(f);
        return r;
    }
    static JsonObject Rec(string id) => long.TryParse(id, out _) ? Read(RecPath(id)) : null;
    static IEnumerable<JsonObject> Records()
    {
        var d = P("projects");
        return Directory.Exists(d) ? Directory.GetFiles(d, "*.json").Select(Read).Where(r => r != null).ToList() : new List<JsonObject>();
    }
    static string NextId()
    {
        long max = 1000;
        foreach (var r in Records()) if (long.TryParse(Str(r["project"], "id"), out var n)) max = Math.Max(max, n);
        return (max + 1).ToString();
    }
    static bool Deleted(JsonObject r) => Str(r, "deleted") == "true";
    static bool Archived(JsonObject r) => (Str(r["project"], "archivingState") ?? "UNARCHIVED") != "UNARCHIVED";
    static JsonNode SharedWith(JsonObject r, string uid) => uid == null ? null : (r["sharedWith"] as JsonObject)?.FirstOrDefault(kv => Eq(kv.Key, uid)).Value;
    static List<string> Perms(JsonObject r, string uid)
    {
        if (uid != null && Eq(Str(r, "owner"), uid)) return new List<string> { "*", "read", "write" };
        var shared = SharedWith(r, uid);
        if (shared != null) return Strs(shared).ToList();
        return (Str(r["project"], "accessLevel") ?? "public") == "private" ? new List<string>() : new List<string> { "read" };
    }
    static bool CanRead(List<string> p) => p.Count > 0;
    static bool CanWrite(List<string> p) => p.Contains("write") || p.Contains("*");

    // The Project the app reads: the stored fields plus owner, roles (a collab-plan owner's projects are collab projects with its plan's roles) and the viewer's rights.
    static JsonObject Out(JsonObject r, string viewer)
    {
        var p = (JsonObject)r["project"].DeepClone();
        var owner = FindUser(Str(r, "owner"));
        p["owner"] = new JsonObject { ["email"] = owner == null ? Str(r, "owner") : Mail(owner), ["name"] = owner == null ? null : Name(owner), ["profileImageUrl"] = Str(owner, "profileImageUrl") };
        p["creatorRoles"] = Arr(Roles(owner));
        p["featureRoles"] = Arr(Roles(owner).Intersect(Collab));
        p["projectType"] = Roles(owner).Intersect(Collab).Any() ? "COLLAB" : null;
        p["creatorId"] ??= Str(r, "owner");
        p["archivingState"] ??= "UNARCHIVED";
        p["currentUserRights"] = viewer == null ? null : new JsonObject { ["permissions"] = Arr(Perms(r, viewer)), ["userId"] = viewer };
        return p;
    }
    static JsonObject ListResp(IEnumerable<JsonObject> rs, string me) =>
        new JsonObject { ["data"] = new JsonArray(rs.OrderByDescending(r => Num(r["project"], "modifiedAt")).Select(r => (JsonNode)Out(r, me)).ToArray()), ["status"] = "success" };

    static JsonObject MergeData(JsonObject r, bool saved)
    {
        var u = FindUser(Str(r, "lastEditor") ?? Str(r, "owner"));
        long mod = Num(r["project"], "modifiedAt");
        return new JsonObject
        {
            ["hasBeenSaved"] = saved,
            ["lastEditor"] = u == null ? null : new JsonObject { ["userId"] = Uid(u), ["name"] = Name(u), ["mailAddress"] = Mail(u) },
            ["newHistoryEntry"] = saved ? new JsonObject { ["timestamp"] = mod } : null,
            ["lastModified"] = mod,
        };
    }

    static JsonObject ParseProject(byte[] body)
    {
        var t = Encoding.UTF8.GetString(body).Trim();
        foreach (var s in new[] { t, WebUtility.UrlDecode(t) })
            try { if (JsonNode.Parse(s) is JsonObject o) return o; } catch (Exception) { }
        return null;
    }

    // POST /v2/projects: create (no valid id) or update. The posted modifiedAt is the version the device rests on:
    // when the server holds a newer one, nothing is saved and the answer is "mergeError" with the online version.
    static async Task SaveProject(HttpContext c, string me)
    {
        var posted = ParseProject(await Body(c));
        if (posted == null) { await Json(c, Err("invalid_request"), 400); return; }
        foreach (var k in NotStored) posted.Remove(k);
        var (code, body) = SaveLocked(posted, me);
        await Json(c, body, code);
    }

    static (int, JsonObject) SaveLocked(JsonObject posted, string me)
    {
        lock (Gate)
        {
            string id = Str(posted, "id");
            bool isNew = string.IsNullOrEmpty(id) || id == "0" || id == "-1";
            var r = isNew ? new JsonObject { ["owner"] = me, ["sharedWith"] = new JsonObject(), ["deleted"] = false, ["history"] = new JsonArray(), ["project"] = new JsonObject() } : Rec(id);
            if (r == null || Deleted(r)) return (404, Err("not_found_error"));
            if (!CanWrite(Perms(r, me))) return (403, Err("no_write_permissions"));
            var roles = Roles(FindUser(Str(r, "owner")));
            var level = Str(posted, "accessLevel");
            if (roles.Count == 0 || level == "unlisted" && !roles.Intersect(Unlisted).Any() || level == "private" && !roles.Intersect(Private).Any())
                return (403, Err("no_meet_plan_was_found"));
            var cur = (JsonObject)r["project"];
            long curMod = Num(cur, "modifiedAt");
            if (!isNew && Num(posted, "modifiedAt") < curMod)
                return (200, new JsonObject
                {
                    ["status"] = "mergeError",
                    ["message"] = $"The project was changed online after version {Num(posted, "modifiedAt")}",
                    ["data"] = Out(r, me),
                    ["mergeData"] = MergeData(r, false),
                });
            if (isNew)
            {
                id = NextId();
                posted["createdAt"] = NowMs();
                if (string.IsNullOrEmpty(Str(posted, "creatorId"))) posted["creatorId"] = me;
                if (string.IsNullOrEmpty(Str(posted, "originalCreatorId"))) posted["originalCreatorId"] = Str(posted, "creatorId");
                posted["views"] = 0; posted["awards"] = 0; posted["archivingState"] = "UNARCHIVED";
            }
            else foreach (var k in new[] { "createdAt", "creatorId", "originalCreatorId", "views", "awards", "archivingState" }) posted[k] = cur[k]?.DeepClone();
            long mod = Math.Max(NowMs(), curMod + 1);
            posted["id"] = id; posted["modifiedAt"] = mod; posted["lastModifiedInDB"] = mod;
            r["project"] = posted;
            r["lastEditor"] = me;
            var h = (JsonArray)(r["history"] ??= new JsonArray());
            h.Add(new JsonObject
            {
                ["id"] = h.Count + 1, ["projectId"] = long.Parse(id), ["userId"] = me, ["userMail"] = Mail(FindUser(me)),
                ["timestamp"] = mod, ["baseVersionTimestamp"] = mod, ["historyEntryType"] = isNew ? "CREATE" : "SAVE", ["slideJsonUrl"] = Str(posted, "fileUrl"),
            });
            Save(RecPath(id), r);
            var ok = Ok(Out(r, me)); ok["mergeData"] = MergeData(r, true);
            return (200, ok);
        }
    }

    static (int, JsonObject) Player(string id, string me)
    {
        var r = Rec(id);
        if (r == null || Deleted(r)) return (404, Err("not_found_error"));
        if (!CanRead(Perms(r, me))) return (me == null ? 401 : 403, Err("no_read_permissions"));
        return (200, Ok(Out(r, me)));
    }

    static (int, JsonObject) ProjectOp(string id, string op, string method, string me, string timestamp)
    {
        lock (Gate)
        {
            var r = Rec(id);
            if (r == null || Deleted(r)) return (404, Err("not_found_error"));
            var perms = Perms(r, me);
            if (!CanRead(perms)) return (403, Err("no_read_permissions"));
            var history = (r["history"] as JsonArray ?? new JsonArray()).OfType<JsonObject>().ToList();
            switch (op)
            {
                case "versions":
                    return (200, Ok(new JsonObject { ["entries"] = new JsonArray(history.OrderByDescending(e => Num(e, "timestamp")).Select(e => e.DeepClone()).ToArray()) }));
                case "baseAndCurrentVersion":
                    long t = long.TryParse(timestamp, out var ts) ? ts : long.MaxValue;
                    var baseEntry = history.Where(e => Num(e, "timestamp") <= t).OrderBy(e => Num(e, "timestamp")).LastOrDefault();
                    return (200, Ok(new JsonObject { ["baseHistoryEntry"] = baseEntry?.DeepClone(), ["currentVersion"] = Out(r, me) }));
                case "downloadCompleted" when method == "PUT" || method == "POST":
                    if (Str(r["project"], "archivingState") == "ARCHIVED_READY_TO_DOWNLOAD") { r["project"]["archivingState"] = "ARCHIVED_DOWNLOADED"; Save(RecPath(id), r); }
                    return (200, Ok(Out(r, me)));
                case "archive" or "restore" when method != "GET":
                    if (!Eq(Str(r, "owner"), me)) return (403, Err("no_write_permissions"));
                    r["project"]["archivingState"] = op == "archive" ? "ARCHIVED_READY_TO_DOWNLOAD" : "UNARCHIVED";
                    Save(RecPath(id), r);
                    return (200, Ok(Out(r, me)));
            }
            return (404, Err("not_found"));
        }
    }

    static async Task SharePage(HttpContext c, string me)
    {
        var r = Rec(c.Request.Query["id"]);
        if (r == null || Deleted(r) || !CanRead(Perms(r, me))) { await Html(c, "Not found", "<h1>Project not found</h1>", 404); return; }
        var p = Out(r, me);
        await Html(c, Str(p, "name") ?? "Project",
            $"<h1 id=\"name\">{Enc(Str(p, "name"))}</h1><p id=\"description\">{Enc(Str(p, "description"))}</p>" +
            (Str(p, "thumbnailUrl") is string th ? $"<img id=\"thumbnail\" src=\"{Enc(th)}\">" : "") +
            $"<p>By {Enc(Str(p["owner"], "name"))} &middot; {Num(p, "views")} views &middot; {Enc(Str(p, "accessLevel"))}</p>" +
            (Str(p, "fileUrl") is string fu ? $"<p><a id=\"file\" href=\"{Enc(fu)}\">Project file</a></p>" : ""));
    }

    // ---- file storage: signed upload addresses on StorageHost, stored in <data>/files/<key> (+ <key>.type) ----
    static byte[] Secret()
    {
        lock (Gate)
        {
            var f = P("secret.key");
            if (!File.Exists(f)) File.WriteAllBytes(f, RandomNumberGenerator.GetBytes(32));
            return File.ReadAllBytes(f);
        }
    }
    /// <summary>
    /// The signature is an HMAC-SHA256 of method, content type, expiry and bucket path under the
    /// random key in secret.key, written as unpadded base64url. Cloud Storage's V2 signed URLs
    /// carry an RSA signature made with the service account's key, over a string that also has a
    /// Content-MD5 line.
    /// </summary>
    static string Sign(string type, string exp, string key) =>
        Convert.ToBase64String(HMACSHA256.HashData(Secret(), Encoding.UTF8.GetBytes($"PUT\n{type}\n{exp}\n/{Bucket}/{key}"))).Replace('+', '-').Replace('/', '_').TrimEnd('=');
    static bool SafeKey(string k) => k != null && !k.EndsWith(".type") && Regex.IsMatch(k, "^[A-Za-z0-9_-][A-Za-z0-9._-]*$");

    static JsonObject SignedUrl(string type)
    {
        if (string.IsNullOrEmpty(type)) type = "application/octet-stream";
        var ext = type switch { "image/jpeg" => ".jpg", "image/png" => ".png", "application/zip" => ".zip", "application/json" => ".json", "application/pdf" => ".pdf", _ => "" };
        var key = NewId().ToLowerInvariant() + ext;
        var exp = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds().ToString();
        // GoogleAccessId is the fixed text stub-server and is never checked on upload, whereas
        // Cloud Storage takes it as the service account whose key made the signature.
        var url = $"https://{StorageHost}/{Bucket}/{key}?GoogleAccessId=stub-server&Expires={exp}&Signature={Sign(type, exp, key)}";
        return new JsonObject { ["status"] = "success", ["error"] = null, ["data"] = new JsonObject { ["uploadUrl"] = url, ["method"] = "PUT", ["type"] = type } };
    }

    public static async Task Storage(HttpContext c)
    {
        var parts = (c.Request.Path.Value ?? "").Trim('/').Split('/', 2);
        string key = parts.Length == 2 && parts[0] == Bucket ? parts[1] : null;
        if (!SafeKey(key)) { await Json(c, Err("not_found"), 404); return; }
        if (c.Request.Method != "PUT") { await Serve(c, key); return; }
        var q = c.Request.Query;
        string exp = q["Expires"], type = c.Request.ContentType ?? "";
        if (!long.TryParse(exp, out var e) || e < DateTimeOffset.UtcNow.ToUnixTimeSeconds() || q["Signature"] != Sign(type, exp, key))
        {
            c.Response.StatusCode = 403; c.Response.ContentType = "application/xml";
            // The error body holds only the Code element; Cloud Storage's error also carries a
            // Message.
            await c.Response.WriteAsync("<?xml version='1.0' encoding='UTF-8'?><Error><Code>SignatureDoesNotMatch</Code></Error>");
            return;
        }
        var bytes = await Body(c);
        Directory.CreateDirectory(P("files"));
        await File.WriteAllBytesAsync(P("files", key), bytes);
        await File.WriteAllTextAsync(P("files", key + ".type"), type);
        var md5 = MD5.HashData(bytes);
        // Only an md5 entry goes into x-goog-hash; Cloud Storage also lists a crc32c value there.
        c.Response.Headers["x-goog-hash"] = "md5=" + Convert.ToBase64String(md5);
        c.Response.Headers.ETag = "\"" + Convert.ToHexString(md5).ToLowerInvariant() + "\"";
        c.Response.StatusCode = 200;
    }

    static async Task Serve(HttpContext c, string key)
    {
        var f = SafeKey(key) ? P("files", key) : null;
        if (f == null || !File.Exists(f)) { await Json(c, Err("not_found_error"), 404); return; }
        var tf = f + ".type";
        c.Response.ContentType = File.Exists(tf) && File.ReadAllText(tf) is string t && t != "" ? t : Types.TryGetContentType(f, out var ct) ? ct : "application/octet-stream";
        c.Response.ContentLength = new FileInfo(f).Length;
        if (c.Request.Method != "HEAD") await c.Response.SendFileAsync(f);
    }
}
