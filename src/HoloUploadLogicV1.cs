using System.Collections.Generic;
using System.Linq;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// A helper class that wraps the necessary tasks to slice and upload a slide's image resources plus the full 360 scene image.
/// It keeps track of the created urls, that get stored in the slide's scene/marker
/// </summary>
public static class HoloUploadLogicV1
{
    /// <summary>
    /// Assigned nowhere in this class; holds no state that the upload flow reads.
    /// </summary>
    private static UnityAction<string> aun;

    [System.Obsolete("use slide.allAssetsUploaded() instead")]
    public static bool hasPendingUploadItems(this Slide s)
    {
        // A slide counts as pending when it holds local photos but lacks either its thumbnail or a
        // fully uploaded marker; child slides are checked below.
        if (s.hasOneOrMoreLocalPhotos() && !HoloUploadLogicV1.hasUploadedInformation(s))
        {
            return true;
        }

        if (s.slideNodes != null)
        {
            // Recurses depth first and stops at the first child with pending items, so one pending
            // leaf makes every ancestor pending.
            foreach (Slide cs in s.slideNodes)
            {
                if (cs.hasPendingUploadItems())
                {
                    return true;
                }
            }
        }

        return false;
    }

    [System.Obsolete("use slide.allAssetsUploaded() instead")]
    public static bool hasUploadedInformation(this Slide slide)
    {
        // Both the slide thumbnail and the marker state must be present; a null markerV3 goes to
        // the marker extension with a null receiver.
        return !slide.thumbnail.isNullOrEmpty() && slide.markerV3.hasUploadedInformation();
    }

    [System.Obsolete("use markerV3.allAssetsUploaded() instead")]
    internal static bool hasUploadedInformation(this MarkerV3 markerV3)
    {
        // Requires the marker thumbnail as well as every slice url, so a marker whose slices are
        // all uploaded still reports false until its thumbnail is set.
        if (!markerV3.thumbnail.isNullOrEmpty() && markerV3.hasAllSlicesUploaded())
        {
            return true;
        }
        
        return false;
    }

    [System.Obsolete("Use .allAssetsUploaded() instead")]
    public static bool isUrlAvailable(this MarkerV3 markerV3)
    {
        if (markerV3.slices.isNullOrEmpty())
        {
            return false;
        }

        // True as soon as any single pack has sources, so this answers "is at least one url
        // present", not "are all urls present".
        foreach (SlicePack pack in markerV3.slices)
        {
            if (!pack.sources.isNullOrEmpty())
            {
                return true;
            }
        }
        
        return false;
    }

    [System.Obsolete("Use .allAssetsUploaded() instead")]
    public static bool allSlicesUploaded(this Slide slide)
    {
        if (slide.markerV3 == null || slide.markerV3.slices.isNullOrEmpty())
        {
            Debug.Log("no slices found in " + slide.markerV3);
            return false;
        }

        for (int i = 0; i < slide.markerV3.slices.Count; i++)
        {
            // Compares counts only: a pack with 3 local files and 3 urls passes even if some urls
            // are empty strings. A null sources or localSources list throws here.
            if (slide.markerV3.slices[i].sources.Count != slide.markerV3.slices[i].localSources.Count)
            {
                return false;
            }
        }
        return true;
    }

    [System.Obsolete("Use .allAssetsUploaded() instead")]
    public static bool hasAllSlicesUploaded(this MarkerV3 markerV3)
    {
        if (markerV3.slices.isNullOrEmpty())
        {
            Debug.Log("no slices found in " + markerV3.name);
            return false;
        }

        for (int i = 0; i < markerV3.slices.Count; i++)
        {
            // Unlike the count check above, this rejects a pack with no urls at all and any empty
            // url inside a pack, but ignores how many local files there were.
            if (markerV3.slices[i].sources.isNullOrEmpty())
            {
                return false;
            }

            for (int j = 0; j < markerV3.slices[i].sources.Count; j++)
            {
                if (markerV3.slices[i].sources[j].isNullOrEmpty())
                {
                    return false;
                }
            }
        }
        return true;
    }

	[System.Obsolete("Use .allAssetsUploaded() instead")]
	internal static bool hasOnlineFloorplan(this Floorplan floorplan)
    {
        return floorplan != null && floorplan.url != null;
    }

    [System.Obsolete]
    public static void uploadSlicesAndThumbnail(this Slide slide, UnityAction onCompleteProcessingDone)
    {
        // The same task name is passed again with 100 once every pack reports done, so the two
        // calls must use one string.
        string taskNameUploadSlices = "queueUploadOfSlicedImges";
        ProgressScreen.showProgress(taskNameUploadSlices);
        bool uploadFailed = false;

        uploadSlicedImgesV2(slide.markerV3,
            onAllSlicePacksUploaded(slide, onCompleteProcessingDone, taskNameUploadSlices), 
            err =>
            {
                Debug.Log("Err in uploadSlicedImgesV2: " + err);
                if (uploadFailed)
                {
                    return;
                }
                uploadFailed = true;
                ProgressScreen.showProgress(taskNameUploadSlices, 100);
                onCompleteProcessingDone?.Invoke();
            });
    }

    [System.Obsolete("use upload logic v3", true)]
    static UnityAction<ICollection<HoloUpload.ServerAsset>> onAllSlicePacksUploaded(Slide slide, UnityAction onCompleteProcessingDone, string taskName)
    {
        return respData => 
        {
            // Runs once, when the first completed pack finds all packs done.
            Debug.Log("onAllSlicePacksUploaded for slide " + slide);
            // Check for last finishing and mark upload as done. Only then we can proceed creating the thumbnail, because
            // it uses urls from the slice server responses. 
            slide.markerV3.slices.ForEach(s =>
            {
            });
            slide.markerV3.slices.ForEach(s =>
            {
            });
            ProgressScreen.showProgress(taskName, 100);
            string taskNameThumb = "createAndQueueUploadOfThumbnail";
            ProgressScreen.showProgress(taskNameThumb);

            // A thumbnail is only generated when the slide has no thumbnail url yet; otherwise the
            // first url of the last pack becomes the thumbnail.
            if (slide.thumbnailUrl.isNullOrEmpty())
            {
                // The thumbnail is made from the newest local 360 photo and written next to it.
                FileX file = slide.markerV3.getLatestLocal360Photo().localPhotoFile;
                SphereSlicingUtils.createThumbnail(file, file.parentDir, thumbFile => 
                {
                    if (thumbFile != null)
                    {
                        HoloFileUploadQueue.addFileToUploadQueue(thumbFile, (thumbnailUpload, index) =>
                        {
                            thumbnailUpload.type = "Thumbnail";
                            slide.markerV3.thumbnail = thumbnailUpload.uploadUrl;
                            slide.thumbnailUrl = slide.markerV3.thumbnail;
                            // The marker and slide thumbnail are set before setMarkerName, so the
                            // completion callback sees them filled.
                            setMarkerName(slide, onCompleteProcessingDone);
                        }, err =>
                        {
                            Log.e("thumbnail upload failed: " + err);
                            setMarkerName(slide, onCompleteProcessingDone);
                        });
                    }
                    else
                    {
                        Log.e("thumbnail empty!");
                        // Here setMarkerName, and so the completion callback, runs before
                        // thumbnailUrl is assigned on the next line; the callback sees the old
                        // value.
                        setMarkerName(slide, onCompleteProcessingDone);
                        slide.thumbnailUrl = slide.markerV3.slices.Last().sources.First();
                    }
                });
            }
            else
            {
                setMarkerName(slide, onCompleteProcessingDone);
                // Same order as the failed-thumbnail branch: the callback fires before
                // thumbnailUrl changes. Throws if the last pack has no sources.
                slide.thumbnailUrl = slide.markerV3.slices.Last().sources.First();
            }
        };
    }

    internal static void setMarkerName(this Slide slide, UnityAction onProcessingDone)
    {

        string taskNameThumb = "createAndQueueUploadOfThumbnail";
        // Closes the progress entry opened for thumbnail creation, also on paths where no
        // thumbnail was created.
        ProgressScreen.showProgress(taskNameThumb, 100);

        if (slide.hasOneOrMoreLocalPhotos() && slide.markerV3 != null)
        {
            // The marker is named after the newest local photo file, only when local photos exist.
            slide.markerV3.name = slide.markerV3.getLatestLocal360Photo().localPhotoFile.getFileName();
        }

        onProcessingDone?.Invoke();
    }

    [System.Obsolete]
    static void uploadSlicedImgesV2(MarkerV3 m, UnityAction<ICollection<HoloUpload.ServerAsset>> onMarkerFullyUploaded, UnityAction<string> callbackErr)
    {
        // The responses from the ServerAssets HoloUpload responses that could come out of multiple uploads into
        // different buckets
        ICollection<HoloUpload.ServerAsset> uploadRespData = new HashSet<HoloUpload.ServerAsset>();
        bool markerReported = false;

        // the callback may be called multiple times when multiple packs are created, which is true for multi dim packs

        // check if all upload urls are filled then call onMarkerFullyUploaded(uploadRespData) if that's the case
        foreach (SlicePack sp in m.slices)
        {
            // Each pack gets the same shared response set, so the set grows across packs; a
            // HashSet keeps a repeated asset from being counted twice.
            uploadSlicedImgesV2(sp,
                uploadRespData,

                    a =>
                    {
                        // Re-checks every pack on each completion instead of counting callbacks,
                        // so packs that finish in any order lead to the final call, which is made
                        // only once.
                        bool allSlicePacksUploaded = true;
                        foreach (SlicePack s in m.slices)
                        {
                            allSlicePacksUploaded &= s.allAssetsUploaded(false);
                        }

                        Debug.Log("allSlicePacksUploaded=" + allSlicePacksUploaded + ", m.slices.count=" + m.slices.Count);

                        if (allSlicePacksUploaded && !markerReported)
                        {
                            markerReported = true;
                            onMarkerFullyUploaded(uploadRespData);
                        }
                    },
                        callbackErr);
        }
    }

    [System.Obsolete]
    private static void uploadSlicedImgesV2(SlicePack s, ICollection<HoloUpload.ServerAsset> uploadRespData, UnityAction<ICollection<HoloUpload.ServerAsset>> onOneSlicePackUploaded, UnityAction<string> callbackErr)
    {
        // take care that the sources are cleared when we have local sources available

        if (!s.sources.isNullOrEmpty())
        {
            // this warning represents uploading errors that shouldn't happen when only uploading single images to each pack. This function is also used by the multi dimensional upload.
            Log.e("uploadSlicedImgesV2 s.sources was not empty, this should only happen rarly");
        }

        if (!s.localSources.isNullOrEmpty())
        {
            // Clearing the old urls makes the pack look not uploaded until new urls arrive; the
            // upload callbacks recreate the list.
            s.sources = null;

            uploadSlicesPackV2(s,
            response =>
            {
                uploadRespData.Add(response);
                try
                {
                    // this check warns when reusing a slice pack for uploading multiple local sources in it.
                    // not sure if this happens in the regular upload but it is likely
                    if (s.sources.Count != s.localSources.Count)
                    {
                        Log.e("uploadSlicedImgesV2::uploadSlicesPackV2 localSources!=sources");
                    }
                }
                catch (System.Exception exc)
                {
                    Debug.LogException(exc);
                }
                Debug.Log("Uploaded pack " + s);
                onOneSlicePackUploaded(uploadRespData);
            }, callbackErr);
        }
        else
        {
            // since we are not doing any work here, let's call the "done" callback so our counters can be incremented and the upload can proceed even if no real upload was necessary
            onOneSlicePackUploaded(uploadRespData);
        }
    }

    [System.Obsolete]
    private static void uploadSlicesPackV2(SlicePack slicesPack, UnityAction<HoloUpload.ServerAsset> onOneSlicePackUploaded, UnityAction<string> callbackErr)
    {
        Debug.Log("uploadSlicesPackV2 with slicesPack=" + slicesPack.dimX);

        // A pack with dimX 1 holds one image and is uploaded directly; wider packs upload every
        // local file through the indexed path.
        if (slicesPack.dimX == 1)
        {
            HoloFileUploadQueue.addFileToUploadQueue(slicesPack.localSources[0],
                (response, index) =>
                {

                    if (slicesPack.sources == null)
                    {
                        slicesPack.sources = new List<string>();
                        slicesPack.uploadedLocalSources = new HashSet<FileX>();
                    }

                    // Guards against a repeated response for the same file adding a second url,
                    // which would break the sources and localSources count match.
                    if (!slicesPack.uploadedLocalSources.Contains(slicesPack.localSources[0]))
                    {
                        slicesPack.uploadedLocalSources.Add(slicesPack.localSources[0]);
                        slicesPack.sources.Add(response.uploadUrl);
                    }
                    else
                    {
                        Log.e("multiple slices detected at uploadSlicesPackV2");
                    }

                    onOneSlicePackUploaded?.Invoke(response);

                }, callbackErr);
        }
        else
        {
            uploadSlicesPackMultiDim(slicesPack, onOneSlicePackUploaded, callbackErr);
        }
    }

    [System.Obsolete]
    private static void uploadSlicesPackMultiDim(SlicePack slicesPack, UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded, UnityAction<string> callbackErr)
    {
        // there is a race condition for us to determine when the list of urls is complete. 
        // As a workaround for this, we keep track of the amount of finished file uploads by
        // using an extra temporary array where we keep track of all the urls as we receive them
        // and as soon as the fill amount of them has been reached we have the original assets
        // storage be filled again at the gridIndex positions. An overhang of references that's
        // not going to be used later should be garbage collected eventually.

        string[] orderedUploadedSliceUrls = new string[slicesPack.localSources.Count];

        for (int i = 0; i < slicesPack.localSources.Count; i++)
        {
            uploadSlicesPackMultiDimV2(slicesPack, onSlicePackFullyUploaded, callbackErr, orderedUploadedSliceUrls, i);
        }
    }


    [System.Obsolete]
    private static void uploadSlicesPackMultiDimV2(SlicePack slicesPack, UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded, UnityAction<string> callbackErr, string[] orderedUploadedSliceUrls, int i)
    {
        HoloFileUploadQueue.addFileToUploadQueueWithIndex(
            slicesPack.localSources[i],
            i,
            (response, index) =>
            {
                if (slicesPack.sources == null)
                {
                    slicesPack.sources = new List<string>();
                    slicesPack.uploadedLocalSources = new HashSet<FileX>();
                }

                // The index from the queue, not arrival order, sets the slot, so the urls end up
                // in localSources order.
                orderedUploadedSliceUrls[index] = response.uploadUrl;
                slicesPack.uploadedLocalSources.Add(slicesPack.localSources[index]);

                // The urls are copied into sources only once every local file has reported, so
                // sources never holds a partial or out-of-order list. A repeated response for one
                // file does not raise the set count.
                if (slicesPack.localSources.Count == slicesPack.uploadedLocalSources.Count)
                {
                    for (int j = 0; j < orderedUploadedSliceUrls.Length; j++)
                    {
                        slicesPack.sources.Add(orderedUploadedSliceUrls[j]);
                    }
                }

                // Checked on every response, so after the final copy a later repeated response can
                // invoke completion again.
                if (slicesPack.allAssetsUploaded(false))
                {
                    if (slicesPack.uploadedLocalSources.Count != slicesPack.sources.Count)
                    {
                        Log.e("slicesPack.source!=slicesPack.uploadedLocalSources.Count");
                    }

                    if (slicesPack.localSources.Count != slicesPack.sources.Count)
                    {
                        Log.e("slicesPack.source!=slicesPack.localSource");
                    }
                    // As soon as we reached the last slice's upload, we mark it as done. 
                    // This means we can proceed creating the "larger" files, i.e. the tiff with the original slices and the final big png
                    onSlicePackFullyUploaded?.Invoke(response);


                }

            }, callbackErr);

    }

    [System.Obsolete("use V2", true)]
    private static int uploadSlicesPackMultiDim(SlicePack slicesPack, UnityAction<HoloUpload.ServerAsset> onSlicePackFullyUploaded, UnityAction<string> callbackErr, string[] tempUrls, int sliceUploadCounter, int i)
    {
        HoloFileUploadQueue.addFileToUploadQueueWithIndex(
            slicesPack.localSources[i], 
            i, 
            (response, index) => 
            {
                // sliceUploadCounter is a parameter copied into the lambda, so each queued call
                // counts from its own starting value and the returned number is never updated by
                // the callbacks.
                sliceUploadCounter++;
                if (slicesPack.sources == null)
                {
                    slicesPack.sources = new List<string>();
                    slicesPack.uploadedLocalSources = new HashSet<FileX>();
                }

                tempUrls[index] = response.uploadUrl;

                if (slicesPack.localSources.Count == sliceUploadCounter)
                {
                    for (int j = 0; j < slicesPack.localSources.Count; j++)
                    {
                        if (!slicesPack.uploadedLocalSources.Contains(slicesPack.localSources[j]))
                        {
                            slicesPack.uploadedLocalSources.Add(slicesPack.localSources[j]);
                            slicesPack.sources.Add(tempUrls[j]);
                        }
                    }

                    if (slicesPack.uploadedLocalSources.Count != slicesPack.sources.Count)
                    {
                        Log.e("slicesPack.source!=slicesPack.uploadedLocalSources.Count");
                    }

                    if (slicesPack.localSources.Count != slicesPack.sources.Count)
                    {
                        Log.e("slicesPack.source!=slicesPack.localSource");
                    }
                    // As soon as we reached the last slice's upload, we mark it as done. 
                    // This means we can proceed creating the "larger" files, i.e. the tiff with the original slices and the final big png
                    onSlicePackFullyUploaded?.Invoke(response);
                }
                else
                {
                    Debug.Log("slicesPack " + slicesPack + " not yet fully uploaded, sliceUploadCounter=" + sliceUploadCounter);
                }
            }, 
        callbackErr);

        return sliceUploadCounter;
    }
}
