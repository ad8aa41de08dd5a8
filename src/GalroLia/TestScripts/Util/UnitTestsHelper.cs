/*
 * Builds and damages test projects for unit tests. The setup methods add a sheet through
 * TourManager and treat the last slide of the project's container as the floorplan slide. They
 * then attach 360 slides whose photo is a placeholder copy placed in a per-image SphereV3_ folder
 * under the project. manipulateSlideContainer deletes three local files the container refers to,
 * leaving those references pointing at files that no longer exist. JSON cloning and test-folder
 * lookup support loading that data.
 */
using System.Linq;
using ZentaFen;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using JsonFx.Json;
using JsonFx.Serialization;
using JsonFx.Serialization.Resolvers;
using UnityEditor;
using UnityEngine.Networking;
using UnityEngine.UI;
using CallaZa;
using Ionic.Zip;
using Ionic.Zlib;

namespace GalroLia.TestScripts.Util {
    public static class UnitTestsHelper {
        /// <summary>
        /// Deep copy by a round trip through the default JSON writer and reader, so only what the
        /// writer serializes survives in the clone.
        /// </summary>
        public static T cloneViaJson<T>(T original) {
            var jsonReader = IO.newDefaultJsonReader();
            var jsonWriter = IO.newDefaultJsonWriter();
            T   clone      = jsonReader.Read<T>(jsonWriter.Write(original));
            return clone;
        }


        /// <summary>
        /// Resolves to &lt;asset folder&gt;/&lt;folderName&gt;/&lt;jsonFileName&gt;, defaulting to
        /// slides.json, without checking that it exists.
        /// </summary>
        public static FileX getJsonFileInTestFolder(string folderName, string jsonFileName = "slides.json") {
            var folderContainingAllTestAssets = UploadTestsHelper.getFolderContainingAllTestAssets();
            var subFolder                     = new FileX(folderContainingAllTestAssets, folderName);
            var result                        = new FileX(subFolder, jsonFileName);
            return result;
        }

        /// <summary>
        /// Adds a sheet from the big placeholder. One 360 slide is added to the floorplan slide and
        /// a second to that first marker. Both are positioned on the floorplan slide and share one
        /// image file.
        /// </summary>
        public static void setupFloorplanSlideWithTTNode(SlideContainer slideContainer, Project project) {
            TourManager.addAdditionalSheet(ReplaceHelper.getPlaceholderPhotoBigFile(), project, slideContainer, "blub blub");
            var floorplanSlide = TourManager.getSlideContainer(project).slides.Last();
            var imgLocalPath   = createImgLocalPath(project, ReplaceHelper.getPlaceholderPhotoFile());
            var firstMarkerV3  = floorplanSlide.addSlide(new360Slide(project, floorplanSlide, imgLocalPath));
            firstMarkerV3.addSlide(new360Slide(project, floorplanSlide, imgLocalPath));
        }

        /// <summary>
        /// Uses the obsolete getter, whose file name equals the 4x2 placeholder's.
        /// </summary>
        internal static void setupGear360SimpleProject(SlideContainer slideContainer, Project project) {
            TourManager.addAdditionalSheet(ReplaceHelper.getPlaceholderPhotoFile(), project, slideContainer, "blub blub");
            var floorplanSlide = TourManager.getSlideContainer(project).slides.Last();
            var imgLocalPath   = createImgLocalPath(project, ReplaceHelper.getPlaceholderPhotoGear360File());
            var slide360       = new360Slide(project, floorplanSlide, imgLocalPath);
            floorplanSlide.addSlide(slide360);
        }

        /// <summary>
        /// Example: 2x1.jpg is cloned beside itself as 2x1_&lt;id&gt;.jpg and copied into
        /// &lt;project&gt;/SphereV3_2x1_&lt;id&gt;/2x1_&lt;id&gt;.jpg. The clone beside the
        /// placeholder is then deleted, so only the project copy remains.
        /// </summary>
        private static FileX createImgLocalPath(Project project, FileX photo) {
            var localImg  = ReplaceHelper.newClone(photo.path, null);
            var sphereDir = new FileX(project.getProjectFolder(), "SphereV3_" + localImg.GetFileNameWithoutExtension()).createDirIfNeeded();
            var uniqueImg = new FileX(sphereDir, localImg.getFileName(), false);
            localImg.copyTo(uniqueImg);
            localImg.aEx_delete(true);
            return uniqueImg;
        }

        /// <summary>
        /// The floorplan image goes first, then a marker photo, then a slice source. Each step
        /// assumes its slides, nodes and lists exist, and First() throws on an empty sequence.
        /// </summary>
        internal static void manipulateSlideContainer(SlideContainer slideContainer) {
            removeRandomFloorplanLocalFile(slideContainer);
            removeRandomSlideLocalMarkerFile(slideContainer);
            removeRandomSliceLocalFile(slideContainer);
        }

        private static void removeRandomSliceLocalFile(SlideContainer slideContainer) {
            Debug.Log("#### start deleting slice local file ");
            var floorplanSlide = slideContainer.getFloorplanSlides().First();
            var treeNode       = floorplanSlide.slideNodes.First();
            var slices         = treeNode.markerV3.slices;
            Debug.Log("#### slices count: " + slices.Count);
            for (var i = 0; i < slices.Count; i++) {
                // Acts only at index 0, so the first source of the first slice is deleted; with no
                // slices nothing is deleted.
                if (i != 0) continue;
                var slicePathToRemove = slices[i].localSources[0];
                slicePathToRemove.aEx_delete(true);
                Debug.Log(" Done deleting slice local file ####");
                break;
            }
        }

        public static void renameExistingProjectsFolder() {
            var holoFolder = getProjectsFolder();
            if (holoFolder.isNotNullAndExists()) {
            }
        }

        /// <summary>
        /// Besides returning the folder, opens it through ShareHelper when it exists.
        /// </summary>
        public static FileX getProjectsFolder() {
            var holoFolder = LoadProjectExtension.getHoloProjectsFolder();
            if (holoFolder.isNotNullAndExists()) {
                ShareHelper.openFile(holoFolder);
            }

            return holoFolder;
        }

        private static void removeRandomSlideLocalMarkerFile(SlideContainer slideContainer) {
            for (var i = 0; i < slideContainer.slides.Count; i++) {
                // Acts only at index 1, so it deletes the first 360 photo on the second slide's
                // first node; with fewer than two slides nothing happens.
                if (i != 1) continue;
                var floorplanNode = slideContainer.slides[i].slideNodes.First();
                var imgToRemove   = floorplanNode.markerV3.local360PhotosToUpload.First().localPhotoFile;
                imgToRemove.aEx_delete(true);
                Debug.Log("#### Done deleting slide markerV3 local file ####");
                break;
            }
        }

        private static void removeRandomFloorplanLocalFile(SlideContainer slideContainer) {
            var floorplanSlide = slideContainer.getFloorplanSlides().First();
            floorplanSlide.floorplanDetails.localPathToFloorplanImg.aEx_delete(true);
            Debug.Log("#### Done deleting floorplan local file ####");
        }

        /// <summary>
        /// The new slide belongs to the project's container but is not attached to any slide here;
        /// callers add it. Its name is the image's file name.
        /// </summary>
        private static Slide new360Slide(Project project, Slide floorplanSlide, FileX imgLocalPath) {
            var firstMarker = new Slide(TourManager.getSlideContainer(project));
            firstMarker.setDefault360SlideAttributes();
            firstMarker.markerV3 = new MarkerV3();
            firstMarker.markerV3.setDefaultMarkerV3Attributes();
            firstMarker.addRelatedPhoto(imgLocalPath);
            firstMarker.slideName = imgLocalPath.getFileName();
            firstMarker.setPositionOnFp(new Float4(0.5f, 0.5f, 0.5f, 0f), floorplanSlide);
            return firstMarker;
        }
    }
}
