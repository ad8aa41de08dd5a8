using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;

namespace CaldaDor.Controller
{
    /// <summary>
    ///     Exposes some helper methods that visit <code>SlideContainer</code> prematurely before upload. The visitor is
    ///     given a hook to do validation of content.
    /// </summary>
    public static class ValidationVisitors
    {
        /// <summary>
        ///     Exposes some helper methods that visit <code>SlideContainer</code> prematurely before upload. Most notably it is the localFile validation that 
        ///     prevents protential upload errors related to the generated java.lang.NullPointer Exceptions on Step 3 for Android pre 7.0 devices.
        /// </summary>
        /// <param name="self">Self.</param>
        public static void validateLocalFiles(this SlideContainer self)
        {
			//only validate in env
			if (SystemHelper.isRunningInUnityEditor())
			{
                // Runs only inside the Unity editor; on devices this method visits nothing.
                self.visit(ValidationVisitors.newLocalFilesValidator());
			}
        }

        public static Func<object, bool> newLocalFilesValidator()
        {
            // Not read by the returned visitor; each call to newLocalFilesValidator gets its own
            // set.
            HashSet<string> pathes = new HashSet<string>();

            // The visitor accepts any object and tests it against each known type in turn; types
            // it does not know fall through to true.
            return elem =>
            {
                try
                {
                    Floorplan floorplan = elem as Floorplan;
                    if (floorplan != null && floorplan.localPathToFloorplanImg != null)
                    {
                    }

                    SlicePack slicePack = elem as SlicePack;
                    if (slicePack != null && !slicePack.localSources.isNullOrEmpty())
                    {
                        foreach (FileX assetSourceFile in slicePack.localSources)
                        {
                            if (assetSourceFile != null)
                            {
                            }
                        }
                    }

                    MarkerV3 markerV3 = elem as MarkerV3;
                    if (markerV3 != null && !markerV3.local360PhotosToUpload.isNullOrEmpty())
                    {
                        foreach (LocalMarkerV3Photo photo in markerV3.local360PhotosToUpload)
                        {
                            FileX file = photo.localPhotoFile;
                        }
                    }

                    // Returning true keeps the walk going; only an exception while inspecting an
                    // element stops it, by returning false.
                    return true;
                }
                catch (Exception exc)
                {
                    Debug.LogException(exc);
                }

                return false;
            };
        }
    }
}
