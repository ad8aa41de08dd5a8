/*
 * Creates a new project from a placeholder photo and adds three 360 slides to its first floorplan
 * slide, each with a photo sphere and a floorplan hotspot. It starts the processing queue for each
 * slide that still lacks slices and has local photos. After that, the slide container's status
 * update callback marks the project as uploading, gets the logged-in user through a main screen,
 * uploads the project and opens its share URL. getMainScreen finds or creates a GameObject named
 * MainScreen and makes sure it has a SimpleUiScreen.
 */
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;
using CaldaDor.TestScripts;
using System.Collections.Generic;
using RenraVo.SimpleUi;

namespace GalroLia.TestScripts
{
    class SimulationProcessUploadTest : MonoBehaviour {
        private void OnEnable() {
            // instantiate MainThread for invokeAsync usage
            MainThread.getInstance ();
        }

        private void Start () {
            var proj = new Project();
            var slideJson = new SlideContainer();
            // newProject fills proj and slideJson through out parameters, replacing the instances
            // created on the two lines above.
            TourManager.newProject(ReplaceHelper.getPlaceholderPhotoFile_1x1(), out proj, out slideJson);

            proj.accessLevel = "unlisted";
            proj.name = "Simulation test";

            // Index 0 requires newProject to have created at least one floorplan slide. The
            // hotspot list is replaced with an empty one, so the only hotspots are the three added
            // below.
            Slide floorplanSlide = slideJson.getFloorplanSlides()[0];
            floorplanSlide.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();

            Slide slide = new Slide(slideJson);
            slide.setDefault360SlideAttributes();
            // Each slide gets a photo sphere in the project folder, then a floorplan item pointing
            // at it, before it is added to the floorplan slide.
            slide.addRelatedPhoto(DummyDataModel.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));
            slide.markerV3.setDefaultMarkerV3Attributes();
            floorplanSlide.floorplanDetails.hotspotsV2.Add(DummyDataModel.getFloorplanItem(slide));
            
            floorplanSlide.addSlide(slide);
              // Processing starts for each slide right after it is added, so the first slide's
              // tasks may already be running while the second and third are set up.
              startProcessingQueueIfNeeded(proj, slideJson, slide);

            //start second
            var slide2 = new Slide(slideJson);
            slide2.setDefault360SlideAttributes();
            slide2.addRelatedPhoto(DummyDataModel.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));
            slide2.markerV3.setDefaultMarkerV3Attributes();
            floorplanSlide.floorplanDetails.hotspotsV2.Add(DummyDataModel.getFloorplanItem(slide2));
            floorplanSlide.addSlide(slide2);
            startProcessingQueueIfNeeded(proj, slideJson, slide2);
            
            //third slide
            var slide3 = new Slide(slideJson);
            slide3.setDefault360SlideAttributes();
            slide3.addRelatedPhoto(DummyDataModel.getPhotoSphere(proj.getProjectFolder(), ReplaceHelper.getPlaceholderPhotoFile_4x2()));
            slide3.markerV3.setDefaultMarkerV3Attributes();
            floorplanSlide.floorplanDetails.hotspotsV2.Add(DummyDataModel.getFloorplanItem(slide3));
            floorplanSlide.addSlide(slide3);
              startProcessingQueueIfNeeded(proj, slideJson, slide3);

            // Upload starts only after updateStatus invokes its callback and a logged-in user is
            // returned. The share URL opens only after the upload callback delivers the uploaded
            // project.
            slideJson.updateStatus (proj, a => {
                HoloManagerExtensions.setStatus (proj, HoloStatus.TOUR_STATUS_UPLOADING);

                UserManager.Instance.getLoggedInUser (getMainScreen(), u => {
                    UploadHoloV3.startUploadingJWProject(proj, uploadedProj => {
                        Application.OpenURL(uploadedProj.getShareUrlForHolo());

                        Debug.LogError("Done Testing");
                    });
                });
            });
        }

        private static void startProcessingQueueIfNeeded (Project proj, SlideContainer slideContainer, Slide slide) {
            // Slicing is queued only when the slide is missing slices and has at least one local
            // photo; otherwise the call does nothing. For each qualifying slide, start is called
            // on the same shared queue.
            if (!slide.hasAllSlicesCreated () && slide.hasOneOrMoreLocalPhotos ()) {
                Debug.Log ("start processing img");

                var pq = HoloUploadHelper.instance ().getProcessingQueue ();
                slide.markerV3.addSlicingTasksIfNeeded (pq);
                pq.start();
            }
        }

        public static SimpleUiScreen getMainScreen () {
            GameObject go = Singleton.aEx_GetOrAddGOSingleton ("MainScreen");
            return go.aEx_GetOrAddComponent<SimpleUiScreen> ();
        }
    }
}
