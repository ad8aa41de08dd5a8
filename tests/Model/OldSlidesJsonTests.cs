using System.Linq;
using CaldaDor.DataModel;
using Newtonsoft.Json.Linq;
using Xunit;
using ZentaFen;

namespace Model;

public class OldSlidesJsonTests : AppTest
{
    [Fact]
    public void AnOldSlidesJsonLoadsAndIsSavedInTheCurrentFormat()
    {
        var project = new Project { name = "Old tour", projectFileName = "OldTour", status = HoloStatus.TOUR_STATUS_INIT };
        var file = project.getSlideContainerFileUnzipped();
        // before 2.4 the sheet was the container's floorplan and the slides were its hotspots
        System.IO.File.WriteAllText(file.path, @"{""startDate"": 636000000000000000, ""id"": ""OldTour"", ""name"": ""Old tour"",
          ""floorplan"": {""url"": ""https://storage.googleapis.comholo-files/fp.png"", ""hotspotsV2"": [{""sId"": 11, ""x"": 0.25, ""y"": 0.5}]},
          ""hotspots"": [{""name"": ""Kitchen"", ""id"": 11, ""slideType"": ""ar"", ""markerType"": ""TYPE_SPHERE"", ""position"": {""x"": 0.3, ""y"": 0.6, ""z"": 0, ""t"": 0}},
                         {""name"": ""Bath"", ""id"": 12, ""slideType"": ""ar"", ""markerType"": ""TYPE_SPHERE""}]}");

        var sc = project.getSlideContainer();
        Frames(5);

        var saved = JObject.Parse(file.readAllText());
        Assert.Null(saved["hotspots"]);
        Assert.True(saved["floorplan"] == null || saved["floorplan"].Type == JTokenType.Null);
        Assert.Equal("2.4", (string)saved["settings"]["projectFormatVersion"]);
        var slides = (JArray)saved["slides"];
        Assert.Equal(new[] { "Master Sheet", "Bath" }, slides.Select(s => (string)s["slideName"]));
        Assert.Equal(new[] { "Kitchen" }, slides[0]["slideNodes"].Select(s => (string)s["slideName"]));
        var waypoint = slides[0]["floorplanDetails"]["hotspotsV2"].Single();
        Assert.Equal(11, (long)waypoint["sId"]);
        Assert.Equal(0.3f, (float)waypoint["x"], 4);
        Assert.Equal("https://storage.googleapis.com/holo-files/fp.png", (string)slides[0]["floorplanDetails"]["url"]);

        // read again from the saved file
        project._jwSlideContainer = null;
        var again = project.getSlideContainer();
        Assert.Equal(sc.getFloorplanSlides()[0].sId, again.getFloorplanSlides()[0].sId);
        Assert.Equal(0.6f, again.getSlideForId(11).getPositionOnFp().y, 4);
    }
}
