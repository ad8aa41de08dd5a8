/*
 * Creates a project from a sheet image and checks what lands on disk: a folder under the holo
 * projects folder holding projectDescr.json, slides.json with one sheet, and a copy of the image
 * that the reloaded slide container points at.
 */
using System.IO;
using System.Linq;
using CaldaDor.DataModel;
using Newtonsoft.Json.Linq;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Xunit;
using ZentaFen;

namespace Model;

public class NewProjectTests : AppTest
{
    [Fact]
    public void NewProjectFromAnImageMakesTheProjectFolder()
    {
        // The main thread helper exists before newProject is called, and the three frames after
        // the call let its work finish before the files are read.
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        var image = new FileX(Path.Combine(dataPath, "plan.jpg"));
        File.WriteAllBytes(image.path, new Texture2D(40, 20).EncodeToJPG());

        Project project;
        SlideContainer sc;
        TourManager.newProject(image, out project, out sc);
        Frames(3);

        var folder = project.getProjectFolder();
        Assert.Equal(LoadProjectExtension.getHoloProjectsFolder().getChild(project.projectFileName), folder);
        Assert.Equal(project.name, (string)JObject.Parse(folder.getChild("projectDescr.json").readAllText())["name"]);
        var sheet = (JObject)JObject.Parse(folder.getChild("slides.json").readAllText())["slides"].Single();
        Assert.Equal("Master Sheet", (string)sheet["slideName"]);
        var copy = new FileX((string)sheet["floorplanDetails"]["localPathToFloorplanImg"]["path"]);
        // The sheet image must be a copy inside the project folder, with the same bytes as the
        // source.
        Assert.StartsWith(folder.path + "/", copy.path);
        Assert.Equal(File.ReadAllBytes(image.path), copy.readAllBytes());

        // Clearing the cached container makes getSlideContainer read slides.json again, so the
        // check covers the saved path rather than the one in memory.
        project._jwSlideContainer = null;
        Assert.Equal(copy, project.getSlideContainer().getFloorplanSlides()[0].floorplanDetails.localPathToFloorplanImg);
    }
}
