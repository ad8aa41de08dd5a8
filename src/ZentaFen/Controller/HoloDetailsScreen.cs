/*
 * Builds and maintains a details screen for one project: an editable title bar with share and
 * remove actions, a description field, status and metadata rows, and a column of action rows for
 * download, upload, merge, permission sync, edit, TimeTravel and adding sheets. createUi builds
 * every row once, chooses which rows are visible from the project's status, write permission and
 * the controller's editing flag, and registers handlers. After that, refreshUi re-derives row
 * visibility and texts from later status events. Each button handler changes the project status
 * before it calls the controller or the download helpers, and reports failures back through that
 * status. Two nested classes show chained help overlays for TimeTravel.
 */
using System;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using CaldaDor.UI;
using SimpleUi.UI;
using System.Linq;
using JalmeRia;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;

namespace ZentaFen.Controller
{
    /// <summary>
    /// Holds the project and its controller, plus references to the action rows that it shows and
    /// hides later. Several of those fields are set only by their add... builder, so they stay null
    /// when the builder was never called.
    /// </summary>
    public class HoloDetailsScreen : UiScreen
    {
        /// <summary>
        /// Row for starting a new TimeTravel. It is assigned in addEditButtons only when the
        /// project's slide settings report a parsable version.
        /// </summary>
        public GameObject TTButtonGO { get; private set; }

        private HoloDetailsScreenController controller;
        private Project holo;
        /// <summary>
        /// Title input on the action bar. It stays null unless the current user may edit properties
        /// and the controller allows editing. The lifecycle callback checks this before restoring
        /// the title.
        /// </summary>
        InputField inputFieldGO;
 
        /// <summary>
        /// Default relative width of the label column in label/value rows. It is passed as the
        /// width argument to the factory's newText.
        /// </summary>
        private const float textWidth = 0.3f;

        private GameObject editButtonGO;
        private GameObject addSheetGO;
        /// <summary>
        /// Action-row panels kept so refreshUi and the click handlers can toggle them. Each one is
        /// assigned only by its own add... builder method.
        /// </summary>
        private GameObject downloadButtPanel;
        private GameObject mergeButtPanel;
        private GameObject uploadButtPanel;
        private GameObject openProjectGO;

        /// <summary>
        /// Text component of the status value. refreshUi and the status event listener overwrite
        /// it.
        /// </summary>
        private Text projectStatusTextGO;
        private GameObject updatePermissionButtPanel;

        /// <summary>
        /// Preferred width handed to the factory for every action-row icon, so icons of different
        /// images take the same space.
        /// </summary>
        private int prefferedWidth = 48;

        private const string readPermissionOnlyText =
            "You don't have edit-permissions for this project. \n" +
            "Click SYNC PROJECT to refresh your access permissions.";

        /// <summary>
        /// Stores the project and controller. No UI exists until createUi runs, so the panel fields
        /// are unusable before then.
        /// </summary>
        public HoloDetailsScreen(Project holo, HoloDetailsScreenController controller)
        {
            this.controller = controller;
            this.holo = holo;
        }

        /// <summary>
        /// Builds the whole screen under target. It adds the action bar, a hidden warning panel,
        /// and a description panel with metadata and action rows. It then chooses the visible rows:
        /// when editing is allowed, permission is checked first, then backend blocking, then the
        /// status (editable, pending merge, upload error). Otherwise only the download or open row
        /// applies. Finally it registers a lifecycle callback that refreshes the UI and rebinds the
        /// status event, and a cancel handler that saves the project JSON.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            GameObject mainGO = f.newDefaultVerticalContainer(target);

            setupActionBar(ui, f, mainGO);

            //////////////vertical Panels
            var vWarning = mainGO.aEx_addChild(f.newVerticalPanel()); //target vWarning -> at end bottom

            string errorTextToShow =
            "This project does no longer have collaboration capabilities. \n" +
            "Please contact the owner to upgrade it again.";

            // The warning panel holds this single text. setWarningText later replaces the text
            // through GetComponentInChildren, so the panel must keep one Text child.
            var headerCapText = vWarning.aEx_addChild(f.newWarningText(errorTextToShow));

            vWarning.aEx_SetActive(false); //target vWarning -> at end bottom

            var vDescription = mainGO.aEx_addChild(f.newVerticalPanel(0, 16));

            // Description is bound to onDescriptionChanged. That handler applies edits only for
            // permitted users, so the field is shown to everyone but changes the project only in
            // that case.
            addDescriptionInputTextV2(f, vDescription, onDescriptionChanged);
            addProjectStatusButt(f, vDescription);
            vDescription.aEx_addChild(getHorizontalPanelForText(f, "Created: ", holo.getCreatedAtDate()));
            // Modified and area rows appear only for positive values, so a zero timestamp or area
            // leaves the row out. Area and address use a wider label column of 0.7 instead of the
            // 0.3 default.
            if (holo.modifiedAt > 0)
            {
                vDescription.aEx_addChild(getHorizontalPanelForText(f, "Modified: ", holo.getModifiedAtDate()));
            }

            if (holo.sqrftUse > 0)
            {
                vDescription.aEx_addChild(getHorizontalPanelForText(f, "Project Area: ", holo.sqrftUse + " sq ft", 0.7f));
            }

            if (!holo.address.isNullOrEmpty())
            {
                vDescription.aEx_addChild(getHorizontalPanelForText(f, "Address: ", holo.address, 0.7f));
            }

            var openInBrowserGO = vDescription.aEx_addChild(addOpenInBrowserButton(f, ui));
            // The open-in-browser row is visible only when the project has a valid id. refreshUi
            // also attaches a fresh click handler once the status becomes synced.
            openInBrowserGO.aEx_SetActive(holo.hasValidId());

            addEditButtons(ui, f, vDescription);

            // Every edit-related row starts hidden. The branches below, or later refreshUi calls,
            // turn them on once the status allows editing.
            activateEditButtons(false);

            // The download row is created hidden, so adding it here only makes it available.
            // refreshUi shows it when the status needs a download.
            if (holo.hasWritePermission())
            {
                addNeedToDownloadButton(ui, f, vDescription);
            }

            if (controller.allowEditProject())
            {
                // Without write permission, the read-only text replaces the warning text and the
                // sync row is added, and no status-based rows follow. That order matters because
                // refreshUi expects updatePermissionButtPanel to exist whenever permission is
                // missing.
                if (!holo.hasWritePermission())
                {
                    setWarningText(vWarning, readPermissionOnlyText);
                    vWarning.aEx_SetActive(true);
                    addUpdatePermissionRightButton(ui, f, vDescription, vWarning, openInBrowserGO);
                }
                else if (holo.isContentBlockedByBackend())
                {
                    vWarning.aEx_SetActive(true);
                    holo.setStatusToDownloadError(errorTextToShow);
                }
                else if (holo.isStatusEditable())
                {
                    // A synced project is synced again on open, and the UI is refreshed once that
                    // check finishes. An unsynced editable project shows edit buttons and the
                    // upload row right away.
                    if (holo.isStatusSynced())
                    {
                        OnSyncedOpen(ui, () =>
                        {
                            refreshUi(f, holo, null, vWarning, openInBrowserGO);
                        });

                    }
                    else
                    {
                        activateEditButtons(true);
                        addUploadProjButt(ui, f, vDescription);
                    }
                }
                else if (holo.isStatusPendingMerge())
                {
                    addMergeButt(ui, f, vDescription);
                }
                else if (holo.isStatusUploadErr())
                {
                    addUploadProjButt(ui, f, vDescription);
                }
            }
            else
            {
                if (holo.isStatusNeedToDownload())
                {
                    addNeedToDownloadButton(ui, f, vDescription);
                }
                else if (holo.isStatusSynced())
                {
                    // Viewer mode (editing not allowed) only reveals the open row for synced
                    // projects. openProjectGO exists here only if addEditButtons created it for a
                    // parsable project version.
                    openProjectGO.aEx_SetActive(true);
                }
            }


            // The folder-open row is shown to viewers and, in the Unity editor, to editors too.
            // For editors the label gets a debug prefix: allowEditProject true gives "[DEBUG] Open
            // Project Folder".
            if (SystemHelper.isRunningInUnityEditor() || !controller.allowEditProject())
            {
                string buttText = controller.allowEditProject() ? "[DEBUG] " : String.Empty;
                buttText += "Open Project Folder";
                vDescription.aEx_addChild(f.newButton(buttText, (view) => {
                    ShareHelper.openFile(holo.getProjectFolder());
                }));
            }

            // The first callback given to the lifecycle listener refreshes the rows, restores the
            // title and replaces the status listener on target. Because the listener is removed
            // before it is added, running the callback repeatedly leaves a single listener. A
            // project still pending upload is handed to the status manager again.
            target.AddComponent<LifecycleListener>().setup(
            () =>
            {
                refreshUi(f, holo, null, vWarning, openInBrowserGO);

                // inputFieldGO is only set when the list allows editing and the user may edit
                // properties, so the title is restored only in that case.
                if (inputFieldGO != null)
                {
                    inputFieldGO.text = holo.name;
                }

                //remove event first, by definition there shouldn't be more than one event-listener for the same controller, but just to make sure...
                EventBus.RemoveEventListener(target, "Update project status");

                //update status
                EventBus.AddEventListener<Project, string>(target, "Update project status", (eventProj, message) =>
                {
                    refreshUi(f, eventProj, message, vWarning, openInBrowserGO);
                });

                // Only PENDING_UPLOAD triggers this call, and it passes no completion callback,
                // unlike OnUploadClicked.
                if (holo.status.Equals(HoloStatus.PENDING_UPLOAD))
                {
                    ProjectStatusManager.setProjToPendingUpload(holo, null);
                }

            },
            null);

            // On cancel, the project JSON is written only when the project folder exists, so a
            // deleted or never-downloaded project writes nothing. The handler returns true in
            // every case.
            target.AddComponent<OnCancelListener>().onCancel = () =>
            {
                if (holo.getProjectFolder().isNotNullAndExists())
                {
                    holo.updateJson();
                }

                return true;
            };

        }

        /// <summary>
        /// Builds a label/value row. A width of -1 acts as the "use default" sentinel: calling with
        /// only two texts gives a 0.3 label, while passing 0.7 gives the wider label.
        /// </summary>
        private static GameObject getHorizontalPanelForText(SimpleUiFactory f, string firstText, string secondText, float width = -1)
        {
            if (width == -1)
            {
                width = textWidth;
            }

            GameObject hp_createDate = f.newHorizontalPanel();
            var t_createdAt = f.newText(firstText, width);
            var t_createdAtVal = f.newText(secondText);

            hp_createDate.aEx_addChild(t_createdAt);
            hp_createDate.aEx_addChild(t_createdAtVal);
            return hp_createDate;
        }

        /// <summary>
        /// Re-applies visibility and texts for an incoming status event. Events for any other
        /// project are ignored. Download and merge rows follow the status directly. Without write
        /// permission, only the read-only warning and sync row are updated and the status text is
        /// left as it is. Otherwise the status text is recomputed, and synced or upload-failure
        /// states also adjust the warning, browser and edit rows.
        /// </summary>
        private void refreshUi(SimpleUiFactory f, Project eventProj, string message, GameObject vWarning, GameObject openInBrowserGO)
        {
            if (eventProj.Equals(holo))
            {

                downloadButtPanel.aEx_SetActive(eventProj.isStatusNeedToDownload());

                // The upload row shows while there is something to upload: local changes or a failed upload.
                uploadButtPanel.aEx_SetActive(eventProj.status == HoloStatus.TOUR_STATUS_INIT || eventProj.isStatusUploadErr());

                mergeButtPanel.aEx_SetActive(eventProj.isStatusPendingMerge());

                if (!holo.hasWritePermission())
                {
                    setWarningText(vWarning, readPermissionOnlyText);
                    updatePermissionButtPanel.aEx_SetActive(true);
                }
                else
                {
                    string textToShow = getTextToShow(eventProj.status, message);

                    // Synced means the online link is usable: the click handler is rebound to the
                    // share URL, the warning is hidden, and edit rows return when editing is
                    // allowed. A synced project without a valid id only logs an error and keeps
                    // the browser row as it was.
                    if (eventProj.isStatusSynced())
                    {
                        if (holo.hasValidId())
                        {
                            f.setOnClick(openInBrowserGO, (view) => {
                                ShareHelper.openUrl(holo.getShareUrlForHolo(), false);
                            }, true);

                            openInBrowserGO.aEx_SetActive(true);
                        }
                        else
                        {
                            Log.e("Project status is synced, but it has no valid id");
                        }

                        vWarning.aEx_SetActive(false);

                        if (controller.allowEditProject())
                        {
                            activateEditButtons(true);
                        }
                    }
                    else if (eventProj.status.Equals(HoloStatus.UPLOAD_FAILURE) && !message.isNullOrEmpty())
                    {
                        setWarningText(vWarning, textToShow);
                        vWarning.aEx_SetActive(true);

                        uploadButtPanel.aEx_SetActive(true);
                        if (controller.allowEditProject())
                        {
                            activateEditButtons(true);
                        }
                    }

                    projectStatusTextGO.text = textToShow;
                }


            }
        }

        private static void setWarningText(GameObject vWarning, string textToShow)
        {
            // The panel is still hidden when its text is set, so inactive children are searched too.
            Text statusText = vWarning.GetComponentInChildren<Text>(true);
            statusText.text = textToShow;
        }

        /// <summary>
        /// Maps a status and optional event message to the status line. Download states give the
        /// download prompt. An upload failure shows the message only if it is non-empty and differs
        /// from the project's subtext, otherwise the upload prompt. A pending upload prefers the
        /// message over the subtext. Any other status uses the subtext.
        /// </summary>
        private string getTextToShow(HoloStatus status, string message)
        {
            switch (status)
            {
                case HoloStatus.HasOnlineChanges:
                case HoloStatus.IsNotFullyDownloaded:
                case HoloStatus.PendingDownload:
                    return "Click DOWNLOAD PROJECT to download project";

                case HoloStatus.UPLOAD_FAILURE:
                    // Example: UPLOAD_FAILURE with message "timeout" and a different subtext shows
                    // "timeout". With a null message, or a message equal to the subtext, it shows
                    // the upload prompt.
                    return !message.isNullOrEmpty() && !message.Equals(holo.getSubtext()) ? message : "Please click UPLOAD PROJECT to start uploading project";

                case HoloStatus.PENDING_UPLOAD:
                    return message.isNullOrEmpty() ? holo.getSubtext() : message;

                case HoloStatus.TOUR_STATUS_INIT:
                    return "Local changes";

                default:
                     return holo.getSubtext();
            }
        }

        /// <summary>
        /// Viewer-mode row that opens the project through the controller. It uses a plain image
        /// button tinted with the primary color, plus a trailing 0.23 placeholder that sets the
        /// layout width.
        /// </summary>
        private GameObject addOpenProjectButton(SimpleUiScreen ui, SimpleUiFactory f)
        {
            GameObject hRowP = f.newHorizontalPanel();
            var buttOpenInHoloPlayer = f.newButtonWithImage("RenraVo/SimpleUi/Icons/white/toolbar/25359", "Open Project",
            (view) =>
            {
                controller.onOpenProjectClicked(ui, holo);
            }
            , iconScale: 1f);

            changeButtColorToColorPrimary(buttOpenInHoloPlayer, f.colorPrimary);

            hRowP.aEx_addChild(buttOpenInHoloPlayer);

            var camPlaceholder = f.newPlaceholder(0.23f);
            hRowP.aEx_addChild(camPlaceholder);
            return hRowP;
        }

        /// <summary>
        /// Shows progress at 0 and checks connectivity with a 2.5 second timeout. Online, it syncs
        /// the project and then completes the progress. Offline, it completes the progress without
        /// syncing. The callback runs in both paths. After a sync that reported no update, the
        /// screen is closed only when the local project folder is also missing.
        /// </summary>
        private void OnSyncedOpen(SimpleUiScreen ui, Action onSyncChecked)
        {
            string progressScreenKey = "HoloDetailsScreen.OnSyncedOpen";
            ProgressScreen.showProgress(progressScreenKey, 0);
            var InternetConnectionHelperTimeoutSeconds = 2.5f;
            InternetConnectionHelper.hasInternet((bool hasInternet) =>
                {
                    if (hasInternet)
                    {
                        holo.syncProject((onProjectUpdated) =>
                        {
                            ProgressScreen.showProgress(progressScreenKey, 100);
                            onSyncChecked.InvokeIfNotNull();

                            // Closing happens after the callback, so the refresh has already run
                            // on a screen that is about to close.
                            if (!onProjectUpdated && !holo.getProjectFolder().isNotNullAndExists())
                            {
                                ui.cancelAndCloseScreen();
                            }
                        });

                    }
                    else
                    {
                        ProgressScreen.showProgress(progressScreenKey, 100);
                        onSyncChecked.InvokeIfNotNull();
                    }
                }
                , InternetConnectionHelperTimeoutSeconds
            );
        }

        /// <summary>
        /// Marks the project pending upload through the status manager. Only in that manager's
        /// completion callback is the upload row hidden and the controller notified, so the row
        /// stays visible if the callback never runs.
        /// </summary>
        public void OnUploadClicked()
        {
            ProjectStatusManager.setProjToPendingUpload(holo, () =>
            {
                uploadButtPanel.aEx_SetActive(false);
                controller.OnUploadClicked();
            });
        }

        /// <summary>
        /// Sets Merging and hides the merge row before calling the controller, so the merge cannot
        /// be started twice while it runs. On success, edit rows return if editing is allowed. On
        /// failure, a toast appears, the status goes back to PendingMerge and the row is shown
        /// again.
        /// </summary>
        private void OnMergeClicked()
        {
            holo.setStatus(HoloStatus.Merging);
            mergeButtPanel.aEx_SetActive(false);
            controller.OnMergeClicked(holo, () =>
            {

                if (controller.allowEditProject())
                {
                    activateEditButtons(true);
                }
            },
            () =>
            {
                Toast.show("Can't connect to server, please try again later...", 16, 1.5f);
                holo.setStatus(HoloStatus.PendingMerge);
                mergeButtPanel.aEx_SetActive(true);
            });
        }
        /// <summary>
        /// Starts a download in stages. The status becomes PendingDownload, and a task queue on the
        /// helper's download scheduler is registered in its pool, which lets the remove action
        /// cancel it. The remote project is fetched next, then the needed slide JSON, then the
        /// selected assets, all on that one queue.
        /// </summary>
        private void OnDownloadClicked()
        {
            holo.setStatus(HoloStatus.PendingDownload);

            var downloadScheduler = HoloUploadHelper.instance(true).getDownloadScheduler();

            var downloadQueue = new TaskQueue<bool>(downloadScheduler);
            HoloUploadHelper.instance(false).addToDownloadQueuePool(holo, downloadQueue);

            LoadProjectExtension.downloadRemoteHoloProject(holo, (response) =>
            {
                // A null response or one with an error text counts as failure. The status is reset
                // to HasOnlineChanges, then set to a download error holding the response's error
                // message, and nothing more is queued.
                if (response == null || !response.error.isNullOrEmpty())
                {

                    holo.setStatus(HoloStatus.HasOnlineChanges);
                    holo.setStatusToDownloadError(holo.getErrMessageFromResp(response));

                    Log.e("err: downloadNeededSlideJson with resp=" + response?.error);
                    return;
                }

                var serverProject = response.data;
                // Assets are requested only after the slide JSON step reports success. A false
                // result ends the chain here without setting an error status.
                holo.downloadNeededSlideJson(serverProject, downloadQueue, (OnSucc) =>
                {
                    if (OnSucc)
                    {
                        holo.downloadSelectedAssetsProject(downloadQueue, (e) =>
                        {
                            // On an asset exception the finish handler is removed before all tasks
                            // are aborted. The exception is logged and the status becomes a
                            // download error with an empty message.
                            downloadQueue.OnFinishedLastTask = null;
                            downloadQueue.AbortAndCancelAllTasks();
                            Debug.LogException(e);
                            holo.setStatusToDownloadError(string.Empty); //default
                        });
                    }
                });
            });
        }
        /// <summary>
        /// Creates a help icon. Tapping it opens an overlay with the given icon tinted in the
        /// accent color, the info text and an OK button that clears the overlay's history. The
        /// overlay ignores outside touches and hides its back button, so OK is the way out.
        /// </summary>
        private static GameObject createMoreInfoGO(SimpleUiFactory f, string iconPath, string infoText)
        {
            var moreInfoShowScreen = f.newImage("RenraVo/SimpleUi/Icons/white/ic_help_white", 0.12f, (o) =>
            {
                TransparentOverlay.showOverlay((o_ui, o_f, o_target) =>
                {
                    var vTargetGO = o_target.aEx_addChild(f.newVerticalPanel(48, 16));
                    var icon = vTargetGO.aEx_addChild(f.newImage(iconPath, 0.2f));
                    var iconImg = icon.GetComponent<Image>();
                    iconImg.color = f.colorAccent;
                    vTargetGO.aEx_addChild(f.newText(infoText));

                    vTargetGO.aEx_addChild(o_f.newButton("OK", 1f, (view) =>
                    {
                        o_ui.clearHistory();
                    }));

                }, closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            });

            return moreInfoShowScreen;
        }
        /// <summary>
        /// Builds the upload row with its queue explanation as help text and stores it in
        /// uploadButtPanel. Unlike the download row, it is created visible.
        /// </summary>
        private void addUploadProjButt(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel)
        {
            string text = "This project will be enqueued for upload. " +
            "\nAt the moment it is only possible to upload one project at the same time.";
            text += " \nProject status will change to Uploading as soon as the upload process for this project starts";

            var moreInfoShowScreen = createMoreInfoGO(f, iconPath: "CaldaDor/Icons/white/ic_cloud_upload_white", infoText: text);

            var buttUploadToolbar = addButton(ui, f, imgPath: "CaldaDor/Icons/white/ic_cloud_upload_white", title: "UPLOAD PROJECT",
            OnClicked: (view) =>
            {
                OnUploadClicked();
            },
            moreInfoIcon: moreInfoShowScreen);

            uploadButtPanel = verticalPanel.aEx_addChild(buttUploadToolbar);
        }

        /// <summary>
        /// Builds the merge row, with the conflict explanation as help text, and stores it in
        /// mergeButtPanel. A click runs OnMergeClicked, which hides the row while merging.
        /// </summary>
        private void addMergeButt(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel)
        {
            var text = "Can't upload project. " +
            "\nThis project has online changes! " +
            "\nPlease merge all conflicts first, before you can upload this project";

            var moreInfoShowScreen = createMoreInfoGO(f, iconPath: "RenraVo/SimpleUi/Icons/white/ic_compare_arrows_white", infoText: text);

            var buttMergeProj = addButton(ui, f, imgPath: "RenraVo/SimpleUi/Icons/white/ic_compare_arrows_white", title: "MERGE PROJECT",
            OnClicked: (view) =>
            {
                OnMergeClicked();
            },
            moreInfoIcon: moreInfoShowScreen);

            mergeButtPanel = verticalPanel.aEx_addChild(buttMergeProj);
        }

        /// <summary>
        /// Builds the download row with a storage estimate in its help text. The estimate divides
        /// totalSize by 1000 and truncates: a totalSize of 2500 gives 2.5 and shows 2. The row is
        /// created hidden, and refreshUi reveals it.
        /// </summary>
        private void addNeedToDownloadButton(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel)
        {
            int mbEstimation = (int)(holo.totalSize / 1000.0);
            string text = "Downloading this ZenteRio project: <b>" + holo.name + "</b>, will use " + mbEstimation + " MB of storage on this device.";

            var moreInfoShowScreen = createMoreInfoGO(f, iconPath: "CaldaDor/Icons/yellow/ic_cloud_download", infoText: text);

            var buttDownloadProj = addButton(ui, f, imgPath: "CaldaDor/Icons/yellow/ic_cloud_download", title: "DOWNLOAD PROJECT",
            OnClicked: (view) =>
            {
                //hide before we start downloading worker
                downloadButtPanel.aEx_SetActive(false);
                OnDownloadClicked();
            },
            moreInfoIcon: moreInfoShowScreen);

            downloadButtPanel = verticalPanel.aEx_addChild(buttDownloadProj);
            downloadButtPanel.aEx_SetActive(false);
        }

        /// <summary>
        /// Builds the sync row for users without write permission. A click hides the row and
        /// fetches the remote project. On success only currentUserRights is copied into the local
        /// project and saved to JSON. Both outcomes end in refreshUi, which shows the row again if
        /// permission is still missing.
        /// </summary>
        private void addUpdatePermissionRightButton(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel, GameObject vWarning, GameObject openInBrowserGO)
        {
            var text = "SYNC PROJECT to refresh your access permissions " +
            "and contact support@helpdesk.example if you need further assistance.";

            var moreInfoShowScreen = createMoreInfoGO(f, iconPath: "CaldaDor/Icons/yellow/ic_cloud_download", infoText: text);

            var buttDownloadProj = addButton(ui, f, imgPath: "CaldaDor/Icons/yellow/ic_cloud_download", title: "SYNC PROJECT",
            OnClicked: (view) =>
            {
                //hide before we start downloading worker
                updatePermissionButtPanel.aEx_SetActive(false);
                LoadProjectExtension.downloadRemoteHoloProject(holo, (response) =>
                {
                    if (response == null || !response.error.isNullOrEmpty())
                    {
                        Log.e("err: downloadNeededSlideJson with resp=" + response?.error);
                        refreshUi(f, holo, null, vWarning, openInBrowserGO);
                        return;
                    }

                    var serverProject = response.data;
                    holo.currentUserRights = serverProject.currentUserRights;

                    holo.updateJson();
                    refreshUi(f, holo, null, vWarning, openInBrowserGO);
                });
            },
            moreInfoIcon: moreInfoShowScreen);

            updatePermissionButtPanel = verticalPanel.aEx_addChild(buttDownloadProj);
        }

        /// <summary>
        /// Tints the first Image under the button's child named "HorizontalPanel". The call depends
        /// on the factory's image button having that child.
        /// </summary>
        private static void changeButtColorToColorPrimary(GameObject button, Color color)
        {
            var iconGO = button.aEx_GetChild("HorizontalPanel");
            var img = iconGO.GetComponentInChildren<Image>();
            img.color = color;
        }

        /// <summary>
        /// Builds the status row with the text for the current status, colored with the accent
        /// color. It also subscribes the status text to the status event, so the raw event message
        /// replaces the text for this project. refreshUi, subscribed on target, may later overwrite
        /// it with the mapped text.
        /// </summary>
        private void addProjectStatusButt(SimpleUiFactory f, GameObject verticalPanel)
        {
            GameObject t_status_header = f.newText("Status: ", textWidth);
            GameObject t_status = f.newText(getTextToShow(holo.status, null), 1);

            GameObject projStatusPanel = f.newHorizontalPanel();
            projStatusPanel.aEx_addChild(t_status_header);
            projStatusPanel.aEx_addChild(t_status);

            verticalPanel.aEx_addChild(projStatusPanel);

            projectStatusTextGO = t_status.GetComponent<Text>();
            projectStatusTextGO.color = f.colorAccent;

            //remove event first, by definition there shouldn't be more than one event-listener for the same controller, but just to make sure...
            EventBus.RemoveEventListener(projectStatusTextGO, "Update project status");

            //update status
            EventBus.AddEventListener<Project, string>(t_status, "Update project status", (eventProj, statusMsg) =>
            {
                if (eventProj.Equals(holo))
                {
                    projectStatusTextGO.text = statusMsg;
                }
            });

        }

        /// <summary>
        /// Builds the top bar: the title (made editable for permitted users), a share icon and a
        /// remove icon. Removal is refused while the project is uploading. Otherwise a two-button
        /// dialog confirms it, cancels a running download queue first, deletes the local project
        /// and closes the screen with a save.
        /// </summary>
        void setupActionBar(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
        {
            //----- TOPBAR -----

            var actionBar = v.aEx_addChild(f.newActionbar(ui, holo.name, TextAnchor.MiddleLeft));
            var t_head = actionBar.GetComponentInChildren<Text>();

            addInputFieldOnToolbar(f, actionBar, t_head, false, onHoloTitleChanged);
            actionBar.aEx_addChild(add_tb_ShareButton(f));

            var deleteButt = f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/can", (view) =>
            {

                if (!holo.isStatusUploading())
                {
                    DialogBoxOverlay.showOverlay((db_ui, db_f, vP) =>
                    {
                        vP.aEx_addChild(db_f.newTextCaption("Do you want to remove this ZenteRio project from your device?"));
                    },
                    actionBtnText: "Remove from device",
                    action: () =>
                    {

                        // The download queue is cancelled before deletion, so no queued task keeps
                        // writing into the folder that is about to be removed.
                        if (holo.isStatusDownloading())
                        {
                            HoloUploadHelper.instance(false).cancelDownloadQueue(holo, true);
                        }

                        ProjectStatusManager.deleteHoloFromDevice(holo);
                        ui.saveAndCloseScreen();
                    },
                    secBtnText: "Cancel",
                    secAction: null,
                    btnCount: 2);

                }
                else
                {
                    TransparentOverlay.showOverlay((db_ui, db_f, vP) =>
                    {
                        vP.aEx_addChild(db_f.newTextCaption("Project is busy, can't delete project right now. " +
                        "\nTry again later..."));
                    },
                    closeOnTouch: true, hideBackButton: true, bottomPaddingInDP: 200);
                }
            }, true);

            actionBar.aEx_addChild(deleteButt);

        }

        /// <summary>
        /// Adds the edit, TimeTravel and add-sheet rows, plus the open row in viewer mode, when the
        /// project settings report a parsable version. An unparsable version gets a warning text
        /// instead. With no slide container, nothing is added and an error is logged.
        /// </summary>
        void addEditButtons(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
        {
            SlideContainer slideContainer = holo.getSlideContainer();
            if (slideContainer == null)
            {
                Log.e("holo.getSlideContainer() returned null");
                return;
            }

            if (slideContainer.settings.isParsableProjectVersion())
            {
                editButtonGO = v.aEx_addChild(addEditButton(f, ui));
                TTButtonGO = v.aEx_addChild(adTimeTravelButt(ui, f));
                addSheetGO = v.aEx_addChild(addPlusSheetButt(ui, f));

                if (!controller.allowEditProject())
                {
                    /*
                     * we don't allow editing project, but we still want to be able to view it.
                     */

                    openProjectGO = v.aEx_addChild(addOpenProjectButton(ui, f));
                }
            }
            else
            {
                v.aEx_addChild(f.newWarningText("The App needs to be updated to work with this project"));
            }
        }

        /// <summary>
        /// Shows or hides every edit-related row together. openProjectGO is toggled only in viewer
        /// mode, the only case where addEditButtons creates it.
        /// </summary>
        private void activateEditButtons(bool activate)
        {
            editButtonGO.aEx_SetActive(activate);
            TTButtonGO.aEx_SetActive(activate);
            addSheetGO.aEx_SetActive(activate);

            if (!controller.allowEditProject())
            {
                openProjectGO.aEx_SetActive(activate);
            }
        }

        /// <summary>
        /// The edit row runs OnEditProjClicked, which checks for a floorplan before it opens the
        /// editor.
        /// </summary>
        private GameObject addEditButton(SimpleUiFactory f, SimpleUiScreen ui)
        {
            var buttOpenInHoloPlayer = addButton(ui, f, imgPath: "RenraVo/SimpleUi/Icons/white/toolbar/25359", title: "EDIT PROJECT",
                                                 OnClicked: (view) => { OnEditProjClicked(ui); });
            return buttOpenInHoloPlayer;
        }

        /// <summary>
        /// Add-sheet row with a help icon. Its click handler comes from OnAddSheetButtonClicked,
        /// which checks the account's plan first.
        /// </summary>
        private GameObject addPlusSheetButt(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var moreInfoShowScreen = createMoreInfoGO(f, iconPath: "RenraVo/SimpleUi/Icons/white/ic_add_circle_white", infoText: "Click \"Add additional Sheet\" to upload a new Sheet to your project and take images in a new area. ");

            var buttAddNewSheet = addButton(ui, f, imgPath: "RenraVo/SimpleUi/Icons/white/ic_add_circle_white", title: "ADD ADDITIONAL SHEET",
                                            OnClicked: OnAddSheetButtonClicked(ui, f), moreInfoIcon: moreInfoShowScreen);
            return buttAddNewSheet;
        }



        /// <summary>
        /// Returns a click handler that allows adding a sheet when no user is logged in, or when
        /// the user's multi-floorplan right covers this project. Otherwise it shows the upgrade
        /// dialog. On the allowed path the controller may first enable logout settings, then
        /// receives the current slide container.
        /// </summary>
        UnityAction<GameObject> OnAddSheetButtonClicked(SimpleUiScreen ui, SimpleUiFactory f)
        {
            return (view) =>
            {
                var user = UserManager.Instance.loggedInUser;

                if (user == null || user.multiFloorplanAllowed(holo))
                {
                    controller.enableLogoutSettingsIfNeeded();

                    SlideContainer slideContainer = holo.getSlideContainer();
                    controller.OnAddSheetButtonClicked(ui, holo, slideContainer);
                }
                else
                {
                    ShowMultiSheetUpgradeDialogBox(holo.name, ui, f);
                }


            };
        }

        /// <summary>
        /// Share icon that sends the project's share URL. It is made non-interactable when the
        /// project has no valid id, because no URL would exist to share.
        /// </summary>
        private GameObject add_tb_ShareButton(SimpleUiFactory f)
        {
            var shareButt = f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/social24", (view) =>
            {
                string shareMessage = holo.getShareUrlForHolo();
                ShareHelper.shareUrl(shareMessage);
            },
            true
            );

            if (!holo.hasValidId())
            {
                var shareButtBut = shareButt.GetComponent<Button>();
                shareButtBut.interactable = false;
            }

            return shareButt;
        }

        /// <summary>
        /// Row that opens the share URL in a browser. createUi shows it only for a valid id, and
        /// refreshUi rebinds the same URL once the project is synced.
        /// </summary>
        private GameObject addOpenInBrowserButton(SimpleUiFactory f, SimpleUiScreen ui)
        {
            var buttOpenInBrowser = addButton(ui, f, imgPath: "RenraVo/SimpleUi/Icons/white/toolbar/eye50", title: "VIEW CURRENT ONLINE PROJECT IN BROWSER",
            OnClicked: (view) =>
            {
                var url = holo.getShareUrlForHolo();
                ShareHelper.openUrl(url, false);

            });

            return buttOpenInBrowser;
        }
        /// <summary>
        /// TimeTravel row. Its help icon opens the two-step help overlays instead of a single text.
        /// </summary>
        private GameObject adTimeTravelButt(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var moreInfoShowScreen = f.newImage("RenraVo/SimpleUi/Icons/white/ic_help_white", 0.12f, (o) =>
            {
                TimeTravelInfoScreenHelpIcon.show();
            });

            var buttOpenInHoloPlayer = addButton(ui, f, imgPath: "CaldaDor/Icons/white/ic_timetravel_white", title: "NEW TIMETRAVEL",
                                                 OnClicked: OnTimeTravelButtonClicked(ui, f), moreInfoIcon: moreInfoShowScreen);
            return buttOpenInHoloPlayer;
        }

        /// <summary>
        /// Shared layout for action rows: an accent-tinted icon at 0.12 width with the fixed
        /// preferred width, the caption, and then either the help icon or a 0.12 placeholder so
        /// captions line up across rows. The click handler is set on the whole row, not only the
        /// icon.
        /// </summary>
        private GameObject addButton(SimpleUiScreen ui, SimpleUiFactory f, string imgPath, string title, UnityAction<GameObject> OnClicked, GameObject moreInfoIcon = null)
        {
            var buttOpenInBrowser = f.newHorizontalPanel();
            var icon = f.newImageWithPrefferedWidth(imgPath, 0.12f, prefferedWidth);
            var iconImg = icon.aEx_GetOrAddComponent<Image>();
            iconImg.color = f.colorAccent;

            buttOpenInBrowser.aEx_addChild(icon);

            var forwardRow = buttOpenInBrowser.aEx_addChild(f.newTextCaption(title, f.defaultFontSize, TextAnchor.MiddleLeft));

            if (moreInfoIcon != null)
            {
                buttOpenInBrowser.aEx_addChild(moreInfoIcon);
            }
            else
            {
                buttOpenInBrowser.aEx_addChild(f.newPlaceholder(0.12f));
            }

            f.setOnClick(buttOpenInBrowser, OnClicked);
            return buttOpenInBrowser;
        }

        /// <summary>
        /// Two-button dialog offering the pricing page for accounts without the TimeTravel right.
        /// The dialog body comes from the local function below.
        /// </summary>
        private static void ShowTimeTravelUpgradeDialogBox(string projName, RenraVo.SimpleUi.SimpleUiScreen holoDetailsUI, RenraVo.SimpleUi.SimpleUiFactory f)
        {
            DialogBoxOverlay.showOverlay(showDialogOverlay,
               actionBtnText: "UPGRADE NOW",
               action: () =>
               {
                   ShareHelper.openUrl(CaldaDor.Constants.pricingPageUrl, true);
               },
               secBtnText: "Cancel",
               secAction: null,
                    btnCount: 2);


            void showDialogOverlay(RenraVo.SimpleUi.SimpleUiScreen dui, RenraVo.SimpleUi.SimpleUiFactory df, UnityEngine.GameObject vP)
            {
                var infoTextGO = vP.aEx_addChild(df.newText("It seems like your current account doesn't allow you to use TimeTravel feature."));
                var infoTextGO2 = vP.aEx_addChild(df.newText("You need a Construction Plan to be able to use TimeTravel feature"));
            }
        }

        /// <summary>
        /// Same dialog shape as the TimeTravel upgrade, with the Multi Sheets texts. UPGRADE NOW
        /// opens the pricing page.
        /// </summary>
        private static void ShowMultiSheetUpgradeDialogBox(string projName, RenraVo.SimpleUi.SimpleUiScreen holoDetailsUI, RenraVo.SimpleUi.SimpleUiFactory f)
        {
            DialogBoxOverlay.showOverlay(showDialogOverlay,
               actionBtnText: "UPGRADE NOW",
               action: () =>
               {
                   ShareHelper.openUrl(CaldaDor.Constants.pricingPageUrl, true);
               },
               secBtnText: "Cancel",
               secAction: null,
                    btnCount: 2);


            void showDialogOverlay(RenraVo.SimpleUi.SimpleUiScreen dui, RenraVo.SimpleUi.SimpleUiFactory df, UnityEngine.GameObject vP)
            {
                var infoTextGO = vP.aEx_addChild(df.newText("It seems like your current account doesn't allow you to use Multi Sheets feature."));
                var infoTextGO2 = vP.aEx_addChild(df.newText("You need either a Real-Estate Plan or a Construction Plan to be able to use Multi Sheets feature"));
            }
        }

        /// <summary>
        /// Runs when the title field ends editing. A changed title updates the project name and
        /// marks it as local changes (TOUR_STATUS_INIT), which refreshUi maps to showing the upload
        /// row. Ending an edit without changing the text leaves the status alone.
        /// </summary>
        private void onHoloTitleChanged(string text)
        {
            if (text != holo.name)
            {
                holo.name = text;
                holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
            }
        }

        /// <summary>
        /// Description edits are applied only where the list allows editing and for users allowed to
        /// edit properties, and only a real change marks the project as changed.
        /// </summary>
        private void onDescriptionChanged(string text)
        {
            if (text != holo.description && holo.isCurrentUserAllowedToEditProperties() && controller.allowEditProject())
            {
                holo.description = text;
                holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
            }
        }

        /// <summary>
        /// Current description field: one multi-line input prefilled with the description, which
        /// reports each change to the handler.
        /// </summary>
        private void addDescriptionInputTextV2(SimpleUiFactory f, GameObject v, UnityAction<string> onDescriptionChanged)
        {
            v.aEx_addChild(f.newInputFieldMultiLine("Description", 1f, holo.description, null, onDescriptionChanged));
        }

        [Obsolete("use addDescriptionInputTextV2 instead")]
        private void addDescriptionInputTextV1(SimpleUiFactory f, GameObject v, UnityAction<string> onDescriptionChanged)
        {
            var hr = v.aEx_addChild(f.newHorizontalPanel(16, 3, TextAnchor.MiddleCenter));
            hr.aEx_addChild(f.newTextCaption("Description:", -1, TextAnchor.MiddleLeft));

            var hr2 = v.aEx_addChild(f.newHorizontalPanel(16, 3, TextAnchor.MiddleCenter));

            // A null or empty description is replaced with a single space before the text element
            // is created.
            string value = holo.description.isNullOrEmpty() ? " " : holo.description;
            var e_description = f.newText(value);
            var t_description = e_description.GetComponent<Text>();
            addInputFieldDescription(f, t_description, onDescriptionChanged);

            hr2.aEx_addChild(e_description);
        }


        [Obsolete("use addDescriptionInputTextV2 instead", error: true)]
        private void addInputFieldDescription(SimpleUiFactory f, Text t, UnityAction<string> OnValueChanged)
        {
            // Turns the given Text into the display of an InputField on the same object. Copying
            // the text into the field and back keeps both showing the same value.
            InputField i = t.gameObject.aEx_GetOrAddComponent<InputField>();
            i.textComponent = t; //link t to input

            i.text = t.text;
            t.text = i.text;

            i.onValueChanged.AddListener(OnValueChanged);
        }

        /// <summary>
        /// Converts the action bar's title Text into an InputField only for permitted users in edit
        /// mode. The field's end-edit event is routed to onEdit, and a pencil icon is added that
        /// focuses the field and opens input. For everyone else the title stays a plain label and
        /// inputFieldGO stays null.
        /// </summary>
        private void addInputFieldOnToolbar(SimpleUiFactory f, GameObject bar, Text textGO, bool useColor, UnityAction<string> onEdit)
        {
            if (holo.isCurrentUserAllowedToEditProperties() && controller.allowEditProject())
            {
                inputFieldGO = textGO.gameObject.aEx_GetOrAddComponent<InputField>();
                inputFieldGO.textComponent = textGO; //link t to input

                inputFieldGO.onEndEdit.AddListener(onEdit);

                inputFieldGO.text = textGO.text;
                textGO.text = inputFieldGO.text;

                var editButt = f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/25359", (view) =>
                {
                    inputFieldGO.Select();
                    inputFieldGO.ActivateInputField();
                }, true);

                if (useColor)
                {
                    Image imgActionBar = editButt.aEx_GetOrAddComponent<Image>();
                    imgActionBar.color = f.colorPrimary;
                }

                bar.aEx_addChild(editButt);
            }

        }
        /// <summary>
        /// Sets the bottom and top padding of the object's horizontal layout group, adding the
        /// group first if missing. Both default to 0.
        /// </summary>
        public void setHorizontalPadding(GameObject obj, int bot = 0, int top = 0)
        {
            var p = obj.aEx_GetOrAddComponent<HorizontalLayoutGroup>().padding;
            p.bottom = bot;
            p.top = top;
        }
        /// <summary>
        /// Returns a handler like the add-sheet one, using the TimeTravel right instead. When
        /// allowed, it continues to the floorplan check. Otherwise the upgrade dialog appears.
        /// </summary>
        UnityAction<GameObject> OnTimeTravelButtonClicked(SimpleUiScreen ui, SimpleUiFactory f)
        {
            return (view) =>
            {

                var user = UserManager.Instance.loggedInUser;

                if (user == null || user.timetravelAllowed(holo))
                {
                    controller.enableLogoutSettingsIfNeeded();
                    continueTimeTravel(ui, f);
                }
                else
                {
                    ShowTimeTravelUpgradeDialogBox(holo.name, ui, f);
                }
            };
        }

        /// <summary>
        /// TimeTravel needs at least one floorplan slide. Without one, the no-sheet overlay is
        /// shown instead.
        /// </summary>
        private void continueTimeTravel(SimpleUiScreen ui, SimpleUiFactory f)
        {
            SlideContainer slideContainer = holo.getSlideContainer();
            if (hasFloorPlanToShow(slideContainer))
            {
                showFloorplanInTimetravelMode(ui, slideContainer, f);

            }
            else
            {
                showWarningNoSheet();
            }
        }

        /// <summary>
        /// Decides how TimeTravel starts, based on 360 slides taken within the last 5 hours. If
        /// some but not all of them are recent, a dialog lets the user continue (5 h window) or
        /// start new (0 h). Example: 10 such slides, 3 recent, shows the dialog. 0 recent starts
        /// new and opens the TimeTravel intro. All 10 recent starts new without the intro. An empty
        /// slide list falls back to the plain editor and returns false.
        /// </summary>
        private bool showFloorplanInTimetravelMode(SimpleUiScreen ui, SlideContainer slideContainer, SimpleUiFactory f)
        {
            int maxTimetravelIntervalInH = 5;
            if (slideContainer.slides.isNullOrEmpty())
            {
                OnEditProjClicked(ui);
                return false;
            }

            var allSlides = slideContainer.collectAllSlidesRecursively();
            var all360Slides = allSlides.Filter(s => s.is360Slide());
            var recentlyTakenSlides = all360Slides.Filter(s => s.calcTimeDiffInHToCurrentTime() < maxTimetravelIntervalInH);

            var countRecentlyTaken = recentlyTakenSlides.Count();
            var count360taken = all360Slides.Count();

            if (countRecentlyTaken > 0 && countRecentlyTaken != count360taken) //showContinueTimeTravelOverlay
            {
                DialogBoxOverlay.showOverlay(newContinueTimetravelQuestionDialogUi,
                 "Continue", () =>
                 {
                     // The named int argument selects the three-parameter overload below, so this
                     // is a call into the controller and not a recursive call of this method.
                     showFloorplanInTimetravelMode(ui, slideContainer, maxTimetravelIntervalInH: maxTimetravelIntervalInH);

                 }, "Start New", () =>
                 {
                     showFloorplanInTimetravelMode(ui, slideContainer, maxTimetravelIntervalInH: 0);

                 }, btnCount: 2
                  );
            }
            else
            {
                showFloorplanInTimetravelMode(ui, slideContainer, maxTimetravelIntervalInH: 0);

                if (countRecentlyTaken == 0)
                {
                    TimeTravelInfoScreen.show();
                }
            }

            return true;
        }

        /// <summary>
        /// Opens the floorplan in TimeTravel mode through the controller. The interval in hours is
        /// passed on unchanged: 5 to continue, 0 to start new.
        /// </summary>
        private void showFloorplanInTimetravelMode(SimpleUiScreen ui, SlideContainer slideContainer, int maxTimetravelIntervalInH)
        {
            controller.showFloorplan(ui, holo, slideContainer, true, maxTimetravelIntervalInH);
        }


        /// <summary>
        /// Opens the floorplan editor when the project has a floorplan slide, otherwise the
        /// no-sheet overlay. A project still pending upload is reset to TOUR_STATUS_INIT first, so
        /// it counts as having local changes again.
        /// </summary>
        void OnEditProjClicked(SimpleUiScreen ui)
        {
            SlideContainer slideContainer = holo.getSlideContainer();
            if (hasFloorPlanToShow(slideContainer))
            {
                if (holo.isStatusPendingUpload())
                {
                    holo.setStatus(HoloStatus.TOUR_STATUS_INIT);
                }
                controller.showFloorplan(ui, holo, slideContainer, false);

            }
            else
            {
                showWarningNoSheet();
            }
        }

        /// <summary>
        /// False for a null container and for a container with no floorplan slides. Both edit and
        /// TimeTravel entry points use this check.
        /// </summary>
        private bool hasFloorPlanToShow(SlideContainer slideContainer)
        {
            return slideContainer != null && !slideContainer.getFloorplanSlides().isNullOrEmpty();
        }

        /// <summary>
        /// Informational overlay that closes on touch and has no back button.
        /// </summary>
        void showWarningNoSheet()
        {
            TransparentOverlay.showOverlay((o_ui, o_f, o_target) =>
            {
                o_target.aEx_addChild(o_f.newTextCaption("This project doesn't have a sheet. Please choose ADD SHEET to add a sheet and edit the project."));
            },
             closeOnTouch: true, hideBackButton: true, bottomPaddingInDP: 200);
        }

        /// <summary>
        /// Two-step help shown from the TimeTravel row's help icon. CONTINUE on the first overlay
        /// calls the callback, which opens the second. OK on the second clears the overlay history.
        /// </summary>
        public class TimeTravelInfoScreenHelpIcon
        {
            private const string textTT_1_1 = "Simply add 360° photos of the same location on different days to your existing project.";
            private const string textTT_1_2 = "This way people viewing your project can move from location to location and from time to time.";

            private const string textTT_2_1 = "To create a new TimeTravel tap the TimeTravel button and setup your 360° camera.";
            private const string textTT_2_2 = "Then select the location on the sheet where you want to take the new 360° photo.";
            private const string textTT_2_3 = "After the project has been uploaded you will be able to navigate between the different dates while viewing your project.";


            /// <summary>
            /// Chains the screens by passing showScreen2 as the first screen's close callback.
            /// </summary>
            internal static void show()
            {

                showScreen1(() =>
                {
                    showScreen2();
                });
            }

            /// <summary>
            /// Accent-tinted icon, two captions and spacers. CONTINUE only runs the callback, which
            /// opens the next overlay.
            /// </summary>
            private static void showScreen1(Action onClosed)
            {
                TransparentOverlay.showOverlay((ui, f, target) =>
                {
                    var iconGO = target.aEx_addChild(f.newImage("CaldaDor/Icons/white/ic_timetravel_white", 1f, null, 75f));
                    var iconColor = iconGO.aEx_GetOrAddComponent<Image>();
                    iconColor.color = f.colorAccent;

                    target.aEx_addChild(f.newPlaceholder(0.5f));

                    target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_1_1));
                    target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_1_2));

                    target.aEx_addChild(f.newPlaceholder(0.5f));

                    target.aEx_addChild(f.newButton("CONTINUE", 1f
                    , (view) =>
                    {
                        onClosed();
                    }
                    ));
                },
                closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            }

            /// <summary>
            /// Last help screen. Its OK clears the overlay history instead of calling a callback.
            /// </summary>
            private static void showScreen2()
            {
                TransparentOverlay.showOverlay((ui, f, target) =>
                {
                    var iconGO = target.aEx_addChild(f.newImage("CaldaDor/Icons/white/ic_timetravel_white", 1f, null, 75f));
                    var iconColor = iconGO.aEx_GetOrAddComponent<Image>();
                    iconColor.color = f.colorAccent;

                    target.aEx_addChild(f.newPlaceholder(0.5f));

                    target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_1));
                    target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_2));
                    target.aEx_addChild(TimeTravelInfoScreen.newCaptionGO(f, textTT_2_3));

                    target.aEx_addChild(f.newPlaceholder(0.5f));

                    target.aEx_addChild(f.newButton("OK", 1f
                    , (view) =>
                    {
                        ui.clearHistory();
                    }
                    ));
                },
                closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            }

        }

        /// <summary>
        /// Three-step TimeTravel intro opened by showFloorplanInTimetravelMode when no recent 360
        /// slides exist. Each CONTINUE opens the next overlay, and OK on the third clears the
        /// history. Its caption helper is shared with the help-icon screens.
        /// </summary>
        public class TimeTravelInfoScreen
        {
            private const string textTimeTravel1 = "TimeTravel enables you to take multiple images of your locations at different times.";
            private const string textTimeTravel1_2 = "The blue circles marks your existing images";

            private const string textTimeTravel2 = "To create a TimeTravel:";
            private const string textTimeTravel2_1 = "1. Go to a marked location & set up your 360° camera";
            private const string textTimeTravel2_2 = "2. Click the corresponding blue circle. The new image will be taken automatically";
            private const string textTimeTravel3_1 = "3. Repeat the process for all locations you want to capture";
            private const string textTimeTravel3_2 = "Captured locations will be marked with a check. You can click on them to open the image and retake it.";

            public const string firstTextCap = "TimeTravel enables you to take multiple images of your locations at different times";

            /// <summary>
            /// Nested callbacks fix the order screen 1, then 2, then 3. Each screen opens only from
            /// the previous screen's button.
            /// </summary>
            internal static void show()
            {

                showScreen1(() =>
                {
                    showScreen2(() =>
                    {
                        showScreen3();
                    });
                });
            }

            private static void showScreen1(Action onClosed)
            {
                TransparentOverlay.showOverlay((ui, f, target) =>
                {
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel1));

                    target.aEx_addChild(f.newImage("CaldaDor/Icons/hotspot_empty"));

                    target.aEx_addChild(newCaptionGO(f, textTimeTravel1_2));

                    target.aEx_addChild(f.newPlaceholder(0.5f));


                    target.aEx_addChild(f.newButton("CONTINUE", 1f
                    , (view) =>
                    {
                        onClosed();
                    }
                    ));
                },
                closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            }

            private static void showScreen2(Action onClosed)
            {
                TransparentOverlay.showOverlay((ui, f, target) =>
                {
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel2));
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel2_1));
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel2_2));



                    target.aEx_addChild(f.newButton("CONTINUE", 1f
                    , (view) =>
                    {
                        onClosed();
                    }
                    ));
                },
                closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            }

            private static void showScreen3()
            {
                TransparentOverlay.showOverlay((ui, f, target) =>
                {
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel3_1));
                    target.aEx_addChild(f.newImage("CaldaDor/Icons/hotspot_check"));
                    target.aEx_addChild(newCaptionGO(f, textTimeTravel3_2));


                    target.aEx_addChild(f.newButton("OK", 1f
                    , (view) =>
                    {
                        ui.clearHistory();
                    }
                    ));
                },
                closeOnTouch: false, hideBackButton: true, bottomPaddingInDP: 200);
            }

            /// <summary>
            /// Creates captions through the factory's default text style, so both help classes
            /// share one caption look.
            /// </summary>
            internal static GameObject newCaptionGO(SimpleUiFactory f, string capText)
            {
                return f.newText(capText);
            }

        }

        /// <summary>
        /// Body of the continue-or-start-new dialog. The button labels and actions are supplied by
        /// the caller in showFloorplanInTimetravelMode.
        /// </summary>
        private static void newContinueTimetravelQuestionDialogUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
        {
            string dialogText = "You recently started a TimeTravel. " +
             "Do you wish to CONTINUE your last TimeTravel or START a new one?";

            v.aEx_addChild(f.newText(dialogText));
        }
    }
}
