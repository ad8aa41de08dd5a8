/*
 * Checks a three-way merge of a project record and a slide container. Copies of one base are
 * edited on a local and an online side, then merged into the local side through one MergeManager
 * that collects the conflicts of both merges. A field changed only online is taken without asking.
 * A field changed on both sides becomes a conflict that describes each side. Choosing the online
 * version writes that value into the local object.
 */
using System.Linq;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using Xunit;

namespace Model;

public class MergeTests : AppTest
{
    /// <summary>
    /// A JSON write and read, so each side and the base can be edited without affecting the others.
    /// </summary>
    static T Copy<T>(T o) => IO.newDefaultJsonReader().Read<T>(IO.newDefaultJsonWriter().Write(o));

    [Fact]
    public void ProjectAndSlideContainerMergeReportTheConflictsAndTakeTheOnlineValues()
    {
        var sc = new SlideContainer { settings = new Settings() };
        var sheet = sc.addSlide(new Slide(sc));
        sheet.setDefaultFloorplanSlideAttributes("Sheet");
        var room = sheet.addSlide(new Slide(sc));
        room.setDefault360SlideAttributes();
        room.slideName = "Room";
        room.setPositionOnFp(new Float4(0.1f, 0.2f, 0, 0));
        var baseProject = new Project { name = "Site", description = "old", thumbnailUrl = "a.jpg" };
        // Both sides come from the same base, so the room keeps its sId and getSlideForId finds it
        // in each copy.
        SlideContainer local = Copy(sc), online = Copy(sc);
        Project localProject = Copy(baseProject), onlineProject = Copy(baseProject);
        localProject.name = "North yard";
        onlineProject.name = "South hall";
        onlineProject.description = "new";
        localProject.thumbnailUrl = "b.jpg";
        // Changed on both sides, one to null: still a conflict, and its online text shows an empty
        // value.
        onlineProject.thumbnailUrl = null;
        local.getSlideForId(room.sId).slideName = "Kitchen";
        online.getSlideForId(room.sId).slideName = "Bath";
        // Changed only online, so the merge takes 0.7 with no conflict.
        online.getSlideForId(room.sId).getFloorplanItem().x = 0.7f;
        online.settings.unitSystem = "imperial";

        // One manager for both merges: the project's conflicts come before the slide's, in the
        // order the assertions fix.
        var m = new MergeManager();
        localProject.merge(baseProject, onlineProject, m);
        local.merge(Copy(sc), online, m);

        var conflicts = m.getAllMergeConflicts();
        Assert.Equal(new[] { "New Thumbnail: b.jpg", "New Name: North yard", "New slide name: Kitchen" }, conflicts.Select(c => c.localInfoText));
        Assert.Equal(new[] { "New Thumbnail: ", "New Name: South hall", "New slide name: Bath" }, conflicts.Select(c => c.onlineInfoText));
        Assert.Equal("new", localProject.description);
        Assert.Equal(0.7f, local.getSlideForId(room.sId).getFloorplanItem().x);
        Assert.Equal("imperial", local.settings.unitSystem);
        foreach (var c in conflicts) c.useOnlineVersion();
        Assert.Equal("South hall", localProject.name);
        Assert.Null(localProject.thumbnailUrl);
        Assert.Equal("Bath", local.getSlideForId(room.sId).slideName);
    }
}
