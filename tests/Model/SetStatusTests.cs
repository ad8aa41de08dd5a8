/*
 * Checks that setStatus writes the new status into projectDescr.json and broadcasts the project
 * with a message on the "Update project status" event. It also checks that setStatusToUploadError
 * writes UPLOAD_FAILURE and broadcasts the given text as the message.
 */
using CaldaDor.DataModel;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

namespace Model;

public class SetStatusTests : AppTest
{
    [Fact]
    public void SetStatusSavesTheProjectAndBroadcastsTheNewStatus()
    {
        RenraVo.SimpleUi.Util.MainThread.getInstance();
        string heard = null;
        // The handler overwrites heard on every broadcast, so each assertion sees only the latest
        // message.
        EventBus.AddEventListener<Project, string>(new GameObject("listener"), "Update project status", (p, msg) => heard = p.name + ": " + msg);
        var project = new Project { name = "Site", projectFileName = "SiteTour", status = HoloStatus.TOUR_STATUS_INIT };

        project.setStatus(HoloStatus.PENDING_UPLOAD);
        Frames(3);

        Assert.Equal("PENDING_UPLOAD", (string)JObject.Parse(project.getProjectDescrJsonFile().readAllText())["status"]);
        Assert.Equal("Site: Pending upload...", heard);

        project.setStatusToUploadError("No network");
        Frames(3);
        Assert.Equal("UPLOAD_FAILURE", (string)JObject.Parse(project.getProjectDescrJsonFile().readAllText())["status"]);
        Assert.Equal("Site: No network", heard);
    }
}
