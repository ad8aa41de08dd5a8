/*
 * Rewires the local file references in test slide data so each one points at a fresh copy of a
 * placeholder photo from the test asset folder. The replace methods walk a SlideContainer down to
 * floorplans, slides, slide nodes, MarkerV3 360 photos and slice packs. Each reference that
 * doesn't name an existing file gets a new copy of a placeholder, and that copy is stored back
 * into the model. Every copy goes through newCloneV2, which keeps the replaced file's name, or
 * builds a randomly suffixed name when there is none. replaceLocalFilePathes on a SlideContainer
 * picks its walk by projectFormatVersion, while replaceLocalFilePathesV2 uses the visitor walker
 * and rotates through three placeholder sizes.
 */
namespace GalroLia.TestScripts.Util {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using JsonFx.Json;
    using ZentaFen;
    using CaldaDor.Controller;
    using CaldaDor.DataModel;
    using RenraVo.SimpleUi.Util;
    using UnityEngine;
    using Debug = UnityEngine.Debug;

    public static class ReplaceHelper {
        /// <summary>
        /// photoLocalPath and photoBigLocalPath hold the same strings as the 2x1 and 4x2 constants,
        /// so the generic getters return the same files as the sized ones; gear360PhotoFile has no
        /// leading slash.
        /// </summary>
        public const string photoLocalPath    = "/2x1.jpg";
        public const string photoLocalPath_1x1 = "/1x1.jpg";
        public const string photoLocalPath_2x1 = "/2x1.jpg";
        public const string photoLocalPath_4x2 = "/4x2.jpg";
        public const string photoBigLocalPath = "/4x2.jpg";
        public const string gear360PhotoFile  = "4x2.jpg";

        /// <summary>
        /// Supplies the 8-character id that newCloneV2 appends to cloned file names when no
        /// existing file name is kept.
        /// </summary>
        private static readonly System.Random cloneIdRandom = new System.Random();

        /// <summary>
        /// Each getter builds a new FileX under the test asset folder on every call; nothing here
        /// checks that the file exists.
        /// </summary>
        public static FileX getPlaceholderPhotoFile() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), photoLocalPath);
            return photo1;
        }

        public static FileX getPlaceholderPhotoFile_1x1() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), photoLocalPath_1x1);
            return photo1;
        }

        public static FileX getPlaceholderPhotoFile_2x1() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), photoLocalPath_2x1);
            return photo1;
        }

        public static FileX getPlaceholderPhotoFile_4x2() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), photoLocalPath_4x2);
            return photo1;
        }

        [Obsolete("Use getPlaceholderPhotoFile_4x2 instead")]
        public static FileX getPlaceholderPhotoGear360File() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), gear360PhotoFile);
            return photo1;
        }

        public static FileX getPlaceholderPhotoBigFile() {
            FileX photo1 = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), photoBigLocalPath);
            return photo1;
        }

        /// <summary>
        /// An existing floorplan image is left alone and a null reference stays null. A non-null
        /// but missing image is re-targeted to the same file name inside the floorplan's folder
        /// under projectFolder, and a placeholder is copied there.
        /// </summary>
        private static void replaceLocalFilePathes(this Floorplan floorplan, FileX localImg, FileX projectFolder) {
            if (floorplan == null) {
                Debug.LogError("floorplan is null!");
                return;
            }

            FileX floorplanFolder = floorplan.getFloorplanFolder(projectFolder);
            if (floorplan.localPathToFloorplanImg.isNotNullAndExists()) {
                Debug.Log("localPhotoFile already exists");
                return;
            }

            if (floorplan.localPathToFloorplanImg != null) {
                Debug.Log("floorplan.localPathToFloorplanImg.getFileName(): " + floorplan.localPathToFloorplanImg.getFileName());
                floorplan.localPathToFloorplanImg = new FileX(floorplanFolder, floorplan.localPathToFloorplanImg.getFileName());
                Debug.Log("floorplan.localPathToFloorplanImg: " + floorplan.localPathToFloorplanImg + ", projectFolder" + projectFolder);
                // newClone with no target first writes a randomly named copy beside the
                // placeholder, and that copy is then copied to the floorplan path.
                newClone(localImg.path, null).copyTo(floorplan.localPathToFloorplanImg);
            }
            else {
                Debug.Log("floorplan.localPathToFloorplanImg == null, projectFolder: " + projectFolder);
            }

            Debug.Log("floorplan.localPathToFloorplanImg: " + floorplan.localPathToFloorplanImg + ", projectFolder" + projectFolder);
        }

        /// <summary>
        /// The slide's own marker is handled first, then its thumbnail, then each slide node with
        /// the same placeholder. An existing thumbnail is logged as an error and kept, and a null
        /// one stays null. A missing one, for example thumb_a.jpg, becomes a copy of the
        /// placeholder named thumb_a.jpg in the placeholder's folder, because newClone targets the
        /// source file's parent directory.
        /// </summary>
        private static void replaceLocalFilePathes(this Slide slide, FileX localImgPath) {
            if (slide.markerV3 != null) replaceLocalFilePathes(slide.markerV3, localImgPath);
            if (slide.localThumbnail.isNotNullAndExists()) {
                Debug.LogError("slide.localThumbnail " + slide.localThumbnail + " already exists");
            }
            else if (slide.localThumbnail != null) {
                slide.localThumbnail = newClone(localImgPath.path, slide.localThumbnail);
            }

            if (!slide.slideNodes.isNullOrEmpty()) {
                slide.slideNodes.ForEach(sn => replaceLocalFilePathes(sn, localImgPath));
            }
        }

        public static void replaceLocalFilePathes(this MarkerV3 markerV3) {
            replaceLocalFilePathes(markerV3, getPlaceholderPhotoFile());
        }

        /// <summary>
        /// A null placeholder falls back to the default 2x1 photo. The marker's name is overwritten
        /// with the placeholder's file name before its photos and slices are rewritten.
        /// </summary>
        public static void replaceLocalFilePathes(this MarkerV3 markerV3, FileX localImgPath) {
            if (localImgPath == null) {
                localImgPath = getPlaceholderPhotoFile();
            }

            markerV3.name = localImgPath.getFileName();

            if (!markerV3.local360PhotosToUpload.isNullOrEmpty()) {
                markerV3.local360PhotosToUpload.ForEach(lp => replaceLocalFilePathes(lp, localImgPath));
            }

            if (!markerV3.slices.isNullOrEmpty()) {
                foreach (var slice in markerV3.slices) {
                    replaceLocalFilePathes(slice, localImgPath);
                }
            }
        }

        /// <summary>
        /// Indexed loop because entries are replaced in place, which a foreach can't do. A null
        /// entry gets a new randomly named clone, and a missing entry gets a clone under its old
        /// name, both in the placeholder's folder. An existing file is logged as an error and kept.
        /// </summary>
        public static void replaceLocalFilePathes(this SlicePack s, FileX localImgPath) {
            if (!s.localSources.isNullOrEmpty()) {
                for (var i = 0; i < s.localSources.Count; i++) {
                    if (!s.localSources[i].isNotNullAndExists()) {
                        s.localSources[i] = newClone(localImgPath.path, s.localSources[i]);
                    }
                    else {
                        Debug.LogError("local source file in slice pack did exist! >>> " + s.localSources[i].path);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike the Slide and floorplan cases, a null photo reference is also filled, with a
        /// randomly named clone such as 2x1_&lt;id&gt;.jpg.
        /// </summary>
        private static void replaceLocalFilePathes(LocalMarkerV3Photo p, FileX localImgPath) {
            if (p.localPhotoFile.isNotNullAndExists()) {
                Debug.Log("localPhotoFile " + p.localPhotoFile + " already exists");
                return;
            }

            p.localPhotoFile = newClone(localImgPath.path, p.localPhotoFile);
        }

        /// <summary>
        /// The path is resolved relative to the test asset folder, and the file's content is parsed
        /// as a JSON list.
        /// </summary>
        public static List<MarkerV3> getMarkerV3List(string pathToMarkerV3Txt) {
            var pathToMarkerV3Json = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), pathToMarkerV3Txt);
            var markerV3List       = pathToMarkerV3Json.loadJsonFile<List<MarkerV3>>();
            return markerV3List;
        }

        public static List<Slide> getSlideList(string pathToSlideTxt) {
            var pathToMarkerV3Json = new FileX(UploadTestsHelper.getFolderContainingAllTestAssets(), pathToSlideTxt);
            var slideList          = pathToMarkerV3Json.loadJsonFile<List<Slide>>();
            return slideList;
        }

        [Obsolete("use newCloneV2")]
        public static FileX newClone(string path, FileX fileThatWillBeReplaced = null, bool showErrorIfExists = true) {
            // Clones into the source file's own folder, so placeholder copies land next to the
            // placeholder.
            var targetFolder = new FileX(path).parentDir;
            return newCloneV2(path, targetFolder, fileThatWillBeReplaced, showErrorIfExists);
        }

        /// <summary>
        /// Example: for path .../TestData/2x1.jpg with no file to replace, the copy is
        /// 2x1_&lt;8-char id&gt;.&lt;extension&gt; in targetFolder. With fileThatWillBeReplaced
        /// named thumb.jpg, the copy is thumb.jpg in targetFolder. An existing target only triggers
        /// a log when showErrorIfExists is set, and the copy still proceeds.
        /// </summary>
        public static FileX newCloneV2(string path, FileX targetFolder, FileX fileThatWillBeReplaced, bool showErrorIfExists = true) {
            var f = new FileX(path);
            // One shared generator is used for all calls, so calls within the same clock tick
            // still get different ids.
            var newFileLocalPath = f.GetFileNameWithoutExtension() + "_" + cloneIdRandom.NextId(8) + "." + f.extension;
            if (fileThatWillBeReplaced != null) {
                if (showErrorIfExists && fileThatWillBeReplaced.exists) {
                    Debug.LogError("fileThatWillBeReplaced.exists: " + fileThatWillBeReplaced);
                }

                newFileLocalPath = fileThatWillBeReplaced.name;
            }

            var newFile = new FileX(targetFolder, newFileLocalPath, false);
            f.copyTo(newFile);
            return newFile;
        }

        /// <summary>
        /// Returns false and changes nothing when there are no slides. In this layout floorplans
        /// are reached through each floorplan slide's floorplanDetails.
        /// </summary>
        private static bool replaceLocalFilePathes_v2_4(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if (slideContainer.getSlides().isNullOrEmpty()) {
                return false;
            }

            slideContainer.getSlides().ForEach(s => replaceLocalFilePathes_v2_4(s, localImgPath, projectFolder));
            return true;
        }

        private static void replaceLocalFilePathes_v2_4(this Slide s, FileX localImgPath, FileX projectFolder) {
            if (s.isFloorplanSlide()) {
                replaceLocalFilePathes(s.floorplanDetails, localImgPath, projectFolder);
            }

            replaceLocalFilePathes(s, localImgPath);
        }

        /// <summary>
        /// In this layout the floorplan sits on the container, not on a slide, and is handled after
        /// all slides.
        /// </summary>
        private static bool replaceLocalFilePathes_v2_3(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if (slideContainer.getSlides().isNullOrEmpty()) {
                return false;
            }

            slideContainer.getSlides().ForEach(s => { replaceLocalFilePathes_v2_3(localImgPath, s); });
            if (slideContainer.floorplan != null) {
                replaceLocalFilePathes(slideContainer.floorplan, localImgPath, projectFolder);
            }

            return true;
        }

        /// <summary>
        /// Nodes are passed here and again inside the Slide overload. On the second pass their
        /// clones already exist, so those references are kept and logged.
        /// </summary>
        private static void replaceLocalFilePathes_v2_3(FileX localImgPath, Slide s) {
            if (!s.slideNodes.isNullOrEmpty()) {
                s.slideNodes.ForEach(sn => replaceLocalFilePathes(sn, localImgPath));
            }

            replaceLocalFilePathes(s, localImgPath);
        }

        /// <summary>
        /// Throws when the placeholder is null or missing. Only the exact string "2.3" picks the
        /// 2.3 walk, and every other value goes to the 2.4 walk. Returns false when the container
        /// has no slides.
        /// </summary>
        public static bool replaceLocalFilePathes(this SlideContainer slideContainer, FileX localImgPath, FileX projectFolder) {
            if (!localImgPath.isNotNullAndExists()) {
                throw new Exception("missing localImgPath=" + localImgPath);
            }

            Debug.Log("projectFormatVersion: " + slideContainer.settings.projectFormatVersion);

            return slideContainer.settings.projectFormatVersion.Equals("2.3")
                ? slideContainer.replaceLocalFilePathes_v2_3(localImgPath, projectFolder)
                : slideContainer.replaceLocalFilePathes_v2_4(localImgPath, projectFolder);
        }

        /// <summary>
        /// Placeholders rotate in the order 4x2, 2x1, 1x1 across the whole walk, and the rotation
        /// is not reset per marker. Example: a marker photo gets 4x2, its three slice sources get
        /// 2x1, 1x1 and 4x2, and the next marker photo gets 2x1.
        /// </summary>
        public static bool replaceLocalFilePathesV2(this SlideContainer slideContainer, FileX projectFolder) {
            var localImgPath    = getPlaceholderPhotoFile();
            var localPhotoFileStack = new Queue<FileX>();
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_4x2());
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_2x1());
            localPhotoFileStack.Enqueue(getPlaceholderPhotoFile_1x1());
            // For 2.3 projects the container-level floorplan is cloned into projectFolder up
            // front, keeping its old name, or a random name if it had none.
            if (slideContainer.settings.projectFormatVersion.Equals("2.3") && slideContainer.floorplan != null) {
                slideContainer.floorplan.localPathToFloorplanImg = newCloneV2(getPlaceholderPhotoFile_1x1().path, projectFolder, slideContainer.floorplan.localPathToFloorplanImg, false);
            }
        
            return VisitorSlideContainerWalker.visit(slideContainer, e => {
                var fp = e as Floorplan;
                if (fp != null) {
                    fp.localPathToFloorplanImg = newCloneV2(getPlaceholderPhotoFile_1x1().path, projectFolder, fp.localPathToFloorplanImg, false);
                }
            
                var markerV3 = e as MarkerV3;
                if (markerV3 != null && markerV3.getLatestLocal360Photo() != null && markerV3.getLatestLocal360Photo().localPhotoFile != null) {
                    // The sphere folder is named after the photo's file name before it is
                    // replaced, and is created if needed.
                    var sphereFolder = new FileX(projectFolder, "SphereV3_" + markerV3.getLatestLocal360Photo().localPhotoFile.getFileName()).createDirIfNeeded();
                    markerV3.getLatestLocal360Photo().localPhotoFile = newCloneV2(getNextLocalPhotoFile(localPhotoFileStack), sphereFolder, markerV3.getLatestLocal360Photo().localPhotoFile, false);
                    // For a marker, the callback returns the result of the inner walk over its
                    // slice packs instead of the plain true.
                    return VisitorSlideContainerWalker.visit(markerV3, m => {
                        var sp = m as SlicePack;
                        if (sp != null && !sp.localSources.isNullOrEmpty()) {
                            for (var j = 0; j < sp.localSources.Count; j++) {
                                var localSource = newCloneV2(getNextLocalPhotoFile(localPhotoFileStack), sphereFolder, sp.localSources[j], false);
                                sp.localSources[j] = localSource;
                            }

                        }
                        return true;
                    });
                }
            
                return true;
            });
        }

        /// <summary>
        /// Dequeues the front file and re-enqueues it, so the queue never shrinks and cycles
        /// through its entries; an empty queue makes Dequeue throw InvalidOperationException.
        /// </summary>
        private static string getNextLocalPhotoFile(Queue<FileX> localPhotoFileStack) {
            var fileX = localPhotoFileStack.Dequeue();
            localPhotoFileStack.Enqueue(fileX);
            return fileX.path;
        }
    }
}
