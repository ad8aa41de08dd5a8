/*
 * Builds the device's project list screen: a list of locally stored projects with add, remove and
 * sort turned off, a header the injected ProjectMainListEvents controller configures, a login row,
 * a footer with an "Online Projects" button, and a placeholder shown when there are no projects
 * locally or online. showProjectMainList attaches the component and sets the controller before
 * ui.show builds the UI, and nearly every later step calls into that controller, so it must be set
 * first. Each list row gets EventBus listeners bound to its reusable name text object, so status
 * updates that arrive later repaint that row. Enabling or disabling the screen target refreshes
 * the list and the login row one update later, and typing "debug mode" into the search turns
 * clicks into a debug upload dialog.
 */
using System;
using System.Collections.Generic;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Object = System.Object;
using RenraVo;

namespace ZentaFen.Controller
{
    /// <summary>
    /// The screen is its own list event handler, so the list factory calls back into the
    /// CrudListEvents methods below with each item given as a Project paired with a bool.
    /// </summary>
    public class ProjectMainList:
        MonoBehaviour,
        UiScreen,
        CrudListEvents<Pair<Project, bool>>
    {
        /// <summary>
        /// Supplied through setController; createUi and the click and download handlers use it
        /// without a null check, so it has to be set before the screen is shown.
        /// </summary>
        ProjectMainListEvents eventController;
        
        /// <summary>
        /// Created by the first setupTextNoProjectsPanel call and kept afterwards; later calls
        /// change only its text and visibility.
        /// </summary>
        GameObject horizontalPanelTextNoProj; 

        /// <summary>
        /// Set and cleared only in onSearchFilterRequest; onSingleItemClicked reads it to choose
        /// between the debug dialog and the controller's next screen.
        /// </summary>
        bool debugMode;

        //==============================================================
        //
        //public methods 
        //
        //==============================================================
        public bool isControllerNull()
        {
            return eventController == null;
        }

        /// <summary>
        /// The component is fetched with GetOrAdd and reused, so once a controller is set, a
        /// controller passed on a later call is ignored and the first one stays.
        /// </summary>
        public static bool showProjectMainList(SimpleUiScreen ui, ProjectMainListEvents eventController)
        {
            var mainList = ui.gameObject.aEx_GetOrAddComponent<ProjectMainList>();

            if (mainList.isControllerNull())
            {
                mainList.setController(eventController);
            }
            
            return ui.show(mainList);
        }

        public void setController(ProjectMainListEvents controller)
        {
            eventController = controller;
        }

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Marks the screen so it can't be closed while it is the last one shown.
            ui.lastScreenCanBeClosed = false;

            // This FilterableList instance is captured by the login, footer and lifecycle closures
            // below, so every later refresh works on this same list.
            var projectList = ProjectStatusManager.getTours();
            var addEnabled = false;
            var removeEnabled = false;
            var sortEnabled = false;
            var listTitle = "Projects On Device";

            // The inline comment ties onUiForItemUpdated to row rebinding; registerEvents is where
            // each rebound row swaps its listeners.
            var crudConfig = new CrudListFactory.CrudListConfig(addEnabled, removeEnabled, sortEnabled)
            {
                singleSelectFooter = null,
                onUiForItemUpdated = registerEvents, //important code, required for background loading from the network
                header = f.newVerticalPanel()
            };

            // The default header is added under the vertical header panel and handed to the
            // controller, whose last argument says whether the local list is null or empty.
            var defaultHeader = crudConfig.header.aEx_addChild(
                crudConfig.newDefaultHeader(ui, f, this, projectList, listTitle), false, false);

            eventController.ConfigureHeader(
                ui,
                f,
                defaultHeader,
                projectList.isNullOrEmpty()
            );

            var loginHorizontalPanel = f.newHorizontalPanel(
                space: 24,
                padding: 3,
                alignment: TextAnchor.MiddleCenter
            );

            loginHorizontalPanel.aEx_addChild(
                f.newText(
                    "You are not logged in",
                    targetXXsizeRelativeToStretch: 1f
                ), false, false
            );

            loginHorizontalPanel.aEx_addChild(f.newButton(
                    "LOGIN",
                    relativeWidth: 0.4f,
                    command: delegate
                    {
                        // Only a non-null user hides the login row and refreshes the list; a null
                        // user leaves the row visible and the list unchanged.
                        UserManager.Instance.getLoggedInUser(ui, user =>
                            {
                                if (user != null)
                                {
                                    loginHorizontalPanel.aEx_SetActive(false);
                                    refreshListUI(f, target, projectList);
                                }
                            }
                        );
                    }
                ),
                false,
                false
            );

            // Initial visibility: the row is shown only while no user is logged in, and the enable
            // and disable handlers re-evaluate this later.
            loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
            crudConfig.header.aEx_addChild(loginHorizontalPanel, false, false);

            var footer = f.newHorizontalPanel(
                alignment: TextAnchor.MiddleCenter
            );

            // The controller fills the footer first, so the Online Projects button is appended
            // after whatever it added.
            eventController.fillFooterUi(ui, f, footer, crudConfig);

            footer.aEx_addChild(
                newOnlineProjectsButton(ui, f, crudConfig, projectList),
                false
            );

            // Assigned before newCrudList is called, so the config is complete when the list reads
            // it.
            crudConfig.nonSelectFooter = footer;

            var list = CrudListFactory.newCrudList(
                f,
                ui,
                this,
                projectList,
                listTitle,
                crudConfig
            );

            target.aEx_addChild(list, false, false);

            // Called after the list is added, so the placeholder panel comes after the list among
            // target's children.
            setupTextNoProjectsPanel(target, f);

            // The controller hears that the list is empty only when both the local tours and the
            // projects the user may edit or read online are null or empty, the same rule the
            // placeholder uses.
            if (ProjectStatusManager.getTours().isNullOrEmpty() && ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead().isNullOrEmpty())
            {
                eventController.OnProjectListEmpty(ui);
            }

            // The first callback forwards to OnEnableMainList and the second to OnDisableMainList;
            // each passes a continuation that refreshes the list and the login row.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(
                () =>
                {
                    // Caps the application frame rate at 24 frames per second each time this
                    // handler runs.
                    Application.targetFrameRate = 24;
                    
                    eventController.OnEnableMainList(ui, target, () =>
                        {
                            // The refresh is deferred with execOnNextUpdate rather than run
                            // directly inside the controller's callback.
                            MonoCommandFactory.execOnNextUpdate(target, ()=>
                            {
                                refreshListUI(f, target, projectList);
                                loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
                            }, 1, 1, 0f, null
                            );
                        }
                    );
                },
                () =>
                {
                    eventController.OnDisableMainList(target, () =>
                        {
                            MonoCommandFactory.execOnNextUpdate(target, ()=>
                            {
                                refreshListUI(f, target, projectList);
                                loginHorizontalPanel.aEx_SetActive(!UserManager.Instance.isUserLoggedIn());
                            }, 1, 1, 0f, null
                            );
                        }
                    );
                }
            );
        }

        private void refreshListUI(SimpleUiFactory f, GameObject target, FilterableList<Pair<Project, bool>> projectList)
        {
            // Refreshes the shared list, then re-evaluates the placeholder, because the local or
            // online project sets may have changed since the last check.
            projectList.refreshList();
            setupTextNoProjectsPanel(target, f);
        }

        void setupTextNoProjectsPanel(GameObject target, SimpleUiFactory f)
        {
            // The message is fetched on every call, so a changed text reaches the existing panel
            // through the else branch.
            var textNoProjects = ProjectStatusManager.getTextForNoProjects();

            if (horizontalPanelTextNoProj == null)
            {
                //we have no text no projects, let create one!
                horizontalPanelTextNoProj = f.newHorizontalPanel(
                    space: 24,
                    padding: 3,
                    alignment: TextAnchor.MiddleCenter
                );
                
                horizontalPanelTextNoProj.name = "NoProjTextGO";

                horizontalPanelTextNoProj.aEx_addChild(f.newText(
                        textNoProjects,
                        targetXXsizeRelativeToStretch: 1f
                    )
                );

                f.initTransformStretchMiddle(horizontalPanelTextNoProj);
                
                // Starts hidden; the last line of this method decides its visibility on every
                // call, including the first.
                horizontalPanelTextNoProj.SetActive(false);
                
                target.aEx_addChild(horizontalPanelTextNoProj, false, false);
            }
            else
            {
                // Only the first Text found under the panel is updated; if none is found the old
                // text stays.
                var text = horizontalPanelTextNoProj.GetComponentInChildren<Text>();

                if (text != null)
                {
                    text.text = textNoProjects;
                }
            }

            var projectList = ProjectStatusManager.getTours();
            var allProjOnline = ProjectStatusManager.getAllProjCurrentUserAllowedToEditorRead();

            // Shown only when both sources are null or empty; for example, zero local tours but
            // one readable online project keeps it hidden.
            var shouldShowTextNoProj = projectList.isNullOrEmpty() && allProjOnline.isNullOrEmpty();

            horizontalPanelTextNoProj.aEx_SetActive(shouldShowTextNoProj);
        }

        //Button to download tour models
        GameObject newOnlineProjectsButton(SimpleUiScreen ui, SimpleUiFactory f,
            CrudListFactory.CrudListConfig config, FilterableList<Pair<Project, bool>> shownList)
        {
            return config.newIconButtonWithText(
                f,
                "RenraVo/SimpleUi/Icons/white/ic_cloud_white",
                "Online Projects",
                delegate
                {
                    // When the login flow calls back, the local list is refreshed before the
                    // online projects are fetched, and the callback does not branch on user.
                    UserManager.Instance.getLoggedInUser(ui, user =>
                        {
                            shownList.refreshList();

                            SyncProjectListLogic.onOnlineProjectClickedV2(
                                shownList,
                                ui,
                                onlineProjects =>
                                {
                                    // The controller narrows the fetched online projects; only the
                                    // subset it returns is offered in the check list.
                                    var allegedToLoadProjs = eventController.filterAccessToOnlineProjects(onlineProjects);
                                                
                                    // A fresh selection callback is built from the same shownList
                                    // on each click and passed to the check list.
                                    ui.show(new ProjectCheckListCRUD(
                                            allegedToLoadProjs,
                                            OnOnlineSelectionDone(shownList),
                                            "CaldaDor/Icons/yellow/ic_cloud_download",
                                            "RenraVo/SimpleUi/Icons/white/toolbar/download11",
                                            "RenraVo/SimpleUi/Icons/white/toolbar/social24",
                                            "RenraVo/SimpleUi/Icons/white/toolbar/eye50"
                                        )
                                    );
                                }
                            );
                        }
                    );
                }
            );
        }

        /// <summary>
        /// The force-download flag is read from the controller when this callback is built, which
        /// is when the check list opens, not when the selection finishes.
        /// </summary>
        Action<List<Project>, bool> OnOnlineSelectionDone(FilterableList<Pair<Project, bool>> shownList)
        {
            return SyncProjectListLogic.OnOnlineProjectSelectedV2(
                shownList,
                eventController.forceDownloadAllAssets(),
                ()=>shownList.refreshList()//on online selection done with success, refresh shown list
            );
        }

        //==============================================================
        //
        //event handling
        //
        //==============================================================

        void registerEvents(CrudListItem project,
            Text name, Text descr, Image icon)
        {
            // Rows are reused, so the listeners left by the row's previous item are removed first;
            // otherwise a recycled row would also react to its old project's events.
            removeProjectEventListeners(name.gameObject);
            addedProjectEventListeners(name.gameObject, project as Project, icon, name, descr);

            updatePendingUploadProj(project as Project);
        }
        
        /// <summary>
        /// Re-registers a project whose status is PENDING_UPLOAD with ProjectStatusManager; this
        /// runs on each row bind and for each filtered item.
        /// </summary>
        void updatePendingUploadProj(Project project)
        {
            if (project.status.Equals(HoloStatus.PENDING_UPLOAD))
            {
                ProjectStatusManager.setProjToPendingUpload(project);
            }
        }

        void addedProjectEventListeners(GameObject reusableObj, Project tour,
            Image image, Text mainText, Text subText)
        {
            // Both listeners are registered on the row object under the same two event names that
            // removeProjectEventListeners removes.
            EventBus.AddEventListener<Project>(
                reusableObj,
                "Update Project",
                eventProj =>
                {
                    // Every row's listener receives each event; Equals picks out the row showing
                    // this project, and others ignore it.
                    if (eventProj.Equals(tour))
                    {
                        updateProjStatusIfNeeded(tour, eventProj);
                        updateProjectUI(tour, image, mainText, subText);
                    }
                }
            );

            EventBus.AddEventListener<Project, string>(
                reusableObj,
                "Update project status",
                (eventProj, statusMsg) =>
                {
                    if (eventProj.Equals(tour))
                    {
                        updateProjStatusIfNeeded(tour, eventProj);

                        // A non-empty status message replaces the subtitle, and the icon follows
                        // the status copied just before.
                        changeSubText(tour, subText, statusMsg);

                        image.sprite = ProjectStatusManager.getStatusImage(tour.status);
                    }
                }
            );
        }

        /// <summary>
        /// Copies the event's status onto the row's project instance and logs an error whenever the
        /// two differ.
        /// </summary>
        private static void updateProjStatusIfNeeded(Project tour, Project eventProj)
        {
            //since we don't have an on-going refresh system, we add short-lived event handlers.
            //for some situations, for example, the background load, we can miss the project update status,
            //that's why some informations are outdated on the UI. here we check if the status is outdated or not,
            //if it is outdated, we update the status

            if (tour.status != eventProj.status)
            {
                Log.e("tour.status != eventProj status, will change tour.status with eventProj.status, proj: " + tour);
                tour.status = eventProj.status;
            }
        }

        void updateProjectUI(Project tour, Image image, Text mainText, Text subText)
        {
            image.sprite = ProjectStatusManager.getStatusImage(tour.status);
            mainText.text = tour.name;

            changeSubText(tour, subText);
        }

        /// <summary>
        /// Example: statusMsg "Downloading 40%" is shown as given, while null or "" falls back to
        /// tour.getSubtext().
        /// </summary>
        private static void changeSubText(Project tour, Text subText, string statusMsg = null)
        {
            subText.text = statusMsg.isNullOrEmpty() ? tour.getSubtext() : statusMsg;
        }


        /// <summary>
        /// Drops both listeners that addedProjectEventListeners registers on this object, matched
        /// by the same event names.
        /// </summary>
        private static void removeProjectEventListeners(GameObject reusableObj)
        {
            EventBus.RemoveEventListener(reusableObj, "Update Project");
            EventBus.RemoveEventListener(reusableObj, "Update project status");
        }

        //==============================================================
        //
        //CrudListEvents implementation for projects
        //
        //==============================================================
        
        public bool onAddRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l)
        {
            //add disabled
            return false; 
        }

        public bool onRemoveRequest(SimpleUiScreen ui, FilterableList<Pair<Project, bool>> l,
            IEnumerable<Pair<Project, bool>> itemsToRemove)
        {
            //remove disabled
            return false;
        }

        public bool onItemsSelected(SimpleUiScreen ui, IEnumerable<Pair<Project, bool>> selectedItems)
        {
            //selection/sort disabled
            return false;
        }

        /// <summary>
        /// Returns true in both branches, whether the click opened the debug dialog or went to the
        /// controller.
        /// </summary>
        public bool onSingleItemClicked(SimpleUiScreen ui, Pair<Project, bool> clickedItem)
        {
            if (debugMode)
            {
                debugModeOnItemClicked(clickedItem);
            }
            else
            {
                eventController.NextScreenToShowOnItemClicked(ui, clickedItem.first);
            }

            return true;
        }

        /// <summary>
        /// Shows a confirm dialog; only the confirm action starts any uploads, and Cancel does
        /// nothing further.
        /// </summary>
        private void debugModeOnItemClicked(Pair<Project, bool> clickedItem)
        {
            Project proj = clickedItem.first;

            Debug.LogWarning("Tour: " + proj.getSlideContainerFileUnzipped() + ", from a project: " + proj);

            var f = Singleton.instance<SimpleUiFactory>(false);

            DialogBoxOverlay.showOverlay(

                delegate(SimpleUiScreen toUi, SimpleUiFactory toF, GameObject toTarget)
                {
                    toTarget.aEx_addChild(
                        toF.newTextCaption(
                            "Do you want to send debug information about this tour to our support via email?",
                            widthMode: -1,
                            align: TextAnchor.MiddleCenter,
                            targetXXsizeRelativeToStretch: 1.0f
                        )
                    );
                },
                "Send Debug Email",
                () =>
                {
                    // Three uploads are chained: the project description JSON, then the unzipped
                    // slide container, then a zip of the JSON files, each appending its returned
                    // URL to errorText. If the first or second upload fails, the error is logged
                    // and no mail is sent; if the zip is missing, the mail goes out with the two
                    // codes collected so far.
                    HoloRestHelper.uploadFileV2(
                        proj.getProjectDescrJsonFile(),
                        "application/json",
                        (uploadUrl, md5hash) =>
                        {
                            var errorText = "Project " + proj.id + ": \nDebug Code (1):" + uploadUrl;
                            var mailTitle = "Project " + proj.id + " Debug codes";

                            HoloRestHelper.uploadFileV2(
                                proj.getSlideContainerFileUnzipped(),
                                "application/json",
                                (uploadUrl2, md5hash2) =>
                                {
                                    errorText += " - \nDebug Code (2):" + uploadUrl2;

                                    // The zip is written into the project folder as
                                    // filesForDebug.holo; the existence check after zipJsonFiles
                                    // decides whether the third upload happens.
                                    var zip = new FileX(proj.getProjectFolder(), "filesForDebug.holo", false);

                                    proj.zipJsonFiles(zip);

                                    if (zip.isNotNullAndExists())
                                    {
                                        HoloRestHelper.uploadFileV2(
                                            zip,
                                            "application/json",
                                            (uploadUrl3, md5hash3) =>
                                            {
                                                errorText += " - \nDebug Code (3):" + uploadUrl3;

                                                ShareHelper.sendMail("support@vendor.example", mailTitle,
                                                    errorText);
                                            },
                                            errorMessage =>
                                            {
                                                Log.e("Debug Mode: Upload Error. Message: " + errorMessage);
                                            }
                                        );
                                    }
                                    else
                                    {
                                        Log.e("Failed zipping json files");
                                        ShareHelper.sendMail("support@vendor.example", mailTitle,
                                            errorText);
                                    }
                                },
                                errorMessage =>
                                {
                                    Log.e("Debug Mode: Upload Error. Message: " + errorMessage);
                                }
                            );
                        },
                        errorMessage =>
                        {
                            Log.e("Debug Mode: Upload Error. Message: " + errorMessage);
                        });
                },
                "Cancel"
            );
        }

        /// <summary>
        /// Called per item while the list filters; besides returning visibility it re-registers
        /// pending-upload projects and toggles debugMode as a side effect.
        /// </summary>
        public bool onSearchFilterRequest(Pair<Project, bool> elem, string searchString)
        {
            if (elem.first.isStatusPendingUpload())
            {
                updatePendingUploadProj(elem.first);
            }

            // Every call resets debugMode, so it stays on after a filter pass only while the
            // search string still equals "debug mode".
            if (debugMode)
            {
                //disable debug mode
                debugMode = false;
            }

            // Case-insensitive substring match; for example "lob" matches a project named "Lobby
            // Tour", and an empty string matches every name.
            var visibleBySearchString =
                searchString.isNullOrEmpty() || elem.first.name.ToLower().Contains(searchString.ToLower());

            var allowedInTheMainList = ProjectStatusManager.isAllowedInTheMainList(elem.first);
            
            // A null search string returns only the main-list rule; an empty string passes the
            // name check and gives the same result through the final return.
            if(searchString == null)
            {
                //first filter step, we filter only by the isAllowedInTheMainList value
                return allowedInTheMainList;
            }

            //-1, filter only by visibility by the debug mode, because we can't write 'debug' without a searchString
            if (searchString.ToLower() == "Debug Mode".ToLower())
            {
                // Matches "debug mode" in any casing, for example "DEBUG MODE", turning the mode
                // on and showing every allowed project regardless of its name.
                debugMode = true;
                return allowedInTheMainList;
            }

            //-2, filter only by the visible by the search string
            return allowedInTheMainList && visibleBySearchString;
        }
    }
}
