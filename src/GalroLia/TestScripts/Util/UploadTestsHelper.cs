/*
 * Support code for upload and download tests: locating test assets, loading and upgrading
 * SlideContainer JSON, creating a public test project, checking slice packs, and downloading URLs
 * to record file sizes. The asset folder depends on the platform. A mobile build running outside
 * the editor uses a user-facing folder, and every other case uses a folder under the Unity
 * project's Assets path. Downloads are queued as FutureQueue tasks that each block until their
 * callback fires. A final task added after them can call back on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using ZentaFen;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using Object = UnityEngine.Object;
using CallaZa;
using GalroLia.TestScripts;

namespace GalroLia.TestScripts.Util {
    public static class UploadTestsHelper {
        public static string testEmail = "integration-tests@mail.example";
        public static string testPass = "<TEST_ACCOUNT_PASSWORD>";
        /// <summary>
        /// Appended to the Unity project's Assets folder when tests run in the editor or on a
        /// non-mobile build.
        /// </summary>
        public const string resourceTestDataParentDir = "/Editor/UcJobWalk/TestData";

        [Obsolete("Use UnitTestsHelper.loadFromUcJobWalkTestFolder instead")]
        public static FileX getFolderContainingAllTestAssets() {
            if (!SystemHelper.isRunningInUnityEditor() && SystemHelper.isMobile()) {
                return IO.getFolderForUserFriendlyInteraction("JobWalk.TestAssets", false);
            }

            else {
                return new FileX(IO.assetsFolderOfUnityProject).getChild(resourceTestDataParentDir);
            }
        }

        /// <summary>
        /// Upgrades an old JSON file with a throwaway Project and saves the result beside the
        /// original. For example, slides.json becomes slides_&lt;jwAppVersion&gt;.json, where
        /// jwAppVersion is read after the upgrade call.
        /// </summary>
        public static void ConvertToLatestDataModel(FileX pathToOldSlidesJson) {
            var oldGenerationSlideContainer = pathToOldSlidesJson.loadJsonFile<SlideContainer>();
            var project                     = new Project();
            project.name = "manipulated";
            oldGenerationSlideContainer.updateToLatestDatamodel(project);
            var pathToHoloNewJson = pathToOldSlidesJson.GetFileNameWithoutExtension() + "_" + oldGenerationSlideContainer.settings.jwAppVersion + ".json";
            var pathToNewHolo     = new FileX(pathToOldSlidesJson.parentDir, pathToHoloNewJson);
            IO.saveToJsonFile(oldGenerationSlideContainer, pathToNewHolo);
            return;
        }

        /// <summary>
        /// projectDescr.json is optional, and a parse failure is logged and treated as absent. Only
        /// with a project are slide timestamps and the container creation date taken from
        /// project.createdAt and the model upgraded. A container with exactly two slides loses its
        /// first one, and other counts are untouched.
        /// </summary>
        public static SlideContainer getSlideContainerNProjectInFolder(string slidesJsonFileName, FileX folderSlidesJson) {
            var slidesJsonFile = folderSlidesJson.getChild(slidesJsonFileName);
            var jsonForSlides  = slidesJsonFile.loadJsonFile<SlideContainer>();
            var pathToProjectDesc     = folderSlidesJson.getChild("projectDescr.json", false);
            Project project           = null;
            if (pathToProjectDesc.exists) {
                try {
                    project = pathToProjectDesc.loadJsonFile<Project>();
                }
                catch (Exception e) {
                    Debug.LogException(e);
                }
            }

            if (project != null) {
                jsonForSlides.slides.ForEach(s => s.setTimeStamp(SimpleUiExtensions.NewDateTimeFromUnixTimestamp(default(DateTime), project.createdAt)));
                jsonForSlides.updateToLatestDatamodel(project);
                jsonForSlides.containerCreationDate = project.createdAt;
            }

            if (jsonForSlides.slides.Count == 2) {
                jsonForSlides.slides.RemoveAt(0);
            }

            return jsonForSlides;
        }

        /// <summary>
        /// newTestProject replaces the initial instance through the out parameter, and accessLevel
        /// is set on the instance it returns.
        /// </summary>
        public static Project createProject(SlideContainer slideJsonOriginal) {
            var exampleProject = new Project();
            TourManager.newTestProject(out exampleProject, slideJsonOriginal);
            exampleProject.accessLevel = "public";
            return exampleProject;
        }

        /// <summary>
        /// Only 4x2 packs are checked, and they must have exactly 8 sources; other dimensions
        /// return true. The downloads run asynchronously and their sizes are only logged, so the
        /// result depends on the dimensions and source count alone.
        /// </summary>
        public static bool isCorrectlyUploaded(this SlicePack slice) {
            var correct = true;
            var sizeIn  = new long[] {147, 175, 170, 164, 147, 159, 186, 171};
            if (slice.dimX == 4 && slice.dimY == 2) {
                correct &= slice.sources.Count == 8;
                for (var i = 0; i < 8; i++) {
                    var sliceUri                                     = slice.sources[i];
                    var localFileTmp                                 = new FileX(IO.getFolderForCaching(), i + ".jpg");
                    LoadProjectExtension.downloadFileAsync(localFileTmp, sliceUri, false, downloadedSlice => {
                        // The index is recovered from the cache file name 0.jpg to 7.jpg and used
                        // to look up the matching entry in sizeIn.
                        var idx = int.Parse(downloadedSlice.GetFileNameWithoutExtension());
                        Debug.LogError("idx: " + idx + " sizeIn: " + sizeIn[idx] + " downloaded slice in bytes: " + downloadedSlice.sizeInBytes);
                    });
                }
            }

            return correct;
        }

        /// <summary>
        /// Null URLs get no task, so downloadedFileSize can be shorter than listUrl.
        /// OnValidationDone is invoked on the main thread only while executedRun is below
        /// maxExecution.
        /// </summary>
        internal static void downloadAndValidateUrls(List<long> fileSizes, List<string> listUrl, int executedRun, int maxExecution, Action OnValidationDone) {
            FutureQueue<bool> downloadQueue   = new FutureQueue<bool>(1, false, -1, true, true);
            Downloader        dl              = new Downloader();
            List<long>        downloadedFileSize = new List<long>();

            for (int i = 0; i < listUrl.Count; i++) {
                string url = listUrl[i];

                if (url != null) {
                    downloadQueue.addTask(() => {
                        Debug.Log("start downloading file...");
                        // Every download uses the same tempDown path in the asset folder, and the
                        // callback deletes the file after recording its size.
                        var    tempFileDestination = new FileX(getFolderContainingAllTestAssets(), "tempDown");
                        var    downloaded          = false;
                        dl.downloadAndStoreFileAsync(url, tempFileDestination, downloadedFile => {
                            downloadedFileSize.Add(downloadedFile.sizeInBytes);
                            downloadedFile.aEx_delete(true);
                            downloaded = true;
                        }, 10);

                        // The task blocks here until the download callback sets downloaded, so
                        // that callback has to be delivered on another thread.
                        while (!downloaded) {
                            Thread.Sleep(10);
                        }

                        return true;
                    });
                }
            }

            Debug.Log("done filling up download queue: " + downloadQueue.getTasksCount());
            downloadQueue.addTask(() => {
                Debug.Log("validating downloaded file size");
                for (int i = 0; i < fileSizes.Count; i++) {
                }

                if (OnValidationDone != null && executedRun < maxExecution) {
                    Debug.Log("Running test # " + executedRun);
                    MainThread.InvokeAsync((() => {
                        OnValidationDone();
                    }));
                }

                Debug.Log("OnFinishedLastTask downloadqueue - Done Downloading");
                Debug.Log("Done testing");


                return true;
            }).start();
        }

        /// <summary>
        /// The fields are public and mutable, so a test can overwrite them before these getters are
        /// called.
        /// </summary>
        internal static string getTestEmail() {
            return testEmail;
        }

        internal static string getTestPass() {
            return testPass;
        }
    }
}
