/*
 * Extension methods over the tour data model (projects, slide containers, slides, nodes,
 * floorplans and 360 markers) for floorplan north directions, waypoint photos and their files,
 * go-to-slide link nodes, and unused-file detection. Link nodes come from newGotoSlideNode and are
 * judged by isAllowedToLinkToSlideX, which reads each node's go-to command through
 * getLinkedSlideIdFromGotoCommand, so the slide-listing methods and link creation use the same
 * duplicate rule. The file-moving chain walks slides recursively, moves each slide's local files
 * into the project folder, and then clears the local references. getUnusedFiles subtracts the
 * files needed offline from every non-json file found under the project folder.
 */
using CaldaDor;
using UnityEngine;
using System;
using System.Collections.Generic;
using Ionic.Zip;
using RenraVo.SimpleUi.Util;
using System.Linq;

namespace GalroLia
{
    /// <summary>
    /// Static holder for the extensions; it keeps no state apart from the constant display name
    /// given to new go-to nodes.
    /// </summary>
    public static class JobWalkExtensionsForDatamodel
    {

		/// <summary>
		/// Display name written into every node built by newGotoSlideNode.
		/// </summary>
		private const string nodeDisplayName="Go to Scene";

		/// <summary>
		/// The true flag on Obsolete makes any reference to this overload a compile error; the
		/// Floorplan overload below uses the same logic.
		/// </summary>
		[Obsolete("this is for an old version, use floorplanDetails.getFloorplanNorthVector instead", true)]
		public static UnityEngine.Vector2 getFloorplanNorthVector(this SlideContainer tour){
			if (tour.floorplan == null || tour.floorplan.northDirections.isNullOrEmpty()) {
				return new UnityEngine.Vector2 ();
			} else {
				return tour.floorplan.northDirections.getMedian ();
			}
		}

		// Component-wise median of the vectors.
		public static Vector2 getMedian(this List<Vector2> v) {
			// Takes the median of the x values and of the y values separately, so the result need
			// not equal any input vector; e.g. (0,1), (2,5), (1,3) give x median 1 and y median 3,
			// so (1,3).
			return new Vector2(v.Select(p => p.x).getMedian(), v.Select(p => p.y).getMedian());
		}

		/// <summary>
		/// Returns the zero vector when there is no floorplan or no recorded direction; otherwise
		/// it returns the component-wise median of every direction recorded so far.
		/// </summary>
		public static UnityEngine.Vector2 getFloorplanNorthVector(this Floorplan floorplanDetails){
			if (floorplanDetails == null || floorplanDetails.northDirections.isNullOrEmpty()) {
				return new UnityEngine.Vector2 ();
			} else {
				return floorplanDetails.northDirections.getMedian ();
			}
		}

		[Obsolete("this is for an old version, use floorplanDetails.addFloorplanNorthVector instead", true)]
		public static bool addFloorplanNorthVector(this SlideContainer tour, UnityEngine.Vector2 northVec)
		{
			// Vector2.Equals is an exact comparison, so only a vector that is exactly (0,0) is
			// rejected, and the caller gets false with nothing stored.
			if (northVec.Equals (Vector2.zero)) {
				return false;
			}
			if (tour.floorplan == null) {
				tour.floorplan = new Floorplan ();
			}
			if (tour.floorplan.northDirections == null) {
				tour.floorplan.northDirections = new List<Vector2> ();
			}
			tour.floorplan.northDirections.Add (northVec);
			return true;
		}

		/// <summary>
		/// Appends one more north direction sample; getFloorplanNorthVector later reduces all
		/// samples to their median. The list is created on first use.
		/// </summary>
		public static bool addFloorplanNorthVector(this Floorplan floorplanDetails, UnityEngine.Vector2 northVec)
		{
			if (northVec.Equals (Vector2.zero)) {
				return false;
			}
			if (floorplanDetails == null) {
				floorplanDetails = new Floorplan ();
			}
			if (floorplanDetails.northDirections == null) {
				floorplanDetails.northDirections = new List<Vector2> ();
			}
			floorplanDetails.northDirections.Add (northVec);
			return true;
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		public static void moveHoloFilesToCorrectFolder(this CaldaDor.DataModel.Project proj, RenraVo.SimpleUi.Util.FileX correctTargetDir = null)
		{
			// Runs the legacy relocation: the slides' files move into the target folder (the
			// project folder by default), the status is updated, and then the project's json is
			// rewritten without its file name before the old container file is deleted.
			UnityEngine.Debug.Log("starting moveHoloFilesToCorrectFolder");
			var tour = ZentaFen.TourManager.getSlideContainer(proj);

			if (correctTargetDir == null) {
				correctTargetDir = proj.getProjectFolder();
			}
			List<Slide> allSlides = tour.slides;
			if (allSlides != null) {
				moveSlidesElements (correctTargetDir, allSlides);
			}

			string projectFileName;
			// The container's own file name is preferred; the project's file name is used only
			// when the container has none.
			if (tour.containerFileName.isNullOrEmpty ()) {
				projectFileName = proj.projectFileName;
			} else {
				projectFileName = tour.containerFileName;
			}
			var oldCorrupedProjectLocation = new FileX(LoadProjectExtension.getHoloProjectsFolder(), projectFileName, false);
			tour.updateStatus(proj);
			// The old file is deleted only after updateJson has run on a project with a valid id.
			if (proj != null && proj.hasValidId()) {
				proj.projectFileName = null;
				proj.updateJson();
				//Delete old project file
				if (oldCorrupedProjectLocation.exists) {
					oldCorrupedProjectLocation.delete(true);
				}
			}
			UnityEngine.Debug.Log("Holo " + proj.id + " now moved to the correct folder");
		}

		public static bool isInTheCorrectFolder(this CaldaDor.DataModel.Project proj)
		{
			// True only when the project folder is known, the id is valid, and the unzipped slide
			// container file exists on disk.
			if (proj.getProjectFolder () == null)
				return false;
			FileX folderOfProject = proj.getSlideContainerFileUnzipped ();
			return proj.hasValidId () && folderOfProject.exists;
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		static void moveSlidesElements(FileX correctTargetDir, List<Slide> slides)
		{
			// Depth-first: each slide is handled before its child slides, and the recursion goes
			// as deep as slideNodes are nested.
			foreach (Slide slide in slides) {
				moveEachSlideElement (correctTargetDir, slide);
				if (slide.slideNodes.isNullOrEmpty () == false) {
					moveSlidesElements (correctTargetDir, slide.slideNodes);
				}
			}
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		static void moveEachSlideElement(FileX correctTargetDir, Slide slide)
		{
			// Exact, case-sensitive type strings pick the handling: "floorplan" slides move their
			// floorplan image, "ar" slides move their marker files and node images.
			if (slide.slideType.Equals ("floorplan")) {
				moveFloorplanSlideAssets (correctTargetDir, slide);
			}
			if (slide.slideType.Equals ("ar")) {
				moveSlideMarkerV3IfNeeded (correctTargetDir, slide);
				moveSlideObjectsIfNeeded (correctTargetDir, slide);
			}
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		static bool moveSlideMarkerV3IfNeeded(FileX correctTargetDir, Slide slide)
		{
			// Non-360 slides return false at once. Local photos move before the marker name is
			// checked, so they are relocated even when the method then returns false.
			if (!slide.is360Slide ()) {
				return false;
			}
			if (slide.markerV3 == null) {
				UnityEngine.Debug.LogError ("a 360 had its marker==null");
				return false;
			}
			moveLocalPhotosIfNeeded (correctTargetDir, slide);
			if (slide.markerV3.name.isNullOrEmpty () == false) {
				FileX sphereDir = slide.markerV3.getDownloadFolderForSlices (correctTargetDir).createDirIfNeeded ();
				moveLocalThumbnail (slide, sphereDir);
				if (slide.markerV3.slices.isNullOrEmpty () == false) {
					foreach (var slice in slide.markerV3.slices) {
						moveLocalSourcesOfSlice (sphereDir, slice);
					}
				}
				return true;
			} else {
				return false;
			}
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		private static void moveLocalThumbnail(Slide slide, FileX sphereDir)
		{
			// When a file with the same name already exists at the destination, the local file
			// stays where it is; the reference is cleared either way.
			if (slide.localThumbnail.isNotNullAndExists ()) {
				var correctFileLocation = new FileX (sphereDir, slide.localThumbnail.getFileName (), false);
				if (correctFileLocation.exists == false) {
					slide.localThumbnail.moveTo (correctFileLocation, false);
				}
			}
			slide.localThumbnail = null;//copied to the /sphereName dir
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		static void moveLocalSourcesOfSlice(FileX sphereDir, SlicePack slice)
		{
			for (int sourceNumber = 0; sourceNumber < slice.sources.Count; sourceNumber++) {
				// Whole slices are skipped when there is no local list or when its count differs
				// from sources, because the index pairs each local file with its source for the
				// hashed name.
				if (slice.localSources == null) {
					continue;
				}
				if (slice.sources.Count != slice.localSources.Count) {
					continue;
				}
				if (slice.localSources.isNullOrEmpty () || slice.localSources [sourceNumber].exists == false || sphereDir.exists == false) {
					continue;
				}
				// The destination name comes from getSliceHashedFileName for this source index
				// inside the sphere folder.
				var correctFileLocation = slice.getSliceHashedFileName (sourceNumber, sphereDir);
				if (correctFileLocation.exists == false) {
					slice.localSources [sourceNumber].moveTo (correctFileLocation, false);
				}
				slice.localSources [sourceNumber] = null;//copied to the /sphereName dir
			}
			// The list is dropped even when some entries were skipped and left non-null.
			slice.localSources = null;
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		static void moveSlideObjectsIfNeeded(FileX correctTargetDir, Slide slide)
		{
			if (slide.nodes.isNullOrEmpty () == false) {
				foreach (Node node in slide.nodes) {
					if (node.localSrc != null && node.localSrc.exists) {
						// Each node image goes to <target>/<modelGUID>/<modelGUID>.png, and the
						// file is read from the full path currently held in node.fileName.
						string correctFileName = node.modelGUID + ".png";
						var correctNodeFolder = new FileX (correctTargetDir, node.modelGUID, false).createDirIfNeeded ();
						var correctNodePath = new FileX (correctNodeFolder, correctFileName, false);
						var previousNodePath = new FileX (node.fileName, true);
						// An existing destination file is kept and the old file is left in place;
						// the node is still repointed to the new name.
						if (correctNodePath.exists == false && previousNodePath.exists) {
							previousNodePath.moveTo (correctNodePath, false);
						}
						node.localSrc = null;
						//Replace fullPath with just fileName
						node.fileName = correctFileName;
					}
				}
			}
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		private static void moveLocalPhotosIfNeeded(FileX correctTargetDir, Slide slide)
		{
			// Every existing local photo is moved into the marker's slice folder and its reference
			// set to null; a photo whose file is missing keeps its reference and is only logged.
			var local360Photos = slide.markerV3.getLocal360Photos ();
			if (local360Photos.isNullOrEmpty () == false) {
				local360Photos.ForEach ((localPhoto) => {
					if (localPhoto.localPhotoFile.isNotNullAndExists () == false) {
						Log.e ("!localPhoto.localPhotoFile.exists");
					} else {
						FileX sphereDir = slide.markerV3.getDownloadFolderForSlices (correctTargetDir).createDirIfNeeded ();
						var correctFileLocation = new FileX (sphereDir, localPhoto.localPhotoFile.getFileName (), false);
						if (correctFileLocation.exists == false) {
							localPhoto.localPhotoFile.moveTo (correctFileLocation, false);
						}
						localPhoto.localPhotoFile = null;
					}
				});
				// The list is emptied only when every entry was nulled, so a photo that could not
				// be moved stays queued.
				bool allMoved = true;
				local360Photos.ForEach ((f) => {
					allMoved &= f.localPhotoFile == null;
				});
				if(allMoved){
					local360Photos.Clear ();
				}else{
					UnityEngine.Debug.LogError("getLocal360Photos not all were moved correclty");
				}
			}
		}

		//old version using FileX, use V2 instead
		[Obsolete("use V2", true)]
		private static void moveFloorplanSlideAssets(FileX correctTargetDir, Slide slide)
		{
			// The floorplan image is copied, not moved, to its upload file name inside the target
			// folder.
			if (slide.floorplanDetails.localPathToFloorplanImg != null && slide.floorplanDetails.localPathToFloorplanImg.exists) {
				FileX uploadedFloorplanFilename = slide.floorplanDetails.getUploadedFloorplanFilename (correctTargetDir);
				slide.floorplanDetails.localPathToFloorplanImg.copyTo (uploadedFloorplanFilename, false);
			}
			// The local path is cleared only after a url is set; until then it stays, so the image
			// can still be found locally.
			if (slide.floorplanDetails.url.isNullOrEmpty ()) {
				if (slide.floorplanDetails.localPathToFloorplanImg != null) {
					Log.e ("moveFloorplanSlideAssets tried to set localPathToFloorplanImg to null but url was not yet set");
				}
			} else {
				slide.floorplanDetails.localPathToFloorplanImg = null;
			}
		}

		[Obsolete("use updateList instead", true)]
		internal static void Replace(this List<CaldaDor.DataModel.Project> listProj, CaldaDor.DataModel.Project oldProject, CaldaDor.DataModel.Project newProject){
			// Inserting at the old index pushes the old project one place back, and Remove then
			// takes it out; e.g. [A,B,C] replacing B with X gives [A,X,B,C] and then [A,X,C].
			var index = listProj.IndexOf (oldProject);
			listProj.Insert (index, newProject); //Make sure we place it in the same spot it was in, so that ui doesn't reorder
			listProj.Remove (oldProject);
		}

		[Obsolete("use project.getProjectFolder() instead", true)]
		public static FileX getHoloXFolder(this SlideContainer t, CaldaDor.DataModel.Project p)
		{
			// Only delegates to the project's folder; the container argument is not read.
			if (p != null) {
				return p.getProjectFolder();
			} else {
				UnityEngine.Debug.LogError("Can't get SlideContainer getHoloXFolder!");
				return null;
			}
		}

		/// <summary>
		/// Saves a captured JPEG as the marker's current image. If the marker has no local photo
		/// list yet, an empty list is set and default marker attributes are applied first.
		/// </summary>
		public static FileX saveToJpg(this Slide slide, byte[] jpgBytes, FileX folder){
			if (slide.markerV3.getLocal360Photos () == null) {
				slide.setLocalPhotosForMarkerV3 (new List<LocalMarkerV3Photo> ());
				HoloModelExtensions.setDefaultMarkerV3Attributes (slide.markerV3);
			}
			//Generate unique filename, image in correlated folder
			string fileName = "img" + DateTime.Now.toUnixTimestamp () + ".jpg";
			// The name is set before getDownloadFolderForSlices is called, so the folder lookup
			// sees the new name.
			slide.markerV3.name = fileName;
			FileX folderToSlices = slide.markerV3.getDownloadFolderForSlices (folder).createDirIfNeeded ();
			var filePath = new FileX (folderToSlices, fileName, false);
			RenraVo.SimpleUi.Util.IO.saveToFile (filePath, jpgBytes);
			// The saved file is registered with the slide through addRelatedPhoto, and its path is
			// returned to the caller.
			slide.addRelatedPhoto (filePath);
			return filePath;
		}

        public static bool hasAllSlicesCreated(this Slide slide)
        {
            // A slide counts as complete only if every slice has a non-empty local source list and
            // every listed file exists; the first gap returns false.
            if (slide.markerV3 == null || slide.markerV3.slices.isNullOrEmpty())
            {
                UnityEngine.Debug.Log("no slices found in " + slide.markerV3);
                return false;
            }

            for (int j = 0; j < slide.markerV3.slices.Count; j++)
            {
                if (slide.markerV3.slices[j].localSources.isNullOrEmpty())
                    return false;

                for (int i = 0; i < slide.markerV3.slices[j].localSources.Count; i++)
                {
                    if (slide.markerV3.slices[j].localSources[i].exists == false)
                        return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Returns 0 when the node has no command or no command value, so nodes that are not links
        /// read as 0.
        /// </summary>
        public static long getLinkedSlideIdFromGotoCommand(this Node s)
        {
            if (s.command == null || s.command.value == null)
                return 0;
            return s.command.value.slideNr;
        }


        [Obsolete("use addLinkV2", true)]
        internal static bool addLink(this Slide self, Slide slideToLinkTo, UnityEngine.GameObject linkGo)
        {
            // A slide never links to itself; comparison is by sId, not by reference.
            if (slideToLinkTo.sId == self.sId)
                return false;

            var goto_ = new Node();

            goto_.command = HoloCommand.newGotoCommand(slideToLinkTo.sId);
            goto_.linkedGameObjectRef = linkGo;
            goto_.SetUnityPosition(linkGo.transform.localPosition);

            if (self.nodes == null)
                self.nodes = new List<Node>();
            self.nodes.Add(goto_);

            return true;
        }

		/// <summary>
		/// Builds a go-to node through newGotoSlideNode, appends it to the slide's nodes (creating
		/// the list if needed) and returns that same node.
		/// </summary>
		public static Node addGotoSlideActionObject(this Slide self, UnityEngine.Vector3 unityPos, Slide slideToLinkTo, RenraVo.SimpleUi.Util.FileX projectFolder, float nodeScale=5)
		{			
			var goto_ = newGotoSlideNode(unityPos, slideToLinkTo, projectFolder, nodeScale);
			if (self.nodes == null)
				self.nodes = new List<Node>();
			self.nodes.Add(goto_);
			return goto_;
		}

		private static Node newGotoSlideNode(UnityEngine.Vector3 unityPos, Slide slideToLinkTo, RenraVo.SimpleUi.Util.FileX projectFolder, float nodeScale=5)
		{
			var goto_ = new Node();
			// The node points at a shared icon already on the server; fileUrl and
			// associatedBlobKey carry the same key that getGotoSlideIconFileName hashes for the
			// local file name.
			goto_.storedOnServer = true;
			goto_.fileName = getGotoSlideIconFileName (projectFolder);
			goto_.SetUnityPosition(unityPos);
			// Default rotation and a uniform scale with w = 1; with the default nodeScale of 5
			// this gives (5,5,5,1).
			goto_.rotation = new Float4 ();
			goto_.scale = new Float4 (nodeScale, nodeScale, nodeScale, 1);
			goto_.displayName = nodeDisplayName;
			goto_.type = "2dModel";
			goto_.modelSource = "dropped_2d_tool";
			goto_.fileUrl = "/v1/file/serve?blob-key=AMIfv97LnfGBDp73Xb2hHyp905SmmLQYje7V2RVeW-LaCA02tU_27UF19EX2IiZTvHSx68riWadk3a6DYIsj3GsbdpAiSU9uKYgp6KcYfJ6zwk6iP2O1VTQHn26p3q7DYzVsfk01GnxrHNnWG2n9KpbnU9rW9cnq99QlYakxEQ7ANkKRgyFVgns";
			// Each call gets a fresh model id from Node.generateNewNodeId, so two links to the
			// same slide are still distinct nodes.
			goto_.modelGUID = Node.generateNewNodeId();
			goto_.associatedBlobKey = "AMIfv97LnfGBDp73Xb2hHyp905SmmLQYje7V2RVeW-LaCA02tU_27UF19EX2IiZTvHSx68riWadk3a6DYIsj3GsbdpAiSU9uKYgp6KcYfJ6zwk6iP2O1VTQHn26p3q7DYzVsfk01GnxrHNnWG2n9KpbnU9rW9cnq99QlYakxEQ7ANkKRgyFVgns";
			goto_.command = HoloCommand.newGotoCommand(slideToLinkTo.sId);
			return goto_;
		}

		private static string getGotoSlideIconFileName(RenraVo.SimpleUi.Util.FileX projectFolder)
		{
			var urlToHash = "/v1/file/serve?blob-key=AMIfv97LnfGBDp73Xb2hHyp905SmmLQYje7V2RVeW-LaCA02tU_27UF19EX2IiZTvHSx68riWadk3a6DYIsj3GsbdpAiSU9uKYgp6KcYfJ6zwk6iP2O1VTQHn26p3q7DYzVsfk01GnxrHNnWG2n9KpbnU9rW9cnq99QlYakxEQ7ANkKRgyFVgns";
			// The local icon is named by aEx_GetSHA1Hash of the served URL, so every go-to node in
			// a project shares one file.
			var fileName = urlToHash.aEx_GetSHA1Hash();
			var icFile = new FileX (projectFolder, fileName, false);
			// The icon is written from streaming assets when it is missing or zero bytes long; an
			// existing non-empty file is reused as is.
			if (icFile.isNotNullAndExists () == false || icFile.sizeInBytes == 0) {
				var gotoIcon = RenraVo.SimpleUi.Util.IO.readFileFromStreamingAssets ("UcJobWalk/LinkIcon/ic_gotoSlide.png");
				RenraVo.SimpleUi.Util.IO.saveToFile (icFile, gotoIcon);
			}
			return fileName;
		}

		[Obsolete("Do not use node.linkedGameObjectRef will always null in jw", true)]
        internal static void updateLinkPositions(this Slide wp)
        {
            if (wp.nodes == null)
                return;

            foreach (var node in wp.nodes)
            {
                // Only nodes with a linked GameObject are updated; their stored position is set
                // from that object's local position.
                if (node.linkedGameObjectRef != null )
                {
                    node.SetUnityPosition(node.linkedGameObjectRef.transform.localPosition);
                }
            }
        }

        /// <summary>
        /// Disallows the slide itself and any slide that one of this slide's nodes already targets
        /// through a go-to command, so each target can be linked at most once.
        /// </summary>
        public static bool isAllowedToLinkToSlideX(this Slide self, Slide slideX)
        {
            if (slideX == self)
                return false;

            if (self.nodes.isNullOrEmpty())
                return true;

            foreach (var node in self.nodes)
            {
                var linkedToSlide = node.getLinkedSlideIdFromGotoCommand();
                if (linkedToSlide == slideX.sId)
                    return false;
            }
            return true;
        }

        public static List<Slide> listOfLinkableSlides(this Slide s)
        {
			// Only the parent container's top-level slides are candidates; child slides in
			// slideNodes are not searched.
			return s.parent.slides.Where (slideX => s.isAllowedToLinkToSlideX (slideX)).ToList ();
        }

		[Obsolete("use V3 instead where it search only within the same floorplan", true)]
		public static List<Slide> listOfLinkableSlidesV2(this Slide s)
		{
			List<Slide> r = new List<Slide>();
			foreach (Slide slide in s.parent.slides)
			{
				// For a slide with children, only its last child is offered in place of the slide
				// itself.
				if (slide.slideNodes.isNullOrEmpty ()) {
					if (s.isAllowedToLinkToSlideX (slide)) {
						r.Add (slide);
					}
				} else {
					var lastChild = slide.slideNodes.Last ();
					if (s.isAllowedToLinkToSlideX (lastChild)) {
						r.Add (lastChild);
					}
				}
			}
			return r;
		}

		public static List<Slide> listOfLinkableSlidesV3(this Slide s, Slide activeSlide)
		{
			// A non-floorplan caller is only logged; the method still goes on and lists its
			// children.
			if (s.isFloorplanSlide () == false) {
				UnityEngine.Debug.LogError ("list of linkable slides must be called by a floorplan slide: " + s.slideType);
			}
			List<Slide> r = new List<Slide>();
			if (s.slideNodes.isNullOrEmpty()) {
				return r;
			} else {
				foreach (var childSlide in s.slideNodes) {
					// Candidates are this floorplan's child slides, but the duplicate and self
					// checks run against activeSlide, the slide that would hold the link.
					if (activeSlide.isAllowedToLinkToSlideX (childSlide)) {
						r.Add (childSlide);
					}
				}
			}
			return r;
		}

		// The marker's local photos still to upload, oldest first; null before the first capture.
		public static List<LocalMarkerV3Photo> getLocal360Photos(this MarkerV3 m)
		{
			// A null marker gives null instead of throwing, so callers can test one value for both
			// cases.
			return m == null ? null : m.local360PhotosToUpload;
		}

		// Drops the newest local photo of the waypoint and deletes its file (a retake).
		public static bool removeLatestLocal360Photo(this Slide slide)
		{
			var photos = slide.markerV3.getLocal360Photos ();
			if (photos.isNullOrEmpty ()) {
				return false;
			}
			// The newest photo is the last entry, so it is removed from the list before its file
			// is deleted; the result is true even if the file was already gone.
			var latest = photos [photos.Count - 1];
			photos.RemoveAt (photos.Count - 1);
			if (latest.localPhotoFile.isNotNullAndExists ()) {
				latest.localPhotoFile.delete (true);
			}
			return true;
		}

		// A photo taken on this device or slices already made or uploaded.
		public static bool hasOneOrMorePhotos(this Slide slide)
		{
			return slide.markerV3 != null && (!slide.markerV3.local360PhotosToUpload.isNullOrEmpty () || !slide.markerV3.slices.isNullOrEmpty ());
		}

		// Hours between the waypoint's capture time and t, either way round.
		public static double calcTimeDiffInHTo(this Slide slide, DateTime t)
		{
			// Both sides are compared in UTC, and Math.Abs makes the order irrelevant; e.g. a
			// capture at 10:00 UTC and t at 07:30 UTC give 2.5.
			return Math.Abs ((t.ToUniversalTime () - slide.getTimeStampUtc ()).TotalHours);
		}

		public static void SetUnityPosition(this Node node, Vector3 unityPos)
		{
			// Positions are stored in web coordinates; this converts a Unity vector through
			// CoordSysConvMath.fromUnityToWebPos before storing it.
			node.position = CoordSysConvMath.fromUnityToWebPos (unityPos);
		}

		// Removes the node (e.g. a link) from the slide.
		public static bool removeFromContainer(this Node node, SlideContainer container, Slide slide)
		{
			// False when the slide has no node list or does not hold the node; List.Remove drops
			// only the first matching entry. The container argument is not read.
			return slide.nodes != null && slide.nodes.Remove (node);
		}

		public static bool hasLocalPhotosToBeUploaded(this SlideContainer t)
		{
			// True as soon as one slide or child slide has at least one local photo.
			return t.getSlidesWithMoreThanOneLocalPhoto().Count > 0;
		}

		public static List<Slide> getSlidesWithMoreThanOneLocalPhoto(this SlideContainer t)
		{
			List<Slide> r = new List<Slide>();
			var slides = t.getSlides();
			if (slides.isNullOrEmpty()) {
				return r;
			}
			// Top-level slides are added first, then each slide's child slides; the filter is
			// hasOneOrMoreLocalPhotos, so a single local photo is enough to be included.
			r.AddRange (slides.Where(HoloModelExtensions.hasOneOrMoreLocalPhotos).ToList());
			foreach (var slide in slides) {
				r.AddRange (slide.slideNodes.Where(HoloModelExtensions.hasOneOrMoreLocalPhotos).ToList());
			}
			return r;
		}

		public static HashSet<FileX> getUnusedFiles (this SlideContainer slideContainer, CaldaDor.DataModel.Project holoProject)
		{
			HashSet<FileX> allFilesFound = holoProject.getAllFilesOnDevice ();
			HashSet<FileX> allFilesNeeded = slideContainer.getAllFilesNeededToWorkOffline(holoProject.getProjectFolder());

			// The set found on disk is reduced by every file needed offline, and what remains is
			// returned as unused.
			allFilesFound.RemoveAll (allFilesNeeded);
			return allFilesFound;
		}
			
		private static HashSet<FileX> getAllFilesOnDevice(this CaldaDor.DataModel.Project holoProject)
		{			
			HashSet<FileX> allFilesFound = new HashSet<FileX>();
			// Only the project folder's direct children whose extension is not "json" are
			// searched; json files at the top level are never reported.
			List<FileX> childrenFoldersInsideProject = holoProject.getProjectFolder().getChildren ().Where(child => child.extension.Equals("json") == false).ToList();
			addFilesFromFolders (allFilesFound, childrenFoldersInsideProject);
			return allFilesFound;
		}

		private static void addFilesFromFolders(HashSet<FileX> allFilesFound, List<FileX> folders)
		{
			folders.ForEach ((child) => {
				// Files are added directly; non-empty directories are searched recursively, and
				// empty ones add nothing.
				if (child.isFile ()) {
					allFilesFound.Add (child);
				} else if (child.isDirectory () && child.getChildren().isNullOrEmpty() == false) {
					addFilesFromFolders(allFilesFound, child.getChildren());
				}
			});
		}

    }
}
