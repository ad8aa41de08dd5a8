/*
 * Shows a slide's 360° photo full screen, or starts a capture from a 360 camera over OSC when the
 * slide has no photo, and lets the user rename, delete, retake, accept and link the scene to other
 * rooms. The constructor forces the frame rate to 24 and remembers the old value. createUi then
 * picks between showPhotosphere and triggerTakePhoto and builds either the new-waypoint or the
 * existing-waypoint header and overlays. Those builders fill the GameObject fields that later
 * actions toggle, such as changeToRetakeUi and the green retake button. Taps on the sphere go
 * through onSphereClicked to SelectRoomForLinkUi, which adds a goto node, updates the floorplan
 * north vector and renders the node with drag and delete handlers. Teardown runs through
 * onDisable, which cancels any pending OSC request, removes or queues processing for the slide,
 * and calls cleanUp to restore the frame rate and destroy the loaded sphere object.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GarroTra;
using ObteTia;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.UI.Helper;
using RenraVo.SimpleUi.Util;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using UcModelLoader;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using GalroLia.Osc;

namespace GalroLia
{
    /// <summary>
    /// Monoscreen that shows either an existing PhotoSphere or a slide without a photosphere. The purpose
    /// is to enable the user to make a new photosphere for the slide or to add a new link to the slide within
    /// the photosphere.
    /// </summary>
    public class PhotoSphereUI : UiScreen
    {
        private const int SPHERE_SIZE = 200;
        private const int SPHERE_SUBDIVISIONS = 4;
        private const float SPHERE_RADIUS = 1;
        private Slide currentSlide;
        private SlideContainer slideContainer;
        /// <summary>
        /// Frame rate in force before this screen opened. upgradeFrameRate saves it and cleanUp
        /// writes it back.
        /// </summary>
        private int currentTargetFrameRate;
        /// <summary>
        /// Click handlers for the accept, retake and header-retake icons. createUi assigns them
        /// before it builds the headers and button panel, because newIcon receives the delegate
        /// value at build time and would keep a null if they were assigned later.
        /// </summary>
        private UnityAction<GameObject> onRetakeFirstWaypointImage;
        private UnityAction<GameObject> onAcceptFirstWaypointImage;
        private UnityAction<GameObject> onRetakeIconInHeaderClicked;
        private GameObject infoTextGO;
        private GameObject buttonPanelGO;
        /// <summary>
        /// Cancel callback handed back by the current OSC photo request through its cancel-request
        /// callback. It stays null until a request reports one, and onCancelCurrentOscRequest only
        /// invokes it when it is set.
        /// </summary>
        private Action currentOscCancelCmd;
        private GameObject retakeIconInHeader;
        private GameObject retakeIconGreenGO;
        private GameObject headerPanelExistingWPGO;
        /// <summary>
        /// Static flag, so it is shared by every instance. DestroyPreviewSingletonGO destroys the
        /// sphere object only while it is true, and showLinkToOtherSlideUi clears it while the room
        /// picker is being shown.
        /// </summary>
        private static bool destroyPrewievOnDisable = true;
        /// <summary>
        /// Static, so the caption row built by the most recently created screen is the one that
        /// changeToRetakeUi and the green button toggle.
        /// </summary>
        private static GameObject retakeActionTextGO;
        private Image whiteImgBg;
        private GameObject defaultBackButtonRetakeToolbarGO;
        private GameObject hdrIcon;
        private GameObject northVec;
        private GameObject headerGO;
        private Project project;
        private Slide currentFloorplanSlide;
        private GameObject noSphereTextGO;
        /// <summary>
        /// User-value key set to true on each link suggestion object, so
        /// destroyAllExitingLinkSuggestions can find those objects among the sphere's children.
        /// </summary>
        private const string LINK_SUGGESTION_GO = "LinkSuggestionGo";
        /// <summary>
        /// Distance from the sphere centre at which link markers are placed. Both tapped positions
        /// and estimated suggestion positions are normalized and then scaled by it, so a direction
        /// (0,0,1) becomes (0,0,25).
        /// </summary>
        private const float LINK_DISTANCE = 25;
        private const float LINK_SCALE = 1;

        /// <summary>
        /// The frame rate is changed right away, so each instance has to reach cleanUp (through
        /// onDisable or deleteWaypointAndCloseUi) to put the previous rate back.
        /// </summary>
        public PhotoSphereUI(Slide slideToShow, Slide currentFloroplanSlide, SlideContainer tour, Project proj)
        {
            upgradeFrameRate();
            project = proj;
            currentSlide = slideToShow;
            slideContainer = tour;
            currentFloorplanSlide = currentFloroplanSlide;
        }


        /// <summary>
        /// Saves the current Application.targetFrameRate and then sets it to a fixed 24, whatever
        /// the previous value was.
        /// </summary>
        private void upgradeFrameRate()
        {
            currentTargetFrameRate = Application.targetFrameRate;
            Application.targetFrameRate = 24;
        }

        /// <summary>
        /// Marked Obsolete with error true, so any call from other code fails to compile. It hides
        /// the button panel and asks the OSC session for a picture. When bytes arrive, it saves
        /// them as the slide's JPEG and shows the sphere. An error code of "403" or
        /// "disabledCommand" shows a photo-mode warning; any other error shows a reconnect notice
        /// and retries.
        /// </summary>
        [Obsolete("use OsciApiHelper.takePhotoOscV2 instead", true)]
        private void takePhotoOsc(SimpleUiScreen ui, SimpleUiFactory f)
        {
            infoTextGO.aEx_SetActive(true);
            noSphereTextGO.aEx_SetActive(true);
            if (buttonPanelGO != null)
            {
                buttonPanelGO.gameObject.SetActive(false);
            }
            OscApi.instance().GetSession().takePicture(delegate(byte[] jpgBytes)
            {
                if (jpgBytes != null)
                {
                    var jpgFile = currentSlide.saveToJpg(jpgBytes, project.getProjectFolder());
                    slideContainer.updateStatus(project);
                    showPhotosphere(ui, f);
                }
            }, delegate(float progress) { }, delegate(OscApi.OscStatusError error)
            {
                // Both error branches first try to remove the slide from the holo, and they
                // refresh status only when that removal reports success.
                if (error.code == "403" || error.code == "disabledCommand")
                {
                    if (currentSlide.removeSlideFromHolo())
                    {
                        slideContainer.updateStatus(project);
                    }
                    
                    TransparentOverlay.showOverlay(delegate(SimpleUiScreen warningDialogUi, SimpleUiFactory tf, GameObject v)
                    {
                        v.aEx_addChild(f.newTextCaption("Please make sure your 360 camera is in photo mode",
                            JWConstants.white,
                            align: TextAnchor.MiddleCenter));
                        v.aEx_addChild(f.newButton("CANCEL", (a) =>
                        {
                            warningDialogUi.cancelAndCloseScreen();
                            onDisable();
                            ui.cancelAndCloseScreen();
                        }));

                    }, fullscreen: false, showBackButton: true, size: 200);
                }
                else
                {
                    if (currentSlide.removeSlideFromHolo())
                    {
                        slideContainer.updateStatus(project);
                    }

                    //no connection show warning toast...
                    TransparentOverlay.showOverlay(delegate(SimpleUiScreen warningDialogUi, SimpleUiFactory tf, GameObject v)
                    {
                        v.aEx_addChild(f.newTextCaption("WiFi connection lost! Trying to reconnect...",
                            JWConstants.white,
                            align: TextAnchor.MiddleCenter));
                        v.aEx_addChild(f.newButton("CANCEL", (a) =>
                        {
                            warningDialogUi.cancelAndCloseScreen();
                            onDisable();
                            ui.cancelAndCloseScreen();
                        }));

                        // Re-enables the OSC instance and waits for a session. On connect it
                        // closes the warning, shows the loading caption again, drops any
                        // half-loaded sphere and repeats the whole capture.
                        var osc = OscApi.instance(true);
                        osc.setEnabled(true);
                        osc.waitForConnection((session) =>
                        {
                            warningDialogUi.cancelAndCloseScreen();
                            showParentTextGO(true, infoTextGO);
                            DestroyPreviewSingletonGO();
                            takePhotoOsc(ui,f);
                        });

                    }, fullscreen: false, showBackButton: true, size: 200);
                }
            }, (cancelRequestCmd) => { currentOscCancelCmd = cancelRequestCmd; });
        }

        /// <summary>
        /// Loads the current slide as a sphere through a HoloConfig. Taps on the sphere are routed
        /// to onSphereClicked, and every node object the loader generates gets drag and
        /// delete-on-click handlers. If loading leaves no createdSlideObject, a toast is shown and
        /// the screen is cancelled.
        /// </summary>
        private void showPhotosphere(SimpleUiScreen ui, SimpleUiFactory f)
        {
            var hConf = new HoloConfig(new ModelLoader(), newDownloadQueue());
            hConf.show = true;
            hConf.onClickCommandOnSphere = delegate(PointerEventData data) { onSphereClicked(ui, f, data); };
            foreach (var node in currentSlide.nodes)
            {
                if (node.type.Equals("ModelGroup"))
                {
                    foreach (var insideNode in node.nodes)
                    {
                        // The delegate receives the node actually being created as n and builds
                        // the click and drag handlers for that n. Each generated object is
                        // therefore bound to its own node rather than to the loop variable.
                        hConf.onCreateCommandForNode = (n, file, go) => enableDraggingOfGeneratedNodeObject(n, addOnClickCommandToNode(n, f))(n, file, go);
                    }
                }
                else
                {
                    // Non-group nodes get the same per-node handler factory as the nodes inside a
                    // ModelGroup.
                    hConf.onCreateCommandForNode = (n, file, go) => enableDraggingOfGeneratedNodeObject(n, addOnClickCommandToNode(n, f))(n, file, go);
                }
                
            }
            

            currentSlide.loadSlide(hConf, project.getProjectFolder(), null);
            if (currentSlide.createdSlideObject != null)
            {
                currentSlide.createdSlideObject.SetActive(true);
                // The listener gets two callbacks. The first sets up the camera and reveals the
                // hidden controls once the sphere object is live. The second destroys the north
                // marker if one is held.
                currentSlide.createdSlideObject.aEx_GetOrAddComponent<LifecycleListener>().setup(
                    delegate
                    {
                        // Deferred to the next update of the sphere object. The no-sphere caption
                        // is enabled only when the slide then has neither slice objects nor any
                        // local photo.
                        MonoCommandFactory.execOnNextUpdate(currentSlide.createdSlideObject,
                            delegate
                            {
                                if (!currentSlide.hasSlicesGO() && !currentSlide.hasOneOrMoreLocalPhotos())
                                {
                                    showParentTextGO(true, noSphereTextGO);
                                }
                            });
                        // Hides the loading caption, then resets the camera and input, and then
                        // shows the accept/retake panel, the header retake icon and the back
                        // button. Each of these is null-checked because only some layouts create
                        // them.
                        showParentTextGO(false, infoTextGO);
                        setupCam();
                        
                        if (buttonPanelGO != null)
                        {
                            buttonPanelGO.SetActive(true);
                        }
                        if (retakeIconInHeader != null)
                        {
                            retakeIconInHeader.SetActive(true);
                        }

                        if (defaultBackButtonRetakeToolbarGO != null)
                        {
                            defaultBackButtonRetakeToolbarGO.SetActive(true);
                        }
                    },
                    delegate
                    {
                        if (northVec != null)
                            northVec.aEx_destroy();
                    });
                // Places the compass marker after a deferral, so it is built against the camera
                // pose that setupCam has just reset.
                MonoCommandFactory.execOnNextUpdate(currentSlide.createdSlideObject,
                    () =>
                    {
                        showNorthDirection(currentSlide.createdSlideObject);
                    }, 1, 1, 0f, null);
            }
            else
            {
                SimpleUi.UI.Toast.show("no sphere is found, will be closed now");
                ui.cancelAndCloseScreen();
            }
        }

        /// <summary>
        /// Builds a compass marker 5 units below the camera, takes the camera's rotation, and lays
        /// the image flat with a 90° turn about X. It is parented under the slide object, so
        /// destroying the sphere also removes the marker.
        /// </summary>
        private void showNorthDirection(GameObject currentSlideGO)
        {
            var northGameObject = new GameObject("north direction");
            var camGO = UserHead.mainCamera;
            northGameObject.transform.localPosition = camGO.transform.localPosition + new Vector3(0, -5, 0);
            northGameObject.transform.localRotation = camGO.transform.localRotation;
            var img = IO.loadAsset<Sprite>("CaldaDor/Icons/ic_compass_north");
            var compassGO = IO.newImage("compass", img, new Vector3(1, 1, 1), true);
            compassGO.transform.localRotation = Quaternion.Euler(90, 0, 0);
            compassGO.transform.localScale = new Vector3(1, 1, 1);
            northGameObject.aEx_addChild(compassGO);
            currentSlideGO.aEx_addChild(northGameObject);
        }

        /// <summary>
        /// Renders each node through showNodeInSphere. A null list does nothing.
        /// </summary>
        [Obsolete("Will be obsolete in the futre when the slide load logic will use the normal HoloLoader.cs")]
        private void showLinksInSphere(List<Node> nodes, SimpleUiFactory f)
        {
            if (nodes == null)
            {
                return;
            }
            foreach (var node in nodes)
            {
                showNodeInSphere(node, f);
            }
        }

        /// <summary>
        /// Applies the rotation stored in the slide's marker data to the loaded sphere object.
        /// </summary>
        private void loadSphereRotation()
        {
            currentSlide.createdSlideObject.transform.rotation = currentSlide.markerV3.getUnityRotation();
        }

        /// <summary>
        /// Puts the sphere back at the origin at scale 200. The negative X scale mirrors it along
        /// X.
        /// </summary>
        private void resetSpherePose(GameObject sphere)
        {
            sphere.transform.localScale = new Vector3(-200, 200, 200);
            sphere.transform.localPosition = new Vector3(0, 0, 0);
        }

        /// <summary>
        /// Precondition: One or no photospheres
        /// </summary>
        /// <param name="ui"></param>
        /// <param name="f"></param>
        /// <param name="target"></param>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            // Three cases. If the slide already has photos, the sphere is shown. If the preview is
            // enabled and an OSC session exists, a capture is started. Otherwise no content is
            // loaded and only the chrome below is built.
            if (currentSlide.hasOneOrMorePhotos())
            {
                showPhotosphere(ui, f);
            }
            else if (!JobWalkSettings.isPreviewDisabled() && OscApi.instance() != null && OscApi.instance().GetSession() != null)
            {
                triggerTakePhoto(ui, f);
            }
            // Retaking from the new-waypoint panel goes straight to the retake layout without
            // asking for confirmation.
            onRetakeFirstWaypointImage = delegate(GameObject a)
            {
                changeToRetakeUi();
            };

            // The header retake icon first asks for confirmation, because changeToRetakeUi deletes
            // the latest local photo.
            onRetakeIconInHeaderClicked = delegate(GameObject a)
            {
                DialogBoxOverlay.showOverlay(delegate(SimpleUiScreen db_ui, SimpleUiFactory db_f, GameObject db_target)
                {
                    db_target.aEx_addChild(
                        f.newTextCaption(
                            "The old image will be deleted if you choose to take a new picture. Do you really want to take a new 360° picture?",
                            20, TextAnchor.MiddleCenter));
                }, "RETAKE IMAGE", changeToRetakeUi, "CANCEL", null);
            };

            // Accept refreshes container status and closes the screen through the save path rather
            // than the cancel path.
            onAcceptFirstWaypointImage = delegate(GameObject a)
            {
                slideContainer.updateStatus(project);
                ui.saveAndCloseScreen();
            };

            // The layout follows the same photo check as above. A slide with photos gets the
            // existing-waypoint header with back button and rename; otherwise it gets the
            // translucent new-waypoint header and bottom button panel.
            if (!currentSlide.hasOneOrMorePhotos())
            {
                createUiNewWP(ui, f, target);
            }
            else
            {
                createUiExistingWP(ui, f, target);
            }
            // The link hint is shown only when the floorplan hotspots across the whole container
            // add up to exactly 2.
            if (isAllHotspotsSumTwo(slideContainer))
            {
                TransparentOverlay.showOverlay(showLinkInfoText, true);
            }
            // Only the second lifecycle callback is supplied. It routes teardown of the target
            // into onDisable, which cancels requests, cleans up the slide and restores the frame
            // rate.
            target.aEx_GetOrAddComponent<LifecycleListener>().setup(null, delegate
            {
                onDisable();
            });

            // A cancel of the screen refreshes container status and returns true to the listener.
            target.AddComponent<OnCancelListener>().onCancel = delegate
            {
                slideContainer.updateStatus(project);
                return true;
            };
        }

        /// <summary>
        /// Shows the loading caption, hides the accept/retake panel and hands the capture to
        /// OscApiHelper.takePhotoOscV2. On success the sphere is shown. On cancel the screen tears
        /// down and closes. On a retry-connect request the loading caption returns, any preview is
        /// dropped and this method runs again.
        /// </summary>
        private void triggerTakePhoto(SimpleUiScreen ui, SimpleUiFactory f)
        {
            infoTextGO.aEx_SetActive(true);
            noSphereTextGO.aEx_SetActive(true);
            if (buttonPanelGO != null)
            {
                buttonPanelGO.gameObject.SetActive(false);
            }
            
            var onSuccess = new Action(() => { showPhotosphere(ui, f); });
            var onCancel = new Action(() =>
            {
                onDisable();
                ui.cancelAndCloseScreen();
            });
            var onRetryConnecting = new Action(() =>
            {
                showParentTextGO(true, infoTextGO);
                DestroyPreviewSingletonGO();
                triggerTakePhoto(ui,f);
            });

            OscApiHelper.takePhotoOscV2(slideContainer,project, currentSlide, false
                , onSuccess
                , (cancelRequestCmd) => { currentOscCancelCmd = cancelRequestCmd; }
                , onCancel
                , onRetryConnecting);
        }

        /// <summary>
        /// Cancels any pending OSC request first. A slide that has no photo or is not a 360 slide
        /// is removed from the holo and status is refreshed. Otherwise, when background processing
        /// is enabled and the slide has local photos but not all slices, slicing tasks are queued
        /// and started. cleanUp runs in every case.
        /// </summary>
        private void onDisable()
        {
            onCancelCurrentOscRequest();
            if (!currentSlide.hasOneOrMorePhotos() || !currentSlide.is360Slide())
            {
                currentSlide.removeSlideFromHolo();
                slideContainer.updateStatus(project);
            }
            else
            {
                if (JobWalkSettings.getProcessingOnBgEnabled()
                    && !currentSlide.hasAllSlicesCreated() && currentSlide.hasOneOrMoreLocalPhotos())
                {
                    var queue = HoloUploadHelper.instance().getProcessingQueue();
                    currentSlide.markerV3.addSlicingTasksIfNeeded(queue);
                    // Status is refreshed each time the processing queue begins its next task, so
                    // the slide's state updates while slicing runs after the screen is gone.
                    queue.onStartingNextTask = delegate { 
                        slideContainer.updateStatus(project);
                    };
                    queue.start();
                }
            }
            cleanUp();
        }

        /// <summary>
        /// Walks the container and adds up hotspotsV2 counts of each Floorplan visited. Once the
        /// sum exceeds 2, the visitor returns false to the walker. Floorplans with 1 and 1 hotspots
        /// give true; 1 and 2 give 3 and false; a single floorplan with 2 gives true.
        /// </summary>
        private static bool isAllHotspotsSumTwo(SlideContainer self)
        {
            int sum = 0;
            VisitorSlideContainerWalker.visit(self, delegate(object e) {
                if (e is Floorplan && e != null && !((Floorplan)e).hotspotsV2.isNullOrEmpty()) {
                    sum += ((Floorplan)e).hotspotsV2.Count;
                }
                if (sum > 2) {
                    return false;
                }
                return true;
            });
            return sum == 2;
        }

        /// <summary>
        /// Deletes the latest local 360 photo and destroys the loaded sphere. It then swaps the
        /// chrome: back button, header retake icon and accept panel are hidden, and the opaque
        /// background, HDR icon, retake caption and green capture button are shown. Finally the
        /// header is made opaque.
        /// </summary>
        private void changeToRetakeUi()
        {
            currentSlide.removeLatestLocal360Photo();
            slideContainer.updateStatus(project);
            
            if (currentSlide.createdSlideObject != null)
            {
                currentSlide.createdSlideObject.aEx_destroy();
            }

            if (defaultBackButtonRetakeToolbarGO != null)
            {
                defaultBackButtonRetakeToolbarGO.SetActive(false);
            }
            if (retakeIconInHeader != null)
            {
                retakeIconInHeader.SetActive(false);
            }
            if (whiteImgBg != null)
            {
                whiteImgBg.enabled = true;
            }
            if (hdrIcon != null)
            {
                hdrIcon.SetActive(true);
            }
            if (retakeIconGreenGO != null)
            {
                retakeIconGreenGO.SetActive(true);
            }
            if (retakeActionTextGO != null)
            {
                retakeActionTextGO.SetActive(true);
            }
            if (buttonPanelGO != null)
            {
                buttonPanelGO.SetActive(false);
            }
            enableHeaderAlphaChannel(false);
        }

        /// <summary>
        /// Uses the toolbar colour. With enable true its alpha is replaced by the translucent
        /// value; with false the constant's own alpha is kept. Nothing happens until headerGO
        /// exists, and the header needs an Image component.
        /// </summary>
        private void enableHeaderAlphaChannel(bool enable)
        {
            if (headerGO != null)
            {
                var c = JWConstants.toolbar;
                if (enable)
                {
                    c.a = 0.43137255f;
                }
                var image = headerGO.GetComponent<Image>();
                image.color= c;
            }
        }

        /// <summary>
        /// Builds the large capture button in the accent colour and stores it in retakeIconGreenGO.
        /// Its click undoes changeToRetakeUi's overlay (translucent header, no background, caption
        /// and button hidden, HDR icon hidden), shows the loading caption and starts a new capture.
        /// Because whiteImgBg and retakeActionTextGO are used unguarded, addRetakeUIComponents must
        /// create them before the button can be clicked.
        /// </summary>
        private void addRetakeButtonGreen(SimpleUiScreen ui, SimpleUiFactory f, Color photosphereBg, GameObject verticalPanel, float imgSize)
        {
            var greenButt = f.newImage("UcJobWalk/Icons/white/ic_retakeImg_circle",
                    1,
                    (a) =>
                    {
                        enableHeaderAlphaChannel(true);
                        whiteImgBg.enabled = false;
                        retakeIconGreenGO.SetActive(false);
                        retakeActionTextGO.SetActive(false);
                        if (hdrIcon != null)
                        {
                            hdrIcon.SetActive(false);
                        }
                        showParentTextGO(true, infoTextGO);
                        triggerTakePhoto(ui, f);
                    },
                    imgSize
                );

            var img = greenButt.aEx_GetOrAddComponent<Image>();
            img.color = f.colorAccent;
            retakeIconGreenGO = verticalPanel.aEx_addChild(greenButt);
        }

        /// <summary>
        /// Asks whether to link to the suggested room. On Add Link it creates a goto node at the
        /// suggestion's position, renders it, removes the suggestion and records a floorplan north
        /// vector. Status is refreshed only when addFloorplanNorthVector returns true.
        /// </summary>
        private void showConfirmLinkSuggestionDialog(SimpleUiScreen ui, SimpleUiFactory f, GameObject dialogBox, Slide slideToLinkTo, GameObject go)
        {
            dialogBox.aEx_addChild(
                f.newTextCaption(
                    "Insert link to room " + slideToLinkTo.slideName + "?", 20,
                    TextAnchor.MiddleCenter));
            dialogBox.aEx_addChild(
                f.newCancelOkButtonsV2(ui, "Add Link", delegate {
                    showNodeInSphere(currentSlide.addGotoSlideActionObject(go.transform.localPosition, slideToLinkTo, project.getProjectFolder()), f);
                    go.aEx_destroy();
                    if (currentFloorplanSlide.floorplanDetails.addFloorplanNorthVector(
                        (calcFloorplanNorthVec(currentSlide, slideToLinkTo, go.transform.localPosition, currentFloorplanSlide)))) {
                        slideContainer.updateStatus(project);
                    }
                })
                );
        }

        /// <summary>
        /// Returns Vector2.zero when either slide has no position on the floorplan.
        /// </summary>
        private static Vector2 calcFloorplanNorthVec(Slide currentSlide, Slide linkedSlide, Vector3 pos3dOfLinkedSlideInCurrentSlide, Slide currentFloorplanSlide)
        {
            var linkedPosition = linkedSlide.getPositionOnFp(currentFloorplanSlide);
            var currentPosition = currentSlide.getPositionOnFp(currentFloorplanSlide);
            if (linkedPosition == null || currentPosition == null)
            {
                return Vector2.zero;
            }

            // The Vector2 cast keeps the x and y of the Vector3 and drops z. A difference of
            // (3,4,0) becomes (3,4).
            var pos2dFromCurrentToLinkedSlide = (Vector2) (linkedPosition - currentPosition).toVector3();
            // Inside the sphere the horizontal plane is x/z, so the link's x and z form its 2D
            // direction.
            var pos2dOfLinkedSlideInCurrentSlide = new Vector2(pos3dOfLinkedSlideInCurrentSlide.x,
                pos3dOfLinkedSlideInCurrentSlide.z);
            // Calculate the angle between where the link to the position is relative to north.
            var angle = pos2dOfLinkedSlideInCurrentSlide.AngleTo(Vector2.up);
            // Rotate where it points on the floorplan relative to the direction the link into the sphere withthe calculated angle.
            // This is now the north vector in the sphere that points in the correct direction relative to the floorplan.
            var northVec = pos2dFromCurrentToLinkedSlide.RotateClockwise(angle);
            return northVec;
        }


        #region ui for existing waypoints
        /// <summary>
        /// Builds the existing-waypoint layout: a translucent header with the slide name and back
        /// button, and a retake icon only when an OSC session exists. It also adds the hidden HDR
        /// icon and a delete button, a visible loading caption, a hidden no-sphere caption, and the
        /// hidden retake components.
        /// </summary>
        private void createUiExistingWP(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            var vert =
                target.aEx_addChild(f.newVerticalPanel());

            var actionBar = JWConstants.toolbar;
            actionBar.a = 0.43137255f;
            headerGO = f.newActionbar(currentSlide.slideName, actionBar, ui);
            setupHeaderTextProperties();

            defaultBackButtonRetakeToolbarGO = headerGO.aEx_addChild(f.newDefaultBackButton(ui), false, true);
            // Deferred by one update, so by the time it runs the retake, HDR and delete icons
            // added below are already in the header, and sibling index 2 is counted against the
            // finished child list.
            MonoCommandFactory.execOnNextUpdate(target,
                delegate { addInputTextOnHeader(headerGO, f, posInActionBar: 2, selectEditButtByDefault: false);});
            if (OscApi.instance() != null && OscApi.instance().GetSession() != null)
            {
                addRetakeIconInHeader(f, headerGO);    
            }
            
            setupHDRIcon(f, headerGO);
            addDeleteButtOnHeader(ui, f, headerGO);
            headerPanelExistingWPGO = vert.aEx_addChild(headerGO, false, true);

            addInfoTextGO(f, target);
            showParentTextGO(true, infoTextGO);

            addNoSphereGO(f,target);
            showParentTextGO(false, noSphereTextGO);

            addRetakeUIComponents(ui, f, target, vert);
        }

        /// <summary>
        /// Lets long slide names shrink down to 8 instead of overflowing, never growing past the
        /// caption's original font size.
        /// </summary>
        private void setupHeaderTextProperties()
        {
            var text = headerGO.GetComponentInChildren<Text>();
            text.resizeTextForBestFit = true;
            text.resizeTextMaxSize = text.fontSize;
            text.resizeTextMinSize = 8;
        }

        /// <summary>
        /// Picks the on or off HDR icon asset from the current setting and lets IconHelper
        /// configure it. It starts hidden; changeToRetakeUi shows it.
        /// </summary>
        private void setupHDRIcon(SimpleUiFactory f, GameObject header)
        {
            hdrIcon =
                    JobWalkSettings.getHDREnabled() ?
                        f.newIcon("UcJobWalk/Icons/ic_hdr_on", null, true)
                        :
                        f.newIcon("UcJobWalk/Icons/ic_hdr_off", null, true)
                ;

            header.aEx_addChild(hdrIcon);
            IconHelper.setupHDRIcon(f, hdrIcon);
            hdrIcon.SetActive(false);
        }

        /// <summary>
        /// Adds the retake caption, a 150-unit green capture button and a full-target background
        /// Image in the background colour. All three start hidden or disabled until
        /// changeToRetakeUi turns them on.
        /// </summary>
        private void addRetakeUIComponents(SimpleUiScreen ui, SimpleUiFactory f, GameObject target, GameObject verticalPanel)
        {
            addRetakeActionText(f, verticalPanel);
            var imgSize = 150f;
            addRetakeButtonGreen(ui, f, f.colorBg, verticalPanel, imgSize);
            whiteImgBg =
                target.AddComponent<Image>();
            whiteImgBg.color = f.colorBg;
            retakeIconGreenGO.SetActive(false);
            retakeActionTextGO.SetActive(false);
            whiteImgBg.enabled = false;
        }

        /// <summary>
        /// Static because it writes the static retakeActionTextGO. Spacers pad the caption above,
        /// below and on each side within its horizontal row.
        /// </summary>
        private static void addRetakeActionText(SimpleUiFactory f, GameObject target)
        {
            target.aEx_addChild(f.newPlaceholder(0.1f));
            retakeActionTextGO = target.aEx_addChild(
                       f.newHorizontalPanel(TextAnchor.MiddleCenter));
            retakeActionTextGO.aEx_addChild(f.newPlaceholder(0.2f));
            retakeActionTextGO.aEx_addChild(
                f.newTextCaption(
                    "Image deleted. Trigger your 360° camera by tapping the button below"
                    , 20, TextAnchor.MiddleLeft));
            retakeActionTextGO.aEx_addChild(f.newPlaceholder(0.1f));
            target.aEx_addChild(f.newPlaceholder(0.1f));
        }

        /// <summary>
        /// Uses onRetakeIconInHeaderClicked as it stands at this moment, so createUi must assign
        /// that handler first.
        /// </summary>
        private void addRetakeIconInHeader(SimpleUiFactory f, GameObject header)
        {
            retakeIconInHeader = header.aEx_addChild(
                    f.newIcon("UcJobWalk/Icons/retake", onRetakeIconInHeaderClicked));
        }
        #endregion

        #region ui for NEW waypoints

        /// <summary>
        /// Builds the new-waypoint layout. The accept/retake panel starts hidden and
        /// showPhotosphere reveals it once the sphere is live. No no-sphere caption is created
        /// here, so showParentTextGO calls for it return false and do nothing.
        /// </summary>
        private void createUiNewWP(SimpleUiScreen ui, SimpleUiFactory f, GameObject target)
        {
            headerGO = addHeaderNewWP(ui, f);
            var vert =
                target.aEx_addChild(f.newVerticalPanel());
            vert.aEx_addChild(headerGO, false, true);
            addButtonPanel(f, target);
            buttonPanelGO.SetActive(false);
            addInfoTextGO(f, target);
            showParentTextGO(true, infoTextGO);
            addRetakeUIComponents(ui, f, target, vert);
        }

        /// <summary>
        /// By default the header is translucent and the rename field is focused on the next update.
        /// Its edit icon goes to sibling index 1 and its icons are slightly smaller than in the
        /// existing-waypoint header.
        /// </summary>
        private GameObject addHeaderNewWP(SimpleUiScreen ui, SimpleUiFactory f,
            bool transparentHeader = true, bool selectEditButtByDefault = true)
        {
            var c = JWConstants.toolbar;
            if (transparentHeader)
            {
                c.a = 0.43137255f;
            }
            var actionBar = f.newActionbar(currentSlide.slideName, c, ui);
            addInputTextOnHeader(actionBar, f, posInActionBar: 1, iconSize: 0.1f, selectEditButtByDefault: selectEditButtByDefault);
            setupHDRIcon(f, actionBar);
            addDeleteButtOnHeader(ui, f, actionBar, 0.1f);
            return actionBar;
        }

        /// <summary>
        /// Lays out the retake and accept icons between equal spacers and stretches the panel along
        /// the bottom of the screen.
        /// </summary>
        private void addButtonPanel(SimpleUiFactory f, GameObject verticalGO)
        {
            buttonPanelGO = verticalGO.aEx_addChild(f.newHorizontalPanel(TextAnchor.MiddleCenter));
            buttonPanelGO.aEx_addChild(f.newPlaceholder(0.3f));
            var c = JWConstants.accentColor;
            c.a = 0.3529412f;
            buttonPanelGO.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/25364", onRetakeFirstWaypointImage));
            buttonPanelGO.aEx_addChild(f.newIcon("RenraVo/SimpleUi/Icons/white/25179", onAcceptFirstWaypointImage));
            buttonPanelGO.aEx_addChild(f.newPlaceholder(0.3f));
            f.initTransformStretchBottom(buttonPanelGO);
        }

        /// <summary>
        /// The spacer added before the caption is part of the target's layout, and the caption
        /// itself is stretched across the middle.
        /// </summary>
        private void addInfoTextGO(SimpleUiFactory f, GameObject target)
        {
            target.aEx_addChild(f.newPlaceholder(0.5f));
            infoTextGO = target.aEx_addChild(f.newTextCaption(
                "Loading 360° image, please wait...", JWConstants.white, 20, TextAnchor.MiddleCenter));
            f.initTransformStretchMiddle(infoTextGO);
        }

        private void addNoSphereGO(SimpleUiFactory f, GameObject target)
        {
            noSphereTextGO = target.aEx_addChild(f.newTextCaption(
                "Can't load 360° image. \nConnect to the internet and try again later...", JWConstants.white, 20, TextAnchor.MiddleCenter));
            f.initTransformStretchMiddle(noSphereTextGO);
        }

        /// <summary>
        /// The icon size defaults to 0.12; the new-waypoint header passes 0.1.
        /// </summary>
        private void addDeleteButtOnHeader(SimpleUiScreen ui, SimpleUiFactory f, GameObject header, float iconSize = 0.12f)
        {
            GameObject deleteButt = f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/can",
                iconSize,
                (a) =>
                {
                    OnDeleteButtClicked(ui, f);
                });
            f.addShadow(deleteButt);
            header.aEx_addChild(deleteButt);
        }

        /// <summary>
        /// Deletion of the whole scene happens only after the DELETE button of the confirmation
        /// dialog.
        /// </summary>
        private void OnDeleteButtClicked(SimpleUiScreen ui, SimpleUiFactory f)
        {
            DialogBoxOverlay.showOverlay(delegate(SimpleUiScreen dialogUi, SimpleUiFactory dialogF, GameObject dialogBox)
            {
                dialogBox.aEx_addChild(dialogF.newTextCaption(
                    "Do you want to delete this scene?", 20, TextAnchor.MiddleCenter));
            }, "DELETE", () => { deleteWaypointAndCloseUi(ui, true); }, "CANCEL", null);
        }

        /// <summary>
        /// Cancels any pending OSC request and, when asked, removes the slide, refreshing status on
        /// success and logging otherwise. It then runs cleanUp and closes through the save path.
        /// This route skips onDisable's own removal and processing logic.
        /// </summary>
        private void deleteWaypointAndCloseUi(SimpleUiScreen ui, bool deleteCurrentSlide= false)
        {
            onCancelCurrentOscRequest();
            if (deleteCurrentSlide)
            {
                if (currentSlide.removeSlideFromHolo())
                {
                    slideContainer.updateStatus(project);
                }
                else
                {
                    Log.e("Could not remove slide: " + currentSlide);
                }
            }
            cleanUp();
            ui.saveAndCloseScreen();
        }
        /// <summary>
        /// Reports progress 100 to the helper even when no cancel command has been registered, and
        /// then invokes the stored cancel command if there is one.
        /// </summary>
        private void onCancelCurrentOscRequest()
        {
            OscApiHelper.updateProgress(100);
            if(currentOscCancelCmd != null)
                currentOscCancelCmd();
        }

        /// <summary>
        /// Turns the header's title Text into an InputField. An edit that ends with a different
        /// name renames the slide and refreshes status; an unchanged name triggers nothing. An edit
        /// icon placed at posInActionBar focuses the field on click, and optionally on the next
        /// update.
        /// </summary>
        private void addInputTextOnHeader(GameObject header, SimpleUiFactory f, int posInActionBar,
            float iconSize = 0.12f, bool selectEditButtByDefault = true)
        {
            var text = header.GetComponentInChildren<Text>();
            var cn = text.gameObject;
            var inputField = cn.aEx_GetOrAddComponent<InputField>();
            inputField.textComponent = text;
            inputField.onEndEdit.AddListener((string text1) =>
            {
                if (text1 != currentSlide.slideName)
                {
                    currentSlide.slideName = text1;
                    slideContainer.updateStatus(project);
                }
            });
            // The field's text is seeded from the caption after the listener is attached.
            inputField.text = text.text;
            Action setFocusOnInputFieldCmd = () =>
            {
                inputField.Select();
                inputField.ActivateInputField();
            };
            GameObject editIcon = header.aEx_addChild(
                    f.newImage("RenraVo/SimpleUi/Icons/white/toolbar/25359",
                        iconSize,
                        (a) =>
                        {
                            setFocusOnInputFieldCmd();
                        })
                );
            f.addShadow(editIcon);
            editIcon.transform.SetSiblingIndex(posInActionBar);
            if (selectEditButtByDefault)
            {
                MonoCommandFactory.execOnNextUpdate(header, setFocusOnInputFieldCmd);
            }
        }

        /// <summary>
        /// Static content for the one-time hint overlay shown by createUi.
        /// </summary>
        private static void showLinkInfoText(SimpleUiScreen ui, SimpleUiFactory f, GameObject v)
        {
            v.aEx_addChild(
                f.newTextCaption("You can create links to other rooms", 20,
                    TextAnchor.MiddleCenter));
            v.aEx_addChild(f.newText(
                    "1. Tap the location in the image where your room leads to another room\n\n" +
                    "2. Choose the other room from the room list\n\n" +
                    "A link from your room to the other room will be automatically included in your room. " +
                    "You can link as many rooms as you want to by clicking on " +
                    "different locations in your image."));
        }

        /// <summary>
        /// Toggles only the enabled flag of the child Text named "Caption" and leaves the
        /// GameObject active. It returns false and does nothing when the object was never built.
        /// </summary>
        private bool showParentTextGO(bool enable, GameObject parentTextGO)
        {
            if (parentTextGO != null)
            {
                var caption = parentTextGO.aEx_getComponentInChildX<Text>("Caption");
                caption.enabled = enable;
                return true;
            }
            
            return false;
        }

        #endregion

        /// <summary>
        /// Destroys the sphere object (subject to the static flag) and restores the frame rate
        /// saved in the constructor.
        /// </summary>
        private void cleanUp()
        {
            DestroyPreviewSingletonGO();
            Application.targetFrameRate = currentTargetFrameRate;
        }

        /// <summary>
        /// Destroys the slide's loaded sphere only while the static flag is true, so the room
        /// picker opened from the sphere leaves it alive.
        /// </summary>
        [Obsolete("Dont use outside of PhotoSphereUI! lifecycle logic will be handled by the photosphereUi itself when created and destroyed")]
        public void DestroyPreviewSingletonGO()
        {
            if (destroyPrewievOnDisable && currentSlide.createdSlideObject != null)
            {
                currentSlide.createdSlideObject.aEx_destroy();
            }
        }

        /// <summary>
        /// Resets the camera to the origin with no rotation, enables zoom and resets it, and sets
        /// the field of view to the zoom maximum. Gyro follows the user setting, while touch
        /// rotation and the rotation fuser are always enabled, with the touch offset cleared.
        /// </summary>
        private void setupCam()
        {
            var mainC = UserHead.mainCamera;
            mainC.transform.localPosition = new Vector3(0, 0, 0);
            mainC.transform.localRotation = Quaternion.Euler(0, 0, 0);
            ZoomableV2.instance().setEnabled(true);
            ZoomableV2.instance().resetZoom();
            mainC.GetComponent<Camera>().fieldOfView = ZoomableV2.instance(false).maxFov;
            GyroControllerV3.instance().setEnabled(JobWalkSettings.getGyroModeEnabled());
            RotationByTouchV2.instance().setEnabled(true);
            RotationFuser.instance().setEnabled(true);
            RotationFuser.instance().resetTouchRotation();
        }

        /// <summary>
        /// Does nothing unless the floorplan offers at least one slide this one can link to. The
        /// tap is unprojected at depth 100/1.5 ≈ 66.67 and then rescaled to LINK_DISTANCE, so a hit
        /// at (0,0,66.67) becomes (0,0,25).
        /// </summary>
        private void onSphereClicked(SimpleUiScreen ui, SimpleUiFactory f, PointerEventData data)
        {
            var linkableSlides = currentFloorplanSlide.listOfLinkableSlidesV3(currentSlide);
            if (linkableSlides.Count >= 1)
            {
                var c = UserHead.mainCamera.GetComponent<Camera>();
                Vector3 v1 =
                    c.ScreenToWorldPoint(
                        new Vector3(data.position.x,
                            data.position.y, 100f/1.5f));
                v1 = v1.normalized*LINK_DISTANCE;
                showLinkToOtherSlideUi(ui,f,v1);
            }
        }

        /// <summary>
        /// Opens the room picker as a non-fullscreen screen with the flag cleared. When a room is
        /// chosen, a goto node is added at the tapped position, the floorplan north vector is
        /// updated (refreshing status only on true), and the node is rendered. The flag is set back
        /// once ui.show returns.
        /// </summary>
        private void showLinkToOtherSlideUi(SimpleUiScreen ui, SimpleUiFactory f,
            Vector3 posForLinkInCurrentSlide)
        {
            destroyPrewievOnDisable = false;
            ui.show(new SelectRoomForLinkUi(currentFloorplanSlide, currentSlide, (selectedTargetSlide => {

                var pittarg = currentSlide.addGotoSlideActionObject(posForLinkInCurrentSlide, selectedTargetSlide, project.getProjectFolder());
                if (currentFloorplanSlide.floorplanDetails.addFloorplanNorthVector(
                        (calcFloorplanNorthVec(currentSlide, selectedTargetSlide, posForLinkInCurrentSlide, currentFloorplanSlide)))
                    ) {
                    slideContainer.updateStatus(project);
                }
                showNodeInSphere(pittarg, f);
            })), fullscreen: false);
            destroyPrewievOnDisable = true;
        }

        /// <summary>
        /// Marked Obsolete with error true. It built a sprite link marker under the sphere that
        /// faces the camera, can be dragged at a fixed distance and, with a target slide, shows a
        /// delete snackbar on click.
        /// </summary>
        [Obsolete("use createNode", true)]
        private GameObject addLinkGo(Vector3 pos, Slide wp = null)
        {
            var linkGo = new GameObject("Link");
            var img = IO.loadAsset<Sprite>("UcJobWalk/Icons/ic_gotoSlide");
            var sr = linkGo.AddComponent<SpriteRenderer>();
            sr.sprite = img;
            sr.sortingOrder = 1;
            linkGo.transform.parent = currentSlide.createdSlideObject.transform;
            linkGo.transform.localPosition = pos;
            linkGo.transform.localScale = new Vector3(1, 1, 1);
            linkGo.aEx_GetOrAddComponent<LookAtCam>();
            linkGo.aEx_GetOrAddComponent<SphereCollider>();
            linkGo.aEx_GetOrAddComponent<DragableObjectNewEventSystem>().keepDistToCam = true;

            if (wp != null)
            {
                linkGo.aEx_GetOrAddComponent<OnClickCommand>().onClick = delegate(PointerEventData a)
                {
                    showUiOverlayForLink(linkGo, wp);
                };
            }

            return linkGo;
        }

        /// <summary>
        /// Renders one node under the sphere's "SlideContent" child, with drag and delete handlers
        /// bound to that node. A loaded sphere object with that child must exist.
        /// </summary>
        private void showNodeInSphere(Node nodeToAdd, SimpleUiFactory f)
        {
            var hConf = new HoloConfig(new ModelLoader(), newDownloadQueue());
            hConf.show = true;
            hConf.onCreateCommandForNode = enableDraggingOfGeneratedNodeObject(nodeToAdd, addOnClickCommandToNode(nodeToAdd, f));
            var slicesParent = currentSlide.createdSlideObject.aEx_GetChild("SlideContent");
            currentSlide.addSlideNode(nodeToAdd, hConf, slicesParent, project.getProjectFolder());
        }

        /// <summary>
        /// Each call builds a new queue on the shared download scheduler of HoloUploadHelper.
        /// </summary>
        private static TaskQueue<bool> newDownloadQueue()
        {
            return new TaskQueue<bool>(HoloUploadHelper.instance().getDownloadScheduler());
        }

        /// <summary>
        /// Returns an action that attaches an OnClickCommand to a node's object. A click asks for
        /// confirmation, and Delete destroys the object and removes the node from the slide in the
        /// container.
        /// </summary>
        private UnityAction<GameObject> addOnClickCommandToNode(Node nodeToAdd, SimpleUiFactory f)
        {
            return delegate(GameObject nodeGO)
            {
                nodeGO.gameObject.aEx_GetOrAddComponent<OnClickCommand>().onClick = delegate(PointerEventData a)
                {
                    DialogBoxOverlay.showOverlay(
                        delegate(SimpleUiScreen ui, SimpleUiFactory db_f, GameObject db_target)
                        {
                            db_target.aEx_addChild(db_f.newTextCaption(
                                "Do you want to delete this link? ", -1, TextAnchor.MiddleCenter));
                        }, "Delete",
                        () =>
                        {
                            nodeGO.aEx_destroy();
                            nodeToAdd.removeFromContainer(slideContainer, currentSlide);
                        }
                        , "Cancel"
                        );
                };
            };
        }

        /// <summary>
        /// The handlers go on the parent of the generated object. The collider radius is half the
        /// node's x scale, so scale 2 gives radius 1. The drag keeps its distance to the camera,
        /// and on drag end the new local position is written back into the node. The optional click
        /// setup then runs, and the returned UnityAction is null.
        /// </summary>
        private static Func<Node, FileX, GameObject, UnityAction> enableDraggingOfGeneratedNodeObject(Node nodeToadd, UnityAction<GameObject> nodeGO)
        {
            return delegate(Node n, FileX f, GameObject go)
            {
                var linkGo = go.aEx_GetParent();
                linkGo.aEx_GetOrAddComponent<SphereCollider>().radius = 0.5f * n.scale.x;
                var o = linkGo.aEx_GetOrAddComponent<DragableObjectNewEventSystem>();
                o.keepDistToCam = true;
                o.onDragEndAction = delegate
                {
                    n.SetUnityPosition(linkGo.transform.localPosition);
                };
                if (nodeGO != null)
                {
                    nodeGO(linkGo);
                }
                return null;
            };
        }

        /// <summary>
        /// Shows a snackbar naming the linked slide, with a delete action that destroys the link
        /// object and returns true.
        /// </summary>
        private static void showUiOverlayForLink(GameObject linkGo, Slide wp)
        {
            SnackBar.showDefaultSnackbar("Link to " + wp.slideName,
                "RenraVo/SimpleUi/Icons/white/toolbar/can", delegate
                {
                    linkGo.aEx_destroy();
                    return true;
                });
        }

        /// <summary>
        /// Clears earlier suggestions and then adds one at an estimated position for each floorplan
        /// slide the current slide may link to.
        /// </summary>
        private void showLinkSuggestions()
        {
            destroyAllExitingLinkSuggestions();

            foreach (var slideX in currentFloorplanSlide.slideNodes
                .Where(slideX =>
                {
                    return currentSlide.isAllowedToLinkToSlideX(slideX);
                }))
            {
                addLinkSuggestion(estimateLinkPosition(currentSlide, slideX), slideX);
            }
        }

        /// <summary>
        /// Matching children are collected into a list before any is destroyed, so the transform's
        /// child enumeration is not changed while it runs.
        /// </summary>
        private void destroyAllExitingLinkSuggestions()
        {
            var toDestroy = new List<Transform>();
            foreach (Transform child in currentSlide.createdSlideObject.transform)
            {
                if (child.gameObject.aEx_getUserValue<bool>(LINK_SUGGESTION_GO))
                {
                    toDestroy.Add(child);
                }
            }
            foreach (var c in toDestroy)
            {
                c.gameObject.aEx_destroy();
            }
        }

        /// <summary>
        /// Instantiates the suggestion prefab, tags it for later removal, labels it with the room
        /// name and places it at scale 0.1 under the sphere. A tap opens the confirmation dialog,
        /// which can turn the suggestion into a real link.
        /// </summary>
        private GameObject addLinkSuggestion(Vector3 pos, Slide wp)
        {
            var go = IO.loadPrefab("UcJobWalk/Prefabs/LinkSuggestion");
            go.aEx_setUserValue(LINK_SUGGESTION_GO, true);
            go.GetComponentInChildren<Text>().text = wp.slideName;
            go.transform.parent = currentSlide.createdSlideObject.transform;
            go.transform.localPosition = pos;
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            go.aEx_GetOrAddComponent<DragableObjectNewEventSystem>().keepDistToCam = true;
            go.aEx_GetOrAddComponent<PointerEventTrigger>().onClick.AddListener(delegate()
            {
                TransparentOverlay.showOverlay(delegate (SimpleUiScreen dialogUi, SimpleUiFactory dialogF, GameObject dialogBox)
                    {
                        showConfirmLinkSuggestionDialog(dialogUi, dialogF, dialogBox, wp, go);              
                    }, fullscreen: false);
            });
            return go;
        }

        /// <summary>
        /// Takes the normalized floorplan direction from the current slide to the other one and
        /// measures its angle from the stored floorplan north vector. Sphere "up" (0,1) is then
        /// rotated by that angle and mapped to x/z. A rotated vector of (0,1) becomes (0,0,1) and
        /// the result (0,0,25).
        /// </summary>
        private Vector3 estimateLinkPosition(Slide currentWp, Slide otherWp)
        {
            Vector2 vec = (Vector2) (otherWp.getPositionOnFp(currentFloorplanSlide) - currentWp.getPositionOnFp(currentFloorplanSlide)).toVector3();
            vec.Normalize();
            float angle = currentFloorplanSlide.floorplanDetails.getFloorplanNorthVector().AngleTo(vec);
            Vector2 vectorInSphere = Vector2.up.RotateClockwise(angle);
            Vector3 result = new Vector3(vectorInSphere.x, 0f, vectorInSphere.y).normalized;

            return result*LINK_DISTANCE;
        }
    }
}
