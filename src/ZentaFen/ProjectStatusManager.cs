/*
 * Keeps one shared, lazily loaded list of local projects, each paired with a flag that is always
 * created as false here, and offers lookup, insert, replace, delete, filtering and status upkeep
 * over it. getTours is the point that fills the list. On that first load it moves projects left in
 * an Uploading, Downloading or Merging state back to the matching pending state. Most other
 * methods return early, or return null, while the list is null or empty, so they depend on
 * getTours having run first. validateTransition checks status changes against a fixed table of
 * allowed pairs and logs any other change as an error.
 */
using System.Collections.Generic;
using System.Linq;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using JalmeRia;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace ZentaFen {
    public static class ProjectStatusManager {
        /// <summary>
        /// Shared by every method below; it stays null until getTours builds it, and it is never
        /// rebuilt after that.
        /// </summary>
        private static FilterableList<Pair<Project, bool>> projectsList;

        /// <summary>
        /// Compares the string id with tourId.ToString(), so 42 matches "42". LINQ Single throws if
        /// no entry matches or if more than one does, so an unknown id raises an exception instead
        /// of returning null.
        /// </summary>
        public static Project getTourWithId(long tourId) {
            if (projectsList.isNullOrEmpty()) {
                return null;
            }
            return projectsList.Single(t => t.first.id.Equals(tourId.ToString())).first;
        }

        [System.Obsolete("Do NOT use except in a UI")]
        public static FilterableList<Pair<Project, bool>> getTours() {
            // The list is assigned before the three resets run because they read it through
            // getToursWithStatus. The resets only happen on the first load.
            if (projectsList == null) {
                projectsList =
                    new FilterableList<Pair<Project, bool>>(
                        TourManager.loadAllToursV2().ConvertAll(x => new Pair<Project, bool>(x, false)));
                resetUploadingToursToUploadPending();
                resetDownloadingToursToPendingDownload();
                resetMergingToursToPendingMerge();
            }

            return projectsList;
        }
        private static void resetMergingToursToPendingMerge() {
            try {
                // Projects still in Merging at load time are put back to PendingMerge, which is a
                // pair the transition table allows.
                var mergingToursPair = getToursWithStatus(HoloStatus.Merging);
                if (mergingToursPair.isNullOrEmpty()) return;
                foreach (var proj in mergingToursPair) {
                    proj.setStatus(HoloStatus.PendingMerge, null);
                }
            } catch (System.Exception e) {
                Debug.LogException(e);

            }
        }

        internal static void syncHolos() {
            if (projectsList.isNullOrEmpty()) {
                return;
            }

            projectsList.ForEach(proj => {
                // Only projects with write permission are synced; read-only projects are skipped.
                if (proj.first.hasWritePermission(null)) {
                    proj.first.syncProject(null);
                }
            });
        }

        [System.Obsolete]
        public static List<Project> getToursWithStatus(HoloStatus status) {
            // Returns null when the list is missing or empty, but an empty list when no project
            // has the status. Callers test with isNullOrEmpty so both cases are handled.
            if (projectsList.isNullOrEmpty()) {
                return null;
            }


            var resultList = new List<Project>();
            projectsList.ForEach(t => {
                if (t.first.status.Equals(status)) {
                    resultList.Add(t.first);
                }
            });
            return resultList;
        }

        internal static List<Project> getAllProjCurrentUserAllowedToEditorRead() {
            if (projectsList.isNullOrEmpty()) {
                return null;
            }
            var projCurrentUserAllowedToEdit = new List<Project>();
            projectsList.ForEach(pair => {
                // Unlike isAllowedInTheMainList, ownership alone does not qualify here; the
                // project needs write or read permission.
                if (pair.first.hasWritePermission(null) ||
                    pair.first.hasReadPermission())
                    projCurrentUserAllowedToEdit.Add(pair.first);
            });
            return projCurrentUserAllowedToEdit;
        }

        internal static bool isAllowedInTheMainList(this Project proj) {

            var user = UserManager.Instance.loggedInUser;
            if (user == null) {
                // only show projects that have no creator for example new created
                return proj.creatorId.isNullOrEmpty();
            }

            // A logged-in user sees a project if they own it or have write or read permission on
            // it.
            return user.isOwnerOf(proj) || proj.hasWritePermission(null) || proj.hasReadPermission();
        }

        public static void resetDownloadingToursToPendingDownload() {
            try {
                var downloadingToursPairs = getToursWithStatus(HoloStatus.Downloading);
                if (downloadingToursPairs.isNullOrEmpty())
                    return;
                foreach (var project in downloadingToursPairs) {
                    // Goes through setStatus with a message telling the user how to resume.
                    // Downloading to PendingDownload is an allowed transition.
                    project.setStatus(HoloStatus.PendingDownload, "Pending download. Click here to start downloading");
                }
            } catch (System.Exception e) {
                Debug.LogException(e);
            }
        }

        public static void resetUploadingToursToUploadPending() {
            try {
                var uploadingToursPair = getToursWithStatus(HoloStatus.TOUR_STATUS_UPLOADING);
                if (uploadingToursPair.isNullOrEmpty())
                    return;
                foreach (var proj in uploadingToursPair) {
                    // Unlike the other resets, this assigns the status field directly instead of
                    // calling setStatus, then calls updateJson. No message is set.
                    proj.status = HoloStatus.PENDING_UPLOAD;
                    proj.updateJson();
                }
            } catch (System.Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The status is set inside the hasInternet callback, so it happens later than the call to
        /// this method. Every branch sets PENDING_UPLOAD and only the message differs. onStatusSet
        /// runs after the status is set, whichever branch was taken.
        /// </summary>
        public static void setProjToPendingUpload(this Project proj, System.Action onStatusSet = null) {
            InternetConnectionHelper.hasInternet(hasInet => {
                if (hasInet) {
                    if (UserManager.Instance.loggedInUser != null) {
                        proj.setStatus(HoloStatus.PENDING_UPLOAD, "Pending upload...");
                    }
                    else {
                        proj.setStatus(HoloStatus.PENDING_UPLOAD, "Waiting for user login");
                    }
                }
                else {
                    proj.setStatus(HoloStatus.PENDING_UPLOAD, "Waiting for internet connection");
                }

                onStatusSet.InvokeIfNotNull();
            }, 2.5f);
        }

        /// <summary>
        /// Clears the access level and the slide container and sets the id to "-1" on the in-memory
        /// object. Any exception is logged, and the method returns true in every case.
        /// </summary>
        private static bool resetImportantFieldsToNull(this Project project) {
            try {
                project.accessLevel = null;
                project._jwSlideContainer = null;
                project.id = "-1";
            } catch (System.Exception e) {
                Log.e("Can't reset proj fields: " + e);
            }
            return true;
        }


        public static bool addOrReplaceProject(Project project) {
            // Unlike insertTour, this refuses to work before getTours has built the list and
            // returns false.
            if (projectsList == null) {
                Log.e("trying to addOrReplace projectlist, but projectsList == null, proj: " + project);
                return false;
            }
            // is this a new project after recording? insert new if needed!
            if (!projectsList.ContainsProjectV2(project)) {
                // A project not found by getPairFromList goes to index 0, the top of the list, and
                // the method reports true.
                projectsList.Insert(0, new Pair<Project, bool>(project, false), true);
                return true;
            }

            // update existing project... be aware: if we remove this pair, we also remove selection after using + button or status changes
            Pair<Project, bool> oldProjectPair = getPairFromList(projectsList, project);


            // The new pair's flag is false, so any selection stored on the old pair is lost. The
            // result is whatever Replace reports.
            return projectsList.Replace(oldProjectPair, new Pair<Project, bool>(project, false));
        }

        // Same matching as getPairFromList.
        static bool ContainsProjectV2(this FilterableList<Pair<Project, bool>> listProj, Project proj) {
            return getPairFromList(listProj, proj) != null;
        }

        /// <summary>
        /// Matching rule: if a listed project has no projectFileName, it matches by id; otherwise
        /// it matches by projectFileName only. For example, an entry named "a.proj" does not match
        /// a project with the same id but file name "b.proj". The first match wins.
        /// </summary>
        private static Pair<Project, bool> getPairFromList(FilterableList<Pair<Project, bool>> listProj,
            Project proj) {
            Pair<Project, bool> result = null;
            foreach (var t in listProj) {
                if (t.first.projectFileName.isNullOrEmpty()) {
                    if (t.first.id.Equals(proj.id)) {
                        result = t;
                        break;
                    }
                }
                else if (t.first.projectFileName.Equals(proj.projectFileName)) {
                    result = t;
                    break;
                }
            }

            return result;
        }

        public static void deleteHoloFromDevice(Project projectToDelete) {
            if (!projectsList.isNullOrEmpty()) {
                var toDeletePair = getPairFromList(projectsList, projectToDelete);
                // A project missing from the list is still deleted from disk and reset below.
                if (toDeletePair != null) projectsList.Remove(toDeletePair);
                
                if (projectToDelete.getProjectFolder().exists) {
                    // The true argument is passed so the folder is deleted together with its
                    // contents.
                    projectToDelete.getProjectFolder().delete(true);
                }
                // Runs after the folder path is used, because resetting sets the id to "-1".
                projectToDelete.resetImportantFieldsToNull();
            }
            else {
                // Nothing is deleted from disk when the list is empty, even if the project folder
                // exists.
                Log.e("project list is empty. Can't delete proj:" + projectToDelete);
            }
        }

        public static void insertTour(Project newCreatedTour) {
            // Appends at the end, whereas addOrReplaceProject puts new projects at the front. A
            // project that getPairFromList already finds is left as it is.
            if (!projectsList.ContainsProjectV2(newCreatedTour)) {
                projectsList.Add(new Pair<Project, bool>(newCreatedTour, false));
            }
        }

        public static void validateTransition(HoloStatus oldS, HoloStatus newS, System.Diagnostics.StackTrace stackTraceOfErr) {
            // Setting the same status again is always accepted and never logged.
            if (oldS == newS ) {
                return;
            }

            

            // Each pair is one allowed from → to step. For example, Synced → Merging is not
            // listed, so it falls through to the error log. A transition that is not allowed is
            // only logged; nothing is thrown or reverted.
            if (
                allowed(oldS, newS, HoloStatus.TOUR_STATUS_INIT, HoloStatus.PENDING_UPLOAD)
                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.TOUR_STATUS_INIT)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_INIT, HoloStatus.PendingDownload)

                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.TOUR_STATUS_UPLOADING)
                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.Synced)

                || allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.UPLOAD_FAILURE)
                ||
                allowed(oldS, newS, HoloStatus.TOUR_STATUS_UPLOADING, HoloStatus.Merging)
                || allowed(oldS, newS, HoloStatus.PENDING_UPLOAD, HoloStatus.UPLOAD_FAILURE)
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.HasOnlineChanges)
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.PENDING_UPLOAD)
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.TOUR_STATUS_INIT)
                || allowed(oldS, newS, HoloStatus.Synced, HoloStatus.Downloading)
                || allowed(oldS, newS, HoloStatus.HasOnlineChanges, HoloStatus.PendingDownload)

                || allowed(oldS, newS, HoloStatus.PendingDownload, HoloStatus.Downloading)
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.IsNotFullyDownloaded)
                || allowed(oldS, newS, HoloStatus.IsNotFullyDownloaded, HoloStatus.PendingDownload)
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.Synced)
                || allowed(oldS, newS, HoloStatus.Merging, HoloStatus.TOUR_STATUS_UPLOADING)
                || allowed(oldS, newS, HoloStatus.Merging, HoloStatus.PendingMerge)
                || allowed(oldS, newS, HoloStatus.PendingMerge, HoloStatus.Merging)
                || allowed(oldS, newS, HoloStatus.Downloading, HoloStatus.PendingDownload)
                || allowed(oldS, newS, HoloStatus.UPLOAD_FAILURE, HoloStatus.PENDING_UPLOAD)

                ) {
                if (SystemHelper.isRunningInUnityEditor()) {
                }
            }


            else {
                Log.e("Invalid transition from project.status " + oldS + " => " + newS + " \nstack trace: \n" +
                                 stackTraceOfErr);
            }
        }

        private static bool allowed(HoloStatus oldStatus, HoloStatus newStatus, HoloStatus o, HoloStatus n) {
            // True only when both the old and the new status match the given pair exactly.
            return oldStatus == o && newStatus == n;
        }

        public static Sprite getStatusImage(HoloStatus status) {
            // INIT and PENDING_UPLOAD share ic_progress1, and FINISHED and Synced share
            // ic_progress4. Any status not listed, such as Downloading or Merging, falls through
            // to ic_progress1 below.
            switch (status) {
                case HoloStatus.TOUR_STATUS_INIT:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress1");
                case HoloStatus.TOUR_STATUS_COPYING:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress2");
                case HoloStatus.PENDING_UPLOAD:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress1");
                case HoloStatus.HasOnlineChanges:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_cloud_download");
                case HoloStatus.TOUR_STATUS_UPLOADING:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress3");
                case HoloStatus.TOUR_STATUS_FINISHED:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress4");
                case HoloStatus.Synced:
                    return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress4");
            }

            return IO.loadAsset<Sprite>("CaldaDor/Icons/yellow/ic_progress1");
        }

        internal static void connect(Project p, SlideContainer sc) {
            // The container is attached before insertTour, so a project that is newly added to the
            // list already has its container.
            p._jwSlideContainer = sc;
            insertTour(p);
        }

        public static string getTextForNoProjects() {
            string text = "Currently there are no Projects on this device";
            string bottomLine = ". \n\nPlease select <b>Online Projects</b> to download Projects to this device or select <b>New Project</b> to start your first Project.";
            // With a logged-in user the text names their mail address, for example "...on this
            // device belonging to " followed by the address. In both cases bottomLine is appended,
            // which starts with the closing period.
            if (UserManager.Instance.isUserLoggedIn()) {
                string user = UserManager.Instance.loggedInUser.mailAddress;  
                text = "Currently there are no Projects on this device belonging to " + user;
            }
            text += bottomLine;
            return text;
        }
    }
}
