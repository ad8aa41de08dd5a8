/*
 * Builds a public project with two floorplan slides and queues processing for the first node of
 * each floorplan slide. It then appends one task that updates the status and alters the slide
 * container through manipulateSlideContainer. That task's completion callback starts the upload,
 * so the upload runs against the altered container. The final log lines come from the upload
 * callback.
 */
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;

namespace GalroLia.TestScripts
{
    public class UploadCorruptedSlideJsonTest : MonoBehaviour {
        /// <summary>
        /// Number of floorplan slides created; with 2, two first nodes are processed.
        /// </summary>
        private int MAX_SLIDE_SUM = 2;

        public void Start () {
            SlideContainer slideContainer = new SlideContainer ();
            slideContainer.premium = new Premium ();

            Project project = UploadTestsHelper.createProject (slideContainer);
            project.name = "Corrupted SlideJson Test";

            for (int i = 0; i < MAX_SLIDE_SUM; i++) {
                UnitTestsHelper.setupFloorplanSlideWithTTNode (slideContainer, project);
            }

            // updateStatus with a null callback runs here, before processing, and again inside the
            // final task.
            TourManager.getSlideContainer (project).updateStatus (project, null);

            project.accessLevel = "public";
            project.status = HoloStatus.TOUR_STATUS_UPLOADING;

            var slideToProcess = new List<Slide>();
            TourManager.getSlideContainer (project).getFloorplanSlides().ForEach(fpSlide => {
                // First() throws if a floorplan slide has no nodes.
                slideToProcess.Add(fpSlide.slideNodes.First());
            });



            FutureQueue<bool> processingQueue = HoloUploadHelper.instance ().getProcessingQueue ();
            FutureQueue<bool> uploadQueue = HoloUploadHelper.instance ().getUploadQueue ();
            var serverAssets = new List<HoloUpload.ServerAsset> ();

            HoloUploadLogicV2.createAllProcessingTasks (TourManager.getSlideContainer (project), slideToProcess, processingQueue);

            // start is called on the value addTask returns. The added task returns true, and its
            // callback starts the upload.
            processingQueue.addTask (() => {
                // only edit slideContainer to make the slideJson corrupt
                TourManager.getSlideContainer (project).updateStatus (project, null);
                UnitTestsHelper.manipulateSlideContainer (slideContainer);
                return true;
            }, a => {
                project.startUploadingJWProject (b => {
                    Debug.Log ("#### OnFinishedLastTask is called ####");
                    Debug.Log ("#### Done with the test ####");
                });
            }).start ();
        }
    }
}
