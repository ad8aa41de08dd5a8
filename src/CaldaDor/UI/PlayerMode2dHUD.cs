/*
 * Builds the 2D player HUD on a target object. It has a top bar with a logo, a left column of
 * toggle icons for a slide sidebar, a floorplan dropdown and a time-travel dropdown, and a footer
 * whose buttons depend on the platform. createUi wires all of this once and registers EventBus
 * listeners for "enteredNewSlide", "leftOldSlide" and "floorplanChanged", which rebuild or resync
 * the parts that depend on the Holobuilder's active slide. The sidebar's slide-to-row map is
 * filled while building; the listeners then add a highlight Image to the entered slide's row and
 * remove it from the left slide's row. Floorplans are shown through a viewer component on a
 * "Floorplan" child of the Holobuilder object, and the footer's compress icon is interactable only
 * while a floorplan is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.UI;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using static RenraVo.SimpleUi.UI.DropdownExt;
using RenraVo.SimpleUi.UI.Helper;
using UnityEngine;
using UnityEngine.UI;
using ObteTia;
using OptionData = UnityEngine.UI.Dropdown.OptionData;

namespace CaldaDor.UI
{
    /// <summary>
    /// The fields are filled by createUi and read later by the event handlers it registers, so they
    /// hold the live HUD pieces that slide changes must update.
    /// </summary>
    public class PlayerMode2dHUD : UiScreen
    {
        /// <summary>
        /// Supplies the active slide, the slide container and the slide-switching calls; the static
        /// helpers below use Holobuilder.instance instead.
        /// </summary>
        private readonly Holobuilder zenterio;

        /// <summary>
        /// Row hosting the time-travel toggle and dropdown; its children are destroyed and rebuilt
        /// on every entered slide.
        /// </summary>
        private GameObject TThorizontalBar;
        /// <summary>
        /// Controller used to select an entry in the top-bar slide dropdown from code; it is only
        /// set when that dropdown is created.
        /// </summary>
        private RemoteContr dropdownContrForSlide;
        /// <summary>
        /// Controller of the time-travel dropdown; a new one replaces it each time that dropdown is
        /// regenerated.
        /// </summary>
        private RemoteContr dropdownContrForTTSlide;
        /// <summary>
        /// Previous and next arrows exist only once the top-bar dropdown is built;
        /// updateVisibilityOfButtons checks them for null.
        /// </summary>
        private GameObject nextButton;
        private GameObject prevButton;

        /// <summary>
        /// Top row holding a placeholder and the logo; it is emptied and refilled when a floorplan
        /// change yields a non-empty slide list.
        /// </summary>
        private GameObject topBar;
        private Action OnBackButtonClicked;
        /// <summary>
        /// Maps each slide that has a highlightable sidebar row to that row: the children of a
        /// floorplan, or a floorplan without children. Rows of plain top-level slides are not
        /// entered here, so they never get a highlight.
        /// </summary>
        private Dictionary<Slide, GameObject> mapSlideButton;
        /// <summary>
        /// Panel wrapping the floorplan dropdown; it stays null when the container has no floorplan
        /// slides.
        /// </summary>
        private GameObject floorplanHorizontalDropDown;
        /// <summary>
        /// Footer compress icon; it is created on desktop only, so every use checks it for null
        /// first.
        /// </summary>
        private GameObject expandFloorplanIconFooter;

        public PlayerMode2dHUD(Holobuilder zenterio)
        {
            this.zenterio = zenterio;
        }

        /// <summary>
        /// Builds the HUD in order: top bar, then a stretched main row whose vertical column holds
        /// the toggle icons, then the event listeners, the footer and cancel handling. The sidebar
        /// is added to mainHorizontal before the column, so it sits to the column's left;
        /// mainHorizontal is added to target after the footer.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            topBar = target.aEx_addChild(f.newHorizontalPanel(8));

            setupTopbarChildren(f, zenterio.activeSlide);

            var mainHorizontal = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);

            // Disabling the size fitter keeps the row at the stretched size set below instead of
            // shrinking it to its content.
            mainHorizontal.aEx_GetOrAddComponent<ContentSizeFitter>().enabled = false;

            var hlgMain = mainHorizontal.GetComponent<HorizontalLayoutGroup>();
            hlgMain.childAlignment = TextAnchor.UpperCenter;

            f.initTransformStretchStretch(mainHorizontal);

            var verticalBar = f.newVerticalPanel(16);
            // Spacing at the top of the column, converted from pixels before being used as a size.
            verticalBar.aEx_addChild(f.newPlaceholder(2, DisplayMetricsExtensions.PixelToDp(25)));

            // Must run before the stereo button is built, because that button's handler hides the
            // returned sidebar.
            var sideBarGo = setupSideBarOverlay(f, verticalBar, mainHorizontal);

            var floorplanGo = verticalBar.aEx_addChild(f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter));
            // Leaves floorplanHorizontalDropDown null when there are no floorplan slides.
            setupFloorplanDropdown(f, floorplanGo);

            TThorizontalBar = verticalBar.aEx_addChild(f.newHorizontalPanel(0, 0,
                TextAnchor.MiddleCenter));
            setupTimeTravelDropdown(f, TThorizontalBar);

            // Highlights the sidebar row of the slide that is active at build time; later slide
            // changes are handled by the listeners.
            changeSidebarPanelColor(zenterio.activeSlide);

            // Registered after all panels exist, since the handlers rebuild the time-travel row
            // and hide the floorplan dropdown.
            addEventGoToSlideListener(f);
            addEventFloorplanChangedListener(f);
            addEventActiveSlideChangedListener(f);

            mainHorizontal.aEx_addChild(verticalBar);
            
            var footerNavigation = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);
            var hlg = footerNavigation.GetComponent<HorizontalLayoutGroup>();
            hlg.padding.left = 256;
            hlg.padding.right = 256;
            footerNavigation.AddComponent<Image>().color = ZenteRioColors.transparentBg;
            var iconSize = 0.1f;

            // The mono/stereo toggle is offered on mobile and in the editor only.
            if (SystemHelper.isMobile() || SystemHelper.isRunningInUnityEditor())
            {
                footerNavigation.aEx_addChild(f.newImage("CaldaDor/Icons/ic_mono_stereo", iconSize,
                    iconBtnHolder =>
                    {
                        // This local shadows the field inside the handler; the flying menu below
                        // is still read through this.zenterio.
                        var zenterio = Holobuilder.instance;
                        var stereoMode = !zenterio.stereoMode;
                        zenterio.stereoMode = stereoMode;

                        // Entering stereo tears down the floorplan viewer and hides the sidebar;
                        // leaving stereo does not reopen either of them.
                        if (stereoMode)
                        {
                            getOrAddFloorplanViewer().aEx_destroyGameObject();
                            sideBarGo.aEx_SetActive(false);
                        }

                        // The flat HUD row and the flying menu alternate: the row is active
                        // exactly when stereo is off, and the menu exactly when it is on.
                        mainHorizontal.aEx_SetActive(!stereoMode);
                        this.zenterio.getFlyingMenuContainer().aEx_SetActive(stereoMode);
                    }));
            }

            if (SystemHelper.isDesktop())
            {
                footerNavigation.aEx_addChild(newFullscreenButton(f, iconSize));

                // Starts disabled and becomes interactable when a floorplan is shown; a click
                // closes the floorplan and also hides the floorplan dropdown.
                expandFloorplanIconFooter = f.newImage(
                    "RenraVo/SimpleUi/Icons/white/ic_compress",
                    iconSize,
                    a =>
                    {
                        onFloorplanClosed();
                        floorplanHorizontalDropDown.aEx_SetActive(false);
                    });

                expandFloorplanIconFooter.GetComponent<Button>().interactable = false;

                footerNavigation.aEx_addChild(expandFloorplanIconFooter);
                footerNavigation.aEx_addChild(f.newImage(
                    "RenraVo/SimpleUi/Icons/white/toolbar/ic_zoom_in_white_48dp",
                    iconSize,
                    a =>
                    {
                        // The zoomable instance is fetched on every click rather than kept in a
                        // field.
                        var zoomable = ZoomableV2.instance(true);
                        zoomable.zoomIn();
                    }));
                footerNavigation.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/ic_zoom_out_white_48dp",
                    iconSize,
                    a =>
                    {
                        var zoomable = ZoomableV2.instance(true);
                        zoomable.zoomOut();
                    }));
                footerNavigation.aEx_addChild(newHelpTutorialPanelButton(f, iconSize));
            }

            f.initTransformStretchBottom(target.aEx_addChild(footerNavigation));

            target.aEx_addChild(mainHorizontal);

            // When the lifecycle listener's callback runs, a resize listener is enabled that
            // re-adds the canvas scaler to target on every screen change.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(() =>
            {
                var wr = target.aEx_GetOrAddComponent<WindowsResizeScreenListener>();
                wr.enabled = true;
                wr.OnScreenChanged = () =>
                {
                    SimpleUiFactory.addCanvasScaler(target);
                };
            });

            // Cancel handling: if fullscreen is on, the press only leaves fullscreen and returns
            // false. Otherwise, when the screen stack has a previous screen, the holo is closed
            // and true is returned. With neither, false is returned.
            target.aEx_GetOrAddComponent<OnCancelListener>().onCancel = () =>
            {
                if (Screen.fullScreen)
                {
                    Screen.fullScreen = false;
                    return false;
                }

                if (ui.hasPreviousScreen())
                {
                    zenterio.closeHolo();
                    return true;
                }

                return false;
            };
        }

        /// <summary>
        /// Ends floorplan display: it destroys the viewer's object, asks the Holobuilder to close
        /// the floorplan held by the wrapper, and disables the footer compress icon. The compress
        /// icon and the hiding of the floorplan dropdown both lead here.
        /// </summary>
        private void onFloorplanClosed()
        {
            getOrAddFloorplanViewer().aEx_destroyGameObject();
            zenterio.closeFloorplan(getFloorplanWrapper());
            if (expandFloorplanIconFooter != null)
            {
                expandFloorplanIconFooter.GetComponent<Button>().interactable = false;
            }
        }

        /// <summary>
        /// Question icon that opens a transparent overlay each time it is clicked. The overlay
        /// holds the hand-over instructions, the location of the projects directory and a button
        /// that opens that directory in an external app.
        /// </summary>
        private static GameObject newHelpTutorialPanelButton(SimpleUiFactory f, float iconHeight)
        {
            return f.newImage(
                "RenraVo/SimpleUi/Icons/white/toolbar/ic_question",
                iconHeight, a =>
                {
                    TransparentOverlay.showOverlay((sui, sf, starget) =>
                    {
                        // Only the background colour goes to the overlay's own factory; the texts
                        // and the button below come from the outer factory f.
                        sf.colorBg = ZenteRioColors.transparentBg;
                        var helpPanel = starget.GetComponent<VerticalLayoutGroup>();
                        helpPanel.setPadding(60);
                        helpPanel.spacing = 32f;

                        var text1 =
                            "You can hand over your downloaded project (e.g. on a USB flash drive) with or without the Holoviewer. If you only transfer the project please note that the recipient has to install the Holoviewer (either for Mac or Windows) to be able to view the project.";
                        var text2 =
                            "Your projects are located in the Projects subfolder.\n To hand over both the project and the HoloViewer transfer the entire folder named “HoloViewer” and make sure that your project is in the Projects subfolder.The recipient will be able to view all projects that are contained in this folder.";
                        starget.aEx_addChild(f.newText(text1));
                        starget.aEx_addChild(f.newText(text2));
                        var projectFolder = LoadProjectExtension.getProjectFolder(Holobuilder.instance.project);
                        // The projects folder is taken as the parent directory of the current
                        // project's folder.
                        var projectsFolder = projectFolder.parentDir;

                        starget.aEx_addChild(
                            f.newText("The Projects Folder is located at: " + projectsFolder)
                        );

                        starget.aEx_addChild(f.newButton("Open Projects Folder", b => { projectsFolder.openInExternalApp();}));
                    }, true, true, 200);
                });
        }

        private static GameObject newFullscreenButton(SimpleUiFactory f, float iconHeight)
        {
            return f.newImage(
                "RenraVo/SimpleUi/Icons/white/toolbar/ic_fullscreen",
                iconHeight, a =>
                {
                    // Flips the fullscreen state; cancel handling also leaves fullscreen before
                    // doing anything else.
                    Screen.fullScreen = !Screen.fullScreen;
                });
        }

        private GameObject setupSideBarOverlay(SimpleUiFactory f, GameObject verticalBar, GameObject mainHorizontal)
        {
            var horizontalPanelColorContainer = f.newHorizontalPanel(0, 0, TextAnchor.MiddleCenter);
            var horizontalRedContainer = getHorizontalPanelWithDefaultBg(f);
            // The sidebar goes into mainHorizontal, not into the vertical column, and starts
            // hidden until the list icon toggles it.
            var sideBarGo = mainHorizontal.aEx_addChild(newSideBarVerticalContainer(f));
            sideBarGo.aEx_SetActive(false);
            var newIcon = f.newIcon("RenraVo/SimpleUi/Icons/white/toolbar/ic_list_white", a =>
            {
                switchVisibility(sideBarGo);
            }, false);
            addYellowLine(f, newIcon);
            horizontalRedContainer.aEx_addChild(newIcon);
            horizontalPanelColorContainer.aEx_addChild(horizontalRedContainer);
            horizontalPanelColorContainer.aEx_addChild(f.newPlaceholder(2));
            verticalBar.aEx_addChild(horizontalPanelColorContainer);

            return sideBarGo;
        }

        /// <summary>
        /// Creates the scrollable slide list and fills mapSlideButton while doing so. The map is
        /// only created when absent, so a second build would add keys again, and Dictionary.Add
        /// throws on a duplicate key.
        /// </summary>
        private GameObject newSideBarVerticalContainer(SimpleUiFactory f)
        {
            if (mapSlideButton == null)
                mapSlideButton = new Dictionary<Slide, GameObject>();
            var verticalRedPanel = f.newVerticalPanel();
            var scrollWrapper = f.newScrollWrapper(verticalRedPanel);
            var rt = scrollWrapper.aEx_GetOrAddComponent<RectTransform>();
            rt.aEx_init(0.5f, 1f, 0, 0, 0, 1);
            scrollWrapper.aEx_GetOrAddComponent<Image>().color = f.colorBg;
            var layoutElem = scrollWrapper.aEx_GetOrAddComponent<LayoutElement>();
            // Flexible width and height let the sidebar take the remaining space inside
            // mainHorizontal.
            layoutElem.flexibleHeight = 1;
            layoutElem.flexibleWidth = 1;
            scrollWrapper.aEx_GetOrAddComponent<ContentSizeFitter>();
            verticalRedPanel.aEx_GetOrAddComponent<Image>().aEx_setColor(f.colorBg);
            // Floorplan slides become collapsible groups; every other top-level slide becomes a
            // single clickable row.
            foreach (var slide in zenterio.slideContainer.slides)
            {
                if (slide.isFloorplanSlide())
                    verticalRedPanel.aEx_addChild(newSlidePanelEntryForFloorplan(f, slide));
                else
                    verticalRedPanel.aEx_addChild(newSlidePanelEntryForSlide(f, slide));
            }

            return scrollWrapper;
        }

        /// <summary>
        /// Builds a collapsible group for a floorplan, with one clickable row per child slide, and
        /// registers those rows for highlighting.
        /// </summary>
        private GameObject newSlidePanelEntryForFloorplan(SimpleUiFactory f, Slide slide)
        {
            // The icon with an arrow marks a floorplan that has child slides.
            var iconName = slide.slideNodes.isNullOrEmpty()
                ? "CaldaDor/Icons/white/ic_tree_ui_sheet"
                : "CaldaDor/Icons/white/ic_tree_ui_sheet_arrow";
            var floorplanContainer = f.newVerticalCollapsePanel(slide.slideName, -1, 8, 0.12f, iconName, false);
            //set text accenct color
            floorplanContainer.aEx_GetChild(0).aEx_GetChild(0).GetComponent<Image>().color = f.colorAccent;

            setupPaddingAndSpacing(floorplanContainer);
            if (!slide.slideNodes.isNullOrEmpty())
            {
                for (int i = 0; i < slide.slideNodes.Count; i++)
                {
                    var fpChild = slide.slideNodes[i];
                    var slideContainer = f.newHorizontalPanel(TextAnchor.MiddleCenter);
                    slideContainer.aEx_addChild(f.newPlaceholder(0.05f));
                    // A child that has child slides of its own, meaning time-travel versions, gets
                    // the time-travel icon.
                    var iconPathForNormalScanType = fpChild.slideNodes.isNullOrEmpty() ? "CaldaDor/Icons/white/ic_tree_ui_scene" : "CaldaDor/Icons/white/ic_timetravel_white";
                    var textWithImage = f.newTextWithImage(iconPathForNormalScanType,
                        fpChild.slideName, 0.12f, TextAnchor.MiddleLeft, 8, 16);
                    textWithImage.GetComponentInChildren<Image>().color = f.colorAccent;
                    slideContainer.aEx_addChild(textWithImage);
                    f.setOnClick(slideContainer, a =>
                    {
                        // Switches to the slide that getSlideWithSimilarTimestamp picks from this
                        // child for the active slide's time, rather than to the child itself.
                        var slideWithCorrespondingTimestamp = fpChild.getSlideWithSimilarTimestamp(zenterio.activeSlide);
                        zenterio.switchToSlideX(slideWithCorrespondingTimestamp);
                    });
                    floorplanContainer.aEx_addChild(slideContainer);
                    // The row, not the whole group, is stored, so only that row is highlighted; a
                    // slide listed twice would make Add throw.
                    mapSlideButton.Add(fpChild, slideContainer);
                }
            }
            else //the floorplan is its own slide, no additional slides can be navigated to via sidebar
            {
                // With no children, the whole collapse panel is the row that gets highlighted.
                mapSlideButton.Add(slide, floorplanContainer);
            }

            return floorplanContainer;
        }

        /// <summary>
        /// Plain slide row: a click switches straight to that slide with no timestamp matching. The
        /// row is not added to mapSlideButton.
        /// </summary>
        private GameObject newSlidePanelEntryForSlide(SimpleUiFactory f, Slide slide)
        {
            var iconPathForNormalScanType = "CaldaDor/Icons/white/ic_tree_ui_scene";
            var newGo = f.newTextWithImage(iconPathForNormalScanType, slide.slideName, 0.12f, TextAnchor.MiddleLeft, 8, 16);
            newGo.GetComponentInChildren<Image>().color = f.colorAccent;
            f.setOnClick(newGo, a => { zenterio.switchToSlideX(slide); });
            var hlg = newGo.aEx_GetOrAddComponent<HorizontalLayoutGroup>();
            hlg.padding.left = 24;
            hlg.padding.right = 24;
            hlg.padding.top = 8;
            hlg.padding.bottom = 8;
            return newGo;
        }

        /// <summary>
        /// Underlines an icon with an accent-coloured bar stretched along its bottom edge, inset 5
        /// units left and right, 3 units high, with a bottom value of -1.
        /// </summary>
        private static void addYellowLine(SimpleUiFactory f, GameObject newIcon)
        {
            var go = newIcon.aEx_addChild(new GameObject("YellowLine"));
            go.aEx_GetOrAddComponent<Image>().color = f.colorAccent;
            var rt = f.initTransformStretchBottom(go);
            rt.aEx_setLeftRightTopBottom(5f, 5f, 0f, -1f).SetHeight(3);
        }

        /// <summary>
        /// Negative spacing pulls the collapse panel's children 16 units closer so its rows
        /// overlap; the padding frames the group.
        /// </summary>
        private static void setupPaddingAndSpacing(GameObject collapsePanel)
        {
            var vlg = collapsePanel.aEx_GetOrAddComponent<VerticalLayoutGroup>();
            vlg.spacing = -16;
            vlg.padding.left = 16;
            vlg.padding.right = 16;
            vlg.padding.top = 8;
            vlg.padding.bottom = 8;
        }

        /// <summary>
        /// Fills the top bar with a leading placeholder followed by the logo; the slide argument is
        /// not read.
        /// </summary>
        private void setupTopbarChildren(SimpleUiFactory f, Slide parentSlide)
        {
            topBar.aEx_addChild(f.newPlaceholder(1));

            addPremiumIcon(f);
        }

        /// <summary>
        /// Branded projects get a logo loaded through loadBrandingLogo, keyed by the first slide's
        /// sId cast to int, so at least one slide must exist. The logo is added in the callback and
        /// opens the branding website only when one is set. Unbranded projects get the default
        /// logo, which opens a fixed site.
        /// </summary>
        private void addPremiumIcon(SimpleUiFactory f)
        {
            var premium = zenterio.slideContainer.premium;
            if (premium != null && premium.branding != null && premium.branding.isBranded)
            {
                Holobuilder.instance.loadBrandingLogo(premium.branding, (int)zenterio.slideContainer.slides[0].sId,
                    branding =>
                    {
                        topBar.aEx_addChild(f.newImage(branding.path, 0.24f, a =>
                        {
                            if (!string.IsNullOrEmpty(premium.branding.brandingWebsiteUrl))
                            {
                                Application.OpenURL(premium.branding.brandingWebsiteUrl);
                            }
                        }, 32));
                    });
            }
            else
            {
                topBar.aEx_addChild(f.newImage("CaldaDor/Icons/ic_logo-horizontal-transparent-white",
                    0.24f, a => { Application.OpenURL("www.vendor.example");}, 32));
            }
        }

        private void addEventFloorplanChangedListener(SimpleUiFactory f)
        {
            // On a floorplan change the top bar is emptied and rebuilt only when the new slide
            // yields a non-empty slide list. The arrow state is refreshed in every non-null case.
            EventBus.AddEventListener<Slide>(this, "floorplanChanged", newSlide =>
            {
                if (newSlide == null)
                {
                    Log.e("Passed slide was null");
                    return;
                }

                var targetList = getSLideListForSlideDropdown(newSlide);
                if (!targetList.isNullOrEmpty())
                {
                    topBar.aEx_destroyAllChildren();
                    if (topBar != null) setupTopbarChildren(f, newSlide);
                }

                updateVisibilityOfButtons();
            });
        }

        private void addEventGoToSlideListener(SimpleUiFactory f)
        {
            // Runs on every slide entry. It disables the compress icon and hides the floorplan
            // dropdown without closing the viewer, then highlights the new sidebar row and
            // regenerates the time-travel controls for the slide that is now active.
            EventBus.AddEventListener<Slide>(this, "enteredNewSlide", newSlide =>
            {
                if (newSlide == null)
                {
                    Log.e("Passed slide was null");
                    return;
                }

                if (expandFloorplanIconFooter != null)
                {
                    expandFloorplanIconFooter.GetComponent<Button>().interactable = false;
                }

                floorplanHorizontalDropDown.aEx_SetActive(false);

                changeSidebarPanelColor(newSlide);

                // The row is destroyed and rebuilt rather than updated, which also replaces
                // dropdownContrForTTSlide.
                TThorizontalBar.aEx_destroyAllChildren();
                if (TThorizontalBar != null) setupTimeTravelDropdown(f, TThorizontalBar);

                // Syncs the top-bar dropdown only when it was built.
                if (dropdownContrForSlide != null) selectActiveSlideInDropdownUi();

                updateVisibilityOfButtons();
            });
        }

        private void addEventActiveSlideChangedListener(SimpleUiFactory f)
        {
            // Undoes changeSidebarPanelColor by removing the row's Image. The old slide is mapped
            // to its sidebar slide in the same way, so leaving a time-travel version clears its
            // scene's row.
            EventBus.AddEventListener<Slide>(this, "leftOldSlide", oldActiveSlide =>
            {
                if (mapSlideButton.isNullOrEmpty() || oldActiveSlide == null)
                    return;
                var oldSlideToReset = getSlideOfSidebar(oldActiveSlide);
                if (oldSlideToReset == null)
                    return;

                var panelForSlide = mapSlideButton.getValue(oldSlideToReset);
                if (panelForSlide != null)
                {
                    panelForSlide.aEx_RemoveComponent<Image>();
                }
            });
        }
        
        /// <summary>
        /// Highlights a row by getting or adding an Image with a fixed colour. It returns unchanged
        /// when the map is empty, when the slide resolves to no sidebar slide, or when that slide
        /// has no row.
        /// </summary>
        private void changeSidebarPanelColor(Slide slide)
        {
            if (mapSlideButton.isNullOrEmpty())
                return;
            var slideOfSidebar = getSlideOfSidebar(slide);
            if (slideOfSidebar == null)
                return;

            var panelForSlide = mapSlideButton.getValue(slideOfSidebar);
            if (panelForSlide != null)
            {
                panelForSlide.aEx_GetOrAddComponent<Image>().color =
                    ColorUtil.HexToColor("FFFFFF14");
            }
        }

        /// <summary>
        /// Resolves which slide owns the sidebar row: a direct child of a floorplan is its own row,
        /// and any other slide is represented by its parent. A time-travel version whose parent is
        /// a scene under a floorplan resolves to that scene. A top-level slide has no parent and
        /// resolves to null, so nothing is highlighted.
        /// </summary>
        private static Slide getSlideOfSidebar(Slide slide)
        {
            var parentSlide = slide.getParentSlide();
            var slideOfSidebar = parentSlide != null && parentSlide.isFloorplanSlide() ? slide : parentSlide;
            return slideOfSidebar;
        }

        /// <summary>
        /// Picks the scene whose versions are listed: the parent when the active slide is a
        /// time-travel child, else the active slide itself. Nothing is added when that scene has no
        /// child slides. The verticalBar parameter receives the time-travel row here.
        /// </summary>
        private void setupTimeTravelDropdown(SimpleUiFactory f, GameObject verticalBar)
        {
            Slide parentSlide = null;
            if (zenterio.activeSlide.isTimetravelChild())
            {
                parentSlide = zenterio.activeSlide.getParentSlide();
            }
            else
            {
                parentSlide = zenterio.activeSlide;
            }

            if (!parentSlide.slideNodes.isNullOrEmpty())
            {
                generateTimeTravelDropdown(f, verticalBar, parentSlide);
            }
        }

        private string getTimeAgoFromSlide(Slide TTSlide)
        {
            return TTSlide.getTimeStampUtc().timeAgoDualString();
        }

        /// <summary>
        /// Lists a scene together with all its versions in one dropdown. For example, a scene with
        /// two versions gives three entries, ordered as the reverse of sortByTimestamp; if the
        /// active slide is the second entry, the dropdown opens at index 1 and the caption shows
        /// its relative time. If the active slide is absent, the index stays -1 and the caption
        /// stays empty.
        /// </summary>
        private void generateTimeTravelDropdown(SimpleUiFactory f, GameObject verticalBar, Slide parentSlide)
        {
            var slideNodes = parentSlide.slideNodes.Copy();
            slideNodes.Add(parentSlide);
            slideNodes.sortByTimestamp();
            slideNodes.Reverse(); // normal order is the wrong way around

            var items = new List<Pair<OptionData, Action>>();
            dropdownContrForTTSlide = new RemoteContr();
            var indexOfActiveSlide = -1;
            var timeAgoAsString = string.Empty;
            for (int i = 0; i < slideNodes.Count; i++)
            {
                var TTSlide = slideNodes[i];
                // Items carry no extra action, so choosing one only switches to that version
                // through newDropdownItem.
                items.Add(newDropdownItem(TTSlide, getTimestampFromSlide(TTSlide)));
                if (TTSlide == zenterio.activeSlide)
                {
                    indexOfActiveSlide = i;
                    timeAgoAsString = getTimeAgoFromSlide(TTSlide);
                }
            }

            var horizontalTimeTravel = getHorizontalPanelWithDefaultBg(f);
            var vertical = f.newVerticalPanel();
            horizontalTimeTravel.aEx_addChild(vertical);
            vertical.aEx_addChild(f.newDropdown(items, indexOfActiveSlide,
                f.colorAccent, f.colorTextPrimary, dropdownContrForTTSlide, 0.4f));
            vertical.aEx_addChild(f.newTextCaption(timeAgoAsString, 18, TextAnchor.MiddleCenter, 1));
            // The dropdown starts hidden, and the time-travel icon toggles it.
            horizontalTimeTravel.aEx_SetActive(false);
            
            var horizontalRedContainer = getHorizontalPanelWithDefaultBg(f);
            var newIcon = f.newIcon("CaldaDor/Icons/white/ic_timetravel_white", 
                a =>
            {
                switchVisibility(horizontalTimeTravel);
            }, true);
            addYellowLine(f, newIcon);
            horizontalRedContainer.aEx_addChild(newIcon);
            verticalBar.aEx_addChild(horizontalRedContainer);
            verticalBar.aEx_addChild(horizontalTimeTravel);

            // The host is a horizontal panel, so its alignment is set only when a
            // HorizontalLayoutGroup is present.
            var hlg = verticalBar.GetComponent<HorizontalLayoutGroup>();
            if (hlg != null) hlg.childAlignment = TextAnchor.UpperCenter;
            verticalBar.aEx_addChild(f.newPlaceholder(2));
        }

        private string getTimestampFromSlide(Slide TTSlide)
        {
            // Dropdown label: the UTC timestamp converted to local time and formatted as
            // year/month/day and 24-hour hour:minute.
            return TTSlide.getTimeStampUtc().ToLocalTime().ToString("yyyy/MM/dd HH:mm");
        }

        /// <summary>
        /// Builds the layers toggle and the floorplan dropdown only when the container has
        /// floorplan slides; otherwise nothing is added and floorplanHorizontalDropDown stays null.
        /// </summary>
        private void setupFloorplanDropdown(SimpleUiFactory f, GameObject horizontalPanel)
        {
            var remoteContr = new RemoteContr();
            var items = new List<Pair<OptionData, Action>>();
            var activeSlideIndex = 0;
            var floorplanSlides = zenterio.slideContainer.getFloorplanSlides();
            if (!floorplanSlides.isNullOrEmpty())
            {
                activeSlideIndex = getSelectedFloorplanIdx(floorplanSlides);

                for (int i = 0; i < floorplanSlides.Count; i++)
                {
                    var floorplanSlide = floorplanSlides[i];
                    // Choosing a floorplan does not switch slides, because newDropdownItem skips
                    // floorplan slides; it only shows the floorplan in the viewer.
                    // expandFloorplanIconFooter is read when the item is chosen, so it finds the
                    // footer icon that is created after this method.
                    items.Add(newDropdownItem(floorplanSlide, floorplanSlide.slideName, () =>
                    {
                        activateFloorplanView(floorplanSlide, expandFloorplanIconFooter);
                    }));
                }

                // With no active floorplan, no entry is preselected.
                if (zenterio.getActiveFloorplanSlide() == null) activeSlideIndex = -1;

                floorplanHorizontalDropDown = getHorizontalPanelWithDefaultBg(f);
                var newDropdown = floorplanHorizontalDropDown.aEx_addChild(
                    f.newDropdown(items, activeSlideIndex, f.colorAccent, f.colorTextPrimary, remoteContr,
                        0.4f));
                floorplanHorizontalDropDown.aEx_SetActive(false);
                var horizontalRedContainer = getHorizontalPanelWithDefaultBg(f);
                // The toggle re-reads the floorplan list on each click. When the dropdown becomes
                // visible, it re-enables the viewer if the active floorplan is in the list, or
                // else shows the first floorplan. When the dropdown is hidden, the floorplan is
                // closed.
                var newIcon = f.newIcon("CaldaDor/Icons/ic_layers", a =>
                {
                    switchVisibility(floorplanHorizontalDropDown);
                    var currentFloorplanSlides = zenterio.slideContainer.getFloorplanSlides();
                    var selectedFloorplanIndex = getSelectedFloorplanIdx(currentFloorplanSlides);
                    
                    if (floorplanHorizontalDropDown.activeInHierarchy)
                    {
                        if (selectedFloorplanIndex >= 0)
                        {
                            getOrAddFloorplanViewer().setEnabled(true);
                            if (expandFloorplanIconFooter != null)
                            {
                                expandFloorplanIconFooter.GetComponent<Button>().interactable = true;
                            }
                        }
                        else if (!currentFloorplanSlides.isNullOrEmpty())
                        {
                            getOrAddFloorplanViewer().showFloorplan(currentFloorplanSlides[0]);
                            if (expandFloorplanIconFooter != null)
                            {
                                expandFloorplanIconFooter.GetComponent<Button>().interactable = true;
                            }
                        }
                    }
                    else
                    {
                        onFloorplanClosed();
                    }
                }, true);

                addYellowLine(f, newIcon);
                horizontalRedContainer.aEx_addChild(newIcon);
                horizontalPanel.aEx_addChild(horizontalRedContainer);
                horizontalPanel.aEx_addChild(floorplanHorizontalDropDown);
                horizontalPanel.aEx_addChild(f.newPlaceholder(2));
            }
        }

        /// <summary>
        /// The viewer lives on the shared wrapper child, so every caller reaches the same component
        /// while it exists.
        /// </summary>
        private static ALFloorplanViewer getOrAddFloorplanViewer()
        {
            return getFloorplanWrapper().aEx_GetOrAddComponent<ALFloorplanViewer>();
        }

        /// <summary>
        /// Gets the "Floorplan" child of the Holobuilder object, creating it when absent.
        /// </summary>
        private static GameObject getFloorplanWrapper()
        {
            return Holobuilder.instance.gameObject.aEx_GetOrAddChild("Floorplan");
        }

        /// <summary>
        /// Tears down whatever viewer is attached, gets or adds one again to show the chosen
        /// floorplan, and enables the footer icon if it exists.
        /// </summary>
        private static void activateFloorplanView(Slide floorplanSlide, GameObject footerIcon)
        {
            getOrAddFloorplanViewer().aEx_destroyGameObject();
            getOrAddFloorplanViewer().showFloorplan(floorplanSlide);
            if (footerIcon != null)
            {
                footerIcon.GetComponent<Button>().interactable = true;
            }
        }

        /// <summary>
        /// Returns the active floorplan's position in the list, or -1 when it is absent; if it
        /// occurs more than once, the last position wins. For example, [A, B, C] with B active
        /// gives 1.
        /// </summary>
        private int getSelectedFloorplanIdx(List<Slide> floorplanSlides)
        {
            var indexOfSelectedFloorplan = -1;
            for (int i = 0; i < floorplanSlides.Count; i++)
            {
                var f = floorplanSlides[i];
                if (f == zenterio.getActiveFloorplanSlide())
                {
                    indexOfSelectedFloorplan = i;
                }
            }

            return indexOfSelectedFloorplan;
        }

        /// <summary>
        /// Adds the previous arrow, the slide dropdown in a panel with no vertical padding, and the
        /// next arrow to the top bar in that order, then sets their state. Nothing is added for an
        /// empty list. Each arrow switches the slide first and then refreshes both arrows.
        /// </summary>
        private void setupTopBarDropdownForSlide(SimpleUiFactory f, Slide parentSlide)
        {
            var slideList = getSLideListForSlideDropdown(parentSlide);
            if (!slideList.isNullOrEmpty())
            {
                var prevButtonImage = f.newImageWithPrefferedWidth("CaldaDor/Icons/ic_scene_back", 0.1f, -1, a =>
                {
                    zenterio.switchToPreviousSlide();
                    updateVisibilityOfButtons();
                }, 48);
                prevButton = topBar.aEx_addChild(prevButtonImage);
                var horizontalPanel = getHorizontalPanelWithDefaultBg(f);
                var hlg = horizontalPanel.GetComponent<HorizontalLayoutGroup>();
                hlg.padding.top = 0;
                hlg.padding.bottom = 0;

                var topBarDropdownSlide = createTopBarDropdownForSlideGO(f, slideList);

                horizontalPanel.aEx_addChild(topBarDropdownSlide);
                topBar.aEx_addChild(horizontalPanel);

                var nextButtonImage = f.newImageWithPrefferedWidth("CaldaDor/Icons/ic_scene_next", 0.1f, -1, a =>
                {
                    zenterio.switchToNextSlide();
                    updateVisibilityOfButtons();
                }, 48);
                nextButton = topBar.aEx_addChild(nextButtonImage);

                updateVisibilityOfButtons();
            }
        }

        /// <summary>
        /// Preselects the entry matching the active slide, falling back to index 0 when it is
        /// absent, and stores a new controller for later selectEntry calls.
        /// </summary>
        private GameObject createTopBarDropdownForSlideGO(SimpleUiFactory f, List<Slide> slideList)
        {
            var activeSlideIndex = 0;
            var items = new List<Pair<OptionData, Action>>();
            for (int i = 0; i < slideList.Count; i++)
            {
                var TTSLide = slideList[i];
                items.Add(newDropdownItem(TTSLide, TTSLide.slideName));
                if (TTSLide == zenterio.activeSlide)
                {
                    activeSlideIndex = i;
                }
            }

            dropdownContrForSlide = new RemoteContr();
            var topBarDropdownSlide =
                f.newDropdown(items, activeSlideIndex, f.colorAccent, f.colorTextPrimary, dropdownContrForSlide,
                    0.4f);
            return topBarDropdownSlide;
        }

        /// <summary>
        /// Transparent background panel; fillCenter is turned on after the default button
        /// background is applied, so the image also fills its centre.
        /// </summary>
        private static GameObject getHorizontalPanelWithDefaultBg(SimpleUiFactory f)
        {
            var horizontal = f.newHorizontalPanel(TextAnchor.MiddleCenter);
            f.setBackgroundToNonFilledDefaultButtonBg(horizontal, ZenteRioColors.transparentBg);
            var image = horizontal.GetComponent<Image>();
            image.fillCenter = true;

            return horizontal;
        }

        /// <summary>
        /// For a child slide, returns its parent's child list, which includes the slide itself; for
        /// a root slide, returns every root slide of its container except floorplans.
        /// </summary>
        private List<Slide> getSLideListForSlideDropdown(Slide mainSlide)
        {
            var parentSlide = mainSlide.getParentSlide();

            List<Slide> targetList;
            if (parentSlide != null)
            {
                targetList = parentSlide.slideNodes;
            }
            else
            {
                //only scenes, a.k.a. only scans in sheets mode are in the root, the floorplan is a child with is also its own root
                //since this is a root node we need to filter the floorplans for the topbar dropdown
                targetList = mainSlide.parent.slides.Filter(x => !x.isFloorplanSlide()).ToList();
            }

            return targetList;
        }

        /// <summary>
        /// Syncs the dropdown selections to the active slide, and only when an active floorplan
        /// with child slides exists. The top-bar index is the scene's position among that
        /// floorplan's children; a miss or a missing controller is logged instead.
        /// </summary>
        private void selectActiveSlideInDropdownUi()
        {
            Slide parentSlide = zenterio.activeSlide;
            if (zenterio.activeSlide.isTimetravelChild())
            {
                parentSlide = zenterio.activeSlide.getParentSlide();
            }

            if (zenterio.getActiveFloorplanSlide() != null &&
                !zenterio.getActiveFloorplanSlide().slideNodes.isNullOrEmpty())
            {
                var slideIndex =
                    zenterio.getActiveFloorplanSlide().slideNodes.FindIndex(x => x.Equals(parentSlide));
                if (dropdownContrForSlide != null && slideIndex > -1)
                {
                    dropdownContrForSlide.selectEntry(slideIndex);
                }
                else
                {
                    Log.e("dropdownContr was null! idx:" + slideIndex);
                }

                if (zenterio.activeSlide.isTimetravelChild())
                {
                    // Builds a list with the scene first and its versions after it, then selects
                    // the active slide's position in it. For example, scene S with versions [V1,
                    // V2] and V2 active gives index 2.
                    var nodesForTTdropdown = new List<Slide> { parentSlide };
                    if (!parentSlide.slideNodes.isNullOrEmpty())
                        nodesForTTdropdown.AddRange(parentSlide.slideNodes);

                    var indexOfActiveSlide = nodesForTTdropdown.FindIndex(x => x.Equals(zenterio.activeSlide));
                    if (dropdownContrForTTSlide != null && indexOfActiveSlide > -1)
                    {
                        dropdownContrForTTSlide.selectEntry(indexOfActiveSlide);
                    }
                    else
                    {
                        Log.e("dropdownContr was null! idx:" + indexOfActiveSlide);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each arrow's interactable state from the Holobuilder: previous from
        /// hasPreviousSlide, next from hasNextSheet. Arrows that were never built are skipped.
        /// </summary>
        private void updateVisibilityOfButtons()
        {
            if (prevButton != null)
            {
                var prevButtonBtn = prevButton.GetComponent<Button>();
                prevButtonBtn.interactable = zenterio.hasPreviousSlide();
            }

            if (nextButton != null)
            {
                var nextButtonBtn = nextButton.GetComponent<Button>();
                if (nextButtonBtn != null) nextButtonBtn.interactable = zenterio.hasNextSheet();
            }
        }

        /// <summary>
        /// Toggles on activeInHierarchy, so an object hidden only because a parent is inactive is
        /// set active rather than hidden.
        /// </summary>
        private static void switchVisibility(GameObject target)
        {
            if (!target.activeInHierarchy)
            {
                target.aEx_SetActive(true);
            }
            else
            {
                target.aEx_SetActive(false);
            }
        }

        /// <summary>
        /// Pairs a label with its selection action. Non-floorplan slides are switched to through
        /// switchToSlideWithSimilarTimestampToCurrentSlide. Floorplan slides are never switched to,
        /// and only additionalAction runs for them, when one is given.
        /// </summary>
        private Pair<OptionData, Action> newDropdownItem(Slide slideToSwitchTo, string itemText,
            Action additionalAction = null)
        {
            return new Pair<OptionData, Action>(
                new OptionData(itemText),
                () =>
                {
                    if (!slideToSwitchTo.isFloorplanSlide())
                        zenterio.switchToSlideWithSimilarTimestampToCurrentSlide(slideToSwitchTo);
                    
                    additionalAction.InvokeIfNotNull();
                });
        }
    }
}
