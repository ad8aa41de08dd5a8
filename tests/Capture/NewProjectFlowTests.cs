/*
 * Takes one new project from a picked PNG through the preview, where the sheet is renamed and
 * rotated, to the HDR step. It then checks on disk that the project description exists, that
 * slides.json holds the new name and that the stored sheet is turned.
 */
using System.IO;
using System.Linq;
using UnityStub;
using Xunit;
using ZentaFen;

namespace Capture;

public class NewProjectFlowTests : CaptureTest
{
    [Fact]
    public void PickedSheetRenamedAndRotatedInThePreviewMakesTheProjectThenTheCameraConnects()
    {
        Png("plan1.png", 80, 40);
        StartOnProjectList();
        Click("New Project");
        Click("Pick a file");
        Click("plan1");
        WaitFor("plan1.png");
        Click("[25359]");
        Assert.True(Pointer.Type(Node("plan1.png").GameObject, "Ground floor"));
        Click("[rotate90degree]");
        Click("[25179]");
        WaitFor("Please choose your HDR setting");

        var folder = Directory.GetDirectories(LoadProjectExtension.getHoloProjectsFolder().path).Single();
        Assert.True(File.Exists(Path.Combine(folder, "projectDescr.json")));
        Assert.Contains("\"slideName\":\"Ground floor\"", File.ReadAllText(Path.Combine(folder, "slides.json")));
        var sheet = Directory.GetFiles(Path.Combine(folder, "floorplans"), "*", SearchOption.AllDirectories).Single();
        var tex = new UnityEngine.Texture2D(2, 2);
        tex.LoadImage(File.ReadAllBytes(sheet));
        // The 80 by 40 image, turned a quarter turn, is stored 40 wide and 80 high.
        Assert.Equal((40, 80), (tex.width, tex.height));
    }
}
