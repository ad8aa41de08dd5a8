/*
 * Uploads tours marked PENDING_UPLOAD one at a time. An upload start checks internet access under
 * the Wi-Fi-only setting and logs the user in, then uploadNextFoundPendingHolo picks one pending
 * tour and marks it uploading. It starts its upload through prepareUpload, which may first show a
 * screen asking for a plan upgrade, an access level or project details. When an upload finishes,
 * uploadProject calls uploadNextFoundPendingHolo again, so the chain continues until no pending
 * tour is left. The shared state is the project statuses in ProjectStatusManager and the queues of
 * HoloUploadHelper.
 */
using System;
using System.Collections.Generic;
using ZentaFen;
using CaldaDor.DataModel;
using CaldaDor;
using CaldaDor.UI;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace GalroLia {
    public class TourSyncHelper
    {
        public TourSyncHelper() {
        }

        public static void startUploadIfAllowed() {
            // The check follows the Wi-Fi-only upload setting, so with that setting on a mobile
            // connection counts as no internet.
            InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), delegate (bool hasInet) {
                startUploadHelper(hasInet);
            });
        }
        public static void startUploadWhenInternetAvailableV2() {
            // Waits instead of failing, then starts as if internet were known to be available.
            InternetConnectionHelper.waitForInternet(delegate {
                startUploadHelper(true);
            }, JobWalkSettings.getUploadSettingsWiFiOnlyEnabled());
        }
        /// <summary>
        /// Returns true only when pending tours exist and internet is available, which is when the
        /// login and upload start; with no pending tours nothing is shown, not even the offline
        /// toast.
        /// </summary>
        private static bool startUploadHelper(bool hasInternet) {
            List<Project> projectsAutoBackupPendingUpload = ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD);
            if(!projectsAutoBackupPendingUpload.isNullOrEmpty()) {
                Debug.Log("UploadHelper found " + projectsAutoBackupPendingUpload.Count + " ready for upload");
                if(!hasInternet) {
                    SimpleUi.UI.Toast.show("Can't connect to internet. Check internet connection!", 16, 1.5f);

                    return false;
                }
                // Always uses the main screen, whatever screen triggered the upload.
                loginUserAndTryToUploadAllToursAsHolos(JobWalkStart.getMainScreen());
                return true;
            }

            return false;
        }

        private static void loginUserAndTryToUploadAllToursAsHolos(SimpleUiScreen ui, bool retryLoginIfNoUser = true) {
            // The progress entry is keyed by the method name, and the same key sets it to 100 as
            // soon as getLoggedInUser returns.
            ProgressScreen.showProgress("loginUserAndTryToUploadAllToursAsHolos");
            UserManager.Instance.getLoggedInUser(ui, delegate (HoloUser holoUser) {
                // The login result is handled on the main thread, so the settings, the second
                // internet check and any screens shown later start from there.
                MainThread.InvokeAsync(delegate () {
                    Debug.Log("Next checking if allowed to create and upload..");
                    if(holoUser != null) {
                        if(!JobWalkSettings.getLogoutEnabled())
                            JobWalkSettings.setLogoutEnabled(true);

                        // Internet access is checked again after the login, which may have taken
                        // time, before picking a tour.
                        InternetConnectionHelper.isInternetAvailable(JobWalkSettings.getUploadSettingsWiFiOnlyEnabled(), delegate (bool internetAvailable) {
                            uploadNextFoundPendingHolo(internetAvailable, holoUser);
                        });
                    } else {
                        Debug.Log("user is null, will try to login again!");
                        // A null user triggers one more login attempt; after that the tours stay
                        // pending for the next upload start.
                        if(retryLoginIfNoUser)
                            loginUserAndTryToUploadAllToursAsHolos(ui, false);
                    }
                });
            });
            ProgressScreen.showProgress("loginUserAndTryToUploadAllToursAsHolos", 100);
        }

        /// <summary>
        /// Returns true only when an upload was started. Because it stops whenever any tour is
        /// already uploading, at most one tour uploads at a time.
        /// </summary>
        private static bool uploadNextFoundPendingHolo(bool internetAvailable, HoloUser holoUser) {
            if(!internetAvailable)
                return false;

            List<Project> projectsAutoBackupPendingUpload = ProjectStatusManager.getToursWithStatus(HoloStatus.PENDING_UPLOAD);
            if(projectsAutoBackupPendingUpload.isNullOrEmpty())
                return false;

            List<Project> projectsAutoBackupStatusUploading = ProjectStatusManager.getToursWithStatus(HoloStatus.TOUR_STATUS_UPLOADING);
            if(!projectsAutoBackupStatusUploading.isNullOrEmpty())
                return false;

            foreach(Project proj in projectsAutoBackupPendingUpload) {
                // Checked for each candidate, since the queue state can block any tour, not just
                // the first.
                if(queuesAreBusy())
                    return false;

                // Status is set before the container lookup; if the container is null or lookup
                // throws, the project gets an upload error, so it blocks no later upload.
                // Marked at once (setStatus applies on the next frame), so a second upload chain in
                // this frame finds it uploading and does not start it twice.
                proj.status = HoloStatus.TOUR_STATUS_UPLOADING;
                proj.setStatus(HoloStatus.TOUR_STATUS_UPLOADING);
                try {
                    SlideContainer container = TourManager.getSlideContainer(proj);
                    if(container != null) {
                        if(!proj.isStatusUploading())
                            Log.e("uploadNextFoundPendingHolo >> proj.status=" + proj.status);

                        // The chain continues from here in uploadProject, or in the callback of a
                        // screen shown by prepareUpload.
                        prepareUpload(internetAvailable, holoUser, proj, container);

                        return true;
                    }
                } catch(Exception ex) {
                    Debug.LogException(ex);
                }
                // Reached when the container is null or an exception was thrown; the loop then
                // tries the next pending tour.
                proj.setStatusToUploadError(string.Empty);
            }

            return false;
        }

        /// <summary>
        /// Only tasks pending on the upload queue count as busy. Pending processing tasks are
        /// aborted instead, and false is returned so the upload can go ahead.
        /// </summary>
        private static bool queuesAreBusy() {
            FutureQueue<bool> processingQueue = HoloUploadHelper.instance(true).getProcessingQueue();
            FutureQueue<bool> uploadQueue = HoloUploadHelper.instance(true).getUploadQueue();
            if(uploadQueue.hasPendingTasks()) {
                Log.e("prepareHoloForUpload canceled because there are still tasks in the queues");
                return true;
            }
            if(processingQueue.hasPendingTasks()) {
                processingQueue.AbortAndCancelAllTasks();
            }

            return false;
        }

        private static void prepareUpload(bool internetAvailable, HoloUser holoUser, Project projToUpload, SlideContainer container) {
            // The checks run in order and the first match wins. A logged-in user without
            // unlisted-project rights, for a project that needs to be paid and is not shared, sees
            // the unlisted upgrade screen.
            if(holoUser != null && !holoUser.isAllowedToCreateUnlistedProjects(projToUpload) && projToUpload.calcIfProjectsNeedToBePaidProject(container) && !projToUpload.isCollabProject()) {
                SimpleUiScreen.getOrAddScreen("Upgrade Plan").show(new UnlistedUpgradeUI(projToUpload, container, internetAvailable, holoUser));
            } else if(holoUser.isInactiveUser() && !projToUpload.isCollabProject()) {
                SimpleUiScreen.getOrAddScreen("Upgrade Plan").show(new BasicUpgradeUI(projToUpload, container, internetAvailable, holoUser));
            } else if(projToUpload.accessLevel.isNullOrEmpty()) {
                // A project with no access level waits for the user's choice; the upload starts
                // only from the screen's callback.
                JobWalkStart.getMainScreen().show(new AccessLevelUI(projToUpload, delegate () {
                    Debug.Log("starting upload for public tour " + projToUpload.name);
                    uploadProject(projToUpload, container, internetAvailable, holoUser);
                }));
            } else {
                Debug.Log("starting upload for tour " + projToUpload.name);
                // show screen, ask user for further information e.g. sqrft and address
                if(!projToUpload.hasValidId() && holoUser.hasCollabPlan() && holoUser.isOwnerOf(projToUpload) && (projToUpload.sqrftUse == 0 || projToUpload.address.isNullOrEmpty())) {
                    JobWalkStart.getMainScreen().show(new UploadProjectUI(projToUpload, () => {
                        uploadProject(projToUpload, container, internetAvailable, holoUser);
                    }));
                } else {
                    uploadProject(projToUpload, container, internetAvailable, holoUser);
                }
            }
        }

        internal static void uploadProject(Project holoProjToUpload, SlideContainer slideContainer, bool internetAvailable, HoloUser holoUser) {
            // When the upload finishes, the next pending tour is picked, reusing the internet flag
            // and user from the start of the chain instead of checking again.
            UploadHoloV3.startUploadingJWProject(holoProjToUpload, delegate (Project uploadedHoloProject) {
                uploadNextFoundPendingHolo(internetAvailable, holoUser);
            });
        }
    }
}
