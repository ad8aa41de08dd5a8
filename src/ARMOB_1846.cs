/*
 * Runs a two-stage processing and upload test over markers loaded from a text file of examples.
 * startTest swaps each marker's local file paths for a chosen placeholder photo and queues its
 * slicing tasks on a FutureQueue. A last task on that queue switches to the main thread and calls
 * startUploadingAfterAllProcessingDone. That method queues every marker's upload tasks on a second
 * queue, writes the same marker list to uploadedMarkers.json and opens it.
 */
using System;
using System.Collections.Generic;
using CaldaDor.DataModel;
using GalroLia.TestScripts.Util;
using RenraVo.SimpleUi;
using RenraVo.SimpleUi.Util;
using UnityEngine;

public class ARMOB_1846 : MonoBehaviour
{
    public string testMarkerV3Examples = "ARMOB-1846/processingTestMarkerV3Examples.txt";
    public string pickedPhotoPlaceHolder = "1x1";
    private FileX fotoPlaceHolder;

    public void OnEnable()
    {
        MainThread.getInstance();
    }

    /// <summary>
    /// Only null, "1x1", "2x1" and "4x2" change fotoPlaceHolder. Any other value keeps the
    /// placeholder from the previous call, and null clears it.
    /// </summary>
    public void startTest(string pickedPhotoPlaceHolder)
    {
        if(pickedPhotoPlaceHolder == null)
        {
            fotoPlaceHolder = null;
        } else if (pickedPhotoPlaceHolder.Equals("1x1"))
        {
            fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_1x1();
        } else if (pickedPhotoPlaceHolder.Equals("2x1"))
        {
            fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_2x1();
        } else if (pickedPhotoPlaceHolder.Equals("4x2"))
        {
            fotoPlaceHolder = ReplaceHelper.getPlaceholderPhotoFile_4x2();
        }

        Debug.Log("starting test ARMOB_1846: fotoPlaceHolder: " + fotoPlaceHolder);

        List<MarkerV3> markerV3List = ReplaceHelper.getMarkerV3List(testMarkerV3Examples);
        FutureQueue<bool> q = new FutureQueue<bool>(1, false, -1, true, true);
        // The handler set here writes the current marker list to processedMarkers.json, so the
        // file shows the state while the queue works.
        q.onStartingNextTask = () =>
        {
            FileX d = IO.getFolderForUserFriendlyInteraction("Tests/ARMOB_1846");
            FileX fileOut = new FileX(d, "processedMarkers.json");
            IO.saveToJsonFile(markerV3List, fileOut);
        };

        foreach (MarkerV3 m in markerV3List)
        {
            ReplaceHelper.replaceLocalFilePathes(m, fotoPlaceHolder);

            m.addSlicingTasksIfNeeded(q);
        }



        // This task is added after every marker's slicing tasks. start() is chained onto it, so
        // the queue starts only once all tasks are queued.
        q.addTask(() =>
        {
            Debug.Log("Done with processing, now starting uploading");
            // The upload stage is started through MainThread instead of directly inside the queue
            // task.
            MainThread.InvokeAsync(() =>
            {
                startUploadingAfterAllProcessingDone(markerV3List);
            });
            return true;
        }).start();
    }

    private void startUploadingAfterAllProcessingDone(List<MarkerV3> markerV3List)
    {
        FutureQueue<bool> q = new FutureQueue<bool>(1, false, -1, true, true);
        List<HoloUpload.ServerAsset> uploadAssetTasks = new List<HoloUpload.ServerAsset>();
        foreach (MarkerV3 m in markerV3List)
        {
            m.addAllUploadTasks(q, uploadAssetTasks);
        }

        // Queued after all upload tasks. When it runs, it saves the final marker state and opens
        // that file.
        q.addTask(() =>
        {
            Debug.Log("Done with uploading");
            MainThread.InvokeAsync(() =>
            {
                FileX d = IO.getFolderForUserFriendlyInteraction("Tests/ARMOB_1846");
                FileX fileOut = new FileX(d, "uploadedMarkers.json");
                IO.saveToJsonFile(markerV3List, fileOut);
                ShareHelper.openFile(fileOut);
            });
            return true;
        });
        q.start();
    }
}
