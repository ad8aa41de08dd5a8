/*
 * Builds a local project with five floorplan slides and queues processing tasks for the first node
 * of each slide on the shared processing queue. The slide container is saved to its unzipped JSON
 * file as each task starts and once more when the queue finishes. All of this runs inside
 * MainThread.InvokeAsync. On finish, it walks each processed slide and logs an error for any slide
 * whose markerV3 has no slices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks.Schedulers;
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;
using CaldaDor.TestScripts;

namespace GalroLia.TestScripts {
    public class ProcessingQueueTest : MonoBehaviour {
        public void Start () {
            MainThread.InvokeAsync (() => {
                SlideContainer slideContainer = new SlideContainer ();
                slideContainer.premium = new Premium ();
                slideContainer.settings = new Settings ();
                Project project = UploadTestsHelper.createProject (slideContainer);

                // Five iterations add five floorplan slides, each with a node, to the same
                // container and project.
                for (int i = 0; i < 5; i++) {
                    UnitTestsHelper.setupFloorplanSlideWithTTNode (slideContainer, project);
                }

                project.updateJson ();

                project.accessLevel = "public";
                project.status = HoloStatus.TOUR_STATUS_UPLOADING;

                FutureQueue<bool> processingQueue = HoloUploadHelper.instance ().getProcessingQueue ();
                List<Slide> slidesToSlice = new List<Slide> ();
                // First() takes each slide's first node, so a slide with no nodes would throw
                // InvalidOperationException here.
                TourManager.getSlideContainer (project).slides.ForEach (s => {
                    slidesToSlice.Add (s.slideNodes.First ());
                });

                var processingQueueOnSlideProcessed = new Action (() => {
                    IO.saveToJsonFile (slideContainer, project.getSlideContainerFileUnzipped ());
                });

                HoloUploadLogicV2.createAllProcessingTasks (slideContainer, slidesToSlice, processingQueue);
                // Both callbacks are assigned after the tasks are created but before start, so
                // they are in place before any task runs.
                processingQueue.onStartingNextTask = processingQueueOnSlideProcessed;
                processingQueue.OnFinishedLastTask = () => {
                    processingQueueOnSlideProcessed ();
                    Debug.Log ("Starting OnFinishedLastTask");
                    slidesToSlice.ForEach (slide => {
                        // Null or empty slices are logged as an error for that slide; for
                        // non-empty slices, the walk over each slice's local sources does nothing
                        // per source.
                        if (slide.markerV3.slices.isNullOrEmpty () == false) {
                            slide.markerV3.slices.ForEach (slice => {
                                slice.localSources.ForEach (sl_lsrc => {
                                });
                            });
                        } else {
                            Debug.LogError ("slide.markerV3 slices == null");
                        }
                    });

                    Debug.LogError ("DONE OnFinishedLastTask Processing Queue");
                };

                processingQueue.start ();
            });
        }
    }
}
