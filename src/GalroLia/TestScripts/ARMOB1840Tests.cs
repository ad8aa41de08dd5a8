/*
 * Loads a list of slice packs from a JSON test file, points each slice's local files at the
 * placeholder photo, queues whatever uploads each one needs and validates it, then, once the
 * queue's last task finishes, checks every slice's dimensions and logs the result.
 */
using System.Collections.Generic;
using CaldaDor.Controller;
using CaldaDor.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using UnityEngine.Assertions;

namespace GalroLia.TestScripts
{
    class ARMOB1840Tests : MonoBehaviour
    {
        /// <summary>
        /// Appended after the TestData folder path in getJsonFile, so it needs its leading slash.
        /// </summary>
        public string jsonPath = "/ARMOB-1840/brokenSlicesExcamples.json";

        public void Start()
        {
            MainThread.getInstance();

            FileX file = getJsonFile(jsonPath);
            List<SlicePack> brokenSlices = file.loadJsonFile<List<SlicePack>>();

            FutureQueue<bool> tasks = new FutureQueue<bool>();
            List<HoloUpload.ServerAsset> assets = new List<HoloUpload.ServerAsset>();
            var placeHolderPhoto = ReplaceHelper.getPlaceholderPhotoFile();
            var validator = ValidationVisitors.newLocalFilesValidator();

            foreach (var s in brokenSlices)
            {
                if ((s.localSources).isNullOrEmpty())
                    Debug.LogWarning("s.localSources.isNullOrEmpty()");
                ReplaceHelper.replaceLocalFilePathes(s, placeHolderPhoto);
                HoloUploadLogicV2.addUploadTasksIfNeeded(s, tasks, assets);
                validator(s);
            }

            // Set before tasks.start() so the dimension check is in place before any queued upload
            // can finish.
            tasks.OnFinishedLastTask = () =>
            {
                foreach (var s in brokenSlices)
                {
                    // Only 2x1, 1x1 and 4x2 pass silently; a pair such as 3x1 logs an error.
                    if (s.dimX == 2 && s.dimY == 1) { }
                    else if (s.dimX == 1 && s.dimY == 1) { }
                    else if (s.dimX == 4 && s.dimY == 2) { }
                    else
                        Debug.LogError("s.dimX X s.dimY = " + s.dimX + " X " + s.dimY);
                }
                Debug.Log("TEST FINISHED");
            };
            tasks.start();            
        }

        private static FileX getJsonFile(string p)
        {
            return new FileX(IO.assetsFolderOfUnityProject).getChild("/Editor/UcJobWalk/TestData"+p);
        }
    }
}
