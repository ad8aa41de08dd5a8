using System;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;

namespace CaldaDor.DataModel {
    using System;
    
    
    public  class MergeConflict {
        
        public System.String mergeCaption;
        
        public System.String localInfoText;
        
        public System.String onlineInfoText;
        
        internal System.String localImgUrl;
        
        internal System.String onlineImgUrl;
        
        public System.Action useOnlineVersion;
        
        public System.Collections.Generic.Dictionary<System.Int64, System.Int32> order;

        [System.Obsolete("use MergeManager.registerNewMergeConflict() instead")]
        public MergeConflict() { }
    }
}

namespace CaldaDor.DataModel {
    using System;
    
    
    public  class PathObject {
        
        public System.String name;
        
        public System.String type;

        public PathObject(System.String type, System.String name) {
            this.name = name;
            this.type = type;
        }
    }
}

namespace CaldaDor.DataModel {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using JsonFx.Json;
    using RenraVo.SimpleUi.Util;
    using JsonFx.Serialization;
    
    
    public  class MergeManager {
        readonly JsonReader reader;

        readonly JsonWriter writer;

        bool mergeHappened;

        Stack<PathObject> pathStack = new Stack<PathObject>();

        string currentPath = String.Empty;

        List<MergeConflict> mergeConflicts = new List<MergeConflict>();
        
        System.Collections.Generic.Dictionary<System.Int64, System.Int32> lastOrder;
        
        public System.Collections.Generic.Dictionary<System.Int64, System.Int32> CurrentOrder {get;set;}
        
        public static System.Collections.Generic.Dictionary<System.Int64, System.Int32> SlideContainerOrder {get;set;}
        
        public SlideContainer localRoot;
        
        public SlideContainer baseRoot;
        
        public SlideContainer onlineRoot;

        public MergeManager() {
            reader = IO.newDefaultJsonReader();
            writer = IO.newDefaultJsonWriter();
        }

        public void visitObject(System.String type, System.String name) {
            pathStack.Push(new DataModel.PathObject(type, name));
            buildCurrentPath();
        }

        public void setRoots(SlideContainer localRoot, SlideContainer baseRoot, SlideContainer onlineRoot) {
            //Update referenced roots
            this.localRoot = localRoot;
            this.baseRoot = baseRoot;
            this.onlineRoot = onlineRoot;
        }

        public void leaveObject() {
            pathStack.Pop();
            buildCurrentPath();
        }
        
        void buildCurrentPath() {
            currentPath = String.Empty; 
            foreach (DataModel.PathObject tmp in pathStack) {
                currentPath = " -> " + tmp.type + ": " + tmp.name + currentPath; 
            }
        }

        public System.String getCurrentPath() {
            return currentPath;
        }

        public DataModel.PathObject getCurrentPathObject() {
            return pathStack.Peek();
        }

        public void signalMerge() {
            mergeHappened = true;
        }

        public System.Boolean hasMergeChanges() {
            return mergeHappened;
        }

        public System.Collections.Generic.List<DataModel.MergeConflict> getAllMergeConflicts() {
            return mergeConflicts;
        }

        public System.Boolean hasMergeConflicts() {
            return !mergeConflicts.isNullOrEmpty();
        }

        public MergeConflict registerNewMergeConflict() {
            MergeConflict newMergeConflict = new MergeConflict();
            mergeConflicts.Add(newMergeConflict);
            return newMergeConflict;
        }

        [System.Obsolete("use only in unit tests")]
        public T cloneViaJson<T> (T original) {
            System.String jsonString = writer.Write(original);
            return reader.Read<T>(jsonString);
        }

        public System.Boolean needsMerge<T>(T aObj, T bObj) {
            System.String ownJson = writer.Write(aObj);
            System.String otherJson = writer.Write(bObj);
            return ownJson != otherJson;
        }
    }
}
public static class SlicingExtensions {
    
    public static System.Boolean isValidToSlice(this Slide slide) {
        System.Boolean isValidToSlice = HoloModelExtensions.is360Slide(slide);
        isValidToSlice &= slide.markerV3 != null;
        isValidToSlice &= HoloModelExtensions.hasOneOrMoreLocalPhotos(slide);
        return isValidToSlice;
    }

    public static System.Boolean addSlicingTasksIfNeeded(this MarkerV3 self, RenraVo.SimpleUi.Util.FutureQueue<Boolean> processingQueue) {
        if (!self.isNeedToBeSliced()) {
            return false;
        }
        LocalMarkerV3Photo latestLocalPhoto = self.getLatestLocal360Photo();
        if (latestLocalPhoto != null && latestLocalPhoto.localPhotoFile.isNotNullAndExists()) {
            processingQueue.addTask(new System.Func<Boolean>(() => {
                System.Boolean slicingDone = false;
                System.Collections.Generic.List<SlicePack> slicesBefore = self.slices;
                OriginalImage imageBefore = self.originalImage;
                self.sliceMarkerV3();
                System.Boolean slicingStarted = !System.Object.ReferenceEquals(self.originalImage, imageBefore);
                while (!slicingDone && slicingStarted) {
                    System.Threading.Thread.Sleep(200);
                    if (self.doneAllSlicing() || self.slices == null || !System.Object.ReferenceEquals(self.slices, slicesBefore)) {
                        slicingDone = true;
                    }
                }
                return true;
            }), new System.Action<Boolean>((Boolean result) => {
                if (!self.doneAllSlicing()) {
                    UnityEngine.Debug.LogError("! slicing task is done but !self.doneAllSlicing()");
                }
            }), new System.Action<System.Exception>((System.Exception exception) => {
                Log.e("err in slicing");
            }));
        }
        else {
            UnityEngine.Debug.LogError("latest photo is null: " + self);
            return false;
        }
        return true;
    }

    static System.Boolean doneAllSlicing(this MarkerV3 self) {
        if (self.slices.isNullOrEmpty()) {
            return false;
        }
        if (self.originalImage != null) {
            if (self.originalImage.maxDimX > self.slices[0].dimX || self.originalImage.maxDimY > self.slices[0].dimY) {
                return false;
            }
            System.Int32 maxDim = self.originalImage.maxDimX;
            System.Int32 expectedSlices = 0;
            while (maxDim >= 1) {
                expectedSlices++;
                maxDim /= 2;
            }
            if (self.slices.Count != expectedSlices) {
                return false;
            }
            System.Boolean allLocalSrcAvailable = true;
            self.slices.ForEach(new System.Action<SlicePack>((SlicePack slice) => {
                allLocalSrcAvailable &= slice.localSources.Count == slice.dimX * slice.dimY;
            }));
            if (allLocalSrcAvailable) {
                return true;
            }
            return false;
        }
        return true;
    }

    static System.Boolean isNeedToBeSliced(this MarkerV3 self) {
        if (self == null) {
            return false;
        }
        if (self.slices.isNullOrEmpty()) {
            return true;
        }
        if (self.originalImage != null) {
            if (self.originalImage.maxDimX != self.slices[0].dimX || self.originalImage.maxDimY != self.slices[0].dimY) {
                return true;
            }
            System.Int32 maxDim = self.originalImage.maxDimX;
            System.Int32 expectedSlices = 0;
            while (maxDim >= 1) {
                expectedSlices++;
                maxDim /= 2;
            }
            if (self.slices.Count != expectedSlices) {
                return true;
            }
        }
        System.Boolean needsToBeSliced = false;
        self.slices.ForEach(new System.Action<SlicePack>((SlicePack slice) => {
            needsToBeSliced |= slice.isNeedToBeSliced();
        }));
        return needsToBeSliced;
    }

    static System.Boolean isNeedToBeSliced(this SlicePack self) {
        if (self == null) {
            return true;
        }
        if (self.hasValidOnlineSourcesList()) {
            return false;
        }
        if (self.localSources.isNullOrEmpty()) {
            return true;
        }
        System.Boolean needsToBeSliced = false;
        self.localSources.ForEach(new System.Action<RenraVo.SimpleUi.Util.FileX>((RenraVo.SimpleUi.Util.FileX slicePackSrc) => {
            needsToBeSliced |= !slicePackSrc.isNotNullAndExists();
        }));
        if (!needsToBeSliced && self.localSources.Count != self.dimX * self.dimY) {
            Log.e("self.localSources.Count != self.dimX * self.dimY => " + self.localSources.Count + " != " + self.dimX * self.dimY);
            needsToBeSliced = true;
        }
        return needsToBeSliced;
    }

    public static System.Boolean hasValidOnlineSourcesList(this SlicePack self) {
        if (self.sources.isNullOrEmpty()) {
            return false;
        }
        return self.sources.Filter(new System.Func<System.String, System.Boolean>((System.String s) => !s.isNullOrEmpty())).Count() == self.dimX * self.dimY;
    }

    public static void sliceMarkerV3(this MarkerV3 self) {
        if (!self.isNeedToBeSliced()) {
            return;
        }
        LocalMarkerV3Photo latestLocalPhoto = self.getLatestLocal360Photo();
        RenraVo.SimpleUi.Util.FileX latestLocalImg = latestLocalPhoto != null ? latestLocalPhoto.localPhotoFile : null;
        if (!latestLocalImg.isNotNullAndExists()) {
            Log.e("sliceMarkerV3: LatestLocal360Photo was not found");
            return;
        }
        System.String taskId = "creatingMarkerV3Slices";
        ProgressScreen.showProgress(taskId, 0);
        self.originalImage = new OriginalImage();
        SphereSlicingUtils.sliceImageWithoutUpload(self.originalImage, latestLocalImg, latestLocalImg.parentDir, new UnityEngine.Events.UnityAction<System.Collections.Generic.List<SlicePack>>((System.Collections.Generic.List<SlicePack> slices) => {
            if (slices.isNullOrEmpty() || !slices.allSlicesExist()) {
                UnityEngine.Debug.LogError("slices.isNullOrEmpty() || !slices.allSlicesExist()");
            }
            ProgressScreen.showProgress(taskId, 100);
            self.slices = slices;
        }));
    }

    static System.Boolean allSlicesExist(this System.Collections.Generic.List<SlicePack> slices) {
        System.Boolean everythingIsFine = true;
        slices.ForEach(new System.Action<SlicePack>((SlicePack slicePack) => {
            if (slicePack == null || slicePack.localSources.isNullOrEmpty()) {
                everythingIsFine = false;
            }
            if (everythingIsFine) {
                slicePack.localSources.ForEach(new System.Action<RenraVo.SimpleUi.Util.FileX>((RenraVo.SimpleUi.Util.FileX src) => {
                    everythingIsFine &= src.isNotNullAndExists();
                    if (!src.isNotNullAndExists()) {
                        UnityEngine.Debug.LogError("slices: " + src.getFileName());
                    }
                }));
            }
        }));
        return everythingIsFine;
    }

    [System.Obsolete("use markerV3.sliceMarkerV3 instead", true)]
    public static void sliceMarkerV3(this Slide slideToSlice) {
        if (!slideToSlice.markerV3.slices.isNullOrEmpty()) {
            return;
        }
        System.String taskId = "creatingMarkerV3Slices";
        ProgressScreen.showProgress(taskId, 0);
        RenraVo.SimpleUi.Util.FileX latestLocalImg = slideToSlice.markerV3.getLatestLocal360Photo().localPhotoFile;
        slideToSlice.markerV3.originalImage = new OriginalImage();
        SphereSlicingUtils.sliceImageWithoutUpload(slideToSlice.markerV3.originalImage, latestLocalImg, latestLocalImg.parentDir, new UnityEngine.Events.UnityAction<System.Collections.Generic.List<SlicePack>>((System.Collections.Generic.List<SlicePack> slices) => {
            slideToSlice.setLocalThumbnailFile(latestLocalImg);
            slideToSlice.markerV3.slices = slices;
            ProgressScreen.showProgress(taskId, 100);
        }));
    }

}
namespace CaldaDor.Controller {
    using System;
    using System.Linq;
    using RenraVo.SimpleUi;
    using CaldaDor.DataModel;
    using RenraVo.SimpleUi.Util;
    using UnityEngine;
    
    
    class ArSlideController {

        public ArSlideController() {
        }

    }
}

namespace CaldaDor.Controller {
    using System;
    using System.Linq;
    using RenraVo.SimpleUi;
    using CaldaDor.DataModel;
    using RenraVo.SimpleUi.Util;
    
    
    class VrSlideController {

        public VrSlideController() {
        }

    }
}
namespace CaldaDor.Controller {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using RenraVo.SimpleUi;
    using CaldaDor.DataModel;
    using RenraVo.SimpleUi.Util;
    
    
    public static class UpdateModelVisitors {

        public static System.Boolean fixMultipleHotspotsPointingToSameSlide(this SlideContainer self) {
            System.Boolean modelWasModified = false;
            try {
                VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                    Slide slide = elem as Slide;
                    if (slide != null && slide.isFloorplanSlide()) {
                        Floorplan floorplan = slide.floorplanDetails;
                        if (floorplan.hotspotsV2.isNullOrEmpty()) {
                            return true;
                        }
                        HashSet<System.Int64> seenSlideIds = new HashSet<System.Int64>();
                        List<FloorplanItem> duplicateHotspots = new List<FloorplanItem>();
                        foreach (FloorplanItem hotspot in floorplan.hotspotsV2) {
                            if (!seenSlideIds.Add(hotspot.sId)) {
                                duplicateHotspots.Add(hotspot);
                            }
                        }
                        if (!duplicateHotspots.isNullOrEmpty()) {
                            global::CollectionExtensions.RemoveAll(floorplan.hotspotsV2, duplicateHotspots);
                            modelWasModified = true;
                        }
                    }
                    return true;
                }));
            }
            catch (System.Exception exception) {
                UnityEngine.Debug.LogException(exception);
            }
            return modelWasModified;
        }

        public static System.Boolean fixDuplicateFloorplanChildrenSlides(this SlideContainer self) {
            System.Boolean modelWasModified = false;
            try {
                VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                    Slide slide = elem as Slide;
                    if (slide != null && slide.isFloorplanSlide()) {
                        if (slide.slideNodes.isNullOrEmpty()) {
                            return true;
                        }
                        HashSet<System.Int64> seenSlideIds = new HashSet<System.Int64>();
                        List<Slide> duplicateSlides = new List<Slide>();
                        foreach (Slide childSlide in slide.slideNodes) {
                            if (!seenSlideIds.Add(childSlide.sId)) {
                                duplicateSlides.Add(childSlide);
                            }
                        }
                        if (!duplicateSlides.isNullOrEmpty()) {
                            global::CollectionExtensions.RemoveAll(slide.slideNodes, duplicateSlides);
                            modelWasModified = true;
                        }
                    }
                    return true;
                }));
            }
            catch (System.Exception exception) {
                UnityEngine.Debug.LogException(exception);
            }
            return modelWasModified;
        }

        public static System.Boolean fixNonExistingLocalFileNames(this SlideContainer self) {
            System.Boolean modelWasModified = false;
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                try {
                    Floorplan floorplan = elem as Floorplan;
                    if (floorplan != null && !floorplan.localPathToFloorplanImg.isNotNullAndExists()) {
                        if (floorplan.url.isNullOrEmpty()) {
                            UnityEngine.Debug.LogError("The localPathToFloorplanImg will be set to null but floorplan URL was null as well!");
                        }
                        floorplan.localPathToFloorplanImg = null;
                        modelWasModified = true;
                    }
                    SlicePack slicePack = elem as SlicePack;
                    if (slicePack != null && !slicePack.localSources.isNullOrEmpty()) {
                        for (System.Int32 i = 0; i < slicePack.localSources.Count; i++) {
                            RenraVo.SimpleUi.Util.FileX localSource = slicePack.localSources[i];
                            if (!localSource.isNotNullAndExists()) {
                                slicePack.localSources[i] = null;
                            }
                        }
                        HoloUploadLogicV2.clearLocalSourcesIfOnlyNullEntriesLeft(slicePack, false);
                        modelWasModified = true;
                    }
                    MarkerV3 markerV3 = elem as MarkerV3;
                    if (markerV3 != null && !markerV3.local360PhotosToUpload.isNullOrEmpty()) {
                        System.Int32 removedPhotos = markerV3.local360PhotosToUpload.RemoveAll(new System.Predicate<LocalMarkerV3Photo>((LocalMarkerV3Photo photo) => !photo.localPhotoFile.isNotNullAndExists()));
                        if (removedPhotos > 0) {
                            modelWasModified = true;
                        }
                    }
                    return true;
                }
                catch (System.Exception exception) {
                    UnityEngine.Debug.LogException(exception);
                }
                return false;
            }));
            return modelWasModified;
        }

        public static System.Boolean fixFloorplanLocalFileNames(this SlideContainer self) {
            System.Boolean modelWasModified = false;
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                try {
                    Floorplan floorplan = elem as Floorplan;
                    if (floorplan != null && floorplan.localPathToFloorplanImg.isNotNullAndExists()) {
                        floorplan.localPathToFloorplanImg.renameFile(Floorplan.generateNewUniqueName(), false);
                        modelWasModified = true;
                    }
                    return true;
                }
                catch (System.Exception exception) {
                    UnityEngine.Debug.LogException(exception);
                    return false;
                }
            }));
            return modelWasModified;
        }

        public static System.Boolean fixNullSlides(this SlideContainer self) {
            if (self.slides.isNullOrEmpty()) {
                return false;
            }
            System.Boolean modelWasModified = false;
            System.Int32 removedSlidesFromMainList = self.slides.RemoveAll(new System.Predicate<Slide>((Slide childSlide) => childSlide == null));
            if (removedSlidesFromMainList > 0) {
                modelWasModified = true;
            }
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                Slide slide = elem as Slide;
                if (slide != null && slide.slideNodes != null) {
                    System.Int32 removedChildSlides = slide.slideNodes.RemoveAll(new System.Predicate<Slide>((Slide childSlide) => childSlide == null));
                    if (removedChildSlides > 0) {
                        modelWasModified = true;
                    }
                }
                return true;
            }));
            return modelWasModified;
        }

        public static System.Boolean fixEmptySlides(this SlideContainer self) {
            if (self.slides.isNullOrEmpty()) {
                return false;
            }
            System.Collections.Generic.List<Slide> slidesToRemove = new System.Collections.Generic.List<Slide>();
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                Slide slide = elem as Slide;
                if (slide != null && slide.is360Slide()) {
                    if (slide.markerV3 == null) {
                        slidesToRemove.Add(slide);
                    }
                    else if (slide.markerV3.slices.isNullOrEmpty() && slide.markerV3.local360PhotosToUpload.isNullOrEmpty()) {
                        slidesToRemove.Add(slide);
                    }
                }
                return true;
            }));
            slidesToRemove.ForEach(new System.Action<Slide>((Slide slide) => {
                slide.removeSlideFromHolo();
            }));
            return !slidesToRemove.isNullOrEmpty();
        }

        public static System.Boolean fixMarkerSelectionCanceledSlides(this SlideContainer self) {
            if (self.slides.isNullOrEmpty()) {
                return false;
            }
            System.Boolean modelWasModified = false;
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                Slide slide = elem as Slide;
                if (slide != null && slide.markerType == "-1" && slide.markerV3 != null) {
                    if (slide.markerV3.type == "TYPE_SLICED_CUBE") {
                        slide.markerType = "TYPE_CUBE";
                    }
                    else if (slide.markerV3.type == "TYPE_SLICED_SPHERE_V3") {
                        slide.markerType = "TYPE_SPHERE";
                    }
                    modelWasModified = true;
                }
                return true;
            }));
            return modelWasModified;
        }

        public static void fixBaseJsons(this SlideContainer self, CaldaDor.DataModel.Project proj) {
            if (!proj.isStatusSynced()) {
                return;
            }
            if (!proj.getBaseVersionOfSlideContainerJsonFile().isNotNullAndExists()) {
                RenraVo.SimpleUi.Util.IO.saveToJsonFile(self, proj.getBaseVersionOfSlideContainerJsonFile());
            }
            if (!proj.getBaseVersionOfProjectJsonFile().isNotNullAndExists()) {
                RenraVo.SimpleUi.Util.IO.saveToJsonFile(proj, proj.getBaseVersionOfProjectJsonFile());
            }
        }

        public static System.Boolean fixBrokenUrls(this SlideContainer self) {
            if (self == null || self.slides.isNullOrEmpty()) {
                return false;
            }
            System.Boolean modelWasModified = false;
            VisitorSlideContainerWalker.visit(self, new System.Func<System.Object, System.Boolean>((System.Object elem) => {
                try {
                    Slide slide = elem as Slide;
                    if (slide != null && !slide.thumbnailUrl.isNullOrEmpty() && slide.thumbnailUrl.Contains("https://storage.googleapis.comholo-files/")) {
                        slide.thumbnailUrl = CaldaDor.DataModel.Project.replaceBrokenUrlPrefix(slide.thumbnailUrl);
                        modelWasModified = true;
                    }
                    Floorplan floorplan = elem as Floorplan;
                    if (floorplan != null && !floorplan.url.isNullOrEmpty() && floorplan.url.Contains("https://storage.googleapis.comholo-files/")) {
                        floorplan.url = CaldaDor.DataModel.Project.replaceBrokenUrlPrefix(floorplan.url);
                        modelWasModified = true;
                    }
                    MarkerV3 markerV3 = elem as MarkerV3;
                    if (markerV3 != null) {
                        if (!markerV3.thumbnail.isNullOrEmpty() && markerV3.thumbnail.Contains("https://storage.googleapis.comholo-files/")) {
                            markerV3.thumbnail = CaldaDor.DataModel.Project.replaceBrokenUrlPrefix(markerV3.thumbnail);
                            modelWasModified = true;
                        }
                        if (!markerV3.originImageUrl.isNullOrEmpty() && markerV3.originImageUrl.Contains("https://storage.googleapis.comholo-files/")) {
                            markerV3.originImageUrl = CaldaDor.DataModel.Project.replaceBrokenUrlPrefix(markerV3.originImageUrl);
                            modelWasModified = true;
                        }
                    }
                    SlicePack slicePack = elem as SlicePack;
                    if (slicePack != null && !slicePack.sources.isNullOrEmpty()) {
                        for (System.Int32 i = 0; i < slicePack.sources.Count; i++) {
                            if (!slicePack.sources[i].isNullOrEmpty() && slicePack.sources[i].Contains("https://storage.googleapis.comholo-files/")) {
                                slicePack.sources[i] = CaldaDor.DataModel.Project.replaceBrokenUrlPrefix(slicePack.sources[i]);
                                modelWasModified = true;
                            }
                        }
                    }
                    return true;
                }
                catch (System.Exception exception) {
                    UnityEngine.Debug.LogException(exception);
                    return false;
                }
            }));
            return modelWasModified;
        }

    }
}
