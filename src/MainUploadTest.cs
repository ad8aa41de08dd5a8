/*
 * Drives test uploads of projects built from a slides.json, which is either downloaded from a URL
 * or read relative to the placeholder photo's folder. Each path loads the container, attaches it
 * to a Project marked TOUR_STATUS_UPLOADING, optionally upgrades it to the latest data model and
 * hands it to UploadHoloV3.startUploadingJWProject. URL tests run as tasks on a FutureQueue, and
 * each task blocks its worker until the upload callback fires.
 */
using System;
using System.Threading;
using ZentaFen;
using CaldaDor.DataModel;
using CaldaDor.TestScripts;
using GalroLia;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using CaldaDor;
using CaldaDor.UI;
using CallaZa;
using UnityEngine.UI;

/// <summary>
/// Testing the upload of a project with only 1 marker per panarama
/// </summary>
public class MainUploadTest : MonoBehaviour {

    /// <summary>
    /// When set, the share URL of the uploaded project is opened after each successful upload.
    /// </summary>
    public bool openProjectAfterUploaded = false;
    /// <summary>
    /// Read by updateSlideContainerIfNeeded; when false, containers keep their stored project
    /// format version.
    /// </summary>
    public bool autoUpdateToLatestModel = true;
    private FutureQueue<bool> testqueue = new FutureQueue<bool>(1, true, -1, true, true);

    /// <summary>
    /// Usage for this tests:
    /// First you need to upload a project via the website.
    /// Then this tests will:
    /// a) make a copy of the slides.json for the given url.
    /// b) next it will trigger the upload with a emulation of JW processing logic.
    /// 
    /// </summary>
    /// 
    public void startTestWithJsonUrl( string jsonUrl ) {

        // The task body waits for the whole download, login and upload chain, which is itself
        // started on the main thread.
        this.testqueue.addTask(() => {

            bool isFullyDoneWithProjectUpload = false;

            Debug.LogError("Now starting with tests for jsonUrl=" + jsonUrl);

            MainThread.InvokeAsync(() => {
                Downloader d = new Downloader();

                Debug.Log("Now downloading json from url=" + jsonUrl);
                // The file is stored as slides.json in the test assets folder, and the callback
                // receives that file.
                d.downloadToFolderIfNeededAsync(jsonUrl, UploadTestsHelper.getFolderContainingAllTestAssets(), "slides.json", downloadedSlidesJson => {

                    SimpleUiScreen defaultsScreen = SimpleUiScreen.getOrAddScreen("UserLoginUi");
                    // Uploading starts only once a logged-in user is available through the
                    // UserLoginUi screen.
                    UserManager.Instance.getLoggedInUser(defaultsScreen, a => {


                        this.runTestForLocalSlideJsonX(downloadedSlidesJson, b => {

                            isFullyDoneWithProjectUpload = true;

                        });
                        
                    });
                    

                });


            });

            // Polls every 100 ms until the upload callback sets the flag; if the upload never
            // reports back, this task never returns.
            while (!isFullyDoneWithProjectUpload) {
                Thread.Sleep(100);
            }

            return true;
        }, null, null);

    }

    [Obsolete("use .startTestWithJsonUrl instead")]
    public void startUploadOfLocalSlidesJson(string pathToSlideJson) {
        
        MainThread.InvokeAsync(() => {
            SimpleUiScreen defaultsScreen = SimpleUiScreen.getOrAddScreen("UserLoginUi");
            UserManager.Instance.getLoggedInUser(defaultsScreen, a => {
                this.emulateJWProcessToUploadProject(pathToSlideJson);
            });
            

        });
        
    }

    /// <summary>
    /// Unlike runTestForLocalSlideJsonX, this reuses the projectDescr.json next to the slides.json
    /// instead of creating a new project, and it copies no placeholder photo.
    /// </summary>
    public void startUploadOfLocalSlidesJsonV2(string relPathToSlideJson) {

        SimpleUiScreen defaultsScreen = SimpleUiScreen.getOrAddScreen("UserLoginUi");
        // relPathToSlideJson is resolved against the folder that holds the placeholder photo, the
        // same base that emulateJWProcessToUploadProject uses.
        FileX baseRootFolder = ReplaceHelper.getPlaceholderPhotoFile().parentDir;
        FileX slidesJson = new FileX(baseRootFolder, relPathToSlideJson, true);
        FileX projectDescr = new FileX(slidesJson.parentDir, "projectDescr.json", true);
        Debug.Log("slidesJson path: " + slidesJson.getFullPath());
        SlideContainer sc = slidesJson.loadJsonFile<SlideContainer>();
        Project proj = projectDescr.loadJsonFile<Project>();
        proj._jwSlideContainer = sc;
        proj.status = HoloStatus.TOUR_STATUS_UPLOADING;
        this.updateSlideContainerIfNeeded(proj.getSlideContainer(), proj);

        UploadHoloV3.startUploadingJWProject(proj, uploadedHoloProject => {
            Debug.Log("the test finished uploading");

            if (this.openProjectAfterUploaded) {
                uploadedHoloProject.getShareUrlForHolo().openUrl();
            }


        });
        
    }

    private void emulateJWProcessToUploadProject(string relPathToSlideJson) {

        FileX baseRootFolder = ReplaceHelper.getPlaceholderPhotoFile().parentDir;

        FileX slidesJson = new FileX(baseRootFolder, relPathToSlideJson, true);
        Debug.Log("slidesJson path: " + slidesJson.getFullPath());

        runTestForLocalSlideJsonX(slidesJson, null);

    }

    /// <summary>
    /// Builds a new unlisted project from the slides.json, gives it a placeholder photo and uploads
    /// it; onJWProjectUploaded may be null, as it is when emulateJWProcessToUploadProject calls
    /// this.
    /// </summary>
    private void runTestForLocalSlideJsonX(FileX absolutePathToSlideJson, Action<Project> onJWProjectUploaded) {


        SlideContainer slideContainerBefore = absolutePathToSlideJson.loadJsonFile<SlideContainer>();
        Project project = UploadTestsHelper.createProject( slideContainerBefore);
        project.accessLevel = "unlisted";
        project.status = HoloStatus.TOUR_STATUS_UPLOADING;

        // The photo is copied and the container's local paths are rewritten before the status and
        // data model update runs.
        copyPlaceholderPhotoIntoProjectFolder(project);
        this.updateSlideContainerIfNeeded(slideContainerBefore, project);

        UploadHoloV3.startUploadingJWProject(project, uploadedHoloProject => {
            Debug.Log("the test finished uploading");

            if (this.openProjectAfterUploaded) {
                uploadedHoloProject.getShareUrlForHolo().openUrl();
            }
            onJWProjectUploaded?.Invoke(uploadedHoloProject);

        });
        
    }

    /// <summary>
    /// Copies the placeholder photo into a SphereV3_ subfolder of the project and points the
    /// container's local file paths at that copy; for example, a placeholder named photo.jpg
    /// becomes SphereV3_photo/photo.jpg.
    /// </summary>
    private static void copyPlaceholderPhotoIntoProjectFolder(Project project) {
        FileX placeholder = ReplaceHelper.getPlaceholderPhotoFile();
        FileX sphereFolder = new FileX(project.getProjectFolder(), "SphereV3_" + placeholder.GetFileNameWithoutExtension(), true).createDirIfNeeded();
        FileX dest = new FileX(sphereFolder, placeholder.getFileName(), false);
        placeholder.copyTo(dest, overwrite: false);

        ReplaceHelper.replaceLocalFilePathes(project.getSlideContainer(), dest, project.getProjectFolder());
    }

    /// <summary>
    /// This is helpful if the loading of the slides.json lead to a new datamodel version.
    /// </summary>
    private void updateSlideContainerIfNeeded(SlideContainer slideJsonOriginal, Project project) {
        // Status is refreshed on every call, before the format check and regardless of its
        // outcome.
        project.getSlideContainer().updateStatus(project, null);

        // The upgrade runs only if autoUpdateToLatestModel is true and the stored version differs;
        // the version is stamped afterwards, so a later call skips the upgrade.
        if (this.autoUpdateToLatestModel && project.getSlideContainer().settings.projectFormatVersion != Settings.getLatestProjVersion()) {
            project.getSlideContainer().updateToLatestDatamodel(project);
            project.getSlideContainer().settings.projectFormatVersion = Settings.getLatestProjVersion();
        }
    }




}
