/*
 * Loads tour folders in the old layout, where everything sat in slides.json, and checks that
 * loading rewrites them in the current format. OldTourFolder makes the folder and a small sheet
 * image inside it. Each test then writes an old slides.json, calls loadAllToursV2, and reads back
 * either the files or the reloaded container.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using ZentaFen;

namespace Model;

public class OldSlidesJsonTests : AppTest
{
    // The old-layout tour folder OldTour, with its sheet image plan.jpg in it.
    static RenraVo.SimpleUi.Util.FileX OldTourFolder(out RenraVo.SimpleUi.Util.FileX plan)
    {
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        // The folder must exist before the image and slides.json are written into it.
        var folder = LoadProjectExtension.getHoloProjectsFolder().getChild("OldTour").createDirIfNeeded();
        plan = folder.getChild("plan.jpg");
        File.WriteAllBytes(plan.path, new Texture2D(8, 4).EncodeToJPG());
        return folder;
    }

    [Fact]
    public void AnOldSlidesJsonLoadsAndIsSavedInTheCurrentFormat()
    {
        // a tour folder from before projectDescr.json: the tour's values, its sheet (the container's floorplan) and its slides (hotspots, placed by a position of their own or a hotspotsV2 entry) are all in slides.json
        var folder = OldTourFolder(out var plan);
        // Kitchen carries its own position, while Bath has only a hotspotsV2 entry in the
        // floorplan, so both ways of placing a hotspot are read. Logo is an html slide and stays
        // out of the sheet. The floorplan url here lacks the slash after the host, and the saved
        // file is expected to have it.
        File.WriteAllText(folder.getChild("slides.json").path, @"{""startDate"": 636000000000000000, ""id"": ""OldTour"", ""name"": ""Old tour"",
          ""floorplan"": {""url"": ""https://storage.googleapis.comholo-files/fp.png"", ""hotspotsV2"": [{""sId"": 12, ""x"": 0.25, ""y"": 0.5}]},
          ""pathToFloorplanImg"": {""path"": """ + plan.path + @"""},
          ""hotspots"": [{""name"": ""Kitchen"", ""id"": 11, ""slideType"": ""ar"", ""markerType"": ""TYPE_SPHERE"", ""position"": {""x"": 0.3, ""y"": 0.6, ""z"": 0, ""t"": 0}},
                         {""name"": ""Bath"", ""id"": 12, ""slideType"": ""ar"", ""markerType"": ""TYPE_SPHERE""},
                         {""name"": ""Logo"", ""id"": 13, ""slideType"": ""html"", ""htmlPath"": ""logo.html""}]}");

        var project = TourManager.loadAllToursV2().Single();
        Frames(5);

        Assert.Equal("Old tour", (string)JObject.Parse(folder.getChild("projectDescr.json").readAllText())["name"]);
        var saved = JObject.Parse(folder.getChild("slides.json").readAllText());
        // The old top-level floorplan is emptied, because its data now sits in the sheet's
        // floorplanDetails.
        Assert.Equal(JTokenType.Null, saved["floorplan"].Type);
        Assert.Equal("2.4", (string)saved["settings"]["projectFormatVersion"]);
        var slides = (JArray)saved["slides"];
        // Only the sheet and the html slide stay at the top level; the two ar slides become nodes
        // under the sheet.
        Assert.Equal(new[] { "Master Sheet", "Logo" }, slides.Select(s => (string)s["slideName"]));
        var sheet = slides[0];
        Assert.Equal(new[] { "Kitchen", "Bath" }, sheet["slideNodes"].Select(s => (string)s["slideName"]));
        // Each entry reads sId:x, sorted as text. Kitchen's 0.3 comes from its own position and
        // Bath's 0.25 from its hotspotsV2 entry.
        Assert.Equal(new[] { "11:0.3", "12:0.25" }, sheet["floorplanDetails"]["hotspotsV2"].Select(h => h["sId"] + ":" + h["x"]).OrderBy(x => x));
        Assert.Equal("https://storage.googleapis.com/holo-files/fp.png", (string)sheet["floorplanDetails"]["url"]);
        var img = (string)sheet["floorplanDetails"]["localPathToFloorplanImg"]["path"];
        // The image is copied into the floorplans subfolder with unchanged bytes.
        Assert.StartsWith(folder.getChild("floorplans").path + "/", img);
        Assert.Equal(File.ReadAllBytes(plan.path), File.ReadAllBytes(img));

        // read again from the saved file
        project._jwSlideContainer = null;
        // Compared to four decimal places because the value went through float and JSON.
        Assert.Equal(0.6f, project.getSlideContainer().getSlideForId(11).getPositionOnFp().y, 4);
    }

    [Fact]
    public void AnOldTourInAFolderOfAnotherNameKeepsItsSheetImage()
    {
        var folder = OldTourFolder(out var plan);
        // containerFileName differs from the folder name, so loading moves the tour. The image
        // must end up under the new project folder's floorplans, and the OldTour folder must be
        // gone.
        File.WriteAllText(folder.getChild("slides.json").path, @"{""id"": ""OldTour"", ""name"": ""Old tour"", ""containerFileName"": ""Renamed"",
          ""floorplan"": {""hotspotsV2"": []}, ""pathToFloorplanImg"": {""path"": """ + plan.path + @"""},
          ""hotspots"": [{""name"": ""Kitchen"", ""id"": 11, ""slideType"": ""ar"", ""markerType"": ""TYPE_SPHERE""}]}");

        var project = TourManager.loadAllToursV2().Single();

        var img = project.getSlideContainer().getFloorplanSlides().Single().floorplanDetails.localPathToFloorplanImg;
        Assert.StartsWith(project.getProjectFolder().getChild("floorplans").path + "/", img.path);
        Assert.True(img.exists);
        Assert.False(folder.exists);
    }
}
