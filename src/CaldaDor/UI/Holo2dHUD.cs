/*
 * Builds a 2D heads-up display for a loaded holo: a top bar with exit, slide navigation, branding
 * or share, and a layer button, and a bottom bar with animation and network controls. The class is
 * marked obsolete with error set, so any use of it fails to compile. createUi relies on the
 * holobuilder field being assigned first, and it registers an enteredNewSlide listener that keeps
 * the dropdown selection and the layer button visibility in step with the active slide. The
 * network toggle and the host flag live in static fields, so they are shared by every instance.
 */
using System;
using System.Collections.Generic;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI;
using RenraVo.SimpleUi;
using ZentaFen;
using ZentaFen.Controller;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CyneZo;
using UnityEngine;
using UnityEngine.UI;

namespace CaldaDor.UI
{
    [Obsolete("use PlayerMode2dHUD instead", true)]
    public class Holo2dHUD : UiScreen
    {
        /// <summary>
        /// Must be assigned before createUi; slide lookup, navigation and closing all go through
        /// it.
        /// </summary>
        internal Holobuilder holobuilder;
        /// <summary>
        /// Static, so a change applies to every HUD built afterwards.
        /// </summary>
        public static bool showExitButton = true;
        public bool showModelGroupUiIcon = true;

        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            ui.lastScreenCanBeClosed = false;
            
            SlideContainer slideContainer = holobuilder.getHoloProject();
            // The dropdown entries come from the nodes of the first slide, not from the
            // container's own slide list.
            List<Slide> slideList = slideContainer.slides[0].slideNodes;
            // May be null; branding is used only when premium, its branding and isBranded are all
            // set.
            Premium premium = slideContainer.premium;

            GameObject topBar = target.aEx_addChild(f.newHorizontalPanel());

            if (showExitButton)
                topBar.aEx_addChild(f.newDefaultBackButton((GameObject a) => {
                    AnalyticsHelper.TrackScreenEvent("Holo2dHUD", "close holo", "");

                    ui.cancelAndCloseScreen();
                    holobuilder.closeHolo();
                }));
            topBar.aEx_addChild(f.newPlaceholder(0.3f));

            //Use a dropdown as a popup menu for navigating between various slides of the holobuilderHolo.
            DropdownExt.RemoteContr dropdownContr = new DropdownExt.RemoteContr();
            // Navigation appears only with two or more entries; with one or none there are no
            // arrows or dropdown, yet dropdownContr still exists for the slide listener below.
            if (!slideList.isNullOrEmpty() && slideList.Count > 1)
            {
                List<Pair<Dropdown.OptionData, Action>> pairList = new List<Pair<Dropdown.OptionData, Action>>();
                // Defaults to the first entry when the active slide is not in the list; with three
                // entries and the second one active, the dropdown opens on index 1.
                int indexOfSelectedSlide = 0;
                for (var i = 0; i < slideList.Count; i++)
                {
                    Slide slide = slideList[i];
                    pairList.Add(newDropdownItemForSlide(slide));
                    if (slide == holobuilder.activeSlide)
                        indexOfSelectedSlide = i;
                }
                topBar.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/back", scale:0.1f, imageClick: (GameObject a) => {
                    holobuilder.switchToPreviousSlide();
                }));
                topBar.aEx_addChild(f.newDropdown(pairList, indexOfSelectedSlide, dropdownContr));
                topBar.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/next", scale: 0.1f, imageClick: (GameObject a) => {
                    holobuilder.switchToNextSlide();
                }));
            }

            //animation bar UI
            GameObject bottomBar = target.aEx_addChild(f.newHorizontalPanel());
            // Stretches the bottom bar along the lower edge of the screen.
            f.initTransformStretchBottom(bottomBar);
            // Animation controls need both the settings flag and at least one animation in the
            // container.
            if (HoloSettings.getShowPauseButtons() && slideContainer.hasAnimations())
            {
                addAnimationControllingUi(f, bottomBar);
            }

            bottomBar.aEx_addChild(f.newPlaceholder(0.5f));
            
            if (HoloSettings.getShowNetwork())
            {
                //configure network logic
                addNetworkLogic(f, bottomBar);


            }

            if (premium != null && premium.branding != null && premium.branding.isBranded)
            {
                topBar.aEx_addChild(f.newPlaceholder(0.2f));
                // The logo loads asynchronously, so it is appended to the top bar after everything
                // added by then; the first slide's sId is cast to int for the request.
                Holobuilder.instance.loadBrandingLogo(premium.branding, (int) (slideContainer.slides[0].sId), (FileX branding) => {
                    topBar.aEx_addChild(f.newImage(branding.path, 0.5f, (GameObject a) => {
                        // The logo opens the branding website only when a URL is set.
                        if (!String.IsNullOrEmpty(premium.branding.brandingWebsiteUrl))
                        {
                            Application.OpenURL(premium.branding.brandingWebsiteUrl);
                        }
                    }));
                });
            }
            else
            {
                topBar.aEx_addChild(f.newPlaceholder(0.3f));
                topBar.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/social24", 0.1f, (GameObject a) => {
                    ShareHelper.shareUrl(holobuilder.project.getShareUrlForHolo(), "HoloBuilder.com - " + holobuilder.project.name, "Share..");
                }));
            }

            //configure model group ui
            GameObject modelGroupUiButton = f.newImage("RenraVo/SimpleUi/Icons/white/menu33", 0.1f, (GameObject a) => {
                showModelGroupUi(ui);
            });
            // The button is created whether or not it is shown, so the visibility calls below and
            // in the slide listener always have an object to toggle.
            if (showModelGroupUiIcon)
                topBar.aEx_addChild(modelGroupUiButton);
            setVisibilityOfModelGroupUiButtonBasedOnSlide(modelGroupUiButton, holobuilder.activeSlide);

            //update dropdown contr on slideChanged event
            EventBus.AddEventListener<Slide>(this, "enteredNewSlide", (Slide newSlide) => {
                // A null slide is logged and ignored, leaving the dropdown and the layer button as
                // they were.
                if (newSlide == null)
                {
                    Log.e("Passed slide was null", null);
                    return;
                }
                Debug.Log("Slide EVENT_GOTOSLIDE : " + newSlide.slideName);

                if (dropdownContr != null)
                    dropdownContr.selectEntry(holobuilder.slideContainer.getSlideIndexFor(newSlide));
                else
                    Debug.LogError("dropdownContr was null!");

                setVisibilityOfModelGroupUiButtonBasedOnSlide(modelGroupUiButton, newSlide);
            });
        }

        /// <summary>
        /// The outer buttons step the animation time scale by 0.1 per click, down or up; the middle
        /// one toggles playback.
        /// </summary>
        private static void addAnimationControllingUi(SimpleUiFactory f, GameObject parentUi)
        {
            parentUi.aEx_addChild(f.newImage("CaldaDor/Icons/slower", 0.1f, (GameObject a) => {
                HoloAnimation.changeAnimationTimeScaleBy(-0.1f);
            }));
            parentUi.aEx_addChild(f.newImage("CaldaDor/Icons/pause", 0.1f, (GameObject a) => {
                HoloAnimation.setAnimationOnOff();
            }));
            parentUi.aEx_addChild(f.newImage("CaldaDor/Icons/faster", 0.1f, (GameObject a) => {
                HoloAnimation.changeAnimationTimeScaleBy(0.1f);
            }));
        }

        /// <summary>
        /// Static, so the host toggle and the host state are shared across instances and persist
        /// when the HUD is rebuilt.
        /// </summary>
        private static GameObject buttonSwitchToHostMode;
        private static Boolean isHost = false;
        private void addNetworkLogic(SimpleUiFactory f, GameObject parentUi)
        {
            //button: switch to ConnectionMode
            buttonSwitchToHostMode = f.newImageSwitch("CaldaDor/Icons/network", true, Color.white, Color.green, 0.1f, f.defaultElementHeight, (bool state) =>
            {
                Debug.Log("Button clicked: Host");
                // False means become host: stop discovery and client, recreate the network
                // instance as host, and return false. True while hosting reverts to client: stop
                // discovery and server, recreate as client, and return true. True while not
                // hosting changes nothing and returns false.
                if (state == false)
                {
                    Debug.Log("1");
                    HolobuilderNetworkFactory.stopDiscovery();
                    HolobuilderNetworkFactory.stopClient();
                    HolobuilderNetworkFactory.deleteInstance();

                    HolobuilderNetworkFactory.isHost = true;
                    HolobuilderNetworkFactory.instance(true);
                    isHost = true;
                    return false;
                }
                else
                {
                    Debug.Log("2");
                    if (isHost == true)
                    {
                        Debug.Log("3");
                        isHost = false;
                        HolobuilderNetworkFactory.stopDiscovery();
                        HolobuilderNetworkFactory.stopServer();
                        HolobuilderNetworkFactory.deleteInstance();

                        HolobuilderNetworkFactory.isHost = false;
                        HolobuilderNetworkFactory.instance(true);
                        return true;
                    }
                }
                return false;
            }, (imageSwitchRemote) => { /*do nothing, because the button will always remain as set by the stateChange function above */ });

            // When instance(false) returns null, the host toggle starts hidden and a connection
            // button is added; clicking it calls instance(true), hides itself and shows the
            // toggle.
            if (HolobuilderNetworkFactory.instance(false) == null)
            {
                buttonSwitchToHostMode.SetActive(false);

                //button: switch to NetworkMode and Host
                parentUi.aEx_addChild(f.newImage("CaldaDor/Icons/connection", 0.1f, (GameObject buttonStartNetworkMode) =>
                {
                    HolobuilderNetworkFactory.instance(true);
                    buttonStartNetworkMode.SetActive(false);
                    buttonSwitchToHostMode.SetActive(true);
                }));
            }
            buttonSwitchToHostMode.name = "networkingUiButtonHost";

            parentUi.aEx_addChild(buttonSwitchToHostMode);


            // The host toggle is hidden while a connection is up and shown again when it is lost.
            EventBus.AddEventListener(this, "onConnectionEstablished", () => { buttonSwitchToHostMode.SetActive(false); });
            EventBus.AddEventListener(this, "onConnectionLost", () => { buttonSwitchToHostMode.SetActive(true); });
        }

        /// <summary>
        /// Pairs the slide name shown in the dropdown with the action that switches to that slide.
        /// </summary>
        private Pair<Dropdown.OptionData, Action> newDropdownItemForSlide(Slide slide)
        {
            return new Pair<Dropdown.OptionData, Action>
            (
                new Dropdown.OptionData(slide.slideName),
                () =>
                {
                    holobuilder.switchToSlideX(slide);
                }
            );
        }

        private void showModelGroupUi(SimpleUiScreen ui1)
        {
            ui1.show((SimpleUiScreen ui, SimpleUiFactory f, GameObject target) =>
            {
                GameObject container = f.newDefaultDialogBox(target, 8, 16);
                GameObject actionbar = container.aEx_addChild(f.newActionbar(ui, "Layers"));

                Slide activeSlide = holobuilder.activeSlide;
                //enable multi select for layers
                holobuilder.activeSlide.allowOnlyOneActiveLayer = false;

                // Only the outer group nodes of the slide that is active when the dialog opens get
                // a checkbox; multi-select is switched on before they are built, and with no
                // groups the dialog holds just the action bar and Apply.
                List<Node> outerGroupNodes = activeSlide.getOuterGroupNodes();

                foreach (Node s in outerGroupNodes)
                {
                    container.aEx_addChild(newCheckboxUiForModelGroup(f, s, activeSlide));
                }
                container.aEx_addChild(f.newCloseButton(ui, "Apply"));
            });
        }

        private static GameObject newCheckboxUiForModelGroup(SimpleUiFactory f, Node targetGroup, Slide activeSlide)
        {
            // Each checkbox starts at the group's current visibility and applies a change
            // immediately through switchActiveGroupTo; returning true accepts the new value.
            return f.newCheckbox(targetGroup.displayName, targetGroup.getGroupVisibility(), (bool newValue) => {
                activeSlide.switchActiveGroupTo(targetGroup, layerEnabled: newValue);
                return true;
            });
        }

        private void setVisibilityOfModelGroupUiButtonBasedOnSlide(GameObject groupUiButton, Slide s)
        {
            // The button is shown only when the slide has at least one outer group node.
            bool hasGroups = s.getOuterGroupNodes().Count > 0;
            Debug.Log("setVisibilityOfGroupUiButton for slide " + s.slideName + " (hasModelGroups=" + hasGroups + ")");
            groupUiButton.SetActive(hasGroups);
        }
    }
}
