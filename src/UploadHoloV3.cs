using System;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using ZentaFen;

/// <summary>
/// Upload of a JobWalk tour: slicing and file uploads (HoloUploadLogicV2), then the project post.
/// A post rejected with a merge error runs the three-way merge with the online version and uploads
/// the merged tour. onUploaded only runs once the tour is synced.
/// </summary>
public static class UploadHoloV3
{
    public static void startUploadingJWProject(this Project project, Action<Project> onUploaded = null)
    {
        SlideContainer sc = project.getSlideContainer();
        if (sc == null)
        {
            uploadFailed(project, "no slides.json for " + project, null);
            return;
        }
        project.prepareHoloForUpload(sc, () =>
        {
            // a failed zip upload still calls back, but without a fileUrl
            if (project.fileUrl.isNullOrEmpty())
            {
                uploadFailed(project, "the .holo file of " + project + " was not uploaded", null);
                return;
            }
            project.uploadHoloProject(resp => onProjectPosted(project, resp, onUploaded));
        }, err => uploadFailed(project, err, null));
    }

    private static void onProjectPosted(Project project, HoloResponse resp, Action<Project> onUploaded)
    {
        if (resp != null && HoloResponse.STATUS_MERGE_NEEDED.Equals(resp.status))
        {
            project.setStatus(HoloStatus.Merging);
            doMergeLogic(project, resp, onUploaded);
        }
        else if (resp != null && HoloResponse.STATUS_SUCCESS.Equals(resp.status) && resp.data != null)
        {
            if (!project.hasValidId())
            {
                // the tour gets its server id, so its files move to the folder named by the id
                project.id = resp.data.id;
                project.moveHoloFilesToCorrectFolderV2();
            }
            project.updateProjectValues(resp.data);
            project.getSlideContainer().updateStatus(project, saved =>
            {
                project.setStatus(HoloStatus.Synced);
                // queued after the status change, so the callback sees the synced tour
                MainThread.InvokeAsync(() => onUploaded.InvokeIfNotNull(project));
            });
        }
        else
        {
            uploadFailed(project, resp == null ? "no response" : resp.status + " " + resp.error + " " + resp.error_v2 + " " + resp.message, resp);
        }
    }

    private static void uploadFailed(Project project, string err, HoloResponse resp)
    {
        Log.e("upload of " + project + " failed: " + err);
        // an empty message shows the status' own text
        project.setStatusToUploadError(resp == null ? string.Empty : project.getErrMessageFromResp(resp));
    }

    /// <summary>
    /// Merges the local tour with the online version that a merge-error response holds, against the
    /// base version saved when the tour was last synced. Conflicts are put to the user
    /// (MergeConflictUi; cancelling leaves the tour pending merge). The merged tour is then uploaded;
    /// onMerged gets it once it is synced.
    /// </summary>
    public static void doMergeLogic(Project holo, HoloResponse response, Action<Project> onMerged)
    {
        if (response == null || !HoloResponse.STATUS_MERGE_NEEDED.Equals(response.status) || response.data == null)
        {
            if (response != null && HoloResponse.STATUS_SUCCESS.Equals(response.status) && response.data != null)
            {
                // the server took the local version as it was (queued after the status change)
                holo.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
                MainThread.InvokeAsync(() => onProjectPosted(holo, response, onMerged));
                return;
            }
            Log.e("doMergeLogic: no online version to merge with for " + holo + ": " + (response == null ? "no response" : response.status + " " + response.error));
            holo.setStatus(HoloStatus.PendingMerge, response == null ? null : holo.getErrMessageFromResp(response));
            return;
        }
        Project online = response.data;
        FileX onlineFolder = holo.getProjectFolder().getChild("onlineVersion");
        onlineFolder.aEx_delete(true);
        onlineFolder.createDirIfNeeded();
        bool started = online.downloadSlideContainer(onlineFolder, onlineSc =>
        {
            SlideContainer localSc = holo.getSlideContainer();
            if (onlineSc == null || localSc == null)
            {
                Log.e("doMergeLogic: could not load " + (onlineSc == null ? "the online" : "the local") + " slides.json of " + holo);
                holo.setStatus(HoloStatus.PendingMerge);
                return;
            }
            var m = new MergeManager();
            holo.merge(holo.loadBaseVersionOfProjectFromJsonFile(), online, m);
            localSc.merge(holo.loadBaseVersionOfSlideContainerFromJsonFile(), onlineSc, m);
            Action uploadMerged = () =>
            {
                // the online version is the new base: the next post rests on it
                holo.modifiedAt = online.modifiedAt;
                IO.saveToJsonFile(online, holo.getBaseVersionOfProjectJsonFile());
                IO.saveToJsonFile(onlineSc, holo.getBaseVersionOfSlideContainerJsonFile());
                IO.saveToJsonFile(localSc, holo.getSlideContainerFileUnzipped());
                holo.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
                holo.startUploadingJWProject(onMerged);
            };
            if (m.hasMergeConflicts())
            {
                LastEditor lastEditor = response.mergeData != null && response.mergeData.lastEditor != null ? response.mergeData.lastEditor : new LastEditor();
                SimpleUiScreen.getOrAddScreen("MergeUi").show(new MergeConflictUi(holo, m, lastEditor, uploadMerged), false);
            }
            else
            {
                uploadMerged();
            }
        });
        if (!started)
        {
            holo.setStatus(HoloStatus.PendingMerge);
        }
    }
}
