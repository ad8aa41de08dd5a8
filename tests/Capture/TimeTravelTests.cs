/*
 * Checks who may start a time-travel capture on a project with one photographed waypoint. A
 * construction-role user gets a dated child scene under the waypoint. A basic-role user gets the
 * upgrade offer, even after uploading the project with a collab type and role set on the client
 * copy. ProjectWithAWaypoint builds the project, resets the engine and device list, restarts the
 * app and logs in with the given role, so both tests begin on the list with one saved project.
 */
using System;
using System.IO;
using System.Linq;
using CaldaDor;
using UnityEngine;
using UnityStub;
using Xunit;

namespace Capture;

public class TimeTravelTests : CaptureTest
{
    // A project with one photographed waypoint, then the app started again on its list, logged in.
    string ProjectWithAWaypoint(string role)
    {
        NewProjectOnSheetScreen();
        TapSheet(0);
        Click("[25179]");
        UnityStub.Engine.Reset();
        ResetDeviceList();
        StartApp();
        WaitFor("New Project");
        LogIn("pro@example.com", role);
        return ((CaldaDor.DataModel.Project)ZentaFen.ProjectStatusManager.getTours().Single().first).name;
    }

    [Fact]
    public void NewTimetravelOnAPaidPlanCapturesAChildSlideUnderTheWaypointNamedWithTheDate()
    {
        var project = ProjectWithAWaypoint("user_role_construction");
        Click(project);
        Click("NEW TIMETRAVEL");
        // The wait covers the sheet, the waypoint's created object and its collider, because the
        // tap below is aimed at that object's screen position.
        Assert.True(RunUntil(() => Sheet() != null && Plan.slideNodes.Single().createdSlideObject != null && Plan.slideNodes.Single().createdSlideObject.GetComponent<Collider>() != null));
        var wp = Plan.slideNodes.Single();
        Pointer.TapAt(OnScreen(wp.createdSlideObject));
        // A single child slide that has a local photo shows that the tap captured a new scene
        // under the waypoint; the screen text is the failure message.
        Assert.True(RunUntil(() => wp.slideNodes.Count == 1 && wp.slideNodes[0].hasOneOrMoreLocalPhotos()), Screen());
        // The expected name is the scene name followed by today's UTC date: abbreviated month with
        // a dot, two-digit day and four-digit year.
        Assert.Equal("1. Scene (" + DateTime.UtcNow.ToString("MMM. dd, yyyy") + ")", wp.slideNodes[0].slideName);
    }

    // Also after an upload of the project with a collab plan's role and type written in by the client: the server keeps its own.
    [Fact]
    public void TheBasicPlanGetsTheUpgradeOfferInstead()
    {
        var project = ProjectWithAWaypoint("user_role_basic");
        var p = ZentaFen.ProjectStatusManager.getTours().Single().first;
        // The collab type and the fm role are written on the client copy before the upload; the
        // upgrade offer after syncing shows they did not unlock the feature.
        p.projectType = CaldaDor.DataModel.Project.TYPE_COLLAB;
        p.featureRoles = new System.Collections.Generic.List<string> { "user_role_fm" };
        Click(project);
        Click("UPLOAD PROJECT");
        Click("Public");
        Click("UPLOAD");
        // The upload goes through the server, so the wait is raised to 60 seconds, and on failure
        // the status and screen are reported.
        Assert.True(RunUntil(() => p.status == CaldaDor.DataModel.HoloStatus.Synced, 60), p.status + "\n" + Screen());
        Click(project);
        Click("NEW TIMETRAVEL");
        WaitFor("UPGRADE NOW");
        // No sheet opens, so the time-travel capture never started.
        Assert.Null(Sheet());
    }
}
