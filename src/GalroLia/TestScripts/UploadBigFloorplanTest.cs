/*
 * Builds a local public project with five floorplan slides, queues upload tasks for every slide in
 * its slide container on the shared upload queue, and logs when the last task finishes. The server
 * asset list starts empty and is passed to the task creation.
 */
using System.Collections.Generic;
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;


namespace GalroLia.TestScripts
{
    public class UploadBigFloorplanTest : MonoBehaviour {
        public void Start () {
            SlideContainer slideContainer = new SlideContainer ();
            slideContainer.premium = new Premium ();
            slideContainer.settings = new Settings ();
            Project project = UploadTestsHelper.createProject (slideContainer);
            for (int i = 0; i < 5; i++) {
                UnitTestsHelper.setupFloorplanSlideWithTTNode (slideContainer, project);
            }

            project.updateJson ();

            project.accessLevel = "public";

            project.status = HoloStatus.TOUR_STATUS_UPLOADING;

            FutureQueue<bool> uploadQueue = HoloUploadHelper.instance ().getUploadQueue ();
            var serverAssets = new List<HoloUpload.ServerAsset> ();

            HoloUploadLogicV2.createAllUploadingTasks (TourManager.getSlideContainer (project), project, TourManager.getSlideContainer (project).slides, uploadQueue, serverAssets);

            // The finish callback is assigned after the tasks are created but before start, so it
            // is set before the queue runs.
            uploadQueue.OnFinishedLastTask = () => {
                Debug.Log ("OnFinishedLastTask is called");

                Debug.Log ("Done with the test");
            };

            uploadQueue.start ();
        }
    }
}
