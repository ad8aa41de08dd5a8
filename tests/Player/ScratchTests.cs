using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityStub;
using Xunit;
using Xunit.Abstractions;
using RenraVo.SimpleUi.Util;

namespace Player;

public class ScratchTests : PlayerTest
{
    readonly ITestOutputHelper o;
    public ScratchTests(ITestOutputHelper o) { this.o = o; }

    static byte[] Wav() { var ms = new MemoryStream(); var w = new BinaryWriter(ms); int n = 8000; w.Write("RIFF".ToCharArray()); w.Write(36 + n * 2); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1); w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(n * 2); w.Write(new byte[n * 2]); return ms.ToArray(); }

    [Fact]
    public void Scratch()
    {
        var t = SeedSiteTour();
        t.Command(hall, "openUrl", new HoloCommandValue { url = "https://example.org/info" });
        t.Command(hall, "showInfoText", new HoloCommandValue { info = "Mind the step" });
        t.Command(hall, "showWarningText", new HoloCommandValue { warningText = "Wet floor" });
        var layer = t.Layer(hall, "g1");
        t.Command(hall, null, null, "inLayer", layer);
        t.Command(hall, "showHide", new HoloCommandValue { groupIDs = new List<string> { "g1" } });
        t.Command(hall, "attachFile", new HoloCommandValue { urlToFile = t.Put(TourSeed.Jpg(40, 20, Color.yellow), "image/jpeg"), fileName = "photo.jpg", fileType = "jpg" }, "attachImage");
        t.Command(hall, "attachFile", new HoloCommandValue { urlToFile = t.Put(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4 x"), "application/pdf"), fileName = "doc.pdf", fileType = "pdf" }, "attachPdf");
        t.Command(hall, "sendMail", new HoloCommandValue { mailAddress = "site@example.org" });
        t.Command(hall, "callNumber", new HoloCommandValue { telNumber = "+49301234" });
        t.Command(hall, "addSound", new HoloCommandValue { urlToAudio = t.Put(Wav(), "audio/wav"), fileName = "hello.wav", fileType = "wav" });
        t.Command(hall, "showInfoText", new HoloCommandValue { info = "{\"entries\":[{\"t\":0,\"table\":{\"Room\":\"Hall\",\"Area\":\"20 m2\"}},{\"t\":1000,\"table\":{\"Room\":\"Hall\",\"Area\":\"21 m2\"}}]}" }, "table");
        t.Save("1001", "Site tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));
        RunUntil(() => false, 2);
        foreach (var name in new[] { "showInfoText", "showWarningText", "attachImage", "table" })
        {
            var go = GameObject.Find(name);
            o.WriteLine(name + " go " + (go != null) + " click " + (go != null && Pointer.Click(go)));
            RunUntil(() => false, name == "addSound" ? 5 : 1.5f);
            o.WriteLine("  urls: " + string.Join(", ", Application.OpenedUrls.Skip(0)));
            Application.OpenedUrls.Clear();
            try { var sc = Screen(); o.WriteLine("  screen len " + sc.Length); o.WriteLine("  screen: " + System.Text.RegularExpressions.Regex.Replace(sc, "[^ -~]", "|")); } catch (Exception e) { o.WriteLine("  EX " + e); }
            o.WriteLine("  inLayer " + (GameObject.Find("inLayer") != null));
            var sp = UnityEngine.Object.FindObjectsOfType<CaldaDor.SoundPlayer>();
            o.WriteLine("  sound " + string.Join(",", sp.Select(s => s.isPlaying())));
        }
        foreach (var tb in UnityEngine.Object.FindObjectsOfType<CaldaDor.UI.TextBox>()) o.WriteLine("tb " + tb.gameObject.name + " " + tb.gameObject.activeInHierarchy);
        foreach (var tx in UnityEngine.Object.FindObjectsOfType<UnityEngine.UI.Text>()) if (tx.gameObject.activeInHierarchy) o.WriteLine("text " + tx.text);
    }
}
