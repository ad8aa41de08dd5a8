/*
 * Points the camera at a generated QR code image. It checks that scanning a tour's share link
 * opens that tour. It also checks that, on a headset, a login QR code taken from the server's
 * login page logs the user in without opening a browser page. ShowToCamera encodes the text as a
 * QR code, writes it as a PNG and names the file in STUB_WEBCAM_IMAGE. Dispose clears that
 * variable and the VR switch so later tests start without them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using CaldaDor;
using SkiaSharp;
using UnityEngine;
using UnityStub;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Player;

public class QrTests : PlayerTest
{
    public override void Dispose()
    {
        UnityEngine.VR.VRSettings.enabled = false;
        Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", null);
        base.Dispose();
    }

    // The camera sees a QR code of text.
    void ShowToCamera(string text)
    {
        var qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { Width = 320, Height = 320, Margin = 2 } }.Write(text);
        var png = Path.Combine(dataPath, Guid.NewGuid() + ".png");
        using (var bmp = new SKBitmap(new SKImageInfo(qr.Width, qr.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
        {
            // The QR pixels are 4 bytes each and are copied byte for byte into a Bgra8888 bitmap
            // of the same size.
            System.Runtime.InteropServices.Marshal.Copy(qr.Pixels, 0, bmp.GetPixels(), qr.Pixels.Length);
            using (var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(png, data.ToArray());
        }
        Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", png);
    }

    [Fact]
    public void AQrCodeOpensATourAndTheLoginQrLogsTheHeadsetIn()
    {
        SeedSiteTour().Save("1001", "Site tour");
        ShowToCamera("https://app.service.example/explore?page=details&id=1001");
        StartPlayer();
        Click("Scan QR Code");
        Assert.True(RunUntil(() => Holo != null && Near(ShownColor(), Color.red)));

        // On a headset: logged in on the PC's login page, whose QR code the headset's camera then sees.
        var req = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("STUB_SERVER") + "/usermodule/login.html")
        { Content = new FormUrlEncodedContent(new Dictionary<string, string> { ["userId"] = "demo@example.com", ["password"] = "demo" }) };
        // The Host header sets the API host for the login form. The answer holds the text of the
        // login QR code after "QR text: ", which the regex takes out.
        req.Headers.Host = "api.service.example";
        using (var c = new HttpClient()) ShowToCamera(Regex.Match(c.Send(req).Content.ReadAsStringAsync().Result, "QR text: ([^<]+)").Groups[1].Value);
        Engine.Reset();
        // The second start runs as a headset, where My Holos reads the login from the camera
        // instead of opening a login page.
        UnityEngine.VR.VRSettings.enabled = true;
        StartPlayer();
        Click("My Holos");
        Assert.True(RunUntil(() => UserManager.Instance.loggedInUser != null && Screen().Contains("The projects will appear around you.")));
        Assert.Equal("demo@example.com", UserManager.Instance.loggedInUser.userId);
        Assert.DoesNotContain(Application.OpenedUrls, u => u.Contains("login.html"));
    }
}
