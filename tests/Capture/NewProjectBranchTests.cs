/*
 * Covers the ways a new project gets its sheet: several picked files, a webcam photo, the no-sheet
 * choice, or a PDF or PNG that is sent in as an intent or picked. Each test checks what lands in
 * the single project's floorplans folder, mostly that the stored sheet is a JPEG.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStub;
using Xunit;
using ZentaFen;

namespace Capture;

public class NewProjectBranchTests : CaptureTest
{
    /// <summary>
    /// Single() fails unless exactly one project folder exists; the method returns every file under
    /// that folder's floorplans folder, at any depth.
    /// </summary>
    static string[] SheetFiles() => Directory.GetFiles(Path.Combine(Directory.GetDirectories(LoadProjectExtension.getHoloProjectsFolder().path).Single(), "floorplans"), "*", SearchOption.AllDirectories);

    [Fact]
    public void SeveralPickedFilesMakeOneProjectWithSeveralSheets()
    {
        Png("plan1.png", 80, 40);
        Pdf(Path.Combine(dataPath, "plan2.PDF"));
        StartOnProjectList();
        Click("New Project");
        Click("Pick a file");
        var l = UiTree.List();
        // In the tree each file's toggle comes right after its name, so this ticks the toggles
        // that follow the plan1 and plan2 rows.
        foreach (var t in l.Where((n, i) => n.Kind == UiKind.Toggle && UiTree.Describe(l[i - 1]).StartsWith("plan")).ToList()) Pointer.Click(t.GameObject);
        Click("Select");
        Assert.True(RunUntil(() => Sheet() != null));
        Assert.Contains("plan1.png | *plan2", Screen());
        // Exactly one stored sheet starts with the JPEG start-of-image bytes FF D8.
        Assert.Equal(1, SheetFiles().Count(f => File.ReadAllBytes(f).Take(2).SequenceEqual(new byte[] { 0xFF, 0xD8 })));
    }

    [Theory]
    [InlineData("Take photo of your sheet")]
    [InlineData("I don't have a sheet")]
    public void APhotoOfTheSheetOrTheGridlineMakesTheProject(string choice)
    {
        Environment.SetEnvironmentVariable("STUB_WEBCAM_IMAGE", Png("webcam.png", 64, 48));
        StartOnProjectList();
        Click("New Project");
        Click(choice);
        if (choice.StartsWith("Take")) Click("TAKE PHOTO");
        WaitFor("Please choose your HDR setting");
        var sheet = new Texture2D(2, 2);
        sheet.LoadImage(File.ReadAllBytes(SheetFiles().Single()));
        // Only the photo path keeps the 64 by 48 webcam image as the sheet.
        Assert.Equal(choice.StartsWith("Take"), sheet.width == 64 && sheet.height == 48);
        Click("OK");
        Click("OK");
        Assert.True(RunUntil(() => Sheet() != null));
        TapSheet(0);
    }

    [Theory]
    [InlineData("pdf", true)]
    [InlineData("png", true)]
    [InlineData("pdf", false)]
    public void APdfOrPngSentToTheAppOrAPickedPdfIsPreviewedAsJpg(string ext, bool sent)
    {
        var file = Path.Combine(dataPath, "sent." + ext);
        if (ext == "png") Png("sent.png", 5000, 20);
        else Pdf(file);
        StartOnProjectList();
        Click("New Project");
        WaitFor("Choose A Sheet");
        if (sent) Intent("file://" + file);
        else { Click("Pick a file"); Click("sent"); }
        Click("[25179]");
        WaitFor("Please choose your HDR setting");
        var bytes = File.ReadAllBytes(SheetFiles().Single());
        Assert.Equal(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
        // The preview JPEG must not be written next to the source file.
        Assert.False(File.Exists(Path.Combine(dataPath, "sent.jpg")));
    }
}
