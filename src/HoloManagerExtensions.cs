/*
 * Extension methods on Project and SlideContainer that set and broadcast project status, turn
 * server error codes into user messages, copy server metadata onto a local project, and persist
 * the project description and the slides JSON with rotating timestamped backups. Status changes
 * and every save are posted to the main thread through MainThread.InvokeAsync, so callers return
 * before the work runs. setStatus saves the description JSON and broadcasts "Update project
 * status". Its Synced branch also stores a base version. updateStatus, the entry point for saving
 * slides, is skipped while the project is Merging, like updateJson.
 */
using UnityEngine;
using System;
using RenraVo.SimpleUi.Util;


using System.Collections.Generic;
using CaldaDor.DataModel;
using System.Linq;
using ZentaFen;
using ZentaFen.Controller;


public static class HoloManagerExtensions
{

    // ################# Project Extensions #################
	public static void setStatusToUploadError(this Project t, string errorMessage)
	{
		t.setStatus(HoloStatus.UPLOAD_FAILURE, errorMessage);
	}

	public static void setStatusToDownloadError(this Project t, string errorMessage)
	{
		t.setStatus(HoloStatus.IsNotFullyDownloaded, errorMessage);
	}

	public static void setStatusToSynced(this Project p)
	{
        // The Synced status is set only from the save callback, after the slides save has run. If
        // the project is Merging, updateStatus returns without saving, so the status stays
        // unchanged.
        p.getSlideContainer().updateStatus(p, (a) => {
            p.setStatus(HoloStatus.Synced);
        });
	}

    public static string getErrMessageFromResp(this Project proj, HoloResponse resp) {
        var extraErrorMessage = string.Empty;
        // error_v2 is checked first. Only when it is empty are the codes in error compared. An
        // unmatched code in either field yields an empty string.
        if (resp.error_v2.isNotNullOrEmpty()) {
            var err = resp.error_v2;
            if (err.Equals("not_found_error")) {
                extraErrorMessage = "Project cannot be saved as it had been deleted by the owner.";
            }
            else if (err.Equals("no_write_permissions"))
            {
                extraErrorMessage = "You currently don't have access to this project. Please contact the owner for more information.";
            }
            else if (err.Equals("not_enough_sqrft_error"))
            {
                extraErrorMessage = "You don't have enough area left to create a collaboration project of this size. \nPlease buy more squarefeet or delete old project to free up area.";
            }
            else if (err.Equals("no_read_permissions"))
            {
                extraErrorMessage = "You currently don't have access to this project. \nPlease contact the owner for more information.";
            }
        }
        else if (resp.error != null && resp.error.Equals("no_meet_plan_was_found") 
            && proj.creatorId == CaldaDor.UserManager.Instance.loggedInUser.userId) {
            extraErrorMessage = "Your ZenteRio Account is inactive! Please activate your account";
        }
        else if (resp.error != null && resp.error.Equals("no_meet_plan_was_found") 
            && proj.creatorId != CaldaDor.UserManager.Instance.loggedInUser.userId) {
            extraErrorMessage = "This project does no longer have collaboration capabilities. \nPlease contact the owner to upgrade it again.";
        }
        else if (resp != null && resp.error.isNotNullOrEmpty() && resp.error.Equals("not_enough_sqrft_error")) {
            if (CaldaDor.UserManager.Instance.loggedInUser.isOwnerOf(proj)) {
                extraErrorMessage = "Upload error! You don't have a plan with enough square feet. \nPlease upgrade to a collaboration plan to upload your changes.";
            } else {
                extraErrorMessage = "This project does no longer have collaboration capabilities. \nPlease contact the owner to upgrade it again";
            }
        } else if (resp != null && resp.error.isNotNullOrEmpty() && resp.error.Equals("not_found_error")) {
            extraErrorMessage = "Syncing is not possible as the online project has been deleted by the owner";
        }
            
        return extraErrorMessage;
    }

	public static void setStatus(this Project self, HoloStatus newStatus, string msg = null)
	{

        // keep call stack
        var stackTraceOfErr = new System.Diagnostics.StackTrace();

        MainThread.InvokeAsync(() => {
            ProjectStatusManager.validateTransition(self.status, newStatus, stackTraceOfErr);


            self.status = newStatus;

            // The new status is written to the description JSON before any event fires, so
            // listeners read the persisted state.
            self.saveToJson();
			if (newStatus == HoloStatus.Synced) {
				
				// set the base to the newly downloaded one
                self.saveAsBaseVersionToJsonFile(self.getSlideContainer());
				EventBus.Broadcast ("Project synced", self);
			}
            // The event carries the explicit message when one is given. Otherwise it falls back to
            // the project's getSubtext().
            EventBus.Broadcast ("Update project status", self, (msg.isNullOrEmpty()) ? self.getSubtext () : msg);
    	});
    }

	public static void moveHoloFilesToCorrectFolderV2(this Project proj, FileX correctTargetDir = null)
	{
		var slideContainer = proj.getSlideContainer();

		// ensure folder structure stuff
		if (correctTargetDir == null) {
			correctTargetDir = proj.getProjectFolder ();
		}

		// The old layout is a sibling folder named after projectFileName. Its direct children are
		// moved into the target folder one by one.
		var oldProjectFolder = correctTargetDir.parentDir.getChild(proj.projectFileName, true);
		if(oldProjectFolder.isNotNullAndExists()) {
			
			// target folder stuff
			foreach(var file in oldProjectFolder.getChildren()) {
				file.moveTo (correctTargetDir.getChild (file.getFileName(), false), false);
			}

			// delete the old folder
			if(proj != null && proj.hasValidId())
			{
				proj.projectFileName = null;
				proj.updateJson();
				oldProjectFolder.aEx_delete(true);
			}
		}
	}

    internal static void updateList(this Project self, List<Project> listProj)
    {

        if (listProj.isNullOrEmpty())
        {
            return;
        }
        else
        {
            for (int i = 0; i < listProj.Count; i++)
            {
                // List entries without a file name are matched by id. All others are matched by
                // file name. Every matching entry is replaced, not just the first.
                if (listProj[i].projectFileName.isNullOrEmpty())
                {
                    // if id then compare by id
                    if (listProj[i].id.Equals(self.id))
                        listProj.Replace(listProj[i], self);
                }
                else
                {
                    if (listProj[i].projectFileName.Equals(self.projectFileName))
                        listProj.Replace(listProj[i], self);
                }
            }
        }
    }

    internal static void updateProjectValues(this Project p, Project newProjValues)
    {
        // update from newProjValues...
        p.fileUrl = newProjValues.fileUrl;
        p.tags = newProjValues.tags;
        p.thumbnailUrl = newProjValues.thumbnailUrl;
        p.totalSize = newProjValues.totalSize;
        p.view = newProjValues.view;
        p.views = newProjValues.views;
        p.name = newProjValues.name;
        p.originalCreatorId = newProjValues.originalCreatorId;
        p.modifiedAt = newProjValues.modifiedAt;
        p.createdAt = newProjValues.createdAt;
        p.description = newProjValues.description;
        p.creatorId = newProjValues.creatorId;
        p.accessLevel = newProjValues.accessLevel;
        p.projectType = newProjValues.projectType;
        p.currentUserRights = newProjValues.currentUserRights;
        p.featureRoles = newProjValues.featureRoles;
        p.creatorRoles = newProjValues.creatorRoles;
        p.projectZipSize = newProjValues.projectZipSize;
        p.authorities = newProjValues.authorities;
        p.categories = newProjValues.categories;
        p.paid = newProjValues.paid;
        p.lastModifiedInDB = newProjValues.lastModifiedInDB;
        p.fileUrlVersions = newProjValues.fileUrlVersions;
        p.isNew = newProjValues.isNew;
        // A drop in square feet is only logged; the new value is still copied on the next line.
        AssertIsTrue (newProjValues.sqrftUse >= p.sqrftUse, "SquareFeet changed from "+p.sqrftUse+" to "+newProjValues.sqrftUse);			
        p.sqrftUse = newProjValues.sqrftUse;
        p.address = newProjValues.address;
        p.owner = newProjValues.owner;
        p.archivingState = newProjValues.archivingState;

        // Status is never taken from the server copy. Instead the argument's status is overwritten
        // with the local one so the JSON comparison below does not flag it. A mismatch is logged
        // unless the incoming status is TOUR_STATUS_INIT. Note that this mutates newProjValues.
        if (p.status != newProjValues.status)
        {
            if(newProjValues.status != HoloStatus.TOUR_STATUS_INIT)
            {
                Log.e("The passed newProjValues.status = " + newProjValues.status + " differs from the current p.status=" + p.status);
            }
            newProjValues.status = p.status;
        }


        // Compares both objects as JSON, so any field added to Project but not copied above shows
        // up here.
        IO.assertEqualJson(p, newProjValues, "updateProjectValues did not copy everything from b into a!");
    }

    private static void AssertIsTrue(bool shouldBeTrue, string error)
    {
        if (!shouldBeTrue)
        {
            Log.e(error);
        }
    }

	// persist meta project info
    public static void updateJson(this Project proj)
    {
        // Persisting during a merge is refused, so neither the description file nor the "Update
        // Project" event is produced.
        if (proj.status.Equals(HoloStatus.Merging)) {
            Log.e ("project.updateJson was called on a project that is currently merging, will NOT persist this status");
            return;
        }

        proj.saveToJson();
        MainThread.InvokeAsync(() =>
        {
            EventBus.Broadcast("Update Project", proj);
        });
    }

    /// <summary>
    /// Reports false through onSaved when the name is empty or no project folder is found.
    /// Otherwise it reports the result of writing the description JSON file.
    /// </summary>
    internal static void saveToJson(this Project self, Action<bool> onSaved = null)
    {

        MainThread.InvokeAsync(() =>
        {
            if (self.name.isNullOrEmpty())
            {
                Log.e("name of project was null or emtpy, must be an very old tour! ");
                onSaved.InvokeIfNotNull (false);
                return;
            }
            var projectFolder = self.getProjectFolder();
            if (projectFolder == null)
            {
                Log.e("Could not get project folder for " + self);
                onSaved.InvokeIfNotNull (false);
                return;
            }
            FileX projectDescriptionFile = self.getProjectDescrJsonFile ();
            bool success = IO.saveToJsonFile (self, projectDescriptionFile);
            onSaved.InvokeIfNotNull (success);
            if (!success)
            {
                Log.e ("Tour " + self + " could not be saved to " + projectDescriptionFile);
            }
        });
    }

    public static void updateStatus(this SlideContainer slideContainer, Project proj, Action<bool> onSaved = null)
    {
        if (proj.status.Equals(HoloStatus.Merging)) {
            return;
        }

        // A synced project that is saved again goes back to TOUR_STATUS_INIT, marking local
        // changes.
        if (proj.isStatusSynced()) {
            proj.setStatus(HoloStatus.TOUR_STATUS_INIT);
        }
        slideContainer.saveToJson(proj, onSaved);
       
        // Broadcast right away, before the queued slides save has run.
        EventBus.Broadcast("Update Project", proj);
    }

    // Gets the backup ".json" files in project folder
    public static List<FileX> getAllSlidesJsonInProjFolder(this Project proj)
    {
        List<FileX> foundSlidesJson = new List<FileX>();
        proj.getProjectFolder().getChildren().ForEach(child =>
        {
            // A file qualifies when it is a .json file whose name contains "slides", which
            // includes the current slides file and its timestamped backups.
            if (child.isFile() && child.hasFileExtension("json") && child.getFileName().Contains("slides"))
            {
                foundSlidesJson.Add(child);
            }
        });

        foundSlidesJson.Sort(compareBylastModified);
		// Sorting ascending by modification time and then reversing gives newest first, so Last()
		// returns the oldest file.
		foundSlidesJson.Reverse ();
        return foundSlidesJson;

    }


    // Gets the backup ".json" files in project folder
    public static List<FileX> getAllSlidesJsonFromProjectFolder(this Project proj, FileX projectFolder)
    {
        List<FileX> foundSlidesJson = new List<FileX>();
        projectFolder.getChildren().ForEach(child =>
        {
            if (child.isFile() && child.hasFileExtension("json") && child.getFileName().Contains("slides"))
            {
                foundSlidesJson.Add(child);
            }
        });

        foundSlidesJson.Sort(compareBylastModified);
        foundSlidesJson.Reverse();
        return foundSlidesJson;

    }

    private static int compareBylastModified(FileX a, FileX b)
    {
        return a.lastModifiedUtc.CompareTo(b.lastModifiedUtc);
    }

    // maximum number of slides.json that can be created for a tour
    private static int MAX_SLIDES_JSON_IN_FOLDER = 5; //versions

    // minimum time(in minutes) to create slides.json 
    private static double MIN_TIME_BACKUP_SLIDES_JSON = 1; //in minutes

    // add time stamp in to file for backup
    private static string addTimestampToFile(FileX tourFile)
    {
        // Produces "<name>_<unix timestamp>.json". The caller places it in the same directory as
        // the source file.
        return tourFile.GetFileNameWithoutExtension() + "_" + DateTime.Now.toUnixTimestamp() + ".json";
    }


    [Obsolete("use updateStatus")]
    private static void saveToJson(this SlideContainer self, Project proj, Action<bool> onSaved = null)
    {

        MainThread.InvokeAsync(() =>
        {
            if (self.containerFileName.isNullOrEmpty())
            {
                Debug.LogWarning("containerFileName of project " + self + " was null or emtpy, must be an old or a downloaded tour! ");
            }

            FileX slidesJsonFile = proj.getSlideContainerFileUnzipped();
            FileX tempSlidesBackupJsonFile = new FileX(slidesJsonFile.parentDir, addTimestampToFile(slidesJsonFile), false);

            bool success = IO.saveToJsonFile (self, tempSlidesBackupJsonFile);
            if (success)
            {
                // if there are existing Backup ".json" files, get them and check the last modified time so that new file can be writen
                List<FileX> filesSlidesJson = proj.getAllSlidesJsonInProjFolder();
                if (!filesSlidesJson.isNullOrEmpty())
                {
                    // Because the list is newest first, this is the oldest qualifying file, and
                    // its age decides whether a new backup is kept.
                    FileX lastFile = filesSlidesJson.Last();

					var timeSinceLastbackup = (DateTime.Now.ToUniversalTime() - lastFile.lastModifiedUtc.ToUniversalTime()).TotalMinutes;
                    // check if the last file modified time is more than minimum time allowed to save backup files
                    if (timeSinceLastbackup > MIN_TIME_BACKUP_SLIDES_JSON)
                    {
                        if (filesSlidesJson.Count >= MAX_SLIDES_JSON_IN_FOLDER)
                        {
                            lastFile.aEx_delete(true);
                        }

                        // rename project file to keep backup
                        if (slidesJsonFile.isNotNullAndExists())
                        {
                            string backupName = addTimestampToFile(slidesJsonFile);
                            // Both names come from the same timestamp, so they can collide. The
                            // "_1" suffix keeps the backup from taking the temp file's name.
                            if (backupName.Equals(tempSlidesBackupJsonFile.getFileName()))
                            {
                                backupName = slidesJsonFile.GetFileNameWithoutExtension() + "_" + DateTime.Now.toUnixTimestamp() + "_1.json";
                            }
                            slidesJsonFile.renameFile(backupName, false);
                        }
                    }
                }

                // after creating backup, set the new file with actual file name
                slidesJsonFile = proj.getSlideContainerFileUnzipped();

                // delete previous file with actual name if exist
                if (slidesJsonFile.isNotNullAndExists())
                {
                    slidesJsonFile.aEx_delete(true);
                }
                // rename temp 
                if (!tempSlidesBackupJsonFile.renameFile(slidesJsonFile.getFileName(), true))
                {
                    Log.e("The tempSlidesJsonFile could not be renamed to " + slidesJsonFile);
                }
                    
                    
                if (!slidesJsonFile.isNotNullAndExists())
                {
                    Log.e("something's wrong in saveToJson slides.json doesn't exist");
                }
            }
            else
            {
				Log.e("failed to save slides.json for proj:"+proj);
            }

            if (onSaved != null)
            {
                onSaved(success);
            }

            if (success)
            {
                EventBus.Broadcast("SlideContainer saved to json", self);
            }
        });

    }

}
