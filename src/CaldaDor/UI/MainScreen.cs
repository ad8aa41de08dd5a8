/*
 * Builds and runs the app's start menu, a SimpleUi screen hosted on a "MainScreen" singleton
 * object. From it the user opens holo projects from their account, the offline cache, a paged
 * public list, QR codes, pasted links, OS intents or local files. displayMainScreen creates the
 * host objects and MainScreen. Its OnEnable prepares the folders and listens for "OnIntentFilter"
 * events. createUi then builds the menu grid. Every way of opening a holo ends in
 * newZenterioInstance plus closeAllStartUis, which stop QR scanning and tear down the start UIs.
 * When a head-mounted display is detected, the same screen moves into world space, and project
 * lists are laid out as thumbnails on a sphere under the "VrMainScene" root.
 */
using System;
using System.Collections.Generic;
using ObteTia;
using GarroTra;
using CyneZo;
using CaldaDor.Photosphere;
using CallaZa;
using UcModelLoader;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Events;
using CaldaDor.DataModel;
using SimpleUi.UI;

namespace CaldaDor.UI {
    /// <summary>
    /// Both a MonoBehaviour and a UiScreen: createUi fills the screen's target with the menu. The
    /// other members react to events, headset changes and the user's clicks. Its state is the
    /// folders, the display flags and vrModeIsNowEnabled, and the lambdas created in createUi read
    /// them later.
    /// </summary>
    class MainScreen : MonoBehaviour, UiScreen {
        /// <summary>
        /// Event name shared by the ShowHideEventListener attached in displayMainScreen and the
        /// broadcasts that show (true) or hide (false) the menu host object.
        /// </summary>
        public const string EVENT_SHOW_HIDE_MAIN_SCREEN = "showHideMainScreen";
        /// <summary>
        /// Name of the singleton host object. Its "UI" child carries the SimpleUiScreen and this
        /// component, and the static helpers look it up by this name.
        /// </summary>
        public const string MAIN_SCREEN = "MainScreen";
        /// <summary>
        /// Name of the root object for the VR-only content: the "3dUi" sphere of project thumbnails
        /// and the photosphere background. destroyVrMainSceneIfNeeded removes the whole root at
        /// once.
        /// </summary>
        public const string VR_MAIN_SCENE = "VrMainScene";
        /// <summary>
        /// Page size for the public holo list: each placeholder asks the server for this many
        /// projects, and a reply with at least this many adds the next placeholder.
        /// </summary>
        private const int nrOfProjectsPerExplorePage = 12;
        private ModelLoader modelLoader = new ModelLoader();
        /// <summary>
        /// Set last in initFolders and used there as the "already initialized" marker, so all three
        /// folders are either prepared together or prepared again on the next call.
        /// </summary>
        private FileX testHolosFolder;
        private FileX cachedHolosFolder;
        private FileX scannedObjectsFolder;
        public bool showDebugUi = false;
        public bool show3dScannerButton = false;
        /// <summary>
        /// Tracks the last headset state reported to listenForHmdDetected. It decides whether
        /// closeAllStartUis hides the menu and whether createUi adds the "Construction Examples"
        /// button.
        /// </summary>
        private bool vrModeIsNowEnabled;
        private bool show3dSphereUiBackground = true;
        /// <summary>
        /// Size handed to createIconIn3dSpace for every card placed on the sphere.
        /// </summary>
        private float elemSize = 4;

        /// <summary>
        /// Static entry that creates the menu host if needed and shows it. The same call serves the
        /// 3D close button, which uses it to bring the menu back.
        /// </summary>
        public static void displayMainScreen() {
            // init SimpleUi (as the capture app's start does)
            MainThread.getInstance();
            // the scene's IntentFilter object, which hands OS intents (file:// and holo links) to OnIntentFilter
            IntentFilter.instance();
            // The steps after this one depend on the host object being active: the broadcast below
            // is heard by the listener attached to it. Also, a component added to an active object
            // gets OnEnable called immediately, so MainScreen's folders and intent listener are
            // ready before listenForHmdDetected runs.
            GameObject mainScreenGo = MAIN_SCREEN.aEx_GetOrAddGOSingleton();
            mainScreenGo.aEx_SetActive(true);
            mainScreenGo.aEx_GetOrAddComponent<ShowHideEventListener>().eventName =
                EVENT_SHOW_HIDE_MAIN_SCREEN;
            // Broadcasting true through the freshly named listener makes the host visible even if
            // an earlier closeAllStartUis hid it with false.
            EventBus.Broadcast(EVENT_SHOW_HIDE_MAIN_SCREEN, true);

            // The SimpleUiScreen is requested on the "UI" child before MainScreen, so the screen
            // component exists when MainScreen joins the same child.
            SimpleUiScreen simpleUiScreen = mainScreenGo.aEx_GetOrAddChild("UI").aEx_GetOrAddComponent<SimpleUiScreen>();
            MainScreen mainScreen = mainScreenGo.aEx_GetOrAddChild("UI").aEx_GetOrAddComponent<MainScreen>();

            // Resets vrModeIsNowEnabled and registers the headset callback each time the menu is
            // displayed.
            mainScreen.listenForHmdDetected();
        }

        /// <summary>
        /// Runs on every enable. initFolders returns early after the first success, and the intent
        /// listener is owned by this component so OnDestroy can drop it.
        /// </summary>
        public void OnEnable() {
            initFolders();

            EventBus.AddEventListener<string>(this, "OnIntentFilter", OnIntentFilter);
        }

        /// <summary>
        /// Used by the VR-only "Construction Examples" button. It takes the shared default factory
        /// rather than the screen's, and passes a list of project URLs to the URL overload of
        /// showProjectsIn3d.
        /// </summary>
        private void showExample3dUi(List<string> pList) {
            SimpleUiFactory f = Singleton.instance<SimpleUiFactory>(true);

            showProjectsIn3d(f, pList);
        }

        /// <summary>
        /// Prepares the offline cache folder and the scanned-objects folder, creating each one and
        /// logging its path when missing, then resolves the test-holo folder. createUi calls it
        /// again, so it must stay idempotent.
        /// </summary>
        private void initFolders() {
            if (testHolosFolder != null) {
                return;
            }

            this.cachedHolosFolder = new FileX(IO.getFolderForCaching(), "OfflineCache", false);
            if (!cachedHolosFolder.exists) {
                cachedHolosFolder.createDir();
                Debug.Log("Path created:" + cachedHolosFolder.path);
            }

            FileX zenterioFolder = IO.getFolderForUserFriendlyInteraction("Zenterio", isResource: false, create: true);
            this.scannedObjectsFolder = new FileX(zenterioFolder, "Scanned_3D_Objects", false);
            if (!scannedObjectsFolder.exists) {
                scannedObjectsFolder.createDir();
                Debug.Log("Path created:" + scannedObjectsFolder.path);
            }

            //Note: creating a directory means on ios: creating a special file that is then visible for the user in the 'document folder' of the iTunes file sharing
            // see more here: https://developer.apple.com/library/ios/qa/qa1699/_index.html
            this.testHolosFolder = IO.getFolderForUserFriendlyInteraction("TestHolos", true, true);
        }

        /// <summary>
        /// Left empty: the "OnIntentFilter" listener added in OnEnable stays registered until
        /// OnDestroy removes it.
        /// </summary>
        public void OnDisable() {
        }

        /// <summary>
        /// Builds the menu into target: an action bar, an asynchronous connectivity warning, and a
        /// square grid of feature buttons. Each button's lambda captures ui and f, so later screens
        /// reuse the same factory colors.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            initFolders();
            // On a headset the factory's background, button and primary colors are made
            // translucent before any element is created. Elements built earlier with this factory
            // are not changed.
            if (VRHelper.IsHmd()) {
                Debug.LogWarning("Will make main menu ui transparent because isHeadMountedDevice==true");
                f.colorBg.a = 0.5f;
                f.colorButtonBg.a = 0f;
                f.colorPrimary.a = 0.5f;
            }

            GameObject verticalPanel = f.newDefaultVerticalContainer(target);
            GameObject mainActionBar = verticalPanel.aEx_addChild(f.newActionbar(ui, "Holo Player"));
            mainActionBar.aEx_addChild(newMenuForOtherFeatures(ui, f, scannedObjectsFolder));

            // The connectivity result arrives in a callback and is applied on the next update of
            // this object. The warning text therefore appears at the end of the panel, after the
            // grid, once the check answers: "No Internet" when offline, or the WiFi warning when
            // online over another link.
            InternetConnectionHelper.hasInternet(hasInternet => {
                gameObject.execOnNextUpdate(() => {
                    if (!hasInternet) {
                        verticalPanel.aEx_addChild(f.newWarningText("No Iternet Connection!", -1f, TextAnchor.MiddleCenter));
                    }
                    else if (!InternetConnectionHelper.currentlyInWifiMode()) {
                        verticalPanel.aEx_addChild(f.newWarningText("Not connected to WiFi!", -1f, TextAnchor.MiddleCenter));
                    }
                });
            }, 2.5f);

            // Grid of square tiles built with the arguments -1, 4 and 2. Tiles are added in the
            // order below, and some factories return null when their feature is off or has nothing
            // to show.
            GameObject grid = verticalPanel.aEx_addChild(f.newSquareGridContainer(-1f, 4, 2));

            grid.aEx_addChild(f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/toolbar/user168", "My Holos", a => {
                showUsersHolos(ui, f);
            }));
            // Adds nothing useful when the offline cache is empty. The cache is read once here, so
            // a holo cached after the menu was built only shows up the next time createUi runs.
            grid.aEx_addChild(newIconButtonForCachedProjects(ui, f));
            grid.aEx_addChild(newIconButtonForQrScanner(ui, f));
            grid.aEx_addChild(f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/toolbar/settings48", "Settings", a => {
                // The settings dialog saves every change immediately in the control callbacks. The
                // Save and Cancel buttons get null actions, so both just close the dialog.
                ui.show(new UiModifier((sui, sf, starget) => {
                    var dialog = sf.newDefaultDialogBox(starget);
                    dialog.aEx_addChild(sf.newActionbar(sui, "Settings"));
                    dialog.aEx_addChild(sf.newCheckbox("Show Pause Buttons", HoloSettings.getShowPauseButtons(), newValue => {
                        HoloSettings.setShowPauseButtons(newValue);
                        return true;
                    }, null));
                    dialog.aEx_addChild(sf.newCheckbox("Show Multi User Button", HoloSettings.getShowNetwork(), newValue => {
                        HoloSettings.setShowNetwork(newValue);
                        return true;
                    }, null));
                    // The field starts with the current target frame rate. Valid input is clamped
                    // to 10..1000 before it is applied. For example, "5" becomes 10, "5000"
                    // becomes 1000, and "abc" or a value beyond int range makes int.Parse throw.
                    // The exception is logged, a toast reports the bad value, and false is
                    // returned so the field does not accept it.
                    dialog.aEx_addChild(sf.newInputField("Framerate", 1f, string.Empty + Application.targetFrameRate, newValue => {
                        try {
                            int newFramerate = int.Parse(newValue);
                            if (newFramerate < 10) {
                                newFramerate = 10;
                            }
                            if (newFramerate > 1000) {
                                newFramerate = 1000;
                            }
                            Application.targetFrameRate = newFramerate;
                            return true;
                        }
                        catch (Exception e) {
                            Debug.LogWarning(e);
                        }
                        Toast.show("Framerate=" + newValue + " is not a valid number");
                        return false;
                    }));
                    dialog.aEx_addChild(sf.newCancelOkButtonsV2(ui, "Save", null, "Cancel", null));
                }));
            }));
            // The public list starts with only one placeholder at offset 0. When the list UI
            // reaches it, the first page is loaded, and each later page is fetched the same way
            // through the placeholder appended after it.
            grid.aEx_addChild(f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/dot13", "Public Holos", a => {
                GameObject actionBar = f.newActionbar(ui, "Latest public holos");
                List<Project> publicProjects = new List<Project>();
                addNewPlaceholderProject(publicProjects, 0);
                ui.show(new ProjectListUi(publicProjects, actionBar,
                    p => openHoloProject(p), cachedHolosFolder));
            }));
            // Depends on the headset callback having set vrModeIsNowEnabled before createUi runs.
            // If detection comes later, the button is missing until the menu is built again.
            if (vrModeIsNowEnabled) {
                grid.aEx_addChild(f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/menu33", "Construction Examples", a => {
                    showExample3dUi(ExampleHoloLists.getContructionExamples());
                }));
            }

            // With this flag set, closing the last screen ends the app, so the Quit tile only
            // needs to cancel and close the menu screen.
            ui.killAppOnLastScreenClosed = true;
            grid.aEx_addChild(f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/technology", "Quit", a => {
                Debug.Log("Closing app..");
                ui.cancelAndCloseScreen();
            }));

            if (showDebugUi) {
                addDebugUi(ui, f, verticalPanel);
            }
        }

        /// <summary>
        /// Acts on changes only. false→true moves the menu into world space, switches the sensor
        /// input on and shows the sphere background. true→false only switches the sensors off. A
        /// repeated true is logged and ignored, and a repeated false does nothing.
        /// </summary>
        private void listenForHmdDetected() {
            vrModeIsNowEnabled = false;

            VRHelper.listenForHmdDetected(gameObject, hmdDetected => {
                if(hmdDetected && vrModeIsNowEnabled) {
                    Debug.LogWarning("Ignoring subsequent vr mode calls");
                }
                if(hmdDetected && !vrModeIsNowEnabled) { //got vr mode now -> show VR UI 
                    Debug.Log("vrModeNowEnabled=true now");
                    vrModeIsNowEnabled = hmdDetected;
                    showMainScreenInWorldSpace(vrModeIsNowEnabled);
                    switchOnSensorInput(vrModeIsNowEnabled);
                    showVrBgImage(vrModeIsNowEnabled);
                }
                else if (vrModeIsNowEnabled && !hmdDetected) { //lost vr mode -> react on this event -> show bg image on cam and dont show VR UI anymore                    
                    vrModeIsNowEnabled = hmdDetected;
                    switchOnSensorInput(vrModeIsNowEnabled);
                    Debug.LogError("Not yet implemented to show the UI in 2d mode again");
                }
            });
        }

        /// <summary>
        /// Deferred to the next main-thread update, so it can be called from callbacks that may not
        /// run there. The same flag is passed to each instance() call and each setEnabled call for
        /// the click helper and all four sensor and touch controllers.
        /// </summary>
        private static void switchOnSensorInput(bool enable) {
            MainThread.getInstance()
                .execOnNextUpdate(() => {
                    HandsfreeClick.useAutoCursorClicker(enable);
                    RotationFuser.instance(enable).setEnabled(enable);
                    GyroControllerV3.instance(enable).setEnabled(enable);
                    RotationByTouchV2.instance(enable).setEnabled(enable);
                    ZoomableV2.instance(enable).setEnabled(enable);
                });
        }

        /// <summary>
        /// Gives the menu a VrUiConverter with a fixed 640×640 pixel size. With external
        /// controllers, the follow-camera logic is turned off and the host is placed at a fixed
        /// position, rotated 270 degrees about the vertical axis. Otherwise it keeps the
        /// converter's default placement.
        /// </summary>
        private static void showMainScreenInWorldSpace(bool vrModeActive) {
            var mainScreenGo = MAIN_SCREEN.aEx_GetGOSingleton();
            var vrUiConv = mainScreenGo.aEx_GetChild("UI")
                                    .aEx_GetOrAddComponent<VrUiConverter>();
            vrUiConv.fixedPixelSize = new Vector2(640, 640);
            if (VRHelper.hasExternalControllersEnabled()) {
                vrUiConv.enableFollowCameraLogic = false;
                mainScreenGo.transform.position = new Vector3(-1.379f, 0.9f, 0.397f);
                mainScreenGo.transform.rotation = new Quaternion() { eulerAngles = new Vector3(0, 270, 0) };
            }
        }

        /// <summary>
        /// Returns null unless show3dScannerButton is set. Otherwise it returns a small icon that
        /// opens a "More.." dialog. That dialog's button starts the 3D object scanner singleton
        /// with the scanned-objects folder prepared in initFolders, and shows it as a screen.
        /// </summary>
        private GameObject newMenuForOtherFeatures(SimpleUiScreen pUi, SimpleUiFactory pF, FileX scannedObjectsFolder) {

            if (!show3dScannerButton) {
                return null;
            }

            var scanIcon = pF.newImage("RenraVo/SimpleUi/Icons/white/toolbar/dot11", 0.1f, a => {
                pUi.show(new UiModifier((ui, f, target) => {
                    f.setupAsCanvas(target);
                    var panel = f.newDefaultDialogBox(target);
                    panel.aEx_addChild(f.newActionbar(ui, "More.."));
                    var innerPanel = panel.aEx_addChild(f.newVerticalPanel());
                    innerPanel.aEx_addChild(f.newText("You can scan 3d markers to be used for AR 'object tracing' in zenterio.example"));
                    innerPanel.aEx_addChild(f.newButtonWithImage("RenraVo/SimpleUi/Icons/white/toolbar/eye50", "3D Object Scanner", b => {
                        GameObject scanner3dObjGo = "3dScanner".aEx_GetOrAddGOSingleton();
                        Scanner3dObjects scanner3dObjComponent = scanner3dObjGo.aEx_GetOrAddComponent<Scanner3dObjects>();
                        scanner3dObjComponent.setFolderForScans(scannedObjectsFolder);
                        ui.show(scanner3dObjComponent);
                    }));
                }));
            });
            return scanIcon;
        }

        private void addNewPlaceholderProject(List<Project> projects, int offset) {
            // Pages are chained through placeholders. With offset 0 the label reads "Loading holo
            // 0 - 12..." and reaching it loads from offset 0. The next placeholder then reads "12
            // - 24" and loads from 12, and so on.
            Project placeholderProject = new Project() { name = "Loading holo " + offset + " - " + (offset + nrOfProjectsPerExplorePage) + "..." };
            // The action captures this placeholder, so the load callback can remove exactly the
            // entry that triggered it.
            placeholderProject.onItemInListReached = createLoadMoreProjectsAction(projects, offset, placeholderProject);
            projects.Add((placeholderProject));
        }

        /// <summary>
        /// The outer action starts one request for a page beginning at offset. When the reply
        /// comes, the placeholder is swapped for the received projects. Example: a placeholder at
        /// offset 12 gets back 12 projects, so it is removed, projects 12..23 are appended and a
        /// new placeholder for 24 is added. If the same request gets back 5 projects, no
        /// placeholder follows and the list ends.
        /// </summary>
        private Action createLoadMoreProjectsAction(List<Project> projects, int offset, Project parentPlaceholderProject) {
            return () => {
                Action<HoloProjectListResponse> loadMoreLogic = r => {

                    if (parentPlaceholderProject != null) {
                        bool projectRemovedFromList = projects.Remove(parentPlaceholderProject);
                    }

                    // Assumes the response and its nested data list are present. A failed request
                    // that still calls back with empty data would throw here, before the refresh
                    // below.
                    projects.AddRange(r.data.data);

                    // A fresh placeholder is appended after the new items, so the list can keep
                    // growing one page at a time; a page shorter than asked for is the last one.
                    if (r.data.data.Count >= nrOfProjectsPerExplorePage) {
                        addNewPlaceholderProject(projects, offset + nrOfProjectsPerExplorePage);
                    }

                    // The list UI is told to redraw through the event bus, since it only holds a
                    // reference to the list and does not see it change.
                    bool awakened = EventBus.Broadcast("listUiForceRefresh");
                };
                HoloRestHelper.loadPublicHolos(loadMoreLogic, offset, nrOfProjectsPerExplorePage, 2, 0);
            };
        }

        /// <summary>
        /// Fetches the signed-in user's projects. Inside the callback it builds an action bar with
        /// "download all" and "log out" icons, then shows the list and sets the "userLogin"
        /// progress to 100.
        /// </summary>
        private void showUsersHolos(SimpleUiScreen ui, SimpleUiFactory f) {
            UserManager.Instance.getUserProjects(ui, projects => {
                GameObject actionBar = f.newActionbar(ui, "My Holos");
                
                actionBar.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/download11", 0.1f, a => {
                    DialogHelper.showQuestion("Confirmation", "Do you really want to download all your projects? This could take up to 2 min for each project, and drain your data plan.", () => {
                        var scheduler = HoloUploadHelper.instance().getDownloadScheduler();
                        // One task queue on the upload helper's download scheduler is shared by
                        // every project in the loop, so their asset downloads are ordered through
                        // that scheduler instead of all starting at once.
                        var taskQueue = new TaskQueue<bool>(scheduler);
                        foreach (var p in projects) {
                            // Each project goes where the viewer keeps it (see Holobuilder.showHoloProject):
                            // its .holo and, unzipped, its slides and assets in the offline cache.
                            var projectFolder = cachedHolosFolder.getChild("" + p.id, false);
                            // The slide JSON is fetched first (the third argument is true), and
                            // the full asset download starts only in its callback with the slides
                            // it returned. Failures in the asset step are logged per project and
                            // do not stop the loop.
                            SyncExtensions.downloadSlideJsonFromWeb(p, projectFolder, true, slides =>
                            p.downloadFullAssetsProject(slides, projectFolder, taskQueue, e => {
                                Debug.LogException(e);
                            }));
                        }
                    });
                }));
                actionBar.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/exit22", 0.1f, a => {
                    // The screen is closed only when logout reports success. Otherwise the list
                    // stays open.
                    UserManager.Instance.logoutV2(onLoggedOut => { if (onLoggedOut) { ui.cancelAndCloseScreen(); } });
                }));

                showProjectList(ui, f, projects, actionBar);
                ProgressScreen.showProgress("userLogin", 100);
            });
        }

        /// <summary>
        /// The translucency is set on the shared default factory when this tile is built, not when
        /// it is pressed. Other code using that same singleton, such as showExample3dUi, sees the
        /// changed alpha too.
        /// </summary>
        private GameObject newIconButtonForQrScanner(SimpleUiScreen ui, SimpleUiFactory f) {
            var qrUiF = Singleton.instance<SimpleUiFactory>(true /*default*/);
            qrUiF.colorBg.a = 0.6f; //if qr scanner with transparent bg 
            qrUiF.colorButtonBg.a = 0.5f; //if using qr scanner than use higher transparency for generic ui elements
            qrUiF.colorPrimary.a = 0.5f; //if using qr scanner than use higher transparency for generic ui elements

            return f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/qrCode", "Scan QR Code", a => {
                AnalyticsHelper.TrackScreen("OfflineProjects");
                var dialog = new DefaultUiScreen();

                GameObject panel = dialog.getVerticalPanel(qrUiF);
                // The AR background is switched on as soon as the dialog is built.
                // enableQrScanning below switches it on again together with the camera and the
                // scanner.
                ARBackground.instance(true).setEnabled(true);

                //Add a handler so that we dont scan any further qr codes while the ui isnt shown
                panel.AddComponent<OnCancelListener>().onCancel = () => {
                    Debug.Log("QR Scan screen closed");
                    enableQrScanning(false);
                    return true;
                };

                panel.aEx_addChild(qrUiF.newActionbar(ui, "QR Scanner"));
                panel.aEx_addChild(qrUiF.newTextWithImage("RenraVo/SimpleUi/Icons/white/qrCode", "Point the camera on a QR Code of any holo project to open it. The QR code is shown in the share window of a holo.", padLeft: 8, padRight: 8));

                // Scanning starts before the dialog is shown. A successful scan goes through
                // onQrCodeDetected, which opens the holo and stops scanning.
                enableQrScanning(true);

                generateUrlBarForHoloLinks(qrUiF, panel);

                ui.show(dialog);
            });
        }

        /// <summary>
        /// Adds a card where a link can be pasted as an alternative to scanning. It is skipped on a
        /// headset.
        /// </summary>
        private void generateUrlBarForHoloLinks(SimpleUiFactory f, GameObject target) {
            if (VRHelper.IsHmd()) { //not supported in vr
                return;
            }
            var c = f.newVerticalCard(target, ColorUtil.HexToColor("E4E4E442"));
            c.aEx_addChild(f.newTextWithImage("RenraVo/SimpleUi/Icons/white/toolbar/social24", 
                            "You can Copy & Paste a zenterio.example link here as well:", padLeft: 8, padRight: 8));
            var urlBar = c.aEx_addChild(f.newHorizontalPanel());
            // Saving the field hands the text to loadHoloFromUrl and always returns true. A bad
            // link is reported by a toast instead of by rejecting the input.
            GameObject input = urlBar.aEx_addChild(f.newInputField("ZenteRio URL", 0.8f, string.Empty, url => {
                loadHoloFromUrl(url);
                return true;
            }));
            // Takes the OnSaveListener the input field carries among its children, so the button
            // and the field's own save go through the same callback.
            urlBar.aEx_addChild(f.newButton("Open holo", 0.2f, a => {
                //simulate a click on the 'Save' button
                input.GetComponentInChildren<OnSaveListener>().onSave.Invoke();
            }));
        }

        /// <summary>
        /// Returns the "Recently Opened Holos" tile only when at least one cached project
        /// description can be read. Any exception while reading is logged and the tile is left out.
        /// </summary>
        private GameObject newIconButtonForCachedProjects(SimpleUiScreen ui, SimpleUiFactory f) {
            try {
                var cachedProjects = getCachedProjectsIn(cachedHolosFolder);
                if (cachedProjects == null || cachedProjects.Count <= 0) {
                    return null;
                }
                return f.newIconButtonWithText("RenraVo/SimpleUi/Icons/white/toolbar/download11", "Recently Opened Holos", a => {
                    AnalyticsHelper.TrackScreen("OfflineProjects");
                    GameObject actionBar = f.newActionbar(ui, "Offline Available Holos");
                    // The cache is scanned again on click, so holos cached since the menu was
                    // built appear in the list.
                    ui.show(new ProjectListUi(getCachedProjectsIn(cachedHolosFolder), actionBar,
                        p => openHoloProject(p), cachedHolosFolder));
                });
            }
            catch (Exception e) {
                Debug.LogException(e);
                return null;
            }
        }

        /// <summary>
        /// Reads one project per cache subfolder from its projectDescr.json. Non-folders and
        /// folders without that file are skipped, and a file that fails to parse is logged and
        /// skipped. A missing or empty cache folder gives null rather than an empty list.
        /// </summary>
        private List<Project> getCachedProjectsIn(FileX cachedHolosFolder) {
            if (cachedHolosFolder == null || !cachedHolosFolder.exists) return null;
            List<FileX> cachedSubFolders = cachedHolosFolder.getChildren();
            if(cachedSubFolders != null && cachedSubFolders.Count == 0) {
                return null;
            }
            List<Project> cached = new List<Project>();
            foreach (var projectFolder in cachedSubFolders) {
                if (projectFolder.isDirectory()) {
                    FileX projectJsonFile = projectFolder.getChild("projectDescr.json", false);
                    if (projectJsonFile.exists) {
                        try {
                            cached.Add(projectJsonFile.loadJsonFile<Project>());
                        }
                        catch (Exception e) {
                            Debug.LogException(e);
                        }
                    }
                }
            }
            return cached;
        }

        /// <summary>
        /// Debug-only buttons, added when showDebugUi is set. Most of them broadcast a link as a
        /// fake OS intent, and one starts a .holo file from the test folder.
        /// </summary>
        private void addDebugUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject verticalPanel) {
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "slides 1 2 3", "https://www.zenterio.example/app/index.html#player/5714979843997696"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "sundial", "https://www.zenterio.example/explore?page=details&id=6264835692036096"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info box 3", "https://www.zenterio.example/explore?page=details&id=5264254919770112"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info boxes 2", "https://www.zenterio.example/explore?page=details&id=6498813741105152"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info und warning boxes", "https://www.zenterio.example/explore?page=details&id=5643486464311296"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info und warning boxes v2", "https://www.zenterio.example/app/index.html?x=y#player/5695099354742784"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "json changing info box", "https://www.zenterio.example/explore?page=details&id=5756927061524480"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "TextBox", " https://www.zenterio.example/explore?page=details&id=5735842890907648"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "info and warning dialog", "https://www.zenterio.example/app/index.html#player/4814806280306688"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "floorplan test", "https://www.zenterio.example/explore?page=details&id=5732855288168448"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "paris", "https://www.zenterio.example/explore?page=details&id=6281392488972288"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR v3", "https://www.zenterio.example/explore?page=details&id=5158055754858496"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR v2", "http://zenterio.example/explore?page=details&id=6638864462512128"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "3d content", "https://www.zenterio.example/explore?page=details&id=6395598974484480"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Group Tests", "https://www.zenterio.example/explore?page=details&id=5196766831968256"));
            verticalPanel.aEx_addChild(newButtonForHoloFileInTestFolder(f, "holoWithLayers.holo"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "graka tests", "https://www.zenterio.example/explore?page=details&id=5822560763641856"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Animated Objects in Groups", "https://www.zenterio.example/explore?page=details&id=5738190023426048&debug=true"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "save test", "https://www.zenterio.example/app/index.html#player/4728388451303424"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "pumba", "https://www.zenterio.example/explore?page=details&id=6578120807153664"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR", "https://www.zenterio.example/app/index.html#player/6263070863130624"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "model group tests", "https://www.zenterio.example/app/index.html#player/6201884624814080"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "testers rohre demo", "https://www.zenterio.example/explore?page=details&id=5391189146599424"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "2 markers", "https://www.zenterio.example/explore?page=details&id=5456807791165440"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "FIR model test", "https://www.zenterio.example/explore?page=details&id=5558649250381824"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test v4", "https://www.zenterio.example/explore?page=details&id=5142677540569088"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Gear", "https://www.zenterio.example/app/index.html#player/4832437389492224"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.zenterio.example/explore?page=details&id=4777540157702144"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.zenterio.example/explore?page=details&id=5631159471964160"));
            verticalPanel.aEx_addChild(addButtonToTestIntentFilters(ui, f, "Marker 3d test", "https://www.zenterio.example/explore?page=details&id=6484543703875584"));
        }

        /// <summary>
        /// On a headset, a small info screen is shown and the projects are laid out in 3D around
        /// the user. Otherwise a flat ProjectListUi is shown, which opens a chosen project through
        /// openHoloProject.
        /// </summary>
        private void showProjectList(SimpleUiScreen ui, SimpleUiFactory f, List<Project> projects, GameObject actionBar) {
            if (VRHelper.IsHmd()) {
                ui.show((ui2, f2, target2) => {
                    createVrProjectsAroundYouInfoUi(ui2, f2, target2, actionBar);
                });
                showProjectsIn3d(f, projects);
            } else {
                ui.show(new ProjectListUi(projects, actionBar,
                  p => openHoloProject(p), cachedHolosFolder));
            }
        }

        /// <summary>
        /// Closing this info screen destroys the "3dUi" sphere, so the thumbnails placed by
        /// showProjectsIn3d disappear along with it.
        /// </summary>
        private void createVrProjectsAroundYouInfoUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, GameObject actionBar) {
            var panel = f.newDefaultVerticalContainer(target);
            panel.aEx_addChild(actionBar);
            panel.aEx_addChild(f.newTextWithImage("RenraVo/SimpleUi/Icons/white/info44", "The projects will appear around you."));
            target.AddComponent<OnCancelListener>().onCancel = () => {
                GameObject projectsGo = get3dUi();
                projectsGo.aEx_destroy();
                return true;
            };
        }

        /// <summary>
        /// Builds one card per project with a thumbnail URL and stops after 29 of them. Projects
        /// without a thumbnail are skipped and don't count. For example, 40 projects all with
        /// thumbnails give 29 cards, and 40 projects of which 15 lack one give 25. Unlike the URL
        /// overload, it does not clear cards already under "3dUi".
        /// </summary>
        private bool showProjectsIn3d(SimpleUiFactory f, List<Project> projects) {
            GameObject wrapper = get3dUi();
            Queue<GameObject> placeOnSphere = new Queue<GameObject>();
            Downloader thumbDownloader = new Downloader();
            var numberOfThumbsProcessed = 0;

            foreach (var p in projects) {
                if (!p.thumbnailUrl.isNullOrEmpty()) {
                    GameObject projectGo = new3dUiForProject(f, thumbDownloader, p);
                    wrapper.aEx_addChild(projectGo);
                    placeOnSphere.Enqueue(projectGo);
                    numberOfThumbsProcessed += 1;
                    if (numberOfThumbsProcessed >= 29) {

                        break; //only show the first project thumbnails, new-created thumbnails would require a iphone6s or better...
                    }
                    
                }
            }
            // The sensors are turned on before the sphere is built, so the view can be rotated
            // while thumbnails are still downloading.
            switchOnSensorInput(true);
            

            // StayAtCamera and SphereUi are fetched or added, so calling this again reuses the
            // existing components. The queued wrappers are handed to createSphereUi in the order
            // the projects were listed.
            wrapper.aEx_GetOrAddComponent<StayAtCamera>();
            var sphereUi = wrapper.aEx_GetOrAddComponent<SphereUi>();
            sphereUi.createSphereUi(placeOnSphere);

            return true;
        }

        /// <summary>
        /// Shared parent for all thumbnail cards. It is looked up or created under the VR scene
        /// root, so it is recreated after destroyVrMainSceneIfNeeded has removed that root.
        /// </summary>
        private static GameObject get3dUi() {
            return VR_MAIN_SCENE.aEx_GetOrAddGOSingleton().aEx_GetOrAddChild("3dUi");
        }

        /// <summary>
        /// Shows the photosphere background only when show3dSphereUiBackground is set. An existing
        /// "MainScreenSphereBg" child is re-activated, and otherwise one is built once from the
        /// bg_1 texture with radius 300 and 4 height segments, with a shader named so it renders
        /// behind other content.
        /// </summary>
        private void showVrBgImage(bool vrModeActive) {
            if (show3dSphereUiBackground) {
                var bgName = "MainScreenSphereBg";
                GameObject go = VR_MAIN_SCENE.aEx_GetOrAddGOSingleton().aEx_GetChild(bgName);
                if (go != null) {
                    go.aEx_SetActive(true);
                }
                else {
                    var imgArCam = IO.loadAsset<Texture2D>("CaldaDor/backgrounds/bg_1");
                    var bg = new Photosphere.Photosphere().createPhotosphere(bgName, textureOnPhotosphere: imgArCam, heightSegments: 4, radius: 300f);
                    var renderer = bg.GetComponent<Renderer>();
                    renderer.aEx_setShader("Unlit/UnlitTextureAlwaysInBack");
                    VR_MAIN_SCENE.aEx_GetOrAddGOSingleton().aEx_addChild(bg);
                }
            }
        }


        /// <summary>
        /// The URL overload first clears every previous card, then adds one wrapper per URL with no
        /// limit. Each wrapper is queued for the sphere straight away, even though its content
        /// arrives later from newGoForUrl.
        /// </summary>
        private bool showProjectsIn3d(SimpleUiFactory f, List<string> projectsUrls) {
            // Destroy old 3dUi
            GameObject wrapper = get3dUi();
            wrapper.aEx_destroyAllChildren();

            //add new 3dUi
            Queue<GameObject> placeOnSphere = new Queue<GameObject>();
            Downloader thumbDownloader = new Downloader();
            foreach (var url in projectsUrls) {
                GameObject projectGo = newGoForUrl(f, thumbDownloader, url);
                wrapper.aEx_addChild(projectGo);
                placeOnSphere.Enqueue(projectGo);
            }

            switchOnSensorInput(true);

            wrapper.aEx_GetOrAddComponent<StayAtCamera>();
            var sphereUi = wrapper.aEx_GetOrAddComponent<SphereUi>();
            sphereUi.createSphereUi(placeOnSphere);
            return true;

        }

        /// <summary>
        /// Returns an empty wrapper at once and fills it when the link has been resolved. A project
        /// without a thumbnail URL leaves its wrapper empty, but it still holds a place on the
        /// sphere.
        /// </summary>
        private GameObject newGoForUrl(SimpleUiFactory f, Downloader d, string projectUrl) {
            GameObject wrapper = new GameObject("3dUiWrapper for project " + projectUrl);
            projectUrl.loadHoloFromUrl((project) => {
                if (!project.thumbnailUrl.isNullOrEmpty()) {
                    wrapper.aEx_addChild(new3dUiForProject(f, d, project));
                }
            });
            return wrapper;
        }

        /// <summary>
        /// Builds a 3D close card. Pressing it destroys the VR scene, switches the sensors off and
        /// calls displayMainScreen to bring the menu back.
        /// </summary>
        private GameObject new3dCloseButton(SimpleUiFactory f, Queue<GameObject> toBePlacedOnSphere) {
            UnityAction<GameObject> f3dSpace = delegate(GameObject g) {
                destroyVrMainSceneIfNeeded();
                switchOnSensorInput(false);
                displayMainScreen();
            };
            
            var wrapper = new GameObject("CloseButton");
            var card3d = f.createIconIn3dSpace("RenraVo/SimpleUi/Icons/white/25364", f3dSpace, elemSize);
            wrapper.aEx_addChild(SpherePlacingLogic.wrapWithAnimation(card3d));
            return wrapper;
        }

        /// <summary>
        /// Returns the wrapper at once, and the animated card is added once the thumbnail has
        /// downloaded into the offline cache. Pressing the card removes the VR scene before opening
        /// the project.
        /// </summary>
        private GameObject new3dUiForProject(SimpleUiFactory f, Downloader d, Project p) {
            UnityAction<GameObject> f3dSpace = delegate(GameObject g) {
                destroyVrMainSceneIfNeeded();
                openHoloProject(p);
            };
            GameObject wrapper = new GameObject(p.name);
            HoloRestHelper.downloadThumnailForProject(d, p, cachedHolosFolder, (thumbFile) => {
                // Unity's equality treats a destroyed GameObject as null, so a download that
                // finishes after its wrapper was destroyed adds nothing.
                if(wrapper == null) { return; } //dont create a panel if the target screen is already closed
                GameObject card3d = f.createIconIn3dSpace(thumbFile.path, f3dSpace, elemSize);
                var spherePlacer = SpherePlacingLogic.wrapWithAnimation(card3d);
                wrapper.aEx_addChild(spherePlacer);
            });
            return wrapper;
        }

        /// <summary>
        /// Same card as new3dUiForProject, but the wrapper is not returned. It is handed to
        /// OnWrapped only after the thumbnail download has finished, so a failed download never
        /// calls back.
        /// </summary>
        private void new3dUiForProjectV2(SimpleUiFactory f, Downloader d, Project p, Action<GameObject> OnWrapped) {
            UnityAction<GameObject> f3dSpace = delegate(GameObject g) {
                destroyVrMainSceneIfNeeded();
                openHoloProject(p);
            };
            GameObject wrapper = new GameObject(p.name);
            HoloRestHelper.downloadThumnailForProject(d, p, cachedHolosFolder, (thumbFile) => {
                if (wrapper == null) { return; } //dont create a panel if the target screen is already closed
                GameObject card3d = f.createIconIn3dSpace(thumbFile.path, f3dSpace, elemSize);
                var spherePlacer = SpherePlacingLogic.wrapWithAnimation(card3d);
                wrapper.aEx_addChild(spherePlacer);
                if (OnWrapped != null) {
                    OnWrapped(wrapper);
                }
            });
        }

        /// <summary>
        /// Projects without a valid id, such as the loading placeholders, are logged and ignored.
        /// Otherwise the holo instance is created first, which also replaces the menu's content
        /// with an empty HUD screen. The project then loads from the web with the offline cache,
        /// and only after that are the start UIs closed.
        /// </summary>
        private void openHoloProject(Project p) {
            if (!p.hasValidId()) {
                Debug.LogWarning("openHoloProject: invalid Project ID. project.id=0");
                return;
            }
            var h = newZenterioInstance(p.name);
            h.showHoloFromWeb(p, cachedHolosFolder);
            closeAllStartUis();
        }

        private void OnIntentFilter(string intentData) {
            Debug.Log("Event arrived at MainScreen.OnIntentFilter with intentData=" + intentData);
            if (intentData.StartsWith("file://")) {
                if (showHoloFromFile(intentData, cachedHolosFolder)) {
                    closeAllStartUis();
                }
                else {
                    Debug.LogError("Could not load holo from FILEPATH=" + intentData);
                }
            }
            else {
                loadHoloFromUrl(intentData);
            }
        }

        /// <summary>
        /// The project name is the file name without its extension, while the holo instance is
        /// named after the full path. The result is whatever showHoloProject reports, so callers
        /// decide whether to close the start UIs.
        /// </summary>
        public static bool showHoloFromFile(string fileUri, FileX targetCacheFolder) {
            var pathToUse = IO.uriToFilePath(fileUri);
            string holoName = pathToUse.GetFileNameWithoutExtension();
            Debug.Log("Will now load holo=" + pathToUse);
            var h = newZenterioInstance(pathToUse.ToString());
            var p = new Project();
            p.name = holoName;
            return h.showHoloProject(pathToUse, targetCacheFolder, p);
        }

        /// <summary>
        /// Failure is reported in two ways: the extension call's synchronous result decides
        /// "Invalid URL" right away, and a null project in its later callback shows the
        /// load-failure toast. Start UIs are closed only once a project has actually arrived.
        /// </summary>
        private bool loadHoloFromUrl(string url) {
            var urlValid = url.loadHoloFromUrl(loadedProject => {
                if(loadedProject == null) {
                    Toast.show("Could not load Holo-Project from URL " + url);
                } else {
                    closeAllStartUis();
                    var h = newZenterioInstance(loadedProject.name);
                    h.showHoloFromWeb(loadedProject, cachedHolosFolder);
                }
            });

            if (urlValid) { return true;  }

            Toast.show("Invalid URL " + url);
            return false;
        }

        /// <summary>
        /// Stops QR scanning and removes the VR scene. Exceptions are logged and swallowed, so a
        /// holo that is already loading is not interrupted by cleanup trouble.
        /// </summary>
        private void closeAllStartUis() {
            try {
                EventBus.RemoveEventListener(this, "qrMarkerFound");
                enableQrScanning(false);
                // Without a headset the tour's HUD is shown on the main screen (newZenterioInstance),
                // so only the VR start UI is hidden.
                if (vrModeIsNowEnabled) {
                    EventBus.Broadcast(MainScreen.EVENT_SHOW_HIDE_MAIN_SCREEN, false);
                }
                destroyVrMainSceneIfNeeded();
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Uses the plain lookup rather than the get-or-add variant, so the VR root is not created
        /// only to be destroyed. get3dUi creates it again when needed.
        /// </summary>
        private static void destroyVrMainSceneIfNeeded() {
            GameObject vrMainScene = VR_MAIN_SCENE.aEx_GetGOSingleton();
            vrMainScene.aEx_destroy(true);
        }

        /// <summary>
        /// Drops every event-bus listener owned by this component: the intent listener from
        /// OnEnable and any QR listener still registered.
        /// </summary>
        public void OnDestroy() {
            EventBus.RemoveAllEventListeners(this);
        }

        /// <summary>
        /// Scanning stays on after an invalid link, so the user can point the camera at another
        /// code. A valid link stops it even before the project has finished loading.
        /// </summary>
        private void onQrCodeDetected(ZXing.Result scanResult, QrCodeScanner scanner) {

            //was it a valid url? then stop scanning for QR codes
            bool validUrl = loadHoloFromUrl(scanResult.Text);
            if (validUrl) {
                enableQrScanning(false);
            }
        }

        /// <summary>
        /// Switches the webcam source, the AR background and the QR scanner together with the
        /// "qrMarkerFound" listener, so scanning is never left half on. The same flag is passed to
        /// each instance() call as to setEnabled.
        /// </summary>
        private void enableQrScanning(bool qrScanningLogicActive) {
            WebCamSource.instance(qrScanningLogicActive)
                .setEnabled(qrScanningLogicActive);
            if (qrScanningLogicActive) {
                EventBus.AddEventListener<ZXing.Result, QrCodeScanner>(this, "qrMarkerFound", onQrCodeDetected);
            }
            else {
                EventBus.RemoveEventListener(this, "qrMarkerFound");
            }
            //if video is on, we NEED a bg image. CamBgImage or ARKit
            ARBackground.instance(qrScanningLogicActive).setEnabled(qrScanningLogicActive);
            QrCodeScanner.instance(qrScanningLogicActive).setEnabled(qrScanningLogicActive);
        }

        /// <summary>
        /// The button broadcasts on the same "OnIntentFilter" event that OS intents use, so it
        /// tests the full OnIntentFilter path rather than calling loadHoloFromUrl directly.
        /// </summary>
        private static GameObject addButtonToTestIntentFilters(SimpleUiScreen ui, SimpleUiFactory f, string holoname, string intentData) {
            return f.newButton("holo " + holoname + " via intent " + intentData, a => {
                EventBus.Broadcast("OnIntentFilter", intentData);
            });
        }

        /// <summary>
        /// Gets or adds the holo instance named "holo " plus holoName, and shows an empty screen on
        /// the menu's SimpleUiScreen that carries the back handling described below.
        /// </summary>
        private static Holobuilder newZenterioInstance(string holoName) {
            var h = Holobuilder.getOrAddInstance("holo "+holoName);
            // The tour's 2D HUD has a screen of its own (Holobuilder.show2dHUD). The menu's screen shows an empty one meanwhile,
            // so the menu is hidden, and back (once out of fullscreen, as the HUD has it) closes the tour and returns to the menu.
            MAIN_SCREEN.aEx_GetOrAddGOSingleton().aEx_GetOrAddChild("UI").aEx_GetOrAddComponent<SimpleUiScreen>().show((ui, f, t) =>
                t.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () => {
                    // Returning false while fullscreen leaves the cancel unhandled, so back does
                    // nothing until fullscreen ends. The null check uses Unity's equality, so a
                    // destroyed instance is simply skipped and the screen still closes.
                    if (Screen.fullScreen) return false;
                    if (h != null) h.closeHolo();
                    return true;
                });
            return h;
        }

        [Obsolete("add test holos via addButtonToTestIntentFilters(..) instead")]
        private GameObject newButtonForHoloFileInTestFolder(SimpleUiFactory f, string holoFileName) {
            FileX holoFile = new FileX(testHolosFolder, holoFileName, false);
            return newButtonForHoloFile(f, holoFileName, holoFile);
        }

        /// <summary>
        /// The file's existence is checked when the button is built. A missing file gives a text
        /// element naming the file instead of a button. A successful start closes the start UIs,
        /// and a failed one is logged and leaves the menu as it is.
        /// </summary>
        private GameObject newButtonForHoloFile(SimpleUiFactory f, string holoName, FileX holoFile) {

            //create new ui for project
            if (holoFile.exists) {
                return f.newButton("Start " + holoName, a => {
                    Debug.Log("Will now load holo=" + holoName);
                    var h = newZenterioInstance(holoName);
                    var p = new Project();
                    p.name = holoName;
                    if (h.showHoloProject(holoFile, cachedHolosFolder, p)) {
                        closeAllStartUis();
                    }
                    else {
                        Debug.LogError("loadHoloFile failed");
                    }
                });
            }

            return f.newText("Cant find holo " + holoFile);
        }
    }
}
