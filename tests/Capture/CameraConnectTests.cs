using System;
using System.Net.Http;
using System.Text;
using GalroLia.Osc;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Capture;

public class CameraConnectTests : CaptureTest
{
    // The camera stand-in's option, asked in the app's own session.
    static JToken CameraOption(string name)
    {
        // Needs a session the app has already opened, because GetSession() must not be null; the
        // answer is read from results.options[name] of a synchronous reply.
        var body = new JObject { ["name"] = "camera.getOptions", ["parameters"] = new JObject { ["sessionId"] = OscApi.instance(false).GetSession().sessionId, ["optionNames"] = new JArray(name) } };
        var req = new HttpRequestMessage(HttpMethod.Post, Environment.GetEnvironmentVariable("STUB_SERVER") + "/osc/commands/execute") { Content = new StringContent(body.ToString(), Encoding.UTF8, "application/json") };
        req.Headers.Host = "192.168.1.1";
        using (var c = new HttpClient()) return JObject.Parse(c.Send(req).Content.ReadAsStringAsync().Result)["results"]["options"][name];
    }

    [Fact]
    public void SessionStartsHdrChoiceGoesToTheCameraAndPrefsOnceThenTheSheetScreen()
    {
        NewProjectFromFile();
        Click("HDR On");
        Click("OK");
        Assert.Equal(1, PlayerPrefs.GetInt("HDREnabled"));
        Assert.True((bool)CameraOption("hdr"));
        Click("OK");
        Assert.True(RunUntil(() => Sheet() != null));
        Assert.DoesNotContain("HDR setting", Screen());
        Assert.Equal(1, PlayerPrefs.GetInt("HDRInfoscreenShown"));
    }

    [Fact]
    public void WithoutACameraItKeepsWaitingAndTheCameraErrorsShowOnceItAnswers()
    {
        Camera("\"present\":false");
        NewProjectFromFile("CONNECT 360° CAMERA");
        int frame = Time.frameCount;
        // RunUntil gives up after 4 s here, and more than 100 frames must have run, so the app
        // kept running while it waited.
        Assert.False(RunUntil(() => OscApi.instance(false).GetSession() != null, 4));
        Assert.True(Time.frameCount > frame + 100);
        Assert.Contains("CONNECT 360° CAMERA", Screen());

        Camera("\"cameraError\":[\"CARD_FULL\"]");
        WaitFor("Your 360 camera reported error(s)!", 30);
        WaitFor(" - CARD_FULL");
    }
}
