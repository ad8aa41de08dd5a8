/*
 * Merges several slide containers into one main container and saves the result. Start loads
 * slides.json from the first child folder of MainProj and collects every slides.json below
 * ToBeMerged. It then merges each collected container in turn into the same main container, using
 * its first slide, and writes the result to result/slides.json. The static helper takes only the
 * first floorplan slide of each container. It passes the main floorplan's first distance as the
 * threshold, then appends any slide nodes that remain unmatched.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaDor.DataModel;
using CaldaDor.UI;
using GalroLia.TestScripts;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

using static GalroLia.TestScripts.Util.MergeTestsHelper;

namespace UcJW_Android.testscripts.PreCompileOnly
{
    public class IxmeFen0405_Merger : MonoBehaviour
    {

        private const string mainProj = "MainProj";
        private const string toBeMerged = "ToBeMerged";
        /// <summary>
        /// Accumulates every merge in turn, so each later container is merged against the result of
        /// the earlier ones.
        /// </summary>
        private SlideContainer mainSlideContainer;
        private List<SlideContainer> slideContainersToBeMerged;

        private void OnEnable()
        {
            MainThread.getInstance();
        }

        // Use this for initialization
        void Start()
        {
            var assetRoot = UploadTestsHelper.getFolderContainingAllTestAssets();

            var mainFolder = new FileX(assetRoot, "/IxmeFen_0405/" + mainProj);
            var listingsToMergeIn = new FileX(assetRoot, "/IxmeFen_0405/" + toBeMerged);
            var resultFolder = new FileX(assetRoot, "/IxmeFen_0405/result").createDirIfNeeded();

            // load slidecontainer base
            var mainSlidesJson = mainFolder.getChildren()[0].getChildren().Find(x => x.getFileName().Equals("slides.json"));
            // Requires MainProj to have at least one child folder containing slides.json; if none
            // matches, mainSlidesJson is null.
            this.mainSlideContainer = mainSlidesJson.loadJsonFile<SlideContainer>();

            // load slidecontainers to be merged
            slideContainersToBeMerged = new List<SlideContainer>();
            // The list is passed in and filled in place with containers loaded from files named
            // slides.json beneath ToBeMerged.
            listingsToMergeIn.getAllSlidesJsonInChildren(slideContainersToBeMerged, "slides.json");

            // merge
            var fpSlide_MainSlide = mainSlideContainer.slides[0];
            slideContainersToBeMerged.ForEach(sc =>
            {
                mergeSlideContainerFirstFloorplanOnly(mainSlideContainer, fpSlide_MainSlide, sc, "median");
            });

            // save
            var mergedJson = new FileX(resultFolder, "slides.json");
            IO.saveToJsonFile(mainSlideContainer, mergedJson);
            Debug.LogError("DONE");
        }

        private static void mergeSlideContainerFirstFloorplanOnly(SlideContainer mainSlideContainer, Slide fpSlide_MainSlide,
            SlideContainer slideContainerToMerge, string distMethod)
        {
            // Only the first floorplan slide of the incoming container is merged; any further
            // floorplan slides are ignored.
            var fpSlideToMerge = slideContainerToMerge.getFloorplanSlides()[0];
            Debug.Log("floorplan to merge: " + fpSlideToMerge.floorplanDetails.hotspotsV2.Count);

            // Element 0 becomes the threshold given to mergeEachWPFoundV2; it is the smallest
            // distance only if getAllDistancesOnFloorplan returns them in ascending order.
            float minDist = fpSlide_MainSlide.getAllDistancesOnFloorplan()[0];
            var maxDist = fpSlide_MainSlide.getAllDistancesOnFloorplan()[fpSlide_MainSlide.getAllDistancesOnFloorplan().Count -1];
            var median = fpSlide_MainSlide.getAllDistancesOnFloorplan().getMedian();
            // Median and average are only logged; the merge itself uses minDist.
            var activeDistMethod = median;
           var average = fpSlide_MainSlide.getAllDistancesOnFloorplan().Average(f => f);
            
            Debug.Log("activeDistMethod: " + activeDistMethod + ",average: "+average + " ,min: " + minDist);

            mainSlideContainer.mergeEachWPFoundV2(slideContainerToMerge, fpSlideToMerge, fpSlide_MainSlide, minDist);

            // Slide nodes still on the incoming floorplan after the merge are leftovers, which
            // addLeftOverWPsV2 attaches to the main floorplan slide.
            if (fpSlideToMerge.slideNodes != null && fpSlideToMerge.slideNodes.Count > 0)
            {
                Debug.LogError("<<<<<<<<<<<< slideToMerge left: " + fpSlideToMerge.slideNodes.Count);
                fpSlideToMerge.addLeftOverWPsV2(fpSlide_MainSlide);
            }
        }
    }
}
