/*
 * Builds a screen that offers several sources for a sheet image: a camera photo, a local file
 * browser, Google Drive, Dropbox or a bundled grid image. Each choice either adds the image to the
 * project itself and moves on to the camera-connection info screen, or hands project and
 * slideContainer to another screen that finishes the job. Both fields start null for a new project
 * and are filled through TourManager.newProject's out parameters when the first sheet is added, so
 * later sheets are appended with addAdditionalSheet instead. While the screen is alive it also
 * listens for "OnChooseFloorplan" events carrying a file path, which go through the same extension
 * check and preview as a picked file.
 */
using System;
using System.Linq;
using CyneZo;
using UnityEngine;
using JalmeRia;
using GarroTra;
using ZentaFen;
using SimpleUi;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using RenraVo.SimpleUi.UI.ListUi;
using RenraVo.SimpleUi.Controls;
using CaldaDor;
using CaldaDor.UI;
using CaldaDor.DataModel;
namespace GalroLia {
    public class ChooseFloorplanUI : UiScreen {
        /// <summary>
        /// Fixed at construction: true when no user is logged in or the user allows several
        /// floorplans for the project. It is passed to the file browser, Drive and Dropbox screens
        /// to allow or forbid picking several files.
        /// </summary>
        private bool allowMultiSheets;
        private const bool ENABLE_GOOGLE_DRIVE = true;
        private SimpleUiScreen ui;
        /// <summary>
        /// Null until the first sheet is added; floorplanImageToProject and the multi-file import
        /// assign it together with slideContainer, so later additions land in the same project.
        /// </summary>
        private Project project;
        private SlideContainer slideContainer;
        private static string pickedFloorplanName;
        private static FileX fileToShow;
        private static GameObject pleaseWaitTextGO;
        private static UnityEngine.Events.UnityAction<GameObject> onRotateImgPreview;
        private static GameObject onRotateIcon;
        private static Texture2D floorplanToShowTexture;
        private const float IMAGE_SPACING = 0.01f;

        /// <summary>
        /// Used when no project exists yet, so multiFloorplanAllowed is asked with a null project.
        /// </summary>
        public ChooseFloorplanUI() {
            project = null;
            slideContainer = null;
            HoloUser loggedInUser = UserManager.Instance.loggedInUser;
            if (loggedInUser == null || loggedInUser.multiFloorplanAllowed(project)) {
                allowMultiSheets = true;
            } else {
                allowMultiSheets = false;
            }
        }

        /// <summary>
        /// Used when sheets are being added to an existing project and its slide container.
        /// </summary>
        public ChooseFloorplanUI(Project holo, SlideContainer slideContainer) {
            project = holo;
            this.slideContainer = slideContainer;
            HoloUser loggedInUser = UserManager.Instance.loggedInUser;
            if (loggedInUser == null || loggedInUser.multiFloorplanAllowed(project)) {
                allowMultiSheets = true;
            } else {
                allowMultiSheets = false;
            }
        }

        /// <summary>
        /// The source rows appear in the order the add* methods are called below.
        /// </summary>
        public void createUi(SimpleUiScreen ui, SimpleUiFactory f, GameObject target) {
            this.ui = ui;
            GameObject vertical = f.newDefaultVerticalContainer(target);
            vertical.aEx_addChild(f.newActionbar(ui, "Choose A Sheet"));
            GameObject llMain = vertical.aEx_addChild(f.newVerticalPanel(16, 24));

            var textInstructions = "First select an image to be used as the sheet";
            llMain.aEx_addChild(f.newTextCaption(textInstructions));

            addTakeAPhotoOption(ui, f, llMain);
            addPickAFileOption(ui, f, llMain);
            addGDriveOption(ui, f, llMain);
            addDropBoxOption(ui, f, llMain);
            addGridLineOption(ui, f, llMain);

            // The first callback runs when the screen becomes active and the second when it goes
            // away. Clearing every listener for the event before adding this one leaves this
            // target as the only handler.
            LifecycleListener l = target.aEx_GetOrAddComponent <LifecycleListener>();
            l.setup(
                () => {
                    EventBus.RemoveAllEventListenersForEvent("OnChooseFloorplan");
                    EventBus.AddEventListener<string>(target, "OnChooseFloorplan", OnChooseFloorplan);
                },
                () => {
                    EventBus.RemoveEventListener(target, "OnChooseFloorplan");
                });
        }

        private void addTakeAPhotoOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical) {
            GameObject chooseTakePhoto = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
            GameObject icon = chooseTakePhoto.aEx_addChild(f.newImage("CaldaDor/Icons/white/ic_camera", 0.12f));
            changeToAccentColor(f, icon);

            chooseTakePhoto.aEx_addChild(f.newTextCaption("Take photo of your sheet", 20));

            // The folder is created while the UI is built, so the photo path made on click already
            // has an existing parent directory.
            FileX holoProjectsFolder = LoadProjectExtension.getHoloProjectsFolder();
            if (!holoProjectsFolder.exists) {
                holoProjectsFolder.createDir();
            }

            f.setOnClick(chooseTakePhoto, (go) => {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "take photo");

                // The name uses a timestamp with second resolution, so photos taken in different
                // seconds get distinct files.
                FileX projectPath = new FileX(holoProjectsFolder, DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".jpg");
                ui.show(new TakePhotoHud(projectPath, takenPhoto => {
                    // The photo is added to the project first, so the continuation of the next
                    // screen receives the filled project and slideContainer.
                    floorplanImageToProject(takenPhoto);

                    ui.show(new ConnectCamInfoUIV2(connectCamInfoUi => SheetPreviewUI.showNextScreenAction(connectCamInfoUi, project, slideContainer)), false);
                    return false;
                }), false);
            });
        }

        private void addGridLineOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical) {
            GameObject chooseTakePhoto = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
            GameObject icon = chooseTakePhoto.aEx_addChild(f.newImage("UcJobWalk/Icons/white/ic_grid", 0.12f));
            changeToAccentColor(f, icon);

            chooseTakePhoto.aEx_addChild(f.newTextCaption("I don't have a sheet", 20));

            f.setOnClick(chooseTakePhoto, (go) => {
                // The bundled grid texture is written as a JPG under the fixed name gridline.jpg,
                // so every use of this option writes to the same path.
                Texture2D gridTexture = IO.loadAsset<Texture2D>("UcJobWalk/gridline");
                string fileName = "gridline.jpg";
                fileToShow = new FileX(LoadProjectExtension.getHoloProjectsFolder(), fileName, true);
                IO.saveTextureAsJpg(gridTexture, fileToShow);

                // A failure while adding the sheet is only logged; the flow still moves on to the
                // camera-connection screen.
                try {
                    floorplanImageToProject(fileToShow);
                } catch (Exception ex) {
                    Debug.LogError("err: " + ex);
                }

                ui.show(new ConnectCamInfoUIV2(connectCamInfoUi => SheetPreviewUI.showNextScreenAction(connectCamInfoUi, project, slideContainer)), false);
            });
        }

        private static void changeToAccentColor(SimpleUiFactory f, GameObject icon) {
            // GetOrAdd makes sure an Image component exists before its colour is set to the accent
            // colour.
            var img = icon.aEx_GetOrAddComponent<UnityEngine.UI.Image>();
            img.color = JWConstants.accentColor;
        }

        private void addDropBoxOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical) {
            GameObject chooseDropbox = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
            GameObject icon = chooseDropbox.aEx_addChild(f.newImage("UcJobWalk/Icons/white/ic_dropbox", 0.12f));
            changeToAccentColor(f, icon);

            chooseDropbox.aEx_addChild(f.newTextCaption("Download from Dropbox", 20));

            f.setOnClick(chooseDropbox, (go) => {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "dropbox");
                ui.show(new UI.DropboxJWUI(project, slideContainer, allowMultiSheets,
                        "CaldaDor/Icons/yellow/ic_folder_up",
                        "CaldaDor/Icons/yellow/ic_folder",
                        "CaldaDor/Icons/yellow/ic_file"), false);
            });
        }

        private void addGDriveOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical) {
            GameObject chooseGDrive = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
            GameObject icon = chooseGDrive.aEx_addChild(f.newImage("CaldaDor/Icons/white/ic_gdrive", 0.12f));
            changeToAccentColor(f, icon);

            chooseGDrive.aEx_addChild(f.newTextCaption("Download from GoogleDrive", 20));

            f.setOnClick(chooseGDrive, (go) => {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "GoogleDrive");
                ui.show(new GoogleDriveJWUi(project, slideContainer, allowMultiSheets), false);
            });
        }

        private void addPickAFileOption(SimpleUiScreen ui, SimpleUiFactory f, GameObject vertical) {
            GameObject file = vertical.aEx_addChild(f.newHorizontalPanel(16, 16));
            GameObject icon = file.aEx_addChild(f.newImage("RenraVo/SimpleUi/Icons/white/ic_file_white", 0.12f));
            changeToAccentColor(f, icon);

            file.aEx_addChild(f.newTextCaption("Pick a file", 20));

            f.setOnClick(file, (go) => {
                AnalyticsHelper.TrackScreenEvent("ChooseFloorplanUI", "choose", "file browser");
                // Despite its name, this folder is the root the file browser opens at.
                FileX rootNotUsed = IO.getFolderForUserFriendlyInteraction();
                Debug.Log("rootNotUsed: "+rootNotUsed);
                // Multi-select follows allowMultiSheets; every item icon in the list is tinted
                // yellow.
                var config = new CrudListFactory.CrudListConfig(allowMultiSheets, false, false) {
                    onUiForItemUpdated = (i, name, descr, uiIcon) => {
                        uiIcon.color = JWConstants.yellow;
                    }
                };
                ui.show(new FileBrowserUiV2<FileXitem>(new FileXitem(rootNotUsed), config, JWConstants.jobWalkFloorplanValidType, (sui, selectedItems) => {
                    // A single pick goes through the preview screen. Several picks are imported
                    // directly and then shown in the floor-plan manager. A PDF is first turned
                    // into a JPG of its first page, as a PDF sent to the app or downloaded is.
                    if (selectedItems.Count() == 1) {
                        // The extension is lowercased first, so "PDF" also matches. A single PDF
                        // goes through onFilePicked, which converts it before the preview, while
                        // any other single file opens the preview directly without the resize step
                        // that onFilePicked applies.
                        if ("pdf".Equals(((FileX)selectedItems.First().first).extension.ToLower())) {
                            return onFilePicked((FileX)selectedItems.First().first, ui);
                        }
                        return ui.show(new SheetPreviewUI(project, slideContainer, (FileX)selectedItems.First().first), false);
                    } else {
                        // PDF conversions are queued here; OnFinishedLastTask is set before start
                        // so the floor-plan manager opens once the queued work is done.
                        FutureQueue<bool> conversionQueue = new FutureQueue<bool>();
                        selectedItems.ForEach(fp => {
                            FileX picked = (FileX)fp.first;
                            // The first file creates the project when there is no slide container
                            // yet; because the out parameters update the fields, the following
                            // files are added to that project. A new project is named with the
                            // full file name, an added sheet with the name without extension.
                            Action<FileX> addSheet = file2 => {
                            if (slideContainer == null) {
                                TourManager.newProject(file2, out project, out slideContainer, file2.getFileName());
                            } else {
                                TourManager.addAdditionalSheet(file2, project, slideContainer, file2.GetFileNameWithoutExtension());
                            }
                            };
                            if ("pdf".Equals(picked.extension.ToLower())) RedirectHelper.ConvertDownloadedFile(ui, conversionQueue, picked, project, slideContainer, false, addSheet);
                            else addSheet(picked);
                        });

                        conversionQueue.OnFinishedLastTask = () => ui.show(new FloorplanManagerHud(project, slideContainer, false, 0), false);
                        conversionQueue.start();
                        return true;
                    }
                }), false);
            });
        }

        /// <summary>
        /// A mismatched pair is only logged. If either field is null a new project replaces both;
        /// otherwise the image becomes another sheet, in both cases named pickedFloorplanName.
        /// </summary>
        private void floorplanImageToProject(FileX floorplanImage) {
            if ((project == null && slideContainer != null) || (project != null && slideContainer == null)) {
                Debug.LogError("ChooseFloorplanUI - prepareProject: something is wrong with project and/or slideContainer");
            }

            if (project == null || slideContainer == null) {
                TourManager.newProject(floorplanImage, out project, out slideContainer,
                        pickedFloorplanName);
            } else {
                TourManager.addAdditionalSheet(floorplanImage, project, slideContainer,
                        pickedFloorplanName);
            }
        }

        /// <summary>
        /// The event data is used as a file path.
        /// </summary>
        private void OnChooseFloorplan(string intentData) {
            Debug.Log("ChooseFloorplanUI: OnChooseFloorplan");
            FileX selectedFile = new FileX(intentData, true);
            onFilePicked(selectedFile, ui);
        }

        public void chooseFloorplan(FileX selectedFile, SimpleUiScreen ui) {
            onFilePicked(selectedFile, ui);
        }

        [Obsolete("")]
        private bool onFilePicked(FileX selectedFile, SimpleUiScreen ui) {
            // Files whose extension is not in the valid type list get a toast and false, and
            // nothing else happens.
            if (!JWConstants.jobWalkFloorplanValidType.ContainsUsingToLower(selectedFile.extension)) {
                SimpleUi.UI.Toast.show("Supported image file: .jpeg, .jpg, .pdf", 16, 1.5f);
                return false;
            }

            // A PDF is converted to a JPG and other images are resized on the GPU; both run
            // asynchronously and open the preview with the result, while true is returned right
            // away.
            if (selectedFile.extension?.ToLower().Equals("pdf",
                    StringComparison.OrdinalIgnoreCase) == true) {
                PdfConverter.convertToJpg(selectedFile, jpgImage => {
                    ui.show(new SheetPreviewUI(project, slideContainer, jpgImage), false);
                });
            } else {
                JpgHelper.getResizedImageTextureGPU(selectedFile, resizedImg => {
                    ui.show(new SheetPreviewUI(project, slideContainer, resizedImg), false);
                });
            }


            return true;
        }
    }
}
