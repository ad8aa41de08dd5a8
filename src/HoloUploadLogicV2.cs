/*
 * Decides whether a project, its slide container and every nested slide, marker, slice pack and
 * floorplan already have their assets on the server, and builds the two-stage task pipeline that
 * puts them there. prepareHoloForUpload collects the slides still needing upload and refuses to
 * start while the upload queue has pending tasks. startUploadProcess then fills the processing
 * queue; when that queue finishes, its callback saves the slide container, queues the upload tasks
 * for each slide and starts the upload queue. When the upload queue finishes, the holo file is
 * written and handed to uploadHoloZip, which uploads the zip and fills the project fields before
 * invoking the caller's callback. The checks all go through IsTrue/IsFalse/AreEqual, which log
 * only when asked to and return the condition unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using static HoloUpload;
using CaldaDor;

public static class HoloUploadLogicV2
{
    /// <summary>
    /// Combines the checks with &amp;=, which in C# evaluates its right side even once the result
    /// is already false, so with logging on every failing condition is logged, not just the first.
    /// The projectZipSize result is not folded into isFinished, so it only logs.
    /// </summary>
    public static bool isProjectUploadFullyFinished(this Project self, bool showAssertionsIfNotFullyUploaded)
    {
        bool isFinished = IsTrue(self != null, showAssertionsIfNotFullyUploaded);
        
        isFinished &= IsTrue(self.hasValidId(), showAssertionsIfNotFullyUploaded);
        isFinished &= IsFalse(self.fileUrl.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
        isFinished &= IsFalse(self.creatorId.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
        isFinished &= IsTrue(self.totalSize > 0, showAssertionsIfNotFullyUploaded);
        IsTrue(self.projectZipSize > 0, showAssertionsIfNotFullyUploaded);
        
        return isFinished;
    }

    public static bool allAssetsUploaded(this SlideContainer self, bool showAssertionsIfNotFullyUploaded)
    {
        bool areUpoaded = IsFalse(self == null, showAssertionsIfNotFullyUploaded);
        areUpoaded &= IsFalse(self.slides.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);

        // Slides are only visited when the container exists and has slides. The loop returns at
        // the first slide that fails, so later slides are neither checked nor logged, unlike the
        // Slide overload, which keeps checking its child nodes.
        if (areUpoaded)
        {
            foreach (Slide slide in self.slides)
            {
                if (!slide.allAssetsUploaded(showAssertionsIfNotFullyUploaded)) return false;
            }
        }
        
        return areUpoaded;
    }
    
    /// <summary>
    /// recursively checks for all assets up to the SlicePacks of each Marker
    /// </summary>
    /// <param name="self"></param>
    /// <returns></returns>
    public static bool allAssetsUploaded(this Slide self, bool showAssertionsIfNotFullyUploaded)
    {
        // A missing markerV3 or floorplanDetails counts as uploaded, and the || skips the nested
        // check in that case. Child nodes are checked only when everything so far passed; inside
        // the loop &= still visits each child after one fails. The thumbnail check at the end only
        // logs and does not change the result.
        bool allAssetsUploaded = IsTrue(self != null, showAssertionsIfNotFullyUploaded);
        
        allAssetsUploaded &= IsTrue(self.sId > 0, showAssertionsIfNotFullyUploaded);

        allAssetsUploaded &= self.markerV3 == null || self.markerV3.allAssetsUploaded(showAssertionsIfNotFullyUploaded);

        allAssetsUploaded &= self.floorplanDetails == null || self.floorplanDetails.allAssetsUploaded(showAssertionsIfNotFullyUploaded);

        if (allAssetsUploaded && self.slideNodes != null)
        {
            foreach(Slide node in self.slideNodes)
            {
                allAssetsUploaded &= node.allAssetsUploaded(showAssertionsIfNotFullyUploaded);
            }
        }
        IsFalse(self.thumbnailUrl.isNullOrEmpty(),  showAssertionsIfNotFullyUploaded, "Slide '"+self+"' has no thumbnail");
        return allAssetsUploaded;
    }

    public static bool allAssetsUploaded(this Floorplan self, bool showAssertionsIfNotFullyUploaded)
    {
        // All three fields are required, and the floorplan upload callback sets them together, so
        // a refused or failed upload leaves all three empty.
        bool allAssetsUploaded = IsFalse(self.url.isNullOrEmpty(), showAssertionsIfNotFullyUploaded, "Missing Floorplan.url");
        allAssetsUploaded &= IsFalse(self.blobKey.isNullOrEmpty(), showAssertionsIfNotFullyUploaded, "Missing Floorplan.blobKey");
        allAssetsUploaded &= IsFalse(self.md5hash.isNullOrEmpty(), showAssertionsIfNotFullyUploaded, "Missing Floorplan.md5hash");

        return allAssetsUploaded;
    }

    public static bool allAssetsUploaded(this MarkerV3 self, bool showAssertionsIfNotFullyUploaded)
    {
        // A missing thumbnail is only logged. onServer is set by the last task queued for the
        // marker in addUploadTasksIfNeeded, so a marker reads as uploaded only after that task has
        // run.
        bool allUploaded = IsTrue(self != null, showAssertionsIfNotFullyUploaded);
        IsFalse(self.thumbnail.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
        allUploaded &= IsTrue(self.onServer, showAssertionsIfNotFullyUploaded, "markerV3.onServer not set to true");
        allUploaded &= IsFalse(self.slices.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
        
        if (allUploaded)
        {
            foreach (SlicePack sp in self.slices)
            {
                allUploaded &= sp.allAssetsUploaded(showAssertionsIfNotFullyUploaded);
            }
        }
        return allUploaded;
    }    

    /**
	 * returns true if all assets of self are uploaded to the server
	 */
    public static bool allAssetsUploaded(this SlicePack self, bool showAssertionsIfNotFullyUploaded)
    {
        // A pack passes when it has sources, when any remaining localSources list matches sources
        // in length, and when every source is non-empty. Uploaded local entries are replaced by
        // null rather than removed, so the count stays stable. For example, localSources [null,
        // fileB] with sources [urlA, null] passes the count check but fails on the null second
        // source.
        bool uploadFinished = IsTrue(self != null, showAssertionsIfNotFullyUploaded);
        
        uploadFinished &= IsFalse(self.sources.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
        if (uploadFinished && !self.localSources.isNullOrEmpty())
        {
            uploadFinished &= AreEqual(self.localSources.Count, self.sources.Count, showAssertionsIfNotFullyUploaded);
        }
        if (uploadFinished)
        {
            foreach(string s in self.sources)
            {
                uploadFinished &= IsFalse(s.isNullOrEmpty(), showAssertionsIfNotFullyUploaded);
            }
        }

        return uploadFinished;
    }

    public static bool createAllProcessingTasks(this SlideContainer self, List<Slide> slidesToBeUploaded,
        FutureQueue<bool> processingQueue)
    {
        ValidationVisitors.validateLocalFiles(self);

        // The per-slide result of addProcessingTask is discarded, and the method returns true
        // whether or not any slide needed slicing.
        foreach (Slide currentSlide in slidesToBeUploaded)
        {
            addProcessingTask(currentSlide, processingQueue);
        }
        return true;
    }

    public static void createAllUploadingTasks(this SlideContainer self, Project holoProj,
        List<Slide> slidesToBeUploaded, FutureQueue<bool> uploadQueue, ICollection<ServerAsset> assets)
    {
        foreach (Slide currentSlide in slidesToBeUploaded)
        {
            addUploadingTask(currentSlide, holoProj, uploadQueue, assets);
        }
    }
    
    /// <summary>
    /// Collecting into a HashSet means a slide reachable through more than one path is listed once.
    /// Slides are filtered without logging, and the resulting list is reversed before it is
    /// returned.
    /// </summary>
    public static List<Slide> getSlidesToUpload(this SlideContainer self)
    {
        HashSet<Slide> slides = self.collectAllSlidesRecursively();

        List<Slide> slidesToBeUploaded = slides
            .Filter(s => !allAssetsUploaded(s, showAssertionsIfNotFullyUploaded: false)).ToList();
        
        slidesToBeUploaded.Reverse();
        return slidesToBeUploaded;
    }
    
    /// <summary>
    /// Only slides that pass isValidToSlice get slicing tasks. The return value reports whether the
    /// marker queued any.
    /// </summary>
    private static bool addProcessingTask(this Slide self, FutureQueue<bool> processingQueue)
    {
        bool needsProcessing = false;
        
        if (SlicingExtensions.isValidToSlice(self))
        {
            needsProcessing = self.markerV3.addSlicingTasksIfNeeded(processingQueue);
        }

        return needsProcessing;
    }
    
    /// <summary>
    /// The floorplan task goes in ahead of this slide's marker tasks. self_needs_upload starts true
    /// and becomes false when the marker is null or has no slices. The thumbnail-copy task is
    /// queued for every slide, floorplan slides included.
    /// </summary>
    private static bool addUploadingTask(this Slide self, Project holoProj, FutureQueue<bool> uploadQueue, ICollection<ServerAsset> assets)
    {
        if (self.isFloorplanSlide() && !allAssetsUploaded(self.floorplanDetails, showAssertionsIfNotFullyUploaded: false))
        {
            uploadQueue.addTask(newFloorplanUploadTask(self, holoProj, assets));
        }

        bool self_needs_upload = true;
        self_needs_upload &= self.markerV3.addAllUploadTasks(uploadQueue, assets);
        self.AddUploadTaskAfterMarkerUploaded(holoProj, uploadQueue);
        
       return self_needs_upload;
    }

    /// <summary>
    /// The error is logged only for a non-floorplan slide without a marker. The queued task runs
    /// after the marker's own final task, so markerV3.thumbnail has already been set when it is
    /// copied into thumbnailUrl.
    /// </summary>
    private static void AddUploadTaskAfterMarkerUploaded(this Slide self, Project holoProj, FutureQueue<bool> uploadQueue)
    {
        if (self.markerV3 == null && !self.isFloorplanSlide())
        {
            Debug.LogError("slide: "+ self+ " doesn't have markerV3");
        }

        uploadQueue.addTask(() =>
        {
            if (self.markerV3 != null)
            {
                self.thumbnailUrl = self.markerV3.thumbnail;
            }

            HoloUploadLogicV1.setMarkerName(self, null);
            return true;
        });
    }
    
    /// <summary>
    /// Returns false for a missing marker so the caller's self_needs_upload becomes false.
    /// </summary>
    public static bool addAllUploadTasks(this MarkerV3 self, FutureQueue<bool> uploadQueue, ICollection<ServerAsset> assets)
    {
        if (self == null) return false;

        bool needs_upload = addUploadTasksIfNeeded(self, uploadQueue, assets);
        
        return needs_upload;
    }

    /// <summary>
    /// For one marker the queue receives, in this order: the original-image task, then for each
    /// slice pack its slice tasks and cleanup task, and finally the thumbnail/onServer task. The
    /// method returns false only when there are no slices and true otherwise, even if no pack had
    /// local files to queue.
    /// </summary>
    private static bool addUploadTasksIfNeeded(MarkerV3 self, FutureQueue<bool> uploadQueue, ICollection<ServerAsset> assets)
    {
        if (self.slices.isNullOrEmpty()) return false;

        addUploadOriginalImgTaskIfNeeded(self, uploadQueue);

        foreach (SlicePack sp in self.slices)
        {
            addUploadTasksIfNeeded(sp, uploadQueue, assets);
        }

        // Queued after every slice task, so by the time it runs the slice URLs are in place. The
        // thumbnail is the first non-null source of the last slice pack, or null if there is none.
        uploadQueue.addTask(() =>
        {
            // Last() is safe at run time only because the check at 207 required slices when the
            // task was queued. A pack whose sources list is null yields a null thumbnail through
            // ?..
            List<string> sources = self.slices.Last().sources;
            self.thumbnail = sources?.FirstOrDefault(x => x != null);
            // with every slice pack online, the sphere is loaded from the server from now on
            self.onServer = self.slices.All(sp => sp.allAssetsUploaded(showAssertionsIfNotFullyUploaded: false));

            // The list of local 360 photos is cleared only when the marker passes the full, logged
            // check and no slice pack still holds local sources. Otherwise it is kept so the
            // photos can be uploaded again later.
            if (!self.local360PhotosToUpload.isNullOrEmpty())
            {
                if (!self.allAssetsUploaded(showAssertionsIfNotFullyUploaded: true))
                {
                    Debug.LogError("MarkerV3 still had non uploaded assets, will not clear local360PhotosToUpload");
                }else {
                    // A pack whose slices all uploaded has already had localSources set to null by
                    // its cleanup task, so only packs with files still pending are counted here.
                    var x = self.slices.Filter(sp => !sp.localSources.isNullOrEmpty());
                    if (x.Count() > 0)
                    {
                        Debug.LogError("MarkerV3 still had non null local sources, will not clear local360PhotosToUpload");
                    } else
                    {
                        self.local360PhotosToUpload = null;
                    }
                }
            }
            if (self.thumbnail.isNullOrEmpty())
            {// this can happen if photo has no slice pack, or none of its last pack's slices uploaded
                Debug.LogError("slide thumbnail is null/empty");
            }

            return true;
        });
        return true;
    }

    /// <summary>
    /// The task is always queued and decides when it runs whether a local photo file exists. Both
    /// the success and the error callbacks end the wait, so the task returns true either way; only
    /// success sets originImageUrl. The wait blocks whichever thread runs the task, polling every
    /// 100 ms, and exceptions go to the onException logger.
    /// </summary>
    private static void addUploadOriginalImgTaskIfNeeded(MarkerV3 self, FutureQueue<bool> uploadQueue)
    {
        uploadQueue.addTask(() =>
        {
            if (!(self.getLatestLocal360Photo() != null && self.getLatestLocal360Photo().localPhotoFile.isNotNullAndExists()))
            {
                return true; // done
            }

            bool isUploadDone = false;

            HoloRestHelper.uploadFileV2(self.getLatestLocal360Photo().localPhotoFile, "image/jpeg",
                (uploadUrl, md5hash) =>
                {
                    self.originImageUrl = uploadUrl;
                    Debug.Log("uploading original img finished successfully");
                    isUploadDone = true;
                }, (error) =>
                {
                    Debug.LogError(error);
                    isUploadDone = true;
                });
            while (!isUploadDone)
            {
                System.Threading.Thread.Sleep(100);
            }

            return true; // uploaded
        }, onCancel: null, onException: (e) =>
        {
            Log.e("failed uploading original img, caused by: "+e);
        });
    }
    
    /// <summary>
    /// Repairing the pack first keeps localSources indices aligned with sources slots. Each task
    /// receives its index i so it writes its URL to the same position in sources. The cleanup task
    /// is queued after all slice tasks of this pack, and a pack without local files gets no tasks
    /// and returns false.
    /// </summary>
    public static bool addUploadTasksIfNeeded(SlicePack sp, FutureQueue<bool> uploadQueue, ICollection<ServerAsset> assets)
    {
        fixErrorsInSlicePack(sp);
        
         if (sp.localSources.isNullOrEmpty()) return false;
         
        // Order is important for other systems as long as path is not included in the jump string!!!
        // For example sliceUploadJumpToFile uses the order itself as index for the jump positions
        for (int i = sp.localSources.Count - 1; i >= 0; i--)
        {
            FileX localSliceFile = sp.localSources[i];
            // tasks get queued in reverse order and then popped of from the front
            uploadQueue.addTask(newSliceUploadTask(sp, localSliceFile, i, assets));
        }
        uploadQueue.addTask(() =>
        {
            sp.clearLocalSourcesIfOnlyNullEntriesLeft(); // wont do anything the second time the task is executed

            // A null source is logged but does not fail the task.
            foreach (string source in sp.sources)
            {
                if (source == null) Debug.LogError("sp.sources entry was null");
            }

            return true;
        });
        return true;
    }

    /// <summary>
    /// An empty list also counts as having only null entries, because the loop never runs. For
    /// example, [] or [null, null] becomes null, while [null, fileC] is kept.
    /// </summary>
    public static void clearLocalSourcesIfOnlyNullEntriesLeft(this SlicePack sp, bool showErrors = true)
    {
        if (sp.localSources == null) return;
        if (onlyNullEntriesLeft(sp, showErrors))
        {
            sp.localSources = null;
        }
    }

    /// <summary>
    /// Stops at the first non-null entry and, when showErrors is set, logs the whole pack
    /// serialized as JSON.
    /// </summary>
    private static bool onlyNullEntriesLeft(SlicePack sp, bool showErrors)
    {
        foreach (FileX localSource in sp.localSources)
        {
            if (localSource != null)
            {
                if (showErrors) Log.e("there was a non-null entry left in localSources! SlicePack=" + IO.newDefaultJsonWriter().Write(sp));
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// this method serves as a safty net for already existent slicepacks which suffered
    /// from this bug
    /// </summary>
    private static void fixErrorsInSlicePack(SlicePack sp)
    {
        // Repairs run only when sources is non-empty. A 1x1 pack with 3 sources keeps only the
        // first; a 2x1 pack with 4 sources keeps the first and the last.
        if (!sp.sources.isNullOrEmpty())
        {
            // legacy holo with wrong slice pack sources
            if (sp.dimX == 1 && sp.dimY == 1 && sp.sources.Count > 1)
            {
                string first = sp.sources.First();
                sp.sources.Clear();
                sp.sources.Add(first);
            }
            else if (sp.dimX == 2 && sp.dimY == 1 && sp.sources.Count > 2)
            {
                string first = sp.sources.First();
                string last = sp.sources.Last();
                sp.sources.Clear();
                sp.sources.Add(first);
                sp.sources.Add(last);
            }
            
            // The local list is padded with nulls at the front up to dimX*dimY. For example, in a
            // 2x1 pack, [fileB] becomes [null, fileB], so fileB keeps index 1 and matches its
            // sources slot.
            if (!sp.localSources.isNullOrEmpty() && sp.localSources.Count < sp.dimX * sp.dimY)
            {
                while (sp.localSources.Count < (sp.dimX * sp.dimY))
                {
                    sp.localSources.Insert(0, null);
                }
            }
        }
    }

    /// <summary>
    /// An empty URL ends the task without setting any field, so the floorplan still counts as not
    /// uploaded. On success, the url, the blob key, the md5, the slide thumbnail, the file renamed
    /// inside the project folder and the cleared local path together make the Floorplan check pass.
    /// An error only logs, and the task still returns true after the 100 ms polling wait.
    /// </summary>
    private static System.Func<bool> newFloorplanUploadTask(this Slide floorplanSlide, Project holoProj, ICollection<ServerAsset> assets)
    {
        return () =>
        {
            bool uploadDone = false;
            FileX fileToUpload = floorplanSlide.floorplanDetails.localPathToFloorplanImg;

            // we do this instead of adding the task directly, because task can be executed directly if queue is empty
            // and then we end up with duplicated shards

            HoloRestHelper.uploadFileV2(fileToUpload, "image/jpeg",
                (uploadUrl, md5hash) => // sliceUploadTask
                {
                    // a refused signed url: no address, the floorplan stays local
                    if (uploadUrl.isNullOrEmpty()) { uploadDone = true; return; }
                    floorplanSlide.floorplanDetails.url = uploadUrl;
                    floorplanSlide.floorplanDetails.blobKey = getBlobkeyFromUrl(uploadUrl);
                    floorplanSlide.floorplanDetails.md5hash = md5hash;

                    floorplanSlide.thumbnailUrl = uploadUrl;

                    floorplanSlide.floorplanDetails.renameWithUrl(holoProj.getProjectFolder());
                    floorplanSlide.floorplanDetails.localPathToFloorplanImg = null;
                    Debug.Log("floorplanUploadTask finished successfully");
                    uploadDone = true;
                }, (err) => // sliceUploadTask
                {
                    Debug.LogError("HoloRestHelper.uploadFile(floorplanImage, error: " + err);
                    uploadDone = true;
                });
            while (!uploadDone)
            {
                System.Threading.Thread.Sleep(100);
            }

            return true; // uploaded
        };
    }

    /// <summary>
    /// Returns the last '/' segment; for "a/b/c" that is "c", and a URL ending in '/' gives an
    /// empty string.
    /// </summary>
    private static string getBlobkeyFromUrl(string uploadUrl)
    {
        return uploadUrl.Split('/').Last();
    }

    /// <summary>
    /// A null file produces a null task instead of a function. Otherwise the task blocks, polling
    /// every 100 ms, until either callback sets the flag.
    /// </summary>
    private static System.Func<bool> newSliceUploadTask(this SlicePack sp, FileX localSliceFile, int targetPosInSources, ICollection<ServerAsset> assets)
    {
        if (localSliceFile == null)
        {
            Debug.LogError("newSliceUploadTask - can't add upload slice task, local slice file null");
            return null;
        }

        return () =>
        {
            bool isUploadDone = false;

            // we do this instead of adding the task directly, because task can be executed directly if queue is empty
            // and then we end up with duplicated shards

            HoloRestHelper.uploadFileV2(localSliceFile, "image/jpeg", (uploadUrl, md5hash) => // sliceUploadTask
            {
                // A refused signed url calls back without an address: the task ends (the slice stays local).
                if (uploadUrl.isNullOrEmpty()) { isUploadDone = true; throw new System.Exception("upload.uploadUrl is null/empty"); }
                if (sp.sources == null) sp.sources = new List<string>();

                // Pads sources to localSources.Count first, so slots can be filled out of order as
                // tasks finish.
                insertAtIndex(sp.sources, sp.localSources.Count, targetPosInSources, uploadUrl);

                // When the copy fails, the local entry is kept, so the slice still shows as
                // pending and the pack will not be cleared.
                if (!HoloModelExtensions.copySphereSliceFileToUrlHash(sp, targetPosInSources))
                {
                    Debug.LogError("renameSphereSliceFileToUrlHash did not work");
                } else
                {
                    // set to null so we know not to upload file again
                    // have to do this because if last upload goes faster than last slue the holo could
                    // be saved with local slice and it wont get overwritten by the one with url
                    // would lead to non uploaded sources in holo
                    var removed = sp.localSources.Replace(localSliceFile, null);
                    // Also flags the same file appearing twice in localSources, since only one
                    // entry may have been replaced.
                    if (!removed || sp.localSources.Contains(localSliceFile))
                    {
                        Debug.LogError("localSources still contains local file");
                    }
                }
                

                Debug.Log("newSliceUploadTask finished successfully");
                isUploadDone = true;
            }, (string error) => // sliceUploadTask
            {
                Debug.LogError(error);
                isUploadDone = true;
            });
            while (!isUploadDone)
            {
                System.Threading.Thread.Sleep(100);
            }

            return true; // uploaded
        };
    }
    
    /// <summary>
    /// For example, with sources [], localSourcesCount 3 and targetIndex 2, sources becomes [null,
    /// null, url]. An index at or past the padded length throws, and an empty URL is logged but
    /// still written.
    /// </summary>
    public static void insertAtIndex(List<string> sources, int localSourcesCount, int targetIndex, string uploadUrl)
    {
        while(sources.Count < localSourcesCount)
        {
            sources.Add(null);
        }

        if (uploadUrl.isNullOrEmpty())
        {
            Debug.LogError("upload Url is null/empty");
        }
        sources[targetIndex] = uploadUrl;
    }

    /// <summary>
    /// The JSON round trip builds a separate ProjectUpload, so attaching savedAssets does not
    /// change holoProj. ToList takes a snapshot of the current server assets.
    /// </summary>
    public static void uploadHoloProject(this Project holoProj, System.Action<HoloResponse> onUploaded)
    {
        // do this deep copy because some fields are private in ProjectUpload and we dont want to annotate everything
        ProjectUpload projToUpload = IO.newDefaultJsonReader().Read<ProjectUpload>(IO.newDefaultJsonWriter().Write(holoProj));
        
        List<ServerAsset> getServerAssets = HoloUploadHelper.instance().getServerAssets().ToList();
        projToUpload.savedAssets = getServerAssets;

        HoloRestHelper.uploadHoloProject(projToUpload, onUploaded);
    }

    public static void prepareHoloForUpload(this Project projToUpload, SlideContainer slideContainer,
        UnityAction onHoloPreparedForUpload, UnityAction<string> callbackErr = null)
    {
        FileX folder = projToUpload.getProjectFolder();

        // The holo file path is the project folder plus "<folder name>.holo".
        FileX holoFile = folder.getChild(folder.name + ".holo");

        // Slides are collected and the progress screen is shown before the queue check, so a
        // cancelled run still shows 0 and then 100.
        List<Slide> slidesToBeUploaded = slideContainer.getSlidesToUpload();
        string taskName = "uploadHoloToServer w. size " + slidesToBeUploaded.Count;
        Debug.Log(taskName);
                
        HoloUploadHelper.instance().setTaskName(taskName);
        
        ProgressScreen.showProgress(taskName, 0);

        var processingQueue = HoloUploadHelper.instance(false).getProcessingQueue();
        var uploadQueue = HoloUploadHelper.instance(false).getUploadQueue();
        // Pending uploads stop the whole preparation (the caller gets the error), but pending
        // processing is aborted and replaced, since processing tasks are rebuilt below.
        if (uploadQueue.hasPendingTasks())
        {
            Log.e("prepareHoloForUpload canceled because there are still tasks in the queues");
            ProgressScreen.showProgress(taskName, 100);
            if (callbackErr != null) callbackErr("prepareHoloForUpload canceled because there are still tasks in the queues");
            return;
        }
        
        if (processingQueue.hasPendingTasks())
        {
            Log.e("processingQueue.hasPendingTasks() will abort processingQueue");
            processingQueue.AbortAndCancelAllTasks();
        }

        // The edit button is removed for any access level other than exactly "public", including
        // null.
        slideContainer.premium.removeEditButton = !"public".Equals(projToUpload.accessLevel);
        
        System.Action<FileX> OnFinalHoloFileGenerated = zippedHoloFile =>
        {
            projToUpload.uploadHoloZip(zippedHoloFile, slideContainer, onHoloPreparedForUpload, callbackErr);
        };
        
        // the upload process shows its own progress from here on
        ProgressScreen.showProgress(taskName, 100);
        startUploadProcess(projToUpload, slideContainer, slidesToBeUploaded, holoFile, processingQueue, uploadQueue,
            OnFinalHoloFileGenerated, callbackErr);
    }
    
    /// <summary>
    /// Creator ids are filled from the logged-in user only when empty, and originalCreatorId falls
    /// back to the creator. Sizes come from the uploaded zip file, and tags are set only when none
    /// exist. The error callback is handed straight to the upload and may be null.
    /// </summary>
    private static void uploadHoloZip(this Project p, FileX holoFile, SlideContainer slideContainer,
        UnityAction onHoloPreparedForUpload, UnityAction<string> callbackErr)
    {
        Debug.Log("uploadHoloZip (Final holo file was generated)");

        HoloRestHelper.uploadFileV2(holoFile, "application/zip", (uploadUrl, md5hash) =>
        {
            string loggedInUserId = UserManager.Instance.loggedInUser.userId;
            if(p.creatorId.isNullOrEmpty()) p.creatorId = loggedInUserId;
            if(p.originalCreatorId.isNullOrEmpty()) p.originalCreatorId = p.creatorId;
            
            if(p.thumbnailUrl.isNullOrEmpty()) p.thumbnailUrl = slideContainer.slides[0].thumbnailUrl;
            p.fileUrl = uploadUrl;
            p.totalSize = holoFile.sizeInBytes;
            p.projectZipSize = (long) p.totalSize;
            p.paid = p.calcIfProjectsNeedToBePaidProject(slideContainer);

            // create tags for demo
            if (p.tags.isNullOrEmpty()) p.tags = new List<string> {"tour", "jobwalk"};

            onHoloPreparedForUpload.Invoke();

        }, callbackErr);
    }

    /// <summary>
    /// Upload tasks are created only inside the processing queue's finish handler, so they see the
    /// files produced by slicing. Both handlers are assigned before processingQueue.start, which
    /// runs last.
    /// </summary>
    private static void startUploadProcess(this Project holoProj, SlideContainer slideContainer,
        List<Slide> slidesToBeUploaded, FileX holoFile, FutureQueue<bool> processingQueue, FutureQueue<bool> uploadQueue,
        System.Action<FileX> OnFinalHoloFileGenerated, UnityAction<string> callbackErr)
    {
        if (slideContainer.getSlides().isNullOrEmpty())
        {
            if (callbackErr != null) callbackErr("slides are empty!");
            return;
        }

        string taskName = "startUploadProcess w. size " + slidesToBeUploaded.Count;
        ProgressScreen.showProgress(taskName, 0);

        slideContainer.createAllProcessingTasks(slidesToBeUploaded, processingQueue);
        
        uploadQueue.OnFinishedLastTask = () =>
        {
            // Missing assets are logged, but the holo file is still written and passed on.
            if(!slideContainer.allAssetsUploaded(showAssertionsIfNotFullyUploaded: true))
            {
                Debug.LogError("when OnFinishedLastTask was called there were still not all assets uploaded");
            }
            
            slideContainer.writeHoloFile(holoFile);
            ProgressScreen.showProgress(taskName, 100);
            OnFinalHoloFileGenerated(holoFile);
        };

        processingQueue.OnFinishedLastTask = () =>
        {
            // The container is saved before the asset list is reset and refetched and before the
            // upload tasks are built from it.
            IO.saveToJsonFile(slideContainer, holoProj.getSlideContainerFileUnzipped());

            HoloUploadHelper.instance(false).resetAssets();
            ICollection<ServerAsset> assets = HoloUploadHelper.instance(false).getServerAssets();
            slideContainer.createAllUploadingTasks(holoProj, slidesToBeUploaded, uploadQueue, assets);
            setupProgressBroadcast(holoProj, slideContainer, uploadQueue, "Uploading.. ", 45);
            
            uploadQueue.start(-1);
        };
        setupProgressBroadcast(holoProj, slideContainer, processingQueue, "Processing.. ", 0);
        processingQueue.start(-1);
    }

    /// <summary>
    /// The task count is read once, when the broadcast is set up, and a queue with no tasks gets no
    /// handler. The percentage is the offset plus 45*n/count in integer math; for example, with
    /// count 10 and offset 45, the 4th task gives 45+180/10 = 63, shown as "63 %". Processing
    /// therefore spans 0–45 and uploading 45–90. Each task start also saves the slide container.
    /// </summary>
    private static void setupProgressBroadcast(Project holoProj, SlideContainer slideContainer,
        FutureQueue<bool> queue, string statusText, int percentageOffset)
    {
        int currentTaskNr = 0;
        int taskCount = queue.getTasksCount();
        if (taskCount == 0) return;
        queue.onStartingNextTask = () =>
        {
            currentTaskNr++;
            EventBus.Broadcast("Update project status", holoProj, statusText + getProgressText((percentageOffset + ((45*currentTaskNr) / taskCount))));
            
            IO.saveToJsonFile(slideContainer, holoProj.getSlideContainerFileUnzipped());

        };
    }

    private static string getProgressText(int progress)
    {
        return  progress+ " %";
    }
    
    /// <summary>
    /// Logs "Assert failed" when no message is given. AreEqual builds its own message; for example,
    /// expected 3 and actual 2 gives "(exp)3!=2(act)".
    /// </summary>
    private static bool IsTrue(bool condition, bool showErr, string err = null)
    {
        if (showErr && !condition) Log.e(err.isNullOrEmpty() ? "Assert failed" : err);
        return condition;
    }
    private static bool IsFalse(bool condition, bool showErr, string err = null)
    {
        return IsTrue(!condition, showErr, err);
    }
    private static bool AreEqual(int expected, int actual, bool showErr, string err = null)
    {
        return IsTrue(expected.Equals(actual), showErr, err.isNullOrEmpty() ? "(exp)" + expected + "!=" + actual + "(act)" :err);
    }
}
