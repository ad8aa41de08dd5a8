using System;
using System.Collections.Generic;
using System.Linq;
using RenraVo.SimpleUi.Util;
using Ionic.Zlib;
using UnityEngine;

namespace GalroLia {
	public class JobwalkTourMatcher {
     
        public const double MAXDELTA = 120000.0; // 2 minutes in milliseconds
        /// <summary>
        /// old version of the new algorithm
        /// </summary>
		public static void matchPhotosToTourOld(SlideContainer t, FileX photoFolder, Action<int> onProgress)
        {
            Dictionary<int, FileX> idToFileMapping = new Dictionary<int, FileX>();
            List<KeyValuePair<int, DateTime>> photos = new List<KeyValuePair<int, DateTime>>();
            int idc = 1;
            var ch = photoFolder.getChildren();
            for (int i = 0; i < ch.Count; i++)
            {
                FileX f = ch[i];
                if (f.extension.Equals("jpg"))
                {
                    DateTime taken = f.getPhotoTakenTimeUtc();
                    photos.Add(new KeyValuePair<int, DateTime>(idc, taken));
                    idToFileMapping.Add(idc, f);
                    idc++;
                }
                // Integer percent of files scanned. It never reaches 100 because i stays below
                // Count. An empty folder makes no calls, so there is no division by zero.
                onProgress(100 * i / (ch.Count));
            }
            
            // The offset is applied before matching so photo times are compared in the tour's
            // clock.
            snycPhotoTimestampsByNewestClickTimestamp(ref photos, t.getSlides());
            Dictionary<Slide, List<int>> assignemnt = assignPhotosToClicksByTimestamp(photos, t.getSlides());
            mapToFiles(assignemnt, idToFileMapping);
        }

        /// <summary>
        /// Apply the resulting mapping in the model by setting the actual local file (HDD file) of the photo taken as a "localPhotoFile".
        /// </summary>
        private static void mapToFiles(Dictionary<Slide, List<int>> assigned, Dictionary<int, FileX> idToFileMapping)
        {
            foreach(KeyValuePair<Slide, List<int>> kv in assigned) {
                kv.Key.setLocalPhotosForMarkerV3(convertList(kv.Value, idToFileMapping) );
            }
        }

        /// <summary>
        /// Generates a list of MarkerV3Photo by converting the given photoIds to their local files (in the same order as the given photoIds list).
        /// </summary>
        private static List<LocalMarkerV3Photo> convertList(List<int> photoIds, Dictionary<int, FileX> idToFileMapping) {
            List<LocalMarkerV3Photo> result = new List<LocalMarkerV3Photo>();
            foreach (int id in photoIds) {
                // Every id in the list must exist in the mapping, otherwise the indexer throws.
                result.Add( new LocalMarkerV3Photo(idToFileMapping[id]) );
            }
            return result;
        }
        
        private static void printList(List<KeyValuePair<int, DateTime>> list)
        {
            foreach (var pair in list)
            {
                DebugLog(pair.Key + ": " + pair.Value.ToUniversalTime());
            }
        }

        private static void printResult(Dictionary<int, List<int>> result) {
            foreach(KeyValuePair<int, List<int>> kv in result) {
                string s = "clickID: " + kv.Key +", Photos: ";
                foreach(int id in kv.Value)
                    s += id + ", ";
                DebugLog(s);
            }
        }

        public static void matchPhotosToTour (SlideContainer t, FileX photoFolder, Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = JobwalkTourMatcher.MAXDELTA) {
            List<FileX> photos = photoFolder.getChildren().Where(f=>{return f.isFile() && f.extension.Equals("jpg");}).ToList();
            // Only hotspots without local photos take part, so hotspots matched earlier keep their
            // photos and are never re-matched.
            List<Slide> hotspots = t.getSlides().Where(s=>{return !s.hasOneOrMoreLocalPhotos();}).ToList();

            if (hotspots.Count > 0 && photos.Count > 0) {
                // sort photos and hotspots by ascending order, then working on the photos starting by the last photo
                photos.Sort(compareByName);
                // Hotspots are sorted by capture time ascending, but photos by file name, so name
                // order is assumed to follow capture order; the last photo by name anchors the
                // clock offset.
                hotspots.Sort(compareByDateTime);
              
                
                DateTime latestPhotoTimestamp = photos[photos.Count-1].getPhotoTakenTimeUtc();
                // Clock offset between camera and recording device: newest hotspot time minus
                // newest photo time. Example: last hotspot at 10:05:00 and last photo at 10:02:30
                // gives +2:30, which is added to every photo.
                TimeSpan delta = hotspots[hotspots.Count-1].getTimeStampUtc().Subtract(latestPhotoTimestamp);
                List<Slide> newassigned = new List<Slide>();
                
                for (int i = photos.Count - 1; i >= 0; i--) {
                    Debug.Log("searching waypoint for photo " + photos[i].name);
                    DateTime timestamp = photos[i].getPhotoTakenTimeUtc();
                    if (syncTimestamps) {
                        timestamp = timestamp.Add(delta);
                    }
                    Debug.Log("timestamp: " + timestamp);
                    Slide bestMatch = hotspots[hotspots.Count-1];
                    double minDiff = Math.Abs(timestamp.Subtract(bestMatch.getTimeStampUtc()).TotalMilliseconds);
                    // Walks backwards from the newest hotspot and stops at the first hotspot that
                    // is not closer. This finds the nearest hotspot only because the list is
                    // sorted ascending, so the distance falls and then rises.
                    for(int j=hotspots.Count -1; j>0; j--) {
                        // break search if minimum was already found, since the list is sorted in ascending order
                        double curDiff = Math.Abs(timestamp.Subtract(hotspots[j-1].getTimeStampUtc()).TotalMilliseconds);
                        if (curDiff < minDiff) {
                            bestMatch = hotspots[j-1];
                            minDiff = curDiff;
                            Debug.Log("current best match: " + bestMatch.sId + " (" + minDiff + " ms)");
                        } else {
                            break;
                        }
                    }
                    // Photos farther than the limit from their nearest hotspot are skipped and not
                    // attached. The break below only fires on the last photo, so the loop
                    // continues past unmatched photos.
                    if (minDiff <= maxTimeDeltaBetweenClickAndPhotoInMs) {
                        bestMatch.markerV3.getLocal360Photos().Add(new LocalMarkerV3Photo(photos[i]));
                        if (!newassigned.Contains(bestMatch)) {
                            newassigned.Add(bestMatch);
                            if (onProgress != null){
                                // Progress counts hotspots that received at least one photo, not
                                // photos processed, so it can stay below 100 when some hotspots
                                // get nothing.
                                onProgress(100 * newassigned.Count / hotspots.Count); //ugly because we do not know how many photos actually match a hotspot
                            }
                        }
                    } else {
                        // if differences start to rise, photo cannot be assigned anymore to any remainng hotspots
                        // break check here would also work, but this might save some cpu if we need to traverse a lot of timestamps !
                        if ( i == 0) break;
                    }
                } // end for
                       
            } // end if
        }
        
        public static void matchPhotosToTour(List<SlideContainer> tours, FileX photoFolder, Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = JobwalkTourMatcher.MAXDELTA) {
            List<FileX> photos = photoFolder.getChildren().Where(f=>{return f.isFile() && f.extension.Equals("jpg");}).ToList();
            Debug.Log("Got " + tours.Count + " tours and " + photos.Count + " photos for matching");
            
            if (tours.Count > 0 && photos.Count > 0) {
                // sort photos by title (filename) ascending, we then iterate from the end
                photos.Sort(compareByName);
                // also sort tours from oldest to newest, this helps separating the matching task for different tours.
                tours.Sort(compareByLastWaypointTime);

                for (int tourIdx = tours.Count - 1; tourIdx >= 0; tourIdx--) {
                    var tour = tours[tourIdx];
                    processTour(photoFolder, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs, photos, tour);
                }     
            }
        }

        private static void processTour(FileX photoFolder, Action<int> onProgress, bool syncTimestamps, double maxTimeDeltaBetweenClickAndPhotoInMs, List<FileX> photos, SlideContainer tour) {
            List<Slide> hotspots = getWaypoints(tour).Where(s=>{return !s.hasOneOrMoreLocalPhotos();}).ToList();
            
            if (hotspots.isNullOrEmpty() || photos.Count == 0) {
                // nothing to match for this tour, move on to next one
                return;
            }
            
            // sort hotspots by timestamp from oldest to newest
            hotspots.Sort(compareByDateTime);
            // assumption: the order of the tours hotspots does match the order and timestamps of the photos from the camera device
            // assign the photos of the camera device to the hotspots of the current tour.
            assignPhotos(photos, hotspots, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs);
            bool validmatch = isValidMatch(hotspots);
                    
            // A match is valid only when every candidate hotspot got a photo. Each retry drops the
            // newest-named photo from the shared list, which shifts the clock anchor to the next
            // photo.
            while (!validmatch) {
                if (photos.Count > 1) {
                    // not all hotspots have an assigned photo (might assigned the same photo > last photo used which should not be)
                    // we therefore remove the last matched photo: maybe it matched the wrong hotspot
                    // we then retry until the hotspots are matching.
                    foreach(Slide h in hotspots) {
                        h.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
                    }
                    photos.Remove(photos[photos.Count-1]);
                    assignPhotos(photos, hotspots, onProgress, syncTimestamps, maxTimeDeltaBetweenClickAndPhotoInMs);
                    validmatch = isValidMatch(hotspots);
                    // A failed retry clears the photos of every candidate hotspot, so the tour is
                    // left entirely unmatched rather than partly matched.
                    if (!validmatch) {
                        // Still not valid, returning all to unmatched state
                        foreach(Slide h in hotspots) {
                            h.setLocalPhotosForMarkerV3(new List<LocalMarkerV3Photo>());
                        }
                    }
                    } else {
                        break;
                    }
                }
                if (!validmatch) {
                    // matching is not possible: user did not click the photo makers on the waypoints. we therefore reset the photo list
                    // the next tours will possible need all the photos. this might also lead to inbalanced matching but it is just a helper.
                    // goal is to get better matches (and reduce effort of clicking repeatedly all photo markers away)
                    Debug.Log("Resetting photo list due to an error in the previous matching");
                    // The caller's list is refilled in place, so the following tours see the
                    // photos removed during the retries again.
                    photos.Clear();
                    photos.AddRange(photoFolder.getChildren().Where(f=>{return f.isFile() && f.extension.Equals("jpg");}));
                    photos.Sort(compareByName);
                } else {
                    // reduce the pool of matching photos by the current tours photos
                    // the photos will not be mismatched by later tours, and gives a speed improvement
                    Debug.Log("Removing photos belonging to this tour");
                    foreach(Slide h in hotspots) {
                        if (h.hasOneOrMoreLocalPhotos()) {
                            var relPhotos = h.markerV3.getLocal360Photos();
                            foreach (LocalMarkerV3Photo p in relPhotos) {
                                // Removal relies on the stored photo file being the same object as
                                // the entry in the pool. A failed removal leaves the photo
                                // available to older tours.
                                photos.Remove(p.localPhotoFile);
                            }
                        }
                    }
                }
            }
            

        /// <summary>
        /// Assigns photos (by title asc. to hotspots by timestamp asc.). Note: This will ADD photos and return
        /// </summary>
        /// <param name="photos">Photos by timestamp.</param>
        /// <param name="hotspots">Hotspots by timestamp.</param>
        /// <param name="onProgress">On progress.</param>
        /// <param name="syncTimestamps">If set to <c>true</c> sync timestamps.</param>
        /// <param name="maxTimeDeltaBetweenClickAndPhotoInMs">Max time in millis how far a photo should be put to the past for a hotspot.</param>
        private static void assignPhotos(List<FileX> photos, List<Slide> hotspots, Action<int> onProgress = null, bool syncTimestamps = true, double maxTimeDeltaBetweenClickAndPhotoInMs = JobwalkTourMatcher.MAXDELTA) {
            // photos and hotspots must be non-empty, since the last element of each is read
            // without a check. processTour ensures both are non-empty.
            DateTime latestPhotoTimestamp = getTimestamp(photos[photos.Count-1]);
            TimeSpan delta = hotspots[hotspots.Count-1].getTimeStampUtc().Subtract(latestPhotoTimestamp);
            List<Slide> newassigned = new List<Slide>();
                
            for (int i = photos.Count - 1; i >= 0; i--) {
                DateTime timestamp = getTimestamp(photos[i]);
                if (syncTimestamps) {
                    timestamp = timestamp.Add(delta);
                }
                
                Slide bestMatch = hotspots[hotspots.Count-1];
                double minDiff = Math.Abs(timestamp.Subtract(bestMatch.getTimeStampUtc()).TotalMilliseconds);
                // j is kept outside the loop so the out-of-range check below can tell whether the
                // search reached the oldest hotspot.
                int j = hotspots.Count - 1;
                for(; j>0; j--) {
                    // break search if minimum was already found, since the list is sorted in ascending order
                    double curDiff = Math.Abs(timestamp.Subtract(hotspots[j-1].getTimeStampUtc()).TotalMilliseconds);
                    if (curDiff < minDiff) {
                        bestMatch = hotspots[j-1];
                        minDiff = curDiff;
                    } else {
                        break;
                    }
                }
                if (minDiff <= maxTimeDeltaBetweenClickAndPhotoInMs) {
                    // Adds to any photos the hotspot already has; processTour clears them before each
                    // retry.
                    bestMatch.addRelatedPhoto (photos[i]);
                    if (!newassigned.Contains(bestMatch)) {
                        newassigned.Add(bestMatch);
                    }
                } else {
                    // if differences start to rise, photo cannot be assigned anymore to any remainng hotspots
                    // break check here would also work, but this might save some cpu if we need to traverse a lot of timestamps !
                    if ( j == 0) break;
                }
            } // end for photos
        }

        /// <summary>
        /// Check if the given hotspots (preferrably a full tour) has photos matched to each of its hotspots.
        /// </summary>
        private static bool isValidMatch (List<Slide> hotspots)
        {
            int unmatchedHotspots = 0;
            foreach (Slide h in hotspots) {
                if (!h.hasOneOrMoreLocalPhotos()) { 
                    unmatchedHotspots++;
                }
            }
            return (unmatchedHotspots == 0);
        }
        
        /// <summary>
        ///  returns a Dictionary with Keys = waypoints, Values = Lists of photo ids. If a waypoint is not inside the map, it could not be matched to any photo
        /// </summary>
        /// <param name="photos">Photos (moreless imeage files on file system (plus file's id), with timestamps.</param>
        /// <param name="waypoints">List of Markers (by instance). These are the markers that should be matched with photos.</param>
        /// <param name="maxTimeDeltaBetweenClickAndPhotoInMs">Maximum difference in milliseconds between the photo's and markers (waypoint) timestamp. Recommended is around 3000 ms.</param>
        public static Dictionary<Slide, List<int>> assignPhotosToClicksByTimestamp (List<KeyValuePair<int, DateTime>> photos, List<Slide> waypoints, double maxTimeDeltaBetweenClickAndPhotoInMs = JobwalkTourMatcher.MAXDELTA) {
            printLists(photos, waypoints);

            Dictionary<Slide, List<int>> result = new Dictionary<Slide, List<int>>();
            if (photos.Count > 0 && waypoints.Count > 0) {
                // Both input lists are sorted in place, which changes the caller's lists.
                photos.Sort(compareByDateTime); 
                waypoints.Sort(compareByDateTime);
                double meanTimestampDiference = 0.0;
                int assignedpoints = 0;
                foreach (var photo in photos) {
                    // A new enumerator per photo starts the search at the oldest waypoint for
                    // every photo. The scan stops at the first waypoint that is not closer, or
                    // after the last waypoint.
                    var it = waypoints.GetEnumerator();
                    it.MoveNext();

                    Slide match = it.Current;
                    double lowestDiff = Math.Abs(photo.Value.Subtract(match.getTimeStampUtc()).TotalMilliseconds);

                    // Find photo and waypoint with the lowest timestamp difference
                    while(it.MoveNext() && Math.Abs(photo.Value.Subtract(it.Current.getTimeStampUtc()).TotalMilliseconds) < lowestDiff) {
                        match = it.Current;
                        lowestDiff = Math.Abs(photo.Value.Subtract(it.Current.getTimeStampUtc()).TotalMilliseconds);
                    }

                    if (lowestDiff <= maxTimeDeltaBetweenClickAndPhotoInMs) {
                        meanTimestampDiference += lowestDiff;
                        assignedpoints++;

                        if (result.ContainsKey(match)) {
                            // waypoint does already exist, add element to the list
                            result[match].Add(photo.Key);
                        } else {
                            // add waypoint with a photo entry to the map
                            result.Add(match, new List<int>() {photo.Key});
                        }
                    }

                }

                // With no assigned photos this divides 0.0 by 0 and logs NaN. No exception is
                // thrown for doubles.
                DebugLog("Average difference: " + meanTimestampDiference/assignedpoints + ", assigned Photos: " + assignedpoints + ", assigned Clicks: " + result.Keys.Count);
            }


            return result;
        }
        
        /// <summary>
        /// This method tries to find a conversion between the local time on the device the photos were taken, and the
        /// time on the mac that was used to record the tour. The fixed difference is assumed to be
        /// the time difference between the newest waypoint and the newest photo.
        /// </summary>
        /// <param name="photos">Photos as list of ids with their timestamps.</param>
        /// <param name="waypoints">A tour's waypoints.</param>
        public static void snycPhotoTimestampsByNewestClickTimestamp(ref List<KeyValuePair<int, DateTime>> photos, List<Slide> waypoints) {
            
            if (waypoints.Count > 0 && photos.Count > 0) {
                photos.Sort(compareByDateTime);
                waypoints.Sort(compareByDateTime);
                DateTime endpointTimestamp = waypoints[waypoints.Count - 1].getTimeStampUtc();
                // Offset = newest waypoint time minus newest photo time, applied to all photos so
                // the newest photo lands exactly on the newest waypoint. Example: waypoint at
                // 12:00:10 and photo at 11:58:40 gives +1:30.
                TimeSpan fixedInterval = endpointTimestamp.Subtract(photos[photos.Count - 1].Value);
                
                for (int i = 0; i < photos.Count; i++) {
                    photos[i] = new KeyValuePair<int, DateTime>(photos[i].Key, photos[i].Value.Add(fixedInterval));
                }
            }
        }

        /// <summary>
        /// Gets the timestamp of the photo file (cached once calculated)
        /// </summary>
        /// <returns> The timestamp as DateTime object.</returns>
        public static DateTime getTimestamp(FileX photo) {
            // The cache is static and keyed by file, is never cleared, and has no locking even
            // though matching runs inside a background task.
            if (knownTimestamps.Keys.Contains(photo) ) return knownTimestamps[photo];
            DateTime result = photo.getPhotoTakenTimeUtc();
            knownTimestamps.Add(photo, result); 
            return result;
        }
        
        // The tour's waypoints, oldest first: the scenes on its sheets and their time travel steps (the slides
        // of the tour are its sheets now).
        internal static List<Slide> getWaypoints(SlideContainer t) {
            return t.collectAllSlidesRecursively().Where(s => s.is360Slide()).OrderBy(s => s.timeStamp).ToList();
        }

        #region COMPARATORS

        /// <summary>
        /// Compares two tours by their last waypoint's timestamp.
        /// </summary>
        private static int compareByLastWaypointTime(SlideContainer a, SlideContainer b) {
            // Empty tours compare as smaller, so they sort first. When both tours are empty the
            // result is -1 either way, which is not a consistent ordering.
            if (getWaypoints(a).Count == 0) return -1;
            if (getWaypoints(b).Count == 0) return 1;
                
            Slide lastA = getWaypoints(a).Last();
            Slide lastB = getWaypoints(b).Last();

            return lastA.getTimeStampUtc().CompareTo(lastB.getTimeStampUtc());
        }

        /// <summary>
        /// Compares two FileX objects (photos) by their file name.
        /// </summary>
        private static int compareByName(FileX a, FileX b) {
            // Ordinal ordering of names depends on the camera using fixed-width numbering; for
            // example, IMG_10 sorts before IMG_9.
            return a.name.CompareTo(b.name);
        }

        /// <summary>
        /// Compares two clickable waypoint slides by their timestamp.
        /// </summary>
        private static int compareByDateTime (Slide a, Slide b)
        {
            return a.getTimeStampUtc().CompareTo(b.getTimeStampUtc());
        }
        /// <summary>
        /// Compares two photos by their timestamp.
        /// </summary>
        private static int compareByDateTime(KeyValuePair<int, DateTime> a, KeyValuePair<int, DateTime> b) {
            return a.Value.CompareTo(b.Value);
        }
       
        #endregion
        #region DEBUG
        private static void printLists(List<KeyValuePair<int, DateTime>> photos, List<Slide> waypoints) {
            DebugLog("photos:");
            foreach (var photo in photos) 
            {
                DebugLog(photo.Key + ": " + photo.Value.ToString());
            }
            DebugLog("waypoints:");
            foreach (var slide in waypoints) 
            {
                DebugLog(slide.sId + ": " + slide.getTimeStampUtc().ToString());
            }
        }

        private static void DebugLog(string log) {
            // Unity logging is only called on the main thread; messages from background threads
            // are dropped.
            if (MainThread.isMainThread) {
                Debug.Log (log);
            }
        }
        #endregion
        #region "vars"

        private static Dictionary<FileX, DateTime> knownTimestamps = new Dictionary<FileX, DateTime>();
#endregion
    }


    internal static class MoveFilesLogic
    {

        /// <summary>
        /// Passing true makes every call to this method a compile error.
        /// </summary>
        [System.ObsoleteAttribute("is this used anywhere?", true)]
		internal static void findAndCopyRelevantPhotos(this SlideContainer tour, FileX sourcePhotoFolderPath, Action onSuccess) {
            Debug.Log("checking photos");
            ProgressScreen.showProgress("checking photos", 0, true);
			FileX holoFolder = LoadProjectExtension.getTempFileCacheFolder();
            MainThread.getInstance().execOnNextUpdate(new Action(()=>{

    			// Matching and copying run in the task. UI updates are posted back to the main
    			// thread through InvokeAsync.
    			Future<bool> task = new Future<bool> ();
    			task.setTask(() => {
                
    				JobwalkTourMatcher.matchPhotosToTour(tour, sourcePhotoFolderPath, progress=> {
                        MainThread.InvokeAsync(()=>{
                            Debug.Log("progress=" + progress);
                            ProgressScreen.showProgress("checking photos", progress, true);
                        });
    				});
                    MainThread.InvokeAsync(() => {
                        ProgressScreen.showProgress("copying photos", 0, true);
                        ProgressScreen.showProgress("checking photos", 100, true);
                    });
                    tour.copyRelevantImagesTo(holoFolder, progress => {
    					MainThread.InvokeAsync (() => {
                            Debug.Log("progress2=" + progress);
    						ProgressScreen.showProgress ("copying photos", progress, true);
    					});
    				});
    				return true;
    			});
    			task.OnSuccess (worked => {
    				onSuccess ();
    			});
    			task.startTask ();
                
    		
            }), 1, 1, 0f);
		}
        [System.Obsolete("untested and uses deprecated cache folder")]
        public static void findAndCopyRelevantPhotos(List<SlideContainer> tours, FileX sourceFolder, Action onSuccess) {
            Debug.Log("checking photos");
            FileX holoFolder = LoadProjectExtension.getTempFileCacheFolder();
            MainThread.getInstance().execOnNextUpdate(new Action(()=>{
                Future<bool> task = new Future<bool> ();
                task.setTask(() => {
                    JobwalkTourMatcher.matchPhotosToTour(tours, sourceFolder, progress=> {
                       
                        MainThread.InvokeAsync(()=>{
                            Debug.Log("progress=" + progress);
                        });
                    }, true, 3000);
                    Debug.Log("Matching done! Will now copy relevant photos...");
                    // now copy relevant photos. use a closure for sequential execution
                    MainThread.InvokeAsync(()=>{copyRelevantPhotos(0, tours, holoFolder, null);});
                    return true;
                });
                task.OnSuccess (worked => {
                    onSuccess ();
                });
                task.startTask ();
                
            
            }), 1, 1, 0f);
        }

        private static void copyRelevantPhotos(int idx, List<SlideContainer> tours, FileX holoFolder, Action onFinished = null) {
            tours[idx].copyRelevantImagesTo(holoFolder, progress => {
                MainThread.InvokeAsync (() => {
                    Debug.Log("progress2=" + progress);
                });
            }, ()=>{
                // Tours are copied one after another: the next tour starts only from the previous
                // tour's finish callback.
                idx += 1;
                if (idx < tours.Count) {
                    copyRelevantPhotos(idx, tours, holoFolder, onFinished);
                } else if (onFinished != null) {
                    onFinished();
                }
            });
        }
		
		private static void copyRelevantImagesTo(this SlideContainer tour, FileX holoFolder, Action<int> progress = null, Action onFinish = null) {
			var hotspots = JobwalkTourMatcher.getWaypoints(tour);
			
			if (hotspots.Where (HoloModelExtensions.hasOneOrMoreLocalPhotos).ToList ().Count > 0) {
                Debug.Log ("hotspots.Count=" + hotspots.Count);
				// index is 1-based so the last hotspot reports exactly 100 percent. Skipped
				// hotspots do not report progress.
				for (int index = 1; index <= hotspots.Count; index++) {
					var h = hotspots [index-1];
                    List<LocalMarkerV3Photo> objectPhotoList = new List<LocalMarkerV3Photo>();

					if (!h.hasOneOrMoreLocalPhotos ()) continue;
                    List<LocalMarkerV3Photo> relatedPhotos = h.markerV3.getLocal360Photos();
                    Debug.Log("h.relatedPhotos.Count=" + relatedPhotos.Count);
                        
                    foreach (LocalMarkerV3Photo photo in relatedPhotos) {
                        FileX fileInHoloDir = new FileX(holoFolder, photo.localPhotoFile.name);
                        
                        
                        // An existing file with the same name in the cache is reused without being
                        // copied again, so two photos with the same name from different folders
                        // share one file.
                        if (fileInHoloDir.exists || photo.localPhotoFile.copyTo (fileInHoloDir, false)) {
							objectPhotoList.Add (new LocalMarkerV3Photo (fileInHoloDir));
						} else {
							Debug.LogError ("Could not copy img " + photo + " to " + fileInHoloDir);
						}
					}

                    // The hotspot's photo list is replaced with the cached copies. Photos that
                    // failed to copy are dropped from the hotspot.
                    h.setLocalPhotosForMarkerV3(objectPhotoList);
					// progress defaults to null yet is called without a check, so callers must
					// pass it.
					progress (index * 100 / hotspots.Count);
				}
			}
			
			// onFinish runs even when no hotspot has photos, so sequential copying still moves on
			// to the next tour.
			if (onFinish != null) {
				onFinish ();
			}
		}
	}
}
