using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using System.Linq;
using GalroLia.TestScripts.Util;
using UnityEngine;


/// <summary>
/// Merges waypoints from several slide containers into one main container by matching each main
/// hotspot to its nearest waypoints on the floorplan being merged.
/// </summary>
public static class MergingHelperExtensions
{
    /// <summary>
    /// sort it and merge
    /// </summary>
    /// <param name="slideContainer"></param>
    /// <param name="slideContainers"></param>
    /// <param name="distMethod"></param>
    public static void startMergingProject(this SlideContainer slideContainer, List<SlideContainer> slideContainers, string distMethod)
    {
        /* sort slideContainers by created date. (older first)*/
        slideContainers.Sort(compareSlide);

        /* starting merge */
        slideContainers.ForEach(sc =>
        {
            slideContainer.mergeSlideContainerWithSameFloorplan(sc, distMethod);
        });
    }

    /// <summary>
    /// merging all floorplan slide from slideContainerToMerge and groudningObjects have the same filename
    /// </summary>
    /// <param name="mainSlideContainer"></param>
    /// <param name="slideContainerToMerge"></param>
    /// <param name="distMethod"></param>
    public static void mergeSlideContainerWithSameMultiFloorplans(
        this SlideContainer mainSlideContainer, SlideContainer slideContainerToMerge, string distMethod)
    {
        var floorplanSlidesToMerge = slideContainerToMerge.getFloorplanSlides();

        //remember the parent floorplan
        List<Slide> parentSlides = new List<Slide>();

        floorplanSlidesToMerge.ForEach(slide =>
        {
            var floorplanFilename = slide.slideName;
            Debug.Log("slideName: " + floorplanFilename + ", parent: " + slide.parent);
            // First() throws InvalidOperationException when the main container has no floorplan
            // slide with the same slideName, so every floorplan being merged needs a match by
            // name.
            parentSlides.Add(mainSlideContainer.getFloorplanSlides().Where(s => s.slideName == floorplanFilename).First());
        });


        //merging
        for (int i = 0; i < mainSlideContainer.slides.Count; i++)
        {
            var slide = mainSlideContainer.slides[i];
            //comparing floorplan by using its name and classname
            for (int j = 0; j < floorplanSlidesToMerge.Count; j++)
            {
                var floorplanSlide = floorplanSlidesToMerge[j];

                if (slide.slideName == floorplanSlide.slideName)
                {
                    Debug.Log("floorplan to merge: " + floorplanSlide.floorplanDetails.hotspotsV2.Count);

                    // Element 0 and the last element are used as min and max, and an empty
                    // distance list throws ArgumentOutOfRangeException here.
                    var minimumDist = slide.getAllDistancesOnFloorplan()[0];
                    var maxDist = slide.getAllDistancesOnFloorplan()[slide.getAllDistancesOnFloorplan().Count - 1];
                    var medianDist = slide.getAllDistancesOnFloorplan().getMedian();
                    var average = slide.getAllDistancesOnFloorplan().Average();
                    var activeDistMethod = getActiveDistMethod(distMethod, minimumDist, maxDist, medianDist);

                    Debug.Log(string.Format("activeDistMethod: {0},average: {1} ,min: {2}", activeDistMethod, average, minimumDist));
                    // The distance that distMethod picks is the radius given to the
                    // nearest-neighbour search.
                    mergeEachWPFoundV2(mainSlideContainer, slideContainerToMerge, floorplanSlide, slide, activeDistMethod);

                    /* make sure all WP imported, if not then seek all left overs*/
                    if (floorplanSlide.slideNodes != null && floorplanSlide.slideNodes.Count > 0)
                    {
                        Debug.LogError("<<<<<<<<<<<< slideToMerge left: " + floorplanSlide.slideNodes.Count);
                        addLeftOverWPsV2(floorplanSlide, slide);
                    }

                }
            }
        }

        /* save changes*/
        var str = string.Concat(UploadTestsHelper.getFolderContainingAllTestAssets(), "/TT_sampleclient");
        var mergingFolder = new FileX(str, isDir: true);
        // The output path is fixed, so each call overwrites manipulated_avg.json in
        // TT_sampleclient.
        var manipulated = new FileX(mergingFolder, "manipulated_avg.json", isDir: true);
        IO.saveToJsonFile(mainSlideContainer, manipulated);
    }
    /// <summary>
    /// Merges only the first floorplan slide of slideContainerToMerge. It returns without changes
    /// when there is none, when that slide is not a floorplan, or when its floorplanDetails is
    /// null.
    /// </summary>
    private static void mergeSlideContainerWithSameFloorplan(
            this SlideContainer mainSlideContainer, SlideContainer slideContainerToMerge, string distMethod)
    {

        var floorplanSlidesToMerge = slideContainerToMerge.getFloorplanSlides();

        if (floorplanSlidesToMerge.isNullOrEmpty())
        {
            return;
        }

        if (floorplanSlidesToMerge.Count > 1)
        {
            Debug.LogError("more than 1 floorplan slide found, will only merge the first floorplan slide found");
        }

        var floorplanToMerge = floorplanSlidesToMerge[0];

        if (!floorplanToMerge.isFloorplanSlide() || floorplanToMerge.floorplanDetails == null)
        {
            return;
        }

        // A main container with no slides takes the whole first floorplan slide of the other
        // container, with no waypoint matching.
        if (mainSlideContainer.slides.isNullOrEmpty())
        {
            mainSlideContainer.slides = new List<Slide>();
            /* merge the whole float the holder */
            mainSlideContainer.slides.Add(slideContainerToMerge.getFloorplanSlides()[0]);
            return;
        }

        // This check only logs. slides[0] must exist here, and it is not necessarily the same
        // slide as floorplanToMerge.
        if (slideContainerToMerge.slides[0].slideNodes.isNullOrEmpty())
        {
            Debug.LogError(">>>>>>>> slideToMerge: " + slideContainerToMerge.slides.Count);
        }
        else
        {
            Debug.Log(">>>>>>>> slideToMerge.slideNodes: " + slideContainerToMerge.slides[0].slideNodes.Count);

        }

        Slide mainFloorplan = mainSlideContainer.slides[0];
        // The minimum and median come from the floorplan being merged, while the maximum comes
        // from the main floorplan.
        var minimumDist = floorplanToMerge.getAllDistancesOnFloorplan()[0];
        var maxDistOnTheMainPlan = mainFloorplan.getAllDistancesOnFloorplan()[mainFloorplan.getAllDistancesOnFloorplan().Count - 1];
        var medianDist = floorplanToMerge.getAllDistancesOnFloorplan().getMedian();

        var activeDistMethod = medianDist;
        activeDistMethod = getActiveDistMethod(distMethod, minimumDist, maxDistOnTheMainPlan, medianDist);

        /* merge slides with the same floorplan*/
        mergeEachWPFoundV2(mainSlideContainer, slideContainerToMerge, floorplanToMerge, mainFloorplan, activeDistMethod);
    }
    /// <summary>
    /// Moves each remaining node whose assets are uploaded (no download link required) and that has
    /// a floorplan item into mainSlide, adding its hotspot as well. Nodes that fail these checks
    /// are only logged. The ForEach runs over fpSlideToMerge.slideNodes, so this list must not
    /// change while it runs.
    /// </summary>
    public static void addLeftOverWPsV2(this Slide fpSlideToMerge, Slide mainSlide)
    {
        fpSlideToMerge.slideNodes.ForEach((notImported) =>
        {
            //note: previous implement using fpSlideToMerge.slideNodes.allAssetsUploaded(false). which would failed because HoloUploadLogicV2.allAssetsUploaded require download links. However, in this stage, no download link was already accquired. So the right implementation should something like that "HoloUploadLogicV2.allAssetsUploaded(notImported, false)"
            if (HoloUploadLogicV2.allAssetsUploaded(notImported, false))
            {
                var fpItem = notImported.getFloorplanItem();
                if (fpItem != null)
                {
                    Debug.Log("found a new wp, will add it to the main list: " + notImported.sId + " name: " + notImported.slideName + " pos: " + fpItem.GetPosition());
                    mainSlide.slideNodes.Add(notImported);
                    mainSlide.floorplanDetails.hotspotsV2.Add(fpItem);
                }
                else
                {
                    Debug.LogError("something's wrong, supposedly imported slide doesn't have a floorplan item");
                }

            }
            else
            {
                Debug.LogError("Last chance:: seems slide " + notImported.sId + " >> " + notImported.slideName + " is corrupted. allAssetsUploade: " + HoloUploadLogicV2.allAssetsUploaded(notImported, false));
            }
        });
    }

    private static void addLeftOverWPs(SlideContainer slideContainerToMerge, Slide mainSlide)
    {
        slideContainerToMerge.slides[0].slideNodes.ForEach((notImported) =>
        {
            //note: previous implement using fpSlideToMerge.slideNodes.allAssetsUploaded(false). which would failed because HoloUploadLogicV2.allAssetsUploaded require download links. However, in this stage, no download link was already accquired. So the right implementation should something like that "HoloUploadLogicV2.allAssetsUploaded(notImported, false)"
            if (HoloUploadLogicV2.allAssetsUploaded(notImported, false))
            {
                var fpItem = notImported.getFloorplanItem();
                if (fpItem != null)
                {
                    Debug.Log("found a new wp, will add it to the main list: " + notImported.sId + " name: " + notImported.slideName + " pos: " + fpItem.GetPosition());
                    // The node is added by looking up its sId in the source container rather than
                    // adding the iterated instance.
                    mainSlide.addSlide(slideContainerToMerge.getSlideForId(notImported.sId));
                    mainSlide.floorplanDetails.hotspotsV2.Add(fpItem);
                }
                else
                {
                    Debug.LogError("something's wrong, supposedly imported slide doesn't have a floorplan item");
                }

            }
            else
            {
                Debug.LogError("Last chance:: seems slide " + notImported.sId + " >> " + notImported.slideName + " is corrupted. allAssetsUploade: " + HoloUploadLogicV2.allAssetsUploaded(notImported, false));
            }
        });
    }
    /** deprecated v1: see mergeEachWPFoundV2 */
    private static void mergeEachWPFoundV1(
        SlideContainer slideContainerToMerge, Slide floorplanToMergeSingleSlide,
        Slide mainSlide, float activeDistMethod)
    {
        // Uses slides[0] of the source container for both the guard and the count, not
        // floorplanToMergeSingleSlide.
        if (slideContainerToMerge.slides[0].slideNodes.isNullOrEmpty())
        {
            return;
        }

        /* traverse through each WP on the main Planpoints, 
                    look for each WP on the main PP, it's nearest wp in phase 14 PP !location!(e.g. 2,3) and bring it to the main list*/
        var validCounter = 0;
        var oldCount = slideContainerToMerge.slides[0].slideNodes.Count;
        mainSlide.slideNodes.ForEach(slideOnMainFloorplan =>
        {

            /* to make sure the wp list is initialized */
            if (slideOnMainFloorplan.slideNodes.isNullOrEmpty())
            {
                slideOnMainFloorplan.slideNodes = new List<Slide>();
            }

            /* for every WPs on the main PP, find its nearest WP in p14 PP */
            var fpItemOnTheMainPlan = slideOnMainFloorplan.getFloorplanItem();
            List<Pair<Slide, float>> nnSlideDist
               = floorplanToMergeSingleSlide.getWaypointsAt(fpItemOnTheMainPlan.GetPosition(), activeDistMethod);
            if (!nnSlideDist.isNullOrEmpty())
            {
                /*bring targeted wp to the main list*/
                var slideForIdInP14 = slideContainerToMerge.getSlideForId(nnSlideDist[0].first.sId);

                if (slideForIdInP14 != null && HoloUploadLogicV2.allAssetsUploaded(slideForIdInP14, false))
                {
                    if (slideForIdInP14.slideName != slideOnMainFloorplan.slideName)
                    {
                        Debug.LogError(slideForIdInP14.slideName + " <> " + slideOnMainFloorplan.slideName + " distance: " + slideOnMainFloorplan.distance(slideForIdInP14) + " threshold set: " + activeDistMethod);
                    }
                    slideOnMainFloorplan.addSlide(slideContainerToMerge.getSlideForId(nnSlideDist[0].first.sId));

                    /* remove the wp from the source floorplan with less wp to speed up the merge process*/
                    var nnFp = nnSlideDist[0].first.getFloorplanItem();
                    // Removing the matched hotspot and slide from the source keeps later main
                    // waypoints from matching the same one.
                    floorplanToMergeSingleSlide.floorplanDetails.hotspotsV2.Remove(nnFp);
                    nnSlideDist[0].first.removeSlideFromHolo();
                    validCounter++;

                }
                else
                {
                    Debug.Log("seems slide: " + slideForIdInP14.sId + " >> " + slideForIdInP14.slideName + " is corrupted");
                }

            }

        });

        var mergedCounter = oldCount - slideContainerToMerge.slides[0].slideNodes.Count;
    }

    //every wp on Fp in p14 -> look on the main map for the nearest wp -> for each wp on main fp-> look for its nearest wp on p14, put it in -> end
    //for each wp on main fp, look for its nearest wp on p14-> if found -> put it in -> for each wp on main fp -> end

    /// <summary>
    /// computation distance between two wp on each floorplan
    /// </summary>
    /// <param name="self"></param>
    /// <param name="otherSLide"></param>
    /// <returns></returns>
    private static float distance(this Slide self, Slide otherSLide)
    {
        // Euclidean distance between the two floorplan item positions. A slide without a floorplan
        // item throws here.
        var mainFpItem = self.getFloorplanItem();
        var otherFpItem = otherSLide.getFloorplanItem();
        Debug.Log("main pos: " + mainFpItem.GetPosition() + " other pos: " + otherFpItem.GetPosition());
        return (mainFpItem.GetPosition() - otherFpItem.GetPosition()).magnitude;
    }
    /// <summary>
    /// merge wps found on the floorplanToMergeSingleSliede to Mainslide
    /// this implement achieve the same as v1 but faster
    /// </summary>
    /// <param name="floorplanToMergeSingleSlide"></param>
    /// <param name="mainSlide"></param>
    public static void mergeEachWPFoundV2(this
           SlideContainer mainSlideContainer,
           SlideContainer slideContainerToMerge, Slide floorplanToMergeSingleSlide,
           Slide mainSlide, float activeDistMethod)
    {
        MergeHelperClass listOfTask = new MergeHelperClass();

        // This runs in two phases. The first collects the candidate list for every main hotspot,
        // and runTask then assigns the candidates in ascending order of nearest distance across
        // all hotspots.
        mainSlide.floorplanDetails.hotspotsV2.ForEach(fpItemOnTheMainPlan =>
        {
            if (fpItemOnTheMainPlan != null) /* because the layout of the holo model: floorplanDetails(null).hotspotsV2(list)(null) */
            {
                /* since on the last implementation (v1), 
                        the result this is deterministic (same slide, for those with same position in map)*/
                List<Pair<Slide, float>> nnSlideDist
                    = floorplanToMergeSingleSlide.getWaypointsAt(
                        fpItemOnTheMainPlan.GetPosition(), activeDistMethod);

                /* have to make sure those got merged has the same path in the model */
                Slide mergableMatchedSlideInMainFp = mainSlideContainer.getSlideForId(fpItemOnTheMainPlan.sId);

                if (!nnSlideDist.isNullOrEmpty())
                {
                    listOfTask.mainSlideAndNNDistImportedFloorplan.Add(
                        new Pair<Slide, List<Pair<Slide, float>>>(
                           mergableMatchedSlideInMainFp,
                           nnSlideDist));
                }
            }
            else
            {
                Debug.LogError("fpItemOnTheMainPlan is null!!!");
            }


        });
        Debug.Log("run tasks: " + listOfTask.mainSlideAndNNDistImportedFloorplan.Count);

        runTask(listOfTask, slideContainerToMerge, floorplanToMergeSingleSlide);

    }

    private static void runTask(MergeHelperClass listOfTask, SlideContainer slideContainerToMerge, Slide floorplanToMergeSingleSlide)
    {
        /* make sure to sort by dist befor traversing, faster */
        listOfTask.sort();

        /*imported on runtime */
        var count = listOfTask.mainSlideAndNNDistImportedFloorplan.Count;
        var succeed = 0;
        for (int i = 0; i < count; i++)
        {
            var task = listOfTask.mainSlideAndNNDistImportedFloorplan[i];
            if (task.second.isNullOrEmpty())
            {
                continue;
            }
            List<Pair<Slide, float>> nnSlideDist = task.second;
            // Candidates are tried in list order, and the first one that getSlideForId resolves is
            // used.
            var imported = slideContainerToMerge.getNextAvailableSlideOfNN(nnSlideDist);

            // Unlike the leftover path, this path requires download links.
            if (imported != null && HoloUploadLogicV2.allAssetsUploaded(imported, true))
            {
                var importedFp = imported.getFloorplanItem();
                // The parent is set to the source container before the slide is attached under the
                // main waypoint.
                imported.setParent(slideContainerToMerge);

                Debug.Log("task first: " + task.first + ", imported slide: " + imported);
                if (task.first.slideNodes.isNullOrEmpty())
                {
                    task.first.slideNodes = new List<Slide>();
                }
                task.first.slideNodes.Add(imported);
                succeed++;

                /* remove the wp from the source floorplan with less wp to speed up the merge process*/
                imported.removeSlideFromHolo();

            }
        }
        Debug.Log("added: " + succeed + ", from:" + count + " for slide: " + floorplanToMergeSingleSlide);
    }
    /// <summary>
    /// get the next nearest neighbor from floorpian-p14
    /// </summary>
    /// <param name="slideContainer"></param>
    /// <param name="nnDist"></param>
    /// <returns>convert sId(returned by mainSlide.getWapypointtsAt(a vector) aka nearest neighbor of the wp on the main floorplan) to a slide found on p14 (which to merge with the main floorplan)</returns>
    private static Slide getNextAvailableSlideOfNN(
            this SlideContainer slideContainer, List<Pair<Slide, float>> nnSlideDist)
    {
        // A lookup that throws is logged and that candidate is skipped. The method returns null
        // when no candidate resolves.
        foreach (var next in nnSlideDist)
        {
            Slide imported = null;
            try
            {
                imported = slideContainer.getSlideForId(next.first.sId);

            }
            catch (System.Exception e)
            {
                Debug.LogException(e);
            }

            if (imported != null)
            {
                return imported;
            }
        }

        return null;
    }
    private static float getActiveDistMethod(
        string distMethod, float minDistOnTheMainPlan, float maxDistOnTheMainPlan, float medianDistOnTheMainPlan)
    {
        // Any other value, including null, falls through to the median.
        switch (distMethod)
        {
            case "min":
                return minDistOnTheMainPlan;
            case "max":
                return maxDistOnTheMainPlan;
            case "median":
                return medianDistOnTheMainPlan;
            default:
                return medianDistOnTheMainPlan;
        }
    }
    /// <summary>
    /// ascending by creation date (older first)
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <returns></returns>
    private static int compareSlide(SlideContainer x, SlideContainer y)
    {
        return x.containerCreationDate < y.containerCreationDate ? -1 : (x.containerCreationDate > y.containerCreationDate ? 1 : 0);
    }
    internal class MergeHelperClass
    {
        public List<Pair<Slide, List<Pair<Slide, float>>>> mainSlideAndNNDistImportedFloorplan;

        public MergeHelperClass()
        {
            mainSlideAndNNDistImportedFloorplan = new List<Pair<Slide, List<Pair<Slide, float>>>>();
        }

        public void sort()
        {
            // pair.second[0] throws on an empty candidate list.
            mainSlideAndNNDistImportedFloorplan = mainSlideAndNNDistImportedFloorplan.OrderBy(pair => pair.second[0].second).ToList();
        }
    }
}
