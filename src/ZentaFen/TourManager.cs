/*
 * Creates new tour projects with a slide container, a floorplan sheet and default settings. It
 * also adds further sheets, lists every tour stored under the projects folder and lazily loads a
 * project's slide container from its json files. Creation fills the Project, builds the container,
 * copies the floorplan image into the tour folder, then writes json and registers the project with
 * ProjectStatusManager. Listing first ports legacy .tour files, then reads one description file
 * per tour folder, or migrates an older slides.json-only folder, and sorts newest first. Every
 * load path runs fixBrokenTourFloorplan, which rebuilds the floorplan hotspot list so that it
 * holds one entry per slide; when that changes a Synced tour, the Synced status is put back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CaldaDor.DataModel;
using CaldaDor;
using CaldaDor.UI;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace ZentaFen
{
    /// <summary>
    /// Holds extension methods on Project, such as getSlideContainer, which C# only allows in a
    /// static class.
    /// </summary>
    public static class TourManager
    {
        /// <summary>
        /// Calls the full newProject with the default sheet name "Master Sheet" and returns only
        /// the container. The project is still built, its container json is written and it is
        /// registered, just as in the full overload.
        /// </summary>
        [Obsolete("Use this version only for tests")]
        public static SlideContainer newProject(FileX /*File*/ pathToFloorplanImg)
        {
            Project proj;
            SlideContainer container;
            TourManager.newProject(pathToFloorplanImg, out proj, out container);

            return container;
        }

        /// <summary>
        /// Builds a project around a container the caller supplies, instead of copying a floorplan
        /// image. Settings are only filled when missing, but the creation date and file name are
        /// always overwritten. No slides json file is written here; the project is only updated and
        /// registered.
        /// </summary>
        public static void newTestProject(out Project proj, SlideContainer providedSlideJson)
        {
            // Taking the clock once keeps the project file name, the container file name and both
            // timestamps the same. File names use a four-digit year, while the display name uses a
            // two-digit year.
            var now = System.DateTime.Now;
            proj = new Project();
            proj.projectFileName = "Tour-" + now.ToString("yyyy-MM-dd-HH-mm-ss");
            proj.name = "Tour-" + now.ToString("yy-MM-dd-HH-mm-ss");
            proj.description = "Tour created with JobWalk App";
            // With nobody logged in, both creator ids keep their default values.
            var usr = UserManager.Instance.loggedInUser;
            if (usr != null)
            {
                proj.creatorId = usr.userId;
                proj.originalCreatorId = proj.creatorId;
            }
            proj.status = HoloStatus.TOUR_STATUS_INIT;
            proj.createdAt = now.toUnixTimestamp();
            if (providedSlideJson.settings == null)
                providedSlideJson.settings = getDefaultSettings();
            providedSlideJson.containerCreationDate = now.toUnixTimestamp();
            providedSlideJson.setSlideContainerFileName("Tour-" + now.ToString("yyyy-MM-dd-HH-mm-ss"));
            proj._jwSlideContainer = providedSlideJson;

            proj.updateJson();
            ProjectStatusManager.addOrReplaceProject(proj);
        }

        /// <summary>
        /// Order matters here. The project fields come first, then the container, which copies the
        /// floorplan into its own tour folder. The container is then attached, so that updateJson
        /// and getSlideContainerFileUnzipped act on this container. Last, the container json is
        /// written and the project is registered.
        /// </summary>
        public static void newProject(FileX /*File*/ pathToFloorplanImg, out Project project, out SlideContainer slideContainer, string floorplanName = "Master Sheet")
        {
            System.DateTime now = System.DateTime.Now;
            project = new Project();
            project.projectFileName = "Tour-" + now.ToString("yyyy-MM-dd-HH-mm-ss");
            project.name = "Tour-" + now.ToString("yy-MM-dd-HH-mm-ss");
            project.description = "Tour created with JobWalk App";
            HoloUser usr = UserManager.Instance.loggedInUser;
            if (usr != null)
            {
                project.creatorId = usr.userId;
                project.originalCreatorId = project.creatorId;
            }
            project.status = HoloStatus.TOUR_STATUS_INIT;
            project.createdAt = now.toUnixTimestamp();

            // Passing the same timestamp gives the container file name the same
            // "Tour-yyyy-MM-dd-HH-mm-ss" pattern as projectFileName.
            setupNewSlideContainer(pathToFloorplanImg, now, out slideContainer, floorplanName);

            project._jwSlideContainer = slideContainer;

            project.updateJson();

            // The json is written before addOrReplaceProject, so the container file is already on
            // disk when the project is registered.
            IO.saveToJsonFile(slideContainer, project.getSlideContainerFileUnzipped());
            bool added = ProjectStatusManager.addOrReplaceProject(project);
        }

        /// <summary>
        /// prepares a new slid container for a new tour, that is ready to upload to the cloud
        /// </summary>
        /// <param name="pathToFloorplanImg">the file we want to use, wont be moved but copied</param>
        /// <param name="d"></param>
        /// <param name="slideContainer">the created container</param>
        /// <param name="floorplanName">only for backwards compat to old tour, can be null</param>
        private static void setupNewSlideContainer(FileX pathToFloorplanImg, DateTime d, out SlideContainer slideContainer, string floorplanName)
        {
            // A fresh container whose creation date and file name come from the timestamp passed
            // in.
            slideContainer = new SlideContainer();
            slideContainer.containerCreationDate = d.toUnixTimestamp();
            slideContainer.setSlideContainerFileName("Tour-" + d.ToString("yyyy-MM-dd-HH-mm-ss"));

            // The tour folder is named after containerFileName, so the file name must be set
            // first. The folder is created before addFloorplanSlide, because the image copy goes
            // inside it.
            FileX holoRootFolder = LoadProjectExtension.getHoloProjectsFolder().getChild(slideContainer.containerFileName, false).createDirIfNeeded();
            addFloorplanSlide(pathToFloorplanImg, slideContainer, holoRootFolder, floorplanName);

            // add default settings
            slideContainer.settings = getDefaultSettings();
            // Settings and premium are assigned after the floorplan slide has been added.
            slideContainer.premium = getDefaultPremium();
        }


        /// <summary>
        /// local project/UI helper, adds new slide to the project
        /// </summary>
        /// <param name="fileToBecomeFloorplan"></param>
        /// <param name="slideContainer"></param>
        /// <param name="holoXFolder"></param>
        /// <param name="floorplanName">can be null, thEN we use the filename of the floorplanFile (without extension)</param>
        private static void addFloorplanSlide(FileX fileToBecomeFloorplan, SlideContainer slideContainer, FileX holoXFolder, string floorplanName)
        {
            if (slideContainer == null)
                Log.e("the passed slideContainer was null");

            // The slide is built with a reference to its container, but it only becomes part of
            // the container through addSlide below.
            Slide slide = new Slide(slideContainer);

            slide.setDefaultFloorplanSlideAttributes(null);
            // A null or empty name falls back to the image file name without its extension; for
            // example, "site plan.png" becomes "site plan".
            slide.slideName = floorplanName.isNullOrEmpty()  ? fileToBecomeFloorplan.GetFileNameWithoutExtension() : floorplanName;

            // The copy runs before addSlide, so the slide already points at the copied image when
            // it joins the container.
            copyImgToFloorplanFolder(slide, fileToBecomeFloorplan, holoXFolder);

            slideContainer.addSlide(slide);
        }

        private static void copyImgToFloorplanFolder(Slide floorplanSlide, FileX /*File*/ srcImg, FileX /*File*/ holoXFolder)
        {
            // The target is a newly generated unique name inside this slide's floorplan folder
            // under holoXFolder. The source image stays where it is.
            FileX fileInSlideFolder = floorplanSlide.floorplanDetails.getFloorplanFolder(holoXFolder).getChild(Floorplan.generateNewUniqueName(), true);
            srcImg.copyTo(fileInSlideFolder, true);
            // The slide keeps the path of the copy, not the path of the source.
            floorplanSlide.floorplanDetails.localPathToFloorplanImg = fileInSlideFolder;
        }

        #region adding new slide

        /// <summary>
        /// add a new floorplan to a tour, simple slide version
        /// </summary>
        internal static void addAdditionalSheet(FileX floorplanPath, Project project, SlideContainer slideContainer, string floorplanName)
        {
            // The project folder is the root for the image copy. updateStatus then lets the
            // project reflect the added sheet.
            addFloorplanSlide(floorplanPath, slideContainer, project.getProjectFolder(), floorplanName);

            slideContainer.updateStatus(project, null);
        }

        #endregion adding new slide

        #region defaults for SlideContainer

        /// <summary>
        /// Default premium options: the edit button is kept, and a Branding object is attached with
        /// both branding and white label turned off.
        /// </summary>
        private static Premium getDefaultPremium()
        {
            Premium re = new Premium();
            re.removeEditButton = false;
            Branding b = new Branding();
            re.branding = b;
            b.isBranded = false;
            b.useWhiteLabel = false;
            return re;
        }

        /// <summary>
        /// Default settings: OPC UA is off with an empty server URL, statistics are hidden, and the
        /// format version is the latest one from Settings.
        /// </summary>
        private static Settings getDefaultSettings()
        {
            return new Settings
            {
                opcuaEnabled = false,
                opcuaServerUrl = string.Empty,
                showStatistics = false,
                projectFormatVersion = Settings.getLatestProjVersion()
            };
        }

        #endregion defaults

        /// <summary>
        /// Marked obsolete as an error. It compiles here only because its one caller, moveOldTours,
        /// is itself obsolete, and the compiler allows obsolete code to use other obsolete members.
        /// </summary>
        [Obsolete("only for porting old projects to the new correct location", true)]
        private static FileX /*File*/ getOldSdCardFolderForPortingOutdatedTours()
        {
            FileX jobWalkTours = IO.getFolderForUserFriendlyInteraction("JobWalkTours", false, false);

            // On iOS this only logs when the folder lies outside IO.persistentDataPath; the folder
            // is returned either way.
            if (SystemHelper.is_iOS() && !jobWalkTours.getFullPath().StartsWith(IO.persistentDataPath))
            {
                Log.e("All persistent files have to be in a subfolder of IO.persistentDataPath, otherwise on iOS this will not work");
                Log.e("   > jobWalkTours.getFullPath()=" + jobWalkTours.getFullPath());
                Log.e("   > IO.persistentDataPath     =" + IO.persistentDataPath);
            }
            return jobWalkTours;
        }

        [Obsolete("only for porting old projects to the new correct location")]
        private static void moveOldTours()
        {
            // Each "X.tour" file in the legacy Tours folder becomes "<projects>/X/slides.json".
            // The original is renamed to "X.tour.moved.bak", so its extension is no longer "tour"
            // and later runs skip it.
            FileX jobWalkTours = new FileX(getOldSdCardFolderForPortingOutdatedTours(), "Tours", false);
            // With no legacy Tours folder there is nothing to port.
            if (!jobWalkTours.isNotNullAndExists())
                return;

            List<FileX> jobWalkTourFiles = jobWalkTours.getChildren();
            foreach (FileX jobWalkTourFile in jobWalkTourFiles)
            {
                if ("tour".Equals(jobWalkTourFile.extension))
                {
                    // Each file has its own try block, so one failing file is logged and the rest
                    // are still ported.
                    try
                    {
                        string tourName = jobWalkTourFile.GetFileNameWithoutExtension();
                        if (!tourName.isNullOrEmpty())
                        {
                            // need to move this json file to a folder
                            FileX newFolder = new FileX(LoadProjectExtension.getHoloProjectsFolder(), tourName, false).createDirIfNeeded();
                            FileX newFile = new FileX(newFolder, "slides.json", true);
                            jobWalkTourFile.copyTo(newFile, false);
                            jobWalkTourFile.renameFile(jobWalkTourFile.getFileName() + ".moved.bak", false);
                        }
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        // V2 ----------------------------
        private static bool insertProjToList(List<Project> outputList, FileX tourFile)
        {
            try
            {
                Project proj = tourFile.loadProjDescFromFile();
                if (proj != null)
                {
                    if (!outputList.Contains(proj))
                    {
                        outputList.Insert(0, proj); // reverse order
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                // The log reads the file again to include its raw json next to the exception
                // message.
                Log.e("Failed loading tour from json with an exception: '" + e.Message + "', " + tourFile.getFullPath() + " -> json=" + tourFile.readAllText());
            }
            return false;
        }

        /// <summary>
        /// Builds the full tour list. Legacy files are ported first, and a failure there is logged
        /// without stopping the listing. Each subfolder then has its own try block, so a bad folder
        /// is logged and skipped.
        /// </summary>
        internal static List<Project> loadAllToursV2()
        {
            try
            {
                moveOldTours();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            List<Project> loadedTourList = new List<Project>();
            List<FileX> holoProjFolders = GetSubfoldersInProjectsFolder();
            foreach (FileX tourFolder in holoProjFolders)
            {
                try
                {
                    List<FileX> holoDescrFile = GetAllProjectDescrFilesInDir(tourFolder);
                    // A null list also counts as empty here, which covers the null returned when
                    // listing the folder fails.
                    if (holoDescrFile.isNullOrEmpty())
                    {
                        // fallback for outdated versions
                        List<FileX> unzippedSlideContainerJsonFiles = GetAllSlideJsonFilesInDir(tourFolder);
                        // A folder with neither a description file nor a slides.json is not a tour
                        // and is skipped.
                        if (unzippedSlideContainerJsonFiles.isNullOrEmpty())
                            continue;
                        var unzippedSlideCont = unzippedSlideContainerJsonFiles.First();
                        // Only the first slides.json is used. The migration adds the tour to the
                        // list itself, and only when it succeeds.
                        updateOldToursAndMoveToNewLocation(loadedTourList, tourFolder, unzippedSlideCont);
                    }
                    else
                    {
                        FileX projDescFile = holoDescrFile.First();
                        bool added = insertProjToList(loadedTourList, projDescFile);
                    }
                }
                catch (Exception e)
                {
                    Log.e("Error for folder " + tourFolder, e);
                }
            }

            // compareByDateTimeV2 sorts oldest first, and Reverse turns that into newest first.
            // For example, tours modified at 100 and 200 end up as 200, 100. List.Sort is not
            // stable, so tours with equal times may come in either order.
            loadedTourList.Sort(compareByDateTimeV2);
            loadedTourList.Reverse();

            return loadedTourList;
        }

        /// <summary>
        /// Returns the tour directories under the projects folder, or an empty list when the
        /// folder's children can't be read. A null child list is turned into an exception that the
        /// catch below logs.
        /// </summary>
        private static List<FileX> GetSubfoldersInProjectsFolder()
        {
            try
            {
                FileX projFolder = LoadProjectExtension.getHoloProjectsFolder();
                List<FileX> subDirs = projFolder.getChildren();
                if (subDirs == null)
                {
                    throw new Exception("Cant access children of projFolder=" + projFolder
                        + " (projFolder.exists=" + projFolder.exists + ")");
                }
                for (var i = 0; i < subDirs.Count; i++)
                {
                    FileX subpath = subDirs[i];
                    // An entry with the "holo" extension is swapped for what
                    // ZipFileX.getAsZipFileIfPossible returns. The swapped entry is kept only if
                    // that result counts as a directory in the filter below.
                    if (subpath.extension == "holo")
                    {
                        FileX folderOrProjectZipFileX = ZipFileX.getAsZipFileIfPossible(subpath);
                        subDirs.Replace(subpath, folderOrProjectZipFileX);
                    }
                }
                return subDirs.Where(child => child.isDirectory()).ToList();
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return new List<FileX>();
        }

        private static List<FileX> GetAllSlideJsonFilesInDir(FileX dir)
        {
            // needs to be "slides.json slides.json  05116d17-7ed7-413b-ada4-202fc9af468b.json" -> it'll use the first
            try
            {
                // The name must match "slides.json" exactly, case included. Null is returned when
                // the directory can't be listed.
                return dir.getChildren().Where(c => c.getFileName().Equals("slides.json")).ToList();
            }
            catch (Exception ex)
            {
                Log.e("Error for folder " + dir, ex);
            }
            return null;
        }

        private static List<FileX> GetAllProjectDescrFilesInDir(FileX dir)
        {
            try
            {
                // Same as GetAllSlideJsonFilesInDir, but for the per-tour "projectDescr.json"
                // description file.
                return dir.getChildren().Where(c => c.getFileName().Equals("projectDescr.json")).ToList();
            }
            catch (Exception ex)
            {
                Log.e("Error for folder " + dir, ex);
            }
            return null;
        }

        //---------------------

        [Obsolete("use V2", true)]
        internal static int compareByDateTime(Project t1, Project t2)
        {
            if (t1.modifiedAt > 0 && t2.modifiedAt > 0)
            {
                return t1.modifiedAt.CompareTo(t2.createdAt);
            }
            return t1.createdAt.CompareTo(t2.createdAt);
        }

        /// <summary>
        /// Returns a negative, zero or positive value, as List.Sort expects. For example, t1 has no
        /// modification time and was created at 50, while t2 was modified at 40. The effective
        /// values are 50 and 40, so the result is positive and t1 sorts after t2.
        /// </summary>
        internal static int compareByDateTimeV2(Project t1, Project t2)
        {
            // Modification dates are compared when both tours have one; otherwise each tour is
            // ordered by its modification date if set, else by its creation date.
            if (t1.modifiedAt > 0 && t2.modifiedAt > 0)
            {
                // Both timestamps go through the same conversion to local DateTime before they are
                // compared.
                var date1 = SimpleUiExtensions.NewDateTimeFromUnixTimestamp(default(DateTime), t1.modifiedAt).ToLocalTime();
                var date2 = SimpleUiExtensions.NewDateTimeFromUnixTimestamp(default(DateTime), t2.modifiedAt).ToLocalTime();
                return date1.CompareTo(date2);
            }
            var effective1 = t1.modifiedAt > 0 ? t1.modifiedAt : t1.createdAt;
            var effective2 = t2.modifiedAt > 0 ? t2.modifiedAt : t2.createdAt;
            return effective1.CompareTo(effective2);
        }

        /// <summary>
        /// Migrates a folder that has only a slides.json. A placeholder project is built and the
        /// container is loaded through the obsolete loader, which also upgrades the data model and
        /// connects the container. Conversion tasks run next, and the project takes the container's
        /// file name and writes its json. Files are then moved or copied, and the hotspots are
        /// repaired. Any exception is logged and the tour is left out of the list.
        /// </summary>
        private static void updateOldToursAndMoveToNewLocation(List<Project> allTours, FileX dir, FileX currentSlideContainerFile)
        {
            Project dummyProj = getDummyProj(dir);
            try
            {
                dummyProj._jwSlideContainer = loadSlideContainerFromJson(dummyProj, currentSlideContainerFile);
                SlideContainer currentContainer = dummyProj.getSlideContainer();
                SlideContainer.execOpenConversionTasks(dummyProj);

                // The project folder is compared with dir afterwards, so adopting the container
                // file name here is what can make folderRenamed true.
                if (!currentContainer.containerFileName.isNullOrEmpty())
                    dummyProj.projectFileName = currentContainer.containerFileName;
                dummyProj.updateJson();

                // When the folder is renamed, slides.json is moved. The old folder is deleted after
                // the floorplan is copied below; a Synced tour's files are left to the background
                // move.
                bool folderRenamed = !dummyProj.getProjectFolder().Equals(dir);
                if (folderRenamed)
                {
                    // slides.json moves into the project folder before anything else in the old
                    // folder is touched, overwriting any file already there.
                    currentSlideContainerFile.moveTo(dummyProj.getProjectFolder().getChild("slides.json", false), true);
                }

                if (dummyProj.isStatusSynced())
                {
                    moveAllAssetsOnTheBg(dummyProj);
                }
                else
                {
                    // copies this to yourForlder/floorplans/123/floorpan.jpg; the loader has made the old sheet a sheet slide
                    Floorplan oldSheet = currentContainer.floorplan ?? currentContainer.getFloorplanSlides().First().floorplanDetails;
                    // The copy gets a newly generated unique name in the sheet's floorplan folder
                    // under the project folder. If the container has no floorplan and no floorplan
                    // slide, First throws, and the catch below drops the tour.
                    FileX newPathForFloorplan = oldSheet.getFloorplanFolder(dummyProj.getProjectFolder()).getChild(Floorplan.generateNewUniqueName(), true);
                    oldSheet.localPathToFloorplanImg.copyTo(newPathForFloorplan, false);
                    // The sheet is only pointed at the new path when the copy is really there;
                    // otherwise the old path is kept and an error is logged.
                    if (newPathForFloorplan.exists)
                        oldSheet.localPathToFloorplanImg = newPathForFloorplan;
                    else
                        Log.e("updateOldToursAndMoveToNewLocation: could not move floorplan to its new dir");
                    // The old folder is only deleted after the floorplan has been copied out of
                    // it, because the copy reads from there.
                    if (folderRenamed)
                        dir.delete(true);
                }

                // If the hotspot list had to be rebuilt, the status is recomputed, and a Synced
                // tour gets the Synced status back through setStatus.
                if (fixBrokenTourFloorplan(currentContainer))
                {
                    HoloStatus origStatus = dummyProj.status;
                    currentContainer.updateStatus(dummyProj, null);
                    if (origStatus.Equals(HoloStatus.Synced))
                        dummyProj.setStatus(origStatus, null);
                }

                // The tour is added here, at the end of the list; loadAllToursV2 sorts the list
                // afterwards.
                allTours.Add(dummyProj);
            }
            catch (Exception e)
            {
                Log.e("failed load from json: ");
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// if the project was already synced to the cloud, we need to keep it corrected together
        /// </summary>
        private static void moveAllAssetsOnTheBg(Project proj)
        {
            // The task moves the tour's files into the expected folders and then writes the
            // project json. No caller waits for it, so the tour is already listed while the move
            // may still be running.
            var future = new Future<bool>();
            future.setTask(() =>
            {
                //check if there is a floorplan old -> move to floorplans 
                proj.moveHoloFilesToCorrectFolderV2(null);
                proj.updateJson();
                return true;
            });
            future.startTask(-1, true);
        }

        /// <summary>
        /// A placeholder project with only a name and the init status. The migration fills the file
        /// name, container and other fields later.
        /// </summary>
        private static Project getDummyProj(FileX dir)
        {
            return new Project { name = "new project", status = HoloStatus.TOUR_STATUS_INIT };
        }

        /// <summary>
        /// since there was an issue with some tours, it's needed to delete floorplan overlays that are not listed in the slides.json
        /// </summary>
        private static List<FloorplanItem> getValidFloorplanItems(SlideContainer tour)
        {
            // For each slide, in slide order, keeps the first hotspot whose sId matches. Extra
            // hotspots for the same slide, and hotspots for sIds not among the slides, are
            // dropped. For example, hotspots A(s1), B(s1), C(s2) with slides s1 and s2 give [A,
            // C].
            List<FloorplanItem> re = new List<FloorplanItem>();
            List<Slide> slides = tour.getSlides();
            foreach (Slide slide in slides)
            {
                IEnumerable<FloorplanItem> filterResult = tour.floorplan.hotspotsV2.Where(h => h.sId == slide.sId);
                if (filterResult.Count() > 0)
                    re.Add(filterResult.First());
            }
            return re;
        }

        /// <summary>
        /// Compares the lists position by position with the != operator. The same items in a
        /// different order count as different, which makes the caller replace the list with the
        /// version in slide order.
        /// </summary>
        private static bool areEqual(List<FloorplanItem> a, List<FloorplanItem> b)
        {
            if (a.Count != b.Count)
                return false;
            for (int i = 0; i < a.Count; i++)
            {
                if (a[i] != b[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// checks and fixes all known tour bugs if possible
        /// </summary>
        /// <param name="self"></param>
        public static SlideContainer getSlideContainer(this Project self)
        {
            if (self._jwSlideContainer == null)
            {
                self._jwSlideContainer = TourManager.loadSlideContainerFromJsonV2(self);

                //first check the data
                if (self._jwSlideContainer != null && fixBrokenTourFloorplan(self._jwSlideContainer))
                {
                    var origStatus = self.status;
                    self._jwSlideContainer.updateStatus(self, null);
                    if (origStatus.Equals(HoloStatus.Synced))
                    {
                        self.status = origStatus;
                        MainThread.InvokeAsync(() =>
                        {
                            self.saveToJson();
                            EventBus.Broadcast("Project synced", self);
                            EventBus.Broadcast("Update project status", self, self.getSubtext());
                        });
                    }
                }
            }
            return self._jwSlideContainer;
        }

        /// <summary>
        /// checks and fixes all known tour bugs if possible
        /// </summary>
        /// <param name="self"></param>
        public static SlideContainer getSlideContainerFromFolder(this Project self, FileX projFolder)
        {
            if (self._jwSlideContainer == null)
            {
                self._jwSlideContainer = TourManager.loadSlideContainerFromJsonV2FromFolder(self, projFolder);

                //first check the data
                if (self._jwSlideContainer != null && fixBrokenTourFloorplan(self._jwSlideContainer))
                {
                    var origStatus = self.status;
                    self._jwSlideContainer.updateStatus(self, null);
                    if (origStatus.Equals(HoloStatus.Synced))
                    {
                        self.status = origStatus;
                        MainThread.InvokeAsync(() =>
                        {
                            self.saveToJson();
                            EventBus.Broadcast("Project synced", self);
                            EventBus.Broadcast("Update project status", self, self.getSubtext());
                        });
                    }
                }
            }
            return self._jwSlideContainer;
        }

        /// <summary>
        /// checks and fixes all known tour bugs if possible
        /// </summary>
        /// <param name="container">a loaded SlideContainer</param>
        private static bool fixBrokenTourFloorplan(SlideContainer container)
        {
            if (container != null && !container.getSlides().isNullOrEmpty()
                && container.floorplan != null && container.floorplan.hotspotsV2 != null)
            {
                List<FloorplanItem> validHotspots = getValidFloorplanItems(container);
                if (!areEqual(container.floorplan.hotspotsV2, validHotspots))
                {
                    Log.e("Found&fixed slide duplicates in tour " + container);
                    container.floorplan.hotspotsV2 = validHotspots;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries the candidate json files until one parses. Each candidate is removed once it has
        /// been tried, so the loop always ends. A candidate that fails to parse is renamed with a
        /// "_broken_" suffix, and a missing one is logged and skipped. Null is returned when no
        /// candidate parses.
        /// </summary>
        public static SlideContainer loadSlideContainerFromJsonV2(Project p)
        {
            // are there any slide.jsons anywhere?
            List<FileX> pathToJsonFileList = p.getAllSlidesJsonInProjFolder();

            while (!pathToJsonFileList.isNullOrEmpty())
            {
                // try the unzippedFile first
                FileX pathToJsonFile = pathToJsonFileList.First(); // first entry is picked
                if (!pathToJsonFile.getFileName().Equals(p.getSlideContainerFileUnzipped().getFileName()))
                {
                    // When the expected slide container file is in the list but not first, it is
                    // tried before the others. The Contains check compares FileX objects, while
                    // the lookup below compares only file names.
                    if (pathToJsonFileList.Contains(p.getSlideContainerFileUnzipped()))
                    {
                        Log.e("slides.json isn't the first entry in the list");
                        pathToJsonFile = pathToJsonFileList.Where(sJson => sJson.getFileName().Equals(p.getSlideContainerFileUnzipped().getFileName())).First();
                    }
                }
                pathToJsonFileList.Remove(pathToJsonFile);

                if (pathToJsonFile.isNotNullAndExists())
                {
                    SlideContainer container = loadSlideJsonFile(p, pathToJsonFile);
                    if (container == null)
                        pathToJsonFile.renameFile(createBrokenSlideJsonFileName(pathToJsonFile), false);
                    else
                        return container;
                }
                else
                    Log.e("loadFromJson failed caused by pathToJsonFile " + pathToJsonFile + ", is null or doesn't exist");
            }

            Log.e("loadSlideContainerFromJsonV2 failed can't find a valid slides.json");
            return null;
        }

        public static SlideContainer loadSlideContainerFromJsonV2FromFolder(Project p, FileX projFolder)
        {
            // are there any slide.jsons anywhere?
            List<FileX> pathToJsonFileList = p.getAllSlidesJsonFromProjectFolder(projFolder);

            while (!pathToJsonFileList.isNullOrEmpty())
            {
                // No file is preferred here: candidates are tried strictly in list order.
                FileX pathToJsonFile = pathToJsonFileList.First(); // first entry is picked

                pathToJsonFileList.Remove(pathToJsonFile);

                if (pathToJsonFile.isNotNullAndExists())
                {
                    SlideContainer container = loadSlideJsonFile(p, pathToJsonFile);
                    if (container == null)
                        pathToJsonFile.renameFile(createBrokenSlideJsonFileName(pathToJsonFile), false);
                    else
                        return container;
                }
                else
                    Log.e("loadSlideContainerFromJsonV2FromFolder: loadFromJson failed caused by pathToJsonFile " + pathToJsonFile + ", is null or doesn't exist");
            }

            Log.e("loadSlideContainerFromJsonV2FromFolder failed can't find a valid slides.json");
            return null;
        }

        private static string createBrokenSlideJsonFileName(FileX pathToJsonFile)
        {
            // For example, "slides.json" becomes "slides_broken_<timestamp>.json", so the broken
            // content is kept under a new name.
            return pathToJsonFile.GetFileNameWithoutExtension() + "_broken_" + DateTime.Now.toUnixTimestamp() + ".json";
        }

        /// <summary>
        /// prepares the slide container with backwards compat migration etc
        /// </summary>
        /// <param name="p"></param>
        /// <param name="pathToJsonFile"></param>
        /// <returns></returns>
        private static SlideContainer loadSlideJsonFile(Project p, FileX pathToJsonFile)
        {
            try
            {
                SlideContainer container = pathToJsonFile.loadJsonFile<SlideContainer>();
                if (container.containerFileName.isNullOrEmpty())
                {
                    // A missing container name is taken from the file. For example, "Site.tour"
                    // gives "Site", and "Tour-A/slides.json" gives the parent folder name
                    // "Tour-A". Any other extension also uses the parent folder name and logs an
                    // error.
                    if ("tour".Equals(pathToJsonFile.extension))
                    {
                        container.containerFileName = pathToJsonFile.GetFileNameWithoutExtension();
                    }
                    else if ("json".Equals(pathToJsonFile.extension))
                    {
                        container.containerFileName = pathToJsonFile.parentDir.name;
                    }
                    else
                    {
                        Log.e("will set containerFileName from invalid pathToJsonFile.extension=" + pathToJsonFile.extension);
                        container.containerFileName = pathToJsonFile.parentDir.name;
                    }
                }
                try
                {
                    // An upgrade that changed anything recomputes the status. A Synced project
                    // gets Synced back, and its save and broadcasts are queued onto the main
                    // thread.
                    bool anyChanges = container.updateToLatestDatamodel(p);
                    if (anyChanges)
                    {
                        HoloStatus origStatus = p.status;
                        container.updateStatus(p, null);
                        if (origStatus.Equals(HoloStatus.Synced))
                        {

                            p.status = origStatus;

                            MainThread.InvokeAsync(() =>
                            {
                                p.saveToJson();
                                EventBus.Broadcast("Project synced", p);
                                EventBus.Broadcast("Update project status", p, p.getSubtext());
                            });
                        }
                    }
                    // The container is connected to the project even when the upgrade changed
                    // nothing.
                    ProjectStatusManager.connect(p, container);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                FileX expectedLocation = p.getSlideContainerFileUnzipped();
                // Only file names are compared. A container read from a differently named file is
                // renamed to the expected name.
                if (!pathToJsonFile.getFileName().Equals(expectedLocation.getFileName()))
                {
                    pathToJsonFile.renameFile(expectedLocation.getFileName(), false);
                }


                return container;
            }
            catch (Exception)
            {
                Log.e("failed to parse=" + pathToJsonFile);
            }
            return null;
        }

        [Obsolete("useV2")]
        public static SlideContainer loadSlideContainerFromJson(Project p, FileX pathToJsonFile)
        {
            if (pathToJsonFile.isNotNullAndExists())
            {
                try
                {
                    SlideContainer container = pathToJsonFile.loadJsonFile<SlideContainer>();
                    if (container.containerFileName.isNullOrEmpty())
                    {
                        if ("tour".Equals(pathToJsonFile.extension))
                        {
                            container.containerFileName = pathToJsonFile.GetFileNameWithoutExtension();
                        }
                        else if ("json".Equals(pathToJsonFile.extension))
                        {
                            container.containerFileName = pathToJsonFile.parentDir.name;
                        }
                        else
                        {
                            Log.e("will set containerFileName from invalid pathToJsonFile.extension=" + pathToJsonFile.extension);
                            container.containerFileName = pathToJsonFile.parentDir.name;
                        }
                    }
                    try
                    {
                        bool anyChanges = container.updateToLatestDatamodel(p);
                        if (anyChanges)
                        {
                            HoloStatus origStatus = p.status;
                            container.updateStatus(p, null);
                            if (origStatus.Equals(HoloStatus.Synced))
                                p.status = origStatus;
                        }
                        ProjectStatusManager.connect(p, container);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                    return container;
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            Log.e("loadFromJson failed caused by pathToJsonFile " + pathToJsonFile + ", is null or doesn't exist");
            return null;
        }
    }
}
