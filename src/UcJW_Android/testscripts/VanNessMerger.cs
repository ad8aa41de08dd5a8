/*
 * Builds one multi-level slide container from per-level project folders under VanNess. The first
 * pass visits each level folder except level_1. It loads slides.json from every project subfolder
 * and copies hotspots and their slides into the first project's floorplan, then saves
 * merged_<level>.json. The second pass loads, from every level folder, the first file whose name
 * contains merged_level. It appends the slides of all but the first of these to the first
 * container, renames them by level and writes final_merged.json. Because level_1 is skipped in the
 * first pass, its merged file must already exist.
 */
using System.Linq;
using CaldaDor.DataModel;
using GalroLia.TestScripts;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace UcJW_Android.testscripts
{
    public class VanNessMerger : MonoBehaviour
    {
        void Start()
        {
            // Both passes run in one queued action, so the second reads the files the first has
            // just written.
            MainThread.InvokeAsync(() =>
            {
                var vanNessFolder = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), "VanNess");
                createSlideJsonEachLevel(vanNessFolder);
                mergeAllSlideContainers(vanNessFolder);
            });
        }

        private void mergeAllSlideContainers(FileX vanNessFolder)
        {
            var allMergedSlideContainer = new System.Collections.Generic.List<SlideContainer>();

            vanNessFolder.getChildren().ForEach(levelFolder =>
            {
                // Plain files, such as a final_merged.json from an earlier run, are skipped.
                if (levelFolder.isDirectory())
                {
                    // First throws when a level folder has no merged_level file.
                    var mergedFile = levelFolder.getChildren().Where(x => x.name.Contains("merged_level")).First();
                    Debug.Log(mergedFile);
                    var slideContainer = mergedFile.loadJsonFile<SlideContainer>();
                    allMergedSlideContainer.Add(slideContainer);
                }
            });

            // The first loaded container is the base; removing it keeps its slides from being
            // appended to itself.
            var finalSlideContainer = allMergedSlideContainer.First();
            allMergedSlideContainer.Remove(finalSlideContainer);

            for (int i = 0; i < allMergedSlideContainer.Count; ++i)
            {
                allMergedSlideContainer[i].slides.ForEach(slide =>
                {
                    if (slide != null)
                    {
                        slide.setParent(finalSlideContainer);
                        // The lambda runs synchronously inside ForEach, so it sees the current i;
                        // the second remaining container (i = 1) yields "Level 3".
                        slide.slideName = "Level " + (i + 2);
                        finalSlideContainer.slides.Add(slide);
                    }
                });
            }

            IO.saveToJsonFile(finalSlideContainer, new FileX(vanNessFolder, "final_merged.json"));
            Debug.Log("DONE");
        }

        private void createSlideJsonEachLevel(FileX vanNessFolder)
        {
            vanNessFolder.getChildren().ForEach(child =>
            {
                // level_1 is left out of this pass.
                if (child.isDirectory() && !child.name.Equals("level_1"))
                {
                    var slideContainers = new System.Collections.Generic.List<SlideContainer>();
                    child.getChildren().ForEach(projFolder =>
                    {
                        if (projFolder.isDirectory())
                        {
                            var sc = UploadTestsHelper.getSlideContainerNProjectInFolder(
                                "slides.json", projFolder);
                            slideContainers.Add(sc);
                        }
                    });

                    var mergedSlideContainer = new SlideContainer()
                    {
                        slides = new System.Collections.Generic.List<Slide>()
                    };
                    mergeAllSlideContainersEachLevel(slideContainers, mergedSlideContainer, child);
                }
            });
        }

        private void mergeAllSlideContainersEachLevel(
            System.Collections.Generic.List<SlideContainer> slideContainers,
        SlideContainer mergedSlideContainer, FileX parentFolder)
        {
            // The first project's container becomes the base and is removed from the list, so it
            // is not merged into itself; an empty level folder makes First throw.
            var firstSlideContainerToMerge = slideContainers.First();
            slideContainers.Remove(firstSlideContainerToMerge);

            mergedSlideContainer = firstSlideContainerToMerge;
            Debug.Log("adding flooplan slide");
            slideContainers.ForEach(sc =>
            {
                sc.getFloorplanSlides().ForEach(fpSlide =>
                {
                    fpSlide.floorplanDetails.hotspotsV2.ForEach(hp =>
                    {
                        // A hotspot is copied only when its sId resolves to a slide in the same
                        // source container, and that slide is added alongside it.
                        var slideInOtherSC = sc.getSlideForId(hp.sId);
                        if (slideInOtherSC != null)
                        {
                            // Hotspots from every source floorplan go to the base container's
                            // first floorplan slide.
                            mergedSlideContainer.getFloorplanSlides()[0].floorplanDetails.hotspotsV2.Add(hp);
                            mergedSlideContainer.getFloorplanSlides()[0].addSlide(slideInOtherSC);
                        }
                    });

                });
            });
            // A level folder named level_2 gives merged_level_2.json, which matches the
            // merged_level filter used in the second pass.
            var savedFile = new FileX(parentFolder, "merged_" + parentFolder.name + ".json");
            Debug.Log("merge into: " + savedFile);
            IO.saveToJsonFile(mergedSlideContainer, savedFile);

            Debug.Log("mergedFloorplanSlide.slideNodes: " + mergedSlideContainer.getFloorplanSlides()[0].slideNodes.Count);
        }
    }
}
