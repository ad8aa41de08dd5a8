/*
 * Extension methods that keep a local Project in step with its online copy and fetch its slide
 * data and assets for offline use. syncProject compares the downloaded remote project with the
 * local one and copies newer values in. The other public entry points fill a caller-supplied
 * TaskQueue<bool> with download tasks and assign its newTaskStarted and OnFinishedLastTask
 * handlers. Progress is broadcast on the main thread as each task starts. Once the last task
 * finishes, the assets are validated against the project folder and the status becomes synced or a
 * download error. Slide JSON downloads run as queue tasks that block their thread until the
 * asynchronous download and unzip report back.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZentaFen;
using ZentaFen.Controller;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;


public static class SyncExtensions
{
    #region ------------- Synchronisation methods -----------------------------------
    /// <summary>
    /// Runs only when the project is synced or marked as needing download; in any other status it
    /// returns without invoking OnProjectUpdated. The callback gets true only after newer online
    /// values were copied in and saved, and false for every failure or when nothing changed.
    /// </summary>
    public static void syncProject(this Project proj, Action<bool> OnProjectUpdated = null)
	{
		if (proj.isStatusSynced() || proj.isStatusNeedToDownload())
		{
			proj.downloadRemoteHoloProject((response) =>
			{
				if (response == null)
				{
					proj.setStatusToDownloadError("Can't find online project");
					Log.e("downloadRemoteHoloProject returned null as response, proj: " + proj);
					OnProjectUpdated.InvokeIfNotNull(false);
					return;
				}

				// An error response first marks the project as having online changes. A deleted
				// project is then removed from the device, while any other error overwrites that
				// status with a download error carrying the message taken from the response.
				if (response.error != null && !response.error.isNullOrEmpty())
				{
					proj.setStatus(HoloStatus.HasOnlineChanges);

					if (response.isHoloDeleted())
					{
						ProjectStatusManager.deleteHoloFromDevice(proj);
					}
					else
					{
						proj.setStatusToDownloadError(proj.getErrMessageFromResp(response));
					}
					OnProjectUpdated.InvokeIfNotNull(false);
				}
				else
				{
					var onlineProj = response.data;
					bool projIsUpdated = onlineProjWasUpdated(proj, onlineProj);
					if (projIsUpdated)
					{
						proj.setStatus(HoloStatus.HasOnlineChanges);
						// Falls back to the local rights when the response has none, so onlineProj
						// carries them into updateProjectValues.
						if (onlineProj.currentUserRights == null)
						{
							Log.e("server response: project.currentUserRights is empty ");
							onlineProj.currentUserRights = proj.currentUserRights;
						}

						// The local status and zip size are written onto the online copy before it
						// is handed to updateProjectValues, so these two local values are passed
						// along instead of the server's.
						onlineProj.status = proj.status;
                        onlineProj.projectZipSize = proj.projectZipSize;

						proj.updateProjectValues(onlineProj);
						// OnProjectUpdated receives true once saveToJson calls back, whatever the
						// saved flag says.
						proj.saveToJson(saved => OnProjectUpdated.InvokeIfNotNull(true));
					}
					else
					{
						OnProjectUpdated.InvokeIfNotNull(false);
					}
				}
			});
		}
	}

	/// <summary>
	/// Treats the online copy as newer when its modifiedAt is later or its projectType differs. For
	/// example, local 5 vs online 7 gives true; equal times with the same type give false; a newer
	/// local copy gives false unless the types differ.
	/// </summary>
	private static bool onlineProjWasUpdated(Project proj, Project onlineProject)
	{
		if (proj.modifiedAt < onlineProject.modifiedAt)
		{
			return true;
		}

		if (proj.projectType != onlineProject.projectType)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// Downloads the online project's slide container through the queue into a tempFolder child of
	/// targetFolder. Because saveSlideJson is true, the archive is unzipped straight into that
	/// folder and slides.json is kept there.
	/// </summary>
	private static void replaceSlideContainerUsingQueue(
		Project localProject, Project onlineProject, FileX targetFolder, 
		TaskQueue<bool> downloadQueue,
		Action<SlideContainer> OnDownloaded = null, 
		Action<Exception> onError = null)
	{
		var tempFolder = targetFolder.getChild("tempFolder", false);
		addDownloadSlideJsonTask(onlineProject, tempFolder, true, downloadQueue,
			(sc =>
			{
				// Replaces the local container and rewrites the project JSON in the project
				// folder; the unzipped slide container file is written only if it does not exist
				// yet, so an existing file is left as is.
				localProject._jwSlideContainer = sc;
				localProject.saveProjectToJson(localProject.getProjectFolder()); 

				var scFileUnzipped = localProject.getSlideContainerFileUnzipped();
				if (!scFileUnzipped.isNotNullAndExists())
				{
					IO.saveToJsonFile(localProject._jwSlideContainer, scFileUnzipped);
				}

				OnDownloaded?.Invoke(sc);
			}), onError);
	}

	/// <summary>
	/// Enqueues one task that starts the web download and then polls every 100 ms until the
	/// callback fires, so the queue neither moves to its next task nor finishes while download and
	/// unzip are still running. A null container is turned into an onError call; the task always
	/// returns true, as does this method.
	/// </summary>
	private static bool addDownloadSlideJsonTask(Project self, FileX targetFolder, bool saveSlideJson, TaskQueue<bool> downloadQueue, 
		Action<SlideContainer> OnSlideContainerLoaded = null, Action<Exception> onError = null)
	{
		downloadQueue.addTask(task:
			() =>
			{
				var downloadDone = false;
				downloadSlideJsonFromWeb(self, targetFolder, saveSlideJson,
				sc =>
					{
						if (sc == null)
						{
							onError(new Exception("can't download slide container file!"));
						}
						else
						{
							OnSlideContainerLoaded(sc);
						}
						downloadDone = true;
					});
				// downloadSlideJsonFromWeb must eventually call back, failures included, or this
				// loop never ends.
				while (!downloadDone)
				{
					Thread.Sleep(100);
				}
				return true;
			},
			OnError: onError);
		return true;
	}

	/// <summary>
	/// Downloads the zipped slide container into the target's parent directory, unzips it, loads
	/// slides.json into p._jwSlideContainer and reports the container or null. Returns whatever
	/// downloadZippedSlideContainerFile returns.
	/// </summary>
	internal static bool downloadSlideJsonFromWeb(Project p, FileX targetProjectFolder, bool saveSlidesJson, Action<SlideContainer> onSlideContainerLoaded)
	{
		return p.downloadZippedSlideContainerFile(targetProjectFolder.parentDir, holoZipFile =>
		{
            var tempFolder = targetProjectFolder;
            // When the slides JSON is not to be kept, the archive goes into a freshly created
            // tempFolder child instead of the target folder itself.
            if (!saveSlidesJson)
            {
                tempFolder = targetProjectFolder.getChild("tempFolder", true).createDirIfNeeded();
            }

			ZipHelper.unzipAsync(holoZipFile, tempFolder,	
				a =>
				{
					var slide = tempFolder.getChild("/slides.json", true);

					// A missing unzip folder or slides.json reports null to the caller.
					if (!tempFolder.exists || !slide.exists)
					{
						Log.e("Holo Folder or slides.json not found!");
						onSlideContainerLoaded?.Invoke(null);
						return;
					}

					// The project JSON is written next to the unzipped slides before slides.json
					// is parsed.
					p.saveProjectToJson(tempFolder);
					try
					{
                        var slideContainer = slide.loadJsonFile<SlideContainer>();
						// The loaded container is upgraded against p before being stored on the
						// project.
						slideContainer.updateToLatestDatamodel(p);
						p._jwSlideContainer = slideContainer;

                        if (!saveSlidesJson)
                        {
                            slide.delete(false);
                        }
						onSlideContainerLoaded?.Invoke(slideContainer);
					}
					catch (Exception e)
					{
						Log.e("failed to download slides.json: " + e);
						// A parse or upgrade failure marks the project as not fully downloaded,
						// still removes a slides.json that is not to be kept, and reports null.
						p.status = HoloStatus.IsNotFullyDownloaded;
						if (!saveSlidesJson)
                        {
							slide.delete(false);
						}
						onSlideContainerLoaded?.Invoke(null);
					}
				}
			); //end unzip async
		});//end download
	}

	/// <summary>
	/// project may not be fully downloaded (holojson missing, floorplans missing)
	/// </summary>
	public static bool validateOfflineAssets(this Project proj)
	{
		// Checks the project's current slide container from TourManager against the project folder
		// on disk.
		return TourManager.getSlideContainer(proj).validateAllSlidesToWorkOffline(proj.getProjectFolder());
	}

	/// <summary>
	/// Returns true only when there is at least one floorplan slide and each one's file to show
	/// exists under projectFolder; no floorplan slides gives false.
	/// </summary>
	public static bool validateFloorplanAssetsOnly(this SlideContainer sc, FileX projectFolder)
	{
		var isValid = true;
		var floorplanSlides = HoloModelExtensions.getFloorplanSlides(sc);

		if(floorplanSlides.isNullOrEmpty())
		{
			return !isValid;
		}

		// &= does not short-circuit, so every floorplan is checked; for example, three floorplans
		// with the second file missing yield true, false, false and the result false.
		floorplanSlides.ForEach (
			fp => isValid &= fp.floorplanDetails.getFloorplanToShow (projectFolder).isNotNullAndExists()
		);

		return isValid;
	}

    /// <summary>
    /// Queues downloads for every slide reachable from slideContainer and validates the project
    /// once the queue is done.
    /// </summary>
    [Obsolete("Only use this for HoloPlayer offline app")]
    public static void downloadFullAssetsProject(this Project p, SlideContainer slideContainer, FileX targetExtractFolder,
        TaskQueue<bool> downloadQueue, Action<Exception> onDownloadError,
		Action OnAssetsDownloaded = null)
    {
        p.setStatus(HoloStatus.Downloading);
        setupProgressBroadcast(p, slideContainer, downloadQueue);
        addDownloadTaskForAllAssets(p, slideContainer, targetExtractFolder, downloadQueue, onDownloadError);

        // With no tasks queued, validation runs at once on the calling thread; otherwise it is
        // attached to OnFinishedLastTask, replacing any earlier handler.
        if (downloadQueue.getTasksCount() == 0) //may be empty because all assets where cached
        {
           validationTask(p, onDownloadError, OnAssetsDownloaded);
        }
        else
        {
	        downloadQueue.OnFinishedLastTask = () =>
		        validationTask(p, onDownloadError, OnAssetsDownloaded);
        }
    }

    /// <summary>
    /// Valid offline assets mark the project synced and call OnAssetsDownloaded. An invalid result
    /// or a thrown exception calls onDownloadError and leaves the status unchanged.
    /// </summary>
    private static void validationTask(Project p, Action<Exception> onDownloadError, Action OnAssetsDownloaded)
    {
        try
        {
            var isValidOfflineProject = p.validateOfflineAssets();
            if (isValidOfflineProject)
            {
                p.setStatusToSynced();
		        OnAssetsDownloaded.InvokeIfNotNull();
            }
            else
            {
                onDownloadError.InvokeIfNotNull(new Exception("Project isn't fully downloaded"));
            }
        }
        catch (Exception e)
        {
            onDownloadError.InvokeIfNotNull(e);
            Log.e("failed validating offline assets" + e);
        }
    }

    /// <summary>
    /// Unlike downloadFullAssetsProject, it does not set the status to Downloading first.
    /// downloadLayoutOnly limits the download to floorplan slides; otherwise the slides the
    /// container reports as needed offline are queued, and the finishing handler is attached
    /// afterwards.
    /// </summary>
    public static void downloadSelectedAssetsProject(this Project p, TaskQueue<bool> downloadQueue, Action<Exception> onDownloadError = null,
        bool downloadLayoutOnly = false,
		Action OnAssetsDownloaded = null)
    {
        setupProgressBroadcast(p, TourManager.getSlideContainer(p), downloadQueue);
        if (downloadLayoutOnly)
        {
            addDownloadTaskForLayoutOnly(p, downloadQueue, onDownloadError);
        }
        else
        {
            addDownloadTaskNeededAssestsToWorkOffline(p, downloadQueue, onDownloadError);
        }

	    addFinalDownloadingTask(p, downloadQueue, OnAssetsDownloaded, downloadLayoutOnly, onDownloadError);
    }

    private static bool addDownloadTaskForLayoutOnly(Project p, TaskQueue<bool> downloadQueue, Action<Exception> onDownloadError)
    {
        var slideContainer = TourManager.getSlideContainer(p);
        var targetFolder = p.getProjectFolder();
        // A HashSet so each floorplan slide is queued once even if the source lists it more than
        // once.
        var neededSlides = new HashSet<Slide>();   //needed to display floorplans only
        neededSlides.AddRange(HoloModelExtensions.getFloorplanSlides(slideContainer));
        return createDownloadTasksForEachSlide(downloadQueue, onDownloadError, targetFolder, neededSlides);
    }

    /// <summary>
    /// Replaces the queue's newTaskStarted handler; each task start posts an "Update project
    /// status" broadcast to the main thread, and the percentage is read when that posted action
    /// runs.
    /// </summary>
    private static void setupProgressBroadcast(Project holoProj, SlideContainer slideContainer, TaskQueue<bool> queue)
    {
        queue.newTaskStarted = () =>
        {
            MainThread.InvokeAsync(
                () => EventBus.Broadcast("Update project status", holoProj, "Downloading..." + queue.getPercentageOfTaskDone() + "%"));
        };
    }

    /// <summary>
    /// Sets OnFinishedLastTask to validate only floorplan assets in layout-only mode, or all
    /// offline assets otherwise. Success marks the project synced and calls OnAssetsDownloaded on
    /// the main thread. Failure or an exception sets a download-error status and calls
    /// onDownloadError directly, without switching to the main thread.
    /// </summary>
    private static void addFinalDownloadingTask(Project p, TaskQueue<bool> downloadQueue, Action OnAssetsDownloaded, bool downloadLayoutOnly, Action<Exception> onDownloadError)
    {
        downloadQueue.OnFinishedLastTask = () =>
        {
            try
            {
                var is_downloaded = false;

                if (downloadLayoutOnly)
                {
                    is_downloaded = TourManager.getSlideContainer(p).validateFloorplanAssetsOnly(p.getProjectFolder());
                }
                else
                {  //also downloaded all assets
                    is_downloaded = p.validateOfflineAssets();
                }

                if (!is_downloaded)
                {
                    Log.e("invalid offline assets! for p: " + p);
                }

                if (is_downloaded)
                {
                    // A valid result still overrides a not-fully-downloaded status; the mismatch
                    // is only logged.
                    if (p.status == HoloStatus.IsNotFullyDownloaded)
                    {
                        Log.e("offline assets is valid but status isNotFullyDownoaded, for proj: " + p);
                    }

                    p.setStatusToSynced();
		            MainThread.InvokeAsync(
			            () => OnAssetsDownloaded.InvokeIfNotNull());
                }
                else
                {
                    p.setStatusToDownloadError("Project was not fully downloaded");
		            onDownloadError.InvokeIfNotNull(new Exception("All offline assets are not fully downloaded"));
                }
            }
            catch (Exception e)
            {
	            Log.e("failed validating offline assets for proj.: " + p + ",with exception: " + e);
                p.setStatusToDownloadError("Project was not fully downloaded");
                onDownloadError.InvokeIfNotNull(new Exception("Project was not fully downloaded, caused by " + e));
            }
        };
    }

    /// <summary>
    /// Collects every slide reachable from the container, with duplicates dropped by the set, and
    /// queues downloads into targetExtractFolder.
    /// </summary>
    private static bool addDownloadTaskForAllAssets(Project proj, SlideContainer self, FileX targetExtractFolder, TaskQueue<bool> downloadQueue, Action<Exception> onDownloadErr)
    {
        var slides = new HashSet<Slide>();
        slides.AddRange(self.collectAllSlidesRecursively());
        return createDownloadTasksForEachSlide(downloadQueue, onDownloadErr, targetExtractFolder, slides);
    }

    /// <summary>
    /// Queues only the slides the project's current container reports as needed offline, extracting
    /// into the project folder.
    /// </summary>
    private static bool addDownloadTaskNeededAssestsToWorkOffline(Project proj, TaskQueue<bool> downloadQueue, Action<Exception> onDownloadErr)
    {
        var slideContainer = TourManager.getSlideContainer(proj);
        var targetFolder = proj.getProjectFolder();

        var neededSlides = slideContainer.getSlidesNeededToWorkOffline();

        return createDownloadTasksForEachSlide(downloadQueue, onDownloadErr, targetFolder, neededSlides);
    }

    /// <summary>
    /// Returns false without queuing anything for a null or empty set. The HoloConfig carries the
    /// queue to loadSlideV2 for each slide. Results are combined with non-short-circuit &amp;=, so
    /// every slide is processed and one false makes the return false.
    /// </summary>
    private static bool createDownloadTasksForEachSlide(TaskQueue<bool> downloadQueue, Action<Exception> onDownloadErr, FileX targetExtractFolder, HashSet<Slide> slideList)
    {
        if (slideList.isNullOrEmpty())
		{
		    return false;
		}

        var config = new HoloConfig(null, downloadQueue);
        var allOk = true;

        foreach (Slide slide in slideList)
        {
            allOk &= slide.loadSlideV2(config, targetExtractFolder, onDownloadErr);
        }
        return allOk;
    }

    /// <summary>
    /// Sets the status to Downloading and replaces the local slide container with the online one
    /// through the queue. OnSuccess gets true when a container arrives. On a queued error, the
    /// exception is logged, the status becomes a download error with an empty message and OnSuccess
    /// gets false. OnSuccess is called without a null check, so callers must pass one.
    /// </summary>
    [Obsolete("causes sideeffects on localProject, TODO separate download from updating the local datamodel")]
    public static void downloadNeededSlideJson(this Project localProject, Project onlineProject, TaskQueue<bool> downloadQueue, Action<bool> OnSuccess)
    {
        localProject.setStatus(HoloStatus.Downloading);

        replaceSlideContainerUsingQueue(localProject, onlineProject, localProject.getProjectFolder(), downloadQueue, 
            sc => {
                if (sc != null)
                {
                    OnSuccess(true);
                }
                else
                {
                    Log.e("downloadNeededSlideJson: loadSlideJsonFromWeb failed: " + localProject);
                    localProject.setStatusToDownloadError(string.Empty);
					OnSuccess(false);
				}
			},
			//error
			e =>
			{
				Debug.LogException(e);
				localProject.setStatusToDownloadError(string.Empty);
                OnSuccess(false);
			});
	}
	#endregion
}
