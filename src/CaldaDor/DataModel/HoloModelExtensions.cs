using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CaldaDor;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using CaldaDor.Photosphere;
using Ionic.Zip;
using RenraVo.SimpleUi.Util;
using UnityEngine;

// Helpers of the tour model: slide kinds, the slide tree (a sheet's slideNodes are its waypoints, a scene's slideNodes its time travel steps), waypoints on sheets, timestamps, defaults for new slides, project status and permissions, and the upgrade of loaded tours to the current format.
public static class HoloModelExtensions
{
    private const string SPHERE_FOLDER_PREFIX = "SphereV3_";
    private const string DEFAULT_SHEET_NAME = "Master Sheet";

    #region Project status and permissions

    public static bool isStatusSynced(this Project p) { return p.status == HoloStatus.Synced || p.status == HoloStatus.TOUR_STATUS_FINISHED; }

    public static bool isStatusNeedToDownload(this Project p)
    {
        return p.status == HoloStatus.HasOnlineChanges || p.status == HoloStatus.IsNotFullyDownloaded || p.status == HoloStatus.PendingDownload;
    }

    public static bool isStatusDownloading(this Project p) { return p.status == HoloStatus.Downloading; }

    public static bool isStatusUploading(this Project p) { return p.status == HoloStatus.TOUR_STATUS_UPLOADING; }

    public static bool isStatusPendingUpload(this Project p) { return p.status == HoloStatus.PENDING_UPLOAD; }

    public static bool isStatusPendingMerge(this Project p) { return p.status == HoloStatus.PendingMerge; }

    public static bool isStatusUploadErr(this Project p) { return p.status == HoloStatus.UPLOAD_FAILURE; }

    // Local edits are allowed on a tour with local changes or one in sync with the server.
    public static bool isStatusEditable(this Project p) { return p.status == HoloStatus.TOUR_STATUS_INIT || p.isStatusSynced(); }

    public static bool isCollabProject(this Project p) { return Project.TYPE_COLLAB.Equals(p.projectType); }

    public static bool isPublicProject(this Project p) { return Project.ACCESS_LEVEL_PUBLIC.Equals(p.accessLevel); }

    public static bool isUnlistedProject(this Project p) { return Project.ACCESS_LEVEL_UNLISTED.Equals(p.accessLevel); }

    // Unlisted and private tours need a paid plan; public ones don't.
    public static bool calcIfProjectsNeedToBePaidProject(this Project p, SlideContainer slideContainer)
    {
        return Project.ACCESS_LEVEL_UNLISTED.Equals(p.accessLevel) || Project.ACCESS_LEVEL_PRIVATE.Equals(p.accessLevel);
    }

    // A tour not yet on the server is the device user's own. Otherwise the user (the logged-in one when null) needs to own it or to hold write rights from the server.
    public static bool hasWritePermission(this Project p, HoloUser user = null) { return !p.hasValidId() || hasPermission(p, user, Project.PERMISSION_WRITE); }

    public static bool hasReadPermission(this Project p, HoloUser user = null)
    {
        return p.hasWritePermission(user) || hasPermission(p, user, Project.PERMISSION_READ);
    }

    private static bool hasPermission(Project p, HoloUser user, string permission)
    {
        if (user == null) user = UserManager.Instance.loggedInUser;
        if (user != null && user.isOwnerOf(p)) return true;
        var rights = p.currentUserRights;
        if (rights == null || rights.permissions.isNullOrEmpty()) return false;
        // rights fetched for another user don't count
        if (user != null && !rights.userId.isNullOrEmpty() && rights.userId != user.userId) return false;
        return rights.permissions.Contains(permission) || rights.permissions.Contains(Project.PERMISSION_OWNER);
    }

    public static bool isCurrentUserAllowedToEditProperties(this Project p) { return p.hasWritePermission(); }

    // A collaboration tour whose roles no longer include a collaboration plan is blocked by the server.
    public static bool isContentBlockedByBackend(this Project p)
    {
        if (!p.isCollabProject()) return false;
        var roles = new List<string>();
        if (p.featureRoles != null) roles.AddRange(p.featureRoles);
        if (p.creatorRoles != null) roles.AddRange(p.creatorRoles);
        return !roles.Any(HoloUser.collaborationPlan.Contains);
    }

    public static string getCreatedAtDate(this Project p) { return new DateTime().NewDateTimeFromUnixTimestamp(p.createdAt).aEx_toReadableString(); }

    public static string getModifiedAtDate(this Project p) { return new DateTime().NewDateTimeFromUnixTimestamp(p.modifiedAt).aEx_toReadableString(); }

    // Packs every json of the project folder and its baseVersion folder into zip.
    public static bool zipJsonFiles(this Project p, FileX zip)
    {
        try
        {
            var folder = p.getProjectFolder();
            using (var z = new ZipFile())
            {
                foreach (var f in folder.getChildren().Concat(folder.getChild("baseVersion").getChildren()))
                {
                    if (f.isFile() && f.hasFileExtension("json")) z.AddFile(f.path, f.parentDir.Equals(folder) ? "" : f.parentDir.name);
                }
                zip.parentDir.createDirIfNeeded();
                z.Save(zip.path);
            }
            return true;
        }
        catch (Exception e)
        {
            Log.e("Could not zip the json files of " + p, e);
            return false;
        }
    }

    #endregion

    #region SlideContainer

    public static List<Slide> getSlides(this SlideContainer self) { return self.slides; }

    public static void setSlides(this SlideContainer self, List<Slide> slides) { self.slides = slides; }

    public static void setSlideContainerFileName(this SlideContainer self, string name) { self.containerFileName = name; }

    public static void setContainerCreationDate(this SlideContainer self, DateTime date) { self.containerCreationDate = date.toUnixTimestamp(); }

    // Old tours kept one sheet on the container.
    public static void setPathToFloorplanImg(this SlideContainer self, FileX img)
    {
        if (self.floorplan == null) self.floorplan = new Floorplan();
        self.floorplan.localPathToFloorplanImg = img;
    }

    // The sheets among the top-level slides, in their order.
    public static List<Slide> getFloorplanSlides(this SlideContainer self)
    {
        return self.slides == null ? new List<Slide>() : self.slides.Where(s => s != null && s.isFloorplanSlide()).ToList();
    }

    public static Slide addSlide(this SlideContainer self, Slide slide, Dictionary<long, int> order = null)
    {
        if (self.slides == null) self.slides = new List<Slide>();
        insertInOrder(self.slides, slide, order);
        slide.setParent(self);
        return slide;
    }

    public static HashSet<Slide> collectAllSlidesRecursively(this SlideContainer self)
    {
        var all = new HashSet<Slide>();
        if (self.slides != null)
        {
            foreach (var s in self.slides.Where(s => s != null)) s.collectAllChildren(all);
        }
        return all;
    }

    // Drops null slides at every level and null waypoints on the sheets.
    public static void removeNullElements(this SlideContainer self)
    {
        if (self.slides == null) return;
        self.slides.RemoveAll(s => s == null);
        foreach (var s in self.collectAllSlidesRecursively())
        {
            if (s.slideNodes != null) s.slideNodes.RemoveAll(c => c == null);
            if (s.floorplanDetails != null && s.floorplanDetails.hotspotsV2 != null) s.floorplanDetails.hotspotsV2.RemoveAll(h => h == null);
        }
    }

    // The sheets, the top-level scenes and every waypoint in its latest time travel step; older steps are left out.
    public static HashSet<Slide> getSlidesNeededToWorkOffline(this SlideContainer self)
    {
        var needed = new HashSet<Slide>();
        if (self.slides == null) return needed;
        foreach (var s in self.slides.Where(s => s != null))
        {
            needed.Add(s.isFloorplanSlide() ? s : s.getLatestSlideByTimestamp());
            if (s.isFloorplanSlide() && s.slideNodes != null)
            {
                foreach (var wp in s.slideNodes.Where(wp => wp != null)) needed.Add(wp.getLatestSlideByTimestamp());
            }
        }
        return needed;
    }

    // True when the sheet images and the photos of every slide needed offline are in projectFolder.
    public static bool validateAllSlidesToWorkOffline(this SlideContainer self, FileX projectFolder)
    {
        foreach (var s in self.getSlidesNeededToWorkOffline())
        {
            if (s.isFloorplanSlide())
            {
                if (s.floorplanDetails == null || !s.floorplanDetails.getFloorplanToShow(projectFolder).isNotNullAndExists())
                {
                    Log.w("Sheet image missing for " + s);
                    return false;
                }
            }
            else if (s.markerV3 != null && !isMarkerV3OfflineAvailable(s.markerV3, projectFolder))
            {
                Log.w("Photo missing for " + s);
                return false;
            }
        }
        return true;
    }

    // Every local file the tour refers to: sheet images, photos, slices, thumbnails and node files.
    public static HashSet<FileX> getAllFilesNeededToWorkOffline(this SlideContainer self, FileX projectFolder)
    {
        var files = new HashSet<FileX>();
        foreach (var s in self.collectAllSlidesRecursively())
        {
            if (s.floorplanDetails != null)
            {
                files.Add(s.floorplanDetails.getFloorplanToShow(projectFolder));
                files.Add(s.floorplanDetails.localPathToFloorplanImg);
            }
            files.Add(s.localThumbnail);
            var m = s.markerV3;
            if (m != null)
            {
                if (m.local360PhotosToUpload != null) files.AddRange(m.local360PhotosToUpload.Where(p => p != null).Select(p => p.localPhotoFile));
                foreach (var pack in m.slices ?? new List<SlicePack>())
                {
                    if (pack == null) continue;
                    if (pack.localSources != null) files.AddRange(pack.localSources);
                    for (int i = 0; pack.sources != null && i < pack.sources.Count; i++)
                    {
                        files.Add(pack.getSliceHashedFileName(i, m.getDownloadFolderForSlices(projectFolder)));
                    }
                }
            }
            addNodeFiles(s.nodes, files);
        }
        files.Remove(null);
        return files;
    }

    private static void addNodeFiles(List<Node> nodes, HashSet<FileX> files)
    {
        foreach (var n in nodes ?? new List<Node>())
        {
            if (n == null) continue;
            files.Add(n.localSrc);
            addNodeFiles(n.nodes, files);
        }
    }

    private static bool isMarkerV3OfflineAvailable(MarkerV3 m, FileX projectFolder)
    {
        if (m.slices.isNullOrEmpty() || m.slices[0].sources.isNullOrEmpty())
        {
            var latest = m.getLatestLocal360Photo();
            return latest == null || latest.localPhotoFile.isNotNullAndExists();
        }
        var folder = m.getDownloadFolderForSlices(projectFolder);
        return !m.onServer || (m.slices[0].isAllSlicesOfflineAvailable(folder) && m.slices.Last().isAllSlicesOfflineAvailable(folder));
    }

    // Brings a loaded tour to the current format: the sheet of old tours becomes a sheet slide holding its waypoints, values of old files reach the project, and known model faults are repaired. True when anything changed.
    public static bool updateToLatestDatamodel(this SlideContainer self, Project p)
    {
        var modified = false;
        if (self.slides == null) self.slides = new List<Slide>();
        modified |= convertContainerFloorplanToSheet(self);
        if (p != null) SlideContainer.execOpenConversionTasks(p);
        if (self.settings == null) self.settings = new Settings();
        Version v;
        // a tour of a newer format keeps its version
        if (!Version.TryParse(self.settings.projectFormatVersion ?? "", out v) || v < Version.Parse(Settings.getLatestProjVersion()))
        {
            self.settings.projectFormatVersion = Settings.getLatestProjVersion();
            modified = true;
        }
        modified |= self.fixNullSlides();
        modified |= self.fixDuplicateFloorplanChildrenSlides();
        modified |= self.fixMultipleHotspotsPointingToSameSlide();
        modified |= self.fixMarkerSelectionCanceledSlides();
        modified |= self.fixBrokenUrls();
        modified |= self.fixTimetravelNestedChildrenBug();
        if (p != null)
        {
            p.fixBrokenUrls();
            // only tours on the server have a base version
            if (p.hasValidId()) self.fixBaseJsons(p);
        }
        return modified;
    }

    [Obsolete("only converts old tours")]
    private static bool convertContainerFloorplanToSheet(SlideContainer self)
    {
        var old = self.floorplan;
        if (old == null) return false;
        var sheet = new Slide(self);
        sheet.floorplanDetails = old;
        sheet.setDefaultFloorplanSlideAttributes(DEFAULT_SHEET_NAME);
        foreach (var s in self.slides.ToList())
        {
            if (s != null && !s.isFloorplanSlide() && old.getFloorplanItemOfSlide(s.sId) != null)
            {
                self.slides.Remove(s);
                sheet.slideNodes.Add(s);
            }
        }
        self.slides.Insert(0, sheet);
        self.floorplan = null;
        return true;
    }

    // Writes the .holo file: a zip holding the tour as slides.json.
    public static bool writeHoloFile(this SlideContainer self, FileX holoFile)
    {
        try
        {
            holoFile.parentDir.createDirIfNeeded();
            using (var z = new ZipFile())
            {
                z.AddEntry(SlideContainer.SLIDE_JSON_FILE, Encoding.UTF8.GetBytes(IO.newDefaultJsonWriter().Write(self)));
                z.Save(holoFile.path);
            }
            return true;
        }
        catch (Exception e)
        {
            Log.e("Could not write " + holoFile, e);
            return false;
        }
    }

    #endregion

    #region Slide kinds

    public static bool isFloorplanSlide(this Slide s) { return Slide.SLIDE_TYPE_FLOORPLAN_SLIDE.Equals(s.slideType); }

    public static bool is360Slide(this Slide s)
    {
        return Slide.SLIDE_TYPE_3D.Equals(s.slideType) && (Slide.MARKER_SPHERE.Equals(s.markerType) || Slide.MARKER_TYPE_CUBE.Equals(s.markerType));
    }

    public static bool isArWithMarkerSlide(this Slide s)
    {
        return Slide.SLIDE_TYPE_3D.Equals(s.slideType) && (Slide.MARKER_2D.Equals(s.markerType) || Slide.MARKER_3D.Equals(s.markerType));
    }

    public static bool isArWithoutMarkerSlide(this Slide s)
    {
        return Slide.SLIDE_TYPE_3D.Equals(s.slideType) && (s.markerType.isNullOrEmpty() || Slide.MARKER_NO_MARKER.Equals(s.markerType));
    }

    public static bool isArSlide(this Slide s) { return s.isArWithMarkerSlide() || s.isArWithoutMarkerSlide(); }

    public static bool hasNoMarker(this Slide s)
    {
        return s.markerType.isNullOrEmpty() || Slide.MARKER_NO_MARKER.Equals(s.markerType) || Slide.MARKER_SELECTION_CANCELED.Equals(s.markerType);
    }

    // A time travel step hangs below a scene instead of a sheet.
    public static bool isTimetravelChild(this Slide s)
    {
        var parent = s.getParentSlide();
        return parent != null && !parent.isFloorplanSlide();
    }

    public static bool isTimetravelParent(this Slide s) { return !s.isFloorplanSlide() && !s.slideNodes.isNullOrEmpty(); }

    public static bool hasOneOrMoreLocalPhotos(this Slide s) { return s.markerV3 != null && !s.markerV3.local360PhotosToUpload.isNullOrEmpty(); }

    #endregion

    #region Slide tree

    // The slide whose slideNodes hold this one; null at the top level.
    public static Slide getParentSlide(this Slide self) { return self.parent == null ? null : findParentIn(self.parent.slides, self); }

    private static Slide findParentIn(List<Slide> slides, Slide child)
    {
        if (slides == null) return null;
        foreach (var s in slides)
        {
            if (s == null || s.slideNodes == null) continue;
            if (s.slideNodes.Any(c => ReferenceEquals(c, child))) return s;
            var found = findParentIn(s.slideNodes, child);
            if (found != null) return found;
        }
        return null;
    }

    // The nearest sheet above this slide, or null.
    public static Slide getParentFloorplan(this Slide self)
    {
        if (self == null) return null;
        var p = self.getParentSlide();
        while (p != null && !p.isFloorplanSlide()) p = p.getParentSlide();
        return p;
    }

    // Links the slide and everything below it to the container.
    public static void setParent(this Slide self, SlideContainer container)
    {
        self.parent = container;
        if (self.slideNodes != null)
        {
            foreach (var c in self.slideNodes.Where(c => c != null)) c.setParent(container);
        }
    }

    // Puts child below self, at its place in order (sId to position) when given, else at the end, and returns child.
    public static Slide addSlide(this Slide self, Slide child, Dictionary<long, int> order = null)
    {
        if (self.slideNodes == null) self.slideNodes = new List<Slide>();
        insertInOrder(self.slideNodes, child, order);
        child.setParent(self.parent);
        return child;
    }

    private static void insertInOrder(List<Slide> list, Slide s, Dictionary<long, int> order)
    {
        var index = -1;
        int pos;
        if (order != null && order.TryGetValue(s.sId, out pos)) index = list.FindIndex(x => x != null && order.getValue(x.sId, 0) > pos);
        list.Insert(index < 0 ? list.Count : index, s);
    }

    // Takes the slide (with what is below it) out of its container and its waypoint off the sheet.
    public static bool removeSlideFromHolo(this Slide self)
    {
        if (self.parent == null || self.parent.slides == null) return false;
        var parentSlide = self.getParentSlide();
        var list = parentSlide != null ? parentSlide.slideNodes : self.parent.slides;
        var removed = list.RemoveAll(s => ReferenceEquals(s, self)) > 0;
        var sheet = parentSlide != null ? parentSlide.floorplanDetails : self.parent.floorplan;
        if (sheet != null && sheet.hotspotsV2 != null) sheet.hotspotsV2.RemoveAll(h => h != null && h.sId == self.sId);
        return removed;
    }

    // Adds the slide and all slides below it to set.
    public static void collectAllChildren(this Slide self, HashSet<Slide> set)
    {
        set.Add(self);
        if (self.slideNodes != null)
        {
            foreach (var c in self.slideNodes.Where(c => c != null)) c.collectAllChildren(set);
        }
    }

    // The newest of the slide and its direct children; the slide itself on equal times.
    public static Slide getLatestSlideByTimestamp(this Slide self)
    {
        var latest = self;
        if (self.slideNodes != null)
        {
            foreach (var c in self.slideNodes.Where(c => c != null)) if (c.getTimeStampUtc() > latest.getTimeStampUtc()) latest = c;
        }
        return latest;
    }

    #endregion

    #region Waypoints on sheets

    public static FloorplanItem getFloorplanItemOfSlide(this Floorplan self, long sId)
    {
        return self.hotspotsV2 == null ? null : self.hotspotsV2.Find(h => h != null && h.sId == sId);
    }

    // The waypoint of this slide on the sheet holding it (the live object); null when it hangs below no sheet. Top-level slides of old tours have theirs on the container's sheet.
    public static FloorplanItem getFloorplanItem(this Slide self)
    {
        var parent = self.getParentSlide();
        if (parent != null)
        {
            return parent.isFloorplanSlide() && parent.floorplanDetails != null ? parent.floorplanDetails.getFloorplanItemOfSlide(self.sId) : null;
        }
        return self.parent != null && self.parent.floorplan != null ? self.parent.floorplan.getFloorplanItemOfSlide(self.sId) : null;
    }

    // The position on the sheet (the nearest sheet above by default); a time travel step has the position of its scene. Null when the slide has no waypoint there.
    public static Float4 getPositionOnFp(this Slide self, Slide floorplanSlide = null)
    {
        var sheet = floorplanSlide != null ? floorplanSlide.floorplanDetails : sheetOf(self);
        if (sheet == null) return null;
        for (var s = self; s != null && (s == self || !s.isFloorplanSlide()); s = s.getParentSlide())
        {
            var item = sheet.getFloorplanItemOfSlide(s.sId);
            if (item != null) return item.GetPositionF4();
        }
        return null;
    }

    private static Floorplan sheetOf(Slide self)
    {
        var fp = self.getParentFloorplan();
        if (fp != null) return fp.floorplanDetails;
        return self.parent == null ? null : self.parent.floorplan;
    }

    // Sets (or adds) the waypoint of this slide on the sheet, by default the nearest sheet above. Old tours without sheet slides keep it on the container's sheet; while the slide is being read from an old file (no container yet) it is kept until the container takes it over.
    public static void setPositionOnFp(this Slide self, Float4 pos, Slide floorplanSlide = null)
    {
        if (floorplanSlide == null) floorplanSlide = self.getParentFloorplan();
        Floorplan sheet;
        if (floorplanSlide != null)
        {
            if (floorplanSlide.floorplanDetails == null) floorplanSlide.floorplanDetails = new Floorplan();
            sheet = floorplanSlide.floorplanDetails;
        }
        else if (self.parent != null)
        {
            if (self.parent.floorplan == null) self.parent.floorplan = new Floorplan();
            sheet = self.parent.floorplan;
        }
        else
        {
            keepPositionUntilParentIsSet(self, pos);
            return;
        }
        if (sheet.hotspotsV2 == null) sheet.hotspotsV2 = new List<FloorplanItem>();
        var item = sheet.getFloorplanItemOfSlide(self.sId);
        if (item == null)
        {
            item = new FloorplanItem { sId = self.sId };
            sheet.hotspotsV2.Add(item);
        }
        item.x = pos.x;
        item.y = pos.y;
    }

    [Obsolete("only for reading old tours")]
    private static void keepPositionUntilParentIsSet(Slide self, Float4 pos)
    {
        self.parent_floorplan_pos_temp = pos;
    }

    // Distances between every two waypoints of this sheet, shortest first.
    public static List<float> getAllDistancesOnFloorplan(this Slide self)
    {
        var res = new List<float>();
        var items = self.floorplanDetails == null || self.floorplanDetails.hotspotsV2 == null
            ? new List<FloorplanItem>() : self.floorplanDetails.hotspotsV2.Where(h => h != null).ToList();
        for (int i = 0; i < items.Count; i++)
        {
            for (int j = i + 1; j < items.Count; j++)
            {
                res.Add((items[i].GetPosition() - items[j].GetPosition()).magnitude);
            }
        }
        res.Sort();
        return res;
    }

    // The waypoints of this sheet within maxDistance of pos, nearest first, with their distance.
    public static List<Pair<Slide, float>> getWaypointsAt(this Slide self, Vector2 pos, float maxDistance)
    {
        var res = new List<Pair<Slide, float>>();
        if (self.slideNodes == null) return res;
        foreach (var wp in self.slideNodes.Where(wp => wp != null))
        {
            var item = wp.getFloorplanItem();
            if (item == null) continue;
            var dist = (item.GetPosition() - pos).magnitude;
            if (dist <= maxDistance) res.Add(new Pair<Slide, float>(wp, dist));
        }
        return res.OrderBy(x => x.second).ToList();
    }

    #endregion

    #region Slide values and defaults

    // timeStamp holds Unix milliseconds.
    public static DateTime getTimeStampUtc(this Slide self) { return new DateTime().NewDateTimeFromUnixTimestamp(self.timeStamp); }

    public static void setTimeStamp(this Slide self, DateTime time)
    {
        self.timeStamp = time.toUnixTimestamp();
    }

    public static bool hasValidTimeStamp(this Slide self) { return self.timeStamp > 0; }

    // Hours since (or until) the slide's time.
    public static double calcTimeDiffInHToCurrentTime(this Slide self) { return Math.Abs((DateTime.UtcNow - self.getTimeStampUtc()).TotalHours); }

    // A new scene: a sphere photo (taken later) with a fresh id and the current time.
    public static void setDefault360SlideAttributes(this Slide self)
    {
        if (self.sId == 0) self.sId = Slide.generateNewSlideId();
        self.slideType = Slide.SLIDE_TYPE_3D;
        self.markerType = Slide.MARKER_SPHERE;
        if (self.markerV3 == null) self.markerV3 = new MarkerV3();
        self.setTimeStamp(DateTime.Now);
    }

    // A new sheet, named name when given, ready to take waypoints.
    public static void setDefaultFloorplanSlideAttributes(this Slide self, string name = null)
    {
        if (name != null) self.slideName = name;
        if (self.sId == 0) self.sId = Slide.generateNewSlideId();
        self.slideType = Slide.SLIDE_TYPE_FLOORPLAN_SLIDE;
        self.markerType = Slide.MARKER_NO_MARKER;
        if (self.floorplanDetails == null) self.floorplanDetails = new Floorplan();
        if (self.floorplanDetails.hotspotsV2 == null) self.floorplanDetails.hotspotsV2 = new List<FloorplanItem>();
        if (self.slideNodes == null) self.slideNodes = new List<Slide>();
        self.setTimeStamp(DateTime.Now);
    }

    public static void setSphereMarkerType(this Slide self)
    {
        self.slideType = Slide.SLIDE_TYPE_3D;
        self.markerType = Slide.MARKER_SPHERE;
        if (self.markerV3 == null)
        {
            self.markerV3 = new MarkerV3();
            self.markerV3.setDefaultMarkerV3Attributes();
        }
    }

    public static void setLocalPhotosForMarkerV3(this Slide self, List<LocalMarkerV3Photo> photos)
    {
        if (self.markerV3 == null)
        {
            self.markerV3 = new MarkerV3();
            self.markerV3.setDefaultMarkerV3Attributes();
        }
        self.markerV3.local360PhotosToUpload = photos;
    }

    // Adds a photo taken for this slide; the newest one is the last.
    public static void addRelatedPhoto(this Slide self, FileX photo)
    {
        if (self.markerV3 == null || self.markerV3.local360PhotosToUpload == null) self.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
        self.markerV3.local360PhotosToUpload.Add(new LocalMarkerV3Photo(photo));
    }

    #endregion

    #region Markers, slices and nodes

    // A sliced sphere that is not on the server yet.
    public static void setDefaultMarkerV3Attributes(this MarkerV3 self)
    {
        self.type = MarkerV3.TYPE_SLICED_SPHERE_V3;
        self.onServer = false;
    }

    public static LocalMarkerV3Photo getLatestLocal360Photo(this MarkerV3 self)
    {
        return self.local360PhotosToUpload.isNullOrEmpty() ? null : self.local360PhotosToUpload.Last();
    }

    // The folder of the sphere's photo and slices below extractTo.
    public static FileX getDownloadFolderForSlices(this MarkerV3 self, FileX extractTo) { return extractTo.getChild(SPHERE_FOLDER_PREFIX + self.name); }

    public static Quaternion getUnityRotation(this MarkerV3 self)
    {
        var r = self.rotation;
        return r == null ? Quaternion.identity : CoordSysConvMath.fromWebToUnityQuat2(new Float4(r.x, r.y, r.z, 0));
    }

    // The local file of slice index, named by the hash of its online address; without one, the local source.
    public static FileX getSliceHashedFileName(this SlicePack self, int index, FileX folder)
    {
        var url = self.sources != null && index < self.sources.Count ? self.sources[index] : null;
        if (!url.isNullOrEmpty()) return folder.getChild(url.aEx_GetSHA1Hash() + ".jpg");
        var local = self.localSources != null && index < self.localSources.Count ? self.localSources[index] : null;
        return local ?? folder.getChild("slice_" + self.dimX + "x" + self.dimY + "_" + index + ".jpg");
    }

    // After an upload: copies the local slice to the name its online address gives, so it is not downloaded again.
    public static bool copySphereSliceFileToUrlHash(SlicePack self, int index)
    {
        var local = self.localSources != null && index < self.localSources.Count ? self.localSources[index] : null;
        if (!local.isNotNullAndExists()) return false;
        var target = self.getSliceHashedFileName(index, local.parentDir);
        return target.Equals(local) || local.copyTo(target);
    }

    public static Vector3 GetUnityPosition(this Node self) { return self.position == null ? Vector3.zero : CoordSysConvMath.fromWebToUnityPos(self.position); }

    public static Quaternion GetUnityRotation(this Node self)
    {
        return self.rotation == null ? Quaternion.identity : CoordSysConvMath.fromWebToUnityQuat2(self.rotation);
    }

    // The app can read tours of its format version and older ones.
    public static bool isParsableProjectVersion(this Settings self)
    {
        Version v;
        return self != null && Version.TryParse(self.projectFormatVersion ?? "", out v) && v <= Version.Parse(Settings.getLatestProjVersion());
    }

    #endregion
}
