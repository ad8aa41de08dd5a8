/*
 * Seeds the Hall scene with image nodes that each carry a command, opens the tour in the player,
 * then taps each node and checks the effect. The effects checked are an opened URL, dialog text, a
 * layer hidden and shown, an image dialog, a file handed to the OS, mail and phone links, sound
 * that plays and stops, and an info table that cycles.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CaldaDor;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Player;

public class NodeCommandTests : PlayerTest
{
    /// <summary>
    /// A minimal PCM WAVE: mono, 8000 Hz, 16 bits, so 16000 bytes per second and 2 per block, with
    /// silent samples. The RIFF size is the 36 header bytes after it plus the data. Wav(8000) gives
    /// one second of 16000 data bytes.
    /// </summary>
    static byte[] Wav(int samples)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write("RIFF".ToCharArray()); w.Write(36 + samples * 2); w.Write("WAVEfmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
        w.Write(8000); w.Write(16000); w.Write((short)2); w.Write((short)16); w.Write("data".ToCharArray()); w.Write(samples * 2); w.Write(new byte[samples * 2]);
        return ms.ToArray();
    }

    static string Tap(string node)
    {
        // Cleared so the result is only what this tap opened, or null if it opened nothing.
        Application.OpenedUrls.Clear();
        Assert.True(Pointer.Click(GameObject.Find(node)));
        Frames(5);
        return Application.OpenedUrls.LastOrDefault();
    }

    [Fact]
    public void TheNodesOfASlideRunTheirCommands()
    {
        var t = SeedSiteTour();
        t.Command(hall, "openUrl", new HoloCommandValue { url = "https://example.org/info" });
        t.Command(hall, "showInfoText", new HoloCommandValue { info = "Mind the step" });
        t.Command(hall, "showWarningText", new HoloCommandValue { warningText = "Wet floor" });
        // With no command this node is a plain image placed inside layer group g1, so showHide on
        // g1 hides and shows it.
        t.Command(hall, null, null, "inLayer", t.Layer(hall, "g1"));
        t.Command(hall, "showHide", new HoloCommandValue { groupIDs = new List<string> { "g1" } });
        t.Command(hall, "attachFile", new HoloCommandValue { urlToFile = t.Put(TourSeed.Jpg(40, 20, Color.yellow), "image/jpeg"), fileName = "photo.jpg", fileType = "jpg" }, "attachImage");
        t.Command(hall, "attachFile", new HoloCommandValue { urlToFile = t.Put(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4"), "application/pdf"), fileName = "doc.pdf", fileType = "pdf" }, "attachPdf");
        t.Command(hall, "sendMail", new HoloCommandValue { mailAddress = "site@example.org" });
        t.Command(hall, "callNumber", new HoloCommandValue { telNumber = "+49301234" });
        t.Command(hall, "addSound", new HoloCommandValue { urlToAudio = t.Put(Wav(8000), "audio/wav"), fileName = "hello.wav", fileType = "wav" });
        // The info holds timed entries: one table at 0 and another at 1000.
        t.Command(hall, "showInfoText", new HoloCommandValue { info = "{\"entries\":[{\"t\":0,\"table\":{\"Area\":\"20 m2\"}},{\"t\":1000,\"table\":{\"Area\":\"21 m2\"}}]}" }, "table");
        t.Save("1001", "Site tour");
        StartPlayer();
        Click("Public Holos");
        Assert.True(OpenFromList("Site tour"));
        // Waits until the nodes are built and the PDF is cached offline, so attachPdf has a local
        // file to hand on.
        Assert.True(RunUntil(() => GameObject.Find("table") != null && File.Exists(Path.Combine(dataPath, "cache/OfflineCache/1001/doc.pdf"))));

        Assert.Equal("https://example.org/info", Tap("openUrl"));
        Tap("showInfoText");
        Assert.Contains("Info: Mind the step", Screen());
        Tap("showWarningText");
        Assert.Contains("Warning: Wet floor", Screen());
        Tap("showHide");
        Assert.Null(GameObject.Find("inLayer"));
        // A second tap shows the layer again.
        Tap("showHide");
        Assert.NotNull(GameObject.Find("inLayer"));
        // An attached image shows in a dialog, another file goes to the OS.
        Tap("attachImage");
        // The dialog shows the 40x20 yellow image.
        Assert.Contains(Object.FindObjectsOfType<UnityEngine.UI.Image>(), i => i.sprite != null && i.sprite.texture.width == 40 && Near(i.sprite.texture.GetPixel(20, 10), Color.yellow));
        Assert.EndsWith("/OfflineCache/1001/doc.pdf", Tap("attachPdf"));
        Assert.Equal("mailto:site@example.org", Tap("sendMail"));
        Assert.Equal("tel:+49301234", Tap("callNumber"));

        // The player tries the codecs one request after another (MPEG and Ogg fail here) without holding up a frame.
        var frame = System.Diagnostics.Stopwatch.StartNew();
        Tap("addSound");
        // Measures the longest gap between frames while waiting for playback, which must stay
        // under 600 ms.
        long slowest = frame.ElapsedMilliseconds;
        SoundPlayer Player() => Object.FindObjectOfType<SoundPlayer>();
        Assert.True(RunUntil(() => { slowest = System.Math.Max(slowest, frame.ElapsedMilliseconds); frame.Restart(); return Player().isPlaying(); }));
        Assert.True(slowest < 600, slowest + " ms");
        // Tapping the sound node again stops it.
        Tap("addSound");
        Assert.False(Player().isPlaying());

        // The info table steps through its tables in time, over and over.
        Tap("table");
        Assert.True(RunUntil(() => Screen().Contains("20 m2")));
        Assert.True(RunUntil(() => Screen().Contains("21 m2")));
        // Seeing 20 m2 again after 21 m2 shows that the entries repeat.
        Assert.True(RunUntil(() => Screen().Contains("20 m2")));
    }
}
