/*
 * Builds a public project with the simple project setup from UnitTestsHelper, updates its slide
 * container status and starts uploading it. The upload callback logs completion and opens the
 * uploaded project's share URL with Application.OpenURL.
 */
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using System.Collections.Generic;
using GalroLia.TestScripts.Util;

public class UploadGear360SimpleTest : MonoBehaviour {

    private void Start()
    {
        SlideContainer slideContainer = new SlideContainer ();
        slideContainer.premium = new Premium ();
        Project project = UploadTestsHelper.createProject (slideContainer);
        project.name = "Simple Gear360 Test";

        UnitTestsHelper.setupGear360SimpleProject(slideContainer, project);

        TourManager.getSlideContainer(project).updateStatus(project, null);

        project.accessLevel = "public";
        project.status = HoloStatus.TOUR_STATUS_UPLOADING;

        FutureQueue<bool> uploadQueue = HoloUploadHelper.instance ().getUploadQueue ();
        var serverAssets = new List<HoloUpload.ServerAsset> ();

         // startUploadingJWProject drives the upload; its callback receives the uploaded project
         // whose share URL is opened.
         project.startUploadingJWProject(proj => {
             Debug.Log ("#### OnFinishedLastTask is called ####");
             Debug.Log ("#### Done with the test ####");

             Application.OpenURL(proj.getShareUrlForHolo());
         });
    }

}
