// Stand-in for the 360 camera (OSC API level 1) answering at any IP address: info, state, sessions, options, takePicture that makes a 2:1 JPEG, getImage.
using System.Text;
using System.Text.Json.Nodes;
using SkiaSharp;
using static StubServer.Srv;

namespace StubServer;

static class Camera
{
    static readonly object gate = new object();
    static readonly DateTime started = DateTime.UtcNow;
    static readonly Dictionary<string, JsonObject> commands = new Dictionary<string, JsonObject>();
    static readonly JsonObject options = new JsonObject
    {
        ["captureMode"] = "image", ["captureModeSupport"] = new JsonArray("image"),
        ["hdr"] = false, ["hdrSupport"] = true,
        ["fileFormat"] = new JsonObject { ["type"] = "jpeg", ["width"] = 2048, ["height"] = 1024 },
        ["dateTimeZone"] = "", ["sleepDelay"] = 65535, ["offDelay"] = 65535,
    };
    static string session, latestFileUri = "";
    static DateTime sessionEnd;
    static int sessionCount, commandCount, fingerprint = 1;

    // <data>/camera.json (optional, read on every request): {"present":true,"batteryLevel":0.8,"cameraError":[],"captureMode":"image","captureSeconds":0.5}
    static JsonObject Config() => Load(P("camera.json")) as JsonObject ?? new JsonObject();

    public static async Task Handle(HttpContext c)
    {
        var cfg = Config();
        if (Str(cfg, "present") == "false") { c.Abort(); return; }
        var body = c.Request.Method == "POST" ? await Body(c) : Array.Empty<byte>();
        switch (c.Request.Path.Value)
        {
            case "/osc/info": await Json(c, Info(cfg)); return;
            case "/osc/state": await Json(c, State(cfg)); return;
            case "/osc/commands/status":
                {
                    JsonNode cmd;
                    lock (gate) cmd = commands.TryGetValue(Str(Parse(body), "id") ?? "", out var x) ? x.DeepClone() : null;
                    if (cmd == null) await Error(c, "camera.status", "invalidParameterValue", "unknown command id");
                    else await Json(c, cmd);
                    return;
                }
            case "/osc/commands/execute": await Execute(c, Parse(body), cfg); return;
        }
        await Error(c, null, "unknownCommand", "no such endpoint", 404);
    }

    static JsonObject Parse(byte[] b) { try { return JsonNode.Parse(Encoding.UTF8.GetString(b)) as JsonObject; } catch (Exception) { return null; } }
    static string CaptureMode(JsonObject cfg) { lock (gate) return Str(cfg, "captureMode") ?? Str(options, "captureMode"); }
    static Task Error(HttpContext c, string name, string code, string message, int status = 400) =>
        Json(c, new JsonObject { ["name"] = name, ["state"] = "error", ["error"] = new JsonObject { ["code"] = code, ["message"] = message } }, status);
    static Task Done(HttpContext c, string name, JsonNode results) => Json(c, new JsonObject { ["name"] = name, ["state"] = "done", ["results"] = results });

    static JsonObject Info(JsonObject cfg) => new JsonObject
    {
        ["manufacturer"] = Str(cfg, "manufacturer") ?? "Stand-in", ["model"] = Str(cfg, "model") ?? "Stub 360", ["serialNumber"] = "00000001",
        ["firmwareVersion"] = "1.0.0", ["supportUrl"] = "",
        ["endpoints"] = new JsonObject { ["httpPort"] = 80, ["httpUpdatesPort"] = 80, ["httpsPort"] = 0, ["httpsUpdatesPort"] = 0 },
        ["gps"] = false, ["gyro"] = true, ["uptime"] = (long)(DateTime.UtcNow - started).TotalSeconds,
        ["api"] = new JsonArray("/osc/info", "/osc/state", "/osc/commands/execute", "/osc/commands/status"),
        ["apiLevel"] = new JsonArray(1), ["captureMode"] = CaptureMode(cfg),
    };

    static JsonObject State(JsonObject cfg)
    {
        lock (gate)
            return new JsonObject
            {
                ["fingerprint"] = "FIG_" + fingerprint.ToString("D4"),
                ["state"] = new JsonObject
                {
                    ["sessionId"] = session ?? "", ["batteryLevel"] = cfg["batteryLevel"]?.DeepClone() ?? 0.8, ["storageChanged"] = false,
                    ["_cameraError"] = cfg["cameraError"]?.DeepClone() ?? new JsonArray(), ["_batteryState"] = "disconnect",
                    ["_captureStatus"] = commands.Values.Any(x => Str(x, "state") == "inProgress") ? "shooting" : "idle",
                    ["_recordedTime"] = 0, ["_recordableTime"] = 0, ["_latestFileUri"] = latestFileUri, ["_apiVersion"] = 1,
                },
            };
    }

    static async Task Execute(HttpContext c, JsonObject cmd, JsonObject cfg)
    {
        string name = Str(cmd, "name");
        var prm = cmd?["parameters"] as JsonObject ?? new JsonObject();
        if (name == "camera.startSession")
        {
            int timeout = prm["timeout"] != null ? (int)Num(prm, "timeout") : 180;
            string id;
            lock (gate) { id = session = "SID_" + (++sessionCount).ToString("D4"); sessionEnd = DateTime.UtcNow.AddSeconds(timeout); fingerprint++; }
            await Done(c, name, new JsonObject { ["sessionId"] = id, ["timeout"] = timeout });
            return;
        }
        if (name == "camera.getImage")
        {
            // camera.getImage ignores the OSC maxSize parameter and always sends the stored file
            // at full size, whereas an OSC level 1 camera can return a scaled-down image when
            // maxSize is given.
            var f = ImageFile(Str(prm, "fileUri"));
            if (f == null) { await Error(c, name, "invalidParameterValue", "no such file"); return; }
            c.Response.ContentType = "image/jpeg";
            c.Response.ContentLength = new FileInfo(f).Length;
            await c.Response.SendFileAsync(f);
            return;
        }
        if (name is not ("camera.updateSession" or "camera.closeSession" or "camera.takePicture" or "camera.setOptions" or "camera.getOptions"))
        {
            await Error(c, name, "unknownCommand", "command not supported"); return;
        }
        bool valid;
        lock (gate)
        {
            if (session != null && DateTime.UtcNow > sessionEnd) session = null;
            valid = session != null && Str(prm, "sessionId") == session;
            if (valid) sessionEnd = DateTime.UtcNow.AddSeconds(180);
        }
        if (!valid) { await Error(c, name, "invalidSessionId", "no such session"); return; }
        switch (name)
        {
            // camera.updateSession ignores a requested timeout and always answers 180 seconds (the
            // renewal above also always uses 180), whereas OSC lets the client ask for its own
            // timeout.
            case "camera.updateSession": await Done(c, name, new JsonObject { ["sessionId"] = session, ["timeout"] = 180 }); return;
            case "camera.closeSession": lock (gate) { session = null; fingerprint++; } await Done(c, name, null); return;
            case "camera.setOptions":
                // Any option name is stored with no check, so setOptions never answers
                // invalidParameterName for an unsupported option, as an OSC camera does; a
                // captureMode set here is also overridden by one given in camera.json.
                lock (gate) { foreach (var kv in prm["options"] as JsonObject ?? new JsonObject()) options[kv.Key] = kv.Value?.DeepClone(); fingerprint++; }
                await Done(c, name, null); return;
            case "camera.getOptions":
                {
                    var res = new JsonObject();
                    string bad = null;
                    foreach (var n in Strs(prm["optionNames"]))
                        if (n == "captureMode") res[n] = CaptureMode(cfg);
                        else lock (gate) if (options.ContainsKey(n)) res[n] = options[n]?.DeepClone(); else bad ??= n;
                    if (bad != null) await Error(c, name, "invalidParameterName", "unknown option " + bad);
                    else await Done(c, name, new JsonObject { ["options"] = res });
                    return;
                }
            case "camera.takePicture":
                {
                    if (CaptureMode(cfg) != "image") { await Error(c, name, "disabledCommand", "the camera is not in image mode"); return; }
                    double secs = cfg["captureSeconds"] != null ? double.Parse(cfg["captureSeconds"].ToString(), System.Globalization.CultureInfo.InvariantCulture) : 0.5;
                    JsonObject st;
                    lock (gate)
                    {
                        var id = (++commandCount).ToString();
                        st = commands[id] = new JsonObject { ["name"] = name, ["state"] = "inProgress", ["id"] = id, ["progress"] = new JsonObject { ["completion"] = 0.0 } };
                        fingerprint++;
                        _ = Task.Run(() => Capture(id, secs));
                        st = (JsonObject)st.DeepClone();
                    }
                    await Json(c, st);
                    return;
                }
        }
    }

    static string Dir() { var d = P("camera", "100STUB"); Directory.CreateDirectory(d); return d; }
    static string ImageFile(string uri)
    {
        if (string.IsNullOrEmpty(uri)) return null;
        var root = P("camera");
        var f = Path.GetFullPath(Path.Combine(root, uri.TrimStart('/')));
        return f.StartsWith(root + Path.DirectorySeparatorChar) && File.Exists(f) ? f : null;
    }

    static void Capture(string id, double secs)
    {
        try
        {
            Thread.Sleep(TimeSpan.FromSeconds(secs / 2));
            string uri;
            lock (gate)
            {
                int n = Directory.GetFiles(Dir(), "*.JPG").Length + 1;
                uri = $"100STUB/R{n:D7}.JPG";
                commands[id]["progress"]["completion"] = 0.5;
                File.WriteAllBytes(P("camera", uri), Render(n));
            }
            Thread.Sleep(TimeSpan.FromSeconds(secs / 2));
            lock (gate)
            {
                commands[id] = new JsonObject { ["name"] = "camera.takePicture", ["state"] = "done", ["id"] = id, ["results"] = new JsonObject { ["fileUri"] = uri } };
                latestFileUri = uri; fingerprint++;
            }
        }
        catch (Exception e)
        {
            lock (gate) commands[id] = new JsonObject { ["name"] = "camera.takePicture", ["state"] = "error", ["id"] = id, ["error"] = new JsonObject { ["code"] = "unexpected", ["message"] = e.Message } };
        }
    }

    // An equirectangular test scene: sky and ground gradients, a 15-degree grid, a sun whose longitude and a block code on the horizon that tell the shot number.
    static byte[] Render(int n)
    {
        const int W = 2048, H = 1024;
        using var bmp = new SKBitmap(W, H);
        using (var cv = new SKCanvas(bmp))
        using (var paint = new SKPaint { IsAntialias = true })
        using (var sky = SKShader.CreateLinearGradient(new SKPoint(0, 0), new SKPoint(0, H / 2), new[] { new SKColor(30, 80, 170), new SKColor(200, 225, 250) }, SKShaderTileMode.Clamp))
        using (var ground = SKShader.CreateLinearGradient(new SKPoint(0, H / 2), new SKPoint(0, H), new[] { new SKColor(130, 110, 80), new SKColor(40, 32, 24) }, SKShaderTileMode.Clamp))
        {
            paint.Shader = sky; cv.DrawRect(0, 0, W, H / 2, paint);
            paint.Shader = ground; cv.DrawRect(0, H / 2, W, H / 2, paint);
            paint.Shader = null; paint.Color = new SKColor(255, 255, 255, 90); paint.StrokeWidth = 2;
            for (int x = 0; x < W; x += W / 24) cv.DrawLine(x, 0, x, H, paint);
            for (int y = 0; y < H; y += H / 12) cv.DrawLine(0, y, W, y, paint);
            paint.Color = new SKColor(255, 220, 60); cv.DrawCircle(n * 331 % W, H / 5, 48, paint);
            for (int i = 0; i < 16; i++) { paint.Color = (n >> i & 1) == 1 ? SKColors.Red : SKColors.Black; cv.DrawRect(W / 2 - 320 + i * 40, H / 2 + 20, 36, 36, paint); }
        }
        using var img = SKImage.FromBitmap(bmp);
        using var data = img.Encode(SKEncodedImageFormat.Jpeg, 85);
        return data.ToArray();
    }
}
