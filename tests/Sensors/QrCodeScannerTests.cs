using System;
using System.IO;
using GarroTra;
using SkiaSharp;
using UnityStub;
using Xunit;
using ZXing;
using ZXing.QrCode;

namespace Sensors;

public class QrCodeScannerTests : AppTest
{
    [Fact]
    public void ReadsTheQrCodeSeenByTheCamera()
    {
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        const string url = "https://app.service.example/p/42?view=tour";
        var qr = new BarcodeWriterPixelData { Format = BarcodeFormat.QR_CODE, Options = new QrCodeEncodingOptions { Width = 320, Height = 320, Margin = 2 } }.Write(url);
        var png = Path.Combine(dataPath, "qr.png");
        using (var bmp = new SKBitmap(new SKImageInfo(qr.Width, qr.Height, SKColorType.Bgra8888, SKAlphaType.Premul)))
        {
            System.Runtime.InteropServices.Marshal.Copy(qr.Pixels, 0, bmp.GetPixels(), qr.Pixels.Length);
            using (var data = SKImage.FromBitmap(bmp).Encode(SKEncodedImageFormat.Png, 100)) File.WriteAllBytes(png, data.ToArray());
        }
        Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", png);
        try
        {
            // As the start screen's "Scan QR Code" switches scanning on.
            string read = null;
            EventBus.AddEventListener<Result, QrCodeScanner>(this, QrCodeScanner.EVENT_QR_MARKER_FOUND, (r, s) => read = r.Text);
            WebCamSource.instance(true).setEnabled(true);
            QrCodeScanner.instance(true).setEnabled(true);
            Assert.True(RunUntil(() => read != null, 10));
            Assert.Equal(url, read);
        }
        finally
        {
            EventBus.RemoveAllEventListeners(this);
            Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", null);
        }
    }
}
