/*
 * Builds Unity GameObjects that show 360-degree photos for a slide. It picks a loader by the
 * marker the slide carries: a legacy single image, a V2 grid of slices, a V3 sliced cube, or a V3
 * marker whose first slice pack is high resolution and whose last pack is low resolution. Slice
 * files are cached under a download folder and fetched only when missing, either directly through
 * the downloader or as tasks on config.downloadQueue. For V3 markers a low-res sphere is shown
 * first when needed, and HD slices are attached under a separate wrapper once their files are
 * present. The low-res wrapper is then destroyed after a one second delay. When config.show is
 * false no GameObjects are made here, but the loaders shown still fetch their files.
 */
using System;
using System.Linq;
using System.Threading;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.Photosphere
{
    /// <summary>
    ///     Creates GameObjects containing photospheres.
    /// </summary>
    public static class PhotosphereFactory
    {
        /// <summary>
        /// Scale applied to every finished sphere wrapper on all three axes, with the x axis
        /// negated.
        /// </summary>
        private const float SPHERE_SIZE = 200f;

        /// <summary>
        ///     Creates a new GameObject containing a photosphere.
        ///     At the moment this is different for MakerV2 and V1.
        /// </summary>
        /// <returns>GameObject containing photosphere.</returns>
        public static GameObject newPhotosphere(Slide slide, HoloConfig config, FileX extractTo)
        {
            // Picks the loader. markerV2 takes precedence over markerV3, a V3 marker of type
            // TYPE_SLICED_CUBE goes to CubeMapFactory, and a slide with neither marker falls back
            // to the V1 loader, which uses the slide's own fields.
            GameObject photoSphereWrapper;
            if (slide.markerV2 != null)
            {
                photoSphereWrapper = loadSphereV2(slide.markerV2, config, extractTo);
            } else if (slide.markerV3 != null)
            {
                if ("TYPE_SLICED_CUBE".Equals(slide.markerV3.type))
                {
                    photoSphereWrapper = CubeMapFactory.loadCubeMapAsync(slide.markerV3, config, extractTo);
                }
                else
                {
                    photoSphereWrapper = loadSphereV3Async(slide.markerV3, config, extractTo);                    
                }
            }
            else
            {
                photoSphereWrapper = loadSphereV1(slide, config, extractTo);
            }

            // The loaders return null when config.show is false or the sphere could not be made, so
            // the transform must only be touched inside this check.
            if (config.show && photoSphereWrapper != null)
            {
                // The negative x scale mirrors the sphere along x while keeping a size of 200 on
                // every axis. The rotation and position reset it to the parent's origin.
                photoSphereWrapper.transform.localScale = new Vector3(-SPHERE_SIZE, SPHERE_SIZE, SPHERE_SIZE);
                photoSphereWrapper.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                photoSphereWrapper.transform.localPosition = new Vector3(0, 0, 0);
            }

            return photoSphereWrapper;
        }

        /// <summary>
        /// Same dispatch and placement as newPhotosphere, except that a non-cube V3 marker queues
        /// its slice downloads on config.downloadQueue and reports failures through onError.
        /// </summary>
        public static GameObject addToDownloadQueueIfNeeded(Slide slide, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            GameObject photoSphereWrapper;
            if (slide.markerV2 != null)
            {
                photoSphereWrapper = loadSphereV2(slide.markerV2, config, extractTo);
            } else if (slide.markerV3 != null)
            {
                if ("TYPE_SLICED_CUBE".Equals(slide.markerV3.type))
                {
                    photoSphereWrapper = CubeMapFactory.loadCubeMapAsync(slide.markerV3, config, extractTo);
                }
                else
                {
                    photoSphereWrapper = loadSphereV3AsyncV2(slide.markerV3, config, extractTo, onError);                    
                }
            }
            else
            {
                photoSphereWrapper = loadSphereV1(slide, config, extractTo);
            }

            if (config.show && photoSphereWrapper != null)
            {
                photoSphereWrapper.transform.localScale = new Vector3(-SPHERE_SIZE, SPHERE_SIZE, SPHERE_SIZE);
                photoSphereWrapper.transform.localRotation = Quaternion.Euler(new Vector3(0, 0, 0));
                photoSphereWrapper.transform.localPosition = new Vector3(0, 0, 0);
            }

            return photoSphereWrapper;
        }

        /// <summary>
        ///     The old PhotoSphere version
        /// </summary>
        private static GameObject loadSphereV1(Slide scene, HoloConfig config, FileX extractTo)
        {
            // Stays null when config.show is false. The callback below touches it only under the
            // same check.
            GameObject wrapper = null;
            if (config.show)
            {
                wrapper = new GameObject("SphereV1Wrapper");
            }

            // The callback may run at once or only after an async download finishes, so the sphere
            // can be added to the wrapper after this method has already returned it.
            loadSphereV1(scene, extractTo, sphereFile =>
            {
                if (config.show)
                {
                    var photosphere = new Photosphere();
                    GameObject photoSphere = photosphere.createPhotosphere("Sphere for " + scene.slideName, 4, 1, sphereFile);
                    if (photoSphere != null)
                    {
                        wrapper.aEx_addChild(photoSphere);
                    }
                }
            });

            return wrapper;
        }

        /// <summary>
        /// Resolves the sphere image file and hands it to sphereFileReady. If neither markerUrl nor
        /// marker is set, it only logs an error and the callback never runs, so the caller's
        /// wrapper stays empty.
        /// </summary>
        private static void loadSphereV1(Slide scene, FileX extractTo, Action<FileX> sphereFileReady)
        {
            // 1) If there is markerUrl set, load from folder. If download is needed orig file will be downloaded. 
            // 2) If there is no markerUrl then use marker definied in scene.marker.

            if (!string.IsNullOrEmpty(scene.markerUrl))
            {
                // The downloaded image is stored under the slide's origFile name, so a later call
                // finds it and skips the download.
                FileX exportFile = extractTo.getChild(scene.origFile);
                if (!exportFile.exists)
                {
                    var holoDataService = new CallaZa.Downloader();
                    var url = scene.markerUrl.getCompleteUrl();
                    holoDataService.downloadAndStoreFileAsync(url, exportFile, sphereFileReady);
                }
                else
                {
                    sphereFileReady(exportFile);
                }
            }
            else if (scene.marker != null)
            {
                sphereFileReady(extractTo.getChild(scene.marker, true));
            }
            else
            {
                Log.e("Missing 360 marker in slide " + scene);
            }
        }

        /// <summary>
        /// Downloads every missing slice synchronously into a folder named after the marker, as
        /// slice0.jpg, slice1.jpg and so on, and reuses files already there. It then builds one
        /// sphere from the dimX by dimY grid of files. The downloads happen even when config.show
        /// is false, in which case null is returned.
        /// </summary>
        private static GameObject loadSphereV2(MarkerV2 markerV2, HoloConfig config, FileX extractTo)
        {
            // Load all slice pictures
            var files = new FileX[markerV2.slices.Count];
            if (markerV2.onServer)
            {
                var dl = new CallaZa.Downloader();
                FileX downloadFolder = extractTo.getChild(markerV2.name);
                for (int i = 0; i < markerV2.slices.Count; i++)
                {
                    FileX slice = downloadFolder.getChild("slice" + i + ".jpg");
                    if (!slice.exists)
                    {
                        var onlineFile = markerV2.slices[i].getCompleteUrl();
                        dl.downloadAndStoreFile(onlineFile, slice);
                    }
                    // files keeps slice order, so files[i] matches markerV2.slices[i].
                    files[i] = slice;
                }
            }
            else
            {
                Log.e("Local sphere v2 without download not supported yet");
            }

            //Show!
            if (config.show)
            {
                var photosphere = new Photosphere();
                return photosphere.createPhotosphere("SphereV2 " + markerV2.name, 4, 1f, markerV2.dimX, markerV2.dimY, files);
            }

            return null;
        }

        /// <summary>
        /// Shows a V3 marker, taking high-res slices from slices[0] and the low-res image from the
        /// last pack. The returned wrapper is filled later, as files arrive and deferred builds
        /// run.
        /// </summary>
        private static GameObject loadSphereV3Async(MarkerV3 markerV3, HoloConfig config, FileX extractTo)
        {
            // A marker with no server slices but with pending local uploads is shown as one plain
            // sphere, built from the most recent local photo.
            if ((markerV3.slices.isNullOrEmpty() || markerV3.slices[0].sources.isNullOrEmpty()) &&
                !markerV3.local360PhotosToUpload.isNullOrEmpty())
            {
                if (config.show)
                {
                    var photosphere = new Photosphere();
                    var photoGO = photosphere.createPhotosphere(markerV3.getPhotoSphereGOName(), 4, 1f,
                        markerV3.local360PhotosToUpload.Last().localPhotoFile);
                    if (config.onClickCommandOnSphere != null && photoGO != null)
                    {
                        var clickCommand = photoGO.aEx_GetOrAddComponent<OnClickCommand>();
                        clickCommand.onClick = config.onClickCommandOnSphere;
                    }

                    return photoGO;
                }

                return null;
            }

            SlicePack HdSliceVersion = markerV3.slices[0];

            if (!markerV3.onServer)
                return
                    loadHdSlicesFromLocalSourcesVersion(markerV3, config, extractTo, HdSliceVersion);

            FileX downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);

            GameObject photoSphereWrapper = null;
            GameObject lowResWrapper = null;
            if (config.show)
            {
                photoSphereWrapper = new GameObject(markerV3.getPhotoSphereGOName());
                lowResWrapper = photoSphereWrapper.aEx_addChild(new GameObject(LowSliceWrapperGOName));
                // Despite its name, this flag is true only when every HD slice file already exists
                // in downloadFolder.
                bool isAllSlicesAvailableOnline = isAllSlicesOfflineAvailable(HdSliceVersion, downloadFolder);
                // The low-res sphere is shown when any HD file is missing, or when the HD pack has
                // a single source, since the HD block below then does nothing. Example: 8 HD
                // sources that are all cached skip it, while 1 source always shows it and it is
                // never removed.
                if (!isAllSlicesAvailableOnline || HdSliceVersion.sources.Count == 1)
                {
                    showLowResSphere(markerV3, downloadFolder, lowResWrapper, config);
                }
            }
            else //when available, props are downloaded because props may be needed, even if not visible
            {
                markerV3.slices.Last().downloadSlices(downloadFolder);
            }

            // Only packs with two or more sources are split into HD slice GameObjects. total is
            // the slice count that each slice is given along with its own number.
            if (!HdSliceVersion.sources.isNullOrEmpty() && HdSliceVersion.sources.Count > 1)
            {
                var total = HdSliceVersion.sources.Count;

                GameObject hdSliceWrapper = null;
                if (config.show)
                {
                    if (photoSphereWrapper == null)
                    {
                        return null;
                    }
                    
                    hdSliceWrapper = photoSphereWrapper.aEx_addChild(new GameObject(HDSliceWrapperGOName));
                    // This child is mirrored on x and turned 270 degrees around y, on top of the
                    // wrapper's own transform.
                    hdSliceWrapper.transform.localScale = new Vector3(-1, 1, 1);
                    hdSliceWrapper.transform.rotation = Quaternion.Euler(0, 270, 0);
                }
                
                // The per-slice callback fires for each slice once its file is present, at once
                // for cached files. The final callback fires after every slice has been counted.
                HdSliceVersion.downloadSlices(downloadFolder,
                    (slice, number) =>
                    {
                        if (config.show)
                        {
                            if (hdSliceWrapper == null)
                            {
                                //hit when user left before everything was downloaded
                                return;
                            }

                            // Each slice has its own progress task, set to 0 now and to 100 once
                            // building its GameObject has been attempted.
                            string taskName = "newGoForHdSlice#" + number;
                            ProgressScreen.showProgress(taskName, 0);
                            // Building is deferred to the next update on hdSliceWrapper. The
                            // wrapper is checked again inside because it can be destroyed between
                            // scheduling and running, and a destroyed Unity object compares equal
                            // to null.
                            hdSliceWrapper.execOnNextUpdate(() =>
                            {
                                if (hdSliceWrapper == null)
                                {
                                    return;
                                }

                                var photosphere = new Photosphere();
                                var newGoForHdSlice = photosphere.createPhotosphereSlice(number, total, 4, 0.99f, slice);
                                ProgressScreen.showProgress(taskName, 100);
                                // A slice that fails to build brings back the low-res sphere.
                                // showLowResSphere ignores the call if one is already loaded.
                                if (newGoForHdSlice == null)
                                {
                                    showLowResSphere(markerV3, downloadFolder, lowResWrapper, config);
                                }
                                else
                                {
                                    if (hdSliceWrapper == null)
                                    {
                                        newGoForHdSlice.aEx_destroy();
                                        return;
                                    }

                                    if (config.onClickCommandOnSphere != null)
                                    {
                                        var clickCommand = newGoForHdSlice.aEx_GetOrAddComponent<OnClickCommand>();
                                        clickCommand.onClick = config.onClickCommandOnSphere;
                                    }

                                    hdSliceWrapper.aEx_addChild(newGoForHdSlice);
                                }
                            });
                        }
                    }, 
                    () =>
                    {
                        // When every slice has been counted, the low-res wrapper is destroyed
                        // after a one second wait. A wrapper that is already destroyed is skipped.
                        if (lowResWrapper != null)
                        {
                            lowResWrapper.execOnNextUpdate(() => lowResWrapper.aEx_destroy(), waitSeconds: 1);
                        }
                    });
            }

            return photoSphereWrapper;
        }


        /// <summary>
        /// Queue-based variant of loadSphereV3Async. Downloads go through config.downloadQueue with
        /// onError. HD slices are built all together by createHdSliceGO once the queue's final task
        /// finds every HD file present, rather than one by one as they arrive.
        /// </summary>
        private static GameObject loadSphereV3AsyncV2(MarkerV3 markerV3, HoloConfig config, FileX extractTo, Action<Exception> onError)
        {
            if ((markerV3.slices.isNullOrEmpty() || markerV3.slices[0].sources.isNullOrEmpty()) &&
                !markerV3.local360PhotosToUpload.isNullOrEmpty())
            {
                if (config.show)
                {
                    var photosphere = new Photosphere();
                    var photoGO = photosphere.createPhotosphere(markerV3.getPhotoSphereGOName(), 4, 1f,
                        markerV3.local360PhotosToUpload.Last().localPhotoFile);
                    if (config.onClickCommandOnSphere != null && photoGO != null)
                    {
                        var clickCommand = photoGO.aEx_GetOrAddComponent<OnClickCommand>();
                        clickCommand.onClick = config.onClickCommandOnSphere;
                    }

                    return photoGO;
                }

                return null;
            }

            SlicePack HdSliceVersion = markerV3.slices[0];

            if (!markerV3.onServer)
                return
                    loadHdSlicesFromLocalSourcesVersion(markerV3, config, extractTo, HdSliceVersion);

            FileX downloadFolder = markerV3.getDownloadFolderForSlices(extractTo);

            GameObject photoSphereWrapper = null;
            GameObject lowResWrapper = null;
            if (config.show)
            {
                photoSphereWrapper = new GameObject(markerV3.getPhotoSphereGOName());
                lowResWrapper = photoSphereWrapper.aEx_addChild(new GameObject("LowResWrapper"));
                bool isAllSlicesAvailableOnline = isAllSlicesOfflineAvailable(HdSliceVersion, downloadFolder);
                if (!isAllSlicesAvailableOnline || HdSliceVersion.sources.Count == 1)
                {
                    showLowResSphere(markerV3, downloadFolder, lowResWrapper, config);
                }
            }
            else //when available, props are downloaded because props may be needed, even if not visible
            {
                // Hidden markers still queue the low-res pack's missing files.
                markerV3.slices.Last().addDownloadSliceTasksIfNeeded(downloadFolder, config.downloadQueue, onError);
            }

            if (!HdSliceVersion.sources.isNullOrEmpty() && HdSliceVersion.sources.Count > 1)
            {
                var total = HdSliceVersion.sources.Count;

                GameObject hdSliceWrapper = null;
                if (config.show)
                {
                    if (photoSphereWrapper == null)
                    {
                        return null;
                    }
                    
                    hdSliceWrapper = photoSphereWrapper.aEx_addChild(new GameObject(HDSliceWrapperGOName));
                    hdSliceWrapper.transform.localScale = new Vector3(-1, 1, 1);
                    hdSliceWrapper.transform.rotation = Quaternion.Euler(0, 270, 0);
                }

                HdSliceVersion.addDownloadSliceTasksIfNeeded(downloadFolder,
                    config.downloadQueue,
                    onError,
                    () =>
                    {
                        // The final queued task builds the HD sphere only if every file is
                        // actually on disk. A slice that failed or timed out leaves the low-res
                        // sphere in place.
                        if (config.show && HdSliceVersion.isAllSlicesOfflineAvailable(downloadFolder))
                        {
                            createHdSliceGO(markerV3, config, downloadFolder, lowResWrapper, total, hdSliceWrapper);
                            if (lowResWrapper != null)
                            {
                                lowResWrapper.execOnNextUpdate(() => lowResWrapper.aEx_destroy(), waitSeconds: 1);
                            }
                        }
                    });
            }

            return photoSphereWrapper;
        }

        /// <summary>
        /// Schedules one deferred build per HD slice under hdSliceWrapper. It does nothing unless
        /// the wrapper is alive and every slice file exists, and a slice that fails to build falls
        /// back to the low-res sphere.
        /// </summary>
        private static void createHdSliceGO(MarkerV3 markerV3, HoloConfig config, FileX downloadFolder, GameObject lowResWrapper, int total, 
            GameObject hdSliceWrapper)
        {
            SlicePack HdSliceVersion = markerV3.slices[0];
            if (hdSliceWrapper == null || HdSliceVersion.sources.isNullOrEmpty() ||
                !isAllSlicesOfflineAvailable(HdSliceVersion, downloadFolder))
            {
                return;
            }
           
            for (int i = 0; i < HdSliceVersion.sources.Count; i++)
            {
                var sliceFile = HdSliceVersion.getSliceHashedFileName(i, downloadFolder);
                // The for-loop variable is shared by every iteration, so each closure needs its
                // own copy of the index.
                int sliceNr = i;
                string taskName = "newGoForHdSlice#" + sliceNr;
                ProgressScreen.showProgress(taskName, 0);
                hdSliceWrapper.execOnNextUpdate(() =>
                {
                    var photosphere = new Photosphere();
                    var newGoForHdSlice = photosphere.createPhotosphereSlice(sliceNr, total, 4, 0.99f, sliceFile);
                    ProgressScreen.showProgress(taskName, 100);
                    if (newGoForHdSlice == null)
                    {
                        showLowResSphere(markerV3, downloadFolder, lowResWrapper, config);
                    }
                    else
                    {
                        if (config.onClickCommandOnSphere != null)
                        {
                            var clickCommand = newGoForHdSlice.aEx_GetOrAddComponent<OnClickCommand>();
                            clickCommand.onClick = config.onClickCommandOnSphere;
                        }

                        hdSliceWrapper.aEx_addChild(newGoForHdSlice);
                    }
                });
            }
        }

        /// <summary>
        /// Adds at most one low-res sphere under lowResWrapper. The child count is checked before
        /// loading and again in the callback, because another load may finish first, and the extra
        /// sphere is then destroyed.
        /// </summary>
        private static void showLowResSphere(MarkerV3 markerV3, FileX downloadFolder, GameObject lowResWrapper, HoloConfig config)
        {
            if (lowResWrapper.aEx_GetChildCount() > 0)
            {
                Debug.LogWarning("Low res sphere already loaded");
                return;
            }

            loadAndShowLowResSphere(markerV3, downloadFolder, lowResSphere =>
            {
                if (lowResWrapper == null)
                {
                    //hit when user left before everything was downloaded
                    lowResSphere.aEx_destroy();
                    return;
                }

                if (lowResWrapper.aEx_GetChildCount() > 0)
                {
                    Debug.LogWarning("Low res sphere already loaded");
                    lowResSphere.aEx_destroy();
                    return;
                }

                if (config.onClickCommandOnSphere != null)
                {
                    var clickCommand = lowResSphere.aEx_GetOrAddComponent<OnClickCommand>();
                    clickCommand.onClick = config.onClickCommandOnSphere;
                }

                lowResWrapper.aEx_addChild(lowResSphere);
            });
        }

        /// <summary>
        /// Used before building HD slices. Returns false for a pack with no sources; otherwise
        /// returns true only if the hashed file of each source exists in downloadFolder.
        /// </summary>
        public static bool isAllSlicesOfflineAvailable(this SlicePack self, FileX downloadFolder)
        {
            if (self.sources.isNullOrEmpty())
            {
                return false;
            }

            for (int i = 0; i < self.sources.Count; i++)
            {
                if (!self.getSliceHashedFileName(i, downloadFolder).exists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Path for markers not on the server. Slice files are looked up directly in extractTo
        /// rather than a download folder, nothing is downloaded, and one sphere is built from the
        /// dimX by dimY grid.
        /// </summary>
        [Obsolete("Not possible anymore to create such markerV3s, only for backwards compatibility")]
        private static GameObject loadHdSlicesFromLocalSourcesVersion(MarkerV3 markerV3, HoloConfig config,
            FileX extractTo, SlicePack HdSliceVersion)
        {
            if (config.show)
            {
                var slices = HdSliceVersion.sources.isNullOrEmpty() ? 0 : HdSliceVersion.sources.Count;
                var files = new FileX[slices];
                for (int i = 0; i < slices; i++)
                {
                    files[i] = HdSliceVersion.getSliceHashedFileName(i, extractTo);
                }

                Debug.Log("!!!!OLD loadHdSlicesFromLocalSourcesVersion VERSION!!!!");
                var photosphere = new Photosphere();
                return photosphere.createPhotosphere("SphereV3 " + markerV3.name, 4, 1f, HdSliceVersion.dimX,
                    HdSliceVersion.dimY, files);
            }

            return null;
        }

        /// <summary>
        ///     Loads the low resolution sphere from a MarkerV3 and shows it.
        /// </summary>
        private static void loadAndShowLowResSphere(MarkerV3 markerV3, FileX downloadFolder,
            Action<GameObject> lowResLoaded)
        {
            // The task id includes the folder, so loads for different markers report separate
            // progress.
            string taskId = "loadAndShowLowResSphere_" + downloadFolder;
            ProgressScreen.showProgress(taskId, 0);
            // Progress goes to 0, then 70 once the file callback runs, then 100 after the sphere
            // is attempted. lowResLoaded runs only when a sphere was actually created.
            downloadSphereImagesLowRes(markerV3, downloadFolder, lowResTexture =>
            {
                ProgressScreen.showProgress(taskId, 70);
                var photosphere = new Photosphere();
                var lowResSphere = photosphere.createPhotosphere("LowRes", 4, 1f, lowResTexture);
                if (lowResSphere != null)
                {
                    lowResLoaded(lowResSphere);
                }

                ProgressScreen.showProgress(taskId, 100);
            });
        }

        /// <summary>
        /// Fetches only the first source of the last slice pack into its hashed file name,
        /// downloading only if needed, and passes the file to onFileLoaded. A pack with no sources
        /// logs an error and calls onFileLoaded with null.
        /// </summary>
        private static void downloadSphereImagesLowRes(MarkerV3 makerV3, FileX downloadFolder,
            Action<FileX> onFileLoaded)
        {
            // use the lowest resolution version available
            SlicePack LowResSliceVersion = makerV3.slices.Last();
            if (LowResSliceVersion.sources.isNullOrEmpty())
            {
                Log.e("downloadSphereImagesLowRes: The makerV3 has no low res image");
                if (onFileLoaded != null)
                {
                    onFileLoaded(null);
                }

                return;
            }

            var localLowResFile = LowResSliceVersion.getSliceHashedFileName(0, downloadFolder);
            var lowResSlices = LowResSliceVersion.sources.Count;
            var downloader = new CallaZa.Downloader();
            var completeUrl = LowResSliceVersion.sources[0].getCompleteUrl();
            downloader.downloadToFileIfNeededAsync(completeUrl, localLowResFile, onFileLoaded);
        }

        /// <summary>
        /// Downloads each missing slice asynchronously and reports every slice, cached or
        /// downloaded, to downloadFinishedCallback with its index. countDownloaded counts both
        /// kinds, so allFinishedCallback fires when the count reaches sliceCount. Example: with 4
        /// slices of which 3 are cached, the count reaches 3 during the loop and the 4th download
        /// brings it to 4. If all slices are cached, both callbacks run before this method returns.
        /// </summary>
        public static void downloadSlices(this SlicePack self, FileX downloadFolder,
            Action<FileX, int> downloadFinishedCallback = null, Action allFinishedCallback = null)
        {
            if (self.sources.isNullOrEmpty())
            {
                return;
            }

            int sliceCount = self.sources.Count;
            int countDownloaded = 0;
            var dl = new CallaZa.Downloader();
            for (int i = 0; i < sliceCount; i++)
            {
                var sliceFile = self.getSliceHashedFileName(i, downloadFolder);
                int sliceNr = i;
                if (!sliceFile.exists)
                {
                    var sliceUrl = self.sources[i].getCompleteUrl();
                    string taskName = "downloadSphereSlice" + i;
                    ProgressScreen.showProgress(taskName, 0);
                    dl.downloadToFileIfNeededAsync(sliceUrl, sliceFile,
                        downloadedFile =>
                        {
                            countDownloaded++;
                            ProgressScreen.showProgress(taskName, 100);
                            if (downloadFinishedCallback != null)
                            {
                                // The callback receives the expected slice path, not the file the
                                // downloader passed in.
                                downloadFinishedCallback(sliceFile, sliceNr);
                            }

                            if (allFinishedCallback != null && countDownloaded >= sliceCount)
                            {
                                allFinishedCallback();
                            }
                        });
                }
                else
                {
                    countDownloaded++;
                    if (downloadFinishedCallback != null)
                    {
                        downloadFinishedCallback(sliceFile, sliceNr);
                    }

                    if (allFinishedCallback != null && countDownloaded >= sliceCount)
                    {
                        allFinishedCallback();
                    }
                }
            }
        }

        /// <summary>
        /// Queues one download task per missing slice on downloadQueue, then a final task that
        /// calls allFinishedCallback. Cached slices get no task, and a pack with no sources adds
        /// nothing, not even the final task.
        /// </summary>
        public static void addDownloadSliceTasksIfNeeded(this SlicePack self, FileX downloadFolder,
            TaskQueue<bool> downloadQueue, Action<Exception> onError,
            Action allFinishedCallback = null)
        {
            if (self.sources.isNullOrEmpty())
            {
                return;
            }

            int sliceCount = self.sources.Count;
            var dl = new CallaZa.Downloader();
            for (int i = 0; i < sliceCount; i++)
            {
                FileX sliceFile = self.getSliceHashedFileName(i, downloadFolder);
                int sliceNr = i;
                if (!sliceFile.exists)
                {
                    var sliceUrl = self.sources[i].getCompleteUrl();
                    addDownloadSliceTask(dl, sliceFile, sliceUrl, downloadQueue, onError);
                }
            }

            //last!
            downloadQueue.addTask(() =>
            {
                // The final task is added after every slice task, so a queue that runs tasks in
                // order reaches it last. Like the slice tasks, it returns true.
                SimpleUiExtensions.InvokeIfNotNull(allFinishedCallback);
                return true;
            }, null);
        }

        /// <summary>
        /// Wraps one asynchronous download in a queue task that blocks until the download callback
        /// runs or 30 seconds pass.
        /// </summary>
        private static void addDownloadSliceTask(CallaZa.Downloader dl, FileX sliceFile, string sliceUrl,
            TaskQueue<bool> downloadQueue, Action<Exception> onError)
        {
            downloadQueue.addTask(() =>
            {
                // Shared with the download callback, which sets it when the download ends,
                // whatever the outcome.
                bool downloadDone = false;
                DateTime startDL = DateTime.UtcNow;
                dl.downloadToFileIfNeededAsync(sliceUrl, sliceFile,
                    downloadedFile =>
                    {
                        // A null or missing result is reported through onError, but the task still
                        // completes.
                        if (downloadedFile.isNotNullAndExists() == false)
                        {
                            onError(new Exception("failed downloading file"));
                        }
                        
                        downloadDone = true;
                    });

                // Polls every 10 ms. After 30000 ms it logs a timeout and stops waiting, returning
                // true as if the download had finished.
                while (!downloadDone)
                {                        
                    if (DateTime.UtcNow.Subtract(startDL).TotalMilliseconds > 30000)
                    {
                        Log.e("time out addDownloadSliceTask! sliceUrl: " + sliceUrl);
                        downloadDone = true;
                    }
                    
                    Thread.Sleep(10);
                }
                
                return true;
            }, onError);
        }

        /// <summary>
        /// Names of the wrapper children that hold the HD slices and the low-res sphere.
        /// </summary>
        public static string HDSliceWrapperGOName = "HDSliceWrapper";
        public static string LowSliceWrapperGOName = "LowResWrapper";
    }
}
