/*
 * Uploads a slice pack of eight jpg slices from the test assets folder, laid out 4 by 2, then
 * appends a final task that downloads the uploaded URLs and checks them against the local file
 * sizes. The check's callback calls uploadSlicePack again, and executedRun and maxExecution are
 * passed along with it, so repeated runs go through the same upload path.
 */
using System.Collections.Generic;
using System.Linq;
using ZentaFen;
using CaldaDor;
using CaldaDor.DataModel;
using RenraVo.SimpleUi.Util;
using UnityEngine;
using GalroLia.TestScripts.Util;

public class UplodSlicePackHighResTest : MonoBehaviour {

    private string gear360SampleFolder = "Gear360Slices";

    /// <summary>
    /// Each key selects the first slice whose file name contains it; eight keys match dimX 4 times
    /// dimY 2.
    /// </summary>
    private readonly List<string> idx = new List<string> {
        "4_3-1",
        "4_2-1",
        "4_1-1",
        "4_0-1",

        "4_3-0",
        "4_2-0",
        "4_1-0",
        "4_0-0"
    };

    private int executedRun = 0;
    private int maxExecution = 10;

    private void Start () {
        MainThread.InvokeAsync (() => {
            uploadSlicePack ();
        });
    }

    private void uploadSlicePack () {
        // Incremented at the start of each run, so the first run passes 1 to the validation.
        executedRun++;

        FileX gear360Slices = new FileX (UploadTestsHelper.getFolderContainingAllTestAssets (), gear360SampleFolder, true);
        var sliceFiles = new List<FileX> ();
        gear360Slices.getChildren ().ForEach (child => {
            // The extension comparison is exact and case-sensitive, so only files whose extension
            // is exactly jpg become slices.
            if (child.extension.Equals ("jpg")) {
                sliceFiles.Add (child);
            }
        });

        var slicePackToUpload = new SlicePack {
            dimX = 4,
            dimY = 2,
            localSources = new List<FileX> ()
        };

        // Reverse reorders the field in place, so the first run adds slices from 4_0-0 through
        // 4_3-1 and the second run uses the declared order again.
        idx.Reverse ();

        for (int i = 0; i < idx.Count; i++) {
            // First() throws InvalidOperationException if no slice file name contains the key.
            slicePackToUpload.localSources.Add (sliceFiles.Where (sf => (sf.GetFileNameWithoutExtension ()).Contains (idx [i])).First ());
        }

        // Sizes are collected in localSources order, so each size lines up with the matching
        // source passed to the validation.
        List<long> fileSizes = new List<long> ();
        slicePackToUpload.localSources.ForEach (sf => {
            fileSizes.Add (sf.sizeInBytes);
        });

        FutureQueue<bool> uploadQueue = HoloUploadHelper.instance ().getUploadQueue ();
        var serverAssets = new List<HoloUpload.ServerAsset> ();

        HoloUploadLogicV2.addUploadTasksIfNeeded (slicePackToUpload, uploadQueue, serverAssets);

        // This task is added after the pack's upload tasks, so validation starts only once the
        // tasks queued before it have run.
        uploadQueue.addTask (() => {

            Debug.Log ("Last task in uploadQueue");

            UploadTestsHelper.downloadAndValidateUrls (fileSizes, slicePackToUpload.sources, executedRun, maxExecution, () => {
                uploadSlicePack ();
            });
            return true;
        });

        uploadQueue.start ();
    }

}
