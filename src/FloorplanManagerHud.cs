/*
 * Shows a project's floorplan sheets and lets the user move between them, open or capture 360°
 * images at waypoints, and leave or start the upload. The constructor only stores its arguments.
 * createUi builds the action bar, the footer with its sheet dropdown and arrows, and the loading
 * text, and hooks listeners for enable, disable, cancel and destroy. Each enable fetches the
 * FloorplanManager singleton into fpm and wires it through setupFloorplanManagerCallbacks, which
 * loads the sheet and hides the loading text when loading finishes. Every sheet change runs
 * through switchToFloorplan, which tears the current image down with OnDisable before loading the
 * next one. In time-travel mode, tapping a waypoint older than the allowed interval adds a dated
 * child slide instead of reopening the old images.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using CyneZo;
using ZentaFen.Controller;
using CaldaDor;
using CaldaDor.DataModel;
using CaldaDor.UI;
using ObteTia;
using GalroLia;
using GalroLia.Osc;
using JalmeRia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using static RenraVo.SimpleUi.UI.DropdownExt;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.Helper;
using SimpleUi.UI;

/// <summary>
/// Main hud of floorplan UI.
/// Contains generic method based on floorplanManager instance
/// </summary>
public class FloorplanManagerHud : UiScreen {

    /// <summary>
    /// Null until the first onEnable assigns it; when it is already set on a later enable, the
    /// current floorplan is kept instead of recomputing the start sheet.
    /// </summary>
    private FloorplanManager fpm;
    private Project proj;
    private SlideContainer slideContainer;
    private GameObject hdrIcon;
    private GameObject topBar;
    /// <summary>
    /// Fixed at construction; decides which waypoint handler setupFloorplanManagerCallbacks
    /// installs.
    /// </summary>
    private bool isTimeTravelModeActive;
    /// <summary>
    /// Age limit in hours. A waypoint older than this, measured against fpm.timeTravelStartTime,
    /// gets a new child slide in time-travel mode.
    /// </summary>
    private double maxTimetravelIntervalInH;
    /// <summary>
    /// Created in setupFooter and used by switchDropDownEntry to keep the dropdown selection in
    /// step with the shown sheet.
    /// </summary>
    private RemoteContr dropdownContr;
    private GameObject footerBackButt;
    private GameObject footerNextButt;
    /// <summary>
    /// Shown by OnDisable while a sheet is torn down and hidden again by the loadFloorplan
    /// completion callback.
    /// </summary>
    private GameObject pleaseWaitGO;
    private Sprite hotspotDoneSprite;

    public FloorplanManagerHud(Project p, SlideContainer tour, 
                           bool timeTravelMode = false,
                           double maxTimetravelIntervalInH = 0) {
        proj = p;
        slideContainer = tour;
        isTimeTravelModeActive = timeTravelMode;
        this.maxTimetravelIntervalInH = maxTimetravelIntervalInH;
    }

    public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
    {
        // The action bar title is the project name; the text is later made editable for users
        // allowed to change project properties.
        topBar = target.aEx_addChild(f.newActionbar(ui, proj.name));
        Text actionbarText = topBar.GetComponentInChildren<Text>();

        // Best fit lets long project names shrink from the original font size down to 8 instead of
        // overflowing the bar.
        actionbarText.resizeTextForBestFit = true;
        actionbarText.resizeTextMaxSize = actionbarText.fontSize;
        actionbarText.resizeTextMinSize = 8;
        setupHDRIcon(f);

        GameObject footer = target.aEx_addChild(f.newHorizontalPanel());
        footer.aEx_GetOrAddComponent<Image>().color = ZenteRioColors.footerColor;
        setupFooter(ui, f, footer);
        

        // The edit, HDR and upload icons are added one update later, in that order, so they follow
        // whatever the action bar already contains; hdrIcon was created earlier by setupHDRIcon.
        MonoCommandFactory.execOnNextUpdate(target, () =>
        {
            makeActionbarTextEditable(f, actionbarText);
            topBar.aEx_addChild(hdrIcon);
            GameObject uploadIcon = f.newIcon("CaldaDor/Icons/white/ic_cloud_upload_white",
                                               (go) => onUserClicksTourUploadIcon(ui),
                                               true);
            Image uploadIconImg = uploadIcon.aEx_GetOrAddComponent<Image>();
            uploadIconImg.color = f.colorAccent;
            topBar.aEx_addChild(uploadIcon);
        });

        pleaseWaitGO = setupPleaseWaitTextGO(f);
        target.aEx_addChild(pleaseWaitGO);

        // Enabling wires the floorplan manager and loads a sheet; disabling destroys the floorplan
        // image and shows the loading text.
        target.aEx_GetOrAddComponent<LifecycleListener>().setup(
            () => onEnable(ui, f), OnDisable);

        target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = 
            () => onUserCanceldFloorplanUi(ui, f);

        // Destroying the screen also destroys the game objects of the OSC API and the
        // FloorplanManager singletons.
        target.AddComponent<OnDestroyListener>().onDestroy = () =>
        {
            OscApi.instance(false).aEx_destroyGameObject(false);
            FloorplanManager.instance(true).gameObject.aEx_destroy(false);
        };
    }

    /// <summary>
    /// Dragging of the floorplan image is switched off first so the map cannot be panned while the
    /// exit dialog is open. Cancel switches it back on. Exit saves the container status and closes
    /// the screen itself through saveAndCloseScreen. When the project is synced, no dialog appears
    /// and true is returned.
    /// </summary>
    private bool onUserCanceldFloorplanUi(SimpleUiScreen ui, SimpleUiFactory f)
    {
        DragableObjectOldEventSystem drag = null;
        if (fpm != null && fpm.getFloorplanImageGo() != null)
        {
            drag = fpm.getFloorplanImageGo().GetComponent<DragableObjectOldEventSystem>();
            if (drag != null)
            {
                drag.enabled = false;
            }
        }
        bool backWanted = false;

        if (!proj.isStatusSynced())
        {
            DialogBoxOverlay.showOverlay((toUi, toF, toTarget) =>
            {
                toTarget.aEx_addChild(toF.newTextCaption("Close project without starting upload?"));
            },
            "Exit without upload", () =>
                {
                    saveUpdatedSlideContainerToJson();
                    backWanted = true;
                    ui.saveAndCloseScreen();
                },
            "Cancel", () => {
                if (drag != null)
                {
                    drag.enabled = true;
                }
            });
        }
        else
        {
            backWanted = true;
        }
        return backWanted;
    }

    /// <summary>
    /// Only acts once fpm exists. After an earlier enable has set fpm, this also runs on every
    /// sheet switch, and the loading text it shows stays up until the next loadFloorplan finishes.
    /// </summary>
    private void OnDisable()
    {
        if (fpm != null) {
            fpm.destroyFloorplanImageGoAndResetCam();
            pleaseWaitGO.aEx_SetActive(true);
        }
    }

    /// <summary>
    /// The order matters: the sheet is picked before fpm is reassigned, because a non-null fpm
    /// marks a re-enable whose current floorplan should be kept. The dropdown and arrow states are
    /// updated last, since hasNextSheet and hasPreviousSheet read fpm.
    /// </summary>
    private void onEnable(SimpleUiScreen ui, SimpleUiFactory f)
    {
        ConnectCamInfoUIV2.connectOscApi(ui);
        hotspotDoneSprite = IO.loadAsset<Sprite>("CaldaDor/Icons/hotspot_check");
        Slide slideToShow = calcInitiallyShownFloorplan (slideContainer);
        
        // if on timetravel when rotating
        if (fpm != null) {
            slideToShow = fpm.getCurrentFloorplan();
        }

        fpm = FloorplanManager.instance(true);
        setupFloorplanManagerCallbacks(ui, f, slideToShow, false);
        switchDropDownEntry (slideToShow);
        activateFooterNavButts ();
    }

    /// <summary>
    /// if last sheet contains 360-images use this as the startingsheet
    /// otherwise use last sheet itself   
    /// if no sheets exist, use last sheet (which doesnt exist)
    /// </summary>
    private static Slide calcInitiallyShownFloorplan(SlideContainer slideContainer) {
        // Sort key per sheet: the timestamp of its latest child slide when it has nodes and that
        // timestamp is positive, otherwise the sheet's own timestamp. For example, sheet A (own
        // 100, latest child 500) and sheet B (own 300, no nodes) give keys 500 and 300, so Last()
        // picks A. OrderBy is stable, so among equal keys the sheet later in the list wins. An
        // empty list makes Last() throw InvalidOperationException.
        var orderedList = slideContainer.getFloorplanSlides()
            .OrderBy(fpSlide => {
                if (!fpSlide.slideNodes.isNullOrEmpty()) {
                    Slide latestSlide = fpSlide.getLatestSlideByTimestamp();
                    if (latestSlide.timeStamp > 0) {
                        return latestSlide.timeStamp;
                    }
                }
                return fpSlide.timeStamp;
            });
        return orderedList.Last();
    }

    /// <summary>
    /// Sets up callbacks that do stuff on events. May be useful for changing the ui class
    /// </summary>
    /// <param name="ui">Ui.</param>
    /// <param name="f">F.</param>
    /// <param name="floorplanSlide">Floorplan slide.</param>
    /// <param name="resetFloorplanCam">If set to <c>true</c> reset floorplan camera.</param>
    private void setupFloorplanManagerCallbacks(SimpleUiScreen ui, SimpleUiFactory f, 
                                                Slide floorplanSlide, bool resetFloorplanCam = false) {
        // A manager with no project has not been bound yet. Only this first binding forces a
        // camera reset, stamps the UTC time-travel start time and hands over the interval and
        // project. Later calls keep that start time.
        if(fpm.getProject() == null)
        {
            resetFloorplanCam = true;
            fpm.timeTravelStartTime = DateTime.Now.ToUniversalTime();
            fpm.maxTimetravelIntervalInH = maxTimetravelIntervalInH;
            fpm.setProjContainerTT(proj, slideContainer, isTimeTravelModeActive);
        }
        fpm.setCurrentFloorplan (floorplanSlide);

        // Set camConnected
        if(OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null)
            slideContainer.usingCam360 = true;

        // setup waypoint clicked callback
        if(isTimeTravelModeActive) {
            fpm.onWaypointClicked = (clickedSlide, wpGO) => onWaypointClickedWhileTimetravelActive(ui, f, clickedSlide, wpGO);
        } else {
            fpm.onWaypointClicked = (selectedWp, wpGO) => onWaypointClickedNoTimetravel(ui, f, selectedWp);
        }

        // set new slide on clicking new floorplan location
        fpm.onNewSlideAddedOnFloorplan = (selectedWp, currentFloorplanSlide) =>
            showLatestImageOfSlide(ui, selectedWp, currentFloorplanSlide);

        // load actual floorplan
        fpm.loadFloorplan(resetFloorplanCam, () => pleaseWaitGO.aEx_SetActive(false));

        GpsLocationListener.instance(true);
        setupHDRIconImg(f);
        // If the time-travel info screen exists and its SimpleUiScreen is enabled, the top bar is
        // hidden so it does not show above that screen.
        var tt = getTimeTravelUiScreenSingleton();

        if (tt != null && tt.aEx_GetOrAddComponent<SimpleUiScreen>().aEx_isEnabled()) {
            topBar.aEx_SetActive(false);
        }
    }

    private void makeActionbarTextEditable(SimpleUiFactory f, Text t)
    {
        // The existing Text becomes the InputField's text component, so editing happens in place
        // in the action bar. A rename resets the project status to TOUR_STATUS_INIT, but only when
        // the new text differs from the current name. The added icon only focuses and activates
        // the field.
        if (proj.isCurrentUserAllowedToEditProperties())
        {
            InputField inputField = t.gameObject.aEx_GetOrAddComponent<InputField>();
            inputField.textComponent = t;
            inputField.onEndEdit.AddListener(text =>
            {
                if(text != proj.name)
                {
                    proj.name = text;
                    proj.setStatus(HoloStatus.TOUR_STATUS_INIT);
                }
            });

            inputField.text = t.text;
            topBar.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/25359",
                (go) =>
                {
                    inputField.Select();
                    inputField.ActivateInputField();
                }));
        }
    }

    /// <summary>
    /// The container status is saved before branching. With no slides, the user goes straight back
    /// to the project list. With camera use recorded, the project is marked pending upload and the
    /// access level is asked for first if none is set. Otherwise only USB mode reacts, by showing
    /// the manual camera connection screen.
    /// </summary>
    private void onUserClicksTourUploadIcon(SimpleUiScreen ui) {
        AnalyticsHelper.TrackScreenEvent("FloorplanManagerHud", "save", string.Empty, -1);
        saveUpdatedSlideContainerToJson();

        if(slideContainer.getSlides().isNullOrEmpty()) {
            ui.clearHistory();
            ProjectMainList.showProjectMainList(ui, new JobWalkMainListEvents());
        } else if(slideContainer.usingCam360) {
            proj.setStatus(HoloStatus.PENDING_UPLOAD);

            Action backToJobListAction = newBackToJobListAction(ui);

            if(StringExtensions.isNullOrEmpty(proj.accessLevel))
            {
                var accessLevelUi = new AccessLevelUI(proj, () => backToJobListAction());
                ui.show(accessLevelUi);
            }
            else
            {
                backToJobListAction();
            }
        } else {
            if(JobWalkSettings.getUsbModeEnabled()) {
                ui.show(new ManualConnectCamInfoUI());
            }
        }
    }

    private static GameObject setupPleaseWaitTextGO(SimpleUiFactory f)
    {
        GameObject pleaseWaitGO = f.newText("Loading sheet, please wait...");
        Text pleaseWaitText = pleaseWaitGO.GetComponent<Text>();
        pleaseWaitText.horizontalOverflow = HorizontalWrapMode.Overflow;
        pleaseWaitText.alignment = TextAnchor.MiddleCenter;
        pleaseWaitText.color = JWConstants.white;
        return pleaseWaitGO;
    }

    #region FOOTER
    /// <summary>
    /// While the camera connection is up, internet is treated as unavailable without checking.
    /// Otherwise the answer comes asynchronously from InternetConnectionHelper.
    /// </summary>
    private static Action newBackToJobListAction(SimpleUiScreen ui) {
        return () => {
            OscApi api = OscApi.instance(false);

            if(api != null && api.isConnectedToCamera()) {
                backToJobList(ui, false);
            } else {
                InternetConnectionHelper.hasInternet((inetAvailable) => backToJobList(ui, inetAvailable));
            }
        };
    }

    /// <summary>
    /// With no internet and info screens enabled, a step screen comes first and then calls
    /// showJobListUi. Otherwise the job list is shown directly.
    /// </summary>
    private static void backToJobList(SimpleUiScreen ui, bool inetAvailable) {
        if(!inetAvailable && JobWalkSettings.getInfoscreensEnabled()) {
            var infoUI = new StepDisconnectThetaWifi(showJobListUi);
            ui.show(infoUI);
        } else {
            showJobListUi(ui);
        }
    }

    private void setupFooter(SimpleUiScreen ui, SimpleUiFactory f, GameObject footer)
    {
        // One dropdown entry is made per floorplan slide, in container order. On the first
        // createUi, fpm is still null, so selectedEntry stays 0 and onEnable later corrects it
        // through switchDropDownEntry.
        f.initTransformStretchBottom(footer);

        var items = new List<Pair<Dropdown.OptionData, Action>>();
        int selectedEntry = 0;
        dropdownContr = new RemoteContr();

        var parentSlides = slideContainer.getFloorplanSlides();
        for (int i = 0; i < parentSlides.Count; i++)
        {
            Slide currentSlide = parentSlides[i];
            items.Add(newDropdownItemForSlide(ui, f, currentSlide));

            // select the current fp-slide dropdown element
            if (fpm != null && currentSlide == fpm.getCurrentFloorplan())
                selectedEntry = i;
        }
        // Each arrow switches sheets and then refreshes both arrows' interactable state, so the
        // arrows are disabled at the first and last sheet.
        footerBackButt = footer.aEx_addChild(f.newImage(
            "RenraVo/SimpleUi/Icons/white/back", 0.1f, (go) => 
            {
                switchToPreviousSlide(ui, f);
                activateFooterNavButts();
            }, -1f));
        footer.aEx_addChild(f.newDropdown(items, selectedEntry, dropdownContr, 0.6f));
        footerNextButt = footer.aEx_addChild(f.newImage(
            "RenraVo/SimpleUi/Icons/white/next", 0.1f, (go) => 
            {
                switchToNextFloorplanSlide(ui, f);
                activateFooterNavButts();
            }, -1f));
    }
    
    private void activateButton(GameObject buttonGO, bool activate)
    {
        Button footModeButton = buttonGO.GetComponent<Button>();
        footModeButton.interactable = activate;
    }

    private void activateFooterNavButts()
    {
        activateButton(footerNextButt, hasNextSheet());
        activateButton(footerBackButt, hasPreviousSheet());
    }

    /// <summary>
    /// Matches with Equals against the container's floorplan list; the dropdown is only moved when
    /// the slide is found.
    /// </summary>
    private void switchDropDownEntry(Slide pickFloorplan)
    {
        int floorplanIndex = slideContainer.getFloorplanSlides().FindIndex(x => x.Equals(pickFloorplan));

        if (dropdownContr != null && floorplanIndex > -1)
            dropdownContr.selectEntry(floorplanIndex);
        else
            Log.e("dropdownContr was null!");
    }

    /// <summary>
    /// getNextSlide returns null past the last sheet, which disables the next arrow;
    /// hasPreviousSheet does the same at the first sheet.
    /// </summary>
    private bool hasNextSheet()
    {
        return slideContainer.getFloorplanSlides().getNextSlide(fpm.getCurrentFloorplan()) != null;
    }

    private bool hasPreviousSheet()
    {
        return slideContainer.getFloorplanSlides().getPreviousSlide(fpm.getCurrentFloorplan()) != null;
    }

    private Pair<Dropdown.OptionData, Action> newDropdownItemForSlide(SimpleUiScreen ui, SimpleUiFactory f, Slide pickedFloorplanSlide)
    {
        return new Pair<Dropdown.OptionData, Action>(
            new Dropdown.OptionData(pickedFloorplanSlide.slideName),
            () =>{
                switchToFloorplan(ui, f, pickedFloorplanSlide);
                activateFooterNavButts();
            }
        );
    }

    /// <summary>
    /// The order matters: the dropdown is updated first, then OnDisable destroys the current image
    /// and shows the loading text, then the new sheet is loaded with a camera reset. This path
    /// always returns true.
    /// </summary>
    private bool switchToFloorplan(SimpleUiScreen ui, SimpleUiFactory f, Slide pickedFloorplanSlide)
    {
        switchDropDownEntry (pickedFloorplanSlide);
        OnDisable ();
        setupFloorplanManagerCallbacks(ui, f, pickedFloorplanSlide, true);
        return true;
    }

    /// <summary>
    /// At either end of the list, the previous-sheet and next-sheet moves only vibrate the device
    /// and return false, leaving the current sheet shown.
    /// </summary>
    private bool switchToNextFloorplanSlide(SimpleUiScreen ui, SimpleUiFactory f)
    {
        var nextSlide = slideContainer.getFloorplanSlides().getNextSlide(fpm.getCurrentFloorplan());

        if(nextSlide == null)
        {
            CommandDeviceVibrate.vibrateOnce();
            return false;
        }
        else
        {
            return switchToFloorplan(ui, f, nextSlide);
        }        
    }

    private bool switchToPreviousSlide(SimpleUiScreen ui, SimpleUiFactory f)
    {
        var previousSlide = slideContainer.getFloorplanSlides().getPreviousSlide(fpm.getCurrentFloorplan());

        if(previousSlide == null)
        {
            CommandDeviceVibrate.vibrateOnce();
            return false;
        }
        else
        {
            return switchToFloorplan(ui, f, previousSlide);
        }        
    }
    #endregion

    #region HDR
    /** Initialize hdrIcon if not done yet
     * if HDRMode is turned on replace hdr icon with hdr active icon
     */
    private void setupHDRIconImg(SimpleUiFactory f) {
        // If the HDR info screen was already shown, the icon sprite is updated now. Otherwise the
        // update is deferred to the info screen's callback, and that screen only opens while an
        // OSC session exists.
        if(JobWalkSettings.getHDRInfoscreenShown()) {
            replaceHdrIconImg(f);
        } else {
            setupHDRInfoScreen(f, () => {
                replaceHdrIconImg(f);
			});
        }
    }

    private void setupHDRInfoScreen(SimpleUiFactory f, Action OnInfoScreenShown) {
        if (!JobWalkSettings.getHDRInfoscreenShown()
            && OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null) {
            HDRInfoScreenUI.showHDRInfoScreen(OnInfoScreenShown);
        }
    }

    private void replaceHdrIconImg(SimpleUiFactory f) {
        // The icon is created lazily, with the on or off image depending on the HDR setting at
        // creation time. setupHDRIcon uses the same rule.
        if (hdrIcon == null) {
            hdrIcon = JobWalkSettings.getHDREnabled() ?
                f.newIcon("UcJobWalk/Icons/ic_hdr_on", null) :
                f.newIcon("UcJobWalk/Icons/ic_hdr_off", null);
        }
        IconHelper.replaceSpriteOnHDRIcon(hdrIcon);
    }

    private void setupHDRIcon(SimpleUiFactory f) {
        if (hdrIcon == null) {
            hdrIcon = JobWalkSettings.getHDREnabled() ?
                f.newIcon("UcJobWalk/Icons/ic_hdr_on", null) :
                f.newIcon("UcJobWalk/Icons/ic_hdr_off", null);
        }

        IconHelper.setupHDRIcon(f, hdrIcon);
    }
    #endregion

    private static void showJobListUi(SimpleUiScreen ui)
    {
        // History is cleared so going back does not return to the floorplan. Uploading only starts
        // for a logged-in user, once internet is available.
        ui.clearHistory();
        ProjectMainList.showProjectMainList(ui, new JobWalkMainListEvents());

        if (UserManager.Instance.isUserLoggedIn()) {
            TourSyncHelper.startUploadWhenInternetAvailableV2();
        }
    }

    #region SLIDES CREATION
    /// <summary>
    /// The new child is attached under the tapped waypoint and named after it, followed by its UTC
    /// creation date as abbreviated month, day and year in parentheses. It is saved even when no
    /// camera is connected, in which case only a toast appears. With a session, wpGO is passed on
    /// so the capture callback can mark the hotspot done.
    /// </summary>
    private void createNewTimetravelChildSlide(SimpleUiScreen ui, Slide parentWp,
                                               SpriteRenderer wpGO) {
        Slide existingGrandParent = parentWp.getParentSlide();
        Slide child = new Slide(slideContainer);
        
        child.setDefault360SlideAttributes();
        child.slideName = parentWp.slideName + " (" +
                            child.getTimeStampUtc().ToString("MMM. dd, yyyy") + ")";

        parentWp.addSlide(child);
        saveUpdatedSlideContainerToJson();

        if (OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null) {
            showLatestImageOfSlide(ui, child, fpm.getCurrentFloorplan(), wpGO);
        } else {
            Toast.show("Please connect 360° camera");
        }
    }

    private void saveUpdatedProjectToJson() {
        proj.updateJson();
    }

    private void saveUpdatedSlideContainerToJson() {
        slideContainer.updateStatus(proj);
    }
    #endregion

    #region WAYPOINT CLICKED
    /// <summary>
    /// Called when waypoint pressed while no timetravel mode is active
    /// </summary>
    private void onWaypointClickedNoTimetravel(SimpleUiScreen ui, SimpleUiFactory f, Slide selectedWp)
    {
        // An unmarked waypoint needs the camera: without an OSC session, the connect screen is
        // shown. With a session, it becomes a sphere marker under the container before being
        // shown. Marked waypoints open without checking the camera.
        if (selectedWp.hasNoMarker()) {
            if (is360CamNotYetConnectedViaOsc()) {
                showConnectTo360CamScreen(ui, f);
            } else {
                selectedWp.setSphereMarkerType();
                selectedWp.setParent(slideContainer);
                showLatestImageOfSlide(ui, selectedWp, fpm.getCurrentFloorplan());
            }
        } else {
            showLatestImageOfSlide(ui, selectedWp, fpm.getCurrentFloorplan());
        }
    }

    /// <summary>
    /// Called when waypoint pressed while timetravel mode active
    /// </summary>
    private void onWaypointClickedWhileTimetravelActive(SimpleUiScreen ui, SimpleUiFactory f, 
                                                        Slide selectedWp, SpriteRenderer wpGO) {
        // Every tap in this mode needs the camera. For example, with a 24-hour limit, a waypoint
        // 30 hours older than the start time gets a new child slide, while one 10 hours older
        // reopens its latest image.
        if(is360CamNotYetConnectedViaOsc()) {
            showConnectTo360CamScreen(ui, f);
        } else if (selectedWp.calcTimeDiffInHTo (fpm.timeTravelStartTime) > maxTimetravelIntervalInH) {
            createNewTimetravelChildSlide (ui, selectedWp, wpGO);
        } else {
            showLatestImageOfSlide (ui, selectedWp, fpm.getCurrentFloorplan());
        }
    }

    private void showConnectTo360CamScreen(SimpleUiScreen ui, SimpleUiFactory f) {
        SimpleUiScreen
            .getOrAddScreen("Connect Cam Info")
            .show(new ConnectCamInfoUIV2(camConnectInfoUi => { camConnectInfoUi.saveAndCloseScreen(); }));
    }

    private static bool is360CamNotYetConnectedViaOsc() {
        return OscApi.instance(false) == null || OscApi.instance(false).GetSession() == null;
    }
    #endregion
    /// <summary>
    /// Show latest image of slide. This could be a processing image too
    /// </summary>
    /// <param name="ui"></param>
    /// <param name="slideToShow">slide to show</param>
    /// <param name="currentFloorplanSlide">current floorplan slide where the slide was originally created</param>
    /// <param name="wpHotspot">wp hotspot to set image to "snapshot done" image</param>
    private void showLatestImageOfSlide(SimpleUiScreen ui, Slide slideToShow,
                                        Slide currentFloorplanSlide, SpriteRenderer wpHotspot = null)
    {
        // Checks run in order: an image still processing, then a non-360 slide, then a preview
        // that is enabled or existing photos (which open the sphere viewer), then a live session
        // (which takes a photo). If none applies, nothing happens.
        var latestSlide = slideToShow.getLatestSlideByTimestamp();

        if(isLatestImageCurrentlyProcessing(latestSlide)) {
            Toast.show("Processing image. Please wait, try again later...");
        } else if(!slideToShow.is360Slide()) {
            Toast.show("Selected location is not a 360 image");
        } else if(!JobWalkSettings.isPreviewDisabled() || latestSlide.hasOneOrMorePhotos()) {
            ui.show(new PhotoSphereUI(latestSlide, currentFloorplanSlide, slideContainer, proj));
        } else if(OscApi.instance(false) != null && OscApi.instance(false).GetSession() != null) {
            // After capture in time-travel mode, the hotspot switches to the done sprite only when
            // the slide is still within the interval.
            OscApiHelper.takePhotoOscV2(slideContainer, proj, latestSlide, true, () =>
            {
                if (isTimeTravelModeActive
                    && wpHotspot != null
                    && slideToShow.calcTimeDiffInHTo(fpm.timeTravelStartTime) < maxTimetravelIntervalInH)
                {
                    wpHotspot.sprite = hotspotDoneSprite;
                }
            });
        }
    }

    private static bool isLatestImageCurrentlyProcessing(Slide latestSlide) {
        // A local 360° photo whose file exists but is locked counts as still processing; a missing
        // photo or file counts as not processing.
        LocalMarkerV3Photo latest360Photo = latestSlide.markerV3.getLatestLocal360Photo();
        return latest360Photo != null && latest360Photo.localPhotoFile.isNotNullAndExists() &&
               latest360Photo.localPhotoFile.IsFileLocked();
    }

    #region SINGLETONS
    // haes to be static singleton to enable timetravel from job list
    public static GameObject getTimeTravelUiScreenSingleton() {
        // Looks up the singleton by name and returns null when none exists.
        GameObject go = Singleton.aEx_GetGOSingleton("TimetravelInfoScreen");

        if (go != null) {
            return go;
        }
        return null;
    }
    #endregion
}
