/*
 * Maps the project and slide data model onto folders on disk and onto Unity GameObject trees.
 * Project helpers resolve a per-project folder under a projects root, download and unzip the slide
 * container, and read or write projectDescr.json. Slide loading switches on slideType, then on
 * markerType and node kind, and builds a slide object with a SlideContent child that holds the
 * marker and one container per node, while the files they need arrive asynchronously. Every fetch
 * goes through downloadFileAsync, which can reuse existing files and completes relative URLs with
 * getCompleteUrl. Names taken from data pass through keepInside so they stay inside their target
 * folder. When config.show is false, files are still fetched but scene objects are mostly not
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CyneZo;
using CaldaDor;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CaldaDor.Photosphere;
using CallaZa;
using JalmeRia;
using RenraVo.SimpleUi.Commands;
using RenraVo.SimpleUi.Controls;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using Debug = UnityEngine.Debug;

/// <summary>
/// Defines all functions to load a Project and a slide based on the data model
/// </summary>
public static class LoadProjectExtension
{
    /// <summary>
    /// Multiplies the x scale of loaded 3D models, loading placeholders and 2D marker images, which
    /// mirrors them on x; with -1, a node scale of (2, 1, 1) becomes (-2, 1, 1).
    /// </summary>
    public const float flipAxisFixForScaleValues = -1;
    /// <summary>
    /// Name of the child under each slide object that holds markers and nodes; getSlideContentGO
    /// finds it by this exact name, so sphere and click lookups depend on it.
    /// </summary>
    public const string slideContentGOName = "SlideContent";
    /// <summary>
    /// Prefix joined with the marker name by getPhotoSphereGOName, so a marker named A gives
    /// "SphereV3 A"; getSphereGO searches for that name under SlideContent.
    /// </summary>
    private const string sphereGOPrefixName = "SphereV3 ";

    /// <summary>
    /// Folder names joined onto the outer user folder or onto a project cache folder with getChild.
    /// </summary>
    private const string HB_PROJECTS_FOLDER = "Projects";
    private const string HB_TEMP_FILE_CACHE_FOLDER = "Cache";
    private const string FLOORPLAN_FOLDERNAME = "floorplans";
    private const string cachedThumbsFolder = "cachedThumbs";

    /// <summary>
    /// Resolves the outer user-facing folder without warning if it is absent. On iOS, a folder
    /// outside IO.persistentDataPath only produces three error log lines; the folder is still
    /// returned, so callers always get a path.
    /// </summary>
    public static FileX getOuterZenterioFolder()
    {
        var zenterioFolder = IO.getFolderForUserFriendlyInteraction("Zenterio", warnIfNotExists: false);
        if (SystemHelper.is_iOS() && !zenterioFolder.getFullPath().StartsWith(IO.persistentDataPath))
        {
            Debug.LogError("All persistent files have to be in a subfolder of IO.persistentDataPath, otherwise on iOS this will not work");
            Debug.LogError("   > zenterioFolder.getFullPath()=" + zenterioFolder.getFullPath());
            Debug.LogError("   > IO.persistentDataPath     =" + IO.persistentDataPath);
        }
        return zenterioFolder;
    }

    /// <summary>
    /// Root for all project folders, created on first use; every folder from getProjectFolder lies
    /// directly below it.
    /// </summary>
    public static FileX getHoloProjectsFolder()
    {
        return getOuterZenterioFolder().getChild(HB_PROJECTS_FOLDER).createDirIfNeeded();
    }

    /// <summary>
    /// Cache folder next to the projects root, created on demand.
    /// </summary>
    public static FileX getTempFileCacheFolder()
    {
        return getOuterZenterioFolder().getChild(HB_TEMP_FILE_CACHE_FOLDER).createDirIfNeeded();
    }

    /// <summary>
    /// Folder name is the numeric id when hasValidId is true, otherwise projectFileName; id 42
    /// gives Projects/42. Returns null only when the id is invalid and projectFileName is null. The
    /// folder is created as a side effect.
    /// </summary>
    public static FileX getProjectFolder(this Project proj)
    {
        if (!proj.hasValidId())
        {
            if (proj.projectFileName == null)
            {
                Debug.LogError("both id and projectFileName are null for " + proj);
                return null;
            }
             return getHoloProjectsFolder().getChild(proj.projectFileName).createDirIfNeeded();
        }
        return getHoloProjectsFolder().getChild("" + proj.id).createDirIfNeeded();
    }

    public static Project loadProjDescFromFile(this FileX pathToJsonFile)
    {
        // A wrong file name is only logged; the file is still parsed as a Project.
        if (!"projectDescr.json".Equals(pathToJsonFile.getFileName()))
        {
            Log.e("should be projectDescr.json but was pathToJsonFile.getFileName()=" + pathToJsonFile.getFileName());
        }
        return pathToJsonFile.loadJsonFile<Project>();
    }

    /// <summary>
    /// Same slides.json name that downloadSlideContainer reads after unzipping.
    /// </summary>
    public static FileX getSlideContainerFileUnzipped(this Project self)
    {
        return getProjectFolder(self).getChild("slides.json", true);
    }

    public static FileX getProjectDescrJsonFile(this Project self)
    {
        // Matches the name saveProjectToJson writes and loadProjDescFromFile expects.
        return getProjectFolder(self).getChild("projectDescr.json");
    }

    /// <summary>
    /// Builds cachedThumbs/thumb_&lt;id&gt; inside the given cache folder, creating cachedThumbs
    /// but not the file; id 7 gives cachedThumbs/thumb_7.
    /// </summary>
    public static FileX getThumbnailFilename(this Project p, FileX projectCacheFolder)
    {
        var cacheThumbsFolder = projectCacheFolder.getChild(cachedThumbsFolder);
        cacheThumbsFolder.createDirIfNeeded();
        var update = cacheThumbsFolder.getChild("thumb_" + p.id);
        return update;
    }

    /// <summary>  
    /// Download the project with all the necessary files   
    /// </summary>
    /// <returns>callback with the path to the unzipped project folder containing all data</returns>
    public static bool downloadSlideContainer(this Project self, FileX projectCacheFolder, Action<SlideContainer> onSlideContainerLoaded)
    {
        // Chains three asynchronous steps: download the archive, unzip it straight into
        // projectCacheFolder, then parse slides.json from that folder and pass it on. Returns
        // false at once for an invalid id, in which case the callback never runs; true only means
        // the download was started.
        return downloadZippedSlideContainerFile(self, projectCacheFolder, (holoZipFIle) =>
        {
            ZipHelper.unzipAsync(holoZipFIle, projectCacheFolder, (a) =>
            {
                // Because the archive is extracted into the cache folder root, slides.json must
                // sit at the top level of the archive.
                var holo = projectCacheFolder.getChild("slides.json", true).loadJsonFile<SlideContainer>();
                onSlideContainerLoaded.Invoke(holo);
            });
        });
    }

    [Obsolete("use project.downloadSlideContainer instead")]
    public static bool downloadZippedSlideContainerFile(this Project self, FileX projectCacheFolder, Action<FileX> onSlideContainerZipLoaded)
    {
        // Without a valid id there is neither a URL nor a file name to build, so nothing is
        // started.
        if (!self.hasValidId())
        {
            Debug.LogError("loadHoloProjectFromWeb: Invalid project " + self);
            return false;
        }
        // The thumbnail download is started without waiting for it or checking its result; it runs
        // independently of the archive download.
        if (!self.thumbnailUrl.isNullOrEmpty())
        {
            new Downloader().downloadThumnailForProject(self, projectCacheFolder);
        }

        var holoUrl = self.fileUrl;
        // The archive is stored as <id>.holo in the cache folder, e.g. 42.holo.
        var holoFile = new FileX(projectCacheFolder, self.id + ".holo");
        // Passing false skips the existing-file shortcut in downloadFileAsync, so whether to fetch
        // again is left to downloadToFileIfNeededAsync.
        downloadFileAsync(holoFile, holoUrl, false, onSlideContainerZipLoaded);
        return true;
    }

    /// <summary>
    /// Writes projectDescr.json into parentFolder, the name loadProjDescFromFile checks for. Any
    /// exception is logged and turned into false.
    /// </summary>
    public static bool saveProjectToJson(this Project p, FileX parentFolder)
    {
        try
        {
            return IO.saveToJsonFile(p, parentFolder.getChild("projectDescr.json"));
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
        return false;
    }

    public static string getShareUrlForHolo(this Project self)
    {
        // No share link without a valid id; otherwise the id is appended to a fixed page address.
        if (!self.hasValidId()) return null;
        return "https://app.service.example/explore?page=details&id=" + self.id;
    }

    #region Floorplans
    /// <summary>
    /// Every floorplan of a project shares the floorplans subfolder of the project folder, which is
    /// created if needed.
    /// </summary>
    internal static FileX getFloorplanFolder(this Floorplan floorplan, FileX projectFolder)
    {
        return projectFolder.getChild(FLOORPLAN_FOLDERNAME).createDirIfNeeded();
    }

    /// <summary>get the filename
    /// DOES NOT CREATE THE FOLDER
    /// </summary>
    internal static FileX getUploadedFloorplanFilename(this Floorplan floorplan, FileX floorplanFolder)
    {
        // The f_ prefix plus the SHA1 of the URL makes the same URL always map to the same file. A
        // null floorplan or a missing url, meaning not yet uploaded, gives null.
        if (floorplan == null) return null;
        if (floorplan.url.isNullOrEmpty())
        {
            return null;
        }
        return floorplanFolder.getChild("f_" + floorplan.url.aEx_GetSHA1Hash());
    }

    /// <summary>
    /// Prefers the copy downloaded under the URL hash name and falls back to
    /// localPathToFloorplanImg when that copy is absent or there is no url; returns null when
    /// neither is set. Creates the floorplans folder as a side effect.
    /// </summary>
    internal static FileX getFloorplanToShow(this Floorplan floorplan, FileX projectFolder)
    {
        if (floorplan == null) return null;
        // getUploadedFloorplanFilename returns null without a url, and isNotNullAndExists accepts
        // that null.
        var downloadedFloorpalnImg = floorplan.getUploadedFloorplanFilename(floorplan.getFloorplanFolder(projectFolder));
        if (downloadedFloorpalnImg.isNotNullAndExists())
        {
            return downloadedFloorpalnImg;
        }
        return floorplan.localPathToFloorplanImg;
    }

    [Obsolete("use getFloorplanToShow", true)]
    internal static FileX getFloorplanFilename(this Floorplan floorplan, FileX targetProjectFolder)
    {
        if (floorplan == null) return null;
        var folder = new FileX(targetProjectFolder, FLOORPLAN_FOLDERNAME).createDirIfNeeded();
        if (floorplan.url.isNullOrEmpty())
        {
            if (floorplan.localPathToFloorplanImg == null)
            {
                Log.e("Must be a not yet uploaded floorplan, but path to img was null");
            }
            return new FileX(folder, floorplan.localPathToFloorplanImg.getFileName());
        }
        return new FileX(folder, "f_" + floorplan.url.aEx_GetSHA1Hash());
    }

    /// <summary>
    /// Copies the local image to the URL-hash name so getFloorplanToShow finds it once the
    /// floorplan has a url. A missing local file or a missing url is logged and nothing is copied.
    /// </summary>
    internal static void renameWithUrl(this Floorplan floorplan, FileX targetProjectFolder)
    {
        if (floorplan.localPathToFloorplanImg == null || !floorplan.localPathToFloorplanImg.exists)
        {
            Debug.Log("can't rename floorplan localpath either null or doesn't exist");
            Debug.Log("local path: " + floorplan.localPathToFloorplanImg);
            return;
        }
        var folder = targetProjectFolder.getChild(FLOORPLAN_FOLDERNAME).createDirIfNeeded();
        if (floorplan.url.isNullOrEmpty())
        {
            Debug.LogError("Can't move floorplan to the correct folder, the url doesn't exist");
            return;
        }
        var targetFile = folder.getChild("f_" + floorplan.url.aEx_GetSHA1Hash());
        // The local file stays where it is; only a copy is added, without overwriting.
        floorplan.localPathToFloorplanImg.copyTo(targetFile, overwrite: false);
    }

    /// <summary>
    /// Downloads into the same hash-named path that getFloorplanToShow checks, reusing an existing
    /// file; onDone is optional.
    /// </summary>
    internal static void downloadFloorplan(this Floorplan floorplan, FileX targetProjectFolder, Action<FileX> onDone)
    {
        var targetFile = getUploadedFloorplanFilename(floorplan, getFloorplanFolder(floorplan, targetProjectFolder));
        downloadFileAsync(targetFile, floorplan.url, neverDownloadIfFileExists: true, callback: downloadedFile =>
        {
            if (onDone != null) onDone.Invoke(downloadedFile);
        });
    }
    #endregion

    [Obsolete("use loadSlideV2 instead")]
    public static bool loadSlide(this Slide slide, HoloConfig config, FileX targetExtractFolder, GameObject slideParentGo = null)
    {
        if (slide == null) return false;
        switch (slide.slideType)
        {
            case "ar":
                // When config.show is false, no GameObjects are created and null parents are
                // passed, so marker and node setup only fetch files.
                if (config.show)
                {
                    var slideObj = new GameObject(slide.slideName);
                    if (slideParentGo != null) slideParentGo.aEx_addChild(slideObj);

                    var slideContent = slideObj.aEx_addChild(new GameObject(slideContentGOName));
                    // Stored on the slide so getSlideContentGO, getSphereGO and
                    // setOnClickCommandOnSphere can later find this tree.
                    slide.createdSlideObject = slideObj;
                    setupMarkerForSlide(slide, config, slideObj, slideContent, targetExtractFolder);
                    addAllSlideNodes(slide, config, slideContent, targetExtractFolder);
                    slide.showAllMeasurementLines(slideContent);
                    slide.showAllMeasurementWalls(slideContent);
                    AnalyticsHelper.TrackEvent("LoadSlide", "Type 3D");
                }
                else
                {
                    setupMarkerForSlide(slide, config, null, null, targetExtractFolder);
                    addAllSlideNodes(slide, config, null, targetExtractFolder);
                }
                break;
            case "html":
                // htmlPath is first resolved inside the extract folder; if no such file exists,
                // the raw htmlPath is handed to Application.OpenURL, so it can also be a remote
                // address.
                var htmlFile = targetExtractFolder.getChild(slide.htmlPath, true);
                if (htmlFile.exists)
                {
                    Debug.Log("Displaying html: " + htmlFile);
                    Application.OpenURL(htmlFile.path);
                }
                else
                {
                    Debug.Log("local file not found, instead will use slide.htmlPath=" + slide.htmlPath);
                    Application.OpenURL(slide.htmlPath);
                }
                AnalyticsHelper.TrackEvent("LoadSlide", "Type HTML");
                break;
            case "floorplan":
                // Only downloads the floorplan image; the callback just records an analytics event
                // and no scene object is created.
                downloadFloorplan(slide.floorplanDetails, targetExtractFolder, loadedFloorplan =>
                {
                    AnalyticsHelper.TrackEvent("LoadSlide", "Type Floorplan");
                });
                break;
            default:
                Debug.LogError("Slide not shown, unsupported slideType=" + slide.slideType);
                AnalyticsHelper.TrackEvent("LoadSlide", "Unsupported", slide.slideType);
                return false;
        }
        return true;
    }

    /// <summary>
    /// <param name="onError">Will be called some time in the future if something goes wrong</param>
    /// </summary>
    public static bool loadSlideV2(this Slide slide, HoloConfig config, FileX targetExtractFolder, Action<Exception> onError, GameObject slideParentGo = null)
    {
        if (slide == null) return false;
        switch (slide.slideType)
        {
            case "ar":
                if (config.show)
                {
                    var slideObj = new GameObject(slide.slideName);
                    if (slideParentGo != null) slideParentGo.aEx_addChild(slideObj);

                    var slideContent = slideObj.aEx_addChild(new GameObject(slideContentGOName));
                    slide.createdSlideObject = slideObj;
                    setupMarkerForSlideV2(slide, config, slideObj, slideContent, targetExtractFolder, onError);
                    addAllSlideNodes(slide, config, slideContent, targetExtractFolder);
                    slide.showAllMeasurementLines(slideContent);
                    slide.showAllMeasurementWalls(slideContent);
                    AnalyticsHelper.TrackEvent("LoadSlide", "Type 3D");
                }
                else
                {
                    setupMarkerForSlideV2(slide, config, null, null, targetExtractFolder, onError);
                    addAllSlideNodes(slide, config, null, targetExtractFolder);
                }
                break;
            case "html":
                var htmlFile = targetExtractFolder.getChild(slide.htmlPath, true);
                if (htmlFile.exists)
                {
                    Debug.Log("Displaying html: " + htmlFile);
                    Application.OpenURL(htmlFile.path);
                }
                else
                {
                    Debug.Log("local file not found, instead will use slide.htmlPath=" + slide.htmlPath);
                    Application.OpenURL(slide.htmlPath);
                }
                AnalyticsHelper.TrackEvent("LoadSlide", "Type HTML");
                break;
            case "floorplan":
                // The task holds a queue worker by polling every 10 ms until the download callback
                // sets downloadDone or 30000 ms have passed. A download finishing after 2 s holds
                // the task for about 2 s.
                config.downloadQueue.addTask(() =>
                {
                    bool downloadDone = false;
                    var startTime = DateTime.UtcNow;
                    downloadFloorplan(slide.floorplanDetails, targetExtractFolder, loadedFloorplan =>
                    {
                        AnalyticsHelper.TrackEvent("LoadSlide", "Type Floorplan");
                        downloadDone = true;
                    });
                    while (!downloadDone)
                    {
                        // On timeout only an error is logged; the loop ends the same way as after
                        // a finished download.
                        if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > 30 * 1000)
                        {
                            Debug.LogError("time out download floor plan!");
                            downloadDone = true;
                        }
                        System.Threading.Thread.Sleep(10);
                    }
                    // The queue sees true both after a finished download and after a timeout.
                    return true;
                }, onError);
                break;
            default:
                Debug.LogError("Slide not shown, unsupported slideType=" + slide.slideType);
                AnalyticsHelper.TrackEvent("LoadSlide", "Unsupported", slide.slideType);
                return false;
        }
        return true;
    }

    /// <summary>
    /// With a markerUrl, the file is saved as origFile, or as markerForSlide&lt;slideName&gt; when
    /// origFile is empty, and an existing copy is reused; the callback runs later. Without a
    /// markerUrl, the callback runs synchronously with the local marker path inside the extract
    /// folder.
    /// </summary>
    public static void downloadMarkerImage(this Slide slide, FileX extractTo, Action<FileX> callback)
    {
        if (slide.markerUrl != null)
        {
            string origFileName = slide.origFile;
            if (String.IsNullOrEmpty(origFileName))
            {
                Debug.LogWarning("presiJson.origFile was empty, will use fallback name for marker");
                origFileName = "markerForSlide" + slide.slideName;
            }
            // keepInside replaces names that would leave extractTo, such as ones containing "..",
            // with their hash.
            FileX fileDestinationName = extractTo.getChild(origFileName).keepInside(extractTo, origFileName);
            downloadFileAsync(fileDestinationName, slide.markerUrl, neverDownloadIfFileExists: true, callback: callback);
        }
        else
        {
            callback.Invoke(extractTo.getChild(slide.marker, true));
        }
    }

    internal static string getPhotoSphereGOName(this MarkerV3 markerV3)
    {
        return sphereGOPrefixName + markerV3.name;
    }

    /// <summary>
    /// Adds the handler to every direct child of the sphere object. Because it uses +=, calling
    /// this twice makes each click run the handler twice. It does nothing if the slide is not built
    /// or has no sphere.
    /// </summary>
    internal static void setOnClickCommandOnSphere(this Slide slide, UnityEngine.Events.UnityAction<PointerEventData> onSphereClicked)
    {
        if (slide.createdSlideObject == null)
        {
            return;
        }
        var sphereGo = slide.getSphereGO();
        if (sphereGo == null)
        {
            return;
        }
        sphereGo.ForEachChild(child =>
        {
            var c = child.aEx_GetOrAddComponent<OnClickCommand>();
            c.onClick += onSphereClicked;
        });
    }

    /// <summary>
    /// Null until the slide has been built by loadSlide or loadSlideV2.
    /// </summary>
    private static GameObject getSlideContentGO(this Slide slide)
    {
        if (slide.createdSlideObject == null)
        {
            return null;
        }
        return slide.createdSlideObject.aEx_GetChild(slideContentGOName);
    }

    /// <summary>
    /// The sphere object lives under SlideContent with the name from getPhotoSphereGOName; null if
    /// the slide object, markerV3 or SlideContent is missing.
    /// </summary>
    private static GameObject getSphereGO(this Slide slide)
    {
        if (slide.createdSlideObject == null || slide.markerV3 == null)
        {
            return null;
        }
        var go = getSlideContentGO(slide);
        if (go == null)
        {
            return null;
        }
        return go.aEx_GetChild(getPhotoSphereGOName(slide.markerV3));
    }
        

    /// <summary>
    /// Counts children of the HD slice wrapper first and falls back to the low-quality wrapper only
    /// when there are none; true if either wrapper has children.
    /// </summary>
    internal static bool hasSlicesGO(this Slide slide)
    {
        var count = slide.getSphereGO().aEx_GetChild(PhotosphereFactory.HDSliceWrapperGOName).aEx_GetChildCount();
        if (count == 0)
        {
            // perform low quality check
            count = slide.getSphereGO().aEx_GetChild(PhotosphereFactory.LowSliceWrapperGOName).aEx_GetChildCount();
        }
        return count > 0;
    }

    /// <summary>
    /// Switches on markerType. Cube and sphere markers are built synchronously as a photosphere. 2D
    /// and 3D markers are downloaded first and built in callbacks, so they appear after this method
    /// returns. NONE adds nothing, and "-1" only logs a warning.
    /// </summary>
    private static void setupMarkerForSlide(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX targetExtractFolder)
    {
        switch (slide.markerType)
        {
            case "TYPE_CUBE":
            case "TYPE_SPHERE":
                if (config.show)
                {
                    var sphereContainer = PhotosphereFactory.newPhotosphere(slide, config, targetExtractFolder);
                    // The photosphere is turned by the marker rotation before it is attached to
                    // SlideContent.
                    if (sphereContainer != null) sphereContainer.transform.localRotation = slide.markerV3.getUnityRotation();
                    slideContent.aEx_addChild(sphereContainer);
                    // Sphere markers keep the slide at the camera, while 2D and 3D markers get a
                    // MarkerEventListener instead.
                    slideObj.aEx_GetOrAddComponent<StayAtCamera>();
                    AnalyticsHelper.TrackEvent("setupMarker", "Showing Sphere Marker");
                }
                else
                {
                    // Without show the photosphere is still created, so its files get fetched;
                    // progress under createSphereObject_<slideName> goes from 0 to 100 around it
                    // and the result is dropped.
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 0, false);
                    var sphereContainer = PhotosphereFactory.newPhotosphere(slide, config, targetExtractFolder);
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 100, false);
                }
                break;
            case "TYPE_2D":
                // The callback may run after this method returns; slideObj and slideContent are
                // null when not showing, which is why config.show is checked again inside.
                downloadMarkerImage(slide, targetExtractFolder, pathToImg =>
                {
                    if (config.show)
                    {
                        slide.markerPathAbsolute = pathToImg;
                        GameObject markerGO;
                        System.Action markerFoundFirstTimeCallback;
                        slide.new2DMarkerImage(config, out markerGO, out markerFoundFirstTimeCallback);
                        slideContent.aEx_addChild(markerGO);
                        slideObj.aEx_GetOrAddComponent<MarkerEventListener>().setup(slide, markerFoundFirstTimeCallback: markerFoundFirstTimeCallback);
                        // For 2D markers the slide is lowered by 0.5 on y and its content turned
                        // 180 degrees around y; 3D markers use (270, 180, 0) in loadCloudMarker
                        // instead.
                        slideObj.transform.localPosition = new Vector3(0, -0.5f, 0);
                        slideContent.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                });
                break;
            case "TYPE_3D":
                // The point cloud zip is saved under pointcloudName in the extract folder and
                // unzipped into a sibling folder named pointcloudUuid; both names pass through
                // keepInside.
                var targetFile = targetExtractFolder.getChild(slide.pointcloudName).keepInside(targetExtractFolder, slide.pointcloudName);
                downloadFileAsync(targetFile, slide.pointcloudUrl, neverDownloadIfFileExists: true, callback: (pathToCloudZip) =>
                {
                    var cloudUnzipFolder = pathToCloudZip.parentDir.getChild(slide.pointcloudUuid).keepInside(pathToCloudZip.parentDir, slide.pointcloudUuid);
                    // An existing folder is taken as already extracted, so unzipping is skipped
                    // and the marker is loaded at once.
                    if (!cloudUnzipFolder.exists)
                    {
                        ZipHelper.unzipAsync(pathToCloudZip, cloudUnzipFolder, (a) =>
                        {
                            loadCloudMarker(slide, config, slideObj, slideContent, cloudUnzipFolder);
                        });
                    }
                    else
                    {
                        loadCloudMarker(slide, config, slideObj, slideContent, cloudUnzipFolder);
                    }
                });
                break;
            case "NONE":
                break;
            case "-1":
                Debug.LogWarning("slide json corrupted, markertype -1 should be converted to NONE by web frontend");
                break;
            default:
                Debug.LogError("Marker ignored! unsupported slide.markerType=" + slide.markerType);
                if (config.show) AnalyticsHelper.TrackEvent("setupMarker", "Unsupported", slide.markerType);
                break;
        }
    }

    /// <summary>
    /// Same switch as setupMarkerForSlide, except that cube and sphere markers go through
    /// PhotosphereFactory.addToDownloadQueueIfNeeded with onError, and "-1" is logged as an error
    /// instead of a warning.
    /// </summary>
    private static void setupMarkerForSlideV2(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX targetExtractFolder, Action<Exception> onError)
    {
        switch (slide.markerType)
        {
            case "TYPE_CUBE":
            case "TYPE_SPHERE":
                if (config.show)
                {
                    // The progress calls wrap only the queueing call, which can return before the
                    // sphere's files have arrived.
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 0, false);
                    var sphereContainer = PhotosphereFactory.addToDownloadQueueIfNeeded(slide, config, targetExtractFolder, onError);
                    ProgressScreen.showProgress("createSphereObject_" + slide.slideName, 100, false);
                    if (sphereContainer != null) sphereContainer.transform.localRotation = slide.markerV3.getUnityRotation();
                    slideContent.aEx_addChild(sphereContainer);
                    slideObj.aEx_GetOrAddComponent<StayAtCamera>();
                    AnalyticsHelper.TrackEvent("setupMarker", "Showing Sphere Marker");
                }
                else
                {
                    // Without show the sphere is still queued so its files are fetched; the result
                    // is dropped.
                    var sphereContainer = PhotosphereFactory.addToDownloadQueueIfNeeded(slide, config, targetExtractFolder, onError);
                }
                break;
            case "TYPE_2D":
                downloadMarkerImage(slide, targetExtractFolder, pathToImg =>
                {
                    if (config.show)
                    {
                        slide.markerPathAbsolute = pathToImg;
                        GameObject markerGO;
                        System.Action markerFoundFirstTimeCallback;
                        slide.new2DMarkerImage(config, out markerGO, out markerFoundFirstTimeCallback);
                        slideContent.aEx_addChild(markerGO);
                        slideObj.aEx_GetOrAddComponent<MarkerEventListener>().setup(slide, markerFoundFirstTimeCallback: markerFoundFirstTimeCallback);
                        slideObj.transform.localPosition = new Vector3(0, -0.5f, 0);
                        slideContent.transform.localRotation = Quaternion.Euler(0, 180, 0);
                    }
                });
                break;
            case "TYPE_3D":
                var targetFile = targetExtractFolder.getChild(slide.pointcloudName).keepInside(targetExtractFolder, slide.pointcloudName);
                downloadFileAsync(targetFile, slide.pointcloudUrl, neverDownloadIfFileExists: true, callback: pathToCloudZip =>
                {
                    var cloudUnzipFolder = pathToCloudZip.parentDir.getChild(slide.pointcloudUuid).keepInside(pathToCloudZip.parentDir, slide.pointcloudUuid);
                    if (!cloudUnzipFolder.exists)
                    {
                        ZipHelper.unzipAsync(pathToCloudZip, cloudUnzipFolder, (a) =>
                        {
                            loadCloudMarker(slide, config, slideObj, slideContent, cloudUnzipFolder);
                        });
                    }
                    else
                    {
                        loadCloudMarker(slide, config, slideObj, slideContent, cloudUnzipFolder);
                    }
                });
                break;
            case "NONE":
                break;
            case "-1":
                Debug.LogError("slide json corrupted, markertype -1 should be converted to NONE by web frontend");
                break;
            default:
                Debug.LogError("Marker ignored! unsupported slide.markerType=" + slide.markerType);
                if (config.show) AnalyticsHelper.TrackEvent("setupMarker", "Unsupported", slide.markerType);
                break;
        }
    }

    /// <summary>
    /// Last step for 3D markers, run after the point cloud is unzipped. A missing folder is logged
    /// and nothing is built. Only when showing is the marker model created and attached, with its
    /// first-found callback wired to MarkerEventListener.
    /// </summary>
    private static void loadCloudMarker(this Slide slide, HoloConfig config, GameObject slideObj, GameObject slideContent, FileX cloudUnzipFolder)
    {
        if (!cloudUnzipFolder.exists)
        {
            Debug.LogError("marker file for " + slide.slideName + " missing!");
            return;
        }
        if (config.show)
        {
            // The first .yaml file in the folder becomes markerPathAbsolute; new3DMarkerModel then
            // looks for the obj file in that file's folder.
            var yamlFile = cloudUnzipFolder.getYamlFileIn();
            slide.markerPathAbsolute = yamlFile;
            GameObject markerGO;
            System.Action markerFoundFirstTimeCallback;
            slide.new3DMarkerModel(config, out markerGO, out markerFoundFirstTimeCallback);
            slideContent.aEx_addChild(markerGO);
            slideObj.aEx_GetOrAddComponent<MarkerEventListener>().setup(slide, markerFoundFirstTimeCallback: markerFoundFirstTimeCallback);
            slideContent.transform.localRotation = Quaternion.Euler(270, 180, 0);
        }
    }

    private static void addAllSlideNodes(this Slide slide, HoloConfig config, GameObject slideObj, FileX extractTo)
    {
        // A null or empty node list returns early, so a slide without nodes gets no node
        // containers.
        if (slide.nodes.isNullOrEmpty()) return;
        var nodesCount = slide.nodes.Count;
        if (nodesCount < 0)
        {
            Debug.LogWarning("Slide " + slide + " has no children");
        }
        // Nodes are added in list order; group nodes recurse through addSlideNode.
        for (int i = 0; i < nodesCount; i++)
        {
            var n = slide.nodes[i];
            slide.addSlideNode(n, config, slideObj, extractTo);
        }
    }

    /// <summary>
    /// Routes group nodes to addGroupForGroupNode and all others to addSlideObjectForNode.
    /// Exceptions thrown synchronously are logged and swallowed, so one bad node does not stop its
    /// siblings; failures inside later callbacks are not caught here.
    /// </summary>
    public static void addSlideNode(this Slide slide, Node slideNode, HoloConfig config, GameObject slideObj, FileX extractTo)
    {
        try
        {
            if (slideNode.isModelGroupNode())
            {
                slide.addGroupForGroupNode(slideNode, config, slideObj, extractTo);
            }
            else
            {
                slide.addSlideObjectForNode(slideObj, slideNode, config, extractTo);
            }
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Creates a "Layer &lt;displayName&gt;" object under the parent only when showing and links
    /// the node to it. Child nodes are processed either way, so their files download even without
    /// show, with a null parent.
    /// </summary>
    private static void addGroupForGroupNode(this Slide slide, Node layerNode, HoloConfig config, GameObject parentObj, FileX extractTo)
    {
        var list = layerNode.nodes;
        GameObject layerObj = null;
        if (config.show)
        {
            layerObj = parentObj.aEx_addChild(new GameObject("Layer " + layerNode.displayName));
            layerNode.linkedGameObjectRef = layerObj;
            layerNode.getGroupVisibility();
        }

        foreach (var n in list)
        {
            slide.addSlideNode(n, config, layerObj, extractTo);
        }
    }

    /// <summary>
    /// Name of a node container, e.g. "Node Chair" for displayName Chair.
    /// </summary>
    internal static string getNodeGOName(this Node n)
    {
        return "Node " + n.displayName;
    }

    /// <summary>
    /// Everything inside the lambda runs once newSlideObject delivers the loaded object. The
    /// container is created with the node's position and rotation, its children are cleared, then
    /// the object is attached, culling and color are applied, and a click command is wired.
    /// </summary>
    private static void addSlideObjectForNode(this Slide slide, GameObject slideObj, Node n, HoloConfig config, FileX extractTo)
    {
        newSlideObject(n, config, extractTo, slide, nodeObj =>
        {
            GameObject nodeContainer = null;
            if (config.show)
            {
                nodeContainer = slideObj.aEx_addChild(new GameObject(n.getNodeGOName()));
                nodeContainer.transform.localPosition = n.GetUnityPosition();
                nodeContainer.transform.localRotation = n.GetUnityRotation();
                nodeContainer.aEx_addChild(n.newLoadingAnimation(config));
            }
            nodeContainer.aEx_destroyAllChildren();

            // A failed load leaves an empty container; the error is logged only when showing.
            if (nodeObj == null)
            {
                if (config.show) Debug.LogError("Could not load model for " + n);
                return;
            }
            nodeContainer.aEx_addChild(nodeObj);

            // Styling errors are logged but do not stop the command wiring below.
            try
            {
                // A texSide below 0 leaves the shader unchanged; 0 also changes nothing inside
                // setCullingModeForGO.
                if (n.texSide >= 0)
                {
                    // only set if not default value 
                    n.setCullingModeForGO(nodeObj);
                }
                if (!string.IsNullOrEmpty(n.color))
                {
                    nodeObj.aEx_setColor(n.getColor());
                }
            }
            catch (Exception e)
            {
                Debug.Log(e);
            }

            // Command files are queued for download regardless of show; a click handler is
            // attached only when showing and a factory callback is set.
            if (n.command != null)
            {
                downloadCommandAssetsIfNeeded(n.command, extractTo, config.downloadQueue);
                if (config.onCreateCommandForNode != null && config.show)
                {
                    var commandToExecute = config.onCreateCommandForNode(n, extractTo, nodeObj);
                    setOnClickActionForFoundNodeRenderer(n, nodeObj, commandToExecute);
                }
            }
        });
    }

    /// <summary>
    /// Only attachFile and addSound commands have files to fetch. The queued task resolves the file
    /// name, which may need a HEAD request, downloads into extractTo while reusing an existing
    /// file, and waits with the same 10 ms polling and 30 s limit as other queued downloads.
    /// </summary>
    private static void downloadCommandAssetsIfNeeded(HoloCommand command, FileX extractTo, TaskQueue<bool> downloadQueue)
    {
        if (command.name.Equals("attachFile") || command.name.Equals("addSound"))
        {
            downloadQueue.addTask(() =>
            {
                bool downloadDone = false;
                var startTime = DateTime.UtcNow;
                command.getFileNameForCommandFile((filename) =>
                {
                    // The file name from command data passes through keepInside so it cannot leave
                    // extractTo.
                    var file = extractTo.getChild(filename, true).keepInside(extractTo, filename);
                    downloadFileAsync(file, command.getUrl(), neverDownloadIfFileExists: true, callback: imageFile =>
                    {
                        downloadDone = true;
                    });
                });
                while (!downloadDone)
                {
                    if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > 30 * 1000)
                    {
                        downloadDone = true;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                return true;
            });
        }
    }
    
    /// <summary>
    /// Attaches an OnClickCommand to every object with a MeshRenderer or SpriteRenderer under
    /// nodeObj. onClick is assigned with =, which replaces an earlier handler on those objects.
    /// Integrated models get a bigger hit box. An error is logged only when neither renderer type
    /// is found.
    /// </summary>
    private static void setOnClickActionForFoundNodeRenderer(Node n, GameObject nodeObj, UnityEngine.Events.UnityAction command)
    {
        MeshRenderer[] meshRenderer = nodeObj.GetComponentsInChildren<MeshRenderer>();
        foreach (MeshRenderer r in meshRenderer)
        {
            var oClick = r.gameObject.aEx_GetOrAddComponent<OnClickCommand>();
            if (n.isIntegratedModel())
            {
                oClick.forceBiggerHitbox = true;
            }
            oClick.onClick = new UnityEngine.Events.UnityAction<PointerEventData>((arg0) => command.Invoke());
            oClick.triggerInStereoMode = n.command.shouldEnableOnClickInStereoMode();
        }
        SpriteRenderer[] sprites = nodeObj.GetComponentsInChildren<SpriteRenderer>();
        foreach (SpriteRenderer s in sprites)
        {
            var oClick = s.gameObject.aEx_GetOrAddComponent<OnClickCommand>();
            oClick.onClick = new UnityEngine.Events.UnityAction<PointerEventData>(arg0 => command.Invoke());
            oClick.triggerInStereoMode = n.command.shouldEnableOnClickInStereoMode();
        }
        if (meshRenderer.Length == 0 && sprites.Length == 0)
        {
            Debug.LogError("Can't find any renderer in gameobject " + nodeObj + ", not possible to add command " + n.command + " from node " + n);
        }
    }

    /// <summary>
    /// texSide 1 switches the shader to Custom/CullFront and 2 to Custom/CullOff; 0 keeps the
    /// current shader, and any other value is logged.
    /// </summary>
    private static void setCullingModeForGO(this Node n, GameObject result)
    {
        switch (n.texSide)
        {
            case 0:
                // only set if not default value
                break;
            case 1:
                result.aEx_setShader("Custom/CullFront");
                break;
            case 2:
                result.aEx_setShader("Custom/CullOff");
                break;
            default:
                Debug.LogError("Invalid value in n.texSide=" + n.texSide);
                break;
        }
    }
    #region markers
    /// <summary>
    /// The wrapper is tagged and mirrored on z, and is returned before its model arrives, because
    /// the first obj file next to markerPathAbsolute is loaded asynchronously and attached when
    /// ready. When the marker is found the first time, the wrapper is tinted white with alpha 0.3.
    /// </summary>
    private static void new3DMarkerModel(this Slide slide, HoloConfig config, out GameObject markerGO, out System.Action markerFoundFirstTimeCallback)
    {
        var wrapper = new GameObject("3D Marker for " + slide.slideName);
        wrapper.aEx_setTagSmart("MarkerUiTag");
        wrapper.transform.localScale = new Vector3(1, 1, -1);
        config.modelLoader.load(slide.markerPathAbsolute.parentDir.findFirstChildOfType("obj"), (model) =>
        {
            wrapper.aEx_addChild(model);
        }, newProgressListener("marker3d"), false, true);
        markerFoundFirstTimeCallback = () =>
        {
            wrapper.aEx_setColor(new Color(1, 1, 1, 0.3f));
        };
        markerGO = wrapper;
    }

    /// <summary>
    /// Shows the marker image at alpha 0.5 and hides it when the marker is found the first time.
    /// Scale first maps the sprite's larger side to 1, then applies markerWidth and markerHeight
    /// and mirrors x. Bounds 2 by 1 with width 0.3 and height 0.15 give factor 0.5 and scale
    /// (-0.15, 0.075, 1).
    /// </summary>
    private static void new2DMarkerImage(this Slide slide, HoloConfig config, out GameObject markerGO, out System.Action markerFoundFirstTimeCallback)
    {
        markerGO = new GameObject("MarkerImage for " + slide.slideName);
        markerGO.aEx_setTagSmart("MarkerUiTag");
        var imgOrSprite = IO.loadAsset<Sprite>(slide.markerPathAbsolute);
        var spriteRenderer = markerGO.aEx_GetOrAddComponent<SpriteRenderer>();
        spriteRenderer.sprite = imgOrSprite;
        var color = spriteRenderer.color;
        color.a = 0.5f;
        spriteRenderer.color = color;
        float defaultScaleFactor = 1 / Math.Max(spriteRenderer.bounds.size.x, spriteRenderer.bounds.size.y);
        markerGO.transform.localScale = new Vector3(flipAxisFixForScaleValues * slide.markerWidth * defaultScaleFactor, slide.markerHeight * defaultScaleFactor, 1);
        // Turns the image from the sprite's upright plane to lie flat.
        markerGO.transform.localRotation = Quaternion.Euler(new Vector3(-90, -180, 0));

        markerFoundFirstTimeCallback = createHideMarkerListener(markerGO);
    }
    #endregion

    #region marker_listener
    /// <summary>
    /// Returns a closure that deactivates the marker; 2D markers use it as their first-found
    /// callback.
    /// </summary>
    private static Action createHideMarkerListener(GameObject markerGO)
    {
        return () => {markerGO.SetActive(false);};
    }
    #endregion

    #region SlideContainerExtensions
    [Obsolete("use fileX.loadJsonFile<SlideContainer> instead", true)]
    public static SlideContainer loadSlideContainerFromJson(this FileX slidesJsonFile)
    {
        return slidesJsonFile.loadJsonFile<SlideContainer>();
    }

    /// <summary>
    /// True when there is more than one top-level slide, or exactly one slide whose slideNodes list
    /// has more than one entry. [A] with A.slideNodes [B, C] gives true, [A] with [B] gives false,
    /// and a null or empty list gives false.
    /// </summary>
    public static bool holoHasMoreThenOneSlide(this SlideContainer holoSlides)
    {
        if (holoSlides.slides.isNullOrEmpty()) return false;
        bool hasSlidesInSlides = false;

        if (holoSlides.slides.Count == 1)
        {
            if (!holoSlides.slides[0].slideNodes.isNullOrEmpty())
            {
                hasSlidesInSlides = holoSlides.slides[0].slideNodes.Count > 1;
            }
        }

        return holoSlides.slides.Count > 1 || hasSlidesInSlides;
    }

    /// <summary>
    /// Depth-first search over the top-level slides and their nested slideNodes; the first match in
    /// list order wins. A warning is logged only here when nothing matches.
    /// </summary>
    public static Slide getSlideForId(this SlideContainer holo, long slideId)
    {
        for (int i = 0; i < holo.slides.Count; i++)
        {
            var sl = holo.slides[i];
            if (sl.sId.Equals(slideId))
            {
                return holo.slides[i];
            }
            if (!sl.slideNodes.isNullOrEmpty())
            {
                // Uses the private Slide overload for the nested levels.
                var s = getSlideForId(sl, slideId);
                if (s != null)
                {
                    return s;
                }
            }
        }
        Debug.LogWarning("Could not find slideId=" + slideId);
        return null;
    }

    /// <summary>
    /// Takes self plus its direct slideNodes, sorts them newest first, and walks adjacent pairs. It
    /// returns the earlier entry of the first pair whose first slide is strictly closer to the
    /// target time than the second, else the last (oldest) entry. With times 30, 20, 10 and target
    /// 18: 12 vs 2 goes on, 2 vs 8 returns 20. Ties go on.
    /// </summary>
    public static Slide getSlideWithSimilarTimestamp(this Slide self, Slide similarTimestampSlide)
    {
        if (self == null) return null;
        List<Slide> all = new List<Slide>();
        all.Add(self);
        if (!self.slideNodes.isNullOrEmpty()) all.AddRange(self.slideNodes);
        // The sort is newest first, so the loop moves from newer to older slides.
        all.sortByTimestamp();

        for (int i = 0; i < all.Count - 1; i++)
        {
            var previous = all[i];
            var prevDiff = similarTimestampSlide.getTimeStampUtc().Subtract(previous.getTimeStampUtc());
            var next = all[i + 1];
            var diff = similarTimestampSlide.getTimeStampUtc().Subtract(next.getTimeStampUtc());
            if (prevDiff.Duration() < diff.Duration())
            {
                return previous;
            }
        }
        return Enumerable.Last(all);
    }

    /// <summary>
    /// Sorts in place, newest first, because y is compared with x. List.Sort is not stable, so
    /// slides with equal timestamps may swap.
    /// </summary>
    public static void sortByTimestamp(this List<Slide> all)
    {
        all.Sort(delegate(Slide x, Slide y)
        {
            return y.getTimeStampUtc().CompareTo(x.getTimeStampUtc());
        });
    }

    /// <summary>
    /// Searches a slide's nested slideNodes recursively without logging, so only the
    /// container-level call warns. Callers check that slideNodes is not empty before calling.
    /// </summary>
    private static Slide getSlideForId(this Slide slide, long slideId)
    {
        for (int i = 0; i < slide.slideNodes.Count; i++)
        {
            var sl = slide.slideNodes[i];
            if (sl.sId.Equals(slideId))
            {
                return slide.slideNodes[i];
            }
            if (!sl.slideNodes.isNullOrEmpty())
            {
                var s = getSlideForId(slide.slideNodes[i], slideId);
                if (s != null)
                {
                    return s;
                }
            }
        }
        return null;
    }

    [Obsolete]
    public static Slide getNextSlide(this List<Slide> slides, Slide activeSlide)
    {
        for (int i = 0; i < slides.Count - 1; i++)
        {
            if(slides[i].Equals(activeSlide))
            {
                return slides[i + 1];
            }
        }
        return null;
    }

    [Obsolete]
    public static Slide getPreviousSlide(this List<Slide> slides, Slide activeSlide)
    {
        for (int i = 1; i < slides.Count; i++)
        {
            if (slides[i].Equals(activeSlide))
            {
                return slides[i - 1];
            }
        }
        return null;
    }

    [Obsolete]
    public static int getSlideIndexFor(this SlideContainer holoSlides, Slide s)
    {
        for (int i = 0; i < holoSlides.slides.Count; i++)
        {
            if (holoSlides.slides[i].Equals(s))
            {
                return i;
            }
        }
        return -1;
    }
    #endregion

    #region loadSlideContent
    /// <summary>
    /// Handles three node kinds: 2D images via loadNewImage, 3D objects via new3dModel, and
    /// otherwise a built-in model (only when showing). Animated nodes get two wrappers: an outer
    /// wrapper holds an animation wrapper, which holds the object. cinematicDuration is taken as
    /// milliseconds, so 4000 becomes 4.
    /// </summary>
    private static void newSlideObject(this Node n, HoloConfig config, FileX extractTo, Slide slide, Action<GameObject> OnObjectLoaded)
    {
        if (n.is2dImage())
        {
            loadNewImage(n, config, extractTo, result =>
            {
                // LookAtCam goes on the outer wrapper, so the animation moves the image inside
                // while the wrapper keeps facing the camera.
                if (n.animationKeyFrames != null)
                {
                    var animationWrapper = new GameObject("Animation Wrapper for " + n.displayName);
                    AnimationController.createAnimation(animationWrapper, n, slide.cinematicDuration / 1000f);
                    animationWrapper.aEx_addChild(result);
                    var wrapper = new GameObject("2D-Obj Wrapper for " + n.displayName);
                    wrapper.aEx_addChild(animationWrapper);
                    wrapper.aEx_GetOrAddComponent<LookAtCam>();
                    OnObjectLoaded.Invoke(wrapper);
                }
                else
                {
                    result.aEx_GetOrAddComponent<LookAtCam>();
                    OnObjectLoaded.Invoke(result);
                }
                AnalyticsHelper.TrackEvent("SlideObject", "Type 2D-Image");
            });
        }
        else if (n.is3dObject())
        {
            new3dModel(n, config, extractTo, result =>
            {
                if (result == null)
                {
                    OnObjectLoaded.Invoke(null);
                    return;
                }
                // Only loaded 3D models get the x-mirrored node scale; built-in assets below keep
                // the node scale unmirrored.
                result.transform.localScale = new Vector3(flipAxisFixForScaleValues * n.scale.x, n.scale.y, n.scale.z);
                if (n.animationKeyFrames != null)
                {
                    var animationWrapper = new GameObject("Animation Wrapper for " + n.displayName);
                    AnimationController.createAnimation(animationWrapper, n, slide.cinematicDuration / 1000f);
                    animationWrapper.aEx_addChild(result);
                    var wrapper = new GameObject("3D-Obj Wrapper for " + n.displayName);
                    wrapper.aEx_addChild(animationWrapper);
                    OnObjectLoaded.Invoke(wrapper);
                }
                else
                {
                    OnObjectLoaded.Invoke(result);
                }
                AnalyticsHelper.TrackEvent("SlideObject", "Type 3D-Model");
            });
        }
        else if (config.show)
        {
            // ressource, when set, wins over type as the asset name.
            var type = n.ressource != null ? n.ressource : n.type;
            var result = newModelFromAssets(type);
            if (result == null)
            {
                // On a missing built-in model the callback is never called, so
                // addSlideObjectForNode creates no container for this node.
                Debug.LogError("Node '" + n + "' could not be loaded, will be skipped");
                return;
            }
            result.transform.localScale = new Vector3(n.scale.x, n.scale.y, n.scale.z);
            
            if (n.animationKeyFrames != null)
            {
                var animationWrapper = new GameObject("Animation Wrapper for " + n.displayName);
                AnimationController.createAnimation(animationWrapper, n, slide.cinematicDuration / 1000f);
                animationWrapper.aEx_addChild(result);
                var wrapper = new GameObject("3D-Asset Wrapper for " + n.displayName);
                wrapper.aEx_addChild(animationWrapper);
                OnObjectLoaded.Invoke(wrapper);
            }
            else
            {
                OnObjectLoaded.Invoke(result);
            }
            AnalyticsHelper.TrackEvent("SlideObject", "Predefined Model");
        }
    }

    /// <summary>
    /// Reuses localThumbnail when that file exists and calls onLoaded synchronously. Otherwise it
    /// sets localThumbnail to &lt;sId&gt;.png in the cache folder before downloading, so the next
    /// call finds the file.
    /// </summary>
    public static void loadThumnailForSlide(this Slide s, FileX thumbCacheFolder, Action<FileX> onLoaded)
    {
        if (s.localThumbnail != null && s.localThumbnail.exists)
        {
            onLoaded(s.localThumbnail);
        }
        else
        {
            s.localThumbnail = thumbCacheFolder.getChild("" + s.sId + ".png");
            Downloader.downloadFileAsync(getCompleteUrl(s.thumbnailUrl), s.localThumbnail, true, onLoaded);
        }
    }

    /// <summary>
    /// Requests the player data for the id with a 30 s timeout. On error the callback gets null, so
    /// callers must handle null. An invalid project is only logged and the callback never runs.
    /// </summary>
    public static void downloadRemoteHoloProject(this Project holo, Action<HoloResponse> remoteHolo)
    {
        if (holo == null || !holo.hasValidId())
        {
            Debug.LogError("Cant get remote holo " + holo);
            return;
        }
        string holoUrl = "https://api.service.example/v2/projects/player/" + holo.id;
        var rest = new Rest(timeout: 30000);
        rest.get(getCompleteUrl(holoUrl), remoteHolo).setOnError(e =>
        {
            Log.e("Cant load holo from " + holoUrl, e);
            remoteHolo.Invoke(null);
        });
    }

    /// <summary>
    /// True only for a non-null response whose error is exactly not_found_error; a null response
    /// gives false.
    /// </summary>
    public static bool isHoloDeleted(this HoloResponse self)
    {
        return self != null && "not_found_error".Equals(self.error);
    }

    /// <summary>
    /// Keeps absolute http and https URLs unchanged and appends everything else to the fixed API
    /// base. "/v2/x" becomes base + "/v2/x", and a null input yields the base alone. The result is
    /// checked again, and an invalid URL is only logged and still returned.
    /// </summary>
    public static string getCompleteUrl(this string url)
    {
        Uri testUri;
        bool urlIsAbsoluteUri = Uri.TryCreate(url, UriKind.Absolute, out testUri)
            && (testUri.Scheme == Uri.UriSchemeHttp || testUri.Scheme == Uri.UriSchemeHttps);
        string absoluteOrCompletedUrl;
        if (urlIsAbsoluteUri)
        {
            absoluteOrCompletedUrl = url;
        }
        else
        {
            absoluteOrCompletedUrl = "https://api.service.example" + url;
        }

        bool absoluteOrCompletedUrlIsValid = Uri.TryCreate(absoluteOrCompletedUrl, UriKind.Absolute, out testUri)
            && (testUri.Scheme == Uri.UriSchemeHttp || testUri.Scheme == Uri.UriSchemeHttps);

        if (!absoluteOrCompletedUrlIsValid)
        {
            Debug.LogError("LoadProjectExtension.getCompleteUrl: URL not valid. Input: " + url + ", Output: " + absoluteOrCompletedUrl);
        }

        return absoluteOrCompletedUrl;
    }

    /// <summary>
    /// Progress may be reported from worker threads, so each percentage is posted to the main
    /// thread before ProgressScreen is updated under taskId.
    /// </summary>
    private static System.Action<int> newProgressListener(string taskId)
    {
        return (int percent) =>
        {
            MainThread.InvokeAsync(() => { ProgressScreen.showProgress(taskId, percent, true); });
        };
    }

    /// <summary>
    /// The cached logo is looked up as branding_&lt;slideId&gt; when a logo URL is set; otherwise
    /// the logo is downloaded to branding_&lt;slideId&gt;.png and onLoaded gets that file.
    /// </summary>
    public static void loadBrandingLogo(this Branding b, int slideId, FileX brandingLogoCacheFolder, System.Action<FileX> onLoaded)
    {
        FileX target = null; 
        if (! string.IsNullOrEmpty(b.brandingLogoUrl))
        {
            target = brandingLogoCacheFolder.getChild("branding_" + slideId);
        }
        if (target != null && target.exists)
        {
            onLoaded.Invoke(target);
        }
        else
        {
            var newTarget = brandingLogoCacheFolder.getChild("branding_" + slideId + ".png");
            Downloader.downloadFileAsync(getCompleteUrl(b.brandingLogoUrl), newTarget, true, onLoaded);
        }
    }
    #endregion

    #region loadModels
    /// <summary>
    /// Loads CaldaDor/3dModels/&lt;type&gt;.dae from the assets and instantiates it. A BoxCollider,
    /// added or taken if already present, measures it; if any side is 1 or more, the model is
    /// scaled to 0.025 uniformly. Size (2, 0.5, 0.5) triggers it. The copy is returned inside a
    /// wrapper so the caller's node scale goes on the wrapper.
    /// </summary>
    private static GameObject newModelFromAssets(string type)
    {
        var objPath = new FileX("CaldaDor/3dModels/" + type + ".dae");
        GameObject builtInModel = IO.loadAsset<GameObject>(objPath);
        if (builtInModel == null)
        {
            Debug.LogError("Could not load built-in-model for type='" + type + "'");
            return null;
        }
        var instance = UnityEngine.Object.Instantiate(builtInModel);
        var sCol = instance.aEx_GetOrAddComponent<BoxCollider>();
        float sizeX = sCol.size.x;
        float sizeY = sCol.size.y;
        float sizeZ = sCol.size.z;
        // The size is read before Destroy, which in Unity takes effect at the end of the frame.
        UnityEngine.Object.Destroy(sCol);
        if (sizeX >= 1 || sizeY >= 1 || sizeZ >= 1)
        {
            const float value = 0.025f;
            instance.transform.localScale = new Vector3(value,value,value);
        }

        var wrapper = new GameObject(instance.name + "Wrapper");
        wrapper.aEx_addChild(instance);

        return wrapper;
    }

    private static void new3dModel(this Node n, HoloConfig config, FileX extractTo, Action<GameObject> modelCreatedListener)
    {
        // Models stored on the server are fetched in a queued task as <modelGUID>.zip, unzipped
        // into a folder named modelGUID unless it already exists, then loaded. Local models load
        // directly from extractTo/<modelGUID>.
        if (n.storedOnServer)
        {
            config.downloadQueue.addTask(()=> 
            {
                var target = extractTo.getChild(n.modelGUID + ".zip").keepInside(extractTo, n.modelGUID + ".zip");
                bool downloadDone = false;
                var startTime = DateTime.UtcNow;
                downloadFileAsync(target, n.fileUrl, neverDownloadIfFileExists: true, callback: targetDownloadPath =>
                {
                    var extractedObjFolder = extractTo.getChild(n.modelGUID).keepInside(extractTo, n.modelGUID);
                    if (!extractedObjFolder.exists)
                    {
                        ZipHelper.unzipAsync(targetDownloadPath, extractedObjFolder, (a) =>
                        {
                            loadExtractedObj(n, config, extractedObjFolder, modelCreatedListener);
                        });
                    }
                    else
                    {
                        loadExtractedObj(n, config, extractedObjFolder, modelCreatedListener);
                    }
                    // downloadDone is set right after the unzip is scheduled, so the queue task
                    // ends before extraction and model loading finish.
                    downloadDone = true;
                });
                while (!downloadDone)
                {
                    if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > 30 * 1000)
                    {
                        downloadDone = true;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                return true;
            });
        }
        else
        {
            loadExtractedObj(n, config, extractTo.getChild(n.modelGUID, true), modelCreatedListener);
        }
    }

    /// <summary>
    /// Files with a fileUrl are named after the SHA1 of that URL; other nodes use modelGUID.
    /// </summary>
    private static FileX getFileName(this Node n, FileX projectFolder, bool warnIfNotExists = true)
    {
        if (!n.fileUrl.isNullOrEmpty()) return projectFolder.getChild(n.fileUrl.aEx_GetSHA1Hash(), warnIfNotExists);
        return projectFolder.getChild(n.modelGUID, true); // Never null, check is in caller
    }

    /// <summary>
    /// When both fileName and fileType are empty, a HEAD request fills fileName from the response
    /// headers before naming; otherwise onResult runs synchronously. Either way, the final name
    /// comes from the synchronous overload.
    /// </summary>
    public static void getFileNameForCommandFile(this HoloCommand self, Action<string> onResult)
    {
        var cmdValue = self.value;
        if (cmdValue.fileName.isNullOrEmpty() && cmdValue.fileType.isNullOrEmpty())
        {
            Log.e("Filename and type not specified, will try to receive it from the server. command=" + self);
            var rest = new Rest(timeout: 30000);
            rest.head(self.getUrl(), (Headers h) =>
            {
                if (cmdValue.fileName.isNullOrEmpty()) cmdValue.fileName = h.getFileNameOnServer();
                onResult(self.getFileNameForCommandFile());
            });
        }
        else
        {
            onResult(self.getFileNameForCommandFile());
        }
    }

    [Obsolete("Use async version, should only be used interal by async version")]
    private static string getFileNameForCommandFile(this HoloCommand self)
    {
        var cmdValue = self.value;
        if (cmdValue != null)
        {
            String name = cmdValue.fileName;
            if (name == null)
            {
                Log.e("Filename not specified, will use url hash instead. command=" + self);
                name = self.getUrl().aEx_GetSHA1Hash();
                if (cmdValue.fileType != null)
                {
                    name = name + "." + cmdValue.fileType;
                }
                else
                {
                    Log.e("fileType missing in command=" + self);
                }
            }
            return name;
        }
        return null;
    }

    /// <summary>
    /// Picks the first non-empty URL in the order urlToFile, urlToAudio, url; logs and returns null
    /// when none is set.
    /// </summary>
    public static string getUrl(this HoloCommand self)
    {
        var cmdValue = self.value;
        if (!cmdValue.urlToFile.isNullOrEmpty())
        {
            return cmdValue.urlToFile;
        }
        if (!cmdValue.urlToAudio.isNullOrEmpty())
        {
            return cmdValue.urlToAudio;
        }
        if (!cmdValue.url.isNullOrEmpty())
        {
            return cmdValue.url;
        }

        Log.e("No url specified for command=" + self);
        return null;
    }

    /// <summary>
    /// Server-stored images are downloaded in a queued task to the hashed name, and creation is
    /// posted to the main thread because the callback may run elsewhere. Local images are created
    /// synchronously from their getFileName path. Without show, images are only downloaded.
    /// </summary>
    private static void loadNewImage(this Node n, HoloConfig config, FileX extractFolder, System.Action<GameObject> imageCreatedListener)
    {
        if (n.storedOnServer)
        {
            config.downloadQueue.addTask(()=>
            {
                var target = n.getFileName(extractFolder, warnIfNotExists: false);
                bool downloadDone = false;
                var startTime = DateTime.UtcNow;
                downloadFileAsync(target, n.fileUrl, true, imageFile =>
                {
                    if (config.show)
                    {
                        MainThread.InvokeAsync(() =>
                        {
                            createNewImage(n, imageFile, config, imageCreatedListener);
                        });
                    }
                    // downloadDone is set once image creation is posted, not when it has finished.
                    downloadDone = true;
                });
                while (!downloadDone)
                {
                    if (DateTime.UtcNow.Subtract(startTime).TotalMilliseconds > 30 * 1000)
                    {
                        downloadDone = true;
                    }
                    System.Threading.Thread.Sleep(10);
                }
                return true;
            });
        }
        else
        {
            var imgPath = n.getFileName(extractFolder);
            if (config.show)
            {
                n.createNewImage(imgPath, config, imageCreatedListener);
            }
        }
    }

    /// <summary>
    /// Only acts when showing. A missing or locked file is logged and the listener gets null;
    /// otherwise the sprite is loaded at the node scale and put in a wrapper.
    /// </summary>
    private static void createNewImage(this Node n, FileX finishedDownload, 
        HoloConfig config, System.Action<GameObject> OnImageCreated)
    {
        if (config.show)
        {
            if (!finishedDownload.isNotNullAndExists() || finishedDownload.IsFileLocked())
            {
                Debug.LogError("!finishedDownload.exists: " + finishedDownload);
                OnImageCreated.InvokeIfNotNull(null);
            }
            else
            {
                var spriteOrImg = IO.loadAsset<Sprite>(finishedDownload);
                // wrapper is needed, becuase lookAtCam doesn't work with non-uniformed scaling
                var wrapper = new GameObject("wrapper for " + n.displayName); 
                var imgAsGO = IO.newImage(n.displayName, spriteOrImg, n.scale.toVector3(), true);
                wrapper.aEx_addChild(imgAsGO);
                OnImageCreated.Invoke(wrapper);
            }
        }
    }
        
    /// <summary>
    /// Builds a loading placeholder: four colored cubes at plus and minus 1 on x and z around a
    /// root that spins at speed 100. The root takes the node scale with x mirrored, like loaded
    /// models.
    /// </summary>
    private static GameObject newLoadingAnimation(this Node n, HoloConfig config)
    {
        var result = new GameObject("Loading Placeholder");
        result.transform.localScale = new Vector3(flipAxisFixForScaleValues * n.scale.x, n.scale.y, n.scale.z);
        result.aEx_GetOrAddComponent<RotateAnimation>().speed = 100;

        var cube = result.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        cube.transform.localPosition = new Vector3(1, 0, 0);
        cube.aEx_setColor(ColorUtil.HexToColor("00C176"));

        var sphere = result.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        sphere.transform.localPosition = new Vector3(-1, 0, 0);
        sphere.aEx_setColor(ColorUtil.HexToColor("FABE28"));

        var tyruss = result.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        tyruss.transform.localPosition = new Vector3(0, 0, 1);
        tyruss.aEx_setColor(ColorUtil.HexToColor("FF003C"));

        var capsule = result.aEx_addChild(GameObject.CreatePrimitive(PrimitiveType.Cube));
        capsule.transform.localPosition = new Vector3(0, 0, -1);
        capsule.aEx_setColor(ColorUtil.HexToColor("88C100"));

        return result;
    }

    /// <summary>
    /// Tries objFileName first, then &lt;modelGUID&gt;.obj, then the first obj file in the folder.
    /// If none is found the listener gets null and false is returned; otherwise the model loader's
    /// result is returned. Without show it returns false and never calls the listener.
    /// </summary>
    private static bool loadExtractedObj(this Node n, HoloConfig config, FileX targetFolder, Action<GameObject> modelCreatedListener)
    {
        if (config.show)
        {
            var extractedPath = targetFolder.getChild(n.objFileName);
            var backupPath = targetFolder.getChild(n.modelGUID + ".obj");
            if (!extractedPath.exists && backupPath.exists)
            {
                Debug.LogWarning("Will use fallback obj filename: " + backupPath);
                extractedPath = backupPath;
            }
            if (!extractedPath.exists)
            {
                Debug.LogWarning("targetFile=" + extractedPath + " not found, searching for fallback obj file in " + targetFolder);
                extractedPath = targetFolder.findFirstChildOfType("obj");
            }
            if (extractedPath == null)
            {
                Debug.LogWarning(" > No fallback obj file in " + targetFolder);
                modelCreatedListener(null);
                return false;
            }
            // Progress is reported under loadModel_<path>, and the loader is asked to throw on
            // failure.
            return config.modelLoader.load(extractedPath, modelCreatedListener, newProgressListener("loadModel_" + extractedPath), throwException: true);
        }
        return false;
    }

    /// <summary>
    /// With neverDownloadIfFileExists set and the file present, it waits until the file is readable
    /// and then calls back with it, without network access. Otherwise the URL is completed with
    /// getCompleteUrl and handed to the downloader.
    /// </summary>
    internal static void downloadFileAsync(this FileX targetFile, string relativeRemoteUrl, bool neverDownloadIfFileExists, Action<FileX> callback)
    {
        if (neverDownloadIfFileExists && targetFile.isNotNullAndExists())
        {
            targetFile.executeWhenReadable((readable) =>
            {
                callback.InvokeIfNotNull(targetFile);
            });
            return;
        }

        var downloader = new Downloader();
        var completeModelUrl = getCompleteUrl(relativeRemoteUrl);
        downloader.downloadToFileIfNeededAsync(completeModelUrl, targetFile, callback);
    }

    /// <summary>
    /// Normalizes both paths with GetFullPath and gives the folder exactly one trailing separator,
    /// so /a/b does not match /a/bc. A child outside the folder is replaced by folder/&lt;SHA1 of
    /// name&gt;; with folder /p and name "../x", the child /x gets that hash name. The ordinal
    /// comparison is case-sensitive.
    /// </summary>
    private static FileX keepInside(this FileX child, FileX folder, string name)
    {
        var folderPath = System.IO.Path.GetFullPath(folder.getFullPath()).TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar) + System.IO.Path.DirectorySeparatorChar;
        var childPath = System.IO.Path.GetFullPath(child.getFullPath());
        if (childPath.StartsWith(folderPath, StringComparison.Ordinal)) return child;
        Debug.LogWarning("Name '" + name + "' points outside of " + folder + ", will use its hash as file name instead");
        return folder.getChild(name.aEx_GetSHA1Hash());
    }

    /// <summary>
    /// Returns the first child whose extension equals "yaml" exactly, in enumeration order; null if
    /// there is none.
    /// </summary>
    private static FileX getYamlFileIn(this FileX cloudUnzipFolder)
    {
        var children = cloudUnzipFolder.getChildren();
        foreach (var c in children)
        {
            if (c.extension == "yaml") return c;
        }
        return null;
    }
    #endregion

    /// <summary>
    /// Converts x, y and z from radians to degrees and leaves t as it is; (π/2, 0, 0, 1) gives
    /// "(90, 0, 0, 1)".
    /// </summary>
    public static string ToDegreeString(Float4 self)
    {
        return "(" + self.x * Mathf.Rad2Deg + ", " + self.y * Mathf.Rad2Deg + ", " + self.z * Mathf.Rad2Deg + ", " + self.t + ")";
    }
}
